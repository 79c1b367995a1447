/*
 * Lists competitions from gestgaredb.ricevutepremi whose name contains the typed text, grouped by
 * year, number, name, date and speciality and newest first. Picking a row writes its year, number
 * and name into static fields of GP and hides the window rather than closing it. A row is picked
 * by double-click, or also by plain selection when the settings row enables single click.
 */
using GestGareC_Controller;
using GestGareC_View.Resources;
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per RicercaGareGP.xaml
    /// </summary>
    public partial class RicercaGareGP : Window
    {
        private UserController _controller;
        /// <summary>
        /// Stays false, so only double-click picks, until leggiimpostazioni reads a settings row.
        /// </summary>
        bool clicksingolo = false;
        
        public RicercaGareGP()
        {
            InitializeComponent();
        }

        public void SetController(UserController controller)
        {
            this._controller = controller;
        }

        /// <summary>
        /// Only the first row of gestpremi.impostazioni is read; single click is on when its column
        /// 3 is "1", and with no rows the flag keeps its value.
        /// </summary>
        private void leggiimpostazioni()
        {
            string query = "select * from gestpremi.impostazioni";
            DataTable tabella = MainWindow._controller.EseguiQuery(query);
            if (tabella.Rows.Count > 0)
            {
                clicksingolo = (tabella.Rows[0][3].ToString().Trim() == "1" ? true : false);
            }
        }

        private void dgGare_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.IInputElement element = e.MouseDevice.DirectlyOver;
            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is DataGridCell)
                {
                    var grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        DataRowView rowview = grid.SelectedItem as DataRowView;
                        if (rowview != null)
                        {
                            DataRow row = rowview.Row;

                            // Columns follow the query aliases: 0 is Anno, 1 is Gara, 2 is
                            // Descrizione Gara.
                            GP.anno = row.ItemArray[0].ToString().Trim();
                            GP.gara = row.ItemArray[1].ToString().Trim();
                            GP.denominazione = row.ItemArray[2].ToString().Trim();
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
            CultureInfo ci = new CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            lDenominazione.Content = GestGareC_View.Resources.Resource.Denominazione;
            bCerta.Content = GestGareC_View.Resources.Resource.Cerca;

            // The list is loaded first and the click setting read after it.
            cerca_gara();
            leggiimpostazioni();
        }

        private void cerca_gara()
        {
            // Backslashes are doubled and each ' becomes '' so the text stays inside the quoted
            // LIKE literal; an empty box matches every name.
            string filtro = tDenominazione.Text.Replace("\\", "\\\\").Replace("'", "''");
            string query = @"SELECT AnnoGara 'Anno', Gara, DenominazioneGara 'Descrizione Gara', date_format(DataGara, '%d/%m/%Y') 'Data Gara', Specialita FROM gestgaredb.ricevutepremi
                where DenominazioneGara like '%" + filtro + @"%'
                group by AnnoGara,Gara,  DenominazioneGara, datagara , Specialita
                order by datagara desc";
            DataTable dati = MainWindow._controller.EseguiQuery(query);
            // The grid is bound to the DataTable itself through a new Binding each search.
            dgGare.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dati });
        }

        private void dgGare_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With single click off, selection changes are ignored and only the double-click
            // handler picks a row.
            if (!clicksingolo)
                return;
            try
            {
                DataGrid grid = sender as DataGrid;
                if (grid == null)
                    return;
                if (grid.SelectedItem == null)
                    return;
                DataRowView rowview = grid.SelectedItem as DataRowView;
                if (rowview == null)
                    return;
                DataRow row = rowview.Row;

                GP.anno = row.ItemArray[0].ToString().Trim();
                GP.gara = row.ItemArray[1].ToString().Trim();
                GP.denominazione = row.ItemArray[2].ToString().Trim();
                this.Hide();
            }
            catch (System.Exception ex)
            {
                // Any exception while reading the row is shown in a message box, and the window
                // then stays visible.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
