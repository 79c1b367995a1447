/*
 * Builds a Crystal Reports score sheet from the stamperiga rows stored under the current id. It
 * then leaves the report in the viewer or sends it to the default printer.
 * StatinoFidascCompleto_New reads encrypted MySQL settings from an INI file and unpacks each job
 * row into a flat table, adding series description and time from batterie. It then folds that
 * table into one row per Anno/Gara/Data/Campo/Batteria/Squadra/Serie group with up to six shooter
 * blocks, and fills a settings subreport from programma and tabspecialita. It may ask once for the
 * report language, which becomes the Lingua parameter; errors in the database work are logged with
 * the last SQL text.
 */
using CrystalDecisions.Shared;
using CrystalDecisions.Windows.Forms;
using GestGareC_Controller;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Relies on form members declared elsewhere: it reads id and modostampa, binds the result
        /// to crptw, and overwrites anno, gara and LinguaProgramma, which keep their new values
        /// after it returns.
        /// </summary>
        private void StatinoFidascCompleto_New()
        {
            // Holds the text of the most recent SQL statement, so the catch block can log which
            // query was running when something failed.
            string a = "";

            //Creo la stringa di connessione al database MySQL
            IniFile iniFile = new IniFile("GestGareCMySQL.ini");
            string cryptMySqlServerIP = iniFile.Read("IP", "Generale");
            string cryptMySqlServerUserID = iniFile.Read("Utente", "Generale");
            string cryptMySqlServerPassword = iniFile.Read("Password", "Generale");
            string cryptMySqlServerPort = iniFile.Read("Porta", "Generale");
            string cryptMySqlServerSSLMode = iniFile.Read("SSLMode", "Generale");
            // Every INI value is stored encrypted and decrypted with the same fixed key; an
            // exception thrown here or while reading the INI happens before the try block, so the
            // catch below does not log it.
            string MySqlServerIP = AES_Decrypt(cryptMySqlServerIP, "AES_KEY_PLACEHOLDER");
            string MySqlServerUserID = AES_Decrypt(cryptMySqlServerUserID, "AES_KEY_PLACEHOLDER");
            string MySqlServerPassword = AES_Decrypt(cryptMySqlServerPassword, "AES_KEY_PLACEHOLDER");
            string MySqlServerPort = AES_Decrypt(cryptMySqlServerPort, "AES_KEY_PLACEHOLDER");
            string MySqlServerSSLMode = AES_Decrypt(cryptMySqlServerSSLMode, "AES_KEY_PLACEHOLDER");
            // SslMode=Required is appended when the decrypted SSLMode is "S" or empty; any other
            // value adds no SslMode key, leaving the connector's own setting. The database name is
            // fixed to gestgaredb.
            string ConnectionString = "server=" + MySqlServerIP + ";" +
                                      "database=gestgaredb;" +
                                      "uid=" + MySqlServerUserID + ";" +
                                      "port=" + MySqlServerPort + ";" +
                                      "UseCompression=True;" +
                                      "Pwd=" + MySqlServerPassword + ";" +
                                      (MySqlServerSSLMode == "S" || MySqlServerSSLMode == "" ? "SslMode=Required;" : "");
            try
            {
                // The using block closes and disposes the connection on every exit, including the
                // exceptions handled by the outer catch.
                using (MySql.Data.MySqlClient.MySqlConnection connMy = new MySql.Data.MySqlClient.MySqlConnection(ConnectionString))
                {
                    connMy.Open();
                    // Rows are ordered by Progressivo because the grouping below assigns slots
                    // in row order.
                    a = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id ?? "") + "' order by Progressivo";
                    DataTable dtMy = query(a, connMy);
                    // CREATE DATATABLE GARE
                    DataTable dt = new DataTable();
                    // Values are copied into these columns by position, so their order matters:
                    // 0–6 (Anno to Serie) form the grouping key, 7–36 (Posizione to Ok) form one
                    // shooter block, 38 is ID, 39 OraSerie is filled by a later query, 40
                    // Pettorale, 41 Descrizione.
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
                    dt.Columns.Add("OraSerie");
                    dt.Columns.Add("Pettorale");
                    dt.Columns.Add("Descrizione");
                    string descrizione = "";
                    // Set to true only by a dialog button; if the window is closed any other way
                    // it stays false, so a later row can ask again.
                    bool sceltaLinguaFatta = false;
                    for (int x = 0; x < dtMy.Rows.Count; x++)
                    {
                        // Column index 2 of stamperiga holds a whole row as '|'-separated values
                        // in dt's column order; a value with no '|' makes FLD[1] throw, and the
                        // outer catch handles it.
                        string[] FLD = dtMy.Rows[x][2].ToString().Trim().Split('|');
                        // anno and gara are overwritten by every row, so after the loop they hold
                        // the last row's competition and the programma, tabspecialita and settings
                        // lookups below use only that one.
                        anno = FLD[0];
                        gara = FLD[1];
                        // The competition type is fetched for every row, but it is only consulted
                        // while the language is still undecided.
                        a = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                        DataTable tipoComp = query(a, connMy);
                        // The question is asked only while LinguaProgramma is "it" and no button
                        // has been pressed. Choosing English makes the first test false; choosing
                        // Italian sets the flag. A missing programma row, a null type or any type
                        // other than "I" keeps "it".
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            if (tipoComp.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (tipoComp.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (tipoComp.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Form con opzione
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog; // BORDO NON RIDIMENSIONABILE A COMPORTAMENTO FISSO
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        Label etichetta = new Label();
                                        etichetta.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        etichetta.Font = new Font(etichetta.Font, FontStyle.Bold);
                                        etichetta.Left = 20;
                                        etichetta.Top = 20;
                                        etichetta.Width = 390;
                                        etichetta.Height = 50;
                                        finestra.Controls.Add(etichetta);
                                        Button btnItaliano = new Button();
                                        btnItaliano.Text = "Italiano";
                                        btnItaliano.Font = new Font(btnItaliano.Font, FontStyle.Bold);
                                        btnItaliano.Left = 80;
                                        btnItaliano.Top = 90;
                                        btnItaliano.Width = 120;
                                        btnItaliano.Height = 30;

                                        finestra.Controls.Add(btnItaliano);
                                        Button btnInglese = new Button();
                                        btnInglese.Text = "Inglese";
                                        btnInglese.Font = new Font(btnInglese.Font, FontStyle.Bold);
                                        btnInglese.Left = 230;
                                        btnInglese.Top = 90;
                                        btnInglese.Width = 120;
                                        btnInglese.Height = 30;
                                        finestra.Controls.Add(btnInglese);
                                        // Both handlers write to the captured local flag and to
                                        // the form member, then close the dialog, which ends
                                        // ShowDialog below.
                                        btnItaliano.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        btnInglese.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        // ShowDialog is modal, so the row loop waits here until
                                        // the window is closed.
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }
                        DataRow dr_ = dt.NewRow();
                        // Parts are copied by position. With 41 parts, FLD[0]..FLD[38] fill Anno
                        // through ID, the next statement puts FLD[39] into column 40 (Pettorale),
                        // OraSerie (39) is left for the later lookup, and the last part is not
                        // copied. The ID part must convert to an integer or the assignment throws.
                        for (int ix = 0; ix < FLD.Length - 2; ix++)
                        {
                            dr_[ix] = FLD[ix];
                        }
                        dr_[FLD.Length - 1] = FLD[FLD.Length - 2];
                        string sq = dr_["Squadra"].ToString().Trim();
                        string serie = dr_["Serie"].ToString().Trim();
                        descrizione = "";
                        // The description is looked up per row by that row's own Anno, Gara,
                        // Squadra and Serie, and is left empty when batterie has no match.
                        a = "SELECT Descrizione FROM gestgaredb.batterie WHERE Anno = '" + MySqlHelper.EscapeString(anno) + "' AND Gara = '" + MySqlHelper.EscapeString(gara) +
                        "' AND Squadra = '" + MySqlHelper.EscapeString(sq) + "' AND Serie = '" + MySqlHelper.EscapeString(serie) + "'";
                        DataTable dtSq = query(a, connMy);
                        if (dtSq.Rows.Count > 0)
                        {
                            descrizione = dtSq.Rows[0]["Descrizione"].ToString().Trim();
                        }
                        dr_["Descrizione"] = descrizione;
                        dt.Rows.Add(dr_);
                    }
                    // The ?? "" guards against null anno or gara when no stamperiga rows were
                    // read. If programma or tabspecialita returns no row, Rows[0] throws and the
                    // outer catch reports it.
                    a = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno ?? "") + "' and Gara = '" + MySqlHelper.EscapeString(gara ?? "") + "'";
                    DataTable dtProgramma = query(a, connMy);
                    a = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(dtProgramma.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable dtSpecialita = query(a, connMy);
                    a = "SELECT * FROM gestgaredb.schemipedane where anno = '" + MySqlHelper.EscapeString(anno ?? "") + "' and Gara = '" + MySqlHelper.EscapeString(gara ?? "") + "'";
                    DataTable dtSchemiPedane = query(a, connMy);

                    /* cerco l'ora della serie è metto in dt.OraSerie */
                    string serie1 = "";
                    if (dt.Rows.Count > 0)
                    {
                        for (int ix = 0; ix < dt.Rows.Count; ix++)
                        {
                            // Each dt row gets the Orario of the first matching batterie row
                            // (LIMIT 1); it stays DBNull when nothing matches.
                            string a1 = dt.Rows[ix]["Anno"].ToString().Trim();
                            string g = dt.Rows[ix]["Gara"].ToString().Trim();
                            serie1 = dt.Rows[ix]["Serie"].ToString().Trim();
                            string squadra = dt.Rows[ix]["Squadra"].ToString().Trim();
                            string a2 = @"
                                                     SELECT Orario 
                                                     FROM gestgaredb.batterie 
                                                     WHERE Anno = '" + MySqlHelper.EscapeString(a1) + "' AND Gara = '" + MySqlHelper.EscapeString(g) + "' AND Serie = '" + MySqlHelper.EscapeString(serie1) + "' AND Squadra = '" + MySqlHelper.EscapeString(squadra) + @"' 
                                                     LIMIT 1";
                            DataTable dtOra = query(a2, connMy);
                            if (dtOra.Rows.Count > 0)
                            {
                                dt.Rows[ix]["OraSerie"] = dtOra.Rows[0]["Orario"].ToString().Trim();
                            }
                        }
                    }
                    /* cerco l'ora della serie è metto in dt.OraSerie */
                    // Creo il datatable di stampa /PERIFERIA
                    DataTable dt1 = new DataTable();
                    // Layout of the printed table: 0–6 are the key, then six blocks of 30 columns
                    // each. Block k starts at ordinal 7 + 30·(k−1): Posizione_1 at 7, Posizione_2
                    // at 37, up to Posizione_6 at 157. After the blocks come Giuria 187, ID 188
                    // and OraSerie 189.
                    dt1.Columns.Add("Anno");
                    dt1.Columns.Add("Gara");
                    dt1.Columns.Add("Data");
                    dt1.Columns.Add("Campo");
                    dt1.Columns.Add("Batteria");
                    dt1.Columns.Add("Squadra");
                    dt1.Columns.Add("Serie");
                    for (int ix = 1; ix < 7; ix++)
                    {
                        dt1.Columns.Add("Posizione_" + ix.ToString().Trim());
                        dt1.Columns.Add("Tiratore_" + ix.ToString().Trim());
                        dt1.Columns.Add("Categoria_" + ix.ToString().Trim());
                        dt1.Columns.Add("S1_" + ix.ToString().Trim());
                        dt1.Columns.Add("S2_" + ix.ToString().Trim());
                        dt1.Columns.Add("S3_" + ix.ToString().Trim());
                        dt1.Columns.Add("S4_" + ix.ToString().Trim());
                        dt1.Columns.Add("S5_" + ix.ToString().Trim());
                        dt1.Columns.Add("S6_" + ix.ToString().Trim());
                        dt1.Columns.Add("S7_" + ix.ToString().Trim());
                        dt1.Columns.Add("S8_" + ix.ToString().Trim());
                        dt1.Columns.Add("S9_" + ix.ToString().Trim());
                        dt1.Columns.Add("S10_" + ix.ToString().Trim());
                        dt1.Columns.Add("S11_" + ix.ToString().Trim());
                        dt1.Columns.Add("S12_" + ix.ToString().Trim());
                        dt1.Columns.Add("S13_" + ix.ToString().Trim());
                        dt1.Columns.Add("S14_" + ix.ToString().Trim());
                        dt1.Columns.Add("S15_" + ix.ToString().Trim());
                        dt1.Columns.Add("S16_" + ix.ToString().Trim());
                        dt1.Columns.Add("S17_" + ix.ToString().Trim());
                        dt1.Columns.Add("S18_" + ix.ToString().Trim());
                        dt1.Columns.Add("S19_" + ix.ToString().Trim());
                        dt1.Columns.Add("S20_" + ix.ToString().Trim());
                        dt1.Columns.Add("S21_" + ix.ToString().Trim());
                        dt1.Columns.Add("S22_" + ix.ToString().Trim());
                        dt1.Columns.Add("S23_" + ix.ToString().Trim());
                        dt1.Columns.Add("S24_" + ix.ToString().Trim());
                        dt1.Columns.Add("S25_" + ix.ToString().Trim());
                        dt1.Columns.Add("Zeri_" + ix.ToString().Trim());
                        dt1.Columns.Add("Ok_" + ix.ToString().Trim());
                    }
                    dt1.Columns.Add("Giuria");
                    dt1.Columns.Add("ID", typeof(int));
                    dt1.Columns.Add("OraSerie");
                    //CREO IL DATATABLE DA STAMPARE 
                    System.Collections.Generic.List<int> slotUsati = new System.Collections.Generic.List<int>();
                    for (int ix = 0; ix < dt.Rows.Count; ix++)
                    {
                        int riga = -1;
                        bool flag = false;
                        int riga1 = -1;
                        // Linear search comparing trimmed columns 0–6 of the current dt row with
                        // each dt1 row, and the first full match wins. flag ends false when dt1 is
                        // empty or nothing matches, which sends the row to the new-group branch.
                        for (int jx = 0; jx < dt1.Rows.Count; jx++) // stamperiga
                        {
                            flag = true;
                            riga1 = jx;
                            for (int ix1 = 0; ix1 <= 6; ix1++)
                            {
                                if (dt1.Rows[jx][ix1].ToString().Trim() != dt.Rows[ix][ix1].ToString().Trim())
                                {
                                    flag = false;
                                    break;
                                }
                            }
                            if (flag)
                            {
                                // Post-increment: riga receives the count before it is raised. A
                                // group holding one shooter gives riga 1, and its counter becomes
                                // 2.
                                riga = slotUsati[jx]++;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            // A new group copies the key, places this shooter in block 1 and
                            // records one used slot.
                            DataRow dr1 = dt1.NewRow();
                            for (int ix1 = 0; ix1 <= 6; ix1++)
                            {
                                dr1[ix1] = dt.Rows[ix][ix1].ToString().Trim();
                            }
                            string i1 = "1";
                            int indice = dt1.Columns["Posizione_" + i1].Ordinal;
                            // The offset indice − 7 maps dt columns 7..36 onto the chosen block.
                            // For block 1 indice is 7, so the offset is 0 and the values land in
                            // 7..36.
                            for (int ix1 = 7; ix1 <= 36; ix1++)
                            {
                                dr1[indice - 7 + ix1] = dt.Rows[ix][ix1].ToString().Trim();
                            }
                            // The dt1 ID comes from the group's first shooter; later shooters
                            // placed in the same row do not change it.
                            dr1["ID"] = Convert.ToInt32(dt.Rows[ix]["ID"]);
                            dt1.Rows.Add(dr1);
                            slotUsati.Add(1);
                        }
                        else
                        {
                            // The slot 1–6 comes from how many shooters were already placed in
                            // the dt1 row that matched. The order by Progressivo in the first
                            // query sets the order of shooters within a group.
                            string i1 = ((riga % 6 + 1)).ToString(); // genero 1,2,3,4,5,6 come appoare a video
                            // For riga 1 this gives "2", so Posizione_2 has ordinal 37 and the
                            // shooter's 30 values land in columns 37..66 (Posizione_2 to Ok_2).
                            int indice = dt1.Columns["Posizione_" + i1].Ordinal;
                            for (int ix1 = 7; ix1 <= 36; ix1++)
                            {
                                dt1.Rows[riga1][indice - 7 + ix1] = dt.Rows[ix][ix1].ToString().Trim();
                            }
                        }
                    }
                    // The main section reads dt1 through the table DataTable1, and the first
                    // subreport reads settingsDt; both sources are set before the report is bound
                    // to the viewer or printed.
                    StatinoFidascRPT midascct = new StatinoFidascRPT();
                    midascct.Database.Tables["DataTable1"].SetDataSource(dt1);

                    // SETTINGS PER RPT GESTGARE
                    System.Data.DataTable settingsDt = new System.Data.DataTable();
                    settingsDt.Columns.Add("DescrizioneGara");
                    settingsDt.Columns.Add("Specialita");
                    settingsDt.Columns.Add("NumeroPiattelli");
                    settingsDt.Columns.Add("Societa");
                    settingsDt.Columns.Add("Inizio");
                    settingsDt.Columns.Add("Fine");
                    settingsDt.Columns.Add("LogoI", typeof(string));
                    DataRow dr = settingsDt.NewRow();
                    // Title, clay count and club name come from the single programma row; the
                    // speciality text comes from the first tabspecialita row matching its
                    // Specialita code.
                    dr["DescrizioneGara"] = dtProgramma.Rows[0]["Denominazione1"];
                    dr["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                    dr["NumeroPiattelli"] = dtProgramma.Rows[0]["Piattelli_Ind"];
                    // Parsed with the current culture and formatted as a two-digit day, the full
                    // month name in the current culture and a four-digit year; an empty or
                    // unparseable value becomes an empty string.
                    string i3 = dtProgramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(i3, out DateTime i4))
                    {
                        dr["Inizio"] = i4.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr["Inizio"] = "";
                    }
                    string i5 = dtProgramma.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(i5, out DateTime i6))
                    {
                        dr["Fine"] = i6.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr["Fine"] = "";
                    }
                    dr["Societa"] = dtProgramma.Rows[0]["Nome_Societa"];
                    // The logo setting comes from an INI at a fixed path; a null or blank result
                    // leaves LogoI empty, otherwise the value is passed to the report unchanged.
                    string Logo = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (Logo == null || Logo.Trim() == "")
                    {
                        dr["LogoI"] = "";   // se non esiste il file ini o non esiste il logo
                    }
                    else
                    {
                        dr["LogoI"] = Logo;
                    }
                    settingsDt.Rows.Add(dr);
                    midascct.Subreports[0].SetDataSource(settingsDt);

                    // Receives "it" or "en" from the choice above, or whatever LinguaProgramma
                    // already held if it was not "it" on entry.
                    midascct.SetParameterValue("Lingua", LinguaProgramma);

                    crptw.ReportSource = null;
                    crptw.ReportSource = midascct;

                    // "ANT" leaves the report in the viewer only, "STM" prints and then closes the
                    // form, and any other value behaves like "ANT".
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // The default printer is found by testing IsDefaultPrinter for each
                            // installed printer; First throws when none is default, and the inner
                            // catch turns that into a message.
                            midascct.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            midascct.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // Prints one uncollated copy; start and end page 0 ask Crystal Reports
                            // for all pages.
                            midascct.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after the print attempt whether or not it succeeded.
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The log gets the method name, the exception message followed by the last SQL
                // text in a, and anno and gara with an empty value replaced by "0"; the user sees
                // only a generic message.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + a,
                    anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                System.Windows.Forms.MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
