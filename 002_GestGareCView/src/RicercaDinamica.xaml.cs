/*
 * Shows a search grid whose query depends on the mode passed to the constructor and, for the
 * detail modes, on a group id; most queries are also limited to the current year and race in
 * MainWindow.glo. The grid is filled when the window loads and again when the search button is
 * pressed. Double-clicking a row writes that row's first column into the static
 * UserController.id_ricerca and hides the window, so the code that opened it can read the chosen
 * id afterward.
 */
using System.Windows;
using System.Windows.Input;
using GestGareC_Controller;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Windows.Data;
using System;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Linq.Expressions;
using GestGareC_Model;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using GestGareC_View.Resources;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per RicercaDinamica.xaml
    /// </summary>
    public partial class RicercaDinamica : Window
    {

        UserController _controller;
        /// <summary>
        /// Mode key chosen by the caller; only the four strings in cerca_gara's switch produce a
        /// query.
        /// </summary>
        string cosa = "";
        /// <summary>
        /// Group id as text, used only by the two detail modes.
        /// </summary>
        string gruppo = "";
        public RicercaDinamica(string args, string gr)
        {
            InitializeComponent();
            cosa = args;
            gruppo = gr;
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void dgGare_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement item = e.MouseDevice.DirectlyOver;
            if (item != null && item is FrameworkElement)
            {
                if ((((FrameworkElement)item).Parent is DataGridCell))
                {
                    DataGrid grd = (DataGrid)sender;
                    if (grd.SelectedItems != null && grd.SelectedItems.Count == 1)
                    {
                        DataRowView row_selected = grd.SelectedItem as DataRowView;
                        if (row_selected != null)
                        {
                            DataRow row = row_selected.Row;
                            // Every query in cerca_gara puts the id in the first column, so column
                            // 0 is always the selected record's id.
                            UserController.id_ricerca = row.ItemArray[0].ToString().Trim();
                            // Hiding rather than closing leaves the instance alive so it can be
                            // shown again.
                            this.Hide();
                        }
                    }
                }
            }
        }

        private void bCerta_Click(object sender, RoutedEventArgs e)
        {
            cerca_gara();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cerca_gara();
        }
        void cerca_gara()
        {
            string query = "";
            long idGruppo;
            switch(cosa)
            {
                case "gruppocriterio":
                    query = "select Id, N_Componenti 'Numero Componenti' from gestgaredb.criterisquadre where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Id"; 
                    break;
                case "gruppodettaglio":
                    // A group that is null, blank or not a whole number returns without running a
                    // query and leaves the grid as it was; for example, " 12 " is trimmed and
                    // parsed to 12.
                    if (!long.TryParse(gruppo?.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out idGruppo)) return;
                    query ="select IdCriterioTEstata 'Id',Minimo,Massimo,Descrizione from gestgaredb.criteri_catqua_testata where IdCriterio = " + idGruppo.ToString(System.Globalization.CultureInfo.InvariantCulture) + " order by IdCriterioTestata";
                    break;
                case "gruppoprefissate":
                    query = "Select ID 'Id',IDCriterio 'Gruppo', N_Componenti 'Numero Componenti' from gestgaredb.criterisquadreprefissate where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by IDCriterio";
                    break;
                case "gruppodettaglioprefissate":
                    if (!long.TryParse(gruppo?.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out idGruppo)) return;
                    // Keeps only headers whose criterion belongs to the current year and race and
                    // equals the chosen group.
                    query = "Select IDTestata 'ID',Descrizione from gestgaredb.criterisquadreprefissate_testata  a where IDCriterio in  (Select id from gestgaredb.criterisquadreprefissate b where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and b.ID = a.IDCriterio and IDCriterio = " + idGruppo.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ) ";
                    break;
            }
            var dt = MainWindow._controller.EseguiQuery(query);
            // The grid is bound to the DataTable itself and shows its default view, with column
            // names taken from the aliases in the query.
            dgGare.SetBinding(DataGrid.ItemsSourceProperty, new Binding() { Source = dt });

        }
    }
}
