/*
 * Builds Crystal Reports for a competition and shows them in the crptw viewer, or sends them to
 * the default printer. Each routine decrypts MySQL connection settings from an ini file, opens one
 * connection, and loads rows either from apposorteggio or from the stamperiga rows matching the
 * form's id field. It reshapes those rows into DataTables whose column names match the report's
 * DataTable1, and for some reports it adds a one-row heading table built from the programma row
 * for the race. The routines share form fields: anno, gara, id, modostampa, logo, ord and
 * LinguaProgramma, and the bib and missing-series routines overwrite anno and gara while reading
 * records. Any failure is logged through scrivilog together with the last SQL text and reported
 * with a generic message box.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GestGareC_Controller;
using MySql.Data.MySqlClient;
using System.Drawing.Printing;
using CrystalDecisions.Shared;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Loads every apposorteggio row into a report table, splitting the packed shooter field
        /// into name, nation and bib. It may ask the user once whether to print in Italian or
        /// English, adds a heading subreport from the programma row for the form's anno and gara,
        /// then binds the report with a Lingua parameter.
        /// </summary>
        private void StatinoIssfFossa26_Completo()
        {

            // sSql is declared outside the try so the catch block can log whichever query was last
            // assigned, which shows the step that failed.
            string sSql = "";

            // ------------------- ARRIVANO DAL INI -------------------
            IniFile MyStartupPath = new IniFile("GestGareCMySQL.ini");
            // Every ini value is stored encrypted and decrypted with the same key; IP becomes the
            // server host, and Utente, Password and Porta fill uid, Pwd and port below.
            string DataBase = AES_Decrypt(MyStartupPath.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string User = AES_Decrypt(MyStartupPath.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(MyStartupPath.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(MyStartupPath.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string Ssl = AES_Decrypt(MyStartupPath.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is added only when SSLMode decrypts to "S" or to an empty string;
            // any other value, such as "N", adds no SslMode entry, so the driver's own default
            // applies.
            string sConnectionString = "server=" + DataBase + ";database=gestgaredb;uid=" + User + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" +
                                ((Ssl == "S" || Ssl == "") ? "SslMode=Required;" : "");

            // ------------------ CONNESSIONE AL DATABASE ------------------

            try
            {
                // The using block closes the connection on every path, including when an exception
                // jumps to the catch below.
                using (MySqlConnection conn = new MySqlConnection(sConnectionString))
                {
                    conn.Open();
                    // ------------------ ELABORAZIONE DATI DEL PROGRAMMA -------------------

                    sSql = "SELECT * FROM gestgaredb.apposorteggio";
                    // The whole draw table is read without a filter, so rows of every year and
                    // race present there reach the report.
                    DataTable miotemp = query(sSql, conn);

                    // Columns added by name alone are string-typed, and these names must match the
                    // fields of DataTable1 in the report definition.
                    DataTable table = new DataTable();

                    // ------------------ ARRIVANO DAL REPORT -------------------
                    table.Columns.Add("Anno");

                    table.Columns.Add("Gara");

                    table.Columns.Add("Squadra");

                    table.Columns.Add("Posizione");

                    table.Columns.Add("Tiratore");

                    table.Columns.Add("Descrizione");

                    table.Columns.Add("Campo");

                    table.Columns.Add("Nazione");

                    table.Columns.Add("Bib");

                    // Set only by the dialog buttons; once true, the language check below is
                    // skipped for every remaining row, so the dialog appears at most once per run.
                    bool sceltaLinguaFatta = false;

                    foreach (DataRow dr in miotemp.Rows)
                    {
                        DataRow myrow = table.NewRow();
                        myrow["Anno"] = dr["Anno"];
                        myrow["Gara"] = dr["Gara"];
                        // The draw number is shown as the squad and Pos as the position; Tessera
                        // and Cat become Descrizione and Campo.
                        myrow["Squadra"] = dr["NSorteggio"];
                        myrow["Posizione"] = dr["Pos"];
                        myrow["Descrizione"] = dr["Tessera"];
                        myrow["Campo"] = dr["Cat"];
                        string sTiratore = dr["Tiratore"].ToString();
                        // The Tiratore field packs name, nation and bib separated by pipes. For
                        // example, "ROSSI|ITA|12" gives Tiratore "ROSSI", Nazione "ITA" and Bib
                        // "12". A value with no pipe still yields a one-element array, so index 0
                        // always exists, and the missing parts become empty strings.
                        string[] DatiTiratore = sTiratore.Split('|');
                        myrow["Tiratore"] = DatiTiratore[0];
                        if (DatiTiratore.Length > 1) myrow["Nazione"] = DatiTiratore[1];
                        else myrow["Nazione"] = "";
                        if (DatiTiratore.Length > 2) myrow["Bib"] = DatiTiratore[2];
                        else myrow["Bib"] = "";


                        myrow["Descrizione"] = dr["Tessera"];
                        myrow["Campo"] = dr["Cat"];

                        // Looks up the competition type for this row's own year and race;
                        // EscapeString escapes quotes so the values stay inside the quoted
                        // literals.
                        sSql = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(myrow["Anno"].ToString()) + "' and Gara = '" + MySqlHelper.EscapeString(myrow["Gara"].ToString()) + "'";
                        DataTable tipo = query(sSql, conn);


                        // The language is decided only while it is still "it" and no button has
                        // been pressed. If LinguaProgramma already holds another value, the whole
                        // block is skipped and that value reaches the report.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            // With no programma row for the race, or a NULL type, the report stays
                            // in Italian.
                            if (tipo.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (tipo.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    // Only the trimmed value "I" opens the choice dialog; every
                                    // other type keeps Italian.
                                    if (tipo.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // A small fixed-size modal window built in code, centred
                                        // on screen, with no maximise or minimise buttons.
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Label informativa
                                        Label label = new Label();
                                        label.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        label.Font = new Font(label.Font, FontStyle.Bold);
                                        label.Left = 20;
                                        label.Top = 20;
                                        label.Width = 390;
                                        label.Height = 50;
                                        finestra.Controls.Add(label);

                                        // Pulsante Italiano
                                        Button btnIt = new Button();
                                        btnIt.Text = "Italiano";
                                        btnIt.Font = new Font(btnIt.Font, FontStyle.Bold);
                                        btnIt.Left = 80;
                                        btnIt.Top = 90;
                                        btnIt.Width = 120;
                                        btnIt.Height = 30;
                                        finestra.Controls.Add(btnIt);

                                        // Pulsante Inglese
                                        Button btnEn = new Button();
                                        btnEn.Text = "Inglese";
                                        btnEn.Font = new Font(btnEn.Font, FontStyle.Bold);
                                        btnEn.Left = 230;
                                        btnEn.Top = 90;
                                        btnEn.Width = 120;
                                        btnEn.Height = 30;
                                        finestra.Controls.Add(btnEn);

                                        // The handlers write to the form field and to the captured
                                        // local flag, then close the window, which ends
                                        // ShowDialog. Closing the window with its own close box
                                        // sets neither, so a later row of an "I" race opens the
                                        // dialog again.
                                        btnIt.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btnEn.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // ShowDialog blocks the row loop, with the connection
                                        // still open, until the window closes.
                                        finestra.ShowDialog();

                                    }

                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }

                        // The row is added after the language step, so a row is never skipped
                        // whatever the dialog outcome.
                        table.Rows.Add(myrow);

                    }

                    // ------------------ ELABORAZIONE SUBREPORT -------------------

                    sSql = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    // Uses the form's anno and gara fields, not the values of the rows read above.
                    // Rows[0] needs at least one programma row; with none, the exception goes to
                    // the outer catch and nothing is bound.
                    DataTable programma = query(sSql, conn);
                    // Turns the specialty code stored in programma into its description through
                    // tabspecialita.
                    sSql = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(programma.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable speciralita = query(sSql, conn);

                    // A single-row heading table that feeds the first subreport.
                    DataTable tGara = new DataTable();
                    tGara.Columns.Add("DescrizioneGara");
                    tGara.Columns.Add("Specialita");
                    tGara.Columns.Add("NumeroPiattelli");
                    tGara.Columns.Add("Societa");
                    tGara.Columns.Add("Inizio");
                    tGara.Columns.Add("Fine");
                    tGara.Columns.Add("LogoI", typeof(string));
                    DataRow riga = tGara.NewRow();
                    riga["DescrizioneGara"] = programma.Rows[0]["Denominazione1"];
                    riga["Specialita"] = speciralita.Rows[0]["Descrizione"];
                    riga["NumeroPiattelli"] = programma.Rows[0]["Piattelli_Ind"];
                    string dataInizio = programma.Rows[0]["Data_Inizio"].ToString().Trim();
                    // TryParse uses the current culture. A parsed date is written as a two-digit
                    // day, the full month name in that culture and a four-digit year, and an
                    // unparsable value leaves the field empty.
                    if (DateTime.TryParse(dataInizio, out DateTime d1))
                    {
                        riga["Inizio"] = d1.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        riga["Inizio"] = "";
                    }
                    string dataFine = programma.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFine, out DateTime d2))
                    {
                        riga["Fine"] = d2.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        riga["Fine"] = "";
                    }

                    riga["Societa"] = programma.Rows[0]["Nome_Societa"];
                    // The heading logo path comes from a fixed ini location; a missing or blank
                    // entry leaves LogoI as an empty string.
                    string S = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (S == null || S.Trim() == "")
                    {
                        riga["LogoI"] = "";
                    }
                    else
                    {
                        riga["LogoI"] = S;
                    }

                    tGara.Rows.Add(riga);


                    // ------------------ STAMPA ------------------
                    Statino_ISSF_FOSSA_2026_RPT rptStStd = new Statino_ISSF_FOSSA_2026_RPT();

                    // The report is bound once, filled with data sources and the parameter, then
                    // unbound and bound again so the viewer shows the filled report.
                    crptw.ReportSource = rptStStd;

                    // "DataTable1" is the table name inside the report; Subreports[0] is the
                    // report's first subreport, which receives the heading row.
                    rptStStd.Database.Tables["DataTable1"].SetDataSource(table);

                    rptStStd.Subreports[0].SetDataSource(tGara);

                    // Lingua receives "it" or "en" as settled by the row loop.
                    rptStStd.SetParameterValue("Lingua", LinguaProgramma);

                    crptw.ReportSource = null;
                    crptw.ReportSource = rptStStd;

                    // ------------------ STAMPA E USCITA ------------------

                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Picks the first installed printer whose settings say it is the
                            // default. First throws when there is none; the catch shows the
                            // message, and the form is still closed afterwards.
                            rptStStd.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            rptStStd.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // One copy, not collated; page bounds of 0 and 0 print every page.
                            rptStStd.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // In "STM" mode the form closes after printing or after a print error. In
                        // "ANT" mode, or with any other value, the report simply stays in the
                        // viewer.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Empty anno or gara are logged as "0", and the message carries the last SQL text
                // assigned before the failure.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sSql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }


        }

        /// <summary>
        /// Reads the stamperiga rows for the form's id, then binds and optionally prints a report
        /// whose table has only Anno and Gara columns.
        /// </summary>
        private void StatinoFidasc()
        {

            string sSql = "";

            // ------------------- ARRIVANO DAL INI -------------------
            IniFile MyStartupPath = new IniFile("GestGareCMySQL.ini");
            string DataBase = AES_Decrypt(MyStartupPath.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string User = AES_Decrypt(MyStartupPath.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(MyStartupPath.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(MyStartupPath.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string Ssl = AES_Decrypt(MyStartupPath.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string sConnectionString = "server=" + DataBase + ";database=gestgaredb;uid=" + User + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" +
                                ((Ssl == "S" || Ssl == "") ? "SslMode=Required;" : "");

            // ------------------ CONNESSIONE AL DATABASE ------------------

            try
            {
                using (MySqlConnection conn = new MySqlConnection(sConnectionString))
                {
                    conn.Open();
                    // ------------------ ELABORAZIONE DATI DEL PROGRAMMA -------------------

                    sSql = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    // Rows are ordered by Progressivo, the same ordering used by the other
                    // stamperiga readers below.
                    DataTable dati = query(sSql, conn);

                    DataTable table = new DataTable();

                    // ------------------ ARRIVANO DAL REPORT -------------------
                    table.Columns.Add("Anno");

                    // Column names must match the report's DataTable1 fields.
                    table.Columns.Add("Gara");

                    // ------------------ CREAZIONE DEL REPORT ------------------
                    StatinoFidascRPT rptStStd = new StatinoFidascRPT();
                    rptStStd.Database.Tables["DataTable1"].SetDataSource(table);

                    // Clearing the source first makes the viewer load this report even if another
                    // one was showing.
                    crptw.ReportSource = null;
                    crptw.ReportSource = rptStStd;

                    // ------------------ STAMPA E USCITA ------------------

                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Same default-printer lookup as the other print branches: no default
                            // printer makes First throw, and the inner catch handles it.
                            rptStStd.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            rptStStd.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            rptStStd.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after the print attempt whether it succeeded or not.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // anno and gara here are the form's values, since this routine never changes them.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sSql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }


        }

        /// <summary>
        /// Turns each stamperiga record for the form's id into one bib row, with the bib number and
        /// ID as integers, then binds the vertical bib report with the Logo parameter and prints it
        /// in "STM" mode.
        /// </summary>
        private void PettoraleVerticale()
        {

            string sSql = "";

            // ------------------ DICHIARAZIONI -------------------
            string riga;

            // ------------------- ARRIVANO DAL INI -------------------
            IniFile MyStartupPath = new IniFile("GestGareCMySQL.ini");
            string DataBase = AES_Decrypt(MyStartupPath.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string User = AES_Decrypt(MyStartupPath.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(MyStartupPath.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(MyStartupPath.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string Ssl = AES_Decrypt(MyStartupPath.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string sConnectionString = "server=" + DataBase + ";database=gestgaredb;uid=" + User + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" +
                                ((Ssl == "S" || Ssl == "") ? "SslMode=Required;" : "");

            // ------------------ CONNESSIONE AL DATABASE ------------------

            try
            {
                using (MySqlConnection conn = new MySqlConnection(sConnectionString))
                {
                    conn.Open();

                    // ------------------ ELABORAZIONE DATI DEL PROGRAMMA -------------------

                    sSql = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    DataTable miotemp = query(sSql, conn);


                    DataTable dati = new DataTable();

                    // ------------------ ARRIVANO DAL REPORT -------------------
                    dati.Columns.Add("Anno");

                    dati.Columns.Add("Gara");

                    dati.Columns.Add("Nome");

                    // Pettorale and ID are integer columns, so their text parts are converted on
                    // assignment and a non-numeric part throws.
                    dati.Columns.Add("Pettorale", typeof(int));

                    dati.Columns.Add("Descrizione");

                    dati.Columns.Add("ID", typeof(int));

                    for (int i = 0; i < miotemp.Rows.Count; i++)
                    {
                        // Column index 2 of stamperiga holds the record as pipe-separated text;
                        // the mapping is positional, so the column order of the table is what
                        // matters.
                        riga = miotemp.Rows[i][2].ToString().Trim();
                        string[] variabili = riga.Split('|');
                        // anno and gara are overwritten by every record, so after the loop they
                        // hold the last record's values, which drive the programma query and the
                        // error log. A record with fewer than two parts throws at the gara line.
                        anno = variabili[0];
                        gara = variabili[1];
                        DataRow myrow = dati.NewRow();
                        // Every part except the last is copied to the column at the same index.
                        // For a seven-part record, parts 0 to 5 fill Anno through ID and part 6 is
                        // dropped. Fewer parts leave the later columns null, and more than seven
                        // make the indexer throw.
                        for (int x = 0; x < variabili.Length -1; x++)
                        {
                            // Index 3 is Pettorale and is converted explicitly; ID at index 5 is
                            // converted by the DataRow on assignment.
                            if (x != 3) myrow[x] = variabili[x];
                            else myrow[x] = Convert.ToInt32(variabili[x]);
                        }
                        dati.Rows.Add(myrow);
                    }

                    // Built from the last record's anno and gara; Rows[0] needs a matching
                    // programma row, otherwise the exception goes to the outer catch.
                    sSql = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable programma = query(sSql, conn);
                    sSql = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(programma.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable speciralita = query(sSql, conn);


                    // ------------------ CREAZIONE DEL REPORT ------------------
                    PettoraleVerticaleRPT rptStStd = new PettoraleVerticaleRPT();

                    // Bound, filled, then unbound and rebound, following the same sequence as the
                    // score-sheet routine.
                    crptw.ReportSource = rptStStd;

                    rptStStd.Database.Tables["DataTable1"].SetDataSource(dati);
                    // Logo is passed from the form's logo field, not from the ini file.
                    rptStStd.SetParameterValue("Logo", logo);

                    crptw.ReportSource = null;
                    crptw.ReportSource = rptStStd;

                    // ------------------ STAMPA E USCITA ------------------

                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Prints to the default printer on A4; a lookup or print error is
                            // shown and the form still closes.
                            rptStStd.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            rptStStd.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            rptStStd.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sSql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }

        }

        /// <summary>
        /// Follows the same flow as PettoraleVerticale, down to the same column types, record
        /// parsing and print branch, but binds the horizontal bib report.
        /// </summary>
        private void PettoraleOrizzontale()
        {

            string sSql = "";

            // ------------------ DICHIARAZIONI -------------------
            string riga;

            // ------------------- ARRIVANO DAL INI -------------------
            IniFile MyStartupPath = new IniFile("GestGareCMySQL.ini");
            string DataBase = AES_Decrypt(MyStartupPath.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string User = AES_Decrypt(MyStartupPath.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(MyStartupPath.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(MyStartupPath.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string Ssl = AES_Decrypt(MyStartupPath.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string sConnectionString = "server=" + DataBase + ";database=gestgaredb;uid=" + User + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" +
                                ((Ssl == "S" || Ssl == "") ? "SslMode=Required;" : "");

            // ------------------ CONNESSIONE AL DATABASE ------------------

            try
            {
                using (MySqlConnection conn = new MySqlConnection(sConnectionString))
                {
                    conn.Open();

                    // ------------------ ELABORAZIONE DATI DEL PROGRAMMA -------------------

                    sSql = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    DataTable miotemp = query(sSql, conn);


                    DataTable dati = new DataTable();

                    // ------------------ ARRIVANO DAL REPORT -------------------
                    dati.Columns.Add("Anno");

                    dati.Columns.Add("Gara");

                    dati.Columns.Add("Nome");

                    dati.Columns.Add("Pettorale", typeof(int));

                    dati.Columns.Add("Descrizione");

                    dati.Columns.Add("ID", typeof(int));

                    for (int i = 0; i < miotemp.Rows.Count; i++)
                    {
                        // Reads the pipe-separated record from column index 2; each record also
                        // overwrites anno and gara, leaving the last record's values.
                        riga = miotemp.Rows[i][2].ToString().Trim();
                        string[] variabili = riga.Split('|');
                        anno = variabili[0];
                        gara = variabili[1];
                        DataRow myrow = dati.NewRow();
                        // Copies all parts but the last by position, converting index 3 to an
                        // integer; a non-numeric bib or ID throws into the outer catch.
                        for (int x = 0; x < variabili.Length - 1; x++)
                        {
                            if (x != 3) myrow[x] = variabili[x];
                            else myrow[x] = Convert.ToInt32(variabili[x]);
                        }
                        dati.Rows.Add(myrow);
                    }

                    // Needs a programma row for the last record's race, otherwise Rows[0] throws.
                    sSql = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable programma = query(sSql, conn);
                    sSql = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(programma.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable speciralita = query(sSql, conn);


                    // ------------------ CREAZIONE DEL REPORT ------------------
                    PettoraleOrizzontaleRPT rptStStd = new PettoraleOrizzontaleRPT();

                    crptw.ReportSource = rptStStd;

                    rptStStd.Database.Tables["DataTable1"].SetDataSource(dati);
                    // The Logo parameter comes from the form's logo field.
                    rptStStd.SetParameterValue("Logo", logo);

                    crptw.ReportSource = null;
                    crptw.ReportSource = rptStStd;

                    // ------------------ STAMPA E USCITA ------------------

                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Same default-printer lookup and A4 setting as the vertical variant;
                            // the form closes after the attempt.
                            rptStStd.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            rptStStd.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            rptStStd.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sSql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }

        }

        /// <summary>
        /// Builds a string-only table of eight columns from the stamperiga records for the form's
        /// id, with a heading subreport and a sort parameter. It has no print-and-close step, so
        /// the report stays in the viewer whatever modostampa holds.
        /// </summary>
        private void SerieMancanti()
        {

            string sSql = "";

            // ------------------ DICHIARAZIONI -------------------
            string riga;

            // ------------------- ARRIVANO DAL INI -------------------
            IniFile MyStartupPath = new IniFile("GestGareCMySQL.ini");
            string DataBase = AES_Decrypt(MyStartupPath.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string User = AES_Decrypt(MyStartupPath.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(MyStartupPath.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(MyStartupPath.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string Ssl = AES_Decrypt(MyStartupPath.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string sConnectionString = "server=" + DataBase + ";database=gestgaredb;uid=" + User + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" +
                                 ((Ssl == "S" || Ssl == "") ? "SslMode=Required;" : "");

            // ------------------ CONNESSIONE AL DATABASE ------------------

            try
            {
                using (MySqlConnection conn = new MySqlConnection(sConnectionString))
                {
                    conn.Open();
                    // ------------------ ELABORAZIONE DATI DEL PROGRAMMA -------------------

                    sSql = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    DataTable miotemp = query(sSql, conn);


                    DataTable dati = new DataTable();

                    // ------------------ ARRIVANO DAL REPORT -------------------
                    dati.Columns.Add("Anno");

                    dati.Columns.Add("Gara");

                    // Every column here is a string, so no record part is converted and a
                    // non-numeric value cannot fail.
                    dati.Columns.Add("ID");

                    dati.Columns.Add("Giorno");

                    dati.Columns.Add("Serie");

                    dati.Columns.Add("Squadra");

                    dati.Columns.Add("Pettorale");

                    dati.Columns.Add("Nominativo");

                    for (int i = 0; i < miotemp.Rows.Count; i++)
                    {
                        // As in the bib routines, column index 2 holds the pipe-separated record,
                        // and anno and gara end up holding the last record's values.
                        riga = miotemp.Rows[i][2].ToString().Trim();
                        string[] variabili = riga.Split('|');
                        anno = variabili[0];
                        gara = variabili[1];
                        DataRow myrow = dati.NewRow();
                        // Parts except the last fill the matching columns, and the second loop
                        // blanks the rest up to column 7. For a six-part record, columns 0 to 4
                        // are filled, part 5 is dropped and columns 5 to 7 become "". With nine
                        // parts all eight columns are filled; with ten, the indexer throws.
                        for (int x = 0; x < variabili.Length - 1; x++)
                        {
                            myrow[x] = variabili[x];
                        }
                        for (int x = variabili.Length - 1; x < 8; x++)
                        {
                            myrow[x] = "";
                        }
                        dati.Rows.Add(myrow);
                    }

                    // ------------------ ELABORAZIONE SUBREPORT -------------------

                    sSql = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable programma = query(sSql, conn);
                    sSql = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(programma.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable speciralita = query(sSql, conn);

                    DataTable tGara = new DataTable();
                    tGara.Columns.Add("DescrizioneGara");
                    tGara.Columns.Add("Specialita");
                    tGara.Columns.Add("NumeroPiattelli");
                    tGara.Columns.Add("Societa");
                    tGara.Columns.Add("Inizio");
                    tGara.Columns.Add("Fine");
                    DataRow riga2 = tGara.NewRow();
                    riga2["DescrizioneGara"] = programma.Rows[0]["Denominazione1"];
                    // The heading shows the raw specialty code from programma here, not the
                    // description looked up in tabspecialita.
                    riga2["Specialita"] = programma.Rows[0]["Specialita"];
                    riga2["NumeroPiattelli"] = programma.Rows[0]["Piattelli_Ind"];
                    string dataInizio = programma.Rows[0]["Data_Inizio"].ToString().Trim();
                    // Same culture-dependent parse and day, full month name, year layout as the
                    // score-sheet heading; an unparsable date leaves the field empty.
                    if (DateTime.TryParse(dataInizio, out DateTime d1))
                    {
                        riga2["Inizio"] = d1.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        riga2["Inizio"] = "";
                    }
                    string dataFine = programma.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFine, out DateTime d2))
                    {
                        riga2["Fine"] = d2.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        riga2["Fine"] = "";
                    }
                    riga2["Societa"] = programma.Rows[0]["Nome_Societa"];

                    tGara.Rows.Add(riga2);


                    SerieMancantiRPT rptStStd = new SerieMancantiRPT();

                    crptw.ReportSource = rptStStd;

                    rptStStd.Database.Tables["DataTable1"].SetDataSource(dati);
                    // The heading row goes to the first subreport, the same arrangement as the
                    // score sheet.
                    rptStStd.Subreports[0].SetDataSource(tGara);

                    crptw.ReportSource = null;
                    crptw.ReportSource = rptStStd;

                    // The sort parameter is set after rebinding and takes the form's ord field.
                    rptStStd.SetParameterValue("sort", ord);

                }
            }
            catch (Exception ex)
            {
                // anno and gara are the last parsed record's values if any were read, or the
                // form's original values otherwise.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sSql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

    }
}
