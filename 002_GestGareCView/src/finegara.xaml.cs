/*
 * Closes out a shooting competition and exports its results. On load the page translates its
 * labels, reads the competition record, and stores the series count in numeropiattelli. It then
 * shows whether the competition is closed by reading the FLAGFINEGARA value. Closing exports the
 * individual and team text files, uploads them by FTP, adds an event row and sets the flag;
 * reopening adds a row and clears the flag. The other tabs export HTML and local files and build a
 * balance table, and bFitavAPI_Click sends the individual and team rankings as JSON to a remote
 * HTTP API using a bearer token. Every step reads MainWindow.glo and runs its queries through
 * MainWindow._controller, and the API export depends on Page_Loaded having set numeropiattelli
 * first.
 */
using GestGareC_Model;
using GestGareC_View.Properties;
using GestGareC_View.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per FineGara.xaml
    /// </summary>
    public partial class FineGara : System.Windows.Controls.Page
    {
        /// <summary>
        /// Takes the result of each TryParse in _01_CalcolaBilancioGara. When a parse fails, its
        /// out value is zero, so the balance treats unreadable cells as 0.
        /// </summary>
        bool xBool = true;
        /// <summary>
        /// Series count, set by Page_Loaded as Piattelli_Ind divided by PiattelliSerie (for example
        /// 100 / 25 gives "4"). It stays "" if the competition can't be read or either value fails
        /// to parse. bFitavAPI_Click converts it to an int to pick the Serie1..SerieN columns and
        /// passes it to the ranking queries.
        /// </summary>
        public string numeropiattelli = "";


        public FineGara()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the shared print mode to "EXC" when the Excel export radio button is checked.
        /// tabFineGara1_SelectionChanged undoes this on the next tab change.
        /// </summary>
        private void rbSerE_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.glo.tipoStampa = "EXC";
        }

        /// <summary>
        /// Acts only while the print mode is "EXC". It restores the mode saved in
        /// tipoStampaPreExcel, so switching tabs never leaves Excel export selected for the other
        /// print actions.
        /// </summary>
        private void tabFineGara1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (MainWindow.glo.tipoStampa == "EXC")
            {
                MainWindow.glo.tipoStampa = MainWindow.glo.tipoStampaPreExcel;
                // This is null when the page is not hosted in a MainWindow. In that case only the
                // global mode is restored and no toggle is updated.
                MainWindow parentW = Window.GetWindow(this) as MainWindow;

                if (parentW !=null)
                {
                    // "ANT" selects the preview toggle; any other restored value selects direct
                    // printing.
                    if (MainWindow.glo.tipoStampa == "ANT")
                        parentW.tAnteprima.IsChecked = true;
                    else
                        parentW.tStampaDiretta.IsChecked = true;
                }
                // Unchecks the Excel radio button so it matches the restored mode.
                rbSerE3.IsChecked = false;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the parent window's print settings before anything else, so a leftover
            // Excel mode does not carry over into this page.
            var parentWindow = Window.GetWindow(this) as MainWindow;
            if (parentWindow != null)
            {
                parentWindow.RipristinaTipoStampa();
            }


            // Sets Italian formatting for the UI thread. This affects every later ToString on this
            // thread, including the decimal turned into numeropiattelli below.
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            // The same CultureInfo object was just given to the thread, so changing its
            // ShortDatePattern afterwards still applies to the thread.
            cultureInfo.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";


            //Localizzazione Interfaccia: Inizio
            lAnno1.Content = Resource.Anno;
            lGara1.Content = Resource.Gara;
            lSpecialità.Content = Resource.Specialità;

            tabFineGara.Header = Resource.Fine_Gara;
            lProceduradiFineGara.Content = Resource.Procedura_di_Fine_Gara;
            check1.Content = Resource.Classifiche_Finali_Completate;
            check2.Content = Resource.Estrazione_Premi_Completata;
            lCoordinarore.Content = Resource.Coordinatore;
            bRiapreGara.Content = Resource.RIAPRE_GARA;
            bFineGara.Content = Resource.FINE_GARA_M;
            bFitavAPI.Content = Resource.FINE_GARA__TEST_HS_;

            tab1.Header = Resource.Genera_HTML;
            lGenerafileClassificheperHTML.Content = Resource.Genera_file_Classifiche_per_HTML;
            bGeneraHTML.Content = Resource.GENERA_HTML_M;

            TabFileperFitavLocale.Header = Resource.File_per_Fitav_Locale;
            lGenerafilesperFitavLocale.Content = Resource.Genera_files_per_Fitav_Locale;
            bGeneraFitavLocale.Content = Resource.GENERA_FILES_PER_FITAV_LOCALE_M;

            TabBilancioGara.Header = Resource.Bilancio_Gara;
            lBilancioGara.Content = Resource.Bilancio_Gara;
            // "button" is the calculate button; its Click runs the balance without printing.
            button.Content = Resource.Calcola;
            bStampaBilancio.Content = Resource.Stampa;
            rbSerE3.Content = Resource.Esporta_Excel;
            //Localizzazione Interfaccia: Fine

            lGara.Content = MainWindow.glo.gara;
            // These header labels come from the shared globals; the specialty code is turned into
            // its description through the controller.
            lAnno.Content = MainWindow.glo.anno;
            lSpecialita.Content = MainWindow._controller._90D01_desSpe(MainWindow.glo.specialita);
            lIdProgramma.Content = MainWindow.glo.idgara;

            // LeggiGara fills these six tables by ref. Page_Loaded reads only dati; the rest are
            // required by the call signature.
            DataTable dati = new DataTable();
            DataTable datiPatoniAssoluti = new DataTable();
            DataTable datiPatoniAssolutiTotale = new DataTable();
            DataTable datiUltimaEsecuzione = new DataTable();
            DataTable datiRisultatiUltimaEsecuzione = new DataTable();
            DataTable datiClassificheUltimaEsecuzione = new DataTable();

            bool ret;

            // A false return means the competition is not stored. Then nothing below runs, the
            // grid and buttons are not refreshed, and numeropiattelli stays "".
            ret = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref dati, ref datiPatoniAssoluti, ref datiPatoniAssolutiTotale, ref datiUltimaEsecuzione, ref datiRisultatiUltimaEsecuzione, ref datiClassificheUltimaEsecuzione);

            if (ret == false)
            {
                System.Windows.MessageBox.Show("La gara non esiste in archivio");
            }
            else
            {
                decimal pind;
                // Reads the first row of the competition table. Convert.ToString turns a DBNull
                // into an empty string, which fails TryParse and leaves numeropiattelli unchanged.
                ret = decimal.TryParse(Convert.ToString(dati.Rows[0]["Piattelli_Ind"]), out pind);
                if (ret)
                {
                    decimal serie;
                    ret = decimal.TryParse(Convert.ToString(Convert.ToString(dati.Rows[0]["PiattelliSerie"])), out serie);

                    // The nonzero check prevents a division by zero. With Piattelli_Ind 75 and
                    // PiattelliSerie 25, qserie is 3 and numeropiattelli becomes "3".
                    if (ret && serie != 0)
                    {
                        decimal qserie = pind / serie;

                        numeropiattelli = qserie.ToString().Trim();
                    }
                }
                // Sets which of the end and reopen buttons is visible and loads the event history.
                aggiornaGriglia();
            }               
        }


        /// <summary>
        /// Closes the competition. Both confirmation boxes must be checked first. It then exports
        /// and uploads the individual file, and the team file when a team mode is on, adds an event
        /// row with flag '1', sets the header flag and refreshes the view.
        /// </summary>
        private void bFineGara_Click(object sender, RoutedEventArgs e)
        {
            string q;
            string msgOut = "";
            string errorOut = "";
            string filename2;
            string filename3;

            // check1 is tested first, so each click shows at most one missing-confirmation
            // message.
            if (check1.IsChecked == false)
            {
                System.Windows.MessageBox.Show("E' necessario confermare che la gara è stata completata, comprese eventuali finali");
            }
            else
            if (check2.IsChecked == false)
            {
                System.Windows.MessageBox.Show("E' necessario confermare che l'eventuale estrazione Premi è stata completata");
            }
            else
            {
                // EsportaTXT returns the path of the file it wrote. msgOut stays empty on success;
                // otherwise msgOut and errorOut hold the message shown at the else branch.
                q = GestGare25Utility.Class1.EsportaTXT(MainWindow.glo.anno, MainWindow.glo.gara, "1" , MainWindow.glo.numeroSerie.ToString(), 0, "", ref msgOut, ref errorOut);

                if (msgOut == "")
                {
                    // PATH: Inizio 
                    var parti = q.Split('\\');
                    // Keeps only the part after the last backslash, so a path like
                    // C:\dir\result.txt gives result.txt as the remote file name.
                    filename2 = parti[parti.Length - 1];
                    // The upload goes to the root of a fixed FTP server, under the local file's
                    // name.
                    string filename = "ftp://203.0.113.18/" + filename2;
                    var requestDir = (FtpWebRequest)WebRequest.Create(filename);
                    // STOR uploads the file and replaces a remote file of the same name.
                    requestDir.Method = "STOR";
                    // The FTP user name and password are read from the FTPRisultati section of
                    // GestGareCMySQL.ini on every upload.
                    requestDir.Credentials = new NetworkCredential(MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "FTPRisultati", "Utente"), MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "FTPRisultati", "Password"));

                    // Reads the whole file into memory so ContentLength can be set to its exact
                    // byte count before the request stream is opened.
                    byte[] f = File.ReadAllBytes(q);
                    requestDir.ContentLength = f.Length;

                    // Nothing in this handler catches exceptions. A failed connection or write
                    // leaves the handler here, before the event row and the flag are written.
                    using (Stream s = requestDir.GetRequestStream())
                    {
                        s.Write(f, 0, f.Length);
                        s.Close();
                    }

                    // PATH: Fine

                    System.Windows.MessageBox.Show("Il file CLASSIFICHE INDIVIDUALI è stato creato con successo e si trova nella cartella: " + q);
                }
                else
                {
                    // Reports the export error. The team export and the database update below
                    // still run.
                    System.Windows.MessageBox.Show(msgOut + ": "+errorOut);
                }

                //Trasmissione Classifiche a Squadre
                string q1;
                // Team rankings are exported only when at least one of the two team modes equals
                // 1.
                if (MainWindow.glo.squadreNonPrefissate == 1 || MainWindow.glo.squadrePrefissate == 1)
                {
                    // This call takes no errorOut. The message in its else branch therefore adds
                    // whatever errorOut the individual export left behind.
                    q1 = GestGare25Utility.Class1.EsportaTXT_Squadre(MainWindow.glo.anno, MainWindow.glo.gara, true, "1", MainWindow.glo.numeroSerie.ToString(), "", ref msgOut);

                    if (msgOut == "")
                    {
                        // PATH: Inizio 
                        var parti_1 = q1.Split('\\');
                        // Same file-name extraction and FTP upload as the individual file, using
                        // the same credentials section.
                        filename3 = parti_1[parti_1.Length - 1];
                        string filename = "ftp://203.0.113.18/" + filename3;
                        var requestDir = (FtpWebRequest)WebRequest.Create(filename);
                        requestDir.Method = "STOR";
                        requestDir.Credentials = new NetworkCredential(MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "FTPRisultati", "Utente"), MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "FTPRisultati", "Password"));

                        byte[] f = File.ReadAllBytes(q1);
                        requestDir.ContentLength = f.Length;

                        using (Stream s = requestDir.GetRequestStream())
                        {
                            s.Write(f, 0, f.Length);
                            s.Close();
                        }

                        // PATH: Fine

                        System.Windows.MessageBox.Show("Il file CLASSIFICHE A SQUADRE è stato creato con successo e si trova nella cartella: " + q1);

                    }
                    else
                    {
                        System.Windows.MessageBox.Show(msgOut + ": " + errorOut);
                    }
                }

                // Adds a history row with flag '1', the current local time as yyyy-MM-dd HH:mm:ss,
                // and the coordinator text with commas changed to dots and passed through Safe. It
                // runs whether or not the exports reported a message.
                q = "INSERT INTO PROGRAMMA_FINEGARA (IDGARA, ANNO, GARA, FLAGFINEGARA, ORAEVENTO, COORDINATORE) VALUES (" + MainWindow.glo.idgara.ToString() + ", " + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", '1', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + MainWindow._controller.Safe(tCoordinatore.Text.Replace(",",".")) + "')";
                MainWindow._controller.EseguiQueryGenerica(q);

                // Sets the competition header's flag after the history row is added.
                // aggiornaGriglia reads both.
                q = "UPDATE PROGRAMMA SET FLAGFINEGARA='1' WHERE ID=" + MainWindow.glo.idgara.ToString();
                MainWindow._controller.EseguiQueryGenerica(q);

                aggiornaGriglia();
            }
        }
        /// <summary>
        /// Reads the header's FLAGFINEGARA for the current idgara. "1" shows the reopen button and
        /// hides the end button; any other value, including "0" or empty, does the opposite. It
        /// then binds the full event history. It reads Rows[0], so a PROGRAMMA row for idgara must
        /// exist.
        /// </summary>
        private void aggiornaGriglia()
        {
            string q;

            q = "SELECT FLAGFINEGARA FROM PROGRAMMA WHERE ID=" + MainWindow.glo.idgara.ToString();
            DataTable dati = MainWindow._controller.EseguiQuery(q);

            if (dati.Rows[0][0].ToString() == "1")
            {
                bRiapreGara.Visibility = Visibility.Visible;
                bFineGara.Visibility = Visibility.Hidden;
            }
            else
            {
                bRiapreGara.Visibility = Visibility.Hidden;
                bFineGara.Visibility = Visibility.Visible;
            }


            // Ordered by ORAEVENTO, so the grid lists each end and reopen event in time order.
            // Every click adds a row and none are removed.
            q = "SELECT FLAGFINEGARA, ORAEVENTO, COORDINATORE FROM PROGRAMMA_FINEGARA WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " ORDER BY ORAEVENTO";
            DataTable dati2 = MainWindow._controller.EseguiQuery(q);

            dgFineGara.ItemsSource = dati2.DefaultView;
        }

        private void bTXT_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reopens the competition without any confirmation. It adds a history row with flag '0' in
        /// the same format as bFineGara_Click, clears the header flag, and refreshes the buttons.
        /// </summary>
        private void bRiapreGara_Click(object sender, RoutedEventArgs e)
        {
            string q;

            q = "INSERT INTO PROGRAMMA_FINEGARA (IDGARA, ANNO, GARA, FLAGFINEGARA, ORAEVENTO, COORDINATORE) VALUES (" + MainWindow.glo.idgara.ToString() + ", " + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", '0', '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + MainWindow._controller.Safe(tCoordinatore.Text.Replace(",", ".")) + "')";
            MainWindow._controller.EseguiQueryGenerica(q);

            // Clearing the flag makes aggiornaGriglia show the end button again.
            q = "UPDATE PROGRAMMA SET FLAGFINEGARA='0' WHERE ID=" + MainWindow.glo.idgara.ToString();
            MainWindow._controller.EseguiQueryGenerica(q);

            aggiornaGriglia();
        }

        /// <summary>
        /// Exports the individual HTML rankings, then the team HTML rankings when a team mode is
        /// on. It stops at the first non-empty msgOut, so the success message appears only when
        /// every export that ran returned no message.
        /// </summary>
        private void bGeneraHTML_Click(object sender, RoutedEventArgs e)
        {
            string msgOut = "";
            GestGare25Utility.Class1.EsportaHTML(MainWindow.glo.anno, MainWindow.glo.gara, "1", MainWindow.glo.numeroSerie.ToString(), 0, "", ref msgOut);

            if (msgOut != "")
            {
                System.Windows.MessageBox.Show(msgOut);
            }
            else
            {
                if (MainWindow.glo.squadreNonPrefissate == 1 || MainWindow.glo.squadrePrefissate == 1)
                {
                    // The same msgOut variable is reused. It is still empty here because the else
                    // branch is reached only on success.
                    GestGare25Utility.Class1.EsportaHTML_Squadre(MainWindow.glo.anno, MainWindow.glo.gara, true, "1", MainWindow.glo.numeroSerie.ToString(), "", ref msgOut);

                    if (msgOut != "")
                    {
                        System.Windows.MessageBox.Show(msgOut);
                        // Returning here skips the success message after a team export error.
                        return;
                    }
                }
                System.Windows.MessageBox.Show("I file HTML sono stati creati e si trovano nella cartella C:\\GestGare25\\PagineHTML");
            }
        }

        /// <summary>
        /// Writes the local export files. The result depends only on msgOut: empty shows the
        /// success message, anything else is shown as the error.
        /// </summary>
        private void bGeneraFitavLocale_Click(object sender, RoutedEventArgs e)
        {
            string msgOut = "";

            string[] listaFile = GestGare25Utility.Class1.EsportaTXT_FitavLocale(MainWindow.glo.anno, MainWindow.glo.gara, "1", "9", 0, "", ref msgOut);

            if (msgOut != "")
            {
                System.Windows.MessageBox.Show(msgOut);
            }
            else
                System.Windows.MessageBox.Show("I files per FITAV LOCALE sono stati creati e si trovano nella cartella C:\\GestGare25\\RisFitavLocale");

        }


        /// <summary>
        /// Builds the 12-row balance table from registration, deposit and prize queries, and totals
        /// rows 0-7 into row 9. With modo 1 it also prepares the print data and starts the external
        /// print program. With any other value it only computes. In both cases the result is bound
        /// to DGBilancio.
        /// </summary>
        private void _01_CalcolaBilancioGara(int modo)
        {
            // Captures the print mode when the call starts, so the external process gets the mode
            // that was current at that moment.
            string tipoStampa = MainWindow.glo.tipoStampa;

            int totIscritti = 0;
            decimal cauzione;
            decimal uscCau = 0;
            // Each column is added by name only, so all cells hold strings. That is why the totals
            // loop parses every cell back into a number.
            DataTable dati = new DataTable
            {
                Columns = { { "VOCI BILANCIO" }, { "NUMERO" }, { "ENTRATE" }, { "USCITE" }, { "DIFFERENZA" } }
            };
            // Everything below addresses rows by position, so this order is fixed. Rows 8 and 10
            // are blank spacers. Rows 2, 5 and 6 are not filled here and count as 0 in the totals.
            dati.Rows.Add();
            dati.Rows[0]["VOCI BILANCIO"] = "ISCRIZIONI";
            dati.Rows.Add();
            dati.Rows[1]["VOCI BILANCIO"] = "REISCRIZIONI";
            dati.Rows.Add();
            dati.Rows[2]["VOCI BILANCIO"] = "REINTEGRI";
            dati.Rows.Add();
            dati.Rows[3]["VOCI BILANCIO"] = "CAUZIONI";
            dati.Rows.Add();
            dati.Rows[4]["VOCI BILANCIO"] = "APPLICO RIT. ACCONTO";
            dati.Rows.Add();
            dati.Rows[5]["VOCI BILANCIO"] = "RITENUTA ACCONTO";
            dati.Rows.Add();
            dati.Rows[6]["VOCI BILANCIO"] = "RIMBORSI";
            dati.Rows.Add();
            dati.Rows[7]["VOCI BILANCIO"] = "CAUZIONI PAGATE";
            dati.Rows.Add();
            dati.Rows[8]["VOCI BILANCIO"] = "";
            dati.Rows.Add();
            dati.Rows[9]["VOCI BILANCIO"] = "TOTALE";
            dati.Rows.Add();
            dati.Rows[10]["VOCI BILANCIO"] = "";
            dati.Rows.Add();
            // Row 11 comes after the total and outside the 0-7 loop, so the field service amount
            // never enters TOTALE.
            dati.Rows[11]["VOCI BILANCIO"] = "SERVIZIO CAMPO";

            // First registrations only (REISCRIZIONE='0'). Returns the count, the fee total and
            // the member discount total.
            string q = "SELECT COUNT(*) 'ISCRITTI', SUM(IMPORTO_ISCRIZIONE) 'ISCRIZIONI', SUM(SCONTO_SOCI) 'SCONTOSOCI' FROM gestgaredb.iscrizioni where idgara=" + MainWindow.glo.idgara.ToString() + " AND REISCRIZIONE='0'";
            DataTable datiLetti = MainWindow._controller.EseguiQuery(q);

            decimal swapDecimal, dec1, dec2;
            int intTemp, intTemp2;
            // An aggregate without GROUP BY returns one row even when nothing matches. The SUMs
            // are then DBNull, whose text is empty, so TryParse fails and both amounts become 0.
            if (datiLetti.Rows.Count > 0)
            {
                // DataTable column lookup ignores case, so "Iscritti" finds the ISCRITTI alias.
                dati.Rows[0]["NUMERO"] = datiLetti.Rows[0]["Iscritti"];

                xBool = decimal.TryParse(datiLetti.Rows[0]["Iscrizioni"].ToString(), out swapDecimal);
                xBool = decimal.TryParse(datiLetti.Rows[0]["Scontosoci"].ToString(), out dec1);
                // Net income is fees minus discounts. For example, fees of 500 with discounts of
                // 40 put 460 in ENTRATE.
                dati.Rows[0]["ENTRATE"] = (swapDecimal - dec1);
                // Only first registrations count toward the deposit computed below;
                // re-registrations do not change totIscritti.
                totIscritti = Convert.ToInt32( datiLetti.Rows[0]["Iscritti"].ToString());
            }
            datiLetti.Dispose();


            // Same sums for re-registrations (any REISCRIZIONE other than '0'), placed in row 1.
            q = "SELECT COUNT(*) 'ISCRITTI', SUM(IMPORTO_ISCRIZIONE) 'ISCRIZIONI', SUM(SCONTO_SOCI) 'SCONTOSOCI'  FROM gestgaredb.iscrizioni where idgara=" + MainWindow.glo.idgara.ToString() + " AND REISCRIZIONE<>'0'";
            datiLetti = MainWindow._controller.EseguiQuery(q);
            if (datiLetti.Rows.Count > 0)
            {
                dati.Rows[1]["NUMERO"] = datiLetti.Rows[0]["Iscritti"];
                
                xBool = decimal.TryParse(datiLetti.Rows[0]["Iscrizioni"].ToString(), out swapDecimal);
                xBool = decimal.TryParse(datiLetti.Rows[0]["Scontosoci"].ToString(), out dec1);
                dati.Rows[1]["ENTRATE"] = (swapDecimal - dec1);
            }
            datiLetti.Dispose();

            // Servizio campo: Inizio
            q = "SELECT COUNT(*) 'ISCRITTI', SUM(Importo_Servizio_Campo) 'ServizioCampo' FROM gestgaredb.iscrizioni where idgara=" + MainWindow.glo.idgara.ToString();
            datiLetti = MainWindow._controller.EseguiQuery(q);
            if (datiLetti.Rows.Count > 0)
            {
                dati.Rows[11]["NUMERO"] = datiLetti.Rows[0]["Iscritti"];
                dati.Rows[11]["ENTRATE"] = datiLetti.Rows[0]["ServizioCampo"];

            }
            datiLetti.Dispose();
            // Servizio campo: Fine



            cauzione = 0;
            // The per-competitor deposit comes from the competition header. It stays 0 when the
            // row is missing or the value doesn't parse.
            q = "SELECT * FROM gestgaredb.PROGRAMMA where id=" + MainWindow.glo.idgara.ToString();
            datiLetti = MainWindow._controller.EseguiQuery(q);
            if (datiLetti.Rows.Count > 0)
            {
                xBool = decimal.TryParse(datiLetti.Rows[0]["Importo_Cauzione"].ToString(), out cauzione);
            }
            datiLetti.Dispose();

            // Five first registrations at a 40 deposit give 200. The same amount goes into row 3
            // as income and row 7 as outgoing, so the two cancel in DIFFERENZA.
            uscCau = cauzione * totIscritti;
            dati.Rows[3]["ENTRATE"] = uscCau;
            dati.Rows[7]["USCITE"] = uscCau;

            // Sums number of prizes times prize amount across the joined prize tables for this
            // competition. The result goes into row 4's USCITE.
            q = "SELECT SUM(NUMEROPREMI*IMPORTOPREMIO) 'premi' FROM gestgaredb.PREMI, gestgaredb.PREMI_IMPORTI where idGara=" + MainWindow.glo.idgara.ToString() + " AND PREMI_IMPORTI.IDPREMI=PREMI.ID";
            datiLetti = MainWindow._controller.EseguiQuery(q);
            if (datiLetti.Rows.Count > 0)
            {
                dati.Rows[4]["USCITE"] = datiLetti.Rows[0]["Premi"];
            }
            datiLetti.Dispose();

            // Resets the running totals, because swapDecimal and dec1 still hold values from the
            // queries above.
            swapDecimal = 0;
            dec1 = 0;
            intTemp = 0;
            // Adds up rows 0-7; empty cells parse to 0. For example, income 460 + 90 + 200 = 750
            // and outgoing 300 + 200 = 500 give TOTALE 750, 500 and DIFFERENZA 250.
            for (int i = 0; i <= 7; i++)
            {
                xBool = int.TryParse(dati.Rows[i]["Numero"].ToString(), out intTemp2);
                intTemp = intTemp + intTemp2;

                xBool = decimal.TryParse(dati.Rows[i]["Entrate"].ToString(), out dec2);
                swapDecimal = swapDecimal + dec2; ;

                xBool = decimal.TryParse(dati.Rows[i]["Uscite"].ToString(), out dec2);
                dec1 = dec1 + dec2; ;
            }

            dati.Rows[9]["NUMERO"] = intTemp;
            dati.Rows[9]["ENTRATE"] = swapDecimal;
            dati.Rows[9]["USCITE"] = dec1;
            dati.Rows[9]["DIFFERENZA"] = (swapDecimal - dec1);

            // Printing happens only for modo 1 (bStampaBilancio_Click); button_Click passes 0.
            if (modo == 1)
            {
                // The controller receives the finished table before the external program is
                // started.
                MainWindow._controller._074_StampaBilancioGara(MainWindow.glo.anno, MainWindow.glo.gara, dati);
                // The table always has 12 rows at this point, so this block always runs when modo
                // is 1.
                if (dati.Rows.Count > 0)
                {
                    // Process.Start does not wait for the program to finish, so the wait cursor
                    // lasts only until the launch.
                    Mouse.OverrideCursor = Cursors.Wait;

                    System.Diagnostics.Process pi = new System.Diagnostics.Process();
                    // The print program's path is read from the Path key in the Generale section
                    // of gestgarecstampe.ini.
                    string valore2 = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");

                    pi.StartInfo.FileName = valore2;
                    // Builds pipe-separated fields, for example "0|bilanciogara|0|||ANT" in
                    // preview mode. They are sent as UTF-8 Base64 so the whole string arrives as
                    // one argument, without spaces or quoting issues.
                    byte[] parametri323 = System.Text.Encoding.UTF8.GetBytes("0" + "|bilanciogara" + "|0" + "|" + "|" + tipoStampa);
                    pi.StartInfo.Arguments = Convert.ToBase64String(parametri323);

                    pi.Start();

                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }

            // The grid is bound in both modes, so printing also refreshes what is shown.
            DGBilancio.ItemsSource = dati.DefaultView;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            _01_CalcolaBilancioGara(0);
        }

        private void bStampaBilancio_Click(object sender, RoutedEventArgs e)
        {
            _01_CalcolaBilancioGara(1);
        }

        /// <summary>
        /// Sends the rankings to the remote API. It reads the competition code and returns if there
        /// is none, then builds one classification per group that has ranking rows. It logs in for
        /// a bearer token and posts the individual JSON. When team categories exist, it builds and
        /// posts the team JSON. Each await returns to the UI thread, so the controls read later can
        /// still be accessed.
        /// </summary>
        private async void bFitavAPI_Click(object sender, RoutedEventArgs e)
        {
            // Sets the shared _stoppa_Fitav flag before any other work.
            MainWindow._stoppa_Fitav = true;

            string sql = @"Select Nome1, Localita, Provincia,Indirizzo_Email, Cap,CodiceFiscale,Logo, Codice_Societa from
                                Impostazioni";
            DataTable datiImpostazioni = MainWindow._controller.EseguiQuery(sql);

            // The remote competition code comes from programma2. With no matching row, nothing is
            // built or sent.
            sql = @"Select CompetitionCode from gestgaredb.programma2 where Anno = " + MainWindow.glo.anno + " and Gara = " + MainWindow.glo.gara + " ";
            DataTable datiGara2 = MainWindow._controller.EseguiQuery(sql);
            if (datiGara2.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("Codice gara non inserito");
                return;
            }

            // The header is shared by every group. The definitive and correction boxes are sent as
            // "1" or "0".
            Root classifiche = new Root
            {
                asdCode = MainWindow.glo.codiceSocieta,
                competitionCode = datiGara2.Rows[0][0].ToString().Trim(),
                isDefinitive = chDefinitivi.IsChecked == true ? "1" : "0",
                isCorrection = chCorrezione.IsChecked == true ? "1" : "0",
                classifications = new List<Classification>()
            };

            DataTable dati = new DataTable();
            DataTable datiPatoniAssoluti = new DataTable();
            DataTable datiPatoniAssolutiTotale = new DataTable();
            DataTable datiUltimaEsecuzione = new DataTable();
            DataTable datiRisultatiUltimaEsecuzione = new DataTable();
            DataTable datiClassificheUltimaEsecuzione = new DataTable();

            // Used here only as an existence check; the filled tables are not read.
            bool ret = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref dati, ref datiPatoniAssoluti, ref datiPatoniAssolutiTotale, ref datiUltimaEsecuzione, ref datiRisultatiUltimaEsecuzione, ref datiClassificheUltimaEsecuzione);

            if (ret == false)
            {
                System.Windows.MessageBox.Show("La gara non esiste in archivio");
            }
            else
            {
                DataTable datiClassifiche = new DataTable();

                // Local groups in Gruppo order, which sets the order of the classifications in the
                // JSON.
                sql = @"Select * from gestgaredb.gruppi a where " +
                                " Anno = " + MainWindow.glo.anno +
                                " and Gara = " + MainWindow.glo.gara + " order by Gruppo";
                DataTable datiClassComplete = MainWindow._controller.EseguiQuery(sql);

                for (int ggg = 0; ggg<datiClassComplete.Rows.Count; ggg++)
                {
                    // Ranks one group. numeropiattelli must already hold the series count set by
                    // Page_Loaded.
                    datiClassifiche = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(datiClassComplete.Rows[ggg]["Gruppo"].ToString().Trim()), "1", numeropiattelli.ToString(), 0, "", false, "T", true, -1);

                    // A group with no ranking rows is left out of the payload entirely.
                    if (datiClassifiche.Rows.Count != 0)
                    {
                        Classification classificaunica = new Classification();

                        sql = @"select * from gestgaredb.gruppi_id_fitav where Anno = " + MainWindow.glo.anno +
                                                " and Gara = " + MainWindow.glo.gara + " and Gruppo = " + datiClassComplete.Rows[ggg]["Gruppo"]?.ToString() + " order by Gruppo";
                        DataTable datiClassificaatemp = MainWindow._controller.EseguiQuery(sql);

                        // When the group mapping table has a row, only its first column is sent as
                        // groupIdSIF and the local group fields are null. Otherwise the local
                        // group number, description and specialty are sent and groupIdSIF is null.
                        if (datiClassificaatemp.Rows.Count > 0)
                        {
                            classificaunica = new Classification
                            {
                                groupIdGG = null,
                                groupIdSIF = datiClassificaatemp.Rows[0][0].ToString().Trim(),
                                groupNameGG = null,
                                groupSpecialityGG = null,
                                finalType = datiClassComplete.Rows[ggg]["TipoFinale"].ToString().Trim(),
                                positions = new List<Position>()
                            };
                        }
                        else
                        {
                            classificaunica = new Classification
                            {
                                groupIdGG = datiClassComplete.Rows[ggg]["Gruppo"].ToString().Trim(),
                                groupIdSIF = null,
                                groupNameGG = datiClassComplete.Rows[ggg]["Descrizione"].ToString().Trim(),
                                groupSpecialityGG = MainWindow.glo.specialita,
                                finalType = datiClassComplete.Rows[ggg]["TipoFinale"].ToString().Trim(),
                                positions = new List<Position>()
                            };

                        }

                        // Added before it is filled. The list holds the same object, so the
                        // positions added below appear in the payload.
                        classifiche.classifications.Add(classificaunica);
                        // Rows are taken in the order the ranking returns them, so n is that order
                        // plus one rather than a value read from the table.
                        for (int i = 0; i < datiClassifiche.Rows.Count; i++)
                        {
                            var serie = new List<int>();
                            // Reads Serie1..SerieN, treating empty cells as 0, then pads with
                            // zeros up to 8 entries. With numeropiattelli "3" the list has three
                            // scores followed by five zeros.
                            for (int j = 1; j <= Convert.ToInt32(numeropiattelli); j++)
                            {
                                string colonna = $"Serie{j}";
                                string valoreSerie = datiClassifiche.Rows[i][colonna].ToString();
                                serie.Add(string.IsNullOrWhiteSpace(valoreSerie) ? 0 : Convert.ToInt32(valoreSerie));
                            }
                            for (int k = Convert.ToInt32(numeropiattelli) + 1; k <= 8; k++)
                            {

                                serie.Add(0);
                            }
                            var shootoin = new List<int>();

                            // SerieA holds space-separated values with "+" signs, sent as shoot-in
                            // points. "+2 1" gives [2, 1], and an empty cell gives a single 0.
                            var valori1 = datiClassifiche.Rows[i]["SerieA"].ToString().Trim().Split(' ');
                            for (int j = 0; j < valori1.Length; j++)
                            {
                                shootoin.Add(string.IsNullOrEmpty(valori1[j]) ? 0 : Convert.ToInt32(valori1[j].Replace("+", "")));
                            }

                            // SerieB is parsed the same way and sent as shoot-off points.
                            valori1 = datiClassifiche.Rows[i]["SerieB"].ToString().Trim().Split(' ');
                            var shoot = new List<int>();
                            for (int j = 0; j < valori1.Length; j++)
                            {
                                shoot.Add(string.IsNullOrEmpty(valori1[j]) ? 0 : Convert.ToInt32(valori1[j].Replace("+", "")));
                            }


                            var issf = new List<int>();

                            // Always five ISSF step values, with empty cells sent as 0.
                            for (int jj = 1; jj <= 5; jj++)
                            {
                                string colonna1 = $"ISSF Step {jj}";
                                string valoreISSF = datiClassifiche.Rows[i][colonna1].ToString();
                                issf.Add(string.IsNullOrWhiteSpace(valoreISSF) ? 0 : Convert.ToInt32(valoreISSF));
                            }

                            // Looks up the previous card number from the latest year's record for
                            // this card. When there is none, the card itself is sent as
                            // codeMemberShipCard.
                            string sql2 = "Select Tessera_Precedente from quariza.tiratoritestata where Tessera = '" + MainWindow._controller.Safe(datiClassifiche.Rows[i]["Tessera"].ToString().Trim()) + "' order by Anno desc limit 0,1";
                            DataTable datidaElab = MainWindow._controller.EseguiQuery(sql2);

                            // category is sent only when Qualifica is empty; otherwise it is blank
                            // and the qualification carries the value. An empty TotaleFinale or
                            // TotaleQualifica becomes 0.
                            Position class1 = new Position
                            {
                                n = i + 1,
                                code = datiClassifiche.Rows[i]["Tessera"].ToString().Trim(),
                                codeMemberShipCard = datidaElab.Rows.Count == 0 ? datiClassifiche.Rows[i]["Tessera"].ToString().Trim() : datidaElab.Rows[0][0].ToString().Trim(),
                                category = datiClassifiche.Rows[i]["Qualifica"].ToString().Trim() == "" ? datiClassifiche.Rows[i]["Categoria"].ToString().Trim() : "",
                                qualification = datiClassifiche.Rows[i]["Qualifica"].ToString().Trim(),
                                bibNumber = "",
                                shotgun = "",
                                cartridges = "",
                                calibre = 12,
                                retired = "0",
                                seriePt = serie,
                                shootInPt = shootoin,
                                issfPt = issf,
                                shootOffPt = shoot,
                                finalPt = Convert.ToInt32(datiClassifiche.Rows[i]["TotaleFinale"].ToString().Trim() != "" ? datiClassifiche.Rows[i]["TotaleFinale"].ToString().Trim() : "0"),
                                totPt = Convert.ToInt32(datiClassifiche.Rows[i]["TotaleQualifica"].ToString().Trim() != "" ? datiClassifiche.Rows[i]["TotaleQualifica"].ToString().Trim() : "0"),
                                barragePt = 0
                            };
                            classificaunica.positions.Add(class1);
                             
                        }

                    }
                }

                // Serializes the whole individual payload before the login, so the login step runs
                // only once the payload is built.
                string jSon = MainWindow._controller.json_individuale(classifiche);

                // Login details come from the first row of the API settings table: column 0 is the
                // user name, column 1 the stored password passed through decripta, and column 3
                // the client id.
                string urlo = "Select * from quariza.fitavapi ";
                DataTable dati1 = MainWindow._controller.EseguiQuery(urlo);

                if (dati1.Rows.Count == 0)
                {
                    System.Windows.MessageBox.Show("Impostazioni API Fitav non inserite");
                    return;
                }


                string url = "https://fidis.fitav.it:9090/auth/login";
                string payload = @"{""username"": """ + dati1.Rows[0][0].ToString().Trim()
                                    + @""", ""password"": """ + MainWindow._controller.decripta(dati1.Rows[0][1].ToString().Trim(), "DECRYPTION_KEY_PLACEHOLDER")
                                   + @""", ""clientId"": """ + dati1.Rows[0][3].ToString().Trim() + @"""}";

                // A network failure shows its message and ends the handler. A non-success HTTP
                // status does not throw, and its body is still passed to login.
                using (var client = new HttpClient())
                {
                    var content = new StringContent(payload, Encoding.UTF8, "application/json");

                    string resapi = "";
                    try
                    {
                        HttpResponseMessage response = await client.PostAsync(url, content);
                        resapi = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                        return;
                    }

                    // The token taken from the login reply is used as the bearer token on both the
                    // individual and team posts.
                    AuthResponse modelliSerie = MainWindow._controller.login(resapi);

                    url = "https://fidis.fitav.it:9090/gare/individualResults";
                    payload = jSon;
                    // The server's reply to the individual post is written out through
                    // WriteToFile. The handler goes on to the team section whatever that reply
                    // says.
                    using (var client1 = new HttpClient())
                    {
                        client1.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", modelliSerie.Token);
                        var contentCla = new StringContent(payload, Encoding.UTF8, "application/json");
                        string result1 = "";
                        try
                        {
                            HttpResponseMessage response1 = await client1.PostAsync(url, contentCla);
                            result1 = await response1.Content.ReadAsStringAsync();
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                            return;
                        }
                        MainWindow._controller.WriteToFile(result1);
                    }

                    //Squadre
                    try
                    {
                        // Lists the distinct non-empty team categories of this competition.
                        // Without any, no team payload is built or sent. Any exception in this
                        // block shows its message and skips "Elaborazione completata".
                        sql = @"Select Cat_Squadra from gestgaredb.iscrizioni where " +
                            " Anno = " + MainWindow.glo.anno + " and Gara = " + MainWindow.glo.gara + " and Cat_Squadra <> '' and Cat_Squadra is not null group by Cat_Squadra order by Cat_Squadra ";
                        var datiSquadraCategoria = MainWindow._controller.EseguiQuery(sql);

                        if (datiSquadraCategoria.Rows.Count > 0)
                        {
                            // Uses the same header values as the individual payload.
                            RootSq classificheTeam = new RootSq
                            {
                                asdCode = MainWindow.glo.codiceSocieta,
                                competitionCode = datiGara2.Rows[0][0].ToString().Trim(),
                                isDefinitive = chDefinitivi.IsChecked == true ? "1" : "0",
                                isCorrection = chCorrezione.IsChecked == true ? "1" : "0",
                                classifications = new List<ClassificationSq>()
                            };
                            // The overall team ranking is sent as group "300". Each category group
                            // below takes the next number: categories A and B become 301
                            // "CATEGORIA A" and 302 "CATEGORIA B".
                            ClassificationSq classificaTeam1 = new ClassificationSq
                            {
                                groupIdGG = "300",
                                groupNameGG = "GENERALE SQUADRE",
                                groupSpecialityGG = MainWindow.glo.specialita,
                                teamPosition = new List<TeamPositionSq>(),
                            };
                            classificheTeam.classifications.Add(classificaTeam1);

                            // An empty category argument requests the overall team ranking.
                            var datiSquadra = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true, "1", numeropiattelli, "");

                            // Rows with text in column 1 become team positions; rows with an empty
                            // column 1 are members. The first inner loop adds the next team row at
                            // or after i. The second loop attaches the member rows before it and
                            // then moves i to that team row. With rows m, m, T1, m, T2, members 0
                            // and 1 go to T1 and member 3 goes to T2.
                            for (int i = 0; i < datiSquadra.Rows.Count; i++)
                            {
                                TeamPositionSq Pos1 = new TeamPositionSq();
                                for (int k = i; k < datiSquadra.Rows.Count; k++)
                                {
                                    if (datiSquadra.Rows[k][1].ToString().Trim() != "")
                                    {
                                        sql = @"Select Societa from gestgaredb.iscrizioni where " +
                                        " Anno = " + MainWindow.glo.anno + " and Gara = " + MainWindow.glo.gara + " and Squadra = '" + MainWindow._controller.Safe(datiSquadra.Rows[k][1].ToString().Trim())
                                        + "' and " + "Cat_Squadra = '" + MainWindow._controller.Safe(datiSquadra.Rows[k]["Categoria_Squadra"].ToString().Trim()) + "'" + " group by Societa";

                                        var datiSocieta = MainWindow._controller.EseguiQuery(sql);
                                        string asd_teamasd = null;
                                        // teamAsd is set only when the team's registrations name
                                        // exactly one club; with none or several it is null.
                                        if (datiSocieta.Rows.Count > 0)
                                        {
                                            if (datiSocieta.Rows.Count == 1)
                                            {
                                                asd_teamasd = datiSocieta.Rows[0][0].ToString().Trim();
                                            }
                                        }
                                        var seriesq = new List<int>();
                                        // Team series are not padded to 8, unlike the individual
                                        // series.
                                        for (int j = 1; j <= Convert.ToInt32(numeropiattelli); j++)
                                        {
                                            seriesq.Add(Convert.ToInt32(datiSquadra.Rows[k]["Serie" + j]));
                                        }

                                        Pos1 = new TeamPositionSq
                                        {
                                            n = Convert.ToInt32(datiSquadra.Rows[k][0].ToString().Trim()),
                                            teamPt = datiSquadra.Rows[k]["Totale"].ToString().Trim(),
                                            teamCode = datiSquadra.Rows[k]["Squadra"].ToString().Trim(),
                                            teamAsd = asd_teamasd,
                                            teamCategory = datiSquadra.Rows[k]["Categoria_Squadra"].ToString().Trim(),
                                            teamSeriePt = seriesq,
                                            teamShootInPt = new List<int>(),
                                            teamShootOffPt = new List<int>(),
                                            shootersDetail = new List<ShooterDetailSq>(),
                                        };

                                        classificaTeam1.teamPosition.Add(Pos1);
                                        break;
                                    }
                                }
                                // Stops at the next team row and moves i to it, so the outer i++
                                // continues after that team.
                                for (int k = i; k < datiSquadra.Rows.Count; k++)
                                {
                                    if (datiSquadra.Rows[k][1].ToString().Trim() != "")
                                    {
                                        i = k;
                                        break;
                                    }


                                    var series = new List<int>();
                                    for (int j = 1; j <= Convert.ToInt32(numeropiattelli); j++)
                                    {
                                        string colonna = $"Serie{j}";
                                        string valoreSerie = datiSquadra.Rows[k][colonna].ToString();
                                        series.Add(string.IsNullOrWhiteSpace(valoreSerie) ? 0 : Convert.ToInt32(valoreSerie));

                                    }
                                    for (int j = Convert.ToInt32(numeropiattelli) + 1; j <= 8; j++)
                                    {

                                        series.Add(0);
                                    }

                                    // Same previous-card lookup as for individual positions.
                                    sql = "Select Tessera_Precedente from quariza.tiratoritestata where Tessera = '" + MainWindow._controller.Safe(datiSquadra.Rows[k]["Tessera"].ToString().Trim()) + "' order by Anno desc limit 0,1";
                                    DataTable datidaElab1 = MainWindow._controller.EseguiQuery(sql);



                                    // Member totPt comes from the row's Totale. Shoot-in and
                                    // shoot-off lists are always sent empty for team members.
                                    ShooterDetailSq Pos2 = new ShooterDetailSq
                                    {
                                        code = datiSquadra.Rows[k]["Tessera"].ToString().Trim(),
                                        codeMC = datidaElab1.Rows.Count == 0 ? datiSquadra.Rows[k]["Tessera"].ToString().Trim() : datidaElab1.Rows[0][0].ToString().Trim(),
                                        category = datiSquadra.Rows[k]["Qualifica"].ToString().Trim() == "" ? datiSquadra.Rows[k]["Categoria"].ToString().Trim() : "",
                                        qualification = datiSquadra.Rows[k]["Qualifica"].ToString().Trim(),
                                        seriePt = series,
                                        shootInPt = new List<int>(),
                                        shootOffPt = new List<int>(),
                                        totPt = Convert.ToInt32(datiSquadra.Rows[k]["Totale"].ToString().Trim()),
                                        retired = "0",
                                        shotgun = "",
                                        cartridges = "",
                                        calibre = 12,
                                        bibNumber = ""
                                    };
                                    Pos1.shootersDetail.Add(Pos2);
                                }
                            }


                            // Each category gets its own group, filled from a ranking for that
                            // category alone.
                            for (int j = 0; j < datiSquadraCategoria.Rows.Count; j++)
                            {
                                var classificaTeam2 = new ClassificationSq
                                {
                                    groupIdGG = (300 + j + 1).ToString().Trim(),
                                    groupNameGG = "CATEGORIA " + datiSquadraCategoria.Rows[j][0].ToString().Trim(),
                                    groupSpecialityGG = MainWindow.glo.specialita,
                                    teamPosition = new List<TeamPositionSq>(),
                                };
                                // The group is added before its rows are checked, so a category
                                // whose ranking has one row or none is sent with no positions.
                                classificheTeam.classifications.Add(classificaTeam2);

                                datiSquadra = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true, "1", numeropiattelli, datiSquadraCategoria.Rows[j][0].ToString().Trim());

                                // Uses the same team-row and member-row pairing as the overall
                                // ranking above, this time adding teams to classificaTeam2.
                                if (datiSquadra.Rows.Count > 1)
                                {
                                    for (int i = 0; i < datiSquadra.Rows.Count; i++)
                                    {
                                        TeamPositionSq Pos2 = new TeamPositionSq();
                                        for (int k = i; k < datiSquadra.Rows.Count; k++)
                                        {
                                            if (datiSquadra.Rows[k][1].ToString().Trim() != "")
                                            {
                                                sql = @"Select Societa from gestgaredb.iscrizioni where " +
                                                      " Anno = " + MainWindow.glo.anno + " and Gara = " + MainWindow.glo.gara + " and Squadra = '" + MainWindow._controller.Safe(datiSquadra.Rows[k]["Squadra"].ToString().Trim())
                                                      + "' and " + "Cat_Squadra = '" + MainWindow._controller.Safe(datiSquadra.Rows[k]["Categoria_Squadra"].ToString().Trim()) + "'" + " group by Societa";

                                                var datiSocieta = MainWindow._controller.EseguiQuery(sql);
                                                string asd_teamasd = null;
                                                if (datiSocieta.Rows.Count > 0)
                                                {
                                                    if (datiSocieta.Rows.Count == 1)
                                                    {
                                                        asd_teamasd = datiSocieta.Rows[0][0].ToString().Trim();
                                                    }
                                                }

                                                var seriesq = new List<int>();
                                                for (int jj = 1; jj <= Convert.ToInt32(numeropiattelli); jj++)
                                                {
                                                    seriesq.Add(Convert.ToInt32(datiSquadra.Rows[k]["Serie" + jj]));
                                                }


                                                Pos2 = new TeamPositionSq
                                                {
                                                    n = Convert.ToInt32(datiSquadra.Rows[k][0].ToString().Trim()),
                                                    teamPt = datiSquadra.Rows[k]["Totale"].ToString().Trim(),
                                                    teamCode = datiSquadra.Rows[k]["Squadra"].ToString().Trim(),
                                                    teamAsd = asd_teamasd,
                                                    teamCategory = datiSquadra.Rows[k]["Categoria_Squadra"].ToString().Trim(),
                                                    teamSeriePt = seriesq,
                                                    teamShootInPt = new List<int>(),
                                                    teamShootOffPt = new List<int>(),
                                                    shootersDetail = new List<ShooterDetailSq>(),
                                                };

                                                classificaTeam2.teamPosition.Add(Pos2);
                                                break;
                                            }
                                        }
                                        for (int k = i; k < datiSquadra.Rows.Count; k++)
                                        {
                                            if (datiSquadra.Rows[k][1].ToString().Trim() != "")
                                            {
                                                i = k;
                                                break;
                                            }

                                            var series = new List<int>();
                                            for (int jj = 1; jj <= Convert.ToInt32(numeropiattelli); jj++)
                                            {
                                                string colonna = $"Serie{jj}";
                                                string valoreSerie = datiSquadra.Rows[k][colonna].ToString();
                                                series.Add(string.IsNullOrWhiteSpace(valoreSerie) ? 0 : Convert.ToInt32(valoreSerie));
                                            }
                                            for (int jj = Convert.ToInt32(numeropiattelli) + 1; jj <= 8; jj++)
                                            {

                                                series.Add(0);
                                            }

                                            sql = "Select Tessera_Precedente from quariza.tiratoritestata where Tessera = '" + MainWindow._controller.Safe(datiSquadra.Rows[k]["Tessera"].ToString().Trim()) + "' order by Anno desc limit 0,1";
                                            DataTable datidaElab1 = MainWindow._controller.EseguiQuery(sql);



                                            ShooterDetailSq Pos4 = new ShooterDetailSq
                                            {
                                                code = datiSquadra.Rows[k]["Tessera"].ToString().Trim(),
                                                codeMC = datidaElab1.Rows.Count == 0 ? datiSquadra.Rows[k]["Tessera"].ToString().Trim() : datidaElab1.Rows[0][0].ToString().Trim(),
                                                category = datiSquadra.Rows[k]["Qualifica"].ToString().Trim() == "" ? datiSquadra.Rows[k]["Categoria"].ToString().Trim() : "",
                                                qualification = datiSquadra.Rows[k]["Qualifica"].ToString().Trim(),
                                                seriePt = series,
                                                shootInPt = new List<int>(),
                                                shootOffPt = new List<int>(),
                                                totPt = Convert.ToInt32(datiSquadra.Rows[k]["Totale"].ToString().Trim()),
                                                retired = "0",
                                                shotgun = "",
                                                cartridges = "",
                                                calibre = 12,
                                                bibNumber = ""
                                            };
                                            Pos2.shootersDetail.Add(Pos4);
                                        }
                                    }
                                }
                            }

                            // The team payload covers the overall group and every category group
                            // together.
                            jSon = MainWindow._controller.json_squadra(classificheTeam);

                            url = "https://fidis.fitav.it:9090/gare/teamResults";
                            payload = jSon;
                            // This post has no try of its own, so any failure goes to the outer
                            // catch. Both the JSON sent and the server reply are written out
                            // through WriteToFile.
                            using (var client2 = new HttpClient())
                            {
                                client2.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", modelliSerie.Token);
                                var contentCla = new StringContent(payload, Encoding.UTF8, "application/json");
                                HttpResponseMessage response1 = await client2.PostAsync(url, contentCla);
                                string result1 = await response1.Content.ReadAsStringAsync();
                                MainWindow._controller.WriteToFile(jSon);
                                MainWindow._controller.WriteToFile(result1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(ex.Message);
                        return;
                    }

                    // Reached only after the individual post and the team section have finished
                    // without an exception. HTTP error replies do not stop it.
                    System.Windows.MessageBox.Show("Elaborazione completata");
                }
            }
        }
    }


}
