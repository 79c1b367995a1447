/*
 * Sets up the competition print page. When the page loads it switches the thread to Italian
 * culture, fills labels and tab headers from the resource strings, and reads the current
 * competition (year and id from MainWindow.glo) through MainWindow._controller. From that data it
 * fills the series, category and qualification lists and calls the helpers that fill the other
 * combo boxes and summary grids. The radio buttons write the chosen output format to the shared
 * MainWindow.glo.tipoStampa, and a tab change puts back the format saved before the export choice.
 * A 100 ms DispatcherTimer is created here but not started; once a grid has rows and its
 * colours-applied flag is false, its Tick applies the colours and stops it.
 */
using GestGareC_Controller;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Threading;
using System.Net.Mail;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Data.OleDb;
using System.Net.Http;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Stampe.xaml
    /// </summary>
    public partial class Stampe : System.Windows.Controls.Page
    {
        /// <summary>
        /// Polling timer driven by Timer_Tick. It is stopped as soon as a pending colouring has
        /// been applied.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;

        /// <summary>
        /// Set by SetController. The loading code in this part reads data through the static
        /// MainWindow._controller instead.
        /// </summary>
        private UserController _controller;
        public ObservableCollection<Elemento> Elementi { get; set; }
        /// <summary>
        /// Number of whole series: Piattelli_Ind integer-divided by PiattelliSerie (for example 100
        /// / 25 = 4, and 100 / 30 = 3). It stays at its previous value, 0 on a first load, when
        /// either value fails to convert or the divisor is zero, because the exception is caught.
        /// </summary>
        public int maxserie = 0;
        /// <summary>
        /// True means no colouring is pending for the odt grid. Timer_Tick only colours that grid
        /// while this is false.
        /// </summary>
        public bool colorsApplied = true;
        /// <summary>
        /// Same role as colorsApplied, but for dgODTSequenzaNew, which Timer_Tick colours with
        /// CreaColoriTimeTable.
        /// </summary>
        public bool colorsAppliedTimeTable = true;
        /// <summary>
        /// Series number passed to CreaColoriTimeTable when the timetable grid is coloured.
        /// </summary>
        public int numeroserie = 0;

        public Stampe()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Selects Excel export by writing "EXC" to the shared print type.
        /// tabStampe_SelectionChanged undoes this when the user moves to another tab.
        /// </summary>
        private void rbSerE_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.glo.tipoStampa = "EXC";
        }

        /// <summary>
        /// Selects PDF output by writing "PDF" to the shared print type. A tab change undoes it in
        /// the same way.
        /// </summary>
        private void rbPdf_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.glo.tipoStampa = "PDF";
        }

        /// <summary>
        /// When the user switches tab, any active EXC or PDF mode is replaced by the type saved in
        /// tipoStampaPreExcel or tipoStampaPrePdf. MainWindow.RipristinaTipoStampa is then called,
        /// and the matching radio buttons are unchecked so the export choice does not carry over to
        /// the new tab. Any other print type is left unchanged.
        /// </summary>
        private void tabStampe_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            // Selection changes bubbled up from controls other than a tab control are ignored.
            if (!(e.OriginalSource is System.Windows.Controls.TabControl)) return;
            // GetWindow returns null when the page is not hosted in a MainWindow. In that case the
            // print type is not restored.
            var mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            if (mainWindow == null) return;
            if (MainWindow.glo.tipoStampa == "EXC")
            {
                MainWindow.glo.tipoStampa = MainWindow.glo.tipoStampaPreExcel;
                mainWindow.RipristinaTipoStampa();
                // Both Excel radio buttons (rbSerE and rbSerE2) share the EXC mode, so both are
                // cleared.
                rbSerE.IsChecked = false;
                rbSerE2.IsChecked = false;
            }
            else if (MainWindow.glo.tipoStampa == "PDF")
            {
                MainWindow.glo.tipoStampa = MainWindow.glo.tipoStampaPrePdf;
                mainWindow.RipristinaTipoStampa();
                rbPdf.IsChecked = false;
            }
        }
        public void SetController(UserController controller)
        {
            _controller = controller;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            // The same CultureInfo object is assigned to the thread and then changed. A culture
            // built with its constructor is not read-only, so the dd/MM/yyyy short date pattern
            // applies to the thread culture. The later decimal.TryParse calls also use this
            // culture.
            var ci = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            // These resource lookups run after CurrentUICulture is set, so each label and header
            // uses the Italian UI culture.
            lAnno1.Content = GestGareC_View.Resources.Resource.Anno;
            lGara1.Content = GestGareC_View.Resources.Resource.Gara; 
            lSpecialità1.Content = GestGareC_View.Resources.Resource.Specialità;
            TabStampeIscritti.Header = GestGareC_View.Resources.Resource.Stampe_Iscritti;
            TabIscritti.Header = GestGareC_View.Resources.Resource.Iscritti;
            TabFiltri.Header = GestGareC_View.Resources.Resource.Filtri;
            lCategoria.Content = GestGareC_View.Resources.Resource.Categoria;
            lQualifica.Content = GestGareC_View.Resources.Resource.Qualifica;
            lSquadra.Content = GestGareC_View.Resources.Resource.Squadra;
            lNazione.Content = GestGareC_View.Resources.Resource.Nazione;
            lFucile.Content = GestGareC_View.Resources.Resource.Fucile;
            lCartucce.Content = GestGareC_View.Resources.Resource.Cartucce;
            lClSpec.Content = GestGareC_View.Resources.Resource.Cl__Spec_;
            lSocietà.Content = GestGareC_View.Resources.Resource.Societa;
            lOrdinam.Content = GestGareC_View.Resources.Resource.Ordinam_;
            rbSerE2.Content = GestGareC_View.Resources.Resource.Esporta_Excel;
            bStampaIscritti.Content = GestGareC_View.Resources.Resource.Visualizza; 
            bStampaIscrittiExt.Content = GestGareC_View.Resources.Resource.Stampa;
            TabIscrittiStampediServizio.Header = GestGareC_View.Resources.Resource.Iscritti___Stampe_di_Servizio;
            lSelezioneCampi.Content = GestGareC_View.Resources.Resource.Selezione_Campi;
            bVisualizzaIscrittiServizio.Content = GestGareC_View.Resources.Resource.Visualizza;
            bStampaIscrittiServizio.Content = GestGareC_View.Resources.Resource.Stampa;
            rbSerE.Content = GestGareC_View.Resources.Resource.Esporta_Excel;
            lModoStampa.Content = GestGareC_View.Resources.Resource.Modo_Stampa;
            lOrdinamento.Content = GestGareC_View.Resources.Resource.Ordinamento;
            TabPettorali.Header = GestGareC_View.Resources.Resource.Pettorale; 
            lDaPettorale.Content = GestGareC_View.Resources.Resource.Da_Pettorale;
            lAPettorale.Content = GestGareC_View.Resources.Resource.A_Pettorale;
            lSquadra1.Content = GestGareC_View.Resources.Resource.Squadra;
            lNazione1.Content = GestGareC_View.Resources.Resource.Nazione;
            lPiedePett.Content = GestGareC_View.Resources.Resource.Piede_Pett_;
            lOrdineStampa.Content = GestGareC_View.Resources.Resource.Ordine_Stampa;
            lTipoStampa.Content = GestGareC_View.Resources.Resource.Tipo_Stampa;
            lStampaNome.Content = GestGareC_View.Resources.Resource.Stampa_Nome_;
            bStampaPettorali.Content = GestGareC_View.Resources.Resource.Stampa;
            TabSituazioneperCategoriaeQualifica.Header = GestGareC_View.Resources.Resource.Situazione_per_Categoria_e_Qualifica;
            bStampaRiepilogoCatQua.Content = GestGareC_View.Resources.Resource.Stampa;
            TabSituazioneperRegioneTessera.Header = GestGareC_View.Resources.Resource.Situazione_per_Regione_Tessera;
            bStampaRiepilogoRegioneTessera.Content = GestGareC_View.Resources.Resource.Stampa;
            TabSituazioneperSocietà.Header = GestGareC_View.Resources.Resource.Situazione_per_Società;
            bStampaPerSocieta.Content = GestGareC_View.Resources.Resource.Stampa;
            TabSituazioneperNazionalità.Header = GestGareC_View.Resources.Resource.Situazione_per_Nazionalità;
            bStampaPerNazionalita.Content = GestGareC_View.Resources.Resource.Stampa;
            lGiorno.Content = GestGareC_View.Resources.Resource.Giorno;
            bStampaStartList.Content = GestGareC_View.Resources.Resource.Stampa;
            bVisualizzaStartList.Content = GestGareC_View.Resources.Resource.Visualizza;
            TabRiepilogoSquadre.Header = GestGareC_View.Resources.Resource.Riepilogo_Squadre;
            bStampaRiepilogoSquadre.Content = GestGareC_View.Resources.Resource.Stampa;
            TabRiepilogoTiratoriperSquadra.Header = GestGareC_View.Resources.Resource.Riepilogo_Tiratori_per_Squadra;
            bStampaTiratoriSquadra.Content = GestGareC_View.Resources.Resource.Stampa;
            chIncludiRisultati.Content = GestGareC_View.Resources.Resource.Includi_Risultati;
            TabStatini.Header = GestGareC_View.Resources.Resource.Statini;
            TabSquadra.Header = GestGareC_View.Resources.Resource.Squadra;
            lDaSquadra.Content = GestGareC_View.Resources.Resource.Da_Squadra;
            lASquadra.Content = GestGareC_View.Resources.Resource.A_Squadra;
            lSerie.Content = GestGareC_View.Resources.Resource.Serie;
            bStampaStatinoSquadra.Content = GestGareC_View.Resources.Resource.Stampa;
            TabCampo.Header = GestGareC_View.Resources.Resource.Campo;
            lCampi.Content = GestGareC_View.Resources.Resource.Campi;
            cbTuttiICampi.Content = GestGareC_View.Resources.Resource.Tutti_i_campi;
            bStampaStatinoCampi.Content = GestGareC_View.Resources.Resource.Stampa;
            TabStatiniinBianco.Header = GestGareC_View.Resources.Resource.Statini_in_Bianco;
            lTipoStatino.Content = GestGareC_View.Resources.Resource.Tipo_Statino;
            bStampaStatinoInBianco.Content = GestGareC_View.Resources.Resource.Stampa;
            TabFinaliISSF.Header = GestGareC_View.Resources.Resource.Finali_ISSF;
            lGruppoFinale.Content = GestGareC_View.Resources.Resource.Gruppo_Finale;
            bStampaStatinoISSF.Content = GestGareC_View.Resources.Resource.Stampa;
            TabOrdinediTiro.Header = GestGareC_View.Resources.Resource.Ordine_di_Tiro;
            TabOrdinediTiro1.Header = GestGareC_View.Resources.Resource.Ordine_di_Tiro;
            lGiorno1.Content = GestGareC_View.Resources.Resource.Giorno;
            lSerie1.Content = GestGareC_View.Resources.Resource.Serie;
            bVisualizzaODT.Content = GestGareC_View.Resources.Resource.Visualizza;
            bStampaODT.Content = GestGareC_View.Resources.Resource.Stampa;
            lModalitàStampa.Content = GestGareC_View.Resources.Resource.Modalità_Stampa;
            TabSequenza.Header = GestGareC_View.Resources.Resource.Sequenza;
            lGiorno2.Content = GestGareC_View.Resources.Resource.Giorno;
            bVisualizzaSequenza.Content = GestGareC_View.Resources.Resource.Visualizza;
            bStampaSequenza.Content = GestGareC_View.Resources.Resource.Stampa;            
            TabVarie.Header = GestGareC_View.Resources.Resource.VARIE;
            TabDichiarazionediPartecipazione.Header = GestGareC_View.Resources.Resource.Dichiarazione_di_Partecipazione;
            lTiratore.Content = GestGareC_View.Resources.Resource.Tiratore;
            lCognomeNome.Content = GestGareC_View.Resources.Resource.Cognome_Nome;
            lPettorale.Content = GestGareC_View.Resources.Resource.Pettorale;
            lTessera.Content = GestGareC_View.Resources.Resource.Tessera;
            lCategoria_Qualifica.Content = GestGareC_View.Resources.Resource.Categoria_Qualifica;
            bStampaDichiarazionePartecipazione.Content = GestGareC_View.Resources.Resource.Stampa;
            TabUfficialidiGara.Header = GestGareC_View.Resources.Resource.Ufficiali_di_Gara;
            lGiorno3.Content = GestGareC_View.Resources.Resource.Giorno;
            lOrientamento.Content = GestGareC_View.Resources.Resource.Orientamento;
            lCampo.Content = GestGareC_View.Resources.Resource.Campo;
            lCoordinatore.Content = GestGareC_View.Resources.Resource.Coordinatore;
            bSalvaUfficialiGara.Content = GestGareC_View.Resources.Resource.Salva;
            bStampaUfficiali.Content = GestGareC_View.Resources.Resource.Stampa;

            // Created and wired to Timer_Tick but not started here, so nothing is polled until
            // Start is called on it.
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += Timer_Tick;

            // The year and competition id from the shared globals are shown and are used as the
            // key for every query on this page.
            lGara.Content = MainWindow.glo.gara;
            lAnno.Content = MainWindow.glo.anno;

            DataTable dtGara = new DataTable();
            DataTable dtIscrizioni = new DataTable();
            DataTable dtCategorie = new DataTable();
            DataTable dtQualifiche = new DataTable();
            DataTable dtSocieta = new DataTable();
            DataTable dtTiri = new DataTable();

            // LeggiGara fills the six tables passed by ref. When it returns false, only the
            // message is shown and every list on the page stays empty.
            bool dbEsiste = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref dtGara, ref dtIscrizioni, ref dtCategorie, ref dtQualifiche, ref dtSocieta, ref dtTiri);
            if (dbEsiste == false)
            {
                System.Windows.MessageBox.Show("La gara non esiste in archivio");
            }
            else
            {

                // Reads row 0, so a successful LeggiGara is expected to return at least one
                // competition row.
                lSpecialita.Content = MainWindow._controller._90D01_desSpe(dtGara.Rows[0]["Specialita"].ToString());


                try
                {
                    // Convert.ToInt32 division truncates the remainder. A zero PiattelliSerie
                    // throws DivideByZeroException, which the empty catch swallows.
                    maxserie = Convert.ToInt32(dtGara.Rows[0]["Piattelli_Ind"]) / Convert.ToInt32(dtGara.Rows[0]["PiattelliSerie"]);
                }
                catch (Exception ex)
                {

                }

                // "TUTTE" is added only to the statino series list. cSerieODT gets the numbered
                // series only.
                cbSerieStatino.Items.Add("TUTTE");

                string stringa = dtGara.Rows[0]["Piattelli_Ind"].ToString().Trim();
                decimal numero;
                // Parsed with the Italian culture set above, so a comma is the decimal separator.
                // If this parse fails, no series are added and no message is shown.
                bool risultato = decimal.TryParse(stringa, out numero);

                if (risultato)
                {
                    string stringa2 = dtGara.Rows[0]["PiattelliSerie"].ToString().Trim();
                    decimal numero2;
                    bool risultato2 = decimal.TryParse(stringa2, out numero2);
                    if (risultato2)
                    {
                        // This is decimal division, so the remainder is kept. With 100/30 = 3.33
                        // the loop below adds series 1 to 3, matching maxserie. With a zero
                        // divisor num is 0 and no series are added.
                        decimal num = numero2 != 0 ? (numero / numero2) : 0;

                        // Compares the int counter with the decimal quotient, so series 1 up to
                        // the floor of num are listed.
                        for (int i = 1; i <= num; i++)
                        {
                            cbSerieStatino.Items.Add(i.ToString());
                            cSerieODT.Items.Add(i.ToString());
                        }
                    }
                    else
                    {
                        // Shown only when PiattelliSerie cannot be parsed. An unparsable
                        // Piattelli_Ind skips the series lists silently.
                        System.Windows.MessageBox.Show("Indicare la specialità!");
                    }
                }
                // Fills the summary grids and the statino type list from the current year,
                // competition and specialty.
                percategoriaqualifica();
                perregionetessera();
                persocieta();
                pernazionalita();
                popolatipostatino();
                popolariepilogosquadre();
                popolariepilogotiratoripersquadra();
                // "TUTTE" is at index 0, ahead of the category names from column 1 of dtCategorie,
                // so selecting index 0 means all categories.
                cCategoria.Items.Add("TUTTE");
                for (int idx = 0; idx < dtCategorie.Rows.Count; idx++)
                {
                    cCategoria.Items.Add(dtCategorie.Rows[idx][1].ToString().Trim());
                }
                cCategoria.SelectedIndex = 0;
                cQualifica.Items.Add("TUTTE");
                // An empty-string entry sits between "TUTTE" and the qualifications read from
                // column 1 of dtQualifiche. SelectedIndex 0 still selects "TUTTE".
                cQualifica.Items.Add("");
                for (int idx = 0; idx < dtQualifiche.Rows.Count; idx++)
                {
                    cQualifica.Items.Add(dtQualifiche.Rows[idx][1].ToString().Trim());
                }
                cQualifica.SelectedIndex = 0;
                // Fills the remaining selection lists (cartridges, guns, clubs, nations, squads,
                // days, fields, bibs, teams, field selection, ISSF groups, shooters, special
                // rankings).
                popolacartucce();
                popolafucili();
                popolasocieta();
                popolanazioni();
                popolasquadre();
                leggigiorni();
                popolacampi();
                popolapettorali();
                popolateam();
                popolaselezionecampi();
                popolagruppiissf();
                popolatiratori();
                popolaclassifichespeciali();
            }
        }

        /// <summary>
        /// Adds totals to the pivot table from EseguiQueryPivot. The new Totali column holds each
        /// row's sum, and a TOTALI row holds each column's sum and the grand total. Column 0 is
        /// treated as the label. Every other pivot cell must hold an integer: an empty or DBNull
        /// cell becomes "" and Convert.ToInt32 throws a FormatException. An empty pivot leaves the
        /// grid unbound.
        /// </summary>
        private void popolariepilogotiratoripersquadra()
        {
            DataTable dt = MainWindow._controller.EseguiQueryPivot(MainWindow.glo.anno, MainWindow.glo.gara);
            if (dt.Rows.Count == 0)
                return;

            // After this Add, the last column is Totali. The loops below run from 1 to Count - 2,
            // skipping the label at 0 and Totali.
            dt.Columns.Add("Totali", typeof(int));
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                int rowSum = 0;
                for (int j = 1; j < dt.Columns.Count - 1; j++) // Exclude the label column and the total column
                {
                    rowSum += Convert.ToInt32(dt.Rows[i][j].ToString().Trim());
                }
                // Example: a row with label "A" and values 3 and 2 gets Totali 5.
                dt.Rows[i][dt.Columns.Count - 1] = rowSum;
            }

            // Add the total row
            DataRow totalRow = dt.NewRow();
            // totalRow is not yet in dt while the column sums are taken, so the sums cover only
            // the data rows.
            totalRow[0] = "TOTALI";
            for (int j = 1; j < dt.Columns.Count - 1; j++) // Exclude the label column and the total column
            {
                int colSum = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    colSum += Convert.ToInt32(dt.Rows[i][j].ToString().Trim());
                }
                totalRow[j] = colSum;
            }

            // Calculate the total sum of all values
            int totalSum = 0;
            // The grand total is the sum of the column totals, so it equals the sum of all row
            // Totali values. For rows (3, 2) and (1, 4) the result is 4 + 6 = 10.
            for (int j = 1; j < totalRow.ItemArray.Length - 1; j++) // Exclude the label column and the total column
            {
                totalSum += Convert.ToInt32(totalRow[j]);
            }
            totalRow[totalRow.ItemArray.Length - 1] = totalSum;

            // The row is added last so it appears at the bottom of the grid and is not counted in
            // its own sums.
            dt.Rows.Add(totalRow);
            // Bind the DataTable to the DataGrid
            dgRiepilogoTiratoriPerSquadra.ItemsSource = dt.DefaultView;
        }

        /// <summary>
        /// Counts registrations per squad, squad category and squad criteria. UNION ALL appends a
        /// TOTALI row with the overall count and NULL in the two descriptive columns. Year and
        /// competition are concatenated into the SQL text, and the result is bound to
        /// dgRiepilogoSquadre as it is.
        /// </summary>
        private void popolariepilogosquadre()
        {
            string query = $"SELECT Squadra, Cat_Squadra 'Categoria Squadra', Criteri_squadra 'Criteri Squadra', COUNT(*) AS Totale\r\n" +
                   $"            FROM gestgaredb.iscrizioni\r\n" +
                   $"            WHERE  Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + "\r\n" +
                   $"            GROUP BY Squadra, Cat_Squadra, Criteri_squadra\r\n\r\n" +
                   $"            UNION ALL\r\n\r\n" +
                   $"            SELECT 'TOTALI', NULL, NULL, COUNT(*)\r\n" +
                   $"            FROM gestgaredb.iscrizioni\r\n" +
                   $"            WHERE Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + ";";

            DataTable dt = MainWindow._controller.EseguiQuery(query);
            dgRiepilogoSquadre.ItemsSource = dt.DefaultView;
        }

        private void popolatiratori()
        {
            // Lists the competition's registrations sorted by Cognome_Nome. Each item is built as
            // "Progressivo Reiscrizione - Cognome_Nome", with each part trimmed.
            string query = $"select * from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Cognome_Nome";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cbTiratori.Items.Add(dt.Rows[i]["Progressivo"].ToString().Trim() + " " + dt.Rows[i]["Reiscrizione"].ToString().Trim() + " - " + dt.Rows[i]["Cognome_Nome"].ToString().Trim());
            }
        }

        private void popolagruppiissf()
        {
            // Only groups with TipoFinale 'I' are listed, sorted by Gruppo. Each item is formatted
            // as "Gruppo - Descrizione".
            string query = $"select * from gestgaredb.gruppi where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and TipoFinale = 'I' order by Gruppo";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cbStampaStatinoISSF.Items.Add(dt.Rows[i]["Gruppo"].ToString().Trim() + " - " + dt.Rows[i]["Descrizione"].ToString().Trim());
            }                      
        }

        /// <summary>
        /// The blank-form types offered depend on the specialty code in MainWindow.glo.specialita.
        /// Any code other than the five handled here leaves cbTipoStatino empty.
        /// </summary>
        private void popolatipostatino()
        {
            switch (MainWindow.glo.specialita)
            {
                case "FO":
                    cbTipoStatino.Items.Add("Statino Fossa");
                    cbTipoStatino.Items.Add("Statino ISSF Fossa");
                    cbTipoStatino.Items.Add("Statino ISSF a 8 Fossa");
                    break;
                case "TA":
                    cbTipoStatino.Items.Add("Statino Trap Americano");
                    break;
                case "SK":
                    cbTipoStatino.Items.Add("Statino Skeet");
                    cbTipoStatino.Items.Add("Statino ISSF Skeet");
                    cbTipoStatino.Items.Add("Statino ISSF a 8 Skeet");
                    break;
                case "PC":
                    cbTipoStatino.Items.Add("Statino PC");
                    cbTipoStatino.Items.Add("Statino Fidasc");
                    break;
                case "SP":
                    cbTipoStatino.Items.Add("Statino SP");
                    cbTipoStatino.Items.Add("Statino Fidasc");
                    break;
            }
        }

        /// <summary>
        /// The two checks are independent, and each one stops the timer when it applies its
        /// colours. If a colouring is pending but its grid is still empty, the timer keeps ticking
        /// every 100 ms.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Colours are applied only after odt has items. The flag is then set so this block
            // does not run again until colorsApplied is cleared.
            if (odt.Items.Count > 0 && !colorsApplied)
            {
                timer.Stop();
                CreaColori();
                colorsApplied = true;
            }
            if(dgODTSequenzaNew.Items.Count > 0 && !colorsAppliedTimeTable)
            {
                timer.Stop();
                // Colours dgODTSequenzaNew using the series held in numeroserie, once that grid
                // has items.
                CreaColoriTimeTable(numeroserie);
                colorsAppliedTimeTable = true;
            }
        }
    }
}
