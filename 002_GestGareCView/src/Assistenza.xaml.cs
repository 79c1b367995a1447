/*
 * Support-request page: on load it sets an Italian culture, fills labels from resource strings and
 * shows the contact email and phone from the settings table. The user can pick an attachment
 * through a file dialog, and its path is kept as the `file` control's Content. On send, the
 * handler checks the settings and required fields, builds a plain-text body from settings row 0,
 * the reference person and the rich-text editor, then calls InviaEmailConAllegato to send it over
 * SMTP. The result comes back through the _ultimoInvioRiuscito field, which is read right after
 * that call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using System.Windows.Documents;

namespace GestGareC_View
{
    using GestGareC_Controller;
    using System.Data.SqlClient;
    using System.Threading;

    public partial class Assistenza : Page
    {
        private UserController _controller; // Controller per la logica dell'applicazione
        /// <summary>
        /// Set to false at the start of each send and to true only once the message has been sent,
        /// so the caller can tell success from an exception that was already shown in a message
        /// box.
        /// </summary>
        private bool _ultimoInvioRiuscito; // Esito dell'ultimo invio email

        public Assistenza()
        {
            InitializeComponent();
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Title = "Seleziona un file",
                Filter = "Tutti i file (*.*)|*.*" // Filtra per tutti i file
            };

            // ShowDialog returns a nullable bool, so both cancel (false) and null keep the
            // previously chosen path.
            if (openFileDialog.ShowDialog() == true)
            {
                string selectedFilePath = openFileDialog.FileName;
                // bInviaRichiesta_Click reads this Content back, trimmed, as the attachment path;
                // an empty value means no attachment.
                file.Content = selectedFilePath;
            }
        }

        /// <summary>
        /// Exceptions from any step, whether building, connecting, authenticating or sending, are
        /// caught and shown in a message box, not rethrown, so callers must check
        /// _ultimoInvioRiuscito.
        /// </summary>
        public void InviaEmailConAllegato(string smtpServer, int smtpPort, string username, string password, string destinatario, string oggetto, string corpo, string percorsoAllegato)
        {
            _ultimoInvioRiuscito = false;
            try
            {
                var email = new MimeMessage();
                // The SMTP login name is also used as both the display name and address of the
                // sender, so it must be a full mailbox address.
                email.From.Add(new MailboxAddress(username, username));
                email.To.Add(new MailboxAddress("support1@vendor.example", "support1@vendor.example"));
                email.To.Add(new MailboxAddress("support2@vendor.example", "support2@vendor.example"));
                email.To.Add(new MailboxAddress("development@vendor.example", "development@vendor.example"));
                email.To.Add(new MailboxAddress("website@vendor.example", "website@vendor.example"));
                email.To.Add(new MailboxAddress("helpdesk@vendor.example", "helpdesk@vendor.example"));
                email.Subject = oggetto;

                var builder = new BodyBuilder
                {
                    TextBody = corpo
                };

                // Aggiungi l'allegato se il percorso non è vuoto
                if (!string.IsNullOrEmpty(percorsoAllegato))
                {
                    // Adding by path reads the file from disk, so a missing or locked file throws
                    // here and is reported by the catch.
                    builder.Attachments.Add(percorsoAllegato); // Aggiungi l'allegato
                }

                email.Body = builder.ToMessageBody();

                using (var client = new SmtpClient())
                {
                    // With Auto, MailKit uses SSL from the start on port 465 and STARTTLS when the
                    // server offers it on other ports.
                    client.Connect(smtpServer, smtpPort, SecureSocketOptions.Auto);
                    client.Authenticate(username, password);
                    client.Send(email);
                    // Passing true sends QUIT to the server before the connection is closed.
                    client.Disconnect(true);
                    _ultimoInvioRiuscito = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void bInviaRichiesta_Click(object sender, RoutedEventArgs e)
        {
            // Settings are read from row 0 of this table, and both email and telephone must be
            // non-blank before anything is sent.
            System.Data.DataTable ts = MainWindow._controller.LeggiImpostazioni();
            if (ts.Rows[0]["Indirizzo_Email"].ToString().Trim()=="" || ts.Rows[0]["Telefono"].ToString().Trim()=="")
            {
                MessageBox.Show("Prego indicare indirizzo email e telefono all'interno di 'impostazioni'");
                return;
            }
            if (tOggetto.Text.Trim() == "")
            {
                MessageBox.Show("Prego, indicare oggetto della richiesta");
                return;
            }
            if (tRiferimento.Text.Trim() == "")
            {
                MessageBox.Show("Prego, indicare persona di riferimento");
                return;
            }
            // For example, code "A1" and name "Club" give the first line "Societa: A1 - Club".
            string messaggio = "Societa: " + ts.Rows[0]["Codice_Societa"].ToString().Trim() + " - " + ts.Rows[0]["Nome1"].ToString().Trim() + "\n";
            messaggio = messaggio + "Indirizzo Email: " + ts.Rows[0]["Indirizzo_Email"].ToString().Trim () + "\n";
            messaggio = messaggio + "Telefono: " + ts.Rows[0]["Telefono"].ToString().Trim() + "\n";
            messaggio = messaggio + "Persona di riferimento: " + tRiferimento.Text + "\n";
            messaggio = messaggio + "\n";
            // TextRange over the whole document gives its plain text without formatting, placed
            // after a blank line.
            messaggio = messaggio + new System.Windows.Documents.TextRange(editor.Document.ContentStart, editor.Document.ContentEnd).Text;
            // The credentials come from the PostaAssistenza section of the ini file, keys Utente
            // and Password.
            InviaEmailConAllegato("smtps.aruba.it", 465, MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "PostaAssistenza", "Utente"), MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "PostaAssistenza", "Password"), "contact@mail.example", tOggetto.Text, messaggio, file.Content.ToString().Trim());
            // Failures were already shown inside InviaEmailConAllegato, so only success is
            // reported here.
            if (_ultimoInvioRiuscito)
                MessageBox.Show("Richiesta inviata, grazie!");
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            System.Globalization.CultureInfo cul = new System.Globalization.CultureInfo("it");

            System.Threading.Thread.CurrentThread.CurrentUICulture = cul;
            System.Threading.Thread.CurrentThread.CurrentCulture = cul;
            // The CultureInfo built from a name is writable, and this is the same instance set on
            // the thread, so the dd/MM/yyyy pattern takes effect.
            cul.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            lEmaildicontatto.Content = GestGareC_View.Resources.Resource.Email_di_contatto;
            lCellularedicontatto.Content = GestGareC_View.Resources.Resource.Cellulare_di_contatto;
            lOggetto.Content = GestGareC_View.Resources.Resource.Oggetto;
            lPersonadiriferimento.Content = GestGareC_View.Resources.Resource.Persona_di_riferimento;
            lMessaggio.Content = GestGareC_View.Resources.Resource.Messaggio;
            TAllegaFile.Text = GestGareC_View.Resources.Resource.Allega_file;
            bInviaRichiesta.Content = GestGareC_View.Resources.Resource.Invia_Richiesta;

            System.Data.DataTable ts = MainWindow._controller.LeggiImpostazioni();
            // Same check as the send handler, but here it only warns and still fills the contact
            // fields.
            if (ts.Rows[0]["Indirizzo_Email"].ToString().Trim() == "" || ts.Rows[0]["Telefono"].ToString().Trim() == "")
            {
                MessageBox.Show("Prego indicare indirizzo email e telefono all'interno di 'impostazioni'");
            }
            tEmaildiContatto.Text=ts.Rows[0]["Indirizzo_Email"].ToString().Trim();
            tCellulareContatto.Text=ts.Rows[0]["Telefono"].ToString().Trim();
        }
    }
}
