using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using System.Drawing.Printing;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        #region QUERY CON PARAMETRI
#if DOPPIONE // stesso metodo compilato in Form1.TimeTable.cs
        private DataTable queryParametri(string sql, MySqlConnection CONNECT, params object[] valori)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, CONNECT))
            {
                for (int i = 0; i < valori.Length; i++)
                {
                    // A null value is sent as DBNull so the parameter reaches MySQL as SQL NULL.
                    // Without this, the parameter would not be sent with a value.
                    cmd.Parameters.AddWithValue("@p" + i, valori[i] ?? DBNull.Value);
                }
                DataTable tabella = new DataTable();
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    // Fill opens and closes the connection only if it is not already open. Here
                    // the caller keeps it open across all queries of one report.
                    da.Fill(tabella);
                }
                return tabella;
            }
        }
#endif
        #endregion
        #region TIME TABLE TIRATORE
        /// <summary>
        /// Builds the per-shooter timetable report. Each row of stamperiga for the current print id
        /// gives one shooter, and each shooter gets a squad list and a timetable. The data goes to
        /// Time_Table_Tiratore_RPT, which is then viewed, printed or exported according to
        /// modostampa.
        /// </summary>
        private void TimeTableTiratore()
        {
            string sql = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            // Every connection setting is stored encrypted in the ini file and decrypted here with
            // the same key. The five reads must stay in step with whatever writes that file.
            string IP = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string Utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSL = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER"); //Modalità Encrypted
            // SslMode=Required is added when the setting is "S" or when it is empty. A missing
            // SSLMode entry therefore still demands an encrypted connection, and only another
            // explicit value turns it off.
            string StringaDiConnessione = ("server=" + IP + ";database=gestgaredb;" + "uid=" + Utente + ";port=" + Porta + ";" + "UseCompression=True;" + "Pwd=" + Password + ";" + ((SSL == "S" || SSL == "") ? "SslMode=Required;" : "") + "");
            try
            {
                using (MySqlConnection CONNECT = new MySqlConnection(StringaDiConnessione))
                {
                    CONNECT.Open();
                    //Recupero dalla tabella Stampe la lista dei Criteri di Stampa
                    sql = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                    // Rows come back in Progressivo order. That order becomes the IdStampa
                    // numbering below, which links the main report to its subreports.
                    var SC1 = queryParametri(sql, CONNECT, id);
                    // DataTable GESTIONE STAMPE
                    var dt0 = new DataTable();
                    dt0.Columns.Add("Anno");
                    dt0.Columns.Add("Gara");
                    dt0.Columns.Add("Progressivo");
                    dt0.Columns.Add("Reiscrizione");
                    // DataTable DATI TIRATORE
                    var dt1 = new DataTable();
                    dt1.Columns.Add("IdStampa", typeof(int));
                    dt1.Columns.Add("Progressivo");
                    dt1.Columns.Add("Reiscrizione");
                    dt1.Columns.Add("Squad");
                    dt1.Columns.Add("Bib");
                    dt1.Columns.Add("Name");
                    dt1.Columns.Add("Cat");
                    dt1.Columns.Add("NOC");
                    // DataTable DATI TIRATORE SQUADRA
                    var dt2 = new DataTable();
                    dt2.Columns.Add("IdStampa", typeof(int));
                    dt2.Columns.Add("ProgressivoS");
                    dt2.Columns.Add("ReiscrizioneS");
                    dt2.Columns.Add("SquadS");
                    dt2.Columns.Add("BibS");
                    dt2.Columns.Add("NameS");
                    dt2.Columns.Add("CatS");
                    dt2.Columns.Add("NOCS");
                    // DataTable DATI TIRO TIRATORE
                    var dt3 = new DataTable();
                    dt3.Columns.Add("IdStampa", typeof(int));
                    dt3.Columns.Add("ProgressivoB");
                    dt3.Columns.Add("ReiscrizioneB");
                    dt3.Columns.Add("DayB");
                    dt3.Columns.Add("RangeB");
                    dt3.Columns.Add("TimeB");

                    // Becomes true only when the user clicks a button in the language dialog.
                    // Closing the dialog any other way leaves it false.
                    bool sceltaLinguaFatta = false;
                    
                    for (int i = 0; i < SC1.Rows.Count; i++)
                    {
                        // Column 2 of stamperiga holds the print criteria as
                        // "Anno|Gara|Progressivo|Reiscrizione". The indexes 0 to 3 used here and
                        // in the second loop depend on that order. A value with fewer than four
                        // parts throws and ends in the outer catch.
                        string[] fields = SC1.Rows[i][2].ToString().Trim().Split('|');
                        
                        DataRow dr0 = dt0.NewRow();
                        // anno and gara are overwritten on every pass, so after the loop they hold
                        // the last row's values. The Tipo_Competizione lookup below uses them,
                        // while the heading queries use the first row of dt0.
                        anno = fields[0];
                        gara = fields[1];
                        dr0["Anno"] = fields[0];
                        dr0["Gara"] = fields[1];
                        dr0["Progressivo"] = fields[2];
                        dr0["Reiscrizione"] = fields[3];
                        dt0.Rows.Add(dr0);
                    }

                    sql = "SELECT BibNumber FROM gestgaredb.programma where Anno = @p0 and Gara = @p1";
                    // If SC1 had no rows, dt0 is empty and this indexer throws. The outer catch
                    // then logs the error with the SQL text.
                    DataTable custpart = queryParametri(sql, CONNECT, dt0.Rows[0]["Anno"]?.ToString(), dt0.Rows[0]["Gara"]?.ToString());
                    bool BibNumber = false;
                    // The printed bib comes from iscrizioni.BibNumber only when the programme
                    // flags it with "1". Otherwise it comes from the day-1 Pettorale. A missing
                    // programme row or a NULL flag both mean Pettorale.
                    if (custpart != null && custpart.Rows.Count > 0 && custpart.Rows[0]["BibNumber"] != DBNull.Value)
                    {
                        string BibNumberDaProgramma = custpart.Rows[0]["BibNumber"].ToString().Trim();
                        if (BibNumberDaProgramma == "1")
                        {
                            BibNumber = true;
                        }
                    }
                    
                    sql = "select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable IntestazioneTT = queryParametri(sql, CONNECT, dt0.Rows[0]["Anno"]?.ToString(), dt0.Rows[0]["Gara"]?.ToString());
                    sql = "select Descrizione from tabspecialita where Codice = @p0";
                    // Assumes the programme row exists. An empty result makes Rows[0] throw, and
                    // that is reported through the outer catch.
                    DataTable custpart1 = queryParametri(sql, CONNECT, IntestazioneTT.Rows[0]["Specialita"].ToString().Trim());
                    DataTable dt5 = new DataTable();
                    dt5.Columns.Add("DescrizioneGara");
                    dt5.Columns.Add("Specialita");
                    dt5.Columns.Add("NumeroPiattelli");
                    dt5.Columns.Add("Societa");
                    dt5.Columns.Add("Inizio");
                    dt5.Columns.Add("Fine");
                    // Holds the logo path as text, so the report can load the image from the path
                    // itself. An empty string means no logo.
                    dt5.Columns.Add("LogoI", typeof(string)); // <-- tipo stringa
                    DataRow dr5 = dt5.NewRow();
                    dr5["DescrizioneGara"] = IntestazioneTT.Rows[0]["Denominazione1"];
                    dr5["Specialita"] = custpart1.Rows[0]["Descrizione"];
                    dr5["NumeroPiattelli"] = IntestazioneTT.Rows[0]["Piattelli_Ind"];
                    //
                    string dataInizio = IntestazioneTT.Rows[0]["Data_Inizio"].ToString().Trim(); // es. "2025-09-12";
                    DateTime dt;
                    if (DateTime.TryParse(dataInizio, out dt))
                    {
                        // The month name follows the current culture of the running thread, so the
                        // same date prints in Italian or English depending on the Windows
                        // settings, not on LinguaProgramma.
                        dr5["Inizio"] = dt.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        // A NULL date becomes an empty string through ToString and fails TryParse,
                        // so the heading shows a blank instead of throwing.
                        dr5["Inizio"] = "";
                    }
                    //
                    string dataFine = IntestazioneTT.Rows[0]["Data_Fine"].ToString().Trim(); // es. "2025-09-12";
                    if (DateTime.TryParse(dataFine, out dt))
                    {
                        dr5["Fine"] = dt.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr5["Fine"] = "";
                    }
                    //
                    dr5["Societa"] = IntestazioneTT.Rows[0]["Nome_Societa"];
                    // Recupero la Path del Logo
                    string PathLogo = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (PathLogo == null || PathLogo.Trim() == "")
                    {
                        dr5["LogoI"] = "";
                    }
                    else
                    {
                        dr5["LogoI"] = PathLogo;
                    }
                    dt5.Rows.Add(dr5);
                    //
                    sql = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                    DataTable SC4 = queryParametri(sql, CONNECT, anno, gara);

                    // The dialog is offered only while the language is still "it" and no choice
                    // has been made. If LinguaProgramma already arrives as "en", no question is
                    // asked and English is kept.
                    if (LinguaProgramma == "it" && sceltaLinguaFatta==false)
                    {
                        // Se non ho trovato nulla imposto la Lingua "it"
                        if (SC4.Rows.Count == 0)
                        {
                            LinguaProgramma = "it";
                        }
                        else
                        {
                            // Se ho trovato ma il campo non è valorizzato imposto la Lingua "it"
                            if ((SC4.Rows[0]["Tipo_Competizione"] == null || SC4.Rows[0]["Tipo_Competizione"] == DBNull.Value))
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                // Se il campo è valorizzato con "I" chiedo la lingua, altrimenti imposto la Lingua "it"
                                if (SC4.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    // Creo una finestra per chiedere la Lingua per il Report
                                    System.Windows.Forms.Form finestra = new System.Windows.Forms.Form();
                                    finestra.Text = "Scelta della Lingua del report";
                                    finestra.Width = 450;
                                    finestra.Height = 180;
                                    finestra.StartPosition = FormStartPosition.CenterScreen;
                                    finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                    finestra.MaximizeBox = false;
                                    finestra.MinimizeBox = false;
                                    // Messaggio in grassetto
                                    System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
                                    lbl.Text = "La competizione è di tipo internazionale.\n\n" +
                                             "In che lingua vuoi eseguire il report?";
                                    lbl.Font = new Font(lbl.Font, FontStyle.Bold); // ← testo in grassetto
                                    lbl.Left = 20;
                                    lbl.Top = 20;
                                    lbl.Width = 390;
                                    lbl.Height = 50;
                                    finestra.Controls.Add(lbl);
                                    // Due pulsanti in grassetto
                                    System.Windows.Forms.Button btnIt = new System.Windows.Forms.Button();
                                    btnIt.Text = "Italiano";
                                    btnIt.Font = new Font(btnIt.Font, FontStyle.Bold); // ← pulsante in grassetto
                                    btnIt.Left = 80;
                                    btnIt.Top = 90;
                                    btnIt.Width = 120;
                                    btnIt.Height = 30;
                                    finestra.Controls.Add(btnIt);

                                    System.Windows.Forms.Button btnEn = new System.Windows.Forms.Button();
                                    btnEn.Text = "Inglese";
                                    btnEn.Font = new Font(btnEn.Font, FontStyle.Bold); // ← pulsante in grassetto
                                    btnEn.Left = 230;
                                    btnEn.Top = 90;
                                    btnEn.Width = 120;
                                    btnEn.Height = 30;
                                    finestra.Controls.Add(btnEn);
                                    // eventi dei pulsanti
                                    btnIt.Click += (sender, e) =>
                                    {
                                        LinguaProgramma = "it";
                                        sceltaLinguaFatta = true;
                                        // The handler writes the captured local flag and the form
                                        // field. ShowDialog returns only after Close, so the
                                        // values are set before the next statement runs.
                                        finestra.Close();
                                    };

                                    btnEn.Click += (sender, e) =>
                                    {
                                        LinguaProgramma = "en";
                                        sceltaLinguaFatta = true;
                                        finestra.Close();
                                    };
                                    // Blocks until the dialog closes. Closing it with the
                                    // title-bar button sets nothing, so the report stays in
                                    // Italian.
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it";
                                }
                            }
                        }
                    }

                    // IdStampa is the position of the row in SC1. It is the key that ties the rows
                    // of dt1, dt2 and dt3 for the same shooter together in the report.
                    for (int IdStampa = 0; IdStampa < SC1.Rows.Count; IdStampa++)
                    {
                        // This copy is what the rows store. The report groups its subreports by
                        // this value.
                        int tmpIdStampa = IdStampa;
                        string[] fields = SC1.Rows[IdStampa][2].ToString().Trim().Split('|');
                        sql = "SELECT " +
                                "    data, " +
                                "    giorno, " +
                                "    a.Anno, " +
                                "    a.Gara, " +
                                "    a.Orario, " +
                                "    a.CampoFisico, " +
                                "    batteria, " +
                                "    serie, " +
                                "    a.squadra, " +
                                "    c.Progressivo, " +
                                "    c.Reiscrizione, " +
                                "    cognome_nome, " +
                                "    c.Nazione, " +
                                "    c.BibNumber, " +
                                "    categoria, " +
                                "    qualifica " +
                                "FROM " +
                                "    gestgaredb.batterie a, " +
                                "    gestgaredb.batterie_posizione b, " +
                                "    gestgaredb.iscrizioni c " +
                                "WHERE " +
                                "    a.Anno = @p0 " +
                                "    AND a.Gara = @p1 " +
                                "    AND a.IdGara = c.IdGara " +
                                "    AND a.id = b.idbatteria "+
                                "    AND b.progressivo = c.Progressivo "+
                                "    AND b.reiscrizione = c.Reiscrizione "+
                                "    AND c.Progressivo = @p2 " +
                                "    AND c.Reiscrizione = @p3 " +
                                "    AND EXISTS ( " +
                                "        SELECT * " +
                                "        FROM gestgaredb.batterie_posizione d " +
                                "        WHERE d.IdBatteria = a.id " +
                                "          AND d.Progressivo = b.Progressivo " +
                                "          AND d.Reiscrizione = b.Reiscrizione " +
                                "    ) " +
                                "ORDER BY Serie ASC, Squadra ASC, Batteria ASC";

                        DataTable SC2 = queryParametri(sql, CONNECT, fields[0], fields[1], fields[2], fields[3]);
                        // A shooter with no battery position in this competition is skipped. That
                        // IdStampa then has no rows in any of the three tables, so the report
                        // prints nothing for it.
                        if (SC2.Rows.Count == 0)
                        {
                            continue;
                        }

                        // The bib is read from day 1 (giorno = 1) only, so a shooter with a
                        // different number on later days still prints the day-1 one.
                        sql = "SELECT b.Pettorale FROM gestgaredb.iscrizioni a, " +
                                "     gestgaredb.iscrizioni_giorni b WHERE a.Anno = @p0 AND a.Gara = @p1 AND a.id = b.idIscrizioni AND a.Progressivo = @p2 AND a.Reiscrizione = @p3 AND b.giorno = 1";
                        DataTable SC22 = queryParametri(sql, CONNECT, fields[0], fields[1], fields[2], fields[3]);
                        string PettoraleStampa = "";
                        if (SC22 != null && SC22.Rows.Count > 0 && SC22.Rows[0]["Pettorale"] != DBNull.Value)
                        {
                            PettoraleStampa = SC22.Rows[0]["Pettorale"].ToString().Trim();
                        }

                        sql = "SELECT " +
                                "    data, " +
                                "    giorno, " +
                                "    a.Anno, " +
                                "    a.Gara, " +
                                "    a.Orario, " +
                                "    a.CampoFisico, " +
                                "    batteria, " +
                                "    serie, " +
                                "    a.squadra, " +
                                "    c.Progressivo, " +
                                "    c.Reiscrizione, " +
                                "    cognome_nome, " +
                                "    c.Nazione, " +
                                "    c.BibNumber, " +
                                "    categoria, " +
                                "    qualifica " +
                                "FROM " +
                                "    gestgaredb.batterie a, " +
                                "    gestgaredb.batterie_posizione b, " +
                                "    gestgaredb.iscrizioni c " +
                                "WHERE " +
                                "    a.Anno = @p0 " +
                                "    AND a.Gara = @p1 " +
                                "    AND a.squadra = @p2 " +
                                "    AND a.serie = 1 " +
                                "    AND a.IdGara = c.IdGara " +
                                "    AND a.id = b.idbatteria " +
                                "    AND b.progressivo = c.Progressivo " +
                                "    AND b.reiscrizione = c.Reiscrizione " +
                                "    AND EXISTS ( " +
                                "        SELECT * " +
                                "        FROM gestgaredb.batterie_posizione d " +
                                "        WHERE d.IdBatteria = a.id " +
                                "          AND d.Progressivo = b.Progressivo " +
                                "          AND d.Reiscrizione = b.Reiscrizione " +
                                "    ) " +
                                "ORDER BY Serie ASC, Squadra ASC, Batteria ASC";
                        // The squad is taken from the shooter's first row, which sorts by Serie,
                        // so it is normally the series-1 squad. The query lists every member of
                        // that squad in series 1 only, so each teammate appears once.
                        DataTable SC2SQ = queryParametri(sql, CONNECT, fields[0], fields[1], SC2.Rows[0]["squadra"]?.ToString());

                        //Popolo dt2
                        DataRow dr22 = dt2.NewRow();
                        dr22["IdStampa"] = tmpIdStampa;
                        dr22["ProgressivoS"] = SC2.Rows[0]["Progressivo"].ToString();
                        dr22["ReiscrizioneS"] = SC2.Rows[0]["Reiscrizione"].ToString();
                        dr22["SquadS"] = SC2.Rows[0]["squadra"].ToString();
                        // The same rule decides the bib for the shooter heading and for each squad
                        // member, so both lists show the same kind of number.
                        if (BibNumber == true)
                        {
                            dr22["BibS"] = SC2.Rows[0]["BibNumber"].ToString();
                        }
                        else
                        {
                            dr22["BibS"] = PettoraleStampa;
                        }
                        dr22["NameS"] = SC2.Rows[0]["cognome_nome"].ToString();
                        // Category and qualification are joined as "categoria - qualifica". For
                        // example, "A" and "1" print as "A - 1".
                        dr22["CatS"] = SC2.Rows[0]["categoria"].ToString() + " - " + SC2.Rows[0]["qualifica"].ToString();
                        dr22["NOCS"] = SC2.Rows[0]["Nazione"].ToString();
                        dt2.Rows.Add(dr22);
                        //Popolo dt1
                        foreach (DataRow dr in SC2SQ.Rows)
                        {
                            // Runs one query per squad member. A squad of six shooters costs six
                            // extra round trips.
                            sql = "SELECT b.Pettorale FROM gestgaredb.iscrizioni a, " +
                                    "     gestgaredb.iscrizioni_giorni b WHERE a.Anno = @p0 AND a.Gara = @p1 AND a.id = b.idIscrizioni AND a.Progressivo = @p2 AND a.Reiscrizione = @p3 AND b.giorno = 1";
                            DataTable SC33 = queryParametri(sql, CONNECT, fields[0], fields[1], dr["Progressivo"].ToString(), dr["Reiscrizione"].ToString());
                            string PettoraleStampa1 = "";
                            if (SC33 != null && SC33.Rows.Count > 0 && SC33.Rows[0]["Pettorale"] != DBNull.Value)
                            {
                                PettoraleStampa1 = SC33.Rows[0]["Pettorale"].ToString().Trim();
                            }

                            DataRow dr2 = dt1.NewRow();
                            dr2["IdStampa"] = tmpIdStampa;
                            dr2["Progressivo"] = dr["Progressivo"].ToString();
                            dr2["Reiscrizione"] = dr["Reiscrizione"].ToString();
                            dr2["Squad"] = dr["squadra"].ToString();
                            if (BibNumber == true)
                            {
                                dr2["Bib"] = dr["BibNumber"].ToString();
                            }
                            else
                            {
                                dr2["Bib"] = PettoraleStampa1;
                            }
                            dr2["Name"] = dr["cognome_nome"].ToString();
                            dr2["Cat"] = dr["categoria"].ToString() + " - " + dr["qualifica"].ToString();
                            dr2["NOC"] = dr["Nazione"].ToString();
                            dt1.Rows.Add(dr2);
                        }
                        //Popolo dt3
                        sql = "SELECT " +
                                "    data, " +
                                "    giorno, " +
                                "    a.Anno, " +
                                "    a.Gara, " +
                                "    a.Orario, " +
                                "    a.CampoFisico, " +
                                "    batteria, " +
                                "    serie, " +
                                "    a.squadra, " +
                                "    c.Progressivo, " +
                                "    c.Reiscrizione, " +
                                "    cognome_nome, " +
                                "    c.Nazione, " +
                                "    c.BibNumber, " +
                                "    categoria, " +
                                "    qualifica " +
                                "FROM " +
                                "    gestgaredb.batterie a, " +
                                "    gestgaredb.batterie_posizione b, " +
                                "    gestgaredb.iscrizioni c " +
                                "WHERE " +
                                "    a.Anno = @p0 " +
                                "    AND a.Gara = @p1 " +
                                "    AND a.squadra = @p2 " +
                                "    AND a.IdGara = c.IdGara " +
                                "    AND a.id = b.idbatteria " +
                                "    AND b.progressivo = c.Progressivo " +
                                "    AND b.reiscrizione = c.Reiscrizione " +
                                "    AND c.Progressivo = @p3 " +
                                "    AND c.Reiscrizione = @p4 " +
                                "    AND EXISTS ( " +
                                "        SELECT * " +
                                "        FROM gestgaredb.batterie_posizione d " +
                                "        WHERE d.IdBatteria = a.id " +
                                "          AND d.Progressivo = b.Progressivo " +
                                "          AND d.Reiscrizione = b.Reiscrizione " +
                                "    ) " +
                                "ORDER BY Serie ASC, giorno ASC, Orario ASC";
                        // Only the shooter's own positions within that squad are read. They are
                        // ordered by series, then day, then time, and that is the order the
                        // timetable prints.
                        DataTable SC3 = queryParametri(sql, CONNECT, fields[0], fields[1], SC2.Rows[0]["squadra"]?.ToString(), fields[2], fields[3]);
                        // The timetable has no separate heading band. The title and the column
                        // captions go in as the first two data rows of each IdStampa, ahead of the
                        // real timetable rows, with empty Progressivo and Reiscrizione.
                        if (LinguaProgramma == "it")
                        {
                            DataRow dr3 = dt3.NewRow();
                            dr3["IdStampa"] = tmpIdStampa;
                            dr3["DayB"] = "";
                            dr3["RangeB"] = "Programma di tiro";
                            dr3["TimeB"] = "";
                            dt3.Rows.Add(dr3);
                            DataRow dr4 = dt3.NewRow();
                            dr4["IdStampa"] = tmpIdStampa;
                            dr4["DayB"] = "Giorno";
                            dr4["RangeB"] = "Campo";
                            dr4["TimeB"] = "Orario";
                            dt3.Rows.Add(dr4);
                        }
                        else
                        {
                            DataRow dr3 = dt3.NewRow();
                            dr3["IdStampa"] = tmpIdStampa;
                            dr3["DayB"] = "";
                            dr3["RangeB"] = "Shooting Timetable";
                            dr3["TimeB"] = "";
                            dt3.Rows.Add(dr3);
                            DataRow dr4 = dt3.NewRow();
                            dr4["IdStampa"] = tmpIdStampa;
                            dr4["DayB"] = "Day";
                            dr4["RangeB"] = "Range";
                            dr4["TimeB"] = "Time";
                            dt3.Rows.Add(dr4);
                        }
                        foreach (DataRow dr in SC3.Rows)
                        {
                            DataRow dr3 = dt3.NewRow();
                            dr3["IdStampa"] = tmpIdStampa;
                            dr3["ProgressivoB"] = dr["Progressivo"].ToString();
                            dr3["ReiscrizioneB"] = dr["Reiscrizione"].ToString();
                            dr3["DayB"] = dr["giorno"].ToString();
                            if (LinguaProgramma == "it")
                            {
                                // The range prefix follows the chosen language. For example,
                                // CampoFisico 3 prints as "CAMPO 3" in Italian and "RANGE 3" in
                                // English.
                                dr3["RangeB"] = "CAMPO " + dr["CampoFisico"].ToString();
                            }
                            else
                            {
                                dr3["RangeB"] = "RANGE " + dr["CampoFisico"].ToString();
                            }
                            dr3["TimeB"] = dr["Orario"].ToString();
                            dt3.Rows.Add(dr3);
                        }
                    }

                    var dataView1 = dt1.DefaultView;
                    // Each table is rebuilt grouped by IdStampa, so every shooter's rows are
                    // contiguous when the subreports read them. The heading rows were added before
                    // the data rows of the same IdStampa.
                    dataView1.Sort = "IdStampa ASC";
                    var sortedTable1 = dataView1.ToTable();
                    // Clear keeps the columns, and ImportRow copies each sorted row back with its
                    // values, so the table passed to the report keeps its schema.
                    dt1.Clear();
                    foreach (DataRow row in sortedTable1.Rows)
                        dt1.ImportRow(row);
                    //
                    var dataView2 = dt2.DefaultView;
                    dataView2.Sort = "IdStampa ASC";
                    var sortedTable2 = dataView2.ToTable();
                    dt2.Clear();
                    foreach (DataRow row in sortedTable2.Rows)
                        dt2.ImportRow(row);
                    //
                    var dataView3 = dt3.DefaultView;
                    dataView3.Sort = "IdStampa ASC";
                    var sortedTable3 = dataView3.ToTable();
                    dt3.Clear();
                    foreach (DataRow row in sortedTable3.Rows)
                        dt3.ImportRow(row);
                    //
                    Time_Table_Tiratore_RPT RPT = new Time_Table_Tiratore_RPT();
                    // The table names and the subreport indexes must match the report design.
                    // Subreport 0 is the competition heading, 1 the squad list and 2 the
                    // timetable. Swapping them binds data to the wrong section.
                    RPT.Database.Tables["DataTable2"].SetDataSource(dt2); //Dati Tiratore
                    RPT.Subreports[0].SetDataSource(dt5); //Dati Intestazione Competizione
                    RPT.Subreports[1].SetDataSource(dt1); //Dati Squadra da stampare
                    RPT.Subreports[2].SetDataSource(dt3); //Dati Timetable
                    // The Lingua parameter lets the report switch its fixed captions. It must be
                    // set after the data sources, and before the report is shown or printed.
                    RPT.SetParameterValue("Lingua", LinguaProgramma);

                    // Setting null first makes the viewer drop any report it was already showing
                    // before the new one is bound.
                    crptw.ReportSource = null;
                    crptw.ReportSource = RPT;
                    // *                 
                    // *   Come vuoi stamparlo?
                    // *
                    if (modostampa == "ANT")
                    {
                        // Lasciamolo così
                    }
                    else if (modostampa == "STM")
                    {
                        // Stampa Diretta
                        try
                        {
                            // Finds the Windows default printer by testing each installed name.
                            // With no default printer, First throws, and the message below is
                            // shown.
                            RPT.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            RPT.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4; // Formato A4
                            // Prints one copy, uncollated, of all pages. A start and end page of 0
                            // means the whole report.
                            RPT.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // Reached after success or after the error message, so the form never
                        // stays open in direct-print mode.
                        Close();
                    }
                    else if (modostampa == "PDFT")
                    {
                        // Esporta il Report su PDF
                        try
                        {
                            string cartellaDestinazione = @"C:\GestGare25\PDF";
                            sql = "SELECT TipoFunzione FROM gestgaredb.stampetestata WHERE id = @p0";
                            DataTable SCX = queryParametri(sql, CONNECT, id);
                            // The file name joins TipoFunzione with the first shooter's Anno,
                            // Gara, Progressivo and Reiscrizione. For example, "TT", 2025, 3, 12
                            // and 0 give "TT_2025_3_12_0.pdf". A report covering several shooters
                            // is named after the first one only, and an existing file with that
                            // name is overwritten.
                            string PDFFileName = SCX.Rows[0]["TipoFunzione"].ToString() + "_" + dt0.Rows[0]["Anno"].ToString() + "_" + dt0.Rows[0]["Gara"].ToString() + "_" + dt0.Rows[0]["Progressivo"].ToString() + "_" + dt0.Rows[0]["Reiscrizione"].ToString() + ".pdf";
                            // Crea il percorso completo
                            string percorsoCompleto = System.IO.Path.Combine(cartellaDestinazione, PDFFileName);

                            // The target folder is fixed. If it does not exist, the export throws
                            // and the error message is shown.
                            RPT.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, percorsoCompleto);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la Generazione del PDF: " + ex.Message);
                        }
                        Close();
                    }
                }
            }
            catch (Exception exs)
            {
                // The log gets the method name, the error and the last SQL text that was run. Anno
                // and gara fall back to "0" when no criteria row was read.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, exs.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        #endregion
        #region RIEPILOGO CATEGORIA QUALIFICA ORISTANO
        /// <summary>
        /// Builds the registrations summary by category and qualification. Each stamperiga row
        /// becomes one summary row, and the competition heading comes from the programme of the
        /// last row read. This method only previews or prints; it has no PDF branch.
        /// </summary>
        private void SituazioneIscrittiCatQuaOris()
        {
            string sql = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string IP = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string Utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSL = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER"); //Modalità Encrypted
            string StringaDiConnessione = ("server=" + IP + ";database=gestgaredb;" + "uid=" + Utente + ";port=" + Porta + ";" + "UseCompression=True;" + "Pwd=" + Password + ";" + ((SSL == "S" || SSL == "") ? "SslMode=Required;" : "") + "");
            try
            {
                using (MySqlConnection CONNECT = new MySqlConnection(StringaDiConnessione))
                {
                    CONNECT.Open();
                    //Recupero dalla tabella Stampe la lista dei Criteri di Stampa
                    sql = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                    var SC1 = queryParametri(sql, CONNECT, id);
                    // DataTable DATI RIEPILOGO
                    var dt1 = new DataTable();
                    dt1.Columns.Add("Anno");
                    dt1.Columns.Add("Gara");
                    dt1.Columns.Add("Qualifiche");
                    dt1.Columns.Add("Cat1");
                    dt1.Columns.Add("Cat2");
                    dt1.Columns.Add("Cat3");
                    dt1.Columns.Add("Cat4");
                    dt1.Columns.Add("Cat5");
                    dt1.Columns.Add("Cat6");
                    dt1.Columns.Add("Cat7");
                    dt1.Columns.Add("Cat8");
                    dt1.Columns.Add("Totale");

                    bool sceltaLinguaFatta = false;

                    for (int i = 0; i < SC1.Rows.Count; i++)
                    {
                        // Here column 2 holds "Anno|Gara|Qualifiche|Cat1|...". The values are
                        // copied into dt1 by position, so the order of the fields must match the
                        // order of the columns.
                        string[] fields = SC1.Rows[i][2].ToString().Trim().Split('|');
                        anno = fields[0];
                        gara = fields[1];
                        // The competition type is read for every row, but the dialog appears at
                        // most once, because a click sets sceltaLinguaFatta and English also stops
                        // the test on LinguaProgramma.
                        sql = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                        DataTable SC4 = queryParametri(sql, CONNECT, anno, gara);

                        if (LinguaProgramma == "it" && sceltaLinguaFatta == false)
                        {
                            // Se non ho trovato nulla imposto la Lingua "it"
                            if (SC4.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                // Se ho trovato ma il campo non è valorizzato imposto la Lingua "it"
                                if ((SC4.Rows[0]["Tipo_Competizione"] == null || SC4.Rows[0]["Tipo_Competizione"] == DBNull.Value))
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    // Se il campo è valorizzato con "I" chiedo la lingua, altrimenti imposto la Lingua "it"
                                    if (SC4.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Creo una finestra per chiedere la Lingua per il Report
                                        System.Windows.Forms.Form finestra = new System.Windows.Forms.Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;
                                        // Messaggio in grassetto
                                        System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
                                        lbl.Text = "La competizione è di tipo internazionale.\n\n" +
                                                 "In che lingua vuoi eseguire il report?";
                                        lbl.Font = new Font(lbl.Font, FontStyle.Bold); // ← testo in grassetto
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);
                                        // Due pulsanti in grassetto
                                        System.Windows.Forms.Button btnIt = new System.Windows.Forms.Button();
                                        btnIt.Text = "Italiano";
                                        btnIt.Font = new Font(btnIt.Font, FontStyle.Bold); // ← pulsante in grassetto
                                        btnIt.Left = 80;
                                        btnIt.Top = 90;
                                        btnIt.Width = 120;
                                        btnIt.Height = 30;
                                        finestra.Controls.Add(btnIt);

                                        System.Windows.Forms.Button btnEn = new System.Windows.Forms.Button();
                                        btnEn.Text = "Inglese";
                                        btnEn.Font = new Font(btnEn.Font, FontStyle.Bold); // ← pulsante in grassetto
                                        btnEn.Left = 230;
                                        btnEn.Top = 90;
                                        btnEn.Width = 120;
                                        btnEn.Height = 30;
                                        finestra.Controls.Add(btnEn);
                                        // eventi dei pulsanti
                                        btnIt.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btnEn.Click += (sender, e) =>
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

                        DataRow dr1 = dt1.NewRow();
                        // Intanto mi prendo tutti i valori che mi servono del campo
                        for (int j = 0; j < fields.Length-1; j++)
                        {
                            dr1[j] = fields[j];
                        }
                        // The remaining columns up to index 9 (Cat7) are set to empty strings.
                        // Index 10, Totale, is not written by either loop.
                        for (int j = fields.Length-1; j < 10; j++)
                        {
                            dr1[j] = "";
                        }
                        dt1.Rows.Add(dr1);
                    }

                    sql = "select * from programma where Anno = @p0 and Gara = @p1";
                    // The heading uses anno and gara from the last criteria row. When the rows
                    // belong to different competitions, only the last one's heading is printed.
                    DataTable SC5 = queryParametri(sql, CONNECT, anno, gara);
                    sql = "select Descrizione from tabspecialita where Codice = @p0";
                    DataTable SC6 = queryParametri(sql, CONNECT, SC5.Rows[0]["Specialita"].ToString().Trim());
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("DescrizioneGara");
                    dt2.Columns.Add("Specialita");
                    dt2.Columns.Add("NumeroPiattelli");
                    dt2.Columns.Add("Societa");
                    dt2.Columns.Add("Inizio");
                    dt2.Columns.Add("Fine");
                    dt2.Columns.Add("LogoI", typeof(string)); // <-- tipo stringa
                    DataRow dr2 = dt2.NewRow();
                    dr2["DescrizioneGara"] = SC5.Rows[0]["Denominazione1"];
                    dr2["Specialita"] = SC6.Rows[0]["Descrizione"];
                    dr2["NumeroPiattelli"] = SC5.Rows[0]["Piattelli_Ind"];
                    //
                    string dataInizio = SC5.Rows[0]["Data_Inizio"].ToString().Trim(); // es. "2025-09-12";
                    DateTime dt;
                    if (DateTime.TryParse(dataInizio, out dt))
                    {
                        dr2["Inizio"] = dt.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr2["Inizio"] = "";
                    }
                    //
                    string dataFine = SC5.Rows[0]["Data_Fine"].ToString().Trim(); // es. "2025-09-12";
                    if (DateTime.TryParse(dataFine, out dt))
                    {
                        dr2["Fine"] = dt.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr2["Fine"] = "";
                    }
                    //
                    dr2["Societa"] = SC5.Rows[0]["Nome_Societa"];
                    // Recupero la Path del Logo
                    string PathLogo = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (PathLogo == null || PathLogo.Trim() == "")
                    {
                        dr2["LogoI"] = "";
                    }
                    else
                    {
                        dr2["LogoI"] = PathLogo;
                    }
                    dt2.Rows.Add(dr2);
                    //
                    RiepilogoCatQuaOrisRPT RPT = new RiepilogoCatQuaOrisRPT();
                    // The report must be attached to the viewer before its data sources are set.
                    // It is then detached and attached again so that the viewer shows the bound
                    // data.
                    crptw.ReportSource = RPT; // [ Necessario PRIMA del SetDataSource ]
                    // 
                    RPT.Database.Tables["DataTable1"].SetDataSource(dt1);//Dati Riepilogo
                    RPT.Subreports[0].SetDataSource(dt2); //Dati Intestazione Competizione
                    // Must be set after SetDataSource. The value is the language chosen above, or
                    // "it" when no choice was made.
                    RPT.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = RPT;
                    // *                 
                    // *   Come vuoi stamparlo?
                    // *
                    if (modostampa == "ANT")
                    {
                        // Lasciamolo così
                    }
                    else if (modostampa == "STM")
                    {
                        // Stampa Diretta
                        try
                        {
                            // Same default-printer lookup as the timetable. With no default
                            // printer, the message box reports the exception.
                            RPT.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                            RPT.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4; // Formato A4
                            RPT.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        Close();
                    }
                }
            }
            catch (Exception exs)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, exs.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
                // Ends after logging and the error message. The form stays open, with whatever the
                // viewer was showing before.
                return;
            }
        }
        #endregion
    }
}
