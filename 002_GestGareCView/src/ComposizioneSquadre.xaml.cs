/*
 * Code-behind of a WPF page that covers team composition, assignment of shooters, the draw and the
 * shooting order of one competition. The constructor prepares a 200 ms DispatcherTimer whose Tick
 * handler recolours the draw grid. Page_Loaded sets the thread culture to Italian and fills every
 * caption from the resource class. It then reads the competition into several DataTables through
 * the controller and stops if nothing is found. Next it shows or hides the tabs, fills the day
 * selectors, chooses the draw type and builds the DTmo columns. Last, it calls a fixed sequence of
 * helper methods that share the control arrays, tables and matrices held as fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Drawing.Imaging;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Threading;
using System.Data;
using Microsoft.Win32;
using static System.Net.Mime.MediaTypeNames;
using GestGareC_Controller;
using GestGareC_Model;
using static System.Net.WebRequestMethods;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using File = System.IO.File;
using GestGareC_View.Resources;
using System.Drawing.Printing;
using System.Runtime.Remoting.Messaging;
using static GestGareC_View.Programma;
using GestGare25Utility;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per ComposizioneSquadre.xaml
    /// </summary>
    public partial class ComposizioneSquadre : Page
    {
        /// <summary>
        /// These control arrays have no initializer, so each stays null until code assigns it, and
        /// indexing one before then throws NullReferenceException.
        /// </summary>
        private TextBox[] tIscritto;
        private TextBox[] tRei;
        private Button[] bRicerca;
        private TextBox[] tNome;
        private Label[] lPettorale;
        private Label[] lNazione;
        private Label[] lCat;
        private Label[] lQua;
        private Label[] lSequenzaNumero;
        private TextBox[] tSequenzaNumero;
        private Label[] liManOti;
        private TextBox[] tOra;
        private TextBox[] tCommento;
        private Label[] lnCampo;
        private Label[] ltitoloOti;
        /// <summary>
        /// The [,] arrays are addressed with two indices, unlike the one-dimensional control arrays
        /// above.
        /// </summary>
        private Button[,] bSqOti;
        private TextBox[,] tSqOti;
        private TextBox[,] tSeOti;

        /// <summary>
        /// ObservableCollection raises change notifications when items are added or removed, so a
        /// bound list follows it; the property starts null because it has no initializer.
        /// </summary>
        public ObservableCollection<Programma.Elemento> Elementi { get; set; }
        /// <summary>
        /// A separate instance is created with each page instance and is not shared with other
        /// pages.
        /// </summary>
        GestGareC_Model.Lingua gloL = new GestGareC_Model.Lingua();
        Multipull multipull = new Multipull();
        Boolean xBool = true;
        /// <summary>
        /// The default 1 is replaced on every load by MainWindow.glo.idgara, which is also shown in
        /// lIdProgramma.
        /// </summary>
        int idProgramma = 1;
        /// <summary>
        /// Recomputed on every load from the competition settings: 1 by default, 2 or 3 depending
        /// on competition type and team options.
        /// </summary>
        int tipoSorteggio = 1;
        string gloS1 = "";
        string gloN = "";
        int gloI1 = 0;
        /// <summary>
        /// DT, DTGiorni, DTCategorie, DTQualifiche, DTClaSpeciali and dtgruppi are passed by ref to
        /// LeggiGara, which may replace these instances with its own.
        /// </summary>
        DataTable DTCategorie = new DataTable();
        DataTable DTQualifiche = new DataTable();
        DataTable DT = new DataTable();
        DataTable DTGiorni = new DataTable();
        DataTable DTClaSpeciali = new DataTable();
        DataTable dtgruppi = new DataTable();
        /// <summary>
        /// DTmo gets its column layout rebuilt in Page_Loaded from the number of fields in the
        /// competition.
        /// </summary>
        DataTable DTmo = new DataTable();
        DataTable DTmoOriginale = new DataTable();
        DataTable DTvisSort = new DataTable();


        /// <summary>
        /// The first dimension of these matrices allows 32 entries (indices 0 to 31) and the second
        /// 150 (0 to 149); any larger index throws IndexOutOfRangeException.
        /// </summary>
        int[] MatCam = new int[32];
        string[] MatSch = new string[32];
        string[] MatOra = new string[150];
        string[,] MatSta = new string[32, 150];
        int[,] MatSqu = new int[32, 150];
        string[,] MatSer = new string[32, 150];
        string[,] MatCom = new string[32, 150];
        /// <summary>
        /// Square 100 by 100 matrix, sized independently of the 32 by 150 matrices above.
        /// </summary>
        int[,] matGrSq = new int[100, 100];
        int[] MatTipo = new int[150];

        /// <summary>
        /// 150 rows of three strings each.
        /// </summary>
        string[,] MatRiga = new string[150, 3];
        string[] otiRiga = new string[100];
        int numeroCampi = 0;
        /// <summary>
        /// Starts at 100, the same as the length of otiRiga.
        /// </summary>
        int numeroRighe = 100;
        int numeroPagina = 1;

        /// <summary>
        /// Set on load from MainWindow.glo.numeroCampi; numeroCampi above keeps its separate
        /// initial value of 0 in the code shown.
        /// </summary>
        int n_Campi = 1;
        /// <summary>
        /// Set only when the draw tabs are hidden, to the number of competition days clamped to at
        /// least 1; Timer_Tick recolours only while it equals 1. Example: giorniDiGara 0 gives 1,
        /// and giorniDiGara 3 gives 3.
        /// </summary>
        int gloVisOti = 0;
        // Giorno del sorteggio mostrato dalla pagina (scheda VisOTI).
        int xNumeroGiorno = 1;
        DispatcherTimer timer;
        /// <summary>
        /// Another 32-entry array, matching the first dimension of the matrices above.
        /// </summary>
        int[] SeqCam = new int[32];
        public ComposizioneSquadre()
        {
            // Named XAML elements exist only after InitializeComponent, so it runs first.
            InitializeComponent();
            
            // A DispatcherTimer raises Tick on the UI thread, so the handler can touch controls
            // directly.
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            timer.Tick += Timer_Tick;

        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns the hosting window; the "as" cast yields null when the host is not
            // a MainWindow, which the check below guards against.
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.RipristinaTipoStampa();
            }

            // CurrentUICulture decides which localized strings the generated resource accessors
            // below return, and CurrentCulture affects number and date formatting on this thread.
            System.Globalization.CultureInfo cInfo = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = cInfo;
            System.Threading.Thread.CurrentThread.CurrentCulture = cInfo;
            // Every caption is taken from the resource class, so the texts follow the UI culture
            // set just above.
            lAnno1.Content = GestGareC_View.Resources.Resource.Anno;
            lGara1.Content = GestGareC_View.Resources.Resource.Gara;
            lSpecialità.Content = GestGareC_View.Resources.Resource.Specialità;
            composizioneSquadre.Header = GestGareC_View.Resources.Resource.Composizione_Squadre;
            TabN_Componenti.Header = GestGareC_View.Resources.Resource.N_Componenti;
            TabN_Squadre.Header = GestGareC_View.Resources.Resource.N_squadre;
            lDescrizione.Content = GestGareC_View.Resources.Resource.Descrizione;
            lGruppo2.Content = GestGareC_View.Resources.Resource.Gruppo;
            rbMattino.Content = GestGareC_View.Resources.Resource.Mattina;
            rbPomeriggio.Content = GestGareC_View.Resources.Resource.Pomeriggio;
            lNumeroseriepergiorno.Content = GestGareC_View.Resources.Resource.Numero_serie_per_giorno;
            lTotaleIscritti.Content = GestGareC_View.Resources.Resource.Totale_Iscritti;
            lImpegnati.Content = GestGareC_View.Resources.Resource.Impegnati;
            chIsc2g.Content = GestGareC_View.Resources.Resource.Iscritti_2_giorno;
            lNumeroSquadre.Content = GestGareC_View.Resources.Resource.Numero_Squadre;
            lTiratoriNelGruppo.Content = GestGareC_View.Resources.Resource.Tiratori_Nel_Gruppo;
            lDaImpegnare.Content = GestGareC_View.Resources.Resource.Da_Impegnare;
            lN_squadrapartenza.Content = GestGareC_View.Resources.Resource.N_Squadra_partenza;
            lPettoraledipartenza.Content = GestGareC_View.Resources.Resource.Pettorale_di_partenza;

            impegnoTiratori.Header = GestGareC_View.Resources.Resource.Impegno_Tiratori;
            lGiorno.Content = GestGareC_View.Resources.Resource.Giorno;
            lN_Squadra.Content = GestGareC_View.Resources.Resource.N_squadre;
            bLeggi.Content = GestGareC_View.Resources.Resource.Leggi_Squadra;
            lGruppo3.Content = GestGareC_View.Resources.Resource.Gruppo;
            lPosizioni1.Content = GestGareC_View.Resources.Resource.Posizioni;
            lMessaggio30.Content = GestGareC_View.Resources.Resource.Messaggio30;
            lMessaggio31.Content = GestGareC_View.Resources.Resource.Messaggio31;
            lSorteggioEffettuato.Content = GestGareC_View.Resources.Resource.Messaggio32;
            lN_Iscritto.Content = GestGareC_View.Resources.Resource.N_Iscritto;
            lRei.Content = GestGareC_View.Resources.Resource.Reisc__Reiscrizione_;      
            lRicerca.Content = GestGareC_View.Resources.Resource.Ricerca;
            lCognomeeNome.Content = GestGareC_View.Resources.Resource.Cognome_Nome;
            lPettorale1.Content = GestGareC_View.Resources.Resource.Pettorale;
            lNazione1.Content = GestGareC_View.Resources.Resource.Nazione;
            lCategoria.Content = GestGareC_View.Resources.Resource.Categoria;
            lQualifica.Content = GestGareC_View.Resources.Resource.Qualifica;
            lRimuovi.Content = GestGareC_View.Resources.Resource.Rimuovi;
            lMessaggio33.Content = GestGareC_View.Resources.Resource.Messaggio33;
            bAnnullaImpegno.Content = GestGareC_View.Resources.Resource.ANNULLA_IMPEGNO_TIRATORI;
            label1_Copy1.Content = GestGareC_View.Resources.Resource.Primo_Giorno_Mattina;
            label1_Copy2.Content = GestGareC_View.Resources.Resource.Primo_Giorno_Pomeriggio;
            label1_Copy4.Content = GestGareC_View.Resources.Resource.Secondo_Giorno_Mattina;
            label1_Copy5.Content = GestGareC_View.Resources.Resource.Secondo_Giorno_Pomeriggio;
            lMessaggio34.Text = GestGareC_View.Resources.Resource.Messaggio34;
            lMessaggio33MT.Content = GestGareC_View.Resources.Resource.lMessaggio33MT; 
            sorteggio.Header = GestGareC_View.Resources.Resource.Sorteggio;
            lMess1.Content = GestGareC_View.Resources.Resource.Messaggio35;
            bSorteggioUguale.Content = GestGareC_View.Resources.Resource.Sorteggio_uguale_giorno_precedente;
            bSorteggioModSequenza.Content = GestGareC_View.Resources.Resource.Sorteggio_con_modifica_sequenza;
            bSorteggio.Content = GestGareC_View.Resources.Resource.SORTEGGIO_M; 
            lModificaSequenza.Content = GestGareC_View.Resources.Resource.Modifica_Sequenza;
            bAnnullaSorteggio.Content = GestGareC_View.Resources.Resource.ANNULLA_SORTEGGIO_GIORNO;
            lTotSor.Content = GestGareC_View.Resources.Resource.Totale_Tiratori;
            lTotSor2.Content = GestGareC_View.Resources.Resource.In_Sorteggio;
            ordineDiTiro.Header = GestGareC_View.Resources.Resource.Ordine_di_Tiro;
            lGiorno1.Content = GestGareC_View.Resources.Resource.Giorno;
            lOrarioInizio.Content = GestGareC_View.Resources.Resource.Ora_Inizio;
            lDuratamin.Content = GestGareC_View.Resources.Resource.Durata__min_;
            lDurataprimamin.Content = GestGareC_View.Resources.Resource.Durata_prima__min_;
            lSquadraPartenza.Content = GestGareC_View.Resources.Resource.Squadra_Partenza;
            rbMatOti.Content = GestGareC_View.Resources.Resource.Mattina;
            rbPomOti.Content = GestGareC_View.Resources.Resource.Pomeriggio;
            ch2gOti.Content = GestGareC_View.Resources.Resource.Iscritti_2_giorno;
            rbPrimaPerBatteria.Content = GestGareC_View.Resources.Resource.Prima_x_batteria;
            rbPrimaPerSerie.Content = GestGareC_View.Resources.Resource.x_serie;
            lMess1_Copy.Content = GestGareC_View.Resources.Resource.EFFETTUARE_ORDINE_DI_TIRO;
            lMess1_Copy1.Content = GestGareC_View.Resources.Resource.PER_IL_GIORNO;
            lMessPomeriggio.Content = GestGareC_View.Resources.Resource.Effettuare_anche_il_Pomeriggio;
            bSequenzaAutomatica.Content=GestGareC_View.Resources.Resource.Sequenza_Automatica;
            bProcediOti.Content = GestGareC_View.Resources.Resource.Prepara_Ordine_di_Tiro;
            bMemorizzaOTI.Content = GestGareC_View.Resources.Resource.Memorizza_Ordine_di_Tiro;
            bAnnullaOti.Content=GestGareC_View.Resources.Resource.Annulla_Ordine_di_Tiro;
            bCancellaApi.Content = GestGareC_View.Resources.Resource.Cancella;
            bInvioapi.Content = GestGareC_View.Resources.Resource.Invio;
            TabOrdinediTiroManuale.Header = GestGareC_View.Resources.Resource.Ordine_di_Tiro_Manuale;
            lGiorno2.Content = GestGareC_View.Resources.Resource.Giorno;
            bLeggiOti.Content = GestGareC_View.Resources.Resource.Leggi_Ordine_di_Tiro;
            bInsRigaOtiMan.Content = GestGareC_View.Resources.Resource.Inserisci_Riga;
            bScriviOtiMan.Content = GestGareC_View.Resources.Resource.Scrivi_Ordine_di_Tiro;
            lDaposizionare.Content = GestGareC_View.Resources.Resource.Da_posizionare;
            lMessaggio36.Content = GestGareC_View.Resources.Resource.Messaggio36;
            lMessaggio37.Content = GestGareC_View.Resources.Resource.Messaggio37;
            Label.Content = GestGareC_View.Resources.Resource.Orario;
            rbManOti1.Content = GestGareC_View.Resources.Resource.Riga_di_Squadre;
            rbManOti2.Content = GestGareC_View.Resources.Resource.Riga_di_Commento;
            bChiudiInsRigaOtiMan.Content = GestGareC_View.Resources.Resource.Chiudi;
            TabListaIscritti.Header = GestGareC_View.Resources.Resource.Tiratore;
            TabVisualizzaSquadre.Header = GestGareC_View.Resources.Resource.Visualizza_Squadre;
            lGiorno3.Content= GestGareC_View.Resources.Resource.Giorno;
            bVisualizzaODT.Content = GestGareC_View.Resources.Resource.Visualizza;
            bStampaSorteggio.Content=GestGareC_View.Resources.Resource.Stampa;
            lMessaggio38.Content = GestGareC_View.Resources.Resource.Messaggio38;




            // LeggiGara fills the tables by ref and returns false when the competition is not
            // found; then only a message is shown and none of the controls, columns or helpers
            // below are set up.
            Boolean res = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref DT, ref DTGiorni, ref DTCategorie,
                                                            ref DTQualifiche, ref DTClaSpeciali, ref dtgruppi);
            if (!res)
            {
                MessageBox.Show("La gara non esiste in archivio");
                return;
            }
            lGara.Content = MainWindow.glo.gara.ToString();
            lAnno.Content = MainWindow.glo.anno.ToString();
            lSpecialita.Content = MainWindow.glo.specialita;
            idProgramma = MainWindow.glo.idgara;
            lIdProgramma.Content = idProgramma;
            // With sorteggio equal to 1 the four draw tabs are shown; otherwise they are hidden
            // and the page opens directly on the draw view.
            if (MainWindow.glo.sorteggio == 1)
            {
                composizioneSquadre.Visibility = Visibility.Visible;
                impegnoTiratori.Visibility = Visibility.Visible;
                sorteggio.Visibility = Visibility.Visible;
                ordineDiTiro.Visibility = Visibility.Visible;
            }
            else
            {        
                // Hidden keeps the tabs' layout space, unlike Collapsed.
                composizioneSquadre.Visibility = Visibility.Hidden;
                impegnoTiratori.Visibility = Visibility.Hidden;
                sorteggio.Visibility = Visibility.Hidden;
                ordineDiTiro.Visibility = Visibility.Hidden;
                gloVisOti = MainWindow.glo.giorniDiGara;
                if (gloVisOti < 1)
                    gloVisOti = 1;
                tGiornoVisSort.Text = gloVisOti.ToString();
                // Shows the draw of day 1, while the text box was just set to the clamped number
                // of days.
                _037_VisualizzaSorteggio(1);
                // Zero-based index, so the eighth tab is selected.
                tabcontrol.SelectedIndex = 7;
            }
             
            TabListaIscritti.Visibility = Visibility.Visible;
            // The text is set before the combo box receives any items.
            cGiornoImpegno.Text = MainWindow.glo.giorno.ToString();
            lSqCon.Content = "";
            lSqPos.Content = "";
            lMessaggioOTI.Content = "";
            bMemorizzaOTI.Visibility = Visibility.Visible; 
            n_Campi = MainWindow.glo.numeroCampi;
            // Only cGiornoOT and cGiornoOTMAN are cleared before the loop; cGiornoImpegno is
            // filled without clearing.
            cGiornoOT.Items.Clear();
            cGiornoOTMAN.Items.Clear();
            // One string item per competition day, from 1 to giorniDiGara; with 0 or fewer days
            // the lists stay empty.
            for (int i1 = 1; i1 <= MainWindow.glo.giorniDiGara; i1++)
            {
                cGiornoOT.Items.Add(Convert.ToString(i1));
                cGiornoOTMAN.Items.Add(Convert.ToString(i1));
                cGiornoImpegno.Items.Add(Convert.ToString(i1)); 
            }
            cGiornoImpegno.SelectedItem = 0;
            cGiornoImpegno.SelectedValue = "1";

            // The checks run in sequence, so a later match overrides an earlier one. Example: type
            // "I" with mixedTeam 1 ends as 3, not 2.
            tipoSorteggio = 1;
            if (MainWindow.glo.tipoCompetizione == "I")
                tipoSorteggio = 2;
            // The single | evaluates both comparisons, with the same result as ||.
            if ( MainWindow.glo.squadrePrefissate == 1 | MainWindow.glo.mixedTeam == 1)
                tipoSorteggio = 3;

            cGiornoOT.Text = "1";
            cGiornoOTMAN.Text= "1";
            // Sets the day box to "1" whatever the branch above wrote into it.
            tGiornoVisSort.Text= "1";
            // These hard-coded two-line texts replace the resource captions assigned earlier in
            // this method, because the later assignment wins.
            bSorteggioModSequenza.Content = "    Sorteggio con \n Modifica Sequenza";
            bSorteggioUguale.Content = "Copia Sorteggio da \n Giorno Precedente";
            bSorteggioModSequenza.Visibility = Visibility.Visible;
            bSorteggioUguale.Visibility = Visibility.Visible;
            grModSequenza.Visibility = Visibility.Visible; 

            // The second-day enrolment checkboxes appear in both the assignment and shooting-order
            // tabs only when the competition enables them.
            if (MainWindow.glo.Isc_2Giorno)
            {
                chIsc2g.Visibility = Visibility.Visible;
                ch2gOti.Visibility = Visibility.Visible;
            }
            else
            {
                chIsc2g.Visibility = Visibility.Hidden;
                ch2gOti.Visibility = Visibility.Hidden;
            }
            // When morning and afternoon sessions are on, the morning option is preselected in
            // both tabs; the start time defaults to 09:00 in either case.
            if (MainWindow.glo.MatPom)
            {
                gridMatPom.Visibility = Visibility.Visible;
                rbMattino.IsChecked = true;
                rbMatOti.IsChecked = true;
                tOraOT.Text = "09:00";
                rbPomOti.IsChecked = false;
                rbMatOti.Visibility = Visibility.Visible;
                rbPomOti.Visibility = Visibility.Visible;

            }
            else
            {
                tOraOT.Text = "09:00";
                // Collapsed removes the controls from layout, so no empty space is left.
                rbMatOti.Visibility = Visibility.Collapsed;
                rbPomOti.Visibility = Visibility.Collapsed;
                gridMatPom.Visibility = Visibility.Collapsed;
            }

            DTmo.Clear();
            DTmo.Columns.Clear();
            // Three fixed columns come first, then the per-field columns.
            DTmo.Columns.Add("Orario", typeof(string));
            DTmo.Columns.Add("Tipo", typeof(int));
            DTmo.Columns.Add("Commento", typeof(string));
            // Columns are added on every load to the same DataTable instance; the rows and
            // columns are cleared first so that a second Loaded event rebuilds them.
            for (int i4 = 1; i4 <= MainWindow.glo.numeroCampi; i4++)
            {
                // Four columns per field. Example: with 3 fields DTmo gets 3 + 12 = 15 columns,
                // from Campo1, CampoA1, Squadra1, Serie1 up to Serie3.
                DTmo.Columns.Add("Campo" + i4, typeof(int));
                DTmo.Columns.Add("CampoA" + i4, typeof(string));
                DTmo.Columns.Add("Squadra" + i4, typeof(int));
                DTmo.Columns.Add("Serie" + i4, typeof(string));
            }
             
            // These helper calls come after LeggiGara has filled the tables and DTmo has its
            // columns, so any of them that reads these fields sees this load's data.
            _00_CreaControlli();
            _00_CreaControlliManOti(); 
            _001_CaricaGruppiSquadre();
            _002_CalcolaTotIscritti();
            _005_ClearGruppi();
            // The explicit cast only makes the int type of the argument visible.
            _004_ImpegnatiInGriglia((int)0);
            _006_VisualizzaSerieProgramma();
            int res1 = 0;
            // Reads the shooting order of day 1; res1 is passed by ref to receive a result code.
            _04_LeggiOrdineDiTiro(1, ref res1);
            _00_VisualizzaStati();
            _003_ListaGruppi();
            // The insert panel starts hidden after every load.
            cvInserisci.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Runs on the UI thread at each 200 ms tick while the timer runs; &amp;&amp; stops the
        /// check early when the grid has no rows, and colours are applied only when gloVisOti
        /// equals 1.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (dgVisSort.Items.Count > 0 && gloVisOti == 1)
            { 
                CreaColori();
            }
        }
    }
}
