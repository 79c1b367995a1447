/*
 * Searches competitions and opens the chosen one. Button_Click turns the year, type, checked
 * specialities, mode and participation controls into a filter string that starts with "where
 * Annullata = 0" and passes it with an ordering clause to CercaGaraRiassunto. Page_Loaded sets the
 * Italian culture, localises labels and fills the speciality list with every entry checked.
 * Double-clicking a result row copies its year and number into MainWindow fields and
 * MainWindow.glo, then navigates this page's NavigationService to Programma.xaml.
 */
using GestGareC_Controller;
using GestGareC_View.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per RicercaGara.xaml
    /// </summary>
    public partial class RicercaGara : Page, Interface1
    {
        private UserController _controller;
        public RicercaGara()
        {
            InitializeComponent();
        }

        public void SetController(UserController controller)
        {
            this._controller = controller;
        }

        private void Button_Click(object sender, RoutedEventArgs e)            
        {            
            // The clause starts non-empty, so every filter below is appended with " and ".
            string query = " where Annullata = 0 ";
            if (annogara.Text.Trim() != "")
            {
                int n;
                // A year that does not parse as an integer is ignored, so the search runs without
                // a year filter.
                bool isNumeric = int.TryParse(annogara.Text, out n);
                if (isNumeric)
                {
                    query += " and  Anno = " + annogara.Text + " ";
                }
            }
            
            string q = "";
            // Index 0 means no type filter; otherwise the first character of the selected text is
            // used as the type code.
            if (tipogara.SelectedIndex > 0)
            {
                q = q + "'" + tipogara.Text.Substring(0,1)+"' , ";
            }
            if (q.Length > 0)
            {
                // Removes the trailing ", " left by the loop: "'X' , " becomes "'X' ".
                q = q.Substring(0, q.Length - 2);
                if (query != "")
                {
                    query = query + " and Tipo_Competizione in (" + q + ") ";
                }
                else
                {
                    query = query + " where Tipo_Competizione in (" + q + ") ";
                }
            }

            q = "";
            // Each checked item adds its code, the text before the first '-'. With "A - …" and "B
            // - …" checked the clause is "Specialita in ('A' , 'B' )"; with none checked no
            // speciality filter is added.
            foreach (MyItem c in specialita.ItemsSource)
            {
                bool isSelected = c.IsSelected;
                if (isSelected)
                {
                    q = q + "'" + c.Nome.Split('-')[0].Trim() + "' , ";
                }
            }
            if (q.Length > 0)
            {
                q = q.Substring(0, q.Length - 2);
                if (query != "")
                {
                    query = query + " and Specialita in (" + q + ") ";
                }
                else
                {
                    query = query + " where Specialita in (" + q + ") ";
                }
            }

            q = "";
            if (modalita.SelectedIndex > 0)
            {
                // Only these four texts add a condition; any other text, or index 0, leaves the
                // mode unfiltered.
                switch (modalita.Text)
                {
                    case "Sorteggio":
                        q = " Gara_Scorrere = 'N'  ";
                        break;
                    case "Scorrere":
                        q = q + " Gara_Scorrere = 'S'  ";
                        break;
                    case "Maggioranza":
                        q = q + " Maggioranza = 'S'  ";
                        break;
                    case "Circuito":
                        q = q + " (CodiceEvento is not null and CodiceEvento <> '')  ";
                        break;
                }
            }
            
            if (q.Length > 0)
            {
                if (query != "")
                {                    
                    query = query + " and " + q + " ";
                }
                else
                {
                    query = query + " where " + q + " ";
                }
            }

            q = "";
            if (partecipazione.SelectedIndex > 0)
            {
                // "Mixed Team" and any unmatched text add no condition, leaving q empty.
                switch (partecipazione.Text)
                {
                    case "Indivisuale":
                        q = " Individuale = 'S'   ";
                        break;
                    case "A squadre":
                        q = q + " Squadre_Non_Prefissate = 'S'   ";
                        break;
                    case "A squadre prefissate":
                        q = q + " Squadre_Prefissate = 'S'   ";
                        break;
                    case "Mixed Team":
                        break;
                }
            }

            
            if (q.Length > 0)
            {
                // Each condition ends with three spaces, which are cut before wrapping: "A
                // squadre" gives "( Squadre_Non_Prefissate = 'S')".
                q = "(" + q.Substring(0, q.Length - 3) + ")";
                if (query != "")
                {
                    query = query + " and " + q + " ";
                }
                else
                {
                    query = query + " where " + q + " ";
                }
            }

            // Results are newest first by data_inizio, then by speciality, and the label shows the
            // row count.
            DataTable dati = MainWindow._controller.CercaGaraRiassunto(query, " order by data_inizio desc, specialita");
            risultati.ItemsSource = dati.DefaultView;
            messaggio.Content = dati.Rows.Count.ToString() + " record estratti";
        }

        /// <summary>
        /// Items are "code - description" from columns 0 and 1 of tabspecialita in Sequenza order,
        /// all checked, so an untouched list filters on every speciality.
        /// </summary>
        private void crea_specialita()
        {                                              
            DataTable specialita1 = MainWindow._controller.EseguiQuery("Select * from tabspecialita order by Sequenza");
            List<MyItem> items = new List<MyItem>();
            for (int ii = 0; ii < specialita1.Rows.Count; ii++)
            {
                items.Add(new MyItem { Nome = specialita1.Rows[ii][0].ToString().Trim() + " - " + specialita1.Rows[ii][1].ToString().Trim(), IsSelected = true });
            }            
            specialita.ItemsSource = items;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {            
            CultureInfo ci = new CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            
            lAnnoGara.Content = GestGareC_View.Resources.Resource.Anno_Gara;
            bRicerca.Content = GestGareC_View.Resources.Resource.Ricerca;
            lSpecialità.Content = GestGareC_View.Resources.Resource.Specialità;
            lTipoGara.Content = GestGareC_View.Resources.Resource.Tipo_Gara;
            lPartecipazione.Content = GestGareC_View.Resources.Resource.Partecipazione;
            lModalità.Content = GestGareC_View.Resources.Resource.Modalità;

            // Runs on every load, so the speciality checks return to all selected each time the
            // page is shown.
            crea_specialita();
        }

        private void risultati_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement element = e.MouseDevice.DirectlyOver;
            if (element != null && element is FrameworkElement)
            {
                if (((FrameworkElement)element).Parent is DataGridCell)
                {
                    var grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        DataRowView rowview = grid.SelectedItem as DataRowView;
                        if (rowview != null)
                        {
                            DataRow row = rowview.Row;
                            string trovata = row.ItemArray[0].ToString().Trim();
                            // Column 1 is the year and column 2 the competition number; both must
                            // parse as integers or Convert.ToInt32 throws before navigation.
                            MainWindow.garaselezionata = Convert.ToInt32(row.ItemArray[2].ToString().Trim());
                            MainWindow.annoselezionato = Convert.ToInt32(row.ItemArray[1].ToString().Trim());
                            MainWindow.glo.gara = Convert.ToInt32(row.ItemArray[2].ToString().Trim());
                            MainWindow.glo.anno = Convert.ToInt32(row.ItemArray[1].ToString().Trim());
                            Uri uri = new Uri("GestGareC_View;component/Programma.xaml", System.UriKind.Relative);
                            try
                            {
                                if (uri.IsWellFormedOriginalString())
                                {
                                    // The flag is set just before navigating; only an IOException
                                    // from navigation is caught and shown.
                                    MainWindow.aggiorna_tree = 1;
                                    this.NavigationService.Navigate(uri);
                                }
                            }
                            catch (System.IO.IOException xcp)
                            {
                                MessageBox.Show(xcp.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds one speciality entry; Button_Click reads IsSelected and the code before '-' in
        /// Nome.
        /// </summary>
        public class MyItem
        {
            public string Nome { get; set; }
            public bool IsSelected { get; set; }
        }
    }
}
