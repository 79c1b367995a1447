using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CrystalDecisions.Shared;
using System.Reflection;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        void EventSummary()
        {
            string sqlSTR = "";
            //MySQL
            GestGareC_Stampe.Form1.IniFile miniFile = new Form1.IniFile("GestGareCMySQL.ini");
            string ipaddresssql = AES_Decrypt(miniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string uid = AES_Decrypt(miniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwdsql = AES_Decrypt(miniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(miniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string ssl = AES_Decrypt(miniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // An SSLMode of "S" or an empty value requires SSL. Any other value adds no SslMode
            // setting and leaves the connector default.
            string stringaconnessione = "server=" + ipaddresssql + ";database=gestgaredb;uid=" + uid + ";port=" + porta + ";UseCompression=True" + ";Pwd=" + pwdsql + ";" + ((ssl == "S" || ssl == "") ? "SslMode=Required;" : "");
            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(stringaconnessione))
                {
                    conn.Open();


                    sqlSTR = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";
                    DataTable dttstp = queryParametri(sqlSTR, conn, id);
                    DataTable dttstp1 = new DataTable();
                    dttstp1.Columns.Add("Anno");//0
                    dttstp1.Columns.Add("Gara");//1
                    dttstp1.Columns.Add("Gruppo");//2
                    dttstp1.Columns.Add("Posizione");//3
                    dttstp1.Columns.Add("Tiratore");//4
                    dttstp1.Columns.Add("BibNo");//5
                    dttstp1.Columns.Add("Categoria");//6
                    dttstp1.Columns.Add("Qualifica");//7
                    dttstp1.Columns.Add("Tessera");//8
                    dttstp1.Columns.Add("TotaleQualifica");//9
                    dttstp1.Columns.Add("TotaleFinale");
                    dttstp1.Columns.Add("NOC");
                    dttstp1.Columns.Add("Remarks");
                    dttstp1.Columns.Add("SerieFinale");

                    DataTable dttstp2 = new DataTable();
                    dttstp2.Columns.Add("Anno");//0
                    dttstp2.Columns.Add("Gara");//1
                    dttstp2.Columns.Add("Gruppo");//2
                    dttstp2.Columns.Add("Posizione");//3
                    dttstp2.Columns.Add("Tiratore");//4
                    dttstp2.Columns.Add("BibNo");//5
                    dttstp2.Columns.Add("Categoria");//6
                    dttstp2.Columns.Add("Qualifica");//7
                    dttstp2.Columns.Add("Tessera");//8
                    for (int i = 1; i < 9; i++)
                    {
                        dttstp2.Columns.Add("Serie" + i.ToString().Trim());//da 9 a 16
                    }
                    dttstp2.Columns.Add("Shoot-In");//17
                    dttstp2.Columns.Add("TotaleQualifica");//18
                    dttstp2.Columns.Add("SerieFinale");
                    dttstp2.Columns.Add("Shoot-Off");//20
                    dttstp2.Columns.Add("ISSF1");
                    dttstp2.Columns.Add("ISSF2");
                    dttstp2.Columns.Add("ISSF3");
                    dttstp2.Columns.Add("ISSF4");
                    dttstp2.Columns.Add("ISSF5");//25
                    dttstp2.Columns.Add("TotaleFinale");//26

                    DataTable dtt1 = new DataTable();
                    dtt1.Columns.Add("Tiratore");
                    dtt1.Columns.Add("Progressivo");
                    dtt1.Columns.Add("Reiscrizione");

                    DataTable dt2col = new DataTable();
                    dt2col.Columns.Add("Sede");
                    dt2col.Columns.Add("Disciplina");
                    dt2col.Columns.Add("Nome_Evento");
                    dt2col.Columns.Add("Gruppo");
                    dt2col.Columns.Add("Match");
                    dt2col.Columns.Add("Data");
                    dt2col.Columns.Add("Ora_Inizio");
                    dt2col.Columns.Add("Titolo");
                    dt2col.Columns.Add("REVISED");

                    DataTable dt3col = new DataTable();
                    dt3col.Columns.Add("Note");

                    DataTable dt4col = new DataTable();
                    dt4col.Columns.Add("Nome_File");

                    string gruppo = "";
                    DataTable dttt = new DataTable();
                    //dttstp2 lo riempi leggendo i dati della stampa
                    for (int i = 0; i < dttstp.Rows.Count; i++)
                    {

                        // Each print row holds one shooter as a pipe-separated record in column 2.
                        // The leading fields are read by position from the start (year, match,
                        // group, position, shooter, then 5 and 6), and the trailing fields by
                        // offset from the end, so records of different lengths still line up.
                        string[] x = dttstp.Rows[i][2].ToString().Trim().Split('|');
                        DataRow rr1 = dtt1.NewRow();
                        rr1["Tiratore"] = x[4];
                        // Progressivo and Reiscrizione sit 4th and 3rd from the end. Together with
                        // year and match they key the shooter's row in iscrizioni for the nation
                        // and status lookups below.
                        rr1["Progressivo"] = x[x.Length - 4];
                        rr1["Reiscrizione"] = x[x.Length - 3];
                        dtt1.Rows.Add(rr1);
                        // These are assigned to the class fields on every row, so after the loop
                        // they hold the last row's values. The group, programme, version and
                        // file-name queries below use them, and so does the error log.
                        anno = x[0];
                        gara = x[1];
                        if (i == 0)
                        {
                            // The programme is read only once, on the first row, because year and
                            // match are the same for every row of one print. The same table later
                            // supplies Specialita for the event name.
                            sqlSTR = "select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = @p0 and Gara = @p1";
                            dttt = queryParametri(sqlSTR, conn, anno, gara);
                        }

                        DataRow rr = dttstp2.NewRow();
                        string s = "primo for " + i.ToString();
                        for (int j = 0; j < 5; j++)
                        {
                            rr[j] = x[j];
                        }
                        rr[1] = gara;
                        rr[5] = x[x.Length - 9];
                        rr[6] = x[5];
                        rr[7] = x[6];
                        rr[8] = x[x.Length - 6];

                        s = "fine primo for";



                        // SerieMax is Piattelli_Ind / PiattelliSerie, cast to an integer by MySQL.
                        // It sets how many series fields follow the six leading ones. Those fields
                        // start at x[7] and fill Serie1 onward from column 9.
                        int serieMax = Convert.ToInt32(dttt.Rows[0]["SerieMax"].ToString().Trim());

                        int y = 9;
                        for (int j = 0; j < serieMax; j++)
                        {
                            rr[y] = x[7 + j];
                            y++;
                        }
                        // These fixed offsets from the end fill Shoot-Off, ISSF1..ISSF5 and
                        // TotaleFinale. In a 30-field record they are x[20], x[15]..x[19] and
                        // x[13].
                        rr[20] = x[x.Length - 10];
                        rr[21] = x[x.Length - 15];
                        rr[22] = x[x.Length - 14];
                        rr[23] = x[x.Length - 13];
                        rr[24] = x[x.Length - 12];
                        rr[25] = x[x.Length - 11];
                        rr[26] = x[x.Length - 17];
                        // The remaining unskipped fields after the series go into columns 17, 18
                        // and 19 (Shoot-In, TotaleQualifica, SerieFinale). Columns 20–26 are
                        // jumped over because they were set by offset above. Example: with 30
                        // fields and SerieMax 5, j runs 12..27 and skips 15–22 and 25. So x[12],
                        // x[13] and x[14] land in columns 17–19. Then k jumps to 27, which equals
                        // the column count, and the loop breaks.
                        int k = 17;
                        for (int j = 7 + serieMax; j < x.Length - 2; j++)
                        {
                            // The excluded indexes are the end-relative fields already placed in
                            // fixed columns, plus one more at length−5. This keeps any of them
                            // from being copied a second time.
                            if (j != 5 && j != 6 && j != 7 && j != (x.Length - 8) && j != (x.Length - 5) && j != (x.Length - 9) && j != (x.Length - 14) && j != (x.Length - 13) && j != (x.Length - 12) && j != (x.Length - 11) && j != (x.Length - 10) && j != (x.Length - 15))
                            {
                                while (k >= 20 && k <= 26)
                                {
                                    k++;
                                }
                                if (k >= rr.Table.Columns.Count)
                                {
                                    break;
                                }
                                rr[k] = x[j];
                                k++;

                            }
                        }
                        gruppo = x[2];

                        dttstp2.Rows.Add(rr);
                    }



                    // dtt1 was filled in the same loop and in the same order as dttstp2, so index
                    // i pairs each result row with its own Progressivo and Reiscrizione.
                    for (int i = 0; i < dttstp2.Rows.Count; i++)
                    {
                        DataRow rr = dttstp2.Rows[i];
                        DataRow rr1 = dtt1.Rows[i];
                        DataRow rr2 = dttstp1.NewRow();
                        rr2["Anno"] = rr["Anno"];
                        rr2["Gara"] = rr["Gara"];
                        rr2["Gruppo"] = rr["Gruppo"];
                        rr2["Posizione"] = rr["Posizione"];
                        rr2["Tiratore"] = rr["Tiratore"];
                        rr2["BibNo"] = rr["BibNo"];
                        // A non-empty ISSF5 value is shown in the remarks as the QS-off score.
                        string issf5Value2 = rr["ISSF5"]?.ToString().Trim() ?? "";
                        if (!string.IsNullOrEmpty(issf5Value2))
                        {
                            rr2["Remarks"] = "QS-off: " + issf5Value2;
                        } else
                        {
                            rr2["Remarks"] = "";
                        }

                        // Query per nazione
                        string anno = rr["Anno"].ToString().Trim();
                        string gara = rr["Gara"].ToString().Trim();
                        string progressivo = rr1["Progressivo"].ToString().Trim();
                        string reiscrizione = rr1["Reiscrizione"].ToString().Trim();
                        sqlSTR = "SELECT Nazione FROM gestgaredb.iscrizioni WHERE anno = @p0 AND gara = @p1 AND Progressivo = @p2 AND Reiscrizione = @p3";
                        DataTable dtNazione = queryParametri(sqlSTR, conn, anno, gara, progressivo, reiscrizione);
                        // A shooter with no matching entry in iscrizioni gets an empty nation
                        // rather than an error.
                        if (dtNazione.Rows.Count > 0)
                        {
                            rr2["NOC"] = dtNazione.Rows[0]["Nazione"].ToString();
                        }
                        else
                        {
                            rr2["NOC"] = "";
                        }

                        // Rows keep the Progressivo order of the print. The first eight are marked
                        // as finalists, and everyone after them as qualification only.
                        if (i < 8)
                        {
                            rr2["Qualifica"] = "1";
                        }
                        else
                        {
                            rr2["Qualifica"] = "2";
                        }
                        if (i < 8)
                        {
                            rr2["Tessera"] = "Final";
                        }
                        else
                        {
                            rr2["Tessera"] = "Qualification";
                        }
                        // Medals follow row order alone: rows 0, 1 and 2 get gold, silver and
                        // bronze.
                        switch (i)
                        {
                            case 0:
                                rr2["Categoria"] = "Gold";
                                break;
                            case 1:
                                rr2["Categoria"] = "Silver";
                                break;
                            case 2:
                                rr2["Categoria"] = "Bronze";
                                break;
                            default:
                                rr2["Categoria"] = "";
                                break;
                        }
                        rr2["TotaleQualifica"] = rr["TotaleQualifica"];
                        rr2["TotaleFinale"] = rr["TotaleFinale"];
                        
                        // SerieFinale = dalla query + Shoot-In
                        string shootIn = rr["Shoot-In"]?.ToString().Trim() ?? "";
                        string serieDescAbbreviata = "";
                        sqlSTR = "SELECT gestgaredb.Tabstatus.DesBreve FROM gestgaredb.iscrizioni LEFT JOIN gestgaredb.Tabstatus ON gestgaredb.Tabstatus.Codice = gestgaredb.iscrizioni.Status WHERE gestgaredb.iscrizioni.anno = @p0 AND gestgaredb.iscrizioni.gara = @p1 AND gestgaredb.iscrizioni.Progressivo = @p2 AND gestgaredb.iscrizioni.Reiscrizione = @p3";
                        DataTable dtSerie = queryParametri(sqlSTR, conn, anno, gara, progressivo, reiscrizione);
                        // The LEFT JOIN yields a null DesBreve when the status code has no entry
                        // in Tabstatus. That case is treated the same as no status.
                        if (dtSerie.Rows.Count > 0 && dtSerie.Rows[0]["DesBreve"] != DBNull.Value)
                        {
                            serieDescAbbreviata = dtSerie.Rows[0]["DesBreve"].ToString().Trim();
                        }
                        // The status abbreviation and the Shoot-In score are combined when both
                        // are present, for example "DNS, QS-off: 24". Otherwise whichever one
                        // exists is used, or an empty string.
                        if (!string.IsNullOrEmpty(serieDescAbbreviata) && !string.IsNullOrEmpty(shootIn))
                        {
                            rr2["SerieFinale"] = serieDescAbbreviata + ", QS-off: " + shootIn;
                        }
                        else if (!string.IsNullOrEmpty(serieDescAbbreviata))
                        {
                            rr2["SerieFinale"] = serieDescAbbreviata;
                        }
                        else if (!string.IsNullOrEmpty(shootIn))
                        {
                            rr2["SerieFinale"] = "QS-off: " + shootIn;
                        }
                        else
                        {
                            rr2["SerieFinale"] = "";
                        }

                        dttstp1.Rows.Add(rr2);
                    }


                    // Prepara il report
                    GestGareC_Stampe.Event_Summary_ORIS_MED_RPT MR = new Event_Summary_ORIS_MED_RPT();

                    // Imposta la sorgente dati nel viewer PRIMA
                    crptw.ReportSource = MR;
                    
                    // Poi imposta i dati sul report nel viewer
                    ((Event_Summary_ORIS_MED_RPT)crptw.ReportSource).Database.Tables["DataTable1"].SetDataSource(dttstp1);
                    // The group description for the header comes from the group of the last row
                    // read.
                    sqlSTR = "select * from gruppi where Anno = @p0 and Gara = @p1 and Gruppo = @p2";
                    DataTable vGruppi = queryParametri(sqlSTR, conn, anno, gara, gruppo);
                    string testata1 = " ";
                    if (vGruppi.Rows.Count > 0)
                    {

                        testata1 = vGruppi.Rows[0]["Descrizione"].ToString().Trim();
                    }
                    sqlSTR = "select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable vProgramma = queryParametri(sqlSTR, conn, anno, gara);
                    sqlSTR = "select Descrizione from tabspecialita where Codice = @p0";
                    DataTable vSpecialita = queryParametri(sqlSTR, conn, dttt.Rows[0]["Specialita"].ToString().Trim());
                    sqlSTR = "select * from impostazioni";
                    DataTable vImpostazioni = query(sqlSTR, conn);
                    
                    // default a 0 (nessuna versione)
                    int version = 0;
                    
                    // converti IDversion in integer in modo sicuro
                    if (!int.TryParse(IDversion, out version))
                    {
                        // This exception is caught by the outer handler. There it is logged with
                        // the last SQL text, and the report is not produced.
                        throw new Exception("IDversion non è un valore numerico valido: " + IDversion);
                    }
                    
                    // Only the highest versione for this print ID is used. It supplies the
                    // revision note and the minor number in the file label.
                    sqlSTR = "SELECT * FROM gestgaredb.versioningstampe WHERE Anno = @p0 AND Gara = @p1 AND ID = @p2 ORDER BY versione DESC LIMIT 1";
                    DataTable versionInfo = queryParametri(sqlSTR, conn, anno, gara, version);
                    string textVersion = "";
                    int versionNumber = 0;
                    if (versionInfo.Rows.Count > 0)
                    {
                        if (versionInfo.Rows[0]["Note"] != DBNull.Value)
                        {
                            textVersion = versionInfo.Rows[0]["Note"].ToString().Trim();
                        }
                        if (versionInfo.Rows[0]["versione"] != DBNull.Value)
                        {
                            int vTmpVersion;
                            if (int.TryParse(versionInfo.Rows[0]["versione"].ToString().Trim(), out vTmpVersion))
                            {
                                versionNumber = vTmpVersion;
                            }
                        }
                    }
                    string vGruppoDescr = "";
                    sqlSTR = "SELECT Descrizione FROM gestgaredb.gruppi WHERE Anno = @p0 AND Gara = @p1 AND Gruppo = @p2";
                    DataTable dtGruppo = queryParametri(sqlSTR, conn, anno, gara, gruppo);
                    if (dtGruppo.Rows.Count > 0 && dtGruppo.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        vGruppoDescr = dtGruppo.Rows[0]["Descrizione"].ToString().Trim();
                    }
                    string vSpecialitaDescr = "";
                    if (vSpecialita.Rows.Count > 0 && vSpecialita.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        vSpecialitaDescr = vSpecialita.Rows[0]["Descrizione"].ToString().Trim();
                        // The Italian speciality names are mapped to the English ones. The
                        // discipline code below compares against these English names.
                        if (vSpecialitaDescr.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                        {
                            vSpecialitaDescr = "Trap";
                        } else if (vSpecialitaDescr.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                        {
                            vSpecialitaDescr = "Skeet";
                        }
                    }
                    // Popola dt2col - Intestazione del report
                    DataRow row2 = dt2col.NewRow();
                    row2["Sede"] = "Torricella Municipal Sport Facility";
                    row2["Disciplina"] = "Shooting - Shotgun";
                    row2["Nome_Evento"] = vSpecialitaDescr + " " + vGruppoDescr;
                    row2["Gruppo"] = "Final";
                    row2["Match"] = "";
                    // The event date comes from the first programme row. Without one, the
                    // conversion throws and the outer handler logs it.
                    DateTime vDataEvento = Convert.ToDateTime(vProgramma.Rows[0]["Data_Inizio"]);
                    // The en-US culture keeps day and month names in English whatever the machine
                    // locale, for example "SAT 14 SEP" style, upper-cased.
                    row2["Data"] = vDataEvento.ToString("ddd dd MMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    sqlSTR = "SELECT orario FROM gestgaredb.batterie WHERE Anno = @p0 AND Gara = @p1 AND Batteria = 1  AND Data = @p2";
                    // The date is passed as yyyy-MM-dd so it compares as a date string regardless
                    // of locale. The start time is taken from batteria 1 on that day.
                    DataTable dtOra = queryParametri(sqlSTR, conn, anno, gara, vDataEvento.ToString("yyyy-MM-dd"));
                    if (dtOra.Rows.Count > 0)
                    {
                        row2["Ora_Inizio"] = "Start time " + dtOra.Rows[0]["Orario"].ToString();
                    }
                    else
                    {
                        row2["Ora_Inizio"] = "Start time ";
                    }
                    row2["Titolo"] = "Event Summary";
                    DateTime vAdesso = DateTime.Now;
                    string vGiorno = vAdesso.ToString("ddd", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    string vMese = vAdesso.ToString("MMM", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    // The revision stamp has the form "DDD dd MMM yyyy HH:mm" in upper-case
                    // English, taken from the local clock when the report is built.
                    string vDataRevisione = vGiorno + " " + vAdesso.ToString("dd") + " " + vMese + " " + vAdesso.ToString("yyyy") + " " + vAdesso.ToString("HH:mm");
                    row2["REVISED"] = "REVISED" + System.Environment.NewLine + vDataRevisione;
                    dt2col.Rows.Add(row2);
                    
                    // Prepara il codice evento
                    string sesso = "-";
                    // Any group other than MEN or WOMEN, such as a mixed group, leaves the sex
                    // code as "-".
                    if (vGruppoDescr.Equals("MEN", StringComparison.OrdinalIgnoreCase))
                    {
                        sesso = "M";
                    } else if (vGruppoDescr.Equals("WOMEN", StringComparison.OrdinalIgnoreCase))
                    {
                        sesso = "W";
                    }
                    
                    // Every discipline code is 18 characters, so the file name keeps fixed field
                    // widths.
                    string discipline = "";
                    if (vSpecialitaDescr.Equals("Skeet", StringComparison.OrdinalIgnoreCase))
                    {
                        if (sesso == "W")
                        {
                            discipline = "SK125W------------";
                        } else
                        {
                            discipline = "SK125-------------";
                        }
                    }
                    else if (vSpecialitaDescr.Equals("Trap", StringComparison.OrdinalIgnoreCase))
                    {
                        if (sesso == "W")
                        {
                            discipline = "TR125W------------";
                        } else
                        {
                            discipline = "TR125-------------";
                        }
                    } else if (vSpecialitaDescr.Equals("Mixed Team", StringComparison.OrdinalIgnoreCase))
                    {
                        discipline = "TEMTR-------------";
                    } else
                    {
                        discipline = "------------------";
                    }
                    
                    // Gruppo was set to "Final" just above, so this always yields "FNL-".
                    string gruppoData = row2["Gruppo"]?.ToString().Trim() ?? "";
                    string round = "";
                    if (gruppoData.Equals("Qualification", StringComparison.OrdinalIgnoreCase))
                    {
                        round = "QUAL";
                    } else if (gruppoData.Equals("Final", StringComparison.OrdinalIgnoreCase))
                    {
                        round = "FNL-";
                    } else
                    {
                        round = "----";
                    }
                    
                    string class_code = "--------";
                    string venue = "C74";
                    // Example for men's trap: "SHOM" + "TR125-------------" + "FNL-" + "--------"
                    // + "_C74.pdf" gives "SHOMTR125-------------FNL---------_C74.pdf".
                    string fileName = "SHO" + sesso + discipline + round + class_code + "_" + venue + ".pdf";
                    
                    ((Event_Summary_ORIS_MED_RPT)crptw.ReportSource).Subreports[0].SetDataSource(dt2col);
                    
                    // Popola dt3col con il testo di revisione/notes e versione
                    DataRow row3 = dt3col.NewRow();
                    // The note is built even when no version exists, and then ends with an empty
                    // text.
                    row3["Note"] = "Revised start list - " + textVersion;
                    dt3col.Rows.Add(row3);
                    ((Event_Summary_ORIS_MED_RPT)crptw.ReportSource).Subreports[1].SetDataSource(dt3col);
                    
                    // Popola dt4col con nome file e estensione di versione
                    DataRow row4 = dt4col.NewRow();
                    row4["Nome_File"] = fileName + " 1." + versionNumber;
                    dt4col.Rows.Add(row4);
                    ((Event_Summary_ORIS_MED_RPT)crptw.ReportSource).Subreports[2].SetDataSource(dt4col);
                    
                    // Aggiorna il viewer con i dati associati
                    crptw.ReportSource = null;
                    crptw.ReportSource = MR;
                    // ANT only previews in the viewer and leaves the form open. STM, EXC and PDF
                    // act on the report and then close the form.
                    if (modostampa == "ANT")
                    {
                        //do nothing
                    }
                    else if (modostampa == "STM")
                    {
                        // Stampa diretta automatica sulla stampante predefinita
                        try
                        {
                            // First throws when no installed printer is the default. That is
                            // caught just below and shown as a print error.
                            MR.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            MR.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            MR.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception exp)
                        {
                            MessageBox.Show("Errore durante la stampa: " + exp.Message);
                        }
                        // The form closes whether printing succeeded or not.
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        // Esporta in Excel
                        string vnomeStampa = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        // The method name makes the Excel file name
                        // "EventSummary_<year>_<match>.xls". The PDF uses the standard file name
                        // built above instead.
                        string nomeFile = vnomeStampa + "_" + anno + "_" + gara + ".xls";
                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            saveFileDialog.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            saveFileDialog.FileName = nomeFile;
                            // Cancelling the dialog skips the export, but the form still closes.
                            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    MR.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.Excel, saveFileDialog.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception exp)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + exp.Message);
                                }
                            }
                        }
                        this.Close();
                    }
                    else if (modostampa == "PDF")
                    {
                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                            saveFileDialog.DefaultExt = "pdf";
                            saveFileDialog.AddExtension = true;
                            saveFileDialog.FileName = fileName;
                            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    MR.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, saveFileDialog.FileName);
                                    MessageBox.Show("Report esportato correttamente in PDF!");
                                }
                                catch (Exception exp)
                                {
                                    MessageBox.Show("Errore durante l'esportazione in PDF: " + exp.Message);
                                }
                            }
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                // The last SQL text is logged with the message. An empty year or match is written
                // as "0".
                scrivilog(MethodBase.GetCurrentMethod().Name, exp.Message + " " + sqlSTR, (anno == "") ? "0" : anno, (gara == "") ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
            
        }

        // Esegue una query con i valori passati come parametri @p0, @p1, ...
#if DOPPIONE // stesso metodo compilato in Form1.TimeTable.cs
        DataTable queryParametri(string sql, MySql.Data.MySqlClient.MySqlConnection conn, params object[] valori)
        {
            DataTable dt = new DataTable();
            using (MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(sql, conn))
            {
                for (int i = 0; i < valori.Length; i++)
                {
                    // Parameters are named by position, so the n-th value binds to @pn in the SQL.
                    // A null value is sent as DBNull.
                    cmd.Parameters.AddWithValue("@p" + i.ToString(), valori[i] ?? DBNull.Value);
                }
                using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
            }
            return dt;
        }
#endif
    }
}
