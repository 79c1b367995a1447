/*
 * Holds the state of a WPF page: a table, a bindable collection of Elemento items, a string shared
 * across instances and a controller.
 */
using GestGareC_Controller;
using GestGareC_Model;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO.Compression;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Programma.xaml
    /// </summary>
    public partial class Programma : Page, Interface1
    {
        private DataTable dtGiorni = new DataTable();

        public ObservableCollection<Elemento> Elementi { get; set; }

        /// <summary>
        /// Static, so every Programma instance reads and writes the same value.
        /// </summary>
        public static string gImporto;

        UserController _controller;

    }
}
