/*
 * A window that shows four connection settings (IP, user, password and port) and lets the user
 * save them. It reads them from GestGareCMySQL.ini in the application base directory and decrypts
 * each value before display. Values are written back through UserController.scrivi_ini_File_vs. OK
 * saves and keeps the window open, OK-and-exit saves and then closes, and Close exits without
 * saving, so any unsaved edits are discarded.
 */
using GestGareC_Controller;
using GestGareC_Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GestGare25_VS
{
    //
    // Summary:
    //     Interaction logic for impostazionidatabase.xaml
    public partial class ImpostazioniDataBase : Window
    {
        public ImpostazioniDataBase()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because it fills text boxes that only exist
            // once the XAML is loaded.
            leggi_impostazioni();
        }


        private void leggi_impostazioni()
        {
            IniFile new_iniFile = new IniFile(AppDomain.CurrentDomain.BaseDirectory + "/GestGareCMySQL.ini");
            txtip.Text = UserController.AES_Decrypt(new_iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            txtutente.Text = UserController.AES_Decrypt(new_iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            // The password goes into PasswordBox.Password because a PasswordBox has no Text
            // property.
            txtpwd.Password = UserController.AES_Decrypt(new_iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            txtporta.Text = UserController.AES_Decrypt(new_iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
        }
        private void salva_impostazioni() 
        {
            // Only the file name and the section "GENERALE" are passed here. Where the file is
            // written, and in what form the values are stored, is decided inside
            // scrivi_ini_File_vs.
            UserController.scrivi_ini_File_vs("GestGareCMySQL.ini", "GENERALE", "IP", txtip.Text);
            UserController.scrivi_ini_File_vs("GestGareCMySQL.ini", "GENERALE", "Utente", txtutente.Text);
            UserController.scrivi_ini_File_vs("GestGareCMySQL.ini", "GENERALE", "Password", txtpwd.Password);
            UserController.scrivi_ini_File_vs("GestGareCMySQL.ini", "GENERALE", "Porta", txtporta.Text);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            salva_impostazioni();
        }

        private void btnOKEsci_Click(object sender, RoutedEventArgs e)
        {
            salva_impostazioni();
            this.Close();
        }

        private void btnChiudi_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
