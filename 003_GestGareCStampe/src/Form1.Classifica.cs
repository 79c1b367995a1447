using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using GestGareC_Controller;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
#if DOPPIONE // stesso metodo compilato in Form1.TimeTable.cs
        private DataTable queryParametri(string sql, MySqlConnection conn, params object[] valori)
        {
            DataTable dt = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                // Parameter names come from the index, so with no values the command runs
                // unchanged.
                for (int i = 0; i < valori.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, valori[i]);
                }
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            return dt;
        }
#endif

        /// <summary>
        /// Builds the individual ranking for the print request identified by id and shows it in the
        /// viewer. Depending on modostampa it then leaves it as a preview, prints it, or exports it
        /// to Excel.
        /// </summary>
        private void Classifica()
        {
            string sql = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pass = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string flgSSL = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SSL is required both when the flag is "S" and when it is empty. Only some other
            // explicit value turns the requirement off.
            string sslString = (flgSSL == "S" || flgSSL == "")
                               ? $"SslMode=Required;"
                               : "";
            string myConnection = $"server={server};database=gestgaredb;uid={utente};port={porta};UseCompression=True;Pwd={pass};{sslString}";
            try
            {
                using (MySqlConnection conn2 = new MySqlConnection(myConnection))
                {
                    conn2.Open();

                    // Each stamperiga row carries one competitor as a single '|'-separated string
                    // in its third column. Ordering by Progressivo keeps the ranking order in the
                    // report.
                    sql = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                    DataTable dt = queryParametri(sql, conn2, id);
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("Anno");
                    dt2.Columns.Add("Gara");
                    dt2.Columns.Add("Gruppo");
                    dt2.Columns.Add("Posizione");
                    dt2.Columns.Add("Tiratore");
                    dt2.Columns.Add("Categoria");
                    dt2.Columns.Add("Qualifica");
                    // Creates Serie1 to Serie8, so no more than eight qualification series have a
                    // column.
                    for (int i = 1; i < 9; i++)
                    {
                        dt2.Columns.Add("Serie" + i.ToString().Trim());
                    }
                    dt2.Columns.Add("Shoot-In");
                    dt2.Columns.Add("TotaleQualifica");
                    dt2.Columns.Add("SerieFinale");
                    dt2.Columns.Add("TotaleFinale");
                    for (int i = 1; i < 6; i++)
                    {
                        dt2.Columns.Add("ISSF" + i.ToString().Trim());
                    }
                    dt2.Columns.Add("Shoot-Off");
                    dt2.Columns.Add("Pettorale");
                    dt2.Columns.Add("Squadra");
                    dt2.Columns.Add("CatSquadra");
                    dt2.Columns.Add("Tessera");
                    dt2.Columns.Add("CriterioSquadra");
                    dt2.Columns.Add("Nazione");
                    // dt3 is the table the report binds to. It keeps only the columns the report
                    // layout reads, so Squadra, CatSquadra, CriterioSquadra and Nazione are
                    // dropped.
                    DataTable dt3 = new DataTable();
                    dt3.Columns.Add("Anno");
                    dt3.Columns.Add("Gara");
                    dt3.Columns.Add("Gruppo");
                    dt3.Columns.Add("Posizione");
                    dt3.Columns.Add("Tiratore");
                    dt3.Columns.Add("Categoria");
                    dt3.Columns.Add("Qualifica");
                    for (int i = 1; i < 9; i++)
                    {
                        dt3.Columns.Add("Serie" + i.ToString().Trim());
                    }
                    dt3.Columns.Add("Shoot-In");
                    dt3.Columns.Add("TotaleQualifica");
                    dt3.Columns.Add("SerieFinale");
                    dt3.Columns.Add("TotaleFinale");
                    for (int i = 1; i < 6; i++)
                    {
                        dt3.Columns.Add("ISSF" + i.ToString().Trim());
                    }
                    dt3.Columns.Add("Shoot-Off");
                    dt3.Columns.Add("Pettorale");
                    dt3.Columns.Add("Tessera");
                    String gruppo = "";
                    bool sceltaLinguaFatta = false;
                    // anno, gara and gruppo are overwritten on every row. After the loop they hold
                    // the values of the last row, and the header, group lookup and export file
                    // name all use those.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string[] s = dt.Rows[i][2].ToString().Trim().Split('|');

                        anno = s[0];
                        gara = s[1];
                        gruppo = s[2];
                        sql = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                        DataTable dt4 = queryParametri(sql, conn2, anno, gara);
                        // The language dialog is shown only while the language is still "it" and
                        // no button has been pressed. Closing the window without choosing leaves
                        // sceltaLinguaFatta false, so a later row may ask again. Once "en" is
                        // chosen, the outer check is false and no further question is asked.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {

                            // A missing programma row, a NULL type, or any type other than "I" all
                            // fall back to Italian.
                            if (dt4.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dt4.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (dt4.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Crea la finestra
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Testo sopra i bottoni
                                        Label lbl = new Label();
                                        lbl.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);

                                        // Bottone Italiano
                                        Button btnIT = new Button();
                                        btnIT.Text = "Italiano";
                                        btnIT.Font = new Font(btnIT.Font, FontStyle.Bold);
                                        btnIT.Left = 80;
                                        btnIT.Top = 90;
                                        btnIT.Width = 120;
                                        btnIT.Height = 30;
                                        finestra.Controls.Add(btnIT);

                                        // Bottone Inglese
                                        Button btnEN = new Button();
                                        btnEN.Text = "Inglese";
                                        btnEN.Font = new Font(btnEN.Font, FontStyle.Bold);
                                        btnEN.Left = 230;
                                        btnEN.Top = 90;
                                        btnEN.Width = 120;
                                        btnEN.Height = 30;
                                        finestra.Controls.Add(btnEN);

                                        // Gestori click
                                        btnIT.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        btnEN.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // Mostra la finestra come dialogo
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }

                        }

                        DataRow dr = dt2.NewRow();
                        // The first seven fields map one to one onto Anno through Qualifica.
                        for (int j = 0; j < 7; j++)
                        {
                            dr[j] = s[j];
                        }
                        // The layout is 7 fixed fields, then a variable number of series, then 20
                        // trailing fields. With 35 fields this gives 35 - 20 - 7 = 8, filling
                        // Serie1 to Serie8. With 31 fields it gives 4, and Serie5 to Serie8 stay
                        // empty.
                        int NumeroColonne = s.Length - 20 - 7;

                        for (int j = 0; j < NumeroColonne; j++)
                        {
                            dr[7 + j] = s[7 + j];
                        }
                        // Column 15 is Shoot-In, the first column after Serie8. The next 16
                        // fields, from s.Length - 20 up to s.Length - 5, fill Shoot-In through
                        // Nazione (columns 15 to 30). The last 4 fields are never read.
                        int k = 15;
                        for (int j = s.Length - 20; j < s.Length - 4; j++)
                        {
                            dr[k] = s[j];
                            k++;
                        }

                        dt2.Rows.Add(dr);
                    }
                    // Copies by column name, so the order of the columns in dt2 and dt3 can differ
                    // without affecting the result.
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        DataRow dr = dt2.Rows[i];
                        DataRow dr2 = dt3.NewRow();
                        dr2["Anno"] = dr["Anno"];
                        dr2["Gara"] = dr["Gara"];
                        dr2["Gruppo"] = dr["Gruppo"];
                        dr2["Posizione"] = dr["Posizione"];
                        dr2["Tiratore"] = dr["Tiratore"];
                        dr2["Categoria"] = dr["Categoria"];
                        dr2["Qualifica"] = dr["Qualifica"];
                        dr2["Serie1"] = dr["Serie1"];
                        dr2["Serie2"] = dr["Serie2"];
                        dr2["Serie3"] = dr["Serie3"];
                        dr2["Serie4"] = dr["Serie4"];
                        dr2["Serie5"] = dr["Serie5"];
                        dr2["Serie6"] = dr["Serie6"];
                        dr2["Serie7"] = dr["Serie7"];
                        dr2["Serie8"] = dr["Serie8"];
                        dr2["Shoot-In"] = dr["Shoot-In"];
                        dr2["TotaleQualifica"] = dr["TotaleQualifica"];
                        dr2["SerieFinale"] = dr["SerieFinale"];
                        dr2["TotaleFinale"] = dr["TotaleFinale"];
                        dr2["ISSF1"] = dr["ISSF1"];
                        dr2["ISSF2"] = dr["ISSF2"];
                        dr2["ISSF3"] = dr["ISSF3"];
                        dr2["ISSF4"] = dr["ISSF4"];
                        dr2["ISSF5"] = dr["ISSF5"];
                        dr2["Shoot-Off"] = dr["Shoot-Off"];
                        dr2["Pettorale"] = dr["Pettorale"];
                        dr2["Tessera"] = dr["Tessera"];
                        dt3.Rows.Add(dr2);
                    }
                    // The header uses the programma row of the last anno and gara read. Rows[0]
                    // throws when nothing matched, including when stamperiga returned no rows, and
                    // the outer catch then logs it.
                    sql = "select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable dt5 = queryParametri(sql, conn2, anno, gara);
                    sql = "select Descrizione from tabspecialita where Codice = @p0";
                    DataTable dt6 = queryParametri(sql, conn2, dt5.Rows[0]["Specialita"].ToString().Trim());
                    DataTable dt7 = new DataTable();
                    dt7.Columns.Add("DescrizioneGara");
                    dt7.Columns.Add("Specialita");
                    dt7.Columns.Add("NumeroPiattelli");
                    dt7.Columns.Add("Societa");
                    dt7.Columns.Add("Inizio");
                    dt7.Columns.Add("Fine");
                    dt7.Columns.Add("LogoI", typeof(string));
                    DataRow dr4 = dt7.NewRow();
                    dr4["DescrizioneGara"] = dt5.Rows[0]["Denominazione1"];
                    dr4["Specialita"] = dt6.Rows[0]["Descrizione"];
                    dr4["NumeroPiattelli"] = dt5.Rows[0]["Piattelli_Ind"];

                    // Recupera le stringhe dal DataTable
                    string dataInizioStr = dt5.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(dataInizioStr, out DateTime dataInizio))
                    {
                        // The month name comes from the current culture, not from the report
                        // language chosen above.
                        dr4["Inizio"] = dataInizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr4["Inizio"] = "";
                    }

                    string dataFineStr = dt5.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFineStr, out DateTime dataFine))
                    {
                        dr4["Fine"] = dataFine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr4["Fine"] = "";
                    }

                    dr4["Societa"] = dt5.Rows[0]["Nome_Societa"];

                    string filemio2 = "C:\\GestGare25\\gestgarecstampe.ini";
                    string logoI = leggi_ini_File(filemio2, "Generale", "LogoIntestazione");
                    // An absent or blank logo setting is stored as an empty string so the LogoI
                    // column is never null.
                    if (logoI == null || logoI.Trim() == "")
                    {
                        dr4["LogoI"] = "";
                    }
                    else
                    {
                        dr4["LogoI"] = logoI;
                    }

                    dt7.Rows.Add(dr4);
                    ClassificaDefinitivaRPT rpt = new ClassificaDefinitivaRPT();
                    // The table name "DataTable1" and subreport index 0 must match the report
                    // design. Column names in dt3 and dt7 must match its fields.
                    rpt.Database.Tables["DataTable1"].SetDataSource(dt3);
                    rpt.Subreports[0].SetDataSource(dt7);
                    sql = "select * from gruppi where Anno = @p0 and Gara = @p1 and Gruppo = @p2";
                    DataTable dt8 = queryParametri(sql, conn2, anno, gara, gruppo);
                    // Used when the group has no row in gruppi.
                    string DesGruppo = "GENERALE";
                    if (dt8.Rows.Count > 0)
                    {
                        DesGruppo = dt8.Rows[0]["Descrizione"].ToString().Trim();
                    }
                    rpt.SetParameterValue("DescrizioneGruppo", DesGruppo);
                    rpt.SetParameterValue("Lingua", LinguaProgramma);
                    // Clearing ReportSource first makes the viewer let go of any report it already
                    // holds before taking the new one.
                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;
                    if (modostampa == "ANT")
                    {

                    }
                    else
                    {
                        if (modostampa == "STM")
                        {
                            try
                            {
                                // Stampa su stampante predefinita

                                rpt.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                rpt.PrintOptions.PaperSize = PaperSize.PaperA4;
                                // Prints one copy, with no collation, of all pages (0, 0 means no
                                // page range).
                                rpt.PrintToPrinter(1, false, 0, 0);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Errore durante la stampa: " + ex.Message);
                            }
                            this.Close();
                        }
                        else
                        {
                            if (modostampa == "EXC")
                            {
                                // esporto in excel
                                string currentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                                // The suggested name starts with the method name, so renaming this
                                // method changes the exported file name.
                                string fileName = currentMethodName + "_" + anno + "_" + gara + ".xls";
                                using (SaveFileDialog dlg = new SaveFileDialog())
                                {
                                    dlg.Filter = "Excel 97-2003 (*.xls)|*.xls";
                                    dlg.FileName = fileName;
                                    if (dlg.ShowDialog() == DialogResult.OK)
                                    {
                                        try
                                        {
                                            rpt.ExportToDisk(ExportFormatType.Excel, dlg.FileName);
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

                }
            }

            catch (Exception e)
            {
                // Empty anno or gara are logged as "0", for example when the failure happens
                // before any row was parsed.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Same flow as Classifica, but for the report grouped by competitor group. Each row also
        /// carries its own DesGruppo.
        /// </summary>
        private void ClassificheIndMassive()
        {
            string sql = "";

            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pass = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string flgSSL = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslString = (flgSSL == "S" || flgSSL == "")
                               ? $"SslMode=Required;"
                               : "";
            string myConnection = $"server={server};database=gestgaredb;uid={utente};port={porta};UseCompression=True;Pwd={pass};{sslString}";

            try
            {
                using (MySqlConnection conn2 = new MySqlConnection(myConnection))
                {
                    conn2.Open();

                    // ---- (1) Lettura dei dati dalla tabella stamperiga ----
                    sql = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                    DataTable dt = queryParametri(sql, conn2, id);

                    // ---- (2) Creazione di dt2 con colonne per i dati principali ----
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("Anno");
                    dt2.Columns.Add("Gara");
                    dt2.Columns.Add("Gruppo");
                    dt2.Columns.Add("Posizione");
                    dt2.Columns.Add("Tiratore");
                    dt2.Columns.Add("Categoria");
                    dt2.Columns.Add("Qualifica");
                    for (int i = 1; i < 9; i++)
                    {
                        dt2.Columns.Add("Serie" + i);
                    }
                    dt2.Columns.Add("Shoot-In");
                    dt2.Columns.Add("TotaleQualifica");
                    dt2.Columns.Add("SerieFinale");
                    dt2.Columns.Add("TotaleFinale");
                    for (int i = 1; i < 6; i++)
                    {
                        dt2.Columns.Add("ISSF" + i);
                    }
                    dt2.Columns.Add("Shoot-Off");
                    dt2.Columns.Add("Pettorale");
                    dt2.Columns.Add("Squadra");
                    dt2.Columns.Add("CatSquadra");
                    dt2.Columns.Add("Tessera");
                    dt2.Columns.Add("CriterioSquadra");
                    dt2.Columns.Add("Nazione");

                    // ---- (3) Crezione di dt3 (definitiva) + colonna aggiuntiva "DesGruppo" ----
                    DataTable dt3 = new DataTable();
                    dt3.Columns.Add("Anno");
                    dt3.Columns.Add("Gara");
                    dt3.Columns.Add("Gruppo");
                    dt3.Columns.Add("Posizione");
                    dt3.Columns.Add("Tiratore");
                    dt3.Columns.Add("Categoria");
                    dt3.Columns.Add("Qualifica");
                    for (int i = 1; i < 9; i++)
                    {
                        dt3.Columns.Add("Serie" + i);
                    }
                    dt3.Columns.Add("Shoot-In");
                    dt3.Columns.Add("TotaleQualifica");
                    dt3.Columns.Add("SerieFinale");
                    dt3.Columns.Add("TotaleFinale");
                    for (int i = 1; i < 6; i++)
                    {
                        dt3.Columns.Add("ISSF" + i);
                    }
                    dt3.Columns.Add("Shoot-Off");
                    dt3.Columns.Add("Pettorale");
                    dt3.Columns.Add("Tessera");
                    // Only this table has DesGruppo. The grouped report reads it per row, instead
                    // of the single DescrizioneGruppo parameter used by Classifica.
                    dt3.Columns.Add("DesGruppo"); // colonna che useremo per la descrizione di gruppo

                    // ---- (A) Parsing e scelta della lingua (Italiano/Inglese) come nel metodo Classifica ----
                    String gruppo = "";
                    bool sceltaLinguaFatta = false;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string[] s = dt.Rows[i][2].ToString().Trim().Split('|');

                        anno = s[0];
                        gara = s[1];
                        gruppo = s[2];
                        sql = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                        DataTable dt4 = queryParametri(sql, conn2, anno, gara);
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {

                            if (dt4.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dt4.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (dt4.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Crea la finestra
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Testo sopra i bottoni
                                        Label lbl = new Label();
                                        lbl.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);

                                        // Bottone Italiano
                                        Button btnIT = new Button();
                                        btnIT.Text = "Italiano";
                                        btnIT.Font = new Font(btnIT.Font, FontStyle.Bold);
                                        btnIT.Left = 80;
                                        btnIT.Top = 90;
                                        btnIT.Width = 120;
                                        btnIT.Height = 30;
                                        finestra.Controls.Add(btnIT);

                                        // Bottone Inglese
                                        Button btnEN = new Button();
                                        btnEN.Text = "Inglese";
                                        btnEN.Font = new Font(btnEN.Font, FontStyle.Bold);
                                        btnEN.Left = 230;
                                        btnEN.Top = 90;
                                        btnEN.Width = 120;
                                        btnEN.Height = 30;
                                        finestra.Controls.Add(btnEN);

                                        // Gestori click
                                        btnIT.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        btnEN.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // Mostra la finestra come dialogo
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }

                        }

                        // ---- (B) Creazione riga in dt2 ----
                        DataRow dr = dt2.NewRow();
                        for (int j = 0; j < 7; j++)
                        {
                            dr[j] = s[j];
                        }
                        // Same layout as in Classifica: 7 fixed fields, the series, then 20
                        // trailing fields of which the last 4 are ignored. For example, 33 fields
                        // gives 6 series.
                        int NumeroColonne = s.Length - 20 - 7;
                        for (int j = 0; j < NumeroColonne; j++)
                        {
                            dr[7 + j] = s[7 + j];
                        }

                        // Index 15 is Shoot-In. The loop fills 16 columns, Shoot-In through
                        // Nazione.
                        int k = 15;
                        for (int j = s.Length - 20; j < s.Length - 4; j++)
                        {
                            dr[k] = s[j];
                            k++;
                        }

                        dt2.Rows.Add(dr);
                    }

                    // ===============================================================
                    // (C) Copia dt2 -> dt3, includendo la lettura della descrizione di gruppo
                    // ===============================================================
                    string DesGruppo = "";
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        DataRow dr = dt2.Rows[i];
                        DataRow dr2 = dt3.NewRow();

                        dr2["Anno"] = dr["Anno"];
                        dr2["Gara"] = dr["Gara"];
                        dr2["Gruppo"] = dr["Gruppo"];
                        dr2["Posizione"] = dr["Posizione"];
                        dr2["Tiratore"] = dr["Tiratore"];
                        dr2["Categoria"] = dr["Categoria"];
                        dr2["Qualifica"] = dr["Qualifica"];
                        dr2["Serie1"] = dr["Serie1"];
                        dr2["Serie2"] = dr["Serie2"];
                        dr2["Serie3"] = dr["Serie3"];
                        dr2["Serie4"] = dr["Serie4"];
                        dr2["Serie5"] = dr["Serie5"];
                        dr2["Serie6"] = dr["Serie6"];
                        dr2["Serie7"] = dr["Serie7"];
                        dr2["Serie8"] = dr["Serie8"];
                        dr2["Shoot-In"] = dr["Shoot-In"];
                        dr2["TotaleQualifica"] = dr["TotaleQualifica"];
                        dr2["SerieFinale"] = dr["SerieFinale"];
                        dr2["TotaleFinale"] = dr["TotaleFinale"];
                        dr2["ISSF1"] = dr["ISSF1"];
                        dr2["ISSF2"] = dr["ISSF2"];
                        dr2["ISSF3"] = dr["ISSF3"];
                        dr2["ISSF4"] = dr["ISSF4"];
                        dr2["ISSF5"] = dr["ISSF5"];
                        dr2["Shoot-Off"] = dr["Shoot-Off"];
                        dr2["Pettorale"] = dr["Pettorale"];
                        dr2["Tessera"] = dr["Tessera"];

                        // ---- (C.1) Lettura descrizione di gruppo se cambia la stringa "gruppo" ----
                        string currentDesGruppo = "";
                        if (dr2["Gruppo"] != DesGruppo) //compreso il primo giro perchè è =""
                        {
                            sql = "select * from gruppi where Anno = @p0 and Gara = @p1 and Gruppo = @p2";
                            // The group is looked up under the anno and gara of the last parsed
                            // row, not the row's own Anno and Gara columns.
                            DataTable dt8 = queryParametri(sql, conn2, anno, gara, dr2["Gruppo"]?.ToString());
                            currentDesGruppo = "GENERALE";
                            if (dt8.Rows.Count > 0)
                            {
                                currentDesGruppo = dt8.Rows[0]["Descrizione"].ToString().Trim();
                            }
                            DesGruppo = dr2["Gruppo"].ToString().Trim();

                        }
                        dr2["DesGruppo"] = currentDesGruppo;

                        dt3.Rows.Add(dr2);
                    }

                    // ---- (D) Lettura info dalla tabella programma e specialità ----
                    sql = "select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable dt5 = queryParametri(sql, conn2, anno, gara);

                    sql = "select Descrizione from tabspecialita where Codice = @p0";
                    DataTable dt6 = queryParametri(sql, conn2, dt5.Rows[0]["Specialita"].ToString().Trim());

                    // ---- (E) Creazione DataTable (dt7) con informazioni di intestazione (che fanno da subreport) ----
                    DataTable dt7 = new DataTable();
                    dt7.Columns.Add("DescrizioneGara");
                    dt7.Columns.Add("Specialita");
                    dt7.Columns.Add("NumeroPiattelli");
                    dt7.Columns.Add("Societa");
                    dt7.Columns.Add("Inizio");
                    dt7.Columns.Add("Fine");
                    dt7.Columns.Add("LogoI", typeof(string));

                    DataRow dr4 = dt7.NewRow();
                    dr4["DescrizioneGara"] = dt5.Rows[0]["Denominazione1"];
                    dr4["Specialita"] = dt6.Rows[0]["Descrizione"];
                    dr4["NumeroPiattelli"] = dt5.Rows[0]["Piattelli_Ind"];

                    // Formattazione date
                    string dataInizioStr = dt5.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(dataInizioStr, out DateTime dataInizio))
                    {
                        dr4["Inizio"] = dataInizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr4["Inizio"] = "";
                    }

                    string dataFineStr = dt5.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFineStr, out DateTime dataFine))
                    {
                        dr4["Fine"] = dataFine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr4["Fine"] = "";
                    }

                    dr4["Societa"] = dt5.Rows[0]["Nome_Societa"];

                    // Path del logo
                    string filemio2 = @"C:\GestGare25\gestgarecstampe.ini";
                    string logoI = leggi_ini_File(filemio2, "Generale", "LogoIntestazione");
                    if (logoI == null || logoI.Trim() == "")
                    {
                        dr4["LogoI"] = "";
                    }
                    else
                    {
                        dr4["LogoI"] = logoI;
                    }

                    dt7.Rows.Add(dr4);

                    // ---- (F) Creazione & Esecuzione report pro-gruppo ----
                    ClassificaDefinitivaRPT_RAGGRUPPAMENTO1 rpt = new ClassificaDefinitivaRPT_RAGGRUPPAMENTO1();

                    rpt.Database.Tables["DataTable1"].SetDataSource(dt3);

                    rpt.Subreports[0].SetDataSource(dt7);

                    // Passo la lingua scelta
                    rpt.SetParameterValue("Lingua", LinguaProgramma);

                    // Visualizzo nel viewer
                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;

                    // ---- (G) Gestione modalità: anteprima, stampa, export excel ----
                    if (modostampa == "ANT")
                    {
                        // Nulla: il report è già assegnato al viewer più in alto
                    }
                    else
                    {
                        if (modostampa == "STM")
                        {
                            try
                            {
                                rpt.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters
                                                                               .Cast<string>()
                                                                               .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                                rpt.PrintOptions.PaperSize = PaperSize.PaperA4;
                                rpt.PrintToPrinter(1, false, 0, 0);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Errore durante la stampa: " + ex.Message);
                            }
                            this.Close();
                        }
                        else
                        {
                            if (modostampa == "EXC")
                            {
                                // Export in excel
                                string currentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                                // The file name is built from the method name, so it starts with
                                // ClassificheIndMassive.
                                string fileName = currentMethodName + "_" + anno + "_" + gara + ".xls";
                                using (SaveFileDialog dlg = new SaveFileDialog())
                                {
                                    dlg.Filter = "Excel 97-2003 (*.xls)|*.xls";
                                    dlg.FileName = fileName;
                                    if (dlg.ShowDialog() == DialogResult.OK)
                                    {
                                        try
                                        {
                                            rpt.ExportToDisk(ExportFormatType.Excel, dlg.FileName);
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
                }
            }
            catch (Exception e)
            {
                // Empty anno or gara are logged as "0".
                scrivilog(
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    e.Message + " " + sql,
                    (anno == "") ? "0" : anno,
                    (gara == "") ? "0" : gara
                );
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

    }
}
