/*
 * Lets the user pick competitors for a final from a ranking of the competition whose year and
 * number are held in MainWindow.glo. Three checkable options each refill the cGruppo combo box,
 * with groups, special rankings or trophy descriptions. Choosing an item builds a ranking through
 * MainWindow._controller, drops every column whose name starts with "Piattello", prepends a
 * 1-based Posizione column and binds the result to dgClassifica. Results go back only through
 * static members of MainWindow. A double-click stores one competitor and closes, bConferma_Click
 * stores all selected rows in MainWindow.Lista, and the cancel button resets the single-pick
 * fields.
 */
using GestGareC_Controller;
using GestGareC_Model;
using GestGareC_View.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per RicercaFinaleFITAV.xaml
    /// </summary>
    public partial class RicercaFinaleFITAV : Window
    {
        private UserController _controller;
        /// <summary>
        /// Kept across selections for the plain ranking only, so its columns and rows must be
        /// cleared before each rebuild; the other two branches build a fresh table instead.
        /// </summary>
        public DataTable finale = new DataTable();
        public RicercaFinaleFITAV()
        {
            InitializeComponent();
            // Fills the combo with the group list at construction, before any option has been
            // checked.
            popolagruppi();
        }

        /// <summary>
        /// Builds items as "code - name" from columns 5 and 6 of gruppi for the current year and
        /// competition, after a fixed first item with code 0 for the individual ranking.
        /// cGruppo_SelectionChanged parses the part before the first '-' as an integer, so an item
        /// "3 - …" selects group 3.
        /// </summary>
        public void popolagruppi()
        {
            cGruppo.Items.Clear();
            string query = "Select * from gestgaredb.gruppi where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Gruppo";
            DataTable tabellagruppi = MainWindow._controller.EseguiQuery(query);
            cGruppo.Items.Add("0 - Classifica Individuale");
            for (int j = 0; j < tabellagruppi.Rows.Count; j++)
            {
                cGruppo.Items.Add(tabellagruppi.Rows[j][5].ToString().Trim() + " - " + tabellagruppi.Rows[j][6].ToString().Trim());                
            }
        }

        /// <summary>
        /// Items are "code - description" from columns 2 and 3 of the joined rows for the programma
        /// row of the current year and competition. The code part is later passed to
        /// _05_ClassificaSpeciale as a string, not parsed. With no rows the combo stays empty.
        /// </summary>
        public void popolaspeciali()
        {
            cGruppo.Items.Clear();
            string query = @"SELECT * FROM gestgaredb.programma_claspeciali a, gestgaredb.tabclaspeciali b where 
                a.claspeciale = b.Codice and idprogramma = (select id from gestgaredb.programma c where c.ANNO=" + MainWindow.glo.anno.ToString() + @" 
                AND c.GARA=" + MainWindow.glo.gara.ToString() + ") order by b.Descrizione";
            DataTable tabellagruppi = MainWindow._controller.EseguiQuery(query);
            if (tabellagruppi.Rows.Count > 0)
            {
                for (int j = 0; j < tabellagruppi.Rows.Count; j++)
                {
                    cGruppo.Items.Add(tabellagruppi.Rows[j][2].ToString().Trim() + " - " + tabellagruppi.Rows[j][3].ToString().Trim());
                }
            }
        }

        /// <summary>
        /// Items are the distinct non-empty Descrizione values of batterie rows with Serie 'T',
        /// with no code prefix; the whole text is later passed to _05_Classifica_trofei.
        /// </summary>
        public void popolatrofei()
        {
            cGruppo.Items.Clear();
            string query = "Select Descrizione from gestgaredb.batterie where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Serie = 'T' and Descrizione is not null and Descrizione <> '' group by Descrizione order by Descrizione";
            DataTable tabellagruppi = MainWindow._controller.EseguiQuery(query);
            for (int j = 0; j < tabellagruppi.Rows.Count; j++)
            {
                cGruppo.Items.Add(tabellagruppi.Rows[j][0].ToString().Trim());
            }
        }


        public void SetController(UserController controller)
        {
            this._controller = controller;
        }

        private void cGruppo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when the selection is lost, for example after Items.Clear in the
            // populate methods, so nothing is rebuilt then.
            if (cGruppo.SelectedIndex < 0) 
                return;

            if (Classifiche.IsChecked == true)
            {
                int maxpiattelli = 9;
                // For the plain ranking the initial 9 is replaced by MainWindow.glo.numeroSerie;
                // the other two branches keep 9.
                maxpiattelli = MainWindow.glo.numeroSerie;
                // The group code is the text before the first '-', trimmed: "0 - Classifica
                // Individuale" gives 0.
                var tabelladati = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                                                                        "1", maxpiattelli.ToString(), 0, "", false, "T", true, -1);
                // Without this clearing, a second selection would add "Posizione" again and
                // DataTable would throw for the duplicate column name.
                if (finale.Columns.Contains("Posizione"))
                {
                    finale.Columns.Clear();
                    finale.Rows.Clear();
                }
                finale.Columns.Add("Posizione");
                for (int j = 0; j < tabelladati.Columns.Count; j++)
                {
                    // The length check is needed because Substring(0, 9) throws on shorter names;
                    // names under 9 characters are always kept, and "Piattello12" is dropped.
                    if (tabelladati.Columns[j].ColumnName.Length >= 9)
                    {
                        if (tabelladati.Columns[j].ColumnName.Substring(0, 9) != "Piattello")
                        {
                            finale.Columns.Add(tabelladati.Columns[j].ColumnName);
                        }
                    }
                    else
                    {
                        finale.Columns.Add(tabelladati.Columns[j].ColumnName);
                    }
                }

                for (int j = 0; j < tabelladati.Rows.Count; j++)
                {
                    DataRow riga = finale.NewRow();
                    // The position is just the row order returned by the controller plus one, not
                    // a value read from the data.
                    riga[0] = (j + 1).ToString();
                    for (int h = 0; h < tabelladati.Columns.Count; h++)
                    {
                        // Only columns kept by the filter above are copied, matched by name and
                        // stored as trimmed strings.
                        if (finale.Columns.Contains(tabelladati.Columns[h].ColumnName))
                        {
                            riga[tabelladati.Columns[h].ColumnName] = tabelladati.Rows[j][h].ToString().Trim();
                        }
                    }
                    finale.Rows.Add(riga);
                }                
                
                dgClassifica.ItemsSource = finale.DefaultView;
            }

            if (ClassificheSpeciali.IsChecked == true)
            {
                int maxpiattelli = 9;

                // Unlike the plain ranking, the special-ranking code is passed as text and the
                // result goes into a new table each time.
                DataTable tabelladati = MainWindow._controller._05_ClassificaSpeciale(MainWindow.glo.anno, MainWindow.glo.gara, cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim(),
                                                                        "1", maxpiattelli.ToString(), 0);
                DataTable tf = new DataTable();
                tf.Columns.Add("Posizione");
                for (int j = 0; j < tabelladati.Columns.Count; j++)
                {
                    if (tabelladati.Columns[j].ColumnName.Length >= 9)
                    {
                        if (tabelladati.Columns[j].ColumnName.Substring(0, 9) != "Piattello")
                        {
                            tf.Columns.Add(tabelladati.Columns[j].ColumnName);
                        }
                    }
                    else
                    {
                        tf.Columns.Add(tabelladati.Columns[j].ColumnName);
                    }
                }

                for (int j = 0; j < tabelladati.Rows.Count; j++)
                {
                    DataRow riga = tf.NewRow();
                    riga[0] = (j + 1).ToString();
                    for (int h = 0; h < tabelladati.Columns.Count; h++)
                    {
                        if (tf.Columns.Contains(tabelladati.Columns[h].ColumnName))
                        {
                            riga[tabelladati.Columns[h].ColumnName] = tabelladati.Rows[j][h].ToString().Trim();
                        }
                    }
                    tf.Rows.Add(riga);
                }
                dgClassifica.ItemsSource = tf.DefaultView;
            }

            if (Trofei.IsChecked == true)
            {
                int maxpiattelli = 9;

                // Rows[0] requires programma to have a row for the current year and competition.
                DataTable seqcampi = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
                DataTable tabelladati = new DataTable();
                DataTable tf = new DataTable();
                // A ranking is built only when SequenzaCampiClass is "0"; for any other value tf
                // stays without columns and the grid is bound to an empty view.
                if (seqcampi.Rows[0][0].ToString().Trim() == "0")
                {                    
                    // Group 0 is passed, and the trophy is identified by the full text of the
                    // selected item.
                    tabelladati = MainWindow._controller._05_Classifica_trofei(MainWindow.glo.anno, MainWindow.glo.gara, 0, "1", maxpiattelli.ToString().Trim(),
                                                                               0, "", cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim(), false);
                    tf.Columns.Add("Posizione");
                    for (int j = 0; j < tabelladati.Columns.Count; j++)
                    {
                        if (tabelladati.Columns[j].ColumnName.Length >= 9)
                        {
                            if (tabelladati.Columns[j].ColumnName.Substring(0, 9) != "Piattello")
                            {
                                tf.Columns.Add(tabelladati.Columns[j].ColumnName);
                            }
                        }
                        else
                        {
                            tf.Columns.Add(tabelladati.Columns[j].ColumnName);
                        }
                    }

                    for (int j = 0; j < tabelladati.Rows.Count; j++)
                    {
                        DataRow riga = tf.NewRow();
                        riga[0] = (j + 1).ToString();
                        for (int h = 0; h < tabelladati.Columns.Count; h++)
                        {
                            if (tf.Columns.Contains(tabelladati.Columns[h].ColumnName))
                            {
                                riga[tabelladati.Columns[h].ColumnName] = tabelladati.Rows[j][h].ToString().Trim();
                            }
                        }
                        tf.Rows.Add(riga);
                    }
                }
                dgClassifica.ItemsSource = tf.DefaultView;
            }
        }

        /// <summary>
        /// Acts only when the pointer is over an element inside a DataGridCell and exactly one row
        /// is selected, so double-clicks on headers or with several rows selected do nothing.
        /// </summary>
        private void dgClassifica_MouseDoubleClick(object sender, MouseButtonEventArgs e)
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
                            // Column 0 is Posizione, so columns 1 and 2 are the first two ranking
                            // columns kept; column 1 must hold an integer or Convert.ToInt32
                            // throws.
                            MainWindow.progressivoselezionato = Convert.ToInt32(row.ItemArray[1].ToString().Trim());
                            MainWindow.reiscrizioneselezionato = row.ItemArray[2].ToString().Trim();
                            MainWindow.classificaselezionata = cGruppo.Text.Trim();
                            this.Close();                            
                        }
                    }
                }
            }
        }

        private void dgClassifica_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
        }

        /// <summary>
        /// Overwrites any earlier pick with 0 and a single space before closing.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.progressivoselezionato = 0;
            MainWindow.reiscrizioneselezionato = " ";
            this.Close();                
        }

        private void Classifiche_Checked(object sender, RoutedEventArgs e)
        {
            popolagruppi();
        }

        private void ClassificheSpeciali_Checked(object sender, RoutedEventArgs e)
        {
            popolaspeciali();
        }

        private void Trofei_Checked(object sender, RoutedEventArgs e)
        {            
            popolatrofei();
        }

        /// <summary>
        /// The culture is a new, writable instance already assigned to the thread, so setting its
        /// short date pattern afterwards still takes effect.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CultureInfo ci = new CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            
            lMessaggio52.Content = GestGareC_View.Resources.Resource.Messaggio52;
            lClassifica.Content = GestGareC_View.Resources.Resource.Classifica;
            button.Content = GestGareC_View.Resources.Resource.Annulla;
            Classifiche.Content = GestGareC_View.Resources.Resource.Classifica;
            ClassificheSpeciali.Content = GestGareC_View.Resources.Resource.Classifiche_Speciali;
            Trofei.Content = GestGareC_View.Resources.Resource.Trofei;
        }

        /// <summary>
        /// Does nothing with no selected rows. Otherwise MainWindow.Lista is cleared so that it
        /// holds exactly one entry, carrying the ranking name and the column 1 and 2 values of each
        /// selected row as strings; items that are not DataRowView are skipped.
        /// </summary>
        private void bConferma_Click(object sender, RoutedEventArgs e)
        {
            if (dgClassifica.SelectedItems.Count == 0)
                return;
            MainWindow.Lista.Clear();
            TiratoriFinaleSelezionati datifinale = new TiratoriFinaleSelezionati();


            datifinale.classifica = cGruppo.Text.Trim();
            datifinale.lista = new List<ListaTiratori>();
            for (int h = 0; h < dgClassifica.SelectedItems.Count; h++)
            {
                DataRowView selezionata = dgClassifica.SelectedItems[h] as DataRowView;
                if (selezionata == null)
                    continue;
                ListaTiratori d = new ListaTiratori();
                d.progressivo = selezionata.Row[1].ToString().Trim();
                d.reiscrizione = selezionata.Row[2].ToString().Trim();
                datifinale.lista.Add(d);
            }
            MainWindow.Lista.Add(datifinale);
            int quanti = MainWindow.Lista.Count();
            this.Close();
        }
    }
}
