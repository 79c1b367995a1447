using GestGareC_Controller;
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per ModuliInstallati.xaml
    /// </summary>
    public partial class ModuliInstallati : Window
    {
        /// <summary>
        /// Window with an empty grid; no modules are loaded in this file.
        /// </summary>
        public ModuliInstallati()
        {
            InitializeComponent();
        }

    }

}
