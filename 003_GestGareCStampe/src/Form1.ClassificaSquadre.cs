/*
 * Builds two Crystal Reports team rankings for the print job whose id is held in the form field
 * `id`: an individual ranking that carries team data, and a team ranking. Each method follows the
 * same steps. It reads and decrypts the MySQL connection settings from an INI file and loads that
 * job's `stamperiga` rows in Progressivo order. It splits each row's pipe-separated text into a
 * DataTable bound to the report, and builds a one-row header table for the first subreport from
 * the `programma` and `tabspecialita` records. The form fields `LinguaProgramma`, `anno`, `gara`,
 * `modostampa` and the viewer `crptw` are shared state: the methods read them and overwrite some
 * of them. Depending on `modostampa`, the report is shown, printed or exported.
 */
namespace GestGareC_Stampe
{
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.Shared;
    using MySql.Data.MySqlClient;
    using System;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    public partial class Form1 : Form
    {
        /// <summary>
        /// Turns a value into a quoted MySQL string literal for the SQL built in this file, so a
        /// value such as O'Neil becomes 'O\'Neil' instead of ending the literal early. A null value
        /// gives '' rather than throwing.
        /// </summary>
        private static string TestoSql(string valore)
        {
            return "'" + MySqlHelper.EscapeString(valore ?? "") + "'";
        }

        /// <summary>
        /// Fills ClassificaIndividualexSquadreRPT with one row per stamperiga record, sets its
        /// header subreport and its DescrizioneGruppo and Lingua parameters, then previews, prints
        /// or exports it. Any exception raised outside the print and export handlers ends in the
        /// outer catch, which logs it and shows a generic message.
        /// </summary>
        private void ClassificaIndividualexSquadre()
        {
            string cmd = "";
            // Each connection setting is stored encrypted in GestGareCMySQL.ini under the Generale
            // section and decrypted with AES_Decrypt before use.
            Form1.IniFile file = new Form1.IniFile("GestGareCMySQL.ini");
            string ip = AES_Decrypt(file.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string uid = AES_Decrypt(file.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd = AES_Decrypt(file.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string port = AES_Decrypt(file.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslmode = AES_Decrypt(file.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is added when the decrypted SSLMode value is "S" or empty. Any
            // other value, for example "N", leaves the SSL option out of the connection string.
            string connStr = "server=" + ip + ";database=gestgaredb" + ";uid=" + uid + ";port=" + port + ";UseCompression=True;Pwd=" + pwd + ";" + ((sslmode == "S" || sslmode == "") ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connStr))
                {
                    conn.Open();
                    // Every print line for this job is read in Progressivo order, so the report
                    // rows keep the order in which the lines were stored.
                    cmd = $"select * from " + $"gestgaredb.stamperiga where id = {TestoSql(id)} order by Progressivo";
                    DataTable stp = query(cmd, conn);
                    // Column positions matter because rows are filled by index: 0 Anno, 1 Gara, 2
                    // Gruppo, 3 Posizione, 4 Tiratore, 5 Pettorale, 6 Categoria, 7 Qualifica, 8
                    // Tessera, 9–16 Serie1–Serie8, 17 Shoot-In, 18 TotaleQualifica, 19
                    // SerieFinale, 20 Shoot-Off, 21–25 ISSF1–ISSF5, 26 TotaleFinale, 27 Squadre.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Gruppo");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Pettorale");
                    dt.Columns.Add("Categoria");
                    dt.Columns.Add("Qualifica");
                    dt.Columns.Add("Tessera");
                    for (int k = 1; k < 9; k++)
                        dt.Columns.Add("Serie" + k.ToString().Trim());
                    dt.Columns.Add("Shoot-In");
                    dt.Columns.Add("TotaleQualifica");
                    dt.Columns.Add("SerieFinale");
                    dt.Columns.Add("Shoot-Off");
                    for (int k = 1; k < 6; k++)
                        dt.Columns.Add("ISSF" + k.ToString().Trim());
                    dt.Columns.Add("TotaleFinale");
                    dt.Columns.Add("Squadre");
                    string Gruppo = "";
                    // Set only by the dialog buttons. Once a choice is made, later rows in this
                    // call no longer ask for the language.
                    bool sceltaLinguaFatta = false;
                    // Holds the programma record of the first row. With no stamperiga rows it
                    // stays empty, and the later Rows[0] access throws into the outer catch.
                    DataTable pprg = new DataTable();
                    for (int n = 0; n < stp.Rows.Count; n++)
                    {
                        // Column 2 of stamperiga holds the whole line as text separated by "|".
                        // Its first two fields are the year and the competition, and they
                        // overwrite the form's anno and gara fields.
                        string GenQ = stp.Rows[n][2].ToString().Trim();
                        string[] GenQunpacked = GenQ.Split('|');
                        anno = GenQunpacked[0];
                        gara = GenQunpacked[1];
                        // scelta della lingua
                        cmd = $"select Tipo_Competizione from programma where Anno = {TestoSql(anno)} and Gara = {TestoSql(gara)}";
                        DataTable ltg = query(cmd, conn);
                        // The language is asked only while LinguaProgramma is still "it" and no
                        // button has been pressed. A value of "en" left by an earlier call skips
                        // the question entirely. A missing programma row, a NULL
                        // Tipo_Competizione, or any type other than "I" keeps Italian.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            if (ltg.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (ltg.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (ltg.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Modal dialog with two buttons. If it is closed without
                                        // pressing a button, the flag stays false and
                                        // LinguaProgramma stays "it", so the next row for an "I"
                                        // competition shows the dialog again.
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog; // non ridimensionabile
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;
                                        // testo
                                        Label messaggio = new Label();
                                        messaggio.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        messaggio.Font = new Font(messaggio.Font, FontStyle.Bold);
                                        messaggio.Left = 20;
                                        messaggio.Top = 20;
                                        messaggio.Width = 390;
                                        messaggio.Height = 50;
                                        finestra.Controls.Add(messaggio);
                                        // Pulsante Italiano
                                        Button btnIta = new Button();
                                        btnIta.Text = "Italiano";
                                        btnIta.Font = new Font(btnIta.Font, FontStyle.Bold);
                                        btnIta.Left = 80;
                                        btnIta.Top = 90;
                                        btnIta.Width = 120;
                                        btnIta.Height = 30;
                                        finestra.Controls.Add(btnIta);
                                        // Pulsante Inglese
                                        Button btnEng = new Button();
                                        btnEng.Text = "Inglese";
                                        btnEng.Font = new Font(btnEng.Font, FontStyle.Bold);
                                        btnEng.Left = 230;
                                        btnEng.Top = 90;
                                        btnEng.Width = 120;
                                        btnEng.Height = 30;
                                        finestra.Controls.Add(btnEng);
                                        // Azione pulsante Italiano
                                        btnIta.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        // Azione pulsante Inglese
                                        btnEng.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        // Mostra finestra in modo modale (blocca la back app)
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }
                        // The programma record, including SerieMax computed in SQL as
                        // Piattelli_Ind / PiattelliSerie, is read only for the first row. Every
                        // later row uses that record's series count.
                        if (n == 0)
                        {
                            cmd = $"select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = {TestoSql(anno)} and Gara = {TestoSql(gara)}";
                            pprg = query(cmd, conn);
                        }
                        DataRow dr = dt.NewRow();
                        // Fields 0–5 go first into columns 0–5. Columns 1 and 5 are then
                        // overwritten and column 5 onward is reassigned, so in the end only Anno,
                        // Gruppo, Posizione and Tiratore keep these values.
                        for (int k = 0; k < 6; k++)
                            dr[k] = GenQunpacked[k];
                        dr[1] = gara; // mettiamo la gara effettiva
                        // Pettorale and Tessera are taken counting back from the end of the line
                        // (sixth and third from last), so they stay correct whatever the number of
                        // series fields in the middle.
                        dr[5] = GenQunpacked[GenQunpacked.Length - 6];
                        dr[6] = GenQunpacked[5];
                        dr[7] = GenQunpacked[6];
                        dr[8] = GenQunpacked[GenQunpacked.Length - 3];
                        // For example, Piattelli_Ind 100 and PiattelliSerie 25 give kMax 4. Fields
                        // 7–10 then fill Serie1–Serie4 (columns 9–12), and Serie5–Serie8 stay
                        // empty. The Serie columns hold at most eight series.
                        int kMax = Convert.ToInt32(pprg.Rows[0]["SerieMax"].ToString().Trim());
                        int k2 = 9;
                        for (int k = 0; k < kMax; k++)
                        {
                            dr[k2] = GenQunpacked[7 + k];
                            k2++;
                        }
                        // Fixed positions from the end of the line: the 13th from last is
                        // TotaleFinale, the 12th is Shoot-Off, the 11th to 7th are ISSF1–ISSF5,
                        // and the 2nd from last is Squadre.
                        dr[20] = GenQunpacked[GenQunpacked.Length - 12];
                        dr[21] = GenQunpacked[GenQunpacked.Length - 11];
                        dr[22] = GenQunpacked[GenQunpacked.Length - 10];
                        dr[23] = GenQunpacked[GenQunpacked.Length - 9];
                        dr[24] = GenQunpacked[GenQunpacked.Length - 8];
                        dr[25] = GenQunpacked[GenQunpacked.Length - 7];
                        dr[26] = GenQunpacked[GenQunpacked.Length - 13];
                        dr[27] = GenQunpacked[GenQunpacked.Length - 2];
                        // Starting after the series fields, this loop copies the next values that
                        // are not at the tail positions read above into columns 17, 18 and 19
                        // (Shoot-In, TotaleQualifica, SerieFinale). It stops after three. With
                        // kMax 4 it reads fields 11, 12 and 13.
                        int kISSF = 17;
                        for (int k = 7 + kMax; k < GenQunpacked.Length; k++)
                        {
                            if (k != 5 && k != 6 && k != 7 && k != GenQunpacked.Length - 6 && k != GenQunpacked.Length - 3 && k != GenQunpacked.Length - 11 && k != GenQunpacked.Length - 10 && k != GenQunpacked.Length - 9 && k != GenQunpacked.Length - 8 && k != GenQunpacked.Length - 7 && k != GenQunpacked.Length - 12)
                            {
                                dr[kISSF] = GenQunpacked[k];
                                kISSF++;
                                if (kISSF > 19) break;
                            }
                        }
                        // Only the last row's group code survives the loop, and it is the one used
                        // later to look up the group description.
                        Gruppo = GenQunpacked[2];
                        dt.Rows.Add(dr);
                    }
                    // recupero dati sul programma
                    cmd = $"select Descrizione from tabspecialita where Codice = {TestoSql(pprg.Rows[0]["Specialita"].ToString().Trim())}";
                    // The specialty description is looked up from the code in the first row's
                    // programma record. If no tabspecialita row matches, spp.Rows[0] throws into
                    // the outer catch.
                    DataTable spp = query(cmd, conn);
                    ClassificaIndividualexSquadreRPT dc = new ClassificaIndividualexSquadreRPT();
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("DescrizioneGara");
                    dt2.Columns.Add("Specialita");
                    dt2.Columns.Add("NumeroPiattelli");
                    dt2.Columns.Add("Societa");
                    dt2.Columns.Add("Inizio");
                    dt2.Columns.Add("Fine");
                    dt2.Columns.Add("LogoI", typeof(string));
                    // The single header row feeds the report's first subreport: competition name,
                    // specialty, number of targets, club, start and end dates, and logo path.
                    DataRow dr2 = dt2.NewRow();
                    dr2["DescrizioneGara"] = pprg.Rows[0]["Denominazione1"];
                    dr2["Specialita"] = spp.Rows[0]["Descrizione"];
                    dr2["NumeroPiattelli"] = pprg.Rows[0]["Piattelli_Ind"];
                    string dIDa = pprg.Rows[0]["Data_Inizio"].ToString().Trim();
                    // Dates that parse under the current culture are written as two-digit day,
                    // full month name and four-digit year in that culture. Anything that does not
                    // parse, such as an empty field, leaves the column as "".
                    if (DateTime.TryParse(dIDa, out DateTime dIA))
                        dr2["Inizio"] = dIA.ToString("dd MMMM yyyy");
                    else
                        dr2["Inizio"] = "";
                    string dFDa = pprg.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dFDa, out DateTime dFA))
                        dr2["Fine"] = dFA.ToString("dd MMMM yyyy");
                    else
                        dr2["Fine"] = "";
                    dr2["Societa"] = pprg.Rows[0]["Nome_Societa"];
                    // The logo path comes from a fixed INI file. A missing or blank entry becomes
                    // "" so the LogoI column is never null.
                    string logoIntestazioneIdentificativoGara = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                        if (logoIntestazioneIdentificativoGara == null || logoIntestazioneIdentificativoGara.Trim() == "")
                        {
                            dr2["LogoI"] = "";
                        }
                        else
                        {
                            dr2["LogoI"] = logoIntestazioneIdentificativoGara;
                        }
                    dt2.Rows.Add(dr2);
                    // The header table goes to the first subreport and the row table to the main
                    // report's DataTable1.
                    dc.Subreports[0].SetDataSource(dt2);
                    dc.Database.Tables["DataTable1"].SetDataSource(dt);
                    // recupero descrizione gruppo
                    cmd = $"select * from gruppi where Anno = {TestoSql(anno)} and Gara = {TestoSql(gara)} and Gruppo = {TestoSql(Gruppo)}";
                    // The group is looked up with the last row's anno, gara and Gruppo. When no
                    // gruppi row exists, the parameter keeps the default value.
                    DataTable gru = query(cmd, conn);
                    // The description is passed wrapped in single quotes, for example 'GENERALE',
                    // both for the default and for a value read from gruppi.
                    string DescrizioneGruppo = "'GENERALE'";
                    if (gru.Rows.Count > 0)
                        DescrizioneGruppo = "'" + gru.Rows[0]["Descrizione"].ToString().Trim() + "'";
                    dc.SetParameterValue("DescrizioneGruppo", DescrizioneGruppo);
                    dc.SetParameterValue("Lingua", LinguaProgramma);
                    // The viewer is cleared before the new report is assigned, so the form shows
                    // this report in every mode.
                    crptw.ReportSource = null;
                    crptw.ReportSource = dc;
                    // "ANT" only keeps the report in the viewer. "STM" prints it and "EXC" exports
                    // it, and both then close the form. Any other value behaves like "ANT".
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        // Stampa sulla stampante predefinita
                        try
                        {
                            // The printer is the installed one that reports itself as the default.
                            // If none does, First throws, and the inner catch shows the error
                            // before the form still closes.
                            dc.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            dc.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // Prints one copy, uncollated, with start and end page 0, which asks
                            // Crystal Reports for all pages.
                            dc.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception er)
                        {
                            System.Windows.Forms.MessageBox.Show("Errore durante la stampa: " + er.Message);
                        }

                        this.Close();

                    }
                    else if (modostampa == "EXC")
                    {
                        // The suggested file name joins the current method name with the year and
                        // competition, for example
                        // ClassificaIndividualexSquadre_<anno>_<gara>.xls.
                        string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        string numeroprova = methodName + "_" + anno + "_" + gara + ".xls";
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = numeroprova; // Nome file predefinito
                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    dc.ExportToDisk(ExportFormatType.Excel, sfd.FileName);
                                    System.Windows.Forms.MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception er)
                                {
                                    System.Windows.Forms.MessageBox.Show("Errore durante l'esportazione: " + er.Message);
                                }
                            }
                        }
                        // The form closes whether the export succeeded, failed or the save dialog
                        // was cancelled.
                        this.Close();
                    }
                }
            }
            catch (Exception er)
            {
                // Logs the method name, the error text and the last SQL text that was built, which
                // points to the query that was running. An empty anno or gara is logged as "0".
                // These fields may still hold values from an earlier call if the failure came
                // before the first row was read.
                scrivilog(MethodBase.GetCurrentMethod().Name, er.Message + " " + cmd, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                System.Windows.Forms.MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Same flow as ClassificaIndividualexSquadre, but it fills ClassificaSquadreOrisRPT with a
        /// narrower team layout. Each value passes through ValoreCampo, and only the Lingua
        /// parameter is set.
        /// </summary>
        private void ClassificaSquadre()
        {
            string cmd = "";
            Form1.IniFile file = new Form1.IniFile("GestGareCMySQL.ini");
            string ip = AES_Decrypt(file.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string uid = AES_Decrypt(file.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd = AES_Decrypt(file.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string port = AES_Decrypt(file.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslmode = AES_Decrypt(file.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string connStr = "server=" + ip + ";database=gestgaredb" + ";uid=" + uid + ";port=" + port + ";UseCompression=True;Pwd=" + pwd + ";" + ((sslmode == "S" || sslmode == "") ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection conn = new MySqlConnection(connStr))
                {
                    conn.Open();
                    cmd = $"select * from " + $"gestgaredb.stamperiga where id = {TestoSql(id)} order by Progressivo";
                    DataTable stp = query(cmd, conn);
                    // Column positions: 0 Anno, 1 Gara, 2 CategoriaSquadra, 3 Squadra, 4
                    // Posizione, 5 Tiratore, 6 Pettorale, 7 Cat.Qua, 8–15 Serie1–Serie8, 16
                    // TotaleQualifica, 17 Shoot-Off. Posizione, the Serie columns and
                    // TotaleQualifica are typed as int.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("CategoriaSquadra");
                    dt.Columns.Add("Squadra");
                    dt.Columns.Add("Posizione", typeof(int));
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Pettorale");
                    dt.Columns.Add("Cat.Qua");
                    for (int k = 1; k < 9; k++)
                        dt.Columns.Add("Serie" + k.ToString().Trim(), typeof(int));
                    dt.Columns.Add("TotaleQualifica", typeof(int));
                    dt.Columns.Add("Shoot-Off");
                    bool sceltaLinguaFatta = false;
                    DataTable pprg = new DataTable();
                    for (int n = 0; n < stp.Rows.Count; n++)
                    {
                        string GenQ = stp.Rows[n][2].ToString().Trim();
                        string[] GenQunpacked = GenQ.Split('|');
                        anno = GenQunpacked[0];
                        gara = GenQunpacked[1];
                        // scelta della lingua
                        cmd = $"select Tipo_Competizione from programma where Anno = {TestoSql(anno)} and Gara = {TestoSql(gara)}";
                        DataTable ltg = query(cmd, conn);
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            if (ltg.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (ltg.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (ltg.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog; // non ridimensionabile
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;
                                        // testo
                                        Label messaggio = new Label();
                                        messaggio.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        messaggio.Font = new Font(messaggio.Font, FontStyle.Bold);
                                        messaggio.Left = 20;
                                        messaggio.Top = 20;
                                        messaggio.Width = 390;
                                        messaggio.Height = 50;
                                        finestra.Controls.Add(messaggio);
                                        // Pulsante Italiano
                                        Button btnIta = new Button();
                                        btnIta.Text = "Italiano";
                                        btnIta.Font = new Font(btnIta.Font, FontStyle.Bold);
                                        btnIta.Left = 80;
                                        btnIta.Top = 90;
                                        btnIta.Width = 120;
                                        btnIta.Height = 30;
                                        finestra.Controls.Add(btnIta);
                                        // Pulsante Inglese
                                        Button btnEng = new Button();
                                        btnEng.Text = "Inglese";
                                        btnEng.Font = new Font(btnEng.Font, FontStyle.Bold);
                                        btnEng.Left = 230;
                                        btnEng.Top = 90;
                                        btnEng.Width = 120;
                                        btnEng.Height = 30;
                                        finestra.Controls.Add(btnEng);
                                        // Azione pulsante Italiano
                                        btnIta.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        // Azione pulsante Inglese
                                        btnEng.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        // Mostra finestra in modo modale (blocca la back app)
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }
                        // As in the other method, only the first row's programma record is read,
                        // and it supplies SerieMax and the header data.
                        if (n == 0)
                        {
                            cmd = $"select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = {TestoSql(anno)} and Gara = {TestoSql(gara)}";
                            pprg = query(cmd, conn);
                        }
                        DataRow dr = dt.NewRow();
                        // Fields 0–7 map one to one onto columns 0–7, each value passed through
                        // ValoreCampo with the row and the column index. Gara is then set again
                        // from the parsed competition field.
                        for (int k = 0; k < 8; k++)
                            dr[k] = ValoreCampo(dr, k, GenQunpacked[k]);
                        dr[1] = gara;
                        // With kMax 4, fields 8–11 fill Serie1–Serie4 (columns 8–11). SerieMax
                        // must not exceed 8, or the writes run past Serie8 into the total columns.
                        int kMax = Convert.ToInt32(pprg.Rows[0]["SerieMax"].ToString().Trim());
                        int k2 = 8;
                        for (int k = 0; k < kMax; k++)
                        {
                            dr[k2] = ValoreCampo(dr, k2, GenQunpacked[8 + k]);
                            k2++;
                        }
                        // The fields right after the series go to TotaleQualifica (column 16) and
                        // Shoot-Off (column 17). The loop stops after those two, so with kMax 4 it
                        // reads fields 12 and 13, and any further fields are ignored.
                        int kIND = 16;
                        for (int k = 8 + kMax; k < GenQunpacked.Length; k++)
                        {
                            dr[kIND] = ValoreCampo(dr, kIND, GenQunpacked[k]);
                            kIND++;
                            if (kIND > 17) break;
                        }
                        dt.Rows.Add(dr);
                    }
                    // recupero dati sul programma
                    cmd = $"select Descrizione from tabspecialita where Codice = {TestoSql(pprg.Rows[0]["Specialita"].ToString().Trim())}";
                    DataTable spp = query(cmd, conn);
                    // This report takes no group parameter. The main data source is set before the
                    // header subreport is filled.
                    ClassificaSquadreOrisRPT dc = new ClassificaSquadreOrisRPT();
                    dc.Database.Tables["DataTable1"].SetDataSource(dt);
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("DescrizioneGara");
                    dt2.Columns.Add("Specialita");
                    dt2.Columns.Add("NumeroPiattelli");
                    dt2.Columns.Add("Societa");
                    dt2.Columns.Add("Inizio");
                    dt2.Columns.Add("Fine");
                    dt2.Columns.Add("LogoI", typeof(string));
                    DataRow dr2 = dt2.NewRow();
                    dr2["DescrizioneGara"] = pprg.Rows[0]["Denominazione1"];
                    dr2["Specialita"] = spp.Rows[0]["Descrizione"];
                    dr2["NumeroPiattelli"] = pprg.Rows[0]["Piattelli_Ind"];
                    string dIDa = pprg.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(dIDa, out DateTime dIA))
                        dr2["Inizio"] = dIA.ToString("dd MMMM yyyy");
                    else
                        dr2["Inizio"] = "";
                    string dFDa = pprg.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dFDa, out DateTime dFA))
                        dr2["Fine"] = dFA.ToString("dd MMMM yyyy");
                    else
                        dr2["Fine"] = "";
                    dr2["Societa"] = pprg.Rows[0]["Nome_Societa"];
                    string logoIntestazioneIdentificativoGara = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (logoIntestazioneIdentificativoGara == null || logoIntestazioneIdentificativoGara.Trim() == "")
                    {
                        dr2["LogoI"] = "";
                    }
                    else
                    {
                        dr2["LogoI"] = logoIntestazioneIdentificativoGara;
                    }
                    dt2.Rows.Add(dr2);
                    dc.Subreports[0].SetDataSource(dt2);
                    // Lingua is "it" or "en", as set by the language choice above or left over
                    // from an earlier call.
                    dc.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = dc;
                    // The same modes as the individual ranking: "ANT" previews only, while "STM"
                    // and "EXC" print or export and then close the form.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        // Stampa sulla stampante predefinita
                        try
                        {
                            dc.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            dc.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            dc.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception er)
                        {
                            System.Windows.Forms.MessageBox.Show("Errore durante la stampa: " + er.Message);
                        }

                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        // The suggested file name is ClassificaSquadre_<anno>_<gara>.xls, built
                        // from the last row's year and competition.
                        string numeroprova = methodName + "_" + anno + "_" + gara + ".xls";
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = numeroprova; // Nome file predefinito
                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    dc.ExportToDisk(ExportFormatType.Excel, sfd.FileName);
                                    System.Windows.Forms.MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception er)
                                {
                                    System.Windows.Forms.MessageBox.Show("Errore durante l'esportazione: " + er.Message);
                                }
                            }
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception er)
            {
                // Logged in the same way as the other method, with the method name, the error text
                // and the last SQL text built before the failure.
                scrivilog(MethodBase.GetCurrentMethod().Name, er.Message + " " + cmd, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                System.Windows.Forms.MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
