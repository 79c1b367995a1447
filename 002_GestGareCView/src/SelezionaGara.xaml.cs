/*
 * A window that lists competitions that are not cancelled, newest start date first, and filters
 * them in memory by the text typed in tDenominazione. Loading sets the Italian culture and labels
 * and runs a first search; the Cerca button searches again. Double-clicking a single row copies
 * its year, competition and description into the static GP fields and hides the window.
 */
using GestGareC_Controller;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for SelezionaGara.xaml
    /// </summary>
    public partial class SelezionaGara : Window
    {
        private UserController _controller;
        public SelezionaGara()
        {
            InitializeComponent();
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void dgGare_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click whose target sits directly inside a DataGridCell selects a
            // competition; clicks on headers or empty space fall through.
            IInputElement issuer = e.MouseDevice.DirectlyOver;
            if (issuer != null && issuer is System.Windows.FrameworkElement)
            {
                if (((System.Windows.FrameworkElement)issuer).Parent is DataGridCell)
                {
                    var grid = sender as DataGrid;

                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        var rowView = grid.SelectedItem as System.Data.DataRowView;

                        if (rowView != null)
                        {
                            var dr = rowView.Row;
                            // Indices 0 to 2 match Anno, Gara, Denominazione1 in the select of
                            // cerca_gara.
                            GP.anno = dr.ItemArray[0].ToString().Trim();
                            GP.gara = dr.ItemArray[1].ToString().Trim();
                            GP.denominazione = dr.ItemArray[2].ToString().Trim();
                            // Hide keeps the window object alive, so it can be shown again.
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
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            cultureInfo.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            lDenominazione.Content = GestGareC_View.Resources.Resource.Denominazione;
            bCerta.Content = GestGareC_View.Resources.Resource.Cerca;
            cerca_gara();
        }

        private void cerca_gara()
        {
            string filtro = tDenominazione.Text;
            // All rows are fetched and the text filter is applied afterwards in code, never in the
            // SQL.
            string mycommand = "select Anno, Gara, Denominazione1, DATE_FORMAT(Data_Inizio, '%d/%m/%Y') 'Data Inizio',DATE_FORMAT(Data_Fine, '%d/%m/%Y') 'Data Fine', Specialita 'Spec' from gestgaredb.programma where Annullata = 0 order by data_inizio desc";
            System.Data.DataTable dt = MainWindow._controller.EseguiQuery(mycommand);
            // The comparer comes from the current culture, which Window_Loaded sets to Italian.
            System.Globalization.CompareInfo confronto = System.Globalization.CultureInfo.CurrentCulture.CompareInfo;
            // Walking backwards keeps the indices of rows not yet visited valid after RemoveAt.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                object den = dt.Rows[i]["Denominazione1"];
                // Case and accents are ignored, so "citta" matches "Città". An empty filter
                // matches at index 0 and keeps every row, while a null description is always
                // removed.
                if (den == null || den == DBNull.Value ||
                    confronto.IndexOf(den.ToString(), filtro, System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreNonSpace) < 0)
                {
                    dt.Rows.RemoveAt(i);
                }
            }
            dgGare.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dt });
        }
    }
}
