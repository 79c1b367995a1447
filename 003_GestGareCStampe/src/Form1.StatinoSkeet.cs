/*
 * Builds a score-sheet report with one row per shooter and 25 shot columns (S1–S25). It then shows
 * the report in the form's crptw viewer and can also print it. StatinoSkeet produces a blank
 * sheet: six empty rows and stations numbered 1 to 25. StatinoSkeetCompleto loads the stored print
 * rows for the form's id and splits each row into columns. It adds team descriptions and series
 * times from batterie, and puts competition details from programma and tabspecialita into a
 * subreport table. Both decrypt connection settings from an INI file and open a MySQL connection,
 * then bind their tables and parameters to the report and read or write the form fields anno,
 * gara, LinguaProgramma, logo, modostampa and crptw.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Reflection;
using MySql.Data.MySqlClient;
using System.Security.Cryptography;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Fills the blank sheet report with placeholder rows only; no row comes from the database.
        /// The same viewer hand-off and print/close flow as the full version follows.
        /// </summary>
        private void StatinoSkeet()
        {
            // Stays empty here, so a logged error in this method carries only the exception
            // message.
            string query = "";

            //17/11/2025 la stringa di aconnessione verso il DB è letta da ini file        

            // Lettura INI
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            // Each of the five settings is read encrypted from the "Generale" section and passed
            // through AES_Decrypt before use, so the INI file stores ciphertext rather than plain
            // values.
            string Server;
            string uid;
            string pwd;
            string port;
            string SSlMode;

            Server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            uid = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            pwd = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            port = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            SSlMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // SslMode=Required is added only when the decrypted SSLMode value is "S" or empty. Any
            // other value, such as "N", leaves the clause out and the connector uses its own
            // setting. The database name is fixed to gestgaredb whatever the INI contains.
            string connectionString = "server=" + Server + ";database=gestgaredb;uid=" + uid + ";port="
              + port + ";UseCompression=True;Pwd=" + pwd + ";" + (SSlMode == "S" || SSlMode == "" ? "SslMode=Required;" : "");

            try
            {
                // The using block disposes the connection on every exit path, including when the
                // report or printing code throws inside it.
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();

                    // Creo la tabella dati
                    DataTable DT = new DataTable();

                    // The column names must match the fields of "DataTable1" in the report,
                    // because SetDataSource binds them by name. Every column is an untyped string
                    // column.
                    DT.Columns.Add("Anno");
                    DT.Columns.Add("Gara");
                    DT.Columns.Add("Data");
                    DT.Columns.Add("Campo");
                    DT.Columns.Add("Batteria");
                    DT.Columns.Add("Squadra");
                    DT.Columns.Add("Serie");
                    DT.Columns.Add("Posizione");
                    DT.Columns.Add("Tiratore");
                    DT.Columns.Add("Categoria");
                    DT.Columns.Add("S1");
                    DT.Columns.Add("S2");
                    DT.Columns.Add("S3");
                    DT.Columns.Add("S4");
                    DT.Columns.Add("S5");
                    DT.Columns.Add("S6");
                    DT.Columns.Add("S7");
                    DT.Columns.Add("S8");
                    DT.Columns.Add("S9");
                    DT.Columns.Add("S10");
                    DT.Columns.Add("S11");
                    DT.Columns.Add("S12");
                    DT.Columns.Add("S13");
                    DT.Columns.Add("S14");
                    DT.Columns.Add("S15");
                    DT.Columns.Add("S16");
                    DT.Columns.Add("S17");
                    DT.Columns.Add("S18");
                    DT.Columns.Add("S19");
                    DT.Columns.Add("S20");
                    DT.Columns.Add("S21");
                    DT.Columns.Add("S22");
                    DT.Columns.Add("S23");
                    DT.Columns.Add("S24");
                    DT.Columns.Add("S25");
                    DT.Columns.Add("Zeri");
                    DT.Columns.Add("Ok");
                    DT.Columns.Add("Giuria");
                    DT.Columns.Add("ID");

                    // Righe vuote
                    for (int k = 0; k < 6; k++)
                    {
                        // Every cell is set to an empty string instead of being left as DBNull, so
                        // the report's fields render as blanks on each of the six rows.
                        DataRow row = DT.NewRow();
                        foreach (DataColumn col in DT.Columns)
                        {
                            row[col] = "";
                        }
                        DT.Rows.Add(row);
                    }

                    // Carico il report
                    StatinoBiancoSkeet1RPT curningham = new StatinoBiancoSkeet1RPT();
                    // Binds the placeholder rows to the main report table; the report then prints
                    // six empty shooter lines.
                    curningham.Database.Tables["DataTable1"].SetDataSource(DT);

                    // A single-row table carries the header logo path to the first subreport
                    // through its LogoI column.
                    DataTable logoIntestazione = new DataTable();
                    logoIntestazione.Columns.Add("LogoI", typeof(string));
                    DataRow rigaLogo = logoIntestazione.NewRow();

                    // The logo path comes from a separate INI file at a fixed absolute path, not
                    // from the MySQL settings file.
                    string logoPath = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");

                    // A null, empty or whitespace-only path is stored as "", so the subreport
                    // always receives exactly one row.
                    if (logoPath == null || logoPath.Trim() == "")
                    {
                        rigaLogo["LogoI"] = "";
                    }
                    else
                    {
                        rigaLogo["LogoI"] = logoPath;
                    }
                    logoIntestazione.Rows.Add(rigaLogo);

                    // Subreports[0] is taken by position, so it relies on the logo subreport being
                    // the first one defined in the report.
                    curningham.Subreports[0].SetDataSource(logoIntestazione);
                    // On the blank sheet, parameters P1 to P25 label the 25 columns with the plain
                    // sequence "1" through "25". The full sheet either uses the same sequence or
                    // replaces it with a stored layout.
                    curningham.SetParameterValue("P1", "1");
                    curningham.SetParameterValue("P2", "2");
                    curningham.SetParameterValue("P3", "3");
                    curningham.SetParameterValue("P4", "4");
                    curningham.SetParameterValue("P5", "5");
                    curningham.SetParameterValue("P6", "6");
                    curningham.SetParameterValue("P7", "7");
                    curningham.SetParameterValue("P8", "8");
                    curningham.SetParameterValue("P9", "9");
                    curningham.SetParameterValue("P10", "10");
                    curningham.SetParameterValue("P11", "11");
                    curningham.SetParameterValue("P12", "12");
                    curningham.SetParameterValue("P13", "13");
                    curningham.SetParameterValue("P14", "14");
                    curningham.SetParameterValue("P15", "15");
                    curningham.SetParameterValue("P16", "16");
                    curningham.SetParameterValue("P17", "17");
                    curningham.SetParameterValue("P18", "18");
                    curningham.SetParameterValue("P19", "19");
                    curningham.SetParameterValue("P20", "20");
                    curningham.SetParameterValue("P21", "21");
                    curningham.SetParameterValue("P22", "22");
                    curningham.SetParameterValue("P23", "23");
                    curningham.SetParameterValue("P24", "24");
                    curningham.SetParameterValue("P25", "25");

                    // Logo and Lingua come from form fields, so the blank sheet uses whatever
                    // language the form currently has selected.
                    curningham.SetParameterValue("Logo", logo);
                    curningham.SetParameterValue("Lingua", LinguaProgramma);

                    // Grazie alla 3.0 pulisco il report prima di caricare per evitare che rimangano informazioni in memoria
                    crptw.ReportSource = null;

                    //Passo la sorgente pulita da ogni informazione
                    crptw.ReportSource = curningham;

                    //Antemprime e stampa

                    if (modostampa == "ANT")
                    {
                        //Antemprima Report
                    }
                    else if (modostampa == "STM")
                    {
                        //Stampa diretta senza antemprima
                        try
                        {
                            // Finds the installed printer whose PrinterSettings report
                            // IsDefaultPrinter. If no printer is the default, First throws; the
                            // inner catch shows the message and the form still closes.
                            curningham.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>()
                                  .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                             
                            // Sets A4 paper, then prints one copy (1), not collated (false), with
                            // page range 0 to 0, which tells the report engine to print all pages.
                            curningham.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            curningham.PrintToPrinter(1, false, 0, 0);

                        }
                        catch (Exception exx)
                        {
                            // Only print failures land here. The report stays loaded in the
                            // viewer, and execution continues to close the form.
                            MessageBox.Show("Errore durante la stampa: " + exx.Message);
                        }

                        //Chiudi di default
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the exception message and the last SQL text built. An
                // empty anno or gara is logged as "0" so those log fields always hold a value.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + query, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }

        }

        /// <summary>
        /// Builds the filled sheet for the print job identified by the form field id. It reads the
        /// stored rows, resolves the language, enriches each row with a team description and series
        /// time, and adds competition details. It then sets the station labels from the plain
        /// sequence or from the stored station layout.
        /// </summary>
        private void StatinoSkeetCompleto()
        {
            // Holds the text of the latest SQL statement built, so the catch block can log the
            // query that was running when something failed.
            string query = "";

            //17/11/2025 la stringa di aconnessione verso il DB è letta da ini file        

            // Lettura INI
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string Server;
            string uid;
            string pwd;
            string port;
            string SSlMode;

            Server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            uid = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            pwd = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            port = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            SSlMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // Built exactly as in StatinoSkeet: SSL is required when the decrypted SSLMode is "S"
            // or empty.
            string connectionString = "server=" + Server + ";database=gestgaredb;uid=" + uid + ";port="
              + port + ";UseCompression=True;Pwd=" + pwd + ";" + (SSlMode == "S" || SSlMode == "" ? "SslMode=Required;" : "");

            try
            {
                // The same open connection serves every lookup below: the print rows, the
                // competition type, team descriptions, series times and the competition details.
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();

                    //17/11/2025 fine

                    // Estraggo i dati che è necessario stampare nel report
                    query = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    // this.query refers to the form's query-running method, because the local
                    // string named query hides it inside this method. The rows come back ordered
                    // by Progressivo, and that order becomes the row order on the sheet.
                    DataTable DT0 = this.query(query, conn);

                    // The columns are filled by position from the split print line, so the order
                    // from Anno through Giuria must stay aligned with the fields in that line.
                    // OraSerie, Pettorale and Descrizione come after them.
                    DataTable DT = new DataTable();

                    DT.Columns.Add("Anno");
                    DT.Columns.Add("Gara");
                    DT.Columns.Add("Data");
                    DT.Columns.Add("Campo");
                    DT.Columns.Add("Batteria");
                    DT.Columns.Add("Squadra");
                    DT.Columns.Add("Serie");
                    DT.Columns.Add("Posizione");
                    DT.Columns.Add("Tiratore");
                    DT.Columns.Add("Categoria");
                    DT.Columns.Add("S1");
                    DT.Columns.Add("S2");
                    DT.Columns.Add("S3");
                    DT.Columns.Add("S4");
                    DT.Columns.Add("S5");
                    DT.Columns.Add("S6");
                    DT.Columns.Add("S7");
                    DT.Columns.Add("S8");
                    DT.Columns.Add("S9");
                    DT.Columns.Add("S10");
                    DT.Columns.Add("S11");
                    DT.Columns.Add("S12");
                    DT.Columns.Add("S13");
                    DT.Columns.Add("S14");
                    DT.Columns.Add("S15");
                    DT.Columns.Add("S16");
                    DT.Columns.Add("S17");
                    DT.Columns.Add("S18");
                    DT.Columns.Add("S19");
                    DT.Columns.Add("S20");
                    DT.Columns.Add("S21");
                    DT.Columns.Add("S22");
                    DT.Columns.Add("S23");
                    DT.Columns.Add("S24");
                    DT.Columns.Add("S25");
                    DT.Columns.Add("Zeri");
                    DT.Columns.Add("Ok");
                    DT.Columns.Add("Giuria");
                    // ID is an integer column here, while the blank sheet uses a string column.
                    // Values stored into it must therefore convert to an int.
                    DT.Columns.Add("ID", typeof(int));
                    DT.Columns.Add("OraSerie");
                    DT.Columns.Add("Pettorale");
                    DT.Columns.Add("Descrizione");

                    // Carico il report
                    string serieCorrente = "";
                    // Becomes true only when the user clicks one of the language buttons. If the
                    // dialog is closed another way, the flag stays false and the next row can ask
                    // again.
                    bool sceltaLinguaFatta = false;
                    for (int riga = 0; riga < DT0.Rows.Count; riga++)
                    {

                        // The third column of each stamperiga row is one line of fields separated
                        // by '|'. Its first two parts set the form fields anno and gara, so after
                        // the loop they hold the values from the last row.
                        string[] programma1 = DT0.Rows[riga][2].ToString().Trim().Split('|');
                        anno = programma1[0];
                        gara = programma1[1];

                        // The competition type is read again for every row, but it only matters
                        // while the language is still "it" and no choice has been made.
                        query = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                        DataTable DT1 = this.query(query, conn);
                        // The dialog can appear only while LinguaProgramma is "it". If the form
                        // starts with another language, that language is kept and no competition
                        // type is checked.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            // A missing programma row, a null type or any type other than "I" all
                            // set the language to "it".
                            if (DT1.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (DT1.Rows[0]["Tipo_Competizione"] == System.DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (DT1.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Builds a small fixed-size dialog with no maximize or
                                        // minimize buttons. Its two buttons write the chosen
                                        // language back to the form field.
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Label di istruzioni
                                        Label lbl = new Label();
                                        lbl.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);

                                        // Pulsante per italiano
                                        Button btnIt = new Button();
                                        btnIt.Text = "Italiano";
                                        btnIt.Font = new Font(btnIt.Font, FontStyle.Bold);
                                        btnIt.Left = 80;
                                        btnIt.Top = 90;
                                        btnIt.Width = 120;
                                        btnIt.Height = 30;
                                        finestra.Controls.Add(btnIt);

                                        // Pulsante per inglese
                                        Button btnEn = new Button();
                                        btnEn.Text = "Inglese";
                                        btnEn.Font = new Font(btnEn.Font, FontStyle.Bold);
                                        btnEn.Left = 230;
                                        btnEn.Top = 90;
                                        btnEn.Width = 120;
                                        btnEn.Height = 30;
                                        finestra.Controls.Add(btnEn);

                                        // Gestione click pulsanti
                                        btnIt.Click += (sender, e) =>
                                        {
                                            // The lambdas capture sceltaLinguaFatta and finestra,
                                            // so a click sets the flag in the enclosing method and
                                            // closes this dialog instance.
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // Picking English sets LinguaProgramma to "en". That value
                                        // is later passed to the report as its Lingua parameter.
                                        btnEn.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // Mostra finestra modale
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }

                        // Crea una nuova riga
                        DataRow row = DT.NewRow();

                        // Copia tutti i campi dalla riga programma a quella nuova
                        for (int i = 0; i < programma1.Length - 3; i++)
                        {
                            // Parts 0 through Length-4 fill columns 0 through Length-4 one to one.
                            // For example, a line with 41 parts fills columns 0 to 37 (Anno
                            // through Giuria). The following assignment then writes part 39 into
                            // column 40 (Pettorale). Columns not written stay DBNull.
                            row[i] = programma1[i];
                        }
                        row[programma1.Length - 1] = programma1[programma1.Length - 2];

                        //Recupero la descrizione delle squadre
                        string squadra = row["Squadra"].ToString().Trim();
                        // Squadra and Serie are read back from the row just filled by position.
                        // This only works if the split line places them at columns 5 and 6.
                        string serie = row["Serie"].ToString().Trim();
                        serieCorrente = serie;

                        string descrizione = "";

                        // Looks up the team description by year, competition, team and series.
                        // When nothing matches, the description stays "".
                        query = @"SELECT Descrizione FROM gestgaredb.batterie WHERE Anno = '" + MySqlHelper.EscapeString(anno) + @"' AND Gara = '" + MySqlHelper.EscapeString(gara) + @"' AND Squadra = '" + MySqlHelper.EscapeString(squadra) + @"' AND Serie = '" + MySqlHelper.EscapeString(serie) + "'";
                        DataTable descrizioneTab = this.query(query, conn);

                        if (descrizioneTab.Rows.Count > 0)
                        {
                            descrizione = descrizioneTab.Rows[0]["Descrizione"].ToString().Trim();
                        }

                        // Descrizione is always set, either to the looked-up text or to "", so
                        // this column is never null on the sheet.
                        row["Descrizione"] = descrizione;

                        // Aggiunge la riga alla tabella DT
                        DT.Rows.Add(row);

                    }

                    //Ora devo reperire la descrizione della gara e la specialità e altri valori dalle tabelle programma e tabspecialità
                    query = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    // These lookups use anno and gara from the last row in the loop. If DT0 is
                    // empty, they keep whatever values the form held before, and programma.Rows[0]
                    // throws when no row matches. The outer catch then logs the failure.
                    DataTable programma = this.query(query, conn);

                    // The specialty code from programma is mapped to its description. An empty
                    // result makes specialita.Rows[0] throw later, while the details row is being
                    // built.
                    query = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(programma.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable specialita = this.query(query, conn);

                    //Recupero lo schema delle pedane se esiste
                    query = @"SELECT * FROM gestgaredb.schemipedane where anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    // The station layout is optional. When no row exists, the MakeaBreak "1"
                    // branch leaves P1 to P25 and OraSerie unset.
                    DataTable schemipedane = this.query(query, conn);

                    //Recupero il gioco della squadra dalla tabella batterie ma devo farlo per ogni riga
                    // Each row's series time is looked up from its own fields, not from the last
                    // row's. LIMIT 1 takes the first match. Rows without a match keep OraSerie
                    // null.
                    if (DT.Rows.Count > 0)
                    {
                        for (int k = 0; k < DT.Rows.Count; k++)
                        {
                            // Uses each row's own Anno, Gara, Serie and Squadra, so different
                            // teams or series on the same sheet each get their own start time.
                            string annoBatteria = DT.Rows[k]["Anno"].ToString().Trim();
                            string garaBatteria = DT.Rows[k]["Gara"].ToString().Trim();
                            string serieBatteria = DT.Rows[k]["Serie"].ToString().Trim();
                            string squadraBatteria = DT.Rows[k]["Squadra"].ToString().Trim();

                            string queryBatteria = @"
                              SELECT Orario 
                              FROM gestgaredb.batterie 
                              WHERE Anno = '" + MySqlHelper.EscapeString(annoBatteria) + "' AND Gara = '" + MySqlHelper.EscapeString(garaBatteria) + "' AND Serie = '" + MySqlHelper.EscapeString(serieBatteria) + "' AND Squadra = '" + MySqlHelper.EscapeString(squadraBatteria) + @"' 
                              LIMIT 1";

                            DataTable batteriaFiltrata = this.query(queryBatteria, conn);

                            if (batteriaFiltrata.Rows.Count > 0)
                            {
                                // Only the first matching batterie row is used. Its Orario is
                                // trimmed and stored as text.
                                DT.Rows[k]["OraSerie"] = batteriaFiltrata.Rows[0]["Orario"].ToString().Trim();
                            }
                        }
                    }
                    

                    // A different report class from the blank sheet. It binds the same
                    // "DataTable1" name, plus the OraSerie, Pettorale and Descrizione columns
                    // added here.
                    StatinoSkeet1RPT curningham = new StatinoSkeet1RPT();

                    curningham.Database.Tables["DataTable1"].SetDataSource(DT);
                    
                    // A single-row details table for the subreport. It holds the competition name,
                    // specialty, number of targets, club, start and end dates, and the logo path.
                    DataTable DT2 = new DataTable();
                    DT2.Columns.Add("DescrizioneGara");
                    DT2.Columns.Add("Specialita");
                    DT2.Columns.Add("NumeroPiattelli");
                    DT2.Columns.Add("Societa");
                    DT2.Columns.Add("Inizio");
                    DT2.Columns.Add("Fine");
                    DT2.Columns.Add("LogoI", typeof(string));


                    DataRow row2 = DT2.NewRow();
                    row2["DescrizioneGara"] = programma.Rows[0]["Denominazione1"];
                    row2["Specialita"] = specialita.Rows[0]["Descrizione"];
                    row2["NumeroPiattelli"] = programma.Rows[0]["Piattelli_Ind"];
                    string dataInizio = programma.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime dataInizioDT;

                    //Trasformo la data di inizio nel formato stampabile
                    if (DateTime.TryParse(dataInizio, out dataInizioDT))
                    {
                        // "dd MMMM yyyy" gives a two-digit day, the full month name in the current
                        // culture and a four-digit year. An empty or unparsable value gives "".
                        row2["Inizio"] = dataInizioDT.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row2["Inizio"] = "";
                    }

                    // The end date follows the same rule as the start date: it is parsed, then
                    // formatted with the full month name, or left as "" when it cannot be parsed.
                    string dataFine = programma.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime dataFineDT;

                    //Trasformo la data di fine serie nel formato stampabile
                    if (DateTime.TryParse(dataFine, out dataFineDT))
                    {
                        row2["Fine"] = dataFineDT.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row2["Fine"] = "";
                    }

                    row2["Societa"] = programma.Rows[0]["Nome_Societa"];

                    // The logo path is read from the same fixed INI file as the blank sheet, and
                    // empty or blank values become "".
                    string logoPath = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");

                    if (logoPath == null || logoPath.Trim() == "")
                    {
                        row2["LogoI"] = "";
                    }
                    else
                    {
                        row2["LogoI"] = logoPath;
                    }


                    DT2.Rows.Add(row2);


                    // The details table goes to the first subreport by position. The Descrizione
                    // parameter is always set to "" here, while per-row descriptions travel in the
                    // data table instead.
                    curningham.Subreports[0].SetDataSource(DT2);
                    curningham.SetParameterValue("Logo", logo);
                    curningham.SetParameterValue("Descrizione", "");

                    curningham.SetParameterValue("Lingua", LinguaProgramma);

                    //Carico le pedane
                    if (programma.Rows[0]["MakeaBreak"].ToString().Trim() == "0")
                    {
                        curningham.SetParameterValue("P1", "1");
                        curningham.SetParameterValue("P2", "2");
                        curningham.SetParameterValue("P3", "3");
                        curningham.SetParameterValue("P4", "4");
                        curningham.SetParameterValue("P5", "5");
                        curningham.SetParameterValue("P6", "6");
                        curningham.SetParameterValue("P7", "7");
                        curningham.SetParameterValue("P8", "8");
                        curningham.SetParameterValue("P9", "9");
                        curningham.SetParameterValue("P10", "10");
                        curningham.SetParameterValue("P11", "11");
                        curningham.SetParameterValue("P12", "12");
                        curningham.SetParameterValue("P13", "13");
                        curningham.SetParameterValue("P14", "14");
                        curningham.SetParameterValue("P15", "15");
                        curningham.SetParameterValue("P16", "16");
                        curningham.SetParameterValue("P17", "17");
                        curningham.SetParameterValue("P18", "18");
                        curningham.SetParameterValue("P19", "19");
                        curningham.SetParameterValue("P20", "20");
                        curningham.SetParameterValue("P21", "21");
                        curningham.SetParameterValue("P22", "22");
                        curningham.SetParameterValue("P23", "23");
                        curningham.SetParameterValue("P24", "24");
                        curningham.SetParameterValue("P25", "25");
                    }
                    else
                    {
                        if(programma.Rows[0]["MakeaBreak"].ToString().Trim() == "1")
                        {
                            if (schemipedane.Rows.Count > 0)
                            {
                                // SchemaMab is split on '-' and the parts are assigned to P1, P2,
                                // … in order. For example, "3-1-2" gives P1="3", P2="1" and
                                // P3="2". Stations beyond the number of parts are not set, and
                                // parts beyond the 25th are ignored.
                                string stringaPedane = schemipedane.Rows[0]["SchemaMab"].ToString();

                                string[] pedane = stringaPedane.Split('-'); // Divide la stringa sul trattino

                                if (pedane.Length >= 1) curningham.SetParameterValue("P1", pedane[0]);
                                if (pedane.Length >= 2) curningham.SetParameterValue("P2", pedane[1]);
                                if (pedane.Length >= 3) curningham.SetParameterValue("P3", pedane[2]);
                                if (pedane.Length >= 4) curningham.SetParameterValue("P4", pedane[3]);
                                if (pedane.Length >= 5) curningham.SetParameterValue("P5", pedane[4]);
                                if (pedane.Length >= 6) curningham.SetParameterValue("P6", pedane[5]);
                                if (pedane.Length >= 7) curningham.SetParameterValue("P7", pedane[6]);
                                if (pedane.Length >= 8) curningham.SetParameterValue("P8", pedane[7]);
                                if (pedane.Length >= 9) curningham.SetParameterValue("P9", pedane[8]);
                                if (pedane.Length >= 10) curningham.SetParameterValue("P10", pedane[9]);
                                if (pedane.Length >= 11) curningham.SetParameterValue("P11", pedane[10]);
                                if (pedane.Length >= 12) curningham.SetParameterValue("P12", pedane[11]);
                                if (pedane.Length >= 13) curningham.SetParameterValue("P13", pedane[12]);
                                if (pedane.Length >= 14) curningham.SetParameterValue("P14", pedane[13]);
                                if (pedane.Length >= 15) curningham.SetParameterValue("P15", pedane[14]);
                                if (pedane.Length >= 16) curningham.SetParameterValue("P16", pedane[15]);
                                if (pedane.Length >= 17) curningham.SetParameterValue("P17", pedane[16]);
                                if (pedane.Length >= 18) curningham.SetParameterValue("P18", pedane[17]);
                                if (pedane.Length >= 19) curningham.SetParameterValue("P19", pedane[18]);
                                if (pedane.Length >= 20) curningham.SetParameterValue("P20", pedane[19]);
                                if (pedane.Length >= 21) curningham.SetParameterValue("P21", pedane[20]);
                                if (pedane.Length >= 22) curningham.SetParameterValue("P22", pedane[21]);
                                if (pedane.Length >= 23) curningham.SetParameterValue("P23", pedane[22]);
                                if (pedane.Length >= 24) curningham.SetParameterValue("P24", pedane[23]);
                                if (pedane.Length >= 25) curningham.SetParameterValue("P25", pedane[24]);

                                //Passo l'orario della data della gara
                                string orarioPartenza = "";

                                // The time is looked up by year, competition and the last row's
                                // series only, with no team filter. LIMIT 1 then takes the first
                                // match.
                                if (!string.IsNullOrEmpty(serieCorrente))
                                {
                                    query = @"SELECT Orario FROM gestgaredb.batterie WHERE Anno = '" + MySqlHelper.EscapeString(anno) + "' AND Gara = '" + MySqlHelper.EscapeString(gara) + "' AND Serie = '" + MySqlHelper.EscapeString(serieCorrente) + "' LIMIT 1";
                                    DataTable batteriaFiltrata = this.query(query, conn);

                                    if (batteriaFiltrata.Rows.Count > 0)
                                    {
                                        orarioPartenza = batteriaFiltrata.Rows[0]["Orario"].ToString().Trim();
                                    }

                                }
                                // OraSerie is passed as a parameter only inside this layout
                                // branch. When no time is found, it is set to "".
                                curningham.SetParameterValue("OraSerie", orarioPartenza);
                            }
                        }

                        
                    }
                    
                    // Grazie alla 3.0 pulisco il report prima di caricare per evitare che rimangano informazioni in memoria
                    crptw.ReportSource = null;

                    //Passo la sorgente pulita da ogni informazione
                    crptw.ReportSource = curningham;

                    //Antemprime e stampa

                    if (modostampa == "ANT")
                    {
                        //Antemprima Report
                    }
                    else if (modostampa == "STM")
                    {
                        //Stampa diretta senza antemprima
                        try
                        {
                            // Uses the same default-printer lookup as the blank sheet: if no
                            // printer is the default, the error is shown and the form still
                            // closes.
                            curningham.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>()
                                  .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            curningham.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // Prints one uncollated copy of all pages on A4, after the report has
                            // already been attached to the viewer.
                            curningham.PrintToPrinter(1, false, 0, 0);

                        }
                        catch (Exception exx)
                        {
                            MessageBox.Show("Errore durante la stampa: " + exx.Message);
                        }

                        //Chiudi di default
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // anno and gara here may come from the last row processed rather than the form's
                // starting values, because the loop overwrites both fields.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + query, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }

        }
    }
}
