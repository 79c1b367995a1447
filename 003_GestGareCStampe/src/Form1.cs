/*
 * Builds Crystal Reports printouts for a competition from rows stored in the stamperiga table
 * under the form's id. There are two registrant-list layouts, vertical and horizontal, and a
 * vertical OrdineDiTiro report. Each report method decrypts the MySQL settings from an INI file
 * and opens one connection. It passes that connection to queryParametrica for every lookup, so all
 * queries share it until the using block ends. Staged rows are pipe-split into a detail DataTable.
 * A one-row table built from programma and tabspecialita feeds the first subreport. The form
 * fields anno, gara and LinguaProgramma are overwritten during the loop, and their last values
 * pick the competition used for the header and file names; modostampa then chooses preview, print,
 * Excel or PDF output.
 */
using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : System.Windows.Forms.Form
    {

        /// <summary>
        /// Fills the vertical or horizontal registrant report according to modo; a modo matching
        /// neither case still runs every query and builds both tables but binds nothing to the
        /// viewer. Any exception not handled inside, such as a staged record with one field or a
        /// competition with no programma row, ends in the outer catch, which logs it and shows a
        /// generic message.
        /// </summary>
        private void IscrittiServizio(string modo)
        {
            // Declared outside the try so the catch can add the last assigned query text to the
            // log entry.
            string sql = "";
            IniFile MyCfgINI = new IniFile("GestGareCMySQL.ini");
            // Every connection setting is read from the Generale section of the INI file and
            // decrypted with the same key before use.
            string IP = AES_Decrypt(MyCfgINI.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string Utente = AES_Decrypt(MyCfgINI.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(MyCfgINI.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(MyCfgINI.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLM = AES_Decrypt(MyCfgINI.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SSL is required when SSLMode decrypts to S or to an empty string; any other value
            // adds no SslMode option and leaves the driver default. The database name is fixed to
            // gestgaredb.
            string strConn = "server=" + IP + ";database=" + "gestgaredb" + ";uid=" + Utente + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" + ((SSLM == "S" | SSLM == "") ? "SslMode=Required;" : "");

            try
            {
                // The using block disposes the connection on every exit, including the return
                // after an Excel export.
                using (MySqlConnection connessione = new MySqlConnection(strConn))
                {
                    // The connection must be open before queryParametrica runs, because every
                    // command below is attached to it.
                    connessione.Open();

                    sql = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    // Only rows carrying the form's id field are read, in Progressivo order, which
                    // becomes the order of lines in the report.
                    DataTable dtstamperiga = queryParametrica(sql, connessione, new MySqlParameter("@id", id));
                    // tabella is the detail source bound to DataTable1; columns added by name
                    // alone are of type string.
                    DataTable tabella = new DataTable();
                    tabella.Columns.Add("Anno");
                    tabella.Columns.Add("Gara");
                    tabella.Columns.Add("Tutto");

                    //Chiedo lingua se il programma è di tipo internazionale
                    bool sceltaLinguaFatta = false;

                    // The language prompt is shown at most once per answer: after English is
                    // chosen LinguaProgramma is no longer it, and after Italian is chosen
                    // sceltaLinguaFatta is true, so later rows skip the check. Closing the dialog
                    // without pressing a button sets neither, so a later row of an international
                    // competition asks again. If LinguaProgramma already holds something other
                    // than it on entry, no prompt appears and that value is kept.
                    for (int i = 0; i < dtstamperiga.Rows.Count; i++)
                    {
                        // Column index 2 holds one pipe-separated record whose first two fields go
                        // to anno and gara; for example, A|B|C gives anno A and gara B. A record
                        // without a pipe throws IndexOutOfRangeException here, which aborts the
                        // whole report through the outer catch.
                        string[] array = dtstamperiga.Rows[i][2].ToString().Trim().Split('|');
                        anno = array[0];
                        gara = array[1];

                        sql = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        // The competition type is looked up for each row because each record
                        // carries its own anno and gara.
                        DataTable dtProgramma = queryParametrica(sql, connessione, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        if(LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            if(dtProgramma.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dtProgramma.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if(dtProgramma.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // The dialog is built in code. Its buttons set the
                                        // language and the flag through the captured variables and
                                        // then close the window, which ends ShowDialog.
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        Label label = new Label();
                                        label.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        label.Font = new Font(label.Font, FontStyle.Bold);
                                        label.Left = 20;
                                        label.Top = 20;
                                        label.Width = 390;
                                        label.Height = 50;
                                        finestra.Controls.Add(label);

                                        Button btnIta = new Button();
                                        btnIta.Text = "Italiano";
                                        btnIta.Font = new Font(btnIta.Font, FontStyle.Bold);
                                        btnIta.Left = 80;
                                        btnIta.Top = 90;
                                        btnIta.Width = 120;
                                        btnIta.Height = 30;
                                        finestra.Controls.Add(btnIta);

                                        Button btnEng = new Button();
                                        btnEng.Text = "Inglese";
                                        btnEng.Font = new Font(btnEng.Font, FontStyle.Bold);
                                        btnEng.Left = 230;
                                        btnEng.Top = 90;
                                        btnEng.Width = 120;
                                        btnEng.Height = 30;
                                        finestra.Controls.Add(btnEng);

                                        btnIta.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btnEng.Click += (sender, e) =>
                                        {
                                             LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // ShowDialog blocks until the window closes, so the
                                        // language is settled before this row is added.
                                        finestra.ShowDialog();
                                    } else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }


                        // Elements are copied by position into Anno, Gara and Tutto. tabella has
                        // only three columns, so a record with a fourth field throws and aborts
                        // the report. A record with exactly two fields leaves Tutto as DBNull.
                        DataRow myRow = tabella.NewRow();
                        for (int j = 0; j < array.Length; j++)
                        {
                            myRow[j] = array[j];
                        }
                        myRow["Gara"] = gara;
                        tabella.Rows.Add(myRow);
                    }

                    // After the loop, anno and gara hold the values from the last record, so the
                    // header describes that competition. If no programma row matches, Rows[0]
                    // throws into the outer catch.
                    sql = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable dtProgramma1 = queryParametrica(sql, connessione, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    sql = "select Descrizione from tabspecialita where Codice = @codice";
                    // The trimmed Specialita code is matched against Codice. An unknown code
                    // leaves dtSpecialita empty, and its Rows[0] below throws into the outer
                    // catch.
                    DataTable dtSpecialita = queryParametrica(sql, connessione, new MySqlParameter("@codice", dtProgramma1.Rows[0]["Specialita"].ToString().Trim()));

                    // dataTable1 always gets exactly one row, which is bound to the first
                    // subreport by index.
                    DataTable dataTable1 = new DataTable();
                    dataTable1.Columns.Add("DescrizioneGara");
                    dataTable1.Columns.Add("Specialita");
                    dataTable1.Columns.Add("NumeroPiattelli");
                    dataTable1.Columns.Add("Societa");
                    dataTable1.Columns.Add("Inizio");
                    dataTable1.Columns.Add("Fine");
                    // Aggiungi una colonna di tipo string
                    dataTable1.Columns.Add("LogoI", typeof(string));

                    DataRow row = dataTable1.NewRow();
                    row["DescrizioneGara"] = dtProgramma1.Rows[0]["Denominazione1"];
                    row["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                    row["NumeroPiattelli"] = dtProgramma1.Rows[0]["Piattelli_Ind"];

                    // The date column is turned into text and reparsed with the current culture.
                    // An unparsable value, including a NULL column whose text is empty, leaves the
                    // field empty instead of failing. The format gives a two-digit day, the full
                    // month name in the current culture and a four-digit year.
                    string d1 = dtProgramma1.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime data;
                    if (DateTime.TryParse(d1, out data))
                    {
                        row["Inizio"] = data.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row["Inizio"] = "";
                    }

                    string d2 = dtProgramma1.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(d2, out data))
                    {
                        row["Fine"] = data.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row["Fine"] = "";
                    }
                    row["Societa"] = dtProgramma1.Rows[0]["Nome_Societa"];

                    // The logo setting comes from a separate INI file at a fixed path. A null or
                    // blank value is stored as an empty string, so LogoI is always assigned.
                    string logo = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");

                    if (logo == null || logo.Trim() == "")
                    {
                        row["LogoI"] = "";
                    }
                    else
                    {
                        row["LogoI"] = logo;
                    }

                    dataTable1.Rows.Add(row);



                    // Both cases bind the same two tables and the same Lingua parameter; they
                    // differ only in the report class.
                    switch (modo)
                    {
                        case "iscrittiservizio":
                            IscrittiPrivataVerticaleRPT report_Ver = new IscrittiPrivataVerticaleRPT();

                            // 1) DICHIARA la sorgente nel Viewer:
                            crptw.ReportSource = report_Ver;

                            // 2) Passa i dati al report:
                            report_Ver.Database.Tables["DataTable1"].SetDataSource(tabella);
                            // The header table goes to Subreports[0] while the detail rows go to
                            // DataTable1 of the main report.
                            report_Ver.Subreports[0].SetDataSource(dataTable1);
                            report_Ver.SetParameterValue("Lingua", LinguaProgramma);

                            // 3) RIASSEGNA la sorgente (forza Refresh del viewer):
                            crptw.ReportSource = null;
                            crptw.ReportSource = report_Ver;

                            // ANT leaves the report in the viewer. Any modostampa other than ANT,
                            // STM or EXC also ends here with only the preview.
                            if (modostampa == "ANT")
                            {
                                // Crystal lo visualizza in anteprima - già previsto anche se non stampiamo subito
                            }
                            else if (modostampa == "STM")
                            {
                                try
                                {
                                    // The printer chosen is the installed one whose
                                    // PrinterSettings reports IsDefaultPrinter; with no default
                                    // printer, First throws InvalidOperationException, which is
                                    // shown as a print error. PrintToPrinter(1, false, 0, 0)
                                    // prints one uncollated copy, and start and end pages of 0
                                    // mean all pages.
                                    report_Ver.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                    report_Ver.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                                    report_Ver.PrintToPrinter(1, false, 0, 0);
                                }
                                catch (Exception e)
                                {
                                    MessageBox.Show("Errore durante la stampa: " + e.Message);
                                }
                                // The form closes after the print attempt whether it succeeded or
                                // not.
                                this.Close();
                            }
                            else if (modostampa == "EXC")
                            {
                                // Export to Excel
                                string nomeMetodo = MethodBase.GetCurrentMethod().Name;

                                // GetCurrentMethod returns IscrittiServizio in both layouts, so
                                // the vertical and horizontal exports suggest the same name, for
                                // example IscrittiServizio_X_Y.xls for anno X and gara Y.
                                string nomeFile = nomeMetodo + "_" + anno + "_" + gara + ".xls";

                                using (SaveFileDialog sfd = new SaveFileDialog())
                                {
                                    sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                                    sfd.FileName = nomeFile;
                                    // Cancelling the dialog skips the export, but the form is
                                    // still closed below.
                                    if (sfd.ShowDialog() == DialogResult.OK)
                                    {
                                        try
                                        {
                                            // Esporta il report
                                            report_Ver.ExportToDisk(ExportFormatType.Excel, sfd.FileName);

                                            MessageBox.Show("Report esportato correttamente in Excel!");

                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                        }
                                    }

                                }


                                // Chiudi il Form corrente
                                this.Close();
                                return;
                            }

                            break;
                        case "iscrittiservizioorizzontale":
                            // Same sequence as the vertical case, using the horizontal report
                            // class.
                            IscrittiPrivataOrizzontaleRPT report_Orizz = new IscrittiPrivataOrizzontaleRPT();

                            // 1) DICHIARA la sorgente nel Viewer:
                            crptw.ReportSource = report_Orizz;

                            // 2) Passa i dati al report:
                            report_Orizz.Database.Tables["DataTable1"].SetDataSource(tabella);
                            report_Orizz.Subreports[0].SetDataSource(dataTable1);
                            report_Orizz.SetParameterValue("Lingua", LinguaProgramma);

                            // 3) RIASSEGNA la sorgente (forza Refresh del viewer):
                            crptw.ReportSource = null;
                            crptw.ReportSource = report_Orizz;


                            if (modostampa == "ANT")
                            {
                                // Crystal lo visualizza in anteprima - già previsto anche se non stampiamo subito
                            }
                            else if (modostampa == "STM")
                            {
                                try
                                {
                                    report_Orizz.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                    report_Orizz.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                                    report_Orizz.PrintToPrinter(1, false, 0, 0);
                                }
                                catch (Exception e)
                                {
                                    MessageBox.Show("Errore durante la stampa: " + e.Message);
                                }
                                this.Close();
                            }
                            else if (modostampa == "EXC")
                            {
                                // Export to Excel
                                string nomeMetodo = MethodBase.GetCurrentMethod().Name;

                                // The suggested name is built the same way as in the vertical case
                                // and carries the same method name.
                                string nomeFile = nomeMetodo + "_" + anno + "_" + gara + ".xls";

                                using (SaveFileDialog sfd = new SaveFileDialog())
                                {
                                    sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                                    sfd.FileName = nomeFile;
                                    if (sfd.ShowDialog() == DialogResult.OK)
                                    {
                                        try
                                        {
                                            // Esporta il report
                                            report_Orizz.ExportToDisk(ExportFormatType.Excel, sfd.FileName);

                                            MessageBox.Show("Report esportato correttamente in Excel!");

                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                        }
                                    }

                                }


                                // Chiudi il Form corrente
                                this.Close();
                                return;
                            }

                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The log gets the method name, the message and the query text last assigned,
                // which can be an earlier query if the failure came after it, for example on an
                // empty Rows[0]. An empty anno or gara is logged as 0. Because these are form
                // fields, a failure before the first record may log values left by an earlier
                // call.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Builds the OrdineDiTiroVerticale_NEW_RPT report. Staged records become lines of up to
        /// six Tiratore slots, trailing empty lines are trimmed, and the header, day number and
        /// earliest Orario for that day are added. Unlike IscrittiServizio, a failing record is
        /// skipped rather than aborting, and the only outputs are preview, print and PDF.
        /// </summary>
        private void OrdineDiTiroVerticale()
        {
            string sql = "";
            IniFile MyCfgINI = new IniFile("GestGareCMySQL.ini");
            string IP = AES_Decrypt(MyCfgINI.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string Utente = AES_Decrypt(MyCfgINI.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(MyCfgINI.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(MyCfgINI.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLM = AES_Decrypt(MyCfgINI.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // Same connection string rules as in IscrittiServizio.
            string strConn = "server=" + IP + ";database=" + "gestgaredb" + ";uid=" + Utente + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" + ((SSLM == "S" | SSLM == "") ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection connessione = new MySqlConnection(strConn))
                {
                    connessione.Open();

                    sql = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable dtstamperiga = queryParametrica(sql, connessione, new MySqlParameter("@id", id));
                    // tabella has Anno, Gara and Campi, followed by six groups of Squadra,
                    // Pettorale, Tiratore, Categoria and Serie, 33 columns in all, filled by
                    // position.
                    DataTable tabella = new DataTable();
                    tabella.Columns.Add("Anno");
                    tabella.Columns.Add("Gara");
                    tabella.Columns.Add("Campi");
                    tabella.Columns.Add("Squadra1");
                    tabella.Columns.Add("Pettorale1");
                    tabella.Columns.Add("Tiratore1");
                    tabella.Columns.Add("Categoria1");
                    tabella.Columns.Add("Serie1");
                    tabella.Columns.Add("Squadra2");
                    tabella.Columns.Add("Pettorale2");
                    tabella.Columns.Add("Tiratore2");
                    tabella.Columns.Add("Categoria2");
                    tabella.Columns.Add("Serie2");
                    tabella.Columns.Add("Squadra3");
                    tabella.Columns.Add("Pettorale3");
                    tabella.Columns.Add("Tiratore3");
                    tabella.Columns.Add("Categoria3");
                    tabella.Columns.Add("Serie3");
                    tabella.Columns.Add("Squadra4");
                    tabella.Columns.Add("Pettorale4");
                    tabella.Columns.Add("Tiratore4");
                    tabella.Columns.Add("Categoria4");
                    tabella.Columns.Add("Serie4");
                    tabella.Columns.Add("Squadra5");
                    tabella.Columns.Add("Pettorale5");
                    tabella.Columns.Add("Tiratore5");
                    tabella.Columns.Add("Categoria5");
                    tabella.Columns.Add("Serie5");
                    tabella.Columns.Add("Squadra6");
                    tabella.Columns.Add("Pettorale6");
                    tabella.Columns.Add("Tiratore6");
                    tabella.Columns.Add("Categoria6");
                    tabella.Columns.Add("Serie6");

                    //Chiedo lingua se il programma è di tipo internazionale
                    bool sceltaLinguaFatta = false;

                    for (int i = 0; i < dtstamperiga.Rows.Count; i++)
                    {
                        // Each record has its own try. A record that fails, for example one with a
                        // single field or one with more than 34 fields, is written to the console
                        // and skipped, and the remaining records are still processed.
                        try
                        {
                            string[] array = dtstamperiga.Rows[i][2].ToString().Trim().Split('|');
                            anno = array[0];
                            gara = array[1];

                            sql = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                            DataTable dtProgramma = queryParametrica(sql, connessione, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                            // Same once-per-answer language prompt as in IscrittiServizio.
                            if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                            {
                                if (dtProgramma.Rows.Count == 0)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (dtProgramma.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                    {
                                        LinguaProgramma = "it";
                                    }
                                    else
                                    {
                                        if (dtProgramma.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                        {
                                            Form finestra = new Form();
                                            finestra.Text = "Scelta della Lingua del report";
                                            finestra.Width = 450;
                                            finestra.Height = 180;
                                            finestra.StartPosition = FormStartPosition.CenterScreen;
                                            finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                            finestra.MaximizeBox = false;
                                            finestra.MinimizeBox = false;

                                            Label label = new Label();
                                            label.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                            label.Font = new Font(label.Font, FontStyle.Bold);
                                            label.Left = 20;
                                            label.Top = 20;
                                            label.Width = 390;
                                            label.Height = 50;
                                            finestra.Controls.Add(label);

                                            Button btnIta = new Button();
                                            btnIta.Text = "Italiano";
                                            btnIta.Font = new Font(btnIta.Font, FontStyle.Bold);
                                            btnIta.Left = 80;
                                            btnIta.Top = 90;
                                            btnIta.Width = 120;
                                            btnIta.Height = 30;
                                            finestra.Controls.Add(btnIta);

                                            Button btnEng = new Button();
                                            btnEng.Text = "Inglese";
                                            btnEng.Font = new Font(btnEng.Font, FontStyle.Bold);
                                            btnEng.Left = 230;
                                            btnEng.Top = 90;
                                            btnEng.Width = 120;
                                            btnEng.Height = 30;
                                            finestra.Controls.Add(btnEng);

                                            btnIta.Click += (sender, e) =>
                                            {
                                                LinguaProgramma = "it";
                                                sceltaLinguaFatta = true;
                                                finestra.Close();
                                            };

                                            btnEng.Click += (sender, e) =>
                                            {
                                                LinguaProgramma = "en";
                                                sceltaLinguaFatta = true;
                                                finestra.Close();
                                            };

                                            finestra.ShowDialog();
                                        }
                                        else
                                        {
                                            LinguaProgramma = "it";
                                        }
                                    }
                                }
                            }


                            DataRow myRow = tabella.NewRow();
                            // The last split element is not copied, so a record with n fields
                            // fills the first n-1 columns. For example, 34 fields fill all 33
                            // columns, while fewer leave the later slots DBNull.
                            for (int j = 0; j < array.Length - 1; j++)
                            {
                                myRow[j] = array[j];
                            }

                            // For any language other than it, Squadra inside the six Tiratore
                            // cells becomes Squad. A DBNull cell becomes an empty string here.
                            if(LinguaProgramma != "it")
                            {
                                myRow["Tiratore1"] = myRow["Tiratore1"].ToString().Replace("Squadra", "Squad");
                                myRow["Tiratore2"] = myRow["Tiratore2"].ToString().Replace("Squadra", "Squad");
                                myRow["Tiratore3"] = myRow["Tiratore3"].ToString().Replace("Squadra", "Squad");
                                myRow["Tiratore4"] = myRow["Tiratore4"].ToString().Replace("Squadra", "Squad");
                                myRow["Tiratore5"] = myRow["Tiratore5"].ToString().Replace("Squadra", "Squad");
                                myRow["Tiratore6"] = myRow["Tiratore6"].ToString().Replace("Squadra", "Squad");
                            }

                            // Only records that finish without an exception are added, so a
                            // skipped record leaves no line in the table.
                            tabella.Rows.Add(myRow);
                        }
                        catch (Exception e1)
                        {
                            Console.WriteLine(e1.Message);
                        }
                    }

                    //Taglio le righe vuote inutilizzate
                    TagliaRigheVuote(tabella);

                    // By this point the table has been trimmed. anno and gara hold the last record
                    // that got past its split, even if that record was then skipped by the inner
                    // catch.
                    sql = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable dtProgramma1 = queryParametrica(sql, connessione, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    sql = "select Descrizione from tabspecialita where Codice = @codice";
                    DataTable dtSpecialita = queryParametrica(sql, connessione, new MySqlParameter("@codice", dtProgramma1.Rows[0]["Specialita"].ToString().Trim()));

                    DataTable dataTable1 = new DataTable();
                    dataTable1.Columns.Add("DescrizioneGara");
                    dataTable1.Columns.Add("Specialita");
                    dataTable1.Columns.Add("NumeroPiattelli");
                    dataTable1.Columns.Add("Societa");
                    dataTable1.Columns.Add("Inizio");
                    dataTable1.Columns.Add("Fine");
                    // Aggiungi una colonna di tipo string
                    dataTable1.Columns.Add("LogoI", typeof(string));

                    DataRow row = dataTable1.NewRow();
                    row["DescrizioneGara"] = dtProgramma1.Rows[0]["Denominazione1"];
                    row["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                    row["NumeroPiattelli"] = dtProgramma1.Rows[0]["Piattelli_Ind"];

                    string d1 = dtProgramma1.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime data;
                    if (DateTime.TryParse(d1, out data))
                    {
                        row["Inizio"] = data.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row["Inizio"] = "";
                    }

                    string d2 = dtProgramma1.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(d2, out data))
                    {
                        row["Fine"] = data.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row["Fine"] = "";
                    }
                    row["Societa"] = dtProgramma1.Rows[0]["Nome_Societa"];

                    string logo = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");

                    if (logo == null || logo.Trim() == "")
                    {
                        row["LogoI"] = "";
                    }
                    else
                    {
                        row["LogoI"] = logo;
                    }

                    dataTable1.Rows.Add(row);

                    OrdineDiTiroVerticale_NEW_RPT report = new OrdineDiTiroVerticale_NEW_RPT();

                    report.Database.Tables["DataTable1"].SetDataSource(tabella);
                    report.Subreports[0].SetDataSource(dataTable1);
                    // giorno counts competition days from 1: a giorno_odt equal to the start date
                    // gives 0 + 1 = 1, and the next day gives 2. Both values are parsed with the
                    // current culture and compared by date only; an unparsable value throws into
                    // the outer catch.
                    int giorno = (DateTime.Parse(giorno_odt).Date - DateTime.Parse(dtProgramma1.Rows[0]["Data_Inizio"].ToString().Trim()).Date).Days + 1;
                    report.SetParameterValue("Giorno", giorno);

                    // The programma Id is the key used to find this competition's rows in
                    // batterie.
                    string idgara = dtProgramma1.Rows[0]["Id"].ToString().Trim();
                    // Ordering by Orario with limit 0,1 returns only the earliest Orario stored
                    // for that IdGara and day.
                    sql = "SELECT Orario FROM gestgaredb.batterie WHERE IdGara = @idgara and Giorno = " + giorno.ToString() + " order by Orario limit 0,1";
                    DataTable dataorario = queryParametrica(sql, connessione, new MySqlParameter("@idgara", idgara));
                    string orariobat = "";
                    // With no matching row, OraInizio is passed as an empty string.
                    if (dataorario.Rows.Count > 0)
                    {
                        orariobat = dataorario.Rows[0]["Orario"].ToString().Trim();
                    }
                    report.SetParameterValue("OraInizio", orariobat);
                    report.SetParameterValue("Lingua", LinguaProgramma);
                    
                    // Forza il refresh del viewer
                    crptw.ReportSource = null;
                    // ReportSource is cleared and assigned once, after all data and parameters are
                    // set.
                    crptw.ReportSource = report;

                    // There is no EXC branch here. EXC, and any value other than STM or PDFT,
                    // leaves the report only in the viewer.
                    if (modostampa == "ANT")
                    {
                        // Crystal lo visualizza in anteprima - già previsto anche se non stampiamo subito
                    }

                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Same default-printer lookup and print call as in IscrittiServizio.
                            report.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            report.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Errore durante la stampa: " + e.Message);
                        }
                        this.Close();
                    }
                    else if (modostampa == "PDFT")
                    {
                        try
                        {
                            // The PDF goes to a fixed folder and is named after the TipoFunzione
                            // of the stampetestata row with the same id; for example, TipoFunzione
                            // X gives C:\GestGare25\PDF\X.pdf. A missing stampetestata row or a
                            // failed export is shown in a message box instead of being logged.
                            string sharedFolder = @"C:\GestGare25\PDF";

                            sql = "SELECT TipoFunzione FROM gestgaredb.stampetestata WHERE id = @id";
                            DataTable dtstampetestata = queryParametrica(sql, connessione, new MySqlParameter("@id", id));
                            string nomeFile = dtstampetestata.Rows[0]["TipoFunzione"].ToString() + ".pdf";
                            string pdfPath = Path.Combine(sharedFolder, nomeFile);

                            report.ExportToDisk(ExportFormatType.PortableDocFormat, pdfPath);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Errore durante la Generazione del PDF: " + e.Message);
                        }
                        // The form closes after the PDF attempt whether it succeeded or not.
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Same logging rule as in IscrittiServizio; a failure inside the PDF branch is
                // handled there and does not reach this log.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Runs one parameterized query on the caller's open connection and returns every row in a
        /// new DataTable. An empty result gives a table with columns but no rows. The command and
        /// adapter are disposed here, while the connection stays with the caller. Exceptions are
        /// not caught, so they reach the caller's handler.
        /// </summary>
        private DataTable queryParametrica(string sql, MySqlConnection connessione, params MySqlParameter[] parametri)
        {
            DataTable risultato = new DataTable();
            using (MySqlCommand comando = new MySqlCommand(sql, connessione))
            {
                // Each parameter name must match a placeholder in sql, such as @anno; the values
                // travel separately from the SQL text.
                comando.Parameters.AddRange(parametri);
                using (MySqlDataAdapter adattatore = new MySqlDataAdapter(comando))
                {
                    adattatore.Fill(risultato);
                }
            }
            return risultato;
        }

        /// <summary>
        /// Removes trailing empty lines from the shooter table but keeps up to four blank lines
        /// after the last line that names any Tiratore. The table must have columns Tiratore1 to
        /// Tiratore6.
        /// </summary>
        private void TagliaRigheVuote(DataTable tabella)
        {
            int lastNonEmptyRowIndex = -1;
            for (int i = 0; i < tabella.Rows.Count; i++)
            {
                string tiratore1 = tabella.Rows[i]["Tiratore1"].ToString().Trim();
                string tiratore2 = tabella.Rows[i]["Tiratore2"].ToString().Trim();
                string tiratore3 = tabella.Rows[i]["Tiratore3"].ToString().Trim();
                string tiratore4 = tabella.Rows[i]["Tiratore4"].ToString().Trim();
                string tiratore5 = tabella.Rows[i]["Tiratore5"].ToString().Trim();
                string tiratore6 = tabella.Rows[i]["Tiratore6"].ToString().Trim();

                // True when at least one of the six trimmed Tiratore cells is non-empty; a DBNull
                // cell counts as empty because its text is empty.
                if (!(tiratore1 == "" && tiratore2 == "" && tiratore3 == "" && tiratore4 == "" && tiratore5 == "") || tiratore6 != "")
                {
                    lastNonEmptyRowIndex = i;
                }
            }

            // Worked example: with 20 rows and the last filled one at index 10, maxRows is 14, so
            // indices 19 down to 15 are removed and 15 rows remain, the last four blank. With no
            // filled row, lastNonEmptyRowIndex stays -1 and only the first four rows are kept. A
            // table no longer than maxRows + 1 rows is left unchanged.
            int maxRows = lastNonEmptyRowIndex + 4;
            // Removing from the end keeps the indices of rows not yet visited unchanged.
            for (int i = tabella.Rows.Count - 1; i > maxRows; i--)
            {
                tabella.Rows.RemoveAt(i);
            }
        }
    }
}
