/*
 * Builds a Crystal Reports document, shows it in the form's viewer and, when modostampa is "STM",
 * also sends it to the default printer. StatinoFossaCompleto reads pipe-separated row text from
 * stamperiga in Progressivo order and splits each row into report columns. It adds a description
 * and a time to each row from batterie, then builds a one-row header from programma and
 * tabspecialita. It sets parameters P1 to P25 either to the fixed sequence 1..25 or from a
 * dash-separated schema. StatinoFossa opens a connection but runs no query, and binds six empty
 * rows with the fixed sequence. Both methods read and write shared form fields such as anno, gara,
 * logo, LinguaProgramma and modostampa.
 */
using System;
using System.Windows.Forms;
using GestGareC_Controller;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Windows.Forms;
using System.Runtime.CompilerServices;
using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;
using System.Linq;


namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Fills StatinoRPT from the matching stamperiga rows, asking for the report language at
        /// most once per choice when the competition type is "I", then displays it and, depending
        /// on modostampa, prints it and closes the form. Exceptions raised by the steps inside the
        /// try are logged and reported with a generic message, so they do not reach the caller.
        /// </summary>
        private void StatinoFossaCompleto()
        {
            // Holds the SQL text that was last assigned, which the outer catch appends to the
            // logged message. The batterie time lookup further down uses its own variable, so if
            // that lookup fails, the statement logged is the one assigned before it.
            string a = "";
            // Every connection value comes from section Generale of GestGareCMySQL.ini and is
            // passed through AES_Decrypt with the same key argument before it goes into the
            // connection string.
            IniFile iniFile = new IniFile("GestGareCMySQL.ini");
            string ip = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string user = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pass = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is appended only when the SSLMode value is "S" or empty. Any other
            // value adds no SslMode setting, so the connector's own default applies.
            string connstr = $"server={ip};database=gestgaredb;uid={user};port={port};UseCompression=True;Pwd={pass};{((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "")}";
            try
            {
                // The using block closes the connection both on normal exit and when an exception
                // leaves the block, before the outer catch runs.
                using (MySqlConnection stmpConn = new MySqlConnection(connstr))
                {
                    stmpConn.Open();

                    // Ordering by Progressivo fixes the order in which rows are added to dt, and
                    // therefore the order the report receives them in.
                    a = $"select * from gestgaredb.stamperiga where id = '{MySqlHelper.EscapeString(id)}' order by Progressivo";

                    DataTable sel = query(a, stmpConn);
                    // Columns are filled by position in the loop below: piece k of the row text is
                    // written into column k, so reordering or inserting columns shifts every
                    // value. ID is typed int, so the piece that lands there must convert to an
                    // integer, or the assignment throws and the outer catch takes over.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Data");
                    dt.Columns.Add("Campo");
                    dt.Columns.Add("Batteria");
                    dt.Columns.Add("Squadra");
                    dt.Columns.Add("Serie");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Categoria");
                    dt.Columns.Add("S1");
                    dt.Columns.Add("S2");
                    dt.Columns.Add("S3");
                    dt.Columns.Add("S4");
                    dt.Columns.Add("S5");
                    dt.Columns.Add("S6");
                    dt.Columns.Add("S7");
                    dt.Columns.Add("S8");
                    dt.Columns.Add("S9");
                    dt.Columns.Add("S10");
                    dt.Columns.Add("S11");
                    dt.Columns.Add("S12");
                    dt.Columns.Add("S13");
                    dt.Columns.Add("S14");
                    dt.Columns.Add("S15");
                    dt.Columns.Add("S16");
                    dt.Columns.Add("S17");
                    dt.Columns.Add("S18");
                    dt.Columns.Add("S19");
                    dt.Columns.Add("S20");
                    dt.Columns.Add("S21");
                    dt.Columns.Add("S22");
                    dt.Columns.Add("S23");
                    dt.Columns.Add("S24");
                    dt.Columns.Add("S25");
                    dt.Columns.Add("Zeri");
                    dt.Columns.Add("Ok");
                    dt.Columns.Add("Giuria");
                    dt.Columns.Add("ID", typeof(int));
                    dt.Columns.Add("OraSerie");  // Nuova colonna per l'orario della serie
                    dt.Columns.Add("Pettorale");  // Nuova colonna per Pettorale
                    dt.Columns.Add("Descrizione");  // Nuova colonna per Descrizione

                    string Temporanea = "";

                    // Only a button in the language dialog sets this flag. Closing the dialog with
                    // the window's close box leaves it false and keeps "it", so the next row of an
                    // "I" competition shows the dialog again.
                    bool sceltaLinguaFatta = false; // Flag per evitare richieste multiple

                    // Each pass overwrites the anno and gara fields. After the loop they hold the
                    // values from the last row, and the header queries below use them. With no
                    // rows, the fields keep whatever they held before the call, and dt stays
                    // empty.
                    for (int i = 0; i < sel.Rows.Count; i++)
                    {
                        // Column 2 of the result holds the pipe-separated text. It must split into
                        // at least two pieces, because pieces 0 and 1 are read unconditionally as
                        // year and competition.
                        string[] cose = sel.Rows[i][2].ToString().Trim().Split('|');
                        anno = cose[0];
                        gara = cose[1];

                        // 1. Determina la lingua per il report in base a Tipo_Competizione
                        a = $"select Tipo_Competizione from programma where Anno = '{MySqlHelper.EscapeString(anno)}' and Gara = '{MySqlHelper.EscapeString(gara)}'";
                        // The competition-type lookup runs for every row, even after the language
                        // has already been decided.
                        DataTable tavolaTemp = query(a, stmpConn);

                        // Decidi la lingua finché non è stata scelta
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            // A missing program row, a NULL type and any type other than "I" all
                            // end with "it". Only "I", after trimming, opens the dialog.
                            if (tavolaTemp.Rows.Count == 0)
                            {
                                // Se non trova il programma, tieni la lingua di default (italiano)
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                // Controlla se Tipo_Competizione è NULL
                                if (tavolaTemp.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    // Lingua di default: italiano
                                    LinguaProgramma = "it";
                                }
                                else if (tavolaTemp.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    // Mostra messaggio per scelta lingua
                                    Form finestra = new Form();
                                    // The dialog is built in code with fixed pixel positions.
                                    // ShowDialog at the end blocks this loop until a button or the
                                    // close box closes the window.
                                    finestra.Text = "Scelta della Lingua del report";
                                    finestra.Width = 450;
                                    finestra.Height = 180;
                                    finestra.StartPosition = FormStartPosition.CenterScreen;
                                    finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                    finestra.MaximizeBox = false;
                                    finestra.MinimizeBox = false;

                                    Label label = new Label();
                                    label.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                    label.Font = new System.Drawing.Font(label.Font, System.Drawing.FontStyle.Bold);
                                    label.Left = 20;
                                    label.Top = 20;
                                    label.Width = 390;
                                    label.Height = 50;
                                    finestra.Controls.Add(label);

                                    Button btnIt = new Button();
                                    btnIt.Text = "Italiano";
                                    btnIt.Font = new System.Drawing.Font(btnIt.Font, System.Drawing.FontStyle.Bold);
                                    btnIt.Left = 80;
                                    btnIt.Top = 90;
                                    btnIt.Width = 120;
                                    btnIt.Height = 30;
                                    finestra.Controls.Add(btnIt);

                                    Button btnEn = new Button();
                                    btnEn.Text = "Inglese";
                                    btnEn.Font = new System.Drawing.Font(btnEn.Font, System.Drawing.FontStyle.Bold);
                                    btnEn.Left = 230;
                                    btnEn.Top = 90;
                                    btnEn.Width = 120;
                                    btnEn.Height = 30;
                                    finestra.Controls.Add(btnEn);

                                    // The lambdas capture the local flag and write the shared
                                    // field, so after ShowDialog returns the loop sees the choice.
                                    btnIt.Click += (sender, e) => { LinguaProgramma = "it"; sceltaLinguaFatta = true; finestra.Close(); };
                                    btnEn.Click += (sender, e) => { LinguaProgramma = "en"; sceltaLinguaFatta = true; finestra.Close(); };

                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    // Lingua di default: italiano
                                    LinguaProgramma = "it";
                                }
                            }
                        }

                        // 2. Popola il DataTable per il report
                        DataRow riga = dt.NewRow();
                        // Copies pieces by position and leaves the last three pieces out of this
                        // loop. With 39 pieces, pieces 0 to 35 fill Anno through Zeri, and the
                        // next line puts piece 37 into column 38 (ID). Ok and Giuria stay empty,
                        // and pieces 36 and 38 are not used.
                        for (int a1 = 0; a1 < cose.Length - 3; a1++)
                        {
                            riga[a1] = cose[a1];
                        }
                        // The target column is always one past the last piece index and the source
                        // is the second-to-last piece, so which column receives it depends on how
                        // many pieces the row text has.
                        riga[cose.Length - 1] = cose[cose.Length - 2]; // ID

                        // Recupera Descrizione batteria
                        string squadra = riga["Squadra"].ToString().Trim();
                        string serie = riga["Serie"].ToString().Trim();
                        string descrizione = "";

                        // Looks up the description with the year and competition from this row
                        // plus its team and series. All four values go through
                        // MySqlHelper.EscapeString before being placed inside quotes.
                        a = $"SELECT Descrizione FROM gestgaredb.batterie WHERE Anno = '{MySqlHelper.EscapeString(anno)}' AND Gara = '{MySqlHelper.EscapeString(gara)}' AND Squadra = '{MySqlHelper.EscapeString(squadra)}' AND Serie = '{MySqlHelper.EscapeString(serie)}'";
                        DataTable dtDescrizione = query(a, stmpConn);

                        // Only the first matching row is used. With no match, descrizione stays
                        // "", and that still overwrites anything the positional copy put in
                        // Descrizione.
                        if (dtDescrizione.Rows.Count > 0)
                        {
                            descrizione = dtDescrizione.Rows[0]["Descrizione"].ToString().Trim();
                        }
                        riga["Descrizione"] = descrizione;

                        dt.Rows.Add(riga);
                    }

                    // Recupero programma per dati intestazione comuni alla riunione
                    a = $"select * from programma where Anno = '{MySqlHelper.EscapeString(anno)}' and Gara = '{MySqlHelper.EscapeString(gara)}'";
                    // Header data comes from the program row of the last anno and gara read. At
                    // least one row must exist, because Rows[0] is read below without a check;
                    // without one, the outer catch handles the failure.
                    DataTable controllo = query(a, stmpConn);

                    // Recupero la specialità
                    a = $"select Descrizione from tabspecialita where Codice = '{MySqlHelper.EscapeString(controllo.Rows[0]["Specialita"].ToString().Trim())}'";
                    // The specialty code comes from the program row, and the header later reads
                    // specialita.Rows[0], so a code with no tabspecialita row also ends in the
                    // outer catch.
                    DataTable specialita = query(a, stmpConn);

                    // Recupero lo SchemaMab (opzionale)
                    DataTable scmab = null;
                    // Errors here are swallowed on purpose and an empty result becomes null, so
                    // the MakeaBreak "1" branch only has to test for null before reading the
                    // schema.
                    try
                    {
                        a = $"SELECT * FROM gestgaredb.schemipedane where anno = '{MySqlHelper.EscapeString(anno)}' and Gara = '{MySqlHelper.EscapeString(gara)}'";
                        scmab = query(a, stmpConn);
                        if (scmab == null || scmab.Rows.Count == 0)
                        {
                            scmab = null;
                        }
                    }
                    catch { scmab = null; }

                    Temporanea = "";

                    // AGGIORNA ORA SERIE PER OGNI RIGA DEL DATATABLE PRINCIPALE
                    if (dt.Rows.Count > 0)
                    {
                        // This second pass runs one more query per row, so N rows cost N
                        // description queries and N time queries in total. Each row uses its own
                        // trimmed Anno, Gara, Serie and Squadra values.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            string annoRiga = dt.Rows[i]["Anno"].ToString().Trim();
                            string garaRiga = dt.Rows[i]["Gara"].ToString().Trim();
                            string serieRiga = dt.Rows[i]["Serie"].ToString().Trim();
                            string squadraRiga = dt.Rows[i]["Squadra"].ToString().Trim();

                            string queryOrario = $@"
                                                     SELECT Orario 
                                                     FROM gestgaredb.batterie 
                                                     WHERE Anno = '{MySqlHelper.EscapeString(annoRiga)}' AND Gara = '{MySqlHelper.EscapeString(garaRiga)}' AND Serie = '{MySqlHelper.EscapeString(serieRiga)}' AND Squadra = '{MySqlHelper.EscapeString(squadraRiga)}' 
                                                     LIMIT 1";

                            // LIMIT 1 keeps a single Orario when several batterie rows match. With
                            // no match, OraSerie is left unset.
                            DataTable dtOrario = query(queryOrario, stmpConn);

                            if (dtOrario.Rows.Count > 0)
                            {
                                dt.Rows[i]["OraSerie"] = dtOrario.Rows[0]["Orario"].ToString().Trim();
                            }
                        }
                    }

                    // Creazione e popolamento report
                    StatinoRPT scontrino = new StatinoRPT();
                    // "DataTable1" must match the table name defined inside the report, or the
                    // lookup in Tables fails.
                    scontrino.Database.Tables["DataTable1"].SetDataSource(dt);

                    // Dati per subreport intestazione
                    DataTable dtInt = new DataTable();
                    // The header subreport receives a one-row table whose column names are the
                    // ones the subreport fields bind to.
                    dtInt.Columns.Add("DescrizioneGara");
                    dtInt.Columns.Add("Specialita");
                    dtInt.Columns.Add("NumeroPiattelli");
                    dtInt.Columns.Add("Societa");
                    dtInt.Columns.Add("Inizio");
                    dtInt.Columns.Add("Fine");
                    dtInt.Columns.Add("LogoI", typeof(string));

                    DataRow rigaInt = dtInt.NewRow();
                    // These three header values are copied as raw objects from the program and
                    // specialty rows.
                    rigaInt["DescrizioneGara"] = controllo.Rows[0]["Denominazione1"];
                    rigaInt["Specialita"] = specialita.Rows[0]["Descrizione"];
                    rigaInt["NumeroPiattelli"] = controllo.Rows[0]["Piattelli_Ind"];

                    string dataInizioStr = controllo.Rows[0]["Data_Inizio"].ToString().Trim();
                    // TryParse uses the current culture. An empty or unparseable value gives "". A
                    // parsed date becomes a two-digit day, the full month name and a four-digit
                    // year, also in the current culture.
                    if (DateTime.TryParse(dataInizioStr, out DateTime inizioDate))
                    {
                        rigaInt["Inizio"] = inizioDate.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rigaInt["Inizio"] = "";
                    }

                    string dataFineStr = controllo.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFineStr, out DateTime fineDate))
                    {
                        rigaInt["Fine"] = fineDate.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rigaInt["Fine"] = "";
                    }

                    rigaInt["Societa"] = controllo.Rows[0]["Nome_Societa"];
                    
                   

                    // The header logo path is read from a fixed ini path. Null, empty or blank
                    // values all become "", so the column never holds null.
                    string urlimma = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (urlimma == null || urlimma.Trim() == "")
                    {
                        rigaInt["LogoI"] = "";
                    }
                    else
                    {
                        rigaInt["LogoI"] = urlimma;
                    }

                    dtInt.Rows.Add(rigaInt);

                    // Subreports[0] is the first subreport by index, so the header subreport must
                    // stay first in the report.
                    scontrino.Subreports[0].SetDataSource(dtInt);
                    // Logo comes from a form field and Lingua carries the language chosen above,
                    // including "en" kept from an earlier call.
                    scontrino.SetParameterValue("Logo", logo);
                    scontrino.SetParameterValue("Lingua", LinguaProgramma);

                    // Logica stampa batterie
                    if (controllo.Rows[0]["MakeaBreak"].ToString().Trim() == "0")
                    {
                        scontrino.SetParameterValue("P1", "1");
                        scontrino.SetParameterValue("P2", "2");
                        scontrino.SetParameterValue("P3", "3");
                        scontrino.SetParameterValue("P4", "4");
                        scontrino.SetParameterValue("P5", "5");
                        scontrino.SetParameterValue("P6", "6");
                        scontrino.SetParameterValue("P7", "7");
                        scontrino.SetParameterValue("P8", "8");
                        scontrino.SetParameterValue("P9", "9");
                        scontrino.SetParameterValue("P10", "10");
                        scontrino.SetParameterValue("P11", "11");
                        scontrino.SetParameterValue("P12", "12");
                        scontrino.SetParameterValue("P13", "13");
                        scontrino.SetParameterValue("P14", "14");
                        scontrino.SetParameterValue("P15", "15");
                        scontrino.SetParameterValue("P16", "16");
                        scontrino.SetParameterValue("P17", "17");
                        scontrino.SetParameterValue("P18", "18");
                        scontrino.SetParameterValue("P19", "19");
                        scontrino.SetParameterValue("P20", "20");
                        scontrino.SetParameterValue("P21", "21");
                        scontrino.SetParameterValue("P22", "22");
                        scontrino.SetParameterValue("P23", "23");
                        scontrino.SetParameterValue("P24", "24");
                        scontrino.SetParameterValue("P25", "25");
                    }
                    else if (controllo.Rows[0]["MakeaBreak"].ToString().Trim() == "1")
                    {
                        if (scmab != null && scmab.Rows.Count > 0)
                        {
                            // Only the first schemipedane row is used. For a schema of "3-1-2", P1
                            // is "3", P2 is "1" and P3 is "2". P4 to P25 are not set here, and
                            // pieces after the 25th are ignored.
                            string schemaMab = scmab.Rows[0]["SchemaMab"].ToString();
                            string[] rowParms = schemaMab.Split('-');

                            if (rowParms.Length > 0) scontrino.SetParameterValue("P1", rowParms[0]);
                            if (rowParms.Length > 1) scontrino.SetParameterValue("P2", rowParms[1]);
                            if (rowParms.Length > 2) scontrino.SetParameterValue("P3", rowParms[2]);
                            if (rowParms.Length > 3) scontrino.SetParameterValue("P4", rowParms[3]);
                            if (rowParms.Length > 4) scontrino.SetParameterValue("P5", rowParms[4]);
                            if (rowParms.Length > 5) scontrino.SetParameterValue("P6", rowParms[5]);
                            if (rowParms.Length > 6) scontrino.SetParameterValue("P7", rowParms[6]);
                            if (rowParms.Length > 7) scontrino.SetParameterValue("P8", rowParms[7]);
                            if (rowParms.Length > 8) scontrino.SetParameterValue("P9", rowParms[8]);
                            if (rowParms.Length > 9) scontrino.SetParameterValue("P10", rowParms[9]);
                            if (rowParms.Length > 10) scontrino.SetParameterValue("P11", rowParms[10]);
                            if (rowParms.Length > 11) scontrino.SetParameterValue("P12", rowParms[11]);
                            if (rowParms.Length > 12) scontrino.SetParameterValue("P13", rowParms[12]);
                            if (rowParms.Length > 13) scontrino.SetParameterValue("P14", rowParms[13]);
                            if (rowParms.Length > 14) scontrino.SetParameterValue("P15", rowParms[14]);
                            if (rowParms.Length > 15) scontrino.SetParameterValue("P16", rowParms[15]);
                            if (rowParms.Length > 16) scontrino.SetParameterValue("P17", rowParms[16]);
                            if (rowParms.Length > 17) scontrino.SetParameterValue("P18", rowParms[17]);
                            if (rowParms.Length > 18) scontrino.SetParameterValue("P19", rowParms[18]);
                            if (rowParms.Length > 19) scontrino.SetParameterValue("P20", rowParms[19]);
                            if (rowParms.Length > 20) scontrino.SetParameterValue("P21", rowParms[20]);
                            if (rowParms.Length > 21) scontrino.SetParameterValue("P22", rowParms[21]);
                            if (rowParms.Length > 22) scontrino.SetParameterValue("P23", rowParms[22]);
                            if (rowParms.Length > 23) scontrino.SetParameterValue("P24", rowParms[23]);
                            if (rowParms.Length > 24) scontrino.SetParameterValue("P25", rowParms[24]);
                        }
                    }

                    // Visualizza report
                    

                    crptw.ReportSource = null;
                    // The report is attached to the viewer before the mode check, so with "ANT" or
                    // any mode other than "STM" it simply stays on screen. "STM" additionally
                    // prints it and closes the form.
                    crptw.ReportSource = scontrino;


                    // Stampa diretta se richiesta
                    if (modostampa == "ANT")
                    {
                        //NON FACCIO NIENTE
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Picks the first installed printer whose settings report
                            // IsDefaultPrinter. With no default printer, First throws, and the
                            // catch below shows the message. The report then prints one uncollated
                            // copy on A4 paper.
                            scontrino.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            scontrino.PrintOptions.PaperSize = PaperSize.PaperA4;
                            scontrino.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // Close runs whether printing succeeded or failed, because the print
                        // errors are caught above.
                        Close();
                    }


                }
            
            
            }
            catch (Exception ex)
            {
                // The log gets the method name, the exception message followed by the SQL in a,
                // and anno and gara, with "0" standing in for an empty value. The user sees only a
                // generic message.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, $"{ex.Message} {a}", anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
                return;
            }
        }

        /// <summary>
        /// Shows a blank version of the sheet: six empty rows, the fixed column labels 1..25 and
        /// the header logo, with the same display and print handling as StatinoFossaCompleto.
        /// </summary>
        private void StatinoFossa()
        {
            // No SQL is assigned to a here, so a logged error carries an empty statement after the
            // message.
            string a = "";
            IniFile iniFile = new IniFile("GestGareCMySQL.ini");
            string ip = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string user = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pass = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string connstr = $"server={ip};database=gestgaredb;uid={user};port={port};UseCompression=True;Pwd={pass};{((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "")}";
            try
            {
                // The connection is opened although no query follows, so if the connection fails,
                // the blank sheet is not shown either and the outer catch reports the failure.
                using (MySqlConnection stmpConn = new MySqlConnection(connstr))
                {
                    stmpConn.Open();

                    // The column layout matches StatinoFossaCompleto up to ID, but ID is untyped
                    // here, so the empty string is accepted.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Data");
                    dt.Columns.Add("Campo");
                    dt.Columns.Add("Batteria");
                    dt.Columns.Add("Squadra");
                    dt.Columns.Add("Serie");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Categoria");
                    dt.Columns.Add("S1");
                    dt.Columns.Add("S2");
                    dt.Columns.Add("S3");
                    dt.Columns.Add("S4");
                    dt.Columns.Add("S5");
                    dt.Columns.Add("S6");
                    dt.Columns.Add("S7");
                    dt.Columns.Add("S8");
                    dt.Columns.Add("S9");
                    dt.Columns.Add("S10");
                    dt.Columns.Add("S11");
                    dt.Columns.Add("S12");
                    dt.Columns.Add("S13");
                    dt.Columns.Add("S14");
                    dt.Columns.Add("S15");
                    dt.Columns.Add("S16");
                    dt.Columns.Add("S17");
                    dt.Columns.Add("S18");
                    dt.Columns.Add("S19");
                    dt.Columns.Add("S20");
                    dt.Columns.Add("S21");
                    dt.Columns.Add("S22");
                    dt.Columns.Add("S23");
                    dt.Columns.Add("S24");
                    dt.Columns.Add("S25");
                    dt.Columns.Add("Zeri");
                    dt.Columns.Add("Ok");
                    dt.Columns.Add("Giuria");
                    dt.Columns.Add("ID");
                    // Six rows with "" in every column give the report six empty lines to print.
                    for (int i = 0; i < 6; i++)
                    {
                        DataRow newRow = dt.NewRow();
                        foreach (DataColumn col in dt.Columns)
                        {
                            newRow[col] = "";
                        }
                        dt.Rows.Add(newRow);
                    }

                    //Creazione e popolamento report
                    StatinoBianco1RPT scontrino = new StatinoBianco1RPT();

                    // Popolamento dataset intestazione
                    DataTable dtInt = new DataTable();
                    // LogoI is the only column this header table carries; the other header fields
                    // are left out of the blank sheet.
                    dtInt.Columns.Add("LogoI", typeof(string));

                    // The main table and the header table are bound before the header row is added
                    // a few lines below.
                    scontrino.Database.Tables["DataTable1"].SetDataSource(dt);
                    scontrino.Subreports[0].SetDataSource(dtInt);

                    // The blank sheet always uses the fixed 1..25 sequence and never reads a
                    // schema.
                    scontrino.SetParameterValue("P1", "1");
                    scontrino.SetParameterValue("P2", "2");
                    scontrino.SetParameterValue("P3", "3");
                    scontrino.SetParameterValue("P4", "4");
                    scontrino.SetParameterValue("P5", "5");
                    scontrino.SetParameterValue("P6", "6");
                    scontrino.SetParameterValue("P7", "7");
                    scontrino.SetParameterValue("P8", "8");
                    scontrino.SetParameterValue("P9", "9");
                    scontrino.SetParameterValue("P10", "10");
                    scontrino.SetParameterValue("P11", "11");
                    scontrino.SetParameterValue("P12", "12");
                    scontrino.SetParameterValue("P13", "13");
                    scontrino.SetParameterValue("P14", "14");
                    scontrino.SetParameterValue("P15", "15");
                    scontrino.SetParameterValue("P16", "16");
                    scontrino.SetParameterValue("P17", "17");
                    scontrino.SetParameterValue("P18", "18");
                    scontrino.SetParameterValue("P19", "19");
                    scontrino.SetParameterValue("P20", "20");
                    scontrino.SetParameterValue("P21", "21");
                    scontrino.SetParameterValue("P22", "22");
                    scontrino.SetParameterValue("P23", "23");
                    scontrino.SetParameterValue("P24", "24");
                    scontrino.SetParameterValue("P25", "25");

                    scontrino.SetParameterValue("Logo", logo);
                    // Lingua passes the current field value unchanged, so the blank sheet uses the
                    // language chosen for the last complete report, or whatever value the field
                    // had before.
                    scontrino.SetParameterValue("Lingua", LinguaProgramma);

                    DataRow newRowInt = dtInt.NewRow();

                    // Same fixed ini path and blank-to-empty rule as the complete report.
                    string urlimma = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (urlimma == null || urlimma.Trim() == "")
                    {
                        newRowInt["LogoI"] = "";
                    }
                    else
                    {
                        newRowInt["LogoI"] = urlimma;
                    }

                    dtInt.Rows.Add(newRowInt);
                    

                   
                    crptw.ReportSource = null;
                    // The report is attached before the mode check, so with "ANT" or any mode
                    // other than "STM" it stays on screen.
                    crptw.ReportSource = scontrino;
                    

                    if (modostampa == "ANT")
                    {
                        //NON FACCIO NIENTE
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Uses the same default-printer lookup as StatinoFossaCompleto. A
                            // missing default printer is caught below and shown as a message.
                            scontrino.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            scontrino.PrintOptions.PaperSize = PaperSize.PaperA4;
                            scontrino.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // Closes the form after any print attempt, successful or not.
                        Close();
                    }


                }


            }
            catch (Exception ex)
            {
                // Logs the method name and message with anno and gara, using "0" for empty values,
                // then shows the generic error.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, $"{ex.Message} {a}", anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
                return;
            }
        }

    }
}
