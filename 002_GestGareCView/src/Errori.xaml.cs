/*
 * Lists the rows of the errori table in a grid, newest first, and lets the user delete them all or
 * double-click a row to see its fields in the cv detail panel. Every query goes through the static
 * MainWindow._controller. Each reload hides the panel and sets the controller's statoErrore to
 * false. Page_Loaded sets the thread to Italian culture and fills the labels and buttons from the
 * resource strings.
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
    /// Logica di interazione per Errori.xaml
    /// </summary>
    public partial class Errori : Page,Interface1
    {
        private UserController _controller;
        public Errori()
        {
            InitializeComponent();
            // The grid is filled in the constructor, before SetController can be called, because
            // reading needs only MainWindow._controller.
            leggierrori();
        }
        public void SetController(UserController controller)
        {
            _controller = controller;
        }
        private void leggierrori()
        {
            cv.Visibility = Visibility.Hidden;
            // The column order matters: the double-click handler reads fields by position, with 0
            // as ID and 1 to 4 as date, module, procedure and description.
            DataTable dt = MainWindow._controller.EseguiQuery("select idErrori 'ID',DataOra 'Data Evento',Modulo, Procedura,Descrizione from errori order by DataOra desc");
            risultati.ItemsSource = dt.DefaultView;
            MainWindow._controller.statoErrore = false;

        }

        private void bPulisci_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._controller.EseguiQueryGenerica("delete from errori");
            // Reloading after the delete shows the now empty table and resets statoErrore again.
            leggierrori();
        }

        private void risultati_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change hides the panel, including the change caused by reloading the
            // grid; it is shown again when its fields are refilled on double-click.
            cv.Visibility = Visibility.Hidden;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            cv.Visibility = Visibility.Hidden;
        }

        private void risultati_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement ee = e.MouseDevice.DirectlyOver;
            if (ee != null && ee is FrameworkElement)
            {
                // Only a click whose element sits inside a DataGridCell opens the panel, so
                // double-clicks on headers or on empty grid space are ignored.
                if (((FrameworkElement)ee).Parent is DataGridCell)
                {
                    var grid = sender as DataGrid;
                    // With several rows selected the panel stays hidden.
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        var rowView = grid.SelectedItem as DataRowView;
                        if (rowView != null)
                        {
                            var row = rowView.Row;
                            // Index 0, the ID, is not shown in the panel.
                            t1.Text = row.ItemArray[1].ToString().Trim();
                            t2.Text = row.ItemArray[2].ToString().Trim();
                            t3.Text = row.ItemArray[3].ToString().Trim();
                            t4.Text= row.ItemArray[4].ToString().Trim();
                            cv.Visibility = Visibility.Visible;


                        }
                    }
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var culture = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            // The pattern is changed on the same instance already set as CurrentCulture, so it
            // still applies to this thread's short dates.
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            bPulisci.Content = GestGareC_View.Resources.Resource.Cancella_tutti_gli_errori;
            label.Content = GestGareC_View.Resources.Resource.Data_ora;
            label_Copy.Content = GestGareC_View.Resources.Resource.Modulo;
            button.Content = GestGareC_View.Resources.Resource.Chiudi;
            label_Copy1.Content = GestGareC_View.Resources.Resource.Procedura;
            label_Copy2.Content = GestGareC_View.Resources.Resource.Descrizione;
        }
    }
}
