/*
 * Modal prompt for a masked value, checked as an int, a decimal or any string depending on the
 * type passed in; on success the text is stored in the static risultato and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per PasswordBoxDialog.xaml
    /// </summary>
    public partial class PasswordBoxDialog : Window
    {
        public static String risultato = "";
        private String tt = "";
        public PasswordBoxDialog(String mex, String tipo)
        {
            InitializeComponent();
            messaggio.Content = mex;
            tt = tipo;
            // Cleared on each new dialog so a cancelled prompt reports "" rather than an earlier
            // answer.
            risultato = "";
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Boolean conv = false;
            // A type other than "int", "decimal" or "string" leaves conv false, so confirming
            // always shows the error.
            switch (tt)
            {
                case "int":
                    int a;
                    conv = Int32.TryParse(valore.Password, out a);
                    break;
                case "decimal":
                    decimal b;
                    // Only the check uses the comma-to-dot text; risultato below keeps exactly
                    // what was typed.
                    conv = decimal.TryParse(valore.Password.Replace(",","."), out b);
                    break;
                case "string":
                    conv = true;
                    break;
            }
            if(!conv)
            {
                MessageBox.Show("Valore errato");
                return;
            }
            risultato = valore.Password;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Cancel closes without touching risultato, leaving it "".
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            valore.Focus();
        }
    }
}
