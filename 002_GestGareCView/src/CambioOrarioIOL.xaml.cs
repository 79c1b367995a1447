/*
 * Lets the user pick new start and end times from five-minute slots, pre-filled with the times
 * passed to the constructor. On load it switches the thread to Italian culture and fills the
 * labels from localized resources. On save it checks that both times are set, writes them to
 * static fields of Programma and closes the window.
 */
using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Windows;
using System.Windows.Controls;
using GestGareC_View.Resources;
using System.Globalization;
using System.Threading;
using static GestGareC_View.MainWindow;


namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per CambioOrarioIOL.xaml
    /// </summary>
    public partial class CambioOrarioIOL : Window
    {
        private UserController _controller;
        string orainizio = "";
        string orafine = "";

        /// <summary>
        /// The given times are only kept here and are shown in the combo boxes later, in
        /// Window_Loaded.
        /// </summary>
        public CambioOrarioIOL(string inizio, string fine)

        {

            InitializeComponent();
            orainizio = inizio;
            orafine = fine;
            popolaorari();
        }




       public void  SetController(UserController controller)
        {
            _controller = controller;
        }

        private void popolaorari()
        {
            // Twenty-four hours times twelve steps gives 288 entries per combo box, from "00:00"
            // to "23:55".
            for (int h = 0; h <= 23; h++)
            {
                for (int m = 0; m < 60; m += 5)
                {
                    // D2 pads to two digits, so h=7, m=5 gives "07:05".
                    string ora = string.Format("{0:D2}:{1:D2}", h, m);
                    cbOrarioInizio.Items.Add(ora);
                    cbOraFine.Items.Add(ora);
                }
            }

        }
        private void leggiSituazione()
        {
            tAnno.Text = glo.anno.ToString();
            tGara.Text = glo.gara.ToString();
            tSpecialita.Text = glo.specialita;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The culture is set before the Resource strings are read, so the labels come from the
            // Italian resources.
            System.Globalization.CultureInfo currentCulture = new System.Globalization.CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = currentCulture;
            Thread.CurrentThread.CurrentCulture = currentCulture;
            currentCulture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            lAnno.Content = Resource.Anno;
            lGara.Content = Resource.Gara;
            lSpecialità.Content = Resource.Specialità;
            lOrarioInizio.Content = Resource.Ora_Inizio;
            lOrariofine.Content = Resource.Orario_Fine;
            bMemorizza.Content = Resource.Memorizza;
            cbOrarioInizio.Text = orainizio;
           cbOraFine.Text = orafine;

        }
        private void bMemorizza_Click(object sender, RoutedEventArgs e)
        {
            if (cbOraFine.Text.Trim() == "" || cbOrarioInizio.Text == "")
            {
                MessageBox.Show("Prego indicare gli orari di inizio e fine");

            }
            else
            {
                // Closing the window any other way leaves these static fields unchanged.
                Programma.nuovoorafine = cbOraFine.Text;
                Programma.nuovoorainizio = cbOrarioInizio.Text;
                Close();
            }
        }
    }
}
