using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CrystalDecisions.Shared;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        // Esegue una query parametrizzata (@p0, @p1, ...) e restituisce i dati in un DataTable
#if DOPPIONE // stesso metodo compilato in Form1.TimeTable.cs
        private DataTable queryParametri(string mSQL, MySql.Data.MySqlClient.MySqlConnection conn, params object[] valori)
        {
            using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(mSQL, conn))
            {
                for (int i = 0; i < valori.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valori[i]);
                DataTable dt = new DataTable();
                using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
                return dt;
            }
        }
#endif

        /// <summary>
        /// Fills the mixed-team sheet from apposorteggio, asking for Italian or English once if the
        /// competition is international, then previews or prints according to modostampa.
        /// </summary>
        private void Statino8MixedTeam_Completo()
        {
            string mSQL = "";

            IniFile mIni = new IniFile("GestGareCMySQL.ini");
            string impostaDecrypt = @"CHANGE_ME_KEY_16"; // Definisci la chiave di crittografia
            string cIP = AES_Decrypt(mIni.Read("IP", "Generale"), impostaDecrypt);
            string cUtente = AES_Decrypt(mIni.Read("Utente", "Generale"), impostaDecrypt);
            string cPassword = AES_Decrypt(mIni.Read("Password", "Generale"), impostaDecrypt);
            string cPorta = AES_Decrypt(mIni.Read("Porta", "Generale"), impostaDecrypt);
            string cSSLMode = AES_Decrypt(mIni.Read("SSLMode", "Generale"), impostaDecrypt);
            // SslMode=Required is added only when the decrypted SSLMode value is "S" or empty, so
            // a missing key still demands TLS. Any other value leaves the setting out and the
            // connector's default applies.
            string connectionString = "server=" + cIP + ";" + "database=" + @"gestgaredb" + ";" + "uid=" + cUtente + ";" + "port=" + cPorta + ";" + "UseCompression=True;" + "Pwd=" + cPassword + ";" + ((cSSLMode == "S" || cSSLMode == "") ? "SslMode=Required;" : "");
            try
            {


                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connectionString))
                {
                    conn.Open();

                    // Esegui una query per recuperare i dati dal database
                    mSQL = "SELECT * FROM gestgaredb.apposorteggio";
                    // Reads the whole apposorteggio table with no filter, so every row currently
                    // in it ends up on the sheet.
                    DataTable dtt = query(mSQL, conn);

                    DataTable dt = new DataTable();
                    // Aggiungi le colonne necessarie al DataTable1
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Squadra");
                    dt.Columns.Add("Campo");
                    dt.Columns.Add("Nazione");
                    dt.Columns.Add("Bib");
                    // Aggiungi le righe necessarie al DataTable1

                    bool sceltaLinguaFatta = false;
                    foreach (DataRow t in dtt.Rows)
                    {
                        DataRow r = dt.NewRow();
                        r["Anno"] = t["Anno"];
                        r["Gara"] = t["Gara"];
                        r["Posizione"] = t["Pos"];
                        r["Squadra"] = t["Tessera"];
                        r["Campo"] = t["Cat"];
                        string tiratoreNazione = t["Tiratore"].ToString();
                        // Tiratore is stored as "name|nation|bib", for example "NAME|ITA|12" gives
                        // Tiratore "NAME", Nazione "ITA" and Bib "12". Missing parts become empty
                        // strings, and anything after a third '|' is ignored.
                        string[] partsTN = tiratoreNazione.Split('|');
                        r["Tiratore"] = partsTN[0];
                        if (partsTN.Length > 1)
                            r["Nazione"] = partsTN[1]; // Nazione    
                        else
                            r["Nazione"] = ""; // Nazione       
                        if (partsTN.Length > 2)
                            r["Bib"] = partsTN[2]; // Bib    
                        else
                            r["Bib"] = ""; // Bib 
                        r["Campo"] = t["Cat"];

                        mSQL = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                        DataTable dtwrk = queryParametri(mSQL, conn, r["Anno"].ToString(), r["Gara"].ToString());
                        // The dialog is shown at most once per run, because either button sets
                        // sceltaLinguaFatta. Once "en" is chosen, LinguaProgramma is no longer
                        // "it", so later rows skip this block entirely. If the window is closed
                        // without a button, the flag stays false and the dialog can open again for
                        // the next international row.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta) // Se la lingua del programma è italiano, mostra una finestra di dialogo per scegliere la lingua di esecuzione del report
                        {
                            // No programma row for this Anno/Gara means the competition type is
                            // unknown, so the report keeps Italian.
                            if (dtwrk.Rows.Count == 0)
                            {
                                LinguaProgramma = "it"; //Lingua de programma
                            }
                            else
                            {
                                // A NULL column arrives as DBNull.Value from the adapter; both
                                // cases keep Italian.
                                if (dtwrk.Rows[0]["Tipo_Competizione"] == null || dtwrk.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it"; //Lingua de programma
                                }
                                else
                                {
                                    // Only a trimmed value of exactly "I" counts as international;
                                    // every other code falls through to Italian.
                                    if (dtwrk.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I") //Competizione Internazionale
                                    {
                                        // Crea una finestra di dialogo personalizzata
                                        Form selezioneLinguaForm = new Form
                                        {
                                            Text = "Scelta della Lingua del report",
                                            Width = 450,
                                            Height = 180,
                                            StartPosition = FormStartPosition.CenterScreen,
                                            FormBorderStyle = FormBorderStyle.FixedDialog,
                                            MaximizeBox = false,
                                            MinimizeBox = false
                                        };

                                        Label lblMessage = new Label
                                        {
                                            Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?",
                                            Left = 20,
                                            Top = 20,
                                            Width = 390,
                                            Height = 50
                                        };
                                        lblMessage.Font = new Font(lblMessage.Font, FontStyle.Bold);
                                        selezioneLinguaForm.Controls.Add(lblMessage);

                                        Button btnItaliano = new Button
                                        {
                                            Text = "Italiano",
                                            Left = 80,
                                            Top = 90,
                                            Width = 120,
                                            Height = 30
                                        };
                                        btnItaliano.Font = new Font(btnItaliano.Font, FontStyle.Bold);
                                        btnItaliano.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it"; //Lingua esecuzione
                                            sceltaLinguaFatta = true;
                                            selezioneLinguaForm.Close();
                                        };
                                        selezioneLinguaForm.Controls.Add(btnItaliano);

                                        Button btnInglese = new Button
                                        {
                                            Text = "Inglese",
                                            Left = 230,
                                            Top = 90,
                                            Width = 120,
                                            Height = 30
                                        };
                                        btnInglese.Font = new Font(btnInglese.Font, FontStyle.Bold);
                                        btnInglese.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en"; //Lingua esecuzione
                                            sceltaLinguaFatta = true;
                                            selezioneLinguaForm.Close();
                                        };
                                        selezioneLinguaForm.Controls.Add(btnInglese);

                                        // Mostra la finestra di dialogo come modale
                                        selezioneLinguaForm.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it"; //Lingua de programma
                                    }
                                }
                            }
                        }

                        // These fields are overwritten on every row, so the last row of
                        // apposorteggio decides which competition the header queries below use. If
                        // the table is empty, they keep whatever values they had before this call.
                        anno = r["Anno"].ToString();
                        gara = r["Gara"].ToString();

                        // Aggiungi la riga completa al DataTable1
                        dt.Rows.Add(r);
                    }

                    mSQL = "select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable dtprogramma = queryParametri(mSQL, conn, anno, gara);
                    mSQL = "select Descrizione from tabspecialita where Codice = @p0";
                    // Rows[0] throws when programma has no row for anno/gara or tabspecialita has
                    // no matching code. The outer catch then logs the error and shows the generic
                    // message, and no report is shown.
                    DataTable dtspecialita = queryParametri(mSQL, conn, dtprogramma.Rows[0]["Specialita"].ToString().Trim());
                    DataTable dtDescrizioneGara = new DataTable();

                    // Aggiungi le colonne necessarie al DataTable1
                    dtDescrizioneGara.Columns.Add("DescrizioneGara");
                    dtDescrizioneGara.Columns.Add("Specialita");
                    dtDescrizioneGara.Columns.Add("NumeroPiattelli");
                    dtDescrizioneGara.Columns.Add("Societa");
                    dtDescrizioneGara.Columns.Add("Inizio");
                    dtDescrizioneGara.Columns.Add("Fine");
                    dtDescrizioneGara.Columns.Add("LogoI", typeof(string)); // Colonna per il percorso del logo
                    // Aggiungi le righe necessarie al DataTable1
                    DataRow rDesc = dtDescrizioneGara.NewRow();
                    rDesc["DescrizioneGara"] = dtprogramma.Rows[0]["Denominazione1"];
                    rDesc["Specialita"] = dtspecialita.Rows[0]["Descrizione"];
                    rDesc["NumeroPiattelli"] = dtprogramma.Rows[0]["Piattelli_Ind"];

                    // Formatta la data di inizio se il campo non è vuoto e valido
                    string inizioStr = dtprogramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(inizioStr, out DateTime inizio))
                    {
                        // Month names come from the current thread culture, not from
                        // LinguaProgramma. Unparseable or empty dates leave the field blank.
                        rDesc["Inizio"] = inizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rDesc["Inizio"] = "";
                    }

                    // Formatta la data di fine se il campo non è vuoto e valido
                    string fineStr = dtprogramma.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(fineStr, out DateTime fine))
                    {
                        rDesc["Fine"] = fine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rDesc["Fine"] = "";
                    }
                    rDesc["Societa"] = dtprogramma.Rows[0]["Nome_Societa"];

                    // Inserisci il percorso del logo di intestazione se lo stesso non è vuoto
                    string percorsoLogo = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (percorsoLogo == null || percorsoLogo.Trim() == "")
                    {
                        rDesc["LogoI"] = "";
                    }
                    else
                    {
                        rDesc["LogoI"] = percorsoLogo;
                    }


                    dtDescrizioneGara.Rows.Add(rDesc);

                    // Crea un'istanza del report
                    Statino_ISSF_MX_2026_Definitivo reportAttuale = new Statino_ISSF_MX_2026_Definitivo();
                    crptw.ReportSource = reportAttuale;

                    // Carica i dati nel report
                    reportAttuale.Database.Tables["DataTable1"].SetDataSource(dt);

                    // Stampa i paralmetri
                    reportAttuale.SetParameterValue("Lingua", LinguaProgramma);

                    // Imposta il report nel CrystalReportViewer
                    crptw.ReportSource = null;
                    crptw.ReportSource = reportAttuale;

                    // "ANT" means preview only; the report stays in the viewer. Any value other
                    // than "ANT" or "STM" also just previews.
                    if (modostampa == "ANT")
                    {

                    }
                    else
                    {
                        if (modostampa == "STM")
                        {
                            // Stampa il report su stampante predefinita
                            try
                            {
                                // First throws when no installed printer reports itself as
                                // default. The inner catch shows the message and the form still
                                // closes.
                                reportAttuale.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                reportAttuale.PrintOptions.PaperSize = PaperSize.PaperA4; // A4
                                // One copy, no collation, and start page and end page both 0,
                                // which prints all pages.
                                reportAttuale.PrintToPrinter(1, false, 0, 0);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Errore durante la stampa: " + ex.Message);
                            }
                            // Runs after both a successful and a failed print, so the "STM" mode
                            // never leaves the form open.
                            Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Empty anno or gara are logged as "0". mSQL holds the last statement attempted,
                // which shows the query that failed.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mSQL, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        //Stampa statino con 8 tiratori
        private void Statino8MixedTeamb()
        {
            string mSQL = "";

            IniFile mIni = new IniFile("GestGareCMySQL.ini");
            string impostaDecrypt = @"CHANGE_ME_KEY_16"; // Definisci la chiave di crittografia
            string cIP = AES_Decrypt(mIni.Read("IP", "Generale"), impostaDecrypt);
            string cUtente = AES_Decrypt(mIni.Read("Utente", "Generale"), impostaDecrypt);
            string cPassword = AES_Decrypt(mIni.Read("Password", "Generale"), impostaDecrypt);
            string cPorta = AES_Decrypt(mIni.Read("Porta", "Generale"), impostaDecrypt);
            string cSSLMode = AES_Decrypt(mIni.Read("SSLMode", "Generale"), impostaDecrypt);
            // SslMode=Required is added only when the decrypted SSLMode value is "S" or empty, so
            // a missing key still demands TLS. Any other value leaves the setting out and the
            // connector's default applies.
            string connectionString = "server=" + cIP + ";" + "database=" + @"gestgaredb" + ";" + "uid=" + cUtente + ";" + "port=" + cPorta + ";" + "UseCompression=True;" + "Pwd=" + cPassword + ";" + ((cSSLMode == "S" || cSSLMode == "") ? "SslMode=Required;" : "");
            try
            {


                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connectionString))
                {
                    conn.Open();

                    // Esegui una query per recuperare i dati dal database
                    mSQL = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                    DataTable dtt = queryParametri(mSQL, conn, id);


                    // Crea un DataTable1 vuoto con la struttura del database
                    DataTable dt = new DataTable();
                    // Aggiungi le colonne necessarie al DataTable1
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Squadra");



                    // Aggiungi 8 righe vuote al DataTable1, due per squadra
                    for (int i = 0; i < 8; i++)
                    {
                        DataRow newRow = dt.NewRow();
                        newRow["Anno"] = "";
                        newRow["Gara"] = "";
                        newRow["Posizione"] = "";
                        newRow["Tiratore"] = "";
                        // Two consecutive rows share a team: i = 0,1 gives "Team 1", and i = 6,7
                        // gives "Team 4". Integer division is what pairs them.
                        newRow["Squadra"] = $"Team {i / 2 + 1}";
                        dt.Rows.Add(newRow);
                    }


                    // Crea un'istanza del report
                    Statino_ISSF_MX_2026_Definitivo reportAttuale = new Statino_ISSF_MX_2026_Definitivo();

                    // Carica i dati nel report
                    reportAttuale.Database.Tables["DataTable1"].SetDataSource(dt);

                    // Stampa i paralmetri
                    reportAttuale.SetParameterValue("Lingua", LinguaProgramma);

                    // Imposta il report nel CrystalReportViewer
                    crptw.ReportSource = null;
                    crptw.ReportSource = reportAttuale;

                    if (modostampa == "ANT")
                    {

                    }
                    else
                    {
                        if (modostampa == "STM")
                        {
                            // Stampa il report su stampante predefinita
                            try
                            {
                                reportAttuale.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                reportAttuale.PrintOptions.PaperSize = PaperSize.PaperA4; // A4
                                reportAttuale.PrintToPrinter(1, false, 0, 0);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Errore durante la stampa: " + ex.Message);
                            }
                            // Runs after both a successful and a failed print, so the "STM" mode
                            // never leaves the form open.
                            Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Empty anno or gara are logged as "0"; mSQL holds the last statement attempted.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mSQL, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Prints a blank eight-shooter trap sheet.
        /// </summary>
        private void StatinoIssfFossa26MED()
        {
            string mSQL = "";
            IniFile mIni = new IniFile("GestGareCMySQL.ini");
            string impostaDecrypt = @"CHANGE_ME_KEY_16"; // Definisci la chiave di crittografia
            string cIP = AES_Decrypt(mIni.Read("IP", "Generale"), impostaDecrypt);
            string cUtente = AES_Decrypt(mIni.Read("Utente", "Generale"), impostaDecrypt);
            string cPassword = AES_Decrypt(mIni.Read("Password", "Generale"), impostaDecrypt);
            string cPorta = AES_Decrypt(mIni.Read("Porta", "Generale"), impostaDecrypt);
            string cSSLMode = AES_Decrypt(mIni.Read("SSLMode", "Generale"), impostaDecrypt);
            string connectionString = "server=" + cIP + ";" + "database=" + @"gestgaredb" + ";" + "uid=" + cUtente + ";" + "port=" + cPorta + ";" + "UseCompression=True;" + "Pwd=" + cPassword + ";" + ((cSSLMode == "S" || cSSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connectionString))
                {
                    conn.Open();

                    mSQL = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                    DataTable dtt = queryParametri(mSQL, conn, id);

                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");

                    // Blank sheet: eight empty rows give the report eight shooter lines to print.
                    for (int i = 0; i < 8; i++)
                    {
                        DataRow newRow = dt.NewRow();
                        newRow["Anno"] = "";
                        newRow["Gara"] = "";
                        newRow["Posizione"] = "";
                        newRow["Tiratore"] = "";
                        dt.Rows.Add(newRow);
                    }

                    Statino_ISSF_FOSSA_2026_MED report = new Statino_ISSF_FOSSA_2026_MED();
                    report.Database.Tables["DataTable1"].SetDataSource(dt);

                    // Clearing the source before reassigning makes the viewer reload the newly
                    // bound report.
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;

                    // "ANT" means preview only. Any value other than "ANT" or "STM" also leaves
                    // only the preview.
                    if (modostampa == "ANT")
                    {
                        // Solo anteprima
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // First throws when no installed printer reports itself as default.
                            // The inner catch shows the message and the form still closes.
                            report.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            report.PrintOptions.PaperSize = PaperSize.PaperA4;
                            report.PrintToPrinter(1, false, 0, 0);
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
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mSQL, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Fills the trap sheet from apposorteggio, splitting each Tiratore into name, nation and
        /// bib.
        /// </summary>
        private void StatinoIssfFossa26MED_Completo()
        {
            string mSQL = "";

            // Leggi parametri di connessione dal file INI
            IniFile mIni = new IniFile("GestGareCMySQL.ini");
            string impostaDecrypt = @"CHANGE_ME_KEY_16"; // Chiave per decriptare i dati
            string cIP = AES_Decrypt(mIni.Read("IP", "Generale"), impostaDecrypt);
            string cUtente = AES_Decrypt(mIni.Read("Utente", "Generale"), impostaDecrypt);
            string cPassword = AES_Decrypt(mIni.Read("Password", "Generale"), impostaDecrypt);
            string cPorta = AES_Decrypt(mIni.Read("Porta", "Generale"), impostaDecrypt);
            string cSSLMode = AES_Decrypt(mIni.Read("SSLMode", "Generale"), impostaDecrypt);
            // Costruisci la stringa di connessione
            string connectionString = "server=" + cIP + ";" + "database=" + @"gestgaredb" + ";" + "uid=" + cUtente + ";" + "port=" + cPorta + ";" + "UseCompression=True;" + "Pwd=" + cPassword + ";" + ((cSSLMode == "S" || cSSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                // Apre la connessione al database MySql
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connectionString))
                {
                    conn.Open();

                    // Recupera i dati dalla tabella principale
                    mSQL = "SELECT * FROM gestgaredb.apposorteggio";
                    // Reads the whole apposorteggio table with no filter, so every row currently
                    // in it ends up on the sheet.
                    DataTable dtt = query(mSQL, conn);

                    // Crea un DataTable vuoto con la struttura personalizzata
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Squadra");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Descrizione");
                    dt.Columns.Add("Campo");
                    dt.Columns.Add("Nazione");
                    dt.Columns.Add("Bib");

                    // Popola il DataTable con i dati letti
                    foreach (DataRow t in dtt.Rows)
                    {
                        DataRow r = dt.NewRow();
                        r["Anno"] = t["Anno"];
                        r["Gara"] = t["Gara"];
                        r["Squadra"] = t["NSorteggio"];
                        r["Posizione"] = t["Pos"];
                        r["Descrizione"] = t["Tessera"];
                        r["Campo"] = t["Cat"];
                        // Splitta il campo Tiratore per estrarre nome, nazione e bib
                        string tiratoreCompleto = t["Tiratore"].ToString();
                        // Tiratore is stored as "name|nation|bib"; a value with no '|' fills only
                        // the name and leaves Nazione and Bib empty.
                        string[] parti = tiratoreCompleto.Split('|');

                        r["Tiratore"] = parti[0]; // Nome del tiratore
                        if (parti.Length > 1)
                            r["Nazione"] = parti[1]; // Nazione
                        else
                            r["Nazione"] = "";

                        if (parti.Length > 2)
                            r["Bib"] = parti[2]; // Bib
                        else
                            r["Bib"] = "";
                        r["Descrizione"] = t["Tessera"];
                        r["Campo"] = t["Cat"];
                        dt.Rows.Add(r);
                    }
                    // Crea un'istanza del report ISSF
                    Statino_ISSF_FOSSA_2026_MED report = new Statino_ISSF_FOSSA_2026_MED();
                    crptw.ReportSource = report;
                    // Assegna il DataTable al report
                    report.Database.Tables["DataTable1"].SetDataSource(dt);
                    // Visualizza il report tramite il CrystalReportViewer
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;
                    if (modostampa == "ANT")
                    {
                        // Solo anteprima, non fa nulla
                    }
                    else if (modostampa == "STM")
                    {
                        // Stampa diretta del report
                        try
                        {
                            report.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter); // Stampante predefinita
                            report.PrintOptions.PaperSize = PaperSize.PaperA4; // Formato carta A4
                            report.PrintToPrinter(1, false, 0, 0); // Stampa una copia
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        Close(); // Chiude la finestra
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mSQL, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Prints a blank eight-shooter skeet sheet.
        /// </summary>
        private void StatinoIssfSkeet26MED()
        {
            string mSQL = "";
            IniFile mIni = new IniFile("GestGareCMySQL.ini");
            string impostaDecrypt = @"CHANGE_ME_KEY_16"; // Definisci la chiave di crittografia
            string cIP = AES_Decrypt(mIni.Read("IP", "Generale"), impostaDecrypt);
            string cUtente = AES_Decrypt(mIni.Read("Utente", "Generale"), impostaDecrypt);
            string cPassword = AES_Decrypt(mIni.Read("Password", "Generale"), impostaDecrypt);
            string cPorta = AES_Decrypt(mIni.Read("Porta", "Generale"), impostaDecrypt);
            string cSSLMode = AES_Decrypt(mIni.Read("SSLMode", "Generale"), impostaDecrypt);
            string connectionString = "server=" + cIP + ";" + "database=" + @"gestgaredb" + ";" + "uid=" + cUtente + ";" + "port=" + cPorta + ";" + "UseCompression=True;" + "Pwd=" + cPassword + ";" + ((cSSLMode == "S" || cSSLMode == "") ? "SslMode=Required;" : "");


            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connectionString))
                {
                    conn.Open();

                    // Esegui una query per recuperare i dati dal database
                    mSQL = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                    DataTable dtt = queryParametri(mSQL, conn, id);


                    // Crea un DataTable vuoto con la struttura del database
                    DataTable dt = new DataTable();
                    // Aggiungi le colonne necessarie al DataTable
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");

                    // Aggiungi 8 righe vuote al DataTable
                    for (int i = 0; i < 8; i++)
                    {
                        DataRow newRow = dt.NewRow();
                        newRow["Anno"] = "";
                        newRow["Gara"] = "";
                        newRow["Posizione"] = "";
                        newRow["Tiratore"] = "";
                        dt.Rows.Add(newRow);
                    }

                    Statino_ISSF_SKEET_2026_MED reportAttuale = new Statino_ISSF_SKEET_2026_MED();
                    // Carica i dati nel report
                    reportAttuale.Database.Tables["DataTable1"].SetDataSource(dt);

                    // Imposta il report nel CrystalReportViewer
                    crptw.ReportSource = null;
                    crptw.ReportSource = reportAttuale;

                    if (modostampa == "ANT")
                    {

                    }
                    else
                    {
                        if (modostampa == "STM")
                        {
                            // Stampa il report su stampante predefinita
                            try
                            {
                                reportAttuale.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                reportAttuale.PrintOptions.PaperSize = PaperSize.PaperA4; // A4
                                reportAttuale.PrintToPrinter(1, false, 0, 0);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Errore durante la stampa: " + ex.Message);
                            }
                            Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mSQL, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Fills the skeet sheet from apposorteggio, splitting each Tiratore into name, nation and
        /// bib.
        /// </summary>
        private void StatinoIssfSkeet26MED_Completo()
        {
            string mSQL = "";

            // Leggi parametri di connessione dal file INI
            IniFile mIni = new IniFile("GestGareCMySQL.ini");
            string impostaDecrypt = @"CHANGE_ME_KEY_16"; // Chiave per decriptare i dati
            string cIP = AES_Decrypt(mIni.Read("IP", "Generale"), impostaDecrypt);
            string cUtente = AES_Decrypt(mIni.Read("Utente", "Generale"), impostaDecrypt);
            string cPassword = AES_Decrypt(mIni.Read("Password", "Generale"), impostaDecrypt);
            string cPorta = AES_Decrypt(mIni.Read("Porta", "Generale"), impostaDecrypt);
            string cSSLMode = AES_Decrypt(mIni.Read("SSLMode", "Generale"), impostaDecrypt);
            // Costruisci la stringa di connessione
            string connectionString = "server=" + cIP + ";" + "database=" + @"gestgaredb" + ";" + "uid=" + cUtente + ";" + "port=" + cPorta + ";" + "UseCompression=True;" + "Pwd=" + cPassword + ";" + ((cSSLMode == "S" || cSSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                // Apre la connessione al database MySql
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connectionString))
                {
                    conn.Open();

                    // Recupera i dati dalla tabella principale
                    mSQL = "SELECT * FROM gestgaredb.apposorteggio";
                    // Reads the whole apposorteggio table with no filter, so every row currently
                    // in it ends up on the sheet.
                    DataTable dtt = query(mSQL, conn);

                    // Crea un DataTable vuoto con la struttura personalizzata
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Squadra");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Nazione");
                    dt.Columns.Add("Descrizione");
                    dt.Columns.Add("Campo");
                    dt.Columns.Add("Bib");

                    // Popola il DataTable con i dati letti
                    foreach (DataRow t in dtt.Rows)
                    {
                        DataRow r = dt.NewRow();
                        r["Anno"] = t["Anno"];
                        r["Gara"] = t["Gara"];
                        r["Squadra"] = t["NSorteggio"];
                        r["Posizione"] = t["Pos"];
                        r["Descrizione"] = t["Tessera"];
                        r["Campo"] = t["Cat"];
                        // Splitta il campo Tiratore per estrarre nome, nazione e bib
                        string tiratoreCompleto = t["Tiratore"].ToString();
                        // Tiratore is stored as "name|nation|bib"; a value with no '|' fills only
                        // the name and leaves Nazione and Bib empty.
                        string[] parti = tiratoreCompleto.Split('|');

                        r["Tiratore"] = parti[0]; // Nome del tiratore
                        if (parti.Length > 1)
                            r["Nazione"] = parti[1]; // Nazione
                        else
                            r["Nazione"] = "";

                        if (parti.Length > 2)
                            r["Bib"] = parti[2]; // Bib
                        else
                            r["Bib"] = "";
                        r["Descrizione"] = t["Tessera"];
                        r["Campo"] = t["Cat"];
                        dt.Rows.Add(r);
                    }
                    // Crea un'istanza del report ISSF
                    Statino_ISSF_SKEET_2026_MED report = new Statino_ISSF_SKEET_2026_MED();
                    crptw.ReportSource = report;
                    // Assegna il DataTable al report
                    report.Database.Tables["DataTable1"].SetDataSource(dt);
                    // Visualizza il report tramite il CrystalReportViewer
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;
                    if (modostampa == "ANT")
                    {
                        // Solo anteprima, non fa nulla
                    }
                    else if (modostampa == "STM")
                    {
                        // Stampa diretta del report
                        try
                        {
                            report.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter); // Stampante predefinita
                            report.PrintOptions.PaperSize = PaperSize.PaperA4; // Formato carta A4
                            report.PrintToPrinter(1, false, 0, 0); // Stampa una copia
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        Close(); // Chiude la finestra
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mSQL, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Picks the filled trap or skeet sheet from the specialty of the current anno/gara.
        /// </summary>
        private void StampaStatinoa8InBaseASpecialitaMED()
        {
            string mSQL = "";
            string wSpecialita = "";
            // Funzione per stampare un riporto con 8 tiratori in base alla specialità della gara
            // Leggi parametri di connessione dal file INI
            IniFile mIni = new IniFile("GestGareCMySQL.ini");
            string impostaDecrypt = @"CHANGE_ME_KEY_16"; // Chiave per decriptare i dati
            string cIP = AES_Decrypt(mIni.Read("IP", "Generale"), impostaDecrypt);
            string cUtente = AES_Decrypt(mIni.Read("Utente", "Generale"), impostaDecrypt);
            string cPassword = AES_Decrypt(mIni.Read("Password", "Generale"), impostaDecrypt);
            string cPorta = AES_Decrypt(mIni.Read("Porta", "Generale"), impostaDecrypt);
            string cSSLMode = AES_Decrypt(mIni.Read("SSLMode", "Generale"), impostaDecrypt);
            // Costruisci la stringa di connessione
            string connectionString = "server=" + cIP + ";" + "database=" + @"gestgaredb" + ";" + "uid=" + cUtente + ";" + "port=" + cPorta + ";" + "UseCompression=True;" + "Pwd=" + cPassword + ";" + ((cSSLMode == "S" || cSSLMode == "") ? "SslMode=Required;" : "");
            try
            {
                // Apre la connessione al database MySql
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(connectionString))
                {
                    conn.Open();

                    // The specialty code of the current anno/gara decides which filled sheet is
                    // printed.
                    mSQL = @"SELECT Specialita FROM gestgaredb.programma WHERE Anno = @p0 AND Gara = @p1";
                    DataTable dtw = queryParametri(mSQL, conn, anno, gara);
                    if (dtw.Rows.Count == 0)
                    {
                        MessageBox.Show("Nessuna gara trovata per l'anno e la gara specificati.");
                        // Returning inside the using block still disposes the connection.
                        return;
                    }
                    wSpecialita = dtw.Rows[0]["Specialita"].ToString().Trim();
                    // FO, FU and SP share the trap layout; SK uses skeet. The called method opens
                    // its own connection, so two connections are open while it runs.
                    if (wSpecialita == "FO" || wSpecialita == "FU" || wSpecialita == "SP")
                    {
                        StatinoIssfFossa26MED_Completo();
                    }
                    else
                    {
                        if (wSpecialita == "SK")
                        {
                            StatinoIssfSkeet26MED_Completo();
                        }
                        else
                        {
                            // PC has no sheet here and gets its own message. Any other code is
                            // shown back to the user verbatim.
                            if (wSpecialita == "PC")
                            {
                                MessageBox.Show("Errore durante l'elaborazione della stampa per specialità.");
                            }
                            else
                            {
                                MessageBox.Show("Specialità non riconosciuta: " + wSpecialita);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors raised inside the called report methods are caught there, so this handler
                // only sees failures in the specialty lookup.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mSQL, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa per specialità.");
            }
        }

    }
}
