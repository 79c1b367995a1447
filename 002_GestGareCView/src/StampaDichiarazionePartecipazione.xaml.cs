/*
 * Sets the current thread to Italian culture with a day/month/year short date when the window
 * loads, then fills the form's labels with localized resource text.
 */
using System.Windows;
using System.Windows.Controls;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System.Globalization;
using GestGareC_Model;

namespace GestGareC_View
{
    public partial class StampaDichiarazionePartecipazione : Window
    {
        public StampaDichiarazionePartecipazione()
        {
            InitializeComponent();

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var newCulture = new CultureInfo("it");
            // Set before the labels are filled so that the resource lookups below resolve to the
            // Italian strings.
            System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = newCulture;
            // The thread holds this same writable instance, so changing the pattern after
            // assigning it still affects dates formatted on this thread.
            newCulture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            lAnno1.Content = GestGareC_View.Resources.Resource.Anno;
            lGara.Content = GestGareC_View.Resources.Resource.Gara;
            lSpecialità1.Content = GestGareC_View.Resources.Resource.Specialità;
            lCognomeNome.Content = GestGareC_View.Resources.Resource.Cognome_Nome;
            lPettorale.Content = GestGareC_View.Resources.Resource.Pettorale;
            lTessera.Content = GestGareC_View.Resources.Resource.Tessera;
            lCategoriaQualifica.Content = GestGareC_View.Resources.Resource.Qualifica;

       
        }
    }

}
