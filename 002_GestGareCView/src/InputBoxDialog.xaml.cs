/*
 * Modal prompt that accepts the typed text only when it parses as the type named by tipo, and
 * hands it back through the static risultato field.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per InputBoxDialog.xaml
    /// </summary>
    public partial class InputBoxDialog : Window
    {
        public static string risultato = "";
        string tt = "";
        public InputBoxDialog(string mex, string tipo)
        {
            InitializeComponent();
            messaggio.Content = mex;
            tt = tipo;
            // Reset here so a caller reading risultato after ShowDialog never sees a value left by
            // an earlier dialog.
            risultato = "";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
            bool verifica = false;
            int ii;
            decimal dd;
            switch (tt)
            {
                case "int":
                    verifica = int.TryParse(valore.Text, out ii);
                    break;
                case "decimal":
                    // Commas become dots before parsing, so 3,5 is tried as 3.5.
                    verifica = decimal.TryParse(valore.Text.Replace(",", "."), out dd);
                    break;
                case "string":
                    verifica = true;
                    break;
                // Any other tipo leaves verifica false, so OK can never close the dialog.
                default:
                    break;
            }
            if (verifica)
            {
                // The raw text is stored, not the parsed number.
                risultato = valore.Text;
                Close();
            }
            else
            {
                MessageBox.Show("Valore errato");
            }
            
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Closing here leaves risultato empty.
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            valore.Focus();
        }
    }
}
