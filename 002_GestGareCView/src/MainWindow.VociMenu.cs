/*
 * Reads the year and number of a selected competition through the controller, copies its settings
 * into the shared glo object and the pie… labels, and routes the window's menu clicks. Most page
 * commands check annoselezionato and garaselezionata, call LeggiGara again so glo holds current
 * data, and then load or refresh a XAML page in the pagine frame. Toolbar commands find a
 * top-level menu_tree item by its exact header, select it, and pass a built double-click to
 * menu_tree_MouseDoubleClick, so both menus share one code path. A one-shot timer colours cells of
 * the dgTracking grid whose text is "OK".
 */
using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, Interface1
    {

        /// <summary>
        /// Loads one competition by year and number and fills glo, the footer labels and the member
        /// count. It must finish before any page that reads glo is shown, which is why the page
        /// commands call it first. On a failed read it shows a message and leaves glo unchanged.
        /// </summary>
        public void LeggiGara(int Anno, int Gara)
        {
            // The six tables are passed by ref, so the controller can fill them or replace them
            // with its own instances.
            DataTable gara = new DataTable();
            DataTable giorni = new DataTable();
            DataTable batterie = new DataTable();
            DataTable pedane = new DataTable();
            DataTable campi = new DataTable();
            DataTable altridati = new DataTable();

            // Only the returned flag is checked. After success the code assumes gara has at least
            // one row and reads every setting from row 0.
            bool ok = _controller.LeggiGara(Anno, Gara, ref gara, ref giorni, ref batterie, ref pedane, ref campi, ref altridati);

            if (!ok)
            {
                MessageBox.Show("Errore nella selezione della gara");
                return;
            }

            // glo.anno and glo.gara keep the numbers the caller passed. glo.idgara is the row key
            // that the later queries and statoGara use.
            glo.anno = Anno;
            glo.gara = Gara;
            glo.idgara = Convert.ToInt32(gara.Rows[0]["Id"]);
            TimeSpan ggg;
            // The day count includes both ends: a start on the 10th and an end on the 12th give 2
            // days of difference, so giorniDiGara becomes 3.
            ggg = Convert.ToDateTime(gara.Rows[0]["Data_Fine"]) - Convert.ToDateTime(gara.Rows[0]["Data_Inizio"]);
            glo.giorniDiGara = ggg.Days + 1;
            // Today's offset from the start becomes the current day number, counting from 1: today
            // on the 11th gives dt.Days = 1, so glo.giorno = 2.
            TimeSpan dt = DateTime.Today - Convert.ToDateTime(gara.Rows[0]["Data_Inizio"]);
            glo.dataInizio = Convert.ToDateTime(gara.Rows[0]["Data_Inizio"]);
            glo.dataFine = Convert.ToDateTime(gara.Rows[0]["Data_Fine"]);
            glo.giorno = dt.Days + 1;
            // Before the start, dt.Days is negative; after the end, it is past giorniDiGara. In
            // both cases the day falls back to 1, so glo.giorno always stays within
            // 1..giorniDiGara.
            if (glo.giorno < 1 | glo.giorno > glo.giorniDiGara) glo.giorno = 1;
            glo.numeroCampi = Convert.ToInt32(gara.Rows[0]["N_Campi"]);
            glo.specialita = gara.Rows[0]["Specialita"].ToString();
            // The value goes through ToString before Convert.ToInt32, so a DBNull column becomes
            // "" and makes the conversion throw a FormatException.
            glo.piattelliSerie = Convert.ToInt32(gara.Rows[0]["PiattelliSerie"].ToString());
            // The limit is fixed at 6 and is not read from the competition row.
            glo.massimoCompBatteria = 6;
            // These columns count as on only when the text is exactly "S". Any other value,
            // including an empty DBNull, gives 0 or false.
            if (gara.Rows[0]["Gara_Scorrere"].ToString() == "S") glo.scorrere = 1; else glo.scorrere = 0;
            if (gara.Rows[0]["Sorteggio"].ToString() == "S") glo.sorteggio = 1; else glo.sorteggio = 0;
            glo.tipoCompetizione = gara.Rows[0]["Tipo_Competizione"].ToString();
            if (gara.Rows[0]["Individuale"].ToString() == "S") glo.individuale = 1; else glo.individuale = 0;
            if (gara.Rows[0]["Squadre_Prefissate"].ToString() == "S") glo.squadrePrefissate = 1; else glo.squadrePrefissate = 0;
            if (gara.Rows[0]["Squadre_Non_Prefissate"].ToString() == "S") glo.squadreNonPrefissate = 1; else glo.squadreNonPrefissate = 0;
            // MixedTeam, and bibNumber further down, compare with "1" instead of "S".
            if (gara.Rows[0]["MixedTeam"].ToString() == "1") glo.mixedTeam = 1; else glo.mixedTeam = 0;
            if (gara.Rows[0]["Isc_2Giorno"].ToString() == "S") glo.Isc_2Giorno = true; else glo.Isc_2Giorno = false;
            if (gara.Rows[0]["PartGio"].ToString() == "S") glo.PartGio = true; else glo.PartGio = false;
            if (gara.Rows[0]["Reintegro"].ToString() == "S") glo.Reintegro = true; else glo.Reintegro = false;
            if (gara.Rows[0]["Premi_Netti"].ToString() == "S") glo.Premi_Netti = true; else glo.Premi_Netti = false;
            if (gara.Rows[0]["Reiscrizione"].ToString() == "S") glo.Reiscrizione = true; else glo.Reiscrizione = false;
            if (gara.Rows[0]["FlagReiClass"].ToString() == "S") glo.FlagReiClass = true; else glo.FlagReiClass = false;
            if (gara.Rows[0]["MatPom"].ToString() == "S") glo.MatPom = true; else glo.MatPom = false;
            if (gara.Rows[0]["bibNumber"].ToString() == "1") glo.bibNumber = true; else glo.bibNumber = false;
            // For these numeric columns an empty string (DBNull.ToString gives "") is replaced by
            // "0" before Convert.ToInt32. Only the value 1 sets the flag, so 2 or 0 both give
            // false, and non-numeric text throws.
            if (Convert.ToInt32(gara.Rows[0]["ShootingData"].ToString() == "" ? "0" : gara.Rows[0]["ShootingData"].ToString()) == 1) glo.ShootingData = true; else glo.ShootingData = false;
            if (Convert.ToInt32(gara.Rows[0]["Fitasc"].ToString() == "" ? "0" : gara.Rows[0]["Fitasc"].ToString()) == 1) glo.Fitasc = true; else glo.Fitasc = false;
            if (Convert.ToInt32(gara.Rows[0]["StatinoFitasc"].ToString() == "" ? "0" : gara.Rows[0]["StatinoFitasc"].ToString()) == 1) glo.StatinoFitasc = true; else glo.StatinoFitasc = false;
            if (Convert.ToInt32(gara.Rows[0]["NomiBattPC"].ToString() == "" ? "0" : gara.Rows[0]["NomiBattPC"].ToString()) == 1) glo.NomiBattPC = true; else glo.NomiBattPC = false;
            if (Convert.ToInt32(gara.Rows[0]["TriplettoPC"].ToString() == "" ? "0" : gara.Rows[0]["TriplettoPC"].ToString()) == 1) glo.TriplettoPC = true; else glo.TriplettoPC = false;
            if (Convert.ToInt32(gara.Rows[0]["DoppiettoPC"].ToString() == "" ? "0" : gara.Rows[0]["DoppiettoPC"].ToString()) == 1) glo.DoppiettoPC = true; else glo.DoppiettoPC = false;
            if (Convert.ToInt32(gara.Rows[0]["GaraSG"].ToString() == "" ? "0" : gara.Rows[0]["GaraSG"].ToString()) == 1) glo.GaraSG = true; else glo.GaraSG = false;
            if (Convert.ToInt32(gara.Rows[0]["MakeaBreak"].ToString() == "" ? "0" : gara.Rows[0]["MakeaBreak"].ToString()) == 1) glo.MakeaBreak = true; else glo.MakeaBreak = false;

            //solo per la stampa delle liste EIpsia
            glo.gloS1 = "";
            glo.gloS2 = "";
            glo.gloS3 = "";

            // Loads the batterie, pedane and campi tables again through the detail call, which
            // takes the year and number as strings. Only campi is read afterwards, to build the
            // fields label.
            ok = _controller.LeggiGaraDettagli(Anno.ToString(), Gara.ToString(), ref batterie, ref pedane, ref campi);

            //labels
            pieGara.Content = "GARA n." + glo.gara.ToString();
            // pieGiorno shows glo.giorno after the range check above, so it never shows a day
            // outside the competition.
            pieSpe.Content = glo.specialita;
            pieDes.Content = gara.Rows[0]["Denominazione1"].ToString();
            pieGiorno.Content = glo.giorno;
            // Resetting to zero is needed because LeggiGara runs before each page; without it the
            // total would grow on every call.
            glo.numeroSerie = 0;
            if (giorni.Rows.Count > 0)
            {
                for (int i = 0; i < giorni.Rows.Count; i++)
                {
                    // serieGiorno is indexed from 1 by day: giorni rows with 4 and 3 series give
                    // serieGiorno[1] = 4, serieGiorno[2] = 3 and numeroSerie = 7. It assumes the
                    // array is large enough for every row in giorni.
                    glo.serieGiorno[i + 1] = Convert.ToInt32(giorni.Rows[i]["Numero_serie"]);
                    glo.numeroSerie += glo.serieGiorno[i + 1];
                }
            }

            // Builds the field list with "-" before each entry except the first and a space before
            // every name: fields A and B give " A- B". With no rows the label becomes empty.
            string campidicorsa = "";
            if (campi.Rows.Count > 0)
            {
                for (int i = 0; i < campi.Rows.Count; i++)
                {
                    if (i > 0) campidicorsa += "-";
                    campidicorsa += " " + campi.Rows[i]["campo"];
                }
            }
            pieCampi.Content = campidicorsa;
            // Runs after glo.idgara is set, because both the count query and the tracking update
            // filter on it.
            aggiornaIscritti();
            statoGara(glo.idgara);
        }

        /// <summary>
        /// Counts the registrations for glo.idgara, shows the number in pieIscritti, and records in
        /// TRACKING whether any exist. It depends on LeggiGara having set glo.idgara first.
        /// </summary>
        private void aggiornaIscritti()
        {
            int numIscritti = 0;
            string sql = "select count(*) from Iscrizioni where IdGara=" + glo.idgara.ToString();
            DataTable dt = _controller.EseguiQuery(sql);
            // If the query returns no row, the count stays 0.
            if (dt.Rows.Count > 0) numIscritti = Convert.ToInt32(dt.Rows[0][0]);
            pieIscritti.Content = numIscritti.ToString();

            int tracking = 0;
            // The tracking flag is 1 as soon as there is at least one registration, otherwise 0.
            if (numIscritti > 0) tracking = 1;
            // Only the row for this competition with GIORNO=1 is updated. If no such row exists,
            // nothing changes.
            _controller.EseguiQueryGenerica("UPDATE TRACKING SET ISCRIZIONI=" + tracking.ToString() + " WHERE IDGARA = " + glo.idgara.ToString() + " AND GIORNO=1");
        }

        /// <summary>
        /// Shows or hides the side menu by setting the widths of the first two columns of the
        /// window's root Grid. It assumes Content is a Grid with at least two column definitions.
        /// </summary>
        private void ToggleMenu_Click(object sender, RoutedEventArgs e)
        {
            // clicked from the grid
            var content = Content as Grid;

            // The current width of column 0 decides the direction, so each click toggles between
            // the 0/0 and the 215/5 layout, and coll shows the arrow for the next action.
            if (content.ColumnDefinitions[0].Width.Value > 0)
            {
                content.ColumnDefinitions[0].Width = new GridLength(0);
                content.ColumnDefinitions[1].Width = new GridLength(0);
                coll.Content = "->";
            }
            else
            {
                content.ColumnDefinitions[0].Width = new GridLength(215);
                content.ColumnDefinitions[1].Width = new GridLength(5);
                coll.Content = "<-";
            }
        }
        
        // METODO HELPER PER CONTROLLARE SE È SELEZIONATA UNA GARA
        private bool ControllaGaraSelezionata()
        {
            // A zero year or number means no competition has been chosen. The caller gets false
            // and must stop, because LeggiGara would otherwise query with these zero values.
            if (annoselezionato == 0 || garaselezionata == 0)
            {
                MessageBox.Show("Nessuna gara selezionata.\nSeleziona prima una gara per continuare.", 
                               "Attenzione", 
                               MessageBoxButton.OK, 
                               MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The body is empty, so whatever event is wired to it has no effect.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        // PROGRAMMA
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Controllo se è selezionata una gara
            if (!ControllaGaraSelezionata())
                return;
                
            // Loads the competition again right before navigation so the page reads fresh values
            // from glo.
            LeggiGara(annoselezionato, garaselezionata);
            var uri = new Uri("GestGareC_View;component/Programma.xaml", UriKind.Relative);
            try
            {
                // The relative pack URI points to a page in the GestGareC_View assembly. When the
                // check fails, nothing happens and no message is shown.
                if (uri.IsWellFormedOriginalString())
                {
                    // If the frame already shows this page, it is refreshed so it reads the new
                    // glo values. Otherwise the frame navigates to it.
                    if (pagine.CurrentSource == uri)
                    {
                        pagine.NavigationService.Refresh();
                    }
                    else
                    {
                        pagine.Navigate(uri);
                    }
                }
            }
            catch (IOException error)
            {
                // Only IOException, for example a page resource that cannot be loaded, is turned
                // into a message; other exceptions propagate.
                MessageBox.Show(error.Message);
            }
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            // Controllo se è selezionata una gara
            if (!ControllaGaraSelezionata())
                return;
                
            // Same sequence as the Programma command: check, reload, then refresh or navigate,
            // here to the registrations page.
            LeggiGara(annoselezionato, garaselezionata);
            var uri = new Uri("GestGareC_View;component/Iscrizioni.xaml", UriKind.Relative);
            try
            {
                if (uri.IsWellFormedOriginalString())
                {
                    if (pagine.CurrentSource == uri)
                    {
                        pagine.NavigationService.Refresh();
                    }
                    else
                    {
                        pagine.Navigate(uri);
                    }
                }
            }
            catch (IOException error)
            {
                MessageBox.Show(error.Message);
            }
        }

        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            // Controllo se è selezionata una gara
            if (!ControllaGaraSelezionata())
                return;
                
            // Reloads the competition and opens or refreshes the team composition page.
            LeggiGara(annoselezionato, garaselezionata);
            var uri = new Uri("GestGareC_View;component/ComposizioneSquadre.xaml", UriKind.Relative);
            try
            {
                if (uri.IsWellFormedOriginalString())
                {
                    if (pagine.CurrentSource == uri)
                    {
                        pagine.NavigationService.Refresh();
                    }
                    else
                    {
                        pagine.Navigate(uri);
                    }
                }
            }
            catch (IOException error)
            {
                MessageBox.Show(error.Message);
            }
        }

        private void MenuItem_Click_4(object sender, RoutedEventArgs e)
        {
            // Calls LeggiGara with annoselezionato and garaselezionata as they are, with no
            // ControllaGaraSelezionata step first, then shows the SitSquadreGriglia page in the
            // frame.
            LeggiGara(annoselezionato, garaselezionata);
            var uri = new Uri("GestGareC_View;component/SitSquadreGriglia.xaml", UriKind.Relative);
            try 
            { 
                if (uri.IsWellFormedOriginalString()) 
                { 
                    if (pagine.CurrentSource == uri) 
                    { 
                        pagine.NavigationService.Refresh(); 
                    } 
                    else 
                    { 
                        pagine.Navigate(uri); 
                    } 
                } 
            }
            catch (IOException error) 
            { 
                MessageBox.Show(error.Message); 
            }
        }

        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
        {
            // Controllo se è selezionata una gara
            if (!ControllaGaraSelezionata())
                return;
                
            // Reloads the competition and opens or refreshes the results page.
            LeggiGara(annoselezionato, garaselezionata);
            var uri = new Uri("GestGareC_View;component/Risultati.xaml", UriKind.Relative);
            try
            {
                if (uri.IsWellFormedOriginalString())
                {
                    if (pagine.CurrentSource == uri)
                    {
                        pagine.NavigationService.Refresh();
                    }
                    else
                    {
                        pagine.Navigate(uri);
                    }
                }
            }
            catch (IOException error)
            {
                MessageBox.Show(error.Message);
            }
        }

        private void MenuItem_Click_6(object sender, RoutedEventArgs e)
        {
            // Controllo se è selezionata una gara
            if (!ControllaGaraSelezionata())
                return;
                
            // Reloads the competition and opens or refreshes the rankings page.
            LeggiGara(annoselezionato, garaselezionata);
            var uri = new Uri("GestGareC_View;component/Classifiche.xaml", UriKind.Relative);
            try
            {
                if (uri.IsWellFormedOriginalString())
                {
                    if (pagine.CurrentSource == uri)
                    {
                        pagine.NavigationService.Refresh();
                    }
                    else
                    {
                        pagine.Navigate(uri);
                    }
                }
            }
            catch (IOException error)
            {
                MessageBox.Show(error.Message);
            }
        }

        private void MenuItem_Click_7(object sender, RoutedEventArgs e)
        {
            // Controllo se è selezionata una gara
            if (!ControllaGaraSelezionata())
                return;
                
            // Reloads the competition and opens or refreshes the print page.
            LeggiGara(annoselezionato, garaselezionata);
            var uri = new Uri("GestGareC_View;component/Stampe.xaml", UriKind.Relative);
            try
            {
                if (uri.IsWellFormedOriginalString())
                {
                    if (pagine.CurrentSource == uri)
                    {
                        pagine.NavigationService.Refresh();
                    }
                    else
                    {
                        pagine.Navigate(uri);
                    }
                }
            }
            catch (IOException error)
            {
                MessageBox.Show(error.Message);
            }
        }

        /// <summary>
        /// Colours the tracking grid and then stops the timer, so each start of TimerColora
        /// produces exactly one pass.
        /// </summary>
        private void timerColora_Tick(object sender, EventArgs e)
        {
            _90_coloraTracking();
            TimerColora.Stop();
        }

        /// <summary>
        /// Colours the cells of dgTracking whose text is "OK": green in the row at index 1
        /// (registrations) and cyan in the row at index 2 (composition). It needs at least three
        /// items in the grid, because it indexes Items[1] and Items[2] directly. Cells with other
        /// text keep their current background.
        /// </summary>
        private void _90_coloraTracking()
        {
            string stringa = "";

            for (int riga = 1; riga <= 2; riga++)
            {
                DataRowView rowView = (DataRowView)dgTracking.Items[riga];
                // ContainerFromIndex gives null for a row whose container has not been generated
                // yet; such a row is skipped below.
                DataGridRow row = (DataGridRow)dgTracking.ItemContainerGenerator.ContainerFromIndex(riga);

                Style style = new Style(typeof(DataGridCell));
                style.Setters.Add(new Setter(OpacityProperty, 0.0));

                if (row != null)
                {
                    // Column 0 is never coloured. The same index selects both the DataRowView
                    // value and the grid cell, so grid columns must be in the same order as the
                    // view's columns.
                    for (int column = 1; column < dgTracking.Columns.Count; column++)
                    {
                        stringa = rowView[column].ToString();
                        DataGridCell cell = GetCell(row, column);

                        // 1° linea = Iscrizioni
                        if (cell != null)
                        {
                            // Both conditions are checked with the non-short-circuit &, so a given
                            // cell can match at most one of the two colour branches.
                            if (stringa == "OK" & riga == 1) cell.Background = Brushes.LightGreen;
                        }

                        // 2° linea = Composizione
                        if (cell != null)
                        {
                            if (stringa == "OK" & riga == 2) cell.Background = Brushes.Cyan;
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Returns the cell of a generated row at a column index, or null if the row is null or the
        /// cell container does not exist.
        /// </summary>
        public DataGridCell GetCell(DataGridRow row, int columnIndex)
        {
            if (row == null) return null;

            // The cells presenter may not be in the visual tree yet; applying the row template
            // builds it so the second search can find it.
            var presenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                row.ApplyTemplate();
                presenter = FindVisualChild<DataGridCellsPresenter>(row);
            }

            // The presenter generates one container per column, so the column index maps straight
            // to a DataGridCell.
            return presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
        }

        /// <summary>
        /// Searches the visual tree below parent depth first, checking each child before its
        /// descendants, and returns the first element of type T. It returns default(T), which is
        /// null for these reference types, when there is none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    return child as T;
                var childResult = FindVisualChild<T>(child);
                if (childResult != null)
                    return childResult;
            }
            return default(T);
        }

        #region Gestione Menu Toolbar

        // GESTIONE CENTRALINE
        private void MenuItem_Click_8(object sender, RoutedEventArgs e)
        {
            // Opens or refreshes the GestioneCentraline page directly, without a selection check
            // or LeggiGara, so glo is left as it is.
            var uri = new Uri("GestGareC_View;component/GestioneCentraline.xaml", UriKind.Relative);
            try 
            { 
                if (uri.IsWellFormedOriginalString()) 
                { 
                    if (pagine.CurrentSource == uri) 
                    { 
                        pagine.NavigationService.Refresh(); 
                    } 
                    else 
                    { 
                        pagine.Navigate(uri); 
                    } 
                } 
            }
            catch (IOException error) 
            { 
                MessageBox.Show(error.Message); 
            }
        }

        // ESCI
        private void MenuItem_Click_9(object sender, RoutedEventArgs e)
        {
            // Only the top-level items of menu_tree are scanned, and the header must match "Esci"
            // exactly, with case and spaces, through string ==. A nested or renamed item is not
            // found and the click does nothing.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Esci")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                // Selecting the item first lets the double-click handler read the selection as
                // well as the event source.
                foundItem.IsSelected = true;
                // Builds a left-button double-click with timestamp 0 and this item as Source, so
                // menu_tree_MouseDoubleClick treats it as if the user had double-clicked the item.
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                // The handler is called directly, not raised as a routed event, so only this
                // handler runs.
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // HOME PAGE
        private void MenuItem_Click_10(object sender, RoutedEventArgs e)
        {
            // Same lookup and simulated double-click as the Esci command, for the "Home Page"
            // item.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Home Page")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // NUOVA GARA
        private void MenuItem_Click_11(object sender, RoutedEventArgs e)
        {
            // Looks up the "Nuova Gara" top-level item and passes it to the tree's double-click
            // handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Nuova Gara")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // CERCA GARA
        private void MenuItem_Click_12(object sender, RoutedEventArgs e)
        {
            // Looks up the "Cerca Gara" top-level item and passes it to the tree's double-click
            // handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Cerca Gara")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        /// <summary>
        /// Searches the whole item tree depth first, checking each item before its children.
        /// Headers are compared after trimming and ignoring case, so " home page " matches "Home
        /// Page". It returns the first match, or null.
        /// </summary>
        private TreeViewItem FindTreeViewItemRecursively(ItemsControl parent, string header)
        {
            foreach (var item in parent.Items)
            {
                if (item is TreeViewItem tvi)
                {
                    if (string.Equals(tvi.Header.ToString().Trim(), header.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return tvi;
                    }

                    var child = FindTreeViewItemRecursively(tvi, header);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }

            return null;
        }

        //CLASSIFICHE GARA IN CORSO
        private void MenuItem_Click_13(object sender, RoutedEventArgs e)
        {
            // Controllo se è selezionata una gara
            if (!ControllaGaraSelezionata())
                return;
                
            // The wait cursor covers the competition reload and the creation of the window. Show
            // returns without waiting for the window to close, so the arrow comes back once the
            // window is shown.
            Cursor = Cursors.Wait;
            LeggiGara(annoselezionato, garaselezionata);
            // SitSquadreGriglia is opened here as a separate window rather than as a page in
            // pagine, so it can stay open beside the main window.
            SitSquadreGriglia sit = new SitSquadreGriglia();
            sit.Show();
            Cursor = Cursors.Arrow;
        }

        // PREMI 
        private void MenuItem_Click_14(object sender, RoutedEventArgs e)
        {
            // Controllo se è selezionata una gara
            if (!ControllaGaraSelezionata())
                return;
                
            // Reloads the competition and opens or refreshes the prizes page.
            LeggiGara(annoselezionato, garaselezionata);
            var uri = new Uri("GestGareC_View;component/Premi.xaml", UriKind.Relative);
            try
            {
                if (uri.IsWellFormedOriginalString())
                {
                    if (pagine.CurrentSource == uri)
                    {
                        pagine.NavigationService.Refresh();
                    }
                    else
                    {
                        pagine.Navigate(uri);
                    }
                }
            }
            catch (IOException error)
            {
                MessageBox.Show(error.Message);
            }
        }

        // FINE GARA 
        private void MenuItem_Click_15(object sender, RoutedEventArgs e)
        {
            // Controllo se è selezionata una gara
            if (!ControllaGaraSelezionata())
                return;
                
            // Reloads the competition and opens or refreshes the end-of-competition page.
            LeggiGara(annoselezionato, garaselezionata);
            var uri = new Uri("GestGareC_View;component/FineGara.xaml", UriKind.Relative);
            try
            {
                if (uri.IsWellFormedOriginalString())
                {
                    if (pagine.CurrentSource == uri)
                    {
                        pagine.NavigationService.Refresh();
                    }
                    else
                    {
                        pagine.Navigate(uri);
                    }
                }
            }
            catch (IOException error)
            {
                MessageBox.Show(error.Message);
            }
        }

        // INTERFACCIA CAMPI 
        private void MenuItem_Click_16(object sender, RoutedEventArgs e)
        {
            // The header looked up is "Monitor Campi", so a change to that item's text breaks this
            // command without any error.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Monitor Campi")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // GESTIONE LIVE
        private void MenuItem_Click_17(object sender, RoutedEventArgs e)
        {
            // Looks up the "Gestione Live" top-level item and passes it to the tree's double-click
            // handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Gestione Live")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // GESTGARE VS
        private void MenuItem_Click_18(object sender, RoutedEventArgs e)
        {
            // Looks up the "GestGare VS" top-level item and passes it to the tree's double-click
            // handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "GestGare VS")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // GESTPREMI
        private void MenuItem_Click_19(object sender, RoutedEventArgs e)
        {
            // Looks up the "GestPremi" top-level item and passes it to the tree's double-click
            // handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "GestPremi")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // IOL
        private void MenuItem_Click_20(object sender, RoutedEventArgs e)
        {
            // Looks up the "IOL" top-level item and passes it to the tree's double-click handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "IOL")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }


        // UTILITA
        private void MenuItem_Click_21(object sender, RoutedEventArgs e)
        {
            // The header "Utilità" includes the accented character, and the comparison is exact,
            // so the tree item must be spelled the same way.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Utilità")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // PIU GARE
        private void MenuItem_Click_22(object sender, RoutedEventArgs e)
        {
            // Looks up the "Classifica su più gare" top-level item, with its accent, and passes it
            // to the tree's double-click handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Classifica su più gare")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // ALLINEA QUARIZA
        private void MenuItem_Click_23(object sender, RoutedEventArgs e)
        {
            // Looks up the "Allinea Quariza" top-level item and passes it to the tree's
            // double-click handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Allinea Quariza")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // IMPOSTAZIONI
        private void MenuItem_Click_24(object sender, RoutedEventArgs e)
        {
            // Looks up the "Impostazioni" top-level item and passes it to the tree's double-click
            // handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Impostazioni")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }

        // TABELLE
        private void MenuItem_Click_25(object sender, RoutedEventArgs e)
        {
            // Looks up the "Tabelle" top-level item and passes it to the tree's double-click
            // handler.
            TreeViewItem foundItem = null;

            foreach (var item in menu_tree.Items)
            {
                TreeViewItem tvi = item as TreeViewItem;

                if (tvi != null && tvi.Header.ToString() == "Tabelle")
                {
                    foundItem = tvi;
                    break;
                }
            }

            if (foundItem != null)
            {
                foundItem.IsSelected = true;
                MouseButtonEventArgs eventArgs = new System.Windows.Input.MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, System.Windows.Input.MouseButton.Left)
                {
                    RoutedEvent = Control.MouseDoubleClickEvent,
                    Source = foundItem
                };
                menu_tree_MouseDoubleClick(menu_tree, eventArgs);
            }
        }
        #endregion

    }
}
