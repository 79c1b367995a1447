/*
 * Starts and stops a Windows service, named by the serviceName field, from a WPF page. The start
 * handler first pings a fixed host, then checks that the service is installed and not already
 * running, and only then runs sc.exe with elevation. The stop handler calls sc.exe only when the
 * service reports Running. Results appear in labelAttiva or in a message box. Page_Loaded switches
 * the thread to an Italian culture and fills the button captions from resources.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using GestGareC_Controller;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per GestioneLive.xaml
    /// </summary>
    public partial class GestioneLive : Page
    {
        private UserController _controller;
        /// <summary>
        /// Public field, and each handler passes it to every check and to sc.exe, so changing it
        /// before a click changes which service is queried and controlled.
        /// </summary>
        public string serviceName = "GestGare25Live";

        public GestioneLive()
        {
            InitializeComponent();
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }
        /// <summary>
        /// Any exception, such as a name with no matching service, is logged to the console and
        /// becomes false, so callers treat an unknown service as not running.
        /// </summary>
        private static bool IsServiceRunning(string serviceName)
        {
            try
            {
                var sc = new ServiceController(serviceName);

                // Controllo se lo stato del servizio è "Running"
                return sc.Status == ServiceControllerStatus.Running;
            }
            catch (Exception ex)
            {
                // Gestisci eventuali errori (ad esempio, il servizio non esiste)
                Console.WriteLine("Errore: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: connectivity, then installation, then running state, then
        /// the start request. Each failed check shows its own message and stops there.
        /// </summary>
        private void bStart_Click(object sender, RoutedEventArgs e)
        {
            // Esegui il comando per avviare il servizio solo se non è stato avviato
            if (!CheckInternetConnection("8.8.8.8"))
            {
                MessageBox.Show("Impossibile avviare il live. Connessione internet assente");
            }
            else
            {
            if (!DoesServiceExist(serviceName))
            {
                MessageBox.Show("Il servizio non è installato nel computer.");
                return;
            }
            // Checking the running state first means an already running service gets a message
            // instead of an sc.exe call.
            if (IsServiceRunning(serviceName))
                {
                    // Il servizio è già avviato
                    MessageBox.Show("Il servizio è già avviato");
            }
            else if (!RunCommand("start", serviceName))
            {
                labelAttiva.Content = "Impossibile avviare il servizio.";
            }
            else
            {
                labelAttiva.Content = "Live avviato....";
            }
        }
        }

        /// <summary>
        /// There is no separate installation check here: for a missing service IsServiceRunning
        /// returns false, so the user sees the "not started" message.
        /// </summary>
        private void bStop_Click(object sender, RoutedEventArgs e)
        {
            // Esegui il comando per stoppare il servizio solo se è avviato
            if (IsServiceRunning(serviceName))
            {
                if (!RunCommand("stop", serviceName))
                {
                    labelAttiva.Content = "Impossibile stoppare il servizio.";
                }
                else
                {
                    labelAttiva.Content = "Live stoppato";
                }
            }
            else
            {
                // Il servizio non è avviato
                MessageBox.Show("Il servizio non è avviato");
            }
        }

        /// <summary>
        /// Empty names and names containing a double quote or backslash are refused, because the
        /// name is wrapped in quotes on the sc.exe command line. A quote inside it would close that
        /// argument early. A refusal returns false like a failed run, so callers show their
        /// "cannot" label.
        /// </summary>
        private static bool RunCommand(string action, string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName) || serviceName.IndexOf('"') >= 0 || serviceName.IndexOf('\\') >= 0)
            {
                return false;
            }

            try
            {
                // Verb "runas" only takes effect with UseShellExecute set to true. As an example,
                // action "start" with the default name gives the arguments start "GestGare25Live".
                var startInfo = new ProcessStartInfo
                {
                    FileName = "sc.exe",
                    Arguments = $"{action} \"{serviceName}\"",
                    Verb = "runas", // Richiede privilegi di amministratore
                    WindowStyle = ProcessWindowStyle.Hidden, // Nasconde la finestra del prompt dei comandi
                    CreateNoWindow = true, // Non crea una finestra visibile
                    UseShellExecute = true
                };

                var process = Process.Start(startInfo);
                // WaitForExit blocks the calling UI thread until sc.exe ends. Only exit code 0
                // counts as success.
                process.WaitForExit();
                return process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                // Process.Start throws if sc.exe cannot be launched, including when the elevation
                // prompt is declined, and that case also yields false.
                Console.WriteLine("Errore: " + ex.Message);
                return false;
            }
        }

        private static bool DoesServiceExist(string serviceName)
        {
            // The comparison ignores case, so "gestgare25live" matches the default name as well.
            return ServiceController.GetServices()
                .Any(s => s.ServiceName.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Works through ServiceController instead of sc.exe. WaitForStatus throws a timeout
        /// exception if Stopped is not reached within 10 seconds, which lands in the catch and
        /// returns false. Any status other than Running, including pending ones, is reported as
        /// success without acting.
        /// </summary>
        private static bool StopService(string serviceName)
        {
            try
            {
                var sc = new ServiceController(serviceName);

                // Verifica se il servizio è in esecuzione
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                    return sc.Status == ServiceControllerStatus.Stopped;
                }
                else
                {
                    Console.WriteLine($"Il servizio '{serviceName}' non è in esecuzione.");
                    return true; // Non era in esecuzione, quindi è stato già gestito
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Acts only on Stopped or Paused and then waits up to 10 seconds for Running. Any other
        /// status, StartPending included, returns true at once.
        /// </summary>
        private static bool StartService(string serviceName)
        {
            try
            {
                var sc = new ServiceController(serviceName);

                // Verifica se il servizio è fermo
                if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.Paused)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    return sc.Status == ServiceControllerStatus.Running;
                }
                else
                {
                    Console.WriteLine($"Il servizio '{serviceName}' è già in esecuzione.");
                    return true; // Il servizio era già in esecuzione, nessuna azione necessaria
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Uses a 3000 ms timeout. Any reply status other than Success, or any exception, gives
        /// false, so a host that drops ping requests also reads as no connection.
        /// </summary>
        private static bool CheckInternetConnection(string host)
        {
            try
            {
                var ping = new Ping();
                var reply = ping.Send(host, 3000);
                return reply.Status == IPStatus.Success;
            }
            catch
            {
                return false;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Italian culture with the short date pattern forced to dd/MM/yyyy, so a date such as
            // 5 March 2025 formats as 05/03/2025.
            var culture = new CultureInfo("it")
            {
                DateTimeFormat = { ShortDatePattern = "dd/MM/yyyy" }
            };
            // Both cultures are set before the captions are read, so resource lookups that follow
            // the thread UI culture return the Italian entries.
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            bStart.Content = GestGareC_View.Resources.Resource.Avvio_Live;
            bStop.Content = GestGareC_View.Resources.Resource.Stop_Live;
        }
    }
}
