using System;
using System.Linq;
using System.Windows.Forms;
using CrystalDecisions.Shared;
using System.Drawing.Printing;

using MySql.Data;
using MySql.Data.MySqlClient;
using CrystalDecisions.Windows.Forms;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using System.Drawing;
using GestGareC_Controller;

using System.Reflection;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        #region "Report classifiche"
        /// <summary>
        /// Builds the final ranking report for a single group. It takes the rows saved in
        /// stamperiga under the current id, adds each shooter's club code, builds the event header
        /// and then shows, prints or exports the report according to modostampa. Any exception from
        /// the connection, a query or a short field array is logged with the last SQL text and
        /// shown as a generic message.
        /// </summary>
        private void ClassificaCS()
        {
            string comandoSQL = "";
            string AddressIP = "";
            string Userid = "";
            string Password = "";
            string port = "";
            string ssl = "";
            Form1.IniFile ini = new Form1.IniFile("GestGareCMySQL.ini");

            // All connection values come encrypted from the ini file and are decrypted with the
            // same key before the connection string is built.
            AddressIP = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            Userid = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            Password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            port = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            ssl = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string connMySql = "";
            // SSL is required when the stored SSLMode is empty or "S". Any other value leaves
            // SslMode out of the connection string, so the driver default applies.
            if (ssl == "" || ssl == "S")
                connMySql = "server=" + AddressIP + ";database=gestgaredb;uid=" + Userid + ";port=" + port + ";UseCompression=True;Pwd=" + Password + ";SslMode=Required;";
            else
                connMySql = "server=" + AddressIP + ";database=gestgaredb;uid=" + Userid + ";port=" + port + ";UseCompression=True;Pwd=" + Password + ";";
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connMySql))
                {
                    conn.Open();

                    // Progressivo sets the order in which the rows go into the report.
                    comandoSQL = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable st = queryParametri(comandoSQL, conn, new MySqlParameter("@id", id));

                    //leggi i dati per il datatable
                    DataTable tabella = new DataTable();
                    tabella.Columns.Add("Anno");
                    tabella.Columns.Add("Gara");
                    tabella.Columns.Add("Gruppo");
                    tabella.Columns.Add("Posizione");
                    tabella.Columns.Add("Tiratore");
                    tabella.Columns.Add("Categoria");
                    tabella.Columns.Add("Qualifica");
                    for (int yy = 1; yy < 9; yy++)
                    {
                        tabella.Columns.Add("Serie" + yy.ToString().Trim());
                    }
                    tabella.Columns.Add("Shoot-In");
                    tabella.Columns.Add("TotaleQualifica");
                    tabella.Columns.Add("SerieFinale");
                    tabella.Columns.Add("TotaleFinale");
                    for (int yy = 1; yy < 6; yy++)
                    {
                        tabella.Columns.Add("ISSF" + yy.ToString().Trim());
                    }
                    tabella.Columns.Add("Shoot-Off");
                    tabella.Columns.Add("Pettorale");
                    tabella.Columns.Add("Squadra");
                    tabella.Columns.Add("CatSquadra");
                    tabella.Columns.Add("Tessera");
                    tabella.Columns.Add("CriterioSquadra");
                    tabella.Columns.Add("Nazione");

                    // This is the table the report actually binds to. Squadra, CatSquadra,
                    // CriterioSquadra and Nazione are not included, and CodiceSocieta is added in
                    // their place.
                    DataTable tabella1 = new DataTable();
                    tabella1.Columns.Add("Anno");
                    tabella1.Columns.Add("Gara");
                    tabella1.Columns.Add("Gruppo");
                    tabella1.Columns.Add("Posizione");
                    tabella1.Columns.Add("Tiratore");
                    tabella1.Columns.Add("Categoria");
                    tabella1.Columns.Add("Qualifica");
                    for (int yy = 1; yy < 9; yy++)
                    {
                        tabella1.Columns.Add("Serie" + yy.ToString().Trim());
                    }
                    tabella1.Columns.Add("Shoot-In");
                    tabella1.Columns.Add("TotaleQualifica");
                    tabella1.Columns.Add("SerieFinale");
                    tabella1.Columns.Add("TotaleFinale");
                    for (int yy = 1; yy < 6; yy++)
                    {
                        tabella1.Columns.Add("ISSF" + yy.ToString().Trim());
                    }
                    tabella1.Columns.Add("Shoot-Off");
                    tabella1.Columns.Add("Pettorale");
                    tabella1.Columns.Add("Tessera");
                    tabella1.Columns.Add("CodiceSocieta");

                    string appogioGruppo = "";
                    bool sceltaLinguaFatta = false;
                    for (int n = 0; n < st.Rows.Count; n++)
                    {
                        // Column 2 of stamperiga holds the whole result row as one '|'-separated
                        // string. The first three fields are year, event and group. anno and gara
                        // are overwritten on every line, so the header, group and language queries
                        // that run later use the values from the last line read.
                        string[] stringAppoggio = st.Rows[n][2].ToString().Trim().Split('|');
                        anno = stringAppoggio[0];
                        gara = stringAppoggio[1];
                        appogioGruppo = stringAppoggio[2];
                        // per tutti i tiri con classifica finale, deve fare la scelta della lingua
                        comandoSQL = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        DataTable tabellaLingua = queryParametri(comandoSQL, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        // The language is asked for at most once per run. It is asked only while
                        // LinguaProgramma is still "it", and sceltaLinguaFatta is set only by the
                        // dialog buttons. If the dialog is closed with neither button, the flag
                        // stays false, so the next line may open the dialog again.
                        if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                        {
                            if (tabellaLingua.Rows.Count == 0)
                                LinguaProgramma = "it";
                            else if (tabellaLingua.Rows[0]["Tipo_Competizione"] is System.DBNull)
                                LinguaProgramma = "it";
                            else if (tabellaLingua.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                            {
                                // fai la scelta della lingua
                                Form finestra = new Form();
                                finestra.Text = "Scelta della Lingua del report";
                                finestra.Width = 450;
                                finestra.Height = 180;
                                finestra.StartPosition = FormStartPosition.CenterScreen;
                                finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                finestra.MaximizeBox = false;
                                finestra.MinimizeBox = false;

                                Label testo = new Label();
                                testo.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                testo.Font = new Font(testo.Font, FontStyle.Bold);
                                testo.Left = 20;
                                testo.Top = 20;
                                testo.Width = 390;
                                testo.Height = 50;
                                finestra.Controls.Add(testo);

                                Button button1 = new Button();
                                button1.Text = "Italiano";
                                button1.Font = new Font(button1.Font, FontStyle.Bold);
                                button1.Left = 80;
                                button1.Top = 90;
                                button1.Width = 120;
                                button1.Height = 30;
                                finestra.Controls.Add(button1);

                                Button button2 = new Button();
                                button2.Text = "Inglese";
                                button2.Font = new Font(button2.Font, FontStyle.Bold);
                                button2.Left = 230;
                                button2.Top = 90;
                                button2.Width = 120;
                                button2.Height = 30;
                                finestra.Controls.Add(button2);

                                button1.Click += (sender, e) => {
                                    LinguaProgramma = "it";
                                    sceltaLinguaFatta = true;
                                    finestra.Close();
                                };

                                button2.Click += (sender, e) => {
                                    LinguaProgramma = "en";
                                    sceltaLinguaFatta = true;
                                    finestra.Close();
                                };
                                
                                // ShowDialog is modal, so the loop waits here until a button sets
                                // LinguaProgramma.
                                finestra.ShowDialog();
                            }
                            else
                                LinguaProgramma = "it";
                        }

                        //tolgo dee-short (20)
                        DataRow tabell1 = tabella.NewRow();
                        // The first 7 fields map by position to Anno, Gara, Gruppo, Posizione,
                        // Tiratore, Categoria and Qualifica. This needs every line to have at
                        // least 7 fields, or the index throws and the outer catch logs the error.
                        for (int y = 0; y < 7; y++)
                        {
                            tabell1[y] = stringAppoggio[y];
                        }
                        // Each pipe-separated line holds 7 leading fields, then a variable number
                        // of series values, then a fixed block of 20 fields at the end. This count
                        // is the number of series values between them. A line of 35 fields gives
                        // 35 - 20 - 7 = 8 series, filling Serie1..Serie8. The table has only 8
                        // series columns, so a line with more than 35 fields fails here. A line
                        // with fewer than 27 fields gives a negative count, and the loop simply
                        // runs zero times.
                        int nnn = stringAppoggio.Length - 20 - 7;
                        for (int y = 0; y < nnn; y++)
                        {
                            tabell1[7 + y] = stringAppoggio[7 + y];
                        }
                        // Column index 15 is "Shoot-In", the first column after Serie8. The tail
                        // is always written from here, whatever number of series came before it.
                        int yyy = 15;
                        // Copies 16 of the last 20 fields, from Length-20 up to Length-5, into
                        // columns 15..30 (Shoot-In through Nazione). The final 4 fields are never
                        // copied. A line of 35 fields copies indexes 15..30.
                        for (int y = stringAppoggio.Length - 20; y < stringAppoggio.Length - 4; y++)
                        {
                            tabell1[yyy] = stringAppoggio[y];
                            yyy++;
                        }
                        tabella.Rows.Add(tabell1);
                    }
                    // calcolo la societa
                    for (int n = 0; n < tabella.Rows.Count; n++)
                    {
                        DataRow tabellaDati = tabella.Rows[n];
                        DataRow tabell1 = tabella1.NewRow();
                        tabell1["Anno"] = tabellaDati["Anno"];
                        tabell1["Gara"] = tabellaDati["Gara"];
                        tabell1["Gruppo"] = tabellaDati["Gruppo"];
                        tabell1["Posizione"] = tabellaDati["Posizione"];
                        tabell1["Tiratore"] = tabellaDati["Tiratore"];
                        tabell1["Categoria"] = tabellaDati["Categoria"];
                        tabell1["Qualifica"] = tabellaDati["Qualifica"];
                        tabell1["Serie1"] = tabellaDati["Serie1"];
                        tabell1["Serie2"] = tabellaDati["Serie2"];
                        tabell1["Serie3"] = tabellaDati["Serie3"];
                        tabell1["Serie4"] = tabellaDati["Serie4"];
                        tabell1["Serie5"] = tabellaDati["Serie5"];
                        tabell1["Serie6"] = tabellaDati["Serie6"];
                        tabell1["Serie7"] = tabellaDati["Serie7"];
                        tabell1["Serie8"] = tabellaDati["Serie8"];
                        tabell1["Shoot-In"] = tabellaDati["Shoot-In"];
                        tabell1["TotaleQualifica"] = tabellaDati["TotaleQualifica"];
                        tabell1["SerieFinale"] = tabellaDati["SerieFinale"];
                        tabell1["TotaleFinale"] = tabellaDati["TotaleFinale"];
                        tabell1["ISSF1"] = tabellaDati["ISSF1"];
                        tabell1["ISSF2"] = tabellaDati["ISSF2"];
                        tabell1["ISSF3"] = tabellaDati["ISSF3"];
                        tabell1["ISSF4"] = tabellaDati["ISSF4"];
                        tabell1["ISSF5"] = tabellaDati["ISSF5"];
                        tabell1["Shoot-Off"] = tabellaDati["Shoot-Off"];
                        tabell1["Pettorale"] = tabellaDati["Pettorale"];
                        tabell1["Tessera"] = tabellaDati["Tessera"];
                        // A card number that is null or blank gives an empty club code without
                        // querying the database.
                        if (tabell1["Tessera"] is System.DBNull || tabell1["Tessera"].ToString().Trim() == "")
                        {
                            tabell1["CodiceSocieta"] = "";
                        }
                        else
                        {
                            // The club is looked up in the quariza schema, not in gestgaredb. If
                            // more than one row matches, only the first is used.
                            comandoSQL = "SELECT Societa FROM quariza.tiratoritestata WHERE Tessera = @tessera";
                            DataTable dt = queryParametri(comandoSQL, conn, new MySqlParameter("@tessera", tabell1["Tessera"].ToString().Trim()));
                            if (dt.Rows.Count == 0)
                            {
                                tabell1["CodiceSocieta"] = "";
                            }
                            else
                            {
                                if (dt.Rows[0]["Societa"] is System.DBNull)
                                {
                                    tabell1["CodiceSocieta"] = "";
                                }
                                else
                                {
                                    tabell1["CodiceSocieta"] = dt.Rows[0]["Societa"].ToString();
                                }
                            }
                        }
                        tabella1.Rows.Add(tabell1);
                    }

                    comandoSQL = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable datiGara = queryParametri(comandoSQL, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    comandoSQL = "select Descrizione from tabspecialita where Codice = @codice";
                    // Rows[0] assumes the event exists in programma and that its Specialita code
                    // exists in tabspecialita. If either is missing, an exception is thrown and
                    // the whole report fails through the outer catch.
                    DataTable specialita = queryParametri(comandoSQL, conn, new MySqlParameter("@codice", datiGara.Rows[0]["Specialita"].ToString().Trim()));

                    DataTable testate = new DataTable();
                    testate.Columns.Add("DescrizioneGara");
                    testate.Columns.Add("Specialita");
                    testate.Columns.Add("NumeroPiattelli");
                    testate.Columns.Add("Societa");
                    testate.Columns.Add("Inizio");
                    testate.Columns.Add("Fine");
                    testate.Columns.Add("LogoI", typeof(string));
                    DataRow techa = testate.NewRow();
                    techa["DescrizioneGara"] = datiGara.Rows[0]["Denominazione1"];
                    techa["Specialita"] = specialita.Rows[0]["Descrizione"];
                    techa["NumeroPiattelli"] = datiGara.Rows[0]["Piattelli_Ind"];
                    // A date that does not parse is shown as empty rather than failing. The parse
                    // and the "dd MMMM yyyy" month name both follow the current culture.
                    string dataInizio = datiGara.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime inizio;
                    if (DateTime.TryParse(dataInizio, out inizio))
                    {
                        techa["Inizio"] = inizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        techa["Inizio"] = "";
                    }
                    string dataFine = datiGara.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime fine;
                    if (DateTime.TryParse(dataFine, out fine))
                    {
                        techa["Fine"] = fine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        techa["Fine"] = "";
                    }
                    techa["Societa"] = datiGara.Rows[0]["Nome_Societa"];
                    string immagine;
                    // The logo path is read from a fixed ini file. A missing or blank value gives
                    // an empty LogoI.
                    immagine = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (immagine == null || immagine.Trim() == "")
                    {
                        techa["LogoI"] = "";
                    }
                    else
                    {
                        techa["LogoI"] = immagine;
                    }
                    testate.Rows.Add(techa);
                    ClassificaDefinitiva_CS_RPT classificaCS = new ClassificaDefinitiva_CS_RPT();
                    // "DataTable1" and the first subreport must match the data sources defined in
                    // the report file. The subreport receives the header row.
                    classificaCS.Database.Tables["DataTable1"].SetDataSource(tabella1);
                    classificaCS.Subreports[0].SetDataSource(testate);
                    comandoSQL = "select * from gruppi where Anno = @anno and Gara = @gara and Gruppo = @gruppo";
                    DataTable gruppi1 = queryParametri(comandoSQL, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara), new MySqlParameter("@gruppo", appogioGruppo));
                    // A group with no row in gruppi is labelled "GENERALE".
                    string descrizione = "GENERALE";
                    if (gruppi1.Rows.Count > 0)
                        descrizione = gruppi1.Rows[0]["Descrizione"].ToString().Trim();
                    classificaCS.SetParameterValue("DescrizioneGruppo", descrizione);
                    classificaCS.SetParameterValue("Lingua", LinguaProgramma);
                    // The viewer source is cleared before it is reassigned so that the viewer
                    // loads the new report.
                    crptw.ReportSource = null;
                    crptw.ReportSource = classificaCS;

                    // "ANT" is preview only. The report is already bound to the viewer above, so
                    // nothing more is done.
                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // 1️⃣ Seleziona la stampante di default
                            classificaCS.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            // 2️⃣ Imposta A4
                            classificaCS.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // Prints 1 copy, uncollated. Start and end page 0 mean all pages.
                            classificaCS.PrintToPrinter(1, false, 0, 0);
                            
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {

                        string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        // The suggested file name is the method name plus year and event, for
                        // example "ClassificaCS_2024_12.xls".
                        string reportName = methodName + "_" + anno + "_" + gara + ".xls";
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = reportName;

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    classificaCS.ExportToDisk(ExportFormatType.Excel, sfd.FileName);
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
            catch (Exception ex)
            {
                // Empty year or event values are logged as "0".
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + comandoSQL, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        #endregion

        #region "Report classifiche massive"
        /// <summary>
        /// This is the same as ClassificaCS, but it covers all groups in one report. It binds to
        /// the grouping report and stores each row's group description in DesGruppo, instead of
        /// passing a single DescrizioneGruppo parameter.
        /// </summary>
        private void ClassificaCSMassive()
        {
            string comandoSQL = "";
            string AddressIP = "";
            string Userid = "";
            string Password = "";
            string port = "";
            string ssl = "";
            Form1.IniFile ini = new Form1.IniFile("GestGareCMySQL.ini");

            AddressIP = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            Userid = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            Password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            port = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            ssl = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string connMySql = "";
            if (ssl == "" || ssl == "S")
                connMySql = "server=" + AddressIP + ";database=gestgaredb;uid=" + Userid + ";port=" + port + ";UseCompression=True;Pwd=" + Password + ";SslMode=Required;";
            else
                connMySql = "server=" + AddressIP + ";database=gestgaredb;uid=" + Userid + ";port=" + port + ";UseCompression=True;Pwd=" + Password + ";";
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connMySql))
                {
                    conn.Open();

                    comandoSQL = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable st = queryParametri(comandoSQL, conn, new MySqlParameter("@id", id));

                    //leggi i dati per il datatable
                    DataTable tabella = new DataTable();
                    tabella.Columns.Add("Anno");
                    tabella.Columns.Add("Gara");
                    tabella.Columns.Add("Gruppo");
                    tabella.Columns.Add("Posizione");
                    tabella.Columns.Add("Tiratore");
                    tabella.Columns.Add("Categoria");
                    tabella.Columns.Add("Qualifica");
                    for (int yy = 1; yy < 9; yy++)
                    {
                        tabella.Columns.Add("Serie" + yy.ToString().Trim());
                    }
                    tabella.Columns.Add("Shoot-In");
                    tabella.Columns.Add("TotaleQualifica");
                    tabella.Columns.Add("SerieFinale");
                    tabella.Columns.Add("TotaleFinale");
                    for (int yy = 1; yy < 6; yy++)
                    {
                        tabella.Columns.Add("ISSF" + yy.ToString().Trim());
                    }
                    tabella.Columns.Add("Shoot-Off");
                    tabella.Columns.Add("Pettorale");
                    tabella.Columns.Add("Squadra");
                    tabella.Columns.Add("CatSquadra");
                    tabella.Columns.Add("Tessera");
                    tabella.Columns.Add("CriterioSquadra");
                    tabella.Columns.Add("Nazione");

                    DataTable tabella1 = new DataTable();
                    tabella1.Columns.Add("Anno");
                    tabella1.Columns.Add("Gara");
                    tabella1.Columns.Add("Gruppo");
                    tabella1.Columns.Add("Posizione");
                    tabella1.Columns.Add("Tiratore");
                    tabella1.Columns.Add("Categoria");
                    tabella1.Columns.Add("Qualifica");
                    for (int yy = 1; yy < 9; yy++)
                    {
                        tabella1.Columns.Add("Serie" + yy.ToString().Trim());
                    }
                    tabella1.Columns.Add("Shoot-In");
                    tabella1.Columns.Add("TotaleQualifica");
                    tabella1.Columns.Add("SerieFinale");
                    tabella1.Columns.Add("TotaleFinale");
                    for (int yy = 1; yy < 6; yy++)
                    {
                        tabella1.Columns.Add("ISSF" + yy.ToString().Trim());
                    }
                    tabella1.Columns.Add("Shoot-Off");
                    tabella1.Columns.Add("Pettorale");
                    tabella1.Columns.Add("Tessera");
                    tabella1.Columns.Add("CodiceSocieta");
                    // This extra column carries the group label on each row, so the grouping
                    // report can show it.
                    tabella1.Columns.Add("DesGruppo");

                    string appogioGruppo = "";
                    bool sceltaLinguaFatta = false;
                    for (int n = 0; n < st.Rows.Count; n++)
                    {
                        string[] stringAppoggio = st.Rows[n][2].ToString().Trim().Split('|');
                        anno = stringAppoggio[0];
                        gara = stringAppoggio[1];
                        appogioGruppo = stringAppoggio[2];
                        // per tutti i tiri con classifica finale, deve fare la scelta della lingua
                        comandoSQL = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        DataTable tabellaLingua = queryParametri(comandoSQL, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                        {
                            if (tabellaLingua.Rows.Count == 0)
                                LinguaProgramma = "it";
                            else if (tabellaLingua.Rows[0]["Tipo_Competizione"] is System.DBNull)
                                LinguaProgramma = "it";
                            else if (tabellaLingua.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                            {
                                // fai la scelta della lingua
                                Form finestra = new Form();
                                finestra.Text = "Scelta della Lingua del report";
                                finestra.Width = 450;
                                finestra.Height = 180;
                                finestra.StartPosition = FormStartPosition.CenterScreen;
                                finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                finestra.MaximizeBox = false;
                                finestra.MinimizeBox = false;

                                Label testo = new Label();
                                testo.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                testo.Font = new Font(testo.Font, FontStyle.Bold);
                                testo.Left = 20;
                                testo.Top = 20;
                                testo.Width = 390;
                                testo.Height = 50;
                                finestra.Controls.Add(testo);

                                Button button1 = new Button();
                                button1.Text = "Italiano";
                                button1.Font = new Font(button1.Font, FontStyle.Bold);
                                button1.Left = 80;
                                button1.Top = 90;
                                button1.Width = 120;
                                button1.Height = 30;
                                finestra.Controls.Add(button1);

                                Button button2 = new Button();
                                button2.Text = "Inglese";
                                button2.Font = new Font(button2.Font, FontStyle.Bold);
                                button2.Left = 230;
                                button2.Top = 90;
                                button2.Width = 120;
                                button2.Height = 30;
                                finestra.Controls.Add(button2);

                                button1.Click += (sender, e) => {
                                    LinguaProgramma = "it";
                                    sceltaLinguaFatta = true;
                                    finestra.Close();
                                };

                                button2.Click += (sender, e) => {
                                    LinguaProgramma = "en";
                                    sceltaLinguaFatta = true;
                                    finestra.Close();
                                };

                                finestra.ShowDialog();
                            }
                            else
                                LinguaProgramma = "it";
                        }

                        //tolgo dee-short (20)
                        DataRow tabell1 = tabella.NewRow();
                        for (int y = 0; y < 7; y++)
                        {
                            tabell1[y] = stringAppoggio[y];
                        }
                        int nnn = stringAppoggio.Length - 20 - 7;
                        for (int y = 0; y < nnn; y++)
                        {
                            tabell1[7 + y] = stringAppoggio[7 + y];
                        }
                        int yyy = 15;
                        for (int y = stringAppoggio.Length - 20; y < stringAppoggio.Length - 4; y++)
                        {
                            tabell1[yyy] = stringAppoggio[y];
                            yyy++;
                        }
                        tabella.Rows.Add(tabell1);
                    }
                    // calcolo la societa
                    string appoggio = "";
                    for (int n = 0; n < tabella.Rows.Count; n++)
                    {
                        DataRow tabellaDati = tabella.Rows[n];
                        DataRow tabell1 = tabella1.NewRow();
                        tabell1["Anno"] = tabellaDati["Anno"];
                        tabell1["Gara"] = tabellaDati["Gara"];
                        tabell1["Gruppo"] = tabellaDati["Gruppo"];
                        tabell1["Posizione"] = tabellaDati["Posizione"];
                        tabell1["Tiratore"] = tabellaDati["Tiratore"];
                        tabell1["Categoria"] = tabellaDati["Categoria"];
                        tabell1["Qualifica"] = tabellaDati["Qualifica"];
                        tabell1["Serie1"] = tabellaDati["Serie1"];
                        tabell1["Serie2"] = tabellaDati["Serie2"];
                        tabell1["Serie3"] = tabellaDati["Serie3"];
                        tabell1["Serie4"] = tabellaDati["Serie4"];
                        tabell1["Serie5"] = tabellaDati["Serie5"];
                        tabell1["Serie6"] = tabellaDati["Serie6"];
                        tabell1["Serie7"] = tabellaDati["Serie7"];
                        tabell1["Serie8"] = tabellaDati["Serie8"];
                        tabell1["Shoot-In"] = tabellaDati["Shoot-In"];
                        tabell1["TotaleQualifica"] = tabellaDati["TotaleQualifica"];
                        tabell1["SerieFinale"] = tabellaDati["SerieFinale"];
                        tabell1["TotaleFinale"] = tabellaDati["TotaleFinale"];
                        tabell1["ISSF1"] = tabellaDati["ISSF1"];
                        tabell1["ISSF2"] = tabellaDati["ISSF2"];
                        tabell1["ISSF3"] = tabellaDati["ISSF3"];
                        tabell1["ISSF4"] = tabellaDati["ISSF4"];
                        tabell1["ISSF5"] = tabellaDati["ISSF5"];
                        tabell1["Shoot-Off"] = tabellaDati["Shoot-Off"];
                        tabell1["Pettorale"] = tabellaDati["Pettorale"];
                        tabell1["Tessera"] = tabellaDati["Tessera"];
                        if (tabell1["Tessera"] is System.DBNull || tabell1["Tessera"].ToString().Trim() == "")
                        {
                            tabell1["CodiceSocieta"] = "";
                        }
                        else
                        {
                            comandoSQL = "SELECT Societa FROM quariza.tiratoritestata WHERE Tessera = @tessera";
                            DataTable dt = queryParametri(comandoSQL, conn, new MySqlParameter("@tessera", tabell1["Tessera"].ToString().Trim()));
                            if (dt.Rows.Count == 0)
                            {
                                tabell1["CodiceSocieta"] = "";
                            }
                            else
                            {
                                if (dt.Rows[0]["Societa"] is System.DBNull)
                                {
                                    tabell1["CodiceSocieta"] = "";
                                }
                                else
                                {
                                    tabell1["CodiceSocieta"] = dt.Rows[0]["Societa"].ToString();
                                }
                            }
                        }
                        string desGruppo = "";
                        // The group description is looked up only when the group changes from the
                        // previous row. This depends on rows arriving sorted by group. The
                        // comparison is between an object and a string, so it checks reference
                        // identity and not the text. desGruppo is reset to "" on every row, so a
                        // row whose group is seen as unchanged gets an empty DesGruppo.
                        if (tabell1["Gruppo"] != appoggio)
                        {
                            comandoSQL = "select * from gruppi where Anno = @anno and Gara = @gara and Gruppo = @gruppo";
                            // anno and gara here are the values from the last stamperiga line, not
                            // from this row.
                            DataTable gruppi1 = queryParametri(comandoSQL, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara), new MySqlParameter("@gruppo", tabell1["Gruppo"]?.ToString()));
                            desGruppo = "GENERALE";
                            if (gruppi1.Rows.Count > 0)
                                desGruppo = gruppi1.Rows[0]["Descrizione"].ToString().Trim();
                            appoggio = tabell1["Gruppo"].ToString().Trim();
                        }
                        tabell1["DesGruppo"] = desGruppo;
                        tabella1.Rows.Add(tabell1);
                    }

                    comandoSQL = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable datiGara = queryParametri(comandoSQL, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    comandoSQL = "select Descrizione from tabspecialita where Codice = @codice";
                    DataTable specialita = queryParametri(comandoSQL, conn, new MySqlParameter("@codice", datiGara.Rows[0]["Specialita"].ToString().Trim()));

                    DataTable testate = new DataTable();
                    testate.Columns.Add("DescrizioneGara");
                    testate.Columns.Add("Specialita");
                    testate.Columns.Add("NumeroPiattelli");
                    testate.Columns.Add("Societa");
                    testate.Columns.Add("Inizio");
                    testate.Columns.Add("Fine");
                    testate.Columns.Add("LogoI", typeof(string));
                    DataRow techa = testate.NewRow();
                    techa["DescrizioneGara"] = datiGara.Rows[0]["Denominazione1"];
                    techa["Specialita"] = specialita.Rows[0]["Descrizione"];
                    techa["NumeroPiattelli"] = datiGara.Rows[0]["Piattelli_Ind"];
                    string dataInizio = datiGara.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime inizio;
                    if (DateTime.TryParse(dataInizio, out inizio))
                    {
                        techa["Inizio"] = inizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        techa["Inizio"] = "";
                    }
                    string dataFine = datiGara.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime fine;
                    if (DateTime.TryParse(dataFine, out fine))
                    {
                        techa["Fine"] = fine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        techa["Fine"] = "";
                    }
                    techa["Societa"] = datiGara.Rows[0]["Nome_Societa"];
                    string immagine;
                    immagine = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (immagine == null || immagine.Trim() == "")
                    {
                        techa["LogoI"] = "";
                    }
                    else
                    {
                        techa["LogoI"] = immagine;
                    }
                    testate.Rows.Add(techa);
                    ClassificaDefinitiva_CS_RPT_RAGGRUPPAMENTO classificaCS = new ClassificaDefinitiva_CS_RPT_RAGGRUPPAMENTO();
                    classificaCS.Database.Tables["DataTable1"].SetDataSource(tabella1);
                    classificaCS.Subreports[0].SetDataSource(testate);
                    // No DescrizioneGruppo parameter is set here, because the group label travels
                    // in each row's DesGruppo.
                    classificaCS.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = classificaCS;

                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // 1️⃣ Seleziona la stampante di default
                            classificaCS.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            // 2️⃣ Imposta A4
                            classificaCS.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            classificaCS.PrintToPrinter(1, false, 0, 0);

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {

                        string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        string reportName = methodName + "_" + anno + "_" + gara + ".xls";
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = reportName;

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    classificaCS.ExportToDisk(ExportFormatType.Excel, sfd.FileName);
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
            catch (Exception ex)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + comandoSQL, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        #endregion

        /// <summary>
        /// Runs a parameterised query on an already open connection and returns the result as a
        /// DataTable. An empty result returns a table with no rows, not null. The caller owns the
        /// connection and keeps it open.
        /// </summary>
#if DOPPIONE // stesso metodo compilato in Form1.FinalResultsMX8MED.cs
        private DataTable queryParametri(string comando, MySqlConnection conn, params MySqlParameter[] parametri)
        {
            using (MySqlCommand cmd = new MySqlCommand(comando, conn))
            {
                // The parameter objects are attached to this command. Each call site creates new
                // ones, so none is shared between commands.
                cmd.Parameters.AddRange(parametri);
                DataTable risultato = new DataTable();
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(risultato);
                }
                return risultato;
            }
        }
#endif

    }
}
