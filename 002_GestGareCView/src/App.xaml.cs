using System.Windows;
using GestGareC_Controller;

namespace GestGareC_View
{
    /// <summary>
    /// Avvio del programma: crea il controller e la finestra principale, le passa il controller e la mostra.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            UserController controller = new UserController();
            MainWindow finestra = new MainWindow();
            finestra.SetController(controller);
            finestra.Show();
        }
    }
}
