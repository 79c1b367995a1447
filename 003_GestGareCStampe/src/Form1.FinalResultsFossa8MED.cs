using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using GestGareC_Controller;
using MySql.Data.MySqlClient;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        private void FinalResultsFossa8_MED()
        {
            string S = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string IP_Server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string UserID = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string Database = "";
            string SSLMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string strConnessioneMySQL = "server=" + IP_Server + ";" +
                                         "database=gestgaredb;" +
                                         "uid=" + UserID + ";" +
                                         "port=" + Porta + ";" +
                                         "UseCompression=True;" +
                                         "Pwd=" + Password + ";" +
                                         (SSLMode == "S" || SSLMode == "" ? "SslMode=Required;" : "");

            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(strConnessioneMySQL))
                {
                    conn.Open();

                    S = "select * from gestgaredb.stampetestata where id = @id";
                    // Rows[0] throws if no header row matches id. The outer catch then logs the
                    // error and shows the generic message.
                    DataTable RECSTAMPATESTE = queryConParametri(S, conn, new MySqlParameter("@id", id));
                    string Descrizione = RECSTAMPATESTE.Rows[0]["Descrizione"].ToString();
                    // The description is expected as "year - competition - group". Missing parts
                    // become empty strings, so the queries below match nothing rather than throw.
                    string[] matches = Descrizione.Split('-');
                    string AnnoM = matches.Length > 0 ? matches[0].Trim() : "";
                    string GaraM = matches.Length > 1 ? matches[1].Trim() : "";
                    string GruppoM = matches.Length > 2 ? matches[2].Trim() : "";

                    S = @"
                             SELECT 
                                   gestgaredb.iscrizioni.Cognome_Nome,
                                   gestgaredb.iscrizioni.Tessera,
                                   gestgaredb.iscrizioni.Categoria,
                                   gestgaredb.iscrizioni.Qualifica,
                                   gestgaredb.iscrizioni.Nazione,
                                   gestgaredb.batterie.Serie,
                                   gestgaredb.batterie_posizione.*
                               FROM 
                                   gestgaredb.batterie_posizione
                               JOIN 
                                    gestgaredb.iscrizioni 
                                 ON gestgaredb.batterie_posizione.Progressivo = gestgaredb.iscrizioni.Progressivo 
                                AND gestgaredb.batterie_posizione.Reiscrizione = gestgaredb.iscrizioni.Reiscrizione
                               JOIN 
                                    gestgaredb.batterie 
                                 ON gestgaredb.batterie_posizione.IDBatteria = gestgaredb.batterie.ID
                              WHERE 
                                    gestgaredb.batterie.Serie IN ('J1', 'J2', 'J3', 'J4', 'J5','B')
                                AND gestgaredb.batterie.Anno = @anno
                                AND gestgaredb.batterie.Gara = @gara
                                AND gestgaredb.batterie.Gruppo = @gruppo
                                AND gestgaredb.iscrizioni.IdGara = gestgaredb.batterie.IDGara
                           ORDER BY 
                                    gestgaredb.iscrizioni.Cognome_Nome";

                    // The group filter uses gruppof, not GruppoM parsed from the description;
                    // GruppoM is only written into the output rows.
                    DataTable RECSTAMPAPOSIZIONI = queryConParametri(S, conn,
                        new MySqlParameter("@anno", AnnoM),
                        new MySqlParameter("@gara", GaraM),
                        new MySqlParameter("@gruppo", gruppof));

                    // QUERY SEPARATA: Recupero dati per batteria 'B' (spareggio)
                    S = @"
                             SELECT 
                                   gestgaredb.iscrizioni.Cognome_Nome,
                                   gestgaredb.iscrizioni.Tessera,
                                   gestgaredb.iscrizioni.Categoria,
                                   gestgaredb.iscrizioni.Qualifica,
                                   gestgaredb.iscrizioni.Nazione,
                                   gestgaredb.batterie.Serie,
                                   gestgaredb.batterie_posizione.*
                               FROM 
                                   gestgaredb.batterie_posizione
                               JOIN 
                                    gestgaredb.iscrizioni 
                                 ON gestgaredb.batterie_posizione.Progressivo = gestgaredb.iscrizioni.Progressivo 
                                AND gestgaredb.batterie_posizione.Reiscrizione = gestgaredb.iscrizioni.Reiscrizione
                               JOIN 
                                    gestgaredb.batterie 
                                 ON gestgaredb.batterie_posizione.IDBatteria = gestgaredb.batterie.ID
                              WHERE 
                                    gestgaredb.batterie.Serie IN ('B')
                                AND gestgaredb.batterie.Anno = @anno
                                AND gestgaredb.batterie.Gara = @gara
                                AND gestgaredb.iscrizioni.IdGara = gestgaredb.batterie.IDGara
                           ORDER BY 
                                    gestgaredb.iscrizioni.Cognome_Nome";

                    // This query has no group filter, unlike the main query: shoot-off batteries
                    // are saved with group 0. It returns shoot-off rows for every group of the
                    // year and competition; only the shooters of this final take them.
                    DataTable RECSTAMPAPOSIZIONI_B = queryConParametri(S, conn,
                        new MySqlParameter("@anno", AnnoM),
                        new MySqlParameter("@gara", GaraM));


                    DataTable DT_FAKE = new DataTable();

                    DT_FAKE.Columns.Add("Anno");
                    DT_FAKE.Columns.Add("Gara");
                    DT_FAKE.Columns.Add("Gruppo");
                    DT_FAKE.Columns.Add("Rank");
                    DT_FAKE.Columns.Add("Bib No");
                    DT_FAKE.Columns.Add("Name");
                    DT_FAKE.Columns.Add("Nat");

                    // The first phase has 10 per-target columns (PrimaFase1..10) and each later
                    // phase has 5. The loops below copy at most that many characters from each
                    // series string.
                    for (int colIndex = 1; colIndex < 11; colIndex++)
                    { DT_FAKE.Columns.Add("PrimaFase" + colIndex.ToString().Trim()); }

                    for (int colIndex = 1; colIndex < 6; colIndex++)
                    { DT_FAKE.Columns.Add("SecondaFase" + colIndex.ToString().Trim()); }

                    for (int colIndex = 1; colIndex < 6; colIndex++)
                    { DT_FAKE.Columns.Add("TerzaFase" + colIndex.ToString().Trim()); }

                    for (int colIndex = 1; colIndex < 6; colIndex++)
                    { DT_FAKE.Columns.Add("QuartaFase" + colIndex.ToString().Trim()); }

                    for (int colIndex = 1; colIndex < 6; colIndex++)
                    { DT_FAKE.Columns.Add("QuintaFase" + colIndex.ToString().Trim()); }

                    DT_FAKE.Columns.Add("Total", typeof(int));
                    DT_FAKE.Columns.Add("Shoot-Off"); // Nuova colonna per il valore di spareggio
                    DT_FAKE.Columns.Add("TotaleFittizzio", typeof(int));


                    // ********************************************  Testate ******************************************
                    DataTable DTTESTTE = new DataTable();

                    DTTESTTE.Columns.Add("Sede");
                    DTTESTTE.Columns.Add("Disciplina");
                    DTTESTTE.Columns.Add("Nome_Evento");
                    DTTESTTE.Columns.Add("Gruppo");
                    DTTESTTE.Columns.Add("Match");
                    DTTESTTE.Columns.Add("Data");
                    DTTESTTE.Columns.Add("Ora_Inizio");
                    DTTESTTE.Columns.Add("Titolo");
                    DTTESTTE.Columns.Add("REVISED");

                    // *********************************************  Note *******************************************

                    DataTable DTNOTE = new DataTable();
                    DTNOTE.Columns.Add("Note");

                    // ****************************************  Doc Digitale *****************************************

                    DataTable DTDOCD = new DataTable();
                    DTDOCD.Columns.Add("Nome_File");

                    // ******************************************************************************************

                    DataTable DT = new DataTable();
                    DT.Columns.Add("Rank");
                    DT.Columns.Add("Bib No");
                    DT.Columns.Add("Tiratore");
                    DT.Columns.Add("Naz");
                    DT.Columns.Add("SerieJ1");
                    DT.Columns.Add("BuoniJ1");
                    DT.Columns.Add("SerieJ2");
                    DT.Columns.Add("BuoniJ2");
                    DT.Columns.Add("SerieJ3");
                    DT.Columns.Add("BuoniJ3");
                    DT.Columns.Add("SerieJ4");
                    DT.Columns.Add("BuoniJ4");
                    DT.Columns.Add("SerieJ5");
                    DT.Columns.Add("BuoniJ5");
                    DT.Columns.Add("BuoniB");

                    // Shooters are merged by Cognome_Nome alone, so two entrants with the same
                    // name become one row and the later series value overwrites the earlier one.
                    var concorrenti = new Dictionary<string, DataRow>();

                    foreach (DataRow row in RECSTAMPAPOSIZIONI.Rows)
                    {
                        string nome = row["Cognome_Nome"].ToString();
                        if (!concorrenti.ContainsKey(nome))
                        {
                            DataRow nuovoConcorrente = DT.NewRow();
                            nuovoConcorrente["Bib No"] = row["Pettorale"].ToString();
                            nuovoConcorrente["Tiratore"] = nome;
                            nuovoConcorrente["Naz"] = row["Nazione"].ToString();
                            DT.Rows.Add(nuovoConcorrente);
                            concorrenti[nome] = nuovoConcorrente;
                        }

                        DataRow concorrente = concorrenti[nome];
                        string serie = row["Serie"].ToString().Trim().ToUpper();
                        string piattelli1 = row["Piattelli1"].ToString();
                        string buoni = row["Buoni"].ToString();

                        if (serie == "J1") { concorrente["SerieJ1"] = piattelli1; concorrente["BuoniJ1"] = buoni; }
                        else if (serie == "J2") { concorrente["SerieJ2"] = piattelli1; concorrente["BuoniJ2"] = buoni; }
                        else if (serie == "J3") { concorrente["SerieJ3"] = piattelli1; concorrente["BuoniJ3"] = buoni; }
                        else if (serie == "J4") { concorrente["SerieJ4"] = piattelli1; concorrente["BuoniJ4"] = buoni; }
                        else if (serie == "J5") { concorrente["SerieJ5"] = piattelli1; concorrente["BuoniJ5"] = buoni; }
                    }

                    // Secondo passaggio: aggiunta dati da RECSTAMPAPOSIZIONI_B (batteria B)
                    foreach (DataRow row in RECSTAMPAPOSIZIONI_B.Rows)
                    {
                        // Here the name is trimmed, but the first pass does not trim it. A name
                        // with stray spaces would therefore not match its shooter, and a name not
                        // in this final is skipped.
                        string nome = row["Cognome_Nome"].ToString().Trim();
                        if (!concorrenti.ContainsKey(nome))
                        {
                            continue;
                        }

                        DataRow concorrente = concorrenti[nome];
                        string serie = row["Serie"].ToString().Trim().ToUpper();

                        if (serie == "B")
                        {
                            string buoni = row["Buoni"]?.ToString()?.Trim() ?? "";
                            concorrente["BuoniB"] = buoni;
                        }
                    }

                    foreach (DataRow row in DT.Rows)
                    {
                        DataRow newRow = DT_FAKE.NewRow();
                        newRow["Anno"] = AnnoM;
                        newRow["Gara"] = GaraM;
                        newRow["Gruppo"] = GruppoM;
                        newRow["Bib No"] = row["Bib No"];
                        newRow["Name"] = FormattaNomeISSF(row["Tiratore"].ToString());
                        newRow["Nat"] = row["Naz"];

                        string serieJ1 = row["SerieJ1"].ToString();
                        // Each character of Piattelli1 fills one target cell. A string shorter
                        // than the limit leaves the remaining cells empty, and extra characters
                        // are dropped.
                        for (int i = 0; i < serieJ1.Length && i < 10; i++)
                        { newRow["PrimaFase" + (i + 1).ToString()] = serieJ1[i].ToString(); }

                        string serieJ2 = row["SerieJ2"].ToString();
                        for (int i = 0; i < serieJ2.Length && i < 5; i++)
                        { newRow["SecondaFase" + (i + 1).ToString()] = serieJ2[i].ToString(); }

                        string serieJ3 = row["SerieJ3"].ToString();
                        for (int i = 0; i < serieJ3.Length && i < 5; i++)
                        { newRow["TerzaFase" + (i + 1).ToString()] = serieJ3[i].ToString(); }

                        string serieJ4 = row["SerieJ4"].ToString();
                        for (int i = 0; i < serieJ4.Length && i < 5; i++)
                        { newRow["QuartaFase" + (i + 1).ToString()] = serieJ4[i].ToString(); }

                        string serieJ5 = row["SerieJ5"].ToString();
                        for (int i = 0; i < serieJ5.Length && i < 5; i++)
                        { newRow["QuintaFase" + (i + 1).ToString()] = serieJ5[i].ToString(); }

                        // The total is the sum of hits over J1..J5 only. Empty or non-numeric
                        // values count as zero, and the shoot-off (B) is never added here.
                        int Buoni52 = 0;
                        int tmp = 0;
                        if (int.TryParse(row["BuoniJ1"]?.ToString(), out tmp)) Buoni52 += tmp;
                        if (int.TryParse(row["BuoniJ2"]?.ToString(), out tmp)) Buoni52 += tmp;
                        if (int.TryParse(row["BuoniJ3"]?.ToString(), out tmp)) Buoni52 += tmp;
                        if (int.TryParse(row["BuoniJ4"]?.ToString(), out tmp)) Buoni52 += tmp;
                        if (int.TryParse(row["BuoniJ5"]?.ToString(), out tmp)) Buoni52 += tmp;

                        newRow["Total"] = Buoni52;

                        // === Gestione valore di spareggio e Shoot-Off con Descrizione status ===
                        string valoreSpareggio = row["BuoniB"]?.ToString()?.Trim() ?? "";
                        string Descrizione_Status = "";

                        // Recupera DesBreve direttamente dal DB
                        string annoStr = AnnoM?.ToString()?.Trim() ?? "";
                        string garaStr = GaraM?.ToString()?.Trim() ?? "";
                        string nomeTiratore = row["Tiratore"]?.ToString()?.Trim() ?? "";

                        // This runs one query per shooter and matches by name. If several
                        // registrations match, the first status returned is used.
                        S = @"SELECT gestgaredb.Tabstatus.DesBreve FROM gestgaredb.iscrizioni LEFT JOIN gestgaredb.Tabstatus ON gestgaredb.Tabstatus.Codice = gestgaredb.iscrizioni.Status WHERE gestgaredb.iscrizioni.anno = @anno AND gestgaredb.iscrizioni.gara = @gara AND gestgaredb.iscrizioni.Cognome_Nome = @nome";
                        DataTable statusDT = queryConParametri(S, conn,
                            new MySqlParameter("@anno", annoStr),
                            new MySqlParameter("@gara", garaStr),
                            new MySqlParameter("@nome", nomeTiratore));

                        if (statusDT.Rows.Count > 0)
                        {
                            var statusValue = statusDT.Rows[0]["DesBreve"];
                            if (statusValue != DBNull.Value && !string.IsNullOrWhiteSpace(statusValue.ToString()))
                            {
                                Descrizione_Status = statusValue.ToString().Trim();
                            }
                        }

                        // The status note is shown only when a shoot-off value exists; a shooter
                        // with a status but no shoot-off gets an empty cell.
                        if (!string.IsNullOrWhiteSpace(valoreSpareggio))
                        {
                            newRow["Shoot-Off"] = "+" + valoreSpareggio;

                            // Se c'è una Descrizione_Status, aggiungila
                            if (!string.IsNullOrWhiteSpace(Descrizione_Status))
                            {
                                newRow["Shoot-Off"] += "  " + Descrizione_Status;
                            }
                        }
                        else
                        {
                            // Nessun valore di spareggio
                            newRow["Shoot-Off"] = "";
                        }
                        // === Fine gestione Shoot-Off ===

                        if (!string.IsNullOrWhiteSpace(valoreSpareggio))
                        {
                            // If the shoot-off text is not numeric, TryParse leaves spareggio at
                            // 0, so the shooter still gets a key of total*100 and sorts above tied
                            // shooters who have no key.
                            int buoni = 0;
                            int spareggio = 0;
                            int.TryParse(newRow["Total"]?.ToString(), out buoni);
                            int.TryParse(valoreSpareggio, out spareggio);
                            // Combined key ranks a shoot-off result only between equal totals: 118
                            // hits with a +3 shoot-off gives 11803, which sorts above 118 with +2
                            // (11802). This works only while the shoot-off score stays below 100,
                            // or it would spill into the hundreds that carry the total.
                            newRow["TotaleFittizzio"] = buoni * 100 + spareggio;
                        }

                        DT_FAKE.Rows.Add(newRow);
                    }

                    var dv = DT_FAKE.DefaultView;
                    // Total sorts first and TotaleFittizzio only breaks ties. Rows with no
                    // shoot-off keep TotaleFittizzio empty (DBNull), and a descending sort puts
                    // those after the tied rows that do have one.
                    dv.Sort = "Total DESC, TotaleFittizzio DESC";
                    // ToTable builds a new table in view order. DT_FAKE is reassigned so that the
                    // ranking loop and SetDataSource both use the sorted rows.
                    DT_FAKE = dv.ToTable();

                    // Ranks are plain row positions after sorting, so tied shooters with no
                    // shoot-off still get different consecutive ranks, in the order the sort
                    // leaves them.
                    int rankCounter = 1;
                    foreach (DataRow row in DT_FAKE.Rows)
                    {
                        row["Rank"] = rankCounter.ToString();
                        rankCounter++;
                    }

                    FinalResults8Fossa_MEDITERRANEO_RPT RPTW;
                    RPTW = new FinalResults8Fossa_MEDITERRANEO_RPT();

                    // The source is assigned here and again after the subreports are filled.
                    // Clearing it and setting it again makes the viewer show the fully populated
                    // report.
                    crptw.ReportSource = RPTW;
                    RPTW.Database.Tables["DataTable1"].SetDataSource(DT_FAKE);

                    // ********************************************  Testate ******************************************

                    S = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable RECPROGRAMMA = queryConParametri(S, conn,
                        new MySqlParameter("@anno", AnnoM),
                        new MySqlParameter("@gara", GaraM));

                    S = "select Descrizione from tabspecialita where Codice = @codice";
                    DataTable RECTABSPECIALITA = queryConParametri(S, conn,
                        new MySqlParameter("@codice", RECPROGRAMMA.Rows[0]["Specialita"].ToString().Trim()));

                    S = "select * from impostazioni";
                    DataTable RECIMPOSTAZIONI = query(S, conn);

                    string Sessione = "";
                    S = "SELECT Descrizione FROM gestgaredb.gruppi WHERE Anno = @anno AND Gara = @gara AND Gruppo = @gruppo";

                    DataTable RECGRUPPIGaraClassifiche = queryConParametri(S, conn,
                        new MySqlParameter("@anno", AnnoM),
                        new MySqlParameter("@gara", GaraM),
                        new MySqlParameter("@gruppo", gruppof));

                    if (RECGRUPPIGaraClassifiche.Rows.Count > 0 && RECGRUPPIGaraClassifiche.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        Sessione = RECGRUPPIGaraClassifiche.Rows[0]["Descrizione"].ToString().Trim();
                    }

                    string Disciplina = "";
                    if (RECTABSPECIALITA.Rows.Count > 0 && RECTABSPECIALITA.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        Disciplina = RECTABSPECIALITA.Rows[0]["Descrizione"].ToString().Trim();
                        // The database names are mapped to the English labels that the
                        // document-code logic below compares against.
                        if (Disciplina.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase)) { Disciplina = "Trap"; }
                        else if (Disciplina.Equals("SKEET", StringComparison.OrdinalIgnoreCase)) { Disciplina = "Skeet"; }
                    }

                    DataRow newRowT = DTTESTTE.NewRow();
                    newRowT["Sede"] = "Torricella Municipal Sport Facility";
                    newRowT["Disciplina"] = "Shooting - Shotgun";
                    newRowT["Nome_Evento"] = Disciplina + " " + Sessione;
                    newRowT["Gruppo"] = "Final";
                    newRowT["Match"] = "";

                    // Recupero Data
                    S = "SELECT Data FROM gestgaredb.batterie WHERE Anno = @anno AND Gara = @gara AND Serie = 'J1'";
                    DataTable batterieJ1 = queryConParametri(S, conn,
                        new MySqlParameter("@anno", AnnoM),
                        new MySqlParameter("@gara", GaraM));
                    if (batterieJ1.Rows.Count > 0)
                    {
                        // Only the first J1 battery's date is used. Formatting with en-US gives,
                        // for example, "SAT 05 JUL 2025" after ToUpper.
                        DateTime data = Convert.ToDateTime(batterieJ1.Rows[0]["Data"]);
                        newRowT["Data"] = data.ToString("ddd dd MMM yyyy", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    }
                    else { newRowT["Data"] = ""; }

                    // Recupero Ora Inizio
                    S = "SELECT orario FROM gestgaredb.batterie WHERE Anno = @anno AND Gara = @gara AND Serie = 'J1'";
                    DataTable batterieOra = queryConParametri(S, conn,
                        new MySqlParameter("@anno", AnnoM),
                        new MySqlParameter("@gara", GaraM));

                    if (batterieOra.Rows.Count > 0)
                    {
                        newRowT["Ora_Inizio"] = "Start time " + batterieOra.Rows[0]["orario"].ToString();
                    }
                    else { newRowT["Ora_Inizio"] = ""; }

                    // Gestione REVISED e timestamp corrente
                    newRowT["Titolo"] = "RESULTS";

                    DateTime now = DateTime.Now;
                    // The invariant culture is avoided on purpose; en-US gives the fixed English
                    // abbreviations used on the sheet, whatever the machine locale.
                    string giornoSettimana = now.ToString("ddd", CultureInfo.GetCultureInfo("en-US")).ToUpper(); // SAT
                    string mese = now.ToString("MMM", CultureInfo.GetCultureInfo("en-US")).ToUpper();      // JAN/FEB ecc.
                    string timestampFormattato = $"{giornoSettimana} {now.ToString("dd")} {mese} {now.ToString("yyyy")} {now.ToString("HH:mm")}";

                    newRowT["REVISED"] = $"REVISED{Environment.NewLine}{timestampFormattato}";

                    DTTESTTE.Rows.Add(newRowT);
                    RPTW.Subreports[0].SetDataSource(DTTESTTE);

                    // ********************************************  Note ******************************************

                    DataRow newRowN = DTNOTE.NewRow();
                    newRowN["Note"] = "Revised start list";
                    DTNOTE.Rows.Add(newRowN);
                    RPTW.Subreports[1].SetDataSource(DTNOTE);

                    // ****************************************  Doc Digitale ******************************************

                    // Logica per valorizzare Gender in base a Sessione
                    string Gender = "-";
                    // Gender is taken from the group description. Anything other than MEN or WOMEN
                    // gives "-", and Trap and Skeet then use the non-W code.
                    if (Sessione.Equals("MEN", StringComparison.OrdinalIgnoreCase))
                    {
                        Gender = "M";
                    }
                    else if (Sessione.Equals("WOMEN", StringComparison.OrdinalIgnoreCase))
                    {
                        Gender = "W";
                    }

                    // Logica per valorizzare Disciplina in base alla stringa Disciplina
                    string DisciplinaCode = "";
                    if (Disciplina.Equals("Skeet", StringComparison.OrdinalIgnoreCase))
                    {
                        if (Gender == "W")
                        {
                            DisciplinaCode = "SK125W------------";
                        }
                        else
                        {
                            DisciplinaCode = "SK125-------------";
                        }
                    }
                    else if (Disciplina.Equals("Trap", StringComparison.OrdinalIgnoreCase))
                    {
                        if (Gender == "W")
                        {
                            DisciplinaCode = "TR125W------------";
                        }
                        else
                        {
                            DisciplinaCode = "TR125-------------";
                        }
                    }
                    else if (Disciplina.Equals("Mixed Team", StringComparison.OrdinalIgnoreCase))
                    {
                        DisciplinaCode = "TEMTR-------------";
                    }
                    else
                    {
                        DisciplinaCode = "------------------"; // Valore di default
                    }

                    // Logica per valorizzare RSC in base al campo Gruppo
                    string gruppo = newRowT["Gruppo"]?.ToString().Trim() ?? "";
                    string RSC;

                    if (gruppo.Equals("Qualification", StringComparison.OrdinalIgnoreCase))
                    {
                        RSC = "QUAL";
                    }
                    else if (gruppo.Equals("Final", StringComparison.OrdinalIgnoreCase))
                    {
                        RSC = "FNL-";
                    }
                    else
                    {
                        RSC = "----"; // Valore di default
                    }

                    // Configurazione delle altre variabili
                    string @event = "--------";
                    string organization = "C73";
                    string fileVersion = "1.0";

                    // The name is built from fixed-width segments. For women's trap it gives
                    // "SHOWTR125W------------FNL---------_C73.pdf".
                    string filename = "SHO" + Gender + DisciplinaCode + RSC + @event + "_" + organization + ".pdf";

                    DataRow newRowD = DTDOCD.NewRow();
                    // The version is appended after a space, so the displayed text is not itself a
                    // file name.
                    newRowD["Nome_File"] = filename + " " + fileVersion;
                    DTDOCD.Rows.Add(newRowD);
                    RPTW.Subreports[2].SetDataSource(DTDOCD);

                    // *************************************************************************************************

                    crptw.ReportSource = null;
                    crptw.ReportSource = RPTW;

                    // In preview mode nothing else happens and the form stays open, showing the
                    // report already bound to crptw.
                    if (modostampa == "ANT") //ANTEPRIMA
                    {
                    }
                    else if (modostampa == "STM") //DIRETTA
                    {
                        try
                        {
                            // First throws if no installed printer is the default. The exception
                            // is caught just below and reported, and the form still closes.
                            RPTW.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            RPTW.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // This prints one copy with no collation, and page bounds 0 to 0 print
                            // all pages.
                            RPTW.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                    else if (modostampa == "EXC") //EXCEL
                    {
                        string nomeMetodo = MethodBase.GetCurrentMethod().Name;
                        // The suggested Excel name comes from the method name, year and
                        // competition, while the PDF uses the coded document name.
                        string nomeFile = nomeMetodo + "_" + AnnoM + "_" + GaraM + ".xls";

                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = nomeFile;

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    RPTW.ExportToDisk(ExportFormatType.Excel, sfd.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }
                        this.Close();
                    }
                    else if (modostampa == "PDF") //PDF
                    {
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "PDF (*.pdf)|*.pdf";
                            sfd.DefaultExt = "pdf";
                            sfd.AddExtension = true;
                            sfd.FileName = filename; // Imposta il nome del file

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    RPTW.ExportToDisk(ExportFormatType.PortableDocFormat, sfd.FileName);
                                    MessageBox.Show("Report esportato correttamente in PDF!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione in PDF: " + ex.Message);
                                }
                            }
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // S holds the last SQL assigned, so the log shows which query step was reached
                // when the failure happened. An empty anno or gara is logged as "0".
                scrivilog(MethodBase.GetCurrentMethod().Name, err.Message + " " + S, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

#if DOPPIONE // stesso metodo compilato in Form1.StatiniIssf.cs
        private DataTable queryConParametri(string sql, MySql.Data.MySqlClient.MySqlConnection conn, params MySqlParameter[] parametri)
        {
            DataTable dt = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                // The parameters are attached to the command here, so each MySqlParameter instance
                // should be used for one call only.
                cmd.Parameters.AddRange(parametri);
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    // Fill opens and closes the connection only if it is closed; here the caller's
                    // open connection is reused and left open.
                    da.Fill(dt);
                }
            }
            return dt;
        }
#endif
    }
}
