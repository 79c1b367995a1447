/*
 * Code-behind for a page that only loads its XAML content.
 */
using GestGareC_Controller;
using System.Windows;
using System.Windows.Controls;


namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for SitScorrere.xaml
    /// </summary>
    public partial class SitScorrere : Page
    {
        public SitScorrere()
        {
            InitializeComponent();
        }
    }
}
