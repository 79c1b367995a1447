/*
 * A WPF page that shows the prize groups of the race and year held in MainWindow.glo and lets the
 * user close (consuntivare) or reopen one group. Every read and write goes through
 * MainWindow._controller, which runs SQL text and returns DataTables bound to the grids.
 * Double-clicking a prize row fills the group and description boxes, loads that group's history
 * and sets the button caption. The button handler then re-reads the latest history row and adds a
 * 'C' (closed) or 'A' (reopened) row to premi_consuntivati, which this page only ever inserts
 * into. A group's state is its most recent row by DataOra.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using GestGareC_Controller;
using System.Security.Cryptography;
using System.Net;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;
using System.Net.NetworkInformation;
using Image = System.Windows.Controls.Image;
using System.Globalization;
using System.Threading;
using static System.Net.WebRequestMethods;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per FinePremi.xaml
    /// </summary>
    public partial class FinePremi : System.Windows.Controls.Page
    {
        private GestGareC_Controller.UserController _controller;
        public FinePremi()
        {
            this.InitializeComponent();
        }
        public void SetController(GestGareC_Controller.UserController controller) 
        {
            this._controller = controller;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {


            // Italian is set as both the UI and the formatting culture of the current thread
            // before the labels are filled, so the Resource lookups below return their Italian
            // texts.
            CultureInfo currCulture = new CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = currCulture;
            Thread.CurrentThread.CurrentCulture = currCulture;
            // This takes effect even though it runs after the assignments above, because the
            // thread holds this same writable CultureInfo instance and not a copy.
            currCulture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            lAnno1.Content = GestGareC_View.Resources.Resource.Anno;
            lGara1.Content = GestGareC_View.Resources.Resource.Gara;
            lSpecialità.Content = GestGareC_View.Resources.Resource.Specialità;

            // The header values come from the shared MainWindow.glo state, so this page needs
            // glo.anno, glo.gara and glo.specialita to be set before it loads.
            lGara.Content = MainWindow.glo.gara;
            lAnno.Content = MainWindow.glo.anno;
            lSpecialita.Content = MainWindow._controller._90D01_desSpe(MainWindow.glo.specialita);
            popolapremi();
        }

        private void popolapremi()
        {
            // The column order matters: the double-click handler reads ItemArray[0] as the group
            // and ItemArray[1] as the description.
            string query = "select Gruppo, Descrizione, Riservato from gestgaredb.premi where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Gruppo";
            DataTable lstCod = MainWindow._controller.EseguiQuery(query);
            dbElencoPremi.ItemsSource = lstCod.DefaultView;
        }

        /// <summary>
        /// Works on the group typed in or filled by double-click, not on the grid selection, and
        /// re-reads its state from the database before acting.
        /// </summary>
        private void bConsuntia_Click(object sender, RoutedEventArgs e)
        {
            // An empty box or text that is not an integer ends the handler without any message.
            if (tGruppoPremio.Text == "") return;
            long gruppoPremio;
            if (!long.TryParse(tGruppoPremio.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out gruppoPremio)) return;
            // The parsed number is formatted again with the invariant culture, so the SQL only
            // gets digits: for example " 07 " parses to 7 and goes into the queries as "7".
            string gruppo = gruppoPremio.ToString(CultureInfo.InvariantCulture);
            // Only the newest operation counts. A 'C' there means the group is closed; 'A' or no
            // rows means it is open.
            string queryStato = "select Operazione from gestgaredb.premi_consuntivati where idpremio in " +
                "(select id from gestgaredb.premi where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and gruppo = " + gruppo + ") order by DataOra DESC";
            DataTable dtStato = MainWindow._controller.EseguiQuery(queryStato);
            // The caption is worked out again from the database, so the branch below follows the
            // stored state even if it changed after the double-click. A group with no history gets
            // "Consuntiva Premio".
            bConsuntia.Content = (dtStato.Rows.Count > 0 && dtStato.Rows[0][0].ToString().Trim() == "C") ? "Riapri Premio" : "Consuntiva Premio";
            // The branch is chosen by comparing caption text, so this string must match the one
            // set just above.
            if (bConsuntia.Content.ToString().Trim() == "Consuntiva Premio") // procedo alla consuntivazione
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Sei sicuro di voler procedre alla consuntivazione del premio selezionato?", "Conferma", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    // The insert lists no columns and relies on the table order (id of the prize,
                    // timestamp, operation). The subquery must return exactly one id for this
                    // year, race and group, or MySQL rejects the statement.
                    string Query = "insert into gestgaredb.premi_consuntivati values ((select id from gestgaredb.premi where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and gruppo = " + gruppo + "), NOW(),'C')";
                    MainWindow._controller.EseguiQueryGenerica(Query);
                    bConsuntia.Content = "Riapri Premio";
                }
                else
                {
                    return;
                }

            }
            else // in questo caso devo riaprire la consuntivazione
            {
                // Reopening: first check whether receipts were already issued for this group. If
                // none exist, the simple reopen at the bottom of this branch is used.
                string Query = "select * from gestgaredb.ricevutepremi where AnnoGara = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + gruppo + " ";
                DataTable dt = MainWindow._controller.EseguiQuery(Query);
                if (dt.Rows.Count > 0)
                {
                    // Checks whether a gestpremi schema exists on the same server. The movements
                    // check below can only run when it does.
                    Query = @"SELECT SCHEMA_NAME
                    FROM INFORMATION_SCHEMA.SCHEMATA
                    WHERE SCHEMA_NAME = 'gestpremi'; ";
                    DataTable dt2 = MainWindow._controller.EseguiQuery(Query);
                    if (dt2.Rows.Count != 0)
                    {
                        // Receipts that match a gestpremi.premi row on Anno, Progressivo and Tipo
                        // count as movements. Any such match blocks the reopen.
                        Query = @"SELECT * FROM gestgaredb.ricevutepremi a, gestpremi.premi b where
                        a.Anno = b.Anno and a.Progressivo = b.Progressivo and a.Tipo = b.Tipo and 
                        a.AnnoGara = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + gruppo;
                        DataTable dt4 = MainWindow._controller.EseguiQuery(Query);
                        if (dt4.Rows.Count == 0)
                        {
                            // No movements were found, so after confirmation the group's receipts
                            // are deleted and an 'A' row records the reopening.
                            MessageBoxResult result = System.Windows.MessageBox.Show("Sei sicuro di voler cancellare tutte le ricevute premi del gruppo selezionato?", "Conferma", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
                            if (result == MessageBoxResult.OK)
                            {
                                Query = "delete from gestgaredb.ricevutepremi where AnnoGara = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + gruppo;
                                MainWindow._controller.EseguiQueryGenerica(Query);
                                System.Windows.MessageBox.Show("Ricevute premi cancellate!");
                                Query = "insert into gestgaredb.premi_consuntivati values ((select id from gestgaredb.premi where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and gruppo = " + gruppo + "), NOW(),'A')";
                                MainWindow._controller.EseguiQueryGenerica(Query);
                                bConsuntia.Content = "Consuntiva Premio";
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Esistono movimentazioni per i premi interessati, di conseguenza non è possibile procedere con quanto richiesto.");
                            return;
                        }
                    }
                    else
                    {
                        // Without the gestpremi schema, movements cannot be checked, so the same
                        // confirmation, delete and 'A' insert follow directly.
                        MessageBoxResult result = System.Windows.MessageBox.Show("Sei sicuro di voler cancellare tutte le ricevute premi del gruppo selezionato?", "Conferma", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
                        if (result == MessageBoxResult.OK)
                        {
                            Query = "delete from gestgaredb.ricevutepremi where AnnoGara = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + gruppo;
                            MainWindow._controller.EseguiQueryGenerica(Query);
                            Query = "insert into gestgaredb.premi_consuntivati values ((select id from gestgaredb.premi where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and gruppo = " + gruppo + "), NOW(),'A')";
                            MainWindow._controller.EseguiQueryGenerica(Query);
                            System.Windows.MessageBox.Show("Ricevute premi cancellate!");
                            bConsuntia.Content = "Consuntiva Premio";
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    // No receipts exist, so reopening only needs the 'A' history row.
                    MessageBoxResult result = System.Windows.MessageBox.Show("Sei sicuro di voler procedre alla riapertura del premio selezionato?", "Conferma", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        Query = "insert into gestgaredb.premi_consuntivati values ((select id from gestgaredb.premi where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and gruppo = " + gruppo + "), NOW(),'A')";
                        MainWindow._controller.EseguiQueryGenerica(Query);
                        bConsuntia.Content = "Consuntiva Premio";
                    }
                    else
                    {
                        return;
                    }
                }
            }
            // The history grid is refreshed only after a completed operation. Every cancel or
            // block path returns before this. MySQL formats the timestamp and turns 'C' into
            // "Consuntivata" and any other code into "Riaperta".
            string query = "Select date_format(DataOra, '%d/%m/%Y %H:%i') 'Data Operazione', IF(Operazione = 'C','Consuntivata','Riaperta') 'Operazione' from gestgaredb.premi_consuntivati where idpremio in " +
                "(select id from gestgaredb.premi where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and gruppo = " + gruppo + ") order by DataOra DESC";
            DataTable lstCod = MainWindow._controller.EseguiQuery(query);
            dgStoricoChiusure.ItemsSource = lstCod.DefaultView;
        }

        /// <summary>
        /// Loads the double-clicked prize group into the edit boxes and shows its history, so the
        /// user can act on it with the button.
        /// </summary>
        private void dbElencoPremi_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DirectlyOver is the innermost element under the mouse, such as the TextBlock inside
            // a cell.
            var dep = (DependencyObject)e.MouseDevice.DirectlyOver;
            if (dep != null && dep is FrameworkElement)
            {
                // Only clicks on an element whose logical parent is a DataGridCell go on, so
                // double-clicks on headers or empty space do nothing.
                if (((FrameworkElement)dep).Parent is DataGridCell)
                {
                    // test the selected items length
                    DataGrid grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        DataRowView rowView = grid.SelectedItem as DataRowView;
                        if (rowView != null)
                        {
                            DataRow row = rowView.Row;
                            // Column 0 is Gruppo and column 1 is Descrizione, following the select
                            // in popolapremi.
                            string gruppo = row.ItemArray[0].ToString().Trim();
                            tGruppoPremio.Text = gruppo;
                            tDescrizionePremio.Text = row.ItemArray[1].ToString().Trim();

                            string query = "Select date_format(DataOra, '%d/%m/%Y %H:%i') 'Data Operazione', IF(Operazione = 'C','Consuntivata','Riaperta') 'Operazione' from gestgaredb.premi_consuntivati where idpremio in " +
                                "(select id from gestgaredb.premi where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and gruppo = " + gruppo + ") order by DataOra DESC";
                            DataTable dtStorico = MainWindow._controller.EseguiQuery(query);
                            dgStoricoChiusure.ItemsSource = dtStorico.DefaultView;
                            // The caption starts at the default and changes only when the newest
                            // history row says closed. So a group with no history or last reopened
                            // shows "Consuntiva Premio".
                            bConsuntia.Content = "Consuntiva Premio";
                            if (dtStorico.Rows.Count > 0)
                            {
                                // Column 1 holds the text produced by the IF in the query, so this
                                // compares against "Consuntivata" rather than the stored code 'C'.
                                // Rows are newest first, so row 0 is the current state.
                                if (dtStorico.Rows[0][1].ToString().Trim() == "Consuntivata")
                                {
                                    bConsuntia.Content = "Riapri Premio";
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
