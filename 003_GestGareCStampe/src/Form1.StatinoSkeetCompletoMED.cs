using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        private void StatinoSkeetCompletoMED()
        {
            string sql = "";
            string chiave = "AES_KEY_PLACEHOLDER";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            // Every connection setting is stored AES-encrypted in the ini file's Generale section
            // and is decrypted with the same key.
            string ipaddressir = AES_Decrypt(ini.Read("IP", "Generale"), chiave);

            string userir = AES_Decrypt(ini.Read("Utente", "Generale"), chiave);
            string passwordir = AES_Decrypt(ini.Read("Password", "Generale"), chiave);
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), chiave);
            string sslmode = AES_Decrypt(ini.Read("SSLMode", "Generale"), chiave);

            // SSL is required when SSLMode is "S" or empty. Any other value adds no SslMode, so
            // the connector's default applies.
            string connectionString = "server=" + ipaddressir + ";database=gestgaredb;uid=" + userir + ";port=" + porta + ";UseCompression=True;Pwd=" + passwordir + ";" + (sslmode == "S" || sslmode == "" ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    sql = @"select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                    DataTable dataTable = queryParametri(sql, con, id);
                    DataTable dt = new DataTable();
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

                    DataTable Subreport = new DataTable();
                    Subreport.Columns.Add("Sede");
                    Subreport.Columns.Add("Disciplina");
                    Subreport.Columns.Add("Nome_Evento");
                    Subreport.Columns.Add("Gruppo");
                    Subreport.Columns.Add("Match");

                    string serieCorrente = "";

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        // Each stamperiga row carries its print fields as one pipe-separated
                        // string, in the same order as the columns of dt. At least two fields are
                        // needed, because anno and gara are read from pp[0] and pp[1]. With fewer,
                        // an exception goes to the outer catch and is logged.
                        string[] pp = dataTable.Rows[i][2].ToString().Trim().Split('|');
                        // anno and gara are overwritten on every row. After the loop they hold the
                        // last row's values, and those values drive the programma, specialita,
                        // schemipedane and iscrizioni lookups and the error log. All rows are
                        // therefore taken to belong to the same year and competition.
                        anno = pp[0];
                        gara = pp[1];
                        DataRow Row = dt.NewRow();
                        // Only the first pp.Length - 3 fields are copied, by position. For
                        // example, 42 fields fill columns 0 to 38 (Anno through ID). The last
                        // three fields are handled separately below.
                        for (int a = 0; a < pp.Length - 3; a++)
                        {
                            Row[a] = pp[a];
                        }
                        // Field pp.Length - 2 goes into column pp.Length - 1. With 42 fields,
                        // pp[40] lands in column 41. The column count of dt must stay in step with
                        // the string layout, or this index goes out of range.
                        Row[pp.Length - 1] = pp[pp.Length - 2];

                        string squadra = Row["Squadra"].ToString().Trim();
                        string serie = Row["Serie"].ToString().Trim();
                        serieCorrente = serie;
                        string descrizione = "";
                        // A row with no matching batteria gets an empty Descrizione rather than a
                        // missing value. Only the first match is used.
                        sql = "SELECT Descrizione FROM gestgaredb.batterie WHERE Anno = @p0 AND Gara = @p1 AND Squadra = @p2 AND Serie = @p3";
                        DataTable dtDesc = queryParametri(sql, con, anno, gara, squadra, serie);
                        if (dtDesc.Rows.Count > 0)
                        {
                            descrizione = dtDesc.Rows[0]["Descrizione"].ToString().Trim();
                        }
                        Row["Descrizione"] = descrizione;

                        dt.Rows.Add(Row);
                    }

                    // ============ RECUPERA L'ORARIO DELLA SERIE CORRENTE ============
                    if (dt.Rows.Count > 0)
                    {
                        // Per ogni riga di stampa prendi anno, gara, serie e squadra
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // These locals belong to this loop only. The anno and gara used after
                            // the loop are the ones set in the row-building loop above.
                            string anno = dt.Rows[i]["Anno"].ToString().Trim();
                            string gara = dt.Rows[i]["Gara"].ToString().Trim();
                            string serieCorrente1 = dt.Rows[i]["Serie"].ToString().Trim();
                            string squadra = dt.Rows[i]["Squadra"].ToString().Trim();
                            // Query per recuperare l'orario
                            string sqlOrario = @"
                                              SELECT Orario 
                                              FROM gestgaredb.batterie 
                                              WHERE Anno = @p0 AND Gara = @p1 AND Serie = @p2 AND Squadra = @p3 
                                              LIMIT 1";

                            DataTable dtOrario = queryParametri(sqlOrario, con, anno, gara, serieCorrente1, squadra);
                            if (dtOrario.Rows.Count > 0)
                            {
                                // OraSerie stays unset when no batteria matches the year,
                                // competition, series and team.
                                dt.Rows[i]["OraSerie"] = dtOrario.Rows[0]["Orario"].ToString().Trim();
                            }
                        }
                    }
                    // ============ FINE RECUPERO ORARIO ============

                    sql = @"select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable dataTable20 = queryParametri(sql, con, anno, gara);
                    sql = @"select Descrizione from tabspecialita where Codice = @p0";
                    // Rows[0] throws when there is no programma row for this year and competition.
                    // The outer catch logs it together with the last SQL text.
                    DataTable dataTable30 = queryParametri(sql, con, dataTable20.Rows[0]["Specialita"].ToString().Trim());
                    sql = @"select * from impostazioni";
                    DataTable dataTable60 = query(sql, con);
                    sql = @"SELECT * FROM gestgaredb.schemipedane where anno = @p0 and Gara = @p1";
                    DataTable dataTable80 = queryParametri(sql, con, anno, gara);

                    // ============ Determina il sesso dagli iscritti alla gara ============
                    string sesso = "";
                    // SUM over zero matching rows returns NULL, not 0. The DBNull checks below
                    // keep the counts at 0 in that case.
                    sql = @"SELECT SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'M' THEN 1 ELSE 0 END) AS NumM, SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'F' THEN 1 ELSE 0 END) AS NumF FROM gestgaredb.iscrizioni WHERE Anno = @p0 AND Gara = @p1";
                    DataTable dtSesso = queryParametri(sql, con, anno, gara);
                    int numM = 0;
                    int numF = 0;
                    if (dtSesso.Rows.Count > 0)
                    {
                        if (!(dtSesso.Rows[0]["NumM"] is DBNull))
                            numM = Convert.ToInt32(dtSesso.Rows[0]["NumM"]);
                        if (!(dtSesso.Rows[0]["NumF"] is DBNull))
                            numF = Convert.ToInt32(dtSesso.Rows[0]["NumF"]);
                    }
                    // A label is chosen only when every entrant with a recognised sex is of a
                    // single sex. Mixed entries, or no entries, give an empty string.
                    if (numM > 0 && numF == 0)
                        sesso = "Men";
                    else if (numF > 0 && numM == 0)
                        sesso = "Woman";
                    else
                        sesso = "";
                    // ============ FINE SESSO ============

                    string gareTask = "";
                    // Specialities other than these two keep their database description as the
                    // event name. A missing description leaves the event name empty.
                    if (dataTable30.Rows.Count > 0 && !(dataTable30.Rows[0]["Descrizione"] is DBNull))
                    {
                        gareTask = dataTable30.Rows[0]["Descrizione"].ToString().Trim();
                        if (gareTask.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                            gareTask = "Trap";
                        else if (gareTask.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                            gareTask = "Skeet";
                    }

                    DataRow Row3 = Subreport.NewRow();
                    Row3["Sede"] = "Torricella Municipal Sport Facility";
                    Row3["Disciplina"] = "Shooting";
                    Row3["Nome_Evento"] = gareTask;
                    Row3["Gruppo"] = "";
                    Row3["Match"] = "";

                    Subreport.Rows.Add(Row3);

                    StatinoSkeet1_MED_RPT rpt = new StatinoSkeet1_MED_RPT();
                    // The table name must match the dataset table defined in the report. Column
                    // names in dt must match its fields.
                    rpt.Database.Tables["DataTable1"].SetDataSource(dt);
                    // The subreport gets a single row with the venue, discipline and event name.
                    rpt.Subreports[0].SetDataSource(Subreport);

                    // MakeaBreak "0" prints targets in plain order 1 to 25. "1" takes the order
                    // from the competition's SchemaMab. Any other value sets none of P1 to P25 or
                    // OraSerie.
                    if (dataTable20.Rows[0]["MakeaBreak"].ToString().Trim() == "0")
                    {
                        rpt.SetParameterValue("P1", "1");
                        rpt.SetParameterValue("P2", "2");
                        rpt.SetParameterValue("P3", "3");
                        rpt.SetParameterValue("P4", "4");
                        rpt.SetParameterValue("P5", "5");
                        rpt.SetParameterValue("P6", "6");
                        rpt.SetParameterValue("P7", "7");
                        rpt.SetParameterValue("P8", "8");
                        rpt.SetParameterValue("P9", "9");
                        rpt.SetParameterValue("P10", "10");
                        rpt.SetParameterValue("P11", "11");
                        rpt.SetParameterValue("P12", "12");
                        rpt.SetParameterValue("P13", "13");
                        rpt.SetParameterValue("P14", "14");
                        rpt.SetParameterValue("P15", "15");
                        rpt.SetParameterValue("P16", "16");
                        rpt.SetParameterValue("P17", "17");
                        rpt.SetParameterValue("P18", "18");
                        rpt.SetParameterValue("P19", "19");
                        rpt.SetParameterValue("P20", "20");
                        rpt.SetParameterValue("P21", "21");
                        rpt.SetParameterValue("P22", "22");
                        rpt.SetParameterValue("P23", "23");
                        rpt.SetParameterValue("P24", "24");
                        rpt.SetParameterValue("P25", "25");
                    }
                    else if (dataTable20.Rows[0]["MakeaBreak"].ToString().Trim() == "1")
                    {
                        // With no schemipedane row, no target parameters are set in this branch.
                        if (dataTable80.Rows.Count > 0)
                        {
                            // SchemaMab is a dash-separated list, for example "3-1-2" giving P1=3,
                            // P2=1, P3=2. Positions past the end of the list are left unset.
                            // Elements beyond the 25th are ignored.
                            string schemaMab = dataTable80.Rows[0]["SchemaMab"].ToString();
                            string[] pp = schemaMab.Split('-');
                            if (pp.Length > 0)
                                rpt.SetParameterValue("P1", pp[0]);
                            if (pp.Length > 1)
                                rpt.SetParameterValue("P2", pp[1]);
                            if (pp.Length > 2)
                                rpt.SetParameterValue("P3", pp[2]);
                            if (pp.Length > 3)
                                rpt.SetParameterValue("P4", pp[3]);
                            if (pp.Length > 4)
                                rpt.SetParameterValue("P5", pp[4]);
                            if (pp.Length > 5)
                                rpt.SetParameterValue("P6", pp[5]);
                            if (pp.Length > 6)
                                rpt.SetParameterValue("P7", pp[6]);
                            if (pp.Length > 7)
                                rpt.SetParameterValue("P8", pp[7]);
                            if (pp.Length > 8)
                                rpt.SetParameterValue("P9", pp[8]);
                            if (pp.Length > 9)
                                rpt.SetParameterValue("P10", pp[9]);
                            if (pp.Length > 10)
                                rpt.SetParameterValue("P11", pp[10]);
                            if (pp.Length > 11)
                                rpt.SetParameterValue("P12", pp[11]);
                            if (pp.Length > 12)
                                rpt.SetParameterValue("P13", pp[12]);
                            if (pp.Length > 13)
                                rpt.SetParameterValue("P14", pp[13]);
                            if (pp.Length > 14)
                                rpt.SetParameterValue("P15", pp[14]);
                            if (pp.Length > 15)
                                rpt.SetParameterValue("P16", pp[15]);
                            if (pp.Length > 16)
                                rpt.SetParameterValue("P17", pp[16]);
                            if (pp.Length > 17)
                                rpt.SetParameterValue("P18", pp[17]);
                            if (pp.Length > 18)
                                rpt.SetParameterValue("P19", pp[18]);
                            if (pp.Length > 19)
                                rpt.SetParameterValue("P20", pp[19]);
                            if (pp.Length > 20)
                                rpt.SetParameterValue("P21", pp[20]);
                            if (pp.Length > 21)
                                rpt.SetParameterValue("P22", pp[21]);
                            if (pp.Length > 22)
                                rpt.SetParameterValue("P23", pp[22]);
                            if (pp.Length > 23)
                                rpt.SetParameterValue("P24", pp[23]);
                            if (pp.Length > 24)
                                rpt.SetParameterValue("P25", pp[24]);

                            // ============ FILTRO ORARIO: Recupera orario della serie corrente ============
                            string oraSerie = "";
                            if (!string.IsNullOrEmpty(serieCorrente))
                            {
                                sql = "SELECT Orario FROM gestgaredb.batterie WHERE Anno = @p0" +
                                      " AND Gara = @p1 AND Serie = @p2 LIMIT 1";
                                DataTable dtOrarioSerie = queryParametri(sql, con, anno, gara, serieCorrente);
                                if (dtOrarioSerie.Rows.Count > 0)
                                {
                                    oraSerie = dtOrarioSerie.Rows[0]["Orario"].ToString().Trim();
                                }
                            }
                            // The OraSerie report parameter is set only in this branch. It is
                            // empty when no series time was found.
                            rpt.SetParameterValue("OraSerie", oraSerie);
                            // ============ FINE FILTRO ORARIO ============
                        }
                    }

                    crptw.ReportSource = null;
                    crptw.ReportSource = rpt;

                    // "ANT" is preview mode. The report stays in the viewer and the form remains
                    // open.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Get the default printer name
                            string printerName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Set the printer and paper size
                            rpt.PrintOptions.PrinterName = printerName;
                            // The report is forced onto A4 whatever the printer's own default
                            // paper is.
                            rpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // Prints one copy, uncollated. Page 0 to 0 means all pages.
                            rpt.PrintToPrinter(1, false, 0, 0); // Send to printer
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        Close(); // Close the form after printing
                    }
                }
            }
            catch (Exception ex)
            {
                // Empty anno or gara are logged as "0", so the log always receives a value. The
                // SQL text shows which query was running when the failure happened.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

#if DOPPIONE // stesso metodo compilato in Form1.TimeTable.cs
        private DataTable queryParametri(string sql, MySqlConnection con, params object[] valori)
        {
            DataTable risultato = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                for (int i = 0; i < valori.Length; i++)
                {
                    // Null values become DBNull, so the command gets SQL NULL instead of a missing
                    // parameter. AddWithValue takes the parameter type from the runtime type of
                    // the value.
                    cmd.Parameters.AddWithValue("@p" + i, valori[i] ?? DBNull.Value);
                }
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    // The connection must already be open. The adapter leaves it open, so it can
                    // be reused for the next query.
                    da.Fill(risultato);
                }
            }
            return risultato;
        }
#endif
    }
}
