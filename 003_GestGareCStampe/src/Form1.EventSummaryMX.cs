using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static GestGareC_Stampe.Form1;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        private void EventSummaryMX()
        {
            string query_mx = "";

            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string MyConString;
            string IP = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string Utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSL = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslStap = "";
            if (SSL == "S" || SSL == "")
            {
                sslStap = "SslMode=Required;";
            }

            MyConString = "server=" + IP + ";database=gestgaredb;uid=" + Utente + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" + sslStap;

            try
            {
                using (MySqlConnection con = new MySqlConnection(MyConString))
                {
                    con.Open();

                    query_mx = "select * from gestgaredb.stamperiga where id = " + id + " order by Progressivo";

                    DataTable dt_mx = query(query_mx, con);

                    DataTable dtSource_MX_ORIS_RPT = new DataTable();
                    dtSource_MX_ORIS_RPT.Columns.Add("Anno");
                    dtSource_MX_ORIS_RPT.Columns.Add("Gara");
                    dtSource_MX_ORIS_RPT.Columns.Add("NOC");
                    dtSource_MX_ORIS_RPT.Columns.Add("Posizione");
                    dtSource_MX_ORIS_RPT.Columns.Add("Tiratore");
                    dtSource_MX_ORIS_RPT.Columns.Add("BibNo");
                    dtSource_MX_ORIS_RPT.Columns.Add("ISSF1");
                    dtSource_MX_ORIS_RPT.Columns.Add("Categoria");
                    dtSource_MX_ORIS_RPT.Columns.Add("Qualifica");
                    dtSource_MX_ORIS_RPT.Columns.Add("Tessera");
                    dtSource_MX_ORIS_RPT.Columns.Add("TotaleQualifica");
                    dtSource_MX_ORIS_RPT.Columns.Add("TotaleFinale");
                    dtSource_MX_ORIS_RPT.Columns.Add("SerieFinale");
                    dtSource_MX_ORIS_RPT.Columns.Add("Remarks");

                    DataTable dtEvento = new DataTable();
                    dtEvento.Columns.Add("Anno");
                    dtEvento.Columns.Add("Gara");
                    dtEvento.Columns.Add("Squadra");
                    dtEvento.Columns.Add("Posizione", typeof(int));
                    dtEvento.Columns.Add("Tiratore");
                    dtEvento.Columns.Add("Pettorale");
                    dtEvento.Columns.Add("Cat.Qua");
                    dtEvento.Columns.Add("TotaleQualifica", typeof(int));
                    dtEvento.Columns.Add("TotaleFinale");
                    dtEvento.Columns.Add("Shoot-In");
                    dtEvento.Columns.Add("Shoot-Off");

                    DataTable dtEventSummaryHeader = new DataTable();
                    dtEventSummaryHeader.Columns.Add("Sede");
                    dtEventSummaryHeader.Columns.Add("Disciplina");
                    dtEventSummaryHeader.Columns.Add("Nome_Evento");
                    dtEventSummaryHeader.Columns.Add("Gruppo");
                    dtEventSummaryHeader.Columns.Add("Match");
                    dtEventSummaryHeader.Columns.Add("Data");
                    dtEventSummaryHeader.Columns.Add("Ora_Inizio");
                    dtEventSummaryHeader.Columns.Add("Titolo");
                    dtEventSummaryHeader.Columns.Add("REVISED");

                    DataTable dtRemark = new DataTable();
                    dtRemark.Columns.Add("Note");

                    DataTable dtFile = new DataTable();
                    dtFile.Columns.Add("Nome_File");

                    string CodiceGruppo = "";

                    for (int i = 0; i < dt_mx.Rows.Count; i++)
                    {
                        string[] result = dt_mx.Rows[i][2].ToString().Trim().Split('|');

                        anno = result[0];

                        gara = result[1];

                        DataRow drrow_sq = dtEvento.NewRow();
                        drrow_sq["Squadra"] = result[3];
                        drrow_sq["Posizione"] = result[4];
                        drrow_sq["Tiratore"] = result[5];
                        drrow_sq["Pettorale"] = result[6];
                        drrow_sq["Cat.Qua"] = result[7];
                        drrow_sq["TotaleQualifica"] = result[result.Length - 8];
                        drrow_sq["Shoot-In"] = result[result.Length - 7];
                        drrow_sq["TotaleFinale"] = result[result.Length - 3];
                        drrow_sq["Shoot-Off"] = result[result.Length - 2];

                        dtEvento.Rows.Add(drrow_sq);
                    }

                    int liv = 0;

                    foreach (DataRow dr in dtEvento.Rows)
                    {
                        DataRow row = dtSource_MX_ORIS_RPT.NewRow();

                        row["Anno"] = dr["Anno"];
                        row["Gara"] = dr["Gara"];
                        row["NOC"] = dr["Squadra"];
                        row["Posizione"] = dr["Posizione"];
                        row["Tiratore"] = dr["Tiratore"];

                        string tiratore = dr["Tiratore"]?.ToString().Trim() ?? "";
                        if (!string.IsNullOrEmpty(tiratore))
                        {
                            query_mx = "SELECT * FROM gestgaredb.iscrizioni " +
                                "WHERE Anno = @anno AND Gara = @gara" +
                                " AND Cognome_Nome = @nome";

                            DataTable dt_iscrizioni = queryParametri(query_mx, con,
                                new MySqlParameter("@anno", anno),
                                new MySqlParameter("@gara", gara),
                                new MySqlParameter("@nome", tiratore));

                            if (dt_iscrizioni.Rows.Count > 0)
                            {
                                row["ISSF1"] = dt_iscrizioni.Rows[0]["Sesso"]?.ToString().Trim() ?? "";
                            }
                            else
                            {
                                row["ISSF1"] = "";
                            }
                        }
                        else
                        {
                            row["ISSF1"] = "";
                        }


                        row["BibNo"] = dr["Pettorale"];

                        string squadra1 = dr["Squadra"]?.ToString().Trim() ?? "";

                        int totaleShootIn = dtEvento.AsEnumerable()
                            .Where(x => x["Squadra"]?.ToString().Trim() == squadra1)
                            .Sum(x => int.TryParse(x["Shoot-In"]?.ToString().Trim(), out int val) ? val : 0);

                        int totaleShootOff = dtEvento.AsEnumerable()
                            .Where(x => x["Squadra"]?.ToString().Trim() == squadra1)
                            .Sum(x => int.TryParse(x["Shoot-Off"]?.ToString().Trim(), out int val) ? val : 0);

                        // Remarks: mostra solo se > 0, altrimenti stringa vuota
                        if (totaleShootOff > 0)
                            row["Remarks"] = "QS-off: " + totaleShootOff.ToString();
                        else
                            row["Remarks"] = "";



                        if (totaleShootIn > 0)
                            row["SerieFinale"] = "QS-in: " + totaleShootIn.ToString();
                        else
                            row["SerieFinale"] = "";


                        string squadra = dr["Squadra"].ToString();
                        int sommaQualifica = dtEvento.AsEnumerable()
                            .Where(x => x["Squadra"].ToString() == squadra)
                            .Sum(x => x["TotaleQualifica"] != DBNull.Value ? Convert.ToInt32(x["TotaleQualifica"]) : 0);

                        int sommaFinale = dtEvento.AsEnumerable()
                            .Where(x => x["Squadra"].ToString() == squadra)
                            .Sum(x => int.TryParse(x["TotaleFinale"]?.ToString().Trim(), out int val) ? val : 0);

                        row["TotaleQualifica"] = sommaQualifica;
                        row["TotaleFinale"] = sommaFinale;

                        if (liv < 4)
                            row["Qualifica"] = "1";
                        else if (liv < 8)
                            row["Qualifica"] = "2";
                        else
                            row["Qualifica"] = "3";

                        if (liv < 4)
                        {
                            row["Tessera"] = "Gold Medal Match";
                            row["TotaleFinale"] = sommaFinale;

                        }
                        else if (liv < 8) 
                        {
                            row["Tessera"] = "Bronze Medal Match";
                            row["TotaleFinale"] = sommaFinale;

                        }
                        else
                        {
                            row["Tessera"] = "Qualification";
                            row["TotaleFinale"] = "";

                        }

                        switch (liv)
                        {
                            case 0:
                                row["Categoria"] = "Gold";
                                break;

                            case 2:
                                row["Categoria"] = "Silver";
                                break;

                            case 4:
                                row["Categoria"] = "Bronze";
                                break;

                            default:
                                row["Categoria"] = "";
                                break;
                        }


                        dtSource_MX_ORIS_RPT.Rows.Add(row);
                        liv++;

                    }

                    Event_Summary_MX_ORIS_MED_RPT cryRpt = new Event_Summary_MX_ORIS_MED_RPT();

                    crptw.ReportSource = cryRpt;
                    cryRpt.Database.Tables["DataTable1"].SetDataSource(dtSource_MX_ORIS_RPT);

                    query_mx = "select * from programma where Anno = @anno and Gara = @gara";

                    DataTable dt_programma = queryParametri(query_mx, con,
                        new MySqlParameter("@anno", anno),
                        new MySqlParameter("@gara", gara));

                                        query_mx = "select Descrizione from tabspecialita where Codice = @codice";

                    DataTable dt_tabspecialita = queryParametri(query_mx, con,
                        new MySqlParameter("@codice", dt_programma.Rows[0]["Specialita"].ToString().Trim()));


                    query_mx = "select * from impostazioni";

                    DataTable dt_impostazioni = query(query_mx, con);




                    // Parsing Dati Testata maggiore

                    int IDversioneMx = 0;
                    if (!int.TryParse(IDversion, out IDversioneMx))
                    {
                        throw new Exception("IDversion non è un valore numerico valido: " + IDversion);
                    }

                    query_mx = "SELECT * FROM gestgaredb.versioningstampe " +
                        "WHERE Anno = @anno" +
                        " AND Gara = @gara" +
                        " AND ID = @id" +
                        " ORDER BY versione DESC LIMIT 1";

                    DataTable dt_version = queryParametri(query_mx, con,
                        new MySqlParameter("@anno", anno),
                        new MySqlParameter("@gara", gara),
                        new MySqlParameter("@id", IDversioneMx));

                    string RevisedStartList01 = "";
                    int versionenumber = 0;

                    // Verifica se ci sono risultati e se la colonna Note non è DBNull
                    if (dt_version.Rows.Count > 0)
                    {
                        if (dt_version.Rows[0]["Note"] != DBNull.Value)
                        {
                            // Usa ToString().Trim() per sicurezza
                            RevisedStartList01 = dt_version.Rows[0]["Note"].ToString().Trim();
                        }
                        // Leggo il numerod ella versione da associare al pdf
                        if (dt_version.Rows[0]["versione"] != DBNull.Value)
                        {
                            int result;
                            if (int.TryParse(dt_version.Rows[0]["versione"].ToString().Trim(), out result))
                            {
                                versionenumber = result;
                            }
                        }
                    }

                    // Parsing Dati per Testata Sinistra

                    string specialita = "";
                    if (dt_tabspecialita.Rows.Count > 0 && dt_tabspecialita.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        specialita = dt_tabspecialita.Rows[0]["Descrizione"].ToString().Trim();
                        if (specialita.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                            specialita = "Trap";
                        else if (specialita.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                            specialita = "Skeet";
                    }


                    DataRow drTestata = dtEventSummaryHeader.NewRow();

                    drTestata["Sede"] = "Torricella Municipal Sport Facility";
                    drTestata["Disciplina"] = "Shooting - Shotgun";
                    drTestata["Nome_Evento"] = specialita + " Mixed Team";
                    drTestata["Gruppo"] = "Final";
                    drTestata["Match"] = "";

                    string dataInizio = dt_programma.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(dataInizio, out DateTime dataParsed))
                    {
                        drTestata["Data"] = dataParsed.ToString("ddd dd MMM yyyy", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    }
                    else
                    {
                        drTestata["Data"] = "";
                    }

                    DateTime dataConvertita = Convert.ToDateTime(dt_programma.Rows[0]["Data_Inizio"]);

                    query_mx = "SELECT orario FROM gestgaredb.batterie WHERE Anno = @anno" +
                    " AND Gara = @gara" +
                    " AND Batteria = 1 " +
                    " AND Data = @data";

                    DataTable dt_batterie = queryParametri(query_mx, con,
                        new MySqlParameter("@anno", anno),
                        new MySqlParameter("@gara", gara),
                        new MySqlParameter("@data", dataConvertita.ToString("yyyy-MM-dd")));

                    drTestata["Ora_Inizio"] = "Start time " + dt_batterie.Rows[0]["Orario"]?.ToString();
                    drTestata["Titolo"] = "Event Summary";

                    DateTime now = DateTime.Now;
                    string giorno = now.ToString("ddd", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    string mese = now.ToString("MMM", CultureInfo.GetCultureInfo("en-US")).ToUpper();

                    string data_revised = giorno + " " + now.ToString("dd") + " " + mese + " " + now.ToString("yyyy") + " " + now.ToString("HH:mm");
                    drTestata["REVISED"] = "REVISED" + Environment.NewLine + data_revised;
                    dtEventSummaryHeader.Rows.Add(drTestata);

                    cryRpt.Subreports[0].SetDataSource(dtEventSummaryHeader);

                    // Dati Mancanti da configurazione 

                    string SimboloSpecialita = "-";
                    string CodiceSpecialita = "TEMTR-------------";
                    string Round = "";
                    
                    if (dtEventSummaryHeader.Rows.Count > 0 &&
                        dtEventSummaryHeader.Rows[0]["Gruppo"] != DBNull.Value)
                    {
                        CodiceGruppo = dtEventSummaryHeader.Rows[0]["Gruppo"].ToString().Trim();
                    }

                    if (CodiceGruppo.Equals("Qualification", StringComparison.OrdinalIgnoreCase))
                        Round = "QUAL";
                    else if (CodiceGruppo.Equals("Final", StringComparison.OrdinalIgnoreCase))
                        Round = "FNL-";
                    else
                        Round = "----";


                    string Legend = "--------";
                    string DataHHMM = "C74";

                    string str = "SHO" + SimboloSpecialita + CodiceSpecialita + Round + Legend + "_" + DataHHMM + ".pdf";

                    DataRow RowRemark = dtRemark.NewRow();
                    RowRemark["Note"] = "Revised start list - " + RevisedStartList01;
                    dtRemark.Rows.Add(RowRemark);

                    cryRpt.Subreports[1].SetDataSource(dtRemark);

                    DataRow row_file = dtFile.NewRow();

                    row_file["Nome_File"] = str + " 1." + versionenumber.ToString();

                    dtFile.Rows.Add(row_file);

                    cryRpt.Subreports[2].SetDataSource(dtFile);

                    crptw.ReportSource = null;
                    crptw.ReportSource = cryRpt;

                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            cryRpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            cryRpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            cryRpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        string nomeFunzione = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        string nomeFile = nomeFunzione + "_" + anno + "_" + gara + ".xls";

                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            saveFileDialog.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            saveFileDialog.FileName = nomeFile;

                            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    cryRpt.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.Excel, saveFileDialog.FileName);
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
                    else if (modostampa == "PDF")
                    {
                        // forza la estensione alla stringa str
                        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                        {
                            saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                            saveFileDialog.DefaultExt = "pdf";
                            saveFileDialog.AddExtension = true;
                            saveFileDialog.FileName = str;

                            if (saveFileDialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    cryRpt.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, saveFileDialog.FileName);
                                    MessageBox.Show("Report esportato correttamente in PDF!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione in PDF: " + ex.Message);
                                }
                            }
                        }

                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + query_mx, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");

            }
        }


#if DOPPIONE // stesso metodo compilato in Form1.FinalResultsMX8MED.cs
        private static DataTable queryParametri(string sql, MySqlConnection con, params MySqlParameter[] parametri)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                cmd.Parameters.AddRange(parametri);
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
        }
#endif

        private void PettoraleOrizzontaleMED()
        {
            string query_mx = "";

            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string MyConString;
            string IP = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string Utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSL = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string sslStap = "";
            if (SSL == "S" || SSL == "")
            {
                sslStap = "SslMode=Required;";
            }


            MyConString = "server=" + IP + ";database=gestgaredb;uid=" + Utente + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" + sslStap;

            try
            {
                using (MySqlConnection con = new MySqlConnection(MyConString))
                {
                    con.Open();

                    query_mx = "select * from gestgaredb.stamperiga where id = " + id + " order by Progressivo";

                    DataTable dt_mx = query(query_mx, con);

                    DataTable dtSource_MX_ORIS_RPT = new DataTable();
                    dtSource_MX_ORIS_RPT.Columns.Add("Anno");
                    dtSource_MX_ORIS_RPT.Columns.Add("Gara");
                    dtSource_MX_ORIS_RPT.Columns.Add("Nome");
                    dtSource_MX_ORIS_RPT.Columns.Add("Pettorale", typeof(int));
                    dtSource_MX_ORIS_RPT.Columns.Add("Descrizione");
                    dtSource_MX_ORIS_RPT.Columns.Add("ID", typeof(int));

                    for (int i = 0; i < dt_mx.Rows.Count; i++)
                    {
                        string[] result = dt_mx.Rows[i][2].ToString().Trim().Split('|');

                        // Imposta anno e gara globali
                        anno = result[0];
                        gara = result[1];

                        DataRow dtrow = dtSource_MX_ORIS_RPT.NewRow();

                        // Popola valori nella stessa sequenza in cui sono stati aggiunti i campi
                        for (int k = 0; k < result.Length - 1; k++)
                        {
                            if (k == 3)
                            {
                                dtrow[k] = Convert.ToInt32(result[k]);
                            }
                            else
                            {
                                dtrow[k] = result[k];
                            }
                        }

                        dtSource_MX_ORIS_RPT.Rows.Add(dtrow);
                    }

                    query_mx = "select * from programma where Anno = @anno and Gara = @gara";

                    DataTable dt_programma = queryParametri(query_mx, con,
                        new MySqlParameter("@anno", anno),
                        new MySqlParameter("@gara", gara));

                    query_mx = "select Descrizione from tabspecialita where Codice = @codice";

                    DataTable dt_tabspecialita = queryParametri(query_mx, con,
                        new MySqlParameter("@codice", dt_programma.Rows[0]["Specialita"].ToString().Trim()));


                    PettoraleOrizzontale_MED_RPT cryRpt = new PettoraleOrizzontale_MED_RPT();

                    crptw.ReportSource = cryRpt;

                    // Qui va cercato sesso per mettere quella del primo pettorale
                    int maleCount = 0;
                    int femaleCount = 0;
                    for (int i = 0; i < dtSource_MX_ORIS_RPT.Rows.Count; i++)
                    {
                        string nomeTiratore = dtSource_MX_ORIS_RPT.Rows[i]["Nome"].ToString().Trim();
                        query_mx = "SELECT Sesso FROM gestgaredb.iscrizioni WHERE Anno = @anno" +
                                   " AND Gara = @gara" +
                                   " AND Cognome_Nome = @nome";
                        DataTable dt_sesso = queryParametri(query_mx, con,
                            new MySqlParameter("@anno", anno),
                            new MySqlParameter("@gara", gara),
                            new MySqlParameter("@nome", nomeTiratore));
                        if (dt_sesso.Rows.Count > 0 && dt_sesso.Rows[0]["Sesso"] != DBNull.Value)
                        {
                            string sesso = dt_sesso.Rows[0]["Sesso"].ToString().Trim().ToUpper();
                            if (sesso == "M")
                                maleCount++;
                            else if (sesso == "F")
                                femaleCount++;
                        }
                    }

                    string generePattern = "";
                    string specialita = "";

                    if (maleCount > 0 && femaleCount == 0)
                        generePattern = "Men";
                    else if (femaleCount > 0 && maleCount == 0)
                        generePattern = "Woman";
                    else
                        generePattern = "";



                    if (dt_tabspecialita.Rows.Count > 0 && dt_tabspecialita.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        specialita = dt_tabspecialita.Rows[0]["Descrizione"].ToString().Trim();
                        if (specialita.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                            specialita = "Trap";
                        else if (specialita.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                            specialita = "Skeet";
                    }

                    String finale = "";

                    if (dtSource_MX_ORIS_RPT.Rows.Count <= 8)
                    {
                        finale = "Final";
                    }
                    else
                    {
                        finale = "";
                    }

                    string descrizioneCampo = finale + " " + specialita + " " + generePattern;

                    for (int i = 0; i < dtSource_MX_ORIS_RPT.Rows.Count; i++)
                    {
                        dtSource_MX_ORIS_RPT.Rows[i]["Descrizione"] = descrizioneCampo.Trim();
                    }


                    cryRpt.Database.Tables["DataTable1"].SetDataSource(dtSource_MX_ORIS_RPT);

                    crptw.ReportSource = null;
                    crptw.ReportSource = cryRpt;

                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            cryRpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            cryRpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            cryRpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + query_mx, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");

            }
        }

        private void PettoraleOrizzontaleBIBMED()
        {
            string query_mx = "";

            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string MyConString;
            string IP = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string Utente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSL = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string sslStap = "";
            if (SSL == "S" || SSL == "")
            {
                sslStap = "SslMode=Required;";
            }


            MyConString = "server=" + IP + ";database=gestgaredb;uid=" + Utente + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" + sslStap;

            try
            {
                using (MySqlConnection con = new MySqlConnection(MyConString))
                {
                    con.Open();

                    query_mx = "select * from gestgaredb.stamperiga where id = " + id + " order by Progressivo";

                    DataTable dt_mx = query(query_mx, con);

                    DataTable dtSource_MX_ORIS_RPT = new DataTable();
                    dtSource_MX_ORIS_RPT.Columns.Add("Anno");
                    dtSource_MX_ORIS_RPT.Columns.Add("Gara");
                    dtSource_MX_ORIS_RPT.Columns.Add("Nome");
                    dtSource_MX_ORIS_RPT.Columns.Add("Bib");
                    dtSource_MX_ORIS_RPT.Columns.Add("Descrizione");
                    dtSource_MX_ORIS_RPT.Columns.Add("ID",typeof(int));

                    for (int i = 0; i < dt_mx.Rows.Count; i++)
                    {
                        string[] result = dt_mx.Rows[i][2].ToString().Trim().Split('|');

                        // Imposta anno e gara globali
                        anno = result[0];
                        gara = result[1];

                        DataRow dtrow = dtSource_MX_ORIS_RPT.NewRow();

                        // Popola valori nella stessa sequenza in cui sono stati aggiunti i campi
                        for (int k = 0; k < result.Length - 1; k++)
                        {
                            dtrow[k] = result[k];
                        }

                        dtSource_MX_ORIS_RPT.Rows.Add(dtrow);
                    }

                    query_mx = "select * from programma where Anno = @anno and Gara = @gara";

                    DataTable dt_programma = queryParametri(query_mx, con,
                        new MySqlParameter("@anno", anno),
                        new MySqlParameter("@gara", gara));

                    query_mx = "select Descrizione from tabspecialita where Codice = @codice";

                    DataTable dt_tabspecialita = queryParametri(query_mx, con,
                        new MySqlParameter("@codice", dt_programma.Rows[0]["Specialita"].ToString().Trim()));


                    PettoraleOrizzontale_BIB_MED cryRpt = new PettoraleOrizzontale_BIB_MED();

                    crptw.ReportSource = cryRpt;

                    string specialita = "";
                    if (dt_tabspecialita.Rows.Count > 0 && dt_tabspecialita.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        specialita = dt_tabspecialita.Rows[0]["Descrizione"].ToString().Trim();
                        if (specialita.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                            specialita = "Trap";
                        else if (specialita.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                            specialita = "Skeet";
                    }

                    String finale = "";

                    if (dtSource_MX_ORIS_RPT.Rows.Count <= 8)
                    {
                        finale = "Final";
                    }
                    else
                    {
                        finale = "";
                    }

                    string descrizioneCampo = finale + " " + specialita + " " + "Mixed Team";

                    for (int i = 0; i < dtSource_MX_ORIS_RPT.Rows.Count; i++)
                    {
                        dtSource_MX_ORIS_RPT.Rows[i]["Descrizione"] = descrizioneCampo.Trim();
                    }


                    cryRpt.Database.Tables["DataTable1"].SetDataSource(dtSource_MX_ORIS_RPT);

                    crptw.ReportSource = null;
                    crptw.ReportSource = cryRpt;

                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            cryRpt.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            cryRpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            cryRpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + query_mx, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");

            }
        }


    }
}
