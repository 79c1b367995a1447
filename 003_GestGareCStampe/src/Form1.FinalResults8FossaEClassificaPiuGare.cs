using CrystalDecisions.CrystalReports;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using GestGareC_Stampe;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        private void FinalResults8Fossa()
        {
            String cmd = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string iip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string uutente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string ppassword = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string pporta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string opzionessl = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SSL is required when the setting is "S" or empty; any other value omits SslMode and
            // leaves the connector's default.
            string strcon = String.Concat("server=", iip, ";database=gestgaredb;uid=", uutente, ";port=", pporta, ";UseCompression=True;Pwd=", ppassword, ";" + (opzionessl == "S" || opzionessl == "" ? "SslMode=Required;" : ""));
            try
            {
                using (MySqlConnection conn = new MySqlConnection(strcon))
                {
                    conn.Open();
                    cmd = "select * from gestgaredb.stampetestata where id = @id";
                    DataTable dt1 = queryParametrizzata(cmd, conn, new MySqlParameter("@id", id));
                    // Throws if no stampetestata row has this id; the outer catch logs it and
                    // shows the generic error.
                    string descrizione = dt1.Rows[0]["Descrizione"].ToString();
                    // Descrizione is expected as year-event-group separated by '-'; missing parts
                    // become empty strings, which then match no batterie rows.
                    string[] parti = descrizione.Split('-');

                    string anno_2 = (parti.Length > 0) ? parti[0].Trim() : "";
                    string gara_2 = (parti.Length > 1) ? parti[1].Trim() : "";
                    string gruppo = (parti.Length > 2) ? parti[2].Trim() : "";
                    cmd = @"
                             SELECT 
                                   gestgaredb.iscrizioni.Cognome_Nome,
                                   gestgaredb.iscrizioni.Tessera,
                                   gestgaredb.iscrizioni.Categoria,
                                   gestgaredb.iscrizioni.Qualifica,
                                   gestgaredb.iscrizioni.Nazione,
                                   gestgaredb.batterie.Serie,
                                   gestgaredb.batterie_posizione.*
                               FROM 
                                   gestgaredb.batterie_posizione
                               JOIN 
                                    gestgaredb.iscrizioni 
                                 ON gestgaredb.batterie_posizione.Progressivo = gestgaredb.iscrizioni.Progressivo 
                                AND gestgaredb.batterie_posizione.Reiscrizione = gestgaredb.iscrizioni.Reiscrizione
                               JOIN 
                                    gestgaredb.batterie 
                                 ON gestgaredb.batterie_posizione.IDBatteria = gestgaredb.batterie.ID
                              WHERE 
                                    gestgaredb.batterie.Serie IN ('J', 'K', 'L', 'M', 'I','B')
                                AND gestgaredb.batterie.Anno = @anno
                                AND gestgaredb.batterie.Gara = @gara
                                AND gestgaredb.iscrizioni.IdGara = gestgaredb.batterie.IDGara
                           ORDER BY 
                                    gestgaredb.iscrizioni.Cognome_Nome";

                    DataTable dt = queryParametrizzata(cmd, conn, new MySqlParameter("@anno", anno_2), new MySqlParameter("@gara", gara_2));
                    // Prima creo il dataset che viene passato alla stampa e gli aggiungo prima tutte le colonne che mi servono 
                    DataTable dataset1= new DataTable();
                    dataset1.Columns.Add("Anno");
                    dataset1.Columns.Add("Gara");
                    dataset1.Columns.Add("Gruppo");
                    dataset1.Columns.Add("Rank");
                    dataset1.Columns.Add("Bib No");
                    dataset1.Columns.Add("Name");
                    dataset1.Columns.Add("Nat");
                    for (int i = 1; i < 11; i++)
                    {
                        dataset1.Columns.Add("PrimaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 6; i++)
                    {
                        dataset1.Columns.Add("SecondaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 6; i++)
                    {
                        dataset1.Columns.Add("TerzaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 6; i++)
                    {
                        dataset1.Columns.Add("QuartaFase" + i.ToString().Trim());
                    }
                    for (int i = 1; i < 6; i++)
                    {
                        dataset1.Columns.Add("QuintaFase" + i.ToString().Trim());
                    }
                    dataset1.Columns.Add("Total", typeof(int));
                    dataset1.Columns.Add("Shoot-Off");
                    dataset1.Columns.Add("TotaleFittizzio", typeof(int));

                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("Rank");
                    dt2.Columns.Add("Bib No");
                    dt2.Columns.Add("Tiratore");
                    dt2.Columns.Add("Naz");
                    dt2.Columns.Add("SerieI");
                    dt2.Columns.Add("BuoniI");
                    dt2.Columns.Add("SerieJ");
                    dt2.Columns.Add("BuoniJ");
                    dt2.Columns.Add("Seriek");
                    dt2.Columns.Add("Buonik");
                    dt2.Columns.Add("SerieL");
                    dt2.Columns.Add("BuoniL");
                    dt2.Columns.Add("SerieM");
                    dt2.Columns.Add("BuoniM");
                    dt2.Columns.Add("BuoniB");
                    var tiratoriDict = new Dictionary<string, DataRow>();


                    // Rows arrive one per shooter and series; they are folded into one dt2 row per
                    // shooter, keyed by Cognome_Nome, so two shooters with the same name would be
                    // merged into one row.
                    foreach (DataRow riga in dt.Rows) //Il dataset che arriva dalla videta qui viene caricati in una dataset2
                    {
                        string tiratore = riga["Cognome_Nome"].ToString();

                        if (!tiratoriDict.ContainsKey(tiratore))
                        {
                            DataRow newRow = dt2.NewRow();
                            newRow["Bib No"] = riga["Pettorale"].ToString();
                            newRow["Tiratore"] = tiratore;
                            newRow["Naz"] = riga["Nazione"].ToString();
                            dt2.Rows.Add(newRow);
                            tiratoriDict[tiratore] = newRow;
                        }

                        DataRow target = tiratoriDict[tiratore];

                        // Series letters are trimmed and upper-cased so stored case and padding do
                        // not matter; letters other than I, J, K, L, M, B are ignored, matching
                        // the query filter.
                        string serie = riga["Serie"].ToString().Trim().ToUpper();
                        string valore = riga["Piattelli1"].ToString();
                        string buoni = riga["Buoni"].ToString();
                        if (serie == "I")
                        {
                            target["SerieI"] = valore;
                            target["BuoniI"] = buoni;
                        }
                        else if (serie == "J")
                        {
                            target["SerieJ"] = valore;
                            target["BuoniJ"] = buoni;
                        }
                        else if (serie == "K")
                        {
                            target["Seriek"] = valore;
                            target["Buonik"] = buoni;
                        }
                        else if (serie == "L")
                        {
                            target["SerieL"] = valore;
                            target["BuoniL"] = buoni;
                        }
                        else if (serie == "M")
                        {
                            target["SerieM"] = valore;
                            target["BuoniM"] = buoni;
                        }
                        else if (serie == "B")
                        {
                            target["BuoniB"] = buoni;
                        }
                    }
                    foreach (DataRow riga in dt2.Rows)
                    {
                        DataRow nuovaRiga = dataset1.NewRow();

                        nuovaRiga["Anno"] = anno_2;
                        nuovaRiga["Gara"] = gara_2;
                        nuovaRiga["Gruppo"] =gruppo;

                        nuovaRiga["Bib No"] = riga["Bib No"];
                        nuovaRiga["Name"] = riga["Tiratore"];
                        nuovaRiga["Nat"] = riga["Naz"];
                      
                        string seriei = riga["SerieI"].ToString();
                        // Each character of the series string becomes one target cell: the first
                        // series fills up to 10 cells, the others up to 5; extra characters are
                        // dropped.
                        for (int i = 0; i < seriei.Length && i < 10; i++)
                        {
                            nuovaRiga["PrimaFase" + (i + 1).ToString()] = seriei[i].ToString();
                        }
                        string seriej = riga["SerieJ"].ToString();
                        for (int i = 0; i < seriej.Length && i < 5; i++)
                        {
                            nuovaRiga["SecondaFase" + (i + 1).ToString()] = seriej[i].ToString();
                        }
                        string seriek = riga["Seriek"].ToString();
                        for (int i = 0; i < seriek.Length && i < 5; i++)
                        {
                            nuovaRiga["TerzaFase" + (i + 1).ToString()] = seriek[i].ToString();
                        }
                        string serier3 = riga["SerieL"].ToString();
                        for (int i = 0; i < serier3.Length && i < 5; i++)
                        {
                            nuovaRiga["QuartaFase" + (i + 1).ToString()] = serier3[i].ToString();
                        }
                        string serier4 = riga["SerieM"].ToString();
                        for (int i = 0; i < serier4.Length && i < 5; i++)
                        {
                            nuovaRiga["QuintaFase" + (i + 1).ToString()] = serier4[i].ToString();
                        }
                        // Missing or non-numeric hit counts count as zero, so a shooter with no
                        // series rows still gets Total 0.
                        int total = 0;

                        if (int.TryParse(riga["BuoniI"]?.ToString(), out int val)) total += val;
                        if (int.TryParse(riga["BuoniJ"]?.ToString(), out val)) total += val;
                        if (int.TryParse(riga["Buonik"]?.ToString(), out val)) total += val;
                        if (int.TryParse(riga["BuoniL"]?.ToString(), out val)) total += val;
                        if (int.TryParse(riga["BuoniM"]?.ToString(), out val)) total += val;
                        nuovaRiga["Total"] = total;
                        var shootOffRaw = riga["BuoniB"]?.ToString();
                        // The shoot-off is shown with a leading plus, for example "+7", and left
                        // blank when no B series exists.
                        nuovaRiga["Shoot-Off"] = !string.IsNullOrWhiteSpace(shootOffRaw) ? "+" + shootOffRaw : "";

                        if (!string.IsNullOrWhiteSpace(shootOffRaw))
                        {
                            int totInt = 0;
                            int buoniBInt = 0;

                            int.TryParse(nuovaRiga["Total"]?.ToString(), out totInt);
                            int.TryParse(shootOffRaw, out buoniBInt);

                            // The shoot-off score is packed below the total so one integer orders
                            // ties: total 118 with shoot-off 7 gives 11807. This assumes a
                            // shoot-off result below 100; a larger one would spill into the
                            // total's digits.
                            nuovaRiga["TotaleFittizzio"] = (totInt * 100) + buoniBInt;
                        }


                        dataset1.Rows.Add(nuovaRiga);
                    }

                    DataView dv = dataset1.DefaultView;
                    // Total sorts first, then the packed value; rows without a shoot-off have a
                    // null TotaleFittizzio, so among equal totals they sort after those that shot
                    // off.
                    dv.Sort = "Total DESC,TotaleFittizzio DESC";
                    dataset1 = dv.ToTable();
                    int posizioneProgressiva = 1;

                    // Ranks are plain row positions after sorting: equal totals with no shoot-off
                    // still get consecutive, distinct ranks in the order the view left them.
                    foreach (DataRow riga in dataset1.Rows)
                    {
                        riga["Rank"] = posizioneProgressiva.ToString();
                        posizioneProgressiva++;
                    }


                    cmd = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable prog = queryParametrizzata(cmd, conn, new MySqlParameter("@anno", anno_2), new MySqlParameter("@gara", gara_2));
                    cmd = "select Descrizione from tabspecialita where Codice = @codice";
                    // Reads only the first programma row for this year and event; with none, the
                    // indexing throws and the outer catch reports the error.
                    DataTable s = queryParametrizzata(cmd, conn, new MySqlParameter("@codice", prog.Rows[0]["Specialita"].ToString().Trim()));
                    DataTable dataset2 = new DataTable();
                    dataset2.Columns.Add("DescrizioneGara");
                    dataset2.Columns.Add("Specialita");
                    dataset2.Columns.Add("NumeroPiattelli");
                    dataset2.Columns.Add("Societa");
                    dataset2.Columns.Add("Inizio");
                    dataset2.Columns.Add("Fine");
                    DataRow dt3 = dataset2.NewRow();

                    dt3["DescrizioneGara"] = prog.Rows[0]["Denominazione1"];
                    dt3["Specialita"] = s.Rows[0]["Descrizione"];
                    dt3["NumeroPiattelli"] = prog.Rows[0]["Piattelli_Ind"];
                    string dataStringa = prog.Rows[0]["Data_Inizio"].ToString().Trim();

                    // Dates that do not parse, including empty ones, are shown blank instead of
                    // failing the report.
                    if (DateTime.TryParse(dataStringa, out DateTime data))
                    {
                        // The month name follows the current culture, so the printed heading
                        // depends on the machine's regional settings.
                        dt3["Inizio"] = data.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dt3["Inizio"] = "";
                    }
                    dataStringa = prog.Rows[0]["Data_Fine"].ToString().Trim();

                    if (DateTime.TryParse(dataStringa, out DateTime data2))
                    {
                        dt3["Fine"] = data2.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dt3["Fine"] = "";
                    }

                    dt3["Societa"] = prog.Rows[0]["Nome_Societa"];
                    dataset2.Rows.Add(dt3);


                    FinalResults8FossaRPT x = new FinalResults8FossaRPT();
                    // The source is assigned, cleared and reassigned after the data is bound so
                    // the viewer redraws with the loaded tables.
                    crptw.ReportSource = x;
                    x.Database.Tables["DataTable1"].SetDataSource(dataset1);
                    x.Subreports[0].SetDataSource(dataset2);
                    crptw.ReportSource = null;
                    crptw.ReportSource = x;
                    // Stampo il risultato
                    if (modostampa == "ANT")
                    {
                        // COSTRUISCO L'ANTEPRIMA

                    }
                    else if (modostampa == "STM")
                    {
                        // COSTRUZIONE STAMPA DIRETTA CON IMPOSTAZIONI A4

                        try
                        {
                            // First throws when no installed printer is the default; the inner
                            // catch turns that into a print error message.
                            x.PrintOptions.PrinterName =
                              PrinterSettings.InstalledPrinters.Cast<string>().First(
                              p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            x.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            x.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // In direct-print mode the form closes even when printing fails.
                        this.Close();
                    }

                }

            }
            catch (Exception err)
            {
                // Empty year or event are logged as "0"; cmd holds the last query started, to show
                // which step failed.
                scrivilog(MethodBase.GetCurrentMethod().Name, err.Message + " " + cmd, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        private void ClassificaPiuGare()
        {
            string cmd = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string iip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string uutente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string ppassword = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string pporta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string opzionessl = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string strcon = String.Concat("server=", iip, ";database=gestgaredb;uid=", uutente, ";port=", pporta, ";UseCompression=True;Pwd=", ppassword, ";" + (opzionessl == "S" || opzionessl == "" ? "SslMode=Required;" : ""));
            try
            {
                using (MySqlConnection conn = new MySqlConnection(strcon))
                {
                    conn.Open();
                    cmd = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable dt = queryParametrizzata(cmd, conn, new MySqlParameter("@id", id));
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("Anno");
                    dt2.Columns.Add("Gara");
                    dt2.Columns.Add("Posizione");
                    dt2.Columns.Add("Tiratore");
                    dt2.Columns.Add("Tessera");
                    dt2.Columns.Add("Categoria");
                    dt2.Columns.Add("Qualifica");
                    dt2.Columns.Add("Risultato");
                    dt2.Columns.Add("Gara_1");
                    dt2.Columns.Add("Gara_2");
                    dt2.Columns.Add("Gara_3");
                    dt2.Columns.Add("Gara_4");
                    dt2.Columns.Add("Gara_5");
                    dt2.Columns.Add("Gara_6");
                    dt2.Columns.Add("Gara_7");
                    dt2.Columns.Add("Gara_8");
                    dt2.Columns.Add("Gara_9");
                    dt2.Columns.Add("Gara_10");
                    dt2.Columns.Add("Gara_11");
                    dt2.Columns.Add("Gara_12");
                    dt2.Columns.Add("Gara_13");
                    dt2.Columns.Add("Gara_14");
                    dt2.Columns.Add("Numero_Gare");
                    dt2.Columns.Add("Fucili");
                    dt2.Columns.Add("Cartucce");
                    dt2.Columns.Add("Colore");


                    for (int rrecord = 0; rrecord < dt.Rows.Count; rrecord++)
                    {
                        // The third column of each stamperiga row holds the whole record as one
                        // pipe-separated string; ordering by Progressivo keeps the report rows in
                        // stored order.
                        string[] vstampe = dt.Rows[rrecord][2].ToString().Trim().Split('|');
                        // The form-level anno and gara are overwritten on every row, so the export
                        // file name and log entry use the last row's values.
                        anno = vstampe[0];
                        gara = vstampe[1];
                        DataRow dt3 = dt2.NewRow();
                        dt3[2] = vstampe[2];
                        dt3[3] = vstampe[3];
                        dt3[4] = vstampe[4];
                        dt3[5] = vstampe[5];
                        dt3[6] = vstampe[6];
                        dt3[7] = vstampe[7];
                        int k = 1;
                        // The pipe-separated record has eight fixed fields, then one field per
                        // event, then four trailing fields and one final field that is not read.
                        // With 8 events the array has 21 items: events sit at 8..15, the trailing
                        // fields at 16..19.
                        for (int i = 8; i <= vstampe.Length - 6; ++i)
                        {
                            string o = "Gara_" + k.ToString();
                            dt3[o] = vstampe[i];
                            k += 1;
                        }
                        // Unused event columns are blanked up to Gara_14, so at most 14 events
                        // fit; more would throw, since no Gara_15 column exists.
                        for (int i = k; i <= 14; ++i)
                        {
                            string o = "Gara_" + i.ToString();
                            dt3[o] = "";
                        }

                        // Indexes 22 to 25 are Numero_Gare, Fucili, Cartucce and Colore, in the
                        // order the columns were added above.
                        dt3[22] = vstampe[vstampe.Length - 5];
                        dt3[23] = vstampe[vstampe.Length - 4];
                        dt3[24] = vstampe[vstampe.Length - 3];
                        dt3[25] = vstampe[vstampe.Length - 2];

                        dt2.Rows.Add(dt3);
                    }
                    // dettagli must hold at least eight '-' separated parts; parts 4 and 5 are not
                    // shown on this report.
                    string[] vdet = dettagli.Split('-');
                    string nserie = vdet[0];
                    string ngare = vdet[1];
                    string tipoclass = vdet[2];
                    string modalitaclass = vdet[3];
                    string categoria_2 = vdet[6];
                    string qualifica_2 = vdet[7];

                    Classifica_PiuGare_2 x = new Classifica_PiuGare_2();
                    crptw.ReportSource = x;
                    x.Database.Tables["DataTable1"].SetDataSource(dt2);
                    x.SetParameterValue("Serie", "N.Serie: " + nserie);
                    x.SetParameterValue("Ngare", "N.Gare da considerare: " + ngare);
                    x.SetParameterValue("TipoClassifica", "Tipo Classifica: " + tipoclass);
                    x.SetParameterValue("ModalitaClassifica", "Modalità Classifica: " + modalitaclass);
                    x.SetParameterValue("Categoria", "Categoria: " + categoria_2);
                    x.SetParameterValue("qualifica", "Qualifica: " + qualifica_2);
                    crptw.ReportSource = null;
                    crptw.ReportSource = x;

                    if (modostampa == "ANT")
                    {
                        // COSTRUISCO L'ANTEPRIMA

                    }
                    else if (modostampa == "STM")
                    {
                        // COSTRUZIONE STAMPA DIRETTA CON IMPOSTAZIONI A4

                        try
                        {
                            x.PrintOptions.PrinterName =
                              PrinterSettings.InstalledPrinters.Cast<string>().First(
                              p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            x.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            x.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        string methodname = MethodBase.GetCurrentMethod().Name;
                        // The suggested file name is the method name plus year and event, for
                        // example ClassificaPiuGare_2024_12.xls.
                        string filename = methodname + "_" + anno + "_" + gara + ".xls";
                        using (var sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = filename;

                            // Cancelling the dialog exports nothing, yet the form still closes
                            // below.
                            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                try
                                {
                                    x.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.Excel, sfd.FileName);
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
            catch (Exception err)
            {
                scrivilog(MethodBase.GetCurrentMethod().Name, err.Message + " " + cmd, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        private void ClassificaPiuGareSquadre()
        {
            string cmd = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            string iip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string uutente = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string ppassword = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string pporta = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string opzionessl = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string strcon = String.Concat("server=", iip, ";database=gestgaredb;uid=", uutente, ";port=", pporta, ";UseCompression=True;Pwd=", ppassword, ";" + (opzionessl == "S" || opzionessl == "" ? "SslMode=Required;" : ""));
            try
            {
                using (MySqlConnection conn = new MySqlConnection(strcon))
                {
                    conn.Open();
                    cmd = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable dt = queryParametrizzata(cmd, conn, new MySqlParameter("@id", id));
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("Anno");
                    dt2.Columns.Add("Gara");
                    dt2.Columns.Add("Posizione");
                    dt2.Columns.Add("Tiratore");
                    dt2.Columns.Add("Categoria");
                    dt2.Columns.Add("Risultato");
                    dt2.Columns.Add("Gara_1");
                    dt2.Columns.Add("Gara_2");
                    dt2.Columns.Add("Gara_3");
                    dt2.Columns.Add("Gara_4");
                    dt2.Columns.Add("Gara_5");
                    dt2.Columns.Add("Gara_6");
                    dt2.Columns.Add("Gara_7");
                    dt2.Columns.Add("Gara_8");
                    dt2.Columns.Add("Gara_9");
                    dt2.Columns.Add("Gara_10");
                    dt2.Columns.Add("Gara_11");
                    dt2.Columns.Add("Gara_12");
                    dt2.Columns.Add("Gara_13");
                    dt2.Columns.Add("Gara_14");
                    dt2.Columns.Add("Numero_Gare");

                    for (int rrecord = 0; rrecord < dt.Rows.Count; rrecord++)
                    {
                        string[] vstampe = dt.Rows[rrecord][2].ToString().Trim().Split('|');
                        anno = vstampe[0];
                        gara = vstampe[1];
                        DataRow dt3 = dt2.NewRow();
                        dt3[2] = vstampe[2];
                        dt3[3] = vstampe[3];
                        dt3[4] = vstampe[4];
                        dt3[5] = vstampe[5];
                        int k = 1;
                        // Team records carry six fixed fields, the events, one trailing field and
                        // one final field that is not read; with 5 events the array has 13 items
                        // and events sit at 6..10.
                        for (int i = 6; i <= vstampe.Length - 3; ++i)
                        {
                            string o = "Gara_" + k.ToString();
                            dt3[o] = vstampe[i];
                            k += 1;
                        }
                        // Only Gara_1 to Gara_10 are blanked here, so Gara_11 to Gara_14 stay null
                        // rather than empty when fewer events are present.
                        for (int i = k; i <= 10; ++i)
                        {
                            string o = "Gara_" + i.ToString();
                            dt3[o] = "";
                        }

                        // Index 20 is Numero_Gare, the only trailing field the team layout has.
                        dt3[20] = vstampe[vstampe.Length - 2];
                        dt2.Rows.Add(dt3);
                    }
                    string[] vdet = dettagli.Split('-');
                    string nserie = vdet[0];
                    string ngare = vdet[1];
                    string tipoclass = vdet[2];
                    string modalitaclass = vdet[3];
                    string categoria_2 = vdet[6];
                    string qualifica_2 = vdet[7];

                    Classifica_PiuGare_Squadre x = new Classifica_PiuGare_Squadre();
                    crptw.ReportSource = x;
                    x.Database.Tables["DataTable1"].SetDataSource(dt2);
                    x.SetParameterValue("Serie", "N.Serie: " + nserie);
                    x.SetParameterValue("Ngare", "N.Gare da considerare: " + ngare);
                    x.SetParameterValue("TipoClassifica", "Tipo Classifica: " + tipoclass);
                    x.SetParameterValue("ModalitaClassifica", "Modalità Classifica: " + modalitaclass);
                    x.SetParameterValue("Categoria", "Categoria: " + categoria_2);
                    x.SetParameterValue("qualifica", "Qualifica: " + qualifica_2);
                    crptw.ReportSource = null;
                    crptw.ReportSource = x;

                    if (modostampa == "ANT")
                    {
                        // COSTRUISCO L'ANTEPRIMA

                    }
                    else if (modostampa == "STM")
                    {
                        // COSTRUZIONE STAMPA DIRETTA CON IMPOSTAZIONI A4

                        try
                        {
                            x.PrintOptions.PrinterName =
                              PrinterSettings.InstalledPrinters.Cast<string>().First(
                              p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            x.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            x.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        string methodname = MethodBase.GetCurrentMethod().Name;
                        string filename = methodname + "_" + anno + "_" + gara + ".xls";
                        using (var sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = filename;

                            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                try
                                {
                                    x.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.Excel, sfd.FileName);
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
            catch (Exception err)
            {
                scrivilog(MethodBase.GetCurrentMethod().Name, err.Message + " " + cmd, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        /// <summary>
        /// Fills a new table from a parameterised query on an already open connection; the caller
        /// owns and closes the connection.
        /// </summary>
#if DOPPIONE // stesso metodo compilato in Form1.FinalResultsERiepilogoTiratori.cs
        private DataTable queryParametrizzata(string cmd, MySqlConnection conn, params MySqlParameter[] parametri)
        {
            using (MySqlCommand comando = new MySqlCommand(cmd, conn))
            {
                comando.Parameters.AddRange(parametri);
                DataTable risultato = new DataTable();
                using (MySqlDataAdapter adattatore = new MySqlDataAdapter(comando))
                {
                    adattatore.Fill(risultato);
                }
                return risultato;
            }
        }
#endif
    }
}
