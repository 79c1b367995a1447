/*
 * Builds a ranking over several selected races: the user filters races, ticks them in a grid, sets
 * ranking criteria, runs the ranking, sees it colored and sends it to an external print program.
 * Page_Loaded localizes labels, fills the combo boxes and creates the race grid columns;
 * bCerca_Click fills that grid from a filtered query, and double-clicks toggle the selection.
 * bElabora_Click validates input, copies the criteria into MainWindow.piugare, stores
 * configuration and result rows, and binds the table kept in xxx, which CreaColori colors with the
 * help of scartati. bStampaClassifica_Click reads MainWindow.piugare, so it depends on an earlier
 * bElabora_Click.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GestGareC_Controller;
using System.Windows.Media;
using System.Diagnostics;

namespace GestGareC_View
{
    public partial class PiuGare : Page
    {
        private UserController _controller;

        public void SetController(UserController controller)
        {
            _controller = controller;
        }

       
        /// <summary>
        /// Rebuilt on each search with one Gare per result row; these instances are separate from
        /// the grid's items and carry no Societa.
        /// </summary>
        public ObservableCollection<Gare> Elementi { get; set; }
        /// <summary>
        /// Fills the specialty combo with MyItem entries whose Nome joins the first two columns of
        /// tabspecialita as "code - description", in Sequenza order; bCerca_Click and
        /// bElabora_Click recover the code as the text before the first '-'.
        /// </summary>
        private void crea_specialita()
        {
            DataTable ds2 = MainWindow._controller.EseguiQuery("Select * from tabspecialita order by Sequenza");
            List<MyItem> cmbValues = new List<MyItem>();

            for (int i = 0; i <= ds2.Rows.Count - 1; i++)
            {
                cmbValues.Add(new MyItem() { Nome = ds2.Rows[i][0].ToString().Trim() + " - " + ds2.Rows[i][1].ToString().Trim() });
            }


            // The combo uses ItemsSource here, while the other lookup combos get strings added to
            // Items, so its SelectedItem is a MyItem and callers cast it.
            specialita.ItemsSource = cmbValues;
        }

        public PiuGare()
        {
            InitializeComponent();

        }


        /// <summary>
        /// Sets the thread culture, replaces label and tab header texts with resource strings,
        /// fills the lookup combos and adds the race grid columns in code.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            // A CultureInfo created with new is writable, so changing ShortDatePattern after
            // assigning it to the thread still changes the thread's date parsing and formatting,
            // including the DateTime.TryParse calls on the date pickers' text in bCerca_Click.
            System.Globalization.CultureInfo customCulture = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = customCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
            customCulture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";



            // Generated resource classes resolve these strings against CurrentUICulture unless
            // their own Culture property is set, which is why the UI culture is set before this
            // block.
            TabRicerca.Header = GestGareC_View.Resources.Resource.Ricerca;
            tCercaGare.Text = GestGareC_View.Resources.Resource.Cerca_Gara;
            tPassoSuccessivo.Text = GestGareC_View.Resources.Resource.Passo_Successivo;
            lDal.Content = GestGareC_View.Resources.Resource.Dal;
            lAl.Content = GestGareC_View.Resources.Resource.Al;
            lSpecialità.Content = GestGareC_View.Resources.Resource.Specialità;
            lTipoGara.Content = GestGareC_View.Resources.Resource.Tipo_Gara;
            lPartecipazione.Content = GestGareC_View.Resources.Resource.Partecipazione;
            lModalità.Content = GestGareC_View.Resources.Resource.Modalità;
            lRegione.Content = GestGareC_View.Resources.Resource.Regione;

            TabCriteri.Header = GestGareC_View.Resources.Resource.Criteri;
            tElabora.Text = GestGareC_View.Resources.Resource.Elabora;
            lN_Serie.Content = GestGareC_View.Resources.Resource.N__Serie;
            lNGaredaconsiderare.Content = GestGareC_View.Resources.Resource.N__Gare_da_considerare;
            lCategoria.Content = GestGareC_View.Resources.Resource.Categorie;
            lQualifica.Content = GestGareC_View.Resources.Resource.Qualifiche;
            lClassSpeciali.Content = GestGareC_View.Resources.Resource.Classifiche_Speciali;
            lCatSquadra.Content = GestGareC_View.Resources.Resource.Cat__Squadra;
            lFucili.Content = GestGareC_View.Resources.Resource.Fucili;
            lCartucce.Content = GestGareC_View.Resources.Resource.Cartucce;

            TabFiltriClassifica.Header = GestGareC_View.Resources.Resource.Filtri_Classifica;
            lTipoClassifica1.Content = GestGareC_View.Resources.Resource.Tipo_Classifica;
            lModalitàClassifica.Content = GestGareC_View.Resources.Resource.Modalità_Classifica;
            lFucilieCartucce.Content = GestGareC_View.Resources.Resource.Fucili_e_Cartucce;

            TabFiltri.Header = GestGareC_View.Resources.Resource.Filtri;
            chRisultatoMigliore.Content = GestGareC_View.Resources.Resource.Stessa_Data___gt__Risultato_Migliore;
            chRotturaCatQua.Content = GestGareC_View.Resources.Resource.Rottura_per_Cat_Qua;
            chPrimaIscrizione.Content = GestGareC_View.Resources.Resource.Prende_Risultato_Prima_Iscrizione;
            chFuoriRegione.Content = GestGareC_View.Resources.Resource.Escludi_Tiratori_Fuori_Regione;
            chGareInferiore.Content = GestGareC_View.Resources.Resource.Escludi_Tiratori_con_numero_inferiore_di_gare;

            TabRisultati.Header = GestGareC_View.Resources.Resource.Risultati;
            rbSerE.Content = GestGareC_View.Resources.Resource.Esporta_Excel;
            lModalitàdiestrazione.Content = GestGareC_View.Resources.Resource.Modalità_di_estrazione;
            lSpecialità2.Content = GestGareC_View.Resources.Resource.Specialità;
            lN_Serie2.Content = GestGareC_View.Resources.Resource.N__Serie;
            lN_Gare.Content = GestGareC_View.Resources.Resource.N__Gare;
            lTipoClassifica2.Content = GestGareC_View.Resources.Resource.Tipo_Classifica;
            lModalitàClassifica2.Content = GestGareC_View.Resources.Resource.Modalità_Classifica;

            // Lookup combos are filled once here; every one except region and specialty starts
            // with "Tutte" at index 0, which bElabora_Click treats as no filter.
            crea_specialita();

            popolaregioni();

            // The columns are built in code and bound by property name to Gare; the checkbox
            // column is bound to IsSelected, which bElabora_Click and bProsegui_Click read to find
            // the chosen races.
            DataGridCheckBoxColumn chk = new DataGridCheckBoxColumn();
            chk.Header = "Sel.";
            chk.Binding = new Binding("IsSelected");

            DataGridTextColumn gg = new DataGridTextColumn();
            gg.Header = "Anno";
            gg.Binding = new Binding("Anno");

            DataGridTextColumn gg1 = new DataGridTextColumn();
            gg1.Header = "Gara";
            gg1.Binding = new Binding("Gara");

            DataGridTextColumn gg2 = new DataGridTextColumn();
            gg2.Header = "Denominazione";
            gg2.Binding = new Binding("Denominazione");

            DataGridTextColumn gg3 = new DataGridTextColumn();
            gg3.Header = "Dal";
            gg3.Binding = new Binding("Dal");

            DataGridTextColumn gg4 = new DataGridTextColumn();
            gg4.Header = "Al";
            gg4.Binding = new Binding("Al");

            DataGridTextColumn gg5 = new DataGridTextColumn();
            gg5.Header = "Sorteggio";
            gg5.Binding = new Binding("Sorteggio");

            DataGridTextColumn gg6 = new DataGridTextColumn();
            // Importata holds "*" for races the query reports as imported and an empty string
            // otherwise.
            gg6.Header = "Gara Importata da TXT";
            gg6.Binding = new Binding("Importata");

            DataGridTextColumn gg7 = new DataGridTextColumn();
            gg7.Header = "Società";
            gg7.Binding = new Binding("Societa");

            // Columns are added in display order, so the checkbox column sits first and Societa
            // last; only the checkbox column contains a CheckBox, which the double-click handler
            // relies on.
            dgElencoGare.Columns.Add(chk);
            dgElencoGare.Columns.Add(gg);
            dgElencoGare.Columns.Add(gg1);
            dgElencoGare.Columns.Add(gg2);
            dgElencoGare.Columns.Add(gg3);
            dgElencoGare.Columns.Add(gg4);
            dgElencoGare.Columns.Add(gg5);
            dgElencoGare.Columns.Add(gg6);
            dgElencoGare.Columns.Add(gg7);

            popolacartucce();
            popolacategorie();
            popolafucili();
            popolaqualifiche();
            popolaclassifichespeciali();
            popolacategoriesquadra();
        }


        /// <summary>
        /// Adds two fixed entries at indexes 0 and 1, then one per row of codificaregioni ordered
        /// by Regione, written as the second column, " - " and the first column, the reverse of the
        /// order the other lookup combos use.
        /// </summary>
        public void popolaregioni()
        {
            cbRegione.Items.Add("Tutte le Regioni");
            cbRegione.Items.Add("Regione non definita");
            DataTable ds2 = MainWindow._controller.EseguiQuery("Select * from quariza.codificaregioni order by Regione");
            for (int i = 0; i <= ds2.Rows.Count - 1; i++)
            {
                cbRegione.Items.Add(ds2.Rows[i][1].ToString().Trim() + " - " + ds2.Rows[i][0].ToString().Trim());
            }

        }

        /// <summary>
        /// Builds a WHERE clause piece by piece from the search tab and fills dgElencoGare with the
        /// matching, non-annulled races of the chosen specialty, sorted by start date.
        /// </summary>
        private void bCerca_Click(object sender, RoutedEventArgs e)
        {
            // Specialty is mandatory because its condition is always appended last; that keeps the
            // WHERE clause non-empty, so the fixed " and annullata = 0" suffix of the SQL stays
            // valid.
            if (specialita.SelectedIndex < 0) { MessageBox.Show("Selezionare la specialità!"); return; }

            string query;

            query = "";
            bool ok;
            DateTime myOrder;
            // TryParse on the picker text only decides whether the bound is applied; the value put
            // into the SQL comes from SelectedDate as yyyy-MM-dd, so text and selected date must
            // agree.
            ok = DateTime.TryParse(dal.Text, out myOrder);
            if (ok == true)
            {
                query = "where Data_Inizio >= '" + dal.SelectedDate.Value.ToString("yyyy-MM-dd") + "' ";
            }


            ok = DateTime.TryParse(al.Text, out myOrder);
            if (ok == true)
            {
                // Every condition follows this pattern: the first opens with " where ", later ones
                // are joined with " and "; with only an end date and specialty X the clause
                // becomes " where  Data_Fine <= '...'  and  Specialita = 'X' ".
                if (query == "") query = " where "; else query = query + " and ";
                query = query + " Data_Fine <= '" + al.SelectedDate.Value.ToString("yyyy-MM-dd") + "' ";
            }
            // Index 0 adds no condition; indexes 1 to 4 each require one flag column to equal 'S'
            // (1 Individuale, 2 Squadre_Non_Prefissate, 3 Squadre_Prefissate, 4 MixedTeam), so
            // indexes 2 and 3 are not in case order.
            switch (partecipazione.SelectedIndex)
            {
                case 1:
                    if (query == "") query = " where "; else query = query + " and ";
                    query = query + " Individuale = 'S' ";
                    break;
                case 3:
                    if (query == "") query = " where "; else query = query + " and ";
                    query = query + " Squadre_Prefissate = 'S' ";
                    break;
                case 2:
                    if (query == "") query = " where "; else query = query + " and ";
                    query = query + " Squadre_Non_Prefissate = 'S' ";
                    break;
                case 4:
                    if (query == "") query = " where "; else query = query + " and ";
                    query = query + " MixedTeam = 'S' ";
                    break;

            }

            // Any selection filters Tipo_Competizione: index 0 maps to 'N' and every other index
            // to 'I'; with nothing selected the type is not filtered.
            if (tipogara.SelectedIndex >= 0)
            {
                if (query == "") query = " where "; else query = query + " and ";
                query = query + " Tipo_Competizione ='" + (tipogara.SelectedIndex == 0 ? "N" : "I") + "'  ";
            }

            // Index 0 adds no condition; 1 to 3 require Sorteggio, Gara_Scorrere or Maggioranza to
            // be 'S', and 4 keeps only races whose CodiceEvento is set.
            switch (modalita.SelectedIndex)
            {
                case 1:
                    if (query == "") query = " where "; else query = query + " and ";
                    query = query + " Sorteggio = 'S' ";
                    break;
                case 2:
                    if (query == "") query = " where "; else query = query + " and ";
                    query = query + " Gara_Scorrere = 'S' ";
                    break;
                case 3:
                    if (query == "") query = " where "; else query = query + " and ";
                    query = query + " Maggioranza = 'S' ";
                    break;
                case 4:
                    if (query == "") query = " where "; else query = query + " and ";
                    query = query + " CodiceEvento is not null ";
                    break;

            }

            // The specialty code is the text before the first '-' of the chosen item, so "X1 -
            // Description" yields X1; it passes through MainWindow._controller.Safe before being
            // quoted.
            MyItem jj = (MyItem)specialita.SelectedItem;
            String selectedId = "";
            if (jj != null)
            {
                selectedId = jj.Nome;
            }
            if (query == "") query = " where "; else query = query + " and ";
            query = query + " Specialita = '" + MainWindow._controller.Safe(selectedId.Split('-')[0].Trim()) + "' ";

            // Dates come back already formatted as dd/mm/yyyy text and Importata is "*" when
            // GaraImportata is '1'; the loop below reads these columns by alias, so an alias
            // changed here must change there too.
            DataTable ds = MainWindow._controller.EseguiQuery("select Anno, Gara, Denominazione1, DATE_FORMAT(Data_Inizio,'%d/%m/%Y') 'Inizio', DATE_FORMAT(Data_Fine,'%d/%m/%Y') 'Fine', Sorteggio, IF(GaraImportata = '1','*','') 'Importata', Codice_Societa " +
                " from gestgaredb.programma " + query + " and annullata = 0 order by Data_Inizio " );

            // Both collections are rebuilt on each search; the grid is filled through Items with
            // no ItemsSource, which is what allows Items.Clear here.
            Elementi = new ObservableCollection<Gare>();
            dgElencoGare.Items.Clear();

            // Anno and Gara go through Convert.ToInt32, so a non-numeric value throws and the fill
            // stops part way with the rows added so far.
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                var g = new Gare()
                {
                    IsSelected = false,
                    Anno = Convert.ToInt32(ds.Rows[i]["Anno"].ToString().Trim()),
                    Gara = Convert.ToInt32(ds.Rows[i]["Gara"].ToString().Trim()),
                    Denominazione = ds.Rows[i]["Denominazione1"].ToString().Trim(),
                    Dal = ds.Rows[i]["Inizio"].ToString().Trim(),
                    Al = ds.Rows[i]["Fine"].ToString().Trim(),
                    Sorteggio = ds.Rows[i]["Sorteggio"].ToString().Trim(),
                    Importata = ds.Rows[i]["Importata"].ToString().Trim()
                };

                Elementi.Add(g);
                // The grid gets its own Gare instances, with Societa filled, so ticking a row
                // changes these objects and not the ones in Elementi.
                dgElencoGare.Items.Add(new Gare()
                {
                    IsSelected = false,
                    Anno = Convert.ToInt32(ds.Rows[i]["Anno"].ToString().Trim()),
                    Gara = Convert.ToInt32(ds.Rows[i]["Gara"].ToString().Trim()),
                    Denominazione = ds.Rows[i]["Denominazione1"].ToString().Trim(),
                    Dal = ds.Rows[i]["Inizio"].ToString().Trim(),
                    Al = ds.Rows[i]["Fine"].ToString().Trim(),
                    Sorteggio = ds.Rows[i]["Sorteggio"].ToString().Trim(),
                    Importata = ds.Rows[i]["Importata"].ToString().Trim(),
                    Societa = ds.Rows[i]["Codice_Societa"].ToString().Trim()
                });
            }

        }

        /// <summary>
        /// A double-click on a cell that contains a checkbox flips it and copies the new state into
        /// the row's Gare; clicks on headers or empty space find no cell, and cells without a
        /// checkbox are ignored.
        /// </summary>
        private void dgElencoGare_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var d = e.OriginalSource as DependencyObject;
            var cell = FindVisualParent<DataGridCell>(d);
            
            //Check whether we have a cell or not.
            //This will fire if you double click (or click for single clicking) on a header or empty space
            if (cell?.Column != null)
            {
                var checkBox = FindVisualChild<CheckBox>(cell);  //Find corresponding checkbox
                if (checkBox == null) return; //We'll fire event only if we have a checkbox

                // An indeterminate (null) state stays null; true and false swap.
                checkBox.IsChecked = checkBox.IsChecked ==  null ? null : !checkBox.IsChecked;

                // The cell's DataContext is the Gare item of its row, because items were added
                // straight to the grid.
                var g = (Gare)cell.DataContext;
                if (g != null)
                    g.IsSelected = (bool)checkBox.IsChecked;
            }
        }
        /// <summary>
        /// Climbs the visual tree from the parent of obj, so obj itself is never returned; yields
        /// the nearest ancestor of type T, or null once the root is passed.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(obj);

            while (parent != null && !(parent is T))
            {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }
        /// <summary>
        /// Depth-first search in child order: each child is tested before its descendants and the
        /// first T found is returned, or null when the subtree holds none.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }

                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }
        /// <summary>
        /// Queues a Background-priority callback that ends a nested dispatcher frame, then runs
        /// that frame, so all pending work of higher priority, such as layout and rendering,
        /// executes before returning; bElabora_Click uses it so the wait cursor and message appear
        /// before its long synchronous work.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
           new DispatcherOperationCallback((parameter) =>
           {
               ((DispatcherFrame)parameter).Continue = false;
               return null;
           }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Validates selections and inputs, copies every criterion into MainWindow.piugare, saves a
        /// configuration row, its race links and the result rows, then shows and colors the
        /// ranking; every early return restores the arrow cursor and clears the message set at the
        /// start.
        /// </summary>
        private void bElabora_Click(object sender, RoutedEventArgs e)
        {
            bool esci = false;
            //controllo se ho scelto delle gare
            Mouse.OverrideCursor = Cursors.Wait;
            lMessaggio.Content = "Elaborazione in corso... attendere prego";
            DoEvents();
            // The first pass counts ticked races in k so the array below is sized exactly; esci
            // only records that at least one was found.
            int k = 0;
            for (int i = 0; i < dgElencoGare.Items.Count; i++)
            {
                Gare g = (Gare)dgElencoGare.Items[i];
                if (g.IsSelected == true)
                {
                    esci = true;
                    k++;
                }
            }

            if (esci == false)
            {
                MessageBox.Show("Prego selezionare le gare");
                Mouse.OverrideCursor = Cursors.Arrow; lMessaggio.Content = "";
                return;
            }

            //creazione stringa gare
            string[] gare = new string[k];
            int j = 0;
            for (int i = 0; i < dgElencoGare.Items.Count; i++)
            {
                Gare g = (Gare)dgElencoGare.Items[i];
                if (g.IsSelected == true)
                {
                    // Each race is encoded as Anno, '-' and Gara, so Anno 5 and Gara 15 give
                    // "5-15"; the link insert further down splits it back on '-'.
                    gare[j] = g.Anno.ToString().Trim() + "-" + g.Gara.ToString().Trim();
                    j++;
                }
            }


            //prendo serie e numero di gare
            bool ok = int.TryParse(tSerie.Text, out int NSerie);
            if (!ok)
            {
                MessageBox.Show("Indicare il numero serie");
                Mouse.OverrideCursor = Cursors.Arrow; lMessaggio.Content = "";
                return;
            }
            else
            {
                lNSerie.Content = NSerie.ToString(); ;
            }

            ok = int.TryParse(tNumeroGare.Text, out int NGare);
            if (!ok)
            {
                MessageBox.Show("Indicare il numero gare");
                Mouse.OverrideCursor = Cursors.Arrow; lMessaggio.Content = "";
                return;
            }
            else
            {
                // Shows races to consider against races ticked: with 3 to consider and 5 ticked
                // the label reads "3 / 5".
                lNGare.Content = NGare.ToString() + " / " + j.ToString();
            }

            // Both ranking combos are required because their indexes later choose the coloring,
            // the print layout and the stored settings.
            if (cbTipoClassifica.SelectedIndex < 0)
            {
                MessageBox.Show("Indicare il tipo classifica");
                Mouse.OverrideCursor = Cursors.Arrow; lMessaggio.Content = "";
                return;
            }
            if (cbModalitaClassifica.SelectedIndex < 0)
            {
                MessageBox.Show("Indicare la modalità classifica");
                Mouse.OverrideCursor = Cursors.Arrow; lMessaggio.Content = "";
                return;
            }

            lModalitaClassifica.Content = cbModalitaClassifica.Text;

            //guardo la specialità scelta
            MyItem mySpecialita = (MyItem)specialita.SelectedItem;
            lSpecialita.Content = mySpecialita.Nome;

            lTipoClassifica.Content = cbTipoClassifica.Text;

            
            // Defaults kept when a combo stays on index 0 ("Tutte") or has no selection: "-" for
            // category, qualification, special class and team category, an empty string for guns
            // and cartridges.
            string cat = "-", qua = "-", cs = "-", cq = "-", fu = "", ca = "";
            // An unset cbFuciliCartucce is forced to index 0, so fc is never -1.
            if (cbFuciliCartucce.SelectedIndex < 0) cbFuciliCartucce.SelectedIndex = 0;
            bool? sd = chRisultatoMigliore.IsChecked;
            bool? rcq = chRotturaCatQua.IsChecked;
            bool? pi = chPrimaIscrizione.IsChecked;
            bool? er = chFuoriRegione.IsChecked;
            bool? eg = chGareInferiore.IsChecked;
            // pr reads the same checkbox as pi, so primaiscrizione and risultatoprimaiscrizione
            // always carry the same value.
            bool? pr = chPrimaIscrizione.IsChecked;
            int tc = cbTipoClassifica.SelectedIndex;
            int mc = cbModalitaClassifica.SelectedIndex;
            int fc = cbFuciliCartucce.SelectedIndex;

            // Only indexes above 0 set a filter; the stored value is the entry's text before its
            // first '-'.
            if (cbCategorie.SelectedIndex > 0)
            {
                cat = cbCategorie.Items[cbCategorie.SelectedIndex].ToString().Trim().Split('-')[0].Trim();
            }

            if (cbQualifica.SelectedIndex > 0)
            {
                // For the entry "- No Qualifica" at index 1 the text before the '-' is empty, so
                // qua becomes "" instead of the "-" default, keeping that choice distinct from
                // "Tutte".
                qua = cbQualifica.Items[cbQualifica.SelectedIndex].ToString().Trim().Split('-')[0].Trim();
            }

            if (cbClassificheSpeciali.SelectedIndex > 0)
            {
                cs = cbClassificheSpeciali.Items[cbClassificheSpeciali.SelectedIndex].ToString().Trim().Split('-')[0].Trim();
            }
            if (cbCategoriaSquadre.SelectedIndex > 0)
            {
                cq = cbCategoriaSquadre.Items[cbCategoriaSquadre.SelectedIndex].ToString().Trim().Split('-')[0].Trim();
            }
            if (cbFucili.SelectedIndex > 0)
            {
                fu = cbFucili.Items[cbFucili.SelectedIndex].ToString().Trim().Split('-')[0].Trim();
            }
            if (cbCartucce.SelectedIndex > 0)
            {
                ca = cbCartucce.Items[cbCartucce.SelectedIndex].ToString().Trim().Split('-')[0].Trim();
            }

            // MainWindow.piugare is shared: the ranking call below and bStampaClassifica_Click
            // both read these values, so printing uses whatever the last complete run stored.
            MainWindow.piugare.gare = gare;
            MainWindow.piugare.cartucce = ca;
            MainWindow.piugare.categorie = cat;
            MainWindow.piugare.categoriesquadra = cq;
            MainWindow.piugare.classifichespeciali = cs;
            MainWindow.piugare.escludifuoriregione = er;
            MainWindow.piugare.fucili = fu;
            MainWindow.piugare.fucilicartucce = fc;
            MainWindow.piugare.modalitaclassifica = mc;
            MainWindow.piugare.numerogare = NGare.ToString().Trim();
            MainWindow.piugare.qualifiche = qua;
            MainWindow.piugare.risultatoprimaiscrizione = pi;
            MainWindow.piugare.rotturacatqua = rcq;
            MainWindow.piugare.serie = NSerie.ToString().Trim();
            MainWindow.piugare.stessadata = sd;
            MainWindow.piugare.tipoclassifica = tc;
            MainWindow.piugare.esclusigareinferiore = eg;
            MainWindow.piugare.primaiscrizione = pr;

            string specialit = "";
            if (mySpecialita != null) specialit = mySpecialita.Nome.Split('-')[0].ToString().Trim();

            // Flags are stored as 1 or 0 through .Value, ranking type, mode and cbFuciliCartucce
            // as combo indexes, and text values pass through MainWindow._controller.Safe before
            // quoting.
            string q = "INSERT INTO ClassificheConfigurazione (DataOra,Specialita,NSerie, NGareDaConsiderare, Categoria, Qualifica, ClassiSpeciali, CategoriaSquadra, Fucili, Cartucce, StessaDataRisultatoMigliore, RotturaPerCatQua, PrendeRisultatoPrimaIscrizione, EscludiFuoriRegione, EscludiNumeroInferioreGare, TipoClassifica, ModalitaClassifica, FuciliECartucce) " +
                        "VALUES (NOW(),'" + MainWindow._controller.Safe(specialit) + "', '" + MainWindow.piugare.serie + "','" + MainWindow.piugare.numerogare + "','" + MainWindow._controller.Safe(MainWindow.piugare.categorie) + "','" + MainWindow._controller.Safe(MainWindow.piugare.qualifiche) + "','" + MainWindow._controller.Safe(MainWindow.piugare.classifichespeciali) + "','" + MainWindow._controller.Safe(MainWindow.piugare.categoriesquadra) + "','" + MainWindow._controller.Safe(MainWindow.piugare.fucili) + "','" + MainWindow._controller.Safe(MainWindow.piugare.cartucce) + "','" + (MainWindow.piugare.stessadata.Value ? 1 : 0).ToString() + "','" + (MainWindow.piugare.rotturacatqua.Value ? 1 : 0).ToString() + "','" + (MainWindow.piugare.risultatoprimaiscrizione.Value ? 1 : 0).ToString() + "','" + (MainWindow.piugare.escludifuoriregione.Value ? 1 : 0).ToString() + "','" + (MainWindow.piugare.esclusigareinferiore.Value ? 1 : 0).ToString() + "','" + MainWindow.piugare.tipoclassifica.ToString() + "','" + MainWindow.piugare.modalitaclassifica.ToString() + "','" + MainWindow.piugare.fucilicartucce.ToString() + "')";

            MainWindow._controller.EseguiQueryGenerica(q);
            // The configuration id is taken as the highest id in the table, which is the row
            // inserted just above as long as no other insert happens in between.
            q = "select id from gestgaredb.ClassificheConfigurazione order by id desc limit 0,1";
            DataTable dd = MainWindow._controller.EseguiQuery(q);

            // One link row per selected race: configuration id, then Anno and Gara split from the
            // "Anno-Gara" text and written unquoted as numbers.
            for (int i = 0; i < gare.Length; i++)
            {
                string[] g = gare[i].Split('-');
                q = "insert into classificheconfigurazionegare values(" + dd.Rows[0][0].ToString() + ", " + g[0] + " ," + g[1] + ")";
                MainWindow._controller.EseguiQueryGenerica(q);
            }

            // scartati is cleared before a new table is computed, since its "row-column" keys
            // point at positions in the previous result.
            scartati.Clear();
            xxx = MainWindow._controller._10_ClassificaPiùGare(MainWindow.piugare);

            // Each result row is stored as the configuration id, the first eight columns as quoted
            // text and the last column unquoted; columns in between are not saved, and the result
            // needs at least eight columns.
            for (int i = 0; i < xxx.Rows.Count; i++)
            {
                q = "insert into gestgaredb.classificaconfigurazionerisultati values (" + dd.Rows[0][0].ToString().Trim() + " , ";
                for (int qq = 0; qq < 8; qq++)
                {
                    q = q + "'" + MainWindow._controller.Safe(xxx.Rows[i][qq].ToString().Trim()) + "', ";
                }
                q = q + xxx.Rows[i][xxx.Columns.Count - 1].ToString() + " )";
                MainWindow._controller.EseguiQueryGenerica(q);
            }

            // Binding DefaultView means the edits CreaColori makes to xxx show up in the grid; tab
            // index 2 is the results tab.
            dgClassifica.ItemsSource = xxx.DefaultView;
            tab.SelectedIndex = 2;
            dgClassifica.LoadingRow += DgClassifica_LoadingRow;
            // Cell colors can only be set once row containers exist, so coloring waits for
            // ContainersGenerated; the event can fire again when containers are regenerated, which
            // is why CreaColori keeps state in scartati.
            dgClassifica.ItemContainerGenerator.StatusChanged += (s, ee) =>
            {
                if (dgClassifica.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    CreaColori();
                }
            };
            Mouse.OverrideCursor = Cursors.Arrow;
            lMessaggio.Content = "";
        }
        /// <summary>
        /// Result table of the last ranking run; CreaColori rewrites its negative numeric cells to
        /// their absolute value.
        /// </summary>
        public DataTable xxx = new DataTable();
        /// <summary>
        /// Keys "row-column" of cells that held a negative number, so later coloring passes still
        /// paint them white after their value has become positive.
        /// </summary>
        private HashSet<string> scartati = new HashSet<string>();

        private void DgClassifica_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// For individual rankings (type index 0) column 7 is yellow and columns 8 up to, not
        /// including, the last are score cells; for other types column 3 is yellow and scores start
        /// at 4. A negative score marks a discarded result: it is rewritten as positive, recorded
        /// in scartati and painted white, while other numeric scores turn GreenYellow unless
        /// already white.
        /// </summary>
        public void CreaColori()
        {
            if (cbTipoClassifica.SelectedIndex == 0)
            {
                string uu = "";
                bool vv = false;
                for (int prog = 0; prog < xxx.Rows.Count; prog++)
                {
                    DataRowView dataRow = (DataRowView)dgClassifica.Items[prog];

                    // ContainerFromIndex yields null for rows without a generated container;
                    // GetVisualChild then returns null and SetCellBackground leaves that row
                    // unchanged.
                    DataGridRow dataGridRow = (DataGridRow)dgClassifica.ItemContainerGenerator.ContainerFromIndex(prog);

                    SetCellBackground(dataGridRow, 7, Brushes.Yellow);
                    for (int i = 8; i < xxx.Columns.Count - 1; i++)
                    {
                        // With rottura enabled, column 1 alternates orange and AliceBlue each time
                        // the pair of columns 3 and 4 differs from the previous row; uu and vv
                        // carry the last pair and color across rows, and within one row only the
                        // first score column can toggle them.
                        if (MainWindow.piugare.rotturacatqua == true)
                        {
                            string ww = xxx.Rows[prog][3].ToString().Trim() + xxx.Rows[prog][4].ToString().Trim();
                            if (ww != uu)
                            {
                                uu = ww;
                                vv = !vv;
                            }
                            SetCellBackground(dataGridRow, 1, vv ? System.Windows.Media.Brushes.Orange : System.Windows.Media.Brushes.AliceBlue);
                        }
                        // Cells that do not parse as integers, empty ones included, are left
                        // uncolored.
                        bool ok = int.TryParse(xxx.Rows[prog][i].ToString().Trim(), out _);
                        if (ok)
                        {
                            // Example: "-92" in row 3, column 9 becomes "92", key "3-9" is added
                            // and the cell turns white; a later pass reads 92, finds "3-9" in
                            // scartati and keeps it white instead of GreenYellow.
                            if (Convert.ToInt32(xxx.Rows[prog][i].ToString().Trim()) < 0)
                            {
                                if (xxx.Rows[prog][i].ToString().Trim() != Math.Abs(Convert.ToInt32(xxx.Rows[prog][i].ToString().Trim())).ToString().Trim())
                                {
                                    xxx.Rows[prog][i] = Math.Abs(Convert.ToInt32(xxx.Rows[prog][i].ToString().Trim())).ToString().Trim();
                                    scartati.Add(prog + "-" + i);
                                }
                                else continue;

                                DataRowView dataRow1 = (DataRowView)dgClassifica.Items[prog];

                                DataGridRow dataGridRow1 = (DataGridRow)dgClassifica.ItemContainerGenerator.ContainerFromIndex(prog);
                                //Seleziono la riga scartata e la coloro come losta fantasma
                                SetCellBackground(dataGridRow1, i, Brushes.White);
                            }
                            else
                            {
                                DataRowView dataRow1 = (DataRowView)dgClassifica.Items[prog];

                                DataGridRow dataGridRow1 = (DataGridRow)dgClassifica.ItemContainerGenerator.ContainerFromIndex(prog);
                                var cellsPresenter = this.GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(dataGridRow1);
                                if (cellsPresenter != null)
                                {
                                    // Get the cell from the desired column index
                                    DataGridCell cell = (DataGridCell)cellsPresenter.ItemContainerGenerator.ContainerFromIndex(i);
                                    if (cell != null)
                                    {
                                        // The background test compares against the shared
                                        // Brushes.White instance, so a cell already painted white
                                        // stays white and any other numeric cell becomes
                                        // GreenYellow.
                                        if (scartati.Contains(prog + "-" + i))
                                        {
                                            SetCellBackground(dataGridRow1, i, Brushes.White);
                                        }
                                        else if (cell.Background != Brushes.White)
                                        {
                                            SetCellBackground(dataGridRow1, i, Brushes.GreenYellow);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Team rankings: same discard handling as above, with the highlighted column at 3,
            // scores from column 4 and no alternating color on column 1.
            if (cbTipoClassifica.SelectedIndex > 0)
            {
                for (int prog = 0; prog < xxx.Rows.Count; prog++)
                {
                    DataRowView dataRow = (DataRowView)dgClassifica.Items[prog];

                    DataGridRow dataGridRow = (DataGridRow)dgClassifica.ItemContainerGenerator.ContainerFromIndex(prog);

                    SetCellBackground(dataGridRow, 3, Brushes.Yellow);
                    for (int i = 4; i < xxx.Columns.Count - 1; i++)
                    {
                        bool ok = int.TryParse(xxx.Rows[prog][i].ToString().Trim(), out _);
                        if (ok)
                        {
                            if (Convert.ToInt32(xxx.Rows[prog][i].ToString().Trim()) < 0)
                            {
                                if (xxx.Rows[prog][i].ToString().Trim() != Math.Abs(Convert.ToInt32(xxx.Rows[prog][i].ToString().Trim())).ToString().Trim())
                                {
                                    xxx.Rows[prog][i] = Math.Abs(Convert.ToInt32(xxx.Rows[prog][i].ToString().Trim())).ToString().Trim();
                                    scartati.Add(prog + "-" + i);
                                }
                                else continue;

                                DataRowView dataRow1 = (DataRowView)dgClassifica.Items[prog];

                                DataGridRow dataGridRow1 = (DataGridRow)dgClassifica.ItemContainerGenerator.ContainerFromIndex(prog);
                                //Seleziono la riga scartata e la coloro come losta fantasma
                                SetCellBackground(dataGridRow1, i, Brushes.White);
                            }
                            else
                            {
                                DataRowView dataRow1 = (DataRowView)dgClassifica.Items[prog];

                                DataGridRow dataGridRow1 = (DataGridRow)dgClassifica.ItemContainerGenerator.ContainerFromIndex(prog);
                                var cellsPresenter = this.GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(dataGridRow1);
                                if (cellsPresenter != null)
                                {
                                    // Get the cell from the desired column index
                                    DataGridCell cell = (DataGridCell)cellsPresenter.ItemContainerGenerator.ContainerFromIndex(i);
                                    if (cell != null)
                                    {
                                        if (scartati.Contains(prog + "-" + i))
                                        {
                                            SetCellBackground(dataGridRow1, i, Brushes.White);
                                        }
                                        else if (cell.Background != Brushes.White)
                                        {
                                            SetCellBackground(dataGridRow1, i, Brushes.GreenYellow);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same depth-first search as FindVisualChild, but returns null for a null parent, so
        /// callers can pass a row whose container was not generated.
        /// </summary>
        private T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = GetVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// columnIndex is the position of the cell container in the row's cells presenter, which
        /// matches the DataTable column index when the grid's columns follow the table's columns in
        /// order.
        /// </summary>
        private void SetCellBackground(DataGridRow row, int columnIndex, Brush color)
        {
            // Get the cells presenter from the row
            var cellsPresenter = this.GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);
            if (cellsPresenter != null)
            {
                // Get the cell from the desired column index
                DataGridCell cell = (DataGridCell)cellsPresenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
                if (cell != null)
                {
                    // Set the background color of the cell
                    cell.Background = color;
                }
            }
        }

        /// <summary>
        /// Moves to the criteria tab (index 1) only if at least one race is ticked, stopping the
        /// scan at the first one found.
        /// </summary>
        private void bProsegui_Click(object sender, RoutedEventArgs e)
        {
            bool ok = false;
            for (int i = 0; i < dgElencoGare.Items.Count; i++)
            {
                Gare g = (Gare)dgElencoGare.Items[i];
                if (g.IsSelected == true)
                {
                    ok = true; break;
                }
            }

            if (ok == false)
            {
                MessageBox.Show("Prego selezionare le gare");
                return;
            }

            tab.SelectedIndex = 1;
        }

        /// <summary>
        /// Each lookup loader puts "Tutte" at index 0 and then "code - description" from the first
        /// two table columns; bElabora_Click reads index 0 as no filter and keeps the text before
        /// the first '-'.
        /// </summary>
        private void popolafucili()
        {
            string sql = "Select * from tabfucili order by Descrizione";
            DataTable ds2 = MainWindow._controller.EseguiQuery(sql);
            cbFucili.Items.Add("Tutte");
            for (int i = 0; i <= ds2.Rows.Count - 1; i++)
            {
                cbFucili.Items.Add(ds2.Rows[i][0].ToString().Trim() + " - " + ds2.Rows[i][1].ToString().Trim());
            }
        }
        private void popolacartucce()
        {
            string sql = "Select * from tabcartucce order by Descrizione";
            DataTable ds2 = MainWindow._controller.EseguiQuery(sql);
            cbCartucce.Items.Add("Tutte");
            for (int i = 0; i <= ds2.Rows.Count - 1; i++)
            {
                cbCartucce.Items.Add(ds2.Rows[i][0].ToString().Trim() + " - " + ds2.Rows[i][1].ToString().Trim());
            }
        }
        /// <summary>
        /// Categories and qualifications are ordered by Sequenza, the other lookups by Descrizione.
        /// </summary>
        private void popolacategorie()
        {
            string sql = "Select * from tabcategorie order by Sequenza";
            DataTable ds2 = MainWindow._controller.EseguiQuery(sql);
            cbCategorie.Items.Add("Tutte");
            for (int i = 0; i <= ds2.Rows.Count - 1; i++)
            {
                cbCategorie.Items.Add(ds2.Rows[i][0].ToString().Trim() + " - " + ds2.Rows[i][1].ToString().Trim());
            }

        }
        private void popolaqualifiche()
        {
            string sql = "Select * from tabqualifiche order by Sequenza";
            DataTable ds2 = MainWindow._controller.EseguiQuery(sql);
            cbQualifica.Items.Add("Tutte");
            // A second fixed entry sits at index 1 here, so table rows start at index 2; its split
            // yields an empty code.
            cbQualifica.Items.Add("- No Qualifica");
            for (int i = 0; i <= ds2.Rows.Count - 1; i++)
            {
                cbQualifica.Items.Add(ds2.Rows[i][0].ToString().Trim() + " - " + ds2.Rows[i][1].ToString().Trim());
            }

        }
        private void popolaclassifichespeciali()
        {
            string sql = "Select * from tabclaspeciali order by Descrizione";
            DataTable ds2 = MainWindow._controller.EseguiQuery(sql);
            cbClassificheSpeciali.Items.Add("Tutte");
            for (int i = 0; i <= ds2.Rows.Count - 1; i++)
            {

                cbClassificheSpeciali.Items.Add(ds2.Rows[i][0].ToString().Trim() + " - " + ds2.Rows[i][1].ToString().Trim());
            }

        }
        private void popolacategoriesquadra()
        {
            string sql = "Select * from tabcatsquadre order by Descrizione";
            DataTable ds2 = MainWindow._controller.EseguiQuery(sql);
            cbCategoriaSquadre.Items.Add("Tutte");
            for (int i = 0; i <= ds2.Rows.Count - 1; i++)
            {
                cbCategoriaSquadre.Items.Add(ds2.Rows[i][0].ToString().Trim() + " - " + ds2.Rows[i][1].ToString().Trim());
            }

        }

        /// <summary>
        /// Sets the global print mode; bStampaClassifica_Click passes it to the print program as
        /// the origin field.
        /// </summary>
        private void rbSerE_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.glo.tipoStampa = "EXC";
        }


        /// <summary>
        /// Recomputes the ranking from MainWindow.piugare, writes it as pipe-delimited lines under
        /// a new print header, then starts the program named in gestgarecstampe.ini with the header
        /// id and a settings summary as a Base64 argument.
        /// </summary>
        private void bStampaClassifica_Click(object sender, RoutedEventArgs e)
        {
            DataTable tr = MainWindow._controller._10_ClassificaPiùGare(MainWindow.piugare);
            Console.WriteLine(MainWindow.piugare.ToString());

            string origine = MainWindow.glo.tipoStampa;

            // The header row is inserted first and its id read back as the highest id; that id
            // keys every line written below.
            string iioltok = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('STAMPA CLASSIFICA PIU\\' GARE','iscrittiiol')";
            bool res = MainWindow._controller.EseguiQueryGenerica(iioltok);
            DataTable dtgg = MainWindow._controller.EseguiQuery("SELECT id from gestgaredb.stampetestata order by id desc limit 0,1;");


            //  elaborazione
            string line = "||";
            // Header line: starts with "||", each field ends with '|' and a final '|' closes it;
            // individual rankings list fixed titles, the names of columns 8 to the last, then
            // Fucile and Cartucce, team rankings four titles and columns 4 onward, running up to
            // the last column, unlike CreaColori.
            if (cbTipoClassifica.SelectedIndex == 0)
            {
                line = line + "Pos.|Tiratore|Tessera|Cat.|Qual.|Risultato|";
                for (int i = 8; i < tr.Columns.Count; i++)
                {
                    line = line + tr.Columns[i].ColumnName + "|";
                }
                line = line + "Fucile|Cartucce|";
            }
            else
            {
                line = line + "Pos.|Squadra|Cat.Squadra|Risultato|";
                for (int i = 4; i < tr.Columns.Count; i++)
                {
                    line = line + tr.Columns[i].ColumnName + "|";
                }
            }
            line = line + "|";

            // The header line is stored with row number 0 and data lines with prog + 2, so data
            // numbering starts at 2.
            string gg1 = "insert into gestgaredb.stamperiga values (" + dtgg.Rows[0][0].ToString().Trim() + " , 0, '" + MainWindow._controller.Safe(line) + "')";
            res = MainWindow._controller.EseguiQueryGenerica(gg1);

            if (cbTipoClassifica.SelectedIndex == 0)
            {

                string uu = "";
                bool vv = false;


                // Individual line: columns 0 to 4, the result in column 7, each score column with
                // a leading '-' stripped so "-92" prints as "92", then columns 5 and 6, and last a
                // color tag.
                for (int prog = 0; prog < tr.Rows.Count; prog++)
                {
                    line = "||";
                    for (int i = 0; i <= 4; i++)
                    {
                        line = line + tr.Rows[prog][i].ToString().Trim() + "|";
                    }
                    line = line + tr.Rows[prog][7].ToString().Trim() + "|";
                    for (int i = 8; i < tr.Columns.Count; i++)
                    {
                        if (tr.Rows[prog][i].ToString().Trim().Length > 0)
                        {
                            if (tr.Rows[prog][i].ToString().Trim().Substring(0, 1) != "-")
                            {
                                line = line + tr.Rows[prog][i].ToString().Trim() + "|";
                            }
                            else
                            {
                                line = line + tr.Rows[prog][i].ToString().Trim().Substring(1, tr.Rows[prog][i].ToString().Trim().Length - 1) + "|";
                            }
                        }
                        else
                        {
                            line = line + tr.Rows[prog][i].ToString().Trim() + "|";
                        }
                    }
                    line = line + tr.Rows[prog][5].ToString().Trim() + "|" + tr.Rows[prog][6].ToString().Trim() + "|";

                    string grk = "";
                    // Same alternation rule as CreaColori over columns 3 and 4, written as
                    // "orange" or "blue"; the tag is empty when rottura is off.
                    if (MainWindow.piugare.rotturacatqua == true)
                    {
                        string ww = tr.Rows[prog][3].ToString().Trim() + tr.Rows[prog][4].ToString().Trim();
                        if (ww != uu)
                        {
                            uu = ww;
                            vv = !vv;
                        }
                        grk = vv == true ? "orange" : "blue";
                    }
                    line = line + grk + "|";

                    gg1 = "insert into gestgaredb.stamperiga values (" + dtgg.Rows[0][0].ToString().Trim() + " , " + (prog + 2) + ", '" + MainWindow._controller.Safe(line) + "')";
                    res = MainWindow._controller.EseguiQueryGenerica(gg1);
                }
            }
            else
            {
                // Team line: columns 0 to 3, then every column from 4 on, where a value starting
                // with '-' becomes an empty field, so "-92" prints as nothing.
                for (int prog = 0; prog < tr.Rows.Count; prog++)
                {
                    line = "||";
                    for (int i = 0; i <= 3; i++)
                    {
                        line = line + tr.Rows[prog][i].ToString().Trim() + "|";
                    }

                    for (int i = 4; i < tr.Columns.Count; i++)
                    {
                        if (tr.Rows[prog][i].ToString().Trim().Length > 0)
                        {
                            if (tr.Rows[prog][i].ToString().Trim().Substring(0, 1) != "-")
                            {
                                line = line + tr.Rows[prog][i].ToString().Trim() + "|";
                            }
                            else
                            {
                                line = line + "|";
                            }
                        }
                        else
                        {
                            line = line + tr.Rows[prog][i].ToString().Trim() + "|";
                        }
                    }

                    gg1 = "insert into gestgaredb.stamperiga values (" + dtgg.Rows[0][0].ToString().Trim() + " , " + (prog + 2).ToString() + ", '" + MainWindow._controller.Safe(line) + "')";
                    res = MainWindow._controller.EseguiQueryGenerica(gg1);
                }

            }


            Process w = new Process();

            // Path names the program to start and Logo is passed through to it; both are read from
            // section Generale of gestgarecstampe.ini.
            string ww2 = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");

            string ww3 = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            w.StartInfo.FileName = ww2;

            string r = "";

            // Settings summary joined by '-': type index 0 gives "Individuale", 1 "Squadre", any
            // other "Squadre Prefissate"; mode 0 gives "Piattelli Rotti", any other "Differenza
            // Zeri"; category and qualification use the combo text, the other filters their stored
            // codes, and nullable flags print as True, False or an empty string.
            r = MainWindow.piugare.serie + "-" + MainWindow.piugare.numerogare + "-" + (MainWindow.piugare.tipoclassifica == 0 ? "Individuale" : MainWindow.piugare.tipoclassifica == 1 ? "Squadre" : "Squadre Prefissate") + "-" + (MainWindow.piugare.modalitaclassifica == 0 ? "Piattelli Rotti" : "Differenza Zeri") + "-" + MainWindow.piugare.fucilicartucce.ToString() + "-" + cbCategorie.Text + "-" + cbQualifica.Text + "-" + MainWindow.piugare.classifichespeciali + "-" + MainWindow.piugare.categoriesquadra + "-" + MainWindow.piugare.fucili + "-" + MainWindow.piugare.cartucce + "-" + MainWindow.piugare.stessadata.ToString() + "-" + MainWindow.piugare.rotturacatqua.ToString() + "-" + MainWindow.piugare.escludifuoriregione.ToString() + "-" + MainWindow.piugare.esclusigareinferiore.ToString();

            // Argument layout: header id, report name chosen by ranking type, logo, an empty
            // field, print origin, then the summary, all '|'-separated, UTF-8 encoded and turned
            // into Base64 so the whole text travels as a single command-line argument.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(dtgg.Rows[0][0].ToString().Trim() + "|" + (cbTipoClassifica.SelectedIndex == 0 ? "classpiugare" : "classpiugaresquadre") + "|" + ww3 + "||" + origine + "|" + r);

            w.StartInfo.Arguments = System.Convert.ToBase64String(data);
            // Start returns without waiting for the print program, so the completion message
            // appears as soon as it is launched.
            w.Start();
            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Entry of the specialty combo; Nome holds "code - description".
        /// </summary>
        public class MyItem
        {
            public string Nome { get; set; }
        }

        /// <summary>
        /// One race row of dgElencoGare; Dal and Al keep the dd/mm/yyyy text from the query, and
        /// IsSelected is bound to the checkbox column.
        /// </summary>
        public class Gare
        {
            public string Denominazione { get; set; }
            public int Anno { get; set; }
            public int Gara { get; set; }
            public string Dal { get; set; }
            public string Al { get; set; }
            public string Sorteggio { get; set; }
            public bool IsSelected { get; set; }
            public string Importata { get; set; }
            public string Societa { get; set; }
        }

    }

}
