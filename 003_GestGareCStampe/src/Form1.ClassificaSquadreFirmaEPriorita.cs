using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using CrystalDecisions.Shared;


namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs one query with the given parameters on an already open connection and returns every
        /// row in a new DataTable. The connection stays open so that one connection can serve
        /// several queries in a row.
        /// </summary>
#if DOPPIONE // stesso metodo compilato in Form1.FinalResultsERiepilogoTiratori.cs
        private DataTable queryParametrizzata(string sql, MySqlConnection con, params MySqlParameter[] parametri)
        {
            DataTable dt = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                // Values are passed as parameters rather than joined into the SQL text, so quotes
                // in year or competition codes cannot change the statement.
                cmd.Parameters.AddRange(parametri);
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            return dt;
        }
#endif

        /// <summary>
        /// Builds the team ranking report from the pipe-separated rows stored in stamperiga for the
        /// current id, then shows, prints or exports it according to modostampa.
        /// </summary>
        private void ClassificaSquadreFirma()
        {
            string sql = "";

            IniFile ini;
            ini = new IniFile("GestGareCMySQL.ini");

            var server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            var user = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            var psw = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            var porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string s = "";

            string MySSLMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string checkSSL = "";
            // SSL is required when the setting is "S" or empty; any other value leaves SslMode out
            // of the connection string.
            if (MySSLMode == "S" || MySSLMode == "") checkSSL = "SslMode=Required;";
            var strCon = "server=" + server + ";database=gestgaredb;uid=" + user + ";port=" + porta + ";UseCompression=True;" + "Pwd=" + psw + ";" + checkSSL;

            try
            {
                using (MySqlConnection con = new MySqlConnection(strCon))
                {
                    con.Open();

                    // Rows are read in Progressivo order, and that order becomes the order of the
                    // rows in the report.
                    sql = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";

                    DataTable dt = queryParametrizzata(sql, con, new MySqlParameter("@id", id));

                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("Anno");
                    dt2.Columns.Add("Gara");
                    dt2.Columns.Add("CategoriaSquadra");
                    dt2.Columns.Add("Squadra");
                    dt2.Columns.Add("Posizione", typeof(int));
                    dt2.Columns.Add("Tiratore");
                    dt2.Columns.Add("Pettorale");
                    dt2.Columns.Add("Cat.Qua");
                    // Creates Serie1 to Serie8 at column indexes 8 to 15. This puts
                    // TotaleQualifica at index 16 and Shoot-Off at index 17, which the index-based
                    // copies below depend on.
                    for (int i = 1; i < 9; i++)
                    {
                        dt2.Columns.Add("Serie" + (i.ToString().Trim()), typeof(int));
                    }
                    dt2.Columns.Add("TotaleQualifica", typeof(int));
                    dt2.Columns.Add("Shoot-Off");

                    s = "";
                    bool sceltaLinguaFatta = false;
                    DataTable dtprogramma = new DataTable();
                    // Each stamperiga row carries a whole report line in its third column, with
                    // fields separated by '|'.
                    for (int l = 0; l < dt.Rows.Count; l++) // dalla riga 0 alla riga Count
                    {
                        string[] items = dt.Rows[l][2].ToString().Trim().Split('|');

                        // The year and competition are taken again from every row. After the loop
                        // they keep the values of the last row, and those values are used for the
                        // export file name and for the error log.
                        anno = items[0];
                        gara = items[1];

                        sql = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        DataTable dtscelta = queryParametrizzata(sql, con, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        // The language is asked for at most once per report. The question is
                        // skipped when LinguaProgramma is already something other than "it" or
                        // when a button has been pressed. Closing the window without pressing a
                        // button leaves both values unchanged.
                        if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                        {
                            if (dtscelta.Rows.Count == 0)
                            {
                                // No programma row for this year and competition means the Italian
                                // report is kept.
                                LinguaProgramma = "it";   // se non ho elementi con quell'id lo considero come competizione locale
                            }
                            else
                            {
                                if (dtscelta.Rows[0]["Tipo_Competizione"] == System.DBNull.Value)
                                {
                                    LinguaProgramma = "it"; // se è vuoto lo considero come competizione locale 
                                }
                                else if (dtscelta.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    // A dialog is built in code and shown modally. The two button
                                    // handlers set LinguaProgramma and sceltaLinguaFatta before
                                    // ShowDialog returns.
                                    Form finestra = new Form();
                                    finestra.Text = "Scelta della Lingua del report";
                                    finestra.Width = 450;
                                    finestra.Height = 180;
                                    finestra.StartPosition = FormStartPosition.CenterScreen;
                                    finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                    finestra.MaximizeBox = false;
                                    finestra.MinimizeBox = false;

                                    var label1 = new Label();
                                    label1.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                    label1.Font = new Font(label1.Font, FontStyle.Bold); // Prendi il font corrente e lo rende grassetto
                                    label1.Left = 20;
                                    label1.Top = 20;
                                    label1.Width = 390; // larghezza del label
                                    label1.Height = 50; // altezza del label
                                    finestra.Controls.Add(label1);

                                    var buttonit = new Button();
                                    buttonit.Text = "Italiano";
                                    buttonit.Font = new Font(buttonit.Font, FontStyle.Bold); // Prende il font corrente e lo rende grassetto
                                    buttonit.Left = 80;   // Sposta a destra il bottone 
                                    buttonit.Top = 90;     // Sposta verso il basso il bottone
                                    buttonit.Width = 120;  // Larghezza del bottone 
                                    buttonit.Height = 30;  // Altezza del bottone 
                                    finestra.Controls.Add(buttonit);                                   

                                    var buttonen = new Button();
                                    buttonen.Text = "Inglese";
                                    buttonen.Font = new Font(buttonen.Font, FontStyle.Bold); // Prende il font corrente e lo rende grassetto
                                    buttonen.Left = 230;   // Sposta a destra il bottone 
                                    buttonen.Top = 90;     // Sposta verso il basso il bottone
                                    buttonen.Width = 120;  // Larghezza del bottone 
                                    buttonen.Height = 30;  // Altezza del bottone 
                                    finestra.Controls.Add(buttonen);
                                    
                                    buttonit.Click += (sender, e) => {
                                        LinguaProgramma = "it";
                                        sceltaLinguaFatta = true;
                                        finestra.Close();
                                    };
                                    buttonen.Click += (sender, e) => {
                                        LinguaProgramma = "en";
                                        sceltaLinguaFatta = true;
                                        finestra.Close();
                                    };
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it"; // se non è vuoto e non c'è scritto 'I' lo considero come competizione locale
                                }
                            }
                        }

                        // Competition data is loaded only from the first row's year and
                        // competition, and is reused for every row and for the header. Every line
                        // is therefore treated as belonging to that one competition. With no rows
                        // at all, dtprogramma stays empty and reading Rows[0] below throws, which
                        // goes to the outer catch.
                        if (l == 0)
                        {
                            // SerieMax is the number of series in the competition. For example,
                            // Piattelli_Ind 125 and PiattelliSerie 25 give 5.
                            sql = "select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = @anno and Gara = @gara";
                            dtprogramma = queryParametrizzata(sql, con, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        }
                        

                        DataRow riga = dt2.NewRow();

                        s = "primo for " + l;
                        // Fields 0 to 7 go straight into Anno through Cat.Qua. Posizione is an int
                        // column, so a non-numeric value there throws.
                        for (int i = 0; i <= 7; i++)
                        {
                            riga[i] = ValoreCampo(riga, i, items[i]);
                        }
                        s = "fine primo for";
                        riga[1] = gara;

                        // t is the number of series values in this line. They follow the eight
                        // fixed fields at items[8] and onward.
                        int t = Convert.ToInt32(dtprogramma.Rows[0]["SerieMax"].ToString().Trim());
                        int j = 8;
                        for (int i = 0; i < t; i++)
                        {
                            riga[j] = ValoreCampo(riga, j, items[8 + i]);
                            j++;
                        }

                        // The fields after the series go to TotaleQualifica (16) and Shoot-Off
                        // (17). The check stops the copy after index 17. For example, with t = 5,
                        // items[13] becomes TotaleQualifica and items[14] becomes Shoot-Off.
                        int k = 16;
                        for (int i = (8 + t); i < items.Length; i++)
                        {
                            riga[k] = ValoreCampo(riga, k, items[i]);
                            k++;
                            if (k > 17)
                            {
                                break;
                            }
                        }


                        dt2.Rows.Add(riga);
                    }               

                    sql = "select Descrizione from tabspecialita where Codice = @codice";

                    // Only the first matching specialty description is used. Rows[0] assumes the
                    // code exists in tabspecialita.
                    DataTable dt4 = queryParametrizzata(sql, con, new MySqlParameter("@codice", dtprogramma.Rows[0]["Specialita"].ToString().Trim()));

                    ClassificaSquadreOris_FIRMA_RPT squadreOrisFirma = new ClassificaSquadreOris_FIRMA_RPT();

                    // "DataTable1" and Subreports[0] must match the tables the report file was
                    // designed with.
                    squadreOrisFirma.Database.Tables["DataTable1"].SetDataSource(dt2);

                    DataTable dt3 = new DataTable();
                    dt3.Columns.Add("DescrizioneGara");
                    dt3.Columns.Add("Specialita");
                    dt3.Columns.Add("NumeroPiattelli");
                    dt3.Columns.Add("Societa");
                    dt3.Columns.Add("Inizio");
                    dt3.Columns.Add("Fine");
                    dt3.Columns.Add("LogoI", typeof(string));

                    DataRow riga2 = dt3.NewRow();
                    riga2["DescrizioneGara"] = dtprogramma.Rows[0]["Denominazione1"];
                    riga2["Specialita"] = dt4.Rows[0]["Descrizione"];
                    riga2["NumeroPiattelli"] = dtprogramma.Rows[0]["Piattelli_Ind"];

                    // The date is parsed and printed with the current culture, so the month name
                    // follows the Windows locale. A date that cannot be parsed is shown empty.
                    string dateStr = dtprogramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime inizioDate;

                    if (DateTime.TryParse(dateStr, out inizioDate))
                        riga2["Inizio"] = inizioDate.ToString("dd MMMM yyyy");  // esempio: "10 ottobre 2025"
                    else
                        riga2["Inizio"] = "";

                    dateStr = dtprogramma.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime FineDate;

                    if (DateTime.TryParse(dateStr, out FineDate))
                        riga2["Fine"] = FineDate.ToString("dd MMMM yyyy");  // esempio: "10 ottobre 2025"
                    else
                        riga2["Fine"] = "";


                    riga2["Societa"] = dtprogramma.Rows[0]["Nome_Societa"];

                    // The header logo path comes from a fixed ini path. A missing or blank value
                    // is stored as an empty string instead of null.
                    string risposta = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (risposta == null || risposta.Trim() == "")
                    {
                        riga2["LogoI"] = "";
                    }
                    else
                    {
                        riga2["LogoI"] = risposta;
                    }

                    dt3.Rows.Add(riga2);
                    squadreOrisFirma.Subreports[0].SetDataSource(dt3);
                    // The "Lingua" parameter receives "it" or "en" as decided above, and the
                    // report picks its labels from it.
                    squadreOrisFirma.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = squadreOrisFirma;

                    if (modostampa == "ANT") // stampa a schermo ********************************************************************
                    {
                        // Nessuna azione necessaria, il report viene mostrato a schermo
                    }
                    else if (modostampa == "STM") // stampa su stampante ********************************************************************
                    {
                        // Imposta la stampante predefinita
                        try
                        {
                            // Looks for the Windows default printer among the installed printers.
                            // If there is none, First throws and the catch below shows the error.
                            squadreOrisFirma.PrintOptions.PrinterName =
                                System.Drawing.Printing.PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            squadreOrisFirma.PrintOptions.PaperSize = PaperSize.PaperA4; // Imposta formato A4
                            // One copy, not collated. Start and end page 0 print every page.
                            squadreOrisFirma.PrintToPrinter(1, false, 0, 0); // Stampa senza dialogo
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // After printing, or after a printing error, the form closes without
                        // showing the report.
                        this.Close();
                    }
                    else if (modostampa == "EXC") // esportazione su Excel ********************************************************************
                    {
                        string nomefunzione = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        // The proposed file name is built from the method name, year and
                        // competition, for example ClassificaSquadreFirma_<anno>_<gara>.xls.
                        string nomefile = nomefunzione + "_" + anno + "_" + gara + ".xls";
                        using (var savedialog = new SaveFileDialog())
                        {
                            savedialog.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            savedialog.FileName = nomefile;

                            if (savedialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    squadreOrisFirma.ExportToDisk(ExportFormatType.Excel, savedialog.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // Any failure, including missing rows or non-numeric fields, is logged with the
                // last SQL text. An empty year or competition is logged as "0".
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.Message + " " + sql, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                System.Windows.Forms.MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Same as ClassificaSquadreFirma, except that it uses the ClassificaSquadreOrisRPT report
        /// and the number of series can be raised to the number of programma_campi rows for the
        /// competition.
        /// </summary>
        private void ClassificaSquadrePriorita()
        {
            string sql = "";

            IniFile ini;
            ini = new IniFile("GestGareCMySQL.ini");

            var server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            var user = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            var psw = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            var porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string s = "";

            string MySSLMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string checkSSL = "";
            // SSL is required when the setting is "S" or empty.
            if (MySSLMode == "S" || MySSLMode == "") checkSSL = "SslMode=Required;";
            var strCon = "server=" + server + ";database=gestgaredb;uid=" + user + ";port=" + porta + ";UseCompression=True;" + "Pwd=" + psw + ";" + checkSSL;

            try
            {
                using (MySqlConnection con = new MySqlConnection(strCon))
                {
                    con.Open();

                    sql = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";

                    DataTable dt = queryParametrizzata(sql, con, new MySqlParameter("@id", id));

                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("Anno");
                    dt2.Columns.Add("Gara");
                    dt2.Columns.Add("CategoriaSquadra");
                    dt2.Columns.Add("Squadra");
                    dt2.Columns.Add("Posizione", typeof(int));
                    dt2.Columns.Add("Tiratore");
                    dt2.Columns.Add("Pettorale");
                    dt2.Columns.Add("Cat.Qua");
                    for (int i = 1; i < 9; i++)
                    {
                        dt2.Columns.Add("Serie" + (i.ToString().Trim()), typeof(int));
                    }
                    dt2.Columns.Add("TotaleQualifica", typeof(int));
                    dt2.Columns.Add("Shoot-Off");

                    s = "";
                    bool sceltaLinguaFatta = false;
                    DataTable dtprogramma = new DataTable();
                    for (int l = 0; l < dt.Rows.Count; l++) // dalla riga 0 alla riga Count
                    {
                        // Each row holds a whole report line in its third column, with fields
                        // separated by '|'.
                        string[] items = dt.Rows[l][2].ToString().Trim().Split('|');

                        anno = items[0];
                        gara = items[1];

                        sql = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        DataTable dtscelta = queryParametrizzata(sql, con, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        // The language is asked for at most once per report, and only while it is
                        // still "it" and no button has been pressed.
                        if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                        {
                            if (dtscelta.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";   // se non ho elementi con quell'id lo considero come competizione locale
                            }
                            else
                            {
                                if (dtscelta.Rows[0]["Tipo_Competizione"] == System.DBNull.Value)
                                {
                                    LinguaProgramma = "it"; // se è vuoto lo considero come competizione locale 
                                }
                                else if (dtscelta.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    Form finestra = new Form();
                                    finestra.Text = "Scelta della Lingua del report";
                                    finestra.Width = 450;
                                    finestra.Height = 180;
                                    finestra.StartPosition = FormStartPosition.CenterScreen;
                                    finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                    finestra.MaximizeBox = false;
                                    finestra.MinimizeBox = false;

                                    var label1 = new Label();
                                    label1.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                    label1.Font = new Font(label1.Font, FontStyle.Bold); // Prendi il font corrente e lo rende grassetto
                                    label1.Left = 20;
                                    label1.Top = 20;
                                    label1.Width = 390; // larghezza del label
                                    label1.Height = 50; // altezza del label
                                    finestra.Controls.Add(label1);

                                    var buttonit = new Button();
                                    buttonit.Text = "Italiano";
                                    buttonit.Font = new Font(buttonit.Font, FontStyle.Bold); // Prende il font corrente e lo rende grassetto
                                    buttonit.Left = 80;   // Sposta a destra il bottone 
                                    buttonit.Top = 90;     // Sposta verso il basso il bottone
                                    buttonit.Width = 120;  // Larghezza del bottone 
                                    buttonit.Height = 30;  // Altezza del bottone 
                                    finestra.Controls.Add(buttonit);                                   

                                    var buttonen = new Button();
                                    buttonen.Text = "Inglese";
                                    buttonen.Font = new Font(buttonen.Font, FontStyle.Bold); // Prende il font corrente e lo rende grassetto
                                    buttonen.Left = 230;   // Sposta a destra il bottone 
                                    buttonen.Top = 90;     // Sposta verso il basso il bottone
                                    buttonen.Width = 120;  // Larghezza del bottone 
                                    buttonen.Height = 30;  // Altezza del bottone 
                                    finestra.Controls.Add(buttonen);
                                    
                                    buttonit.Click += (sender, e) => {
                                        LinguaProgramma = "it";
                                        sceltaLinguaFatta = true;
                                        finestra.Close();
                                    };
                                    buttonen.Click += (sender, e) => {
                                        LinguaProgramma = "en";
                                        sceltaLinguaFatta = true;
                                        finestra.Close();
                                    };
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it"; // se non è vuoto e non c'è scritto 'I' lo considero come competizione locale
                                }
                            }
                        }

                        // Competition data comes from the first row only and is reused for all
                        // rows and for the header.
                        if (l == 0)
                        {
                            // SerieMax is Piattelli_Ind divided by PiattelliSerie. For example,
                            // 125 / 25 gives 5.
                            sql = "select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = @anno and Gara = @gara";
                            dtprogramma = queryParametrizzata(sql, con, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        }
                        

                        DataRow riga = dt2.NewRow();

                        s = "primo for " + l;
                        for (int i = 0; i <= 7; i++)
                        {
                            riga[i] = ValoreCampo(riga, i, items[i]);
                        }
                        s = "fine primo for";
                        riga[1] = gara;

                        int t = Convert.ToInt32(dtprogramma.Rows[0]["SerieMax"].ToString().Trim());

                        sql = "SELECT * " +
                              "FROM gestgaredb.programma_campi " +
                              "where idprogramma = (select ID from programma where Anno = @anno and Gara = @gara)";

                        // This query runs once for every row, because it depends on the year and
                        // competition of that row.
                        DataTable dtqual = queryParametrizzata(sql, con, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                        // t can only grow. With SerieMax 5 and 6 programma_campi rows, six series
                        // values are read. Values past Serie8 would index beyond column 15 and
                        // shift the fields that follow.
                        if (dtqual.Rows.Count > t) t = dtqual.Rows.Count; 


                        int j = 8;
                        for (int i = 0; i < t; i++)
                        {
                            riga[j] = ValoreCampo(riga, j, items[8 + i]);
                            j++;
                        }

                        // The remaining fields fill TotaleQualifica (16) and Shoot-Off (17), and
                        // the copy stops after index 17.
                        int k = 16;
                        for (int i = (8 + t); i < items.Length; i++)
                        {
                            riga[k] = ValoreCampo(riga, k, items[i]);
                            k++;
                            if (k > 17)
                            {
                                break;
                            }
                        }


                        dt2.Rows.Add(riga);
                    }               

                    sql = "select Descrizione from tabspecialita where Codice = @codice";

                    // Rows[0] assumes the specialty code exists in tabspecialita.
                    DataTable dt4 = queryParametrizzata(sql, con, new MySqlParameter("@codice", dtprogramma.Rows[0]["Specialita"].ToString().Trim()));

                    ClassificaSquadreOrisRPT squadreOris = new ClassificaSquadreOrisRPT();

                    squadreOris.Database.Tables["DataTable1"].SetDataSource(dt2);

                    DataTable dt3 = new DataTable();
                    dt3.Columns.Add("DescrizioneGara");
                    dt3.Columns.Add("Specialita");
                    dt3.Columns.Add("NumeroPiattelli");
                    dt3.Columns.Add("Societa");
                    dt3.Columns.Add("Inizio");
                    dt3.Columns.Add("Fine");
                    dt3.Columns.Add("LogoI", typeof(string));

                    DataRow riga2 = dt3.NewRow();
                    riga2["DescrizioneGara"] = dtprogramma.Rows[0]["Denominazione1"];
                    riga2["Specialita"] = dt4.Rows[0]["Descrizione"];
                    riga2["NumeroPiattelli"] = dtprogramma.Rows[0]["Piattelli_Ind"];

                    // The date is parsed and formatted with the current culture, and an unreadable
                    // date gives an empty field.
                    string dateStr = dtprogramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime inizioDate;

                    if (DateTime.TryParse(dateStr, out inizioDate))
                        riga2["Inizio"] = inizioDate.ToString("dd MMMM yyyy");  // esempio: "10 ottobre 2025"
                    else
                        riga2["Inizio"] = "";

                    dateStr = dtprogramma.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime FineDate;

                    if (DateTime.TryParse(dateStr, out FineDate))
                        riga2["Fine"] = FineDate.ToString("dd MMMM yyyy");  // esempio: "10 ottobre 2025"
                    else
                        riga2["Fine"] = "";


                    riga2["Societa"] = dtprogramma.Rows[0]["Nome_Societa"];

                    // A blank or missing logo setting becomes an empty string.
                    string risposta = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (risposta == null || risposta.Trim() == "")
                    {
                        riga2["LogoI"] = "";
                    }
                    else
                    {
                        riga2["LogoI"] = risposta;
                    }

                    dt3.Rows.Add(riga2);
                    squadreOris.Subreports[0].SetDataSource(dt3);
                    squadreOris.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = squadreOris;

                    if (modostampa == "ANT") // stampa a schermo ********************************************************************
                    {
                        // Nessuna azione necessaria, il report viene mostrato a schermo
                    }
                    else if (modostampa == "STM") // stampa su stampante ********************************************************************
                    {
                        // Imposta la stampante predefinita
                        try
                        {
                            // If there is no default printer, First throws and the catch shows the
                            // message.
                            squadreOris.PrintOptions.PrinterName =
                                System.Drawing.Printing.PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            squadreOris.PrintOptions.PaperSize = PaperSize.PaperA4; // Imposta formato A4
                            // One copy, not collated, and page range 0 to 0 means all pages.
                            squadreOris.PrintToPrinter(1, false, 0, 0); // Stampa senza dialogo
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                    else if (modostampa == "EXC") // esportazione su Excel ********************************************************************
                    {
                        string nomefunzione = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        // The proposed name is made from this method's name, the year and the
                        // competition.
                        string nomefile = nomefunzione + "_" + anno + "_" + gara + ".xls";
                        using (var savedialog = new SaveFileDialog())
                        {
                            savedialog.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            savedialog.FileName = nomefile;

                            if (savedialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    squadreOris.ExportToDisk(ExportFormatType.Excel, savedialog.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // An empty year or competition is logged as "0", together with the last SQL text
                // run.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.Message + " " + sql, (anno == "" ? "0" : anno), (gara == "" ? "0" : gara));
                System.Windows.Forms.MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
