using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs a parameterized query on an already open connection and returns all rows in a new
        /// DataTable. The caller owns the connection and keeps it open.
        /// </summary>
#if DOPPIONE // stesso metodo compilato in Form1.FinalResultsMX8MED.cs
        private DataTable queryParametri(string sSql, MySqlConnection con, params MySqlParameter[] parametri)
        {
            DataTable dt = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sSql, con))
            {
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
        /// Builds the special-classification ranking from stamperiga rows for the current id and
        /// fills the header subreport from programma. It then previews, prints or exports according
        /// to modostampa. Any failure is logged with the last SQL text and reported with a generic
        /// message.
        /// </summary>
        private void ClassificaSpeciale()
        {
            string sSql = "";

            IniFile iniRemoto = new IniFile("GestGareCMySQL.ini");
            string strippub = AES_Decrypt(iniRemoto.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string struidpub = AES_Decrypt(iniRemoto.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string strpwdpub = AES_Decrypt(iniRemoto.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string strportapub = AES_Decrypt(iniRemoto.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string vSSLMode = "";
            string SSLMODE = AES_Decrypt(iniRemoto.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            if (SSLMODE == "S" || SSLMODE == "") vSSLMode = "SslMode=Required;"; else vSSLMode = "";
            // The connection settings are read from the ini file and decrypted with AES_Decrypt
            // before the string is assembled.
            string strconpub = "server=" + strippub + ";database=gestgaredb;uid=" + struidpub + ";port=" + strportapub + ";UseCompression=True;Pwd=" + strpwdpub + ";" + vSSLMode;
            try
            {
                using (MySqlConnection conpub = new MySqlConnection(strconpub))
                {
                    conpub.Open();
                    sSql = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable dt = queryParametri(sSql, conpub, new MySqlParameter("@id", id));

                    // Definizione DataTable1 in base allo schema riportato
                    DataTable dtReport = new DataTable();
                    dtReport.Columns.Add("Anno");
                    dtReport.Columns.Add("Gara");
                    dtReport.Columns.Add("Gruppo");
                    dtReport.Columns.Add("Posizione");
                    dtReport.Columns.Add("Tiratore");
                    dtReport.Columns.Add("Pettorale");
                    dtReport.Columns.Add("Categoria");
                    dtReport.Columns.Add("Qualifica");
                    dtReport.Columns.Add("Tessera");

                    // Aggiungo 8 colonne Serie1..Serie8
                    for (int s = 1; s <= 8; s++)
                    {
                        dtReport.Columns.Add("Serie" + s.ToString().Trim());
                    }

                    dtReport.Columns.Add("Shoot-In");
                    dtReport.Columns.Add("TotaleQualifica");
                    dtReport.Columns.Add("SerieFinale");
                    dtReport.Columns.Add("Shoot-Off");

                    // Aggiungo colonne per i turni finali ISSF1..ISSF5
                    for (int a = 1; a <= 5; a++)
                    {
                        dtReport.Columns.Add("ISSF" + a.ToString().Trim());
                    }

                    dtReport.Columns.Add("TotaleFinale");

                    string ClaSpe = "";
                    bool sceltaLinguaFatta = false;

                    DataTable dttipogara = new DataTable();

                    for (int r = 0; r < dt.Rows.Count; r++)
                    {
                        // Column 2 of stamperiga holds the whole row as one pipe-separated string.
                        // The fixed order is anno, gara, gruppo, posizione, tiratore, categoria,
                        // qualifica, then the series, then the tail fields.
                        string[] strsplit = dt.Rows[r][2].ToString().Trim().Split('|');

                        anno = strsplit[0];
                        gara = strsplit[1];

                        // recupero il tipo di competizione
                        sSql = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        DataTable dtprog1 = queryParametri(sSql, conpub, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                        // The language is asked only while LinguaProgramma is still "it" and no
                        // button has been pressed. Choosing Italiano sets sceltaLinguaFatta, so
                        // later rows don't ask again, and choosing Inglese stops the check through
                        // LinguaProgramma. Closing the window with its close box sets neither
                        // flag, so the next row asks again.
                        if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                        {
                            if (dtprog1.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dtprog1.Rows[0]["Tipo_Competizione"] == System.DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (dtprog1.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Chiedo la lingua con una finestra di dialogo
                                        var finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Label
                                        var labelMessaggio = new Label();
                                        labelMessaggio.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        labelMessaggio.Font = new Font(labelMessaggio.Font, FontStyle.Bold);
                                        labelMessaggio.Left = 20;
                                        labelMessaggio.Top = 20;
                                        labelMessaggio.Width = 390;
                                        labelMessaggio.Height = 50;
                                        finestra.Controls.Add(labelMessaggio);

                                        // Pulsanti
                                        var btnIta = new Button();
                                        btnIta.Text = "Italiano";
                                        btnIta.Font = new Font(btnIta.Font, FontStyle.Bold);
                                        btnIta.Left = 80;
                                        btnIta.Top = 90;
                                        btnIta.Width = 120;
                                        btnIta.Height = 30;
                                        finestra.Controls.Add(btnIta);

                                        var btnEng = new Button();
                                        btnEng.Text = "Inglese";
                                        btnEng.Font = new Font(btnEng.Font, FontStyle.Bold);
                                        btnEng.Left = 230;
                                        btnEng.Top = 90;
                                        btnEng.Width = 120;
                                        btnEng.Height = 30;
                                        finestra.Controls.Add(btnEng);

                                        // Eventi pulsanti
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

                                        // Modal dialog: the method waits here until a button or
                                        // the close box ends it. The handlers write
                                        // LinguaProgramma and sceltaLinguaFatta through the
                                        // closure before the loop goes on.
                                        finestra.ShowDialog();

                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }

                                }
                            }
                        }

                        // le serie se è la prima parte della stringa prendo solo i dati del programma
                        if (r == 0)
                        {
                            // SerieMax is the number of series in the competition, computed on the
                            // server as whole clays divided by clays per series, e.g. 125 / 25 =
                            // 5. It is loaded only for the first row, so every row in stamperiga
                            // for this id is assumed to belong to the same Anno and Gara. If dt is
                            // empty, dttipogara stays without rows and the later Rows[0] reads
                            // throw into the outer catch.
                            sSql = "select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = @anno and Gara = @gara";
                            dttipogara = queryParametri(sSql, conpub, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        }
                        DataRow newRow = dtReport.NewRow();

                        // Prima parte dello split
                        for (int i = 0; i < 5; i++)
                        {
                            newRow[i] = strsplit[i];  // anno, gara, gruppo, posizione, tiratore
                        }
                        // Overwrites the gara copied by the loop above with the same split value.
                        newRow[1] = gara;
                        newRow[5] = strsplit[strsplit.Length - 7]; // Pettorale
                        newRow[6] = strsplit[5];  // Categoria
                        newRow[7] = strsplit[6];  // Qualifica
                        newRow[8] = strsplit[strsplit.Length - 4];
                        // Determina quante serie ci sono
                        int serieCount = Convert.ToInt32(dttipogara.Rows[0]["SerieMax"].ToString().Trim());
                        int colIndex = 9;

                        // Serie in base a serieCount
                        for (int sIndex = 0; sIndex < serieCount; sIndex++)
                        {
                            newRow[colIndex] = strsplit[7 + sIndex];
                            colIndex++;
                        }

                        // Aggiungi campi speciali da fine split
                        newRow[20] = strsplit[strsplit.Length - 8];  // Shoot-Off
                        newRow[21] = strsplit[strsplit.Length - 13]; // ISSF1
                        newRow[22] = strsplit[strsplit.Length - 12]; // ISSF2
                        newRow[23] = strsplit[strsplit.Length - 11]; // ISSF3
                        newRow[24] = strsplit[strsplit.Length - 10]; // ISSF4
                        newRow[25] = strsplit[strsplit.Length - 9];  // ISSF5
                        newRow[26] = strsplit[strsplit.Length - 14]; // TotaleFinale

                        // Riempi le colonne restanti saltando indici indesiderati
                        int issfIndex = 17;

                        int i2 = 7 + serieCount;
                        // Copies the remaining split fields, starting right after the series, into
                        // Shoot-In, TotaleQualifica and SerieFinale (columns 17 to 19). Positions
                        // already read from the tail are skipped. The column pointer jumps over 20
                        // to 26, which are filled above. Once it passes the last column (27
                        // columns, indices 0 to 26), the loop stops, so extra fields are dropped.
                        while (i2 < strsplit.Length)
                        {
                            bool saltarecord = false;
                            switch (i2)
                            {  // prima parte dello split
                                // Only reachable when serieCount is 0, because i2 starts at 7 +
                                // serieCount. It keeps Categoria and Qualifica from being copied
                                // again.
                                case 5:
                                case 6:
                                case 7:
                                    saltarecord = true;
                                    break;
                                default:
                                    if (i2 == strsplit.Length - 6 || i2 == strsplit.Length - 3 || i2 == strsplit.Length - 7 || i2 == strsplit.Length - 12 || i2 == strsplit.Length - 11 || i2 == strsplit.Length - 10 || i2 == strsplit.Length - 9 || i2 == strsplit.Length - 8 || i2 == strsplit.Length - 13)
                                        saltarecord = true;
                                    break;
                            }

                            if (saltarecord)
                            {
                            }
                            else
                            {
                                // Columns 20 to 26 are Shoot-Off, ISSF1 to ISSF5 and TotaleFinale,
                                // already set from fixed tail offsets, so they must not be
                                // overwritten here.
                                while (issfIndex >= 20 && issfIndex <= 26)
                                {
                                    issfIndex++;
                                }

                                if (issfIndex >= newRow.Table.Columns.Count)
                                {
                                    break; 
                                }
                                newRow[issfIndex] = strsplit[i2];
                                issfIndex++;

                            }

                            i2++;
                        }

                        // ClaSpe ends up with the gruppo of the last row. It picks the
                        // special-classification description below and stays empty when there are
                        // no rows.
                        ClaSpe = strsplit[2];
                        dtReport.Rows.Add(newRow);
                    }

                    // Preparo Codici gara
                    sSql = "select Descrizione from tabspecialita where Codice = @codice";
                    DataTable dts = queryParametri(sSql, conpub, new MySqlParameter("@codice", dttipogara.Rows[0]["Specialita"].ToString().Trim()));

                    DataTable dtintestazione = new DataTable();

                    dtintestazione.Columns.Add("DescrizioneGara");
                    dtintestazione.Columns.Add("Specialita");
                    dtintestazione.Columns.Add("NumeroPiattelli");
                    dtintestazione.Columns.Add("Societa");
                    dtintestazione.Columns.Add("Inizio");
                    dtintestazione.Columns.Add("Fine");
                    dtintestazione.Columns.Add("LogoI", typeof(string));

                    DataRow newRowI = dtintestazione.NewRow();
                    newRowI["DescrizioneGara"] = dttipogara.Rows[0]["Denominazione1"];
                    newRowI["Specialita"] = dts.Rows[0]["Descrizione"];
                    newRowI["NumeroPiattelli"] = dttipogara.Rows[0]["Piattelli_Ind"];
                    string datai = dttipogara.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(datai, out DateTime di))
                    {
                        // The month is written as a full name in the current culture, and an
                        // unparsable or empty date leaves the header field blank.
                        newRowI["Inizio"] = di.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        newRowI["Inizio"] = "";
                    }


                    string dataf = dttipogara.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataf, out DateTime df))
                    {
                        newRowI["Fine"] = df.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        newRowI["Fine"] = "";
                    }

                    newRowI["Societa"] = dttipogara.Rows[0]["Nome_Societa"];
                    // The logo path comes from a fixed local ini file, and a missing or blank
                    // value becomes an empty string for the report.
                    string logoSoc = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (logoSoc == null || logoSoc.Trim() == "")
                        newRowI["LogoI"] = "";
                    else
                        newRowI["LogoI"] = logoSoc;

                    dtintestazione.Rows.Add(newRowI);

                    ClassificaDefinitivaRPT rpt = new ClassificaDefinitivaRPT();
                    rpt.Database.Tables["DataTable1"].SetDataSource(dtReport);
                    rpt.Subreports[0].SetDataSource(dtintestazione);
                    sSql = @"SELECT * FROM gestgaredb.tabclaspeciali WHERE Codice = @codice";
                    DataTable dtspeciali = queryParametri(sSql, conpub, new MySqlParameter("@codice", ClaSpe));
                    string descrizione = "GENERALE";
                    // When the group code is not in tabclaspeciali, the report header falls back
                    // to "GENERALE".
                    if (dtspeciali.Rows.Count > 0)
                    { 
                        descrizione = dtspeciali.Rows[0]["Descrizione"].ToString().Trim();
                    }

                    // parametro della descrizione del gruppo della classifica
                    rpt.SetParameterValue("DescrizioneGruppo", descrizione);
                    rpt.SetParameterValue("Lingua", LinguaProgramma);

                    // Collego al report e imposto parametri
                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;

                    // "ANT" is preview only: the report is already bound to the viewer, so nothing
                    // else is done and the form stays open.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // First throws when no installed printer is the default. The catch
                            // below then shows the message and the form still closes.
                            rpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                            .Cast<string>()
                            .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            rpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            rpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after the print attempt, whether it succeeded or failed.
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        // Esportazione in Excel direttamente con SaveFileDialog

                        string report = MethodBase.GetCurrentMethod().Name;  // Usa il nome del report dinamicamente

                        string nomeBase = report + "_" + anno + "_" + gara + ".xls";  // Costruisco il nome di default

                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = nomeBase; // dove compongo il nome che ti serve

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    ExportFormatType tipo = ExportFormatType.Excel;

                                    rpt.ExportToDisk(tipo, sfd.FileName);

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
                // anno and gara may still be empty if the failure came before they were read, so
                // "0" is logged in their place.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sSql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Builds the competition budget report from appobilancio. Anno and Gara are taken from its
        /// first row, and the header and language come from that competition.
        /// </summary>
        private void BilancioGara()
        {
            string sSql = "";

            IniFile iniRemoto = new IniFile("GestGareCMySQL.ini");
            string strippub = AES_Decrypt(iniRemoto.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string struidpub = AES_Decrypt(iniRemoto.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string strpwdpub = AES_Decrypt(iniRemoto.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string strportapub = AES_Decrypt(iniRemoto.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string vSSLMode = "";
            string SSLMODE = AES_Decrypt(iniRemoto.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            if (SSLMODE == "S" || SSLMODE == "") vSSLMode = "SslMode=Required;"; else vSSLMode = "";
            string strconpub = "server=" + strippub + ";database=gestgaredb;uid=" + struidpub + ";port=" + strportapub + ";UseCompression=True;Pwd=" + strpwdpub + ";" + vSSLMode;
            try
            {
                using (MySqlConnection conpub = new MySqlConnection(strconpub))
                {
                    conpub.Open();
                    sSql = "SELECT * FROM gestgaredb.appobilancio";
                    DataTable dt = query(sSql, conpub);

                    // Definizione DataTable1 in base allo schema riportato
                    DataTable dtReport = new DataTable();
                    dtReport.Columns.Add("Anno");
                    dtReport.Columns.Add("Gara");
                    dtReport.Columns.Add("Progressivo");
                    dtReport.Columns.Add("VoceBilancio");
                    dtReport.Columns.Add("Numero");
                    dtReport.Columns.Add("Entrate");
                    dtReport.Columns.Add("Uscite");
                    dtReport.Columns.Add("Differenza");

                    // An empty appobilancio makes Rows[0] throw. The outer catch then logs it with
                    // anno and gara still unchanged.
                    anno = dt.Rows[0]["Anno"].ToString();
                    gara = dt.Rows[0]["Gara"].ToString();
                    bool sceltaLinguaFatta = false;

                    // recupero il tipo di competizione
                    sSql = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                    DataTable dtlingua = queryParametri(sSql, conpub, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    // Same language rule as the ranking: the dialog appears only for
                    // Tipo_Competizione "I" while the language is still "it". No row or a NULL
                    // value keeps Italian.
                    if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                    {
                        if (dtlingua.Rows.Count == 0)
                        {
                            LinguaProgramma = "it";
                        }
                        else
                        {
                            if (dtlingua.Rows[0]["Tipo_Competizione"] == System.DBNull.Value)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dtlingua.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    // Chiedo la lingua con una finestra di dialogo
                                    var finestra = new Form();
                                    finestra.Text = "Scelta della Lingua del report";
                                    finestra.Width = 450;
                                    finestra.Height = 180;
                                    finestra.StartPosition = FormStartPosition.CenterScreen;
                                    finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                    finestra.MaximizeBox = false;
                                    finestra.MinimizeBox = false;

                                    // Label
                                    var labelMessaggio = new Label();
                                    labelMessaggio.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                    labelMessaggio.Font = new Font(labelMessaggio.Font, FontStyle.Bold);
                                    labelMessaggio.Left = 20;
                                    labelMessaggio.Top = 20;
                                    labelMessaggio.Width = 390;
                                    labelMessaggio.Height = 50;
                                    finestra.Controls.Add(labelMessaggio);

                                    // Pulsanti
                                    var btnIta = new Button();
                                    btnIta.Text = "Italiano";
                                    btnIta.Font = new Font(btnIta.Font, FontStyle.Bold);
                                    btnIta.Left = 80;
                                    btnIta.Top = 90;
                                    btnIta.Width = 120;
                                    btnIta.Height = 30;
                                    finestra.Controls.Add(btnIta);

                                    var btnEng = new Button();
                                    btnEng.Text = "Inglese";
                                    btnEng.Font = new Font(btnEng.Font, FontStyle.Bold);
                                    btnEng.Left = 230;
                                    btnEng.Top = 90;
                                    btnEng.Width = 120;
                                    btnEng.Height = 30;
                                    finestra.Controls.Add(btnEng);

                                    // Eventi pulsanti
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


                    foreach (DataRow newRowT in dt.Rows)
                    {
                        DataRow newRow = dtReport.NewRow();

                        // A row with a blank VoceBilancio turns into an all-empty report row, used
                        // as a spacer between budget sections.
                        if (string.IsNullOrWhiteSpace(newRowT["VoceBilancio"].ToString()))
                        {
                            newRow["Anno"] = "";  // Anno
                            newRow["Gara"] = "";  // Gara
                            newRow["Progressivo"] = "";
                            newRow["VoceBilancio"] = "";
                            newRow["Numero"] = "";
                            newRow["Entrate"] = "";
                            newRow["Uscite"] = "";
                            newRow["Differenza"] = "";
                        }
                        else
                        {
                            newRow["Anno"] = newRowT["Anno"];  // Anno
                            newRow["Gara"] = newRowT["Gara"];  // Gara
                            newRow["Progressivo"] = newRowT["Progressivo"];
                            newRow["VoceBilancio"] = newRowT["VoceBilancio"];
                            // Zero amounts are shown as blank cells instead of 0. A NULL value
                            // makes Convert.ToDecimal throw and ends the whole report in the outer
                            // catch.
                            if (Convert.ToDecimal(newRowT["Numero"]) == 0) newRow["Numero"] = ""; else newRow["Numero"] = newRowT["Numero"];
                            if (Convert.ToDecimal(newRowT["Entrate"]) == 0) newRow["Entrate"] = ""; else newRow["Entrate"] = newRowT["Entrate"];
                            if (Convert.ToDecimal(newRowT["Uscite"]) == 0) newRow["Uscite"] = ""; else newRow["Uscite"] = newRowT["Uscite"];
                            if (Convert.ToDecimal(newRowT["Differenza"]) == 0) newRow["Differenza"] = ""; else newRow["Differenza"] = newRowT["Differenza"];

                        }


                        dtReport.Rows.Add(newRow);
                    }
                    // Preparo Data per inserire una data nell'intestazione
                    sSql = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable dtprog = queryParametri(sSql, conpub, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    // Preparo Codici gara
                    sSql = "select Descrizione from tabspecialita where Codice = @codice";
                    // Both programma and tabspecialita must return a row for this competition,
                    // otherwise Rows[0] throws.
                    DataTable dts = queryParametri(sSql, conpub, new MySqlParameter("@codice", dtprog.Rows[0]["Specialita"].ToString().Trim()));

                    DataTable dtintestazione = new DataTable();

                    dtintestazione.Columns.Add("DescrizioneGara");
                    dtintestazione.Columns.Add("Specialita");
                    dtintestazione.Columns.Add("NumeroPiattelli");
                    dtintestazione.Columns.Add("Societa");
                    dtintestazione.Columns.Add("Inizio");
                    dtintestazione.Columns.Add("Fine");
                    dtintestazione.Columns.Add("LogoI", typeof(string));

                    DataRow newRowI = dtintestazione.NewRow();
                    newRowI["DescrizioneGara"] = dtprog.Rows[0]["Denominazione1"];
                    newRowI["Specialita"] = dts.Rows[0]["Descrizione"];
                    newRowI["NumeroPiattelli"] = dtprog.Rows[0]["Piattelli_Ind"];


                    string datai = dtprog.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(datai, out DateTime di))
                    {
                        newRowI["Inizio"] = di.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        newRowI["Inizio"] = "";
                    }


                    string dataf = dtprog.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataf, out DateTime df))
                    {
                        newRowI["Fine"] = df.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        newRowI["Fine"] = "";
                    }


                    newRowI["Societa"] = dtprog.Rows[0]["Nome_Societa"];
                    string logoSoc = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (logoSoc == null || logoSoc.Trim() == "")
                        newRowI["LogoI"] = "";
                    else
                        newRowI["LogoI"] = logoSoc;

                    dtintestazione.Rows.Add(newRowI);

                    BilancioGaraRPT rpt = new BilancioGaraRPT();
                    // The report is bound once before its data is set, then cleared and bound
                    // again below, so the viewer reloads it with data and parameters in place.
                    crptw.ReportSource = rpt;
                    rpt.Database.Tables["DataTable1"].SetDataSource(dtReport);
                    rpt.Subreports[0].SetDataSource(dtintestazione);
                    rpt.SetParameterValue("Lingua", LinguaProgramma);

                    // Collego al report e imposto parametri
                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;

                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            rpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                            .Cast<string>()
                            .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            rpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            rpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after the print attempt, whether it succeeded or failed.
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        // Esportazione in Excel direttamente con SaveFileDialog

                        string report = MethodBase.GetCurrentMethod().Name;  // Usa il nome del report dinamicamente

                        string nomeBase = report + "_" + anno + "_" + gara + ".xls";  // Costruisco il nome di default

                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = nomeBase; // dove compongo il nome che ti serve

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    ExportFormatType tipo = ExportFormatType.Excel;

                                    rpt.ExportToDisk(tipo, sfd.FileName);

                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }
                        // The form closes whether the export was saved, cancelled or failed.
                        this.Close();
                    }



                }
            }
            catch (Exception ex)
            {
                // anno and gara may still be empty if the failure came before they were read, so
                // "0" is logged in their place.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sSql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
