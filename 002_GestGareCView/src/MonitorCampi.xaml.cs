/*
 * Shows today's active batteries for non-cancelled competitions in a grid, and opens a separate
 * board window for a chosen number of fields. Page_Loaded first switches the thread to Italian
 * culture, then fills the label captions from resources, then runs the query. Three colour buttons
 * each store a #RRGGBB string under a different key in section Generale of gestgareccolori.ini.
 * MonitorCampiTabellone reads those keys to colour target cells that hold 1, 0 or nothing.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using GestGareC_Controller;
using GestGareC_View.Resources;
using GestGareC_Model;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for MonitorCampi.xaml
    /// </summary>
    public partial class MonitorCampi : Page
    {
        public class Elemento
        {
            public string Anno { get; set; }
            public string Gara { get; set; }
            public string Giorno { get; set; }
            public string Data { get; set; }
            public string Campo { get; set; }
            public string Batteria { get; set; }
            public string Squadra { get; set; }
            public string Serie { get; set; }

            public bool Selezionato { get; set; }
        }

        /// <summary>
        /// Set through SetController. The queries in this page call the static
        /// MainWindow._controller instead.
        /// </summary>
        private GestGareC_Controller.UserController _controller;

        public MonitorCampi()
        {
            InitializeComponent();
        }

        public void SetController(GestGareC_Controller.UserController controller)
        {
            _controller = controller;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Imposta la cultura italiana
            var cultureInfo = new CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            // The culture object is already attached to the thread, so changing its short date
            // pattern afterwards still applies to both the current culture and the UI culture.
            cultureInfo.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            lNCampixVisualizzazione.Content = Resource.N__Campi_x_Visualizzazione;
            bVisualizza.Content = Resource.Visualizza;
            lMessaggio20.Content = Resource.Messaggio20;
            lPiattellia1.Content = Resource.Piattelli_a_1;
            lPiattellia0.Content = Resource.Piattelli_a_0;
            lPiattellinonsparati.Content = Resource.Piattelli_non_sparati;

            caricabatterie();

        }

        /// <summary>
        /// Selects batteries with Flag_Stato 1 dated today, keeping only those whose competition
        /// has Annullata = 0. The numeric Campo is replaced by the field name from programma_campi
        /// whose Sequenza matches it, and Data is reformatted as dd/mm/yyyy.
        /// </summary>
        private void caricabatterie()
        {
            // Prepara datagridview
            string query = $@"SELECT Anno, Gara,Giorno,(select DISTINCT Campo from 
                gestgaredb.programma_campi b where a.idgara = b.idprogramma and b.Sequenza = a.Campo) 'Campo',Batteria,Squadra,Serie,DATE_FORMAT(Data,'%d/%m/%Y') 'Data' 
                FROM gestgaredb.batterie a where Flag_Stato = 1 and Data = '{DateTime.Now.ToString("yyyy-MM-dd")}' " +
                $@" and (select Annullata from gestgaredb.programma c where a.Anno = c.Anno and a.Gara = c.Gara) = 0 order by Campo";
            System.Data.DataTable iscritti = MainWindow._controller.EseguiQuery(query);
            dgCampi.ItemsSource = iscritti.DefaultView;
        }

        private void bStampaIscritti_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bVisualizza_Click(object sender, RoutedEventArgs e)
        {
            bool isNum;
            int res;
            // Only checks that the text parses as an int. The board converts the same text again
            // in its constructor, and Show opens it without blocking this page.
            isNum = int.TryParse(tNumeroCampi.Text, out res);
            if (!isNum)
            {
                MessageBox.Show("Inserire un valore numerico");
                return;
            }

            GestGareC_View.MonitorCampiTabellone monitor = new GestGareC_View.MonitorCampiTabellone(tNumeroCampi.Text); 
            monitor.Show();
            return;
        }


        // Handles the Click event of the button.
        void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog colour is formatted as upper-case hex without alpha; for example, R 255,
            // G 128, B 0 gives #FF8000. It is saved under key 1, the colour the board uses for
            // target cells containing 1.
            System.Windows.Forms.ColorDialog myDialog = new System.Windows.Forms.ColorDialog();
            if (myDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Color selectedColor = myDialog.Color;
                string hexColor = string.Format("#{0:X2}{1:X2}{2:X2}",
                selectedColor.R, selectedColor.G, selectedColor.B);
                // Ora puoi utilizzare hexColor come preferisci
                MainWindow._controller.scrivi_ini_File("gestgareccolori.ini", "Generale", "1", hexColor);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Same as Button_Click, but saves under key 0, the colour for target cells containing
            // 0.
            System.Windows.Forms.ColorDialog myDialog = new System.Windows.Forms.ColorDialog();
            if (myDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Color selectedColor = myDialog.Color;
                string hexColor = string.Format("#{0:X2}{1:X2}{2:X2}",
                selectedColor.R, selectedColor.G, selectedColor.B);
                // Ora puoi utilizzare hexColor come preferisci
                MainWindow._controller.scrivi_ini_File("gestgareccolori.ini", "Generale", "0", hexColor);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Saves under key vuoto, the colour for target cells that are blank or a single space.
            System.Windows.Forms.ColorDialog myDialog = new System.Windows.Forms.ColorDialog();
            if (myDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Color selectedColor = myDialog.Color;
                string hexColor = string.Format("#{0:X2}{1:X2}{2:X2}",
                selectedColor.R, selectedColor.G, selectedColor.B);
                // Ora puoi utilizzare hexColor come preferisci
                MainWindow._controller.scrivi_ini_File("gestgareccolori.ini", "Generale", "vuoto", hexColor);
            }
        }

    }
}
