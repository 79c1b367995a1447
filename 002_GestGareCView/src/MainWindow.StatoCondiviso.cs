using System.Collections.Generic;
using System.Windows;
using System.Windows.Navigation;
using GestGareC_Controller;
using GestGareC_Model;

namespace GestGareC_View
{
    /// <summary>
    /// Moduli abilitati dalla licenza (MainWindow.WindowLoaded.cs): GestGare, GestPremi, Live, VC e iscrizioni online.
    /// </summary>
    public class LicenzeModuli
    {
        public bool gg, gp, live, vc, iol;
    }

    /// <summary>
    /// Stato condiviso della finestra principale letto e scritto dalle pagine.
    /// </summary>
    public partial class MainWindow
    {
        // Lo stato globale è quello del controller: lo leggono anche Multipull e CentralinaElfipa.
        public static Glo glo = UserController.glo;
        public static LicenzeModuli lic = new LicenzeModuli();
        public static PiuGareImpostazioni piugare = new PiuGareImpostazioni();
        public static List<TiratoriFinaleSelezionati> Lista = new List<TiratoriFinaleSelezionati>();

        // 1 = l'albero dei menu va ricostruito / il numero di iscritti va aggiornato (Timer_Tick).
        public static int aggiorna_tree;
        public static int aggiorna_iscritti;
        public static bool calcolo_premi_in_corso;
        public static bool _stoppa_Fitav;
        private bool _stoppa_Micro;
        private bool _stoppa_Micro_Classifiche;
        public static string MenuScelto = "Completo";
        public static string password = "";

        // Tiratore e gruppo scelti nelle ricerche (RicercaFinaleFITAV, Classifiche) per Risultati.
        public static int progressivoselezionato;
        public static string reiscrizioneselezionato = " ";
        public static string pettoraledaclassifica = "";
        public static int grupposelezionato;
        public static string opzioneselezionata = "";
        public static string classificaselezionata = "";

        // Testo di stato del WatchDog della centralina Elfipa.
        private string statoCentraline = "";

        /// <summary>
        /// Ogni pagina aperta nel frame riceve il controller (Interface1.SetController).
        /// </summary>
        private void Pagine_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Content is Interface1 pagina)
                pagina.SetController(_controller);
        }

        /// <summary>
        /// Riporta il piede della finestra allo stato senza gara selezionata.
        /// </summary>
        private void resetPie()
        {
            pieGara.Content = GestGareC_View.Resources.Resource.GARA_M;
            pieDes.Content = "";
            pieSpe.Content = "";
            pieModo.Content = "";
            pieGiorno.Content = "";
            pieCampi.Content = "";
            pieIscritti.Content = "";
        }

        /// <summary>
        /// Centralina Elfipa: funziona se ha scritto il WatchDog dall'ultimo azzeramento, che poi viene azzerato.
        /// </summary>
        private bool verificaElfipa(ref int[] campi)
        {
            bool attiva = _controller.ReadWatchDog(ref statoCentraline) == "1";
            _controller.WriteWatchDog("0");
            return attiva;
        }

        /// <summary>
        /// Tipo di stampa scelto nella finestra: anteprima (ANT) o stampa diretta (STM). È anche il tipo
        /// a cui le pagine tornano dopo una stampa in Excel o PDF.
        /// </summary>
        private void tAnteprima_Checked(object sender, RoutedEventArgs e)
        {
            glo.tipoStampa = glo.tipoStampaPreExcel = glo.tipoStampaPrePdf = "ANT";
        }

        private void tStampaDiretta_Checked(object sender, RoutedEventArgs e)
        {
            glo.tipoStampa = glo.tipoStampaPreExcel = glo.tipoStampaPrePdf = "STM";
        }

        /// <summary>
        /// Dopo una stampa in Excel o PDF riporta il tipo di stampa a quello scelto nella finestra.
        /// </summary>
        public void RipristinaTipoStampa()
        {
            if (glo.tipoStampa == "EXC") glo.tipoStampa = glo.tipoStampaPreExcel;
            if (glo.tipoStampa == "PDF") glo.tipoStampa = glo.tipoStampaPrePdf;
            if (glo.tipoStampa == "ANT") tAnteprima.IsChecked = true; else tStampaDiretta.IsChecked = true;
        }
    }
}
