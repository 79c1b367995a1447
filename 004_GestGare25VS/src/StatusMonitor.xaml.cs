/*
 * Lets the user pick what one monitor shows by checking one of four radio buttons. On OK it
 * reports the choice through the static MainWindow.iStatus and closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace GestGare25_VS
{
    /// <summary>
    /// Sceglie cosa mostra un monitor: 0 escluso, 1 classifica, 2 ordine di tiro, 3 messaggistica.
    /// Con OK lo stato scelto va in MainWindow.iStatus.
    /// </summary>
    public partial class StatusMonitor : Window
    {
        private RadioButton[] Stati;

        public StatusMonitor(int Alert)
        {
            InitializeComponent();
            // The array position equals the status code, so Alert must be between 0 and 3 or the
            // indexing throws.
            Stati = new RadioButton[] { rbEscluso, rbClassifica, rbOrdineTiro, rbMessaggistica };
            Stati[Alert].IsChecked = true;
            if (App.iLingua != 4)
            {
                Title = "Monitor Status";
                lblTitolo.Content = "Monitor display";
                rbEscluso.Content = "Excluded";
                rbClassifica.Content = "Ranking";
                rbOrdineTiro.Content = "Shooting Order";
                rbMessaggistica.Content = "Messaging";
                btnChiudi.Content = "Close";
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // If no button is checked, iStatus keeps its previous value. Setting DialogResult then
            // closes the dialog.
            for (int i = 0; i < Stati.Length; i++)
                if (Stati[i].IsChecked == true) MainWindow.iStatus = i;
            DialogResult = true;
        }

        private void btnChiudi_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
