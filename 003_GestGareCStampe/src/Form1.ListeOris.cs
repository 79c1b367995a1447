using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
#if DOPPIONE // stesso metodo compilato in Form1.TimeTable.cs
        private DataTable queryParametri(string strQuery, MySqlConnection sqlConn, params object[] valori)
        {
            using (MySqlCommand cmd = new MySqlCommand(strQuery, sqlConn))
            {
                for (int p = 0; p < valori.Length; p++)
                {
                    cmd.Parameters.AddWithValue("@p" + p, valori[p]);
                }

                DataTable dt = new DataTable();
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
                return dt;
            }
        }
#endif

        private void StartListOrisF()
        {
            String strQuery = "";
            string Datiserver;
            Form1.IniFile iniFile = new IniFile("GestGareCMySQL.ini");

            string server = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string User = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Passw = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string Database = "";
            string SSLM = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is added when SSLMode is "S" or empty. Any other value leaves
            // SslMode out, so the driver's default applies.
            Datiserver = "server=" + server + ";database=gestgaredb;uid=" + User + ";port=" + Port + ";UseCompression=True;Pwd=" + Passw + ";" + (SSLM == "S" || SSLM == "" ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection sqlConn = new MySqlConnection(Datiserver))
                {
                    sqlConn.Open();


                    // Rows are read in Progressivo order, and that order becomes the print order
                    // of squads, athletes and range rows.
                    strQuery = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";

                    DataTable ds;
                    ds = queryParametri(strQuery, sqlConn, id);

                    bool sceltaLinguaFatta = false;

                    if (ds.Rows.Count == 0)
                    {
                        throw new Exception("Nessun dato trovato in stamperiga.");
                    }

                    // Year and competition are taken from the first stamperiga row so the
                    // competition type can be looked up before the main loop. The loop then
                    // overwrites them row by row.
                    string linea1 = ds.Rows[0][2].ToString().Trim();
                    string[] Numero1 = linea1.Split('|');

                    // The row needs at least year and competition, separated by '|'. A shorter row
                    // stops the whole report through the outer handler.
                    if (Numero1.Length < 2)
                    {
                        throw new Exception("Formato dati stamperiga non valido: " + ds.Rows[0][2].ToString());
                    }

                    anno = Numero1[0];
                    gara = Numero1[1];

                    /////////////////////////////

                    strQuery = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                    DataTable dsTipoProgramma =
                        queryParametri(strQuery, sqlConn, anno, gara);

                    /////////////////////////////
                    // SCELTA LINGUA UNA SOLA VOLTA PER TUTTA LA STAMPA
                    /////////////////////////////
                    if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                    {
                        // A missing programma row or a null type counts as a national competition
                        // and keeps Italian.
                        if (dsTipoProgramma.Rows.Count == 0)
                        {
                            LinguaProgramma = "it";
                        }
                        else if (dsTipoProgramma.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                        {
                            LinguaProgramma = "it";
                        }
                        else if (dsTipoProgramma.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                        {
                            // Popup personalizzato Italiano / Inglese
                            Form finestra = new Form();
                            finestra.Text = "Scelta della Lingua del report";
                            finestra.Width = 450;
                            finestra.Height = 180;
                            finestra.StartPosition = FormStartPosition.CenterScreen;
                            finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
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

                            Button pulsanteItaliano = new Button();
                            pulsanteItaliano.Text = "Italiano";
                            pulsanteItaliano.Font = new Font(pulsanteItaliano.Font, FontStyle.Bold);
                            pulsanteItaliano.Left = 80;
                            pulsanteItaliano.Top = 90;
                            pulsanteItaliano.Width = 120;
                            pulsanteItaliano.Height = 30;

                            Button pulsanteInglese = new Button();
                            pulsanteInglese.Text = "Inglese";
                            pulsanteInglese.Font = new Font(pulsanteInglese.Font, FontStyle.Bold);
                            pulsanteInglese.Left = 230;
                            pulsanteInglese.Top = 90;
                            pulsanteInglese.Width = 120;
                            pulsanteInglese.Height = 30;

                            finestra.Controls.Add(pulsanteItaliano);
                            finestra.Controls.Add(pulsanteInglese);

                            // The lambdas write to the form-level LinguaProgramma. ShowDialog
                            // blocks until one of them closes the window.
                            pulsanteItaliano.Click += (sender, e) =>
                            {
                                LinguaProgramma = "it";
                                sceltaLinguaFatta = true;
                                finestra.Close();
                            };

                            pulsanteInglese.Click += (sender, e) =>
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

                    ////////////////////////////

                    DataTable startListTable = new DataTable();

                    // Column order matters. Athlete rows are filled by position: field 3 of the
                    // line goes to column 0 (Squadra), and score t goes to column 5 + t.
                    startListTable.Columns.Add("Squadra");
                    startListTable.Columns.Add("Posizione");
                    startListTable.Columns.Add("Pettorale");
                    startListTable.Columns.Add("Nome");
                    startListTable.Columns.Add("Nazione");
                    startListTable.Columns.Add("Data di Nascita");

                    startListTable.Columns.Add("1");
                    startListTable.Columns.Add("2");
                    startListTable.Columns.Add("3");
                    startListTable.Columns.Add("4");
                    startListTable.Columns.Add("5");
                    startListTable.Columns.Add("6");
                    startListTable.Columns.Add("7");
                    startListTable.Columns.Add("8");

                    startListTable.Columns.Add("Totale");
                    startListTable.Columns.Add("Rank");

                    startListTable.Columns.Add("Remarks");

                    startListTable.Columns.Add("Anno");
                    startListTable.Columns.Add("Gara");

                    ////////////////////////////
                    // TABELLA TESTATA REPORT
                    ////////////////////////////
                    DataTable headerTable = new DataTable();
                    headerTable.Columns.Add("DescrizioneGara");
                    headerTable.Columns.Add("Specialita");
                    headerTable.Columns.Add("NumeroPiattelli");
                    headerTable.Columns.Add("Societa");
                    headerTable.Columns.Add("Inizio");
                    headerTable.Columns.Add("Fine");
                    headerTable.Columns.Add("LogoI", typeof(string));

                    ////////////////////////////
                    // TABELLA INFO BATTERIE
                    ////////////////////////////
                    DataTable batInfo = new DataTable();
                    // The column names "1" to "12" are used as string keys when the range rows are
                    // filled. Renaming them breaks those lookups.
                    batInfo.Columns.Add("Range");
                    batInfo.Columns.Add("1");
                    batInfo.Columns.Add("2");
                    batInfo.Columns.Add("3");
                    batInfo.Columns.Add("4");
                    batInfo.Columns.Add("5");
                    batInfo.Columns.Add("6");
                    batInfo.Columns.Add("7");
                    batInfo.Columns.Add("8");
                    batInfo.Columns.Add("9");
                    batInfo.Columns.Add("10");
                    batInfo.Columns.Add("11");
                    batInfo.Columns.Add("12");

                    /////////////////////////////
                    // PRE-RILEVAZIONE COLONNE TIRO CON DATI
                    /////////////////////////////
                    bool[] colonnaTiroReale = new bool[13];

                    for (int r = 0; r < ds.Rows.Count; r++)
                    {
                        // Field 2 is the block type: "A" is a range row and "B" is an athlete row.
                        // In "A" rows, fields 4 to 15 hold the twelve range columns.
                        string[] rigaCheck = ds.Rows[r][2].ToString().Trim().Split('|');

                        if (rigaCheck.Length > 2 && rigaCheck[2] == "A")
                        {
                            for (int c = 1; c <= 12; c++)
                            {
                                // Field 3 of an "A" row is the range label, so column c reads
                                // field c + 3. For example, c = 1 reads field 4.
                                int indiceCampo = c + 3;

                                if (indiceCampo < rigaCheck.Length &&
                                    !string.IsNullOrWhiteSpace(rigaCheck[indiceCampo]))
                                {
                                    colonnaTiroReale[c] = true;
                                }
                            }
                        }
                    }

                    ////////////////////////////
                    // RECUPERO CAMPI FISICI DALLA TABELLA BATTERIE
                    ////////////////////////////
                    strQuery = "SELECT CampoFisico FROM gestgaredb.batterie WHERE Anno = @p0 AND Gara = @p1"
                        + " AND Data = @p2 "
                        + " AND CampoFisico IS NOT NULL "
                        + " AND TRIM(CampoFisico) <> '' "
                        + "GROUP BY CampoFisico ORDER BY CampoFisico";

                    // giorno is compared with batterie.Data, so only the ranges of the chosen day
                    // are listed.
                    DataTable dtCampiFisici = queryParametri(strQuery, sqlConn, anno, gara, giorno);

                    ////////////////////////////
                    // RIGA 1: "Range" (intestazione) + primi 12 campi distinti
                    ////////////////////////////
                    DataRow rigaIntestazione = batInfo.NewRow();

                    // The first subreport row is the header. Its cells are blanked first so
                    // columns without a physical field print empty rather than null.
                    rigaIntestazione["Range"] = "Range";
                    for (int c = 1; c <= 12; c++)
                    {
                        rigaIntestazione[c.ToString()] = "";
                    }

                    int indiceColonna = 1;

                    for (int riga = 0; riga < dtCampiFisici.Rows.Count; riga++)
                    {
                        // Only the first 12 distinct fields fit. The rest are ignored.
                        if (indiceColonna > 12)
                        {
                            break; // massimo 12 campi gestibili
                        }

                        if (dtCampiFisici.Rows[riga]["CampoFisico"] != DBNull.Value)
                        {
                            string campoFisico = dtCampiFisici.Rows[riga]["CampoFisico"].ToString().Trim();

                            // Blank or null fields do not use up a column, so the filled columns
                            // stay contiguous from 1.
                            if (!string.IsNullOrWhiteSpace(campoFisico))
                            {
                                // colonna "indiceColonna" -> campo fisico corrispondente
                                rigaIntestazione[indiceColonna.ToString()] = campoFisico;
                                indiceColonna++;
                            }
                        }
                    }

                    batInfo.Rows.Add(rigaIntestazione);

                    // The "Time" row is added with every cell empty, between the header and the
                    // range rows.
                    DataRow rigaVuota = batInfo.NewRow();
                    rigaVuota["Range"] = "Time";

                    for (int c = 1; c <= 12; c++)
                    {
                        rigaVuota[c.ToString()] = "";
                    }

                    batInfo.Rows.Add(rigaVuota);

                    /////////////////////////////
                    // POPOLAMENTO TABELLA STARTLIST
                    /////////////////////////////
                    string caricatoEvento = "";

                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        string Linea =
                            ds.Rows[i][2].ToString().Trim();
                        string[] Numero = Linea.Split('|');

                        // anno and gara are overwritten by each line, so after the loop they hold
                        // the values of the last line. The queries below and the error log use
                        // those values.
                        anno = Numero[0];
                        gara = Numero[1];

                        string blocco = Numero[2];

                        ///////////////////////////
                        // RIGA ATLETA
                        ///////////////////////////

                        if (blocco == "B")
                        {
                            string squadraLetta = Numero[3];

                            // A blank row is inserted each time the squad changes, but never
                            // before the first squad.
                            if (caricatoEvento != "" &&
                                caricatoEvento != squadraLetta)
                            {
                                startListTable.Rows.Add(
                                    startListTable.NewRow()
                                );
                            }

                            caricatoEvento = squadraLetta;

                            DataRow rigaDati =
                                startListTable.NewRow();

                            int ultimoTiroPopolato = 0;

                            // The last two fields of the line are not copied here. The
                            // second-to-last one becomes the total below, and the last one is not
                            // used. Example: a line with 15 fields copies fields 3 to 12 into
                            // columns 0 to 9.
                            for (int i2 = 3; i2 < Numero.Length - 2; i2++)
                            {
                                rigaDati[i2 - 3] = Numero[i2];
                                // For line field i2, the score number is i2 - 8, so field 9 is
                                // score 1. In the 15-field example the last copied field is 12, so
                                // ultimoTiroPopolato is 4.
                                ultimoTiroPopolato = i2 - 8;
                            }

                            // Scores after the last one present are blanked. In the 15-field
                            // example, scores 5 to 8 (columns 10 to 13) become "".
                            for (int t = ultimoTiroPopolato + 1; t <= 8; t++)
                            {
                                // Score t lives in column 6 - 1 + t. For example, t = 1 is column
                                // 6, headed "1", and t = 8 is column 13.
                                rigaDati[6 - 1 + t] = "";
                            }

                            // Column 14 is "Totale". It takes the second-to-last field of the
                            // line.
                            rigaDati[14] = Numero[Numero.Length - 2];

                            // A total of exactly "0" prints as blank, so athletes who have not
                            // shot yet show no total.
                            if (rigaDati[14]?.ToString().Trim() == "0")
                            {
                                rigaDati[14] = "";
                            }

                            rigaDati["Gara"] = gara;

                            // RECUPERO REMARKS DA TABSTATUS

                            string nomeAtleta = rigaDati["Nome"]?.ToString()?.Trim() ?? "";

                            strQuery =
                                "SELECT gestgaredb.Tabstatus.DesBreve FROM gestgaredb.iscrizioni " +
                                "LEFT JOIN gestgaredb.Tabstatus ON gestgaredb.Tabstatus.Codice = gestgaredb.iscrizioni.Status " +
                                "WHERE gestgaredb.iscrizioni.anno = @p0" +
                                " AND gestgaredb.iscrizioni.gara = @p1" +
                                " AND gestgaredb.iscrizioni.Cognome_Nome = @p2";

                            DataTable dsRemarks =
                                queryParametri(strQuery, sqlConn, anno, gara, nomeAtleta);

                            // With no matching entry, or a null or blank status description,
                            // Remarks stays unset.
                            if (dsRemarks.Rows.Count > 0)
                            {
                                object dato = dsRemarks.Rows[0]["DesBreve"];

                                if (dato != DBNull.Value &&
                                    !string.IsNullOrWhiteSpace(dato.ToString()))
                                {
                                    rigaDati["Remarks"] = dato.ToString().Trim();
                                }
                            }

                            startListTable.Rows.Add(rigaDati);
                        }

                        ///////////////////////////
                        // RIGA BATTERIA (blocco = "A")
                        ///////////////////////////
                        else if (blocco == "A")
                        {
                            DataRow rigaBatteria = batInfo.NewRow();

                            // A short "A" line still adds a range row, with empty label and empty
                            // cells.
                            if (Numero.Length > 3)
                            {
                                rigaBatteria["Range"] = Numero[3];
                            }
                            else
                            {
                                rigaBatteria["Range"] = "";
                            }

                            for (int c = 1; c <= 12; c++)
                            {
                                int indiceCampo = c + 3;

                                if (indiceCampo < Numero.Length)
                                {
                                    rigaBatteria[c.ToString()] = Numero[indiceCampo];
                                }
                                else
                                {
                                    rigaBatteria[c.ToString()] = "";
                                }
                            }

                            batInfo.Rows.Add(rigaBatteria);
                        }
                    }
          
                    ////////////////////////////
                    // RECUPERO DATI GARA PER TESTATA
                    ////////////////////////////
                    strQuery = "select * from programma where Anno = @p0 and Gara = @p1";

                    DataTable statGara = queryParametri(strQuery, sqlConn, anno, gara);

                    strQuery = "select Descrizione from tabspecialita where Codice = @p0";

                    // If programma has no row for year and competition, Rows[0] throws. The outer
                    // handler then logs the error and shows the generic message.
                    DataTable spec = queryParametri(strQuery, sqlConn,
                        statGara.Rows[0]["Specialita"].ToString().Trim());

                    strQuery = "SELECT Anno, Gara, Data, Giorno FROM gestgaredb.batterie WHERE Anno = @p0 AND Gara = @p1"
                    + " AND Data = @p2 GROUP BY Anno, Gara, Data, Giorno";

                    // The day name comes from the batterie row for the chosen date. If no rows
                    // exist for that date, Rows[0] throws and the outer handler takes over.
                    DataTable datiGaraBatterie = queryParametri(strQuery, sqlConn, anno, gara, giorno);

                    string Giorno_Gara = datiGaraBatterie.Rows[0]["Giorno"].ToString();

                    /////////////////////
                    // REPORT
                    /////////////////////
                    StartListOris_NEW_VERSION_RPT report = new StartListOris_NEW_VERSION_RPT();

                    crptw.ReportSource = report;

                    report.Database.Tables["DataTable1"].SetDataSource(startListTable);

                    ////////////////////////////
                    // SUBREPORT BATTERIE
                    ////////////////////////////
                    report.Subreports[0].DataSourceConnections.Clear();
                    // Subreport 0 is the range grid, and index 1 below is the header. These
                    // indexes follow the order of subreports in the report design.
                    report.Subreports[0].SetDataSource(batInfo);

                    ////////////////////////////
                    // PASSAGGIO DATI AL REPORT (HEADER)
                    ////////////////////////////
                    DataRow headerRow = headerTable.NewRow();
                    headerRow["DescrizioneGara"] = statGara.Rows[0]["Denominazione1"];
                    headerRow["Specialita"] = spec.Rows[0]["Descrizione"];
                    headerRow["NumeroPiattelli"] = statGara.Rows[0]["Piattelli_Ind"];

                    string DataGaraInizio = statGara.Rows[0]["Data_Inizio"].ToString().Trim();

                    // The date is parsed and printed with the full month name in the current
                    // culture. An unparsable value leaves the cell blank rather than failing.
                    if (DateTime.TryParse(DataGaraInizio, out DateTime dataInizio))
                    {
                        headerRow["Inizio"] = dataInizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        headerRow["Inizio"] = "";
                    }

                    string DataGaraFine = statGara.Rows[0]["Data_Fine"].ToString().Trim();

                    if (DateTime.TryParse(DataGaraFine, out DateTime dataFine))
                    {
                        headerRow["Fine"] = dataFine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        headerRow["Fine"] = "";
                    }

                    headerRow["Societa"] = statGara.Rows[0]["Nome_Societa"];

                    // The logo path is read from a fixed ini file. A missing or blank entry gives
                    // an empty LogoI value.
                    string logoIniPath = @"C:\GestGare25\gestgarecstampe.ini";
                    string logoIntestazione = leggi_ini_File(logoIniPath, "Generale", "LogoIntestazione");

                    if (logoIntestazione == null || logoIntestazione.Trim() == "")
                    {
                        headerRow["LogoI"] = "";
                    }
                    else
                    {
                        headerRow["LogoI"] = logoIntestazione;
                    }

                    headerTable.Rows.Add(headerRow);

                    report.Database.Tables["DataTable1"].SetDataSource(startListTable);
                    report.Subreports[1].SetDataSource(headerTable);

                    ////////////////////////////
                    // PASSAGGIO PARAMETRO INTERNO DEL REPORT (LINGUA)
                    ////////////////////////////
                    report.SetParameterValue("Lingua", LinguaProgramma);
                    ////////////////////////////
                    // FORZATURA REFRESH PROCESSO CRYSTAL REPORTS
                    ////////////////////////////
                    crptw.ReportSource = null;
                    // Setting the source back to null and then to the report makes the viewer
                    // reload the data and parameters that were set after the first assignment.
                    crptw.ReportSource = report;

                    ////////////////////////////
                    // GESTIONE STAMPA / ANTEPRIMA
                    ////////////////////////////
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // First throws if no installed printer is the default. The inner catch
                            // turns that into the printing message.
                            report.PrintOptions.PrinterName =
                                PrinterSettings.InstalledPrinters
                                    .Cast<string>()
                                    .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // The paper is forced to A4 whatever the printer defaults to. One copy
                            // is printed, uncollated, all pages.
                            report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            report.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // The form closes after a print attempt even when printing failed, because
                        // the error was already shown.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The log receives the failing query text, and "0" for year or competition when
                // they were never read.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + strQuery,
                    (anno == "" ? "0" : anno),
                    (gara == "" ? "0" : gara)
                );

                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        private void EntryListbyNumber()
        {
            String strQuery = "";
            string Datiserver;
            Form1.IniFile iniFile = new IniFile("GestGareCMySQL.ini");

            string server = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string User = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Passw = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string Database = "";
            string SSLM = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            Datiserver = "server=" + server + ";database=gestgaredb;uid=" + User + ";port=" + Port + ";UseCompression=True;Pwd=" + Passw + ";" + (SSLM == "S" || SSLM == "" ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection sqlConn = new MySqlConnection(Datiserver))
                {
                    sqlConn.Open();

                    strQuery = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";

                    DataTable ds;
                    // Lines are taken in Progressivo order and copied by position into the columns
                    // below.
                    ds = queryParametri(strQuery, sqlConn, id);

                    ////////////////////////////
                    // TABELLA STARTLIST
                    ////////////////////////////
                    DataTable startListTable = new DataTable();

                    // Line fields map in order to these seven columns, from the event or
                    // organization to the total.
                    startListTable.Columns.Add("Event/Organization");
                    startListTable.Columns.Add("SKM");
                    startListTable.Columns.Add("SKW");
                    startListTable.Columns.Add("TRM");
                    startListTable.Columns.Add("TRMT");
                    startListTable.Columns.Add("TRW");
                    startListTable.Columns.Add("Total");

                    ////////////////////////////
                    // POPOLAMENTO TABELLA STARTLIST ("S")
                    ////////////////////////////
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        string Linea = ds.Rows[i][2].ToString().Trim();
                        string[] Numero = Linea.Split('|');

                        DataRow rigaDati = startListTable.NewRow();

                        // The last field of each line is never copied. A line with more than eight
                        // fields would address a column that does not exist and stop the report.
                        for (int i2 = 0; i2 < Numero.Length - 1; i2++)
                        {
                            rigaDati[i2] = Numero[i2];
                        }

                        startListTable.Rows.Add(rigaDati);
                    }

                    ////////////////////////////
                    // TABELLA TESTATA REPORT
                    ////////////////////////////
                    DataTable headerTable = new DataTable();
                    headerTable.Columns.Add("Sede");
                    headerTable.Columns.Add("Disciplina");
                    headerTable.Columns.Add("Nome_Evento");
                    headerTable.Columns.Add("Gruppo");
                    headerTable.Columns.Add("Match");
                    headerTable.Columns.Add("Data");
                    headerTable.Columns.Add("Ora_Inizio");
                    headerTable.Columns.Add("Titolo");
                    headerTable.Columns.Add("REVISED");

                    ////////////////////////////
                    // TABELLA NOTE
                    ////////////////////////////
                    DataTable noteTable = new DataTable();
                    noteTable.Columns.Add("Note");

                    ////////////////////////////
                    // TABELLA NOTE FILES
                    ////////////////////////////
                    DataTable noteFilesTable = new DataTable();
                    noteFilesTable.Columns.Add("Nome_File");

                    /////////////////////
                    // REPORT
                    /////////////////////
                    Entry_List_By_Number_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT report =
                        new Entry_List_By_Number_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT();

                    crptw.ReportSource = report;

                    // Here the main data goes to DataTable2, whereas the other reports use
                    // DataTable1. The name must match the report design.
                    report.Database.Tables["DataTable2"].SetDataSource(startListTable);

                    ////////////////////////////
                    // PASSAGGIO DATI AL REPORT (HEADER)
                    ////////////////////////////
                    DataRow headerRow = headerTable.NewRow();
                    headerRow["Sede"] = "Torricella Municipal Sport Facility";
                    headerRow["Disciplina"] = "Shooting";
                    headerRow["Nome_Evento"] = "Mediterranean Games";
                    headerRow["Gruppo"] = "Qualifications";
                    headerRow["Match"] = "Round 1";
                    headerRow["Data"] = "";
                    headerRow["Ora_Inizio"] = "";
                    headerRow["Titolo"] = "Entry list by Number";
                    headerRow["REVISED"] = "REVISED" + Environment.NewLine + "FRI 24 JUL 15:00";
                    headerTable.Rows.Add(headerRow);
                    // Subreports 0, 1 and 2 take header, notes and note files, in that order. The
                    // indexes follow the report design.
                    report.Subreports[0].SetDataSource(headerTable);

                    ////////////////////////////
                    // PASSAGGIO DATI AL REPORT (NOTE)
                    ////////////////////////////
                    DataRow noteRow = noteTable.NewRow();
                    noteRow["Note"] = "Revised start list";
                    noteTable.Rows.Add(noteRow);
                    report.Subreports[1].SetDataSource(noteTable);

                    ////////////////////////////
                    // PASSAGGIO DATI AL REPORT (NOTE FILES)
                    ////////////////////////////
                    DataRow noteFilesRow = noteFilesTable.NewRow();
                    // A single empty row is still added so the note-files subreport has a row to
                    // bind to.
                    noteFilesRow["Nome_File"] = "";
                    noteFilesTable.Rows.Add(noteFilesRow);
                    report.Subreports[2].SetDataSource(noteFilesTable);

                    ////////////////////////////
                    // FORZATURA REFRESH PROCESSO CRYSTAL REPORTS
                    ////////////////////////////
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;

                    ////////////////////////////
                    // GESTIONE STAMPA / ANTEPRIMA
                    ////////////////////////////
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            report.PrintOptions.PrinterName =
                                PrinterSettings.InstalledPrinters
                                    .Cast<string>()
                                    .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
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
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + strQuery,
                    (anno == "" ? "0" : anno),
                    (gara == "" ? "0" : gara)
                );

                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        private void EntryListbyEvent()
        {
            String strQuery = "";
            string Datiserver;
            Form1.IniFile iniFile = new IniFile("GestGareCMySQL.ini");

            string server = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string User = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Passw = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string Database = "";
            string SSLM = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            Datiserver = "server=" + server + ";database=gestgaredb;uid=" + User + ";port=" + Port + ";UseCompression=True;Pwd=" + Passw + ";" + (SSLM == "S" || SSLM == "" ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection sqlConn = new MySqlConnection(Datiserver))
                {
                    sqlConn.Open();


                    strQuery = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";

                    DataTable ds;
                    ds = queryParametri(strQuery, sqlConn, id);

                    ////////////////////////////
                    // TABELLA STARTLIST
                    ////////////////////////////
                    DataTable startListTable = new DataTable();

                    startListTable.Columns.Add("Anno");
                    startListTable.Columns.Add("Gara");
                    startListTable.Columns.Add("Noc");
                    startListTable.Columns.Add("Name");
                    startListTable.Columns.Add("Bib");
                    startListTable.Columns.Add("Gender");
                    startListTable.Columns.Add("Date_Of_Birth");
                    startListTable.Columns.Add("Events");
                    startListTable.Columns.Add("Total_Number_of_Athletes");
                    startListTable.Columns.Add("Status");
                    startListTable.Columns.Add("Team");

                    ////////////////////////////
                    // TABELLA STARTLIST COMPLETA
                    ////////////////////////////
                    DataTable startListTableCom = new DataTable();

                    // Column order matters. Line fields are copied by position: field 0 is the
                    // year, and so on up to Specialita.
                    startListTableCom.Columns.Add("Anno");
                    startListTableCom.Columns.Add("Gara");
                    startListTableCom.Columns.Add("Categoria");
                    startListTableCom.Columns.Add("Cognome_Nome");
                    startListTableCom.Columns.Add("Nazione");
                    startListTableCom.Columns.Add("Naz");
                    startListTableCom.Columns.Add("BibNumber");
                    startListTableCom.Columns.Add("Data_Nascita");
                    startListTableCom.Columns.Add("Status");
                    startListTableCom.Columns.Add("Squadra");
                    startListTableCom.Columns.Add("MixedTeam");
                    startListTableCom.Columns.Add("Team");
                    startListTableCom.Columns.Add("Specialita");

                    ////////////////////////////
                    // TABELLA TESTATA REPORT
                    ////////////////////////////
                    DataTable headerTable = new DataTable();
                    headerTable.Columns.Add("Sede");
                    headerTable.Columns.Add("Disciplina");
                    headerTable.Columns.Add("Nome_Evento");
                    headerTable.Columns.Add("Gruppo");
                    headerTable.Columns.Add("Match");
                    headerTable.Columns.Add("Data");
                    headerTable.Columns.Add("Ora_Inizio");
                    headerTable.Columns.Add("Titolo");
                    headerTable.Columns.Add("REVISED");

                    ////////////////////////////
                    // TABELLA NOTE
                    ////////////////////////////
                    DataTable noteTable = new DataTable();
                    noteTable.Columns.Add("Note");

                    ////////////////////////////
                    // TABELLA NOTE FILES
                    ////////////////////////////
                    DataTable noteFilesTable = new DataTable();
                    noteFilesTable.Columns.Add("Nome_File");

                    ////////////////////////////
                    // POPOLAMENTO TABELLA STARTLIST COMPLETA ("S")
                    ////////////////////////////
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        string Linea = ds.Rows[i][2].ToString().Trim();
                        string[] Numero = Linea.Split('|');

                        anno = Numero[0];
                        gara = Numero[1];

                        DataRow rigaDatiS = startListTableCom.NewRow();

                        // As in the other lists, the last field of each line is not copied.
                        for (int i2 = 0; i2 < Numero.Length - 1; i2++)
                        {
                            rigaDatiS[i2] = Numero[i2];
                        }

                        // Discipline codes are replaced by labels only for these combinations of
                        // category and mixed-team flag. Any other combination keeps the raw code.
                        if (rigaDatiS["Specialita"].ToString() == "FO" && rigaDatiS["Categoria"].ToString() == "M" && rigaDatiS["MixedTeam"].ToString() == "0")
                        {
                            rigaDatiS["Specialita"] = "TRM - Trap Men";
                        }

                        if (rigaDatiS["Specialita"].ToString() == "FO" && rigaDatiS["Categoria"].ToString() == "W" && rigaDatiS["MixedTeam"].ToString() == "0")
                        {
                            rigaDatiS["Specialita"] = "TRW - Trap Women";
                        }

                        if (rigaDatiS["Specialita"].ToString() == "SK" && rigaDatiS["Categoria"].ToString() == "M" && rigaDatiS["MixedTeam"].ToString() == "0")
                        {
                            rigaDatiS["Specialita"] = "SKM - Skeet Men";
                        }

                        if (rigaDatiS["Specialita"].ToString() == "SK" && rigaDatiS["Categoria"].ToString() == "W" && rigaDatiS["MixedTeam"].ToString() == "0")
                        {
                            rigaDatiS["Specialita"] = "SKW - Skeet Women";
                        }

                        // When MixedTeam is "1", trap is labeled mixed team whatever the category.
                        // The rules above apply only when MixedTeam is "0".
                        if (rigaDatiS["Specialita"].ToString() == "FO" && rigaDatiS["MixedTeam"].ToString() == "1")
                        {
                            rigaDatiS["Specialita"] = "TRMT - Trap Mixed Team";
                        }

                        startListTableCom.Rows.Add(rigaDatiS);
                    }


                    ////////////////////////////
                    // POPOLAMENTO TABELLA STARTLIST ("S")
                    ////////////////////////////
                    foreach (DataRow rigaS in startListTableCom.Rows)
                    {
                        DataRow rigaDatiS = startListTable.NewRow();

                        // Anno e Gara restano come campi separati
                        rigaDatiS["Anno"] = rigaS["Anno"];
                        rigaDatiS["Gara"] = rigaS["Gara"];

                        // Concatenazione NOC + Naz
                        rigaDatiS["Noc"] = rigaS["Nazione"]?.ToString()
                                        + " - "
                                        + rigaS["Naz"]?.ToString();

                        // Nome
                        rigaDatiS["Name"] = rigaS["Cognome_Nome"];

                        // Bib
                        rigaDatiS["Bib"] = rigaS["BibNumber"];

                        // Genere
                        rigaDatiS["Gender"] = rigaS["Categoria"];

                        // Conversione Data di Nascita
                        if (DateTime.TryParse(rigaS["Data_Nascita"].ToString(), out DateTime dataNascita))
                            rigaDatiS["Date_Of_Birth"] = dataNascita.ToString("dd/MM/yyyy");
                        else
                            rigaDatiS["Date_Of_Birth"] = "";

                        // Events
                        rigaDatiS["Events"] = rigaS["Specialita"];

                        // Status
                        rigaDatiS["Status"] = rigaS["Status"];

                        // Team
                        rigaDatiS["Team"] = rigaS["Team"];

                        startListTable.Rows.Add(rigaDatiS);
                    }

                    /////////////////////
                    // REPORT
                    /////////////////////
                    Entry_List_By_Event_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT report =
                        new Entry_List_By_Event_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT();

                    crptw.ReportSource = report;

                    report.Database.Tables["DataTable1"].SetDataSource(startListTable);

                    ////////////////////////////
                    // PASSAGGIO DATI AL REPORT (HEADER)
                    ////////////////////////////
                    DataRow headerRow = headerTable.NewRow();
                    headerRow["Sede"] = "Torricella Municipal Sport Facility";
                    headerRow["Disciplina"] = "Shooting";
                    headerRow["Nome_Evento"] = "Mediterranean Games";
                    headerRow["Gruppo"] = "Qualifications";
                    headerRow["Match"] = "Round 1";
                    headerRow["Data"] = "";
                    headerRow["Ora_Inizio"] = "";
                    headerRow["Titolo"] = "Entry list by Event";
                    headerRow["REVISED"] = "REVISED" + Environment.NewLine + "FRI 24 JUL 15:00";
                    headerTable.Rows.Add(headerRow);
                    report.Subreports[0].SetDataSource(headerTable);

                    ////////////////////////////
                    // PASSAGGIO DATI AL REPORT (NOTE)
                    ////////////////////////////
                    DataRow noteRow = noteTable.NewRow();
                    noteRow["Note"] = "Revised start list";
                    noteTable.Rows.Add(noteRow);
                    report.Subreports[1].SetDataSource(noteTable);

                    ////////////////////////////
                    // PASSAGGIO DATI AL REPORT (NOTE FILES)
                    ////////////////////////////
                    DataRow noteFilesRow = noteFilesTable.NewRow();
                    noteFilesRow["Nome_File"] = "";
                    noteFilesTable.Rows.Add(noteFilesRow);
                    report.Subreports[2].SetDataSource(noteFilesTable);

                    ////////////////////////////
                    // FORZATURA REFRESH PROCESSO CRYSTAL REPORTS
                    ////////////////////////////
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;

                    ////////////////////////////
                    // GESTIONE STAMPA / ANTEPRIMA
                    ////////////////////////////
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            report.PrintOptions.PrinterName =
                                PrinterSettings.InstalledPrinters
                                    .Cast<string>()
                                    .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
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
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + strQuery,
                    (anno == "" ? "0" : anno),
                    (gara == "" ? "0" : gara)
                );

                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
