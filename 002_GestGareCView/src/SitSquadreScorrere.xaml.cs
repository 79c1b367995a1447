using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Data;
using System.Linq;
using GestGareC_View.Resources;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using System;
using GestGareC_Controller;


namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for SitSquadreScorrere.xaml
    /// </summary>
    public partial class SitSquadreScorrere : Window
    {
        /// <summary>
        /// Win32 SendMessage, used by ResizeWindow to send a message to this window's native
        /// handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Releases mouse capture held by a window of this thread; ResizeWindow calls it just
        /// before sending its message.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr ReleaseCapture();

        private System.Windows.Point clickPosition; // per la move della window

        private bool isResizing = false;
        private int cellaOrigineRow = 0;
        private int cellaOrigineCol = 0;
        private int cellaDestinazioneRow = 0;
        private int cellaDestinazioneCol = 0;

        private bool isSq = false;
        private bool xBool = true;

        /// <summary>
        /// Per-field slot tables indexed [position of the field in the field list, slot], where
        /// slot n is the n-th team shown in that field's column: SeqSq team number, SeqSe series,
        /// SeqFl source flag (1 from the batterie table, 2 when computed from the sequence), SeqOr
        /// time, SeqId battery ID. The first size is read from MainWindow.glo.numeroCampi when the
        /// window is created, so the builders rely on the field list having no more entries than
        /// that.
        /// </summary>
        int[,] SeqSq = new int[MainWindow.glo.numeroCampi, 501];
        string[,] SeqSe = new string[MainWindow.glo.numeroCampi, 501];
        int[,] SeqFl = new int[MainWindow.glo.numeroCampi, 501];
        string[,] SeqOr = new string[MainWindow.glo.numeroCampi, 501];
        int[,] SeqId = new int[MainWindow.glo.numeroCampi, 501];

        /// <summary>
        /// Width of the band along the right and bottom edges that acts as a resize grip in the
        /// window's mouse handlers.
        /// </summary>
        private const int RESIZE_HANDLE_SIZE = 10; // ridimensiona


        // swap celle
        private DataGridCellInfo sourceCellInfo;
        // swap Righe con Drag and Drop
        private DataGridCell _draggedCell;
        /// <summary>
        /// Press position relative to the window root, compared with later positions to decide when
        /// a drag begins.
        /// </summary>
        private System.Windows.Point _startPoint;
        //
        // ridimensiona colonne quando le celle cambiano colore
        private System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Set once the timer has coloured the rows, so Timer_Tick colours them at most once even
        /// if another tick is already queued.
        /// </summary>
        private bool colorsApplied = false;
        //
        private UserController _controller;  // ✅ Campo

        public SitSquadreScorrere()
        {
            InitializeComponent();

            // The wait cursor covers the day lookup and any grid build that its selection change
            // triggers; it is set back to Arrow at the end of the constructor.
            this.Cursor = Cursors.Wait;

            if (MainWindow.glo.scorrere == 1)
                labelSco.Visibility = Visibility.Hidden;

            // Must run after InitializeComponent because it writes to cGiorno, tAnno and tGara.
            _00_leggiSituazione();


            // ridimensiona
            this.MouseMove += SitSquadreScorrere_MouseMove;
            // Window-level handlers that drive the edge-grip cursor and the resizing.
            this.MouseDown += SitSquadreScorrere_MouseDown;
            //

            timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100) // Controlla ogni 100ms
            };
            // Polls every 100 ms because the grid has no generated rows while the constructor
            // runs; Timer_Tick stops the timer once the grid has items.
            timer.Tick += Timer_Tick;
            timer.Start();
            this.Cursor = Cursors.Arrow;
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void SitSquadreScorrere_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left press starts a resize. The corner test comes first because a point in
            // the corner also meets both single-edge tests; a press outside the grip band does
            // nothing here.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                System.Windows.Point pos = e.GetPosition(this);

                // Controlla se il mouse è sull'angolo inferiore destro
                if (pos.X >= this.ActualWidth - RESIZE_HANDLE_SIZE && pos.Y >= this.ActualHeight - RESIZE_HANDLE_SIZE)
                {
                    ResizeWindow(ResizeDirection.BottomRight);
                }
                else if (pos.X >= this.ActualWidth - RESIZE_HANDLE_SIZE)
                {
                    ResizeWindow(ResizeDirection.Right);
                }
                else if (pos.Y >= this.ActualHeight - RESIZE_HANDLE_SIZE)
                {
                    ResizeWindow(ResizeDirection.Bottom);
                }
            }
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void SitSquadreScorrere_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Same zone tests in the same order as the mouse-down handler, so the cursor shown
            // matches the resize a left press at that point would start.
            System.Windows.Point pos = e.GetPosition(this);

            if (pos.X >= this.ActualWidth - RESIZE_HANDLE_SIZE && pos.Y >= this.ActualHeight - RESIZE_HANDLE_SIZE)
            {
                this.Cursor = Cursors.SizeNWSE;
            }
            else if (pos.X >= this.ActualWidth - RESIZE_HANDLE_SIZE)
            {
                this.Cursor = Cursors.SizeWE;
            }
            else if (pos.Y >= this.ActualHeight - RESIZE_HANDLE_SIZE)
            {
                this.Cursor = Cursors.SizeNS;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        private void ResizeWindow(ResizeDirection direction)
        {
            // Mouse capture is released first, then message 0x112 is sent with wParam 61440 plus
            // the ResizeDirection value: BottomRight (8) gives 61448, Right (2) gives 61442,
            // Bottom (6) gives 61446.
            ReleaseCapture();
            SendMessage(new WindowInteropHelper(this).Handle, 0x112, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }


        private void Timer_Tick(object sender, EventArgs e)
        {
            // Acts only until the grid first has items: the timer is stopped before colouring and
            // colorsApplied blocks a second pass, so later rebuilds of the grid are not coloured
            // again by this timer.
            if (odt.Items.Count > 0 && !colorsApplied)
            {
                timer.Stop(); // Ferma il timer dopo l'evento
                CreaColori();           // Evoca la creazione dei colori nel blocco

                colorsApplied = true;
            }
        }

        /// <summary>
        /// Colora le righe già generate con le regole di odt_LoadingRow.
        /// </summary>
        private void CreaColori()
        {
            // Calls odt_LoadingRow directly for each row whose container already exists; with row
            // virtualization, rows not yet realised return null from ContainerFromIndex and are
            // skipped.
            for (int i = 0; i < odt.Items.Count; i++)
                if (odt.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow riga)
                    odt_LoadingRow(odt, new DataGridRowEventArgs(riga));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //  Prima carica la CULTURE corretta
            CultureInfo culture = new CultureInfo("it");
            // The Italian culture is set on this thread before the captions are read from
            // Resource, so resource strings that depend on the current UI culture come out in
            // Italian.
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            lAnno.Content = Resource.Anno;
            lGara.Content = Resource.Gara;
            lGiorno.Content = Resource.Giorno;
            bCancella.Content = Resource.Chiudi;
            lMessaggio53.Content = Resource.Messaggio53;
            labelSco.Content = Resource.Messaggio54;

            // Looks up the grid by its XAML name into a local that shadows the odt field, then
            // sizes its columns; AdattaColonne returns at once if the grid has no width yet.
            DataGrid odt = this.FindName("odt") as DataGrid;
            AdattaColonne(odt);
        }

        /// <summary>
        /// Colours a row from its index alone, following the eight-row card layout the builders
        /// produce: row 0 (field header) is light green, rows 1, 9, 17, … ((i − 1) % 8 == 0, the
        /// card headers) are sea green with white text, and rows whose (i − 2) % 8 is 0–5 (the six
        /// member rows) are light blue. Separator rows 8, 16, … match no rule and stay transparent.
        /// Later rules override earlier ones, and CreaColori reuses this method for rows already on
        /// screen.
        /// </summary>
        private void odt_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Imposta il colore di sfondo in base all'indice della riga
            int rowIndex = e.Row.GetIndex();

            // ❗ Imposta un colore di default su tutte le righe
            e.Row.Background = Brushes.Transparent;
            e.Row.Foreground = Brushes.Black;
            switch (rowIndex)
            {
                case 0:
                    e.Row.Background = Brushes.LightGreen; // Riga 0 (verde)
                    break;
                case 1:
                    break;
            }

            // Gestione righe 8 (17, 25, 33, ...) – dopo la riga "=====" ogni 8 righe successive
            if (rowIndex >= 1 && (rowIndex - 1) % 8 == 0)
            {
                e.Row.Background = Brushes.LightSeaGreen;
                e.Row.Foreground = Brushes.White; // Testo bianco per migliore leggibilità
            }

            if (rowIndex >= 2) // Inizia dalla seconda riga
            {
                int indiceBase = 2; // Inizia subito dopo la linea "======"

                // Example: row 11 gives (11 − 2) % 8 = 1, so it becomes light blue; row 8 gives 6
                // and row 9 gives 7, so neither is repainted here and row 9 keeps the sea green
                // set above.
                int relativeIndex = (rowIndex - indiceBase) % 8; // Usa 8 invece di 7
                if (relativeIndex >= 0 && relativeIndex < 6) // Ora le righe "card" sono solo 6
                {
                    e.Row.Background = Brushes.LightBlue;
                    e.Row.Foreground = Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Colours one cell of a realised row. The first DataGridCellsPresenter found depth-first
        /// under the row generates the cells; ContainerFromIndex returns null for a column whose
        /// cell is not generated, and then nothing changes.
        /// </summary>
        private void SetCellBackground(DataGridRow row, int columnIndex, Brush color)
        {
            var cellPresenter = GetVisualChild<DataGridCellsPresenter>(row);
            if (cellPresenter != null)
            {
                var cell = (DataGridCell)cellPresenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
                if (cell != null)
                {
                    cell.Background = color; // ✅ Ora cambia il colore di TUTTA la cella (bordi compresi)
                }
            }
        }
        /// <summary>
        /// Depth-first, pre-order search of the visual tree below parent. It returns the first
        /// descendant of type T, or null when there is none; FindVisualChild below performs the
        /// same search.
        /// </summary>
        private T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T)
                {
                    return (T)child;
                }

                T childOfChild = GetVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the day selector with every calendar day from Data_Inizio to Data_fine inclusive
        /// for the current year and competition, then shows the year and competition numbers. The
        /// query formats dates as yyyy-MM-dd and they are parsed with that exact pattern, so the
        /// combo items use the same form the batterie queries later compare with Data. A three-day
        /// range gives three items. With no programme row the list stays empty and no day is
        /// selected.
        /// </summary>
        private void _00_leggiSituazione()
        {
            string sqlcomando = "select date_format(Data_Inizio, '%Y-%m-%d'), date_format(Data_fine, '%Y-%m-%d') from gestgaredb.programma where Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
            DataTable dtd = MainWindow._controller.EseguiQuery(sqlcomando);
            if (dtd.Rows.Count > 0)
            {
                DateTime dtp = DateTime.ParseExact(dtd.Rows[0][0].ToString().Trim(), "yyyy-MM-dd", null);
                DateTime dtp1 = DateTime.ParseExact(dtd.Rows[0][1].ToString().Trim(), "yyyy-MM-dd", null);
                for (DateTime dt = dtp; dt <= dtp1; dt = dt.AddDays(1))
                {
                    cGiorno.Items.Add(dt.ToString("yyyy-MM-dd"));
                }
                // Moving the selection from none to the first day raises the selection change that
                // leads cGiorno_SelectionChanged to build the grid.
                cGiorno.SelectedIndex = 0;
            }
            tAnno.Text = MainWindow.glo.anno.ToString();
            tGara.Text = MainWindow.glo.gara.ToString();
        }
        /// <summary>
        /// Builds the grid in scorrere mode. It reads the competition's field list and fills the
        /// slot arrays from the configured sequence, where each field gets computed team numbers
        /// spaced by the highest sequence group. It then loads every day-1 entry once into a
        /// dictionary and writes 30 cards per field. Card headers hold "B.k", "Sq. n" and
        /// "S.series"; ODT_Drop tests the "Sq. " prefix to choose its team-swap branch. Any
        /// exception is shown in a message box and leaves the previous grid in place.
        /// </summary>
        private void _01_CreaSituazione() // Scorrere

        {
            try
            {

                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:ss:mm"));
                // The slot arrays are shared with the double-click handler and with the other
                // builder, so they are cleared before refilling; otherwise slots from an earlier
                // day or mode would survive.
                Array.Clear(SeqSq, 0, SeqSq.Length);
                Array.Clear(SeqSe, 0, SeqSe.Length);
                Array.Clear(SeqFl, 0, SeqFl.Length);
                Array.Clear(SeqOr, 0, SeqOr.Length);
                Array.Clear(SeqId, 0, SeqId.Length);
                // Returns the field numbers as one '|'-separated string.
                // RIGHT(CONCAT('000',Campo),2) orders by the last two characters of the
                // zero-padded value, so field 9 ("09") sorts before field 10, and numbers with
                // three or more digits sort by their last two digits only.
                string sqlcomand = "SELECT (select DISTINCT group_concat(Campo order by RIGHT(CONCAT('000',Campo),2)  SEPARATOR '|')) " +
                                    "FROM gestgaredb.programma_campi, gestgaredb.programma where programma.id=programma_campi.idprogramma and programma.id=" + MainWindow.glo.idgara.ToString();

                DataTable dtd = MainWindow._controller.EseguiQuery(sqlcomand);
                // With no row the method stops before touching the grid, so the grid keeps its
                // earlier content while the slot arrays are already cleared.
                if (dtd.Rows.Count == 0)
                    return;
                string[] sCampi = dtd.Rows[0][0].ToString().Trim().Split('|');
                DataTable odt1 = new DataTable();
                // Adds five columns per field in this order: S, Campo n, C, Q, SS, each suffixed
                // with the field's position i. Every later index is a * 5 plus an offset: 0
                // number, 1 team or name, 2 category, 3 series.
                int[] CampoSq = new int[sCampi.Length];
                for (int i = 0; i < sCampi.Length; i++)
                {
                    CampoSq[i] = 0;
                    odt1.Columns.Add("S" + i.ToString());
                    odt1.Columns.Add("Campo " + sCampi[i].ToString());
                    odt1.Columns.Add("C" + i.ToString());
                    odt1.Columns.Add("Q" + i.ToString());
                    odt1.Columns.Add("SS" + i.ToString());
                }
                // Row 0 holds the field header "C. n" in each field's second column; ODT_Drop
                // reads field numbers back from this row.
                DataRow row = odt1.NewRow();
                for (int i = 0; i < sCampi.Length; i++)
                {
                    row[i * 5] = "";
                    row[1 + (i * 5)] = "C. " + sCampi[i].ToString();
                    row[2 + (i * 5)] = "";
                    row[3 + (i * 5)] = "";
                    row[4 + (i * 5)] = "";
                }
                odt1.Rows.Add(row);
                DataRow rowB = odt1.NewRow();

                int x = 0;
                int y = 0;
                int maxY = 0;
                int maxX = 0;
                DataTable dt_sql = new DataTable();
                int compBatteria = MainWindow.glo.massimoCompBatteria;
                // aSqSeq marks team numbers already taken and is indexed by the computed team
                // number, so it covers numbers below 50,000. aSeqCampo maps [Progressivo,
                // Grupposequenza] to a field number, and its size limits both indexes to 0–99.
                int[] aSqSeq = new int[500 * 100];
                int[,] aSeqCampo = new int[100, 100];


                #region cerca i campi da prendere
                // For the current competition, reads each step of the configured sequence with its
                // group, its progressive and the field that programma_campi assigns to that
                // sequence number.
                sqlcomand = "SELECT seqimpostata_sequenza.Grupposequenza, seqimpostata_sequenza.Progressivo, seqimpostata_sequenza.sequenza, programma_campi.Campo " +
                   "FROM SeqImpostata, seqimpostata_sequenza , programma_campi " +
                   "WHERE IDGARA=" +
                    MainWindow.glo.idgara.ToString() +
                   " AND SeqImpostata.ID=seqimpostata_sequenza.Id_SeqImpostata and programma_campi.idprogramma = idgara and programma_campi.sequenza  = seqimpostata_sequenza.sequenza " +
                   "ORDER BY GruppoSequenza, Progressivo, Sequenza";


                dt_sql = MainWindow._controller.EseguiQuery(sqlcomand);

                if (dt_sql.Rows.Count > 0)
                {
                    for (int riga = 0; riga < dt_sql.Rows.Count; riga++)
                    {
                        // A value that does not parse leaves 0 in x or y, because TryParse sets
                        // its out value to 0 on failure. The row is then skipped by the x > 0 & y
                        // > 0 test and cannot raise maxX or maxY. Example: group 2, progressive 3
                        // on field 5 stores aSeqCampo[3, 2] = 5.
                        xBool = int.TryParse(dt_sql.Rows[riga]["Grupposequenza"].ToString(), out x);
                        xBool = int.TryParse(dt_sql.Rows[riga]["Progressivo"].ToString(), out y);
                        if (x > 0 & y > 0)
                            aSeqCampo[y, x] = Convert.ToInt32(dt_sql.Rows[riga]["Campo"]);

                        if (y > maxY) maxY = y;

                        if (x > maxX) maxX = x;
                    }
                }
                dt_sql.Dispose();
                #endregion

                // Mappa campoNumero -> lista (rigaCampo, colonnaProgressivo) dalla griglia aSeqCampo
                int baseOffsetLookup = 0;
                // Inverts aSeqCampo: for each field number it lists every (cc, rr) cell that holds
                // it, with cc stored in gs and rr in pr. Cells never assigned hold 0, so they are
                // collected under key 0, which no field column asks for unless a field is numbered
                // 0.
                var campoLookup = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<(int gs, int pr)>>();
                for (int cc = 1; cc <= maxY; cc++)
                {
                    for (int rr = 1; rr <= maxX; rr++)
                    {
                        int cpo = aSeqCampo[cc, rr];
                        if (!campoLookup.ContainsKey(cpo))
                            campoLookup[cpo] = new System.Collections.Generic.List<(int gs, int pr)>();
                        campoLookup[cpo].Add((cc, rr));
                    }
                }

                // Per ogni colonna di campo, posiziona solo le squadre che giocano su QUESTO campo
                for (int a = 0; a < sCampi.Length; a++)
                {
                    // A field value that is not numeric makes Convert.ToInt32 throw, which ends in
                    // the catch below.
                    int numCampo = Convert.ToInt32(sCampi[a]);

                    if (!campoLookup.ContainsKey(numCampo))
                        continue;

                    // For each round i and each cell on this field, the team number is i * maxX +
                    // pr, and fl puts it in the first free slot at or after i. Example with maxX =
                    // 3 and cells (1,1) and (1,2) on this field: round 0 places teams 1 and 2 in
                    // slots 0 and 1. Round 1 places team 4 in slot 2, because fl skips the taken
                    // slot 1, and team 5 in slot 3.
                    for (int i = 0; i < 500; i++)
                    {
                        foreach (var coord in campoLookup[numCampo])
                        {
                            int gs = coord.gs;
                            int pr = coord.pr;
                            int baseOffset = (i * maxX) + pr;

                            if (aSqSeq[baseOffset] != 0) continue;  // squadra già assegnata

                            // When no free slot remains, fl returns i itself and that slot is
                            // overwritten.
                            int nlp = fl(a, i);
                            SeqSq[a, nlp] = baseOffset;
                            SeqFl[a, nlp] = 2;
                            // Computed placements get flag 2, time "0800" and, as series, the
                            // first index of the cell they came from.
                            SeqOr[a, nlp] = "0800";
                            SeqSe[a, nlp] = gs.ToString();
                        }
                    }
                }

                // Dizionario (squadra, posizione) -> iscritto, letto una sola volta dal DB
                string batchQuery = "SELECT g.N_SQUADRA, g.N_POSIZIONE, i.cognome_nome, i.categoria " +
                    "FROM ISCRIZIONI i " +
                    "JOIN ISCRIZIONI_GIORNI g ON i.ID = g.IDISCRIZIONI " +
                    "WHERE g.GIORNO = 1 AND i.IDGARA = " + MainWindow.glo.idgara.ToString();
                // One query loads every day-1 entry of the competition. Grouping by (team,
                // position) and keeping the first row leaves one member per key, so duplicate rows
                // in the table cannot make ToDictionary throw. Field<int> requires both columns to
                // come back as int.
                var batchData = MainWindow._controller.EseguiQuery(batchQuery);
                var dbDict = batchData.AsEnumerable()
                    .GroupBy(r => new
                    {
                        Squadra = r.Field<int>("N_SQUADRA"),
                        Posizione = r.Field<int>("N_POSIZIONE")
                    })
                    .ToDictionary(g => g.Key, g => g.First());

                // Writes 30 cards per field, one per slot 0–29; slots beyond 29 are filled but not
                // shown. CampoSq counts cards per field for the "B.k" label, so slot 0 is B.1.
                for (int x1 = 0; x1 < 30; x1++)
                {
                    row = odt1.NewRow();
                    for (int a = 0; a < sCampi.Length; a++)
                    {
                        CampoSq[a]++;
                        row[a * 5] = "B." + CampoSq[a].ToString();
                        row[1 + (a * 5)] = "Sq. " + SeqSq[a, x1].ToString();
                        row[2 + (a * 5)] = "";
                        row[3 + (a * 5)] = "S." + SeqSe[a, x1];
                        row[4 + (a * 5)] = "";
                    }
                    odt1.Rows.Add(row);


                    // Six member rows, one for each position 1–6 of the slot's team. Column 0
                    // numbers members continuously across cards: slot 1, position 1 gives 1 * 6 +
                    // 0 + 1 = 7.
                    for (int arm = 0; arm < 6; arm++)
                    {
                        row = odt1.NewRow();
                        for (int a = 0; a < sCampi.Length; a++)
                        {
                            int col = a * 5;
                            int squadra = SeqSq[a, x1];
                            int posizione = arm + 1;

                            // STEP 1: Inizializza SEMPRE la colonna 0 con il numero progressivo
                            row[col] = (x1 * 6 + arm + 1).ToString();

                            // STEP 2: Lookup nel dizionario pre-calcolato (O(1), zero DB access)
                            var key = new { Squadra = squadra, Posizione = posizione };
                            if (dbDict.TryGetValue(key, out DataRow dataRow))
                            {
                                row[col + 1] = dataRow["cognome_nome"].ToString();
                                row[col + 2] = dataRow["categoria"].ToString();
                                row[col + 3] = "";
                                row[col + 4] = "";
                            }
                            else
                            {
                                row[col + 1] = "";
                                row[col + 2] = "";
                                row[col + 3] = "";
                                row[col + 4] = "";
                            }
                        }
                        odt1.Rows.Add(row);
                    }
                    // delimitatore fine card
                    DataRow rowa = odt1.NewRow();
                    // A row with no values ends each card and keeps the eight-row stride that
                    // odt_LoadingRow and the double-click handler compute with.
                    odt1.Rows.Add(rowa);
                }
                // The table is built off-screen and then replaces the grid content in one step.
                odt.ItemsSource = odt1.DefaultView;
                odt.HeadersVisibility = DataGridHeadersVisibility.None;  // 0 = nessuna intestazione
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Splits the grid width minus 30 among the fields and gives each field's five columns the
        /// shares 1 : 3 : 0.8 : 0.8 : 0.1 of its group width; with four fields or fewer each group
        /// gets only half as much. Example: width 1230 and 3 fields give 1200 / 2 / 3 = 200 per
        /// group and columns of about 35.1, 105.3, 28.1, 28.1 and 3.5. The field count is the
        /// column count divided by 5, so columns beyond a multiple of five keep their width, and
        /// with no columns the loop does nothing.
        /// </summary>
        private void AdattaColonne(DataGrid odt)
        {
            if (odt.ActualWidth <= 0) return; // Evita errori se la larghezza è 0

            double totalWidth = odt.ActualWidth - 30; // Spazio disponibile
            int numCampi = odt.Columns.Count / 5; // Ogni campo ha 5 colonne

            // Calcola la proporzione per ogni gruppo di colonne
            double colWidth = totalWidth / numCampi;

            if (numCampi <= 4)
            {
                colWidth = totalWidth / 2 / numCampi;
            }

            // Proporzioni per ogni colonna del gruppo (normalizzate sulla somma)
            double[] proporzioni = { 1.0, 3.0, 0.8, 0.8, 0.1 }; // Modifica questi valori se necessario
            double sommaProporzioni = proporzioni.Sum();

            for (int gruppo = 0; gruppo < numCampi; gruppo++)
            {
                for (int colonna = 0; colonna < 5; colonna++)
                {
                    int index = (gruppo * 5) + colonna;
                    odt.Columns[index].Width = colWidth * (proporzioni[colonna] / sommaProporzioni);
                }
            }
        }

        /// <summary>
        /// Builds the grid in sorteggio mode for the selected day. The slot arrays are first filled
        /// with the batteries stored for each field on that day (flag 1), and computed team numbers
        /// from the configured sequence then go into free slots (flag 2). Finally 99 cards per
        /// field are written, querying members one slot and position at a time. Card headers read
        /// "SQUADRA n", so ODT_Drop never takes its "Sq. " branch on this grid. Any exception is
        /// swallowed and leaves the previous grid in place.
        /// </summary>
        private void _02_CreaSituazioneSorteggio()
        {
            try
            {

                // Same field-list query and ordering as in _01_CreaSituazione.
                string sqlcomand = "SELECT (select DISTINCT group_concat(Campo order by RIGHT(CONCAT('000',Campo),2)  SEPARATOR '|')) " +
                    "FROM gestgaredb.programma_campi, gestgaredb.programma where programma.id=programma_campi.idprogramma and programma.id=" + MainWindow.glo.idgara.ToString();

                DataTable dtd = MainWindow._controller.EseguiQuery(sqlcomand);
                if (dtd.Rows.Count == 0)
                    return;
                string[] sCampi = dtd.Rows[0][0].ToString().Trim().Split('|');
                DataTable odt1 = new DataTable();
                int[] CampoSq = new int[sCampi.Length];
                int NumberofCampi = sCampi.Length;
                Array.Clear(SeqSq, 0, SeqSq.Length);
                Array.Clear(SeqSe, 0, SeqSe.Length);
                Array.Clear(SeqFl, 0, SeqFl.Length);
                Array.Clear(SeqOr, 0, SeqOr.Length);
                Array.Clear(SeqId, 0, SeqId.Length);
                for (int i = 0; i < NumberofCampi; i++)
                {
                    CampoSq[i] = 0;
                    odt1.Columns.Add("S" + i.ToString());
                    odt1.Columns.Add("Campo " + sCampi[i].ToString());
                    odt1.Columns.Add("C" + i.ToString());
                    odt1.Columns.Add("Q" + i.ToString());
                    odt1.Columns.Add("SS" + i.ToString());
                }
                DataRow row = odt1.NewRow();
                for (int i = 0; i < NumberofCampi; i++)
                {
                    row[i * 5] = "";
                    // Row 0 reads "CAMPO n" and "SERIE "; ODT_Drop takes the text after the first
                    // space as the field number.
                    row[1 + (i * 5)] = "CAMPO " + sCampi[i].ToString();
                    row[2 + (i * 5)] = "SERIE ";
                    row[3 + (i * 5)] = "";
                    row[4 + (i * 5)] = "";
                }
                odt1.Rows.Add(row);
                DataRow rowB = odt1.NewRow();

                int x = 0;
                int y = 0;
                int maxY = 0;
                int maxX = 0;
                DataTable dt_sql = new DataTable();
                int compBatteria = MainWindow.glo.massimoCompBatteria;
                int[] aSqSeq = new int[500 * 100];
                int[,] aSeqCampo = new int[100, 100];

                #region cerca i campi da prendere
                sqlcomand = "SELECT seqimpostata_sequenza.Grupposequenza, seqimpostata_sequenza.Progressivo, seqimpostata_sequenza.sequenza, programma_campi.Campo " +
                   "FROM SeqImpostata, seqimpostata_sequenza , programma_campi " +
                   "WHERE IDGARA=" +
                    MainWindow.glo.idgara.ToString() +
                   " AND SeqImpostata.ID=seqimpostata_sequenza.Id_SeqImpostata and programma_campi.idprogramma = idgara and programma_campi.sequenza  = seqimpostata_sequenza.sequenza " +
                   "ORDER BY GruppoSequenza, Progressivo, Sequenza";


                dt_sql = MainWindow._controller.EseguiQuery(sqlcomand);

                if (dt_sql.Rows.Count > 0)
                {
                    for (int riga = 0; riga < dt_sql.Rows.Count; riga++)
                    {
                        xBool = int.TryParse(dt_sql.Rows[riga]["Grupposequenza"].ToString(), out x);
                        xBool = int.TryParse(dt_sql.Rows[riga]["Progressivo"].ToString(), out y);
                        if (x > 0 & y > 0)
                            aSeqCampo[y, x] = Convert.ToInt32(dt_sql.Rows[riga]["Campo"]);
                        if (y > maxY) maxY = y;
                        if (x > maxX) maxX = x;
                    }
                }
                dt_sql.Dispose();
                #endregion

                int maxbatterie = 30;
                for (int a = 0; a < NumberofCampi; a++)
                {
                    // Returns one aggregate row per field holding the teams, times, IDs and series
                    // of that day's batteries. Each list is '|'-joined in Batteria order, so the
                    // four lists line up by index. The day is the selected cGiorno item in
                    // yyyy-MM-dd form.
                    sqlcomand = "select Campo, group_concat(Squadra order by Batteria Separator '|') 'Squadre', " +
                        "group_concat(Orario order by Batteria Separator '|') 'Orari' , group_concat(ID order by Batteria separator '|') 'IDBatterie', " +
                        "group_concat(Serie order by Batteria separator '|') 'Serie' " +
                        "from gestgaredb.batterie " +
                        "where Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Data = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "' And Campo=" + sCampi[a];
                    DataTable dts = MainWindow._controller.EseguiQuery(sqlcomand);
                    // An aggregate without GROUP BY still returns one row when no battery matches,
                    // with empty lists; that yields a single slot 0 holding team 0.
                    if (dts.Rows.Count > 0)
                    {
                        string[] squadre = dts.Rows[0]["Squadre"].ToString().Trim().Split('|');
                        string[] orari = dts.Rows[0]["Orari"].ToString().Trim().Split('|');
                        string[] serie = dts.Rows[0]["Serie"].ToString().Trim().Split('|');
                        string[] IDBatterie = dts.Rows[0]["IDBatterie"].ToString().Trim().Split('|');
                        // Slot x1 takes the x1-th battery, and aSqSeq[team] = 1 marks that team
                        // number as taken so the computed placement below skips it. aSqSeq only
                        // covers team numbers below 50,000.
                        for (int x1 = 0; x1 < squadre.Length; x1++)
                        {
                            int popsq = 0;
                            xBool = int.TryParse(squadre[x1].ToString(), out popsq);
                            SeqSq[a, x1] = popsq;
                            SeqOr[a, x1] = orari[x1];
                            SeqSe[a, x1] = serie[x1];
                            popsq = 0;
                            xBool = int.TryParse(IDBatterie[x1].ToString(), out popsq);
                            SeqId[a, x1] = popsq;
                            SeqFl[a, x1] = 1;
                            aSqSeq[SeqSq[a, x1]] = 1;
                            if (x1 > maxbatterie) maxbatterie = x1;
                        }
                    }
                }

                // Posiziona le squadre non ancora assegnate sui campi della sequenza impostata
                int numCampo = 0;
                int serieCampo = 0;
                int baseOffset = 0;
                int posizione = 0;
                // Unlike _01_CreaSituazione, this pass finds cells by scanning aSeqCampo directly.
                // In round i each matching cell proposes team i * maxX + pr, and teams already
                // present from the batteries are skipped. The team goes to slot i, or to the first
                // free slot after it if i is taken; if none is free, slot i is overwritten.
                // Example: maxX = 2, slot 0 holds battery team 1, and cell pr = 1 is on this
                // field. Round 0 proposes team 1, which is skipped; round 1 proposes team 3 and
                // puts it in slot 1.
                for (int a = 0; a < NumberofCampi; a++)
                {
                    numCampo = Convert.ToInt32(sCampi[a]);
                    for (int i = 0; i < 500; i++)
                    {
                        for (int gs = 1; gs <= maxY; gs++)
                        {
                            for (int pr = 1; pr <= maxX; pr++)
                            {
                                if (aSeqCampo[gs, pr] != numCampo)
                                    continue;

                                serieCampo = gs;
                                baseOffset = (i * maxX) + pr;
                                if (aSqSeq[baseOffset] != 0)
                                    continue;  // squadra già assegnata

                                posizione = i;
                                if (SeqSq[a, posizione] > 0)
                                {
                                    for (int j = i + 1; j < 500; j++)
                                    {
                                        if (SeqSq[a, j] == 0)
                                        {
                                            posizione = j;
                                            break;
                                        }
                                    }
                                }
                                SeqSq[a, posizione] = baseOffset;
                                SeqFl[a, posizione] = 2;
                                SeqOr[a, posizione] = "0800";
                                SeqSe[a, posizione] = serieCampo.ToString();
                            }
                        }
                    }
                }

                for (int x1 = 0; x1 < 99; x1++) // Pre sorteggio impostato a 99 per mettere più righe e a fine pagina da capo
                {
                    row = odt1.NewRow();
                    for (int a = 0; a < NumberofCampi; a++)
                    {

                        // Card labels count from B.1 by slot position, regardless of the stored
                        // Batteria number; column 2 of the card header is left unset.
                        row[a * 5] = "B." + (x1 + 1).ToString();
                        row[1 + (a * 5)] = "SQUADRA " + SeqSq[a, (x1)].ToString();
                        row[3 + (a * 5)] = "S." + SeqSe[a, (x1)];
                        row[4 + (a * 5)] = "";
                    }
                    odt1.Rows.Add(row);
                    // righe anagrafica della squadra, stile card
                    for (int riga = 0; riga < 6; riga++)
                    {
                        row = odt1.NewRow();

                        for (int a = 0; a < NumberofCampi; a++)
                        {
                            // Runs one query per field, slot and position, so a full build makes
                            // 594 queries per field. When no member is found the cells stay empty,
                            // but the row is still numbered.
                            sqlcomand = "SELECT i.cognome_nome, i.categoria FROM ISCRIZIONI i, ISCRIZIONI_GIORNI g  WHERE i.ID=g.IDISCRIZIONI AND g.GIORNO=1 AND i.IDGARA=" + MainWindow.glo.idgara.ToString() +
                                " AND g.N_SQUADRA=" + SeqSq[a, x1].ToString() + " AND g.N_POSIZIONE=" + (riga + 1).ToString();
                            DataTable dti = MainWindow._controller.EseguiQuery(sqlcomand);

                            if (dti.Rows.Count > 0)
                            {
                                row[a * 5] = (x1 * 6 + riga + 1).ToString();
                                row[1 + (a * 5)] = dti.Rows[0]["cognome_nome"].ToString();
                                row[2 + (a * 5)] = dti.Rows[0]["categoria"].ToString();
                                row[3 + (a * 5)] = "";
                                row[4 + (a * 5)] = "";
                            }
                            else
                            {
                                row[a * 5] = (x1 * 6 + riga + 1).ToString();
                                row[1 + (a * 5)] = "";
                                row[2 + (a * 5)] = "";
                                row[3 + (a * 5)] = "";
                                row[4 + (a * 5)] = "";
                            }
                        }
                        odt1.Rows.Add(row);
                    }
                    // Riga vuota separatore
                    rowB = odt1.NewRow();
                    odt1.Rows.Add(rowB);
                }
                odt.ItemsSource = odt1.DefaultView;
                odt.HeadersVisibility = DataGridHeadersVisibility.None;  // 0 = nessuna intestazione
            }
            catch
            {
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.Opacity = 0.6; // Rende la finestra semi-trasparente quando perde il focus
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            this.Opacity = 1.0; // Rende la finestra opaca quando torna in focus
        }

        /// <summary>
        /// Rebuilds the grid for the selected day in the modes set in MainWindow.glo. If both flags
        /// are 1, both builders run and the sorteggio grid, built second, is the one shown. The
        /// columns are resized afterwards because the number of fields sets the column count.
        /// </summary>
        private void cGiorno_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MainWindow.glo.scorrere == 1) _01_CreaSituazione();
            if (MainWindow.glo.sorteggio == 1) _02_CreaSituazioneSorteggio();
            AdattaColonne(odt);
        }

        private void bCancella_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region swap posizioni - file per scorrere

        /// <summary>
        /// Stores where the press happened and the cell under it; the drag itself starts in
        /// ODT_PreviewMouseMove. A press outside any cell stores null, which prevents a drag.
        /// </summary>
        private void ODT_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
            _draggedCell = GetCellUnderMouse(e.OriginalSource);
        }

        private void ODT_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_draggedCell != null && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                System.Windows.Point currentPosition = e.GetPosition(null);
                // The drag starts only after the pointer moves beyond the system minimum drag
                // distance on either axis, so a press without movement starts nothing. The column
                // header text is used as the DataRowView column name, which works when headers
                // equal the DataTable column names. DoDragDrop blocks until the drop ends, so
                // ODT_Drop runs while _draggedCell is still set.
                if (Math.Abs(currentPosition.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPosition.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DataRowView draggedRow = (DataRowView)_draggedCell.DataContext;
                    string columnName = _draggedCell.Column.Header.ToString();
                    string cellValue = draggedRow[columnName].ToString();

                    // Creiamo un oggetto che contiene il valore della cella e il suo nome di colonna
                    DataObject dragData = new DataObject("DataGridCell", new CellInfo(cellValue, columnName));
                    DragDrop.DoDragDrop(_draggedCell, dragData, DragDropEffects.Move);
                }
            }
        }

        // quasto metodo sistema i campi nella iscrizione giorni per il giorno 1
        private void ODT_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Only payloads in the custom "DataGridCell" format set by ODT_PreviewMouseMove are
            // handled; anything else just clears _draggedCell.
            if (e.Data.GetDataPresent("DataGridCell"))
            {
                CellInfo sourceCellInfo = e.Data.GetData("DataGridCell") as CellInfo;
                DataGridCell targetCell = GetCellUnderMouse(e.OriginalSource);

                // Both the target cell and the dragged cell must be known. Row indexes come from
                // searching the grid's items and column indexes from matching header text, which
                // gives -1 when a column is not found.
                if (targetCell != null && _draggedCell != null)
                {
                    DataRowView draggedRow = (DataRowView)_draggedCell.DataContext;
                    DataRowView targetRow = (DataRowView)targetCell.DataContext;
                    string sourceColumnName = sourceCellInfo.ColumnName;
                    string targetColumnName = targetCell.Column.Header.ToString();

                    // Recuperiamo i valori originali
                    string targetValue = targetRow[targetColumnName].ToString();

                    int rigaOrigineIndex = odt.Items.IndexOf(draggedRow);
                    int rigaDestinazioneIndex = odt.Items.IndexOf(targetRow);

                    int colonnaOrigineIndex = GetColumnIndexByName(sourceColumnName);
                    int colonnaDestinazioneIndex = GetColumnIndexByName(targetColumnName);
                    // There are two branches. When both cells hold "Sq. " team labels the whole
                    // team is swapped; otherwise a single member position is swapped. In both, the
                    // database is changed first, and any lookup that finds nothing returns at
                    // once, leaving the displayed cells unchanged and _draggedCell set.
                    if (sourceCellInfo.CellValue.StartsWith("Sq. ") && targetValue.StartsWith("Sq. "))
                    {

                        /** Swap celle Sq ?
                        * 
                        * Campo,serie, squadra
                        * 
                        * recupero ID squadra giorno 1 con campo e squadra di partenza
                        *          ID squadra giorno 1 con campo e squadra di arrivo
                        * per ognuna delle tre posizioni tabella batterie_posizione aggiorno Progressivo, Reiscrizione e Posizione
                        * 
                        * ***/

                        // Recupero del valore prima del drag per ognuno dei campi di riga e colonna 
                        // Serie
                        var arowIV = (DataRowView)odt.Items[rigaOrigineIndex];
                        // Series: the text after the first '.' in the column to the right of each
                        // dragged cell, on the same row.
                        string sIVS = arowIV.Row.ItemArray[colonnaOrigineIndex + 1].ToString().Trim();
                        sIVS = sIVS.Split('.')[1];

                        arowIV = (DataRowView)odt.Items[rigaDestinazioneIndex];
                        string sJVS = arowIV.Row.ItemArray[colonnaDestinazioneIndex + 1].ToString().Trim();
                        sJVS = sJVS.Split('.')[1];

                        // Squadre
                        arowIV = (DataRowView)odt.Items[rigaOrigineIndex];
                        // Team: the text after the first space in the dragged cell itself, e.g.
                        // "Sq. 12" gives "12".
                        string sIVSq = arowIV.Row.ItemArray[colonnaOrigineIndex].ToString().Trim();
                        sIVSq = sIVSq.Split(' ')[1];

                        arowIV = (DataRowView)odt.Items[rigaDestinazioneIndex];
                        string sJVSq = arowIV.Row.ItemArray[colonnaDestinazioneIndex].ToString().Trim();
                        sJVSq = sJVSq.Split(' ')[1];

                        // Batteria
                        arowIV = (DataRowView)odt.Items[rigaOrigineIndex + 1];
                        // Battery: the whole text two columns to the left, one row below each team
                        // cell.
                        string sIVB = arowIV.Row.ItemArray[colonnaOrigineIndex - 2].ToString().Trim();

                        arowIV = (DataRowView)odt.Items[rigaDestinazioneIndex + 1];
                        string sJVB = arowIV.Row.ItemArray[colonnaDestinazioneIndex - 2].ToString().Trim();

                        // Campo (colonna o riga indispensabile che sia la stessa)
                        arowIV = (DataRowView)odt.Items[0];
                        // Field: from row 0, one column to the left of each cell, the text after
                        // the first space.
                        string sIVC = arowIV.Row.ItemArray[colonnaOrigineIndex - 1].ToString().Trim();
                        sIVC = sIVC.Split(' ')[1];

                        arowIV = (DataRowView)odt.Items[0];
                        string sJVC = arowIV.Row.ItemArray[colonnaDestinazioneIndex - 1].ToString().Trim();
                        sJVC = sJVC.Split(' ')[1];

                        // The day string is the combo's text, in the yyyy-MM-dd form that the
                        // batterie rows are compared with.
                        string data = cGiorno.Text;
                        // Finds the origin battery by year, competition, field, day, battery, team
                        // and series; the first ID found is used.
                        string sqlcomand = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Campo = '" + sIVC + "' and Data = '" + data + "' and Batteria = '" + sIVB + "' and Squadra = '" + sIVSq + "' and Serie = '" + sIVS + "'";
                        DataTable dtp = MainWindow._controller.EseguiQuery(sqlcomand);
                        if (dtp.Rows.Count > 0)
                        {
                            // Reads every position of the origin battery; each one is exchanged
                            // with the same-numbered position of the destination battery.
                            sqlcomand = "select Posizione, Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + dtp.Rows[0][0].ToString().Trim();
                            DataTable dte1 = MainWindow._controller.EseguiQuery(sqlcomand);
                            if (dte1.Rows.Count > 0)
                            {
                                bool fl = false;
                                for (int r = 0; r < dte1.Rows.Count; r++)
                                {
                                    // The destination battery is looked up again on every pass
                                    // with the same values.
                                    sqlcomand = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Campo = '" + sJVC + "' and Data = '" + data + "' and Batteria = '" + sJVB + "' and Squadra = '" + sJVSq + "' and Serie = '" + sJVS + "'";
                                    DataTable dtp1 = MainWindow._controller.EseguiQuery(sqlcomand);
                                    if (dtp1.Rows.Count > 0)
                                    {
                                        sqlcomand = "select Posizione, Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + dtp1.Rows[0][0].ToString().Trim() + " and Posizione = " + dte1.Rows[r]["Posizione"].ToString().Trim();
                                        DataTable dte2 = MainWindow._controller.EseguiQuery(sqlcomand);
                                        if (dte2.Rows.Count > 0)
                                        {
                                            for (int y = 0; y < dte2.Rows.Count; y++)
                                            {
                                                // Both sets of values were read into dte1 and dte2
                                                // before either update, so writing the origin first
                                                // does not lose what the destination update needs.
                                                // If a later pass finds no destination battery or
                                                // position, the method returns, and positions
                                                // already exchanged stay exchanged.
                                                sqlcomand = "update gestgaredb.batterie_posizione set Progressivo = " + dte2.Rows[y][1].ToString().Trim() + ", Reiscrizione = " + dte2.Rows[y][2].ToString().Trim() + " where  IDBatteria = " + dtp.Rows[0][0].ToString().Trim() + " and Posizione = " + dte1.Rows[r]["Posizione"].ToString();
                                                fl = MainWindow._controller.EseguiQueryGenerica(sqlcomand);

                                                sqlcomand = "update gestgaredb.batterie_posizione set  Progressivo = " + dte1.Rows[r][1].ToString().Trim() + ", Reiscrizione = " + dte1.Rows[r][2].ToString().Trim() + " where IDBatteria = " + dtp1.Rows[0][0].ToString().Trim() + " and Posizione = " + dte2.Rows[y]["Posizione"].ToString();
                                                fl = MainWindow._controller.EseguiQueryGenerica(sqlcomand);
                                            }
                                        }
                                        else
                                            return;
                                    }
                                    else
                                        return;
                                }
                                // swap squadre
                                sqlcomand = "update gestgaredb.batterie set Squadra = '" + sJVSq + "' where  Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Campo = '" + sIVC + "' and Data = '" + data + "' and Batteria = '" + sIVB + "' and Squadra = '" + sIVSq + "' and Serie = '" + sIVS + "'";
                                // After the positions, the team numbers themselves are exchanged
                                // in batterie: the origin row gets the destination team and the
                                // destination row gets the origin team, each row selected by its
                                // own original values.
                                fl = MainWindow._controller.EseguiQueryGenerica(sqlcomand);
                                sqlcomand = "update gestgaredb.batterie set Squadra = '" + sIVSq + "' where  Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Campo = '" + sJVC + "' and Data = '" + data + "' and Batteria = '" + sJVB + "' and Squadra = '" + sJVSq + "' and Serie = '" + sJVS + "'";
                                fl = MainWindow._controller.EseguiQueryGenerica(sqlcomand);

                                // The grid is rebuilt from the database in the active modes.
                                if (MainWindow.glo.scorrere == 1) _01_CreaSituazione();
                                if (MainWindow.glo.sorteggio == 1) _02_CreaSituazioneSorteggio();
                            }
                            else
                                return;
                        }
                        else
                            return;
                    }
                    else
                    {
                        // Guards for the member branch: both rows must be at index 4 or above, and
                        // both columns must be at index 2, 7, 12, … ((c − 2) % 5 == 0), the third
                        // column of a field's group. A row r where r − 2 or r − 1 is a multiple of
                        // 9 is also refused; e.g. row 11 (11 − 2 = 9) returns, row 12 does not.
                        if (rigaOrigineIndex < 4 || rigaDestinazioneIndex < 4) return;
                        if ((colonnaOrigineIndex - 2) % 5 != 0) return;
                        if ((colonnaDestinazioneIndex - 2) % 5 != 0) return;
                        rigaOrigineIndex -= 3;
                        rigaDestinazioneIndex -= 3;

                        for (int i = 1; i < 3; i++)
                        {
                            if ((rigaOrigineIndex + i) % 9 == 0) return;
                            if ((rigaDestinazioneIndex + i) % 9 == 0) return;
                        }

                        rigaOrigineIndex += 3;
                        rigaDestinazioneIndex += 3;
                        // è sufficiente salvare il porgressivo e dinamico reiscrizione con i numeri di giornata
                        int a = rigaDestinazioneIndex;
                        for (int i = rigaOrigineIndex; i >= 0; i--)
                        {
                            var itemRow = (DataRowView)odt.Items[i];
                            if (itemRow.Row.ItemArray[colonnaDestinazioneIndex - 1].ToString().Trim().StartsWith("Orario"))
                            {
                                a = (rigaOrigineIndex - a);
                                break;
                            }
                            else
                            {
                                a = i;
                            }
                        }
                        // sIS is read from row a, one column to the left of the origin column, and
                        // sJS from the destination row itself. Each must parse as an integer,
                        // because it serves both as the position number and as the number of rows
                        // to step up from the member row to its card header.
                        var arow = (DataRowView)odt.Items[a];
                        string sIS = arow.Row.ItemArray[colonnaOrigineIndex - 1].ToString().Trim();

                        arow = (DataRowView)odt.Items[rigaDestinazioneIndex];
                        string sJS = arow.Row.ItemArray[colonnaDestinazioneIndex - 1].ToString().Trim();

                        // From the card header row (member row minus its position) the code reads
                        // the series one column to the right (text after '.'), the team in the
                        // column itself and a label one column to the left (text after the first
                        // space). The battery number comes from the row below that header, two
                        // columns to the left.
                        arow = (DataRowView)odt.Items[rigaOrigineIndex - Convert.ToInt32(sIS)];
                        string sIVS = arow.Row.ItemArray[colonnaOrigineIndex + 1].ToString().Trim();
                        sIVS = sIVS.Split('.')[1];

                        arow = (DataRowView)odt.Items[rigaDestinazioneIndex - Convert.ToInt32(sJS)];
                        string sJVS = arow.Row.ItemArray[colonnaDestinazioneIndex + 1].ToString().Trim();
                        sJVS = sJVS.Split('.')[1];


                        arow = (DataRowView)odt.Items[rigaOrigineIndex - Convert.ToInt32(sIS)];
                        string sIVSq = arow.Row.ItemArray[colonnaOrigineIndex].ToString().Trim();
                        sIVSq = sIVSq.Split(' ')[1];

                        arow = (DataRowView)odt.Items[rigaDestinazioneIndex - Convert.ToInt32(sJS)];
                        string sJVSq = arow.Row.ItemArray[colonnaDestinazioneIndex].ToString().Trim();
                        sJVSq = sJVSq.Split(' ')[1];

                        arow = (DataRowView)odt.Items[rigaOrigineIndex - Convert.ToInt32(sIS)];
                        string sIVB = arow.Row.ItemArray[colonnaOrigineIndex - 1].ToString().Trim();
                        sIVB = sIVB.Split(' ')[1];

                        arow = (DataRowView)odt.Items[rigaDestinazioneIndex - Convert.ToInt32(sJS)];
                        string sJVB = arow.Row.ItemArray[colonnaDestinazioneIndex - 1].ToString().Trim();
                        sJVB = sJVB.Split(' ')[1];


                        arow = (DataRowView)odt.Items[rigaOrigineIndex - Convert.ToInt32(sIS) + 1];
                        string snumBIV = arow.Row.ItemArray[colonnaOrigineIndex - 2].ToString().Trim();

                        arow = (DataRowView)odt.Items[rigaDestinazioneIndex - Convert.ToInt32(sJS) + 1];
                        string sJVNum = arow.Row.ItemArray[colonnaDestinazioneIndex - 2].ToString().Trim();

                        // Field numbers come from row 0, one column to the left of each cell, as
                        // in the team branch.
                        arow = (DataRowView)odt.Items[0];
                        string sIVC = arow.Row.ItemArray[colonnaOrigineIndex - 1].ToString().Trim();
                        sIVC = sIVC.Split(' ')[1];

                        arow = (DataRowView)odt.Items[0];
                        string sJVC = arow.Row.ItemArray[colonnaDestinazioneIndex - 1].ToString().Trim();
                        sJVC = sJVC.Split(' ')[1];
                        string data = cGiorno.Text;
                        // Looks up both batteries, then the Progressivo and Reiscrizione of origin
                        // position sIS and destination position sJS. All four values are read
                        // before the two updates exchange them, so neither update overwrites data
                        // the other still needs.
                        string sqlcomand = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Campo = '" + sIVC + "' and Data = '" + data + "' and Batteria = '" + snumBIV + "' and Squadra = '" + sIVSq + "' and Serie = '" + sIVS + "'";
                        DataTable dtp = MainWindow._controller.EseguiQuery(sqlcomand);
                        if (dtp.Rows.Count > 0)
                        {
                            sqlcomand = "select Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + dtp.Rows[0][0].ToString().Trim() +" and Posizione = " + sIS;
                            DataTable dte1 = MainWindow._controller.EseguiQuery(sqlcomand);
                            if (dte1.Rows.Count > 0)
                            {
                                sqlcomand = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Campo = '" + sJVC + "' and Data = '" + data + "' and Batteria = '" + sJVNum + "' and Squadra = '" + sJVSq + "' and Serie = '" + sJVS + "'";
                                DataTable dtp1 = MainWindow._controller.EseguiQuery(sqlcomand);
                                if (dtp1.Rows.Count > 0)
                                {
                                    sqlcomand = "select Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + dtp1.Rows[0][0].ToString().Trim() + " and Posizione = " + sJS;
                                    DataTable dte2 = MainWindow._controller.EseguiQuery(sqlcomand);
                                    if (dte2.Rows.Count > 0)
                                    {
                                        sqlcomand = "update gestgaredb.batterie_posizione set Progressivo = " + dte2.Rows[0][0].ToString().Trim() + ", Reiscrizione = " + dte2.Rows[0][1].ToString().Trim() + " where  IDBatteria = " + dtp.Rows[0][0].ToString().Trim() + " and Posizione = " + sIS;
                                        bool fl = MainWindow._controller.EseguiQueryGenerica(sqlcomand);
                                        sqlcomand = "update gestgaredb.batterie_posizione set  Progressivo = " + dte1.Rows[0][0].ToString().Trim() + ", Reiscrizione = " + dte1.Rows[0][1].ToString().Trim() + " where IDBatteria = " + dtp1.Rows[0][0].ToString().Trim() + " and Posizione = " + sJS;
                                        fl = MainWindow._controller.EseguiQueryGenerica(sqlcomand);
                                    }
                                    else
                                        return;
                                }
                                else
                                    return;
                            }
                            else
                                return;
                        }
                        else
                            return;
                    }

                    // Esegui lo swap
                    targetRow[targetColumnName] = sourceCellInfo.CellValue;
                    // Together with the line above, exchanges the two displayed values in the row
                    // views captured at the start of the drop.
                    draggedRow[sourceColumnName] = targetValue;
                }
            }
            // Clearing the dragged cell stops a later move with the button held from starting a
            // drag without a new press; this line is reached only when no branch returned early.
            _draggedCell = null;
        }

        /// <summary>
        /// Returns the index of the first column whose header text equals columnName, or -1 when
        /// none does.
        /// </summary>
        private int GetColumnIndexByName(string columnName)
        {
            for (int i = 0; i < odt.Columns.Count; i++)
            {
                if (odt.Columns[i].Header.ToString() == columnName)
                {
                    return i;
                }
            }
            return -1; // Se non trova la colonna
        }


        /// <summary>
        /// Climbs the visual tree from the hit element to the nearest DataGridCell. It returns null
        /// when the element is not inside a cell or is not a DependencyObject.
        /// </summary>
        private DataGridCell GetCellUnderMouse(object source)
        {
            DependencyObject parent = source as DependencyObject;

            while (parent != null && !(parent is DataGridCell))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as DataGridCell;
        }
        #endregion

        private void odt_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IInputElement element = e.MouseDevice.DirectlyOver;
            // Acts only when the element directly under the mouse has a DataGridCell as its
            // logical parent and exactly one row is selected; it then reads the first two values
            // of that row.
            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is DataGridCell)
                {
                    // Ora il click è su una cella del tuo DataGrid
                    var dataGrid = sender as DataGrid;
                    if (dataGrid != null && dataGrid.SelectedItems != null && dataGrid.SelectedItems.Count == 1)
                    {
                        var rowView = dataGrid.SelectedItem as DataRowView;
                        if (rowView != null)
                        {
                            DataRow dr = rowView.Row;
                            // Puoi accedere alla riga cliccata tramite dr
                            string a = dr.ItemArray[0].ToString().Trim();
                            string b = dr.ItemArray[1].ToString().Trim();
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Recursively climbs the visual tree from child and returns the first ancestor of type T,
        /// or null at the root; child itself is never returned.
        /// </summary>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;

            if (parentObject is T parent)
                return parent;

            return FindParent<T>(parentObject);
        }
        /// <summary>
        /// Maps a double-clicked cell to a field, card and member position, and publishes that
        /// slot's team, position and time through MainWindow.glo.gloS1–gloS3. The window closes
        /// only if the name column of the clicked row is empty. Example: row 11, column 7 gives
        /// seriex = 11 % 8 − 1 = 2, righex = 11 / 8 + 1 = 2 and campox = 7 / 5 + 1 = 2, so slot [1,
        /// 1] of SeqSq and SeqOr is published.
        /// </summary>
        private void odt_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int seriex = 0, campox = 0, righex = 0, colonnax = 0;

            // Verifica se il clic è sopra un elemento della cella
            IInputElement element = e.MouseDevice.DirectlyOver;
            if (element is FrameworkElement element1)
            {
                if (element1.Parent is DataGridCell)
                {
                    DataGrid dataGrid = sender as DataGrid;

                    // Trova la riga in cui si trova il clic
                    var row = FindParent<DataGridRow>(element1.Parent);
                    if (row != null)
                    {
                        // Ottieni il numero di riga e di colonna
                        int rowIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
                        int columnIndex = dataGrid.Columns.IndexOf(((DataGridCell)element1.Parent).Column);
                        seriex = rowIndex % 8 - 1;
                        righex = (rowIndex / 8) + 1;
                        campox = columnIndex / 5 + 1;
                        // The globals are written before the occupancy check, so they hold the
                        // clicked slot even when the message is shown and the window stays open.
                        MainWindow.glo.gloS1 = SeqSq[campox - 1, righex - 1].ToString();
                        MainWindow.glo.gloS2 = (seriex).ToString();
                        MainWindow.glo.gloS3 = SeqOr[campox - 1, righex - 1].ToString();
                        // Ora puoi accedere alla cella
                        DataGridCell cell = ((DataGridCell)element1.Parent);
                        string colu = cell.Column.Header.ToString();

                        var item = row.DataContext;
                        // Reads the clicked row's name column for the clicked field ((campox − 1)
                        // * 5 + 1); any text there means the position is taken.
                        string sA = ((DataRowView)item).Row.ItemArray[((campox - 1) * 5) + 1].ToString().Trim();
                        if (sA != "")
                        {
                            MessageBox.Show("Posizione già occupata");
                            return;
                        }

                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Drag payload holding the dragged cell's text and its column header, carried in the
        /// DataObject under the "DataGridCell" format.
        /// </summary>
        public class CellInfo
        {
            public string CellValue { get; set; }
            public string ColumnName { get; set; }

            public CellInfo(string cellValue, string columnName)
            {
                CellValue = cellValue;
                ColumnName = columnName;
            }
        }




        #region PAINT
        /// <summary>
        /// Works like SetCellBackground but finds the row by index. ContainerFromIndex returns null
        /// for rows not yet generated, and then nothing is painted.
        /// </summary>
        private void ChangeCellColor(DataGrid grid, int rowIndex, int columnIndex, Brush color)
        {
            DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;

            if (row != null)
            {
                DataGridCell cell = GetCell(grid, row, columnIndex);

                if (cell != null)
                {
                    cell.Background = color;
                }
            }
        }


        private DataGridCell GetCell(DataGrid grid, DataGridRow row, int columnIndex)
        {
            var cellsPresenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (cellsPresenter != null)
            {
                return cellsPresenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
            }
            return null;
        }

        /// <summary>
        /// Same depth-first search as GetVisualChild; the extra null check does not change the
        /// result.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; VisualTreeHelper.GetChildrenCount(parent) > i; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }

                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the text of TextBlock or ComboBox content, otherwise the content's ToString, or
        /// an empty string when the cell has no content.
        /// </summary>
        private string GetCellValue(DataGridCell cell)
        {
            // Esempio se la cella contiene un TextBlock
            var textBlock = cell.Content as System.Windows.Controls.TextBlock;
            if (textBlock != null)
            {
                return textBlock.Text;
            }

            // Oppure se contiene un ComboBox
            var comboBox = cell.Content as System.Windows.Controls.ComboBox;
            if (comboBox != null)
            {
                return comboBox.Text;
            }

            return cell.Content?.ToString() ?? string.Empty;
        }        

        private void odt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        #endregion


        /// <summary>
        /// Returns the first empty slot (team 0) at or after start in row riga of SeqSq. If no slot
        /// is empty up to the last of the 501, start is returned even though it is taken. Example:
        /// a row holding 4, 7, 0, … gives fl(riga, 0) = 2 and fl(riga, 2) = 2.
        /// </summary>
        private int fl(int riga, int start)
        {
            if (SeqSq[riga, start] == 0) return start;
            else
            {
                for (int i = start + 1; i < SeqSq.GetLength(1); i++)
                {
                    if (SeqSq[riga, i] == 0) return i;

                }
                return start;
            }
        }        
        /// <summary>
        /// ResizeWindow adds each value to 61440 to choose the edge being dragged; only the three
        /// edges the mouse handlers test are listed.
        /// </summary>
        enum ResizeDirection
        {
            BottomRight = 8,
            Right = 2,
            Bottom = 6,
        }

    }
}
