/*
 * Builds a results report for one event from series J1 to J5 plus a shoot-off series B. Connection
 * settings come from an ini file and are decrypted, and the event's year, match and group are
 * parsed from a print-header description. The registration and battery rows are then pivoted into
 * one row per athlete, with one column per target, a hit total, a shoot-off tie-break value and a
 * rank. Three subreports are filled with a header row, a fixed note and a generated file name. The
 * output mode decides whether the report stays in the viewer, goes to the default printer, or is
 * exported to Excel or PDF. Every parametrised query goes through queryConParametri on the one
 * open connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GestGareC_Stampe;
using MySql.Data.MySqlClient;
using System.Drawing.Printing;
using CrystalDecisions.CrystalReports.Engine;
namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs the whole pipeline in one pass on a single connection. Any exception from a query,
        /// a missing row or a conversion ends in the outer catch, which logs the error and shows a
        /// generic message.
        /// </summary>
        private void FinalResultsSkeet8_MED()
        {

            // Declared outside the try block so the catch can log whichever statement was assigned
            // last, which points to the query that was running when the failure happened.
            string sqlstm = "";

            IniFile ini = new IniFile("GestGareCMySQL.ini");

            // Each setting is read from the "Generale" section and passed through AES_Decrypt
            // before it is used in the connection string.
            string server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");



            string database = "";
            string sslmode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // The database is fixed to gestgaredb, and the queries also qualify their tables with
            // that schema. SslMode=Required is added when SSLMode is "S" or empty. Any other value
            // leaves the option out, so the driver default applies.
            string cnstr = "server=" + server + ";database=gestgaredb;uid=" + utente + ";port=" + porta
                + ";UseCompression=True" + ";Pwd=" + password + ";" + ((sslmode == "S" || sslmode == "") ? "SslMode=Required;" : "");

            try
            {
                // The using block closes the connection on every exit path, including when an
                // exception propagates to the outer catch.
                using (MySqlConnection cn = new MySqlConnection(cnstr))
                {
                    cn.Open();
                    sqlstm = @"select * from gestgaredb.stampetestata where id = @p0";

                    // The id is bound as @p0. If no header row exists, Rows[0] throws and
                    // processing stops in the catch.
                    DataTable dsti = queryConParametri(sqlstm, cn, id);
                    string desti = dsti.Rows[0]["Descrizione"].ToString();
                    // The description is expected as hyphen-separated parts, so "X - Y - Z" gives
                    // anno "X", gara "Y" and gruppo "Z" after trimming. Parts that are missing
                    // become empty strings, and any parts after the third are ignored.
                    string[] desparti = desti.Split('-');
                    string anno = desparti.Length > 0 ? desparti[0].Trim() : "";
                    string gara = desparti.Length > 1 ? desparti[1].Trim() : "";
                    string gruppo = desparti.Length > 2 ? desparti[2].Trim() : "";


                    // Positions are joined to registrations on both Progressivo and Reiscrizione,
                    // and to batteries on IDBatteria. Only series J1 to J5 and B are kept, and
                    // registrations must belong to the same IDGara as the battery. The name
                    // ordering decides the order in which athletes are first added in the pivot
                    // below.
                    sqlstm = @"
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
                                AND gestgaredb.batterie.Anno = @p0
                                AND gestgaredb.batterie.Gara = @p1
                                AND gestgaredb.batterie.Gruppo = @p2
                                AND gestgaredb.iscrizioni.IdGara = gestgaredb.batterie.IDGara
                           ORDER BY 
                                    gestgaredb.iscrizioni.Cognome_Nome";

                    // Arguments are bound positionally as @p0, @p1 and @p2, so their order must
                    // match the placeholders for Anno, Gara and Gruppo.
                    DataTable dtGara = queryConParametri(sqlstm, cn, anno, gara, gruppof);

                    // This is the table later given to the report's DataTable1. It holds one row
                    // per athlete, with event identifiers, identity fields, per-target columns,
                    // the total and the shoot-off fields.
                    DataTable dtOutputResult = new DataTable();
                    dtOutputResult.Columns.Add("Anno");
                    dtOutputResult.Columns.Add("Gara");
                    dtOutputResult.Columns.Add("Gruppo");
                    dtOutputResult.Columns.Add("Rank");
                    dtOutputResult.Columns.Add("Bib No");
                    dtOutputResult.Columns.Add("Name");
                    dtOutputResult.Columns.Add("Nat");

                    // The loops create PrimaFase1 to 12, SecondaFase1 to 12, and TerzaFase,
                    // QuartaFase and QuintaFase 1 to 4, giving 36 per-target columns. The pivot
                    // below fills them with the same limits.
                    for (int i = 1; i < 13; i++)
                    {
                        dtOutputResult.Columns.Add("PrimaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 13; i++)
                    {
                        dtOutputResult.Columns.Add("SecondaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 5; i++)
                    {
                        dtOutputResult.Columns.Add("TerzaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 5; i++)
                    {
                        dtOutputResult.Columns.Add("QuartaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 5; i++)
                    {
                        dtOutputResult.Columns.Add("QuintaFase" + i.ToString().Trim());
                    }


                    // Total is typed int so the DataView sort compares it numerically. As text,
                    // "9" would sort above "10".
                    dtOutputResult.Columns.Add("Total", typeof(int));
                    // Holds the shoot-off hits followed by the optional status text, and is left
                    // empty when the athlete has no B result.
                    dtOutputResult.Columns.Add("Shoot-Off");


                    // Aggiungi colonna fittizia
                    dtOutputResult.Columns.Add("TotaleFittizzio", typeof(int));


                    // --- Inizializza le strutture per la stampa ---

                    // 1. DataTable per la variabile anDrProg (La griglia)
                    DataTable anDrProg = new DataTable();
                    // This grid holds a single row of header fields for subreport 0.
                    anDrProg.Columns.Add("Sede");
                    anDrProg.Columns.Add("Disciplina");
                    anDrProg.Columns.Add("Nome_Evento");
                    anDrProg.Columns.Add("Gruppo");
                    anDrProg.Columns.Add("Match");
                    anDrProg.Columns.Add("Data");
                    anDrProg.Columns.Add("Ora_Inizio");
                    anDrProg.Columns.Add("Titolo");
                    anDrProg.Columns.Add("REVISED");

                    // 2. DataTable per il subreport (Intestazione/Tabella)
                    DataTable revisedTable = new DataTable();
                    // A one-column, one-row table for subreport 1.
                    revisedTable.Columns.Add("Note");

                    // 3. File Name Table per l'ultimo subreport
                    DataTable anDrFile = new DataTable();
                    // Holds the generated file-name line for subreport 2.
                    anDrFile.Columns.Add("Nome_File");

                    // ------------------------------------------------------------

                    DataTable dtTempo = new DataTable();
                    // An intermediate pivot with one row per athlete. For each series it stores
                    // the raw target string and the hit count, while B stores only hits. Its Rank
                    // column is never filled, because the rank is computed on the output table
                    // after sorting.
                    dtTempo.Columns.Add("Rank");
                    dtTempo.Columns.Add("Bib No");
                    dtTempo.Columns.Add("Tiratore");
                    dtTempo.Columns.Add("Naz");
                    dtTempo.Columns.Add("SerieJ1");
                    dtTempo.Columns.Add("BuoniJ1");
                    dtTempo.Columns.Add("SerieJ2");
                    dtTempo.Columns.Add("BuoniJ2");
                    dtTempo.Columns.Add("SerieJ3");
                    dtTempo.Columns.Add("BuoniJ3");
                    dtTempo.Columns.Add("SerieJ4");
                    dtTempo.Columns.Add("BuoniJ4");
                    dtTempo.Columns.Add("SerieJ5");
                    dtTempo.Columns.Add("BuoniJ5");
                    dtTempo.Columns.Add("BuoniB");

                    // Dizionario un atleta – una sola riga
                    Dictionary<string, DataRow> atletiMap = new Dictionary<string, DataRow>();

                    // Pivot pass: each joined row carries one series result, and it is merged into
                    // its athlete's single row.
                    foreach (DataRow row in dtGara.Rows)
                    {
                        string nome = row["Cognome_Nome"].ToString();

                        // Se atleta non esiste → crea riga
                        if (!atletiMap.ContainsKey(nome))
                        {
                            // Athletes are keyed by Cognome_Nome, so rows with the same name
                            // string merge into one line. The first row seen supplies Bib No (from
                            // Pettorale) and the nation. Later rows only fill series columns.
                            DataRow nuovaRiga = dtTempo.NewRow();
                            nuovaRiga["Bib No"] = row["Pettorale"].ToString();
                            nuovaRiga["Tiratore"] = nome;
                            nuovaRiga["Naz"] = row["Nazione"].ToString();
                            dtTempo.Rows.Add(nuovaRiga);
                            atletiMap[nome] = nuovaRiga;
                        }

                        DataRow riga = atletiMap[nome];

                        // The series code is trimmed and uppercased before comparison, so " j2"
                        // still matches J2. If a series appears twice for one athlete, the later
                        // row overwrites the earlier one.
                        string serie = row["Serie"].ToString().Trim().ToUpper();
                        // Piattelli1 holds a per-target string that is later split one character
                        // per column. Buoni holds the hit count for that series.
                        string piattelli = row["Piattelli1"].ToString();
                        string buoni = row["Buoni"].ToString();

                        if (serie == "J1")
                        {
                            riga["SerieJ1"] = piattelli;
                            riga["BuoniJ1"] = buoni;
                        }
                        else if (serie == "J2")
                        {
                            riga["SerieJ2"] = piattelli;
                            riga["BuoniJ2"] = buoni;
                        }
                        else if (serie == "J3")
                        {
                            riga["SerieJ3"] = piattelli;
                            riga["BuoniJ3"] = buoni;
                        }
                        else if (serie == "J4")
                        {
                            riga["SerieJ4"] = piattelli;
                            riga["BuoniJ4"] = buoni;
                        }
                        else if (serie == "J5")
                        {
                            riga["SerieJ5"] = piattelli;
                            riga["BuoniJ5"] = buoni;
                        }
                        else if (serie == "B")
                        {
                            // For series B only the hit count is kept. It drives both the
                            // Shoot-Off text and the TotaleFittizzio tie-break.
                            riga["BuoniB"] = buoni;
                        }
                    }


                    // Second pass: each pivoted athlete becomes one output row carrying the event
                    // identifiers parsed from the description.
                    foreach (DataRow row in dtTempo.Rows)
                    {

                        DataRow newRow = dtOutputResult.NewRow();

                        newRow["Anno"] = anno;
                        newRow["Gara"] = gara;
                        newRow["Gruppo"] = gruppo;

                        newRow["Bib No"] = row["Bib No"];
                        // The stored name is reformatted by FormattaNomeISSF before display.
                        newRow["Name"] = FormattaNomeISSF(row["Tiratore"].ToString());
                        newRow["Nat"] = row["Naz"];
                        //Colonne Prima fase
                        string j1 = row["SerieJ1"].ToString();
                        // Each character of the series string goes into its own column, up to the
                        // string length or 12. For example, "1101" sets PrimaFase1 to 4 to "1",
                        // "1", "0" and "1" and leaves PrimaFase5 to 12 null. Characters beyond the
                        // twelfth are dropped.
                        for (int i = 0; i < j1.Length && i < 12; i++)
                        {
                            newRow["PrimaFase" + (i + 1).ToString()] =
                                      j1[i].ToString();
                        }

                        //Colonne Seconda fase
                        string j2 = row["SerieJ2"].ToString();
                        for (int i = 0; i < j2.Length && i < 12; i++)
                        {
                            newRow["SecondaFase" + (i + 1).ToString()] =
                                      j2[i].ToString();
                        }

                        //Colonne Terza fase
                        string j3 = row["SerieJ3"].ToString();
                        // J3 to J5 each have only four columns, so only the first four characters
                        // of these strings are used.
                        for (int i = 0; i < j3.Length && i < 4; i++)
                        {
                            newRow["TerzaFase" + (i + 1).ToString()] =
                                      j3[i].ToString();
                        }

                        //Colonne Quarta fase
                        string j4 = row["SerieJ4"].ToString();
                        for (int i = 0; i < j4.Length && i < 4; i++)
                        {
                            newRow["QuartaFase" + (i + 1).ToString()] =
                                      j4[i].ToString();
                        }

                        //Colonne Quinta fase
                        string j5 = row["SerieJ5"].ToString();
                        for (int i = 0; i < j5.Length && i < 4; i++)
                        {
                            newRow["QuintaFase" + (i + 1).ToString()] =
                                      j5[i].ToString();
                        }

                        // Calcola il totale: somma degli interi di BuoniJ1-J5
                        int buoniTotal = 0;
                        // Hits that are empty or not numeric count as 0. For example, J1 "23", J2
                        // "24", J3 "4", J4 "3" and an empty J5 give a total of 54. Series B is
                        // deliberately not part of Total.
                        if (int.TryParse(row["BuoniJ1"]?.ToString(), out int j1Val)) buoniTotal += j1Val;
                        if (int.TryParse(row["BuoniJ2"]?.ToString(), out int j2Val)) buoniTotal += j2Val;
                        if (int.TryParse(row["BuoniJ3"]?.ToString(), out int j3Val)) buoniTotal += j3Val;
                        if (int.TryParse(row["BuoniJ4"]?.ToString(), out int j4Val)) buoniTotal += j4Val;
                        if (int.TryParse(row["BuoniJ5"]?.ToString(), out int j5Val)) buoniTotal += j5Val;
                        newRow["Total"] = buoniTotal;


                        // --- Shoot-Off e Totale Fittizzio ---
                        string buoniB = row["BuoniB"]?.ToString()?.Trim() ?? "";
                        // The status description is looked up once per athlete. It is shown only
                        // when a shoot-off result exists.
                        string statusdes = "";
                        string _anno = anno?.ToString()?.Trim() ?? "";
                        string _gara = gara?.ToString()?.Trim() ?? "";
                        string cognomeNome = row["Tiratore"]?.ToString()?.Trim() ?? "";
                        // Registrations are matched by year, match and exact name. The LEFT JOIN
                        // still returns a row when no status code matches, with DesBreve null.
                        // Only the first returned row is used.
                        sqlstm = "SELECT gestgaredb.Tabstatus.DesBreve FROM gestgaredb.iscrizioni LEFT JOIN gestgaredb.Tabstatus ON gestgaredb.Tabstatus.Codice = gestgaredb.iscrizioni.Status WHERE gestgaredb.iscrizioni.anno = @p0 AND gestgaredb.iscrizioni.gara = @p1 AND gestgaredb.iscrizioni.Cognome_Nome = @p2";
                        DataTable dtstatus = queryConParametri(sqlstm, cn, _anno, _gara, cognomeNome);
                        if (dtstatus.Rows.Count > 0)
                        {
                            var statusVal = dtstatus.Rows[0]["DesBreve"];
                            // A null or blank DesBreve leaves statusdes empty, so no trailing text
                            // is appended.
                            if (statusVal != DBNull.Value && !string.IsNullOrWhiteSpace(statusVal.ToString()))
                                statusdes = statusVal.ToString().Trim();
                        }


                        // With B hits "3" and status "X", the cell becomes "+3  X", with two
                        // spaces before the status. Without B hits the cell is an empty string
                        // even when a status exists.
                        if (!string.IsNullOrWhiteSpace(buoniB))
                        {
                            newRow["Shoot-Off"] = "+" + buoniB;
                            if (!string.IsNullOrWhiteSpace(statusdes))
                                newRow["Shoot-Off"] = newRow["Shoot-Off"]?.ToString() + "  " + statusdes;
                        }
                        else
                        {
                            newRow["Shoot-Off"] = "";
                        }

                        // The tie-break packs the total and the shoot-off hits into one number:
                        // Total 54 with B "3" gives 5403. Athletes without a B result keep
                        // TotaleFittizzio null.
                        if (!string.IsNullOrWhiteSpace(buoniB))
                        {
                            int totale = 0;
                            int.TryParse(newRow["Total"]?.ToString(), out totale);

                            int buoni_b = 0;
                            int.TryParse(buoniB, out buoni_b);
                            newRow["TotaleFittizzio"] = (totale * 100) + buoni_b;
                        }



                        dtOutputResult.Rows.Add(newRow);

                    }

                    // Setting the DefaultView sort does not reorder Rows itself. ToTable copies
                    // the rows in the sorted order, which is why the table variable is replaced.
                    // Within equal totals, a higher shoot-off value comes first.
                    DataView dv = dtOutputResult.DefaultView;
                    // Ordinamento: prima per Total DESC, poi per TotaleFittizzio DESC
                    dv.Sort = "Total DESC, TotaleFittizzio DESC";
                    dtOutputResult = dv.ToTable();

                    // Ricalcolo del Rank dopo l'ordinamento
                    int currentRank = 1;
                    // Rank is simply the position after sorting, starting at 1, so tied rows still
                    // get distinct consecutive ranks.
                    foreach (DataRow row in dtOutputResult.Rows)
                    {
                        row["Rank"] = currentRank.ToString();
                        currentRank++;
                    }

                    // The report document is attached to the viewer and its main table is bound to
                    // the sorted results.
                    FinalResults8Skeet_Mediterraneo_RPT crDoc = new FinalResults8Skeet_Mediterraneo_RPT();
                    crptw.ReportSource = crDoc;
                    crDoc.Database.Tables["DataTable1"].SetDataSource(dtOutputResult);

                    // ------------------ POPOLAMENTO SUBREPORT -------------------
                    sqlstm = "select * from programma where Anno = @p0 and Gara = @p1";
                    // Programme data for the year and match. If no row exists, Rows[0] on the next
                    // line throws and processing ends in the catch.
                    DataTable dtprogramma = queryConParametri(sqlstm, cn, anno, gara);
                    sqlstm = "select Descrizione from tabspecialita where Codice = @p0";
                    // Looks up the specialty description from the programme's trimmed Specialita
                    // code. It is used below for the event name and the file code.
                    DataTable dtDesint = queryConParametri(sqlstm, cn, dtprogramma.Rows[0]["Specialita"].ToString().Trim());
                    sqlstm = "select * from impostazioni";
                    DataTable dtIMP = query(sqlstm, cn);

                    string gendesc = "";
                    // The group description feeds the event name and, through MEN or WOMEN, the
                    // gender letter of the file name.
                    sqlstm = "SELECT Descrizione FROM gestgaredb.gruppi WHERE Anno = @p0 AND Gara = @p1 AND Gruppo = @p2";
                    DataTable dtgruppi = queryConParametri(sqlstm, cn, anno, gara, gruppof);
                    if (dtgruppi.Rows.Count > 0 && dtgruppi.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        gendesc = dtgruppi.Rows[0]["Descrizione"].ToString().Trim();
                    }
                    string tipogara = "";
                    // Two stored descriptions are renamed, matching case-insensitively. Any other
                    // description is used exactly as stored, and a missing one leaves tipogara
                    // empty.
                    if (dtDesint.Rows.Count > 0 && dtDesint.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        tipogara = dtDesint.Rows[0]["Descrizione"].ToString().Trim();
                        // Mappatura per corrispondere alle discipline previste
                        if (tipogara.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                        {
                            tipogara = "Trap";
                        }
                        else if (tipogara.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                        {
                            tipogara = "Skeet";
                        }
                    }



                    // Popola anDrProg
                    DataRow progRow = anDrProg.NewRow();
                    progRow["Sede"] = "Torricella Municipal Sport Facility";
                    progRow["Disciplina"] = "Shooting - Shotgun";
                    // Combines the discipline and the group, for example "Skeet" plus "MEN" gives
                    // "Skeet MEN".
                    progRow["Nome_Evento"] = tipogara + " " + gendesc;
                    // Fixed to "Final". The prefix logic further down reads this value back.
                    progRow["Gruppo"] = "Final";
                    progRow["Match"] = "";

                    // Takes the first J1 battery found for the year and match, without a group
                    // filter. Convert.ToDateTime throws on a null Data value.
                    sqlstm = "SELECT Data FROM gestgaredb.batterie WHERE Anno = @p0 AND Gara = @p1 AND Serie = 'J1'";

                    DataTable dtdata = queryConParametri(sqlstm, cn, anno, gara);
                    if (dtdata.Rows.Count > 0)
                    {
                        DateTime dataVal = Convert.ToDateTime(dtdata.Rows[0]["Data"]);
                        // Formatted with en-US culture as abbreviated weekday, two-digit day,
                        // abbreviated month and four-digit year, then uppercased.
                        progRow["Data"] = dataVal.ToString("ddd dd MMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    }
                    else
                    {
                        progRow["Data"] = "";
                    }

                    sqlstm = "SELECT orario FROM gestgaredb.batterie WHERE Anno = @p0 AND Gara = @p1 AND Serie = 'J1'";

                    DataTable dtorario = queryConParametri(sqlstm, cn, anno, gara);
                    if (dtorario.Rows.Count > 0)
                    {
                        // The time value is inserted as stored after the "Start time " prefix. It
                        // is left empty when no J1 battery row exists.
                        progRow["Ora_Inizio"] = "Start time " + dtorario.Rows[0]["orario"].ToString();
                    }
                    else
                    {
                        progRow["Ora_Inizio"] = "";
                    }

                    progRow["Titolo"] = "RESULTS";
                    DateTime adesso = DateTime.Now;
                    // The revision stamp uses the current local time, with the same day and month
                    // layout as the match date plus a 24-hour HH:mm time.
                    string giorno = adesso.ToString("ddd", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    string mese = adesso.ToString("MMM", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    string RevisedData = giorno + " " + adesso.ToString("dd") + " " + mese + " " + adesso.ToString("yyyy") + " " + adesso.ToString("HH:mm");

                    // The line break puts "REVISED" and the timestamp on two lines in the header
                    // cell.
                    progRow["REVISED"] = "REVISED" + Environment.NewLine + RevisedData;

                    anDrProg.Rows.Add(progRow);

                    // Subreport di intestazione (index 0)
                    crDoc.Subreports[0].SetDataSource(anDrProg);

                    // Popola RevisedTable (subreport index 1, "Revised start list")
                    DataRow revisedRow = revisedTable.NewRow();
                    revisedRow["Note"] = "Revised start list";
                    revisedTable.Rows.Add(revisedRow);
                    // Subreports are addressed by index: 0 is the header, 1 is the note and 2 is
                    // the file name. The tables must be assigned to matching indexes in the report
                    // layout.
                    crDoc.Subreports[1].SetDataSource(revisedTable);

                    // Popola FileNameTable (anDrFile)
                    string tipogen = "-";
                    // MEN gives "M" and WOMEN gives "W", compared case-insensitively. Any other
                    // group description gives "-".
                    if (gendesc.Equals("MEN", StringComparison.OrdinalIgnoreCase))
                    {
                        tipogen = "M";
                    }
                    else if (gendesc.Equals("WOMEN", StringComparison.OrdinalIgnoreCase))
                    {
                        tipogen = "W";
                    }

                    string codicename = "";
                    // The code block depends on the mapped discipline and on the W gender letter.
                    // "Mixed Team" matches only when the specialty is stored under that text,
                    // because the mapping above never produces it.
                    if (tipogara.Equals("Skeet", StringComparison.OrdinalIgnoreCase))
                    {
                        if (tipogen == "W")
                        {
                            codicename = "SK125W------------";
                        }
                        else
                        {
                            codicename = "SK125-------------";
                        }
                    }
                    else if (tipogara.Equals("Trap", StringComparison.OrdinalIgnoreCase))
                    {
                        if (tipogen == "W")
                        {
                            codicename = "TR125W------------";
                        }
                        else
                        {
                            codicename = "TR125-------------";
                        }
                    }
                    else if (tipogara.Equals("Mixed Team", StringComparison.OrdinalIgnoreCase))
                    {
                        codicename = "TEMTR-------------";
                    }
                    else
                    {
                        codicename = "------------------";
                    }



                    // Gruppo was set to "Final" above, so this yields "FNL-".
                    string tipogru = progRow["Gruppo"]?.ToString().Trim() ?? "";
                    string tipopre = "";
                    if (tipogru.Equals("Qualification", StringComparison.OrdinalIgnoreCase))
                    {
                        tipopre = "QUAL";
                    }
                    else if (tipogru.Equals("Final", StringComparison.OrdinalIgnoreCase))
                    {
                        tipopre = "FNL-";
                    }
                    else
                    {
                        tipopre = "----";
                    }

                    string pre = "--------";
                    string donna = "C73";
                    string fnm2 = "1.0";
                    // For example, a women's skeet final builds "SHO" + "W" + "SK125W------------"
                    // + "FNL-" + "--------" + "_C73.pdf".
                    string fnm1 = "SHO" + tipogen + codicename + tipopre + pre + "_" + donna + ".pdf";
                    DataRow fileRow = anDrFile.NewRow();
                    // The printed line adds a space and fnm2 after the name, while the PDF save
                    // dialog proposes fnm1 alone.
                    fileRow["Nome_File"] = fnm1 + " " + fnm2;
                    anDrFile.Rows.Add(fileRow);
                    // L'ultimo subreport è quello del nome file
                    crDoc.Subreports[2].SetDataSource(anDrFile);

                    // ------------------ FINE POPOLAMENTO SUBREPORT -------------------

                    // To force reload the created report
                    crptw.ReportSource = null;
                    // The source is cleared on the line before and reassigned here so the viewer
                    // reloads the document after the subreport data is set.
                    crptw.ReportSource = crDoc;

                    // With "ANT" the report simply stays in the viewer. A value matching none of
                    // the branches behaves the same way.
                    if (modostampa == "ANT")
                    {


                    }
                    else if (modostampa == "STM")
                    {

                        try
                        {
                            // First throws when no installed printer is the default. The catch
                            // then shows the error and the form still closes.
                            crDoc.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters
                                                     .Cast<string>()
                                                     .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            crDoc.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // Prints one uncollated copy. A page range of 0 to 0 prints all pages.
                            crDoc.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show($"Errore durante la stampa: {ex.Message}");
                        }
                        // The form closes whether or not printing succeeded.
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {

                        // Esportazione in Excel
                        string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        // The suggested name is built from the running method's name, the year and
                        // the match.
                        string fileName = $"{methodName}_{anno}_{gara}.xls";

                        using (SaveFileDialog save = new SaveFileDialog())
                        {
                            save.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            save.FileName = fileName;
                            // If the dialog is cancelled nothing is exported, but the form still
                            // closes below.
                            if (save.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    crDoc.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.Excel, save.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show($"Errore durante l'esportazione: {ex.Message}");
                                }
                            }
                        }
                        this.Close();
                    }
                    else if (modostampa == "PDF")
                    {

                        // Esportazione in PDF
                        using (SaveFileDialog save = new SaveFileDialog())
                        {
                            save.Filter = "PDF (*.pdf)|*.pdf";
                            // AddExtension with DefaultExt appends ".pdf" when the chosen name
                            // lacks it.
                            save.DefaultExt = "pdf";
                            save.AddExtension = true;
                            save.FileName = fnm1;
                            if (save.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    crDoc.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, save.FileName);
                                    MessageBox.Show("Report esportato correttamente in PDF!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show($"Errore durante l'esportazione in PDF: {ex.Message}");
                                }
                            }
                        }
                        this.Close();

                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the error message and the last statement text. An empty
                // year or match is written to the log as "0".
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sqlstm, (anno == "" ? "0": anno), (gara==""?"0":gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");            }
        }

        private DataTable queryConParametri(string sqlstm, MySqlConnection cn, params object[] valori)
        {
            using (MySqlCommand cmd = new MySqlCommand(sqlstm, cn))
            {
                for (int i = 0; i < valori.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i.ToString(), valori[i] ?? DBNull.Value);
                }
                DataTable dt = new DataTable();
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
                return dt;
            }
        }
    }
}
