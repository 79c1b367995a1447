/*
 * Shows a grid of squads laid out by field for one day of the current competition, and lets the
 * user place shooters into squad positions by double-clicking. Loading fills the day list.
 * Changing the day rebuilds the grid from the group tables and the already placed entries, and
 * refills the list of shooters not yet placed. A double-click either writes the list's shooter
 * into an empty position, or picks a placed shooter into tiratoreselezionato; a second
 * double-click then moves that shooter, or the cancel button frees them. Every database write is
 * followed by rebuilding the grid and the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using GestGareC_Controller;
using GestGareC_Model;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Search;
using MimeKit;


namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per SituazioneImpegniTiratore.xaml
    /// </summary>
    public partial class SituazioneImpegniTiratore : Window
    {
        /// <summary>
        /// Polls every 100 ms after each rebuild until odt has items, then stops itself and sets
        /// colorsApplied.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Used together with ReleaseCapture by ResizeWindow to start a window resize from a mouse
        /// press.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr ReleaseCapture();

        /// <summary>
        /// Width in pixels of the band along the right and bottom edges where a left press starts a
        /// resize.
        /// </summary>
        private const int RESIZE_HANDLE_SIZE = 10;
        /// <summary>
        /// Only stored by SetController; every query in this window goes through
        /// MainWindow._controller instead.
        /// </summary>
        private UserController _controller;
        /// <summary>
        /// Cleared whenever the grid is rebuilt and the timer restarted; set by Timer_Tick once
        /// rows exist.
        /// </summary>
        private bool colorsApplied = false;
        /// <summary>
        /// Grid shown in odt: six columns per field, row 0 holds the field captions, then blocks of
        /// a squad header row plus position rows.
        /// </summary>
        private DataTable griglia = new DataTable();
        /// <summary>
        /// Holds only the caption row, shown in odt_campi as a separate header strip with the same
        /// column layout as griglia.
        /// </summary>
        private DataTable griglia_campi = new DataTable();


        /// <summary>
        /// Empty when no shooter is picked; otherwise "squadra-posizione" of the shooter picked for
        /// a move (e.g. "12-3"), read back by split on '-'.
        /// </summary>
        private string tiratoreselezionato = "";
        
        public SituazioneImpegniTiratore()
        {
            InitializeComponent();
            timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            timer.Tick += Timer_Tick;
            timer.Start();

            this.Cursor = Cursors.Arrow;
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void ResizeWindow(ResizeDirection direction)
        {
            ReleaseCapture();
            // Mouse capture must be released first so the window can take over the drag; the
            // message carries the direction's value added to a base command value.
            SendMessage(new WindowInteropHelper(this).Handle, 0x112, (IntPtr)(0xF000 + (int)direction), IntPtr.Zero);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (odt.Items.Count > 0 && !colorsApplied)
            {
                timer.Stop();
                colorsApplied = true;
            }
        }

        /// <summary>
        /// The numeric values are not arbitrary: ResizeWindow adds them to the command it sends, so
        /// each one selects its resize edge.
        /// </summary>
        private enum ResizeDirection
        {
            BottomRight = 8,
            Right = 2,
            Bottom = 6
        }


               

        private void SitSquadreGriglia_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(this);

                // The corner check comes first, because a press in the corner also satisfies both
                // single-edge tests.
                if (position.X >= ActualWidth - RESIZE_HANDLE_SIZE && position.Y >= ActualHeight - RESIZE_HANDLE_SIZE)
                {
                    ResizeWindow(ResizeDirection.BottomRight);
                }
                else if (position.X >= ActualWidth - RESIZE_HANDLE_SIZE)
                {
                    ResizeWindow(ResizeDirection.Right);
                }
                else if (position.Y >= ActualHeight - RESIZE_HANDLE_SIZE)
                {
                    ResizeWindow(ResizeDirection.Bottom);
                }
            }
        }

        private void cGiorno_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // popolatiratori is also called at the end, so the shooter list follows the new day
            // even when CreaGriglia returns early for lack of groups or fields.
            CreaGriglia();
            if (colorsApplied)
            {
                colorsApplied = false;
                timer.Start();
            }
            popolatiratori();
        }

        /// <summary>
        /// The consuntivate parameter is not read anywhere in the method.
        /// </summary>
        private void CreaGriglia(bool consuntivate = false)
        {
            try
            {
                // Rows and columns are cleared on both tables because the number of fields, and so
                // the column set, can change between days.
                griglia.Rows.Clear();
                griglia.Columns.Clear();

                griglia_campi.Rows.Clear();
                griglia_campi.Columns.Clear();
                // The stored day number (0-based) is the date's place among the dates of cGiorno
                // (see leggigiorni), while iscrizioni_giorni.Giorno is 1-based, hence the
                // (giornoisc + 1) = Giorno join.
                string query = "Select * from gestgaredb.gruppisquadre where Isc2Giorno = " + GiornoSelezionato() + " and Anno = " + MainWindow.glo.anno + " and Gara = " + MainWindow.glo.gara + " order by squadra_iniziale";
                // The groups come back ordered by squadra_iniziale; only the first row's start
                // number is used, and later groups continue the numbering from there.
                DataTable dt = MainWindow._controller.EseguiQuery(query);
                // With no groups for the day the grid keeps its cleared state and nothing is
                // bound.
                if (dt.Rows.Count == 0) return;
                int idsquadra = Convert.ToInt32(dt.Rows[0]["squadra_iniziale"].ToString().Trim());

                // Each row is one consecutive range of squad numbers (Da..A) sharing a member
                // count and a morning/afternoon code.
                DataTable gruppi = new DataTable();
                gruppi.Columns.Add("NumeroComponenti");
                gruppi.Columns.Add("MatPom");
                gruppi.Columns.Add("Da");
                gruppi.Columns.Add("A");

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    query = "SELECT * FROM gestgaredb.gruppisquadre_dett where idgruppisquadre = " + dt.Rows[i][0].ToString().Trim() + " and n_squadre >0 order by N_Componenti desc";
                    DataTable dt2 = MainWindow._controller.EseguiQuery(query);
                    for (int j = 0; j < dt2.Rows.Count; j++)
                    {
                        DataRow dr = gruppi.NewRow();
                        dr[0] = dt2.Rows[j][1].ToString().Trim();
                        dr[1] = dt.Rows[i]["MatPom"].ToString().Trim();
                        dr[2] = idsquadra.ToString();
                        // Ranges are built back to back from the third column of the detail row:
                        // starting at 1 with a count of 4 gives Da 1, A 4, and the next range
                        // starts at 5.
                        dr[3] = (idsquadra + Convert.ToInt32(dt2.Rows[j][2].ToString().Trim()) - 1).ToString().Trim();
                        gruppi.Rows.Add(dr);
                        // After both loops idsquadra is one past the last squad number, which
                        // later bounds the placement loop.
                        idsquadra = idsquadra + Convert.ToInt32(dt2.Rows[j][2].ToString().Trim());
                    }
                }

                string sql = $@"
                SELECT DISTINCT Campo
                FROM gestgaredb.programma_campi
                WHERE idprogramma = {MainWindow.glo.idgara}
                ORDER BY RIGHT(CONCAT('00', Campo),2)";              
                DataTable dt_campi = MainWindow._controller.EseguiQuery(sql);
                // With no fields the method returns without rebinding the grids and without
                // refilling the shooter list itself.
                if (dt_campi.Rows.Count == 0) return;

               List<string> nomiCampi = dt_campi.AsEnumerable().Select(r => r["Campo"].ToString()).ToList();

                // Column order per field is fixed (P, N, C, T, M, G), so later code addresses a
                // field's columns as 6*i plus an offset.
                foreach (var col in nomiCampi)
                {
                    griglia.Columns.Add("P_" + col);
                    griglia.Columns.Add("N_" + col);
                    griglia.Columns.Add("C_" + col);
                    griglia.Columns.Add("T_" + col);
                    griglia.Columns.Add("M_" + col);
                    griglia.Columns.Add("G_" + col);

                    griglia_campi.Columns.Add("P_" + col);
                    griglia_campi.Columns.Add("N_" + col);
                    griglia_campi.Columns.Add("C_" + col);
                    griglia_campi.Columns.Add("T_" + col);
                    griglia_campi.Columns.Add("M_" + col);
                    griglia_campi.Columns.Add("G_" + col);


                }

                DataRow drh = griglia.NewRow();
                DataRow drh2 = griglia_campi.NewRow();
                foreach (string gr in nomiCampi)
                {
                    // Only the N column carries the caption; row 0 of griglia is collapsed in
                    // odt_LoadingRow, so the caption is seen through odt_campi.
                    drh["P_" + gr] = "";          // P_1
                    drh["N_" + gr] = "CAMPO " + gr;          // N_1
                    drh["C_" + gr] = "";
                    drh2["P_" + gr] = "";          // P_1
                    drh2["N_" + gr] = "CAMPO " + gr;          // N_1
                    drh2["C_" + gr] = "";
                }
                griglia.Rows.Add(drh);
                griglia_campi.Rows.Add(drh2);

                DataRow dr2 = griglia.NewRow();
                // This blank row becomes the first squad header row: each block uses the current
                // last row as its header.
                griglia.Rows.Add(dr2);


                // Calcola il numero dei gruppi
                double nGruppi = (double)(idsquadra - Convert.ToInt32(dt.Rows[0]["squadra_iniziale"].ToString().Trim())) / (double)dt_campi.Rows.Count;
                int gruppisquadre = (int)Math.Ceiling(nGruppi);
                int sq = Convert.ToInt32(dt.Rows[0]["squadra_iniziale"].ToString().Trim());
                // Only manually placed entries (impegnoManuale = 1) are drawn in the grid; the
                // others appear in cbTiratori instead.
                sql = "SELECT Progressivo, Reiscrizione, Cognome_Nome 'Nominativo', Tessera,Categoria, Qualifica, N_Squadra 'Sq',N_Posizione 'Pos',Pettorale 'Pet' \r\n                FROM gestgaredb.iscrizioni a, gestgaredb.iscrizioni_giorni b where anno = " + MainWindow.glo.anno + " and gara =  " + MainWindow.glo.gara + " and a.id = b.idIscrizioni and a.impegnoManuale = 1 and GiornoIsc = " + GiornoSelezionato() + " and (giornoisc + 1) = Giorno ";
                DataTable dt_iscrizioni = MainWindow._controller.EseguiQuery(sql);

                // Crea i gruppi di righe e vi dispone le squadre per campo
                for (int j = 0; j < gruppisquadre; j++)
                {
                    // The header row of this block is the last existing row: index 1 for the first
                    // block, then 8, 15, and so on, which odt_LoadingRow colours.
                    int giomro = griglia.Rows.Count - 1;
                    // Seven rows follow the header; up to six hold positions, and the seventh
                    // becomes the next block's header.
                    for (var t = 0; t < 7; t++)
                    {
                        var newrow = griglia.NewRow();
                        griglia.Rows.Add(newrow);
                    }
                    // newIndex is computed but not read afterwards.
                    int newIndex = griglia.Rows.Count;

                    // Squads are laid out left to right across the fields, so block j, field i
                    // shows the squad starting number plus j times the field count plus i.
                    for (int i = 0; i < dt_campi.Rows.Count; i++)
                    {
                        if (sq >= idsquadra) break;

                        // Determina mattina/pomeriggio
                        string MatPom = "M";
                        for (int k = 0; k < gruppi.Rows.Count; k++)
                        {
                            // When several ranges contain sq the last one wins, and a blank code
                            // falls back to "M".
                            if (Convert.ToInt32(gruppi.Rows[k]["Da"].ToString().Trim()) <= sq && Convert.ToInt32(gruppi.Rows[k]["A"].ToString().Trim()) >= sq)
                            {
                                MatPom = gruppi.Rows[k]["MatPom"].ToString().Trim() == "" ? "M" : gruppi.Rows[k]["MatPom"].ToString().Trim();
                            }
                        }
                        griglia.Rows[giomro][6 * i + 1] = "Sq. " + sq.ToString();
                        griglia.Rows[giomro][6 * i + 2] = "C/Q";
                        griglia.Rows[giomro][6 * i + 3] = "Pett";
                        // The M column of the header keeps the squad's morning/afternoon code,
                        // later read by the double-click handler as caratterista.
                        griglia.Rows[giomro][6 * i + 4] = MatPom;
                        // Shown 1-based, while GiornoSelezionato is 0-based.
                        griglia.Rows[giomro][6 * i + 5] = "G." + (GiornoSelezionato() + 1).ToString().Trim();

                        // Aggiorna componenti
                        int newcomponenti = 0;
                        for (int k = 0; k < gruppi.Rows.Count; k++)
                        {
                            if (sq >= Convert.ToInt32(gruppi.Rows[k][2].ToString().Trim()) &&
                                sq <= Convert.ToInt32(gruppi.Rows[k][3].ToString().Trim()))
                            {
                                // A squad outside every range keeps 0 members and gets no position
                                // rows.
                                newcomponenti = Convert.ToInt32(gruppi.Rows[k][0].ToString().Trim());
                            }
                        }

                        for (int k = 1; k <= newcomponenti; k++)
                        {
                            // The P column holds the position number, which the double-click
                            // handler reads back to know the target position.
                            griglia.Rows[giomro + k][6 * i] = k;

                            for (int z = 0; z < dt_iscrizioni.Rows.Count; z++)
                            {
                                // Squad and position are compared as trimmed text; if two entries
                                // share them, the later one overwrites the row.
                                if (dt_iscrizioni.Rows[z]["Sq"].ToString().Trim() == sq.ToString().Trim() && k.ToString().Trim() == dt_iscrizioni.Rows[z]["Pos"].ToString().Trim())
                                {
                                    griglia.Rows[giomro + k][6 * i + 1] = dt_iscrizioni.Rows[z]["Nominativo"].ToString().Trim();
                                    // Category and qualification are joined without a separator in
                                    // the C column.
                                    griglia.Rows[giomro + k][6 * i + 2] = dt_iscrizioni.Rows[z]["Categoria"].ToString().Trim() + dt_iscrizioni.Rows[z]["Qualifica"].ToString().Trim();
                                    griglia.Rows[giomro + k][6 * i + 3] = dt_iscrizioni.Rows[z]["Pet"].ToString().Trim();
                                }
                            }
                        }

                        // Incrementa sq
                        sq++;
                    }
                }
                //Assegna campi
                odt.ItemsSource = griglia.DefaultView;
                odt.HeadersVisibility = DataGridHeadersVisibility.None;
          
                odt_campi.ItemsSource = griglia_campi.DefaultView;
                odt_campi.HeadersVisibility = DataGridHeadersVisibility.None;

                //Popola tiratori
                popolatiratori();
            }
            catch(Exception ex)
            {
                // Any failure during the build, including a non-numeric squad or range value, is
                // only shown in a message box and leaves the grid partly built.
                MessageBox.Show(ex.Message);
            }
        }

        // The selected date's day (0-based): with scorrere 1 the first entry is "Tutti i giorni", which reads as the first day.
        private int GiornoSelezionato()
        {
            // Example: with scorrere 1, index 3 gives day 2, and index 0 ("Tutti i giorni") is
            // clamped from -1 to day 0.
            return Math.Max(this.cGiorno.SelectedIndex - MainWindow.glo.scorrere, 0);
        }

        /// <summary>
        /// Lists the shooters registered for the selected day that are not yet manually placed,
        /// sorted by name.
        /// </summary>
        private void popolatiratori()
        {
            cbTiratori.Items.Clear();
            string sql = "SELECT Progressivo, Reiscrizione, Cognome_Nome 'Nominativo', Tessera,Categoria, Qualifica, N_Squadra 'Sq',N_Posizione 'Pos',Pettorale 'Pet' \r\n            FROM gestgaredb.iscrizioni a, gestgaredb.iscrizioni_giorni b where anno = " + MainWindow.glo.anno + " and gara =  " + MainWindow.glo.gara + " and a.id = b.idIscrizioni and a.impegnoManuale = 0  and GiornoIsc = " + GiornoSelezionato() + " and (giornoisc + 1) = Giorno order by Cognome_Nome";
            DataTable dt_iscrizioni = MainWindow._controller.EseguiQuery(sql);
            for (int z = 0; z < dt_iscrizioni.Rows.Count; z++)
            {
                // The "Name (Progressivo-Reiscrizione)" format is parsed back in
                // odt_MouseDoubleClick to find the registration row.
                this.cbTiratori.Items.Add(dt_iscrizioni.Rows[z]["Nominativo"].ToString().Trim()+ " (" + dt_iscrizioni.Rows[z]["Progressivo"].ToString().Trim() +"-" + dt_iscrizioni.Rows[z]["Reiscrizione"].ToString().Trim() + ")");
            }
        }

        private void bAggiungiTiratore_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Fills the captions from the shared competition state, then loads the days; selecting a
        /// day there fires cGiorno_SelectionChanged, which builds the grid.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lGara.Content = MainWindow.glo.gara.ToString();
            lAnno.Content = MainWindow.glo.anno.ToString();
            lSpecialita.Content = MainWindow.glo.specialita;
            leggigiorni();

        }

        private void leggigiorni()
        {
            
            // The dates are read as fixed "yyyy-MM-dd" text so the ParseExact calls below do not
            // depend on the database's date type.
            string query = "select date_format(Data_Inizio, '%Y-%m-%d'), date_format(Data_fine, '%Y-%m-%d') from gestgaredb.programma where Anno =" + MainWindow.glo.anno + " and Gara = " + MainWindow.glo.gara;
            DataTable tbgiorni = MainWindow._controller.EseguiQuery(query);
            if (tbgiorni.Rows.Count > 0)
            {
                // When scorrere is 1 an extra first entry "Tutti i giorni" is added, shifting
                // every date one index; the grid queries take the day from GiornoSelezionato().
                if (MainWindow.glo.scorrere == 1)
                {
                    this.cGiorno.Items.Add("Tutti i giorni");
                }
                DateTime dtIniziogara = DateTime.ParseExact(tbgiorni.Rows[0][0].ToString().Trim(), "yyyy-MM-dd", null);
                DateTime dtFinegara = DateTime.ParseExact(tbgiorni.Rows[0][1].ToString().Trim(), "yyyy-MM-dd", null);

                // One entry per calendar day from start to end, inclusive; a program with an end
                // before its start adds no dates.
                for (var date = dtIniziogara; date <= dtFinegara; date = date.AddDays(1))
                {
                    this.cGiorno.Items.Add(date.ToString("dd-MM-yyyy"));
                }
                bool trovato = false;

                for (int i = 0; i < cGiorno.Items.Count; i++)
                {
                    // Today is preselected only when scorrere is 0, where list indexes match days
                    // directly; otherwise the first entry is used.
                    if (cGiorno.Items[i].ToString().Trim() == DateTime.Now.ToString("dd-MM-yyyy") && MainWindow.glo.scorrere == 0)
                    {
                        cGiorno.SelectedIndex = i;
                        trovato = true;
                        break;
                    }
                }

                

                if (!trovato) cGiorno.SelectedIndex = 0;
            }
            
        }

        private void odt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T, or null at the root.
        /// </summary>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
                return null;

            if (parent is T typedParent)
                return typedParent;

            return FindParent<T>(parent); // ricorsione
        }
        /// <summary>
        /// Reads the shown text of a cell: TextBlock text, ComboBox text, or the content's string
        /// form, with empty for null content.
        /// </summary>
        string GetCellValue(DataGridCell cell)
        {
            object content = cell.Content;

            if (content is TextBlock textBlock)
            {
                return textBlock.Text;
            }
            else if (content is ComboBox comboBox)
            {
                return comboBox.Text;
            }
            else
            {
                return content?.ToString() ?? string.Empty;
            }
        }

        private void odt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var element = e.MouseDevice.DirectlyOver as FrameworkElement;
            // Only reacts when the element under the mouse sits directly inside a DataGridCell.
            if (element != null && element.Parent is DataGridCell cell)
            {
                DataGrid dataGrid = sender as DataGrid;

                // Ottieni la riga
                DataGridRow row = FindParent<DataGridRow>(cell);
                if (row != null)
                {
                    // The row index is a position in odt.Items, which matches the griglia row
                    // order because the grid binds its DefaultView.
                    int rowIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
                    int columnIndex = dataGrid.Columns.IndexOf(cell.Column);
                    // Accepts only columns where (index-1) is a multiple of 6, i.e. each field's N
                    // column: index 7 gives 6/6 = 1 and proceeds, index 8 gives 7/6 and returns.
                    if ((Convert.ToDecimal(columnIndex) - 1)/6 != ((int)((Convert.ToDecimal(columnIndex) - 1)/6))) return;

                    // Without a picked shooter the click either inserts the list's shooter or
                    // picks the clicked one; with a picked shooter it moves them to the clicked
                    // cell.
                    if (tiratoreselezionato == "")
                    {
                        // Inserting from the list needs an empty target cell.
                        if (GetCellValue(cell).Trim() != "" && cbTiratori.SelectedIndex >= 0)
                        {
                            MessageBox.Show("Impossibile completare l'operazione richiesta");
                            return;
                        }
                        if (GetCellValue(cell).Length >= 3)
                        {
                            if (GetCellValue(cell).Substring(0, 3) == "Sq.")
                            {
                                MessageBox.Show("Impossibile completare l'operazione richiesta");
                                return;
                            }
                        }
                        DataRowView drv_pos = (DataRowView)odt.Items[rowIndex];
                        // The position comes from the P column just left of the clicked N column;
                        // blank rows and header rows have no number there and are rejected.
                        bool pos_ok = int.TryParse(drv_pos.Row.ItemArray[columnIndex-1].ToString().Trim(), out int posint);
                        if (!pos_ok)
                        {
                            MessageBox.Show("Impossibile completare l'operazione richiesta");
                            return;
                        }
                        if (cbTiratori.SelectedIndex < 0 && GetCellValue(cell).Trim() == "")
                        {
                            MessageBox.Show("Prego, selezionare il tiratore");
                            return;
                        }
                        //Trova il numero di squadra
                        string squadra = "";
                        string caratterista = "";
                        // Walks upward to the nearest "Sq." header in the same column: "Sq. 12"
                        // split on '.' gives "12", and the M column three to the right gives the
                        // squad's code.
                        for (int i = rowIndex - 1; i >= 0; i--)
                        {
                            DataRowView drv_query = (DataRowView)odt.Items[i];
                            if (drv_query.Row.ItemArray[columnIndex].ToString().Trim().Length < 3) continue;
                            if (drv_query.Row.ItemArray[columnIndex].ToString().Trim().Substring(0, 3) == "Sq.")
                            {
                                squadra = drv_query.Row.ItemArray[columnIndex].ToString().Trim().Split('.')[1].Trim();
                                caratterista = drv_query.Row.ItemArray[columnIndex + 3].ToString().Trim();
                                break;
                            }
                        }
                        //Senza tiratore scelto, seleziona il tiratore da spostare
                        if (cbTiratori.SelectedIndex < 0 && GetCellValue(cell).Trim() != "")
                        {
                            // Nothing is written yet: the shooter is remembered by squad and
                            // position, and the status text shows their name until a move or
                            // cancel.
                            tiratoreselezionato = squadra + "-" + posint.ToString();
                            tStatus.Text = GetCellValue(cell).Trim();

                            return;

                            
                        }

                        //Chiede conferma per procedere
                        MessageBoxResult res = MessageBox.Show("Confermi l'inserimento del tiratore " + cbTiratori.Text + " alla posizione " + posint.ToString() + " della squadra " + squadra + "?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (res == MessageBoxResult.No) return;
                        //Cerca la matricola
                        string[] parti = cbTiratori.Text.Split(new[] { '(' });

                        // Example: "Rossi Mario (123-0)" splits into "Rossi Mario " and "123-0)";
                        // dropping the last character leaves "123-0".
                        string interno = parti[1];

                        interno = interno.Substring(0, interno.Length - 1);

                        string[] array = interno.Split('-');
                        if (array.Length < 2 || !int.TryParse(array[0], out int progressivo) || !int.TryParse(array[1], out int reiscrizione))
                        {
                            MessageBox.Show("Impossibile completare l'operazione richiesta");
                            return;
                        }

                        string sql1 = $@"select id, MatPom from gestgaredb.iscrizioni where anno = {MainWindow.glo.anno} and Gara = {MainWindow.glo.gara} and Progressivo = {progressivo} and reiscrizione = {reiscrizione}";
                        DataTable iscrizioni = MainWindow._controller.EseguiQuery(sql1);
                        if (iscrizioni.Rows.Count > 0)
                        {
                            // A shooter with a non-blank MatPom code can only join a squad whose
                            // header shows the same code.
                            if (iscrizioni.Rows[0][1].ToString().Trim() != "" && iscrizioni.Rows[0][1].ToString().Trim() != caratterista)
                            {
                                MessageBox.Show("La scelta del tiratore non combacia con le caratteriste della squadra scelta. Impossibile continuare");
                                return;
                            }
                            // Pettorale is derived from six places per squad: squad 3, position 2
                            // gives (3-1)*6 + 2 = 14.
                            int newpet = (Convert.ToInt32(squadra) - 1) * 6 + posint;
                            // Giorno is stored 1-based, hence the +1 on the 0-based selected day.
                            sql1 = $"update gestgaredb.iscrizioni_giorni set N_Squadra = {squadra}, N_Posizione = {posint.ToString()} , Pettorale = {newpet.ToString()}  where IdIscrizioni = {iscrizioni.Rows[0][0].ToString().Trim()} and Giorno = {(GiornoSelezionato() + 1).ToString()}";
                            MainWindow._controller.EseguiQueryGenerica(sql1);

                            // The flag moves the shooter out of cbTiratori and into the grid on
                            // the next rebuild.
                            sql1 = $"update gestgaredb.iscrizioni set ImpegnoManuale = 1 where Id = {iscrizioni.Rows[0][0].ToString().Trim()}";

                            MainWindow._controller.EseguiQueryGenerica(sql1);
                        }




                    }
                    else
                    {
                        // A move needs an empty target cell; the picked shooter stays picked after
                        // a refusal.
                        if (GetCellValue(cell).Trim() != "")
                        {
                            MessageBox.Show("Impossibile completare l'operazione richiesta");
                            return;
                        }
                        if (GetCellValue(cell).Length >= 3)
                        {
                            if (GetCellValue(cell).Substring(0, 3) == "Sq.")
                            {
                                MessageBox.Show("Impossibile completare l'operazione richiesta");
                                return;
                            }
                        }
                        DataRowView drv_pos = (DataRowView)odt.Items[rowIndex];
                        bool pos_ok = int.TryParse(drv_pos.Row.ItemArray[columnIndex-1].ToString().Trim(), out int posint);
                        if (!pos_ok)
                        {
                            MessageBox.Show("Impossibile completare l'operazione richiesta");
                            return;
                        }
                        //Trova il numero di squadra
                        string squadra = "";
                        // Same upward search for the squad header as in the insert branch; the
                        // squad code is not checked for moves.
                        for (int i = rowIndex - 1; i >= 0; i--)
                        {
                            DataRowView drv_query = (DataRowView)odt.Items[i];
                            if (drv_query.Row.ItemArray[columnIndex].ToString().Trim().Length < 3) continue;
                            if (drv_query.Row.ItemArray[columnIndex].ToString().Trim().Substring(0, 3) == "Sq.")
                            {
                                squadra = drv_query.Row.ItemArray[columnIndex].ToString().Trim().Split('.')[1].Trim();
                                break;
                            }
                        }

                        //Chiede conferma per procedere
                        MessageBoxResult res = MessageBox.Show("Confermi lo spostamento del tiratore " + cbTiratori.Text + " alla posizione " + posint.ToString() + " della squadra " + squadra + "?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (res == MessageBoxResult.No) return;

                        //Cerchiamo l'id iscrizione del tiratore prendendo il valore dalla tiratoreselezionato
                        string[] parts = this.tiratoreselezionato.Split('-');

                        // The moving shooter is found again by squad and position from
                        // tiratoreselezionato, not by id, so the grid must not have changed since
                        // the selection. The lookup is limited to the selected day.
                        string sql1 = $@"select id from gestgaredb.iscrizioni a where anno = {MainWindow.glo.anno} and Gara = {MainWindow.glo.gara} and  id in (select idiscrizioni from gestgaredb.iscrizioni_giorni b where N_Squadra = {parts[0]} and N_Posizione = {parts[1]} and b.Giorno = {(GiornoSelezionato() + 1).ToString()} and a.id = b.idiscrizioni)";
                        DataTable iscrizioni = MainWindow._controller.EseguiQuery(sql1);
                        if (iscrizioni.Rows.Count > 0)
                        {
                            // Same six-per-squad Pettorale rule as the insert branch.
                            int newpet = (Convert.ToInt32(squadra) - 1) * 6 + posint;
                            sql1 = $"update gestgaredb.iscrizioni_giorni set N_Squadra = {squadra}, N_Posizione = {posint.ToString()} , Pettorale = {newpet.ToString()} where IdIscrizioni = {iscrizioni.Rows[0][0].ToString().Trim()} and Giorno = {(GiornoSelezionato() + 1).ToString()}";
                            MainWindow._controller.EseguiQueryGenerica(sql1);
                            sql1 = $"update gestgaredb.iscrizioni set ImpegnoManuale = 1 where Id = {iscrizioni.Rows[0][0].ToString().Trim()}";
                            MainWindow._controller.EseguiQueryGenerica(sql1);
                        }
                        // The selection is cleared after a confirmed move even when no
                        // registration matched the stored squad and position.
                        tiratoreselezionato = "";
                        tStatus.Text = "";

                    }
                    // The grid and list are rebuilt after either branch, so the new placement
                    // shows and the placed shooter leaves the list.
                    CreaGriglia();
                    popolatiratori();
                    colorsApplied = false;
                    timer.Start();
                }
            }
        }

        private void odt_campi_LoadingRow(object sender, DataGridRowEventArgs e)
        {

        }

        private void odt_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void odt_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Height is reset to automatic before the index checks, so only row 0, the caption row
            // also shown in odt_campi, ends up collapsed.
            e.Row.Height = double.NaN;
            if (e.Row.GetIndex() == 0)
            {
                e.Row.Height = 0;
            }

            int i = e.Row.GetIndex();
            if (i >= 1 && (i - 1) % 7 == 0)
            {
                // Colora le righe di intestazione delle squadre (indici 1, 8, 15, ...)
                e.Row.Background = Brushes.DodgerBlue;
                e.Row.Foreground = Brushes.White;
            }
            // Widths are refitted on every row load, so the columns added by a rebuild get sized
            // once rows appear.
            AdattaColonne(odt);
            AdattaColonne(odt_campi);
        }

        private void AdattaColonne(DataGrid odt)
        {
            // Skips sizing before layout, when the grid has no width yet.
            if (odt.ActualWidth <= 0) return;

            // Widths are shared out from the grid width less 30 pixels.
            double tot = odt.ActualWidth - 30;
            int nGruppi = odt.Columns.Count / 6; // 6 colonne per gruppo
            double larghezzaGruppo = tot / nGruppi;
            if (nGruppi <= 2)
            {
                // With one or two fields each group gets half its share: width 1030 with 2 fields
                // gives 1000/2/2 = 250 per group instead of 500.
                larghezzaGruppo = tot / 2 / nGruppi;
            }

            // Relative widths of the P, N, C, T, M and G columns; they add up to 6.4, so the name
            // column takes 2.5/6.4 of each group, about 98 of 250.
            double[] proporzioni = { 0.7, 2.5, 0.8, 0.8, 0.8, 0.8 };
            double somma = proporzioni.Sum();

            for (int g = 0; g < nGruppi; g++)
            {
                for (int c = 0; c < 6; c++)
                {
                    int index = g * 6 + c;
                    odt.Columns[index].Width = new DataGridLength(larghezzaGruppo * (proporzioni[c] / somma));
                }
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdattaColonne(odt);  // odt è il DataGrid
            AdattaColonne(odt_campi);  // odt_campi è il DataGrid dei campi
        }

        /// <summary>
        /// Frees the picked shooter for the selected day: squad, position and Pettorale go back to
        /// 0 and the manual flag is cleared, so they return to cbTiratori.
        /// </summary>
        private void bAnnullaImpegno_Click(object sender, RoutedEventArgs e)
        {
            // Only acts on a shooter picked by a double-click on a filled name cell.
            if (tiratoreselezionato == "") return;
            string[] parts = this.tiratoreselezionato.Split('-');
            MessageBoxResult res = MessageBox.Show("Confermi l'annullamento dell'impegno del " + this.tStatus.Text +"?", "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.No) return;
            // The shooter is found again by the stored squad and position on the selected day, as
            // in the move branch of the double-click handler.
            string sql1 = $@"select id from gestgaredb.iscrizioni a where anno = {MainWindow.glo.anno} and Gara = {MainWindow.glo.gara} and  id in (select idiscrizioni from gestgaredb.iscrizioni_giorni b where N_Squadra = {parts[0]} and N_Posizione = {parts[1]} and b.Giorno = {(GiornoSelezionato() + 1).ToString()} and a.id = b.idiscrizioni)";
            DataTable iscrizioni = MainWindow._controller.EseguiQuery(sql1);
            if (iscrizioni.Rows.Count > 0)
            {
                sql1 = $"update gestgaredb.iscrizioni_giorni set N_Squadra = 0, N_Posizione = 0 , Pettorale = 0 where IdIscrizioni = {iscrizioni.Rows[0][0].ToString().Trim()} and Giorno = {(GiornoSelezionato() + 1).ToString()}";
                MainWindow._controller.EseguiQueryGenerica(sql1);
                sql1 = $"update gestgaredb.iscrizioni set ImpegnoManuale = 0 where Id = {iscrizioni.Rows[0][0].ToString().Trim()}";
                MainWindow._controller.EseguiQueryGenerica(sql1);
            }
            tiratoreselezionato = "";
            tStatus.Text = "";
            CreaGriglia();
            popolatiratori();
            colorsApplied = false;
            timer.Start();
        }
    }
}
