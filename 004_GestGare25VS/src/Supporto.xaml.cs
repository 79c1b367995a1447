/*
 * A WPF window that lists the ID and DESCRIZIONE rows of one table in the visgare schema, named by
 * the constructor, and lets the user filter, add, edit and delete them. Window_Loaded fills the
 * grid through LoadTable. SetRowGrid then moves the form between a browse state, with the grid
 * enabled and the description locked, and an entry state, with the grid locked and the description
 * and save button enabled. SalvaDati reads btnAggiungi.IsEnabled to choose between insert and
 * update, and ID_Tab carries the current row's ID through selection, save, cancel and delete. The
 * inCarica flag mutes selection and validation events during loads, and inModifica becomes the
 * DialogResult, so the opener learns whether anything was saved or deleted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using GestGare25_VS.Class;
using System.Windows.Media;
using GestGareC_Controller;
using System.Data;

namespace GestGare25_VS
{
    /// <summary>
    /// Interaction logic for Supporto.xaml
    /// </summary>
    public partial class Supporto : System.Windows.Window
    {
        /// <summary>
        /// ID of the row shown in the detail area. A value of 0 means no stored row, as in entry
        /// mode after SetRowGrid(-1) or during an insert before LAST_INSERT_ID is read. SalvaDati
        /// uses it both to exclude the row itself from the duplicate check and as the key of the
        /// UPDATE.
        /// </summary>
        public int ID_Tab { get; set; }

        /// <summary>
        /// Becomes true after any successful save or delete and is handed to DialogResult when the
        /// window closes, so it reports whether the table changed during this session.
        /// </summary>
        private bool inModifica = false;
        /// <summary>
        /// While true, dbGrid1_SelectionChanged and Validation_Error return at once. The
        /// constructor sets it and Window_Loaded clears it at the end. SalvaDati and DeleteDati
        /// raise it around their reloads, so reselecting rows does not refill the details or change
        /// the error count.
        /// </summary>
        bool inCarica;
        /// <summary>
        /// Table returned by the last LoadTable query. txtFilter_TextChanged builds its filtered
        /// views from it, so it must hold ID in column 0 and DESCRIZIONE in column 1.
        /// </summary>
        private DataTable ds1 = new DataTable();
        /// <summary>
        /// Filtered view, recreated on each filter change; Window_Closing disposes both it and ds1.
        /// </summary>
        private DataView dataView1 = new DataView();

        /// <summary>
        /// Validation source for the detail panel. As IDataErrorInfo it reports the message
        /// "Insert" for the Descrizione column when that property is null or empty, and it never
        /// reports an object-level error.
        /// </summary>
        public class Employee : IDataErrorInfo
        {
            public string Descrizione
            {
                get;
                set;
            }
            public string Error
            {
                get
                {
                    return null;
                }
            }

            /// <summary>
            /// Bindings that report data errors query this indexer by property name. Only
            /// "Descrizione" is checked; every other name yields null, which means valid.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    string result = null;
                    if (columnName == "Descrizione")
                    {
                        if (string.IsNullOrEmpty(this.Descrizione)
                             || this.Descrizione.Length < 1)
                            result = "Insert";
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Count of active validation errors, raised and lowered by Validation_Error;
        /// Confirm_CanExecute allows the command only while the count is 0.
        /// </summary>
        private int _errors = 0;
        /// <summary>
        /// Instance set as the DataContext of grid_EmployeeData in Window_ContentRendered and
        /// ControllaCampi, and replaced by a fresh one in Confirm_Executed.
        /// </summary>
        private Employee _employee = new Employee();

        /// <summary>
        /// Table name, joined after "visgare." in every SELECT, INSERT, UPDATE and DELETE, and
        /// compared against fixed names to choose table-specific behaviour.
        /// </summary>
        private string sTABELLA = "";
        /// <summary>
        /// Text appended to "Gestione " or "Management " in lblTitle, alone or with a suffix for
        /// the current mode.
        /// </summary>
        private string sTITLE = "";

        /// <summary>
        /// inCarica is raised before InitializeComponent, so selection and validation events fired
        /// while the window is built and loaded are ignored until Window_Loaded clears the flag.
        /// </summary>
        public Supporto(string SelTABELLA, string SelTITLE)
        {
            sTABELLA = SelTABELLA;
            sTITLE = SelTITLE;
            this.ID_Tab = 0;
            this.inCarica = true;
            InitializeComponent();

            // When App.iLingua is 4 the Italian captions are used, otherwise English; the same
            // test is repeated for every message and title in the window.
            if (App.iLingua == 4)
                this.lblTitle.Content = "Gestione " + this.sTITLE;
            else
                this.lblTitle.Content = "Management " + this.sTITLE;
        }
        //----------------------------------------------------------------
        // CARICA DATI
        //----------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before Window_ContentRendered. It loads the rows, sets the captions and leaves
            // the clear-filter button off because the filter starts empty.
            LoadTable(true);
            SettaLingua();
            btnClear.IsEnabled = false;
            btnClear.Background = (Brush)this.FindResource("Button_Disable");
            // From here on, selection changes refill the description through
            // dbGrid1_SelectionChanged.
            inCarica = false;
        }

        private void Window_ContentRendered(object sender, System.EventArgs e)
        {
            // Binding _employee here makes it the object ControllaCampi reads. SetRowGrid is run
            // again so that the first row, or entry mode for an empty table, is applied with
            // inCarica already false.
            grid_EmployeeData.DataContext = _employee;
            if (dbGrid1.Items.Count > 0)
                SetRowGrid(0);
            else
                SetRowGrid(-1);

            // Above level 1 every editing button is hidden, leaving only filtering and browsing.
            // The F2 and F12 keys and the Delete key in the grid make their own level checks.
            if (App.USER_LEVEL > 1)
            {
                btnAggiungi.Visibility = Visibility.Hidden;
                btnModifica.Visibility = Visibility.Hidden;
                btnElimina.Visibility = Visibility.Hidden;
                btnOK.Visibility = Visibility.Hidden;
                btnAnnulla.Visibility = Visibility.Hidden;
            }
            txtFilter.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs however the window closes, including after Escape or btnChiudi has already set
            // DialogResult, so the reported value is the same on every path.
            this.DialogResult = this.inModifica;
            this.ds1.Dispose();
            this.dataView1.Dispose();
        }
        //
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keys are matched by the upper-cased Key enum name, so Escape matches "ESCAPE". Each
            // shortcut acts only when the matching button is enabled, which ties it to the current
            // browse or entry state.
            switch (e.Key.ToString().ToUpper())
            {
                case "F2":                              // AGGIUNGI
                    if (this.btnAggiungi.IsEnabled)
                    {
                        // The level is tested here because, for other levels, the button is only
                        // hidden, and a hidden button keeps IsEnabled true.
                        if (App.USER_LEVEL == 1)
                            this.AggiungiNuovo();
                    }
                    break;

                // F4 is matched but does nothing.
                case "F4":
                    break;

                case "F8":                              // PULISCI
                    if (this.btnClear.IsEnabled)
                    {
                        this.txtFilter.Text = "";
                        this.btnClear.IsEnabled = false;
                        this.btnClear.Background = (Brush)this.FindResource("Button_Disable");
                    }
                    break;

                // Same path as btnOK_Click plus a level check. Focus then moves to btnAggiungi,
                // replacing whatever focus SalvaDati left.
                case "F12":                             // SALVA DATI
                    if (this.btnOK.IsEnabled)
                    {
                        if (App.USER_LEVEL == 1)
                        {
                            if (this.ControllaCampi())
                            {
                                this.SalvaDati();
                                this.btnAggiungi.Focus();
                            }
                        }
                    }
                    break;

                case "ESCAPE":                          // CHIUDI
                    // In WPF, setting DialogResult closes the window, which then runs
                    // Window_Closing.
                    this.DialogResult = this.inModifica;
                    break;
            }
        }

        /// <summary>
        /// Clears the description and focuses it for typing a new entry; ID_Tab is left untouched.
        /// </summary>
        private void SetFields()
        {
            this.txtDescizione.Text = "";
            this.txtDescizione.Focus();
        }

        //----------------------------------------------------------------
        // CARICA DATI
        //----------------------------------------------------------------
        private void LoadTable(bool IMPOSTA)
        {
            // The wait cursor is reset on both the success path and the exception path, since the
            // finally block is empty.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Called before every query method in this window, ahead of EseguiQuery_VS here.
                UserController.ConnessioneDB_VS();

                // Column order matters, because SettaDettagli and the ID searches read Row[0] as
                // the ID and Row[1] as the description. Rows come sorted by description, so the
                // position of a saved row changes with its text.
                string sSQL = " SELECT T1.ID,T1.DESCRIZIONE " +
                              " FROM visgare." + this.sTABELLA + " T1 ORDER BY T1.DESCRIZIONE";
                

                // The grid is rebound to the new table's unfiltered default view, so text still in
                // txtFilter is no longer applied until that text changes.
                this.ds1 = UserController.EseguiQuery_VS(sSQL);
                this.dbGrid1.ItemsSource = this.ds1.DefaultView;

                // With rows, the first one is selected and shown; an empty table goes straight to
                // entry mode for a new item.
                if (this.dbGrid1.Items.Count > 0)
                    this.SetRowGrid(0);
                else
                    this.SetRowGrid(-1);

                // Count of the unfiltered rows; txtFilter_TextChanged replaces it with the
                // filtered count.
                this.lblCount.Content = this.dbGrid1.Items.Count;
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message.ToString(), "Load Table DB SUPPORT", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
            finally
            { }
        }
        //
        private void dbGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during loads, and also when the selection becomes empty, for example while
            // SelectRowByIndex clears it before picking a row.
            if (inCarica) return;
            
            DataRowView rowview = this.dbGrid1.SelectedItem as DataRowView;
            if (rowview == null) return;
            
            this.SettaDettagli(rowview);
        }
        //
        private void dbGrid1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The Delete key in the grid is refused above level 1. Otherwise it asks for
            // confirmation in the current language and calls DeleteDati, which works on the
            // selected row.
            if (App.USER_LEVEL > 1) return;

            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (App.iLingua == 4)
                {
                    if (MessageBox.Show("Eliminare la voce selezionata?", "Elimina Voce", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                    this.DeleteDati();
                }
                else
                {
                    if (MessageBox.Show("Delete the selected item?", "Eliminate Voice", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                    this.DeleteDati();
                }
            }
        }
        //
        private void SettaDettagli(DataRowView rowview)
        {
            // Row[1] is DESCRIZIONE and Row[0] is ID, following the column order of LoadTable's
            // SELECT. The ID is parsed from its text, so it must be an integer.
            this.txtDescizione.Text = rowview.Row[1].ToString();
            this.ID_Tab = Convert.ToInt32(rowview.Row[0].ToString());
        }
        //
        private void SetRowGrid(int Index)
        {
            // An Index below 0 switches to entry mode: ID_Tab becomes 0, the grid and filter are
            // locked, save and cancel are enabled, and the description is cleared and focused. Any
            // other Index must be a valid position in dbGrid1.Items. That row is selected and
            // shown, the form returns to browse mode and the grid takes focus.
            if (Index < 0)
            {
                this.btnAggiungi.IsEnabled = true;
                this.btnAggiungi.Background = (Brush)this.FindResource("Button_Enabled_Red");
                this.btnModifica.IsEnabled = false;
                this.btnModifica.Background = (Brush)this.FindResource("Button_Disable");
                this.btnElimina.IsEnabled = false;
                this.btnElimina.Background = (Brush)this.FindResource("Button_Disable");
                this.btnOK.IsEnabled = true;
                this.btnOK.Background = (Brush)this.FindResource("Button_Enabled_Orange");
                this.btnOK.Foreground = new SolidColorBrush(Colors.Blue);
                this.btnAnnulla.IsEnabled = true;
                this.btnAnnulla.Background = (Brush)this.FindResource("Button_Enabled_Blue");
                this.txtFilter.IsEnabled = false;
                this.txtDescizione.IsEnabled = true;
                this.dbGrid1.IsEnabled = false;

                // Setting ID_Tab to 0 is what makes btnAnnulla_Click return to entry mode rather
                // than to a row.
                this.ID_Tab = 0;
                this.SetFields();
            }
            else
            {
                this.dbGrid1.IsEnabled = true;
                // The row is selected before its details are read, because SettaDettagli works on
                // the grid's SelectedItem. ID_Tab is assigned inside SettaDettagli and set again
                // just below from the same column.
                SelectRowByIndex(this.dbGrid1, Index);
                DataRowView rowview = this.dbGrid1.SelectedItem as DataRowView;
                this.SettaDettagli(rowview);
                this.ID_Tab = Convert.ToInt32(rowview.Row[0].ToString());

                this.btnAggiungi.IsEnabled = true;
                this.btnAggiungi.Background = (Brush)this.FindResource("Button_Enabled_Red");
                this.btnModifica.IsEnabled = true;
                this.btnModifica.Background = (Brush)this.FindResource("Button_Enabled_Blue");
                this.btnElimina.IsEnabled = true;
                this.btnElimina.Background = (Brush)this.FindResource("Button_Enabled_Blue");
                this.btnOK.IsEnabled = false;
                this.btnOK.Background = (Brush)this.FindResource("Button_Disable");
                this.btnOK.Foreground = new SolidColorBrush(Colors.White);
                this.btnAnnulla.IsEnabled = false;
                this.btnAnnulla.Background = (Brush)this.FindResource("Button_Disable");
                this.txtFilter.IsEnabled = true;
                this.txtDescizione.IsEnabled = false;

                this.dbGrid1.Focus();
            }
        }
        //
        public static void SelectRowByIndex(DataGrid dataGrid, int rowIndex)
        {
            // Clears any cell or row selection first, so that only the requested row ends up
            // selected, whatever SelectionUnit and SelectionMode the grid uses. rowIndex must lie
            // within Items, or the indexer throws.
            if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                dataGrid.SelectedCells.Clear();
            if (dataGrid.SelectionMode == DataGridSelectionMode.Single)
                dataGrid.SelectedItem = null;
            else
                dataGrid.SelectedItems.Clear();

            var item = dataGrid.Items[rowIndex];
            dataGrid.SelectedItem = item;
            // With row virtualization the container may not exist yet. ScrollIntoView brings the
            // item into view so that a container can be generated, and then the lookup is
            // repeated.
            DataGridRow row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row == null)
            {
                dataGrid.ScrollIntoView(item);
                row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            }
        }
        /// <summary>
        /// Sets every caption either for App.iLingua 4 or for English. Columns[1] is expected to be
        /// the description column, so the grid needs at least two columns.
        /// </summary>
        private void SettaLingua()
        {
            if (App.iLingua == 4)
            {
                this.Title = "Gestione Tabelle di Supporto";

                this.lblFiltra.Content = "Filtra:";
                this.btnClear.Content = "Pulisci   F8";
                this.lblTitleCount.Content = "Totale Voci:";

                this.lblNome.Content = "Descrizione:";
                this.dbGrid1.Columns[1].Header = "DESCRIZIONE";

                this.btnAggiungi.Content = "Nuovo  F2";
                this.btnModifica.Content = "Modifica";
                this.btnElimina.Content = "Elimina";
                this.btnOK.Content = "Salva Dati  F12";
                this.btnAnnulla.Content = "Annulla";

                this.btnChiudi.Content = "Chiudi  ESC";
            }
            else
            {
                this.Title = "Support Table Management";

                this.lblFiltra.Content = "Filter:";
                this.btnClear.Content = "Clean up   F8";
                this.lblTitleCount.Content = "Total Voices:";

                this.lblNome.Content = "Description:";
                this.dbGrid1.Columns[1].Header = "DESCRIPTION";

                this.btnAggiungi.Content = "New  F2";
                this.btnModifica.Content = "Edit";
                this.btnElimina.Content = "Delete";
                this.btnOK.Content = "Save Data  F12";
                this.btnAnnulla.Content = "Cancel";

                this.btnChiudi.Content = "Close  ESC";
            }
        }

        /// <summary>
        /// Same as F2, but without a level check; for levels above 1 the button is hidden.
        /// </summary>
        private void btnAggiungi_Click(object sender, RoutedEventArgs e)
        {
            this.AggiungiNuovo();
        }
        //
        private void btnModifica_Click(object sender, RoutedEventArgs e)
        {
            // Edit mode differs from entry mode in one detail that SalvaDati depends on.
            // btnAggiungi is disabled here, which turns the save into an UPDATE of ID_Tab instead
            // of an INSERT. ID_Tab and the description keep the selected row's values, and without
            // a selected row only a warning is shown.
            DataRowView rowview = this.dbGrid1.SelectedItem as DataRowView;
            if (rowview == null)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Nessuna riga selezionata", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                else
                    MessageBox.Show("No row selected", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
            else
            {
                if (App.iLingua == 4)
                    this.lblTitle.Content = "Gestione " + this.sTITLE + ": Modifica";
                else
                    this.lblTitle.Content = "Management " + this.sTITLE + ": Edit";

                this.btnAggiungi.IsEnabled = false;
                this.btnAggiungi.Background = (Brush)this.FindResource("Button_Disable");
                this.btnModifica.IsEnabled = false;
                this.btnModifica.Background = (Brush)this.FindResource("Button_Disable");
                this.btnElimina.IsEnabled = false;
                this.btnElimina.Background = (Brush)this.FindResource("Button_Disable");
                this.btnOK.IsEnabled = true;
                this.btnOK.Background = (Brush)this.FindResource("Button_Enabled_Orange");
                this.btnOK.Foreground = new SolidColorBrush(Colors.Blue);
                this.btnAnnulla.IsEnabled = true;
                this.btnAnnulla.Background = (Brush)this.FindResource("Button_Enabled_Blue");
                this.txtFilter.IsEnabled = false;
                this.txtDescizione.IsEnabled = true;
                this.dbGrid1.IsEnabled = false;
                this.txtDescizione.Focus();
            }
        }
        //
        private void btnElimina_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation in the current language; DeleteDati then decides whether the
            // selected row may be removed.
            if (App.iLingua == 4)
            {
                if (MessageBox.Show("Eliminare la voce selezionata?", "Elimina Voce", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                this.DeleteDati();
            }
            else
            {
                if (MessageBox.Show("Delete the selected item?", "Eliminate Voice", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                this.DeleteDati();
            }
        }
        //
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Saves only when ControllaCampi finds a description on the bound Employee.
            if (ControllaCampi()) this.SalvaDati();
        }
        //
        private void btnAnnulla_Click(object sender, RoutedEventArgs e)
        {
            // Restores the plain title, then leaves entry or edit mode by reselecting the row
            // whose ID is in ID_Tab. After AggiungiNuovo, ID_Tab still holds the row selected
            // before, so cancelling returns there. An ID_Tab of 0, an empty grid or a failure
            // while reading IDs goes to entry mode. If no row has that ID, the loop ends and the
            // form stays as it is.
            if (App.iLingua == 4)
                this.lblTitle.Content = "Gestione " + this.sTITLE;
            else
                this.lblTitle.Content = "Management " + this.sTITLE;
            try
            {
                if ((this.dbGrid1.Items.Count > 0) && (this.ID_Tab > 0))
                {
                    for (int i = 0; i < this.dbGrid1.Items.Count; i++)
                    {
                        // Example: with ID_Tab 7 and rows whose IDs are 3, 7 and 12 in grid order,
                        // the match is at index 1 and SetRowGrid(1) shows it.
                        if (Convert.ToInt32(((DataRowView)this.dbGrid1.Items[i]).Row.ItemArray[0].ToString()) == this.ID_Tab)
                        {
                            this.SetRowGrid(i);
                            break;
                        }
                    }
                }
                else
                    this.SetRowGrid(-1);
            }
            catch (Exception)
            {
                this.SetRowGrid(-1);
            }
        }
        //
        private void btnChiudi_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window and reports through DialogResult whether anything was saved or
            // deleted.
            this.DialogResult = this.inModifica;
        }
        //
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // If the filter held text, emptying it fires txtFilter_TextChanged, which rebuilds the
            // unfiltered view; the button then stays off until new text is typed.
            this.txtFilter.Text = "";
            this.btnClear.IsEnabled = false;
            this.btnClear.Background = (Brush)this.FindResource("Button_Disable");
        }

        /// <summary>
        /// Entry mode for a new item, reached by F2 or btnAggiungi. btnAggiungi stays enabled,
        /// which SalvaDati reads as an INSERT. ID_Tab is left unchanged so that btnAnnulla_Click
        /// can return to the previous row.
        /// </summary>
        private void AggiungiNuovo()
        {
            if (App.iLingua == 4)
                this.lblTitle.Content = "Gestione " + this.sTITLE + ": Nuovo Inserimento";
            else
                this.lblTitle.Content = "Management " + this.sTITLE + ": New Insertion";

            // The filter is cleared first because txtFilter_TextChanged resets the buttons and the
            // grid; the settings below then override what it set.
            this.txtFilter.Text = "";
            this.btnAggiungi.IsEnabled = true;
            this.btnAggiungi.Background = (Brush)this.FindResource("Button_Enabled_Red");
            this.btnModifica.IsEnabled = false;
            this.btnModifica.Background = (Brush)this.FindResource("Button_Disable");
            this.btnElimina.IsEnabled = false;
            this.btnElimina.Background = (Brush)this.FindResource("Button_Disable");
            this.btnOK.IsEnabled = true;
            this.btnOK.Background = (Brush)this.FindResource("Button_Enabled_Orange");
            this.btnOK.Foreground = new SolidColorBrush(Colors.Blue);
            this.btnAnnulla.IsEnabled = true;
            this.btnAnnulla.Background = (Brush)this.FindResource("Button_Enabled_Blue");
            this.btnClear.IsEnabled = false;
            this.btnClear.Background = (Brush)this.FindResource("Button_Disable");
            this.dbGrid1.IsEnabled = false;
            this.txtFilter.IsEnabled = false;
            this.txtDescizione.IsEnabled = true;

            this.SetFields();
        }
        //
        //------------------------------------------------------------------------------------
        // Controlli Validazione
        //------------------------------------------------------------------------------------
        private bool ControllaCampi()
        {
            // The DataContext is set again here so that the check reads _employee. It tests
            // Employee.Descrizione, not txtDescizione.Text, so saving needs that property to be
            // non-empty.
            grid_EmployeeData.DataContext = _employee;
            bool empIsValid = true;

            if (string.IsNullOrEmpty(((Employee)grid_EmployeeData.DataContext).Descrizione))
                empIsValid = false;

            return empIsValid;
        }
        //
        //------------------------------------------------------------------------------------
        // INSERIMENTO O MODIFICA VOCE
        //------------------------------------------------------------------------------------
        private void SalvaDati()
        {
            // UltimoID keeps the saved row's ID across LoadTable, which rebinds the grid.
            long UltimoID = 0;
            string sSQL = "";

            //------------------------------------------------------------------------------------
            // Controlli
            //------------------------------------------------------------------------------------
            
            if (this.btnAggiungi.IsEnabled) 
                this.ID_Tab = 0;
            
            // An enabled btnAggiungi means a new item, so ID_Tab was reset to 0 above and the
            // duplicate check covers every row; in edit mode the edited row is excluded. Example:
            // editing ID 7 to "Rossa" counts the rows with ID<>7 and DESCRIZIONE LIKE 'Rossa'.
            sSQL = " where ID<>" + this.ID_Tab.ToString();
            sSQL += string.Format(" and DESCRIZIONE LIKE '{0}'", this.txtDescizione.Text.Replace("\\", "\\\\").Replace("'", "''"));

            // Any match means another row already has this description. The user is told, the text
            // box keeps focus and nothing is written.
            if (clsDB.SelectCountTable("visgare." + this.sTABELLA, sSQL) > 0)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Voce già presente! Inserire un altra voce.", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                else
                    MessageBox.Show("Voice already present! Insert another entry.", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);

                this.txtDescizione.Focus();
            }
            else
            {
                // In the INSERT and UPDATE below, backslashes are doubled before quotes become \',
                // and that order matters. Doubling afterwards would also double the backslash just
                // added and end the string literal at the quote.
                sSQL = "";
                DateTime CurrentDateTime = DateTime.Now;

                try
                {
                    UserController.ConnessioneDB_VS();
                    // Insert or update is decided again from btnAggiungi.IsEnabled, which
                    // AggiungiNuovo, SetRowGrid(-1) or btnModifica_Click set.
                    if (this.btnAggiungi.IsEnabled)
                    {
                        this.ID_Tab = 0;
                        sSQL = "INSERT INTO visgare." + this.sTABELLA + " (`DESCRIZIONE`)" +
                               "   VALUES('" + this.txtDescizione.Text.Replace("\\", "\\\\").Replace("'", "\\'") + "')  ";
                    }
                    else
                    {
                        sSQL = "UPDATE visgare." + this.sTABELLA + " SET DESCRIZIONE='" + this.txtDescizione.Text.Replace("\\", "\\\\").Replace("'", "\\'") + "'" +
                               " where id=" + this.ID_Tab.ToString() + "; ";
                    }

                    bool risultato = UserController.EseguiQueryGenerica_VS(sSQL);
                    // ID_Tab is 0 here only after an INSERT, since an update keeps the edited
                    // row's ID. In MySQL, LAST_INSERT_ID is per connection, so it returns the new
                    // row's ID only when it runs on the same connection as the INSERT.
                    if (this.ID_Tab == 0)
                    {
                        // trova l'ID dell'ultimo
                        sSQL = "SELECT LAST_INSERT_ID();";
                        DataTable ds = UserController.EseguiQuery_VS(sSQL);
                        this.ID_Tab = Convert.ToInt32(ds.Rows[0][0].ToString().Trim());

                        // The new ID must be in ID_Tab before these calls, because each inserts a
                        // default setup row keyed by this.ID_Tab. Other tables get no setup row.
                        if (sTABELLA == "TAB_CONFIGURAZIONE_CLASSIFICA")
                            SalvaDati_Setup_Classifica_Default();
                        else if (sTABELLA == "TAB_CONFIGURAZIONE_ORDINE_TIRO")
                            SalvaDati_Setup_OrdineTiro_Default();
                    }
                    // Set only after the write returned without an exception. The setup methods
                    // catch their own errors, so a failed setup insert still counts as a save
                    // here. A failed INSERT or UPDATE shows its message and leaves the form in its
                    // current mode.
                    this.inModifica = true;
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message.ToString(), "Save DB SUPPORT", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                finally
                { }

                if (App.iLingua == 4)
                    MessageBox.Show("Salvataggio Effettuato!", "Informazione", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                else
                    MessageBox.Show("Saving made!", "Information", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);

                UltimoID = this.ID_Tab;
                // inCarica mutes the selection events caused by the reload and by clearing the
                // filter, so SetRowGrid alone decides which row is shown.
                this.inCarica = true;
                // LoadTable first selects row 0, clearing the filter rebuilds the unfiltered view
                // if it held text, and the loop finally moves to the saved row. Example: after
                // inserting "Bianco" with new ID 15 among Azzurro and Rosso, the loop finds ID 15
                // at index 1 and calls SetRowGrid(1). If no row matches, the first row stays
                // selected.
                this.LoadTable(false);
                this.txtFilter.Text = "";
                this.btnClear.IsEnabled = false;
                this.btnClear.Background = (Brush)this.FindResource("Button_Disable");
                for (int i = 0; i < this.dbGrid1.Items.Count; i++)
                {
                    if (Convert.ToInt32(((DataRowView)this.dbGrid1.Items[i]).Row.ItemArray[0].ToString()) == UltimoID)
                    {
                        this.SetRowGrid(i);
                        break;
                    }
                }

                if (App.iLingua == 4)
                    this.lblTitle.Content = "Gestione " + this.sTITLE;
                else
                    this.lblTitle.Content = "Management " + this.sTITLE;

                this.btnAggiungi.Focus();
                this.inCarica = false;
            }
        }
        //
        //--------------------------------------------------------------------------
        // Inserisce i parametri di default sulla tabella: SETUP_CLASSIFICA
        //--------------------------------------------------------------------------
        private void SalvaDati_Setup_Classifica_Default()
        {
            // Default settings row in visgare.SETUP_CLASSIFICA for a new
            // TAB_CONFIGURAZIONE_CLASSIFICA entry, linked by ID_TAB_CONFIGURAZIONE_CLASSIFICA =
            // ID_Tab, so SalvaDati must have stored the new ID first. Errors are shown and
            // swallowed, so the caller cannot tell whether the row was written.
            string sSQL = "";

            byte GIALLO_R = 255;    // Colore Giallo
            byte GIALLO_G = 255;
            byte GIALLO_B = 255;
            byte GIALLO_A = 255;

            byte NERO_R = 0;        // Colore Nero
            byte NERO_G = 0;
            byte NERO_B = 0;
            byte NERO_A = 255;

            try
            {
                UserController.ConnessioneDB_VS();

                // Colors are stored as text: each _T column gets the GIALLO bytes in R;G;B;A
                // order, giving "255;255;255;255;", and each _S column gets the NERO bytes in
                // A;R;G;B order, giving "255;0;0;0;". The values must follow the column list in
                // count and order: the 22 color columns, then FREQUENZA 20, RITARDO_SCO 5000,
                // DET_SQUADRE and VIS_8SERIE 'NO', N_PRIMI 0, then the font settings.
                sSQL = "INSERT INTO visgare.SETUP_CLASSIFICA " +
                       " (`ID_TAB_CONFIGURAZIONE_CLASSIFICA`,`COLORE_TITOLO_T`,`COLORE_TITOLO_S`,`COLORE_TESTATA_T`,`COLORE_TESTATA_S`, " +
                       " `COLORE_TESTATA_CLASS_T`,`COLORE_TESTATA_CLASS_S`,`COLORE_SPECIALITA_T`,`COLORE_SPECIALITA_S`, " +
                       " `COLORE_POSIZIONE_T`,`COLORE_POSIZIONE_S`,`COLORE_PETTORALE_T`,`COLORE_PETTORALE_S`,   " +
                       " `COLORE_NOMINATIVO_T`,`COLORE_NOMINATIVO_S`,`COLORE_CATEGORIA_T`,`COLORE_CATEGORIA_S`,   " +
                       " `COLORE_TOTALI_T`,`COLORE_TOTALI_S`,`COLORE_SERIE_T`,`COLORE_SERIE_S`,`COLORE_PETTORALE_PREMIO_T`,`COLORE_PETTORALE_PREMIO_S`, " +
                       " `FREQUENZA`,`RITARDO_SCO`,`DET_SQUADRE`,`VIS_8SERIE`,`N_PRIMI`,  " +
                       " `CARATTERE_FONT`,`CARATTERE_DIMENSIONE`,`CARATTERE_GRASSETTO`,`CARATTERE_CORSIVO`,`FONT_AUTOMATICO`)  " +
                       " VALUES (" + this.ID_Tab.ToString() + ",'" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";','" +
                                     GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + ";','" +
                                     NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + ";'," +
                                     20.ToString() + "," + 5000.ToString() + ",'NO','NO'," + 0.ToString() + "," +
                                     " 'Arial', " + 12.ToString() + ", " + "'True', 'False', 'SI')";

                bool risultato = UserController.EseguiQueryGenerica_VS(sSQL);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message.ToString(), "Save SETUP_CLASSIFICA", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            finally
            { }
        }
        //
        //--------------------------------------------------------------------------
        // Inserisce i parametri di default sulla tabella: SETUP_ORDINE_TIRO
        //--------------------------------------------------------------------------
        private void SalvaDati_Setup_OrdineTiro_Default()
        {
            // Same pattern for visgare.SETUP_ORDINE_TIRO, keyed by
            // ID_TAB_CONFIGURAZIONE_ORDINE_TIRO = ID_Tab. Here the color strings carry no trailing
            // semicolon, and errors are likewise shown and swallowed.
            string sSQL = "";
            byte GIALLO_R = 255;    // Colore Giallo
            byte GIALLO_G = 255;
            byte GIALLO_B = 255;
            byte GIALLO_A = 255;

            byte NERO_R = 0;        // Colore Nero
            byte NERO_G = 0;
            byte NERO_B = 0;
            byte NERO_A = 255;

            try
            {
                UserController.ConnessioneDB_VS();

                // The values must match the column list in count and order: the 18 color columns
                // in alternating _T and _S pairs, then FREQUENZA, BATT_INI, BATT_FIN and
                // PRIMA_SERIE, then the font settings.
                sSQL = "INSERT INTO visgare.SETUP_ORDINE_TIRO " +
                       " (`ID_TAB_CONFIGURAZIONE_ORDINE_TIRO`,`COLORE_TITOLO_T`,`COLORE_TITOLO_S`,`COLORE_TESTATA_T`,`COLORE_TESTATA_S`, " +
                       " `COLORE_CAMPO_T`,`COLORE_CAMPO_S`,`COLORE_TESTATA_BATT_T`,`COLORE_TESTATA_BATT_S`, " +
                       " `COLORE_TESTATA_SQUADRA_T`,`COLORE_TESTATA_SQUADRA_S`,`COLORE_TESTATA_SERIE_T`,`COLORE_TESTATA_SERIE_S`, " +
                       " `COLORE_PETTORALE_T`,`COLORE_PETTORALE_S`,`COLORE_NOMINATIVO_T`,`COLORE_NOMINATIVO_S`,`COLORE_CATEGORIA_T`,`COLORE_CATEGORIA_S`,   " +
                       " `FREQUENZA`,`BATT_INI`,`BATT_FIN`,`PRIMA_SERIE`,  " +
                       " `CARATTERE_FONT`,`CARATTERE_DIMENSIONE`,`CARATTERE_GRASSETTO`,`CARATTERE_CORSIVO`,`FONT_AUTOMATICO`)  " +
                       " VALUES (" + this.ID_Tab.ToString() + ", " +
                               " '" + GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + "', " +
                               " '" + NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + "', " +
                               " '" + GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + "', " +
                               " '" + NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + "', " +
                               " '" + GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + "', " +
                               " '" + NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + "', " +
                               " '" + GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + "', " +
                               " '" + NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + "', " +
                               " '" + GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + "', " +
                               " '" + NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + "', " +
                               " '" + GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + "', " +
                               " '" + NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + "', " +
                               " '" + GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + "', " +
                               " '" + NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + "', " +
                               " '" + GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + "', " +
                               " '" + NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + "', " +
                               " '" + GIALLO_R.ToString() + ";" + GIALLO_G.ToString() + ";" + GIALLO_B.ToString() + ";" + GIALLO_A.ToString() + "', " +
                               " '" + NERO_A.ToString() + ";" + NERO_R.ToString() + ";" + NERO_G.ToString() + ";" + NERO_B.ToString() + "', " +
                               " 20, 1, 999, 'N0', " +
                               " 'Arial', 12, 'True', 'False', 'SI')";

                bool risultato = UserController.EseguiQueryGenerica_VS(sSQL);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message.ToString(), "Save SETUP_ORDINE_TIRO", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            finally
            { }
        }
        //
        private void Confirm_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Marks the event handled so that the command's availability is decided here alone: it
            // is enabled only while no validation error is active.
            e.CanExecute = this._errors == 0;
            e.Handled = true;
        }
        //
        private void Confirm_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Starts over with a new, empty Employee as the panel's DataContext; ControllaCampi
            // then fails until Descrizione is filled again.
            this._employee = new Employee();
            this.grid_EmployeeData.DataContext = _employee;
            e.Handled = true;
        }
        //
        private void Validation_Error(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            // Errors raised during loads are not counted. Added raises the counter, and any other
            // action lowers it.
            if (inCarica) return;
            if (e.Action == System.Windows.Controls.ValidationErrorEventAction.Added)
                _errors++;
            else
                _errors--;
        }
        //
        private void txtFilter_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // PageDown and Next share a Key value, as do PageUp and Prior, so both names are
            // compared. Tab, Enter, PageDown or PageUp moves focus to the description box.
            if ((e.Key.ToString() == "Next") || (e.Key.ToString() == "Tab") || (e.Key.ToString() == "Return"))
            {
                this.txtDescizione.Focus();
            }
            else if ((e.Key.ToString() == "PageUp") || (e.Key.ToString() == "Prior"))
            {
                this.txtDescizione.Focus();
            }
        }
        //
        private void txtFilter_GotFocus(object sender, RoutedEventArgs e)
        {
            // A yellow background marks the focused filter box; LostFocus restores white.
            txtFilter.Background = Brushes.Yellow;
        }

        private void txtFilter_LostFocus(object sender, RoutedEventArgs e)
        {
            txtFilter.Background = Brushes.White;
        }
        //
        internal static string EscapeRowFilterLike(string value)
        {
            // Makes a RowFilter LIKE pattern literal by wrapping each [, ], * and % in brackets;
            // other characters are copied unchanged. Example: "50%*" becomes "50[%][*]". value
            // must not be null.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '[' || c == ']' || c == '*' || c == '%')
                    sb.Append('[').Append(c).Append(']');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
        //
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A new view over ds1 is made on every text change and bound to the grid, replacing
            // the default view that LoadTable bound. Example: the filter "ro" gives DESCRIZIONE
            // LIKE '%ro%', which matches every description containing "ro".
            this.dataView1 = this.ds1.AsDataView();
            // Wildcard and bracket characters are bracketed so they match literally, and single
            // quotes are doubled so the text stays inside the RowFilter string literal.
            this.dataView1.RowFilter = string.Format(" DESCRIZIONE LIKE '%{0}%'", EscapeRowFilterLike(this.txtFilter.Text).Replace("'", "''"));

            this.dbGrid1.ItemsSource = this.dataView1;
            this.lblCount.Content = this.dbGrid1.Items.Count;

            // When rows match, the first is selected, and dbGrid1_SelectionChanged fills the
            // description unless inCarica is set. When none match, editing and the grid are
            // disabled and the description is cleared, but ID_Tab keeps the previous row's ID.
            if (this.dbGrid1.Items.Count > 0)
            {
                object item = this.dbGrid1.Items[0];
                this.dbGrid1.SelectedItem = item;
                this.dbGrid1.ScrollIntoView(item);

                this.btnAggiungi.IsEnabled = true;
                this.btnAggiungi.Background = (Brush)this.FindResource("Button_Enabled_Red");
                this.btnModifica.IsEnabled = true;
                this.btnModifica.Background = (Brush)this.FindResource("Button_Enabled_Blue");
                this.btnElimina.IsEnabled = true;
                this.btnElimina.Background = (Brush)this.FindResource("Button_Enabled_Blue");
                this.btnOK.IsEnabled = false;
                this.btnOK.Background = (Brush)this.FindResource("Button_Disable");
                this.btnOK.Foreground = new SolidColorBrush(Colors.White);
                this.btnAnnulla.IsEnabled = false;
                this.btnAnnulla.Background = (Brush)this.FindResource("Button_Disable");
                this.dbGrid1.IsEnabled = true;
            }
            else
            {
                this.btnAggiungi.IsEnabled = true;
                this.btnAggiungi.Background = (Brush)this.FindResource("Button_Enabled_Red");
                this.btnModifica.IsEnabled = false;
                this.btnModifica.Background = (Brush)this.FindResource("Button_Disable");
                this.btnElimina.IsEnabled = false;
                this.btnElimina.Background = (Brush)this.FindResource("Button_Disable");
                this.btnOK.IsEnabled = false;
                this.btnOK.Background = (Brush)this.FindResource("Button_Disable");
                this.btnOK.Foreground = new SolidColorBrush(Colors.White);
                this.btnAnnulla.IsEnabled = false;
                this.btnAnnulla.Background = (Brush)this.FindResource("Button_Disable");
                this.dbGrid1.IsEnabled = false;
                this.txtDescizione.Text = "";
            }

            // The clear button follows the trimmed text, so a filter of only spaces still filters
            // the rows but leaves the button off.
            if (txtFilter.Text.Trim().Length == 0)
            {
                this.btnClear.IsEnabled = false;
                this.btnClear.Background = (Brush)this.FindResource("Button_Disable");
            }
            else
            {
                this.btnClear.IsEnabled = true;
                this.btnClear.Background = (Brush)this.FindResource("Button_Enabled_Green");
            }
        }
        //
        //------------------
        // Nome
        //------------------
        private void txtDescizione_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter, Tab or PageDown in the description box saves immediately if the text is not
            // empty, except for browse-only users (level above 1).
            if ((e.Key.ToString() == "Next") || (e.Key.ToString() == "Tab") || (e.Key.ToString() == "Return"))
            {
                // SalvaDati chooses insert or update from btnAggiungi, so the same keys save both
                // new and edited entries.
                if (App.USER_LEVEL <= 1 && ControllaCampi()) SalvaDati();
            }
            else if ((e.Key.ToString() == "PageUp") || (e.Key.ToString() == "Prior"))
            {
                // PageUp keeps focus in the description box.
                this.txtDescizione.Focus();
            }
        }
        //
        private void txtDescizione_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDescizione.Background = Brushes.Yellow;
        }

        private void txtDescizione_LostFocus(object sender, RoutedEventArgs e)
        {
            txtDescizione.Background = Brushes.White;
        }
        //
        private void txtDescizione_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // For TAB_TIPO_IVA, only digits and one decimal point may be typed. A "." passes only
            // if the box has none yet, and any other input is blocked unless its last character is
            // a digit. Example: with "22" typed, a "." is accepted; with "22.5", a second "." is
            // rejected.
            if (sTABELLA == "TAB_TIPO_IVA")
            {
                Boolean ApprovedMark = false;
                if (e.Text == ".")
                {
                    if (!((TextBox)sender).Text.Contains("."))
                        ApprovedMark = true;
                }
                if (!(char.IsDigit(e.Text, e.Text.Length - 1) || ApprovedMark))
                    e.Handled = true;
            }
        }
        //
        //---------------------------
        // CANCELLA UNA VOCE
        //---------------------------
        private void DeleteDati()
        {
            // Works on dbGrid1.SelectedItem, so a row must be selected. For three configuration
            // tables, CANCELLAZIONE_CONSENTITA is set true, and the delete refused, when the row's
            // ID is 1 or when the row is referenced through its setup rows. Every other table
            // deletes without a check.
            string sSQL = "";
            DataRowView rowview = this.dbGrid1.SelectedItem as DataRowView;
            Boolean CANCELLAZIONE_CONSENTITA = false;
            switch (sTABELLA)
            {
                case "TAB_CONFIGURAZIONE_CLASSIFICA":   // TAB_CONFIGURAZIONE_CLASSIFICA
                    // Example: deleting ID 3 counts the GRUPPI rows whose ID_SETUP_CLASSIFICA is
                    // the ID of a SETUP_CLASSIFICA row with ID_TAB_CONFIGURAZIONE_CLASSIFICA=3;
                    // any count above 0 blocks the delete.
                    if ((Convert.ToInt32(rowview.Row[0].ToString()) == 1))
                        CANCELLAZIONE_CONSENTITA = true;
                    else if (clsDB.SelectCountTable("visgare.GRUPPI", " WHERE ID_SETUP_CLASSIFICA in " +
                                                                                   "(select ID from visgare.SETUP_CLASSIFICA where " +
                                                                                   "ID_TAB_CONFIGURAZIONE_CLASSIFICA=" + Convert.ToInt32(rowview.Row[0].ToString()).ToString() + ")") > 0)
                        CANCELLAZIONE_CONSENTITA = true;
                    break;

                case "TAB_CONFIGURAZIONE_ORDINE_TIRO":  // ORDINE DI TIRO
                    // Same test against ORDINE_TIRO, reached through SETUP_ORDINE_TIRO.
                    if ((Convert.ToInt32(rowview.Row[0].ToString()) == 1))
                        CANCELLAZIONE_CONSENTITA = true;
                    else if (clsDB.SelectCountTable("visgare.ORDINE_TIRO", " WHERE ID_SETUP_ORDINE_TIRO in " +
                                                                                   "(select ID from visgare.SETUP_ORDINE_TIRO where " +
                                                                                   " ID_TAB_CONFIGURAZIONE_ORDINE_TIRO=" + Convert.ToInt32(rowview.Row[0].ToString()).ToString() + ")") > 0)
                        CANCELLAZIONE_CONSENTITA = true;
                    break;

                case "TAB_CONFIGURAZIONE_MESSAGGISTICA":   // TAB_CONFIGURAZIONE_MESSAGGISTICA
                    // Here any SETUP_MESSAGGISTICA row pointing at the ID blocks the delete
                    // directly, with no further table involved.
                    if ((Convert.ToInt32(rowview.Row[0].ToString()) == 1))
                        CANCELLAZIONE_CONSENTITA = true;
                    else if (clsDB.SelectCountTable("visgare.SETUP_MESSAGGISTICA", " WHERE ID_TAB_CONFIGURAZIONE_MESSAGGISTICA=" + Convert.ToInt32(rowview.Row[0].ToString()).ToString()) > 0)
                        CANCELLAZIONE_CONSENTITA = true;
                    break;
            }

            if (CANCELLAZIONE_CONSENTITA)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Impossibile eliminare il voce perchè in uso.", "Attenzione...", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                else
                    MessageBox.Show("The item cannot be deleted because it is in use.", "Caution...", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
            else
            {
                if (App.iLingua == 4)
                    this.lblTitle.Content = "Gestione " + this.sTITLE;
                else
                    this.lblTitle.Content = "Management " + this.sTITLE;

                try
                {
                    // Only the row in sTABELLA is deleted; setup rows linked to it are not touched
                    // here.
                    sSQL = "DELETE FROM visgare." + this.sTABELLA + " WHERE id=" + Convert.ToInt32(rowview.Row[0].ToString()).ToString();

                    UserController.ConnessioneDB_VS();
                    bool risultato = UserController.EseguiQueryGenerica_VS(sSQL);

                    // ID_Tab 0 and inModifica true record the deletion; the reload below then
                    // picks the first remaining row, or entry mode.
                    this.ID_Tab = 0;
                    this.inModifica = true;
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message.ToString(), "Cancella Voce", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                finally
                { }

                if (App.iLingua == 4)
                    MessageBox.Show("Eliminazione Effettuata!", "Informazione", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                else
                    MessageBox.Show("Elimination carried out!", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);

                // inCarica mutes the selection events of the reload. SetRowGrid, already run once
                // inside LoadTable, is applied again below and calls SettaDettagli directly.
                inCarica = true;
                this.LoadTable(true);
                inCarica = false;

                if (this.dbGrid1.Items.Count > 0)
                    this.SetRowGrid(0);
                else
                    this.SetRowGrid(-1);
            }
        }
        //
    }
}
