/*
 * Lets the user browse, filter, add, rename and delete the rows of one database table with ID and
 * DESCRIZIONE columns, whose table name and display title the caller passes to the constructor.
 * LoadTable fills the grid and keeps a copy of the rows in ds1 for the text filter. SetRowGrid,
 * AggiungiNuovo and btnModifica_Click switch the window between browse, insert and edit modes by
 * enabling buttons, and SalvaDati later reads btnAggiungi.IsEnabled to choose between INSERT and
 * UPDATE. While inCarica is true the selection and validation handlers ignore events, so reloads
 * do not overwrite the edit field. When the window closes, its DialogResult tells the caller
 * whether any save or delete ran.
 */
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor
#pragma warning disable CS0168 // Variable is declared but never used
#pragma warning disable CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes)
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using GestGare25_VS.Class;  // 'using' DataBase Access 

namespace GestGare25_VS
{
    /// <summary>
    /// Logica di interazione per TabSupporto.xaml
    /// </summary>
    public partial class TabSupporto : Window
    {
        //
        //     GESTIONE VALIDAZIONE DATI
        //     ----
        //

        #region class Employee : IDataErrorInfo
        public class Employee : IDataErrorInfo
        {
            // propertirs
            public string Descrizione { get; set; }

            #region IDataErrorInfo Members
            /// <summary>
            /// Always null, so the binding reports no object-level error and only the per-property
            /// indexer below can fail validation.
            /// </summary>
            public string Error
            {
                get { return null; }
            }

            /// <summary>
            /// Called by WPF data binding with a property name; only "Descrizione" is checked, and
            /// any other name gets null, meaning valid.
            /// </summary>
            public string this[string columnName]
            {
                get
                {
                    string result = null;
                    if (columnName == "Descrizione")
                    {
                        // Null or empty text yields the message "Insert"; a single space has
                        // length 1 and passes.
                        if (string.IsNullOrEmpty(Descrizione)
                            || Descrizione.Length < 1)
                            result = "Insert";
                    }
                    return result;
                }
            }
            #endregion
        }

        // Inizio Gestione VALIDAZIONE DATI
        // ------
        private Employee _employee = new Employee();
        /// <summary>
        /// Live count of validation errors on the bound form, kept by Validation_Error and read by
        /// Confirm_CanExecute.
        /// </summary>
        private int _errors = 0;

        /// <summary>
        /// The Confirm command is enabled only while no binding on the form reports an error.
        /// </summary>
        private void Confirm_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _errors == 0;
            e.Handled = true;
        }

        /// <summary>
        /// Replaces the bound Employee with a fresh, empty one and rebinds it, which resets the
        /// form's bound fields.
        /// </summary>
        private void Confirm_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            _employee = new Employee();
            grid_EmployeeData.DataContext = _employee;
            e.Handled = true;
        }
    
        /// <summary>
        /// An Added action raises the count and any other action lowers it; events raised while
        /// inCarica is true are not counted.
        /// </summary>
        private void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
            if (inCarica)
                return;
            if (e.Action == ValidationErrorEventAction.Added)
                _errors++;
            else _errors--;
        }
        #endregion
        // ---- End
       
        // Attributo di Classe
        private string sTABELLA = ""; // Nome della Tabella
        /// <summary>
        /// Shown in lblTitle after "Gestione " or "Management ", with a mode suffix added during
        /// insert and edit.
        /// </summary>
        private string sTITLE = ""; // Titolo della Window

        /// <summary>
        /// Set to true by every successful save or delete and copied into DialogResult when the
        /// window closes, so the caller knows whether the table changed.
        /// </summary>
        private bool inModifica = false;
        /// <summary>
        /// Guard flag: true from construction until Window_Loaded finishes, and again around the
        /// reloads in SalvaDati and DeleteDati; dbGrid1_SelectionChanged and Validation_Error do
        /// nothing while it is set.
        /// </summary>
        private bool inCarica;

        /// <summary>
        /// Holds a single copy of the last loaded table; txtFilter_TextChanged always filters
        /// Tables[0] of it, so it must contain exactly that one table.
        /// </summary>
        private DataSet ds1 = new DataSet();
        private DataView dataView1 = new DataView();

        /// <summary>
        /// ID of the row shown in the edit field, 0 when there is none; it is the key used by
        /// UPDATE, by the default setup inserts and by Cancel to find its way back to a row.
        /// </summary>
        public int ID_Tab { get; set; }

        /// <summary>
        /// inCarica is set before InitializeComponent so that events raised while the XAML loads
        /// are ignored. App.iLingua 4 selects Italian text throughout; any other value gives
        /// English.
        /// </summary>
        public TabSupporto(string SelTABELLA, string SelTITLE)
        {
            //
            sTABELLA = SelTABELLA;     // Nome della Tabella Gestita
            sTITLE = SelTITLE;
            ID_Tab = 0;
            inCarica = true;

            InitializeComponent();
            if (App.iLingua == 4)
                lblTitle.Content = "Gestione " + sTITLE;
            else
                lblTitle.Content = "Management " + sTITLE;
        }

        /// <summary>
        /// Loading happens here rather than in the constructor so the named controls exist.
        /// LoadTable selects the first row, or enters insert mode, while inCarica is still true;
        /// the Clear button then starts disabled because the filter is empty.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Carica File di Base
            LoadTable(true);

            SettaLingua();
            
            btnClear.IsEnabled = false;
            btnClear.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

            inCarica = false;
        }

        /// <summary>
        /// Runs after the first render: the edit grid is bound to _employee and the first row is
        /// selected again, now with the window shown. Users above level 1 lose the New, Edit,
        /// Delete, Save and Cancel buttons and can only browse and filter.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            grid_EmployeeData.DataContext = _employee;

            if (dbGrid1.Items.Count > 0)
                SetRowGrid(0);
            else
                SetRowGrid(-1);

            // Setto i bottoni in base al livello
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

        /// <summary>
        /// The result reports whether anything was saved or deleted, whichever way the window is
        /// closed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.DialogResult = inModifica;

            // Pulizia risorse
            ds1.Dispose();
            dataView1.Dispose();
        }

        /// <summary>
        /// The key name is compared upper-cased, so Key.Escape matches "ESCAPE". Each shortcut acts
        /// only when its matching button is enabled, so it follows the same mode rules as the
        /// mouse.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key.ToString().ToUpper())
            {
                case "F2":
                    if (btnAggiungi.IsEnabled)
                    {
                        // Adding by keyboard needs level exactly 1, matching the buttons hidden
                        // for higher levels in Window_ContentRendered.
                        if (App.USER_LEVEL == 1)
                            AggiungiNuovo();
                    }
                    break;
                case "F4":
                    break;
                case "F8":
                    if (btnClear.IsEnabled)
                    {
                        // Emptying the filter fires txtFilter_TextChanged, which shows all rows
                        // again.
                        txtFilter.Text = "";
                        btnClear.IsEnabled = false;
                        btnClear.Background = (System.Windows.Media.Brush)this.FindResource("Button_Disable");
                    }
                    break;
                case "F12": // Salva
                    if (btnOK.IsEnabled)
                    {
                        if (App.USER_LEVEL == 1)
                        {
                            // Saves only when the bound description is not empty; afterwards focus
                            // moves to the New button so F2 can start the next entry.
                            if (ControllaCampi())
                            {
                                SalvaDati();
                                btnAggiungi.Focus();
                            }
                        }
                    }
                    break;

                case "ESCAPE":
                    // Setting DialogResult on a window shown with ShowDialog closes it.
                    this.DialogResult = inModifica;
                    break;
            }
        }

        /// <summary>
        /// Sets every caption for the chosen language; dbGrid1 must have at least two columns, the
        /// second one showing the description.
        /// </summary>
        private void SettaLingua()
        {
            //
            //  MODIFICA IN BASE ALLA LINGUA
            //
            if (App.iLingua == 4)
            {
                // ITALIANO
                this.Title = "Gestione Tabelle di Supporto";
                //
                lblFiltra.Content = "Filtra:";
                btnClear.Content = "Pulisci   F8";
                lblTitleCount.Content = "Totale Voci:";
                lblNome.Content = "Descrizione:";
                dbGrid1.Columns[1].Header = "DESCRIZIONE";
                btnAggiungi.Content = "Nuovo  F2";
                btnModifica.Content = "Modifica";
                btnElimina.Content = "Elimina";
                btnOK.Content = "Salva Dati  F12";
                btnAnnulla.Content = "Annulla";
                btnChiudi.Content = "Chiudi  ESC";
            }
            else
            {
                // Inglese
                this.Title = "Support Table Management";
                //
                lblFiltra.Content = "Filter:";
                btnClear.Content = "Clean up   F8";
                lblTitleCount.Content = "Total Voices:";
                lblNome.Content = "Description:";
                dbGrid1.Columns[1].Header = "DESCRIPTION";
                btnAggiungi.Content = "New  F2";
                btnModifica.Content = "Edit";
                btnElimina.Content = "Delete";
                btnOK.Content = "Save Data  F12";
                btnAnnulla.Content = "Cancel";
                btnChiudi.Content = "Close  ESC";
            }
        }
        /// <summary>
        /// Clears the description and puts the cursor there, ready for a new entry.
        /// </summary>
        private void SetFields()
        {
            // Annulla i campi di testo
            txtDescizione.Text = "" ;

            txtDescizione.Focus();
        }
        /// <summary>
        /// Runs the SELECT, shows its default view in the grid and keeps a copy in ds1 for
        /// filtering. The grid's first row is selected, or insert mode is entered when the table is
        /// empty. When the query throws, the cursor is restored and the error text is shown.
        /// </summary>
        private void LoadTable(bool IMPOSTA)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                GestGareC_Controller.UserController.ConnessioneDB_VS();

                // TAB_TIPO_SERIE   /   TAB_TIPO_GARA  /   TAB_TIPO_ARMA  /  TAB_TIPO_DISTANZA 
                //  TAB_TIPO_STILE  /   TAB_TIPO_IVA   / TIPO_BERSAGLIO / TIPO_MARGINE / TIPO_DELEGATO
                //  TAB_CARABINA    /   TAB_NAZIONE    /  TIPO_AMMESSO  

                string sSQLCmd = " SELECT T1.ID,T1.DESCRIZIONE  FROM " + sTABELLA + " T1 ORDER BY T1.DESCRIZIONE";                
                // Only ID and DESCRIZIONE are read, sorted by description, so column 0 is the ID
                // and column 1 the text, as SettaDettagli expects.
                DataTable dtbl = GestGareC_Controller.UserController.EseguiQuery_VS(sSQLCmd);
                dbGrid1.ItemsSource = dtbl.DefaultView;

                // Tabella di appoggio per il filtro
                ds1.Tables.Clear();
                // A copy rather than the same table is stored: the filter works on the copy's
                // view, while the grid starts on the original's.
                ds1.Tables.Add(dtbl.Copy());

                if (dbGrid1.Items.Count > 0)
                    SetRowGrid(0);
                else
                    SetRowGrid(-1);

                // Shows the number of rows loaded.
                lblCount.Content = dbGrid1.Items.Count;

                // The wait cursor is cleared in both branches because the finally block is empty.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message.ToString(), "Load Table DB SUPPORT", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Copies the clicked row into the edit field and ID_Tab, unless a load is in progress.
        /// </summary>
        private void dbGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inCarica == false)
            {
                // Imposta i campi dalla riga selezionata del DataGrid
                DataRowView row = dbGrid1.SelectedItem as DataRowView;
                // SelectedItem is null when the selection is cleared, for example inside
                // SelectRowByIndex or during a rebind.
                if (row == null)
                    return;
                SettaDettagli(row);

            }
        }

        /// <summary>
        /// Per Eliminare ?
        /// </summary>
        private void dbGrid1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Browse-only users cannot delete with the keyboard either.
            if (App.USER_LEVEL > 1)
                return;

            // Pressing Delete asks for confirmation in the current language; answering No leaves
            // the table untouched.
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (App.iLingua == 4)
                {
                    if (MessageBox.Show("Eliminare la voce selezionata?", "Elimina Voce", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return;
                    DeleteDati();
                }
                else
                {
                    if (System.Windows.MessageBox.Show("Delete the selected item?", "Eliminate Voice", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return;
                    DeleteDati();
                }
            }
        }

        // ------------------------------------------------------
        public static void SelectRowByIndex(DataGrid dataGrid, int rowIndex)
        {
            // Clears the previous selection in the way the grid's selection unit and mode allow,
            // before the new item is chosen.
            if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                dataGrid.SelectedCells.Clear();
            if (dataGrid.SelectionMode != DataGridSelectionMode.Single)
                dataGrid.SelectedItems.Clear();
            else
                dataGrid.SelectedItem = null;

            // rowIndex must be between 0 and Items.Count - 1; the callers check Items.Count first.
            var item = dataGrid.Items[rowIndex]; //=> items collection is empty if the datagrid is empty.
            dataGrid.SelectedItem = item;

            // With row virtualization the row may have no container yet; scrolling it into view
            // generates one.
            var selectedRowIndex = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (selectedRowIndex == null)
            {
                dataGrid.ScrollIntoView(item);
                selectedRowIndex = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            }
        }

        /// <summary>
        /// An index of 0 or more selects that row and enters browse mode: New, Edit and Delete on,
        /// Save and Cancel off, description read-only. A negative index, used when there are no
        /// rows, enters insert mode: grid and filter disabled, Save and Cancel on, ID_Tab 0 and an
        /// empty description. For example, LoadTable on an empty table calls SetRowGrid(-1), so the
        /// user can only type a first entry.
        /// </summary>
        private void SetRowGrid(int Index)
        {
            if (Index >= 0)
            {
                // Abilitazioni Combo Box

                dbGrid1.IsEnabled = true;

                SelectRowByIndex(dbGrid1, Index);   // Nuovo
                // SelectRowByIndex has just set SelectedItem to the DataRowView at Index, so row
                // is not null here.
                DataRowView row = dbGrid1.SelectedItem as DataRowView;
                SettaDettagli(row);
                ID_Tab = Convert.ToInt32(row.Row[0].ToString());

                // btnAggiungi stays enabled in both modes, and SalvaDati treats an enabled New
                // button as an insert. Save is off here, so F12 and the OK button cannot save in
                // browse mode.
                btnAggiungi.IsEnabled = true;
                btnAggiungi.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Red");

                btnModifica.IsEnabled = true;
                btnModifica.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Blue");

                btnElimina.IsEnabled = true;
                btnElimina.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Blue");

                btnOK.IsEnabled = false;
                btnOK.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
                btnOK.Foreground = System.Windows.Media.Brushes.White;

                btnAnnulla.IsEnabled = false;
                btnAnnulla.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

                txtFilter.IsEnabled = true;
                // The description is read-only in browse mode; btnModifica_Click or AggiungiNuovo
                // enables it.
                txtDescizione.IsEnabled = false;

                dbGrid1.Focus();

            }
            else
            {
                // Disabilitazioni Combo Box

                btnAggiungi.IsEnabled = true;
                // New remains enabled here too, so a save from this state is an INSERT.
                btnAggiungi.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Red");

                btnModifica.IsEnabled = false;
                btnModifica.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

                btnElimina.IsEnabled = false;
                btnElimina.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

                btnOK.IsEnabled = true;
                btnOK.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Orange");
                btnOK.Foreground = System.Windows.Media.Brushes.Blue;

                btnAnnulla.IsEnabled = true;
                btnAnnulla.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Blue");

                txtFilter.IsEnabled = false;
                txtDescizione.IsEnabled = true;

                dbGrid1.IsEnabled = false;

                ID_Tab = 0;
                SetFields();
            }
        }
        /// <summary>
        /// Column 0 must hold an integer ID and column 1 the description, as selected by LoadTable.
        /// </summary>
        private void SettaDettagli(DataRowView rowview)
        {
            //
            // Imposta la riga del DataGrid ai campi di editing
            //

            // Gruppo Selezionato
            txtDescizione.Text = rowview.Row[1].ToString();

            // Memorizzo l'ID
            ID_Tab = Convert.ToInt32(rowview.Row[0].ToString());
        }
        private void btnAggiungi_Click(object sender, RoutedEventArgs e)
        {
            AggiungiNuovo();
        }
        /// <summary>
        /// Switches to edit mode for the selected row. Disabling New is what makes SalvaDati run an
        /// UPDATE on ID_Tab instead of an INSERT.
        /// </summary>
        private void btnModifica_Click(object sender, RoutedEventArgs e)
        {
            // Verifice se c'è selezione sulla Griglia
            DataRowView rowv = dbGrid1.SelectedItem as DataRowView;
            // SelectedItem can be null, for example when the grid has no rows.
            if (rowv == null)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Nessuna riga selezionata", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                    System.Windows.MessageBox.Show("No row selected", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (App.iLingua == 4)
                lblTitle.Content = "Gestione " + sTITLE + ": Modifica";
            else
                lblTitle.Content = "Management " + sTITLE + ": Edit";

            // Bottoni di Comando
            btnAggiungi.IsEnabled = false;
            btnAggiungi.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
            btnModifica.IsEnabled = false;
            btnModifica.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
            btnElimina.IsEnabled = false;
            btnElimina.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
            btnOK.IsEnabled = true;
            btnOK.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Orange");
            btnOK.Foreground = System.Windows.Media.Brushes.Blue;
            btnAnnulla.IsEnabled = true;
            btnAnnulla.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Blue");
            txtFilter.IsEnabled = false;
            txtDescizione.IsEnabled = true;

            // Accertarsi di fare il focus
            dbGrid1.IsEnabled = false;
            // The grid is disabled while editing so that the selection, and with it ID_Tab, cannot
            // change before Save or Cancel.
            txtDescizione.Focus();
        }
        /// <summary>
        /// No user-level check happens here; the button is hidden for levels above 1 in
        /// Window_ContentRendered.
        /// </summary>
        private void btnElimina_Click(object sender, RoutedEventArgs e)
        {
            if (App.iLingua == 4)
            {
                if (MessageBox.Show("Eliminare la voce selezionata?", "Elimina Voce", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                DeleteDati();
            }
            else
            {
                if (System.Windows.MessageBox.Show("Delete the selected item?", "Eliminate Voice", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                DeleteDati();
            }
        }
        /// <summary>
        /// Does nothing when the bound description is empty.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (ControllaCampi())
                SalvaDati();
        }
        /// <summary>
        /// Leaves insert or edit mode without saving. When there are rows and ID_Tab is set, the
        /// row with that ID is selected again through SetRowGrid, which also restores its stored
        /// description; otherwise the form stays in insert mode. Any exception raised while
        /// searching also falls back to insert mode.
        /// </summary>
        private void btnAnnulla_Click(object sender, RoutedEventArgs e)
        {
            if (App.iLingua == 4)
                lblTitle.Content = "Gestione " + sTITLE;
            else
                lblTitle.Content = "Management " + sTITLE;

            // try catch in case of generic exception!
            try
            {
                // Imposta il puntamento sull'Gruppo selezionato
                if (dbGrid1.Items.Count > 0 && ID_Tab > 0)
                {
                    // Cerca l'ID da Modificare
                    for (int i = 0; i < dbGrid1.Items.Count; i++)
                    {
                        DataRowView rowv = dbGrid1.Items[i] as DataRowView;
                        // Compares IDs through their text form, the same conversion used by
                        // SettaDettagli.
                        if (Convert.ToInt32(rowv.Row.ItemArray[0].ToString()) == ID_Tab)
                        {
                            SetRowGrid(i);
                            break;
                        }
                    }
                }
                else
                    SetRowGrid(-1);
            }
            catch (Exception ex)
            {
                // Imposta primo elemento
                SetRowGrid(-1);
            }
        }
        /// <summary>
        /// Closes the dialog, reporting through inModifica whether the table changed.
        /// </summary>
        private void btnChiudi_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = inModifica;
        }

        /// <summary>
        /// Emptying the text triggers txtFilter_TextChanged, which restores the full list; Clear
        /// stays disabled until the filter gets text again.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtFilter.Text = "";
            btnClear.IsEnabled = false;
            btnClear.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
        }

        // ----------------------------------------------------------------

        private void AggiungiNuovo()
        {
            // Enters insert mode. The filter is cleared before the buttons are set because
            // clearing it can run txtFilter_TextChanged, which turns Save and Cancel off; the
            // lines after it must then override that.
            if (App.iLingua == 4)
                lblTitle.Content = "Gestione " + sTITLE + ": Nuovo Inserimento";
            else
                lblTitle.Content = "Management " + sTITLE + ": New Insertion";

            // Filtro di Ricerca
            txtFilter.Text = "";

            // Non Selezionato Nessun Record
            btnAggiungi.IsEnabled = true;
            btnAggiungi.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Red");
            btnModifica.IsEnabled = false;
            btnModifica.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
            btnElimina.IsEnabled = false;
            btnElimina.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
            btnOK.IsEnabled = true;
            btnOK.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Orange");
            btnOK.Foreground = System.Windows.Media.Brushes.Blue;
            btnAnnulla.IsEnabled = true;
            btnAnnulla.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Blue");

            btnClear.IsEnabled = false;
            btnClear.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

            // Grid and filter are locked so that the selection cannot change ID_Tab while typing,
            // and New stays enabled so SalvaDati inserts.
            dbGrid1.IsEnabled = false;
            txtFilter.IsEnabled = false;
            txtDescizione.IsEnabled = true;

            // Annulla i campi di testo
            SetFields();
        }
        /// <summary>
        /// Reads the description from the bound Employee, not from txtDescizione directly, and
        /// returns false when it is null or empty.
        /// </summary>
        private bool ControllaCampi()
        {
            grid_EmployeeData.DataContext = _employee;

            bool bCheckDati = true;
            if (string.IsNullOrEmpty(((Employee)grid_EmployeeData.DataContext).Descrizione))
                bCheckDati = false;

            return bCheckDati;
        }
        /// <summary>
        /// Checks for a duplicate description, then inserts or updates, reloads the table and
        /// reselects the saved row in browse mode. Whether it inserts depends only on
        /// btnAggiungi.IsEnabled: AggiungiNuovo and SetRowGrid(-1) leave it on, and
        /// btnModifica_Click turns it off. A duplicate shows a warning and saves nothing; a
        /// database error shows its message and returns before the reload.
        /// </summary>
        private void SalvaDati()
        {
            long lastInsertID = 0;

            string cmdSQLCheck = "";
            string cmdSQL = "";

            // For a new entry ID_Tab is forced to 0, so the duplicate check below compares against
            // every row.
            if (btnAggiungi.IsEnabled)
                ID_Tab = 0;

            // Excludes the row being edited, so saving a name unchanged is not a duplicate.
            // Example: editing ID 7 with the text d'a builds " where ID<>7 and DESCRIZIONE LIKE
            // 'd''a'".
            cmdSQLCheck = " where ID<>" + ID_Tab.ToString();
            cmdSQLCheck += string.Format(" and DESCRIZIONE LIKE '{0}'", txtDescizione.Text.Replace("\\", "\\\\").Replace("'", "''"));

            // Any count above zero is treated as a duplicate.
            if (clsDB.SelectCountTable(sTABELLA, cmdSQLCheck) > 0)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Voce già presente! Inserire un altra voce.", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                    MessageBox.Show("Voice already present! Insert another entry.", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning);

                txtDescizione.Focus();
            }
            else
            {
                cmdSQL = "";

                        GestGareC_Controller.UserController.ConnessioneDB_VS();

                        try
                        {

                            if (btnAggiungi.IsEnabled)
                            {
                                // Codice per Nuovo Inserimento

                                ID_Tab = 0;

                                // Uses the visgare schema and escapes backslash and quote with a
                                // backslash, unlike the check above, which doubles quotes.
                                cmdSQL = "INSERT INTO visgare." + sTABELLA + " (`DESCRIZIONE`) "
                                        + "  VALUES('" + txtDescizione.Text.Replace("\\", "\\\\").Replace("'", "\\'")
                                        + "')  ";

                                // -------------

                                bool state = GestGareC_Controller.UserController.EseguiQueryGenerica_VS(cmdSQL);

                                // Solo Quando eseguo un Insert

                                cmdSQL = "select * from visgare." + sTABELLA + " order by ID desc limit 0,1";
                                // The new ID is read from the row with the highest ID, which
                                // relies on the row just inserted having the largest ID.
                                DataTable dtbl = GestGareC_Controller.UserController.EseguiQuery_VS(cmdSQL);
                                ID_Tab = Convert.ToInt32(dtbl.Rows[0][0].ToString().Trim());

                                // The two configuration tables also get a default setup row keyed
                                // by the new ID; this must follow the read-back of ID_Tab above.
                                if (sTABELLA == "TAB_CONFIGURAZIONE_CLASSIFICA")
                                    SalvaDati_Setup_Classifica_Default();
                                else 
                                if (sTABELLA == "TAB_CONFIGURAZIONE_ORDINE_TIRO")
                                    SalvaDati_Setup_OrdineTiro_Default();

                            }
                            else
                            {
                                // Codice per Aggiornamento

                                cmdSQL = "UPDATE " + sTABELLA + " SET DESCRIZIONE='" + txtDescizione.Text.Replace("\\", "\\\\").Replace("'", "\\'")
                                        + "' where id=" + ID_Tab.ToString() + ";";

                                // Updates only the row whose ID is ID_Tab; the table name here has
                                // no schema prefix.
                                bool state = GestGareC_Controller.UserController.EseguiQueryGenerica_VS(cmdSQL);
                            }

                            // Set only after the statements have run without an exception.
                            inModifica = true;

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message.ToString(), "Save DB SUPPORT", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        finally
                        {
                        }

                        // AVVISO SALVATAGGIO AVVENUTO
                        if (App.iLingua == 4)
                            MessageBox.Show("Salvataggio Effettuato!", "Informazione", MessageBoxButton.OK, MessageBoxImage.Warning);
                        else
                           MessageBox.Show("Saving made!", "Information", MessageBoxButton.OK, MessageBoxImage.Warning);

                        // ID_Tab holds the inserted or edited ID here. It is kept in lastInsertID
                        // because LoadTable selects the first row, which overwrites ID_Tab.
                        lastInsertID = ID_Tab;

                        // inCarica stays true through the reload and the filter reset, so the
                        // selections they make do not reach dbGrid1_SelectionChanged.
                        inCarica = true;
                        LoadTable(false);

                        // Svuoto il Campo di Ricerca
                        txtFilter.Text = "";
                        // The filter text cleared just above runs txtFilter_TextChanged when it
                        // had text, rebinding the grid to the copy that LoadTable just refreshed.
                        btnClear.IsEnabled = false;
                        btnClear.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

                        // Finds the saved row by ID and shows it in browse mode; if no row
                        // matches, the state left by LoadTable stays.
                        for (int i = 0; i < dbGrid1.Items.Count; i++)
                        {
                            DataRowView rowv = dbGrid1.Items[i] as DataRowView;
                            if (Convert.ToInt32(rowv.Row.ItemArray[0].ToString()) == lastInsertID)
                            {
                                SetRowGrid(i);
                                break;
                            }
                        }

                        if (App.iLingua == 4)
                            lblTitle.Content = "Gestione " + sTITLE;
                        else
                            lblTitle.Content = "Management " + sTITLE;

                        btnAggiungi.Focus();
                        // Handlers react to user selections again from here on.
                        inCarica = false;

            }

        }

        /// <summary>
        /// Inserts the default SETUP_CLASSIFICA row for the configuration just created, linked
        /// through ID_Tab. Eleven pairs of colour columns, 22 in all, get the first and the second
        /// colour string in turn, followed by ten fixed values for the remaining columns. The
        /// column list and the VALUES list must keep the same order and count. An error is shown
        /// here and not passed on, so SalvaDati still reports the save as done.
        /// </summary>
        private void SalvaDati_Setup_Classifica_Default()
        {
            string cmdSQL = "";
            // Each colour is written as its four byte values, each followed by a semicolon: this
            // set gives '255;255;255;255;' and the second set gives '255;0;0;0;'.
            byte red = 255;
            byte green = 255;
            byte blue = 255;
            byte alpha = 255;

            byte red2 = 255;
            byte green2 = 0;
            byte blue2 = 0;
            byte alpha2 = 0;

            GestGareC_Controller.UserController.ConnessioneDB_VS();

            try
            {
                // Values map in order to ID_Tab, the 22 colour strings, then FREQUENZA 20,
                // RITARDO_SCO 5000, DET_SQUADRE 'NO', VIS_8SERIE 'NO', N_PRIMI 0 and the font
                // columns 'Arial', 12, 'True', 'False', 'SI'.
                cmdSQL = "INSERT INTO SETUP_CLASSIFICA  (`ID_TAB_CONFIGURAZIONE_CLASSIFICA`,"
                            + "`COLORE_TITOLO_T`,`COLORE_TITOLO_S`,"
                            + "`COLORE_TESTATA_T`,`COLORE_TESTATA_S`,"
                            + "  `COLORE_TESTATA_CLASS_T`,`COLORE_TESTATA_CLASS_S`,"
                            + "`COLORE_SPECIALITA_T`,`COLORE_SPECIALITA_S`,"
                            + "  `COLORE_POSIZIONE_T`,`COLORE_POSIZIONE_S`,"
                            + "`COLORE_PETTORALE_T`,`COLORE_PETTORALE_S`,"
                            + "    `COLORE_NOMINATIVO_T`,`COLORE_NOMINATIVO_S`,"
                            + "`COLORE_CATEGORIA_T`,`COLORE_CATEGORIA_S`,"
                            + "    `COLORE_TOTALI_T`,`COLORE_TOTALI_S`,"
                            + "`COLORE_SERIE_T`,`COLORE_SERIE_S`,"
                            + "`COLORE_PETTORALE_PREMIO_T`,`COLORE_PETTORALE_PREMIO_S`,"
                            + "  `FREQUENZA`,`RITARDO_SCO`,"
                            + "`DET_SQUADRE`,`VIS_8SERIE`,`N_PRIMI`,"  // NEW SETUP
                            + "   `CARATTERE_FONT`,`CARATTERE_DIMENSIONE`,`CARATTERE_GRASSETTO`,`CARATTERE_CORSIVO`,`FONT_AUTOMATICO`)"
                            + "   VALUES (" + ID_Tab.ToString() + ","
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  '" + red.ToString() + ";" + green.ToString() + ";" + blue.ToString() + ";" + alpha.ToString() + ";',"
                            + "  '" + red2.ToString() + ";" + green2.ToString() + ";" + blue2.ToString() + ";" + alpha2.ToString() + ";',"
                            + "  20, 5000,"
                            + "  'NO', 'NO', 0,"
                            + "  'Arial', 12, 'True', 'False', 'SI' );";

                // ------------
                
                bool state = GestGareC_Controller.UserController.EseguiQueryGenerica_VS(cmdSQL);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString(), "Save SETUP_CLASSIFICA", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Inserts the default SETUP_ORDINE_TIRO row for the new configuration in the same way:
        /// nine pairs of colour columns, 18 in all, then FREQUENZA, BATT_INI, BATT_FIN, PRIMA_SERIE
        /// and the five font columns. Here the colour strings are written as literals rather than
        /// built from bytes. Errors are shown and not passed on.
        /// </summary>
        private void SalvaDati_Setup_OrdineTiro_Default()
        {
            string cmdSQL = "";

            GestGareC_Controller.UserController.ConnessioneDB_VS();

            try
            {
                // Only ID_Tab is concatenated into the verbatim string; the line breaks and
                // indentation inside it become whitespace in the SQL text.
                cmdSQL = @"INSERT INTO SETUP_ORDINE_TIRO 
                    (`ID_TAB_CONFIGURAZIONE_ORDINE_TIRO`, `COLORE_TITOLO_T`, `COLORE_TITOLO_S`, `COLORE_TESTATA_T`, `COLORE_TESTATA_S`,
                     `COLORE_CAMPO_T`, `COLORE_CAMPO_S`, `COLORE_TESTATA_BATT_T`, `COLORE_TESTATA_BATT_S`,
                     `COLORE_TESTATA_SQUADRA_T`, `COLORE_TESTATA_SQUADRA_S`, `COLORE_TESTATA_SERIE_T`, `COLORE_TESTATA_SERIE_S`,
                     `COLORE_PETTORALE_T`, `COLORE_PETTORALE_S`, `COLORE_NOMINATIVO_T`, `COLORE_NOMINATIVO_S`, `COLORE_CATEGORIA_T`, `COLORE_CATEGORIA_S`,
                     `FREQUENZA`, `BATT_INI`, `BATT_FIN`, `PRIMA_SERIE`,
                     `CARATTERE_FONT`, `CARATTERE_DIMENSIONE`, `CARATTERE_GRASSETTO`, `CARATTERE_CORSIVO`, `FONT_AUTOMATICO`)
                VALUES
                    (" + ID_Tab.ToString() + @", '255;255;255;255;',
                     '255;0;0;0;',
                     '255;255;255;255;',
                     '255;0;0;0;',
                     '255;255;255;255;',
                     '255;0;0;0;',
                     '255;255;255;255;',
                     '255;0;0;0;',
                     '255;255;255;255;',
                     '255;0;0;0;',
                     '255;255;255;255;',
                     '255;0;0;0;',
                     '255;255;255;255;',
                     '255;0;0;0;',
                     '255;255;255;255;',
                     '255;0;0;0;',
                     '255;255;255;255;',
                     '255;0;0;0;',
                     20, 1, 999, 'N0',
                     'Arial', 12, 'True', 'False', 'SI');
                ";

                // ------------
                bool state = GestGareC_Controller.UserController.EseguiQueryGenerica_VS(cmdSQL);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString(), "Save SETUP_ORDINE_TIRO", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            finally
            {
            }
        }

        //---------

        private void DeleteDati()
        {
            // Deletes the selected row. For the three configuration tables it first refuses the
            // entry with ID 1 and any entry still referenced; other tables are deleted without a
            // check. After a delete the table is reloaded and the first row, or insert mode, is
            // shown.
            string cmdSQL = "";
            // row is used without a null check, so callers need a selected row.
            DataRowView row = dbGrid1.SelectedItem as DataRowView;

            // Gestire se ci sono referenziali! 
            bool bDatiPresenti = false;

            switch (sTABELLA)
            {
                // ID 1 is protected, and an ID is in use when a GRUPPI row points to a
                // SETUP_CLASSIFICA row belonging to it.
                case "TAB_CONFIGURAZIONE_CLASSIFICA":
                    // Non posso elininare la prima entry che è di default!
                    if (Convert.ToInt32(row.Row[0].ToString()) == 1)
                    {
                        // The break leaves the switch with the flag set, skipping the reference
                        // query.
                        bDatiPresenti = true;
                        break;
                    }

                    // Verifico se dati presenti
                    if (clsDB.SelectCountTable("GRUPPI", " WHERE ID_SETUP_CLASSIFICA in (select ID from SETUP_CLASSIFICA where ID_TAB_CONFIGURAZIONE_CLASSIFICA=" + Convert.ToInt32(row.Row[0].ToString()).ToString() + ")") > 0)
                        bDatiPresenti = true;

                    break;

                // Same pattern: ID 1, or any ORDINE_TIRO row whose setup belongs to this
                // configuration, blocks the delete.
                case "TAB_CONFIGURAZIONE_ORDINE_TIRO":
                    if (Convert.ToInt32(row.Row[0].ToString()) == 1)
                    {
                        bDatiPresenti = true;
                        break;
                    }

                    // Verifico se dati presenti, se eliminati la join alla tabella determine annullamento    se left join/rigth  NULL
                    if (clsDB.SelectCountTable("ORDINE_TIRO", " WHERE ID_SETUP_ORDINE_TIRO in (select ID from SETUP_ORDINE_TIRO where  ID_TAB_CONFIGURAZIONE_ORDINE_TIRO=" + Convert.ToInt32(row.Row[0].ToString()).ToString() + ")") > 0)
                        bDatiPresenti = true;
                    break;

                // Here the reference is checked directly in SETUP_MESSAGGISTICA, without a
                // subquery.
                case "TAB_CONFIGURAZIONE_MESSAGGISTICA":
                    if (Convert.ToInt32(row.Row[0].ToString()) == 1)
                    {
                        bDatiPresenti = true;
                        break;
                    }

                    // Verifico se dati presenti, se eliminati la join alla tabella determine annullamento    se left join/rigth  NULL
                    if (clsDB.SelectCountTable("SETUP_MESSAGGISTICA", " WHERE ID_TAB_CONFIGURAZIONE_MESSAGGISTICA=" + Convert.ToInt32(row.Row[0].ToString()).ToString()) > 0)
                        bDatiPresenti = true;
                    break;
            }

            // An entry in use only shows a warning; nothing is deleted and the mode is unchanged.
            if (bDatiPresenti)
            {
                if (App.iLingua == 4)
                    MessageBox.Show("Impossibile eliminare il voce perchè in uso.", "Attenzione...", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                    MessageBox.Show("The item cannot be deleted because it is in use.", "Caution...", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                if (App.iLingua == 4)
                    lblTitle.Content = "Gestione " + sTITLE;
                else
                    lblTitle.Content = "Management " + sTITLE;

                try
                {
                    GestGareC_Controller.UserController.ConnessioneDB_VS();

                    // The ID goes through Convert.ToInt32, so only a number is placed in the
                    // statement.
                    cmdSQL = "DELETE FROM visgare." + sTABELLA + " WHERE id=" + Convert.ToInt32(row.Row[0].ToString()).ToString();
                    // ------------
                    bool state = GestGareC_Controller.UserController.EseguiQueryGenerica_VS(cmdSQL);

                    // No row is selected after the delete, so ID_Tab is reset, and inModifica
                    // reports the change to the caller.
                    ID_Tab = 0;
                    inModifica = true;

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message.ToString(), "Cancella Voce", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                finally
                {
                }

                if (App.iLingua == 4)
                    MessageBox.Show("Eliminazione Effettuata!", "Informazione", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                    MessageBox.Show("Elimination carried out!", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning);

                // inCarica is held true during the reload; then the first remaining row is
                // selected, or insert mode is entered if the table is now empty.
                inCarica = true;
                LoadTable(true);
                inCarica = false;

                if (dbGrid1.Items.Count > 0)
                    SetRowGrid(0);
                else
                    SetRowGrid(-1);

            }
        }

        #region  Filter Method

        /// <summary>
        /// Next is the Key enum alias of PageDown and Prior that of PageUp; Tab, Enter and those
        /// page keys all move focus to the description field.
        /// </summary>
        private void txtFilter_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //
            //  Doppio Click    next = Giù      Prior = Su
            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Tab" || e.Key.ToString() == "Return")
            {
                txtDescizione.Focus();
            }
            else
            {
                if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
                {
                    txtDescizione.Focus();
                }
            }
        }
        /// <summary>
        /// A yellow background marks the focused field and LostFocus restores white; txtDescizione
        /// does the same below.
        /// </summary>
        private void txtFilter_GotFocus(object sender, RoutedEventArgs e)
        {
            txtFilter.Background = System.Windows.Media.Brushes.Yellow;
        }

        private void txtFilter_LostFocus(object sender, RoutedEventArgs e)
        {
            txtFilter.Background = System.Windows.Media.Brushes.White;
        }

        // Update the filter when it changes
        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter always works on the copy held in ds1, so typing never changes the list
            // loaded from the database. Wildcards and brackets match literally (Supporto's escape)
            // and quotes are doubled for the RowFilter syntax. For example,
            // d'a becomes DESCRIZIONE LIKE '%d''a%'.
            dataView1 = ds1.Tables[0].DefaultView;
            // DefaultView is the same view object each time, so assigning RowFilter replaces the
            // previous filter instead of adding to it.
            dataView1.RowFilter = string.Format(" DESCRIZIONE LIKE '%{0}%'", Supporto.EscapeRowFilterLike(txtFilter.Text).Replace("'", "''"));

            // From here on the grid shows the filtered copy, not the view that LoadTable bound.
            dbGrid1.ItemsSource = dataView1;
            lblCount.Content = dbGrid1.Items.Count;

            // Selecting the first match triggers dbGrid1_SelectionChanged, which copies it into
            // the edit field when no load is in progress, and the buttons return to browse mode.
            if (dbGrid1.Items.Count > 0)
            {
                object item = dbGrid1.Items[0];
                dbGrid1.SelectedItem = item;
                dbGrid1.ScrollIntoView(item);

                btnAggiungi.IsEnabled = true;
                btnAggiungi.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Red");

                btnModifica.IsEnabled = true;
                btnModifica.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Blue");

                btnElimina.IsEnabled = true;
                btnElimina.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Blue");

                btnOK.IsEnabled = false;
                btnOK.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
                btnOK.Foreground = System.Windows.Media.Brushes.White;

                btnAnnulla.IsEnabled = false;
                btnAnnulla.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

                dbGrid1.IsEnabled = true;
            }
            else
            {
                // With no match only New stays on, the grid is disabled and the description
                // emptied; ID_Tab keeps its last value.
                btnAggiungi.IsEnabled = true;
                btnAggiungi.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Red");

                btnModifica.IsEnabled = false;
                btnModifica.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

                btnElimina.IsEnabled = false;
                btnElimina.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

                btnOK.IsEnabled = false;
                btnOK.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
                btnOK.Foreground = System.Windows.Media.Brushes.White;

                btnAnnulla.IsEnabled = false;
                btnAnnulla.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");

                dbGrid1.IsEnabled = false;

                // Svuoto i campi di edit            
                txtDescizione.Text = "";
            }

            // Clear is enabled only for non-blank text: a filter of two spaces still filters on
            // LIKE '%  %' but leaves Clear disabled.
            if (txtFilter.Text.Trim().Length == 0)
            {
                btnClear.IsEnabled = false;
                btnClear.Background = (System.Windows.Media.Brush)FindResource("Button_Disable");
            }
            else
            {
                btnClear.IsEnabled = true;
                btnClear.Background = (System.Windows.Media.Brush)FindResource("Button_Enabled_Green");
            }

        }
        #endregion
        // ---- End Filter Metod

        #region Descrizione

        private void txtDescizione_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tab, Enter or PageDown in the description saves right away when the field is filled
            // in, except for browse-only users (level above 1).
            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Tab" || e.Key.ToString() == "Return")
            {
                if (App.USER_LEVEL <= 1 && ControllaCampi())
                    SalvaDati();
            }
            else
            {
                // PageUp keeps the focus in the description field.
                if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
                {
                    txtDescizione.Focus();
                }
            }
        }
        private void txtDescizione_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDescizione.Background = System.Windows.Media.Brushes.Yellow;
        }

        private void txtDescizione_LostFocus(object sender, RoutedEventArgs e)
        {
            txtDescizione.Background = System.Windows.Media.Brushes.White;
        }

        /// <summary>
        /// Only for the TAB_TIPO_IVA table is typed input restricted, to digits and one decimal
        /// point; other tables accept any text.
        /// </summary>
        private void txtDescizione_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Verifica solo se preseete l'IVA
            if (sTABELLA != "TAB_TIPO_IVA")
                return;

            bool firstDecPointTyped = false;

            // Specifiche parametri: nText
            if (e.Text == ".")
            {
                // A point is allowed only if the field has none yet. Example: in "22" typing "."
                // is accepted; in "22.5" a second "." is rejected.
                if (!((TextBox)sender).Text.Contains("."))
                {
                    firstDecPointTyped = true;
                }
            }

            // Tests the last character of the typed text; setting Handled cancels the input, so
            // letters never reach the field.
            if (!char.IsDigit(e.Text, (e.Text.Length - 1)) && !firstDecPointTyped)
            {
                e.Handled = true;
            }
        }

        #endregion
        // ---- End Descrizione
    }
}
#pragma warning restore CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes)
#pragma warning restore CS0168 // Variable is declared but never used
#pragma warning restore CS8618 // Non-nullable field must contain a value when exiting constructor
