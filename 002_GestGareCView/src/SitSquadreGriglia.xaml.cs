/*
 * Builds and edits a schedule grid from the gestgaredb tables. CreaGriglia reads the batterie,
 * batterie_posizione and iscrizioni rows for MainWindow.glo.anno, gara and the day chosen in
 * cGiorno, and writes them into griglia, shown in odt. The table has three columns per field and a
 * nine-row block per time slot: team row, info row with battery, time and series, six position
 * rows, then a blank row. odt_campi shows only the field-name row. leggigiorni fills the day list
 * at construction; CreaGriglia runs from cGiorno_SelectionChanged, chNonConsuntivate_Checked and
 * after edits, which are picked in odt by double-click, drag and drop or MenuItem_Click and
 * written with SQL through MainWindow._controller.
 */
namespace GestGareC_View {
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Threading;
	using System.Windows;
	using System.Windows.Automation;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Interop;
	using System.Windows.Markup;
	using System.Windows.Media;
	using System.Windows.Threading;
	using System.Xml.Linq;
	using DataGrid = System.Windows.Controls.DataGrid;
	using MessageBox = System.Windows.MessageBox;
	using TextBox = System.Windows.Controls.TextBox;

	public partial class SitSquadreGriglia : Window {	
		
		/// <summary>
		/// Win32 SendMessage from user32; ResizeWindow uses it to send a message to this window's
		/// handle.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Win32 ReleaseCapture from user32; ResizeWindow calls it to drop the current mouse
		/// capture before SendMessage.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr ReleaseCapture();

		#region Resize
		
		private Point clickPosition;
		/// <summary>
		/// Width, in device-independent units, of the band along the right and bottom edges that
		/// starts a resize; the MouseDown and MouseMove handlers share it so the cursor shape and
		/// the behaviour agree.
		/// </summary>
		private const int RESIZE_HANDLE_SIZE = 10;
		private bool isResizing = false;

		/// <summary>
		/// Starts a resize when the left button goes down inside the edge band. The corner test
		/// runs first, so a press near both edges picks BottomRight; with ActualWidth 800 and
		/// ActualHeight 600, a press at (795, 400) gives Right and one at (795, 595) gives
		/// BottomRight.
		/// </summary>
		private void SitSquadreGriglia_MouseDown(object sender, MouseButtonEventArgs e) {
				if (e.LeftButton == MouseButtonState.Pressed) {
					Point position = e.GetPosition(this);
					if (position.X >= ActualWidth - RESIZE_HANDLE_SIZE && position.Y >= ActualHeight
						- RESIZE_HANDLE_SIZE) {
						ResizeWindow(ResizeDirection.BottomRight);
					}
					else if (position.X >= ActualWidth - RESIZE_HANDLE_SIZE) {
						ResizeWindow(ResizeDirection.Right);
					}
					else if (position.Y >= ActualHeight - RESIZE_HANDLE_SIZE) {
						ResizeWindow(ResizeDirection.Bottom);
					}
				}
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
		}

		/// <summary>
		/// Tests the same zones as SitSquadreGriglia_MouseDown to show the matching sizing cursor;
		/// outside the band the cursor is reset to Arrow, so any other cursor set on the window is
		/// replaced on the next move.
		/// </summary>
		private void SitSquadreGriglia_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
			System.Windows.Point position = e.GetPosition(this);
			if (position.X >= ActualWidth - RESIZE_HANDLE_SIZE && position.Y >= ActualHeight
				- RESIZE_HANDLE_SIZE) {
				Cursor = System.Windows.Input.Cursors.SizeNWSE;
			}
			else if (position.X >= ActualWidth - RESIZE_HANDLE_SIZE) {
				Cursor = System.Windows.Input.Cursors.SizeWE;
			}
			else if (position.Y >= ActualHeight - RESIZE_HANDLE_SIZE) {
				Cursor = System.Windows.Input.Cursors.SizeNS;
			}
			else {
				Cursor = System.Windows.Input.Cursors.Arrow;
			}
		}

		/// <summary>
		/// Values added to 61440 to build the wParam sent by ResizeWindow: Right gives 61442,
		/// Bottom 61446 and BottomRight 61448.
		/// </summary>
		private enum ResizeDirection {
			Right = 2,
			Bottom = 6,
			BottomRight = 8
		}

		/// <summary>
		/// Releases mouse capture, then sends message 0x112 to the handle from WindowInteropHelper
		/// with wParam 61440 plus the direction value. The handle is only available once the window
		/// has been shown, which holds when this runs from a mouse press.
		/// </summary>
		private void ResizeWindow(ResizeDirection direction) {
			ReleaseCapture();
			SendMessage(new WindowInteropHelper(this).Handle, 0x112, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
		}
		#endregion
		
		private DataGridCellInfo sourceCellInfo;
		/// <summary>
		/// Cell under the pointer at the last left press in odt. ODT_PreviewMouseMove drags from it
		/// and ODT_Drop reads its row and column; each new press replaces it.
		/// </summary>
		private DataGridCell _draggedCell;
		/// <summary>
		/// Pointer position at that press, relative to the window root; it is compared with the
		/// system minimum drag distances before a drag starts.
		/// </summary>
		private Point _startPoint;
		/// <summary>
		/// Polls every 100 ms until odt has rows (see Timer_Tick); the edit handlers restart it
		/// after rebuilding the grid.
		/// </summary>
		System.Windows.Threading.DispatcherTimer timer;

		public void SetController(GestGareC_Controller.UserController controller) {
			_controller = controller;
		}

		GestGareC_Controller.UserController _controller;
		/// <summary>
		/// Main table behind odt: row 0 with field names, blank row 1, then one nine-row block per
		/// time slot, with columns P_, N_ and C_ for each field.
		/// </summary>
		DataTable griglia = new DataTable();
		/// <summary>
		/// Same columns as griglia but only the field-name row; it is bound to odt_campi, which
		/// acts as a fixed header above odt.
		/// </summary>
		DataTable griglia_campi = new DataTable();
		int durataserie = 30;
		/// <summary>
		/// InitializeComponent must run first because leggigiorni fills cGiorno; the wait cursor
		/// covers that synchronous query. The constructor never calls CreaGriglia itself, so the
		/// grid is filled later by a day change, the filter check box or an edit.
		/// </summary>
		public SitSquadreGriglia() {

			InitializeComponent();
			Cursor = System.Windows.Input.Cursors.Wait;
			leggigiorni();
			MouseMove += SitSquadreGriglia_MouseMove;
			MouseDown += SitSquadreGriglia_MouseDown;
			// Started at once; Timer_Tick stops it the first time odt holds items.
			timer = new System.Windows.Threading.DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds(100); // Intervallo del timer
			timer.Tick += Timer_Tick;
			timer.Start();
			Cursor = System.Windows.Input.Cursors.Arrow;
		}

		/// <summary>
		/// Stops polling once odt has items and sets colorsApplied. A true colorsApplied therefore
		/// means rows have been seen since the last restart, and code that rebuilds the grid clears
		/// it before restarting the timer.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e) {
			if (odt.Items.Count > 0 && !colorsApplied) {
				timer.Stop();
				colorsApplied = true;
			}
		}
		/// <summary>
		/// Runs after layout, so ActualWidth is known and AdattaColonne can size the columns. The
		/// Italian culture set here also governs later culture-dependent parsing on this thread,
		/// such as DateTime.TryParse of the batterie Data column.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// Imposta la localizzazione italiana
			System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("it");
			// The culture is assigned to the current (UI) thread. ShortDatePattern is changed on
			// that same instance after the assignment, and the change still applies because the
			// thread holds that object.
			System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			//Imposta la formattazione delle date in stile italiano
			culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
			
			lAnno.Content = GestGareC_View.Resources.Resource.Anno ;
			lGara.Content = GestGareC_View.Resources.Resource.Gara;
			lGiorno.Content = GestGareC_View.Resources.Resource.Giorno;
			bCancella.Content = GestGareC_View.Resources.Resource.Chiudi;
			lRicercaTiratore.Content = GestGareC_View.Resources.Resource.Ricerca_Tiratore;
			bCercaTiratore.Content = GestGareC_View.Resources.Resource.Ricerca;
			chNonConsuntivate.Content = GestGareC_View.Resources.Resource.Visualizza_le_batterie_non_consuntivate;

			CercaDurata();
			// Sized here because AdattaColonne does nothing while a grid has no ActualWidth.
			AdattaColonne(odt);
			AdattaColonne(odt_campi);
		}
		private void CercaDurata() {

		}

		/// <summary>
		/// Set by Timer_Tick. cGiorno_SelectionChanged restarts the timer only when it is true;
		/// double-click and menu edits clear it and restart the timer themselves.
		/// </summary>
		bool colorsApplied = false;
		/// <summary>
		/// Colours the generated odt rows with the nine-row block pattern of odt_LoadingRow. Rows 0
		/// and 2 become light green, team rows 2, 11, 20 light yellow, info rows 3, 12, 21 sea
		/// green with white text, and position rows 4 to 9 and 13 to 18 light blue.
		/// </summary>
		private void CreaColori() {
			int tot = 0;
			for (int i = 0; i < odt.Items.Count; i++) {
				DataRowView currentRow = (DataRowView)odt.Items[i];
				DataGridRow dataGridRow = (DataGridRow)odt.ItemContainerGenerator.ContainerFromIndex(i);
				if (dataGridRow != null) {
					if (i == 0) {
						dataGridRow.Background = new SolidColorBrush(Colors.LightGreen);
						continue;
					}
					if (i == 1) {
						continue;
					}
					if (i == 2) {
						dataGridRow.Background = new SolidColorBrush(Colors.LightGreen);
						continue;
					}
				}
			}
			// Team rows start at index 2 and repeat every 9 rows; this overrides the green set on
			// row 2 in the first loop.
			for (int i = 2; i < odt.Items.Count; i += 9) {
				DataRowView currentRow = (DataRowView)odt.Items[i];
				DataGridRow dataGridRow = (DataGridRow)odt.ItemContainerGenerator.ContainerFromIndex(i);
				dataGridRow.Background = new SolidColorBrush(Colors.LightYellow);
				
			}
			for (int i = 3; i < odt.Items.Count; i += 9) {
				DataRowView currentRow = (DataRowView)odt.Items[i];
				DataGridRow dataGridRow = (DataGridRow)odt.ItemContainerGenerator.ContainerFromIndex(i);
				dataGridRow.Background = new SolidColorBrush(Colors.LightSeaGreen);
				dataGridRow.Foreground = new SolidColorBrush(Colors.White);
			}
			// The six position rows after each info row. The inner loop touches i to i+5, so each
			// block needs all six rows present.
			for (int i = 4; i < odt.Items.Count; i += 9) {
				for (int j = i; j < i + 6; j++) {
					DataRowView currentRow = (DataRowView)odt.Items[j];
					DataGridRow dataGridRow = (DataGridRow)odt.ItemContainerGenerator.ContainerFromIndex(j);
					dataGridRow.Background = new SolidColorBrush(Colors.LightBlue);
					dataGridRow.Foreground = new SolidColorBrush(Colors.Black);
				}
			}
		}
		/// <summary>
		/// Colours each odt row as its container loads, using the row's place in the nine-row
		/// blocks that start at index 2. For example, index 13 gives (13-4)%9 = 0, a light blue
		/// position row, and index 11 gives (11-2)%9 = 0, a yellow team row. Index 10, the blank
		/// separator, matches no test.
		/// </summary>
		private void odt_LoadingRow(object sender, DataGridRowEventArgs e) {
			// Restores automatic height first, so a container loaded for a new index does not keep
			// the zero height given to rows 0 and 1.
			e.Row.Height = double.NaN;
			// Rows 0 and 1 (field names and the blank row) are hidden in odt because odt_campi
			// already shows the field names above it.
			if (e.Row.GetIndex() == 0 || e.Row.GetIndex() == 1) {
				e.Row.Height = 0;
			}
			int idx = e.Row.GetIndex();
			switch (idx) {
				case 0:
					e.Row.Background = System.Windows.Media.Brushes.LightGreen;
					break;
				case 1:
					break;
				case 2:
					e.Row.Background = System.Windows.Media.Brushes.LightGreen;
					break;
			}
			// The modulo tests run after the switch, so row 2 ends up light yellow rather than
			// green.
			if ((idx >= 2) && (((idx - 2) % 9) == 0)) e.Row.Background = System.Windows.Media.Brushes.LightYellow;
			if ((idx >= 3) && (((idx - 3) % 9) == 0)) {
				e.Row.Background = System.Windows.Media.Brushes.LightSeaGreen;
				e.Row.Foreground = System.Windows.Media.Brushes.White;
			}
			// (idx-4)%9 from 0 to 5 selects the six position rows of each block; the idx >= 4
			// guard keeps the remainder from going negative.
			if ((idx >= 4) && (((idx - 4) % 9) >= 0) && (((idx - 4) % 9) <= 5)) {
				e.Row.Background = System.Windows.Media.Brushes.LightBlue;
				e.Row.Foreground = System.Windows.Media.Brushes.Black;
			}
			// Column widths are recomputed on every row load, not only on resize.
			AdattaColonne(odt);
			AdattaColonne(odt_campi);

		}
		/// <summary>
		/// Same colouring as odt_LoadingRow for the header grid, without hiding any rows.
		/// griglia_campi holds only row 0, so only the light-green case applies there.
		/// </summary>
		private void odt_campi_LoadingRow(object sender, DataGridRowEventArgs e) {
			int idx = e.Row.GetIndex();
			switch (idx) {
				case 0:
					e.Row.Background = System.Windows.Media.Brushes.LightGreen;
					break;
				case 1:
					break;
				case 2:
					e.Row.Background = System.Windows.Media.Brushes.LightGreen;
					break;
			}
			if ((idx >= 2) && (((idx - 2) % 9) == 0)) e.Row.Background = System.Windows.Media.Brushes.LightYellow;
			if ((idx >= 3) && (((idx - 3) % 9) == 0)) {
				e.Row.Background = System.Windows.Media.Brushes.LightSeaGreen;
				e.Row.Foreground = System.Windows.Media.Brushes.White;
			}
			if ((idx >= 4) && (((idx - 4) % 9) >= 0) && (((idx - 4) % 9) <= 5)) {
				e.Row.Background = System.Windows.Media.Brushes.LightBlue;
				e.Row.Foreground = System.Windows.Media.Brushes.Black;
			}
			AdattaColonne(odt);
			AdattaColonne(odt_campi);

		}
		/// <summary>
		/// Colours one cell of a generated row. It finds the row's cell presenter depth-first and
		/// takes the cell container at columnIndex; nothing changes when either is not generated.
		/// </summary>
		private void SetCellBackground(DataGridRow row, int columnIndex, System.Windows.Media.Brush color) {
			// Ottieni il DataGridCellsPresenter
			DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
			if (presenter != null) {
				// Ottieni la cella specifica
				DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
				if (cell != null) {
					cell.Background = color;
				}
			}
		}
		/// <summary>
		/// Depth-first search that returns the first descendant of type T in child order, or null
		/// when there is none. The parent itself is not tested.
		/// </summary>
		private T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject {
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child is T) {
					return (T)child;
				}
				else {
					T childOfChild = GetVisualChild<T>(child);
					if (childOfChild != null) {
						return childOfChild;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Reads the competition's day span from programma and fills cGiorno with one dd-MM-yyyy
		/// entry per day, end day included, then picks a starting day. With scorrere 1 an extra
		/// first entry, 'Tutti i giorni', means no day filter in later queries. The year and
		/// competition boxes are filled even when no programma row exists.
		/// </summary>
		private void leggigiorni() {
			string sql;
			sql = "select date_format(Data_Inizio, '%Y-%m-%d'), date_format(Data_fine, '%Y-%m-%d')" +
				" from gestgaredb.programma" +
				" where Anno =" + MainWindow.glo.anno.ToString() +
				" and Gara = " + MainWindow.glo.gara.ToString();
			DataTable dt = MainWindow._controller.EseguiQuery(sql);
			if (dt.Rows.Count > 0) {
				if (MainWindow.glo.scorrere == 1) {
					cGiorno.Items.Add("Tutti i giorni");
				}
				// The query formats both dates as yyyy-MM-dd, which is the pattern ParseExact
				// expects.
				DateTime start = DateTime.ParseExact(dt.Rows[0][0].ToString().Trim(), "yyyy-MM-dd", null);
				DateTime end = DateTime.ParseExact(dt.Rows[0][1].ToString().Trim(), "yyyy-MM-dd", null);				
				// Inclusive loop: a three-day span adds three entries.
				for (DateTime date = start; date <= end; date = date.AddDays(1)) {
					cGiorno.Items.Add(date.ToString("dd-MM-yyyy"));
				}
				bool trovato = false;
				// Today is selected only when scorrere is 0. With scorrere 1 trovato stays false,
				// so the fallback selects index 0, 'Tutti i giorni'.
				for (int i = 0; i < cGiorno.Items.Count; i++) {
					if (cGiorno.Items[i].ToString().Trim() == DateTime.Now.ToString("dd-MM-yyyy")) {
						if (MainWindow.glo.scorrere == 0) {
							cGiorno.SelectedIndex = i;
							trovato = true;
							break;
						}
					}
				}
				// Fallback to the first entry: 'Tutti i giorni' with scorrere 1, or the first day
				// when today lies outside the span.
				if (!trovato) cGiorno.SelectedIndex = 0;
			}
			tAnno.Text = MainWindow.glo.anno.ToString(); 
			tGara.Text = MainWindow.glo.gara.ToString();
		}
		/// <summary>
		/// Rebuilds griglia and griglia_campi from the database and binds them to odt and
		/// odt_campi. With consuntivate true, the slot, battery and position queries keep only
		/// batterie with Consuntivata = 0. The edit handlers decode the layout written here by row
		/// and column offsets and by cell prefixes, so changes to the block shape or cell texts
		/// must be matched there.
		/// </summary>
		private void CreaGriglia(bool consuntivate = false) {
			// A timestamp goes to the console at the start and at the end of the build.
			Console.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

			Int32 anno = MainWindow.glo.anno;
			Int32 gara = MainWindow.glo.gara;

			// Pulisci le griglie
			griglia.Rows.Clear();
			griglia.Columns.Clear();

			griglia_campi.Rows.Clear();
			griglia_campi.Columns.Clear();

			// Field list for the programme. Ordering by the last two characters of '00' plus Campo
			// sorts names of up to two digits numerically: '2' becomes '02' and so comes before
			// '10'.
			string sqlCampi = $@"
                SELECT DISTINCT Campo
                FROM gestgaredb.programma_campi
                WHERE idprogramma = {MainWindow.glo.idgara}
                ORDER BY RIGHT(CONCAT('00', Campo),2)";
			DataTable campiTable = MainWindow._controller.EseguiQuery(sqlCampi);
			// With no fields the method returns after clearing both tables and before any binding.
			if (campiTable.Rows.Count == 0) return;

			// 2. Crea lista ordinata dei campi
			List<string> campi = campiTable.AsEnumerable().Select(r => r["Campo"].ToString()).ToList();

			// 3. Crea colonne dinamicamente per ogni campo
			foreach (string campo in campi) {
				// Each field gets three adjacent columns, so field k (counting from 0) owns
				// columns 3k, 3k+1 and 3k+2. The middle N_ column, where (index-1)%3 is 0, is the
				// one the edit handlers accept.
				griglia.Columns.Add($"P_{campo}");
				griglia.Columns.Add($"N_{campo}");
				griglia.Columns.Add($"C_{campo}");

				griglia_campi.Columns.Add($"P_{campo}");
				griglia_campi.Columns.Add($"N_{campo}");
				griglia_campi.Columns.Add($"C_{campo}");
			}

			// 4. Aggiungi intestazioni con nome campo
			DataRow npr = griglia.NewRow();
			DataRow npr_campi = griglia_campi.NewRow();
			foreach (string campo in campi) {
				npr[$"P_{campo}"] = "";
				// Row 0 holds 'CAMPO <name>' in each N_ column; the edit handlers get the field
				// name back by splitting this text on a space.
				npr[$"N_{campo}"] = $"CAMPO {campo}";
				npr[$"C_{campo}"] = "";

				npr_campi[$"P_{campo}"] = "";
				npr_campi[$"N_{campo}"] = $"CAMPO {campo}";
				npr_campi[$"C_{campo}"] = "";
			}
			griglia.Rows.Add(npr);
			griglia_campi.Rows.Add(npr_campi);

			// 5. Aggiungi riga vuota prima di iniziare i dati
			DataRow npr_vuota = griglia.NewRow();
			// The blank row exists only in griglia, so the first slot block in odt begins at index
			// 2.
			griglia.Rows.Add(npr_vuota);

			//Leggi tutti i giorni e per ogni giorno leggi gli orari
			String sql = @"
        SELECT DISTINCT Orario
        FROM gestgaredb.batterie
        WHERE Anno = " + anno.ToString() + " AND Gara = " + gara.ToString() +
				(MainWindow.glo.scorrere == 0 || (MainWindow.glo.scorrere == 1 && cGiorno.SelectedIndex > 0) ?
				 " and date_format(Data, '%d-%m-%Y') = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "' " : "") +
				(consuntivate ? " and Consuntivata = 0 " : "") +
				" ORDER BY Orario";
			// The day filter applies when scorrere is 0, or when scorrere is 1 and a single day
			// (index above 0) is selected. It compares the dd-MM-yyyy combo text with date_format
			// of Data in the same pattern.
			DataTable ords = MainWindow._controller.EseguiQuery(sql);
			// CampoFisico is resolved for each battery. If the programme's first field name is
			// numeric, the stored CampoFisico is used; otherwise it is the field name whose
			// Sequenza equals the battery's Campo. The result is then matched against the names in
			// campi.
			sql = $@"
            SELECT
                ID,
                 (IF((SELECT Campo from gestgaredb.programma_campi f where f.idprogramma  = a.idgara limit 0,1) REGEXP '^-?[0-9]+(\\.[0-9]+)?$' , CampoFisico, 
                (SELECT (Campo) from gestgaredb.programma_campi f where f.idprogramma  = a.idgara  and f.Sequenza = a.Campo limit 0,1))) CampoFisico,
                Orario,
                Batteria,
                Squadra,
                Serie
            FROM gestgaredb.batterie a
            WHERE Anno = " + anno.ToString() + " AND Gara = " + gara.ToString() + " " +
					(MainWindow.glo.scorrere == 0 || (MainWindow.glo.scorrere == 1 && cGiorno.SelectedIndex > 0) ?
					 " and date_format(Data, '%d-%m-%Y') = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "' " : "") +
					 " " +	(consuntivate ? " and Consuntivata = 0 " : "") ;
			DataTable batterie = MainWindow._controller.EseguiQuery(sql);


			// Mappa orario+campo -> riga batterie
			var batterieDict = new Dictionary<(string Campo, string Orario), DataRow>();
			// Any (CampoFisico, Orario) pair that occurs more than once is reported, one message
			// per pair, and the build stops, because ToDictionary would throw on the duplicate
			// key. For example, two batteries on field 3 at 09:00 give one message with
			// Occorrenze=2.
			try {
				var dupes = batterie.AsEnumerable()
					.GroupBy(r => new {
						Campo = r["CampoFisico"].ToString(),
						Orario = r["Orario"].ToString()
					})
					.Where(g => g.Count() > 1)
					.ToList();

				if (dupes.Any()) {
					foreach (var g in dupes) {
						MessageBox.Show(
							string.Format("Chiave duplicata: Campo={0} Orario={1} - Occorrenze={2}",
										  g.Key.Campo,
										  g.Key.Orario,
										  g.Count())
						);
					}
					return;
				}
				// From here there is at most one battery per field and time slot.
				batterieDict = batterie.AsEnumerable()
											   .ToDictionary(
												   r => (Campo: r["CampoFisico"].ToString(), Orario: r["Orario"].ToString()),
												   r => r);
			}
			catch (Exception ex) {
				MessageBox.Show("Errore " + ex.Message);
				return;
			}

			sql = $@"
        SELECT
            c.ID AS IdBatteria,
            a.Posizione,
            a.Pettorale,
            b.Cognome_Nome,
            b.Categoria,
            b.Qualifica,
            b.Nazione
        FROM gestgaredb.batterie c
        LEFT JOIN gestgaredb.batterie_posizione a
            ON a.IdBatteria = c.ID
        LEFT JOIN gestgaredb.iscrizioni b
            ON b.Progressivo = a.Progressivo
           AND b.Reiscrizione = a.Reiscrizione
           AND b.Anno = c.Anno
           AND b.Gara = c.Gara
        WHERE c.Anno = {anno} AND c.Gara = {gara} " +
		(MainWindow.glo.scorrere == 0 || (MainWindow.glo.scorrere == 1 && cGiorno.SelectedIndex > 0) ?
		 "and date_format(Data, '%d-%m-%Y') = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "' " : "") + 
		 (consuntivate ? " and Consuntivata = 0 " : "")
		 ;
			// The LEFT JOINs keep batteries without positions, which yield a row with an empty
			// Posizione. The grouping below keeps the first row for each (IdBatteria, Posizione),
			// so a repeated position shows a single entrant. Keys are strings and are matched
			// later with '1' to '6'.
			DataTable batterie_posizione = MainWindow._controller.EseguiQuery(sql);

			// Converti in dizionario indicizzato (IdBatteria, Posizione)
			var presenzeDict = batterie_posizione.AsEnumerable()
				.GroupBy(r => new
				{
					IdBatteria = r["IdBatteria"].ToString(),
					Posizione = r["Posizione"].ToString()
				})
				.ToDictionary(
					g => (g.Key.IdBatteria, g.Key.Posizione),
					g => g.First()
				);

			// State carried from slot to slot: batteria holds the last Batteria text,
			// orarioPrecedente the highest Squadra number seen (from '0'), lastHourValue the
			// previous slot time and campi_temp the current slot's series list. The scorrere
			// extension below starts from these values.
			string batteria = "";
			var orarioPrecedente = "0";
			string lastHourValue = "" ;
			double diffMinuti = 0;
			string campi_temp = "";
			foreach (DataRow dr in ords.Rows) {
				campi_temp = "";
				string orario = dr["Orario"].ToString();
				// Minute gap between consecutive slots, written to the console. diffMinuti keeps
				// the first non-zero gap; for example, 09:00 then 09:20 gives 20.
				if (!string.IsNullOrEmpty(lastHourValue)) {
					TimeSpan tempoprec = TimeSpan.Parse(lastHourValue);
					TimeSpan tempocorrente = TimeSpan.Parse(orario);
					double diff = (tempocorrente - tempoprec).TotalMinutes;
					if (diffMinuti == 0) diffMinuti = diff;
					Console.WriteLine(diff);
				}
				lastHourValue = orario;


					// Team row of the block: 'Sq. <Squadra>' in the N_ column of each field that
					// has a battery at this time; other fields stay empty.
					var rowTop = griglia.NewRow();
					foreach (var campo in campi) {
						if (batterieDict.TryGetValue((campo, orario), out DataRow batt)) {
							rowTop[$"N_{campo}"] = "Sq. " + batt["Squadra"].ToString();
							// The comparison is numeric, so orarioPrecedente keeps the largest
							// team number; both values must parse as integers.
							if (Convert.ToInt32(orarioPrecedente) < Convert.ToInt32(batt["Squadra"].ToString().Trim())) orarioPrecedente = batt["Squadra"].ToString();
						}
					}
					griglia.Rows.Add(rowTop);


				// Info row: 'B.<Batteria>' in P_, 'Orario <time>' in N_ and 'S.<Serie>' in C_. The
				// edit handlers split these on '.' or on a space to get the values back.
				var row = griglia.NewRow();
				foreach (var campo in campi) {
					if (batterieDict.TryGetValue((campo, orario), out DataRow batt)) {
						batteria = batt["Batteria"].ToString();
						row[$"P_{campo}"] = "B." + batt["Batteria"].ToString();
						row[$"N_{campo}"] = "Orario " + orario;
						row[$"C_{campo}"] = "S." + batt["Serie"].ToString();
						// campi_temp collects this slot's series numbers as 'n-', in field order.
						campi_temp = campi_temp + batt["Serie"].ToString() + "-";
					}

				}
				griglia.Rows.Add(row);

				{
						// Six position rows for Posizione 1 to 6, each filled the same way from
						// presenzeDict; a missing position leaves its cells empty. P_ takes the
						// bib, N_ the name cut to 15 characters, and C_ Categoria followed by
						// Qualifica.
						var row1 = griglia.NewRow();
						foreach (string campo in campi) {
							if (batterieDict.TryGetValue((campo, orario), out DataRow batt)) {
								string idbatteria = batt["ID"].ToString();
								if (presenzeDict.TryGetValue((idbatteria, "1"), out DataRow presenza)) {

									row1[$"P_{campo}"] = presenza["Pettorale"].ToString();
									// When tipoCompetizione is 'I', the name is prefixed with
									// column 6 of the position query (Nazione) and ' - '.
									if (MainWindow.glo.tipoCompetizione != "I") {
										row1[$"N_{campo}"] = presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString();
									}
									else {
										row1[$"N_{campo}"] = presenza[6].ToString().Trim() + " - " + (presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString());
									}
									row1[$"C_{campo}"] = presenza["Categoria"].ToString() + presenza["Qualifica"].ToString();

								}
							}

						}
						griglia.Rows.Add(row1);
						row1 = griglia.NewRow();
						foreach (string campo in campi) {
							if (batterieDict.TryGetValue((campo, orario), out DataRow batt)) {
								string idbatteria = batt["ID"].ToString();
								if (presenzeDict.TryGetValue((idbatteria, "2"), out DataRow presenza)) {

									row1[$"P_{campo}"] = presenza["Pettorale"].ToString();
									if (MainWindow.glo.tipoCompetizione != "I") {
										row1[$"N_{campo}"] = presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString();
									}
									else {
										row1[$"N_{campo}"] = presenza[6].ToString().Trim() + " - " + (presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString());
									}
									row1[$"C_{campo}"] = presenza["Categoria"].ToString() + presenza["Qualifica"].ToString();

								}
							}

						}
						griglia.Rows.Add(row1);

						row1 = griglia.NewRow();
						foreach (string campo in campi) {
							if (batterieDict.TryGetValue((campo, orario), out DataRow batt)) {
								string idbatteria = batt["ID"].ToString();
								if (presenzeDict.TryGetValue((idbatteria, "3"), out DataRow presenza)) {

									row1[$"P_{campo}"] = presenza["Pettorale"].ToString();
									if (MainWindow.glo.tipoCompetizione != "I") {
										row1[$"N_{campo}"] = presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString();
									}
									else {
										row1[$"N_{campo}"] = presenza[6].ToString().Trim() + " - " + (presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString());
									}
									row1[$"C_{campo}"] = presenza["Categoria"].ToString() + presenza["Qualifica"].ToString();

								}
							}

						}
						griglia.Rows.Add(row1);

						row1 = griglia.NewRow();
						foreach (string campo in campi) {
							if (batterieDict.TryGetValue((campo, orario), out DataRow batt)) {
								string idbatteria = batt["ID"].ToString();
								if (presenzeDict.TryGetValue((idbatteria, "4"), out DataRow presenza)) {

									row1[$"P_{campo}"] = presenza["Pettorale"].ToString();
									if (MainWindow.glo.tipoCompetizione != "I") {
										row1[$"N_{campo}"] = presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString();
									}
									else {
										row1[$"N_{campo}"] = presenza[6].ToString().Trim() + " - " + (presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString());
									}
									row1[$"C_{campo}"] = presenza["Categoria"].ToString() + presenza["Qualifica"].ToString();

								}
							}

						}
						griglia.Rows.Add(row1);

						row1 = griglia.NewRow();
						foreach (string campo in campi) {
							if (batterieDict.TryGetValue((campo, orario), out DataRow batt)) {
								string idbatteria = batt["ID"].ToString();
								if (presenzeDict.TryGetValue((idbatteria, "5"), out DataRow presenza)) {

									row1[$"P_{campo}"] = presenza["Pettorale"].ToString();
									if (MainWindow.glo.tipoCompetizione != "I") {
										row1[$"N_{campo}"] = presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString();
									}
									else {
										row1[$"N_{campo}"] = presenza[6].ToString().Trim() + " - " + (presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString());
									}
									row1[$"C_{campo}"] = presenza["Categoria"].ToString() + presenza["Qualifica"].ToString();

								}
							}

						}
						griglia.Rows.Add(row1);

						row1 = griglia.NewRow();
						foreach (string campo in campi) {
							if (batterieDict.TryGetValue((campo, orario), out DataRow batt)) {
								string idbatteria = batt["ID"].ToString();
								if (presenzeDict.TryGetValue((idbatteria, "6"), out DataRow presenza)) {

									row1[$"P_{campo}"] = presenza["Pettorale"].ToString();
									if (MainWindow.glo.tipoCompetizione != "I") {
										row1[$"N_{campo}"] = presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString();
									}
									else {
										row1[$"N_{campo}"] = presenza[6].ToString().Trim() + " - " + (presenza["Cognome_Nome"].ToString().Length > 15 ? presenza["Cognome_Nome"].ToString().Substring(0, 15) : presenza["Cognome_Nome"].ToString());
									}
									row1[$"C_{campo}"] = presenza["Categoria"].ToString() + presenza["Qualifica"].ToString();

								}
							}

						}
						griglia.Rows.Add(row1);
					}
					// Blank row that closes the block, giving nine rows per slot: team, info, six
					// positions and blank.
					griglia.Rows.Add(griglia.NewRow());

			}
			// With scorrere 1, placeholder blocks are appended every 20 minutes after the last
			// real slot, up to 20:00. For example, a last slot at 18:40 adds blocks at 19:00,
			// 19:20, 19:40 and 20:00; a last slot after 19:40 adds none.
			if (MainWindow.glo.scorrere == 1 && lastHourValue != "") {
				DataTable garetabella = new DataTable();
				DataTable campigaradnpr = new DataTable();
				DataTable tempofisso = new DataTable();
				// Fills three tables passed by ref; the extension runs only when garetabella has
				// rows.
				bool rtGaraDettagli = MainWindow._controller.LeggiGaraDettagli(MainWindow.glo.anno.ToString(), MainWindow.glo.gara.ToString(), ref garetabella, ref tempofisso, ref campigaradnpr);

				TimeSpan ora1 = TimeSpan.Parse(lastHourValue);
				TimeSpan ora2 = TimeSpan.Parse("20:00");

				// Numbering continues from the last real slot, using the highest team seen and the
				// last battery number; both must parse as integers.
				int numSquadre = Convert.ToInt32(orarioPrecedente);
				int numeroBattarie = Convert.ToInt32(batteria);
				diffMinuti = 20D;
				campi_temp = "";
				if (garetabella.Rows.Count != 0) {
					int Hseries = MainWindow.glo.numeroSerie;
					int Hserie = 0;
					// Builds campi_temp by cycling 1..numeroSerie once per tempofisso row; with
					// numeroSerie 3 and five rows it becomes '1-2-3-1-2-'.
					for (int k = 0; k < tempofisso.Rows.Count; k++) {
						Hserie = Hserie + 1;
						if (Hserie > Hseries) {
							Hserie = 1;
						}
						campi_temp = campi_temp + Hserie.ToString().Trim() + "-";
					}
					for (TimeSpan ora = ora1.Add(TimeSpan.FromMinutes(diffMinuti)); ora <= ora2; ora = ora.Add((TimeSpan.FromMinutes(diffMinuti)))) {
						var orario = ora.ToString("hh\\:mm");
						numSquadre = numSquadre + 1;
						int squadraIniziale = numSquadre;
						numeroBattarie = numeroBattarie + 1;
						var rowTop = griglia.NewRow();
						// Field names for the extension come from column 3 of the first
						// garetabella row, split on '|'; they must match the columns created from
						// campi.
						string[] camp = garetabella.Rows[0][3].ToString().Trim().Split('|');

						int Hserie1 = 0;
						// The team number advances every numeroSerie fields. With numeroSerie 3,
						// previous team 10 and six fields, fields 1 to 3 show 'Sq. 11', fields 4
						// to 6 show 'Sq. 12', and the next slot starts from 13.
						for (int ii = 0; ii < camp.Length; ii++) {
							Hserie1 = Hserie1 + 1;
							if (Hserie1 > Hseries) {
								numSquadre = numSquadre + 1;
								Hserie1 = 1;
							}

							rowTop[$"N_{camp[ii]}"] = "Sq. " + numSquadre.ToString().Trim();
						}
						griglia.Rows.Add(rowTop);
						// Info row for the placeholder slot: the next battery number, the
						// generated time and a series taken from campi_temp. numSquadre is reset
						// to the slot's first team so the group count starts over.
						var row = griglia.NewRow();
						string[] splitcampi_temp = campi_temp.Split('-');
						Hserie1 = 0;
						numSquadre = squadraIniziale;
						int x = 0;
						for (int ii = 0; ii < camp.Length; ii++) {
							Hserie1 = Hserie1 + 1;
							Hserie = Hserie + 1;
							if (Hserie1 > Hseries) {
								numSquadre = numSquadre + 1;
								Hserie1 = 1;
							}
							row[$"P_{camp[ii]}"] = "B." + numeroBattarie.ToString().Trim();
							row[$"N_{camp[ii]}"] = "Orario " + orario;
							row[$"C_{camp[ii]}"] = "S." + splitcampi_temp[x];

						}
						griglia.Rows.Add(row);
						// Six empty position rows and a blank row keep the nine-row shape that the
						// colouring and edit code expect.
						for (int i = 1; i <= 6; i++) {
							var row3 = griglia.NewRow();
							foreach (string campo in campi) {
								row3[$"P_{campo}"] = "";
								row3[$"N_{campo}"] = "";
								row3[$"C_{campo}"] = "";
							}
							griglia.Rows.Add(row3);
						}
						griglia.Rows.Add(griglia.NewRow());
					}
				}
			}
			// Binding happens only once the table is complete. Headers are hidden because row 0 of
			// odt_campi carries the field names.
			odt.ItemsSource = griglia.DefaultView;
			odt.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.None;

			odt_campi.ItemsSource = griglia_campi.DefaultView;
			odt_campi.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.None;
			Console.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			// Width pass after binding; it does nothing while a grid has no ActualWidth yet.
			AdattaColonne(odt);
			AdattaColonne(odt_campi);
		}
		/// <summary>
		/// Shares the grid width, less 30 units, among the three-column field groups, giving 17.5%,
		/// 62.5% and 20% of each group to P_, N_ and C_. With four fields or fewer each group gets
		/// half the normal share. For example, ActualWidth 1230 with 6 fields gives 200 per group
		/// (35, 125, 40); with 4 fields it gives 150 per group (26.25, 93.75, 30).
		/// </summary>
		private void AdattaColonne(DataGrid odt) {
			// Calcola la larghezza totale disponibile
			if (odt.ActualWidth <= 0) return;
			double totalWidth = odt.ActualWidth - 30;
			// Integer division, so columns outside a full group of three keep their width. With no
			// columns the division gives an infinite double, but the loop then runs zero times.
			int num_campi = odt.Columns.Count/3 ;
			double widthPerGroup = totalWidth / num_campi;
			if (num_campi <= 4) {
				widthPerGroup = totalWidth / 2 / num_campi;
			}

			// Calcola le proporzioni 7:25:8 per ogni gruppo
			double[] proportions = { 0.7, 2.5, 0.8 };
			double sumProportions = proportions.Sum();

			// Applica le larghezze a ogni gruppo di colonne in ordine
			for (int i = 0; i < num_campi; i++) {
				for (int j = 0; j < 3; j++) {
					int columnIndex = i * 3 + j; // Calcola l'indice della colonna
					// Column index i*3+j: group 2 covers columns 6, 7 and 8.
					odt.Columns[columnIndex].Width = widthPerGroup * (proportions[j] / sumProportions);
				}
			}
		}
		/// <summary>
		/// Finds the first griglia cell, row by row and left to right, whose text contains the
		/// search string, ignoring case, and paints it red in odt. griglia indexes are used
		/// directly as odt indexes, which holds while the default view is neither sorted nor
		/// filtered. A match in a row whose container is not generated is not painted.
		/// </summary>
		private void bCercaTiratore_Click(object sender, RoutedEventArgs e) {
			if (tRicercaTiratore.Text.Trim() == "") return;

			string searchValue = tRicercaTiratore.Text.Trim().ToLower();
			DataView dv = odt.ItemsSource as DataView;
			if (dv == null) return;

			// First, find the matching row
			for (int row = 0; row < griglia.Rows.Count; row++) {
				for (int col = 0; col < griglia.Columns.Count; col++) {
					// Check if the cell value contains the search value
					if (griglia.Rows[row][col].ToString().Trim().ToUpper().Contains(searchValue.ToUpper())) {
						// Change cell color for the matching row
						ChangeCellColor(odt, row, col, System.Windows.Media.Brushes.Red);

						// Exit both loops after finding and coloring first/only match
						return;
					}
				}
			}
			// Reached only when no cell matches.
			MessageBox.Show("Non trovato");
		}

		/// <summary>
		/// The window fades to 60% opacity while inactive and returns to full opacity on
		/// activation.
		/// </summary>
		private void Window_Deactivated(object sender, EventArgs e) {
			Opacity = 0.6;
		}

		private void Window_Activated(object sender, EventArgs e) {
			Opacity = 1;
		}

		/// <summary>
		/// Rebuilds the grid for the newly chosen day, then restarts the colour timer if it had
		/// already stopped.
		/// </summary>
		private void cGiorno_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			CreaGriglia();
			if (colorsApplied) {
				colorsApplied = false;
				timer.Start();
			}
		}

		private void bCancella_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		/// <summary>
		/// Records where the press happened and which cell it hit. GetCellUnderMouse returns null
		/// outside a cell, and a null cell prevents any drag in ODT_PreviewMouseMove.
		/// </summary>
		private void ODT_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			_startPoint = e.GetPosition(null);
			_draggedCell = GetCellUnderMouse(e.OriginalSource);
		}

		/// <summary>
		/// Starts a drag once the pointer moves past the system minimum distance on either axis
		/// while the left button is held. The payload, stored under the format name 'DataGridCell',
		/// is a CellInfo with the cell text and the column header. The header must equal a griglia
		/// column name for the dr[col] lookup to work.
		/// </summary>
		private void ODT_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
			if (_draggedCell != null && e.LeftButton == MouseButtonState.Pressed) {
				Point currentPosition = e.GetPosition(null);
				if (Math.Abs(currentPosition.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
					Math.Abs(currentPosition.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance) {
					DataRowView dr = (DataRowView)_draggedCell.DataContext;
					string col = _draggedCell.Column.Header.ToString();
					string cellValue = dr[col].ToString();
					var cellInfo = new CellInfo(cellValue, col);
					DataObject dragData = new DataObject("DataGridCell", cellInfo);

					// Inizia il drag
					DragDrop.DoDragDrop(_draggedCell, dragData, DragDropEffects.Move);
				}
			}
		}

		/// <summary>
		/// Handles a CellInfo dropped on odt. It decodes grid positions from the fixed block layout
		/// and the cell texts written by CreaGriglia, finds the matching batterie and
		/// batterie_posizione rows, and swaps their assignments with one SQL statement per update.
		/// When a later lookup fails and the method returns, nothing here undoes the statements
		/// already sent. Values starting with 'Sq ' take the team branch; all others take the
		/// position branch.
		/// </summary>
		private void ODT_Drop(object sender, DragEventArgs e) {
			if (e.Data.GetDataPresent("DataGridCell")) {
				var cellInfo = e.Data.GetData("DataGridCell") as CellInfo;
				DataGridCell targetCell = GetCellUnderMouse(e.OriginalSource);

				if (targetCell != null && _draggedCell != null) {
					// Recupera la riga e la colonna delle celle
					DataRowView draggedRow = (DataRowView)_draggedCell.DataContext;
					DataRowView targetRow = (DataRowView)targetCell.DataContext;

					string draggedCellValue = cellInfo.ColumnName;
					string targetCellHeader = targetCell.Column.Header.ToString();
					string targetCellValue = targetRow[targetCellHeader].ToString();

					// Row indexes come from odt.Items and column indexes from the header name;
					// GetColumnIndexByName returns -1 for an unknown header.
					int indexriga = odt.Items.IndexOf(draggedRow);
					int indexriga1 = odt.Items.IndexOf(targetRow);
					int col_orig = GetColumnIndexByName(draggedCellValue);
					int col_vers = GetColumnIndexByName(targetCellHeader);
					// Team branch. For each cell: column+1 gives the series after '.', the cell's
					// second space-separated token gives the team, column-2 of the next row gives
					// the battery, and column-1 of row 0 gives the field name after 'CAMPO '.
					if (cellInfo.CellValue.StartsWith("Sq ") && targetCellValue.StartsWith("Sq ")) {
						var row1 = (DataRowView)odt.Items[indexriga];
						var srcserie = row1.Row.ItemArray[col_orig + 1].ToString().Trim();
						srcserie = (srcserie.Split('.'))[1];

						row1 = (DataRowView)odt.Items[indexriga1];
						var dstserie = row1.Row.ItemArray[col_vers + 1].ToString().Trim();
						dstserie = (dstserie.Split('.'))[1];

						row1 = (DataRowView)odt.Items[indexriga];
						var srcbat = row1.Row.ItemArray[col_orig].ToString().Trim();
						srcbat = (srcbat.Split(' '))[1];

						row1 = (DataRowView)odt.Items[indexriga1];
						var dstbat = row1.Row.ItemArray[col_vers].ToString().Trim();
						dstbat = (dstbat.Split(' '))[1];

						row1 = (DataRowView)odt.Items[indexriga + 1];
						var srcsqhor = row1.Row.ItemArray[col_orig - 2].ToString().Trim();

						row1 = (DataRowView)odt.Items[indexriga1 + 1];
						var dstsqhor = row1.Row.ItemArray[col_vers - 2].ToString().Trim();


						row1 = (DataRowView)odt.Items[0];
						var campofisicoorig = row1.Row.ItemArray[col_orig - 1].ToString().Trim();
						campofisicoorig = (campofisicoorig.Split(' '))[1];

						row1 = (DataRowView)odt.Items[0];
						var campofisicodst = row1.Row.ItemArray[col_vers - 1].ToString().Trim();
						campofisicodst = (campofisicodst.Split(' '))[1];

						string giorno = cGiorno.Text;

						// Looks up the source battery by field, battery, team and series; without
						// a match the method returns before any update.
						string sql = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
									 " and Gara = " + MainWindow.glo.gara.ToString() +
									 " and Campo = '" + campofisicoorig + "' " +
									 " and Batteria = '" + srcsqhor + "' " +
									 " and Squadra = '" + srcbat + "' " +
									 " and Serie = '" + srcserie + "'";
						DataTable batterieNprSquadreDaMemorizzare = MainWindow._controller.EseguiQuery(sql);
						if (batterieNprSquadreDaMemorizzare.Rows.Count > 0) {
							// Takes every position of the source battery, finds the destination
							// battery's row at the same Posizione, and exchanges the two entrants'
							// Progressivo and Reiscrizione. A missing destination battery or
							// position ends the method, and the exchanges already made stay in
							// place.
							sql = "select Posizione, Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim();
							DataTable b = MainWindow._controller.EseguiQuery(sql);
							if (b.Rows.Count > 0) {
								var gg = false;
								for (var t = 0; t < b.Rows.Count; t++) {

									sql = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
										 " and Gara = " + MainWindow.glo.gara.ToString() +
										 " and Campo = '" + campofisicodst + "' " +
										 " and Batteria = '" + dstsqhor + "' " +
										 " and Squadra = '" + dstbat + "' " +
										 " and Serie = '" + dstserie + "'";
									DataTable batterieNprSquadreDaMemorizzarezz = MainWindow._controller.EseguiQuery(sql);
									if (batterieNprSquadreDaMemorizzarezz.Rows.Count > 0) {
										sql = "select Posizione, Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim() + " and Posizione = " + b.Rows[t]["Posizione"].ToString().Trim();
										DataTable nn = MainWindow._controller.EseguiQuery(sql);
										if (nn.Rows.Count > 0) {
											for (int k = 0; k < nn.Rows.Count; k++) {
												sql = "update gestgaredb.batterie_posizione set Progressivo = " + nn.Rows[k][1].ToString().Trim() +
													", Reiscrizione = " + nn.Rows[k][2].ToString().Trim() +
													" where  IDBatteria = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim() +
													" and Posizione = " + b.Rows[t]["Posizione"].ToString();
												// Both updates write values read before either of
												// them runs, so their order loses no data.
												gg = MainWindow._controller.EseguiQueryGenerica(sql);

												sql = "update gestgaredb.batterie_posizione set " +
													" Progressivo = " + b.Rows[t][1].ToString().Trim() +
													", Reiscrizione = " + b.Rows[t][2].ToString().Trim() +
													" where IDBatteria = " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim() +
													" and Posizione = " + nn.Rows[k]["Posizione"].ToString();
												gg = MainWindow._controller.EseguiQueryGenerica(sql);
											}
										}
										else {
											return;
										}
									}
									else {
										return;
									}
								}
								// After the positions, the Squadra values of the two batterie rows
								// are exchanged and the grid is rebuilt.
								sql = "update gestgaredb.batterie set " +
												" Squadra = '" + dstbat + "' where " +
												" Anno = " + MainWindow.glo.anno + " and Gara = " + MainWindow.glo.gara +
												" and Campo = '" + campofisicoorig + "' " +
												" and Batteria = '" + srcsqhor + "' " +
												" and Squadra = '" + srcbat + "' " +
												" and Serie = '" + srcserie + "'";
								gg = MainWindow._controller.EseguiQueryGenerica(sql);

								sql = "update gestgaredb.batterie set " +
												" Squadra = '" + srcbat + "' where " +
												" Anno = " + MainWindow.glo.anno + " and Gara = " + MainWindow.glo.gara +
												" and Campo = '" + campofisicodst + "' " +
												" and Batteria = '" + dstsqhor + "' " +
												" and Squadra = '" + dstbat + "' " +
												" and Serie = '" + dstserie + "'";
								gg = MainWindow._controller.EseguiQueryGenerica(sql);
								CreaGriglia();
							}
							else {
								return;
							}
						}
						else {
							return;
						}
					}
					else {
						// Position branch. Both rows must lie past the first block's info row, and
						// both column indexes must be 2 more than a multiple of 5 (2, 7, 12, ...).
						if (indexriga < 4 || indexriga1 < 4) return;
						if ((col_orig - 2) % 5 != 0) return;
						if ((col_vers - 2) % 5 != 0) return;

						indexriga = indexriga - 3;
						indexriga1 = indexriga1 - 3;

						// Rejects rows whose index modulo 9 is 1 or 2, that is a block's closing
						// blank row (10, 19, ...) or the next team row (11, 20, ...). For example,
						// row 11 becomes 8, and 8+1 = 9 is a multiple of 9.
						for (int itworks = 1; itworks < 3; itworks++) {
							if ((indexriga + itworks) % 9 == 0) return;
							if ((indexriga1 + itworks) % 9 == 0) return;
						}


						indexriga = indexriga + 3;
						indexriga1 = indexriga1 + 3;
						var indexrigabat = indexriga1;
						// Walks up from the dragged row, looking in the cell left of the target
						// column for text starting with 'H.'. indexrigabat follows the row
						// visited; on a match it becomes indexriga minus the value it held, and
						// with no match it ends at 0.
						for (int i = indexriga; i >= 0; i--) {
							var riga = (DataRowView)odt.Items[i];
							if (riga.Row.ItemArray[col_vers - 1].ToString().Trim().StartsWith("H.")) {
								indexrigabat = indexriga - indexrigabat;
								break;
							}
							else {
								indexrigabat = i;
							}
						}

						var row2 = (DataRowView)odt.Items[indexrigabat];
						// srcbat and dstbat must parse as integers; they are used as offsets back
						// to the rows that hold the series, team and battery texts.
						var srcbat = row2.Row.ItemArray[col_orig - 1].ToString().Trim();

						row2 = (DataRowView)odt.Items[indexriga1];
						var dstbat = row2.Row.ItemArray[col_vers - 1].ToString().Trim();

						row2 = (DataRowView)odt.Items[indexriga - Convert.ToInt32(srcbat)];
						var srcserie = row2.Row.ItemArray[col_orig + 1].ToString().Trim();
						srcserie = (srcserie.Split('.'))[1];

						row2 = (DataRowView)odt.Items[indexriga1 - Convert.ToInt32(dstbat)];
						var dstserie = row2.Row.ItemArray[col_vers + 1].ToString().Trim();
						dstserie = (dstserie.Split('.'))[1];

						row2 = (DataRowView)odt.Items[indexriga - Convert.ToInt32(srcbat)];
						var srcsqhor = row2.Row.ItemArray[col_orig].ToString().Trim();
						srcsqhor = (srcsqhor.Split(' '))[1];

						row2 = (DataRowView)odt.Items[indexriga1 - Convert.ToInt32(dstbat)];
						var dstsqhor = row2.Row.ItemArray[col_vers].ToString().Trim();
						dstsqhor = (dstsqhor.Split(' '))[1];

						row2 = (DataRowView)odt.Items[indexriga - Convert.ToInt32(srcbat)];
						var srcsqver = row2.Row.ItemArray[col_orig - 1].ToString().Trim();
						srcsqver = (srcsqver.Split(' '))[1];

						row2 = (DataRowView)odt.Items[indexriga1 - Convert.ToInt32(dstbat)];
						var dstsqver = row2.Row.ItemArray[col_vers - 1].ToString().Trim();
						dstsqver = (dstsqver.Split(' '))[1];

						row2 = (DataRowView)odt.Items[indexriga - Convert.ToInt32(srcbat)+1];
						var srcsq = row2.Row.ItemArray[col_orig - 2].ToString().Trim();

						row2 = (DataRowView)odt.Items[indexriga1 - Convert.ToInt32(dstbat) +1];
						var dstsq = row2.Row.ItemArray[col_vers - 2].ToString().Trim();


						row2 = (DataRowView)odt.Items[0];
						var campofisicoorig = row2.Row.ItemArray[col_orig - 1].ToString().Trim();
						campofisicoorig = (campofisicoorig.Split(' '))[1];

						row2 = (DataRowView)odt.Items[0];
						var campofisicodst = row2.Row.ItemArray[col_vers - 1].ToString().Trim();
						campofisicodst = (campofisicodst.Split(' '))[1];

						string giorno = cGiorno.Text;

						// Finds both batteries, reads the entrant at each position and exchanges
						// Progressivo and Reiscrizione between the two position rows. Any missing
						// row ends the method before further updates.
						string sql = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
									 " and Gara = " + MainWindow.glo.gara.ToString() +
									 " and Campo = '" + campofisicoorig + "' " +
									 " and Batteria = '" + srcsq + "' " +
									 " and Squadra = '" + srcsqhor + "' " +
									 " and Serie = '" + srcserie + "'";
						DataTable batterieNprSquadreDaMemorizzare = MainWindow._controller.EseguiQuery(sql);
						if (batterieNprSquadreDaMemorizzare.Rows.Count > 0) {
							sql = "select Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim() + " and Posizione = " + srcbat;
							DataTable nn = MainWindow._controller.EseguiQuery(sql);
							if (nn.Rows.Count > 0) {
								sql = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
											 " and Gara = " + MainWindow.glo.gara.ToString() +
											 " and Campo = '" + campofisicodst + "' " +
											 " and Batteria = '" + dstsq + "' " +
											 " and Squadra = '" + dstsqhor + "' " +
											 " and Serie = '" + dstserie + "'";
								DataTable batterieNprSquadreDaMemorizzarezz = MainWindow._controller.EseguiQuery(sql);
								if (batterieNprSquadreDaMemorizzarezz.Rows.Count > 0) {
									sql = "select Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim() + " and Posizione = " + dstbat;
									DataTable nn1 = MainWindow._controller.EseguiQuery(sql);
									if (nn1.Rows.Count > 0) {


										sql = "update gestgaredb.batterie_posizione set Progressivo = " + nn1.Rows[0][0].ToString().Trim() +
											", Reiscrizione = " + nn1.Rows[0][1].ToString().Trim() +
											" where  IDBatteria = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim() +
											" and Posizione = " + srcbat;
										var gg = MainWindow._controller.EseguiQueryGenerica(sql);

										sql = "update gestgaredb.batterie_posizione set " +
											" Progressivo = " + nn.Rows[0][0].ToString().Trim() +
											", Reiscrizione = " + nn.Rows[0][1].ToString().Trim() +
											" where IDBatteria = " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim() +
											" and Posizione = " + dstbat;
										gg = MainWindow._controller.EseguiQueryGenerica(sql);


										// FitascPosiz and Fitasc of the programme decide how the
										// exchange is repeated in the team's other series; the
										// programme row is expected to exist.
										DataTable parametri = MainWindow._controller.EseguiQuery("select FitascPosiz, Fitasc from gestgaredb.programma where ID = " + MainWindow.glo.idgara.ToString());

										sql = "select * from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
														" and Gara = " + MainWindow.glo.gara.ToString() +
														"  and Squadra = " + (srcsqhor) +
														" and Serie <> '" + srcserie + "'";
										DataTable tabellaSerie = MainWindow._controller.EseguiQuery(sql);
										string srcbatScambio = srcbat;
										string dstbatScambio = dstbat;
										// For each other series of the source team, repeats the
										// exchange. When FitascPosiz is set and not 0 and Fitasc
										// is 1, positions rotate within 1..6 by FitascPosiz times
										// (series-1); offset 2, series 3 and position 5 give
										// ((5-1+4)%6+6)%6+1 = 3. Otherwise the same positions as
										// in the dragged series are used.
										for (int i = 0; i < tabellaSerie.Rows.Count; i++) {
											if ((parametri.Rows[0][0].ToString().Trim() != "0") && (parametri.Rows[0][1].ToString().Trim() == "1")
												&& (parametri.Rows[0][0].ToString().Trim() != "")) {
												int offset = Convert.ToInt32(parametri.Rows[0][0]);
												int multiplier = Convert.ToInt32(tabellaSerie.Rows[i]["Serie"]);
												int add = offset * (multiplier - 1);
												srcbat = (((Convert.ToInt32(srcbatScambio) - 1 + add) % 6 + 6) % 6 + 1).ToString().Trim();
												dstbat = (((Convert.ToInt32(dstbatScambio) - 1 + add) % 6 + 6) % 6 + 1).ToString();
											}
											sql = "select Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + tabellaSerie.Rows[i][0].ToString().Trim() + " and Posizione = " + srcbat;
											DataTable posSeriePresPrec = MainWindow._controller.EseguiQuery(sql);

											// Counterpart is the destination team's battery in the
											// same series, filtered by the chosen day unless
											// 'Tutti i giorni' is shown. Its first row is used, so
											// that battery must exist.
											sql = "select * from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
												" and Gara = " + MainWindow.glo.gara.ToString() +
												(giorno != "Tutti i giorni" ? " and date_format(Data, '%d-%m-%Y') = '" + giorno + "' " : "") +
												" and Squadra = " + (dstsqhor) +
												" and Serie = '" + tabellaSerie.Rows[i]["Serie"].ToString().Trim() + "'";
											DataTable tabbattindest = MainWindow._controller.EseguiQuery(sql);

											sql = "select Progressivo, Reiscrizione from gestgaredb.batterie_posizione where IDBatteria = " + tabbattindest.Rows[0][0].ToString().Trim() + " and Posizione = " + dstbat;
											DataTable posSeriePresNuova = MainWindow._controller.EseguiQuery(sql);
											// The exchange runs only when the destination position
											// is occupied; the source position in that series must
											// also exist for posSeriePresPrec.Rows[0].
											if (posSeriePresNuova.Rows.Count > 0) {
												// Aggiornamento Batteria precedente
												sql = "update gestgaredb.batterie_posizione set Progressivo = " + posSeriePresNuova.Rows[0][0].ToString().Trim() +
														", Reiscrizione = " + posSeriePresNuova.Rows[0][1].ToString().Trim() +
														" where  IDBatteria = " + tabellaSerie.Rows[i][0].ToString().Trim() +
														" and Posizione = " + srcbat;

												gg = MainWindow._controller.EseguiQueryGenerica(sql);

												sql = "update gestgaredb.batterie_posizione set " +
													" Progressivo = " + posSeriePresPrec.Rows[0][0].ToString().Trim() +
													", Reiscrizione = " + posSeriePresPrec.Rows[0][1].ToString().Trim() +
													" where IDBatteria = " + tabbattindest.Rows[0][0].ToString().Trim() +
													" and Posizione = " + dstbat;
												gg = MainWindow._controller.EseguiQueryGenerica(sql);
											}
										}
									}
									else {
										return;
									}
								}
								else {
									return;
								}
							}
							else {
								return;
							}
						}
						else {
							return;
						}
					}
					// Reached only when the branch above did not return; each cell's text is
					// written into the other's bound row.
					targetRow[targetCellHeader] = cellInfo.CellValue;
					draggedRow[draggedCellValue] = targetCellValue;
				}
			}
			// Cleared after a completed drop; the next press replaces it in any case.
			_draggedCell = null;
		}

		/// <summary>
		/// Linear search by header text; the first match wins, and -1 means not found.
		/// </summary>
		private int GetColumnIndexByName(string columnName) {
			for (int i = 0; i < odt.Columns.Count; i++) {
				// Verifica il nome dell'intestazione della colonna
				if (odt.Columns[i].Header.ToString() == columnName) {
					return i;
				}
			}

			// Se non trova nessuna colonna corrispondente
			return -1; // Restituisce -1 se non trovata
		}
		/// <summary>
		/// Walks up the visual tree from the event source to the nearest DataGridCell; returns null
		/// when the source is not inside a cell.
		/// </summary>
		private DataGridCell GetCellUnderMouse(object source) {
			// Cerca il DataGridCell più vicino
			var cell = source as DependencyObject;
			while (cell != null && !(cell is DataGridCell)) {
				cell = VisualTreeHelper.GetParent(cell);
			}

			return cell as DataGridCell;
		}
		/// <summary>
		/// Proceeds only when the element directly under the pointer has a DataGridCell as its
		/// logical parent and exactly one row is selected; it then reads the first two values of
		/// that row.
		/// </summary>
		private void odt_MouseDown(object sender, MouseButtonEventArgs e) {
			// Ottieni il mouse device associato esclusivamente a questo DataGrid
			var mouseDevice = e.MouseDevice.DirectlyOver;

			// Verifica se l'elemento è all'interno di una cella
			if (mouseDevice is FrameworkElement element && element.Parent is DataGridCell) {
				DataGrid dataGrid = sender as DataGrid;
				if (dataGrid != null) {
					// Procedi solo se esiste una singola riga selezionata
					if (dataGrid.SelectedItems != null && dataGrid.SelectedItems.Count == 1) {
						DataRowView selectedRow = dataGrid.SelectedItem as DataRowView;
						if (selectedRow != null) {
							DataRow dr = selectedRow.Row;
							string Orario = dr.ItemArray[0].ToString().Trim();
							string velocita = dr.ItemArray[1].ToString().Trim();
						}
					}
				}
			}
		}
		/// <summary>
		/// Row and column of the first and second picks of a double-click or menu edit: 0 before
		/// the first pick and -1 after a completed edit.
		/// </summary>
		private int cellaOrigineRow = 0;
		private int cellaOrigineCol = 0;
		private int cellaDestinazioneRow = 0;
		private int cellaDestinazioneCol = 0;
		/// <summary>
		/// True when the first pick was a team cell ('Sq.'), so the second pick must also be a
		/// team; false when it was a competitor cell.
		/// </summary>
		bool isSq = false;
		/// <summary>
		/// Recursive walk up the visual tree that returns the nearest ancestor of type T, excluding
		/// child itself, or null at the root.
		/// </summary>
		private T FindParent<T>(DependencyObject child) where T : DependencyObject {
			// Attraversa l'albero visuale per trovare il genitore di tipo T
			var parent = VisualTreeHelper.GetParent(child);
			if (parent == null) return null;

			if (parent is T parentOfType) return parentOfType;

			return FindParent<T>(parent);
		}

		/// <summary>
		/// Two-step edit on odt. When tStatus is empty this double-click is the first pick: a
		/// competitor or team cell is painted blue, remembered, and its text goes into tStatus.
		/// When tStatus is set it is the second pick: after confirmation the two competitors or the
		/// two teams are exchanged in the database and the grid is rebuilt.
		/// </summary>
		private void odt_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			// Ottieni il DependencyObject sotto il mouse
			var mouseDevice = e.MouseDevice.DirectlyOver;

			// Verifica se l'elemento è all'interno di una cella
			if (mouseDevice is FrameworkElement element && element.Parent is DataGridCell cell) {
				DataGrid grid = sender as DataGrid;
				DataGridRow row = FindParent<DataGridRow>(cell);

				if (row != null) {
					// Ottieni l'indice della riga e della colonna
					int rowIndex = grid.ItemContainerGenerator.IndexFromContainer(row);
					int columnIndex = grid.Columns.IndexOf(cell.Column);
					// Only middle N_ columns pass, because (column-1)/3 must be a whole number.
					// Columns 1, 4 and 7 are accepted; column 5 gives 4/3, and column 0 gives
					// -1/3, whose int cast is 0.
					if (((Convert.ToDecimal(columnIndex) - 1) / 3) !=
					   (int)((Convert.ToDecimal(columnIndex) - 1) / 3)) return;
					var columnHeader = cell.Column.Header.ToString();
					var rowData = row.DataContext;

					if (tStatus.Text == "") {
						isSq = false;
						// Competitor pick. Rows below 4 (header, blank, first team row and first
						// info row) are refused.
						if (!GetCellValue(cell).StartsWith("Sq.")) {
							if (rowIndex < 4) return;
							if (((columnIndex - 1) % 3) != 0) return;
							//Selezionata cella di memoria
							ChangeCellColor(grid, rowIndex, columnIndex, System.Windows.Media.Brushes.Blue);
							cellaOrigineRow = rowIndex;
							cellaOrigineCol = columnIndex;
							// With glo.daIscrizioni true, a competitor pick returns its team and
							// position through glo.gloS1 and gloS2 and closes the window without
							// editing.
							if (MainWindow.glo.daIscrizioni) {
								string cnn = "0";
								DataRowView row1;

								// Counts rows upward until the cell in the same column starts with
								// 'Orario', which gives the position 1..6. For example, a pick on
								// row 6 counts rows 6, 5 and 4 and stops at row 3, so cnn is 3 and
								// the team row is 6-3-1 = 2.
								for (int i = cellaOrigineRow; i >= 0; i--) {
									row1 = (DataRowView)odt.Items[i];
									if (row1.Row.ItemArray[cellaOrigineCol].ToString().Trim().Length >= 6) {
										if (row1.Row.ItemArray[cellaOrigineCol].ToString().Trim().Substring(0, 6) == "Orario") {
											break;
										}
										cnn = (Convert.ToInt32(cnn) + 1).ToString();
									}
									else cnn = (Convert.ToInt32(cnn) + 1).ToString();
								}

								row1 = (DataRowView)odt.Items[cellaOrigineRow];
								var rr = cnn.ToString();
								row1 = (DataRowView)odt.Items[cellaOrigineRow - Convert.ToInt32(rr) - 1];
								var hh = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();

								// 'Sq. 5' becomes '5' in gloS1; gloS2 holds the position as text.
								MainWindow.glo.gloS1 = hh.Replace("Sq.", "").Trim();
								MainWindow.glo.gloS2 = rr;
								Close();
								return;
							}
						}
						else
						{
							// Team pick. It is refused when glo.daIscrizioni is true; otherwise
							// the six rows starting two below the team row are painted blue.
							if (MainWindow.glo.daIscrizioni) return;
							//Selezionata sq di memoria
							for (int i = rowIndex + 2; i < rowIndex + 2 + 6; i++)
							{
								ChangeCellColor(grid, i, columnIndex, System.Windows.Media.Brushes.Blue);
							}
							cellaOrigineRow = rowIndex;
							cellaOrigineCol = columnIndex;
							isSq = true;
						}
						// A non-empty tStatus marks a pending first pick. It is cleared only after
						// a completed exchange, so any early return leaves the pick pending for
						// the next double-click.
						tStatus.Text = GetCellValue(cell);
					}
					else {
						// Second pick: answering No leaves the first pick pending.
						MessageBoxResult result = MessageBox.Show("Vuoi procedere con il cambio?", "Conferma", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question);
						if (result == System.Windows.MessageBoxResult.No) return;
						// Competitor exchange: the second cell must also be a competitor cell in a
						// middle column below row 3.
						if (!isSq)
						{
							if (rowIndex < 4) return;
							if (((columnIndex - 1) % 3) != 0) return;
							//Selezionata cella
							ChangeCellColor(grid, rowIndex, columnIndex, System.Windows.Media.Brushes.Blue);
							cellaDestinazioneRow = rowIndex;
							cellaDestinazioneCol = columnIndex;
							int destbat = 0;
							DataRowView row1;

							// destbat and sorgbat are the positions 1..6 of the two picks, counted
							// up to the info row in the same way as for the first pick.
							for (int i = cellaDestinazioneRow; i >= 0; i--) {
								row1 = (DataRowView)odt.Items[i];
								if (row1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim().Length >= 6) {
									if (row1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim().Substring(0, 6) == "Orario") {
										break;
									}
									destbat = destbat + 1;
								}
								else destbat = destbat + 1;
							}

							int sorgbat = 0;
							for (int i = cellaOrigineRow; i >= 0; i--) {
								row1 = (DataRowView)odt.Items[i];
								if (row1.Row.ItemArray[cellaOrigineCol].ToString().Trim().Length >= 6) {
									if (row1.Row.ItemArray[cellaOrigineCol].ToString().Trim().Substring(0, 6) == "Orario") {
										break;
									}
									sorgbat = sorgbat + 1;
								}
								else sorgbat = sorgbat + 1;
							}
							// From each pick, row minus position is the info row and the row above
							// it is the team row. The info row gives the series after 'S.' in
							// column+1, the time in the column and the battery after 'B.' in
							// column-1; the team row gives the team after 'Sq. '. For example, a
							// pick on row 6 at position 3 reads info row 3 and team row 2.
							row1 = (DataRowView)odt.Items[cellaOrigineRow];
							var srcb = sorgbat.ToString();
							row1 = (DataRowView)odt.Items[cellaDestinazioneRow];
							var dsrb = destbat.ToString();
							row1 = (DataRowView)odt.Items[cellaOrigineRow - Convert.ToInt32(srcb)];
							var sqBatOrig = row1.Row.ItemArray[cellaOrigineCol + 1].ToString().Trim();
							sqBatOrig = (sqBatOrig.Split('.'))[1];

							row1 = (DataRowView)odt.Items[cellaDestinazioneRow - Convert.ToInt32(dsrb)];
							var sqBatDste = row1.Row.ItemArray[cellaDestinazioneCol + 1].ToString().Trim();
							sqBatDste = (sqBatDste.Split('.'))[1];

							row1 = (DataRowView)odt.Items[cellaOrigineRow - Convert.ToInt32(srcb) - 1];
							var sqOrig = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();
							sqOrig = (sqOrig.Split(' '))[1];
							row1 = (DataRowView)odt.Items[cellaDestinazioneRow - Convert.ToInt32(dsrb) - 1];
							var sqDste = row1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim();
							sqDste = (sqDste.Split(' '))[1];

							row1 = (DataRowView)odt.Items[cellaOrigineRow - Convert.ToInt32(srcb)];
							var serOrig = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();
							serOrig = (serOrig.Split(' '))[1];
							row1 = (DataRowView)odt.Items[cellaDestinazioneRow - Convert.ToInt32(dsrb)];
							var serDste = row1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim();
							serDste = (serDste.Split(' '))[1];

							row1 = (DataRowView)odt.Items[cellaOrigineRow - Convert.ToInt32(srcb)];
							var squadOs = row1.Row.ItemArray[cellaOrigineCol - 1].ToString().Trim();
							var squadOr = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();

							row1 = (DataRowView)odt.Items[cellaDestinazioneRow - Convert.ToInt32(dsrb) ];
							var squadDs = row1.Row.ItemArray[cellaDestinazioneCol - 1].ToString().Trim();
							var squadDr = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();


							squadOs = squadOs.Split('.')[1];
							squadDs = squadDs.Split('.')[1];

							row1 = (DataRowView)odt.Items[0];
							// Field name from row 0 ('CAMPO x' gives 'x'). A name that is not an
							// integer is cut to its first character, so 'AB' becomes 'A'; this is
							// the form compared with CampoFisico below.
							var campofisico0 = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();
							campofisico0 = (campofisico0.Split(' '))[1];
							int numCampoOrig;
							bool success = int.TryParse(campofisico0, out numCampoOrig);
							if (!success) {
								campofisico0 = campofisico0[0].ToString();
							}
							row1 = (DataRowView)odt.Items[0];
							var campofisico1 = row1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim();
							campofisico1 = (campofisico1.Split(' '))[1];
							int numCampoDest;
							success = int.TryParse(campofisico1, out numCampoDest);
							if (!success) {
								campofisico1 = campofisico1[0].ToString();
							}
							// Exchanges are allowed only between picks in the same series.
							if (sqBatDste != sqBatOrig) {
								MessageBox.Show("Prego, selezionare la stessa serie");
								return;
							}
							var giorno = cGiorno.Text;
							
							// Source battery by CampoFisico, battery, team and series. It is read
							// once for the ID and once for all columns, which are needed if rows
							// must be created.
							string sql = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
									 " and Gara = " + MainWindow.glo.gara.ToString() +
									 " and CampoFisico = '" + campofisico0 + "' " +
									 " and Batteria = '" + squadOs + "' " +
									 " and Squadra = '" + sqOrig + "' " +
									 " and Serie = '" + sqBatOrig + "'" ;
							DataTable batterieNprSquadreDaMemorizzare = MainWindow._controller.EseguiQuery(sql);
							
							sql = "select * from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
								" and Gara = " + MainWindow.glo.gara.ToString() +
								" and CampoFisico = '" + campofisico0 + "' " +
								" and Batteria = '" + squadOs + "' " +
								" and Squadra = '" + sqOrig + "' " +
								" and Serie = '" + sqBatOrig + "'";
							DataTable batteriaOrigine = MainWindow._controller.EseguiQuery(sql);

							// FitascPosiz of the programme, or 0 when it is missing or empty; it
							// selects how the exchange is carried into the team's other series.
							sql = "select FitascPosiz from gestgaredb.programma  where  Anno =" + MainWindow.glo.anno.ToString() +
								" and Gara = " + MainWindow.glo.gara.ToString();
							DataTable parametri = MainWindow._controller.EseguiQuery(sql);
							int offset = 0;
							if (parametri.Rows.Count != 0) {
								if (parametri.Rows[0][0].ToString().Trim() != "") {
									offset = Convert.ToInt32(parametri.Rows[0][0].ToString().Trim());
								}
							}
							bool gg = false;
							if (batterieNprSquadreDaMemorizzare.Rows.Count > 0) {
								// Source entrant at position srcb. Its Progressivo and
								// Reiscrizione are saved as Prog01 and Reisc01 before any update.
								sql = "select Progressivo, Reiscrizione, Pettorale from gestgaredb.batterie_posizione where IDBatteria = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim() +
									" and Posizione = " + srcb;
								DataTable b = MainWindow._controller.EseguiQuery(sql);
								if (b.Rows.Count > 0) {
									string Prog01 = "";
									string Reisc01 = "";
									string Prog02 = "";
									string Reisc02 = "";
									Prog01 = b.Rows[0][0].ToString().Trim();
									Reisc01 = b.Rows[0][1].ToString().Trim();

										// Destination battery lookup; Giorno is fetched for the
										// iscrizioni_giorni updates.
										sql = "select ID, Giorno from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
											" and Gara = " + MainWindow.glo.gara.ToString() +
											" and CampoFisico = '" + campofisico1 + "' " +
											"  and Batteria = '" + squadDs + "' " +
											" and Squadra = '" + sqDste + "' and Serie = '" + sqBatDste + "'";
										DataTable batterieNprSquadreDaMemorizzarezz = MainWindow._controller.EseguiQuery(sql);
										// When the destination team has no battery in this series,
										// one is inserted with the destination battery, team and
										// series and the source battery's Giorno, Campo, Gruppo
										// and NPiattelli, then read back to get its ID. The same
										// is done for each other series of the source team,
										// copying that series' row.
										if (batterieNprSquadreDaMemorizzarezz.Rows.Count == 0) {
											//inserisce la squadra di arrivo 
											string giornoLavoro = batteriaOrigine.Rows[0]["Data"].ToString();
											string giornoDB = "";
											// Data is parsed with the thread's culture and stored
											// as yyyy-MM-dd; when it cannot be parsed, giornoDB
											// stays empty.
											if (DateTime.TryParse(giornoLavoro, out DateTime dataOra)) {
												giornoDB = dataOra.ToString("yyyy-MM-dd");
												Console.WriteLine(giornoDB);
											}
											sql = "insert into gestgaredb.batterie (idgara, anno,gara,giorno,campo,batteria,squadra,serie,orario,data,gruppo,npiattelli,stato,manuale,flag_stato,campofisico,aggiornata,consuntivata)values (" +
												MainWindow.glo.idgara.ToString() + ", " + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", ";
											sql = sql +
												batteriaOrigine.Rows[0]["Giorno"].ToString() + ", " +
												batteriaOrigine.Rows[0]["Campo"].ToString() + ", ";
											sql = sql +
												squadDs + " , " + sqDste + ", '" + sqBatDste + "', ";
											sql = sql +
												"'" + squadDr.Split(' ')[1].Trim() + "', '" + giornoDB + "', ";
											sql = sql +
												"'" + batteriaOrigine.Rows[0]["Gruppo"].ToString() + "', " + batteriaOrigine.Rows[0]["NPiattelli"].ToString() + " , ";
											sql = sql +
												"1,0,0,'" + campofisico1 + "', 0,0)";
											gg = MainWindow._controller.EseguiQueryGenerica(sql);
											sql = "select ID from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
											" and Gara = " + MainWindow.glo.gara.ToString() +
											" and CampoFisico = '" + campofisico1 + "' " +
											"  and Batteria = '" + squadDs + "' " +
											" and Squadra = '" + sqDste + "' and Serie = '" + sqBatDste + "'";
											batterieNprSquadreDaMemorizzarezz = MainWindow._controller.EseguiQuery(sql);
											sql = "select * from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
													" and Gara = " + MainWindow.glo.gara.ToString() +
													"   and Squadra = " + (sqOrig) +
													" and Serie <> '" + sqBatOrig + "'";
											DataTable tabellaSerie = MainWindow._controller.EseguiQuery(sql);
											for (int i = 0; i < tabellaSerie.Rows.Count; i++) {
												sql = "insert into gestgaredb.batterie (idgara, anno,gara,giorno,campo," +
													"batteria,squadra,serie,orario,data,gruppo,npiattelli,stato,manuale,flag_stato,campofisico,aggiornata,consuntivata)values (" +
													MainWindow.glo.idgara.ToString() + ", " + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", ";
												sql = sql +
													tabellaSerie.Rows[i]["Giorno"].ToString() + ", " +
													tabellaSerie.Rows[i]["Campo"].ToString() + ", ";
												sql = sql +
													squadDs + " , " + sqDste + ", '" + tabellaSerie.Rows[i]["Serie"].ToString() + "', ";
												sql = sql +
													"'" + squadDr.Split(' ')[1].Trim() + "', '" + giornoDB + "', ";
												sql = sql +
													"'" + tabellaSerie.Rows[i]["Gruppo"].ToString() + "', " + tabellaSerie.Rows[i]["NPiattelli"].ToString() + " , ";
												sql = sql +
													"1,0,0,'" + tabellaSerie.Rows[i]["CampoFisico"].ToString() + "', 0,0)";
												gg = MainWindow._controller.EseguiQueryGenerica(sql);
											}
										}

										// From here a destination battery is required; without one
										// the method returns.
										if (batterieNprSquadreDaMemorizzarezz.Rows.Count > 0) {
											sql = "select Progressivo, Reiscrizione, Pettorale from gestgaredb.batterie_posizione where IDBatteria = " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim() +
												" and Posizione = " + dsrb;
											DataTable b1 = MainWindow._controller.EseguiQuery(sql);
											// Destination position occupied: the two position rows
											// exchange Progressivo and Reiscrizione, while
											// Pettorale stays with each row, so each entrant takes
											// the bib of the slot it moves into. iscrizioni_giorni
											// is then updated for both entrants with their new
											// team, position and bib for the destination battery's
											// Giorno.
											if (b1.Rows.Count > 0) {
												Prog02 = b1.Rows[0][0].ToString().Trim();
												Reisc02 = b1.Rows[0][1].ToString().Trim();
												sql = "update gestgaredb.batterie_posizione set " +
													" Progressivo = " + b1.Rows[0][0].ToString().Trim() +
													", Reiscrizione = '" + b1.Rows[0][1].ToString().Trim() + "' " +
													" where  IDBatteria = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim() +
													" and Posizione = " + srcb;
												gg = MainWindow._controller.EseguiQueryGenerica(sql);

												sql = "update gestgaredb.batterie_posizione set " +
													" Progressivo = " + Prog01.Trim() +
													", Reiscrizione = '" + Reisc01.Trim() + "' " +
													" where IDBatteria = " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim() +
													" and Posizione = " + dsrb;
												gg = MainWindow._controller.EseguiQueryGenerica(sql);
												sql = @"update gestgaredb.iscrizioni_giorni Set N_Squadra = " + sqDste + " , N_Posizione = " + dsrb + @" , 
                                                        Pettorale = " + b1.Rows[0]["Pettorale"].ToString().Trim() + @" where idIscrizioni = (select ID from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString().Trim() + " and Progressivo = " + b.Rows[0][0].ToString() + @" 
                                                        and Reiscrizione = " + b.Rows[0][1].ToString() + ") and Giorno = " + batterieNprSquadreDaMemorizzarezz.Rows[0]["Giorno"].ToString().Trim();
												gg = MainWindow._controller.EseguiQueryGenerica(sql);
												sql = @"update gestgaredb.iscrizioni_giorni Set N_Squadra = " + sqOrig + " , N_Posizione = " + srcb + @" , 
                                                        Pettorale = " + b.Rows[0]["Pettorale"].ToString().Trim() + @" where idIscrizioni = (select ID from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString().Trim() + " and Progressivo = " + b1.Rows[0][0].ToString() + @" 
                                                        and Reiscrizione = " + b1.Rows[0][1].ToString() + ") and Giorno = " + batterieNprSquadreDaMemorizzarezz.Rows[0]["Giorno"].ToString().Trim();
												gg = MainWindow._controller.EseguiQueryGenerica(sql);

												sql = "select * from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
													" and Gara = " + MainWindow.glo.gara.ToString() +
													"  and Squadra = " + (sqOrig) +
													" and Serie <> '" + sqBatOrig + "'";
												// The exchange is repeated for each other series of
												// the source team; how the counterpart rows are
												// found depends on offset and glo.scorrere.
												DataTable tabellaSerie = MainWindow._controller.EseguiQuery(sql);
												for (int i = 0; i < tabellaSerie.Rows.Count; i++) {
													// offset 0 and scorrere 0: each entrant's position
													// in that series comes from
													// iscrizioni_giorni.N_Posizione for the series'
													// Giorno, returned as column Pos. The rows at those
													// positions are exchanged and the result is written
													// back to iscrizioni_giorni.
													if (offset == 0) {
														if (MainWindow.glo.scorrere == 0) {
															sql = @"select Progressivo, Reiscrizione, Pettorale, 
													(select N_Posizione from gestgaredb.iscrizioni_giorni 
					        where idiscrizioni = (select id from gestgaredb.iscrizioni where anno = " + MainWindow.glo.anno.ToString() +
																" and gara = " + MainWindow.glo.gara.ToString() + " and Progressivo =" + Prog01 +
																" and reiscrizione = " + Reisc01 + " ) and Giorno = " +
																tabellaSerie.Rows[i]["Giorno"].ToString().Trim() + ")'Pos'" +
																" from gestgaredb.batterie_posizione where IDBatteria = " +
																tabellaSerie.Rows[i][0].ToString().Trim() + " and Posizione = " +
																@"(select N_Posizione from gestgaredb.iscrizioni_giorni 
					        where idiscrizioni = (select id from gestgaredb.iscrizioni where anno = " + MainWindow.glo.anno.ToString() +
																" and gara = " + MainWindow.glo.gara.ToString() + " and Progressivo =" + Prog01 +
																" and reiscrizione = " + Reisc01 + " ) and Giorno = " +
																tabellaSerie.Rows[i]["Giorno"].ToString().Trim() + ") ";
															DataTable pos = MainWindow._controller.EseguiQuery(sql);
															sql = "select * from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
															" and Gara = " + MainWindow.glo.gara.ToString() +
															"   and Squadra = " + (sqDste) +
															" and Serie = '" + tabellaSerie.Rows[i]["Serie"].ToString().Trim() + "'";
															DataTable tabbatt = new DataTable();
															try {
																tabbatt = MainWindow._controller.EseguiQuery(sql);
															}
															catch (Exception) {

															}
															sql = @"select Progressivo, Reiscrizione, Pettorale, 
													(select N_Posizione from gestgaredb.iscrizioni_giorni 
					        where idiscrizioni = (select id from gestgaredb.iscrizioni where anno = " + MainWindow.glo.anno.ToString() +
																	" and gara = " + MainWindow.glo.gara.ToString() + " and Progressivo =" + Prog02 +
																	" and reiscrizione = " + Reisc02 + ") " +
																	" and Giorno = " + tabbatt.Rows[0]["Giorno"].ToString().Trim() + ") 'Pos'" +
																	" from gestgaredb.batterie_posizione where IDBatteria = " +
																		tabbatt.Rows[0][0].ToString().Trim() + " and Posizione = " +
																	@"(select N_Posizione from gestgaredb.iscrizioni_giorni 
					        where idiscrizioni = (select id from gestgaredb.iscrizioni where anno = " + MainWindow.glo.anno.ToString() +
																	" and gara = " + MainWindow.glo.gara.ToString() + " and Progressivo =" + Prog02 +
																	" and reiscrizione = " + Reisc02 + " ) and Giorno = " +
																	tabbatt.Rows[0]["Giorno"].ToString().Trim() + ") ";
															DataTable vpos = MainWindow._controller.EseguiQuery(sql);
															if (vpos.Rows.Count > 0) {
																sql = "update gestgaredb.batterie_posizione set " +
																	" Progressivo = " + vpos.Rows[0][0].ToString().Trim() +
																	", Reiscrizione = '" + vpos.Rows[0][1].ToString().Trim() + "' " +
																	" where  IDBatteria = " + tabellaSerie.Rows[i][0].ToString().Trim() +
																	" and Posizione = " + pos.Rows[0]["Pos"].ToString().Trim();
																gg = MainWindow._controller.EseguiQueryGenerica(sql);

																sql = "update gestgaredb.batterie_posizione set " +
																	" Progressivo = " + pos.Rows[0][0].ToString().Trim() +
																	", Reiscrizione = '" + pos.Rows[0][1].ToString().Trim() + "' " +
																	" where IDBatteria = " + tabbatt.Rows[0][0].ToString().Trim() +
																	" and Posizione = " + vpos.Rows[0]["Pos"].ToString().Trim();
																gg = MainWindow._controller.EseguiQueryGenerica(sql);

																sql = @"update gestgaredb.iscrizioni_giorni Set N_Squadra = " + sqDste + " , N_Posizione = " + vpos.Rows[0]["Pos"].ToString().Trim() + @" , 
                                                                    Pettorale = " + vpos.Rows[0]["Pettorale"].ToString().Trim() + @" where idIscrizioni = (select ID from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString().Trim() + " and Progressivo = " + b.Rows[0][0].ToString() + @" 
                                                                    and Reiscrizione = " + b.Rows[0][1].ToString() + ") and Giorno = " + tabellaSerie.Rows[i]["Giorno"].ToString().Trim();
																gg = MainWindow._controller.EseguiQueryGenerica(sql);

																sql = @"update gestgaredb.iscrizioni_giorni Set N_Squadra = " + sqOrig + " , N_Posizione = " + pos.Rows[0]["Pos"].ToString().Trim() + @" , 
                                                                    Pettorale = " + pos.Rows[0]["Pettorale"].ToString().Trim() + @" where idIscrizioni = (select ID from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString().Trim() + " and Progressivo = " + b1.Rows[0][0].ToString() + @" 
                                                                    and Reiscrizione = " + b1.Rows[0][1].ToString() + ") and Giorno = " + tabellaSerie.Rows[i]["Giorno"].ToString().Trim();
																gg = MainWindow._controller.EseguiQueryGenerica(sql);

															}
														}
														else {
															// offset 0 and scorrere not 0: the rows at the same
															// positions srcb and dsrb as in the picked series
															// are exchanged.
															sql = @"select Progressivo, Reiscrizione, Pettorale 
								from gestgaredb.batterie_posizione where IDBatteria = " +
								tabellaSerie.Rows[i][0].ToString().Trim() + " and Posizione = " + srcb;
															DataTable pos = MainWindow._controller.EseguiQuery(sql);
															sql = "select * from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
														   " and Gara = " + MainWindow.glo.gara.ToString() +
														   "   and Squadra = " + (sqDste) +
														   " and Serie = '" + tabellaSerie.Rows[i]["Serie"].ToString().Trim() + "'";
															DataTable tabbatt = new DataTable();
															try {
																tabbatt = MainWindow._controller.EseguiQuery(sql);
															}
															catch (Exception) {

															}
															sql = @"select Progressivo, Reiscrizione, Pettorale 
								from gestgaredb.batterie_posizione where IDBatteria = " +
								tabbatt.Rows[0][0].ToString().Trim() + " and Posizione = " + dsrb;
															DataTable vpos = MainWindow._controller.EseguiQuery(sql);
															if (vpos.Rows.Count > 0) {
																sql = "update gestgaredb.batterie_posizione set " +
																	" Progressivo = " + vpos.Rows[0][0].ToString().Trim() +
																	", Reiscrizione = '" + vpos.Rows[0][1].ToString().Trim() + "' " +
																	" where  IDBatteria = " + tabellaSerie.Rows[i][0].ToString().Trim() +
																	" and Posizione = " + srcb;
																gg = MainWindow._controller.EseguiQueryGenerica(sql);

																sql = "update gestgaredb.batterie_posizione set " +
																	" Progressivo = " + pos.Rows[0][0].ToString().Trim() +
																	", Reiscrizione = '" + pos.Rows[0][1].ToString().Trim() + "' " +
																	" where IDBatteria = " + tabbatt.Rows[0][0].ToString().Trim() +
																	" and Posizione = " + dsrb;
																gg = MainWindow._controller.EseguiQueryGenerica(sql);
															}
														}
													}
													else {
														// offset not 0: rows are found by entrant identity
														// (Progressivo and Reiscrizione) in each series
														// battery and exchanged by row ID; both entrants
														// must have a row there.
														sql = "select * from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
															" and Gara = " + MainWindow.glo.gara.ToString() +
															"   and Squadra = " + (sqDste) +
															" and Serie = '" + tabellaSerie.Rows[i]["Serie"].ToString().Trim() + "'";
														DataTable tabbatt = new DataTable();
														try {
															tabbatt = MainWindow._controller.EseguiQuery(sql);
														}
														catch (Exception) {

														}
														string idPosOrig = "";
														string idPosDest = "";
														sql = @"select ID from gestgaredb.batterie_posizione 
 where IDBatteria = " + tabellaSerie.Rows[i][0].ToString().Trim() + " and Progressivo = " + Prog01 + " and Reiscrizione = '" + Reisc01 + "'";
														idPosOrig = MainWindow._controller.EseguiQuery(sql).Rows[0][0].ToString().Trim();
														sql = @"select ID from gestgaredb.batterie_posizione 
 where  IDBatteria = " + tabbatt.Rows[0][0].ToString().Trim() + " and Progressivo = " + Prog02 + " and Reiscrizione = '" + Reisc02 + "'";
														idPosDest = MainWindow._controller.EseguiQuery(sql).Rows[0][0].ToString().Trim();
														sql = "update gestgaredb.batterie_posizione set " +
															" Progressivo = " + Prog02 +
															", Reiscrizione = '" + Reisc02 + "' " +
															" where  ID = " + idPosOrig;
														gg = MainWindow._controller.EseguiQueryGenerica(sql);

														sql = "update gestgaredb.batterie_posizione set " +
															" Progressivo = " + Prog01 +
															", Reiscrizione = '" + Reisc01 + "' " +
															" where  ID = " + idPosDest;
														gg = MainWindow._controller.EseguiQueryGenerica(sql);
													}
												}
											}
											else {
												// Destination position empty: the source entrant's
												// row moves to the destination battery at position
												// dsrb with bib (team-1)*6 + position, so team 4 and
												// position 3 give 21. Its iscrizioni_giorni rows are
												// updated for every day, because no Giorno filter is
												// applied.
												if (Convert.ToInt32(dsrb) < 7 && Convert.ToInt32(dsrb) > 0) {

													sql = "select Squadra from gestgaredb.batterie where ID =  " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim();
													DataTable b1z = MainWindow._controller.EseguiQuery(sql);
													var pett  = (Convert.ToInt32(b1z.Rows[0][0].ToString().Trim())-1) * 6 + Convert.ToInt32(dsrb);
													sql = "update gestgaredb.batterie_posizione set IdBatteria = " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim() + ",\r\n                                                           Posizione = " + dsrb + ", Pettorale = " + pett.ToString().Trim() + " where IDBatteria = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim() + " and Posizione = " + srcb;
													gg = MainWindow._controller.EseguiQueryGenerica(sql);

													sql = @"update gestgaredb.iscrizioni_giorni Set N_Squadra = " + sqDste + @" , N_Posizione = " + dsrb + @" , 
                                                        Pettorale = " + pett.ToString().Trim() + @" where idIscrizioni = (select ID from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString().Trim() + " and Progressivo = " + b.Rows[0][0].ToString() + @" 
                                                        and Reiscrizione = " + b.Rows[0][1].ToString() + ")";
													gg = MainWindow._controller.EseguiQueryGenerica(sql);

													sql = "select ID, Serie from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
														" and Gara = " + MainWindow.glo.gara.ToString() +
														"  and Squadra = '" + sqOrig + "' and Serie <> '" + sqBatOrig + "' order by Serie";
													DataTable batterieNprSquadreDaMemorizzarezzz = MainWindow._controller.EseguiQuery(sql);
													// Goes through the other series of the source team
													// in series order. With offset not 0, srcb and dsrb
													// are rotated by offset within 1..6 on each pass, so
													// the shift builds up: with offset 2, position 5
													// becomes 1 and then 3.
													for (int i = 0; i < batterieNprSquadreDaMemorizzarezzz.Rows.Count; i++) {
														if (offset != 0) {
															int numeroOffset = offset;
															int intSqBattDst = Convert.ToInt32(dsrb) + numeroOffset;
															int intSqBattOrz = Convert.ToInt32(srcb) + numeroOffset;
															intSqBattDst = ((intSqBattDst - 1) % 6 + 6) % 6 + 1;
															intSqBattOrz = ((intSqBattOrz - 1) % 6 + 6) % 6 + 1;
															dsrb = intSqBattDst.ToString();
															srcb = intSqBattOrz.ToString();
														}
														sql = "select ID,Serie from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
															" and Gara = " + MainWindow.glo.gara.ToString() +
															"  and  Squadra = '" + sqDste + "' and Serie = '" + batterieNprSquadreDaMemorizzarezzz.Rows[i]["Serie"].ToString().Trim() + "'";
														DataTable corrispdestinaz = MainWindow._controller.EseguiQuery(sql);
														// If the destination team's battery in that series
														// already has a row at dsrb, its row at srcb is
														// moved to the source team's series battery at dsrb
														// with bib pett. Otherwise the source entrant at
														// srcb is copied into the destination battery at
														// dsrb with empty counters and then deleted from the
														// source battery.
														sql = "select * from gestgaredb.batterie_posizione where  IDBatteria = " + corrispdestinaz.Rows[0][0].ToString().Trim() + " and Posizione = " + dsrb;
														DataTable batterieNprSquadreDaMemorizzarezzzz = MainWindow._controller.EseguiQuery(sql);
														if (batterieNprSquadreDaMemorizzarezzzz.Rows.Count > 0) {
															sql = "update gestgaredb.batterie_posizione set IdBatteria = " + batterieNprSquadreDaMemorizzarezzz.Rows[i][0].ToString().Trim() +
															",\r\n                                                           Posizione = " + dsrb + ", Pettorale = " + pett.ToString().Trim() + " where IDBatteria = " + corrispdestinaz.Rows[0][0].ToString().Trim() +
															" and Posizione = " + srcb;
															gg = MainWindow._controller.EseguiQueryGenerica(sql);
														}
														else {
															sql = "select Progressivo, Reiscrizione from gestgaredb.batterie_posizione where  IDBatteria = " + batterieNprSquadreDaMemorizzarezzz.Rows[i][0].ToString().Trim() + " and Posizione = " + srcb;
															DataTable batterieNprSquadreDaMemorizzarezzzzz = MainWindow._controller.EseguiQuery(sql);
															sql = @"Insert into gestgaredb.batterie_posizione (IdBatteria, Posizione, Progressivo, Reiscrizione, Pettorale, Piattelli1, Piattelli2, Buoni, Zeri, Stato,Macchina)values (" +
																	corrispdestinaz.Rows[0][0].ToString().Trim() + ", " +
																	dsrb.ToString() + ",  " +
																	batterieNprSquadreDaMemorizzarezzzzz.Rows[0]["Progressivo"].ToString().Trim() + " , " +
																	batterieNprSquadreDaMemorizzarezzzzz.Rows[0]["Reiscrizione"].ToString().Trim() + ",  " +
												pett.ToString() + " , '', '', 0,0,0,NULL)";
																gg = MainWindow._controller.EseguiQueryGenerica(sql);
															sql = "delete from gestgaredb.batterie_posizione where  IDBatteria = " + batterieNprSquadreDaMemorizzarezzz.Rows[i][0].ToString().Trim() + " and Posizione = " + srcb;
															gg = MainWindow._controller.EseguiQueryGenerica(sql);
														}
													}
													// With offset not 0 and scorrere 0, a team whose
													// series 1 battery has fewer than six entrants is
													// renumbered: positions become 1..n in current order
													// and bibs team*6-6+position, so team 4 with five
													// entrants gets bibs 19 to 23. Each other series
													// then places every entrant at its series 1 position
													// plus offset*(i+1), wrapped into 1..6, with the
													// same bib; offset 2, i 0 and position 5 give 1.
													if (offset != 0 && MainWindow.glo.scorrere == 0) {
														sql = "select ID, Serie from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
															" and Gara = " + MainWindow.glo.gara.ToString() +
															"  and Squadra = '" + sqOrig + "' and Serie = '1' order by Serie";
														batterieNprSquadreDaMemorizzarezzz = MainWindow._controller.EseguiQuery(sql);
														string idgaraagginta = batterieNprSquadreDaMemorizzarezzz.Rows[0][0].ToString().Trim();
														sql = "select * from batterie_posizione where IdBatteria = " + batterieNprSquadreDaMemorizzarezzz.Rows[0][0].ToString().Trim() + " order by Posizione";
														batterieNprSquadreDaMemorizzarezzz = MainWindow._controller.EseguiQuery(sql);
														if (batterieNprSquadreDaMemorizzarezzz.Rows.Count < 6) {
															for (int i = 0; i < batterieNprSquadreDaMemorizzarezzz.Rows.Count; i++) {
																sql = "update gestgaredb.batterie_posizione set Posizione = " + (i + 1).ToString() + ", Pettorale = " +
																((Convert.ToInt32(sqOrig) * 6 - 6 + (i + 1))).ToString() +
																" where id = " +batterieNprSquadreDaMemorizzarezzz.Rows[i]["ID"].ToString().Trim();
																gg = MainWindow._controller.EseguiQueryGenerica(sql);
															}
															sql = "select ID, Serie from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
															" and Gara = " + MainWindow.glo.gara.ToString() +
															"  and Squadra = '" + sqOrig + "' and Serie <> '1' order by Serie";
															DataTable batterieNprSquadreDaMemorizzarezzz1 = MainWindow._controller.EseguiQuery(sql);
															for (int i = 0; i < batterieNprSquadreDaMemorizzarezzz1.Rows.Count; i++) {
																sql = "select * from batterie_posizione where IdBatteria = " + idgaraagginta + " order by Posizione";
																batterieNprSquadreDaMemorizzarezzz = MainWindow._controller.EseguiQuery(sql);
																for (int k = 0; k < batterieNprSquadreDaMemorizzarezzz.Rows.Count; k++) {
																	sql = "select * from batterie_posizione where " +
																		"IdBatteria = " + batterieNprSquadreDaMemorizzarezzz1.Rows[i]["ID"].ToString().Trim() +
																		" and Progressivo = " + batterieNprSquadreDaMemorizzarezzz.Rows[k]["Progressivo"].ToString().Trim() +
																		" and Reiscrizione = '" + batterieNprSquadreDaMemorizzarezzz.Rows[k]["Reiscrizione"].ToString().Trim() + "'";
																	DataTable batterieNprSquadreDaMemorizzarezzz2 = MainWindow._controller.EseguiQuery(sql);
																	int inote = offset * (i + 1);
																	int inew = Convert.ToInt32(batterieNprSquadreDaMemorizzarezzz.Rows[k]["Posizione"].ToString().Trim()) + (inote);
																	int iold = Convert.ToInt32(batterieNprSquadreDaMemorizzarezzz.Rows[k]["Posizione"].ToString().Trim());
																	inew = ((inew - 1) % 6 + 6) % 6 + 1;
																	sql = "update gestgaredb.batterie_posizione set Posizione = " + inew.ToString() +
																		", Pettorale = " + batterieNprSquadreDaMemorizzarezzz.Rows[k]["Pettorale"].ToString() +
																" where ID = " +
																batterieNprSquadreDaMemorizzarezzz2.Rows[0]["ID"].ToString().Trim() + "  ";
																	gg = MainWindow._controller.EseguiQueryGenerica(sql);
																}
															}
														}
														// Same renumbering for the destination team.
														sql = "select ID, Serie from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
														" and Gara = " + MainWindow.glo.gara.ToString() +
															"  and Squadra = '" + sqDste + "' and Serie = '1' order by Serie";
														batterieNprSquadreDaMemorizzarezzz = MainWindow._controller.EseguiQuery(sql);
														 idgaraagginta = batterieNprSquadreDaMemorizzarezzz.Rows[0][0].ToString().Trim();
														sql = "select * from batterie_posizione where IdBatteria = " + batterieNprSquadreDaMemorizzarezzz.Rows[0][0].ToString().Trim() + " order by Posizione";
														batterieNprSquadreDaMemorizzarezzz = MainWindow._controller.EseguiQuery(sql);
														if (batterieNprSquadreDaMemorizzarezzz.Rows.Count < 6) {
															for (int i = 0; i < batterieNprSquadreDaMemorizzarezzz.Rows.Count; i++) {
																sql = "update gestgaredb.batterie_posizione set Posizione = " + (i + 1).ToString() + ", Pettorale = " +
																((Convert.ToInt32(sqDste) * 6 - 6 + (i + 1))).ToString() +
																" where id = " +batterieNprSquadreDaMemorizzarezzz.Rows[i]["ID"].ToString().Trim();
																gg = MainWindow._controller.EseguiQueryGenerica(sql);
															}
															sql = "select ID, Serie from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
															" and Gara = " + MainWindow.glo.gara.ToString() +
															"  and Squadra = '" + sqDste + "' and Serie <> '1' order by Serie";
															DataTable batterieNprSquadreDaMemorizzarezzz1 = MainWindow._controller.EseguiQuery(sql);
															for (int i = 0; i < batterieNprSquadreDaMemorizzarezzz1.Rows.Count; i++) {
																sql = "select * from batterie_posizione where IdBatteria = " + idgaraagginta + " order by Posizione";
																batterieNprSquadreDaMemorizzarezzz = MainWindow._controller.EseguiQuery(sql);
																for (int k = 0; k < batterieNprSquadreDaMemorizzarezzz.Rows.Count; k++) {
																	sql = "select * from batterie_posizione where " +
																		"IdBatteria = " + batterieNprSquadreDaMemorizzarezzz1.Rows[i]["ID"].ToString().Trim() +
																		" and Progressivo = " + batterieNprSquadreDaMemorizzarezzz.Rows[k]["Progressivo"].ToString().Trim() +
																		" and Reiscrizione = '" + batterieNprSquadreDaMemorizzarezzz.Rows[k]["Reiscrizione"].ToString().Trim() + "'";
																	DataTable batterieNprSquadreDaMemorizzarezzz2 = MainWindow._controller.EseguiQuery(sql);
																	int inote = offset * (i + 1);
																	int inew = Convert.ToInt32(batterieNprSquadreDaMemorizzarezzz.Rows[k]["Posizione"].ToString().Trim()) + (inote);
																	int iold = Convert.ToInt32(batterieNprSquadreDaMemorizzarezzz.Rows[k]["Posizione"].ToString().Trim());
																	inew = ((inew - 1) % 6 + 6) % 6 + 1;
																	sql = "update gestgaredb.batterie_posizione set Posizione = " + inew.ToString() +
																		", Pettorale = " + batterieNprSquadreDaMemorizzarezzz.Rows[k]["Pettorale"].ToString() +
																" where ID = " +
																batterieNprSquadreDaMemorizzarezzz2.Rows[0]["ID"].ToString().Trim() + "  ";
																	gg = MainWindow._controller.EseguiQueryGenerica(sql);
																}
															}
														}
													}
												}
											}
										}
										else {
											return;
										}

								}
								else {
									return;
								}
							}
							else {
								return;
							}
							// Completed exchange: the pending pick and stored cells are cleared,
							// the grid is rebuilt and the colour timer restarts.
							tStatus.Text = "";
							cellaDestinazioneCol = -1;
							cellaOrigineCol = -1;
							cellaDestinazioneRow = -1;
							cellaOrigineRow = -1;
							CreaGriglia();
							colorsApplied = false;
							timer.Start();
						}
						else {
							// Team exchange: the second pick must also be a team cell, and the six
							// rows below it are painted blue.
							if (!GetCellValue(cell).StartsWith("Sq.")) {
								System.Windows.MessageBox.Show("Seleziona una squadra per il cambio");
								return;
							}
							for (int i = rowIndex + 1; i < rowIndex + 1 + 6; i++) {
								ChangeCellColor(grid, i, columnIndex, System.Windows.Media.Brushes.Blue);
							}
							cellaDestinazioneRow = rowIndex;
							cellaDestinazioneCol = columnIndex;
							DataRowView row1;
							// For a team pick the info row is the next row: the series follows
							// 'S.' in column+1, the battery follows 'B.' in column-1, and the time
							// text is in the column. The team number follows 'Sq.' in the picked
							// cell.
							row1 = (DataRowView)odt.Items[cellaOrigineRow+1];
							var sqBatOrig = row1.Row.ItemArray[cellaOrigineCol + 1].ToString().Trim();
							sqBatOrig = (sqBatOrig.Split('.'))[1];

							row1 = (DataRowView)odt.Items[cellaDestinazioneRow+1];
							var sqBatDste = row1.Row.ItemArray[cellaDestinazioneCol + 1].ToString().Trim();
							sqBatDste = (sqBatDste.Split('.'))[1];

							row1 = (DataRowView)odt.Items[cellaOrigineRow];
							var bbatOrig = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();
							bbatOrig = (bbatOrig.Split('.'))[1].Trim();

							row1 = (DataRowView)odt.Items[cellaDestinazioneRow] ;
							var bbatDste = row1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim();
							 bbatDste = (bbatDste.Split('.'))[1].Trim();

							row1 = (DataRowView)odt.Items[cellaOrigineRow+1];
							var sqOrig = row1.Row.ItemArray[cellaOrigineCol - 1].ToString().Trim();
							var serOrig = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();
							row1 = (DataRowView)odt.Items[cellaDestinazioneRow+1];
							var sqDste = row1.Row.ItemArray[cellaDestinazioneCol - 1].ToString().Trim();
							var serDste = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();

							sqOrig = sqOrig.Split('.')[1];
							sqDste = sqDste.Split('.')[1].Trim();

							row1 = (DataRowView)odt.Items[0];
							var campofisico0 = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();
							campofisico0 = (campofisico0.Split(' '))[1];
							int numCampoOrig;
							bool success = int.TryParse(campofisico0, out numCampoOrig);
							if (!success) {
								campofisico0 = campofisico0[0].ToString();
							}
							row1 = (DataRowView)odt.Items[0];
							var campofisico1 = row1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim();
							campofisico1 = (campofisico1.Split(' '))[1];
							int numCampoDest;
							success = int.TryParse(campofisico1, out numCampoDest);
							if (!success) {
								campofisico1 = campofisico1[0].ToString();
							}
							// Teams are exchanged only within the same series.
							if (sqBatDste != sqBatOrig) {
								MessageBox.Show("Prego, selezionare la stessa serie");
								return;
							}
							
							var giorno = cGiorno.Text;
							// Both batteries are looked up with the day filter unless cGiorno
							// shows 'Tutti i giorni'. Without a source battery nothing is updated
							// and the pick stays pending.
							string sql = "select * from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
										 " and Gara = " + MainWindow.glo.gara.ToString() +
										 " and CampoFisico = '" + campofisico0 + "' "
										 + (giorno != "Tutti i giorni"
										 ? " and date_format(Data, '%d-%m-%Y') = '" + giorno + "'" : "")
								+ " and Batteria = '" + sqOrig + "' " +
								" and Squadra = '" + bbatOrig + "' " +
								" and Serie = '" + sqBatOrig + "'";
							DataTable batterieNprSquadreDaMemorizzare = MainWindow._controller.EseguiQuery(sql);
							bool gg = false;
							if (batterieNprSquadreDaMemorizzare.Rows.Count > 0) {
								sql = "select * from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
								" and Gara = " + MainWindow.glo.gara.ToString() +
								" and CampoFisico = '" + campofisico1 + "' "
								+ (giorno != "Tutti i giorni"
								? " and date_format(Data, '%d-%m-%Y') = '" + giorno + "'" : "")
								+ " and Batteria = '" + sqDste + "' " +
								" and Squadra = '" + bbatDste + "'" +
								" and Serie = '" + sqBatDste + "'";
								DataTable batterieNprSquadreDaMemorizzarezz = MainWindow._controller.EseguiQuery(sql);
								if (batterieNprSquadreDaMemorizzarezz.Rows.Count > 0) {

									// Both found: the two batterie rows exchange Campo, Batteria,
									// Orario and CampoFisico, so each team takes the other's field
									// and time slot and keeps its own Squadra and positions. Both
									// updates use values read before either runs.
									sql = "update gestgaredb.batterie set " +
													" Campo = " + batterieNprSquadreDaMemorizzarezz.Rows[0]["Campo"].ToString().Trim() + " , " +
													" Batteria = " + batterieNprSquadreDaMemorizzarezz.Rows[0]["Batteria"].ToString().Trim() + " , " +
													" Orario = '" + batterieNprSquadreDaMemorizzarezz.Rows[0]["Orario"].ToString().Trim() + "'," +
													" CampoFisico ='" + batterieNprSquadreDaMemorizzarezz.Rows[0]["CampoFisico"].ToString().Trim() + "' " +
													" where ID = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim();
									gg = MainWindow._controller.EseguiQueryGenerica(sql);

									sql = "update gestgaredb.batterie set " +
													" Campo = " + batterieNprSquadreDaMemorizzare.Rows[0]["Campo"].ToString().Trim() + " , " +
													" Batteria = " + batterieNprSquadreDaMemorizzare.Rows[0]["Batteria"].ToString().Trim() + " , " +
													" Orario = '" + batterieNprSquadreDaMemorizzare.Rows[0]["Orario"].ToString().Trim() + "', " +
													" CampoFisico ='" + batterieNprSquadreDaMemorizzare.Rows[0]["CampoFisico"].ToString().Trim() + "' " +
													" where ID = " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim();
									gg = MainWindow._controller.EseguiQueryGenerica(sql);
								}
								else {
									// No destination battery: the source moves into the
									// destination slot, taking Campo from any battery on that
									// CampoFisico and the time after 'Orario ' in serDste.
									DataTable corrispdestinaz1 = MainWindow._controller.EseguiQuery("select Campo from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
								" and Gara = " + MainWindow.glo.gara.ToString() +
								" and CampoFisico = '" + campofisico1 + "' limit 0,1");
									sql = "update gestgaredb.batterie set " +
										" Campo = " + corrispdestinaz1.Rows[0]["Campo"].ToString().Trim() +
										" , Batteria = " + sqDste +
										" , Orario = '" + serDste.Split(' ')[1] +
										"', CampoFisico ='" + campofisico1 + "' " +
										" where ID = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim();
									gg = MainWindow._controller.EseguiQueryGenerica(sql);
								}
								// The same exchange or move is applied to each other series of the
								// source team on the chosen day, paired with the destination
								// team's battery in that series.
								sql = "select * from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
										" and Gara = " + MainWindow.glo.gara.ToString() +
										" " + (giorno != "Tutti i giorni"
										? " and date_format(Data, '%d-%m-%Y') = '" + giorno + "'" : "") + "  and Squadra = '" + bbatOrig + "' " +
										" and Serie <> '" + sqBatOrig + "'";
								DataTable tabellaSerie = MainWindow._controller.EseguiQuery(sql);
								for (int i = 0; i < tabellaSerie.Rows.Count; i++) {
									sql = "select * from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
										" and Gara = " + MainWindow.glo.gara.ToString() +
										" " + (giorno != "Tutti i giorni"
										? " and date_format(Data, '%d-%m-%Y') = '" + giorno + "'" : "") + " and  Squadra = '" + bbatDste.ToString() + "' " +
										" and Serie = '" + tabellaSerie.Rows[i]["Serie"].ToString().Trim() + "'";
									DataTable corrispdestinaz = MainWindow._controller.EseguiQuery(sql);
									if (corrispdestinaz.Rows.Count > 0) {
										sql = "update gestgaredb.batterie set " +
											" Campo = " + corrispdestinaz.Rows[0]["Campo"].ToString().Trim() +
											" , Batteria = " + corrispdestinaz.Rows[0]["Batteria"].ToString().Trim() +
											" , Orario = '" + corrispdestinaz.Rows[0]["Orario"].ToString().Trim() +
											"', CampoFisico ='" + corrispdestinaz.Rows[0]["CampoFisico"].ToString().Trim() + "' " +
											" where ID = " + tabellaSerie.Rows[i][0].ToString().Trim();
										gg = MainWindow._controller.EseguiQueryGenerica(sql);

										sql = "update gestgaredb.batterie set " +
												" Campo = " + tabellaSerie.Rows[i]["Campo"].ToString().Trim() +
												" , Batteria = " + tabellaSerie.Rows[i]["Batteria"].ToString().Trim() +
												" , Orario = '" + tabellaSerie.Rows[i]["Orario"].ToString().Trim() +
												"', CampoFisico ='" + tabellaSerie.Rows[i]["CampoFisico"].ToString().Trim() + "' " +
												" where ID = " + corrispdestinaz.Rows[0][0].ToString().Trim();
										gg = MainWindow._controller.EseguiQueryGenerica(sql);
									}
									else {
										// No counterpart: the series keeps its own CampoFisico but
										// takes a Campo from any battery on it, the destination
										// battery number and the time from serDste.
										DataTable corrispdestinaz1 = MainWindow._controller.EseguiQuery("select Campo from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
										" and Gara = " + MainWindow.glo.gara.ToString() +
										" and CampoFisico = '" + tabellaSerie.Rows[i]["CampoFisico"].ToString().Trim() + "' limit 0,1");
										sql = "update gestgaredb.batterie set " +
											" Campo = " + corrispdestinaz1.Rows[0]["Campo"].ToString().Trim() +
											" , Batteria = " + sqDste +
											" , Orario = '" + serDste.Split(' ')[1];
										sql = sql + "', CampoFisico ='" + tabellaSerie.Rows[i]["CampoFisico"].ToString().Trim() + "' " +
											" where ID = " + tabellaSerie.Rows[i][0].ToString().Trim();
										gg = MainWindow._controller.EseguiQueryGenerica(sql);
									}
								}
								tStatus.Text = "";
								cellaDestinazioneCol = -1;
								cellaOrigineCol = -1;
								cellaDestinazioneRow = -1;
								cellaOrigineRow = -1;
								CreaGriglia();
								colorsApplied = false;
								timer.Start();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Paints one cell of a grid. The colour is set on the visual cell only and is not stored
		/// in griglia; nothing happens when the row or cell container is not generated.
		/// </summary>
		private void ChangeCellColor(DataGrid grid, int rowIndex, int columnIndex, System.Windows.Media.Brush color) {
			// Ottieni la riga specifica
			DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
			if (row != null) {
				// Ottieni la cella specifica
				DataGridCell cell = GetCell(grid, row, columnIndex);
				if (cell != null) {
					cell.Background = color;
				}
			}
		}
		/// <summary>
		/// Finds the row's cell presenter and returns the container at columnIndex, or null when
		/// either is missing.
		/// </summary>
		private DataGridCell GetCell(DataGrid grid, DataGridRow row, int columnIndex) {
			// Ottieni il DataGridCellsPresenter
			DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(row);
			if (presenter != null) {
				// Ottieni la cella specifica
				return presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
			}
			else return null;
		}
		/// <summary>
		/// Depth-first search for the first visual descendant of type T, in the same order as
		/// GetVisualChild.
		/// </summary>
		private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject {
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
				var child = VisualTreeHelper.GetChild(parent, i);
				if (child != null && child is T) {
					return (T)child;
				}
				else {
					var descendant = FindVisualChild<T>(child);
					if (descendant != null) {
						return descendant;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Returns a cell's text: a TextBlock's text, a ComboBox's text, otherwise the content's
		/// ToString, or an empty string when the content is null. The 'Sq.' tests in the
		/// double-click handler rely on it.
		/// </summary>
		private string GetCellValue(DataGridCell cell) {
			var content = cell.Content;

			if (content is System.Windows.Controls.TextBlock textBlock) {
				// Restituisci il testo del TextBlock
				return textBlock.Text;
			}
			else if (content is System.Windows.Controls.ComboBox comboBox) {
				// Restituisci il valore selezionato della ComboBox
				return comboBox.Text;
			}
			else {
				// Restituisci il valore come stringa per altri tipi
				return content?.ToString() ?? string.Empty;
			}
		}

		/// <summary>
		/// Keeps the column proportions after a resize.
		/// </summary>
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
			AdattaColonne(odt);
			AdattaColonne(odt_campi);
		}

		private void odt_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			
		}

		/// <summary>
		/// Right-clicking a cell selects it and makes it odt.CurrentCell, which MenuItem_Click
		/// reads.
		/// </summary>
		private void odt_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
			DependencyObject obj = (DependencyObject)e.OriginalSource;
			while (obj != null && !(obj is DataGridCell)) {
				obj = VisualTreeHelper.GetParent(obj);
			}
			if (obj is DataGridCell cell) {
				cell.IsSelected = true;
				odt.CurrentCell = new DataGridCellInfo(cell);
			}
		}

		/// <summary>
		/// Menu form of the team exchange. After confirmation, the current cell must be a middle
		/// column whose text starts with 'Sq.', and a team must already be picked by double-click
		/// (tStatus set and isSq true). The same batterie columns are exchanged as in the
		/// double-click path, but only for the picked series, and the field name from row 0 is used
		/// as is.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e) {
			MessageBoxResult result = MessageBox.Show("Vuoi procedere con il cambio?", "Conferma", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (result == System.Windows.MessageBoxResult.No) return;

			var dataGrid = odt;

			if (dataGrid.CurrentCell.Item != null && dataGrid.CurrentCell.Column != null) {
				var rig = dataGrid.Items.IndexOf(dataGrid.CurrentCell.Item);
				var col = dataGrid.Columns.IndexOf(dataGrid.CurrentCell.Column);
				// A (col-1)%3 of 0 means a middle N_ column, such as 1, 4 or 7.
				if ((col - 1) % 3 != 0) return;
				string u;
				// Paints the six rows below the team row, stopping at the item count.
				for (int i = rig + 1; i <= rig + 6 && i < dataGrid.Items.Count; i++) {
					ChangeCellColor(dataGrid, i, col, System.Windows.Media.Brushes.Blue);
				}
				cellaDestinazioneRow = rig;
				cellaDestinazioneCol = col;
				DataRowView dr1 = (DataRowView)odt.Items[cellaDestinazioneRow];
				u = dr1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim();
				// Cells shorter than three characters end the method without a message.
				if (u.Length <3) return;
				if (u.Substring(0, 3) != "Sq." || tStatus.Text == "" || !isSq) {
					System.Windows.MessageBox.Show("Seleziona una squadra per il cambio");
					return;
				}
				DataRowView row1 = (DataRowView)odt.Items[cellaOrigineRow + 1];
				var sqBatOrig = row1.Row.ItemArray[cellaOrigineCol + 1].ToString().Trim();
				sqBatOrig = (sqBatOrig.Split('.'))[1];

				row1 = (DataRowView)odt.Items[cellaDestinazioneRow + 1];
				var sqBatDste = row1.Row.ItemArray[cellaDestinazioneCol + 1].ToString().Trim();
				sqBatDste = (sqBatDste.Split('.'))[1];

				row1 = (DataRowView)odt.Items[cellaOrigineRow];
				var bbatOrig = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();
				bbatOrig = (bbatOrig.Split('.'))[1];

				row1 = (DataRowView)odt.Items[cellaDestinazioneRow];
				var bbatDste = row1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim();
				if (bbatDste.Substring(0, 3) != "Sq.") {
					System.Windows.MessageBox.Show("Seleziona una squadra per il cambio");
					return;
				}
				bbatDste = (bbatDste.Split('.'))[1];

				row1 = (DataRowView)odt.Items[cellaOrigineRow + 1];
				var sqOrig = row1.Row.ItemArray[cellaOrigineCol - 1].ToString().Trim();
				var serOrig = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();

				row1 = (DataRowView)odt.Items[cellaDestinazioneRow + 1];
				var serDste = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();
				var sqDste = row1.Row.ItemArray[cellaDestinazioneCol - 1].ToString().Trim();
				sqOrig = sqOrig.Split('.')[1];
				sqDste = sqDste.Split('.')[1];

				row1 = (DataRowView)odt.Items[0];
				var campofisico0 = row1.Row.ItemArray[cellaOrigineCol].ToString().Trim();
				campofisico0 = (campofisico0.Split(' '))[1];
				row1 = (DataRowView)odt.Items[0];
				var campofisico1 = row1.Row.ItemArray[cellaDestinazioneCol].ToString().Trim();
				campofisico1 = (campofisico1.Split(' '))[1];
				var giorno = cGiorno.Text;

				// Source battery, using the day filter unless 'Tutti i giorni' is shown. Without a
				// match nothing is updated, but the pick is still cleared and the grid rebuilt.
				string sql = "select * from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
			 " and Gara = " + MainWindow.glo.gara.ToString() +
			 													" and CampoFisico = '" + campofisico0 + "' "
								 + (giorno != "Tutti i giorni"
								 ? " and date_format(Data, '%d-%m-%Y') = '" + giorno + "'" : "")
+ " and Batteria = '" + sqOrig + "' " +
" and Squadra = '" + bbatOrig + "' " +
" and Serie = '" + sqBatOrig + "'";
				DataTable batterieNprSquadreDaMemorizzare = MainWindow._controller.EseguiQuery(sql);
				var gg = false;
				if (batterieNprSquadreDaMemorizzare.Rows.Count > 0) {
					sql = "select * from gestgaredb.batterie where  Anno =" + MainWindow.glo.anno.ToString() +
					" and Gara = " + MainWindow.glo.gara.ToString() +
					" and CampoFisico = '" + campofisico1 + "' "
					+ (giorno != "Tutti i giorni"
					? " and date_format(Data, '%d-%m-%Y') = '" + giorno + "'" : "")
+ " and Batteria = '" + sqDste + "' " +
" and Squadra = '" + bbatDste + "'" +
" and Serie = '" + sqBatDste + "'";
					DataTable batterieNprSquadreDaMemorizzarezz = MainWindow._controller.EseguiQuery(sql);
					// Both found: Campo, Batteria, Orario and CampoFisico are exchanged between
					// the two rows. Otherwise the source moves into the destination slot, as in
					// the double-click path.
					if (batterieNprSquadreDaMemorizzarezz.Rows.Count > 0)
					{
						sql = "update gestgaredb.batterie set " +
										" Campo = " + batterieNprSquadreDaMemorizzarezz.Rows[0]["Campo"].ToString().Trim() + " , " +
										" Batteria = " + batterieNprSquadreDaMemorizzarezz.Rows[0]["Batteria"].ToString().Trim() + " , " +
										" Orario = '" + batterieNprSquadreDaMemorizzarezz.Rows[0]["Orario"].ToString().Trim() + "'," +
										" CampoFisico ='" + batterieNprSquadreDaMemorizzarezz.Rows[0]["CampoFisico"].ToString().Trim() + "' " +
										" where ID = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim();
						gg = MainWindow._controller.EseguiQueryGenerica(sql);

						sql = "update gestgaredb.batterie set " +
										" Campo = " + batterieNprSquadreDaMemorizzare.Rows[0]["Campo"].ToString().Trim() + " , " +
										" Batteria = " + batterieNprSquadreDaMemorizzare.Rows[0]["Batteria"].ToString().Trim() + " , " +
										" Orario = '" + batterieNprSquadreDaMemorizzare.Rows[0]["Orario"].ToString().Trim() + "', " +
										" CampoFisico ='" + batterieNprSquadreDaMemorizzare.Rows[0]["CampoFisico"].ToString().Trim() + "' " +
										" where ID = " + batterieNprSquadreDaMemorizzarezz.Rows[0][0].ToString().Trim();
						gg = MainWindow._controller.EseguiQueryGenerica(sql);
					}
					else
					{
						DataTable corrispdestinaz1 = MainWindow._controller.EseguiQuery("select Campo from gestgaredb.batterie where Anno =" + MainWindow.glo.anno.ToString() +
					" and Gara = " + MainWindow.glo.gara.ToString() +
					" and CampoFisico = '" + campofisico1 + "' limit 0,1");
						sql = "update gestgaredb.batterie set " +
							" Campo = " + corrispdestinaz1.Rows[0]["Campo"].ToString().Trim() +
							" , Batteria = " + sqDste +
							" , Orario = '" + serDste.Split(' ')[1] +
							"', CampoFisico ='" + campofisico1 + "' " +
							" where ID = " + batterieNprSquadreDaMemorizzare.Rows[0][0].ToString().Trim();
						gg = MainWindow._controller.EseguiQueryGenerica(sql);
					}
				}
				tStatus.Text = "";
				cellaDestinazioneCol = -1;
				cellaOrigineCol = -1;
				cellaDestinazioneRow = -1;
				cellaOrigineRow = -1;
				CreaGriglia();
				colorsApplied = false;
				timer.Start();
			}
		}

		/// <summary>
		/// Rebuilds with the Consuntivata = 0 filter when the box is checked.
		/// </summary>
		private void chNonConsuntivate_Checked(object sender, RoutedEventArgs e) {
			CreaGriglia((bool)(chNonConsuntivate.IsChecked));
		}

		/// <summary>
		/// Drag payload created in ODT_PreviewMouseMove and read in ODT_Drop: the dragged cell's
		/// text and its column header.
		/// </summary>
		public class CellInfo {
			public string CellValue { get; set; }
			public string ColumnName { get; set; }

			public CellInfo(string cellValue, string columnName) {
				CellValue = cellValue;
				ColumnName = columnName;
			}
		}
	}
}
