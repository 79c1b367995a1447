/*
 * Asks for a password and, on confirm, copies it into MainWindow.password; cancelling just closes
 * the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per PasswordBox.xaml
    /// </summary>
    public partial class PasswordBox : Window
    {
        
        public PasswordBox()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Callers read the entered value from this static field after the window closes.
            MainWindow.password = tPassword.Password;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
