/*
 * Emails the registered shooters of the current race, one message per registration that has an
 * address, and logs each send in a grid as it happens. The constructor fixes the mode and PDF path
 * and builds the log table. Window_Loaded reads the registrations and runs the whole send loop on
 * the UI thread. For each recipient it calls InviaEmailConAllegato, appends its outcome to the
 * log, then calls DoEvents so the grid repaints before the next blocking send.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using MailKit.Net.Smtp;
using MimeKit;
using System.IO;
using MailKit;
using MailKit.Security;
using System.Net.Http;
using System.Windows.Media.Media3D;
using System.Net.Security;


namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per PDFTiratori.xaml
    /// </summary>
    public partial class PDFTiratori : Window
    {
        private GestGareC_Controller.UserController _controller;
        /// <summary>
        /// Send mode from the constructor: "S" sends the same file to everyone, "M" a
        /// per-registration file; any other value sends nothing and logs nothing.
        /// </summary>
        private String mm = "";
        /// <summary>
        /// Attachment path; in mode "M" the loop overwrites it for each recipient, so afterwards it
        /// holds the last path built.
        /// </summary>
        private String p = "";
        /// <summary>
        /// In-memory send log whose five columns are filled by index in Window_Loaded (timestamp,
        /// name, address, attachment, outcome).
        /// </summary>
        System.Data.DataTable appoggio = new System.Data.DataTable();
        public PDFTiratori(String modalita, String pdf)
        {
            InitializeComponent();
            mm = modalita;
            p = pdf;
            appoggio.Columns.Add("Data e ora");
            appoggio.Columns.Add("Tiratore");
            appoggio.Columns.Add("Email");
            appoggio.Columns.Add("Allegato");
            appoggio.Columns.Add("Esito");
        }
        public void SetController(GestGareC_Controller.UserController controller)
        {
            _controller = controller;
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Bound before the loop so rows added later show up in the grid as each DoEvents call
            // lets it refresh.
            dgLog.ItemsSource = appoggio.DefaultView;
            String Query = "Select * from gestgaredb.iscrizioni where anno = " + GestGareC_View.MainWindow.glo.anno.ToString() + " and gara = " + GestGareC_View.MainWindow.glo.gara.ToString();
            System.Data.DataTable cl = MainWindow._controller.EseguiQuery(Query);
            // The race name is read from the first row of this result only when a recipient with
            // an address exists, so at least one program row is needed whenever a mail goes out.
            Query = "Select Denominazione1 from gestgaredb.programma where anno = " + GestGareC_View.MainWindow.glo.anno.ToString() + " and gara = " + GestGareC_View.MainWindow.glo.gara.ToString();
            System.Data.DataTable gr = MainWindow._controller.EseguiQuery(Query);
            for(Int32 i = 0; i < cl.Rows.Count; i++)
            {
                switch (mm)
                {
                    case "S":
                        // Registrations with a blank address are skipped entirely and leave no row
                        // in the log.
                        if (cl.Rows[i]["IndirizzoEmail"].ToString().Trim()!= "")
                        {
                            // Credentials are re-read from the ini file for every recipient; the
                            // result string is either "OK" or an exception message, never an
                            // exception.
                            String risultato = InviaEmailConAllegato("smtps.aruba.it", 465, MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "PostaOrdineDiTiro", "Utente"), MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "PostaOrdineDiTiro", "Password"), cl.Rows[i]["IndirizzoEmail"].ToString().Trim(), "Invio ODT gara " + gr.Rows[0][0].ToString().Trim(), "In allegato ODT gara in oggetto.",p );
                            DataRow r = appoggio.NewRow();
                            r[0] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            r[1] = cl.Rows[i]["Cognome_Nome"].ToString().Trim();
                            r[2] = cl.Rows[i]["IndirizzoEmail"].ToString().Trim();
                            r[3] = p;
                            r[4] = risultato;
                            appoggio.Rows.Add(r);
                            // Yields to the dispatcher so the new log row is rendered while the
                            // loop continues synchronously.
                            DoEvents();
                         }
                        break;
                    case "M":
                        if (cl.Rows[i]["IndirizzoEmail"].ToString().Trim() != "")
                        {
                            // Builds a file name per registration, e.g. anno 2025, gara 3,
                            // Progressivo 12, Reiscrizione 0 gives
                            // "C:/GestGare25/PDF/2025-3-TTT_2025_3_12_0.pdf"; a missing file only
                            // surfaces as the error text in the log.
                            p = "C:/GestGare25/PDF/" + GestGareC_View.MainWindow.glo.anno.ToString() + "-" + GestGareC_View.MainWindow.glo.gara.ToString() + "-TTT_" + GestGareC_View.MainWindow.glo.anno.ToString() + "_" + GestGareC_View.MainWindow.glo.gara.ToString() + "_" + cl.Rows[i]["Progressivo"].ToString().Trim() + "_" + cl.Rows[i]["Reiscrizione"].ToString().Trim() + ".pdf";
                            String risultato = InviaEmailConAllegato("smtps.aruba.it", 465, MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "PostaOrdineDiTiro", "Utente"), MainWindow._controller.leggi_ini_File("GestGareCMySQL.ini", "PostaOrdineDiTiro", "Password"), cl.Rows[i]["IndirizzoEmail"].ToString().Trim(), "Invio ODT gara " + gr.Rows[0][0].ToString().Trim(), "In allegato ODT gara in oggetto.", p);
                            DataRow r = appoggio.NewRow();
                            r[0] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            r[1] = cl.Rows[i]["Cognome_Nome"].ToString().Trim();
                            r[2] = cl.Rows[i]["IndirizzoEmail"].ToString().Trim();
                            r[3] = p;
                            r[4] = risultato;
                            appoggio.Rows.Add(r);
                            DoEvents();
                        }
                        break;
                }
               
            }
        }
        /// <summary>
        /// Sends one HTML message with an optional attachment over an implicit-TLS SMTP connection
        /// and reports the outcome as text: "OK" on success, otherwise the message of whatever
        /// exception was thrown while building, connecting, authenticating or sending.
        /// </summary>
        public string InviaEmailConAllegato(string smtpServer, int smtpPort, string username, string password, string destinatario, string oggetto, string corpo, string percorsoAllegato)
        {
            try
            {
                // Crea il messaggio
                var message = new MimeMessage();
                // The login name serves as both display name and sender address.
                message.From.Add(new MailboxAddress(username,username));
                // Several addresses can be given separated by ';'; empty pieces are dropped, so
                // "a@x;;b@y;" yields two recipients, but pieces are not trimmed.
                String[] dest = destinatario.Split(';');
                for(Int32 i = 0; i < dest.Length; i++ )
                {
                    if (dest[i] != "") message.To.Add(new MailboxAddress(dest[i],dest[i]));
                } 
               
                message.Subject = oggetto;
                // Corpo del messaggio
                var bodyBuilder = new BodyBuilder
                {
                    HtmlBody = corpo
                };

                // Aggiungi allegato
                if (!string.IsNullOrEmpty(percorsoAllegato))
                {
                    // Estrai il nome del file dal percorso
                    string nomeFile = System.IO.Path.GetFileName(percorsoAllegato);

                    // Attached as generic binary, with only the file name (not the full path)
                    // written into the content disposition.
                    bodyBuilder.Attachments.Add(percorsoAllegato, new ContentType("application", "octet-stream"))
                        .ContentDisposition.FileName = nomeFile; // Imposta il nome del file nell'allegato
                }

                message.Body = bodyBuilder.ToMessageBody();

                // Configura il client SMTP
                using (var client = new SmtpClient())
                {
                    // SslOnConnect negotiates TLS immediately on connect, which matches the port
                    // 465 the caller passes rather than a STARTTLS upgrade.
                    client.Connect(smtpServer, smtpPort, SecureSocketOptions.SslOnConnect);
                    client.Authenticate(username, password);
                    client.Send(message);
                    // The true argument sends QUIT before closing the connection.
                    client.Disconnect(true);
                }
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Runs a nested dispatcher loop until every queued operation above Background priority
        /// (layout, rendering, input) has been processed, then returns to the caller.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // This callback is queued at Background priority, so it runs only after the
            // higher-priority work; it clears Continue, which ends the nested frame.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(delegate (object f)
                {
                    ((DispatcherFrame)f).Continue = false;
                    return null;
                }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
