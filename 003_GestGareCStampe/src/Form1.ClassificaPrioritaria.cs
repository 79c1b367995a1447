using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using GestGareC_Controller;
using MySql.Data.MySqlClient;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs a parameterised query on an already open connection and returns every row it reads.
        /// If nothing matches, it returns an empty table with the result columns rather than null,
        /// so callers must check Rows.Count before reading Rows[0].
        /// </summary>
#if DOPPIONE // stesso metodo compilato in Form1.FinalResultsMX8MED.cs
        private DataTable queryParametri(string sqlText, MySqlConnection connection, params MySqlParameter[] parametri)
        {
            DataTable dt = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sqlText, connection))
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
        /// Builds one priority ranking for the entries stored under the current id in stamperiga,
        /// read in Progressivo order, and then previews, prints or exports it according to
        /// modostampa. Every row is expected to belong to the same anno and gara, because the
        /// programme, speciality and header data are taken from the first row only.
        /// </summary>
        private void ClassificaPrioritaria()
        {
            string sqlText = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string connectionString = "server=" + server + ";database=gestgaredb;uid=" + utente + ";port=" + porta + ";UseCompression=True;";
            connectionString += "Pwd=" + password + ";";
            // Both an explicit "S" and an empty setting require SSL. Any other value adds no
            // SslMode, so the connection falls back to the driver default.
            if (SSLMode == "S" || SSLMode == "")
            {
                connectionString += "SslMode=Required;";
            }
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    sqlText = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable dtOut = queryParametri(sqlText, connection, new MySqlParameter("@id", id));
                    DataTable dtCategorie = new DataTable();
                    dtCategorie.Columns.Add("Anno");
                    dtCategorie.Columns.Add("Gara");
                    dtCategorie.Columns.Add("Gruppo");
                    dtCategorie.Columns.Add("Posizione");
                    dtCategorie.Columns.Add("Tiratore");
                    dtCategorie.Columns.Add("Pettorale");
                    dtCategorie.Columns.Add("Categoria");
                    dtCategorie.Columns.Add("Qualifica");
                    dtCategorie.Columns.Add("Tessera");
                    // The loops name the columns Serie1 to Serie8 and ISSF1 to ISSF5. The row is
                    // later filled by index, so the order of these Add calls fixes every index
                    // used below: 9 to 16 are the series, 17 is Shoot-In, 18 is TotaleQualifica,
                    // 19 is SerieFinale, 20 is Shoot-Off, 21 to 25 are ISSF1 to ISSF5, 26 is
                    // TotaleFinale and 27 is Campo_Prioritario.
                    for (int i = 1; i < 9; i++) dtCategorie.Columns.Add("Serie" + i.ToString().Trim());
                    dtCategorie.Columns.Add("Shoot-In");
                    dtCategorie.Columns.Add("TotaleQualifica");
                    dtCategorie.Columns.Add("SerieFinale");
                    dtCategorie.Columns.Add("Shoot-Off");
                    for (int i = 1; i < 6; i++) dtCategorie.Columns.Add("ISSF" + i.ToString().Trim());
                    dtCategorie.Columns.Add("TotaleFinale");
                    dtCategorie.Columns.Add("Campo_Prioritario");
                    string gruppo = "";
                    string idgara = "";

                    // se la lingua del programma é italiano verifico se é di tipo internazionale per proporre la scelta
                    // della lingua con la quale eseguire il report se la competizione é di tipo internazionale in modo
                    // da stampare i nomi dei comuni di provenienza in inglese se necessario.
                    // Aggiungo la variabile per fare in modo che la domanda venga fatta solo la prima volta perché viene eseguita la
                    // stampa per ogni gruppo di gara.
                    bool sceltaLinguaFatta = false;

                    // creo la tabella per contenere i dati dell'anno e della gara dell'elenco selezionato
                    DataTable dtAnnoGara = new DataTable();

                    // Each stamperiga row holds the whole entry in column 2 as one pipe-separated
                    // string. The leading fields are read from the front: 0 anno, 1 gara, 2
                    // gruppo, 3 tiratore, 4 categoria, 5 qualifica, and the series from 6 onward.
                    // The trailing fields are read counting back from the end, so the number of
                    // series in the middle does not move them.
                    for (int i = 0; i < dtOut.Rows.Count; i++)
                    {
                        string[] parts = dtOut.Rows[i][2].ToString().Trim().Split('|');
                        // anno and gara are fields rather than locals. After the loop they keep
                        // the last row's values, and the queries after the loop, the export file
                        // name and the error log all use those values.
                        anno = parts[0];
                        gara = parts[1];

                        // Verifico se é di tipo internazionale
                        sqlText = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        // This is queried for every row, but its result is only used while the
                        // language question is still open.
                        DataTable dtTipoCompetizione = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                        // The question is only asked while the language is still "it" and no
                        // button has been pressed. After an answer of "en" the condition is false
                        // for every later row. If the window is closed without pressing a button,
                        // sceltaLinguaFatta stays false and the check runs again on the next row.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {

                            // se non ci sono record da considerare selezione la lingua italiana
                            if (dtTipoCompetizione.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                // se il sampo Tipo_Competizione é null selezione la lingua italiana
                                if (dtTipoCompetizione.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    // se il programma é di tipo internazionale
                                    if (dtTipoCompetizione.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // creo una finestra di dialogo personalizzata per la scelta della lingua
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        Label label = new Label();
                                        label.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        label.Font = new Font(label.Font, FontStyle.Bold);
                                        label.Left = 20;
                                        label.Top = 20;
                                        label.Width = 390;
                                        label.Height = 50;
                                        finestra.Controls.Add(label);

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

                                        // The handlers change LinguaProgramma and
                                        // sceltaLinguaFatta captured from the enclosing method, so
                                        // the choice survives after the modal window is closed.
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

                                        // mostro la finestra come dialogo modale
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        // se non é una competizione internazionale
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }

                        // prende l'ID del programma
                        sqlText = "SELECT Id FROM gestgaredb.programma where Anno = @anno and Gara = @gara limit 0,1";
                        DataTable dtId = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        // If no programme matches anno and gara, Rows[0] throws. The outer catch
                        // then logs the query that was running.
                        idgara = dtId.Rows[0]["Id"].ToString().Trim();

                        // prende la priorità massima per il campo prioritario
                        sqlText = "SELECT priorita FROM gestgaredb.priorita_campi where IdGara = @idgara  order by priorita desc limit 0,1";
                        // The query sorts priorita descending with a limit of 1, so this is the
                        // highest priority set for the competition. Reading it later needs at
                        // least one priorita_campi row for idgara.
                        DataTable dtPriorita = queryParametri(sqlText, connection, new MySqlParameter("@idgara", idgara));
                        // The programme row is loaded only for the first entry and then reused for
                        // all rows and for the header. SerieMax is Piattelli_Ind divided by
                        // PiattelliSerie, so for example 200 targets in series of 25 give 8.
                        if (i == 0)
                        {
                            // eseguo la query per determinare il numero massimo di serie e pescare le informazioni anche per la descrizione
                            // della specialità.
                            sqlText = "select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = @anno and Gara = @gara";
                            dtAnnoGara = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        }
                        // Column 0 (Anno) is not assigned here, so it stays empty in the report
                        // data.
                        DataRow notaCategorie = dtCategorie.NewRow();
                        notaCategorie[1] = gara;
                        notaCategorie[2] = parts[2];
                        // The position is the 1-based row number in Progressivo order across the
                        // whole list.
                        notaCategorie[3] = (i + 1).ToString();
                        notaCategorie[4] = parts[3];
                        notaCategorie[5] = parts[parts.Length - 7];
                        notaCategorie[6] = parts[4];
                        notaCategorie[7] = parts[5];
                        notaCategorie[8] = parts[parts.Length - 4];
                        int intSerie = Convert.ToInt32(dtAnnoGara.Rows[0]["SerieMax"].ToString().Trim());
                        // se ci sono più di 8 serie (sestine, 2 x ogni persona) imposto il centinaio delle serie perché
                        // ce ne sono 10 se si é arrivati alla finale
                        sqlText = "SELECT * FROM gestgaredb.programma_campi where idprogramma = @idgara";
                        DataTable dtCampi = queryParametri(sqlText, connection, new MySqlParameter("@idgara", idgara));
                        // The number of series copied is the larger of SerieMax and the number of
                        // fields configured for the programme. For example, SerieMax 8 with 10
                        // configured fields copies 10 values.
                        if (dtCampi.Rows.Count > intSerie) intSerie = dtCampi.Rows.Count;
                        int idx = 9;
                        for (int j = 0; j < intSerie; j++)
                        {
                            // Series values start at parts[6] and go into the columns from index
                            // 9, so Serie1 comes from parts[6] and Serie8 from parts[13].
                            notaCategorie[idx] = parts[6 + j];
                            idx++;
                        }
                        // The tail offsets map as follows: -17 Shoot-In, -16 TotaleQualifica, -15
                        // SerieFinale, -8 Shoot-Off, -13 to -9 ISSF1 to ISSF5, -14 TotaleFinale.
                        // Pettorale is at -7 and Tessera is at -4. For a row of 30 fields,
                        // Shoot-In is parts[13].
                        notaCategorie[17] = parts[parts.Length - 17];
                        notaCategorie[18] = parts[parts.Length - 16];
                        notaCategorie[19] = parts[parts.Length - 15];
                        notaCategorie[20] = parts[parts.Length - 8];
                        notaCategorie[21] = parts[parts.Length - 13];
                        notaCategorie[22] = parts[parts.Length - 12];
                        notaCategorie[23] = parts[parts.Length - 11];
                        notaCategorie[24] = parts[parts.Length - 10];
                        notaCategorie[25] = parts[parts.Length - 9];
                        notaCategorie[26] = parts[parts.Length - 14];
                        notaCategorie[27] = dtPriorita.Rows[0]["priorita"].ToString().Trim();
                        // Only the last row's group is kept, and it alone selects the group
                        // description printed on the report.
                        gruppo = parts[2];
                        dtCategorie.Rows.Add(notaCategorie);
                    }

                    // leggo la descrizione della specialità
                    sqlText = "select Descrizione from tabspecialita where Codice = @codice";
                    // The speciality code comes from the first entry's programme.
                    DataTable dtDescrizioneSpecialità = queryParametri(sqlText, connection, new MySqlParameter("@codice", dtAnnoGara.Rows[0]["Specialita"].ToString().Trim()));
                    // For each field of the programme, CC is its priority from priorita_campi,
                    // matched on the programme id and the sequence. Fields with no priority, or
                    // with priority 0, are excluded, and the rest are ordered by Sequenza.
                    sqlText = @"select *, (select priorita from gestgaredb.priorita_campi b where a.idprogramma = b.idgara and 
                " + @"a.sequenza = b.sequenza and Priorita<> 0 )'CC' from gestgaredb.programma_campi a where idprogramma in 
                (select id from gestgaredb.programma where Anno = @anno and Gara = @gara) and" + @"(select priorita from gestgaredb.priorita_campi b where a.idprogramma = b.idgara and
                a.sequenza = b.sequenza and Priorita <> 0) is not null order by Sequenza";

                    DataTable dtCampiPrioritari = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    // creo la tabella con i campi prioritari
                    DataTable compTable = new DataTable();
                    // The report expects exactly eight priority slots. Fields beyond the eighth
                    // are dropped, and unused slots are filled with "" so they are not null.
                    for (int i = 1; i <= 8; i++)
                        compTable.Columns.Add("Campo" + i.ToString());

                    DataRow compRow = compTable.NewRow();
                    for (int i = 0; i < 8; i++)
                    {
                        if (i < dtCampiPrioritari.Rows.Count)
                            compRow["Campo" + (i + 1).ToString()] = dtCampiPrioritari.Rows[i]["CC"].ToString();
                        else
                            compRow["Campo" + (i + 1).ToString()] = "";
                    }

                    // Aggiungi la riga alla DataTable
                    compTable.Rows.Add(compRow);

                    ClassificaPrioritariaRPT crpt = new ClassificaPrioritariaRPT();
                    // The data sources and parameters are set before the viewer is bound again
                    // further down.
                    crptw.ReportSource = crpt;
                    crpt.Database.Tables["DataTable1"].SetDataSource(dtCategorie);
                    crpt.Database.Tables["DataTable2"].SetDataSource(compTable);

                    // Creo la tabella per la testata da passare al subreport
                    DataTable dtIntestazione = new DataTable();
                    dtIntestazione.Columns.Add("DescrizioneGara");
                    dtIntestazione.Columns.Add("Specialita");
                    dtIntestazione.Columns.Add("NumeroPiattelli");
                    dtIntestazione.Columns.Add("Societa");
                    dtIntestazione.Columns.Add("Inizio");
                    dtIntestazione.Columns.Add("Fine");
                    dtIntestazione.Columns.Add("LogoI", typeof(string)); // <-- imposta che Fotografia è una stringa
                    DataRow notaIntestazione = dtIntestazione.NewRow();

                    notaIntestazione["DescrizioneGara"] = dtAnnoGara.Rows[0]["Denominazione1"];
                    notaIntestazione["Specialita"] = dtDescrizioneSpecialità.Rows[0]["Descrizione"];
                    notaIntestazione["NumeroPiattelli"] = dtAnnoGara.Rows[0]["Piattelli_Ind"];
                    string inizioStr = dtAnnoGara.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime inizioDate;
                    // The date is formatted with the current culture's month names. A value that
                    // cannot be parsed, including an empty or null date, prints as an empty
                    // string.
                    if (DateTime.TryParse(inizioStr, out inizioDate))
                        notaIntestazione["Inizio"] = inizioDate.ToString("dd MMMM yyyy");
                    else
                        notaIntestazione["Inizio"] = "";

                    string fineStr = dtAnnoGara.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime fineDate;
                    if (DateTime.TryParse(fineStr, out fineDate))
                        notaIntestazione["Fine"] = fineDate.ToString("dd MMMM yyyy");
                    else
                        notaIntestazione["Fine"] = "";
                    notaIntestazione["Societa"] = dtAnnoGara.Rows[0]["Nome_Societa"];
                    string Fotografia = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    // A missing or blank logo entry becomes "" so the column is never null.
                    if (Fotografia == null || Fotografia.Trim() == "")
                    {
                        notaIntestazione["LogoI"] = "";
                    }
                    else
                    {
                        notaIntestazione["LogoI"] = Fotografia;
                    }

                    dtIntestazione.Rows.Add(notaIntestazione);
                    // source ds must match datatable name in the ds object in the report
                    crpt.Subreports[0].SetDataSource(dtIntestazione);

                    // Eseguo la query per trovare la descrizione del gruppo
                    sqlText = "select * from gruppi where Anno = @anno and Gara = @gara and Gruppo = @gruppo";
                    DataTable dtDescrizioneGruppo = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara), new MySqlParameter("@gruppo", gruppo));
                    // When the group has no row in gruppi, the description falls back to
                    // "GENERALE".
                    string descrizioneGruppo = "GENERALE";
                    if (dtDescrizioneGruppo.Rows.Count > 0)
                        descrizioneGruppo = dtDescrizioneGruppo.Rows[0]["Descrizione"].ToString().Trim();
                    // Imposto il parametro di stampa con la Descrizione del gruppo letta
                    //Passo il parametro
                    crpt.SetParameterValue("DescrizioneGruppo", descrizioneGruppo);
                    crpt.SetParameterValue("Lingua", LinguaProgramma);
                    // Clearing the source and then assigning it again makes the viewer take the
                    // report with the parameters just set.
                    crptw.ReportSource = null;
                    crptw.ReportSource = crpt;
                    // In "ANT" mode the report is already in the viewer, so nothing more is done
                    // and the form stays open for the preview.
                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Scegli la stampante di default
                            crpt.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(
                                p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            crpt.PrintOptions.PaperSize = PaperSize.PaperA4;
                            crpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after printing, whether or not printing failed.
                        Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        string nomeList = MethodBase.GetCurrentMethod().Name;
                        // The suggested name is the method name plus anno and gara, for example
                        // ClassificaPrioritaria_<anno>_<gara>.xls.
                        string nomeListe = nomeList + "_" + anno + "_" + gara + ".xls";

                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            saveFileDialog.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            saveFileDialog.FileName = nomeListe;

                            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    crpt.ExportToDisk(ExportFormatType.Excel, saveFileDialog.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }
                        // The form also closes when the save dialog is cancelled.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The last query text is logged with the message, so the step that failed can be
                // identified. An empty anno or gara is logged as "0".
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sqlText,
                         anno == "" ? "0" : anno,
                         gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Same flow as ClassificaPrioritaria, but all groups go into one report. Positions restart
        /// at 1 for each group, and a DesGruppo column carries the group description. Rows for the
        /// same group must be adjacent in Progressivo order, or a group restarts its numbering each
        /// time it reappears.
        /// </summary>
        private void ClassificaPrioritariaMassive()
        {
            string sqlText = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string server = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string connectionString = "server=" + server + ";database=gestgaredb;uid=" + utente + ";port=" + porta + ";UseCompression=True;";
            connectionString += "Pwd=" + password + ";";
            if (SSLMode == "S" || SSLMode == "")
            {
                connectionString += "SslMode=Required;";
            }
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    sqlText = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable dtOut = queryParametri(sqlText, connection, new MySqlParameter("@id", id));
                    DataTable dtCategorie = new DataTable();
                    dtCategorie.Columns.Add("Anno");
                    dtCategorie.Columns.Add("Gara");
                    dtCategorie.Columns.Add("Gruppo");
                    dtCategorie.Columns.Add("Posizione");
                    dtCategorie.Columns.Add("Tiratore");
                    dtCategorie.Columns.Add("Pettorale");
                    dtCategorie.Columns.Add("Categoria");
                    dtCategorie.Columns.Add("Qualifica");
                    dtCategorie.Columns.Add("Tessera");
                    for (int i = 1; i < 9; i++) dtCategorie.Columns.Add("Serie" + i.ToString().Trim());
                    dtCategorie.Columns.Add("Shoot-In");
                    dtCategorie.Columns.Add("TotaleQualifica");
                    dtCategorie.Columns.Add("SerieFinale");
                    dtCategorie.Columns.Add("Shoot-Off");
                    for (int i = 1; i < 6; i++) dtCategorie.Columns.Add("ISSF" + i.ToString().Trim());
                    dtCategorie.Columns.Add("TotaleFinale");
                    dtCategorie.Columns.Add("Campo_Prioritario");
                    // This is the extra column at index 28. It is filled only on the first row of
                    // each group and left as "" on the other rows of that group.
                    dtCategorie.Columns.Add("DesGruppo");
                    string gruppo = "";
                    string idgara = "";

                    // se la lingua del programma é italiano verifico se é di tipo internazionale per proporre la scelta
                    // della lingua con la quale eseguire il report se la competizione é di tipo internazionale in modo
                    // da stampare i nomi dei comuni di provenienza in inglese se necessario.
                    // Aggiungo la variabile per fare in modo che la domanda venga fatta solo la prima volta perché viene eseguita la
                    // stampa per ogni gruppo di gara.
                    bool sceltaLinguaFatta = false;

                    // creo la tabella per contenere i dati dell'anno e della gara dell'elenco selezionato
                    DataTable dtAnnoGara = new DataTable();

                    // intorderby is the running position within the current group. raggruppamento
                    // holds the group seen on the previous row and starts as "", so the first row
                    // always counts as a group change.
                    int intorderby = 0;
                    string raggruppamento = "";
                    for (int i = 0; i < dtOut.Rows.Count; i++)
                    {
                        string[] parts = dtOut.Rows[i][2].ToString().Trim().Split('|');
                        anno = parts[0];
                        gara = parts[1];

                        // Verifico se é di tipo internazionale
                        sqlText = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        DataTable dtTipoCompetizione = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {

                            // se non ci sono record da considerare selezione la lingua italiana
                            if (dtTipoCompetizione.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                // se il sampo Tipo_Competizione é null selezione la lingua italiana
                                if (dtTipoCompetizione.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    // se il programma é di tipo internazionale
                                    if (dtTipoCompetizione.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // creo una finestra di dialogo personalizzata per la scelta della lingua
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        Label label = new Label();
                                        label.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        label.Font = new Font(label.Font, FontStyle.Bold);
                                        label.Left = 20;
                                        label.Top = 20;
                                        label.Width = 390;
                                        label.Height = 50;
                                        finestra.Controls.Add(label);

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

                                        // mostro la finestra come dialogo modale
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        // se non é una competizione internazionale
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }

                        // prende l'ID del programma
                        sqlText = "SELECT Id FROM gestgaredb.programma where Anno = @anno and Gara = @gara limit 0,1";
                        DataTable dtId = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        idgara = dtId.Rows[0]["Id"].ToString().Trim();

                        // prende la priorità massima per il campo prioritario
                        sqlText = "SELECT priorita FROM gestgaredb.priorita_campi where IdGara = @idgara  order by priorita desc limit 0,1";
                        DataTable dtPriorita = queryParametri(sqlText, connection, new MySqlParameter("@idgara", idgara));
                        if (i == 0)
                        {
                            // eseguo la query per determinare il numero massimo di serie e pescare le informazioni anche per la descrizione
                            // della specialità.
                            sqlText = "select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = @anno and Gara = @gara";
                            dtAnnoGara = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        }
                        DataRow notaCategorie = dtCategorie.NewRow();
                        notaCategorie[1] = gara;
                        notaCategorie[2] = parts[2];
                        // The position is written here and overwritten below when the group
                        // changes. For groups A, A, B the positions are 1, 2, 1.
                        notaCategorie[3] = (intorderby + 1).ToString();
                        intorderby++;
                        notaCategorie[4] = parts[3];
                        notaCategorie[5] = parts[parts.Length - 7];
                        notaCategorie[6] = parts[4];
                        notaCategorie[7] = parts[5];
                        notaCategorie[8] = parts[parts.Length - 4];
                        int intSerie = Convert.ToInt32(dtAnnoGara.Rows[0]["SerieMax"].ToString().Trim());
                        // se ci sono più di 8 serie (sestine, 2 x ogni persona) imposto il centinaio delle serie perché
                        // ce ne sono 10 se si é arrivati alla finale
                        sqlText = "SELECT * FROM gestgaredb.programma_campi where idprogramma = @idgara";
                        DataTable dtCampi = queryParametri(sqlText, connection, new MySqlParameter("@idgara", idgara));
                        if (dtCampi.Rows.Count > intSerie) intSerie = dtCampi.Rows.Count;
                        int idx = 9;
                        for (int j = 0; j < intSerie; j++)
                        {
                            notaCategorie[idx] = parts[6 + j];
                            idx++;
                        }
                        notaCategorie[17] = parts[parts.Length - 17];
                        notaCategorie[18] = parts[parts.Length - 16];
                        notaCategorie[19] = parts[parts.Length - 15];
                        notaCategorie[20] = parts[parts.Length - 8];
                        notaCategorie[21] = parts[parts.Length - 13];
                        notaCategorie[22] = parts[parts.Length - 12];
                        notaCategorie[23] = parts[parts.Length - 11];
                        notaCategorie[24] = parts[parts.Length - 10];
                        notaCategorie[25] = parts[parts.Length - 9];
                        notaCategorie[26] = parts[parts.Length - 14];
                        notaCategorie[27] = dtPriorita.Rows[0]["priorita"].ToString().Trim();
                        gruppo = parts[2];
                        string DesGruppo = "";
                        // Controlla se il gruppo è diverso dall'ultimo letto
                        if (notaCategorie["Gruppo"].ToString().Trim() != raggruppamento)
                        {
                            //inserisco la descrizione del gruppo
                            // leggo la descrizione del gruppo
                            sqlText = "select * from gruppi where Anno = @anno and Gara = @gara and Gruppo = @gruppo";
                            DataTable dtDescrizioneGruppo = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara), new MySqlParameter("@gruppo", notaCategorie["Gruppo"]?.ToString()));
                            DesGruppo = "GENERALE";
                            if (dtDescrizioneGruppo.Rows.Count > 0)
                            {
                                DesGruppo = dtDescrizioneGruppo.Rows[0]["Descrizione"].ToString().Trim();
                            }
                            raggruppamento = notaCategorie["Gruppo"].ToString().Trim();
                            intorderby = 0;
                            notaCategorie["Posizione"] = (intorderby + 1).ToString();
                            intorderby++;
                        }
                        notaCategorie["DesGruppo"] = DesGruppo;
                        dtCategorie.Rows.Add(notaCategorie);
                    }

                    // leggo la descrizione della specialità
                    sqlText = "select Descrizione from tabspecialita where Codice = @codice";
                    DataTable dtDescrizioneSpecialità = queryParametri(sqlText, connection, new MySqlParameter("@codice", dtAnnoGara.Rows[0]["Specialita"].ToString().Trim()));
                    sqlText = @"select *, (select priorita from gestgaredb.priorita_campi b where a.idprogramma = b.idgara and 
                " + @"a.sequenza = b.sequenza and Priorita<> 0 )'CC' from gestgaredb.programma_campi a where idprogramma in 
                (select id from gestgaredb.programma where Anno = @anno and Gara = @gara) and" + @"(select priorita from gestgaredb.priorita_campi b where a.idprogramma = b.idgara and
                a.sequenza = b.sequenza and Priorita <> 0) is not null order by Sequenza";

                    DataTable dtCampiPrioritari = queryParametri(sqlText, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    // creo la tabella con i campi prioritari
                    DataTable compTable = new DataTable();
                    for (int i = 1; i <= 8; i++)
                        compTable.Columns.Add("Campo" + i.ToString());

                    DataRow compRow = compTable.NewRow();
                    for (int i = 0; i < 8; i++)
                    {
                        if (i < dtCampiPrioritari.Rows.Count)
                            compRow["Campo" + (i + 1).ToString()] = dtCampiPrioritari.Rows[i]["CC"].ToString();
                        else
                            compRow["Campo" + (i + 1).ToString()] = "";
                    }

                    // Aggiungi la riga alla DataTable
                    compTable.Rows.Add(compRow);

                    ClassificaPrioritariaRPT_RAGGRUPPAMENTO crpt = new ClassificaPrioritariaRPT_RAGGRUPPAMENTO();
                    crptw.ReportSource = crpt;
                    crpt.Database.Tables["DataTable1"].SetDataSource(dtCategorie);
                    crpt.Database.Tables["DataTable2"].SetDataSource(compTable);

                    // Creo la tabella per la testata da passare al subreport
                    DataTable dtIntestazione = new DataTable();
                    dtIntestazione.Columns.Add("DescrizioneGara");
                    dtIntestazione.Columns.Add("Specialita");
                    dtIntestazione.Columns.Add("NumeroPiattelli");
                    dtIntestazione.Columns.Add("Societa");
                    dtIntestazione.Columns.Add("Inizio");
                    dtIntestazione.Columns.Add("Fine");
                    dtIntestazione.Columns.Add("LogoI", typeof(string)); // <-- imposta che Fotografia è una stringa
                    DataRow notaIntestazione = dtIntestazione.NewRow();

                    notaIntestazione["DescrizioneGara"] = dtAnnoGara.Rows[0]["Denominazione1"];
                    notaIntestazione["Specialita"] = dtDescrizioneSpecialità.Rows[0]["Descrizione"];
                    notaIntestazione["NumeroPiattelli"] = dtAnnoGara.Rows[0]["Piattelli_Ind"];
                    string inizioStr = dtAnnoGara.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime inizioDate;
                    if (DateTime.TryParse(inizioStr, out inizioDate))
                        notaIntestazione["Inizio"] = inizioDate.ToString("dd MMMM yyyy");
                    else
                        notaIntestazione["Inizio"] = "";

                    string fineStr = dtAnnoGara.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime fineDate;
                    if (DateTime.TryParse(fineStr, out fineDate))
                        notaIntestazione["Fine"] = fineDate.ToString("dd MMMM yyyy");
                    else
                        notaIntestazione["Fine"] = "";
                    notaIntestazione["Societa"] = dtAnnoGara.Rows[0]["Nome_Societa"];
                    string Fotografia = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (Fotografia == null || Fotografia.Trim() == "")
                    {
                        notaIntestazione["LogoI"] = "";
                    }
                    else
                    {
                        notaIntestazione["LogoI"] = Fotografia;
                    }

                    dtIntestazione.Rows.Add(notaIntestazione);
                    // source ds must match datatable name in the ds object in the report
                    crpt.Subreports[0].SetDataSource(dtIntestazione);

                    //Passo il parametro
                    crpt.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = crpt;
                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Scegli la stampante di default
                            crpt.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().First(
                                p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            crpt.PrintOptions.PaperSize = PaperSize.PaperA4;
                            crpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        string nomeList = MethodBase.GetCurrentMethod().Name;
                        string nomeListe = nomeList + "_" + anno + "_" + gara + ".xls";

                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            saveFileDialog.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            saveFileDialog.FileName = nomeListe;

                            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    crpt.ExportToDisk(ExportFormatType.Excel, saveFileDialog.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sqlText,
                         anno == "" ? "0" : anno,
                         gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
