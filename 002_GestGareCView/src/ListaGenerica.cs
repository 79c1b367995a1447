/*
 * Code-behind for a page that only loads its XAML-defined components and adds no behaviour of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using GestGareC_Controller;
using System.Data.SqlClient;
using System.Windows.Markup;
using System.Security.Cryptography.X509Certificates;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per ListaGenerica.xaml
    /// </summary>
    public partial class ListaGenerica : Page
    {

        public ListaGenerica()
        {
            InitializeComponent();
        }

       
    }

}
