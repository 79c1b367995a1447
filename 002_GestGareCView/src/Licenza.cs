/*
 * Window for entering a license activation code. It shows the key it was given and reformats what
 * the user types into groups of four. On confirmation it checks the entry against the key the main
 * controller generates, then saves it. Window_Loaded applies Italian culture and localized labels
 * and shows the society from the settings table.
 */
using GestGareC_Controller;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Licenza.xaml
    /// </summary>
    public partial class Licenza : Window
    {
        UserController _controller;
        public Licenza(string key)
        {
            InitializeComponent();
            licenza.Text = key;
        }
        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void bConferma_Click(object sender, RoutedEventArgs e)
        {
            // The expected code is derived from the displayed key and compared by exact,
            // case-sensitive string equality with licenzahs, whose text licenzahs_TextChanged has
            // already uppercased and hyphen-grouped.
            string attesa = MainWindow._controller.GenerateActivationKey(licenza.Text);
            if (attesa != licenzahs.Text)
            {
                MessageBox.Show("Licenza non valida");
                return;
            }
            MainWindow._controller.SaveEncryptedLicenseHS(attesa);
            this.Close();
        }

        private void bEscio_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CultureInfo culturaItaliana = new CultureInfo("it");
            // The same CultureInfo instance becomes both cultures of the thread, so changing its
            // ShortDatePattern on the next line still takes effect here.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = culturaItaliana;
            culturaItaliana.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            lCodice.Content = GestGareC_View.Resources.Resource.Codice;
            lLicenza.Content = GestGareC_View.Resources.Resource.Licenza;
            bConferma.Content = GestGareC_View.Resources.Resource.Conferma;
            bEscio.Content = GestGareC_View.Resources.Resource.Annulla;
            try
            {
                string sql = "Select * from impostazioni";
                // Any failure is swallowed and leaves lSocieta unchanged, including an empty
                // settings table that makes Rows[0] throw.
                System.Data.DataTable dt = MainWindow._controller.EseguiQuery(sql);
                lSocieta.Content = dt.Rows[0]["Codice_Societa"].ToString() + " - " + dt.Rows[0]["Nome1"].ToString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Guards against re-entry, because assigning tb.Text inside the handler raises TextChanged
        /// again.
        /// </summary>
        private bool _isUpdating = false;
        private void licenzahs_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isUpdating) return;
            _isUpdating = true;

            var tb = sender as TextBox;
            int selection = tb.SelectionStart;
            string valore = tb.Text.ToUpper();

            // Rimuove tutto ciò che non è alfanumerico
            valore = Regex.Replace(valore, @"[^A-Z0-9]", "");

            // Limita a 12 caratteri
            if (valore.Length > 12) valore = valore.Substring(0, 12);

            // Raggruppa ogni 4 caratteri
            var gruppi = Enumerable.Range(0, valore.Length)
                .GroupBy(i => i / 4)
                .Select(g => new string(g.Select(i => valore[i]).ToArray()));

            // For example, typing 'ab12cd34ef56gh' is cut after uppercasing to 'AB12CD34EF56',
            // which becomes 'AB12-CD34-EF56'.
            string formattato = string.Join("-", gruppi);

            tb.Text = formattato;
            // The caret moves to the end because inserted hyphens would shift the old position.
            tb.SelectionStart = tb.Text.Length;

            _isUpdating = false;
        }
    }
}
