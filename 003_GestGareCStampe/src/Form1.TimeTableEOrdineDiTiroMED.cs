/*
 * Builds the printouts for one competition day with Crystal Reports from MySQL data, using three
 * form methods. TimeTableMED and OrdineDiTiroVerticaleMED share the same flow: they read and
 * decrypt connection settings from GestGareCMySQL.ini and open a connection. They then split the
 * pipe-delimited rows stored in stamperiga for the form's id into a DataTable for the main report
 * and build a one-row header table for subreport 0. Each computes the day number from giorno_odt,
 * sets report parameters and attaches the report to crptw, and in "STM" mode also prints it and
 * closes the form. StampaStatinoInBaseASpecialitaMED only reads the specialty code of the
 * competition and calls the matching statino method. Every method writes failures to scrivilog
 * together with the last query text, then shows a generic message.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using CrystalDecisions.Shared;
using System.Data.SqlClient;
using CrystalDecisions.CrystalReports.Engine;
using System.Reflection;
using System.Linq.Expressions;
using System.Globalization;
using System.Security.Cryptography;
using static GestGareC_Controller.Form1;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Fills the timetable report. Each stamperiga row becomes either a "B" line with
        /// series/team pairs or a "C" line carrying a time and a comment. The competition found
        /// from the last row supplies the header data, the day number and the start time.
        /// </summary>
        private void TimeTableMED()
        {
            string stringa_qry = "";
            // Each of the five settings is read from the "Generale" section and decrypted with the
            // same key before it is used; a failed read or decrypt happens outside the try block,
            // so it is not logged here.
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string ip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // TLS is requested only when SSLMode decrypts to "S" or to an empty string; any other
            // value leaves SslMode out of the string, so the driver's default applies.
            string server = "server=" + ip + ";" + "database=gestgaredb;" + "uid=" + utente + ";" + "port=" + porta + ";" + "UseCompression=True;" + "Pwd=" + password + ";" + ((sslMode == "S" || sslMode == "") ? "SslMode=Required;" : "");
            try
            {
                // The using block disposes the connection on every exit path, including the
                // exceptions caught below and the this.Close() in print mode.
                using (MySqlConnection conn = new MySqlConnection(server))
                {
                    conn.Open();
                    // Rows come back in Progressivo order, which becomes the line order of the
                    // report; column index 2 of each row holds the pipe-delimited line text.
                    stringa_qry = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    DataTable dt = query(stringa_qry, conn);
                    // The row code below writes columns by position, so their order matters: 0–3
                    // are Anno, Gara, Campi and Tipo, 4 is Serie1, 5 is Orario, 6–16 alternate
                    // Squadra/Serie for teams 1–6, 17 is Orario Commento and 18 is Commento.
                    DataTable dtprint = new DataTable();
                    dtprint.Columns.Add("Anno");    
                    dtprint.Columns.Add("Gara");
                    dtprint.Columns.Add("Campi");
                    dtprint.Columns.Add("Tipo");     
                    dtprint.Columns.Add("Serie1");
                    dtprint.Columns.Add("Orario");    
                    dtprint.Columns.Add("Squadra1");    
                    dtprint.Columns.Add("Serie2");    
                    dtprint.Columns.Add("Squadra2");
                    dtprint.Columns.Add("Serie3");
                    dtprint.Columns.Add("Squadra3");
                    dtprint.Columns.Add("Serie4");
                    dtprint.Columns.Add("Squadra4");
                    dtprint.Columns.Add("Serie5");
                    dtprint.Columns.Add("Squadra5");
                    dtprint.Columns.Add("Serie6");
                    dtprint.Columns.Add("Squadra6");
                    dtprint.Columns.Add("Orario Commento");    
                    dtprint.Columns.Add("Commento");   
                    // Header data for subreport 0; it always receives exactly one row.
                    DataTable dtprintsubreport = new DataTable();
                    dtprintsubreport.Columns.Add("Sede");
                    dtprintsubreport.Columns.Add("Disciplina");
                    dtprintsubreport.Columns.Add("Nome_Evento");
                    dtprintsubreport.Columns.Add("Gruppo");
                    dtprintsubreport.Columns.Add("Data");
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // sArr is split from the untrimmed text, so a comment in field 5 keeps any
                        // surrounding whitespace, while s below is split after trimming.
                        string s1 = dt.Rows[i][2].ToString();
                        string[] sArr = s1.Split('|');
                        // Le celle 0..3 sono Anno, Gara, Campi, Tipo
                        // La cella 5, se presente, è il commento
                        string comment = "";
                        if (sArr.Length > 5)
                        {
                            comment = sArr[5];
                        }
                        string[] s = s1.Trim().Split('|');
                        // anno and gara are form fields overwritten on every row, so after the
                        // loop they hold the last row's values. Those values drive the programma,
                        // iscrizioni and log lookups. A line with fewer than four fields makes
                        // s[3] throw, and the outer catch logs it.
                        anno = s[0];
                        gara = s[1];
                        DataRow drtt = dtprint.NewRow();
                        // A "B" line copies every field except the last into the columns of the
                        // same index. For example, 18 fields fill columns 0–16 and drop field 17.
                        // Columns 17 and 18 are then forced empty.
                        if (s[3] == "B")
                        {
                            for (int j = 0; j < s.Length - 1; j++)
                            {
                                drtt[j] = s[j];
                            }
                            drtt[17] = "";
                            drtt[18] = "";
                        }
                        // A "C" line keeps only Campi and Tipo, blanks columns 4–16 and puts field
                        // 4 into Orario Commento and field 5 into Commento; Anno and Gara stay
                        // unset. With fields a|g|c|C|h|t the row shows c, C, h and t.
                        if (s[3] == "C")
                        {
                            drtt[2] = s[2];
                            drtt[3] = s[3];
                            for (int j = 4; j <= 16; j++)
                            {
                                drtt[j] = "";
                            }
                            drtt[17] = s[4];
                            drtt[18] = comment;
                        }
                        // A Tipo other than "B" or "C" still adds a row, with every column empty.
                        dtprint.Rows.Add(drtt);
                    }
                    TimeTable2MED_RPT rpt = new TimeTable2MED_RPT();
                    // dtg.Rows[0] is read below without a row check, so a competition missing from
                    // programma throws and ends in the outer catch.
                    stringa_qry = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable dtg = query(stringa_qry, conn);
                    // The Specialita code of the competition is turned into its description for
                    // the header's event name.
                    stringa_qry = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(dtg.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable dtspeciliata = query(stringa_qry, conn);
                    stringa_qry = "select * from impostazioni";
                    DataTable dtimp = query(stringa_qry, conn);
                    string gruppo = "";

                    // (0) Leggo i parametri fissi
                    string sede = "Torricella Municipal Sport Facility";

                    // (2) Recupero l’elenco degli atleti = COUNT su iscrizioni
                    // (3) A seconda del numero: se >0 Men => "Men", se >0 Women => "Woman", se misti => "" 
                    string query_sex = "SELECT " + "SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'M' THEN 1 ELSE 0 END) AS NumM," + " SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'F' THEN 1 ELSE 0 END) AS NumF" + " FROM gestgaredb.iscrizioni" + " WHERE Anno = '" + MySqlHelper.EscapeString(anno) + "' AND Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    // The query text is stored in stringa_qry so that a failure in it shows up in
                    // the log message.
                    stringa_qry = query_sex;
                    DataTable dtSex = query(query_sex, conn);
                    // Both counts stay 0 when the query returns no row or when SUM yields NULL
                    // because no registrations match.
                    int countM = 0, countF = 0;
                    if (dtSex.Rows.Count > 0)
                    {
                        if (dtSex.Rows[0]["NumM"] != DBNull.Value) countM = Convert.ToInt32(dtSex.Rows[0]["NumM"]);
                        if (dtSex.Rows[0]["NumF"] != DBNull.Value) countF = Convert.ToInt32(dtSex.Rows[0]["NumF"]);
                    }
                    string nome_evento = "";
                    if (countM > 0 && countF == 0) nome_evento = "Men";
                    else if (countF > 0 && countM == 0) nome_evento = "Woman";
                    else nome_evento = ""; // se ci sono maschi e femmine insieme

                    // (5) Se la specialità è FOSSA (Olimpica):
                    //      - se la stringa in tabspecialita è "FOSSA OLIMPICA" => "Trap" (ignorando case)
                    //      - se è "SKEET" => "Skeet"
                    string spec_query = "";
                    // Only "FOSSA OLIMPICA" and "SKEET" are renamed, case-insensitively, to "Trap"
                    // and "Skeet"; any other description is shown trimmed as stored, and a missing
                    // or NULL description leaves the event name empty.
                    if (dtspeciliata.Rows.Count > 0 && dtspeciliata.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        string descrSpec = dtspeciliata.Rows[0]["Descrizione"].ToString().Trim();
                        spec_query = descrSpec;
                        if (descrSpec.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                            spec_query = "Trap";
                        else if (descrSpec.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                            spec_query = "Skeet";
                    }

                    // (4) La data: dall'evento giornaliero => "ddd dd MMM yyyy"
                    //     Se "programma" contiene Data_Inizio e Data_Fine per un range di giorni,
                    //     qui mostriamo la data iniziale.

                    // (6) Costruiamo la DataRow per la tabella e la inseriamo in dtprintsubreport
                    DataRow subRow = dtprintsubreport.NewRow();
                    subRow["Sede"] = sede;
                    subRow["Disciplina"] = "Shooting";
                    subRow["Nome_Evento"] = spec_query;   // qui inseriamo la logica calcolata
                    subRow["Gruppo"] = gruppo;           // campo sempre vuoto come richiesto
                    // The start date is formatted with en-US names and upper-cased, so the header
                    // shows an English three-letter day and month in capitals, followed by a
                    // two-digit day and four-digit year.
                    DateTime dataInizio = Convert.ToDateTime(dtg.Rows[0]["Data_Inizio"]);
                    subRow["Data"] = dataInizio.ToString("ddd dd MMM yyyy", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    dtprintsubreport.Rows.Add(subRow);
                    // The main table must be bound to the report table named "DataTable1" and the
                    // header table to the first subreport; other names or an order change would
                    // leave report sections unbound.
                    rpt.Database.Tables["DataTable1"].SetDataSource(dtprint);
                    rpt.Subreports[0].SetDataSource(dtprintsubreport);
                    // Recuperare la data di giorno_odt e passarla a crystal
                    int giorno = (DateTime.Parse(giorno_odt).Date - DateTime.Parse(dtg.Rows[0]["Data_Inizio"].ToString().Trim()).Date).Days + 1;
                    rpt.SetParameterValue("Giorno", giorno);
                    string idDiGara = dtg.Rows[0]["Id"].ToString().Trim();
                    // The start time is the Ora_Inizio stored in ordinetiro for this competition
                    // Id and day; with no match the parameter receives an empty string.
                    stringa_qry = "SELECT Ora_Inizio FROM gestgaredb.ordinetiro WHERE IdGara = '" + MySqlHelper.EscapeString(idDiGara) + "' and Giorno = " + giorno;
                    DataTable dtOraInizio = query(stringa_qry, conn);
                    string OraInizio = "";
                    if (dtOraInizio.Rows.Count > 0)
                    {
                        OraInizio = dtOraInizio.Rows[0]["Ora_Inizio"].ToString().Trim();
                    }
                    rpt.SetParameterValue("OraInizio", OraInizio);
                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;
                    // "ANT" and any other value only show the report in the viewer; "STM" also
                    // sends it to the printer and closes the form.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Imposta la stampante di default
                            rpt.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Imposta formato A4
                            rpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Stampa alla stampante di default
                            rpt.PrintToPrinter(1, false, 0, 0); // (numero copie, raccoglimento, pagina iniziale, pagina finale)
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // Closing happens even after a print error, because it sits outside the
                        // inner try.
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Empty anno or gara are logged as "0"; the log text joins the exception message
                // with the last query built, which identifies the step that failed.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + stringa_qry, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        /// <summary>
        /// Fills the vertical firing-order report. Each stamperiga row maps field by field onto six
        /// shooter groups. For an international competition the user may be asked once whether the
        /// report should be Italian or English.
        /// </summary>
        private void OrdineDiTiroVerticaleMED()
        {
            string stringa_qry = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string ip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string server = "server=" + ip + ";" + "database=gestgaredb;" + "uid=" + utente + ";" + "port=" + porta + ";" + "UseCompression=True;" + "Pwd=" + password + ";" + ((sslMode == "S" || sslMode == "") ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection conn = new MySqlConnection(server))
                {
                    conn.Open();
                    stringa_qry = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    DataTable dt = query(stringa_qry, conn);
                    // There are 33 columns: Anno, Gara and Campi, then six groups of Squadra,
                    // Pettorale, Tiratore, Categoria and Serie, filled positionally from the split
                    // fields.
                    DataTable dtprint = new DataTable();
                    dtprint.Columns.Add("Anno");
                    dtprint.Columns.Add("Gara");
                    dtprint.Columns.Add("Campi");
                    dtprint.Columns.Add("Squadra1");
                    dtprint.Columns.Add("Pettorale1");
                    dtprint.Columns.Add("Tiratore1");
                    dtprint.Columns.Add("Categoria1");
                    dtprint.Columns.Add("Serie1");
                    dtprint.Columns.Add("Squadra2");
                    dtprint.Columns.Add("Pettorale2");
                    dtprint.Columns.Add("Tiratore2");
                    dtprint.Columns.Add("Categoria2");
                    dtprint.Columns.Add("Serie2");
                    dtprint.Columns.Add("Squadra3");
                    dtprint.Columns.Add("Pettorale3");
                    dtprint.Columns.Add("Tiratore3");
                    dtprint.Columns.Add("Categoria3");
                    dtprint.Columns.Add("Serie3");
                    dtprint.Columns.Add("Squadra4");
                    dtprint.Columns.Add("Pettorale4");
                    dtprint.Columns.Add("Tiratore4");
                    dtprint.Columns.Add("Categoria4");
                    dtprint.Columns.Add("Serie4");
                    dtprint.Columns.Add("Squadra5");
                    dtprint.Columns.Add("Pettorale5");
                    dtprint.Columns.Add("Tiratore5");
                    dtprint.Columns.Add("Categoria5");
                    dtprint.Columns.Add("Serie5");
                    dtprint.Columns.Add("Squadra6");
                    dtprint.Columns.Add("Pettorale6");
                    dtprint.Columns.Add("Tiratore6");
                    dtprint.Columns.Add("Categoria6");
                    dtprint.Columns.Add("Serie6");
                    DataTable dtprintsubreport = new DataTable();
                    dtprintsubreport.Columns.Add("Sede");
                    dtprintsubreport.Columns.Add("Disciplina");
                    dtprintsubreport.Columns.Add("Nome_Evento");
                    dtprintsubreport.Columns.Add("Gruppo");
                    dtprintsubreport.Columns.Add("Data");
                    // Once the user picks a language the flag stops further prompts for the
                    // remaining rows; closing the dialog without a choice leaves it false, so the
                    // next international row asks again.
                    bool sceltaLinguaFatta = false; // Flag di controllo lingua Ita/Eng
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string[] s = dt.Rows[i][2].ToString().Trim().Split('|');
                        anno = s[0];
                        gara = s[1];
                        // Tipo_Competizione is queried for every row, even after the language is
                        // settled, because the query runs before the check.
                        stringa_qry = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                        DataTable dttg = query(stringa_qry, conn);
                        // The prompt is only possible while the language is "it"; if
                        // LinguaProgramma is already "en" on entry, it stays "en" and no dialog
                        // appears. A missing competition, a NULL type or any type other than "I"
                        // sets "it".
                        if (this.LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            if (dttg.Rows.Count == 0) //la gara non esiste
                            {
                                this.LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dttg.Rows[0]["Tipo_Competizione"] == System.DBNull.Value)
                                {
                                    this.LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (dttg.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Chiede ITALIANO/INGLESE la lingua di report
                                        Form finestra = new Form();
                                        // The dialog is built in code with fixed pixel positions:
                                        // a bold message and two buttons side by side.
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;
                                        Label msg = new Label();
                                        msg.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        // Impostazione del font in grassetto per il messaggio
                                        msg.Font = new System.Drawing.Font(msg.Font, System.Drawing.FontStyle.Bold);
                                        msg.Left = 20;
                                        msg.Top = 20;
                                        msg.Width = 390;
                                        msg.Height = 50;
                                        finestra.Controls.Add(msg);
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
                                        // The handlers change the captured local flag and the
                                        // form's language, then close the dialog; this ends
                                        // ShowDialog below.
                                        btnIt.Click += (sender, e) =>
                                        {
                                            this.LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        btnEn.Click += (sender, e) =>
                                        {
                                            this.LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };
                                        // ShowDialog blocks the loop until the dialog is closed,
                                        // by a button or by the window's close box.
                                        finestra.ShowDialog();
                                    } else
                                    {
                                        this.LinguaProgramma = "it";
                                    }
                                }
                            }
                        }
                        DataRow drprint = dtprint.NewRow();
                        // All fields except the last fill the columns of the same index. A line
                        // ending with a pipe produces an empty last field, so nothing with data is
                        // lost. A line with more than 34 fields would index past the 33 columns
                        // and throw.
                        for (int z = 0; z < s.Length - 1; z++)
                        {
                            drprint[z] = s[z];
                        }
                        dtprint.Rows.Add(drprint);
                    }
                    // As in the timetable, the header, day and time lookups use the anno and gara
                    // left by the last row.
                    stringa_qry = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable dtg = query(stringa_qry, conn);
                    stringa_qry = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(dtg.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable dtspeciliata = query(stringa_qry, conn);
                    stringa_qry = "select * from impostazioni";
                    DataTable dtimp = query(stringa_qry, conn);
                    string gruppo = "";
                    // (0) Leggo i parametri fissi
                    string sede = "Torricella Municipal Sport Facility";

                    // (2) Recupero l’elenco degli atleti = COUNT su iscrizioni
                    // (3) A seconda del numero: se >0 Men => "Men", se >0 Women => "Woman", se misti => "" 
                    string query_sex = "SELECT " +
                               "SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'M' THEN 1 ELSE 0 END) AS NumM," +
                               " SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'F' THEN 1 ELSE 0 END) AS NumF" +
                               " FROM gestgaredb.iscrizioni" +
                               " WHERE Anno = '" + MySqlHelper.EscapeString(anno) + "' AND Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    stringa_qry = query_sex;
                    DataTable dtSex = query(query_sex, conn);
                    int countM = 0, countF = 0;
                    if (dtSex.Rows.Count > 0)
                    {
                        if (dtSex.Rows[0]["NumM"] != DBNull.Value) countM = Convert.ToInt32(dtSex.Rows[0]["NumM"]);
                        if (dtSex.Rows[0]["NumF"] != DBNull.Value) countF = Convert.ToInt32(dtSex.Rows[0]["NumF"]);
                    }
                    string nome_evento = "";
                    if (countM > 0 && countF == 0) nome_evento = "Men";
                    else if (countF > 0 && countM == 0) nome_evento = "Woman";
                    else nome_evento = ""; // se ci sono maschi e femmine insieme

                    // (5) Se la specialità è FOSSA (Olimpica):
                    //      - se la stringa in tabspecialita è "FOSSA OLIMPICA" => "Trap" (ignorando case)
                    //      - se è "SKEET" => "Skeet"
                    string spec_query = "";
                    if (dtspeciliata.Rows.Count > 0 && dtspeciliata.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        string descrSpec = dtspeciliata.Rows[0]["Descrizione"].ToString().Trim();
                        spec_query = descrSpec;
                        if (descrSpec.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                            spec_query = "Trap";
                        else if (descrSpec.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                            spec_query = "Skeet";
                    }

                    // (4) La data: dall'evento giornaliero => "ddd dd MMM yyyy"
                    //     Se "programma" contiene Data_Inizio e Data_Fine per un range di giorni,
                    //     qui mostriamo la data iniziale.

                    // (6) Costruiamo la DataRow per la tabella e la inseriamo in dtprintsubreport
                    DataRow subRow = dtprintsubreport.NewRow();
                    subRow["Sede"] = sede;
                    subRow["Disciplina"] = "Shooting";
                    subRow["Nome_Evento"] = spec_query;   // qui inseriamo la logica calcolata
                    subRow["Gruppo"] = gruppo;           // campo sempre vuoto come richiesto
                    DateTime dataInizio = Convert.ToDateTime(dtg.Rows[0]["Data_Inizio"]);
                    subRow["Data"] = dataInizio.ToString("ddd dd MMM yyyy", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    dtprintsubreport.Rows.Add(subRow);

                    // Only this report receives the extra "Lingua" parameter, which carries "it"
                    // or "en" as chosen above.
                    OrdineDiTiroVerticaleMEDRPT rpt = new OrdineDiTiroVerticaleMEDRPT();
                    rpt.Database.Tables["DataTable1"].SetDataSource(dtprint);
                    rpt.Subreports[0].SetDataSource(dtprintsubreport);
                    // Per il giorno
                    int giorno = (DateTime.Parse(giorno_odt).Date - DateTime.Parse(dtg.Rows[0]["Data_Inizio"].ToString().Trim()).Date).Days + 1;
                    rpt.SetParameterValue("Giorno", giorno);
                    rpt.SetParameterValue("Lingua", this.LinguaProgramma);
                    string idDiGara = dtg.Rows[0]["Id"].ToString().Trim();
                    // The start time here is the earliest Orario among the batterie of this
                    // competition and day, taken by ordering ascending and keeping the first row;
                    // no batterie gives an empty string.
                    stringa_qry = "SELECT Orario FROM gestgaredb.batterie WHERE IdGara = '" + MySqlHelper.EscapeString(idDiGara) + "' and Giorno = " + giorno + " order by Orario limit 0,1";
                    DataTable dtOraInizio = query(stringa_qry, conn);
                    string OraInizio = "";
                    if (dtOraInizio.Rows.Count > 0)
                    {
                        OraInizio = dtOraInizio.Rows[0]["Orario"].ToString().Trim();
                    }
                    rpt.SetParameterValue("OraInizio", OraInizio);
                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;
                    // "STM" prints one A4 copy of all pages to the default printer and then closes
                    // the form; "ANT" and other values only display the report.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Imposta la stampante di default
                            rpt.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Imposta formato A4
                            rpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Stampa alla stampante di default
                            rpt.PrintToPrinter(1, false, 0, 0); // (numero copie, raccoglimento, pagina iniziale, pagina finale)
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // The form closes even when printing failed and a message was shown.
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Missing anno or gara values are logged as "0", together with the exception
                // message and the last query text.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + stringa_qry, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        // Funzione  MED
        private void StampaStatinoInBaseASpecialitaMED()
        {
            // Picks the statino print from the competition's Specialita code. It reads only the
            // first stamperiga row for the form's id, looks up that competition in programma and
            // calls the method matching the code.
            string stringa_qry = "";
            string specialita = "";
            // These locals hide the form's anno and gara fields, so the lookups and the log in
            // this method use only the values read here.
            string anno = "";
            string gara = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string ip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string server = "server=" + ip + ";" + "database=gestgaredb;" + "uid=" + utente + ";" + "port=" + porta + ";" + "UseCompression=True;" + "Pwd=" + password + ";" + ((sslMode == "S" || sslMode == "") ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection conn = new MySqlConnection(server))
                {
                    conn.Open();
                    stringa_qry = "SELECT * FROM gestgaredb.stamperiga WHERE id = '" + MySqlHelper.EscapeString(id) + "' ORDER BY Progressivo";
                    DataTable dt = query(stringa_qry, conn);
                    // Returning inside the using block still disposes the open connection.
                    if (dt.Rows.Count == 0)
                    {
                        MessageBox.Show("Nessun dato trovato per l'ID specificato.");
                        return;
                    }
                    // Only the first row's anno and gara are used; the other rows for the same id
                    // are not read here.
                    string[] s = dt.Rows[0][2].ToString().Trim().Split('|');
                    anno = s[0];
                    gara = s[1];
                    stringa_qry = "SELECT Specialita FROM gestgaredb.programma WHERE Anno = '" + MySqlHelper.EscapeString(anno) + "' AND Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable dtg = query(stringa_qry, conn);
                    if (dtg.Rows.Count == 0)
                    {
                        MessageBox.Show("Nessuna gara trovata per l'anno e la gara specificati.");
                        return;
                    }
                    specialita = dtg.Rows[0]["Specialita"].ToString().Trim();
                    // Codes "FO", "FU" and "SP" share the trap statino, "SK" goes to skeet and
                    // "PC" to the Fidasc one; any other code only shows a message. An exception
                    // from the called method propagates into this method's catch.
                    if (specialita == "FO" || specialita == "FU" || specialita == "SP")
                    {
                        // TUTTE E TRE LE VERSIONI DI FOSSA OLIMPICA UTILIZZANO LA STESSA STAMPA
                        StatinoFossaCompletoMED();
                    }
                    else if (specialita == "SK")
                    {
                        StatinoSkeetCompletoMED();
                    }
                    else if (specialita == "PC")
                    {
                        StatinoFidascCompleto_New();
                    }
                    else
                    {
                        MessageBox.Show("Specialità non riconosciuta: " + specialita);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged with the method name, the exception message and the last query; anno or
                // gara still empty when the failure happens is written as "0".
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + stringa_qry, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa per specialità.");
            }
        }
    }
}
