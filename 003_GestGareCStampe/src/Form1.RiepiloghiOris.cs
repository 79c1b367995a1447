/*
 * Builds three Crystal Reports printouts from the text rows stored in stamperiga for the form's
 * current id. The first has Nazione and category columns, the second has Societa and category
 * columns, and the third has a single Stampa column. Each method decrypts the MySQL settings,
 * opens one connection and splits each stored row into the fields of a DataTable. It asks once for
 * the report language if the competition's Tipo_Competizione is "I", then builds a one-row header
 * table from programma and tabspecialita for the first subreport. Both tables and the Lingua
 * parameter are bound to a report shown in crptw. With modostampa "STM" the report also goes to
 * the default printer and the form closes. The methods share the form fields id, anno, gara,
 * LinguaProgramma and modostampa; anno and gara are overwritten by every row, so the header
 * describes the last row's competition.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using CrystalDecisions.Windows.Forms;
using GestGareC_Controller;
using GestGareC_Stampe;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;



namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {

        //---------------------------------------------------------------------------------------------------------
        private void RiepilogoIscrittiPerNazioneOris()
        {

            // Declared outside the try so the catch block can log the SQL text most recently
            // assigned, which identifies the query that was running or had just run when the
            // exception occurred.
            string query_text = "";

            // Connection settings come from section Generale of GestGareCMySQL.ini; every value is
            // stored encrypted and goes through AES_Decrypt with the same key before use.
            IniFile Ini = new IniFile(@"GestGareCMySQL.ini");
            string server = AES_Decrypt(Ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string usernameDB = AES_Decrypt(Ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string passwordDB = AES_Decrypt(Ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string portaDB = AES_Decrypt(Ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            // Only "S" or an empty decrypted value add SslMode=Required to the string below; any
            // other text leaves the SslMode option out, so the connector's own default applies.
            string sslmode = AES_Decrypt(Ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // The database is fixed to gestgaredb and compression is always on; each part is a
            // key=value pair ended by a semicolon.
            string connectionString = "server=" + server + ";" +
                                      "database=gestgaredb;" +
                                      "uid=" + usernameDB + ";" +
                                      "port=" + portaDB + ";" +
                                      "UseCompression=True;" +
                                      "Pwd=" + passwordDB + ";" +
                                      (sslmode == "S" || sslmode == "" ? "SslMode=Required;" : "");
            // Failures in the connection, the queries, the table filling and the report setup all
            // reach the outer catch; only the printing step has its own handler further down.
            try
            {
                // The using block disposes the connection whenever the method leaves it, including
                // after an exception or after Close() in the STM branch.
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open(); // apertura connessione al database 

                    // The printout's rows are selected by the form's id field and read in
                    // Progressivo order, so dtSpeciale keeps the stored order.
                    query_text = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    DataTable dt = query(query_text, conn);
                    // Twelve text columns, filled below by position and not by name, so this
                    // column order must match the order of the fields in the stored text; the
                    // table is bound to the report's DataTable1.
                    DataTable dtSpeciale = new DataTable();
                    dtSpeciale.Columns.Add("Anno");
                    dtSpeciale.Columns.Add("Gara");
                    dtSpeciale.Columns.Add("Nazione");
                    dtSpeciale.Columns.Add("CatE");
                    dtSpeciale.Columns.Add("Cat1");
                    dtSpeciale.Columns.Add("Cat2");
                    dtSpeciale.Columns.Add("Cat3");
                    dtSpeciale.Columns.Add("Cat4");
                    dtSpeciale.Columns.Add("Cat5");
                    dtSpeciale.Columns.Add("Cat6");
                    dtSpeciale.Columns.Add("Cat7");
                    dtSpeciale.Columns.Add("Totale");

                    // Set to true only by the dialog buttons; once it is true, later rows skip the
                    // language question, so it is asked at most once per call when a button is
                    // pressed.
                    Boolean sceltaLinguaFatta = false;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Column index 2 of each stamperiga row holds one report line as
                        // '|'-separated text whose first two fields are year and competition; text
                        // without a '|' makes stringhe[1] throw, and the outer catch handles it.
                        string[] stringhe = dt.Rows[i][2].ToString().Trim().Split('|');

                        // These assign form fields, not locals, so after the loop they hold the
                        // last row's values, which the header queries and the error log then use.
                        anno = stringhe[0];
                        gara = stringhe[1];
                        // Runs for every row, even after the language is settled, because its
                        // result is only inspected inside the guard below.
                        query_text = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                        DataTable Tabella = query(query_text, conn);
                        // The question is considered only while LinguaProgramma is "it" and no
                        // button has been pressed; a value "en" left in the field by an earlier
                        // call skips it, and that language is kept.
                        if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                        {
                            if (Tabella.Rows.Count == 0)
                            {
                                //NESSUN RECORD TROVATO ---> PROSEGUO SENZA MANIPOLARE LA VARIABILE LinguaProgramma 
                                //                      ---> LA VARIABILE MANTIENE IL VALORE it
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (Tabella.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    //CAMPO NON PRESENTE ---> PROSEGUO SENZA MANIPOLARE LA VARIABILE LinguaProgramma 
                                    //                   ---> LA VARIABILE MANTIENE IL VALORE it
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    // Only the trimmed value "I" opens the dialog; any other
                                    // non-null value takes the same path as a national
                                    // competition.
                                    if (Tabella.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        //CHIEDO ALL'UTENTE IN QUALE LINGUA VUOLE UN REPORT

                                        Form finestra = new Form();
                                        // The dialog is built in code; the label and the two
                                        // buttons below are placed by absolute pixel coordinates
                                        // inside this fixed 450 by 180 window.
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Messaggio
                                        Label lbl = new Label();
                                        lbl.Text = "La competizione è di tipo internazionale." +
                                                   "\n" + "\n" + "In che lingua vuoi eseguire il report?";
                                        lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);

                                        // Bottone Italiano
                                        Button btnIt = new Button();
                                        btnIt.Text = "Italiano";
                                        btnIt.Font = new Font(btnIt.Font, FontStyle.Bold);
                                        btnIt.Left = 80;
                                        btnIt.Top = 90;
                                        btnIt.Width = 120;
                                        btnIt.Height = 30;
                                        finestra.Controls.Add(btnIt);

                                        // Bottone Inglese
                                        Button btnEn = new Button();
                                        btnEn.Text = "Inglese";
                                        btnEn.Font = new Font(btnEn.Font, FontStyle.Bold);
                                        btnEn.Left = 230;
                                        btnEn.Top = 90;
                                        btnEn.Width = 120;
                                        btnEn.Height = 30;
                                        finestra.Controls.Add(btnEn);

                                        // Gestione pressione
                                        btnIt.Click += (sender, e) =>
                                        {
                                            // Setting sceltaLinguaFatta here is what stops the
                                            // question for later rows; closing the dialog from its
                                            // title bar sets nothing, so LinguaProgramma stays
                                            // "it" and the next international row asks again.
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btnEn.Click += (sender, e) =>
                                        {
                                            // Choosing English also ends the questions for this
                                            // call, because the guard above requires
                                            // LinguaProgramma to be "it".
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // Mostra finestra in modal, bloccando il programma finché non si sceglie la lingua
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        //LA GARA E' NAZIONALE --> PROSEGUO SENZA MANIPOLARE LA VARIABILE LinguaProgramma 
                                        //                     --> LA VARIABILE MANTIENE IL VALORE it
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }

                        // Worked example: "A|B|C" splits into three fields; the first loop stops
                        // at Length - 1, so it copies only indexes 0 and 1 (Anno, Gara) and never
                        // copies the last field. The second loop then writes "" into indexes 2 to
                        // 9.
                        DataRow row = dtSpeciale.NewRow();
                        for (int j = 0; j < stringhe.Length - 1; j++)
                        {
                            row[j] = stringhe[j];
                        }
                        // Blank filling stops at index 9, so with 12 fields Totale stays DBNull,
                        // and with 11 or fewer fields both Cat7 and Totale do; with more than 13
                        // fields the first loop writes past the twelfth column and throws.
                        for (int j = stringhe.Length - 1; j < 10; j++)
                        {
                            row[j] = "";
                        }
                        dtSpeciale.Rows.Add(row);
                    }

                    // Uses anno and gara from the last stamperiga row; if dt had no rows, the
                    // fields keep whatever they held before this call.
                    query_text = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable dtProgramma = query(query_text, conn);

                    // Rows[0] is read without a count check, so a competition missing from
                    // programma throws before query_text is reassigned, and the log then shows the
                    // programma query above.
                    query_text = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(dtProgramma.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable dtSpecialita = query(query_text, conn);

                    // One-row table for the first subreport; its column names must match that
                    // subreport's fields, and LogoI is given type string explicitly.
                    DataTable dtSpecialeProgramma = new DataTable();
                    dtSpecialeProgramma.Columns.Add("DescrizioneGara");
                    dtSpecialeProgramma.Columns.Add("Specialita");
                    dtSpecialeProgramma.Columns.Add("NumeroPiattelli");
                    dtSpecialeProgramma.Columns.Add("Societa");
                    dtSpecialeProgramma.Columns.Add("Inizio");
                    dtSpecialeProgramma.Columns.Add("Fine");
                    dtSpecialeProgramma.Columns.Add("LogoI", typeof(string));

                    DataRow Programma = dtSpecialeProgramma.NewRow();
                    Programma["DescrizioneGara"] = dtProgramma.Rows[0]["Denominazione1"];
                    // An unknown Specialita code leaves dtSpecialita empty, and this index throws
                    // into the outer catch with the tabspecialita query in query_text.
                    Programma["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                    Programma["NumeroPiattelli"] = dtProgramma.Rows[0]["Piattelli_Ind"];
                    // A DBNull date becomes an empty string, which TryParse rejects, so a missing
                    // or unparsable date prints blank; a parsed date is written as two-digit day,
                    // full month name in the current culture, and four-digit year.
                    string data_inizio = dtProgramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime inizio;
                    if (DateTime.TryParse(data_inizio, out inizio))
                    {
                        Programma["Inizio"] = inizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        Programma["Inizio"] = "";
                    }
                    string data_fine = dtProgramma.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime fine;
                    if (DateTime.TryParse(data_fine, out fine))
                    {
                        Programma["Fine"] = fine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        Programma["Fine"] = "";
                    }
                    Programma["Societa"] = dtProgramma.Rows[0]["Nome_Societa"];

                    // The logo setting comes from a separate ini file at a fixed path; null or a
                    // blank value is stored as "", so the report always receives a string.
                    string controllologointestazione = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (controllologointestazione == null || controllologointestazione.Trim() == "")
                    {
                        Programma["LogoI"] = "";
                    }
                    else
                    {
                        Programma["LogoI"] = controllologointestazione;
                    }
                    dtSpecialeProgramma.Rows.Add(Programma);
                    // The data sources and the Lingua parameter are set on the report object, and
                    // the viewer is then given null before the report again so that it binds to
                    // the report with these values.
                    RiepilogoIscrittiPerNazioneOrisRPT rpt = new RiepilogoIscrittiPerNazioneOrisRPT();
                    crptw.ReportSource = rpt;
                    // "DataTable1" is the table name defined inside the report; Subreports[0] is
                    // taken by position, so the first subreport must be the one that expects the
                    // header columns.
                    rpt.Database.Tables["DataTable1"].SetDataSource(dtSpeciale);
                    rpt.Subreports[0].SetDataSource(dtSpecialeProgramma);
                    rpt.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;
                    // "ANT" leaves the report only in the viewer; a value that is neither "ANT"
                    // nor "STM" has the same effect, since neither branch runs.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Picks the first installed printer whose PrinterSettings reports
                            // IsDefaultPrinter; with no default printer, First throws
                            // InvalidOperationException, which the catch below shows to the user.
                            rpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);

                            rpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // One copy, not collated; start and end page 0 print every page.
                            rpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // Runs after both a successful print and a print error, so in STM mode the
                        // form closes once printing has been attempted.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An empty anno or gara is logged as "0"; the message joins the exception text
                // with the last assigned SQL text.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + query_text,
                                                              (this.anno == "" ? "0" : this.anno),
                                                              (this.gara == "" ? "0" : this.gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        //---------------------------------------------------------------------------------------------------------




        //---------------------------------------------------------------------------------------------------------
        private void RiepilogoSocietaOris()
        {

            // Same role as in the method above: holds the last SQL text for the error log in the
            // catch block.
            string query_text = "";

            IniFile Ini = new IniFile(@"GestGareCMySQL.ini");
            // Same encrypted settings and key as the other methods; a change to the ini layout
            // must be made in each of them.
            string server = AES_Decrypt(Ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string usernameDB = AES_Decrypt(Ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string passwordDB = AES_Decrypt(Ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string portaDB = AES_Decrypt(Ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslmode = AES_Decrypt(Ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // Only "S" or an empty SSLMode value add SslMode=Required; any other value omits the
            // option.
            string connectionString = "server=" + server + ";" +
                                      "database=gestgaredb;" +
                                      "uid=" + usernameDB + ";" +
                                      "port=" + portaDB + ";" +
                                      "UseCompression=True;" +
                                      "Pwd=" + passwordDB + ";" +
                                      (sslmode == "S" || sslmode == "" ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open(); // apertura connessione al database 

                    // Rows are again selected by the form's id and ordered by Progressivo, so the
                    // report lists them in stored order.
                    query_text = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    DataTable dt = query(query_text, conn);
                    // Twelve columns: Anno, Gara, Societa, Cat1 to Cat8 and Totale, in the
                    // positional order used when the rows are filled.
                    DataTable dtSpeciale = new DataTable();
                    dtSpeciale.Columns.Add("Anno");
                    dtSpeciale.Columns.Add("Gara");
                    dtSpeciale.Columns.Add("Societa");
                    dtSpeciale.Columns.Add("Cat1");
                    dtSpeciale.Columns.Add("Cat2");
                    dtSpeciale.Columns.Add("Cat3");
                    dtSpeciale.Columns.Add("Cat4");
                    dtSpeciale.Columns.Add("Cat5");
                    dtSpeciale.Columns.Add("Cat6");
                    dtSpeciale.Columns.Add("Cat7");
                    dtSpeciale.Columns.Add("Cat8");
                    dtSpeciale.Columns.Add("Totale");

                    // Reset on each call; only a button press in the dialog sets it.
                    Boolean sceltaLinguaFatta = false;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Same '|'-separated layout as the nation summary, read from column index
                        // 2; fewer than two fields makes stringhe[1] throw into the outer catch.
                        string[] stringhe = dt.Rows[i][2].ToString().Trim().Split('|');

                        // Overwrites the form's anno and gara on every row, so the header below
                        // uses the last row's competition.
                        anno = stringhe[0];
                        gara = stringhe[1];
                        query_text = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                        DataTable Tabella = query(query_text, conn);
                        // The question is skipped when LinguaProgramma already holds "en" from an
                        // earlier call or once a button has been pressed here.
                        if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                        {
                            if (Tabella.Rows.Count == 0)
                            {
                                //NESSUN RECORD TROVATO ---> PROSEGUO SENZA MANIPOLARE LA VARIABILE LinguaProgramma 
                                //                      ---> LA VARIABILE MANTIENE IL VALORE it
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (Tabella.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    //CAMPO NON PRESENTE ---> PROSEGUO SENZA MANIPOLARE LA VARIABILE LinguaProgramma 
                                    //                   ---> LA VARIABILE MANTIENE IL VALORE it
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    // Only Tipo_Competizione "I" after trimming leads to the
                                    // language dialog.
                                    if (Tabella.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        //CHIEDO ALL'UTENTE IN QUALE LINGUA VUOLE UN REPORT

                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Messaggio
                                        Label lbl = new Label();
                                        lbl.Text = "La competizione è di tipo internazionale." +
                                                   "\n" + "\n" + "In che lingua vuoi eseguire il report?";
                                        lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);

                                        // Bottone Italiano
                                        Button btnIt = new Button();
                                        btnIt.Text = "Italiano";
                                        btnIt.Font = new Font(btnIt.Font, FontStyle.Bold);
                                        btnIt.Left = 80;
                                        btnIt.Top = 90;
                                        btnIt.Width = 120;
                                        btnIt.Height = 30;
                                        finestra.Controls.Add(btnIt);

                                        // Bottone Inglese
                                        Button btnEn = new Button();
                                        btnEn.Text = "Inglese";
                                        btnEn.Font = new Font(btnEn.Font, FontStyle.Bold);
                                        btnEn.Left = 230;
                                        btnEn.Top = 90;
                                        btnEn.Width = 120;
                                        btnEn.Height = 30;
                                        finestra.Controls.Add(btnEn);

                                        // Gestione pressione
                                        btnIt.Click += (sender, e) =>
                                        {
                                            // Pressing Italiano keeps "it" but still marks the
                                            // choice as made, so the remaining rows are not asked
                                            // again.
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btnEn.Click += (sender, e) =>
                                        {
                                            // "en" fails the guard above, so no further dialog
                                            // appears for the remaining rows.
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // Mostra finestra in modal, bloccando il programma finché non si sceglie la lingua
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        //LA GARA E' NAZIONALE --> PROSEGUO SENZA MANIPOLARE LA VARIABILE LinguaProgramma 
                                        //                     --> LA VARIABILE MANTIENE IL VALORE it
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }


                        // Worked example: "A|B|X|1|2" has five fields; indexes 0 to 3 get A, B, X,
                        // 1 (Anno, Gara, Societa, Cat1), the trailing field is dropped, and
                        // indexes 4 to 9 get "", leaving Cat8 and Totale DBNull.
                        DataRow row = dtSpeciale.NewRow();
                        for (int j = 0; j < stringhe.Length - 1; j++)
                        {
                            row[j] = stringhe[j];
                        }
                        // The upper bound 10 covers only the first ten columns; with more than 13
                        // fields the first loop writes past column 11 and throws.
                        for (int j = stringhe.Length - 1; j < 10; j++)
                        {
                            row[j] = "";
                        }
                        dtSpeciale.Rows.Add(row);
                    }

                    // Depends on anno and gara from the loop; with an empty dt they keep their
                    // values from before this call.
                    query_text = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable dtProgramma = query(query_text, conn);

                    // An empty dtProgramma makes Rows[0] throw here, and the log shows the
                    // programma query, because query_text is not reassigned until the expression
                    // is evaluated.
                    query_text = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(dtProgramma.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable dtSpecialita = query(query_text, conn);

                    // Header table for the first subreport, with the same column names as in the
                    // other two methods.
                    DataTable dtSpeciale1 = new DataTable();
                    dtSpeciale1.Columns.Add("DescrizioneGara");
                    dtSpeciale1.Columns.Add("Specialita");
                    dtSpeciale1.Columns.Add("NumeroPiattelli");
                    dtSpeciale1.Columns.Add("Societa");
                    dtSpeciale1.Columns.Add("Inizio");
                    dtSpeciale1.Columns.Add("Fine");
                    dtSpeciale1.Columns.Add("LogoI", typeof(string));

                    DataRow row1 = dtSpeciale1.NewRow();
                    row1["DescrizioneGara"] = dtProgramma.Rows[0]["Denominazione1"];
                    row1["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                    row1["NumeroPiattelli"] = dtProgramma.Rows[0]["Piattelli_Ind"];
                    // Columns are written by name, so filling Societa before the dates has no
                    // effect on the result.
                    row1["Societa"] = dtProgramma.Rows[0]["Nome_Societa"];
                    // DBNull or text that does not parse gives an empty date; otherwise the format
                    // is two-digit day, full month name in the current culture, and four-digit
                    // year.
                    string data_inizio = dtProgramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime inizio;
                    if (DateTime.TryParse(data_inizio, out inizio))
                    {
                        row1["Inizio"] = inizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row1["Inizio"] = "";
                    }
                    string data_fine = dtProgramma.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime fine;
                    if (DateTime.TryParse(data_fine, out fine))
                    {
                        row1["Fine"] = fine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row1["Fine"] = "";
                    }
                    // Null or blank logo settings become "", so the LogoI string column never
                    // receives null.
                    string controllologointestazione = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (controllologointestazione == null || controllologointestazione.Trim() == "")
                    {
                        row1["LogoI"] = "";
                    }
                    else
                    {
                        row1["LogoI"] = controllologointestazione;
                    }
                    dtSpeciale1.Rows.Add(row1);
                    // The viewer gets the report before and after the binding; the null assignment
                    // in between makes it take up the data and the Lingua parameter set below.
                    RiepilogoSocietaOrisRPT rpt = new RiepilogoSocietaOrisRPT();
                    crptw.ReportSource = rpt;
                    rpt.Database.Tables["DataTable1"].SetDataSource(dtSpeciale);
                    // Subreports[0] is chosen by index, so the subreport order inside the report
                    // decides which one gets the header row.
                    rpt.Subreports[0].SetDataSource(dtSpeciale1);
                    rpt.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;
                    // Only "STM" prints; "ANT" and any other value leave the report displayed in
                    // crptw.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // With no default printer, First throws, and the inner catch shows the
                            // error and then the form still closes.
                            rpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);

                            rpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // One copy, not collated; pages 0 to 0 print the whole report.
                            rpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // Closes the form whether printing succeeded or failed.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the exception text with the last SQL text, and anno and
                // gara, with "0" for empty values.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + query_text,
                                                              (this.anno == "" ? "0" : this.anno),
                                                              (this.gara == "" ? "0" : this.gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        //---------------------------------------------------------------------------------------------------------


        //---------------------------------------------------------------------------------------------------------
        private void SituazioneSquadre()
        {
            // Holds the last SQL text so the catch block can log it.
            string query_text = "";

            IniFile Ini = new IniFile(@"GestGareCMySQL.ini");
            string server = AES_Decrypt(Ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string usernameDB = AES_Decrypt(Ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string passwordDB = AES_Decrypt(Ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string portaDB = AES_Decrypt(Ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslmode = AES_Decrypt(Ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // Built the same way as in the other methods: fixed database gestgaredb, compression
            // on, and SslMode=Required only for "S" or an empty value.
            string connectionString = "server=" + server + ";" +
                                      "database=gestgaredb;" +
                                      "uid=" + usernameDB + ";" +
                                      "port=" + portaDB + ";" +
                                      "UseCompression=True;" +
                                      "Pwd=" + passwordDB + ";" +
                                      (sslmode == "S" || sslmode == "" ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open(); // apertura connessione al database 

                    // Selects this printout's rows by the form's id in Progressivo order.
                    query_text = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    DataTable dt = query(query_text, conn);
                    // Only three columns here, so the positional filling below is bounded by 3
                    // instead of 10.
                    DataTable dtSpeciale = new DataTable();
                    dtSpeciale.Columns.Add("Anno");
                    dtSpeciale.Columns.Add("Gara");
                    dtSpeciale.Columns.Add("Stampa");

                    // Becomes true only when a button in the language dialog is pressed.
                    Boolean sceltaLinguaFatta = false;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // This printout's stored text is split on '=' instead of '|'; text without
                        // '=' makes stringhe[1] throw, and the outer catch handles it.
                        string[] stringhe = dt.Rows[i][2].ToString().Trim().Split('=');

                        // Sets the form fields, so the last row's year and competition drive the
                        // header queries and the error log.
                        anno = stringhe[0];
                        gara = stringhe[1];
                        query_text = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                        DataTable Tabella = query(query_text, conn);
                        // Same guard as the other methods: the question is asked only while
                        // LinguaProgramma is "it" and no choice has been made.
                        if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                        {
                            if (Tabella.Rows.Count == 0)
                            {
                                //NESSUN RECORD TROVATO ---> PROSEGUO SENZA MANIPOLARE LA VARIABILE LinguaProgramma
                                //                      ---> LA VARIABILE MANTIENE IL VALORE it
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (Tabella.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    //CAMPO NON PRESENTE ---> PROSEGUO SENZA MANIPOLARE LA VARIABILE LinguaProgramma 
                                    //                   ---> LA VARIABILE MANTIENE IL VALORE it
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    // Only "I" after trimming opens the dialog; null was handled
                                    // above and any other value keeps "it".
                                    if (Tabella.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        //CHIEDO ALL'UTENTE IN QUALE LINGUA VUOLE UN REPORT

                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Messaggio
                                        Label lbl = new Label();
                                        lbl.Text = "La competizione è di tipo internazionale." +
                                                   "\n" + "\n" + "In che lingua vuoi eseguire il report?";
                                        lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);

                                        // Bottone Italiano
                                        Button btnIt = new Button();
                                        btnIt.Text = "Italiano";
                                        btnIt.Font = new Font(btnIt.Font, FontStyle.Bold);
                                        btnIt.Left = 80;
                                        btnIt.Top = 90;
                                        btnIt.Width = 120;
                                        btnIt.Height = 30;
                                        finestra.Controls.Add(btnIt);

                                        // Bottone Inglese
                                        Button btnEn = new Button();
                                        btnEn.Text = "Inglese";
                                        btnEn.Font = new Font(btnEn.Font, FontStyle.Bold);
                                        btnEn.Left = 230;
                                        btnEn.Top = 90;
                                        btnEn.Width = 120;
                                        btnEn.Height = 30;
                                        finestra.Controls.Add(btnEn);

                                        // Gestione pressione
                                        btnIt.Click += (sender, e) =>
                                        {
                                            // Marks the choice as made, so the following rows do
                                            // not show the dialog again.
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btnEn.Click += (sender, e) =>
                                        {
                                            // Choosing English also stops later prompts, since
                                            // LinguaProgramma is no longer "it".
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // Mostra finestra in modal, bloccando il programma finché non si sceglie la lingua
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        //LA GARA E' NAZIONALE --> PROSEGUO SENZA MANIPOLARE LA VARIABILE LinguaProgramma 
                                        //                     --> LA VARIABILE MANTIENE IL VALORE it
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }

                        // Worked example: "A=B=C=D" has four fields; indexes 0 to 2 get A, B, C
                        // (Anno, Gara, Stampa), and the second loop starts at 3 and writes
                        // nothing. "A=B" copies only A, leaving Gara and Stampa "".
                        DataRow row = dtSpeciale.NewRow();
                        for (int j = 0; j < stringhe.Length - 1; j++)
                        {
                            row[j] = stringhe[j];
                        }
                        // With five or more fields, the first loop reaches row[3], which is past
                        // the third column, and throws.
                        for (int j = stringhe.Length - 1; j < 3; j++)
                        {
                            row[j] = "";
                        }
                        dtSpeciale.Rows.Add(row);
                    }

                    // Uses the last row's anno and gara; if dt is empty, the values from before
                    // this call are used.
                    query_text = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable dtProgramma = query(query_text, conn);

                    // A missing programma row makes Rows[0] throw, and the outer catch logs it
                    // with the programma query still in query_text.
                    query_text = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(dtProgramma.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable dtSpecialita = query(query_text, conn);

                    // One-row header table for the first subreport, with the same columns as in
                    // the other two methods.
                    DataTable dtSpeciale1 = new DataTable();
                    dtSpeciale1.Columns.Add("DescrizioneGara");
                    dtSpeciale1.Columns.Add("Specialita");
                    dtSpeciale1.Columns.Add("NumeroPiattelli");
                    dtSpeciale1.Columns.Add("Societa");
                    dtSpeciale1.Columns.Add("Inizio");
                    dtSpeciale1.Columns.Add("Fine");
                    dtSpeciale1.Columns.Add("LogoI", typeof(string));

                    DataRow row1 = dtSpeciale1.NewRow();
                    row1["DescrizioneGara"] = dtProgramma.Rows[0]["Denominazione1"];
                    // An unknown Specialita code leaves dtSpecialita empty, and this index throws
                    // into the outer catch.
                    row1["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                    row1["NumeroPiattelli"] = dtProgramma.Rows[0]["Piattelli_Ind"];
                    row1["Societa"] = dtProgramma.Rows[0]["Nome_Societa"];
                    // An empty or unparsable date is written as ""; a parsed date uses two-digit
                    // day, full month name in the current culture, and four-digit year.
                    string data_inizio = dtProgramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime inizio;
                    if (DateTime.TryParse(data_inizio, out inizio))
                    {
                        row1["Inizio"] = inizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row1["Inizio"] = "";
                    }
                    string data_fine = dtProgramma.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime fine;
                    if (DateTime.TryParse(data_fine, out fine))
                    {
                        row1["Fine"] = fine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row1["Fine"] = "";
                    }
                    // Null or blank logo settings are stored as "".
                    string controllologointestazione = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (controllologointestazione == null || controllologointestazione.Trim() == "")
                    {
                        row1["LogoI"] = "";
                    }
                    else
                    {
                        row1["LogoI"] = controllologointestazione;
                    }
                    dtSpeciale1.Rows.Add(row1);
                    // The report gets its table, its subreport data and Lingua before the viewer
                    // is given it again after null.
                    SituazioneSquadreRPT rpt = new SituazioneSquadreRPT();
                    crptw.ReportSource = rpt;
                    // "DataTable1" must match the table name inside this report, and Subreports[0]
                    // must be the header subreport.
                    rpt.Database.Tables["DataTable1"].SetDataSource(dtSpeciale);
                    rpt.Subreports[0].SetDataSource(dtSpeciale1);
                    rpt.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;
                    // "ANT" and any other value besides "STM" leave the report in the viewer only.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Chooses the installed printer marked as default; if none is marked,
                            // First throws and the catch below reports it.
                            rpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);

                            rpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // One copy, not collated; start and end page 0 print all pages.
                            rpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // Closes the form after every printing attempt, whether it succeeded or
                        // failed.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An empty anno or gara is logged as "0", together with the exception text and the
                // last SQL text.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + query_text,
                                                              (this.anno == "" ? "0" : this.anno),
                                                              (this.gara == "" ? "0" : this.gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        //---------------------------------------------------------------------------------------------------------
    }
}
