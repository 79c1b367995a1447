using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using CrystalDecisions.CrystalReports.Engine;
using System.Runtime.Remoting.Messaging;
using System.Reflection;
using System.Data.Common;
using System.Drawing.Printing;
using System.Security.AccessControl;
using System.Linq.Expressions;
using System.Drawing;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
#if DOPPIONE // stesso metodo compilato in Form1.FinalResultsMX8MED.cs
        private DataTable queryParametri(string mQry, MySqlConnection connection, params MySqlParameter[] parametri)
        {
            using (MySqlCommand comando = new MySqlCommand(mQry, connection))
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

        #region 009 finalresults8skeet.rpt

        /// <summary>
        /// Builds the skeet final results: one row per shooter with the shot-by-shot series I, J,
        /// K, L and M, the shoot-off from series B, the total, and a rank. Any failure up to the
        /// report binding, including an empty query result read through Rows[0], ends in the outer
        /// catch, which logs and shows one generic message.
        /// </summary>
        private void FinalResults8Skeet()
        {
            string mQry = "";
            IniFile iniFile = new IniFile("GestGareCMySQL.ini");
            string hostName = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string userName = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // SSL is required when SSLMode decrypts to "S" or to an empty value. Any other value
            // leaves SslMode out of the string, so the connector's own default applies. The same
            // rule is used by all three reports.
            string sqlCnStr =
                            "server=" + hostName + ";database=" +
                            "gestgaredb" + ";uid=" + userName + ";port=" + port +
                            ";UseCompression=True;Pwd=" + pwd +
                            ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "") + "";

            try
            {
                using (var connection = new MySqlConnection(sqlCnStr))
                {
                    connection.Open();

                    //***********************************
                    //*--Interrogazione Stampa testata --*
                    //***********************************

                    mQry = "select * from gestgaredb.stampetestata where id = @id";

                    // Rows[0] throws when no stampetestata row matches id. The outer catch handles
                    // it.
                    DataTable dbstampetestata = queryParametri(mQry, connection, new MySqlParameter("@id", id));
                    string descrizione = dbstampetestata.Rows[0]["Descrizione"].ToString();

                    // Descrizione is expected as "year - race - group" separated by '-'. For
                    // example "X - Y - Z" gives anno "X", gara "Y" and grupposkeet "Z". Missing
                    // parts become "", and anything after a third '-' is ignored.
                    string[] gruppo = descrizione.Split('-');
                    string anno = gruppo.Length > 0 ? gruppo[0].Trim() : "";
                    string gara = gruppo.Length > 1 ? gruppo[1].Trim() : "";
                    string grupposkeet = gruppo.Length > 2 ? gruppo[2].Trim() : "";

                    //***********************************
                    //*--Interrogazione ISCRIZIONI --***
                    //***********************************

                    mQry = @"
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

                    // Only series I, J, K, L, M and B of this year and race are read. The name
                    // ordering only decides the order in which shooters enter resultTable, since
                    // the final order comes from the sort further down.
                    DataTable dbrisultati = queryParametri(mQry, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    // ✅ CREIAMO LA TABELLA TEMPORANEA
                    DataTable tabellaTemporanea = new DataTable();

                    tabellaTemporanea.Columns.Add("Anno");
                    tabellaTemporanea.Columns.Add("Gara");
                    tabellaTemporanea.Columns.Add("Gruppo");


                    // Rank stays a string column and is filled only after sorting.
                    tabellaTemporanea.Columns.Add("Rank");
                    tabellaTemporanea.Columns.Add("Bib No");
                    tabellaTemporanea.Columns.Add("Name");
                    tabellaTemporanea.Columns.Add("Nat");

                    // Colonne per i dati delle batterie (prima fase)
                    for (int b = 1; b <= 12; b++)
                    {
                        tabellaTemporanea.Columns.Add("PrimaFase" + b.ToString().Trim());

                    }

                    for (int b = 1; b <= 12; b++)
                    {
                        tabellaTemporanea.Columns.Add("SecondaFase" + b.ToString().Trim());

                    }

                    for (int b = 1; b <= 4; b++)
                    {
                        tabellaTemporanea.Columns.Add("TerzaFase" + b.ToString().Trim());

                    }

                    for (int b = 1; b <= 4; b++)
                    {
                        tabellaTemporanea.Columns.Add("QuartaFase" + b.ToString().Trim());

                    }

                    for (int b = 1; b <= 4; b++)
                    {
                        tabellaTemporanea.Columns.Add("QuintaFase" + b.ToString().Trim());

                    }


                    // Total and TotaleFittizzio are typed int so the DataView sort is numeric. As
                    // strings, "98" would sort above "118".
                    tabellaTemporanea.Columns.Add("Total", typeof(int));

                    // Colonne per i punteggi finali
                    tabellaTemporanea.Columns.Add("Shoot-Off");
                    // Sort key that breaks ties on Total by the shoot-off score. It stays DBNull
                    // for shooters without a shoot-off.
                    tabellaTemporanea.Columns.Add("TotaleFittizzio", typeof(int));


                    DataTable resultTable = new DataTable();
                    resultTable.Columns.Add("Rank");
                    resultTable.Columns.Add("Bib No");
                    resultTable.Columns.Add("Tiratore");
                    resultTable.Columns.Add("Naz");
                    resultTable.Columns.Add("SerieI");
                    resultTable.Columns.Add("BuoniI");
                    resultTable.Columns.Add("SerieJ");
                    resultTable.Columns.Add("BuoniJ");
                    resultTable.Columns.Add("Seriek");
                    resultTable.Columns.Add("Buonik");
                    resultTable.Columns.Add("SerieL");
                    resultTable.Columns.Add("BuoniL");
                    resultTable.Columns.Add("SerieM");
                    resultTable.Columns.Add("BuoniM");
                    resultTable.Columns.Add("BuoniB");

                    // Dizionario per tenere traccia delle righe per ogni tiratore
                    Dictionary<string, DataRow> tiratoreRighe = new Dictionary<string, DataRow>();
                    // Ora popola le righe
                    foreach (DataRow row in dbrisultati.Rows)
                    {
                        // Shooters are keyed by Cognome_Nome alone. Two entrants with the same
                        // name fall into one row, and the first row read supplies Bib No and Naz.
                        string nomeTiratore = row["Cognome_Nome"].ToString();

                        // Trova o crea la riga per questo tiratore
                        if (!tiratoreRighe.ContainsKey(nomeTiratore))
                        {
                            DataRow newRow = resultTable.NewRow();
                            newRow["Bib No"] = row["Pettorale"].ToString();
                            newRow["Tiratore"] = nomeTiratore;
                            newRow["Naz"] = row["Nazione"].ToString();

                            resultTable.Rows.Add(newRow);
                            tiratoreRighe[nomeTiratore] = newRow;
                        }

                        // Ora riempi i dati della serie corrente
                        DataRow currentRow = tiratoreRighe[nomeTiratore];
                        // Series letters are trimmed and upper-cased before matching. A later row
                        // for the same shooter and series overwrites the earlier values.
                        string serie = row["Serie"].ToString().Trim().ToUpper();
                        string risultato = row["Piattelli1"].ToString();
                        string buoni = row["Buoni"].ToString();
                        if (serie == "I")
                        {
                            currentRow["SerieI"] = risultato;
                            currentRow["BuoniI"] = buoni;
                        }
                        else if (serie == "J")
                        {
                            currentRow["SerieJ"] = risultato;
                            currentRow["BuoniJ"] = buoni;
                        }
                        else if (serie == "K")
                        {
                            currentRow["Seriek"] = risultato;
                            currentRow["Buonik"] = buoni;
                        }
                        else if (serie == "L")
                        {
                            currentRow["SerieL"] = risultato;
                            currentRow["BuoniL"] = buoni;
                        }
                        else if (serie == "M")
                        {
                            currentRow["SerieM"] = risultato;
                            currentRow["BuoniM"] = buoni;
                        }
                        else if (serie == "B")
                        {
                            // Series B is the shoot-off, and only its hit count is kept. Its shot
                            // string is not printed.
                            currentRow["BuoniB"] = buoni; // Salva le stringhe nelle colonne corrette
                        }
                    }

                    // ✅ POPOLA LA TABELLA TEMPORANEA DIRETTAMENTE

                    foreach (DataRow resutlRow in resultTable.Rows)
                    {
                        DataRow fittizzioRow = tabellaTemporanea.NewRow();

                        // Metadati
                        fittizzioRow["Anno"] = anno;
                        fittizzioRow["Gara"] = gara;
                        fittizzioRow["Gruppo"] = grupposkeet;

                        // Dati base
                        fittizzioRow["Bib No"] = resutlRow["Bib No"];
                        fittizzioRow["Name"] = resutlRow["Tiratore"];
                        fittizzioRow["Nat"] = resutlRow["Naz"];

                        // Serie (conversione diretta stringhe → caratteri)  
                        string SerieIStr = resutlRow["SerieI"].ToString();
                        // The series string is split one character per column. For example "1101"
                        // fills PrimaFase1..4 with "1", "1", "0", "1". A shorter string leaves the
                        // remaining columns empty.
                        for (int posizione = 0; posizione < SerieIStr.Length && posizione < 12; posizione++)
                        {
                            fittizzioRow["PrimaFase" + (posizione + 1).ToString()] = SerieIStr[posizione].ToString();
                        }

                        string SerieJStr = resutlRow["SerieJ"].ToString();
                        for (int posizione = 0; posizione < SerieJStr.Length && posizione < 12; posizione++)
                        {
                            fittizzioRow["SecondaFase" + (posizione + 1).ToString()] = SerieJStr[posizione].ToString();
                        }

                        string SerieKStr = resutlRow["Seriek"].ToString();
                        for (int posizione = 0; posizione < SerieKStr.Length && posizione < 4; posizione++)
                        {
                            fittizzioRow["TerzaFase" + (posizione + 1).ToString()] = SerieKStr[posizione].ToString();
                        }

                        string SerieLStr = resutlRow["SerieL"].ToString();
                        for (int posizione = 0; posizione < SerieLStr.Length && posizione < 4; posizione++)
                        {
                            fittizzioRow["QuartaFase" + (posizione + 1).ToString()] = SerieLStr[posizione].ToString();
                        }

                        string SerieMStr = resutlRow["SerieM"].ToString();
                        for (int posizione = 0; posizione < SerieMStr.Length && posizione < 4; posizione++)
                        {
                            fittizzioRow["QuintaFase" + (posizione + 1).ToString()] = SerieMStr[posizione].ToString();
                        }


                        // Calcolo Total
                        int total = 0;
                        int buoni;
                        if (int.TryParse(resutlRow["BuoniI"]?.ToString(), out buoni)) total += buoni;
                        if (int.TryParse(resutlRow["BuoniJ"]?.ToString(), out buoni)) total += buoni;
                        if (int.TryParse(resutlRow["Buonik"]?.ToString(), out buoni)) total += buoni;
                        if (int.TryParse(resutlRow["BuoniL"]?.ToString(), out buoni)) total += buoni;
                        if (int.TryParse(resutlRow["BuoniM"]?.ToString(), out buoni)) total += buoni;

                        fittizzioRow["Total"] = total;

                        // Shoot-Off (aggiunge simbolo se presente)
                        string buoniB = resutlRow["BuoniB"]?.ToString();
                        // A shoot-off of 7 prints as "+7". With no B row the cell stays "".
                        fittizzioRow["Shoot-Off"] = !string.IsNullOrWhiteSpace(buoniB) ? "+" + buoniB : "";

                        //TotaleFittizio
                        if (!string.IsNullOrWhiteSpace(buoniB))
                        {
                            int tot = 0;
                            int sho = 0;
                            int.TryParse(fittizzioRow["Total"]?.ToString(), out tot);
                            int.TryParse(buoniB, out sho);
                            // Packs total and shoot-off into one number, for example Total 118 and
                            // shoot-off 7 give 11807. Shoot-off scores of 100 or more would spill
                            // into the total's digits.
                            fittizzioRow["TotaleFittizzio"] = tot * 100 + sho;


                        }

                        tabellaTemporanea.Rows.Add(fittizzioRow);
                    }

                    // ✅ ORDINA: Total DESC → Shoot-Off DESC
                    var view = tabellaTemporanea.DefaultView;
                    // DataView sorts DBNull lowest, so with DESC, shooters without a shoot-off
                    // come after those with one on the same Total. Ties in both keys keep no
                    // defined order.
                    view.Sort = "Total DESC, TotaleFittizzio DESC";
                    // ToTable copies the rows in view order, so the rank loop below walks the
                    // sorted order.
                    tabellaTemporanea = view.ToTable();
                    int rank = 1;
                    foreach (DataRow ordinata in tabellaTemporanea.Rows)
                    {
                        // Ranks run 1..n with no gaps, and equal scores still get distinct ranks.
                        ordinata["Rank"] = rank.ToString();
                        rank++;
                    }

                    //***********************************
                    //*--Interrogazione Programma--*
                    //***********************************

                    mQry = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable dbprogramma = queryParametri(mQry, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    mQry = "select Descrizione from tabspecialita where Codice = @codice";
                    // Rows[0] throws when programma has no row for this year and race, or when no
                    // specialty matches the code. The outer catch handles both.
                    DataTable dbspecialita = queryParametri(mQry, connection, new MySqlParameter("@codice", dbprogramma.Rows[0]["Specialita"].ToString().Trim()));

                    ///*************************************************
                    //*--Creazione tabella temporanea da passare--*
                    //* al report e all' eventuale subreport    *
                    //*************************************************

                    DataTable ImportiSubReport = new DataTable();
                    ImportiSubReport.Columns.Add("DescrizioneGara");
                    ImportiSubReport.Columns.Add("Specialita");
                    ImportiSubReport.Columns.Add("NumeroPiattelli");
                    ImportiSubReport.Columns.Add("Societa");
                    ImportiSubReport.Columns.Add("Inizio");
                    ImportiSubReport.Columns.Add("Fine");


                    DataRow nuovaRiga = ImportiSubReport.NewRow();
                    nuovaRiga["DescrizioneGara"] = dbprogramma.Rows[0]["Denominazione1"];
                    nuovaRiga["Specialita"] = dbspecialita.Rows[0]["Descrizione"];
                    nuovaRiga["NumeroPiattelli"] = dbprogramma.Rows[0]["Piattelli_Ind"];

                    string data_gara_inizio = dbprogramma.Rows[0]["Data_Inizio"].ToString().Trim(); // tolgo spazi extra

                    // TryParse and the "dd MMMM" month name follow the current culture. An
                    // unparsable or empty date prints as "".
                    if (DateTime.TryParse(data_gara_inizio, out DateTime dataValidaInizio))
                    {
                        // Conversione riuscita: usa il formato che preferisci
                        nuovaRiga["Inizio"] = dataValidaInizio.ToString("dd MMMM yyyy"); // es: 23 agosto 2024
                    }
                    else
                    {
                        // Data non valida o stringa vuota
                        nuovaRiga["Inizio"] = ""; // o qualsiasi valore predefinito
                    }

                    string data_gara_fine = dbprogramma.Rows[0]["Data_Fine"].ToString().Trim(); ; // tolgo spazi extra

                    if (DateTime.TryParse(data_gara_fine, out DateTime dataValidaFine))
                    {
                        // Conversione riuscita: usa il formato che preferisci
                        nuovaRiga["Fine"] = dataValidaFine.ToString("dd MMMM yyyy"); // es: 23 agosto 2024
                    }
                    else
                    {
                        // Data non valida o stringa vuota
                        nuovaRiga["Fine"] = ""; // o qualsiasi valore predefinito
                    }
                    nuovaRiga["Societa"] = dbprogramma.Rows[0]["Nome_Societa"];
                    ImportiSubReport.Rows.Add(nuovaRiga);
                    FinalResultsRPT repo = new FinalResultsRPT();
                    this.crptw.ReportSource = repo;
                    // "DataTable1" and Subreports[0] must match the table and subreport defined in
                    // FinalResultsRPT. Column names must match the fields of the .rpt.
                    repo.Database.Tables["DataTable1"].SetDataSource(tabellaTemporanea);
                    repo.Subreports[0].SetDataSource(ImportiSubReport);
                    // The viewer is cleared and set again after the data sources are bound, so it
                    // shows the rows just set.
                    crptw.ReportSource = null;
                    crptw.ReportSource = repo;
                    // "ANT" leaves the report in the viewer. "STM" prints and closes the form. Any
                    // other value neither prints nor closes.
                    if (modostampa == "ANT")
                    {
                        return;
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // First throws when no installed printer is the default. The inner
                            // catch shows the message, and the form still closes.
                            repo.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>()
                            .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            repo.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // One copy, uncollated, with 0,0 for start and end page, meaning all
                            // pages.
                            repo.PrintToPrinter(1, false, 0, 0);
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
                // anno and gara are logged as "0" when empty.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mQry, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        #endregion

        #region 018 - variabili / riepilogopremi.rpt
        /// <summary>
        /// Builds the prize summary per group with the grand total repeated on each row. For
        /// international competitions it may ask the user for the report language.
        /// </summary>
        private void RiepilogoPremi()
        {
            string mQry = "";
            IniFile iniFile = new IniFile("GestGareCMySQL.ini");
            string hostName = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string userName = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string sqlCnStr =
                            "server=" + hostName + ";database=" +
                            "gestgaredb" + ";uid=" + userName + ";port=" + port +
                            ";UseCompression=True;Pwd=" + pwd +
                            ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "") + "";

            try
            {
                using (var connection = new MySqlConnection(sqlCnStr))
                {
                    connection.Open();

                    //***********************************
                    //*--Interrogazione PREMI --***
                    //***********************************

                    mQry = "SELECT * FROM gestgaredb.premi where anno = @anno and Gara = @gara order by Riservato, Gruppo";

                    // Rows arrive ordered by Riservato then Gruppo, and the report rows keep that
                    // order.
                    DataTable dbprogramma = queryParametri(mQry, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    // ✅ CREIAMO LA TABELLA TEMPORANEA
                    DataTable tabellaTemporanea = new DataTable();
                    // a) Crea le colonne NELLO STESSO ORDINE e CON LO STESSO NOME del .rpt
                    tabellaTemporanea.Columns.Add("Anno");
                    tabellaTemporanea.Columns.Add("Gara");
                    tabellaTemporanea.Columns.Add("Gruppo");
                    tabellaTemporanea.Columns.Add("NumeroPremi");
                    tabellaTemporanea.Columns.Add("Descrizione");
                    // ImportoLordo and TOTALE are typed decimal so the report can sum and format
                    // them as numbers.
                    tabellaTemporanea.Columns.Add("ImportoLordo", typeof(decimal));
                    tabellaTemporanea.Columns.Add("TOTALE", typeof(decimal));


                    // ✅ SCELTA LINGUA CON FINESTRA SEPARATA
                    bool sceltaLinguaFatta = false;

                    mQry = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                    DataTable dbTicompetizione = queryParametri(mQry, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    // The dialog is offered only while LinguaProgramma is "it", so once "en" has
                    // been chosen it is kept for later reports. A missing row, a NULL type, or any
                    // type other than "I" sets "it".
                    if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                    {
                        if (dbTicompetizione.Rows.Count == 0)
                        {
                            LinguaProgramma = "it";
                        }
                        else
                        {
                            if (dbTicompetizione.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dbTicompetizione.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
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

                                    btnItaliano.Click += (sender, e) => { LinguaProgramma = "it"; sceltaLinguaFatta = true; finestra.Close(); };
                                    btnInglese.Click += (sender, e) => { LinguaProgramma = "en"; sceltaLinguaFatta = true; finestra.Close(); };

                                    // Closing the dialog without pressing a button leaves
                                    // LinguaProgramma at "it".
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it";
                                }

                            }
                        }
                    }


                    ///*************************************************
                    //*--Creazione tabella temporanea da passare--*
                    //* al report e all' eventuale subreport    *
                    //*************************************************

                    decimal TOTALE = Convert.ToDecimal(dbprogramma.Compute("SUM(Importo_Lordo)", ""));

                    for (int ind = 0; ind < dbprogramma.Rows.Count; ind++)
                    {
                        DataRow rigaPremio = tabellaTemporanea.NewRow();
                        // Anno is never filled, so that column reaches the report empty.
                        rigaPremio["Gara"] = gara;
                        rigaPremio["Gruppo"] = dbprogramma.Rows[ind]["Gruppo"].ToString();
                        rigaPremio["NumeroPremi"] = dbprogramma.Rows[ind]["Numero_Premi"].ToString();
                        rigaPremio["Descrizione"] = dbprogramma.Rows[ind]["Descrizione"].ToString();
                        rigaPremio["ImportoLordo"] = Convert.ToDecimal(dbprogramma.Rows[ind]["Importo_Lordo"]);
                        // Every row carries the same grand total, for example 3 prizes of 100, 200
                        // and 300 give TOTALE 600 on each.
                        rigaPremio["TOTALE"] = TOTALE;
                        tabellaTemporanea.Rows.Add(rigaPremio);
                    }

                    //***********************************
                    //*--Interrogazione Programma--*
                    //***********************************

                    mQry = "select * from programma where Anno = @anno and Gara = @gara";
                    DataTable dbprogramma2 = queryParametri(mQry, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    mQry = "select Descrizione from tabspecialita where Codice = @codice";
                    // Rows[0] throws if programma or tabspecialita has no match. The outer catch
                    // handles it.
                    DataTable dbspecialita = queryParametri(mQry, connection, new MySqlParameter("@codice", dbprogramma2.Rows[0]["Specialita"].ToString().Trim()));

                    ///*************************************************
                    //*--Creazione tabella temporanea da passare--*
                    //* al report e all' eventuale subreport    *
                    //*************************************************

                    DataTable ImportiSubReport = new DataTable();
                    ImportiSubReport.Columns.Add("DescrizioneGara");
                    ImportiSubReport.Columns.Add("Specialita");
                    ImportiSubReport.Columns.Add("NumeroPiattelli");
                    ImportiSubReport.Columns.Add("Societa");
                    ImportiSubReport.Columns.Add("Inizio");
                    ImportiSubReport.Columns.Add("Fine");
                    ImportiSubReport.Columns.Add("LogoI", typeof(string));

                    DataRow nuovaRiga = ImportiSubReport.NewRow();
                    nuovaRiga["DescrizioneGara"] = dbprogramma2.Rows[0]["Denominazione1"];
                    nuovaRiga["Specialita"] = dbspecialita.Rows[0]["Descrizione"];
                    nuovaRiga["NumeroPiattelli"] = dbprogramma2.Rows[0]["Piattelli_Ind"];

                    string data_gara_inizio = dbprogramma2.Rows[0]["Data_Inizio"].ToString().Trim(); // tolgo spazi extra

                    if (DateTime.TryParse(data_gara_inizio, out DateTime dataValidaInizio))
                    {
                        // Conversione riuscita: usa il formato che preferisci
                        nuovaRiga["Inizio"] = dataValidaInizio.ToString("dd MMMM yyyy"); // es: 23 agosto 2024
                    }
                    else
                    {
                        // Data non valida o stringa vuota
                        nuovaRiga["Inizio"] = ""; // o qualsiasi valore predefinito
                    }

                    string data_gara_fine = dbprogramma2.Rows[0]["Data_Fine"].ToString().Trim(); ; // tolgo spazi extra

                    if (DateTime.TryParse(data_gara_fine, out DateTime dataValidaFine))
                    {
                        // Conversione riuscita: usa il formato che preferisci
                        nuovaRiga["Fine"] = dataValidaFine.ToString("dd MMMM yyyy"); // es: 23 agosto 2024
                    }
                    else
                    {
                        // Data non valida o stringa vuota
                        nuovaRiga["Fine"] = ""; // o qualsiasi valore predefinito
                    }
                    nuovaRiga["Societa"] = dbprogramma2.Rows[0]["Nome_Societa"];

                    // Cerca logo intestazione
                    string intestazione = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");

                    if (intestazione == null || intestazione.Trim() == "")
                    {
                        nuovaRiga["LogoI"] = "";
                    }
                    else
                    {

                        nuovaRiga["LogoI"] = intestazione;
                    }
                    ImportiSubReport.Rows.Add(nuovaRiga);

                    RiepilogoPremiRPT repo = new RiepilogoPremiRPT();
                    this.crptw.ReportSource = repo;
                    // "DataTable1" and Subreports[0] must match the tables of RiepilogoPremiRPT.
                    repo.Database.Tables["DataTable1"].SetDataSource(tabellaTemporanea);
                    repo.Subreports[0].SetDataSource(ImportiSubReport);
                    // The parameter is set after the data sources are bound and before the viewer
                    // is refreshed. The report expects "it" or "en".
                    repo.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = repo;
                    // "ANT" previews. "STM" prints to the default printer and closes the form.
                    // Other values do neither.
                    if (modostampa == "ANT")
                    {
                        return;
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // With no default printer, First throws. The inner catch reports it
                            // and the form still closes.
                            repo.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>()
                            .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            repo.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            repo.PrintToPrinter(1, false, 0, 0);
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
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mQry, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        #endregion

        #region 024 - variabili / ModuloIscrizioni__062.rpt
        /// <summary>
        /// Builds a blank entry form of 30 numbered rows, each repeating the race header data. It
        /// uses the same language choice as the prize summary.
        /// </summary>
        private void ModuloIscrizioni()
        {
            string mQry = "";
            IniFile iniFile = new IniFile("GestGareCMySQL.ini");
            string hostName = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string userName = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            string sqlCnStr =
                            "server=" + hostName + ";database=" +
                            "gestgaredb" + ";uid=" + userName + ";port=" + port +
                            ";UseCompression=True;Pwd=" + pwd +
                            ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "") + "";

            try
            {
                using (var connection = new MySqlConnection(sqlCnStr))
                {
                    connection.Open();

                    //***********************************
                    //*--Interrogazione Programma--*
                    //***********************************

                    mQry = "select * from programma where Anno = @anno and Gara = @gara";
                    // Every Rows[0] below throws when programma has no row for this year and race.
                    // The outer catch handles it.
                    DataTable dbprogramma = queryParametri(mQry, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    // ✅ CREIAMO LA TABELLA TEMPORANEA
                    DataTable tabellaTemporanea = new DataTable();
                    // a) Crea le colonne NELLO STESSO ORDINE e CON LO STESSO NOME del .rpt
                    tabellaTemporanea.Columns.Add("Nome_Societa");
                    tabellaTemporanea.Columns.Add("Nome_Gara");
                    tabellaTemporanea.Columns.Add("Localita");
                    tabellaTemporanea.Columns.Add("Provincia");
                    tabellaTemporanea.Columns.Add("Specialita");
                    tabellaTemporanea.Columns.Add("Data_Gara");
                    tabellaTemporanea.Columns.Add("Iscr");

                    // ✅ SCELTA LINGUA CON FINESTRA SEPARATA
                    bool sceltaLinguaFatta = false;

                    mQry = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                    DataTable dbTicompetizione = queryParametri(mQry, connection, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    // The language rules are the same as in RiepilogoPremi: the dialog appears
                    // only for type "I" while the language is still "it".
                    if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                    {
                        if (dbTicompetizione.Rows.Count == 0)
                        {
                            LinguaProgramma = "it";
                        }
                        else
                        {
                            if (dbTicompetizione.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dbTicompetizione.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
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

                                    btnItaliano.Click += (sender, e) => { LinguaProgramma = "it"; sceltaLinguaFatta = true; finestra.Close(); };
                                    btnInglese.Click += (sender, e) => { LinguaProgramma = "en"; sceltaLinguaFatta = true; finestra.Close(); };

                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it";
                                }

                            }
                        }
                    }




                    ///*************************************************
                    //*--Creazione tabella temporanea da passare--*
                    //* al report e all' eventuale subreport    *
                    //*************************************************

                    for (int c = 1; c <= 30; c++)
                    {
                        DataRow nuovaRiga = tabellaTemporanea.NewRow();
                        nuovaRiga["Nome_Societa"] = dbprogramma.Rows[0]["Nome_Societa"].ToString();
                        nuovaRiga["Nome_Gara"] = dbprogramma.Rows[0]["Denominazione1"].ToString();
                        nuovaRiga["Localita"] = dbprogramma.Rows[0]["Localita"].ToString();
                        nuovaRiga["Provincia"] = dbprogramma.Rows[0]["Provincia"].ToString();
                        // This is the specialty code as stored in programma, not its description.
                        nuovaRiga["Specialita"] = dbprogramma.Rows[0]["Specialita"].ToString();
                        // Convert.ToDateTime throws on a NULL Data_Inizio, unlike the TryParse
                        // used in the other reports. That goes to the outer catch.
                        nuovaRiga["Data_Gara"] = Convert.ToDateTime(dbprogramma.Rows[0]["Data_Inizio"]).ToString("dd/MM/yyyy");
                        nuovaRiga["Iscr"] = c;
                        tabellaTemporanea.Rows.Add(nuovaRiga);
                    }

                    ModuloIscrizioniRPT repo = new ModuloIscrizioniRPT();
                    // Here the data source is set on the whole report, not on a named table, so
                    // the report must have a single table matching these columns.
                    repo.SetDataSource(tabellaTemporanea);
                    this.crptw.ReportSource = repo;
                    // The language parameter must be set before printing or previewing, or the
                    // viewer asks for it.
                    repo.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = repo;
                    // "ANT" previews. "STM" prints and closes. Any other value leaves the form
                    // open without printing.
                    if (modostampa == "ANT")
                    {
                        return;
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // With no default printer, First throws and is caught locally. The
                            // form still closes.
                            repo.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>()
                            .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            repo.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            repo.PrintToPrinter(1, false, 0, 0);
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
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + mQry, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        #endregion
    }
}
