/*
 * Builds and outputs two shooting-order reports for a print job identified by the form's id: a
 * horizontal layout and a per-field layout. Both methods open one MySQL connection from encrypted
 * ini settings and read the job's rows from stamperiga, where each row is a pipe-separated record.
 * They split each record into a DataTable, ask once for the report language when the competition
 * is international, then build a one-row header table from the programma and tabspecialita tables
 * of the last record's year and competition. Both tables are bound to a Crystal report in the
 * crptw viewer, which is then shown, printed or exported depending on modostampa. Every query goes
 * through queryParametrica, which binds its values positionally as @p0, @p1 and so on.
 */
using System;
using System.Data;
using System.Drawing;
using System.Data.SqlClient;
using System.Windows.Forms;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;

using MySql.Data.MySqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Drawing.Printing;
using System.Resources;
using System.Reflection;



namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {

        #region OrdineDiTiroOrizzontale
        /// <summary>
        /// Builds the horizontal shooting order, with six shooter slots per row, plus header, day
        /// number and start time, and binds it to the viewer. Relies on the class-level members id,
        /// anno, gara, LinguaProgramma, giorno_odt and modostampa being set beforehand. Any failure
        /// in loading, parsing or binding is caught at the bottom, logged with the last SQL text
        /// and reported with a generic message.
        /// </summary>
        private void OrdineDiTiroOrizzontale()
        {

            // Reassigned before every query so that the catch block can log the statement that was
            // running when an exception was thrown.
            string sql = "";
            // Each connection setting is read from the Generale section and decrypted with
            // AES_Decrypt before it is used, so the ini file stores only encrypted values.
            IniFile objIniFile = new IniFile(@"GestGareCMySQL.ini");
            string strIP = AES_Decrypt(objIniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string strUser = AES_Decrypt(objIniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string strPassword = AES_Decrypt(objIniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string strPorta = AES_Decrypt(objIniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");

            string sSSLMode = AES_Decrypt(objIniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is appended only when the decrypted SSLMode is "S" or empty. Any
            // other value, such as "N", leaves the key out entirely and the connector's own
            // default applies.
            string sConnectionString = "server=" + strIP
                                    + ";database=gestgaredb"
                                    + ";uid=" + strUser
                                    + ";port=" + strPorta
                                    + ";UseCompression=True"
                                    + ";Pwd=" + strPassword
                                    + ";" + ((sSSLMode == "S" || sSSLMode == "") ? "SslMode=Required;" : "");
            try
            {
                // The using block closes the connection even when an exception escapes, so every
                // query in this method, including the PDF-name lookup, must run inside it.
                using (MySqlConnection objConnection = new MySqlConnection(sConnectionString))
                {
                    {

                        objConnection.Open();

                        // Selects all rows of the current print job in Progressivo order; that
                        // order becomes the row order of the report.
                        sql = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                        DataTable dtStampeReport = queryParametrica(sql, objConnection, this.id);

                        // Values are copied into this table by column index, not by name, so the
                        // order of the Columns.Add calls must match the order of fields in the
                        // pipe-separated record.
                        DataTable dtOrdineDiTiro = new DataTable();


                        // Three leading columns (Anno, Gara, Campi) are followed by six groups of
                        // five (Squadra, Pettorale, Tiratore, Categoria, Serie), giving 33 columns
                        // in total.
                        dtOrdineDiTiro.Columns.Add("Anno");
                        dtOrdineDiTiro.Columns.Add("Gara");
                        dtOrdineDiTiro.Columns.Add("Campi");
                        dtOrdineDiTiro.Columns.Add("Squadra1");
                        dtOrdineDiTiro.Columns.Add("Pettorale1");
                        dtOrdineDiTiro.Columns.Add("Tiratore1");
                        dtOrdineDiTiro.Columns.Add("Categoria1");
                        dtOrdineDiTiro.Columns.Add("Serie1");
                        dtOrdineDiTiro.Columns.Add("Squadra2");
                        dtOrdineDiTiro.Columns.Add("Pettorale2");
                        dtOrdineDiTiro.Columns.Add("Tiratore2");
                        dtOrdineDiTiro.Columns.Add("Categoria2");
                        dtOrdineDiTiro.Columns.Add("Serie2");
                        dtOrdineDiTiro.Columns.Add("Squadra3");
                        dtOrdineDiTiro.Columns.Add("Pettorale3");
                        dtOrdineDiTiro.Columns.Add("Tiratore3");
                        dtOrdineDiTiro.Columns.Add("Categoria3");
                        dtOrdineDiTiro.Columns.Add("Serie3");
                        dtOrdineDiTiro.Columns.Add("Squadra4");
                        dtOrdineDiTiro.Columns.Add("Pettorale4");
                        dtOrdineDiTiro.Columns.Add("Tiratore4");
                        dtOrdineDiTiro.Columns.Add("Categoria4");
                        dtOrdineDiTiro.Columns.Add("Serie4");
                        dtOrdineDiTiro.Columns.Add("Squadra5");
                        dtOrdineDiTiro.Columns.Add("Pettorale5");
                        dtOrdineDiTiro.Columns.Add("Tiratore5");
                        dtOrdineDiTiro.Columns.Add("Categoria5");
                        dtOrdineDiTiro.Columns.Add("Serie5");
                        dtOrdineDiTiro.Columns.Add("Squadra6");
                        dtOrdineDiTiro.Columns.Add("Pettorale6");
                        dtOrdineDiTiro.Columns.Add("Tiratore6");
                        dtOrdineDiTiro.Columns.Add("Categoria6");
                        dtOrdineDiTiro.Columns.Add("Serie6");



                        // Parte per la scelta della lingua nel caso di Competizione internazionale 
                        bool sceltaLinguaFatta = false;

                        // An empty result skips the loop; anno and gara then keep whatever values
                        // they already had, and the header query below throws on Rows[0] if no
                        // programma row matches, ending in the catch block.
                        for (int i = 0; i < dtStampeReport.Rows.Count; i++)
                        {
                            // Column 2 of stamperiga holds the whole report line as one
                            // pipe-separated string.
                            string vMatrice = dtStampeReport.Rows[i][2].ToString().Trim();
                            string[] words = vMatrice.Split('|');
                            // anno and gara are overwritten on every row, so after the loop they
                            // hold the last row's year and competition, which the header and log
                            // use.
                            anno = words[0];
                            gara = words[1];
                            sql = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                            DataTable dtTipoCompetizione = queryParametrica(sql, objConnection, anno, gara);

                            // The prompt only happens while the language is still "it" and no
                            // button has been clicked. Once English is chosen, or if
                            // LinguaProgramma was already "en" on entry, the check is skipped for
                            // all remaining rows, although the Tipo_Competizione query still runs
                            // on each row.
                            if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                            {
                                // With no programma row, a NULL type, or any type other than "I",
                                // the language is forced back to Italian.
                                if (dtTipoCompetizione.Rows.Count == 0)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (dtTipoCompetizione.Rows[0]["Tipo_Competizione"] == System.DBNull.Value)
                                    {
                                        LinguaProgramma = "it";
                                    }
                                    else
                                    {
                                        if (dtTipoCompetizione.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                        {
                                            
                                            // crea una nuova finestra di dialogo

                                            Form finestra = new Form();
                                            finestra.Text = "Scelta della Lingua del report";
                                            finestra.Width = 450;
                                            finestra.Height = 180;
                                            finestra.StartPosition = FormStartPosition.CenterScreen;
                                            finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                            finestra.MaximizeBox = false;
                                            finestra.MinimizeBox = false;

                                            // crea un testo nella finestra di dialogo
                                            Label etichettaLingua = new Label();
                                            etichettaLingua.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                            etichettaLingua.Font = new Font(etichettaLingua.Font, FontStyle.Bold);
                                            etichettaLingua.Left = 20;
                                            etichettaLingua.Top = 20;
                                            etichettaLingua.Width = 390;
                                            etichettaLingua.Height = 50;
                                            finestra.Controls.Add(etichettaLingua);

                                            // crea un bottone per l'italiano nella finestra di dialogo
                                            Button bottoneIT = new Button();
                                            bottoneIT.Text = "Italiano";
                                            bottoneIT.Font = new Font(bottoneIT.Font, FontStyle.Bold);
                                            bottoneIT.Left = 80;
                                            bottoneIT.Top = 90;
                                            bottoneIT.Width = 120;
                                            bottoneIT.Height = 30;
                                            finestra.Controls.Add(bottoneIT);

                                            // crea un bottone per l'inglese sella finestra di dialogo
                                            Button bottoneEN = new Button();
                                            bottoneEN.Text = "Inglese";
                                            bottoneEN.Font = new Font(bottoneEN.Font, FontStyle.Bold);
                                            bottoneEN.Left = 230;
                                            bottoneEN.Top = 90;
                                            bottoneEN.Width = 120;
                                            bottoneEN.Height = 30;
                                            finestra.Controls.Add(bottoneEN);

                                            // gestisce le azioni dei bottoni
                                            bottoneIT.Click += (sender, e) =>
                                            {
                                                // Both handlers write to the captured
                                                // LinguaProgramma and sceltaLinguaFatta. If the
                                                // dialog is closed from the title bar instead, the
                                                // flag stays false and the next international row
                                                // asks again.
                                                LinguaProgramma = "it";
                                                sceltaLinguaFatta = true;
                                                finestra.Close();
                                            };

                                            bottoneEN.Click += (sender, e) =>
                                            {
                                                LinguaProgramma = "en";
                                                sceltaLinguaFatta = true;
                                                finestra.Close();
                                            };
                                            // ShowDialog blocks until the dialog closes, so the
                                            // row below is built only after a language has been
                                            // picked or the dialog dismissed.
                                            finestra.ShowDialog();
                                        }
                                        else
                                        {
                                            LinguaProgramma = "it";
                                        }
                                    }
                                }
                            }

                            DataRow drr = dtOrdineDiTiro.NewRow();
                            // Copies every piece except the last one; for example, a record ending
                            // in '|' splits into 34 pieces and fills the 33 columns. If there are
                            // more pieces than columns, the indexer throws and the whole report
                            // falls into the catch block.
                            for (int i1 = 0; i1 < words.Length - 1; i1++)
                            {
                                drr[i1] = words[i1];
                            }
                            // For any non-Italian language, "Squadra" inside the shooter names is
                            // replaced with "Squad" in all six slots; the other columns are left
                            // unchanged.
                            if (LinguaProgramma != "it")
                            {
                                drr["Tiratore1"] = drr["Tiratore1"].ToString().Replace("Squadra", "Squad");
                                drr["Tiratore2"] = drr["Tiratore2"].ToString().Replace("Squadra", "Squad");
                                drr["Tiratore3"] = drr["Tiratore3"].ToString().Replace("Squadra", "Squad");
                                drr["Tiratore4"] = drr["Tiratore4"].ToString().Replace("Squadra", "Squad");
                                drr["Tiratore5"] = drr["Tiratore5"].ToString().Replace("Squadra", "Squad");
                                drr["Tiratore6"] = drr["Tiratore6"].ToString().Replace("Squadra", "Squad");
                            }

                            dtOrdineDiTiro.Rows.Add(drr);

                        }
 
                            // The header uses only the last record's anno and gara, so all rows
                            // are assumed to belong to the same competition.
                            sql = "select * from programma where Anno = @p0 and Gara = @p1";
                            DataTable dtProg = queryParametrica(sql, objConnection, anno, gara);

                            sql = "select Descrizione from tabspecialita where Codice = @p0";
                            // Rows[0] throws if the specialty code has no entry in tabspecialita,
                            // which sends execution to the catch block.
                            DataTable dtSpecialita = queryParametrica(sql, objConnection, dtProg.Rows[0]["Specialita"].ToString().Trim());

                            // carica la tabella per i dati di testata
                            DataTable dt = new DataTable();
                            // One-row header table bound to the first subreport; column names must
                            // match the subreport's fields.
                            dt.Columns.Add("DescrizioneGara");
                            dt.Columns.Add("Specialita");
                            dt.Columns.Add("NumeroPiattelli");
                            dt.Columns.Add("Societa");
                            dt.Columns.Add("Inizio");
                            dt.Columns.Add("Fine");
                            dt.Columns.Add("LogoI", typeof(string));


                            // carico i dati della testata
                            DataRow dr = dt.NewRow();
                            dr["DescrizioneGara"] = dtProg.Rows[0]["Denominazione1"];
                            dr["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                            dr["NumeroPiattelli"] = dtProg.Rows[0]["Piattelli_Ind"];
                            // An unparseable or empty date leaves Inizio blank rather than
                            // failing. Valid dates are formatted as a two-digit day, the full
                            // month name in the current culture, and a four-digit year.
                            string s = dtProg.Rows[0]["Data_Inizio"].ToString().Trim();

                            if (DateTime.TryParse(s, out DateTime dataInizio))
                            {
                                dr["Inizio"] = dataInizio.ToString("dd MMMM yyyy");
                            }
                            else
                            {
                                dr["Inizio"] = "";
                            }

                            s = dtProg.Rows[0]["Data_Fine"].ToString().Trim();
                            if (DateTime.TryParse(s, out DateTime dataFine))
                            {
                                dr["Fine"] = dataFine.ToString("dd MMMM yyyy");
                            }
                            else
                            {
                                dr["Fine"] = "";
                            }

                            dr["Societa"] = dtProg.Rows[0]["Nome_Societa"];

                            // The logo path comes from a separate ini file at a fixed path. A null
                            // or whitespace-only value becomes an empty string; otherwise the
                            // value is stored as read, without trimming.
                            string vLogoPath = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");

                            if (vLogoPath == null || vLogoPath.Trim() == "")
                            {
                                dr["LogoI"] = "";
                            }
                            else
                            {
                                dr["LogoI"] = vLogoPath;
                            }

                            dt.Rows.Add(dr);


                            //visualizzazione del Report
                            OrdineDiTiroOrizzontale_NEW_RPT objRpt = new OrdineDiTiroOrizzontale_NEW_RPT();
                            // The main section reads DataTable1 and the header goes to the first
                            // subreport by position; the report's subreport order must keep the
                            // header subreport first.
                            objRpt.Database.Tables["DataTable1"].SetDataSource(dtOrdineDiTiro);
                            objRpt.Subreports[0].SetDataSource(dt);
                            // The day number counts from the competition's start, with dates only.
                            // For example, if giorno_odt is two days after Data_Inizio, 2 + 1
                            // gives day 3. Unlike the header, DateTime.Parse throws here on a bad
                            // date, so the report is not produced.
                            int iGiorno = (DateTime.Parse(giorno_odt).Date - DateTime.Parse(dtProg.Rows[0]["Data_Inizio"].ToString().Trim()).Date).Days + 1;
                            objRpt.SetParameterValue("Giorno", iGiorno);
                            string sIdGara = dtProg.Rows[0]["Id"].ToString().Trim();
                            // Takes the earliest Orario of the batteries for this competition and
                            // day; limit 0,1 returns at most one row.
                            sql = "SELECT Orario FROM gestgaredb.batterie WHERE IdGara = @p0 and Giorno = @p1 order by Orario limit 0,1";
                            DataTable dtOrario = queryParametrica(sql, objConnection, sIdGara, iGiorno.ToString());
                            string sOrario = "";
                            // With no batteries for that day, OraInizio is passed as an empty
                            // string.
                            if (dtOrario.Rows.Count > 0)
                            {
                                sOrario = dtOrario.Rows[0]["Orario"].ToString().Trim();

                            }
                            objRpt.SetParameterValue("OraInizio", sOrario);
                            objRpt.SetParameterValue("Lingua", LinguaProgramma);

                            // Clears the viewer's previous source before binding the new report
                            // object.
                            crptw.ReportSource = null;
                            crptw.ReportSource = objRpt;

                            // "ANT" only leaves the report in the viewer. "STM" prints it and
                            // "PDFT" exports it, and both close the form afterwards. Any other
                            // value behaves like "ANT".
                            if (modostampa == "ANT")
                            {
                                //visualizzo il report
                            }
                            else if (modostampa == "STM")
                            {
                                try
                                {
                                    // Picks the installed printer whose settings report it as the
                                    // default. First throws when no default printer is found, and
                                    // that error is shown by the local catch.
                                    objRpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                    objRpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                                    // Prints one uncollated copy; page bounds of zero request the
                                    // whole report.
                                    objRpt.PrintToPrinter(1, false, 0, 0);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante la stampa: " + ex.Message);
                                }

                                // Runs after both success and failure, because the local catch
                                // only shows a message and does not rethrow; print errors
                                // therefore never reach the log.
                                this.Close();
                            }
                            else if (modostampa == "PDFT")
                            {
                                try
                                {
                                    // PDFs always go to this fixed folder.
                                    string vPath = "C:\\GestGare25\\PDF";


                                    sql = "SELECT TipoFunzione FROM gestgaredb.stampetestata WHERE id = @p0";
                                    DataTable dtTF = queryParametrica(sql, objConnection, this.id);
                                    // The PDF is named after the job's TipoFunzione plus ".pdf";
                                    // Rows[0] throws when the stampetestata row is missing, which
                                    // is reported by the local catch.
                                    string vNomeReport = dtTF.Rows[0]["TipoFunzione"].ToString() + ".pdf";

                                    // Combina il percorso della cartella e il nome del file per ottenere il percorso completo del file PDF.
                                    string vPathPDF = System.IO.Path.Combine(vPath, vNomeReport);

                                    // Esporta il report in formato PDF.
                                    objRpt.ExportToDisk(ExportFormatType.PortableDocFormat, vPathPDF);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante la Generazione del PDF: " + ex.Message);
                                }
                                this.Close();
                            }

                    }
                }
                

            }

           catch (Exception ex)
            {
                // Logs the method name, the error, the last SQL text and the year and competition,
                // with "0" substituted when either is empty.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }

        }
        #endregion OrdineDiTiroOrizzontale

        #region OrdineDiTiroxCampo
        /// <summary>
        /// Builds the per-field shooting order (battery, time, team and series for six slots) and
        /// binds it with its header to the viewer. It follows the same connection, language and
        /// header steps as the horizontal version, but passes only the Lingua parameter, makes no
        /// name substitution and supports only the "ANT" and "STM" modes.
        /// </summary>
        private void OrdineDiTiroxCampo()
        {
            string sql = "";

            IniFile objIniFile = new IniFile(@"GestGareCMySQL.ini");
            // Same encrypted settings and decryption as the horizontal report; the two copies must
            // be kept in step.
            string strIP = AES_Decrypt(objIniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string strUser = AES_Decrypt(objIniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string strPassword = AES_Decrypt(objIniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string strPorta = AES_Decrypt(objIniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");

            string sSSLMode = AES_Decrypt(objIniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is added only for "S" or an empty value.
            string sConnectionString = "server=" + strIP
                                    + ";database=gestgaredb"
                                    + ";uid=" + strUser
                                    + ";port=" + strPorta
                                    + ";UseCompression=True"
                                    + ";Pwd=" + strPassword
                                    + ";" + ((sSSLMode == "S" || sSSLMode == "") ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection objConnection = new MySqlConnection(sConnectionString))
                {
                    {

                        objConnection.Open();

                        sql = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                        // Rows of the current print job, in the order in which they will appear.
                        DataTable dtStampeReport = queryParametrica(sql, objConnection, this.id);

                        DataTable dtOrdineDiTiro = new DataTable();
                        
                        
                        // Three leading columns followed by six groups of four (Batteria, Ora,
                        // Squadra, Serie), giving 27 columns. They are filled by position, so the
                        // order must match the record layout.
                        dtOrdineDiTiro.Columns.Add("Anno");
                        dtOrdineDiTiro.Columns.Add("Gara");
                        dtOrdineDiTiro.Columns.Add("Campi");
                        dtOrdineDiTiro.Columns.Add("Batteria1");
                        dtOrdineDiTiro.Columns.Add("Ora1");
                        dtOrdineDiTiro.Columns.Add("Squadra1");
                        dtOrdineDiTiro.Columns.Add("Serie1");
                        dtOrdineDiTiro.Columns.Add("Batteria2");
                        dtOrdineDiTiro.Columns.Add("Ora2");
                        dtOrdineDiTiro.Columns.Add("Squadra2");
                        dtOrdineDiTiro.Columns.Add("Serie2");
                        dtOrdineDiTiro.Columns.Add("Batteria3");
                        dtOrdineDiTiro.Columns.Add("Ora3");
                        dtOrdineDiTiro.Columns.Add("Squadra3");
                        dtOrdineDiTiro.Columns.Add("Serie3");
                        dtOrdineDiTiro.Columns.Add("Batteria4");
                        dtOrdineDiTiro.Columns.Add("Ora4");
                        dtOrdineDiTiro.Columns.Add("Squadra4");
                        dtOrdineDiTiro.Columns.Add("Serie4");
                        dtOrdineDiTiro.Columns.Add("Batteria5");
                        dtOrdineDiTiro.Columns.Add("Ora5");
                        dtOrdineDiTiro.Columns.Add("Squadra5");
                        dtOrdineDiTiro.Columns.Add("Serie5");
                        dtOrdineDiTiro.Columns.Add("Batteria6");
                        dtOrdineDiTiro.Columns.Add("Ora6");
                        dtOrdineDiTiro.Columns.Add("Squadra6");
                        dtOrdineDiTiro.Columns.Add("Serie6");

                        // Parte per la scelta della lingua nel caso di Competizione internazionale 
                        bool sceltaLinguaFatta = false;

                        // Each row also refreshes the class-level anno and gara, and the header
                        // later uses the values left by the last row.
                        for (int i = 0; i < dtStampeReport.Rows.Count; i++)
                        {
                            string vMatrice = dtStampeReport.Rows[i][2].ToString().Trim();
                            string[] words = vMatrice.Split('|');
                            anno = words[0];
                            gara = words[1];
                            sql = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                            DataTable dtTipoCompetizione = queryParametrica(sql, objConnection, anno, gara);

                            // Same one-time prompt rule as the horizontal report; LinguaProgramma
                            // is shared, so a choice made in either report carries over to later
                            // runs.
                            if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                            {
                                if (dtTipoCompetizione.Rows.Count == 0)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (dtTipoCompetizione.Rows[0]["Tipo_Competizione"] == System.DBNull.Value)
                                    {
                                        LinguaProgramma = "it";
                                    }
                                    else
                                    {
                                        // Only the exact trimmed type "I" triggers the language
                                        // dialog.
                                        if (dtTipoCompetizione.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                        {
                                            // crea una nuova finestra di dialogo

                                            Form finestra = new Form();
                                            finestra.Text = "Scelta della Lingua del report";
                                            finestra.Width = 450;
                                            finestra.Height = 180;
                                            finestra.StartPosition = FormStartPosition.CenterScreen;
                                            finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                            finestra.MaximizeBox = false;
                                            finestra.MinimizeBox = false;

                                            // crea un testo nella finestra di dialogo
                                            Label etichettaLingua = new Label();
                                            etichettaLingua.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                            etichettaLingua.Font = new Font(etichettaLingua.Font, FontStyle.Bold);
                                            etichettaLingua.Left = 20;
                                            etichettaLingua.Top = 20;
                                            etichettaLingua.Width = 390;
                                            etichettaLingua.Height = 50;
                                            finestra.Controls.Add(etichettaLingua);

                                            // crea un bottone per l'italiano nella finestra di dialogo

                                            Button bottoneIT = new Button();
                                            bottoneIT.Text = "Italiano";
                                            bottoneIT.Font = new Font(bottoneIT.Font, FontStyle.Bold);
                                            bottoneIT.Left = 80;
                                            bottoneIT.Top = 90;
                                            bottoneIT.Width = 120;
                                            bottoneIT.Height = 30;
                                            finestra.Controls.Add(bottoneIT);

                                            // crea un bottone per l'inglese sella finestra di dialogo
                                            Button bottoneEN = new Button();
                                            bottoneEN.Text = "Inglese";
                                            bottoneEN.Font = new Font(bottoneEN.Font, FontStyle.Bold);
                                            bottoneEN.Left = 230;
                                            bottoneEN.Top = 90;
                                            bottoneEN.Width = 120;
                                            bottoneEN.Height = 30;
                                            finestra.Controls.Add(bottoneEN);

                                            // gestisce le azioni dei bottoni
                                            bottoneIT.Click += (sender, e) =>
                                            {
                                                // Closing the dialog by its window button leaves
                                                // sceltaLinguaFatta false, so a later international
                                                // row asks again.
                                                LinguaProgramma = "it";
                                                sceltaLinguaFatta = true;
                                                finestra.Close();
                                            };

                                            bottoneEN.Click += (sender, e) =>
                                            {
                                                LinguaProgramma = "en";
                                                sceltaLinguaFatta = true;
                                                finestra.Close();
                                            };
                                            // Blocks until a button or the window's close button
                                            // ends the dialog.
                                            finestra.ShowDialog();
                                        }
                                        else
                                        {
                                            LinguaProgramma = "it";
                                        }
                                    }
                                }
                            }

                            DataRow drr = dtOrdineDiTiro.NewRow();
                            // All pieces but the last are copied; for example, 28 pieces from a
                            // trailing '|' fill the 27 columns. More pieces than columns makes the
                            // indexer throw into the catch block.
                            for (int i1 = 0; i1 < words.Length - 1; i1++)
                            {
                                drr[i1] = words[i1];
                            }
                            // No "Squadra" to "Squad" substitution happens in this layout; the
                            // language only reaches the report through the Lingua parameter.
                            dtOrdineDiTiro.Rows.Add(drr);
                        }

                        // The header is taken from the last record's competition; Rows[0] throws
                        // if programma has no match.
                        sql = "select * from programma where Anno = @p0 and Gara = @p1";
                        DataTable dtProg = queryParametrica(sql, objConnection, anno, gara);

                        sql = "select Descrizione from tabspecialita where Codice = @p0";
                        // Rows[0] on the specialty result below also throws when the code is
                        // unknown.
                        DataTable dtSpecialita = queryParametrica(sql, objConnection, dtProg.Rows[0]["Specialita"].ToString().Trim());

                        string vIdGara = dtProg.Rows[0]["Id"].ToString().Trim();

                        // carica la tabella per i dati di testata
                        DataTable dt = new DataTable();
                        dt.Columns.Add("DescrizioneGara");
                        dt.Columns.Add("Specialita");
                        dt.Columns.Add("NumeroPiattelli");
                        dt.Columns.Add("Societa");
                        dt.Columns.Add("Inizio");
                        dt.Columns.Add("Fine");
                        dt.Columns.Add("LogoI", typeof(string));


                        // carico i dati della testata
                        DataRow dr = dt.NewRow();
                        dr["DescrizioneGara"] = dtProg.Rows[0]["Denominazione1"];
                        dr["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                        dr["NumeroPiattelli"] = dtProg.Rows[0]["Piattelli_Ind"];

                        // Bad dates become empty strings instead of errors.
                        string s = dtProg.Rows[0]["Data_Inizio"].ToString().Trim();
                        if (DateTime.TryParse(s, out DateTime dataInizio))
                        {
                            dr["Inizio"] = dataInizio.ToString("dd MMMM yyyy");
                        }
                        else
                        {
                            dr["Inizio"] = "";
                        }
                        s = dtProg.Rows[0]["Data_Fine"].ToString().Trim();
                        if (DateTime.TryParse(s, out DateTime dataFine))
                        {
                            dr["Fine"] = dataFine.ToString("dd MMMM yyyy");
                        }
                        else
                        {
                            dr["Fine"] = "";
                        }
                        dr["Societa"] = dtProg.Rows[0]["Nome_Societa"];
                        // A missing or blank logo setting gives an empty LogoI; otherwise the
                        // value is used as read.
                        string vLogoPath = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");

                        if (vLogoPath == null || vLogoPath.Trim() == "")
                        {
                            dr["LogoI"] = "";
                        }
                        else
                        {
                            dr["LogoI"] = vLogoPath;
                        }
                        dt.Rows.Add(dr);


                        //visualizzazione del Report
                        OrdineDiTiroxCampoRPT objRpt = new OrdineDiTiroxCampoRPT();
                        // Detail rows feed DataTable1 and the header feeds the first subreport, as
                        // in the horizontal report.
                        objRpt.Database.Tables["DataTable1"].SetDataSource(dtOrdineDiTiro);
                        objRpt.Subreports[0].SetDataSource(dt);
                        // Unlike the horizontal report, no Giorno or OraInizio parameters are set
                        // here.
                        objRpt.SetParameterValue("Lingua", LinguaProgramma);

                        crptw.ReportSource = null;
                        crptw.ReportSource = objRpt;

                        // Only "ANT" and "STM" are handled; any other mode, including "PDFT",
                        // leaves the report in the viewer with the form open.
                        if (modostampa == "ANT")
                        {
                            //visualizzo il report
                        }
                        else if (modostampa == "STM")
                        {
                            try
                            {
                                // Uses the installed default printer; if none is found, First
                                // throws and the local catch shows the message.
                                objRpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                objRpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                                objRpt.PrintToPrinter(1, false, 0, 0);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Errore durante la stampa: " + ex.Message);
                            }
                            // The form closes whether or not printing succeeded.
                            this.Close();
                        }
                        
                    }
                }

            }

            catch (Exception ex)
            {
                // Logs the method name, the error with the last SQL statement, and anno and gara,
                // replacing either with "0" when empty.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }

        }
        #endregion OrdineDiTiroxCampo

        // esegue una select passando i valori come parametri (@p0, @p1, ...)
        private DataTable queryParametrica(string sql, MySqlConnection objConnection, params object[] valori)
        {
            // Runs on the caller's open connection, which it neither opens nor closes; the using
            // blocks dispose only the command and the adapter.
            using (MySqlCommand cmd = new MySqlCommand(sql, objConnection))
            {
                // Values bind by position: the first extra argument becomes @p0, the second @p1,
                // and so on. The SQL must use exactly these names, and any unmatched placeholder
                // makes the query fail.
                for (int i = 0; i < valori.Length; i++)
                {
                    // AddWithValue takes the parameter type from the runtime value, so passing
                    // iGiorno.ToString() sends a string rather than a number.
                    cmd.Parameters.AddWithValue("@p" + i, valori[i]);
                }
                DataTable dtRisultato = new DataTable();
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    // Fill leaves an already open connection open. A query that matches nothing
                    // still returns a table with its columns and no rows, which callers must check
                    // before reading Rows[0].
                    da.Fill(dtRisultato);
                }
                // A new table is returned on every call, so callers can keep results from several
                // queries at once.
                return dtRisultato;
            }
        }

    }
}
