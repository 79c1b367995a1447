/*
 * Shows a WPF page for maintaining the lookup tables of a shooting-competition database. The
 * cTabella combo's SelectedIndex picks the table, and every handler switches on that same index: 0
 * categorie, 1 qualifiche, 2 claspeciali, 3 specialita, 4 fucili, 5 cartucce, 6 nazioni, 7
 * catsquadre, 8 anagrafica, 9 ricevutepremi. popola lists the chosen table in the risultati grid.
 * A double-click copies one row into the edit boxes and locks tCodice, and bMemorizza then inserts
 * or updates that row, or bCancella deletes it. Import empties the target table and copies rows in
 * from a local Access file. All queries except the Access read go through the static
 * MainWindow._controller.
 */
using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GestGareC_View.Resources;
using System.Globalization;
using System.Threading;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Tabelle.xaml
    /// </summary>
    public partial class Tabelle : Page, Interface1
    {
        private UserController _controller;

        public Tabelle()
        {
            InitializeComponent();
            // Starts with the three optional field pairs hidden and every box empty, so nothing is
            // editable in a meaningful way until a table is chosen.
            inizializza(Visibility.Hidden, Visibility.Hidden, Visibility.Hidden);
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Each argument sets one optional label and text box pair: a for Terzo, b for Quarto, c
        /// for Quinto. Every call also blanks all five text boxes, so switching tables or
        /// refreshing through popola discards any pending input.
        /// </summary>
        private void inizializza(Visibility a, Visibility b,Visibility c)
        {
            tTerzoCampo.Visibility = a;
            lTerzoCampo.Visibility = a;
            tQuartoCampo.Visibility = b;
            lQuartoCampo.Visibility = b;
            tQuintoCampo.Visibility = c;
            lQuintoCampo.Visibility = c;
            tTerzoCampo.Text = "";
            tQuartoCampo.Text = "";
            tQuintoCampo.Text = "";
            tCodice.Text = "";
            tDescrizione.Text = "";
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped. If the order were reversed, the
        /// backslash added for a quote would itself be doubled and would no longer escape it.
        /// Example: O'Neil becomes O\'Neil, and a\b becomes a\\b. Quotes are escaped with a
        /// backslash, not by doubling them.
        /// </summary>
        private static string EscapeSql(string valore)
        {
            return valore.Replace("\\", @"\\").Replace("'", @"\'");
        }

        /// <summary>
        /// Wraps a column name in backticks and doubles any backtick inside it. Example: Nome
        /// becomes `Nome`, and a`b becomes `a``b`. The import uses this to reuse the Access
        /// source's column names in the generated insert column list.
        /// </summary>
        private static string QuotaColonna(string nome)
        {
            return "`" + nome.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Builds the heading from the chosen item's text. A fixed list picks the Italian article,
        /// and a chain of checks turns the plural item text into a singular noun. Items without a
        /// matching check keep their text unchanged. popola runs afterwards even when nothing is
        /// selected.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cTabella.SelectedItem != null)
            {
                ComboBoxItem selectedItem = (ComboBoxItem)cTabella.SelectedItem;
                string itemConRitorno = selectedItem.Content.ToString();
                string[] listaFemminile= { "Categorie", "Qualifiche", "Classifiche Speciali", "Specialità", "Nazioni", "Categorie Squadre", "Anagrafica", "Ricevute Premi", "Cartucce" };
                // Only items in listaFemminile get "una nuova". Fucili is absent from the list, so
                // it produces "un nuovo".
                string unaO = listaFemminile.Contains(itemConRitorno) ? "una nuova" : "un nuovo";
                string m = itemConRitorno;
                if (itemConRitorno == "Categorie")
                    m = "Categoria";
                if (itemConRitorno == "Qualifiche")
                    m = "Qualifica";
                if (itemConRitorno == "Classifiche Speciali")
                    m = "Classifica Speciale";
                if (itemConRitorno == "Specialità")
                    m = "Specialità";
                if (itemConRitorno == "Nazioni")
                    m = "Nazione";
                if (itemConRitorno == "Categorie Squadre")
                    m = "Categoria Squadra";
                if (itemConRitorno == "Anagrafica")
                    m = "Anagrafica";
                if (itemConRitorno == "Ricevute Premi")
                    m = "Ricevuta Premio";
                if (itemConRitorno == "Fucili")
                    m = "Fucile";
                if (itemConRitorno == "Cartucce")
                    m = "Cartuccia";
                // Example: selecting Nazioni gives unaO = "una nuova" and m = "Nazione", so the
                // title reads "Crea una nuova: Nazione".
                lTitolo.Content = "Crea " + unaO + ": " + m;
            }
            popola();
        }

        /// <summary>
        /// Maps the selected index to a select statement, the optional-field labels, the MaxLength
        /// limits and which optional pairs are visible. It then clears the inputs and rebinds the
        /// grid. The index numbers must stay in step with the same switches in the save, delete,
        /// double-click and import handlers.
        /// </summary>
        private void popola()
        {
            string query = "";
            Visibility terzo = Visibility.Hidden;
            Visibility quarto = Visibility.Hidden;
            Visibility quinto = Visibility.Hidden;
            switch (cTabella.SelectedIndex)
            {
                case 0:
                    // Categorie is the only table besides qualifiche that shows the Terzo field,
                    // labelled Sequenza. Codice is limited to one character here.
                    query = "Select * from tabcategorie order by Codice";
                    lTerzoCampo.Content = "Sequenza";
                    terzo = Visibility.Visible;
                    quarto = Visibility.Hidden;
                    quinto = Visibility.Hidden;
                    tCodice.MaxLength = 1;
                    tDescrizione.MaxLength = 25;
                    break;
                // The Terzo label is not set in this case, so it keeps whatever text the label
                // last held.
                case 1:
                    query = "Select * from tabqualifiche order by Codice";
                    terzo = Visibility.Visible;
                    quarto = Visibility.Hidden;
                    quinto = Visibility.Hidden;
                    tCodice.MaxLength = 3;
                    tDescrizione.MaxLength = 25;
                    break;
                case 2:
                    query = "Select * from tabclaspeciali order by Codice";
                    terzo = Visibility.Hidden;
                    quarto = Visibility.Hidden;
                    quinto = Visibility.Hidden;
                    tCodice.MaxLength = 3;
                    tDescrizione.MaxLength = 35;
                    break;
                case 3:
                    // Lists the columns explicitly so the grid headers read as spaced names.
                    // Results are ordered by Sequenza rather than by Codice. This is the only
                    // table that uses all three optional fields.
                    query = "Select Codice,Descrizione, Durata_Serie 'Durata Serie',Sequenza, Piattelli 'Piattelli x Serie' from tabspecialita order by Sequenza";
                    lTerzoCampo.Content = "Durata Serie";
                    lQuartoCampo.Content = "Sequenza";
                    lQuintoCampo.Content = "Piattelli";
                    terzo = Visibility.Visible;
                    quarto = Visibility.Visible;
                    quinto= Visibility.Visible;
                    tCodice.MaxLength = 2;
                    tDescrizione.MaxLength = 25;
                    // This MaxLength on tTerzoCampo is set only here, and it stays in force after
                    // switching to another table.
                    tTerzoCampo.MaxLength = 2;
                    break;
                case 4:
                    query = "Select * from tabfucili order by Codice";
                    terzo = Visibility.Hidden;
                    quarto = Visibility.Hidden;
                    tCodice.MaxLength =2 ;
                    tDescrizione.MaxLength = 25;
                    quinto = Visibility.Hidden;
                    break;
                case 5:
                    query = "Select * from tabcartucce order by Codice";
                    terzo = Visibility.Hidden;
                    quarto = Visibility.Hidden;
                    tCodice.MaxLength = 2;
                    tDescrizione.MaxLength = 25;
                    quinto = Visibility.Hidden;
                    break;
                case 6:
                    query = "Select * from tabnazioni order by Codice";
                    terzo = Visibility.Hidden;
                    quarto = Visibility.Hidden;
                    quinto = Visibility.Hidden;
                    tCodice.MaxLength = 3;
                    tDescrizione.MaxLength = 15;
                    break;
                case 7:
                    query = "Select * from tabcatsquadre order by Codice";
                    terzo = Visibility.Hidden;
                    quarto = Visibility.Hidden;
                    quinto = Visibility.Hidden;
                    tCodice.MaxLength = 1;
                    tDescrizione.MaxLength = 25;
                    break;
                case 8:
                    // Anagrafica and ricevutepremi are only listed here. The save and delete
                    // handlers have no case for indexes 8 and 9.
                    query = "Select * from anagrafica order by Cognome, Nome";
                    terzo = Visibility.Hidden;
                    quarto = Visibility.Hidden;
                    quinto = Visibility.Hidden;
                    tCodice.MaxLength = 1;
                    tDescrizione.MaxLength = 25;
                    break;
                case 9:
                    query = "Select * from ricevutepremi order by Anno, Progressivo";
                    terzo = Visibility.Hidden;
                    quarto = Visibility.Hidden;
                    quinto = Visibility.Hidden;
                    tCodice.MaxLength = 1;
                    tDescrizione.MaxLength = 25;
                    break;
            }
            // Runs after the switch so the visibility flags just chosen are applied. As a side
            // effect it clears the edit boxes.
            inizializza(terzo, quarto,quinto);
            DataTable comuni = MainWindow._controller.EseguiQuery(query);
            // Binds the table's DefaultView, so the grid's columns follow whatever the query
            // returned, including the aliased headers for index 3.
            risultati.ItemsSource = comuni.DefaultView;
        }

        /// <summary>
        /// Saves the edited row. The steps are: required fields, numeric checks per table, a
        /// one-row DataTable, an existence check by Codice, then an insert or an update through the
        /// controller. It finishes by refreshing the grid.
        /// </summary>
        private void bMemorizza_Click(object sender, RoutedEventArgs e)
        {
            if (tCodice.Text == "" || tDescrizione.Text == "")
            {
                MessageBox.Show("Codice e/o Descrizione sono dati obbligatori");
                return;
            }
            bool x = false;
            // int.TryParse rejects empty text as well as non-numbers. Example: an empty Sequenza
            // on categorie shows the message and nothing is saved. For index 3, Durata Serie is
            // not checked because it is stored as a string.
            switch (cTabella.SelectedIndex)
            {
                case 0:
                case 1:
                    x = int.TryParse(tTerzoCampo.Text, out int a);
                    if (!x)
                    {
                        MessageBox.Show("Valore non valido per 'Sequenza'");
                        return;
                    }
                    break;
                case 3:
                    x = int.TryParse(tQuartoCampo.Text, out int b);
                    if (!x)
                    {
                        MessageBox.Show("Valore non valido per 'Sequenza'");
                        return;
                    }
                    x = int.TryParse(tQuintoCampo.Text, out int c);
                    if (!x)
                    {
                        MessageBox.Show("Valore non valido per 'Piattelli'");
                        return;
                    }
                    break;
            }
            // risultato carries the row to write and starts with Codice and Descrizione. Each case
            // adds the table's extra columns. colonneD is a separate one-column table holding only
            // the Codice value, and it is passed as the key when the row already exists.
            string tabelle = "";
            DataTable dtControllo = new DataTable();
            DataTable risultato = new DataTable();
            risultato.Columns.Add("Codice", typeof(string));
            risultato.Columns.Add("Descrizione", typeof(string));
            DataTable colonneD = new DataTable();
            colonneD.Columns.Add("Codice");
            DataRow rigaD= colonneD.NewRow();
            rigaD[0] = tCodice.Text;
            colonneD.Rows.Add(rigaD);
            DataRow rigaDT = risultato.NewRow();
            switch (cTabella.SelectedIndex)
            {
                case 0:
                    tabelle = "tabcategorie";
                    risultato.Columns.Add("Sequenza", typeof(int));
                    rigaDT["Codice"] = tCodice.Text;
                    rigaDT["Descrizione"] = tDescrizione.Text;
                    // The text is assigned into an int column and converted on assignment. The
                    // TryParse check above guarantees the conversion succeeds. Example: "12" is
                    // stored as 12.
                    rigaDT["Sequenza"] = tTerzoCampo.Text;
                    risultato.Rows.Add(rigaDT);
                    break;
                case 1:
                    risultato.Columns.Add("Sequenza", typeof(int));
                    tabelle = "tabqualifiche";
                    rigaDT["Codice"] = tCodice.Text;
                    rigaDT["Descrizione"] = tDescrizione.Text;
                    rigaDT["Sequenza"] = tTerzoCampo.Text;
                    risultato.Rows.Add(rigaDT);
                    break;
                case 2:
                    tabelle = "tabclaspeciali";
                    rigaDT["Codice"] = tCodice.Text;
                    rigaDT["Descrizione"] = tDescrizione.Text;
                    risultato.Rows.Add(rigaDT);
                    break;
                case 3:
                    tabelle = "tabspecialita";
                    risultato.Columns.Add("Durata_Serie", typeof(string));
                    risultato.Columns.Add("Sequenza", typeof(int));
                    risultato.Columns.Add("Piattelli", typeof(int));

                    rigaDT["Codice"] = tCodice.Text;
                    rigaDT["Descrizione"] = tDescrizione.Text;
                    // Maps the boxes onto the tabspecialita columns: Terzo goes to Durata_Serie,
                    // Quarto to Sequenza, and Quinto to Piattelli.
                    rigaDT["Durata_Serie"] = tTerzoCampo.Text;
                    rigaDT["Sequenza"] = tQuartoCampo.Text;
                    rigaDT["Piattelli"] = tQuintoCampo.Text;

                    risultato.Rows.Add(rigaDT);
                    break;
                case 4:
                    tabelle = "tabfucili";
                    rigaDT["Codice"] = tCodice.Text;
                    rigaDT["Descrizione"] = tDescrizione.Text;
                    risultato.Rows.Add(rigaDT);
                    break;
                case 5:
                    tabelle = "tabcartucce";
                    rigaDT["Codice"] = tCodice.Text;
                    rigaDT["Descrizione"] = tDescrizione.Text;
                    risultato.Rows.Add(rigaDT);
                    break;
                case 6:
                    tabelle = "tabnazioni";
                    rigaDT["Codice"] = tCodice.Text;
                    rigaDT["Descrizione"] = tDescrizione.Text;
                    risultato.Rows.Add(rigaDT);
                    break;
                case 7:
                    tabelle = "tabcatsquadre";
                    rigaDT["Codice"] = tCodice.Text;
                    rigaDT["Descrizione"] = tDescrizione.Text;
                    risultato.Rows.Add(rigaDT);
                    break;
            }
            // Indexes 8 and 9, and no selection, leave tabelle empty. The method then returns
            // silently with nothing saved and no message.
            if (tabelle == "")
                return;
            // Looks up Codice with the same escaping as EscapeSql. No rows means the code is new
            // and goes to EseguiUpdateGenerico with just the row. Otherwise EseguiUPGenerico also
            // receives colonneD as the key.
            dtControllo = MainWindow._controller.EseguiQuery("select * from " + tabelle + " where Codice = '" + tCodice.Text.Replace("\\", @"\\").Replace("'", @"\'") + "'");
            if (dtControllo.Rows.Count == 0)
                MainWindow._controller.EseguiUpdateGenerico(tabelle, risultato);
            else
                MainWindow._controller.EseguiUPGenerico(tabelle, risultato, colonneD);
            // Unlocks the key box that the double-click handler locked, so the next entry can use
            // a new code. popola then clears the boxes and reloads the grid.
            tCodice.IsReadOnly = false;
            MessageBox.Show("Elaborazione completata");
            popola();
        }

        /// <summary>
        /// Loads a clicked grid row into the edit boxes. The click must land on an element whose
        /// parent is a DataGridCell, which excludes headers and empty grid space, and exactly one
        /// row must be selected. The row is then re-read from the database by its first column.
        /// </summary>
        private void risultati_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement element = e.MouseDevice.DirectlyOver;
            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is DataGridCell)
                {
                    DataGrid grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        DataRowView rowView = grid.SelectedItem as DataRowView;
                        if (rowView != null)
                        {
                            DataRow row = rowView.Row;
                            // The first column is used as the Codice key. The select statements
                            // for indexes 0 to 7 start with Codice, either through * or through
                            // the explicit list for index 3.
                            string chiave = row.ItemArray[0].ToString().Trim();
                            string parz = " where Codice = '" + EscapeSql(chiave) + "'";
                            string query = "";
                            switch (cTabella.SelectedIndex)
                            {
                                case 0:
                                    query = "Select * from tabcategorie " + parz + " order by Codice";
                                    lTerzoCampo.Content = "Sequenza";
                                    tCodice.MaxLength = 1;
                                    tDescrizione.MaxLength = 25;
                                    break;
                                case 1:
                                    query = "Select * from tabqualifiche " + parz + " order by Codice";
                                    lTerzoCampo.Content = "Sequenza";
                                    tCodice.MaxLength = 3;
                                    tDescrizione.MaxLength = 25;
                                    break;
                                case 2:
                                    query = "Select * from tabclaspeciali " + parz + "order by Codice";
                                    tCodice.MaxLength = 1;
                                    tDescrizione.MaxLength = 35;
                                    break;
                                case 3:
                                    query = "Select Codice,Descrizione, Durata_Serie 'Durata Serie',Sequenza, Piattelli from tabspecialita " + parz + " order by Sequenza";
                                    lTerzoCampo.Content = "Durata Serie";
                                    lQuartoCampo.Content = "Sequenza";
                                    lQuintoCampo.Content = "Piattelli";
                                    tCodice.MaxLength = 2;
                                    tDescrizione.MaxLength = 25;
                                    tTerzoCampo.MaxLength = 2;
                                    break;
                                case 4:
                                    query = "Select * from tabfucili " + parz + " order by Codice";
                                    tCodice.MaxLength = 2;
                                    tDescrizione.MaxLength = 25;
                                    break;
                                case 5:
                                    query = "Select * from tabcartucce " + parz + " order by Codice";
                                    tCodice.MaxLength = 2;
                                    tDescrizione.MaxLength = 25;
                                    break;
                                case 6:
                                    query = "Select * from tabnazioni " + parz + " order by Codice";
                                    tCodice.MaxLength = 3;
                                    tDescrizione.MaxLength = 15;
                                    break;
                                case 7:
                                    query = "Select * from tabcatsquadre  " + parz + "order by Codice";
                                    tCodice.MaxLength = 1;
                                    tDescrizione.MaxLength = 25;
                                    break;
                            }
                            // Indexes 8 and 9 build no query, so double-clicking their rows does
                            // nothing.
                            if (query == "")
                                return;
                            DataTable comuni = MainWindow._controller.EseguiQuery(query);
                            // Reads the first returned row. The lookup uses the key taken from the
                            // grid, so it is expected to find the row just displayed.
                            tCodice.Text = comuni.Rows[0][0].ToString().Trim();
                            tDescrizione.Text = comuni.Rows[0][1].ToString().Trim();
                            // Positions follow the query's column order. For index 3 that is
                            // Codice, Descrizione, Durata_Serie, Sequenza, Piattelli, which maps
                            // to columns 2, 3 and 4.
                            switch (cTabella.SelectedIndex)
                            {
                                case 0:
                                case 1:
                                    tTerzoCampo.Text = comuni.Rows[0][2].ToString().Trim();
                                    break;
                                case 3:
                                    tTerzoCampo.Text = comuni.Rows[0][2].ToString().Trim();
                                    tQuartoCampo.Text = comuni.Rows[0][3].ToString().Trim();
                                    tQuintoCampo.Text = comuni.Rows[0][4].ToString().Trim();
                                    break;
                            }
                            // Locking Codice keeps the key fixed, so the next save finds the
                            // existing row and takes the update path.
                            tCodice.IsReadOnly = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels any text input that contains a non-digit. Example: "7" passes, while "7a" or "-"
        /// is blocked. Setting Handled to true stops the text from reaching the box.
        /// </summary>
        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text) || e.Text.Contains(" ");
        }

        /// <summary>
        /// In a WPF TextBox the space key does not raise PreviewTextInput, so spaces are blocked
        /// here at the key level.
        /// </summary>
        private void NumericTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Deletes the row whose code is in tCodice. The code is passed as a one-row, one-column
        /// DataTable. There is no confirmation prompt. Indexes 8 and 9 have no table mapping and
        /// return without deleting.
        /// </summary>
        private void bCancella_Click(object sender, RoutedEventArgs e)
        {
            if (tCodice.Text == "")
            {
                return;
            }
            string tabelle = "";
            DataTable risultato = new DataTable();
            risultato.Columns.Add("Codice");
            DataRow riga = risultato.NewRow();
            riga["Codice"] = tCodice.Text;
            risultato.Rows.Add(riga);
            switch (cTabella.SelectedIndex)
            {
                case 0:
                    tabelle = "tabcategorie";
                    break;
                case 1:
                    tabelle = "tabqualifiche";
                    break;
                case 2:
                    tabelle = "tabclaspeciali";
                    break;
                case 3:
                    tabelle = "tabspecialita";
                    break;
                case 4:
                    tabelle = "tabfucili";
                    break;
                case 5:
                    tabelle = "tabcartucce";
                    break;
                case 6:
                    tabelle = "tabnazioni";
                    break;
                case 7:
                    tabelle = "tabcatsquadre";
                    break;
            }
            if (tabelle == "")
                return;
            MainWindow._controller.EseguiDeleteGenerico(tabelle, risultato);
            // Same finishing steps as a save: unlock the key box, report completion, and reload
            // and clear through popola.
            tCodice.IsReadOnly = false;
            MessageBox.Show("Elaborazione completata");
            popola();
        }

        /// <summary>
        /// Replaces the selected table's contents with rows read from the Access database. It
        /// deletes the existing rows, reads the source table through OleDb, and sends one insert
        /// per source row through the controller. Index 3 returns before anything runs, so
        /// specialita is never imported.
        /// </summary>
        private void bImportaDaGestGare_Click(object sender, RoutedEventArgs e)
        {
            string query = "";
            // Voglio eliminare tutto quello che c'era prima
            switch (cTabella.SelectedIndex)
            {
                case 0:
                    query = "delete from tabcategorie order by Codice";
                    break;
                case 1:
                    query = "delete from tabqualifiche order by Codice";
                    break;
                case 2:
                    query = "delete from tabclaspeciali order by Codice";
                    break;
                case 3:
                    return;
                case 4:
                    query = "delete from tabfucili order by Codice";
                    break;
                case 5:
                    query = "delete from tabcartucce order by Codice";
                    break;
                case 6:
                    query = "delete from tabnazioni order by Codice";
                    break;
                case 7:
                    query = "delete from tabcatsquadre order by Codice";
                    break;
                // Index 9 has no delete case, so existing ricevutepremi rows are kept and the
                // inserts below rely on insert ignore.
                case 8:
                    query = "delete from anagrafica";
                    break;
            }
            MainWindow._controller.EseguiQuery(query);
            // Builds the Access-side select from the same index. For index 9 the column list is
            // explicit and adds a computed AnnoGara column taken from YEAR(DataGara).
            switch (cTabella.SelectedIndex)
            {
                case 0:
                    query = "select * from tabcategorie order by Codice";
                    break;
                case 1:
                    query = "select * from tabqualifiche order by Codice";
                    break;
                case 2:
                    query = "select * from tabclaspeciali order by Codice";
                    break;
                case 4:
                    query = "select * from tabfucili order by Codice";
                    break;
                case 5:
                    query = "select * from tabcartucce order by Codice";
                    break;
                case 6:
                    query = "select * from tabnazioni order by Codice";
                    break;
                case 7:
                    query = "select * from tabcatsquadre order by Codice";
                    break;
                case 8:
                    query = "Select * from Anagrafica";
                    break;
                case 9:
                    query = "Select Anno, Progressivo, Tipo, Data, YEAR(DataGara) as AnnoGara, Gara, CodSocieta, Societa,Indirizzo,CAP,Localita, Provincia, Nazione, CFSocieta, cognome, Nome, Tessera, TipoTessera, DataNascita, ComuneNascita, ProvinciaNascita,ComuneResidenza,IndirizzoResidenza, Presso,ProvinciaResidenza, Nazionalita, CAPResidenza, CodiceFiscale,Email, Telefono,Cellulare,IBAN,Specialita, DataGara, DenominazioneGara,Codice,Reiscrizione,SpecificaPremio,Logo, ImportoPremio,Imponibile,Imposta,Iscrizione,Reintegro from RicevutePremi";
                    break;
            }
            // Opens a fixed local .mdb file through the Jet 4.0 OLE DB provider. Fill opens the
            // connection itself when it is closed and closes it again afterwards.
            OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\\GestGare\\GestGare.mdb");
            DataSet dataSet = new DataSet();
            OleDbDataAdapter adapter = new OleDbDataAdapter();
            OleDbCommand comando = new OleDbCommand();
            comando.Connection = conn;
            comando.CommandType = System.Data.CommandType.Text;
            comando.CommandText = query;
            adapter.SelectCommand = comando;
            adapter.Fill(dataSet, "tabella");
            // Each source row becomes its own statement. The target columns receive values by
            // position or by the source column names, so the target tables must match the source
            // layout.
            for (var i = 0; i < dataSet.Tables[0].Rows.Count; i++)
            {
                switch (cTabella.SelectedIndex)
                {
                    case 0:
                        // Inserts three positional values. For categorie the third source column
                        // is copied as it is.
                        query = "insert into tabcategorie values ('" + EscapeSql(dataSet.Tables[0].Rows[i][0].ToString().Trim()) + "','" + EscapeSql(dataSet.Tables[0].Rows[i][1].ToString().Trim()) + "','" + EscapeSql(dataSet.Tables[0].Rows[i][2].ToString().Trim()) + "')";
                        break;
                    case 1:
                        // The third value is the loop index, so Sequenza follows the source's
                        // Codice order starting from zero. Example: the third source row gets 2.
                        query = "insert into tabqualifiche values ('" + EscapeSql(dataSet.Tables[0].Rows[i][0].ToString().Trim()) + "','" + EscapeSql(dataSet.Tables[0].Rows[i][1].ToString().Trim()) + "','" + i.ToString().Trim() + "')";
                        break;
                    case 2:
                        query = "insert into tabclaspeciali values ('" + EscapeSql(dataSet.Tables[0].Rows[i][0].ToString().Trim()) + "','" + EscapeSql(dataSet.Tables[0].Rows[i][1].ToString().Trim()) + "')";
                        break;
                    case 3:
                        return;
                    case 4:
                        query = "insert into tabfucili values ('" + EscapeSql(dataSet.Tables[0].Rows[i][0].ToString().Trim()) + "','" + EscapeSql(dataSet.Tables[0].Rows[i][1].ToString().Trim()) + "')";
                        break;
                    case 5:
                        query = "insert into tabcartucce values ('" + EscapeSql(dataSet.Tables[0].Rows[i][0].ToString().Trim()) + "','" + EscapeSql(dataSet.Tables[0].Rows[i][1].ToString().Trim()) + "')";
                        break;
                    case 6:
                        query = "insert into tabnazioni values ('" + EscapeSql(dataSet.Tables[0].Rows[i][0].ToString().Trim()) + "','" + EscapeSql(dataSet.Tables[0].Rows[i][1].ToString().Trim()) + "')";
                        break;
                    case 7:
                        query = "insert into tabcatsquadre values ('" + EscapeSql(dataSet.Tables[0].Rows[i][0].ToString().Trim()) + "','" + EscapeSql(dataSet.Tables[0].Rows[i][1].ToString().Trim()) + "')";
                        break;
                    case 8:
                        // Builds the column list from the source column names, each quoted with
                        // QuotaColonna and separated by " , " except after the last one.
                        string interno = "(";
                        for (var l = 0;l< dataSet.Tables[0].Columns.Count; l++)
                        {
                            interno = interno + QuotaColonna(dataSet.Tables[0].Columns[l].ColumnName) + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                        }
                        interno = interno + ") values (";
                        for (var l=0;l < dataSet.Tables[0].Columns.Count;l++)
                        {
                            // DataNascita arrives as the string form of a date. The first ten
                            // characters are split on '/' and reordered to year-month-day.
                            // Example: "05/03/1980 00:00:00" gives "05/03/1980", which splits into
                            // 05, 03 and 1980 and becomes '1980-03-05'. This relies on the
                            // dd/MM/yyyy pattern that Page_Loaded sets on the thread culture. An
                            // empty value becomes an unquoted NULL.
                            if (dataSet.Tables[0].Columns[l].ColumnName == "DataNascita")
                            {
                                if (dataSet.Tables[0].Rows[i][l].ToString().Trim() != "")
                                {
                                    string daFormattare = dataSet.Tables[0].Rows[i][l].ToString().Trim().Substring(0, 10);
                                    string[] temp = daFormattare.Split('/');
                                    interno = interno + "'" + EscapeSql(temp[2] + "-" + temp[1] + "-" + temp[0]) + "' " + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                                }
                                else
                                {
                                    interno = interno + "NULL " + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                                }
                            }
                            else if (dataSet.Tables[0].Columns[l].ColumnName == "Id_ShootingData")
                            {
                                // An empty Id_ShootingData is sent as '0' rather than as NULL.
                                interno = interno + "'" + (dataSet.Tables[0].Rows[i][l].ToString().Trim() == "" ? "0" : EscapeSql(dataSet.Tables[0].Rows[i][l].ToString().Trim())) + "' " + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                            }
                            else
                            {
                                // All other values are trimmed, escaped and sent as quoted
                                // strings, whatever their source type.
                                interno = interno + "'" + EscapeSql(dataSet.Tables[0].Rows[i][l].ToString().Trim()) + "' " + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                            }
                               
                        }
                        interno = interno + ")";
                        query = "insert ignore into anagrafica " + interno;
                        break;
                    case 9:
                        interno = "(";
                        for (var l = 0; l < dataSet.Tables[0].Columns.Count; l++)
                        {
                            interno = interno + QuotaColonna(dataSet.Tables[0].Columns[l].ColumnName) + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                        }
                        interno = interno + ") values (";
                        for (var l = 0; l < dataSet.Tables[0].Columns.Count; l++)
                        {
                            // Applies the same day/month/year reordering as for anagrafica, here
                            // to the three date columns DataNascita, Data and DataGara. The
                            // computed AnnoGara is a number, so it falls to the plain quoted
                            // branch.
                            if (dataSet.Tables[0].Columns[l].ColumnName == "DataNascita" || dataSet.Tables[0].Columns[l].ColumnName == "Data" || dataSet.Tables[0].Columns[l].ColumnName == "DataGara")
                            {
                                if (dataSet.Tables[0].Rows[i][l].ToString().Trim() != "")
                                {
                                    string daFormattare = dataSet.Tables[0].Rows[i][l].ToString().Trim().Substring(0, 10);
                                    string[] temp = daFormattare.Split('/');
                                    interno = interno + "'" + EscapeSql(temp[2] + "-" + temp[1] + "-" + temp[0]) + "' " + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                                }
                                else
                                {
                                    interno = interno + "NULL " + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                                }
                            }
                            else if (dataSet.Tables[0].Columns[l].ColumnName == "Id_ShootingData")
                            {
                                interno = interno + "'" + (dataSet.Tables[0].Rows[i][l].ToString().Trim() == "" ? "0" : EscapeSql(dataSet.Tables[0].Rows[i][l].ToString().Trim())) + "' " + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                            }
                            else
                            {
                                interno = interno + "'" + EscapeSql(dataSet.Tables[0].Rows[i][l].ToString().Trim()) + "' " + (l == dataSet.Tables[0].Columns.Count - 1 ? "" : " , ");
                            }
                        }
                        interno = interno + ")";
                        // insert ignore lets rows that collide with rows already in ricevutepremi
                        // be passed over, which matters because this table is not emptied first.
                        query = "insert ignore into ricevutepremi " + interno;
                        break;
                }
                // Each row's insert runs as a separate call, so rows inserted before a failing one
                // stay in the table.
                MainWindow._controller.EseguiQueryGenerica(query);
            }
            MessageBox.Show("Importazione completata");
        }

        /// <summary>
        /// Sets the thread's culture to Italian with a dd/MM/yyyy short date pattern. The import's
        /// date reordering depends on that pattern. The pattern is set on the same CultureInfo
        /// instance already assigned to the thread, so it takes effect. The labels and buttons are
        /// then filled from the resource strings, and the title shows Resource.Crea until a table
        /// is chosen.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CultureInfo ci = new CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            lTabella.Content = Resource.Tabella;
            bImportaDaGestGare.Content = Resource.IMPORTA_DA_GESTGARE;
            lTitolo.Content = Resource.Crea;
            lCodice.Content = Resource.Codice;
            lDescrizione.Content = Resource.Descrizione;
            bMemorizza.Content = Resource.Memorizza;
            bCancella.Content = Resource.Cancella;
        }
    }
}
