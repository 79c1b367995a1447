/*
 * Drives the prize-management page: it searches prize receipts for a race and shooter, records
 * payments with a tablet signature, reverses payments, prints receipts and lists, and edits
 * settings and fiscal-year thresholds. Every read and write goes through MainWindow._controller
 * with SQL text built from the page's fields. Each print first inserts a StampeTestata row and
 * reads back the newest id. It then starts the external print program named in
 * gestgarecstampe.ini, passing one Base64 argument that holds the id and the print type. The
 * static fields carry values in and out of the search and payment dialogs, and clicksingolo
 * decides whether single-click or double-click handlers act on the receipts grid.
 */
using GestGareC_Controller;
using GestGareC_Model;
using GestGareC_View.Resources;
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per gp.xaml
    /// </summary>
    public partial class GP : System.Windows.Controls.Page
    {
        private UserController _controller;
        /// <summary>
        /// Race year, race number and description chosen in RicercaGareGP, read back by
        /// bCerca_Click after the dialog closes. Being static, they are reached as GP.anno etc.
        /// without an instance of this page.
        /// </summary>
        public static string anno = "";
        public static string gara = "";
        public static string denominazione = "";
        /// <summary>
        /// Payment results read after PagamentoPremio closes. An empty modalita means no payment
        /// was made and the payment flow stops. The four amounts go into the signature-pad text and
        /// into the gestpremi.movimenti row.
        /// </summary>
        public static string modalita = "";
        public static decimal imponibile = 0;
        public static decimal ritenuta = 0;
        public static decimal reintegro = 0;
        public static decimal netto = 0;
        /// <summary>
        /// One-row summary shown in dgRiepilogo, cleared and refilled by creariepilogo each time
        /// the receipts are reloaded.
        /// </summary>
        public DataTable dtRiepilogo = new DataTable();

        /// <summary>
        /// The two summary columns are added once here. creariepilogo fills them by position: index
        /// 0 gets the sum paid today, index 1 gets the sum still to pay.
        /// </summary>
        public GP()
        {
            InitializeComponent();
            dtRiepilogo.Columns.Add("Premi giornalieri pagati");
            dtRiepilogo.Columns.Add("Premi da pagare");

        }
        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Italian culture for both UI and formatting. After this, decimal.ToString writes a
            // comma as decimal separator, which is why the SQL inserts below replace "," with ".".
            CultureInfo ci = new CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            // ci is the same object already assigned to the thread, so this pattern takes effect.
            // DatePicker text such as the "dd/MM/yyyy" strings loaded in
            // dgAnnoFiscale_MouseDoubleClick is parsed with it.
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            // All visible captions come from the localized Resource strings, tab by tab, replacing
            // whatever the XAML holds.
            TabGestionePremi.Header = Resource.Gestione_Premi;
            lTiratore.Content = Resource.Tiratore;
            lTessera.Content = Resource.Tessera;
            lAnno_Gara.Content = Resource.Anno___Gara;
            bCerca.Content = Resource.Cerca_Gara;
            lStato.Content = Resource.Stato;
            bCercaPremi.Content = Resource.Cerca;


            TabListaPremi.Header = Resource.Lista_Premi;

            TabSituazioneTiratore.Header = Resource.Situazione_Tiratore;

            lTiratore2.Content = Resource.Tiratore;
            lTessera2.Content = Resource.Tessera;
            lGaredal.Content = Resource.Gare_dal___;
            lGareal.Content = Resource.Gare_al___;
            bCercaSituazioneTiratore.Content = Resource.Cerca;

            TabPremiPagati.Header = Resource.Premi_Pagati;
            lPagamentodal.Content = Resource.Pagamento_dal___;
            lal.Content = Resource.al___;
            lTiratore3.Content = Resource.Tiratore;
            lTessera3.Content = Resource.Tessera;
            bCercaPremiPagati.Content = Resource.Cerca;
            bStampaPremiPagati.Content = Resource.Stampa;
            bStorna.Content = Resource.Storna;

            TabStampe.Header = Resource.Stampe;
            lAnno.Content = Resource.Anno;
            lMese.Content = Resource.Mese;
            bStampaF24.Content = Resource.Stampa;

            TabImpostazioni.Header = Resource.Impostazioni;
            chClickSingolo.Content = Resource.Un_solo_click_per_selezione;
            lCodiceTributo.Content = Resource.Codice_Tributo;
            chCalcolaRitenuta.Content = Resource.Calcola_la_ritenuta;
            bSalvaImpostazioni.Content = Resource.Salva_Impostazioni;
            TNuovo.Text = Resource.Nuovo;
            TSalva.Text = Resource.Salva;
            TElimina.Text = Resource.Elimina;
            lAnnoFiscale.Content = Resource.Anno_Fiscale;
            lDataInizioValidità.Content = Resource.Data_Inizio_Validità;
            lDataFineValidità.Content = Resource.Data_Fine_Validità;
            l_Non_calcolare_la_ritenuta_se_il_cumulativo_annuo_è_inferiore_a.Content = Resource.Non_calcolare_la_ritenuta_se_il_comulativo_annuo_è_inferiore_a___;
           
            // Settings are read before anything else so clicksingolo is set before the receipts
            // grid can be clicked; the fiscal-year grid is then filled and warns if the current
            // year has no row.
            leggiimpostazioni();

            popolaannofiscale();
        }

        private void cbElencoGare_Loaded(object sender, RoutedEventArgs e)
        {

        }

       
        private void bCercaGare_Click(object sender, RoutedEventArgs e)
        {

        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Builds the summary row in two queries. The first sums non-cancelled gestpremi.movimenti
        /// amounts whose premi row has today's DataPagamento. The second sums ImportoPremio of
        /// gestgaredb.ricevutepremi rows that have no non-cancelled movimento, filtered like
        /// caricapremi.
        /// </summary>
        private void creariepilogo()
        {
            string query = "select sum(b.Importo) from gestpremi.premi a, gestpremi.movimenti b \r\n                   where DataPagamento = DATE(NOW())\r\n                   and a.anno = b.anno and a.progressivo = b.progressivo and a.tipo = b.tipo and annullato = 'N'";
            DataTable dtDaPagare = MainWindow._controller.EseguiQuery(query);
            // The race filter is added only when tAnno has text and ends with " and " so the NOT
            // EXISTS clause can follow. With tAnno empty the WHERE starts directly at NOT EXISTS.
            // The name and card filters use LIKE '%text%', so empty boxes match every row.
            query = "select sum(a.ImportoPremio) from gestgaredb.ricevutepremi a where \r\n                " +((tAnno.Text != "")? " a.AnnoGara = '" + MainWindow._controller.Safe(tAnno.Text) + "' and a.Gara = '" + MainWindow._controller.Safe(tGara.Text) + "' and " :"") + " \r\n                not exists (select * from gestpremi.movimenti b where \r\n                a.Anno = b.Anno and a.Progressivo = b.Progressivo and a.Tipo = b.Tipo \r\n                and b.Annullato = 'N') ";
            query += " and CONCAT(Cognome, ' ', Nome) like '%" + MainWindow._controller.Safe(tTiratore.Text) + "%' ";
            query += " and Tessera like '%" + MainWindow._controller.Safe(tTessera.Text) + "%' ";
            DataTable dtPagati = MainWindow._controller.EseguiQuery(query);
            dtRiepilogo.Rows.Clear();
            DataRow dr = dtRiepilogo.NewRow();
            // SUM over no rows returns NULL, which ToString turns into an empty string; it is
            // shown as "0,00". For example, with no payments today column 0 reads "0,00".
            dr[0] = (dtDaPagare.Rows[0][0].ToString().Trim() == "") ? "0,00": dtDaPagare.Rows[0][0].ToString().Trim();
            dr[1] = (dtPagati.Rows[0][0].ToString().Trim() == "") ? "0,00": dtPagati.Rows[0][0].ToString().Trim();
            dtRiepilogo.Rows.Add(dr);
            // Rebinding the view each time makes the grid show the freshly cleared and refilled
            // single row.
            dgRiepilogo.ItemsSource= dtRiepilogo.DefaultView;

        }
        /// <summary>
        /// Shows only fiscal-year rows whose anno is the current year, newest DataInizio first,
        /// with dates preformatted as dd/MM/yyyy strings. Column 1 is the cumulative taxable
        /// threshold that dgAnnoFiscale_MouseDoubleClick copies back into tRitenuta.
        /// </summary>
        private void popolaannofiscale()
        {
            string query = "Select anno 'Anno Fiscale', Ritenuta 'Cumulo Imponibile per esenzione', date_format(DataInizio,'%d/%m/%Y') 'Valido dal', date_format(DataFine,'%d/%m/%Y') 'Al' from gestpremi.annofiscale where Anno = YEAR(NOW()) order by DataInizio DESC";
            DataTable database = MainWindow._controller.EseguiQuery(query);
            dgAnnoFiscale.ItemsSource = database.DefaultView;
            // No row for the current year only raises a reminder; the grid is still bound, empty.
            if (database.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("Impostare i dati dell'anno fiscale in 'Impostazioni'");
            }
        }
        /// <summary>
        /// Reads gestpremi.impostazioni positionally. Column 0 is the withholding flag, column 1
        /// the tax code and column 3 the single-click flag, each stored as "1" or anything else.
        /// Column 2, written by bSalvaImpostazioni_Click, is not read back here. With no rows every
        /// control keeps its XAML default.
        /// </summary>
        private void leggiimpostazioni()
        {
            string query = "select * from gestpremi.impostazioni";
            DataTable dtImpostazioni = MainWindow._controller.EseguiQuery(query);
            if (dtImpostazioni.Rows.Count > 0)
            {
                chCalcolaRitenuta.IsChecked = (dtImpostazioni.Rows[0][0].ToString().Trim() == "1")? true:false;
                tCodiceTributo.Text = dtImpostazioni.Rows[0][1].ToString().Trim();
                // tRitenuta is emptied rather than filled; the same box is used for the
                // fiscal-year threshold in the Impostazioni tab.
                tRitenuta.Text = "";
                chClickSingolo.IsChecked = (dtImpostazioni.Rows[0][3].ToString().Trim() == "1") ? true : false;
                // clicksingolo is the switch tested by the grid handlers: true enables the
                // single-click handlers and makes the double-click handler return at once.
                clicksingolo = (dtImpostazioni.Rows[0][3].ToString().Trim() == "1") ? true : false;
            }
        }
        /// <summary>
        /// Opens the race search dialog and copies its result into the filter boxes used by
        /// caricapremi, caricalistapremi and creariepilogo.
        /// </summary>
        private void bCerca_Click(object sender, RoutedEventArgs e)
        {
            // The statics are cleared first, so if the dialog sets nothing the boxes end up empty
            // and the queries search every race.
            anno = "";
            gara = "";
            denominazione = "";
            RicercaGareGP ricercaGare = new RicercaGareGP();
            ricercaGare.ShowDialog();
            tAnno.Text = anno;
            tGara.Text = gara;
            lDenominazione.Content = denominazione;
        }
       
        /// <summary>
        /// Loads the receipts grid and then refreshes the summary. The row layout is what the click
        /// handlers read by index: 0 Anno, 1 Progressivo, 2 Tipo, 4 Cognome, 5 Nome, 9 Status.
        /// </summary>
        private void caricapremi()
        {
            string query = "";
            // Status is "OK" when a non-cancelled movimento exists for the receipt's Anno,
            // Progressivo and Tipo with a matching premi row, otherwise "NO". The click handlers
            // branch on this value.
            query = "Select Anno, Progressivo, Tipo, DescrizioneGruppo 'Premio', Cognome, Nome, Tessera,  ImportoPremio 'Importo Netto',DenominazioneGara 'Descrizione Gara', IF(\r\n                    EXISTS(\r\n                        SELECT 1\r\n                        FROM gestpremi.movimenti b\r\n                        JOIN gestpremi.premi c\r\n                          ON b.Tipo = c.Tipo\r\n                         AND b.Anno = c.Anno\r\n                         AND b.Progressivo = c.Progressivo\r\n                        WHERE a.Anno = b.Anno\r\n                          AND a.Progressivo = b.Progressivo\r\n                          AND a.Tipo = b.Tipo\r\n                          AND b.Annullato = 'N'\r\n                    ), \r\n                    'OK', \r\n                    'NO'\r\n                ) AS `Status`, Imponibile, Imposta, Reintegro  from gestgaredb.ricevutepremi a ";
            // c holds the connector for the next clause. Without a race filter the name clause
            // opens the WHERE; with one, the race clause opens it and c becomes " and ".
            string c = "where";
            if (tAnno.Text != "")
            {
                query = query + " where AnnoGara = '" + MainWindow._controller.Safe(tAnno.Text) + "' and Gara = '" + MainWindow._controller.Safe(tGara.Text) + "'";
                c = " and ";
            }

            query = query + c + " CONCAT(Cognome, ' ', Nome) like '%" + MainWindow._controller.Safe(tTiratore.Text) + "%' ";
            query = query + " and Tessera like '%" + MainWindow._controller.Safe(tTessera.Text) + "%' ";
            // Order: race, then group, then highest taxable amount first within a group.
            query += " order by AnnoGara, Gara,Gruppo, Imponibile DESC";
            
            DataTable database = MainWindow._controller.EseguiQuery(query);
            dgElencoRicevute.ItemsSource = database.DefaultView;
            // Called after binding so the summary uses the same filter boxes as the grid just
            // loaded.
            creariepilogo();
        }
        /// <summary>
        /// Fills the Lista Premi tab by joining receipts with the race programme and the entries.
        /// Entries are matched on progressivo and re-entry number, so each receipt brings its
        /// category and qualification. Pagato shows "Pagato" if any non-cancelled movimento exists
        /// for the receipt.
        /// </summary>
        private void caricalistapremi()
        {
            string query = "SELECT a.Cognome, a.Nome, c.Categoria, c.Qualifica, a.Imponibile, a.Imposta, a.Reintegro, a.ImportoPremio ,\r\n            IF((select Anno from gestpremi.movimenti d where d.Anno = a.Anno and d.Progressivo = a.Progressivo and d.Tipo = a.Tipo and d.Annullato = 'N' limit 0,1) is not null, \r\n            'Pagato','NO' ) 'Pagato'\r\n            FROM gestgaredb.ricevutepremi a, gestgaredb.programma b , gestgaredb.iscrizioni c\r\n            where a.AnnoGara = b.Anno and a.Gara = b.Gara and c.Anno = a.AnnoGara and c.Gara = a.Gara and c.Progressivo = a.ProgressivoIscrizione and c.Reiscrizione = a.ReiscrizioneIscrizione";
            // Only the race filter applies here; the shooter and card boxes are ignored by this
            // list.
            if (tAnno.Text != "")
            {
                query = query + " and a.AnnoGara = '" + MainWindow._controller.Safe(tAnno.Text) + "' and a.Gara = '" + MainWindow._controller.Safe(tGara.Text) + "'";
             
            }
            DataTable database = MainWindow._controller.EseguiQuery(query);
            dgListaPremi.ItemsSource = database.DefaultView;
        }
        
        /// <summary>
        /// Search button: checks the licence table, then loads both the receipts grid and the prize
        /// list.
        /// </summary>
        private void bCercaPremi_Click(object sender, RoutedEventArgs e)
        {
            //attivo licenza
            string query = "Select * from gestpremi.Licenza";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            // With no licence row the user is asked for a code. A correct code stores the cripta
            // result of the marker text, with quotes escaped for the SQL literal.
            if (dt.Rows.Count == 0)
            {
                System.Windows.MessageBox.Show("ATTENZIONE == Inserire codice di licenza");
                PasswordBoxDialog dialog = new PasswordBoxDialog("Inserire il codice di licenza", "string");
                dialog.ShowDialog();
                if (PasswordBoxDialog.risultato != "")
                {
                    //controllo il codice
                    string codice = "HS" + DateTime.Now.ToString("dd").Substring(0, 1) + "SAV" + DateTime.Now.ToString("dd").Substring(1, 1); ;
                    // The expected code is rebuilt from the current day of the month each time. A
                    // mismatch shows a message and returns before anything is loaded.
                    if (PasswordBoxDialog.risultato != codice)
                    {
                        System.Windows.MessageBox.Show("Licenza non valida!");
                        return;
                    }
                    else
                    {
                        query = "insert into gestpremi.licenza values ('" + MainWindow._controller.cripta("LICENZAVALIDA", "LICENSE_KEY_PLACEHOLDER").Replace("'", "\\'") + "')";
                        MainWindow._controller.EseguiQueryGenerica(query);
                    }
                }
            }
            else
            {
                // An existing row is decrypted with the same key used by cripta when storing it.
                // Only the exact marker text counts as valid; otherwise the same code prompt as
                // above is shown.
                string risultato = MainWindow._controller.decripta(dt.Rows[0][0].ToString().Trim(), "LICENSE_KEY_PLACEHOLDER");
                if (risultato != "LICENZAVALIDA")
                {
                    PasswordBoxDialog dialog = new PasswordBoxDialog("Inserire il codice di licenza", "string");
                    dialog.ShowDialog();
                    if (PasswordBoxDialog.risultato != "")
                    {
                        //controllo il codice
                        string codice = "HS" + DateTime.Now.ToString("dd").Substring(0, 1) + "SAV" + DateTime.Now.ToString("dd").Substring(1, 1); ;
                        if (PasswordBoxDialog.risultato != codice)
                        {
                            System.Windows.MessageBox.Show("Licenza non valida!");
                            return;
                        }
                        else
                        {
                            query = "insert into gestpremi.licenza values ('" + MainWindow._controller.cripta("LICENZAVALIDA", "LICENSE_KEY_PLACEHOLDER").Replace("'", "\\'") + "')";
                            MainWindow._controller.EseguiQueryGenerica(query);
                        }
                    }
                }

            }
            caricapremi();
            caricalistapremi();
        }
        /// <summary>
        /// Double-click on the receipts grid, active only when single-click mode is off. A paid row
        /// prints its receipt. An unpaid row runs payment, signature capture, database recording
        /// and receipt printing, then reloads both grids. Any exception is shown in a message box.
        /// </summary>
        private void dgElencoRicevute_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
             string tipoStampa = MainWindow.glo.tipoStampa;
            // tipoStampa is read before this return, so MainWindow.glo must be set even when the
            // handler does nothing.
            if (clicksingolo) return;
            try
            {
                var source = e.MouseDevice.DirectlyOver as FrameworkElement;
                // Acts only when the double-click landed on a cell's content, not on empty grid
                // space, and exactly one row is selected.
                if (source != null && source.Parent is System.Windows.Controls.DataGridCell)
                {
                    //ho fatto click su una cella della griglia non sulla riga vuota della griglia
                    var dg = sender as DataGrid;
                    if (dg != null && dg.SelectedItems != null && dg.SelectedItems.Count == 1)
                    {
                        var dr = dg.SelectedItem as DataRowView;
                        if (dr != null)
                        {
                            DataRow DR = dr.Row;
                            // Indexes follow the caricapremi column order; index 9 is the computed
                            // Status column.
                            string Anno = DR.ItemArray[0].ToString().Trim();
                            string Progressivo = DR.ItemArray[1].ToString().Trim();
                            string Tipo = DR.ItemArray[2].ToString().Trim();
                            string Cognome = DR.ItemArray[4].ToString().Trim();
                            string Nome = DR.ItemArray[5].ToString().Trim();
                            string Pagato = DR.ItemArray[9].ToString().Trim();

                            // A paid receipt only reprints. The StampeTestata description is
                            // Anno-Progressivo-Tipo, for example "2-15-A" built from Anno "2",
                            // Progressivo "15" and Tipo "A".
                            if (Pagato == "OK")
                            {
                                //premio già pagato, stampo la ricevuta
                                string query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('" + MainWindow._controller.Safe(Anno + "-" + Progressivo + "-" + Tipo) + "','ricevutagestpremi')";
                                bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
                                // The new header id is taken as the highest id in the table, so it
                                // relies on no other insert landing between these two calls.
                                DataTable dtStampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                              

                                Process proc = new Process();
                                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                                string firma = AppDomain.CurrentDomain.BaseDirectory + "\\firme\\";
                                proc.StartInfo.FileName = path;
                                // The argument is "id|ricevutagestpremi|logo|signature
                                // folder|tipoStampa", UTF-8 encoded and then Base64, so separators
                                // and spaces pass as one command-line token. The signature folder
                                // is the application's firme directory, where the captured
                                // signature files are stored.
                                byte[] data = System.Text.Encoding.UTF8.GetBytes(dtStampetestata.Rows[0][0].ToString().Trim() + "|ricevutagestpremi|" + logo+ "|" + firma + "|" + tipoStampa);
                                proc.StartInfo.Arguments = Convert.ToBase64String(data);
                                proc.Start();
                                return;
                            }
                            else
                            {
                                // Results are cleared before the dialog so leftovers from an
                                // earlier payment cannot be mistaken for a new one.
                                modalita = "";
                                imponibile = 0;
                                ritenuta = 0;
                                reintegro = 0;
                                netto = 0;

                                PagamentoPremio pagamento = new PagamentoPremio(Anno, Progressivo, Tipo);
                                pagamento.ShowDialog();
                            }
                                
                            // Empty modalita after the dialog means no payment method was chosen;
                            // nothing is written.
                            if(modalita =="")
                            {
                                return;
                            }

                            // The first tablet found is used. With none, a message is shown and
                            // nothing is recorded.
                            var devices = new wgssSTU.UsbDevices();
                            if (devices.Count > 0)
                            {
                                // A leftover signature image is removed first, so the copy below
                                // can only pick up the file written by this signature session.
                                if (System.IO.File.Exists("signature_output.jpg"))
                                {
                                    File.Delete("signature_output.jpg");
                                }
                                var usb = devices[0];
                                // Text shown on the signature pad. It holds the shooter's name and
                                // the four amounts in Italian formatting, for example "Netto a
                                // Pagare: € 80,00 - Ritenuta: € 20,00".
                                string importo = Cognome + " " + Nome + " Netto a Pagare: € " + netto.ToString() + " - Ritenuta: € " + ritenuta.ToString() + " - Reintegro: € " + reintegro.ToString() + " - Totale Premio: € " + imponibile.ToString();
                                DemoButtons.SignatureForm frm = new DemoButtons.SignatureForm(usb, false, importo);
                                frm.ShowDialog();
                                // The firme folder is relative to the current directory, while the
                                // print argument points at BaseDirectory\firme; both resolve to
                                // the same place only when the two directories coincide.
                                if (!Directory.Exists("firme"))
                                    Directory.CreateDirectory("firme");
                                
                                if (modalita != "")
                                {
                                    // The signature is stored as firme/Anno-Progressivo-Tipo.jpg,
                                    // replacing any earlier one for the same receipt. File.Copy
                                    // throws if signature_output.jpg was not produced, and the
                                    // catch below shows that message before any row is inserted.
                                    if (System.IO.File.Exists("firme/" + Anno + "-" + Progressivo + "-" + Tipo + ".jpg"))
                                    {
                                        System.IO.File.Delete("firme/" + Anno + "-" + Progressivo + "-" + Tipo + ".jpg");
                                    }
                                    System.IO.File.Copy("signature_output.jpg", "firme/" + Anno + "-" + Progressivo + "-" + Tipo + ".jpg");
                                    // The premi row records the signature file name and the
                                    // payment method. If the key already exists, only
                                    // DataPagamento is updated, so a receipt paid again after a
                                    // reversal gets a new date.
                                    string query1 = "Insert into gestpremi.premi values (" + Anno + ", " + Progressivo + ", now(),'" + MainWindow._controller.Safe(Anno + "-" + Progressivo + "-" + Tipo + ".jpg") + "', 'N','N','N','" + MainWindow._controller.Safe(modalita) + "', '" + MainWindow._controller.Safe(Tipo) + "' , DATE(now()))  on duplicate key update DataPagamento=(NOW())";
                                    bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query1);
                                    // Amounts are written as SQL decimals. Under the Italian
                                    // culture 80.5m prints "80,5", and the Replace turns it into
                                    // "80.5". The new movimento starts with Annullato 'N', which
                                    // makes the receipt's Status "OK".
                                    query1 = "insert into gestpremi.movimenti values (" + Anno + ", " + Progressivo + ",'" + MainWindow._controller.Safe(Tipo) + "' , " + netto.ToString().Replace(",", ".") + ", 'N'," + imponibile.ToString().Replace(",", ".") + ", " + ritenuta.ToString().Replace(",", ".") + ", " + reintegro.ToString().Replace(",", ".") + ")";
                                    esecuzione = MainWindow._controller.EseguiQueryGenerica(query1);
                                    System.Windows.MessageBox.Show("Premio registrato");

                                    // After recording, the receipt is printed through the same
                                    // header-row and external-program sequence as the reprint
                                    // branch.
                                    query1 = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('" + MainWindow._controller.Safe(Anno + "-" + Progressivo + "-" + Tipo) + "','ricevutagestpremi')";
                                    bool esecuzione1 = MainWindow._controller.EseguiQueryGenerica(query1);
                                    DataTable dtStampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

                                    Process procx = new Process();
                                    string pathx = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                                    string logox = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                                    string firmax = AppDomain.CurrentDomain.BaseDirectory + "\\firme\\";
                                    procx.StartInfo.FileName = pathx;
                                    byte[] datax = System.Text.Encoding.UTF8.GetBytes(dtStampetestata.Rows[0][0].ToString().Trim() + "|ricevutagestpremi|" + logox + "|" + firmax + "|" + tipoStampa);
                                    procx.StartInfo.Arguments = System.Convert.ToBase64String(datax);
                                    procx.Start();

                                    // Both grids are reloaded so the row just paid shows "OK" and
                                    // the summary includes the new amount.
                                    caricapremi();
                                    caricalistapremi();
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Pagamento premio annullato");
                                }
                                // The temporary signature image is removed after use whether or
                                // not the payment was recorded.
                                if (System.IO.File.Exists("signature_output.jpg"))
                                {
                                    File.Delete("signature_output.jpg");
                                }


                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Non è stata trovata nessuna tavoletta WACOM compatibile");
                                return;
                            }

                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lists every receipt with its race description and payment date. DataPagamento comes from
        /// a subquery on gestpremi.premi and is empty when unpaid. The list is filtered by race
        /// start date and the shooter's name and card.
        /// </summary>
        private void bCercaSituazioneTiratore_Click(object sender, RoutedEventArgs e)
        {
            
            string query = "select a.Anno, a.Progressivo, a.Tipo, a.Cognome, a.Nome, a.Tessera, a.Imponibile, a.Imposta, a.Reintegro, a.ImportoPremio,\r\n                b.Denominazione1, (Select DATE_FORMAT(DataPagamento, '%d/%m/%Y') from gestpremi.premi c where a.Anno = c.Anno and a.Progressivo = c.Progressivo and a.Tipo = c.Tipo) 'Pagamento' \r\n                from gestgaredb.ricevutepremi a, gestgaredb.programma b\r\n                where a.AnnoGara = b.Anno and a.Gara = b.Gara ";
            // A date bound is added only when its picker has text; SelectedDate.Value is then
            // formatted as yyyy-MM-dd for the SQL comparison against b.Data_Inizio, and both
            // bounds are inclusive.
            if (Dal.Text != "")
            {
                DateTime data = Dal.SelectedDate.Value;
                query += " and b.Data_Inizio >='" + data.ToString("yyyy-MM-dd")+ "' ";
            }
            if (Al.Text != "")
            {
                DateTime data = Al.SelectedDate.Value;
                query += " and b.Data_Inizio <='" + data.ToString("yyyy-MM-dd") + "' ";
            }
            // The name filter matches "Cognome Nome" joined with one space, so partial text such
            // as a surname alone still matches.
            query += " and CONCAT(Cognome, ' ', Nome) like '%" + MainWindow._controller.Safe(tTiratoreSituazione.Text) + "%' ";
            query += " and Tessera like '%" + MainWindow._controller.Safe(tTesseraSituazione.Text) + "%' ";
            
            DataTable database = MainWindow._controller.EseguiQuery(query);
            dgSituazioneTiratore.ItemsSource = database.DefaultView;
        }

        private void bCercaPremiPagati_Click(object sender, RoutedEventArgs e)
        {
            CercaPremiPagati();
        }
        /// <summary>
        /// Fills the paid-prizes grid and the total label. The list includes cancelled movimenti,
        /// with their Annullato column shown. The total, built with the same date, name and card
        /// filters, adds c.Annullato &lt;&gt; 'S' so reversed payments are excluded from it.
        /// </summary>
        private void CercaPremiPagati()
        {
            // Column order matters to dgPremiPagati_MouseDoubleClick: 0 Anno, 1 Progressivo, 2
            // Tipo, 3 Cognome, 4 Nome, 9 Importo.
            string query = "select a.Anno, a.Progressivo,a.Tipo, a.Cognome, a.Nome, a.Tessera, c.Imponibile, c.Imposta, c.Reintegro,c.Importo, c.Annullato, date_format(b.DataPagamento, '%d/%m/%Y') 'Data Pagamento'\r\n                from gestgaredb.ricevutepremi a, gestpremi.premi b, gestpremi.movimenti c where\r\n                a.Anno = b.Anno and a.Progressivo = b.Progressivo and a.Tipo = b.Tipo and\r\n                c.Anno = b.Anno and c.Progressivo = b.Progressivo and c.Tipo = a.Tipo ";
            if (DalPagamento.Text != "")
            {
                DateTime data = DalPagamento.SelectedDate.Value;
                query += " and DataPagamento >='" + data.ToString("yyyy-MM-dd") + "' ";
            }
            if (AlPagamento.Text != "")
            {
                DateTime data = AlPagamento.SelectedDate.Value;
                query += " and DataPagamento <='" + data.ToString("yyyy-MM-dd") + "' ";
            }
            query += " and CONCAT(a.Cognome, ' ' , a.Nome) like '%" + MainWindow._controller.Safe(tTiratorePremiPagati.Text) + "%' ";
            query += " and a.Tessera like '%" + MainWindow._controller.Safe(tTesseraPremiPagati.Text) + "%' ";

            
            DataTable database = MainWindow._controller.EseguiQuery(query);
            dgPremiPagati.ItemsSource = database.DefaultView;

            //calcolo il totale
            query = "select sum(c.Importo)\r\n                from gestgaredb.ricevutepremi a, gestpremi.premi b, gestpremi.movimenti c where\r\n                a.Anno = b.Anno and a.Progressivo = b.Progressivo and a.Tipo = b.Tipo and\r\n                c.Anno = b.Anno and c.Progressivo = b.Progressivo and c.Tipo = a.Tipo ";
            // The bounds on DataPagamento are inclusive and repeat the list's filters, so the
            // total matches the listed non-cancelled rows.
            if (DalPagamento.Text != "")
            {
                DateTime data = DalPagamento.SelectedDate.Value;
                query += " and DataPagamento >='" + data.ToString("yyyy-MM-dd") + "' ";
            }
            if (AlPagamento.Text != "")
            {
                DateTime data = AlPagamento.SelectedDate.Value;
                query += " and DataPagamento <='" + data.ToString("yyyy-MM-dd") + "' ";
            }
            query += " and CONCAT(a.Cognome, ' ' , a.Nome) like '%" + MainWindow._controller.Safe(tTiratorePremiPagati.Text) + "%' ";
            query += " and a.Tessera like '%" + MainWindow._controller.Safe(tTesseraPremiPagati.Text) + "%' and c.Annullato <> 'S' ";
            DataTable dtR = MainWindow._controller.EseguiQuery(query);
            // The label is cleared first. A sum over no rows comes back as NULL and shows as an
            // empty label.
            lTotale.Content = "";
            if (dtR.Rows.Count > 0)
                lTotale.Content = dtR.Rows[0][0].ToString().Trim();
        }
        /// <summary>
        /// Key of the paid row picked by double-click in dgPremiPagati, consumed and cleared by
        /// bStorna_Click. Empty anno means nothing is selected.
        /// </summary>
        public static string annoselezionato = "";
        public static string progressivoselezionato = "";
        public static string tiposelezionato = "";

        /// <summary>
        /// Reverses the selected payment by marking its non-cancelled movimento as cancelled. The
        /// premi row is left in place, so caricapremi shows the receipt as "NO" again and it can be
        /// paid anew.
        /// </summary>
        private void bStorna_Click(object sender, RoutedEventArgs e)
        {
            // Without a prior double-click selection the reversal stops with a hint.
            if(annoselezionato == "")
            {
                System.Windows.MessageBox.Show("Selezionare l'importo da stornare facendo doppio click sulla riga interessata");
                return;
            }
            //faccio lo storno
            string query = "update gestpremi.movimenti set Annullato = 'S' where Anno = " + annoselezionato + " and Progressivo = " + progressivoselezionato + " and Tipo = '" + MainWindow._controller.Safe(tiposelezionato) + "' and Annullato = 'N' ";
            // The Annullato = 'N' condition limits the update to the active movimento; rows
            // already reversed are untouched.
            bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query);

            // The selection is cleared so the same row cannot be reversed twice by pressing the
            // button again without reselecting.
            annoselezionato = "";
            progressivoselezionato = "";
            tiposelezionato = "";
            lMessaggioSelezionato.Content = "";
            System.Windows.MessageBox.Show("Premio stornato");

            // The list is reloaded so the reversed row shows Annullato 'S' and the total drops by
            // its amount.
            CercaPremiPagati();
        }

        /// <summary>
        /// Selects a paid row for reversal: stores its key in the static fields and shows "Cognome
        /// Nome  Importo: amount" from indexes 3, 4 and 9.
        /// </summary>
        private void dgPremiPagati_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            

            var source = e.MouseDevice.DirectlyOver as FrameworkElement;
            if (source != null && source.Parent is System.Windows.Controls.DataGridCell)
            {
                //ho fatto click su una cella della griglia non sulla riga vuota della griglia
                var dg = sender as DataGrid;
                if (dg != null && dg.SelectedItems != null && dg.SelectedItems.Count == 1)
                {
                    var dr = dg.SelectedItem as DataRowView;
                    if (dr != null)
                    {
                        DataRow DR = dr.Row;
                        annoselezionato = DR.ItemArray[0].ToString().Trim();
                        progressivoselezionato = DR.ItemArray[1].ToString().Trim();
                        tiposelezionato = DR.ItemArray[2].ToString().Trim();
                        lMessaggioSelezionato.Content = DR.ItemArray[3].ToString().Trim() + " " + DR.ItemArray[4].ToString().Trim() + "  Importo: " + DR.ItemArray[9].ToString().Trim();
                    }
                }
            }
        }

        /// <summary>
        /// Prints the prize list of the race in tAnno and tGara. Only a header row is inserted; the
        /// print program receives its id, "gestpremilista", the logo, an empty signature field and
        /// tipoStampa.
        /// </summary>
        private void bStampaListaPremi_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            string query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('" + MainWindow._controller.Safe(tAnno.Text) + "-" + MainWindow._controller.Safe(tGara.Text) + "','gestpremilista')";
            bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
            DataTable dtStampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

            Process proc = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            string firma = AppDomain.CurrentDomain.BaseDirectory + "\\firme\\";
            proc.StartInfo.FileName = path;
            byte[] data = System.Text.Encoding.UTF8.GetBytes(dtStampetestata.Rows[0][0].ToString().Trim() + "|gestpremilista|" + logo + "||" + tipoStampa);
            proc.StartInfo.Arguments = Convert.ToBase64String(data);
            proc.Start();
        }

        /// <summary>
        /// Saves the settings as one row. Tax code and threshold are required only when withholding
        /// is enabled; otherwise an unparsable threshold is saved as 0.
        /// </summary>
        private void bSalvaImpostazioni_Click(object sender, RoutedEventArgs e)
        {
            bool esito;
            decimal importo;
            if(tCodiceTributo.Text.Trim() == "" && chCalcolaRitenuta.IsChecked == true)
            {
                System.Windows.MessageBox.Show("Prego indicare codice tributo");
                return;
            }

            // The threshold is parsed with the Italian culture, so "1000,50" parses and is then
            // written as "1000.50".
            esito = decimal.TryParse(tRitenuta.Text, out importo);
            if(esito == false && chCalcolaRitenuta.IsChecked == true)
            {
                System.Windows.MessageBox.Show("Prego indicare il limite per il calcolo della ritenuta");
                return;
            }
            // Deleting every row before inserting keeps impostazioni at a single row, which
            // leggiimpostazioni reads as Rows[0].
            string query = "delete from gestpremi.impostazioni";
            bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
            // Values are written in column order: withholding flag, tax code, threshold,
            // single-click flag, matching the indexes read in leggiimpostazioni.
            query = "Insert into gestpremi.impostazioni values (" + 
                ""+ ((chCalcolaRitenuta.IsChecked == true) ? "1" : "0")  + " , '" +
                MainWindow._controller.Safe(tCodiceTributo.Text) + "', " +
                (esito ? tRitenuta.Text.Replace(",", ".") : "0") + ", " +
                (chClickSingolo.IsChecked == true ? "1" : "0") + ")";
            bool esecuzione1 = MainWindow._controller.EseguiQueryGenerica(query);
            // The new click mode takes effect immediately, without reloading the page.
            clicksingolo = (chClickSingolo.IsChecked == true ? true : false);
            System.Windows.MessageBox.Show("Impostazioni salvate");
           

        }

        /// <summary>
        /// Prints the paid-prize list using the same date, name and card filters as
        /// CercaPremiPagati, without cancelled movimenti. Each result row is stored as a
        /// pipe-separated stamperiga line under one new header, and the print program is then
        /// started with type "elencopremipagati".
        /// </summary>
        private void bStampaPremiPagati_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            string query = "select a.Anno, a.Gara,a.Progressivo, CONCAT(a.Cognome, ' ', a.Nome), c.Imponibile, \r\n                c.Imposta, c.Reintegro,c.Importo, date_format(b.DataPagamento, '%d/%m/%Y') 'Data Pagamento'\r\n                from gestgaredb.ricevutepremi a, gestpremi.premi b, gestpremi.movimenti c where\r\n                a.Anno = b.Anno and a.Progressivo = b.Progressivo and a.Tipo = b.Tipo and\r\n                c.Anno = b.Anno and c.Progressivo = b.Progressivo and c.Tipo = a.Tipo and c.Annullato = 'N' ";
            if (DalPagamento.Text != "")
            {
                DateTime dal = DalPagamento.SelectedDate.Value;
                query += " and DataPagamento >='" + dal.ToString("yyyy-MM-dd") + "' ";
            }
            if (AlPagamento.Text != "")
            {
                DateTime al = AlPagamento.SelectedDate.Value;
                query += " and DataPagamento <='" + al.ToString("yyyy-MM-dd") + "' ";
            }
            query += " and CONCAT(a.Cognome, ' ' , a.Nome) like '%" + MainWindow._controller.Safe(tTiratorePremiPagati.Text) + "%' ";
            query += " and a.Tessera like '%" + MainWindow._controller.Safe(tTesseraPremiPagati.Text) + "%' ";
            DataTable dtTutti = MainWindow._controller.EseguiQuery(query);

            // The header description uses the race boxes, not the payment filters, and the type
            // stored is "gestpremilista" while the print program is started with
            // "elencopremipagati".
            query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('" + MainWindow._controller.Safe(tAnno.Text) + "-" + MainWindow._controller.Safe(tGara.Text) + "','gestpremilista')";
            bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
            DataTable dtStampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
            // Each stamperiga row is numbered from 0 by x, and its text is every column followed
            // by "|".
            for (int x = 0; x < dtTutti.Rows.Count; x++)
            {
                string valore = "";
                for (int y = 0; y < dtTutti.Columns.Count; y++)
                {
                    // Column 2 (the receipt's Progressivo) is replaced by a running number
                    // starting at 1. For example, the third row writes "3" in that place.
                    if (y != 2)
                    {
                        valore = valore + dtTutti.Rows[x][y].ToString().Trim() + "|";
                    }
                    else
                    {
                        valore = valore + (x + 1).ToString() + "|";
                    }
                        
                }
               
                // The date range is appended to every row as "dd-MM-yyyy|", or as an empty field
                // when a bound is unset, so the report can print the period.
                if (DalPagamento.Text != "")
                {
                    valore += DalPagamento.SelectedDate.Value.ToString("dd-MM-yyyy") + "|";
                }
                else
                {
                    valore += "|";
                }
                if (AlPagamento.Text != "")
                {
                    valore += AlPagamento.SelectedDate.Value.ToString("dd-MM-yyyy") + "|";
                }
                else
                {
                    valore += "|";
                }
                // Single quotes in the row text are backslash-escaped so that a name containing an
                // apostrophe does not end the SQL literal.
                query = "insert into gestgaredb.stamperiga values (" + dtStampetestata.Rows[0][0].ToString().Trim() + " , " + x.ToString() + ", '" + valore.Replace("'", "\\'") + "')";
                esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
            }


            Process proc = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            string firma = AppDomain.CurrentDomain.BaseDirectory + "\\firme\\";
            proc.StartInfo.FileName = path;
            byte[] data = System.Text.Encoding.UTF8.GetBytes(dtStampetestata.Rows[0][0].ToString().Trim() + "|elencopremipagati|" + logo + "||" + tipoStampa);
            proc.StartInfo.Arguments = Convert.ToBase64String(data);
            proc.Start();
        }

        /// <summary>
        /// Prints the monthly tax form. It sums the Imposta of non-cancelled movimenti whose
        /// payment date falls in the chosen year and month. It stores one stamperiga row with the
        /// tax code, month, year and that sum, and then starts the print program with type "f24".
        /// </summary>
        private void bStampaF24_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            bool esito;
            int anno;
            esito = int.TryParse(tAnnoF24.Text, out anno);
            if(esito == false)
            {
                System.Windows.MessageBox.Show("Indicare l'anno");
                return;
            }
            if (cbMese.SelectedIndex < 0)
            {
                System.Windows.MessageBox.Show("Selezionare il mese");
                return;
            }

            // SelectedIndex is zero-based and the month is padded to two digits. For example,
            // index 2 gives "3" and then "03".
            string mese = (cbMese.SelectedIndex + 1).ToString().Trim();
            if (mese.Length < 2)
            {
                mese = "0" + mese;
            }

            
            // The year and padded month are concatenated into a bare number and compared with
            // date_format(..., '%Y%m'). For example, year Y with month "03" matches payments dated
            // in March of Y.
            string query  = "SELECT sum(Imposta) FROM gestpremi.movimenti a, gestpremi.premi b where \r\n                a.Anno = b.Anno and a.Progressivo = b.Progressivo and \r\n                a.Tipo = b.Tipo and \r\n                a.Annullato = 'N' and \r\n                date_format(b.DataPagamento, '%Y%m') = " + anno.ToString() + mese  ;
            
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            if (dt.Rows.Count > 0)
            {

                string Imposta = dt.Rows[0][0].ToString().Trim();

                // A month with no payments gives NULL, shown as "0,00" on the form.
                if (Imposta == "")
                    Imposta = "0,00";
                query = "select * from gestpremi.impostazioni";
                DataTable dtImpostazioni = MainWindow._controller.EseguiQuery(query);
                // The tax code from settings replaces this default whenever an impostazioni row
                // exists, even if its stored code is empty.
                string codicetributo = "1047";
                if (dtImpostazioni.Rows.Count > 0)
                {
                    codicetributo = dtImpostazioni.Rows[0][1].ToString().Trim();
                }
                //vado alla stampa
                query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('" + MainWindow._controller.Safe(tAnno.Text) + "-" + MainWindow._controller.Safe(tGara.Text) + "','f24')";
                bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
                DataTable dtStampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                query = "insert into gestgaredb.stamperiga values (" + dtStampetestata.Rows[0][0].ToString().Trim() + " , 1,";
                // The row text is "code|month|year|tax|tax|tax|", with the same sum written in
                // three fields of the form.
                query += "'" + MainWindow._controller.Safe(codicetributo) + "|" + mese + "|" + anno.ToString() + "|" + Imposta + "|" + Imposta + "|" + Imposta + "|')";
                esecuzione = MainWindow._controller.EseguiQueryGenerica(query);

                Process proc = new Process();
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                string firma = AppDomain.CurrentDomain.BaseDirectory + "\\firme\\";
                proc.StartInfo.FileName = path;
                byte[] data = System.Text.Encoding.UTF8.GetBytes(dtStampetestata.Rows[0][0].ToString().Trim() + "|f24|" + logo + "||" + tipoStampa);
                proc.StartInfo.Arguments = Convert.ToBase64String(data);
                proc.Start();

            }
        }
        /// <summary>
        /// Click mode, loaded from settings. True makes the single-click handlers act and the
        /// double-click handler return at once; false does the opposite.
        /// </summary>
        public bool clicksingolo = false;
        /// <summary>
        /// In single-click mode, selecting a paid receipt prints its receipt. Unpaid rows are left
        /// to DataGridRow_PreviewMouseLeftButtonDown.
        /// </summary>
        private void dgElencoRicevute_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            if (!clicksingolo) return;
            try
            {
                var dg = sender as DataGrid;
                if (dg == null) return;
                if (dg.SelectedItem == null) return;
                var selectedGrid = dg.SelectedItem as DataRowView;
                if (selectedGrid == null) return;
                var dr = selectedGrid.Row;

                string Anno = dr.ItemArray[0].ToString().Trim();
                string Progressivo = dr.ItemArray[1].ToString().Trim();
                string Tipo = dr.ItemArray[2].ToString().Trim();
                string Cognome = dr.ItemArray[4].ToString().Trim();
                string Nome = dr.ItemArray[5].ToString().Trim();
                string Pagato = dr.ItemArray[9].ToString().Trim();

                // Clearing the selection lets the same row trigger again on its next click. The
                // resulting SelectionChanged event has no selected item and returns at the null
                // check above.
                dg.SelectedItem = null;

                if (Pagato == "OK")
                {
                    //premio già pagato, stampo la ricevuta
                    string query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('" + MainWindow._controller.Safe(Anno + "-" + Progressivo + "-" + Tipo) + "','ricevutagestpremi')";
                    bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
                    DataTable dtStampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                   

                    Process proc = new Process();
                    string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                    string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                    string firma = AppDomain.CurrentDomain.BaseDirectory + "\\firme\\";
                    proc.StartInfo.FileName = path;
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(dtStampetestata.Rows[0][0].ToString().Trim() + "|ricevutagestpremi|" + logo + "|" + firma + "|" + tipoStampa);
                    proc.StartInfo.Arguments = Convert.ToBase64String(data);
                    proc.Start();
                    return;
                }
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Per-row left-button handler used in single-click mode. It runs the same reprint or
        /// payment, signature and recording sequence as the double-click handler, acting on the row
        /// under the mouse rather than the grid's selection.
        /// </summary>
        private void DataGridRow_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            if (!clicksingolo) return;
            // Get the DataGridRow
            DataGridRow row = sender as DataGridRow;
            if (row == null) return;

            // Row items are DataRowView values from caricapremi, so indexes match its column
            // order: 9 is Status.
            var dr = row.Item as DataRowView;
            if (dr == null) return;
            try
            {
                DataRow DR = dr.Row;
                string Anno = DR.ItemArray[0].ToString().Trim();
                string Progressivo = DR.ItemArray[1].ToString().Trim();
                string Tipo = DR.ItemArray[2].ToString().Trim();
                string Cognome = DR.ItemArray[4].ToString().Trim();
                string Nome = DR.ItemArray[5].ToString().Trim();
                string Pagato = DR.ItemArray[9].ToString().Trim();

                if (Pagato == "OK")
                {
                    //premio già pagato, stampo la ricevuta
                    string query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('" + MainWindow._controller.Safe(Anno + "-" + Progressivo + "-" + Tipo) + "','ricevutagestpremi')";
                    bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
                    DataTable dtStampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                   

                    Process proc = new Process();
                    string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                    string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                    string firma = AppDomain.CurrentDomain.BaseDirectory + "\\firme\\";
                    proc.StartInfo.FileName = path;
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(dtStampetestata.Rows[0][0].ToString().Trim() + "|ricevutagestpremi|" + logo + "|" + firma + "|" + tipoStampa);
                    proc.StartInfo.Arguments = Convert.ToBase64String(data);
                    proc.Start();
                    return;
                }
                else
                {
                    // Same flow as in dgElencoRicevute_MouseDoubleClick: reset the payment
                    // statics, let PagamentoPremio fill them, and stop if no method was chosen.
                    modalita = "";
                    imponibile = 0;
                    ritenuta = 0;
                    reintegro = 0;
                    netto = 0;

                    PagamentoPremio pagamento = new PagamentoPremio(Anno, Progressivo, Tipo);
                    pagamento.ShowDialog();
                    if (modalita == "")
                    {
                        return;
                    }

                    var devices = new wgssSTU.UsbDevices();
                    if (devices.Count > 0)
                    {
                        if (System.IO.File.Exists("signature_output.jpg"))
                        {
                            File.Delete("signature_output.jpg");
                        }
                        var usb = devices[0];
                        string importo = Cognome + " " + Nome + " Netto a Pagare: € " + netto.ToString() + " - Ritenuta: € " + ritenuta.ToString() + " - Reintegro: € " + reintegro.ToString() + " - Totale Premio: € " + imponibile.ToString();
                        DemoButtons.SignatureForm frm = new DemoButtons.SignatureForm(usb, false, importo);
                        frm.ShowDialog();
                        if (!Directory.Exists("firme"))
                            Directory.CreateDirectory("firme");

                        if (modalita != "")
                        {
                            if(System.IO.File.Exists("firme/" + Anno + "-" + Progressivo + "-" + Tipo + ".jpg"))
                            {
                                System.IO.File.Delete("firme/" + Anno + "-" + Progressivo + "-" + Tipo + ".jpg");
                            }
                            // File.Copy throws if the signature form left no signature_output.jpg.
                            // The catch shows the error, and nothing has been written to the
                            // database at that point.
                            System.IO.File.Copy("signature_output.jpg", "firme/" + Anno + "-" + Progressivo + "-" + Tipo + ".jpg");
                            string query = "Insert into gestpremi.premi values (" + Anno + ", " + Progressivo + ", now(),'" + MainWindow._controller.Safe(Anno + "-" + Progressivo + "-" + Tipo + ".jpg") + "', 'N','N','N','" + MainWindow._controller.Safe(modalita) + "', '" + MainWindow._controller.Safe(Tipo) + "' , DATE(now()))  on duplicate key update DataPagamento=(NOW())";
                            bool esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
                            query = "insert into gestpremi.movimenti values (" + Anno + ", " + Progressivo + ",'" + MainWindow._controller.Safe(Tipo) + "' , " + netto.ToString().Replace(",",".") + ", 'N'," + imponibile.ToString().Replace(",", ".") + ", "+ ritenuta.ToString().Replace(",", ".") +", " + reintegro.ToString().Replace(",", ".") + ")";
                            esecuzione = MainWindow._controller.EseguiQueryGenerica(query);
                            System.Windows.MessageBox.Show("Premio registrato");

                            query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('" + MainWindow._controller.Safe(Anno + "-" + Progressivo + "-" + Tipo) + "','ricevutagestpremi')";
                            bool esecuzione1 = MainWindow._controller.EseguiQueryGenerica(query);
                            DataTable dtStampetestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

                            Process proc = new Process();
                            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                            string firma = AppDomain.CurrentDomain.BaseDirectory + "\\firme\\";
                            proc.StartInfo.FileName = path;
                            byte[] data1 = System.Text.Encoding.UTF8.GetBytes(dtStampetestata.Rows[0][0].ToString().Trim() + "|ricevutagestpremi|" + logo + "|" + firma + "|" + tipoStampa);
                            proc.StartInfo.Arguments = Convert.ToBase64String(data1);
                            proc.Start();

                            caricapremi();
                            caricalistapremi();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Pagamento premio annullato");
                        }
                        if (System.IO.File.Exists("signature_output.jpg"))
                        {
                            File.Delete("signature_output.jpg");
                        }


                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Non è stata trovata nessuna tavoletta WACOM compatibile");
                        return;
                    }


                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            resetta_impostazioni();
        }
        /// <summary>
        /// Puts the fiscal-year editor back in new-record mode: current year, start date today, end
        /// date and threshold empty. The date pickers are re-enabled after
        /// dgAnnoFiscale_MouseDoubleClick locked them.
        /// </summary>
        private void resetta_impostazioni()
        {
            tAnnoFiscale.Text = DateTime.Now.Year.ToString().Trim();
            dtpDataFine.IsEnabled = true;
            dtpDataInizio.IsEnabled = true;
            dtpDataInizio.SelectedDate = DateTime.Now;
            dtpDataFine.Text = "";
            tRitenuta.Text = "";
        }

        /// <summary>
        /// Saves a fiscal-year threshold. Year, start date and end date identify the record: an
        /// existing match has only its Ritenuta value updated, otherwise a new row is inserted. The
        /// grid and editor are then refreshed.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            bool esito;
            DateTime datainizio, datafine;
            decimal importo;
            int anno;
            // The selected date is turned into text and parsed back. With no date selected the
            // empty string fails to parse and the save stops with a message.
            esito = DateTime.TryParse(dtpDataInizio.SelectedDate.HasValue ? dtpDataInizio.SelectedDate.Value.Date.ToString().Trim() : "", out datainizio);
            if(esito == false)
            {
                System.Windows.MessageBox.Show("Indicare data inizio validità");
                return;
            }
            esito = DateTime.TryParse(dtpDataFine.SelectedDate.HasValue ? dtpDataFine.SelectedDate.Value.Date.ToString().Trim() : "", out datafine);
            if (esito == false)
            {
                System.Windows.MessageBox.Show("Indicare data inizio validità");
                return;
            }
            // The threshold is parsed under the Italian culture and written to SQL with ","
            // replaced by ".", for example "5000,00" becomes "5000.00".
            esito = decimal.TryParse(tRitenuta.Text, out importo);
            if(esito == false)
            {
                System.Windows.MessageBox.Show("Indicare il cumulo imponibile");
                return;
            }
            esito = int.TryParse(tAnnoFiscale.Text, out anno);
            if(esito == false)
            {
                System.Windows.MessageBox.Show("Indicare anno fiscale");
                return;
            }

            // Dates are sent as yyyy-MM-dd so the lookup compares correctly against the DATE
            // columns whatever the UI format is.
            string query = "select * from gestpremi.annofiscale where anno = " + anno.ToString() + " and DataInizio = '" + datainizio.ToString("yyyy-MM-dd") + "' and DataFine = '" + datafine.ToString("yyyy-MM-dd") + "' ";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            // The insert writes values in table order: year, threshold, start date, end date.
            if(dt.Rows.Count == 0)
            {
                //nuovo record
                query = "insert into gestpremi.annofiscale values (" + anno.ToString() + ", " + importo.ToString().Replace(",", ".") + " , '" + datainizio.ToString("yyyy-MM-dd") + "', '" + datafine.ToString("yyyy-MM-dd") + "')";

            }
            else
            {
                //cambio il record
                query = "update gestpremi.annofiscale set  Ritenuta =  " + importo.ToString().Replace(",", ".") + " where anno = " + anno.ToString() + " and DataInizio =  '" + datainizio.ToString("yyyy-MM-dd") + "' and DataFine =  '" + datafine.ToString("yyyy-MM-dd") + "'";

            }
            MainWindow._controller.EseguiQueryGenerica(query);
            // Reloading shows the change, but only current-year rows are listed, so a record saved
            // for another year will not appear.
            popolaannofiscale();
            resetta_impostazioni();
        }

        /// <summary>
        /// Loads the double-clicked fiscal-year row into the editor for update or delete. The dates
        /// arrive as dd/MM/yyyy strings from popolaannofiscale and are parsed by the pickers under
        /// the pattern set in Page_Loaded.
        /// </summary>
        private void dgAnnoFiscale_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            

            try
            {
                var source = e.MouseDevice.DirectlyOver as FrameworkElement;
                if (source != null && source.Parent is System.Windows.Controls.DataGridCell)
                {
                    //ho fatto click su una cella della griglia non sulla riga vuota della griglia
                    var dg = sender as DataGrid;
                    if (dg != null && dg.SelectedItems != null && dg.SelectedItems.Count == 1)
                    {
                        var dr = dg.SelectedItem as DataRowView;
                        if (dr != null)
                        {
                            DataRow DR = dr.Row;
                            string anno = DR.ItemArray[0].ToString().Trim(); 
                            string ritenuta = DR.ItemArray[1].ToString().Trim(); 
                            string DataInizio = DR.ItemArray[2].ToString().Trim();
                            string DataFine = DR.ItemArray[3].ToString().Trim(); 
                            tAnnoFiscale.Text = anno;
                            // The grid's column 1 holds the threshold, so it goes into tRitenuta,
                            // the box read by Button_Click_1.
                            dtpDataFine.Text = DataFine;
                            dtpDataInizio.Text = DataInizio;
                            tRitenuta.Text = ritenuta;
                            // The pickers are locked because year and dates form the record's key:
                            // changing them would make a save insert a new row instead of updating
                            // this one.
                            dtpDataInizio.IsEnabled = false;
                            dtpDataFine.IsEnabled = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the fiscal-year row matching the year and the two dates in the editor, then
        /// refreshes the grid and resets the editor. The threshold box is not required here.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            bool esito;
            DateTime datainizio, datafine;
            int anno;
            esito = DateTime.TryParse(dtpDataInizio.SelectedDate.HasValue ? dtpDataInizio.SelectedDate.Value.Date.ToString().Trim() : "", out datainizio);
            if (esito == false)
            {
                System.Windows.MessageBox.Show("Indicare data inizio validità");
                return;
            }
            esito = DateTime.TryParse(dtpDataFine.SelectedDate.HasValue ? dtpDataFine.SelectedDate.Value.Date.ToString().Trim() : "", out datafine);
            if (esito == false)
            {
                System.Windows.MessageBox.Show("Indicare data inizio validità");
                return;
            }
           
            esito = int.TryParse(tAnnoFiscale.Text, out anno);
            if (esito == false)
            {
                System.Windows.MessageBox.Show("Indicare anno fiscale");
                return;
            }

            // The row is matched on all three key fields, so a partially changed key deletes
            // nothing.
            string query = "delete from gestpremi.annofiscale where anno = " + anno.ToString() + " and DataInizio = '" + datainizio.ToString("yyyy-MM-dd") + "' and DataFine = '" + datafine.ToString("yyyy-MM-dd") + "' ";
            MainWindow._controller.EseguiQueryGenerica(query);
            popolaannofiscale();
            resetta_impostazioni();
        }

        private void dgElencoRicevute_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
