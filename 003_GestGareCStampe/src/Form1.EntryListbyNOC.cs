/*
 * Builds and prints Crystal Reports documents from MySQL data for the competition with the form's
 * current `id`. Each report method follows the same path. It decrypts connection settings read
 * from `GestGareCMySQL.ini` and opens a connection. It then fetches rows (from `stamperiga`, or
 * from `stampetestata` then `programma`) and fills hand-built `DataTable`s. These are bound to a
 * report shown in the `crptw` viewer. When `modostampa` is "STM" the report is also sent to the
 * default printer and the form closes. The methods share the form fields `anno` and `gara` for
 * error logging. `FinalResults8_MED` only chooses between two other report methods, and three
 * helpers reformat athlete names.
 */
using CrystalDecisions.CrystalReports.Engine;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CrystalDecisions.Shared;
using System.Drawing.Printing;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Builds the entry list grouped by nation. Each `stamperiga` row becomes one row of
        /// `DT_queryResultL2`, its specialty code is turned into a readable label, and each row is
        /// then reshaped into `DT_queryResult` for the main report. Three subreports get one row
        /// each of fixed header, note and file-name data.
        /// </summary>
        private void EntryListbyNOC()
        {
            // Declared outside the try so the catch can log the last SQL text that ran.
            string sql = "";

            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SSL is required when the decrypted `SSLMode` is "S" or empty; any other value, e.g.
            // "N", leaves `SslMode` out, so the driver's own default applies.
            string connstring = "server=" + server + ";database=gestgaredb;uid=" + utente + ";port=" + porta + ";UseCompression=True;Pwd=" + password +
                    ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                //Avvio la connessione a MySql
                using (MySqlConnection conn = new MySqlConnection(connstring))
                {
                    // The connection is used only for the `stamperiga` query; all later work
                    // happens in memory while it stays open until the using block ends.
                    conn.Open();

                    //seleziono le righe della stampa
                    sql = "select * from gestgaredb.stamperiga where id = " + id + " order by Progressivo";

                    // `Progressivo` ordering sets the order of athletes in the report, because
                    // rows are copied in the order returned.
                    var dtstamperiga = query(sql, conn);

                    DataTable DT_queryResult = new DataTable();
                    DT_queryResult.Columns.Add("Anno");
                    DT_queryResult.Columns.Add("Gara");
                    DT_queryResult.Columns.Add("Noc");
                    DT_queryResult.Columns.Add("Name");
                    DT_queryResult.Columns.Add("Bib");
                    DT_queryResult.Columns.Add("Gender");
                    DT_queryResult.Columns.Add("Date_Of_Birth");
                    DT_queryResult.Columns.Add("Events");

                    // The column order here matters: the copy loop below fills columns by
                    // position, so field 0 of each split line goes to `Anno`, field 1 to `Gara`,
                    // field 2 to `Categoria`, and so on.
                    DataTable DT_queryResultL2 = new DataTable();
                    DT_queryResultL2.Columns.Add("Anno");
                    DT_queryResultL2.Columns.Add("Gara");
                    DT_queryResultL2.Columns.Add("Categoria");
                    DT_queryResultL2.Columns.Add("Cognome_Nome");
                    DT_queryResultL2.Columns.Add("Nazione");
                    DT_queryResultL2.Columns.Add("Naz");
                    DT_queryResultL2.Columns.Add("BibNumber");
                    DT_queryResultL2.Columns.Add("Data_Nascita");
                    DT_queryResultL2.Columns.Add("Status");
                    DT_queryResultL2.Columns.Add("Squadra");
                    DT_queryResultL2.Columns.Add("MixedTeam");
                    DT_queryResultL2.Columns.Add("Team");
                    DT_queryResultL2.Columns.Add("Specialita");

                    DataTable DT_queryResultSubReport = new DataTable();
                    DT_queryResultSubReport.Columns.Add("Sede");
                    DT_queryResultSubReport.Columns.Add("Disciplina");
                    DT_queryResultSubReport.Columns.Add("Nome_Evento");
                    DT_queryResultSubReport.Columns.Add("Gruppo");
                    DT_queryResultSubReport.Columns.Add("Match");
                    DT_queryResultSubReport.Columns.Add("Data");
                    DT_queryResultSubReport.Columns.Add("Ora_Inizio");
                    DT_queryResultSubReport.Columns.Add("Titolo");
                    DT_queryResultSubReport.Columns.Add("REVISED");

                    // These two tables each receive a single row and feed subreports 1 and 2
                    // below.
                    DataTable DT_SubReport2 = new DataTable();  // 👈 crea la tabella esplicitamente
                    DT_SubReport2.Columns.Add("Note");

                    DataTable DT_SubReport3 = new DataTable();
                    DT_SubReport3.Columns.Add("Nome_File");

                    for (int i = 0; i < dtstamperiga.Rows.Count; i++)
                    {
                        // Column index 2 of each `stamperiga` row holds the whole entry as one
                        // pipe-separated string; the fixed position means a change in the table's
                        // column order changes what is read.
                        string[] arrRiga = (dtstamperiga.Rows[i][2].ToString().Trim().Split('|'));
                        // `anno` and `gara` are form fields overwritten on every row, so after the
                        // loop they hold the last row's values, which the catch uses for logging.
                        anno = arrRiga[0];
                        gara = arrRiga[1];
                        DataRow DR_queryResultL2 = DT_queryResultL2.NewRow();
                        // The bound `arrRiga.Length - 1` stops before the last split element, so
                        // that element is never copied. For example, 14 fields fill columns 0 to
                        // 12. A line with more fields than the table has columns makes the index
                        // assignment throw, which goes to the outer catch.
                        for (int y = 0; y < arrRiga.Length - 1; y++)
                        {
                            DR_queryResultL2[y] = arrRiga[y];
                        }

                        // Aggiorna il campo Specialita in base a Categoria e MixedTeam
                        if (DR_queryResultL2["Specialita"].ToString() == "FO" && DR_queryResultL2["Categoria"].ToString() == "M" && DR_queryResultL2["MixedTeam"].ToString() == "0")
                        {
                            DR_queryResultL2["Specialita"] = "TRM - Trap Men";
                        }
                        if (DR_queryResultL2["Specialita"].ToString() == "FO" && DR_queryResultL2["Categoria"].ToString() == "W" && DR_queryResultL2["MixedTeam"].ToString() == "0")
                        {
                            DR_queryResultL2["Specialita"] = "TRW - Trap Women";
                        }
                        if (DR_queryResultL2["Specialita"].ToString() == "SK" && DR_queryResultL2["Categoria"].ToString() == "M" && DR_queryResultL2["MixedTeam"].ToString() == "0")
                        {
                            DR_queryResultL2["Specialita"] = "SKM - Skeet Men";
                        }
                        if (DR_queryResultL2["Specialita"].ToString() == "SK" && DR_queryResultL2["Categoria"].ToString() == "W" && DR_queryResultL2["MixedTeam"].ToString() == "0")
                        {
                            DR_queryResultL2["Specialita"] = "SKW - Skeet Women";
                        }
                        // This test ignores `Categoria`, so any "FO" row marked as mixed team gets
                        // the mixed label whatever its gender column holds.
                        if (DR_queryResultL2["Specialita"].ToString() == "FO" && DR_queryResultL2["MixedTeam"].ToString() == "1")
                        {
                            DR_queryResultL2["Specialita"] = "TRMT - Trap Mixed Team";
                        }
                        DT_queryResultL2.Rows.Add(DR_queryResultL2);
                    }

                    // Second pass: maps each row into the column names the main report's
                    // `DataTable1` expects.
                    foreach (DataRow L2 in DT_queryResultL2.Rows)
                    {
                        DataRow DR_queryResult = DT_queryResult.NewRow();

                        DR_queryResult["Anno"] = L2["Anno"];
                        DR_queryResult["Gara"] = L2["Gara"];
                        // Joins the two nation columns with " - ". For example `Nazione` "Italy"
                        // and `Naz` "ITA" give "Italy - ITA". An unset column yields an empty
                        // string on that side, leaving text such as " - ITA".
                        DR_queryResult["Noc"] = L2["Nazione"]?.ToString() + " - " + L2["Naz"]?.ToString();
                        DR_queryResult["Name"] = L2["Cognome_Nome"];
                        DR_queryResult["Bib"] = L2["BibNumber"];
                        DR_queryResult["Gender"] = L2["Categoria"];

                        DateTime dt;
                        // `TryParse` uses the current culture, so the same stored text can parse
                        // differently on another machine. A date that fails to parse prints as an
                        // empty cell rather than stopping the report.
                        if (DateTime.TryParse(L2["Data_Nascita"].ToString(), out dt))
                            DR_queryResult["Date_Of_Birth"] = dt.ToString("dd/MM/yyyy");
                        else
                            DR_queryResult["Date_Of_Birth"] = "";



                        DR_queryResult["Events"] = L2["Specialita"];
                        DT_queryResult.Rows.Add(DR_queryResult);
                    }

                    // The report class must have a table named "DataTable1" and at least three
                    // subreports, or the following calls throw and the outer catch shows the
                    // generic error.
                    Entry_List_By_NOC_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT CrystalReportEntryListbyNOC = new Entry_List_By_NOC_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT();
                    crptw.ReportSource = CrystalReportEntryListbyNOC;
                    CrystalReportEntryListbyNOC.Database.Tables["DataTable1"].SetDataSource(DT_queryResult);

                    // One row of fixed header texts for the first subreport; `Data` and
                    // `Ora_Inizio` are left empty.
                    DataRow DR_queryResultSubReport = DT_queryResultSubReport.NewRow();
                    DR_queryResultSubReport["Sede"] = "Torricella Municipal Sport Facility";
                    DR_queryResultSubReport["Disciplina"] = "Shooting";
                    DR_queryResultSubReport["Nome_Evento"] = "Mediterranean Games";
                    DR_queryResultSubReport["Gruppo"] = "Qualifications";
                    DR_queryResultSubReport["Match"] = "Round 1";
                    DR_queryResultSubReport["Data"] = "";
                    DR_queryResultSubReport["Ora_Inizio"] = "";
                    DR_queryResultSubReport["Titolo"] = "Start List";
                    DR_queryResultSubReport["REVISED"] = "REVISED" + Environment.NewLine + "FRI 24 JUL 15:00";
                    DT_queryResultSubReport.Rows.Add(DR_queryResultSubReport);

                    // Subreports are addressed by index, so the order of subreports inside the
                    // report file decides which table each one receives.
                    CrystalReportEntryListbyNOC.Subreports[0].SetDataSource(DT_queryResultSubReport);

                    // Subreport 2: Note Revised
                    DataRow DR_queryResultSubReport2Row = DT_SubReport2.NewRow();
                    DR_queryResultSubReport2Row["Note"] = "Revised start list";
                    DT_SubReport2.Rows.Add(DR_queryResultSubReport2Row);
                    CrystalReportEntryListbyNOC.Subreports[1].SetDataSource(DT_SubReport2);

                    // Subreport 3: File Name
                    DataRow DR_queryResultSubReport3 = DT_SubReport3.NewRow();
                    // An empty file name is bound so the third subreport still has one row to
                    // display.
                    DR_queryResultSubReport3["Nome_File"] = "";
                    DT_SubReport3.Rows.Add(DR_queryResultSubReport3);
                    CrystalReportEntryListbyNOC.Subreports[2].SetDataSource(DT_SubReport3);

                    // Clearing and then re-assigning the source makes the viewer take the report
                    // again now that all data sources are set.
                    crptw.ReportSource = null;
                    crptw.ReportSource = CrystalReportEntryListbyNOC;

                    // "ANT" only shows the report in the viewer; "STM" prints and closes the form;
                    // any other value neither prints nor closes.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Picks the printer whose settings report it as default. `First`
                            // throws when none matches; that exception is caught below, shown as a
                            // message, and the form still closes.
                            CrystalReportEntryListbyNOC.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            CrystalReportEntryListbyNOC.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // Prints one copy of all pages: page bounds 0 and 0 mean no range
                            // limit, and `false` means no collation.
                            CrystalReportEntryListbyNOC.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // Runs after both a successful and a failed print, so the form closes
                        // either way in "STM" mode.
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the error text with the last SQL run, and year and race,
                // sending "0" for either one when it is empty.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                System.Windows.Forms.MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Puts the first word in upper case and turns each later word into initial capital with
        /// the rest lower case, joined by single spaces. For example "rossi MARIO luigi" gives
        /// "ROSSI Mario Luigi". A single word is only upper-cased.
        /// </summary>
        private string FormattaNome(string valore)
        {
            if (string.IsNullOrWhiteSpace(valore)) return "";

            // Splitting on a single space keeps empty entries where there are double spaces; the
            // length check below skips them.
            string[] parti = valore.Trim().Split(' ');
            if (parti.Length == 1) return parti[0].ToUpper(); // un solo termine → MAIUSCOLO

            string primaParola = parti[0].ToUpper();

            // Tutte le altre → 1ª lettera maiuscola, resto minuscolo
            string resto = "";
            for (int i = 1; i < parti.Length; i++)
            {
                if (parti[i].Length > 0)
                {
                    resto += char.ToUpper(parti[i][0]) + parti[i].Substring(1).ToLower();
                    // A space is added only when the word is not the last, so no trailing space is
                    // left; `Trim` above guarantees the last entry is not empty.
                    if (i < parti.Length - 1) resto += " ";
                }
            }

            return primaParola + " " + resto;
        }

        /// <summary>
        /// Same casing rules as `FormattaNome`, but the first word goes on its own line. For
        /// example "rossi mario" gives "ROSSI" then a newline then "Mario".
        /// </summary>
        private string FormattaNomeFinalResults(string valore)
        {
            if (string.IsNullOrWhiteSpace(valore)) return "";

            string[] parti = valore.Trim().Split(' ');
            if (parti.Length == 1) return parti[0].ToUpper(); // un solo termine → MAIUSCOLO

            string primaParola = parti[0].ToUpper();

            // Tutte le altre → 1ª lettera maiuscola, resto minuscolo
            string resto = "";
            for (int i = 1; i < parti.Length; i++)
            {
                if (parti[i].Length > 0)
                {
                    resto += char.ToUpper(parti[i][0]) + parti[i].Substring(1).ToLower();
                    if (i < parti.Length - 1) resto += " ";
                }
            }

            return primaParola + Environment.NewLine + resto;
        }

        /// <summary>
        /// Sorts words into two lines by their casing rather than by position. For example "Mario
        /// ROSSI DE LUCA" gives "ROSSI DE LUCA" then a newline then "Mario". Word order within each
        /// group is kept.
        /// </summary>
        private string FormattaNomeISSF(string CognomeNome)
        {
            if (string.IsNullOrWhiteSpace(CognomeNome)) return "";

            // Divide per spazi
            string[] parti = CognomeNome.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            string tutteMaiuscole = "";
            string resto = "";

            foreach (string parola in parti)
            {
                // Any word equal to its own upper-case form counts as upper case, including words
                // with no letters such as digits or "-", so those join the first line.
                if (parola == parola.ToUpper())
                {
                    // Interamente in MAIUSCOLO
                    if (tutteMaiuscole.Length > 0) tutteMaiuscole += " ";
                    tutteMaiuscole += parola;
                }
                else
                {
                    // Contiene minuscole
                    if (resto.Length > 0) resto += " ";
                    resto += parola;
                }
            }

            // Costruisce risultato finale
            if (!string.IsNullOrEmpty(tutteMaiuscole) && !string.IsNullOrEmpty(resto))
                return tutteMaiuscole + Environment.NewLine + resto;
            else
                return !string.IsNullOrEmpty(tutteMaiuscole) ? tutteMaiuscole : resto;
        }

        /// <summary>
        /// Builds a horizontal bib report. Each `stamperiga` line is copied into a six-column table
        /// bound to the report together with the `logo` parameter.
        /// </summary>
        private void PettoraleOrizzontaleBIB()
        {
            string sql = "";

            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string connstring = "server=" + server + ";database=gestgaredb;uid=" + utente + ";port=" + porta + ";UseCompression=True;Pwd=" + password +
                ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection conn = new MySqlConnection(connstring))
                {
                    conn.Open();

                    sql = "select * from gestgaredb.stamperiga where id = " + id + " order by Progressivo";
                    var dtstamperiga = query(sql, conn);

                    DataTable DT_queryResult = new DataTable();
                    DT_queryResult.Columns.Add("Anno");
                    DT_queryResult.Columns.Add("Gara");
                    DT_queryResult.Columns.Add("Nome");
                    DT_queryResult.Columns.Add("Bib");
                    DT_queryResult.Columns.Add("Descrizione");
                    // `ID` is typed `int`, so a sixth split field that is not a whole number makes
                    // the positional copy throw, and the outer catch handles it.
                    DT_queryResult.Columns.Add("ID", typeof(int));

                    for (int i = 0; i < dtstamperiga.Rows.Count; i++)
                    {
                        string[] arrRiga = (dtstamperiga.Rows[i][2].ToString().Trim().Split('|'));
                        anno = arrRiga[0];
                        gara = arrRiga[1];
                        DataRow DR_queryResult = DT_queryResult.NewRow();
                        // As in the entry list, the last split element is left out, and the
                        // remaining fields fill `Anno`, `Gara`, `Nome`, `Bib`, `Descrizione` and
                        // `ID` by position.
                        for (int y = 0; y < arrRiga.Length - 1; y++)
                        {
                            DR_queryResult[y] = arrRiga[y];
                        }
                        DT_queryResult.Rows.Add(DR_queryResult);
                    }

                    // Uses the `anno` and `gara` from the last copied row, passed as parameters.
                    sql = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable dtgara = new DataTable();
                    using (MySqlCommand cmdGara = new MySqlCommand(sql, conn))
                    {
                        cmdGara.Parameters.AddWithValue("@anno", anno);
                        cmdGara.Parameters.AddWithValue("@gara", gara);
                        using (MySqlDataAdapter daGara = new MySqlDataAdapter(cmdGara))
                        {
                            daGara.Fill(dtgara);
                        }
                    }

                    sql = "select Descrizione from tabspecialita where Codice = @codice";
                    DataTable dtspecialita = new DataTable();
                    using (MySqlCommand cmdSpecialita = new MySqlCommand(sql, conn))
                    {
                        // `Rows[0]` requires the `programma` query to return at least one row;
                        // with none it throws, and the error is logged and shown by the outer
                        // catch.
                        cmdSpecialita.Parameters.AddWithValue("@codice", dtgara.Rows[0]["Specialita"].ToString().Trim());
                        using (MySqlDataAdapter daSpecialita = new MySqlDataAdapter(cmdSpecialita))
                        {
                            daSpecialita.Fill(dtspecialita);
                        }
                    }

                    PettoraleOrizzontale_BIB_RPT CrystalReportPettoraleOrizzontale = new PettoraleOrizzontale_BIB_RPT();
                    crptw.ReportSource = CrystalReportPettoraleOrizzontale;
                    CrystalReportPettoraleOrizzontale.Database.Tables["DataTable1"].SetDataSource(DT_queryResult);
                    // The report must declare a parameter named "Logo"; it receives the form's
                    // `logo` value.
                    CrystalReportPettoraleOrizzontale.SetParameterValue("Logo", logo);

                    crptw.ReportSource = null;
                    crptw.ReportSource = CrystalReportPettoraleOrizzontale;

                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            CrystalReportPettoraleOrizzontale.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            CrystalReportPettoraleOrizzontale.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            CrystalReportPettoraleOrizzontale.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                System.Windows.Forms.MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Decides whether to run the skeet or the trap final-results report for the current `id`.
        /// It derives year and race from the print header description and looks up that race's
        /// specialty. In every failure case it falls back to the trap version.
        /// </summary>
        private void FinalResults8_MED()
        {
            try
            {
                //Legge il db dal ini
                IniFile ini = new IniFile("GestGareCMySQL.ini");
                string server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
                string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
                string password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
                string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
                string SSLMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
                string connstring = "server=" + server + ";database=gestgaredb;uid=" + utente + ";port=" + porta + ";UseCompression=True;Pwd=" + password +
                    ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "");

                using (MySqlConnection conn = new MySqlConnection(connstring))
                {
                    conn.Open();

                    // 1. Recupera la descrizione dal db (es: "2025-177-Specialita")
                    string sql = $"SELECT Descrizione FROM gestgaredb.stampetestata WHERE id = {id}";
                    DataTable dtResult = query(sql, conn);

                    if (dtResult.Rows.Count == 0)
                        throw new Exception("Nessun record trovato in stampetestata con id = " + id);

                    string descrizione = dtResult.Rows[0]["Descrizione"].ToString();
                    // For example "2025-177-Specialita" splits into "2025", "177" and
                    // "Specialita". A description with no '-' gives an empty race, so the lookup
                    // below finds nothing and the trap version runs.
                    string[] parti = descrizione.Split('-');

                    // These locals hide the form fields of the same names, so this method does not
                    // change the values other methods log.
                    string anno = parti.Length > 0 ? parti[0].Trim() : "";
                    string gara = parti.Length > 1 ? parti[1].Trim() : "";

                    //Controllo se e skeet o fossa
                    string sql2 = "SELECT Specialita FROM gestgaredb.programma WHERE Anno = @anno AND Gara = @gara";
                    using (MySqlCommand cmd2 = new MySqlCommand(sql2, conn))
                    {
                        cmd2.Parameters.AddWithValue("@anno", anno);
                        cmd2.Parameters.AddWithValue("@gara", gara);
                        using (MySqlDataReader reader = cmd2.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                string specialitaDB = reader["Specialita"].ToString().Trim();

                                // 3. Controlla se è SK o FO
                                if (specialitaDB.Equals("SK", System.StringComparison.OrdinalIgnoreCase))
                                    this.FinalResultsSkeet8_MED();
                                else
                                    this.FinalResultsFossa8_MED();
                            }
                            else
                            {
                                // A race with no `programma` row also falls back to the trap
                                // report.
                                this.FinalResultsFossa8_MED();
                            }
                        }
                    }

                    conn.Close();

                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Errore durante l'elaborazione della stampa");
                this.FinalResultsFossa8_MED();
            }

        }
    }

}
