/*
 * Handles minor events of the Programma page: deleting a reserved prize from its grid after
 * confirmation, resetting the reserved-prize inputs, and unchecking one acceptance option when the
 * other is checked.
 */
using GestGareC_Model;
using GestGareC_Controller;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows.Input;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Programma.xaml
    /// </summary>
    public partial class Programma : System.Windows.Controls.Page, Interface1
    {
        /// <summary>
        /// Only the Delete key reacts here; any other key passes through untouched.
        /// </summary>
        private void dgPremiRiservatiNew_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show("Sei sicuro di voler procedre alla cancellazione del premio selezionato?", "Conferma", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
                if (result == System.Windows.MessageBoxResult.OK)
                {
                    // The grid's selected index is used directly as the row index in
                    // dtPremiRiservati; SelectedIndex is -1 when nothing is selected, which the
                    // range check rejects.
                    int idx = dgPremiRiservatiNew.SelectedIndex;
                    if (idx >= 0 && idx < dtPremiRiservati.Rows.Count)
                    {
                        dtPremiRiservati.Rows[idx].Delete();
                        // AcceptChanges turns the row marked Deleted into a real removal, so
                        // Rows.Count drops by one.
                        dtPremiRiservati.AcceptChanges();
                    }
                }
            }
        }

        private void bNuovoPremioRiservato1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only clears the reserved-prize inputs through pulisci_premio_riservato; nothing is
            // added to dtPremiRiservati here.
            pulisci_premio_riservato();
        }

        private void tImportoIscrizioni_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }

        private void dgElencoPremi_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Checking this box clears cbAccettaCategorieInferiori, so the two acceptance options are
        /// not left checked together from this side.
        /// </summary>
        private void cbAccettaQualificheInferiori_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cbAccettaCategorieInferiori.IsChecked == true)
                cbAccettaCategorieInferiori.IsChecked = false;
        }

        private void bSequenzaTurni_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }
    }
}
