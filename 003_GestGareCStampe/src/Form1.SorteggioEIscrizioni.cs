using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static GestGareC_Stampe.Form1;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        #region CONTROLLI REPORT

        private void VisualizzaSorteggio()
        {
            string comm = "";
            // Configurazione della connessione al database MySQL
            IniFile mySQLini = new IniFile("GestGareCMySQL.ini");
            string sDatabase = AES_Decrypt(mySQLini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string sUser = AES_Decrypt(mySQLini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string sPwd = AES_Decrypt(mySQLini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string sPorta = AES_Decrypt(mySQLini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string myConnection = "";
            string mSSLMode = AES_Decrypt(mySQLini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            
            // Costruzione della stringa di connessione MySQL
            myConnection = "server=" + sDatabase + ";database=gestgaredb;uid=" + sUser + ";port=" + sPorta + ";UseCompression=True;Pwd=" + sPwd + ";" + ((mSSLMode == "S" || mSSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                // The connection is closed by the using block on every path, including the early
                // Close() calls.
                using (MySqlConnection conn = new MySqlConnection(myConnection))
                {
                    // Apertura connessione database
                    conn.Open();

                    // Query per ottenere i dati dell'anteprima
                    comm = "SELECT * FROM gestgaredb.apposorteggio";

                    DataTable DT = query(comm, conn);

                    // Aggiungi la tabella al DataSet
                    DataTable DS = new DataTable(); // Dati della tabella

                    // Colonna della tabella
                    DS.Columns.Add("Anno");
                    DS.Columns.Add("Gara");
                    DS.Columns.Add("NSorteggio");
                    DS.Columns.Add("Pos");
                    DS.Columns.Add("Tiratore");
                    DS.Columns.Add("Cat");
                    DS.Columns.Add("Qua");
                    DS.Columns.Add("Tessera");

                    // Estrai Anno e Gara dalla prima riga
                    anno = DT.Rows[0]["Anno"].ToString();
                    gara = DT.Rows[0]["Gara"].ToString();

                    // **Controllo se la gara è di tipo Internazionale**
                    bool sceltaLinguaFatta = false;
                    comm = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                    DataTable DC = queryParametri(comm, conn, anno, gara);

                    // LinguaProgramma is only reconsidered while it is "it". A value of "en" left
                    // from an earlier run skips the check and keeps English without asking.
                    if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                    {
                        if (DC.Rows.Count == 0)
                            LinguaProgramma = "it";  // Default: in quanto sarebbe null
                        else
                        {
                            if (DC.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                            {
                                LinguaProgramma = "it";  // Default: in quanto sarebbe null
                            }
                            else
                            {
                                // Only an exact "I" after Trim asks for the language. Any other
                                // value, a missing programma row or NULL falls back to Italian.
                                if (DC.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    // Creiamo una piccola finestra di scelta
                                    Form finestra = new Form();
                                    finestra.Text = "Scelta della Lingua del report";
                                    finestra.Width = 450;
                                    finestra.Height = 180;
                                    finestra.StartPosition = FormStartPosition.CenterScreen;
                                    finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                    finestra.MaximizeBox = false;
                                    finestra.MinimizeBox = false;

                                    // Etichetta
                                    Label lbl = new Label();
                                    lbl.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                    lbl.Font = new System.Drawing.Font(lbl.Font, System.Drawing.FontStyle.Bold);
                                    lbl.Left = 20;
                                    lbl.Top = 20;
                                    lbl.Width = 390;
                                    lbl.Height = 50;
                                    finestra.Controls.Add(lbl);

                                    // Bottone Italiano
                                    Button btnIt = new Button();
                                    btnIt.Text = "Italiano";
                                    btnIt.Font = new System.Drawing.Font(btnIt.Font, System.Drawing.FontStyle.Bold);
                                    btnIt.Left = 80;
                                    btnIt.Top = 90;
                                    btnIt.Width = 120;
                                    btnIt.Height = 30;
                                    finestra.Controls.Add(btnIt);

                                    // Bottone Inglese
                                    Button btnEn = new Button();
                                    btnEn.Text = "Inglese";
                                    btnEn.Font = new System.Drawing.Font(btnEn.Font, System.Drawing.FontStyle.Bold);
                                    btnEn.Left = 230;
                                    btnEn.Top = 90;
                                    btnEn.Width = 120;
                                    btnEn.Height = 30;
                                    finestra.Controls.Add(btnEn);

                                    // Gestione click bottoni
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

                                    // Apri la finestra e bloccane l’esecuzione fino a scelta
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it";    // Default: non internazionale
                                }
                            }
                        }
                    }

                    // Preparo i dati in formato tabellare per la stampa
                    foreach (DataRow row in DT.Rows)
                    {
                        string specialita = row["Pos"]?.ToString().Trim();

                        // A row with an empty or null Pos gets an extra blank row first. This
                        // gives the report a visible gap before each such row.
                        if (string.IsNullOrEmpty(specialita))
                        {
                            DataRow altroRow = DS.NewRow();
                            DS.Rows.Add(altroRow);
                        }

                        // Anno, NSorteggio and Tessera are never filled, so the report gets them
                        // as empty values.
                        DataRow dr = DS.NewRow();
                        dr["Gara"] = row["Gara"];
                        dr["Pos"] = row["Pos"];
                        dr["Tiratore"] = row["Tiratore"];
                        dr["Cat"] = row["Cat"];
                        dr["Qua"] = row["Qua"];

                        DS.Rows.Add(dr);
                    }

                    // Prendiamo Gestione la Società

                    comm = "select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable DTprg = queryParametri(comm, conn, anno, gara);

                    comm = "select Descrizione from tabspecialita where Codice = @p0";
                    // A missing programma row for this Anno/Gara throws at Rows[0] and reaches the
                    // outer catch. The same happens if the specialty code is missing from
                    // tabspecialita, at DTspec.Rows[0].
                    DataTable DTspec = queryParametri(comm, conn, DTprg.Rows[0]["Specialita"].ToString().Trim());

                    // Preparo la tabella per la griglia
                    DataTable DG = new DataTable();
                    DG.Columns.Add("DescrizioneGara");
                    DG.Columns.Add("Specialita");
                    DG.Columns.Add("NumeroPiattelli");
                    DG.Columns.Add("Societa");
                    DG.Columns.Add("Inizio");
                    DG.Columns.Add("Fine");

                    DG.Columns.Add("LogoI", typeof(string));

                    // Dati del Report
                    DataRow dr1 = DG.NewRow();
                    dr1["DescrizioneGara"] = DTprg.Rows[0]["Denominazione1"];

                    dr1["Specialita"] = DTspec.Rows[0]["Descrizione"];
                    dr1["NumeroPiattelli"] = DTprg.Rows[0]["Piattelli_Ind"];

                    // Estrazione e formattazione data inizio
                    string dataInizioStr = DTprg.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(dataInizioStr, out DateTime dataInizio))
                    {
                        // "MMMM" gives the month name in the culture of the current thread, so the
                        // month language follows Windows, not the language chosen for the report.
                        dr1["Inizio"] = dataInizio.ToString("dd MMMM yyyy"); // Es: "15 Marzo 2025"
                    }
                    else
                    {
                        // An empty or unparseable date leaves the field blank instead of stopping
                        // the report.
                        dr1["Inizio"] = ""; // Per i test, non ci sarà il crash
                    }

                    // Estrazione e formattazione data fine
                    string dataFineStr = DTprg.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFineStr, out DateTime dataFine))
                    {
                        dr1["Fine"] = dataFine.ToString("dd MMMM yyyy"); // Es: "16 Marzo 2025"
                    }
                    else
                    {
                        dr1["Fine"] = "";
                    }

                    // Gestione della Società
                    dr1["Societa"] = DTprg.Rows[0]["Nome_Societa"];

                    // Logo dell'intestazione
                    string LI = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (LI == null || LI.Trim() == "")
                        dr1["LogoI"] = "";
                    else
                        dr1["LogoI"] = LI;

                    DG.Rows.Add(dr1);

                    // Inizializza e configura il report Crystal
                    VisualizzazioneSorteggioRPT TravelReport = new VisualizzazioneSorteggioRPT();

                    // Associa le tabelle separate
                    crptw.ReportSource = TravelReport;
                    // The named table and Subreports[0] must match the layout of the .rpt: the
                    // detail rows go to DataTable1 and the single header row in DG to the first
                    // subreport.
                    TravelReport.Database.Tables["DataTable1"].SetDataSource(DS);
                    TravelReport.Subreports[0].SetDataSource(DG);
                    
                    // The parameter is set after the data sources. The "Lingua" parameter must
                    // exist in the report, otherwise the call throws.
                    TravelReport.SetParameterValue("Lingua", LinguaProgramma);

                    // Clearing ReportSource and assigning it again makes the viewer reload the
                    // report with the data and parameter just set.
                    crptw.ReportSource = null;
                    crptw.ReportSource = TravelReport;

                    // Visualizza, stampa o esporta il report in base alla modalità selezionata
                    if (modostampa == "ANT")
                    {
                        // Modalità anteprima: il report è già visualizzato nella crptw
                    }
                    else if (modostampa == "STM")
                    {
                        // Modalità stampa diretta: trova la stampante predefinita e invia il report per la stampa
                        try
                        {
                            // Trova la stampante predefinita del sistema
                            TravelReport.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Imposta il formato carta ad A4
                            TravelReport.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Invia il report alla stampante predefinita
                            TravelReport.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after direct printing whether or not it succeeded. Only
                        // preview mode "ANT" keeps it open.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The log gets "0" when anno or gara is still empty, for example when the
                // connection fails before they are read. comm tells which query was running at the
                // time.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " +  comm, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        private void RicevutaIscrizioni()
        {
            string comm = "";
            // Configurazione della connessione al database MySQL
            IniFile mySQLini = new IniFile("GestGareCMySQL.ini");
            string sDatabase = AES_Decrypt(mySQLini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string sUser = AES_Decrypt(mySQLini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string sPwd = AES_Decrypt(mySQLini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string sPorta = AES_Decrypt(mySQLini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string myConnection = "";
            string mSSLMode = AES_Decrypt(mySQLini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // Costruzione della stringa di connessione MySQL
            myConnection = "server=" + sDatabase + ";database=gestgaredb;uid=" + sUser + ";port=" + sPorta + ";UseCompression=True;Pwd=" + sPwd + ";" + ((mSSLMode == "S" || mSSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection conn = new MySqlConnection(myConnection))
                {
                    // Apertura connessione database
                    conn.Open();

                    // Query per ottenere i dati dell'anteprima
                    comm = "SELECT * FROM gestgaredb.ricevuteiscrizioni WHERE Progressivo = @p0 AND Anno = @p1";

                    // The receipt is looked up by Progressivo = id together with anno. Only the
                    // first matching row is printed, and no match throws at Rows[0].
                    DataTable DT = queryParametri(comm, conn, id, anno);

                    // Aggiungi la tabella al DataSet
                    DataTable DS = new DataTable(); // Dati della tabella

                    // Colonna della tabella
                    DS.Columns.Add("Denominazione");
                    DS.Columns.Add("SedeLegale");
                    DS.Columns.Add("C.F.Societa");
                    DS.Columns.Add("Data1");
                    DS.Columns.Add("Tiratore");
                    DS.Columns.Add("Tessera");
                    DS.Columns.Add("C.F.Tiratore");
                    DS.Columns.Add("ImportoIscrizione");
                    DS.Columns.Add("DataGara");
                    DS.Columns.Add("ImportoTotale");
                    DS.Columns.Add("ImportoServizioCampo");

                    DataRow dr = DS.NewRow();
                    dr["Denominazione"] = DT.Rows[0]["Societa"].ToString();
                    // String.Join turns DBNull values into empty strings, so a missing part leaves
                    // only an extra space in the address.
                    dr["SedeLegale"] = String.Join(" ", DT.Rows[0]["Indirizzo"], DT.Rows[0]["CAP"], DT.Rows[0]["Localita"], DT.Rows[0]["Provincia"]);
                    dr["C.F.Societa"] = DT.Rows[0]["CFSocieta"].ToString();
                    // Parse uses the current culture and throws on a null or badly formatted date.
                    // Unlike the programma dates, the receipt is then not produced.
                    DateTime date1 = DateTime.Parse(DT.Rows[0]["Data"].ToString());
                    dr["Data1"] = date1.ToString("dd/MM/yyyy");
                    dr["Tiratore"] = DT.Rows[0]["Cognome_Nome"].ToString();
                    dr["Tessera"] = DT.Rows[0]["Tessera"].ToString();
                    dr["C.F.Tiratore"] = DT.Rows[0]["CF"].ToString();
                    // "N2" uses the current culture, so it gives 1.234,50 on Italian Windows and
                    // 1,234.50 on English Windows. DBNull makes Convert.ToDecimal throw.
                    dr["ImportoIscrizione"] = Convert.ToDecimal(DT.Rows[0]["Iscrizione"]).ToString("N2");
                    DateTime date2 = DateTime.Parse(DT.Rows[0]["DataGara"].ToString());
                    dr["DataGara"] = date2.ToString("dd/MM/yyyy");
                    dr["ImportoTotale"] = Convert.ToDecimal(DT.Rows[0]["Totale"]).ToString("N2");
                    dr["ImportoServizioCampo"] = Convert.ToDecimal(DT.Rows[0]["ServizioCampo"]).ToString("N2");

                    DS.Rows.Add(dr);

                    // Inizializza e configura il report Crystal
                    IscrittiRicevuta1RPT TravelReport = new IscrittiRicevuta1RPT();
                    TravelReport.SetDataSource(DS);

                    // logo is passed as a report parameter here, while the other reports read
                    // LogoIntestazione from the ini file.
                    TravelReport.SetParameterValue("Logo", logo);

                    crptw.ReportSource = null;
                    crptw.ReportSource = TravelReport;

                    // Visualizza, stampa o esporta il report in base alla modalità selezionata
                    if (modostampa == "ANT")
                    {
                        // Modalità anteprima: il report è già visualizzato nella crptw
                    }
                    else if (modostampa == "STM")
                    {
                        // Modalità stampa diretta: invia il report alla stampante selezionata
                        try
                        {
                            // Crea le impostazioni della stampante
                            PrinterSettings printerSettings = new PrinterSettings();

                            // Imposta la stampante selezionata
                            printerSettings.PrinterName = Stampante; // Nome esatto della stampante

                            // Invia il report alla stampante
                            TravelReport.PrintToPrinter(printerSettings, new PageSettings(), false);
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
                // gara is never set in this method, so the log gets whatever value the field
                // already holds.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + comm, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        private void IscrittiOnline()
        {
            string comm = "";
            // Configurazione della connessione al database MySQL
            IniFile mySQLini = new IniFile("GestGareCMySQL.ini");
            string sDatabase = AES_Decrypt(mySQLini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string sUser = AES_Decrypt(mySQLini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string sPwd = AES_Decrypt(mySQLini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string sPorta = AES_Decrypt(mySQLini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string myConnection = "";
            string mSSLMode = AES_Decrypt(mySQLini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // Costruzione della stringa di connessione MySQL
            myConnection = "server=" + sDatabase + ";database=gestgaredb;uid=" + sUser + ";port=" + sPorta + ";UseCompression=True;Pwd=" + sPwd + ";" + ((mSSLMode == "S" || mSSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection conn = new MySqlConnection(myConnection))
                {
                    // Apertura connessione database
                    conn.Open();

                    // Query per ottenere i dati dell'anteprima
                    comm = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";

                    // One row per entrant line in order of Progressivo. With no rows the loop is
                    // skipped and the program lookup with empty anno/gara throws at DTprg.Rows[0].
                    DataTable DT = queryParametri(comm, conn, id);

                    /* Colonna della tabella
                    anno|gara|tiratore|tessera|societa_tessera|data_nascita|cat|qua|squadra|cat_s|fucile|cartucce|giorno|giorno_scorrere|ora|campo|pos|note|FlagAgg */

                    // Aggiungi la tabella al DataSet
                    DataTable DS = new DataTable(); // Dati della tabella

                    // Colonna della tabella
                    DS.Columns.Add("Anno");
                    DS.Columns.Add("Gara");
                    DS.Columns.Add("Tiratore");
                    DS.Columns.Add("Tessera");
                    DS.Columns.Add("Societa_Tessera");
                    DS.Columns.Add("Data_Nascita");
                    DS.Columns.Add("Categoria");
                    DS.Columns.Add("Qualifica");
                    DS.Columns.Add("Squadra");
                    DS.Columns.Add("Cat_Squadra");
                    DS.Columns.Add("Fucile");
                    DS.Columns.Add("Cartucce");
                    DS.Columns.Add("Giorno");
                    DS.Columns.Add("Giorno_Scorrere");
                    DS.Columns.Add("Ora");
                    DS.Columns.Add("Campo");
                    DS.Columns.Add("Posizione");
                    DS.Columns.Add("Note");
                    DS.Columns.Add("FlagAgg");
                    DS.Columns.Add("GruppoSorteggio");
                    DS.Columns.Add("GiornoIsc");
                    DS.Columns.Add("MatPom");

                    bool sceltaLinguaFatta = false;

                    for (int i = 0; i < DT.Rows.Count; i++)
                    {
                        // La terza colonna contiene i campi della riga separati da '|'
                        string[] campi = DT.Rows[i][2].ToString().Trim().Split('|');

                        // Estrai Anno e Gara dai primi due campi
                        anno = campi[0];
                        gara = campi[1];

                        // **Controllo se la gara è di tipo Internazionale**
                        comm = "select Tipo_Competizione from programma where Anno = @p0 and Gara = @p1";
                        // This query runs once per line even after the language is settled,
                        // because the result is read only inside the check below.
                        DataTable DC = queryParametri(comm, conn, anno, gara);

                        // The language dialog is shown at most once per call: after a choice
                        // sceltaLinguaFatta stays true, and after "en" the first test already
                        // fails for the remaining lines.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            if (DC.Rows.Count == 0)
                                LinguaProgramma = "it";  // Default: in quanto sarebbe null
                            else
                            {
                                if (DC.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";  // Default: in quanto sarebbe null
                                }
                                else
                                {
                                    if (DC.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Creiamo una piccola finestra di scelta
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Etichetta
                                        Label lbl = new Label();
                                        lbl.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        lbl.Font = new System.Drawing.Font(lbl.Font, System.Drawing.FontStyle.Bold);
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);

                                        // Bottone Italiano
                                        Button btnIt = new Button();
                                        btnIt.Text = "Italiano";
                                        btnIt.Font = new System.Drawing.Font(btnIt.Font, System.Drawing.FontStyle.Bold);
                                        btnIt.Left = 80;
                                        btnIt.Top = 90;
                                        btnIt.Width = 120;
                                        btnIt.Height = 30;
                                        finestra.Controls.Add(btnIt);

                                        // Bottone Inglese
                                        Button btnEn = new Button();
                                        btnEn.Text = "Inglese";
                                        btnEn.Font = new System.Drawing.Font(btnEn.Font, System.Drawing.FontStyle.Bold);
                                        btnEn.Left = 230;
                                        btnEn.Top = 90;
                                        btnEn.Width = 120;
                                        btnEn.Height = 30;
                                        finestra.Controls.Add(btnEn);

                                        // Gestione click bottoni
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

                                        // Apri la finestra e bloccane l’esecuzione fino a scelta
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";    // Default: non internazionale
                                    }
                                }
                            }
                        }

                        // Copia i campi nelle colonne della tabella, escludendo gli ultimi due
                        DataRow dr = DS.NewRow();
                        // Only the first Length-2 fields are copied, by position, so the order of
                        // the pipe-separated fields must match the DS column order; the two
                        // trailing fields never reach the report.
                        for (int j = 0; j < campi.Length - 2; j++)
                        {
                            // DataRow throws if j reaches the 22 columns of DS, so a line with
                            // more than 23 fields stops the report; a line with fewer fields
                            // leaves the later columns empty.
                            dr[j] = campi[j];
                        }

                        DS.Rows.Add(dr);
                    }

                    // Prendiamo Gestione della Griglia
                    comm = "select * from programma where Anno = @p0 and Gara = @p1";
                    DataTable DTprg = queryParametri(comm, conn, anno, gara);

                    comm = "select Descrizione from tabspecialita where Codice = @p0";
                    // Same lookup as in VisualizzaSorteggio, but keyed on the Anno/Gara of the
                    // last line read.
                    DataTable DTspec = queryParametri(comm, conn, DTprg.Rows[0]["Specialita"].ToString().Trim());

                    DataTable DG = new DataTable();
                    DG.Columns.Add("DescrizioneGara");
                    DG.Columns.Add("Specialita");
                    DG.Columns.Add("NumeroPiattelli");
                    DG.Columns.Add("Societa");
                    DG.Columns.Add("Inizio");
                    DG.Columns.Add("Fine");

                    DG.Columns.Add("LogoI", typeof(string));

                    // Dati del Report
                    DataRow dr1 = DG.NewRow();
                    dr1["DescrizioneGara"] = DTprg.Rows[0]["Denominazione1"];

                    dr1["Specialita"] = DTspec.Rows[0]["Descrizione"];
                    dr1["NumeroPiattelli"] = DTprg.Rows[0]["Piattelli_Ind"];

                    // Estrazione e formattazione data inizio
                    string dataInizioStr = DTprg.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(dataInizioStr, out DateTime dataInizio))
                    {
                        dr1["Inizio"] = dataInizio.ToString("dd MMMM yyyy"); // Es: "15 Marzo 2025"
                    }
                    else
                    {
                        dr1["Inizio"] = ""; // Per i test, non ci sarà il crash
                    }

                    // Estrazione e formattazione data fine
                    string dataFineStr = DTprg.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFineStr, out DateTime dataFine))
                    {
                        dr1["Fine"] = dataFine.ToString("dd MMMM yyyy"); // Es: "16 Marzo 2025"
                    }
                    else
                    {
                        dr1["Fine"] = "";
                    }

                    dr1["Societa"] = DTprg.Rows[0]["Nome_Societa"];
                    
                    // Logo dell'intestazione
                    string LI = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (LI == null || LI.Trim() == "")
                        dr1["LogoI"] = "";
                    else
                        dr1["LogoI"] = LI;

                    DG.Rows.Add(dr1);

                    // Inizializza e configura il report Crystal
                    IscrittiOnlineRPT TravelReport = new IscrittiOnlineRPT();

                    // Associa le tabelle separate
                    crptw.ReportSource = TravelReport;
                    TravelReport.Database.Tables["DataTable1"].SetDataSource(DS);
                    TravelReport.Subreports[0].SetDataSource(DG);

                    TravelReport.SetParameterValue("Lingua", LinguaProgramma);

                    crptw.ReportSource = null;
                    crptw.ReportSource = TravelReport;

                    // Visualizza, stampa o esporta il report in base alla modalità selezionata
                    if (modostampa == "ANT")
                    {
                        // Modalità anteprima: il report è già visualizzato nella crptw
                    }
                    else if (modostampa == "STM")
                    {
                        // Modalità stampa diretta: trova la stampante predefinita e invia il report per la stampa
                        try
                        {
                            // Trova la stampante predefinita del sistema
                            TravelReport.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Imposta il formato carta ad A4
                            TravelReport.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Invia il report alla stampante predefinita
                            TravelReport.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        string metodo = MethodBase.GetCurrentMethod().Name;
                        // For example, anno 2025 and gara 12 give "IscrittiOnline_2025_12.xls".
                        string defaultName = metodo + "_" + anno + "_" + gara + ".xls";
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = defaultName;

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    // ExportFormatType.Excel writes the old binary .xls format,
                                    // which matches the filter and the extension above.
                                    TravelReport.ExportToDisk(ExportFormatType.Excel, sfd.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }
                        // The form closes even when the user cancels the save dialog.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + comm, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        // Esegue una query con parametri (@p0, @p1, ...) e restituisce il risultato
#if DOPPIONE // stesso metodo compilato in Form1.TimeTable.cs
        private DataTable queryParametri(string comm, MySqlConnection conn, params object[] valori)
        {
            // Parameter names follow the array position: valori[0] is @p0, valori[1] is @p1. The
            // SQL must use the same numbering, and extra values are bound but ignored.
            using (MySqlCommand cmd = new MySqlCommand(comm, conn))
            {
                for (int i = 0; i < valori.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valori[i]);

                DataTable dt = new DataTable();
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    // Fill opens and closes the connection only if it is not already open. Here it
                    // is always open, so it stays open for the next query.
                    da.Fill(dt);
                }
                return dt;
            }
        }
#endif

        #endregion
    }
}
