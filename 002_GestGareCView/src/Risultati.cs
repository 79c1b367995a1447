/*
 * A WPF page, paired with its XAML markup, that holds fields for many rows and grids of labels,
 * buttons and text boxes, plus counters, fixed-size work arrays and three timers, all set up when
 * the page is built. Field initializers run before the constructor body, so MainWindow.glo must
 * already be set when the page is created. The controller is not passed to the constructor; it
 * arrives through SetController, and _controller stays null until then. Checking the PDF option
 * writes the print type into the shared glo object, and the tab selection handler has no body.
 */
using GestGareC_Controller;
using GestGareC_Model;
using static GestGareC_View.Programma;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Risultati.xaml
    /// </summary>
    public partial class Risultati : Page
    {
        private Button[] bCerca;
        private Label[] lNome;
        private Label[] labelNome;
        private Label[] lPettorale;
        private Label[] labelPettorale;
        private Label[] lIsc;
        private Label[] lRei;
        /// <summary>
        /// Two-dimensional button grid, unlike the one-dimensional arrays around it.
        /// </summary>
        private Button[,] lPiattello;
        private Label[,] nomePiattello;
        private Label[] labelRisultati;
        private TextBox[] tPosZero;
        private Label labelPosZero;
        private TextBox[] tTotZeri;
        private Label[] labelTotZeri;
        private TextBox[] tTotBuoni;
        private Label[] labelTotBuoni;
        private Label[] lTotale;
        private Label[] labelTotale;
        private Button[] bRipeti;
        private Button[] bTutti0;
        private Button[] bTutti1;
        private Label[] lSerieT;
        private Label[] lEstesaT;
        private Label labelSerieT;
        private Label[] lCampoT;
        private Label labelCampoT;
        private Label[] lBatteriaT;
        private Label labelBatteriaT;
        private Label[] lOrarioT;
        private Label labelOrarioT;
        private Button[,] lPiattelloT;
        private Label[] nomePiattelloT;
        private Label labelPiattelloT;
        private Label[] lTotaleT;
        private Label labelTotaleT;
        private Button[] bTutti1T;
        private Button[] bTutti0T;
        private Button[] bTuttiSpaziT;
        private Button[] bSerieIssf;
        private Label labelPiattelloISSF;
        private Label[] lPiattelli_c;
        private Label[] lNomi_c;
        /// <summary>
        /// Two-dimensional text box grid.
        /// </summary>
        private TextBox[,] tRisultati_c;
        private Button[] bConferma_c;
        private Button[] bCerca_c;
        private Label[] lTot_c;
        private Label[] lPos_c;
        private Label[] lStep_c;
        private TextBox[] tImporto_c;
        private Label labelTot;
        private Label labelPos;
        private Label labelImp;
        private Button bImporti_c;
        private Label[] lNomiTeam_c;
        private Label[] lTotTeam_c;
        private Label[] lPosTeam_c;
        private Label[] lspaSquNome;
        private Label[] lspaSquIsc;
        private Label[] lspaSquRei;
        private TextBox[] tspaSquBuoni;

        public ObservableCollection<Elemento> Elementi { get; set; }
        /// <summary>
        /// The shared MainWindow.glo, read here under the short name.
        /// </summary>
        GestGareC_Model.Glo glo = MainWindow.glo;

        /// <summary>
        /// Each page instance builds its own Multipull object, so nothing held in it is shared
        /// between pages.
        /// </summary>
        GestGareC_Controller.Multipull multipull = new GestGareC_Controller.Multipull();
        public Risultati()
        {
            // Builds the controls declared in the XAML file. The control arrays above are not
            // filled here and stay null.
            InitializeComponent();
        }
        private int rigaCorrente = 0;
        private int numeroZeri = 0;
        private int inizio = 20;
        private int inizioLabel = 12;
        private int passoOri = 8;
        private int passo = 0;
        private int passoT = 0;
        private int gloPara = 0;
        private int gloRiga = 0;
        private string tipoBatteria = "Q";
        private bool xBool = true;
        private int flagIssf = 0;
        private int w = 0;              //conteggio mirini
        /// <summary>
        /// The int is read once, at construction, so a later change to massimoCompBatteria in glo
        /// does not reach this field.
        /// </summary>
        private int componentiBatteria =MainWindow.glo.massimoCompBatteria;
        private int MaxComponentiBatteria = 10;
        private string tipoFinaleISSF = "";
        /// <summary>
        /// These arrays have a fixed length of 20, so any index from 20 up throws
        /// IndexOutOfRangeException.
        /// </summary>
        private int[] vFasi_c = new int[20];
        private int[] vEscludere_c = new int[20];
        private int[,] vPro_c = new int[20, 3];
        private int[] vQualifica_c = new int[20];
        private string[] vRei_c = new string[20];
        private int vnTiratori_c = 0;
        private int vnFasi_c = 0;
        private int gloColora = 0;              //numero di piattelli ad alzata singola per la colorazione RitAbb
        /// <summary>
        /// The length comes from glo.piattelliSerie when the page is created. A value of zero gives
        /// an empty array, and a negative value throws OverflowException while the page is being
        /// built.
        /// </summary>
        private int[] Spz = new int[MainWindow.glo.piattelliSerie];
        /// <summary>
        /// A DispatcherTimer starts disabled, so none of these three timers fires until it is
        /// started.
        /// </summary>
        private DispatcherTimer Timer1 = new System.Windows.Threading.DispatcherTimer();
        private DispatcherTimer TimerColora = new System.Windows.Threading.DispatcherTimer();
        private DispatcherTimer TimerSincro = new System.Windows.Threading.DispatcherTimer();
        private UserController _controller;
        public void SetController(UserController controller)
        {
            // Stores the reference as given, with no null check, so passing null leaves the page
            // without a controller.
            _controller = controller;
        }
        public string classificaselezionata = "";

        /// <summary>
        /// Empty handler, so changing the tab has no effect here.
        /// </summary>
        private void tabRisultati_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void rbPdf_Checked(object sender, RoutedEventArgs e)
        {
            // Only the checked event sets the value. Clearing the radio button does not reset
            // tipoStampa, and the value stays in glo for every other reader.
            MainWindow.glo.tipoStampa = "PDF";
        }
    }
}
