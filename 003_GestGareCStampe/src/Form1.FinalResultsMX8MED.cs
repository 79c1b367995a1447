/*
 * Builds the mixed-team final results report. It first reads encrypted connection settings from an
 * ini file, then looks up a print header by id to get year, competition and group. Next it loads
 * every shooter's X1, X2, X3 and SD series. These rows are pivoted per shooter, spread into
 * per-target columns and totalled, then grouped by the Nat value to get cumulative team totals and
 * team shoot-off sums; those drive the sort and the Rank numbering. The sorted table feeds the
 * main report and three subreports get a header, a note and a file-name row, after which
 * modostampa chooses preview, printing, Excel or PDF export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Data.OleDb;
using MySql.Data.MySqlClient;

using static GestGareC_Controller.Functions;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Form-level year and competition; inside FinalResultsMX8_MED they are shadowed by locals,
        /// so only the error log in the catch block reads these fields.
        /// </summary>
        public string anno;
        public string gara;

        /// <summary>
        /// Key of the stampetestata row whose Descrizione supplies year, competition and group; it
        /// must be set before FinalResultsMX8_MED runs.
        /// </summary>
        public string id;

        /// <summary>
        /// Output mode checked at the end of FinalResultsMX8_MED: "STM" prints, "EXC" and "PDF"
        /// export, while "ANT" or any other value only leaves the report in the viewer.
        /// </summary>
        public string modostampa;
        /// <summary>
        /// Runs every query on one open connection; any exception before or during the output
        /// switch lands in the outer catch, which logs it and shows a generic message.
        /// </summary>
        private void FinalResultsMX8_MED()
        {
            string sqlText = "";

            var iniFile = new IniFile("GestGareCMySQL.ini");

            // Every ini value from section Generale is stored encrypted and goes through
            // AES_Decrypt with the same key before use.
            String server = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            String user = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            String password = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            String porta = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslm = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is appended when SSLMode decrypts to "S" or to an empty string; any
            // other value omits the option and leaves the driver's own default.
            string connectionString = "server=" + server + ";database=gestgaredb;uid=" + user + ";port=" + porta + ";UseCompression=True;Pwd=" + password + ";" + ((sslm == "S" || sslm.Equals("") ? "SslMode=Required;" : ""));

            try
            {
                // This single connection is handed to every queryParametri call and is disposed
                // only after the output switch has finished.
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();

                    sqlText = "select * from gestgaredb.stampetestata where id = @id";
                    DataTable dtdescr = queryParametri(sqlText, conn, new MySqlParameter("@id", id));

                    // Rows[0] expects the id to exist; with no matching header row it throws and
                    // the outer catch reports the failure.
                    string descr = dtdescr.Rows[0]["Descrizione"].ToString();
                    // Descrizione is expected as year-competition-group; for "10 - 3 - B" the
                    // trimmed parts give anno "10", gara "3", gruppo "B". Missing parts become
                    // empty strings and parts after the third are ignored.
                    string[] parti = descr.Split('-');

                    string anno = parti.Length > 0 ? parti[0].Trim() : "";
                    string gara = parti.Length > 1 ? parti[1].Trim() : "";
                    string gruppo = parti.Length > 2 ? parti[2].Trim() : "";

                    // Positions are joined to registrations on Progressivo plus Reiscrizione and
                    // to heats on IDBatteria. Only series X1, X2, X3 and SD are kept, and the
                    // registration must belong to the heat's IDGara. Ordering by name makes the
                    // pivot rows come out alphabetically.
                    sqlText = @"
                             SELECT 
                                   gestgaredb.iscrizioni.Cognome_Nome,
                                   gestgaredb.iscrizioni.Squadra,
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
                                    gestgaredb.batterie.Serie IN ('X1', 'X2', 'X3' ,'SD')
                                AND gestgaredb.batterie.Anno = @anno
                                AND gestgaredb.batterie.Gara = @gara
                                AND gestgaredb.iscrizioni.IdGara = gestgaredb.batterie.IDGara
                           ORDER BY 
                                    gestgaredb.iscrizioni.Cognome_Nome";


                    DataTable dtele = queryParametri(sqlText, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));


                    // Main report table with one row per shooter; most columns are strings, and
                    // the int-typed ones are those used for totals and sorting.
                    DataTable dtExport = new DataTable();
                    dtExport.Columns.Add("Anno");
                    dtExport.Columns.Add("Gara");
                    dtExport.Columns.Add("Gruppo");
                    dtExport.Columns.Add("Rank");
                    dtExport.Columns.Add("Bib No");
                    dtExport.Columns.Add("Name");
                    dtExport.Columns.Add("Nat");
                    // PrimaFase1..10 receive the characters of the X1 string one by one;
                    // SecondaFase1..5 and TerzaFase1..5 do the same for X2 and X3.
                    for (int i = 1; i < 11; i++)
                    {
                        dtExport.Columns.Add("PrimaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 6; i++)
                    {
                        dtExport.Columns.Add("SecondaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 6; i++)
                    {
                        dtExport.Columns.Add("TerzaFase" + i.ToString().Trim());
                    }
                    // QuintaFase1..4 hold a team's cumulative totals after each stage and
                    // QuintaFase5 holds its final total, which is typed int so the sort compares
                    // numerically.
                    dtExport.Columns.Add("QuintaFase1");
                    dtExport.Columns.Add("QuintaFase2");
                    dtExport.Columns.Add("QuintaFase3");
                    dtExport.Columns.Add("QuintaFase4");
                    dtExport.Columns.Add("Total", typeof(int));
                    dtExport.Columns.Add("Shoot-Off");
                    // Filled only when a shoot-off score exists, as Total * 100 + shoot-off hits.
                    dtExport.Columns.Add("TotaleFittizzio", typeof(int));
                    dtExport.Columns.Add("QuintaFase5", typeof(int));
                    dtExport.Columns.Add("BuoniSD", typeof(int));
                    dtExport.Columns.Add("QuartaFase1");
                    // Team sum of shoot-off hits kept as an int purely for the secondary sort key;
                    // QuartaFase1 is its display text.
                    dtExport.Columns.Add("OrdineQuartaFase1", typeof(int));
                    dtExport.Columns.Add("Categoria");


                    // Single header row for Subreports[0].
                    var dtDetails = new DataTable();
                    dtDetails.Columns.Add("Sede");
                    dtDetails.Columns.Add("Disciplina");
                    dtDetails.Columns.Add("Nome_Evento");
                    dtDetails.Columns.Add("Gruppo");
                    dtDetails.Columns.Add("Match");
                    dtDetails.Columns.Add("Data");
                    dtDetails.Columns.Add("Ora_Inizio");
                    dtDetails.Columns.Add("Titolo");
                    dtDetails.Columns.Add("REVISED");


                    // Single note row for Subreports[1]; dtpdf below feeds Subreports[2] with the
                    // composed file name.
                    var dtNotes = new DataTable();
                    dtNotes.Columns.Add("Note");


                    var dtpdf = new DataTable();
                    dtpdf.Columns.Add("Nome_File");

                    // Intermediate table with one row per shooter, keyed by name through the
                    // tiratori dictionary; every column stays a string here.
                    DataTable pivot = new DataTable();
                    pivot.Columns.Add("Rank");
                    pivot.Columns.Add("Bib No");
                    pivot.Columns.Add("Tiratore");
                    pivot.Columns.Add("Nat");
                    pivot.Columns.Add("SerieX1");
                    pivot.Columns.Add("BuoniX1");
                    pivot.Columns.Add("SerieX2");
                    pivot.Columns.Add("BuoniX2");
                    pivot.Columns.Add("SerieX3");
                    pivot.Columns.Add("BuoniX3");
                    pivot.Columns.Add("BuoniSD");
                    pivot.Columns.Add("Categoria");

                    // Raggruppa i dati per tiratore
                    var tiratori = new Dictionary<string, DataRow>();

                    // Bib No, Nat and Categoria come from the first row seen for a name. Nat is
                    // filled from Squadra, not from Nazione. Two shooters with the same
                    // Cognome_Nome merge into one row, and a later row of the same series
                    // overwrites the earlier values.
                    foreach (DataRow r in dtele.Rows)
                    {
                        string nome = r["Cognome_Nome"].ToString();
                        if (!tiratori.ContainsKey(nome))
                        {
                            DataRow newRow = pivot.NewRow();
                            // Pettorale and the later Piattelli1 and Buoni come from the
                            // batterie_posizione.* columns.
                            newRow["Bib No"] = r["Pettorale"].ToString();
                            newRow["Tiratore"] = nome;
                            newRow["Nat"] = r["Squadra"].ToString();
                            newRow["Categoria"] = r["Categoria"].ToString().Trim();
                            pivot.Rows.Add(newRow);
                            tiratori[nome] = newRow;
                        }

                        DataRow current = tiratori[nome];
                        // Series is trimmed and uppercased before matching; a row with any other
                        // series still creates the shooter's pivot row but fills nothing.
                        string serie = r["Serie"].ToString().Trim().ToUpper();
                        // Piattelli1 is a per-target string whose characters become single
                        // columns; Buoni is the series hit count.
                        string piattelli = r["Piattelli1"].ToString();
                        string buoni = r["Buoni"].ToString();

                        if (serie == "X1")
                        {
                            current["SerieX1"] = piattelli;
                            current["BuoniX1"] = buoni;
                        }
                        else if (serie == "X2")
                        {
                            current["SerieX2"] = piattelli;
                            current["BuoniX2"] = buoni;
                        }
                        else if (serie == "X3")
                        {
                            current["SerieX3"] = piattelli;
                            current["BuoniX3"] = buoni;
                        }
                        else if (serie == "SD")
                        {
                            // A shoot-off contributes only its hit count; there is no per-target
                            // string for SD.
                            current["BuoniSD"] = buoni;
                        }
                    }

                    // Copia i dati da pivot a dtExport
                    foreach (DataRow r in pivot.Rows)
                    {
                        // One export row per pivot row, in the same order as the pivot.
                        DataRow newRow = dtExport.NewRow();
                        newRow["Anno"] = anno;
                        newRow["Gara"] = gara;
                        newRow["Gruppo"] = gruppo;
                        newRow["Bib No"] = r["Bib No"];
                        newRow["Name"] = r["Tiratore"];      // Tiratore -> Name
                        newRow["Categoria"] = r["Categoria"];
                        newRow["Nat"] = r["Nat"];

                        // BuoniSD (int)
                        int tmpInt;
                        // A missing shoot-off gives an empty string, which fails TryParse, so the
                        // int column gets DBNull rather than zero.
                        if (int.TryParse(r["BuoniSD"]?.ToString(), out tmpInt))
                            newRow["BuoniSD"] = tmpInt;
                        else
                            newRow["BuoniSD"] = DBNull.Value;

                        // ==== Copia dei nuovi campi: PrimaFase1..10 ====

                        string serieX1 = r["SerieX1"].ToString();
                        // Each character becomes one column value, so "10110" sets PrimaFase1 to
                        // "1", PrimaFase2 to "0" and so on. Characters past the tenth are dropped
                        // and a shorter string leaves the remaining columns null; X2 and X3 below
                        // stop at five.
                        for (int i = 0; i < serieX1.Length && i < 10; i++)
                        {
                            newRow["PrimaFase" + (i + 1).ToString()] = serieX1[i].ToString();
                        }

                        // ==== Copia dei nuovi campi: SecondaFase1..5 ====
                        string serieX2 = r["SerieX2"].ToString();
                        for (int i = 0; i < serieX2.Length && i < 5; i++)
                        {
                            newRow["SecondaFase" + (i + 1).ToString()] = serieX2[i].ToString();
                        }

                        string serieX3 = r["SerieX3"].ToString();
                        for (int i = 0; i < serieX3.Length && i < 5; i++)
                        {
                            newRow["TerzaFase" + (i + 1).ToString()] = serieX3[i].ToString();
                        }

                        // Only parseable series counts are added and a missing series counts as
                        // zero, so 8, 4 and 3 give Total 15; shoot-off hits are not included.
                        int totalBuoni = 0;
                        if (int.TryParse(r["BuoniX1"]?.ToString(), out int b1)) totalBuoni += b1;
                        if (int.TryParse(r["BuoniX2"]?.ToString(), out int b2)) totalBuoni += b2;
                        if (int.TryParse(r["BuoniX3"]?.ToString(), out int b3)) totalBuoni += b3;
                        newRow["Total"] = totalBuoni;

                        string buoniSD = r["BuoniSD"]?.ToString()?.Trim() ?? "";
                        string tiratore = r["Tiratore"]?.ToString()?.Trim() ?? "";
                        string desBreve = "";

                        // Status is looked up by name, year and competition, and only the first
                        // match is used. The LEFT JOIN yields a null DesBreve when the status code
                        // has no Tabstatus entry, and a null is skipped.
                        if (!string.IsNullOrWhiteSpace(tiratore))
                        {
                            sqlText = "SELECT gestgaredb.Tabstatus.DesBreve " +
                                      "FROM gestgaredb.iscrizioni " +
                                      "LEFT JOIN gestgaredb.Tabstatus ON gestgaredb.Tabstatus.Codice = gestgaredb.iscrizioni.Status " +
                                      "WHERE gestgaredb.iscrizioni.anno = @anno AND gestgaredb.iscrizioni.gara = @gara" +
                                      " AND gestgaredb.iscrizioni.Cognome_Nome = @nome";

                            DataTable dtStatus = queryParametri(sqlText, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara), new MySqlParameter("@nome", tiratore));
                            if (dtStatus.Rows.Count > 0 && dtStatus.Rows[0]["DesBreve"] != DBNull.Value)
                            {
                                desBreve = dtStatus.Rows[0]["DesBreve"]?.ToString()?.Trim() ?? "";
                            }
                        }

                        // Logica per Shoot-Off
                        if (!string.IsNullOrWhiteSpace(buoniSD) && !string.IsNullOrWhiteSpace(desBreve))
                        {
                            newRow["Shoot-Off"] = "+" + buoniSD + "  " + desBreve;
                        }
                        else if (!string.IsNullOrWhiteSpace(buoniSD))
                        {
                            newRow["Shoot-Off"] = "+" + buoniSD;
                        }
                        else if (!string.IsNullOrWhiteSpace(desBreve))
                        {
                            newRow["Shoot-Off"] = desBreve;
                        }
                        else
                        {
                            newRow["Shoot-Off"] = "";
                        }

                        // With Total 15 and shoot-off 3 this stores 1503; a shoot-off string that
                        // does not parse counts as zero.
                        if (!string.IsNullOrWhiteSpace(buoniSD))
                        {
                            int baseTotal = 0;
                            int sdVal = 0;
                            int.TryParse(newRow["Total"]?.ToString(), out baseTotal);
                            int.TryParse(buoniSD, out sdVal);
                            newRow["TotaleFittizzio"] = baseTotal * 100 + sdVal;
                        }


                        dtExport.Rows.Add(newRow);
                    }


                    // Calcolo QuintaFase per Nazione
                    var gruppiPerNazione = dtExport.AsEnumerable()
                                                   .GroupBy(r => r["Nat"].ToString());

                    // Each distinct Nat value is treated as one team, and every loop below applies
                    // to that team's rows.
                    foreach (var nazione in gruppiPerNazione)
                    {
                        int somma1 = 0, somma2 = 0, somma3 = 0, somma4 = 0;
                        int giorno1 = 0;


                        // Calcola il GIORNO 1 sommando i BuoniSD di tutti gli atleti della nazione
                        foreach (var row in nazione)
                        {

                            // Rows whose BuoniSD is DBNull fail the parse and add nothing to the
                            // team's shoot-off sum.
                            if (int.TryParse(row["BuoniSD"]?.ToString(), out int val))
                            {
                                giorno1 += val;
                            }
                        }
                        // Assegna il valore di GIORNO 1 a tutte le righe del gruppo
                        foreach (var row in nazione)
                        {
                            // Team members with shoot-off 2 and 3 both show "+5"; a zero sum shows
                            // an empty string, but the numeric sort column still stores 0.
                            if (giorno1 > 0)
                                row["QuartaFase1"] = "+" + giorno1;
                            else
                                row["QuartaFase1"] = "";
                            row["OrdineQuartaFase1"] = giorno1; // 👈 questo ci serve per l’ordinamento!

                        }

                        // Every member's per-target characters are parsed as single digits and
                        // summed by stage: PrimaFase1-5 into somma1, PrimaFase6-10 into somma2,
                        // then SecondaFase into somma3 and TerzaFase into somma4. Null or
                        // non-digit values add nothing.
                        foreach (var row in nazione)
                        {
                            for (int i = 1; i <= 5; i++)
                            {
                                if (int.TryParse(row["PrimaFase" + i].ToString(), out int val1)) somma1 += val1;
                            }
                            for (int i = 6; i <= 10; i++)
                            {
                                if (int.TryParse(row["PrimaFase" + i].ToString(), out int val1)) somma2 += val1;
                            }
                            for (int i = 1; i <= 5; i++)
                            {
                                if (int.TryParse(row["SecondaFase" + i].ToString(), out int val2)) somma3 += val2;
                            }
                            for (int i = 1; i <= 5; i++)
                            {
                                if (int.TryParse(row["TerzaFase" + i].ToString(), out int val3)) somma4 += val3;
                            }
                        }

                        // The totals are running sums, so stage sums 7, 6, 5 and 4 give 7, 13, 18
                        // and 22.
                        int primaTot = somma1;
                        int dopoPrima = primaTot + somma2;
                        int dopoSeconda = dopoPrima + somma3;
                        int dopoTerza = dopoSeconda + somma4;

                        foreach (var row in nazione)
                        {
                            row["QuintaFase1"] = primaTot;
                            // A stage whose running total equals the previous one, because its sum
                            // was zero, is left blank instead of repeating the figure; QuintaFase5
                            // always gets the final value.
                            if (dopoPrima != primaTot) row["QuintaFase2"] = dopoPrima;
                            else row["QuintaFase2"] = DBNull.Value;
                            if (dopoSeconda != dopoPrima) row["QuintaFase3"] = dopoSeconda;
                            else row["QuintaFase3"] = DBNull.Value;
                            if (dopoTerza != dopoSeconda) row["QuintaFase4"] = dopoTerza;
                            else row["QuintaFase4"] = DBNull.Value;
                            row["QuintaFase5"] = dopoTerza;
                        }
                    }

                    // Sorts by team total descending, then team shoot-off sum descending, then
                    // Categoria ascending; ToTable builds a new sorted table, which replaces
                    // dtExport.
                    var view = dtExport.DefaultView;
                    view.Sort = "QuintaFase5 DESC, OrdineQuartaFase1 DESC, Categoria";
                    dtExport = view.ToTable();

                    // Rank is the row's position after sorting, numbered from 1, so teammates with
                    // equal keys still get consecutive ranks.
                    int progrr = 1;
                    foreach (DataRow r in dtExport.Rows)
                    {
                        r["Rank"] = progrr.ToString();
                        progrr++;
                    }



                    // The report is attached to the viewer here and reattached further down once
                    // all subreport data is set.
                    FinalResults8MixedTeam_MEDITERRANEO_RPT report = new FinalResults8MixedTeam_MEDITERRANEO_RPT();
                    crptw.ReportSource = report;
                    report.Database.Tables["DataTable1"].SetDataSource(dtExport);

                    // Rows[0] expects a programma row for this year and competition; its
                    // Specialita code selects the discipline description.
                    sqlText = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable dt = queryParametri(sqlText, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    sqlText = "select Descrizione from tabspecialita where Codice = @codice";
                    DataTable dtspec = queryParametri(sqlText, conn, new MySqlParameter("@codice", dt.Rows[0]["Specialita"].ToString().Trim()));


                    sqlText = "select * from impostazioni";
                    DataTable dtcomp = query(sqlText, conn);

                    string nome_evento = "";
                    // Descriptions are matched case-insensitively, so FOSSA OLIMPICA becomes
                    // "Trap" and SKEET becomes "Skeet", and others stay as stored. With no
                    // description the event name is just " Mixed Team".
                    if (dtspec.Rows.Count > 0 && dtspec.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        nome_evento = dtspec.Rows[0]["Descrizione"].ToString().Trim();



                        if (nome_evento.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                        {
                            nome_evento = "Trap";
                        }
                        else if (nome_evento.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                        {
                            nome_evento = "Skeet";
                        }
                    }


                    // The venue, discipline and group texts are fixed strings, so Gruppo is always
                    // "Final".
                    DataRow newRow1 = dtDetails.NewRow();
                    newRow1["Sede"] = "Torricella Municipal Sport Facility";
                    newRow1["Disciplina"] = "Shooting - Shotgun";
                    newRow1["Nome_Evento"] = nome_evento + " Mixed Team";
                    newRow1["Gruppo"] = "Final";
                    newRow1["Match"] = "";

                    // The date is taken from the first X1 heat row; the en-US culture plus ToUpper
                    // yields uppercase English day and month abbreviations, and with no row it
                    // stays empty.
                    sqlText = "SELECT Data FROM gestgaredb.batterie WHERE Anno = @anno AND Gara = @gara AND Serie = 'X1'";
                    DataTable dtdata = queryParametri(sqlText, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    if (dtdata.Rows.Count > 0)
                    {
                        DateTime dbData = Convert.ToDateTime(dtdata.Rows[0]["Data"]);
                        newRow1["Data"] = dbData.ToString("ddd dd MMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    }
                    else
                    {
                        newRow1["Data"] = "";
                    }
                    // The start time comes from the first X1 heat row and is shown exactly as
                    // stored.
                    sqlText = "SELECT orario FROM gestgaredb.batterie WHERE Anno = @anno AND Gara = @gara AND Serie = 'X1'";
                    DataTable dtorario = queryParametri(sqlText, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    if (dtorario.Rows.Count > 0)
                    {
                        newRow1["Ora_Inizio"] = "Start time " + dtorario.Rows[0]["orario"].ToString();
                    }
                    else
                    {
                        newRow1["Ora_Inizio"] = "";
                    }
                    newRow1["Titolo"] = "RESULTS";

                    // The revision stamp uses the current local time; only the day and month
                    // abbreviations are forced to en-US and uppercase.
                    DateTime now = DateTime.Now;
                    string giorno = now.ToString("ddd", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    string mese = now.ToString("MMM", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    string risultato = giorno + " " + now.ToString("dd") + " " + mese + " " + now.ToString("yyyy") + " " + now.ToString("HH:mm");


                    // Voglio tutto su due righe come: “REVISED” + giorno + data + ora
                    newRow1["REVISED"] = "REVISED" + Environment.NewLine + risultato;


                    dtDetails.Rows.Add(newRow1);

                    // Subreports are addressed by index: 0 takes the header, 1 the note and 2 the
                    // file name.
                    report.Subreports[0].SetDataSource(dtDetails);


                    DataRow newRow3 = dtNotes.NewRow();
                    newRow3["Note"] = "Revised start list";
                    dtNotes.Rows.Add(newRow3);

                    report.Subreports[1].SetDataSource(dtNotes);

                    // The file name is built from fixed blocks plus a phase code taken from the
                    // header's Gruppo; because Gruppo is always "Final" here, the code resolves to
                    // "FNL-".
                    string EVC = "-";
                    string EJJJJCC = "TEMTR-------------";
                    string gruppoSotto = "";
                    if (dtDetails.Rows.Count > 0 && dtDetails.Rows[0]["Gruppo"] != DBNull.Value)
                    {
                        gruppoSotto = dtDetails.Rows[0]["Gruppo"].ToString().Trim();
                    }
                    string codiceFase = "";
                    if (gruppoSotto.Equals("Qualification", StringComparison.OrdinalIgnoreCase))
                    {
                        codiceFase = "QUAL";
                    }
                    else if (gruppoSotto.Equals("Final", StringComparison.OrdinalIgnoreCase))
                    {
                        codiceFase = "FNL-";
                    }
                    else
                    {
                        codiceFase = "----";
                    }
                    string bloccoFisso = "--------";
                    string C73 = "C73";
                    string VERSIONE = "1.0";
                    // VERSIONE is appended after a space only in the subreport text; the suggested
                    // PDF file name carries nomeFilePDF alone.
                    string nomeFilePDF = "SHO" + EVC + EJJJJCC + codiceFase + bloccoFisso + "_" + C73 + ".pdf";

                    DataRow newRow4 = dtpdf.NewRow();
                    newRow4["Nome_File"] = nomeFilePDF + " " + VERSIONE;
                    dtpdf.Rows.Add(newRow4);

                    report.Subreports[2].SetDataSource(dtpdf);

                    // Clearing and reassigning ReportSource makes the viewer reload the report
                    // with the subreport data now in place.
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;
                    /********************************************
                    Stampa Report
                    ********************************************/
                    switch (modostampa)
                    {
                        // No extra output; the report just stays in the viewer and the form stays
                        // open.
                        case "ANT":

                            break;
                        case "STM":
                            // Stampa diretta su stampante predefinita
                            try
                            {
                                // (facoltativo) imposta la stampante predefinita del sistema
                                report.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters
                                    .Cast<string>()
                                    .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                                // Prints one uncollated copy, with a 0, 0 page range that selects
                                // all pages.
                                report.PrintToPrinter(1, false, 0, 0);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Errore durante la stampa: " + ex.Message);
                            }
                            // The form closes after the print attempt whether it succeeded or not.
                            this.Close();

                            break;
                        case "EXC":
                            // Esportazione in Excel
                            // Ottieni il nome del metodo corrente
                            string nomeMetodo = System.Reflection.MethodBase.GetCurrentMethod().Name;
                            string nomeFileSuggerito = nomeMetodo + "_" + anno + "_" + gara + ".xls";

                            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                            {
                                saveFileDialog.Filter = "Excel 97-2003 (*.xls)|*.xls";
                                saveFileDialog.FileName = nomeFileSuggerito;

                                // Cancelling the dialog exports nothing, but the form is still
                                // closed below.
                                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                                {
                                    try
                                    {
                                        report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.Excel, saveFileDialog.FileName);
                                        MessageBox.Show("Report esportato correttamente in Excel!");
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                    }
                                }
                            }
                            this.Close();
                            break;
                        case "PDF":

                            using (SaveFileDialog sfd = new SaveFileDialog())
                            {
                                sfd.Filter = "PDF (*.pdf)|*.pdf";
                                sfd.DefaultExt = "pdf";
                                sfd.AddExtension = true;
                                // The PDF dialog suggests the composed nomeFilePDF, and
                                // AddExtension adds ".pdf" if the user removes it.
                                sfd.FileName = nomeFilePDF;
                                if (sfd.ShowDialog() == DialogResult.OK)
                                {
                                    try
                                    {
                                        report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, sfd.FileName);
                                        MessageBox.Show("Report esportato correttamente in PDF!");
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show("Errore durante l'esportazione in PDF: " + ex.Message);
                                    }
                                }
                            }
                            this.Close();
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the message and the last SQL text assigned, so the log
                // shows which query was running. Year and competition here are the form fields,
                // written as "0" when empty.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sqlText, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }

        }

        /// <summary>
        /// Runs a parameterised select on the caller's already open connection and fills a new
        /// table; a query with no rows returns an empty table, and the caller keeps ownership of
        /// the connection.
        /// </summary>
        private static DataTable queryParametri(string sql, MySqlConnection conn, params MySqlParameter[] parametri)
        {
            DataTable dt = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parametri);
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            return dt;
        }

        /// <summary>
        /// Viewer that receives the report for preview.
        /// </summary>
        private CrystalDecisions.Windows.Forms.CrystalReportViewer crptw;
    }
}
