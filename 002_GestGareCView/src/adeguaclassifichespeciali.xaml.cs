/*
 * Lets the user remap special ranking codes imported into the registrations of one year (anno) and
 * race (gara) onto a locally defined special ranking. On load, the grid lists each distinct
 * imported code, whether it exists in tabclaspeciali and its local description, and the combo box
 * lists local rankings as "code-description". Double-clicking a grid cell copies that row's code
 * into the text box. Confirming rewrites the code in the registrations, replaces the program's
 * link to it with the chosen one, and reloads the grid. All queries go through the static
 * MainWindow._controller.
 */
using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per adeguaClassificheSpeciali.xaml
    /// </summary>
    public partial class AdeguaClassificheSpeciali : Window
    {
        /// <summary>
        /// anno and gara are concatenated into the SQL without quotes, so they must hold text that
        /// is valid there as a literal, such as a number.
        /// </summary>
        public string anno;
        public string gara;
        private UserController _controller;
        public AdeguaClassificheSpeciali(string a, string g)
        {
            InitializeComponent();
            anno = a;
            gara = g;
        }
        public void SetController(UserController controller)
        {
            _controller = controller;
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string valore)
        {
            return valore == null ? valore : valore.Replace("'", "''");
        }
        private void bConferma_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only code, or no selected local ranking, leaves the data
            // untouched.
            if (tCodiceImportato.Text.Trim() == "")
                return;
            if (cbClassifiche.SelectedIndex < 0)
                return;
            // The combo text "ABC-Description" is split on '-' so only "ABC" is written; the
            // imported code is matched exactly as typed, without trimming.
            string query = "update gestgaredb.iscrizioni_classifichespeciali set classifica_speciale = '" + EscapeSql(cbClassifiche.Items[cbClassifiche.SelectedIndex].ToString().Trim().Split('-')[0]) + "' where idiscrizioni in (select id from gestgaredb.iscrizioni where anno = " + anno + " and gara = " + gara + ") and  Classifica_speciale = '" + EscapeSql(tCodiceImportato.Text) + "'";
            MainWindow._controller.EseguiQueryGenerica(query);

            // Drops the old code's link for this year and race's program before the chosen code is
            // linked below.
            query = "delete from gestgaredb.programma_claspeciali where idprogramma in (select id from gestgaredb.programma where\r\n" +
                    "                    anno = " + anno + " and gara = " + gara + ") and claspeciale = '" + EscapeSql(tCodiceImportato.Text) + "'";
            
            MainWindow._controller.EseguiQueryGenerica(query);

            // The inner select is used as a single value, so it expects exactly one programma row
            // for this anno and gara.
            query = "insert into gestgaredb.programma_claspeciali values ((select id from gestgaredb.programma where\r\n" +
                    "                    anno = " + anno + " and gara = " + gara + "), '" + EscapeSql(cbClassifiche.Items[cbClassifiche.SelectedIndex].ToString().Trim().Split('-')[0]) + "')";
            MainWindow._controller.EseguiQueryGenerica(query);

            // Reloading the grid removes the remapped code, since no registration carries it any
            // more.
            tCodiceImportato.Text = "";
            MessageBox.Show("Dato salvato");
            popola_elenco();

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            popola_elenco();
            popola_classifiche();
        }
        /// <summary>
        /// Items are appended without clearing first, so this relies on being called only once,
        /// from Window_Loaded.
        /// </summary>
        private void popola_classifiche()
        {
            string query = "select * from gestgaredb.tabclaspeciali order by Descrizione";
            DataTable dt = MainWindow._controller.EseguiQuery(query);

            for(int i = 0; i < dt.Rows.Count; i++)
            {
                // Takes the first two columns as code and description; bConferma_Click splits this
                // text back on '-' to recover the code.
                cbClassifiche.Items.Add(dt.Rows[i][0].ToString().Trim() + "-" + dt.Rows[i][1].ToString().Trim());
            }
        }
        private void popola_elenco()
        {
            // Grouping by the code yields each imported special ranking once, however many
            // registrations use it.
            string query = "SELECT Classifica_Speciale FROM gestgaredb.iscrizioni_classifichespeciali a, \r\n" +
                           "                    gestgaredb.iscrizioni b where a.idIscrizioni = b.id  \r\n" +
                           "                    and Anno = " + anno  + " and Gara = " + gara + "\r\n" +
                            "                    group by a.Classifica_Speciale";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            //Mostra nell'elenco
            DataTable dataTable = new DataTable();

            //Aggiunge le colonne al datatable
            dataTable.Columns.Add("Codice Importato");
            dataTable.Columns.Add("Presente in locale");
            dataTable.Columns.Add("Descrizione Clas Spec Locale");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                //Creazione della riga
                DataRow dataRow = dataTable.NewRow();

                //Value della riga aggiunta
                dataRow[0] = dt.Rows[i][0].ToString().Trim(); 


                // One lookup per listed code decides the "Presente in locale" and description
                // columns.
                query = "select * from gestgaredb.tabclaspeciali where codice = '" + EscapeSql(dt.Rows[i][0].ToString().Trim()) + "'";
                DataTable dt1 = MainWindow._controller.EseguiQuery(query);
                dataRow[1] = dt1.Rows.Count == 0 ? "No" : "Si";
                dataRow[2] = "";
                if (dt1.Rows.Count > 0)
                {
                    // The description is the second column of the first matching local row.
                    dataRow[2] = dt1.Rows[0][1].ToString().Trim();
                }

                
                //Aggiunge la riga al datatable
                dataTable.Rows.Add(dataRow);

            }
            dgClassificheSpeciali.ItemsSource = dataTable.DefaultView;
        }

        /// <summary>
        /// Acts only when the element under the pointer sits directly inside a DataGridCell and
        /// exactly one row is selected; it then puts that row's first-column code into the text box
        /// for bConferma_Click.
        /// </summary>
        private void dgClassificheSpeciali_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = e.MouseDevice.DirectlyOver;
            if (item is null == false && item is FrameworkElement)
            {
                if (((FrameworkElement)item).Parent is DataGridCell)
                {
                    var grid = sender as DataGrid;
                    if (grid is null == false && grid.SelectedItems is null == false && grid.SelectedItems.Count == 1)
                    {
                        var row = grid.SelectedItem as DataRowView;
                        if (row is null == false)
                        {
                            DataRow ir = row.Row;
                            String codiceImportato = ir.ItemArray[0].ToString().Trim();
                            tCodiceImportato.Text = codiceImportato;
                        }
                    }
                }
            }
        }
    }
}
