/*
 * Builds and shows, or prints, two Crystal Reports timetables for one print job whose
 * pipe-delimited lines are stored in stamperiga under this.id. Both report methods read encrypted
 * MySQL settings from GestGareCMySQL.ini and open one connection. They turn each stored line into
 * a row of a positional DataTable and load the race header from programma and tabspecialita. They
 * then bind both tables to a report, set the Giorno and OraInizio parameters and, depending on
 * modostampa, either leave the report in the crptw viewer or send it to the default printer and
 * close the form. TimeTable also asks for FO scheme texts and, for international races, a report
 * language. Every query goes through queryParametri with positional @p0, @p1 parameters.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using System.Windows.Forms;

using MySql.Data.MySqlClient;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using System.Drawing.Printing;
using System.Reflection;
using System.Linq;

using CrystalDecisions.ReportSource;
using CrystalDecisions.Shared;
using System.Collections.Generic;

using Label = System.Windows.Forms.Label;


namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        #region TimeTable
        /// <summary>
        /// Builds the vertical timetable report from the stamperiga lines. Rows of type B carry
        /// series and squads, and rows of type C carry comment lines. For the FO specialty it first
        /// opens one dialog to collect scheme texts for every distinct B series. It can also ask
        /// for the report language before setting the Lingua parameter.
        /// </summary>
        private void TimeTable()
        {
            // Holds the last query assigned, so the catch block can log which step was reached
            // when an exception occurs.
            string vSQLCmd = "";
            IniFile iniFile = new IniFile("GestGareCMySQL.ini");
            // Each connection setting is stored encrypted in the Generale section of the ini file
            // and passed through AES_Decrypt before use.
            string IP = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string paswd = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");

            string lc_SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is appended when the decrypted SSLMode is "S" or empty, so a
            // missing setting also requires SSL. Any other value, such as "N", leaves SslMode out
            // of the string, and the driver default applies.
            string connectionstring = "server=" + IP + ";database=gestgaredb;uid=" + utente + ";" + "port=" + porta + ";" + "UseCompression=True" + ";" + "Pwd=" + paswd + ";" + ((lc_SSLMode == "S" || lc_SSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                // The using block disposes the connection on both normal exit and exception. Every
                // query in the method shares this one open connection.
                using (MySqlConnection con = new MySqlConnection(connectionstring))
                {
                    con.Open();

                    // Progressivo ordering fixes the order of the report rows and the order in
                    // which FO series and their scheme boxes appear in the dialog.
                    vSQLCmd = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";

                    DataTable lc_dt = queryParametri(vSQLCmd, con, this.id);

                    if (lc_dt != null && lc_dt.Rows.Count > 0)
                    {
                        // Column index 2 of stamperiga holds the pipe-delimited line, and its
                        // first two fields are anno and gara. These are needed before programma
                        // can be queried.
                        string lc_string = lc_dt.Rows[0][2].ToString().Trim();
                        string[] lc_string_array = lc_string.Split('|');
                        // With fewer than two fields, anno and gara keep whatever values the form
                        // already had.
                        if (lc_string_array.Length >= 2)
                        {
                            this.anno = lc_string_array[0];
                            this.gara = lc_string_array[1];
                        }
                    }

                    vSQLCmd = "select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable dt1 = queryParametri(vSQLCmd, con, this.anno, this.gara);

                    // The report rows are filled by column index, so this order is the contract.
                    // Indexes 0-16 take the pipe fields, 17-22 take Schema1-Schema6, 23 is Orario
                    // Commento and 24 is Commento, for 25 columns in all.
                    var results = new System.Data.DataTable();
                    results.Columns.Add("Anno");
                    results.Columns.Add("Gara");
                    results.Columns.Add("Campi");
                    results.Columns.Add("Tipo");
                    results.Columns.Add("Serie1");
                    results.Columns.Add("Orario");
                    results.Columns.Add("Squadra1");
                    results.Columns.Add("Serie2");
                    results.Columns.Add("Squadra2");
                    results.Columns.Add("Serie3");
                    results.Columns.Add("Squadra3");
                    results.Columns.Add("Serie4");
                    results.Columns.Add("Squadra4");
                    results.Columns.Add("Serie5");
                    results.Columns.Add("Squadra5");
                    results.Columns.Add("Serie6");
                    results.Columns.Add("Squadra6");                    
                    results.Columns.Add("Schema1");
                    results.Columns.Add("Schema2");
                    results.Columns.Add("Schema3");
                    results.Columns.Add("Schema4");
                    results.Columns.Add("Schema5");
                    results.Columns.Add("Schema6");
                    //Aggiungo due colonne per il testo del commento
                    results.Columns.Add("Orario Commento");
                    results.Columns.Add("Commento");
                    // Becomes true only when a language button is clicked, so the language dialog
                    // is not shown again for later rows.
                    bool sceltaLinguaFatta = false;

                    bool specialita_fo = false;

                    // The Columns.Contains check keeps a programma result without a Specialita
                    // column from throwing here. In that case specialita_fo stays false.
                    if (dt1 != null && dt1.Rows.Count > 0 && dt1.Columns.Contains("Specialita"))
                    {
                        if (dt1.Rows[0]["Specialita"] != DBNull.Value)
                        {
                            string specialita = dt1.Rows[0]["Specialita"].ToString().Trim();
                            if (specialita.Equals("FO", StringComparison.OrdinalIgnoreCase))
                            {
                                specialita_fo = true;
                            }
                        }
                    }
                    // -------------------- specialità --------------------

                    Dictionary<string, string[]> schemiFinestraA = new Dictionary<string, string[]>();

                    // For FO, schemiFinestraA maps each distinct B series string, trimmed, to
                    // exactly six scheme texts. The main loop later looks it up by the same
                    // trimmed key. If the specialty is not FO, the dictionary stays empty.
                    if (specialita_fo)
                    {
                        List<string> seriePresenti = new List<string>();
                        List<int> numeroSchemiPerSerie = new List<int>();

                        // All rows are scanned before any report row is built, so a single dialog
                        // can ask for the schemes of every series at once.
                        for (int r = 0; r < lc_dt.Rows.Count; r++)
                        {
                            string riga = lc_dt.Rows[r][2].ToString();
                            string[] pezzi = riga.Trim().Split('|');
                            // Lines with fewer than four fields have no type at index 3 and are
                            // ignored, matching the skip in the main loop.
                            if (pezzi.Length < 4) continue;

                            string tipo = pezzi[3];
                            if (tipo != "B") continue;

                            // Several B rows can share one series string. Only the first
                            // occurrence counts, so each series contributes its schemes once.
                            string serieCompleta = pezzi[2].Trim();

                            // evita doppioni della serie
                            if (seriePresenti.Contains(serieCompleta)) continue;

                            // conto numero schemi sulla serie
                            string serieSenzaTrattino = serieCompleta.TrimEnd('-');
                            // The scheme count is the number of dash-separated codes after
                            // trailing dashes are removed. For example, "001-003-004-" becomes
                            // "001-003-004", which gives 3 schemes.
                            string[] schemi;

                            // An empty series string after trimming gives zero schemes. The series
                            // is still recorded, so it still gets a dictionary entry of six empty
                            // strings.
                            if (serieSenzaTrattino == "")
                                schemi = new string[] { };
                            else
                                schemi = serieSenzaTrattino.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

                            int quantiSchemi = schemi.Length;

                            // salvo la serie e il numero di schemi trovati
                            seriePresenti.Add(serieCompleta);
                            // seriePresenti and numeroSchemiPerSerie stay index-aligned. Entry i
                            // of one belongs to entry i of the other, and the OK path depends on
                            // that pairing.
                            numeroSchemiPerSerie.Add(quantiSchemi);
                        }

                        // The total number of scheme text boxes is the sum over all series. For
                        // example, series with 2 and 3 schemes give 5 boxes.
                        int totaleSchemi = 0;
                        for (int i = 0; i < numeroSchemiPerSerie.Count; i++)
                        {
                            totaleSchemi += numeroSchemiPerSerie[i];
                        }

                        // Metti tutti gli schemi in una sola lista
                        string[] schemiTutti = new string[totaleSchemi];

                        // With no schemes at all, no dialog appears and the dictionary stays
                        // empty. Every B row then gets blank Schema columns through the fallback
                        // branch.
                        if (totaleSchemi > 0)
                        {
                            System.Windows.Forms.Form finestra = new System.Windows.Forms.Form();
                            finestra.Text = "Specialità FO";
                            finestra.Width = 500;
                            // The height grows 35 px per scheme on top of 120 px and is capped at
                            // 750. For example, 3 schemes give 225, while 20 schemes would give
                            // 820 and are capped to 750.
                            int altezzaFinestra = 120 + (totaleSchemi * 35);
                            if (altezzaFinestra > 750) altezzaFinestra = 750;
                            finestra.Height = altezzaFinestra;
                            finestra.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                            finestra.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                            finestra.MaximizeBox = false;
                            finestra.MinimizeBox = false;

                            System.Windows.Forms.Panel panel = new System.Windows.Forms.Panel();
                            panel.Left = 0;
                            panel.Top = 0;
                            panel.Width = 480;
                            // The panel leaves 80 px below it for the OK button. AutoScroll keeps
                            // boxes that fall past the capped height reachable by scrolling.
                            panel.Height = altezzaFinestra - 80;
                            panel.AutoScroll = true;
                            finestra.Controls.Add(panel);

                            System.Windows.Forms.TextBox[] caselle = new System.Windows.Forms.TextBox[totaleSchemi];

                            // Box i is labelled "Schema i+1" and sits 35 px below the previous
                            // one. The text box is 3 px higher than its label so the two line up.
                            for (int i = 0; i < totaleSchemi; i++)
                            {
                                System.Windows.Forms.Label etichetta = new System.Windows.Forms.Label();
                                etichetta.Text = "Schema " + (i + 1).ToString();
                                etichetta.Left = 20;
                                etichetta.Top = 20 + (i * 35);
                                etichetta.Width = 90;
                                panel.Controls.Add(etichetta);

                                caselle[i] = new System.Windows.Forms.TextBox();
                                caselle[i].Left = 110;
                                caselle[i].Top = 17 + (i * 35);
                                caselle[i].Width = 320;
                                panel.Controls.Add(caselle[i]);
                            }

                            System.Windows.Forms.Button okButton = new System.Windows.Forms.Button();
                            okButton.Text = "OK";
                            okButton.Left = 190;
                            okButton.Top = altezzaFinestra - 65;
                            okButton.Width = 100;
                            okButton.Height = 30;
                            finestra.Controls.Add(okButton);

                            // The handler copies every box into schemiTutti before closing. This
                            // is the only place schemiTutti gets its texts.
                            okButton.Click += (object sender, EventArgs e) =>
                            {
                                for (int i = 0; i < totaleSchemi; i++)
                                {
                                    schemiTutti[i] = caselle[i].Text;
                                }

                                finestra.DialogResult = System.Windows.Forms.DialogResult.OK;
                                finestra.Close();
                            };

                            // ShowDialog blocks until the window closes. Closing it from the title
                            // bar does not return OK, so the else branch runs.
                            System.Windows.Forms.DialogResult ris = finestra.ShowDialog();

                            if (ris == System.Windows.Forms.DialogResult.OK)
                            {
                                // posizione walks schemiTutti in the same series order used to
                                // count the boxes, so each series takes the boxes it contributed.
                                // For example, with counts 2 and 3, the first series gets boxes
                                // 0-1 and the second gets boxes 2-4.
                                int posizione = 0;

                                for (int i = 0; i < seriePresenti.Count; i++)
                                {
                                    string serie = seriePresenti[i];
                                    int quantiSchemi = numeroSchemiPerSerie[i];

                                    // Every series gets a six-slot array pre-filled with empty
                                    // strings. Schema columns 17-22 can then be read without a
                                    // length check, and unused slots print blank.
                                    string[] schemiDellaSerie = new string[6];

                                    for (int p = 0; p < 6; p++)
                                    {
                                        schemiDellaSerie[p] = "";
                                    }

                                    for (int p = 0; p < quantiSchemi; p++)
                                    {
                                        if (posizione < schemiTutti.Length)
                                        {
                                            // A series with more than six schemes still advances
                                            // posizione past all its boxes, but only the first six
                                            // texts are kept. This keeps the following series
                                            // aligned with their own boxes.
                                            if (p < 6)
                                            {
                                                schemiDellaSerie[p] = schemiTutti[posizione];
                                            }
                                            posizione = posizione + 1;
                                        }
                                    }

                                    schemiFinestraA[serie] = schemiDellaSerie;
                                }
                            }
                            else
                            {
                                // If the dialog is dismissed without OK, every series maps to six
                                // empty strings, so the report still builds with blank schemes.
                                for (int i = 0; i < seriePresenti.Count; i++)
                                {
                                    string[] schemiVuoti = new string[6];
                                    for (int p = 0; p < 6; p++)
                                    {
                                        schemiVuoti[p] = "";
                                    }
                                    schemiFinestraA[seriePresenti[i]] = schemiVuoti;
                                }
                            }
                            // Finestra le schemi 
                        }

                        // -------------------- fine FO --------------------
                    }

                    for (int i = 0; i < lc_dt.Rows.Count; i++)
                    {
                        // The comment is read from the sixth field of the untrimmed line. Lines
                        // with five or fewer fields get an empty comment.
                        string lc_txt = lc_dt.Rows[i][2].ToString();
                        string[] axLC_txt = lc_txt.Split('|');
                        string commento = "";

                        if (axLC_txt.Length > 5)
                        {
                            commento = axLC_txt[5];
                        }
                        string[] axTempo = lc_txt.Trim().Split('|');
                        // A line without a fourth field has no type and is skipped entirely, so no
                        // report row is added for it.
                        if (axTempo.Length < 4)
                        {
                            continue;
                        }

                        // anno and gara are overwritten with each row's values. The
                        // Tipo_Competizione query below and the catch-block log therefore use the
                        // current row's pair.
                        anno = axTempo[0];
                        gara = axTempo[1];
                        // A new row starts with every column DBNull. A line whose type is neither
                        // B nor C is still added below, with no values set.
                        DataRow lc_riga = results.NewRow();
                        DataTable dt3;

                        if (axTempo[3] == "B")
                        {
                            // The last field is left out because a line ending in '|' splits into
                            // an empty final field. Fields beyond index 16 are dropped.
                            for (int lc_cont = 0; lc_cont < axTempo.Length - 1; lc_cont++)
                            {
                                // PER PREVENIRE RIFIUTO. RIGA "S|S|001-003-004-|B|S|S|14|"
                                if (lc_cont < 17)
                                {
                                    lc_riga[lc_cont] = axTempo[lc_cont];
                                }
                            }

                            // The key is built the same way as in the FO scan, from the trimmed
                            // third field of the trimmed line, so the lookup finds the stored
                            // schemes.
                            string chiaveSerie = axTempo[2].Trim();

                            if (specialita_fo == true)
                            {           // caso Fossa      
                                if (schemiFinestraA.ContainsKey(chiaveSerie))
                                {
                                    string[] lc_single;
                                    lc_single = schemiFinestraA[chiaveSerie];

                                    // Both code paths that fill the dictionary store six-element
                                    // arrays, so indexes 0-5 always exist here.
                                    lc_riga[17] = lc_single[0];
                                    lc_riga[18] = lc_single[1];
                                    lc_riga[19] = lc_single[2];
                                    lc_riga[20] = lc_single[3];
                                    lc_riga[21] = lc_single[4];
                                    lc_riga[22] = lc_single[5];
                                }
                                else
                                {
                                    lc_riga[17] = "";
                                    lc_riga[18] = "";
                                    lc_riga[19] = "";
                                    lc_riga[20] = "";
                                    lc_riga[21] = "";
                                    lc_riga[22] = "";
                                }                              
                                lc_riga[23] = "";   // Orario Commento
                                lc_riga[24] = "";   // Campo Commento
                            }
                            else
                            {
                                lc_riga[17] = "";
                                lc_riga[18] = "";
                                lc_riga[19] = "";
                                lc_riga[20] = "";
                                lc_riga[21] = "";
                                lc_riga[22] = "";
                                lc_riga[23] = "";   // Orario Commento
                                lc_riga[24] = "";   // Campo Commento
                            }
                        }

                        // A C row carries only Campi and Tipo from the line. Its comment time from
                        // field 4 and its comment text go into the last two columns.
                        if (axTempo[3] == "C")
                        {
                            lc_riga[2] = axTempo[2];
                            lc_riga[3] = axTempo[3];

                            // This blanks Serie1 through Schema6, indexes 4-22, so a comment row
                            // prints no series, squad or scheme values.
                            for (int lc_cont = 4; lc_cont <= 22; lc_cont++)
                            {
                                lc_riga[lc_cont] = "";
                            }
                            if (axTempo.Length > 4)
                            {
                                lc_riga[23] = axTempo[4];
                            }
                            else
                            {
                                lc_riga[23] = "";
                            }
                            lc_riga[24] = commento;
                        }

                        // This query runs on every row, with the anno and gara just taken from
                        // that row.
                        vSQLCmd = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                        dt3 = queryParametri(vSQLCmd, con, this.anno, this.gara);

                        //implemento la lingua del report
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            // No programma row or a null Tipo_Competizione keeps Italian.
                            if (dt3.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dt3.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    // Only a trimmed value of exactly "I" opens the language
                                    // dialog. Any other value keeps Italian.
                                    if( dt3.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I" )
                                    {
                                        // SE TIPO INTERNAZIONALE E SE PRIMA RECORD PROGRAMMA
                                        System.Windows.Forms.Form finestra = new System.Windows.Forms.Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        System.Windows.Forms.Label lblMessaggio = new System.Windows.Forms.Label();
                                        lblMessaggio.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        lblMessaggio.Font = new System.Drawing.Font(lblMessaggio.Font, System.Drawing.FontStyle.Bold);
                                        lblMessaggio.Left = 20;
                                        lblMessaggio.Top = 20;
                                        lblMessaggio.Width = 390;
                                        lblMessaggio.Height = 50;
                                        finestra.Controls.Add(lblMessaggio);

                                        System.Windows.Forms.Button btnItaliano = new System.Windows.Forms.Button();
                                        btnItaliano.Text = "Italiano";
                                        btnItaliano.Font = new System.Drawing.Font(btnItaliano.Font, System.Drawing.FontStyle.Bold);
                                        btnItaliano.Left = 80;
                                        btnItaliano.Top = 90;
                                        btnItaliano.Width = 120;
                                        btnItaliano.Height = 30;
                                        finestra.Controls.Add(btnItaliano);

                                        System.Windows.Forms.Button btnInglese = new System.Windows.Forms.Button();
                                        btnInglese.Text = "Inglese";
                                        btnInglese.Font = new System.Drawing.Font(btnInglese.Font, System.Drawing.FontStyle.Bold);
                                        btnInglese.Left = 230;
                                        btnInglese.Top = 90;
                                        btnInglese.Width = 120;
                                        btnInglese.Height = 30;
                                        finestra.Controls.Add(btnInglese);

                                        btnItaliano.Click += (object sender, EventArgs e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        btnInglese.Click += (object sender, EventArgs e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // ShowDialog blocks until a button handler or the title
                                        // bar closes the window. Only the two handlers change
                                        // LinguaProgramma.
                                        finestra.ShowDialog();
                                        // FINE CAMBIO SE TIPO INTERNAZIONALE E SE PRIMA RECORD PROGRAMMA
                                    }else{
                                        LinguaProgramma = "it";      
                                    }
                                }
                            }
                        }
                        // Rows are added in stamperiga order, including rows whose type matched
                        // neither branch.
                        results.Rows.Add(lc_riga);
                    }

                    vSQLCmd = "select Descrizione from tabspecialita where Codice = @p0";
                    // The specialty description comes from the code in the first programma row. It
                    // is read even when the specialty is not FO.
                    DataTable dt2 = queryParametri(vSQLCmd, con, dt1.Rows[0]["Specialita"].ToString().Trim());


                    System.Data.DataTable results_stampa = new System.Data.DataTable();
                    results_stampa.Columns.Add("DescrizioneGara");
                    results_stampa.Columns.Add("Specialita");
                    results_stampa.Columns.Add("NumeroPiattelli");
                    results_stampa.Columns.Add("Societa");
                    results_stampa.Columns.Add("Inizio");
                    results_stampa.Columns.Add("Fine");
                    // LogoI is an explicit string column holding the logo path, or an empty
                    // string, for the subreport.
                    results_stampa.Columns.Add("LogoI", typeof(string));

                    DataRow lc_riga_stampa = results_stampa.NewRow();

                    lc_riga_stampa["DescrizioneGara"] = dt1.Rows[0]["Denominazione1"];
                    lc_riga_stampa["Specialita"] = dt2.Rows[0]["Descrizione"];
                    lc_riga_stampa["NumeroPiattelli"] = dt1.Rows[0]["Piattelli_Ind"];

                    string data_inizio = dt1.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime dataOutput;
                    // Dates are written with the full month name using the current culture. Text
                    // that cannot be parsed is shown as an empty string.
                    if (DateTime.TryParse(data_inizio, out dataOutput))
                    {
                        lc_riga_stampa["Inizio"] = dataOutput.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        lc_riga_stampa["Inizio"] = "";
                    }

                    string data_fine = dt1.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime dataOutput1;
                    if (DateTime.TryParse(data_fine, out dataOutput1))
                    {
                        lc_riga_stampa["Fine"] = dataOutput1.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        lc_riga_stampa["Fine"] = "";
                    }

                    lc_riga_stampa["Societa"] = dt1.Rows[0]["Nome_Societa"];

                    // PERCORSO FISSO LEGGENDO DAL INI COMUNE
                    string percorsoLogo = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    // The logo path is read from the gestgarecstampe.ini file named in the call
                    // above. A null or blank value is stored as an empty string, so the column
                    // never holds null.
                    if (percorsoLogo == null || percorsoLogo.Trim() == "")
                    {
                        lc_riga_stampa["LogoI"] = "";
                    }
                    else
                    {
                        lc_riga_stampa["LogoI"] = percorsoLogo;
                    }

                    results_stampa.Rows.Add(lc_riga_stampa);

                    // The main report table DataTable1 receives the timetable rows, and the first
                    // subreport receives the one-row header.
                    TimeTable2MED_RPT MyReport = new TimeTable2MED_RPT();
                    MyReport.Database.Tables["DataTable1"].SetDataSource(results);
                    MyReport.Subreports[0].SetDataSource(results_stampa);

                    // --------------------------------------------------------------------------------------------
                    //Logica stampa di un giorno univoco
                    int nGiorniGara = (DateTime.Parse(this.giorno_odt).Date - DateTime.Parse(dt1.Rows[0]["Data_Inizio"].ToString().Trim()).Date).Days + 1;
                    // Giorno is the 1-based race day, counted from Data_Inizio to giorno_odt using
                    // dates only. For example, a start on the 10th and giorno_odt on the 12th give
                    // 12-10+1 = 3, and the first day gives 1.
                    MyReport.SetParameterValue("Giorno", nGiorniGara);
                    // --------------------------------------------------------------------------------------------

                    // --------------------------------------------------------------------------------------------
                    //Prendo eventualmnete l'ora di Inizio
                    string lc_IdGara = dt1.Rows[0]["Id"].ToString().Trim();
                    vSQLCmd = "SELECT Ora_Inizio FROM gestgaredb.ordinetiro WHERE IdGara = @p0 and Giorno = @p1";
                    // The start time comes from ordinetiro for this race id and race day. If there
                    // is no row, OraInizio is an empty string.
                    DataTable dtInizi = queryParametri(vSQLCmd, con, lc_IdGara, nGiorniGara);
                    string ora_inizio_backup = "";
                    if( dtInizi.Rows.Count > 0 )
                    {
                        ora_inizio_backup = dtInizi.Rows[0]["Ora_Inizio"].ToString().Trim();
                    }
                    MyReport.SetParameterValue("OraInizio", ora_inizio_backup);
                    // --------------------------------------------------------------------------------------------

                    MyReport.SetParameterValue("Lingua", LinguaProgramma);

                    // The viewer's source is cleared before the new report is assigned, so a
                    // previous report is replaced.
                    crptw.ReportSource = null;
                    crptw.ReportSource = MyReport;

                    // ANT only previews in the viewer. STM also prints and closes the form. Any
                    // other value leaves the report in the viewer.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // This picks the installed printer reported as default. If none is
                            // default, First throws, and the inner catch shows the error.
                            // PrintToPrinter is called with one copy, no collation and page range
                            // 0 to 0.
                            MyReport.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            MyReport.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            MyReport.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception err)
                        {
                            MessageBox.Show("Errore durante la stampa: " + err.Message);
                        }
                        // The form closes after STM whether or not printing succeeded.
                        Close();
                    }
                }
            }
            catch (Exception err)
            {
                // The log gets the method name, the error text plus the last query assigned, and
                // anno and gara. Either of those is replaced by "0" when empty.
                scrivilog(MethodInfo.GetCurrentMethod().Name, err.Message + " " + vSQLCmd, (this.anno == "" ? "0" : this.anno), (this.gara == "" ? "0" : this.gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        #endregion

        /// <summary>
        /// Builds the horizontal timetable, which has room for twelve series and squad pairs per
        /// row. Every line is copied positionally with no type handling, scheme dialog or language
        /// choice. It shares the connection setup, header table, Giorno and OraInizio logic, and
        /// print modes with TimeTable.
        /// </summary>
        private void TimeTableOrizzontale()
        {
            string vSQLCmd = "";
            IniFile iniFile = new IniFile("GestGareCMySQL.ini");
            // The same encrypted Generale settings as TimeTable are decrypted into the connection
            // string.
            string IP = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string paswd = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");

            string lc_SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // This follows the same rule as TimeTable: SSLMode "S" or empty adds SslMode=Required.
            string connectionstring = "server=" + IP + ";database=gestgaredb;uid=" + utente + ";" + "port=" + porta + ";" + "UseCompression=True" + ";" + "Pwd=" + paswd + ";" + ((lc_SSLMode == "S" || lc_SSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionstring))
                {
                    con.Open();

                    vSQLCmd = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";

                    // Unlike TimeTable, anno and gara are not read before this loop. They come
                    // from the lines themselves.
                    DataTable lc_dt = queryParametri(vSQLCmd, con, this.id);
                    // There is no Tipo column here. Indexes 0-27 take Anno, Gara, Campi and then
                    // alternating Serie/Orario-Squadra fields, and 28-39 are Schema1-Schema12, for
                    // 40 columns in all.
                    var results = new System.Data.DataTable();
                    results.Columns.Add("Anno");
                    results.Columns.Add("Gara");
                    results.Columns.Add("Campi");
                    results.Columns.Add("Serie1");
                    results.Columns.Add("Orario");
                    results.Columns.Add("Squadra1");
                    results.Columns.Add("Serie2");
                    results.Columns.Add("Squadra2");
                    results.Columns.Add("Serie3");
                    results.Columns.Add("Squadra3");
                    results.Columns.Add("Serie4");
                    results.Columns.Add("Squadra4");
                    results.Columns.Add("Serie5");
                    results.Columns.Add("Squadra5");
                    results.Columns.Add("Serie6");
                    results.Columns.Add("Squadra6");
                    results.Columns.Add("Serie7");
                    results.Columns.Add("Squadra7");
                    results.Columns.Add("Serie8");
                    results.Columns.Add("Squadra8");
                    results.Columns.Add("Serie9");
                    results.Columns.Add("Squadra9");
                    results.Columns.Add("Serie10");
                    results.Columns.Add("Squadra10");
                    results.Columns.Add("Serie11");
                    results.Columns.Add("Squadra11");
                    results.Columns.Add("Serie12");
                    results.Columns.Add("Squadra12");
                    results.Columns.Add("Schema1");
                    results.Columns.Add("Schema2");
                    results.Columns.Add("Schema3");
                    results.Columns.Add("Schema4");
                    results.Columns.Add("Schema5");
                    results.Columns.Add("Schema6");
                    results.Columns.Add("Schema7");
                    results.Columns.Add("Schema8");
                    results.Columns.Add("Schema9");
                    results.Columns.Add("Schema10");
                    results.Columns.Add("Schema11");
                    results.Columns.Add("Schema12");

                    for (int i = 0; i < lc_dt.Rows.Count; i++)
                    {
                        // Each line is trimmed and split on '|'. Its fields map straight onto the
                        // columns in order.
                        string[] axTempo = lc_dt.Rows[i][2].ToString().Trim().Split('|');
                        // Each line overwrites anno and gara, so after the loop they hold the last
                        // line's values. The programma query below relies on that.
                        anno = axTempo[0];
                        gara = axTempo[1];
                        DataRow lc_riga = results.NewRow();
                        // The last field is left out because a trailing '|' produces an empty
                        // final field.
                        for (int lc_cont = 0; lc_cont < axTempo.Length - 1; lc_cont++)
                        {
                            lc_riga[lc_cont] = axTempo[lc_cont];
                        }
                        // Schema1 through Schema12 are always set to "0" here. No scheme texts are
                        // collected for this layout.
                        lc_riga[28] = "0";
                        lc_riga[29] = "0";
                        lc_riga[30] = "0";
                        lc_riga[31] = "0";
                        lc_riga[32] = "0";
                        lc_riga[33] = "0";
                        lc_riga[34] = "0";
                        lc_riga[35] = "0";
                        lc_riga[36] = "0";
                        lc_riga[37] = "0";
                        lc_riga[38] = "0";
                        lc_riga[39] = "0";
                        results.Rows.Add(lc_riga);
                    }

                    // This query runs after the loop because anno and gara are only known once the
                    // lines have been read.
                    vSQLCmd = "select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable dt1 = queryParametri(vSQLCmd, con, this.anno, this.gara);
                    vSQLCmd = "select Descrizione from tabspecialita where Codice = @p0";
                    // The specialty description is looked up from the code in the first programma
                    // row.
                    DataTable dt2 = queryParametri(vSQLCmd, con, dt1.Rows[0]["Specialita"].ToString().Trim());

                    var results_stampa = new System.Data.DataTable();
                    results_stampa.Columns.Add("DescrizioneGara");
                    results_stampa.Columns.Add("Specialita");
                    results_stampa.Columns.Add("NumeroPiattelli");
                    results_stampa.Columns.Add("Societa");
                    results_stampa.Columns.Add("Inizio");
                    results_stampa.Columns.Add("Fine");

                    DataRow lc_riga_stampa = results_stampa.NewRow();

                    lc_riga_stampa["DescrizioneGara"] = dt1.Rows[0]["Denominazione1"];
                    lc_riga_stampa["Specialita"] = dt2.Rows[0]["Descrizione"];
                    lc_riga_stampa["NumeroPiattelli"] = dt1.Rows[0]["Piattelli_Ind"];

                     string data_inizio = dt1.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime dataOutput;
                    if (DateTime.TryParse(data_inizio, out dataOutput))
                    {
                        // The full month name is formatted with the current culture. An unparsable
                        // start date becomes an empty string.
                        lc_riga_stampa["Inizio"] = dataOutput.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        lc_riga_stampa["Inizio"] = "";
                    }

                     string data_fine = dt1.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime dataOutput1;
                    if (DateTime.TryParse(data_fine, out dataOutput1))
                    {
                        // The end date follows the same rule: formatted when parsable, empty
                        // otherwise.
                        lc_riga_stampa["Fine"] = dataOutput1.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        lc_riga_stampa["Fine"] = "";
                    }

                    lc_riga_stampa["Societa"] = dt1.Rows[0]["Nome_Societa"];

                    // The header table here has no LogoI column, unlike the vertical layout.
                    results_stampa.Rows.Add(lc_riga_stampa);

                    TimeTable2OrizzontaleRPT
                         OrizzontaleMyReport = new TimeTable2OrizzontaleRPT();
                    // The same binding pattern as TimeTable applies: rows go to DataTable1 and the
                    // header goes to the first subreport.
                    OrizzontaleMyReport.Database.Tables["DataTable1"].SetDataSource(results);
                    OrizzontaleMyReport.Subreports[0].SetDataSource(results_stampa);

                    // --------------------------------------------------------------------------------------------
                    //Logica stampa di un giorno univoco
                    Int32 nGiorniGara = (DateTime.Parse(this.giorno_odt).Date - DateTime.Parse(dt1.Rows[0]["Data_Inizio"].ToString().Trim()).Date).Days + 1;
                    // The same 1-based day count applies, for example 1 on the Data_Inizio date
                    // itself. This report gets no Lingua parameter.
                    OrizzontaleMyReport.SetParameterValue("Giorno", nGiorniGara);
                    // --------------------------------------------------------------------------------------------

                    // --------------------------------------------------------------------------------------------
                    //Prendo eventualmnete l'ora di Inizio
                    string lc_IdGara = dt1.Rows[0]["Id"].ToString().Trim();
                    vSQLCmd = "SELECT Ora_Inizio FROM gestgaredb.ordinetiro WHERE IdGara = @p0 and Giorno = @p1";
                    // The start time is looked up for this race id and day. If none is found, an
                    // empty string is passed.
                    DataTable dtInizi = queryParametri(vSQLCmd, con, lc_IdGara, nGiorniGara);
                    string ora_inizio_backup = "";
                    if( dtInizi.Rows.Count > 0 )
                    {
                        ora_inizio_backup = dtInizi.Rows[0]["Ora_Inizio"].ToString().Trim();
                    }
                    OrizzontaleMyReport.SetParameterValue("OraInizio", ora_inizio_backup);
                    // --------------------------------------------------------------------------------------------

                    crptw.ReportSource = null;
                    // The viewer source is cleared first, then given the horizontal report.
                    crptw.ReportSource = OrizzontaleMyReport;

                    // ANT previews only, while STM prints to the default printer on A4 and then
                    // closes the form.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // If no installed printer is the default, First throws, and the inner
                            // catch reports it.
                            OrizzontaleMyReport.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            OrizzontaleMyReport.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            OrizzontaleMyReport.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception err)
                        {
                            MessageBox.Show("Errore durante la stampa: " + err.Message);
                        }
                        // The form closes whether or not the print succeeded.
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // As in TimeTable, the log records the method name, the error plus the last query,
                // and anno and gara, with "0" standing in for an empty value.
                scrivilog(MethodInfo.GetCurrentMethod().Name, err.Message + " " + vSQLCmd, (this.anno == "" ? "0" : this.anno), (this.gara == "" ? "0" : this.gara));
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        // esegue una select con i valori passati come parametri @p0, @p1, ...
        private DataTable queryParametri(string vSQLCmd, MySqlConnection con, params object[] valori)
        {
            // The result is a new table on every call. A query that matches nothing returns an
            // empty table with a Rows.Count of 0, not null.
            DataTable dt = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(vSQLCmd, con))
            {
                for (int i = 0; i < valori.Length; i++)
                {
                    // Values bind by position, so the first argument is @p0, the second @p1 and so
                    // on. A null value is sent as DBNull so it reaches MySQL as SQL NULL.
                    cmd.Parameters.AddWithValue("@p" + i, valori[i] ?? DBNull.Value);
                }
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    // Fill loads every row the query returns, using the caller's connection.
                    da.Fill(dt);
                }
            }
            return dt;
        }

    }
}
