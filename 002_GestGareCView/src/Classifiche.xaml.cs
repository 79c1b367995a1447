/*
 * Shows and prints the rankings of one competition on a WPF page with four tabs: individual,
 * special, team and trophy. The competition is identified by the year and competition number held
 * in MainWindow.glo. Page_Loaded fills the selector combos from database queries and derives the
 * series range. The selection handlers ask the controller for a ranking DataTable, reshape it into
 * a string table and bind it to a grid, whose AutoGeneratingColumn handlers style columns by
 * header name. The print handlers rebuild the table, insert a header into stampetestata, read back
 * its newest id, write one pipe-separated text line per entry into stamperiga, and start an
 * external program named in gestgarecstampe.ini with a Base64 argument. The SequenzaCampiClass
 * value of the programma row decides throughout whether the standard or the priority ranking
 * functions are used.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using WF = System.Windows.Forms;
using GestGare25Utility;
using GestGareC_Controller;
using System.Diagnostics;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Threading;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Classifiche.xaml
    /// </summary>
    public partial class Classifiche : Page
    {
        /// <summary>
        /// Raises Tick every 100 ms once the constructor starts it; Timer_Tick reads colorsApplied
        /// together with the team grid's item count.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Reset to false by cGruppoSquadra_SelectionChanged after a standard or priority team
        /// ranking is bound, and tested in Timer_Tick.
        /// </summary>
        public bool colorsApplied = false;  // Flag to track if colors have been applied

        public Classifiche()
        {
            // InitializeComponent creates the named XAML elements, and the LoadingRow subscription
            // below uses dgClassificaSquadra, so that subscription must come after this call. The
            // interval string "100 " parses to 100 because Convert.ToInt16 accepts trailing white
            // space, so the timer fires every 100 ms.
            InitializeComponent();

            // Setup timer to check when Items are ready
            timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(Convert.ToInt16("100 "))
            };
            // DispatcherTimer raises Tick through the dispatcher on the UI thread, so the handler
            // may read grid items directly without marshalling.
            timer.Tick += Timer_Tick;
            timer.Start();
            // LoadingRow fires for every row container the grid creates or recycles, including
            // while the user scrolls, so row colours are set per container as it appears rather
            // than once after binding.
            dgClassificaSquadra.LoadingRow += DgClassificaSquadra_LoadingRow;
        }

        /// <summary>
        /// Sets the global output type to "EXC"; the print handlers read MainWindow.glo.tipoStampa
        /// when clicked and append it as a field of the argument sent to the print program.
        /// </summary>
        private void rbSerE_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.glo.tipoStampa = "EXC";
        }

        /// <summary>
        /// Sets the global output type to "PDF"; tabCls_SelectionChanged undoes this choice in the
        /// same way as the Excel one.
        /// </summary>
        private void rbPdf_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.glo.tipoStampa = "PDF";
        }

        /// <summary>
        /// Makes an Excel or PDF choice last only until the next selection change. The global type
        /// goes back to the value saved in tipoStampaPreExcel or tipoStampaPrePdf, MainWindow
        /// refreshes its own controls through RipristinaTipoStampa, and the radio buttons on this
        /// page are cleared. Any other value of tipoStampa is left as it is.
        /// </summary>
        private void tabCls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            MainWindow parentWindow = Window.GetWindow(this) as MainWindow;
            // Window.GetWindow gives null, or the cast fails, when the page is not inside a
            // MainWindow; the reset needs RipristinaTipoStampa, so the method stops there.
            if (parentWindow == null) return;

            // glo is updated first and MainWindow is asked to refresh afterwards, so the refresh
            // sees the restored type.
            if (MainWindow.glo.tipoStampa == "EXC")
            {
                MainWindow.glo.tipoStampa = MainWindow.glo.tipoStampaPreExcel;
                parentWindow.RipristinaTipoStampa();
                // Unchecking a radio button raises Unchecked, not Checked, so these lines do not
                // set tipoStampa back to "EXC".
                rbSerE4.IsChecked = false;
                rbSerE5.IsChecked = false;
                rbSerE6.IsChecked = false;
            }
            else if (MainWindow.glo.tipoStampa == "PDF")
            {
                MainWindow.glo.tipoStampa = MainWindow.glo.tipoStampaPrePdf;
                parentWindow.RipristinaTipoStampa();
                rbPdf.IsChecked = false;
            }

        }

        private UserController _controller;

        public void SetController(UserController controller)
        {
            _controller = controller;
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (dgClassificaSquadra.Items.Count > 0 && !colorsApplied)
            {
            }
        }

        /// <summary>
        /// Colours one row of the team grid as its container is created or reused. A row whose
        /// first column holds text gets light green; a row whose first column is empty is coloured
        /// by its index in the grid, odd indices light yellow and even ones white. Example: indices
        /// 0, 1, 2 give white, yellow, white, whatever green rows lie between them.
        /// </summary>
        private void DgClassificaSquadra_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Accedi ai dati associati alla riga
            var row = e.Row.Item as DataRowView;
            // Items that are not DataRowView keep their default background.
            if (row == null) return;

            // Leggi il valore della prima colonna
            string firstColumnValue = row.Row.ItemArray[0]?.ToString().Trim();

            // Crea i colori per alternare e per i gruppi
            var lightGreen = new SolidColorBrush(Colors.LightGreen);
            var lightYellow = new SolidColorBrush(Colors.LightYellow);
            var white = new SolidColorBrush(Colors.White);

            // A null first cell stays null through the ?. chain and a DBNull.Value turns into an
            // empty string, so both take the alternating branch.
            if (!string.IsNullOrEmpty(firstColumnValue))
            {
                e.Row.Background = lightGreen;
            }
            else
            {
                // GetIndex returns the row's position among the grid items, not the container, so
                // a recycled container reused for another item gets the colour of its new
                // position; at index 5 the remainder is 1 and the row turns light yellow.
                bool isEven = e.Row.GetIndex() % 2 != 0;
                e.Row.Background = isEven ? lightYellow : white;
            }
        }

        /// <summary>
        /// Switches this thread to Italian culture, fills captions from the resource file, reads
        /// the competition and, when it exists, fills every selector combo and the series range.
        /// Filling Items does not select anything, so no selection handler runs during this method
        /// except through the series SelectedIndex assignments.
        /// </summary>
        void Page_Loaded(object sender, RoutedEventArgs e)
        {


            // The culture is set as the UI culture, which the generated resource class uses to
            // pick strings, and as the formatting culture of this thread.
            CultureInfo ci = new CultureInfo("it");

            Thread.CurrentThread.CurrentUICulture =
                            ci;
            Thread.CurrentThread.CurrentCulture =
                    ci;

            // The pattern is changed on the same instance already assigned to the thread, so
            // dd/MM/yyyy becomes this thread's short date; a culture built with new is writable,
            // unlike one returned by CultureInfo.GetCultureInfo.
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            // Captions are read after the culture switch above, so the resource lookup uses the
            // Italian culture.
            lAnno1.Content = GestGareC_View.Resources.Resource.Anno;
            lGara1.Content = GestGareC_View.Resources.Resource.Gara;
            lSpecialità.Content = GestGareC_View.Resources.Resource.Specialità;
            TabIndividuale.Header = GestGareC_View.Resources.Resource.Individuale;
            tIndividuale.Text = GestGareC_View.Resources.Resource.Individuale;
            tIndividualeperSquadra.Text = GestGareC_View.Resources.Resource.Individuale_per_Squadra;
            lClassifica.Content = GestGareC_View.Resources.Resource.Classifica;
            lDallaserie.Content = GestGareC_View.Resources.Resource.Dalla_serie;
            lAllaserie.Content = GestGareC_View.Resources.Resource.Alla_serie;
            lSquadra.Content = GestGareC_View.Resources.Resource.Squadra;
            rbSerE4.Content = GestGareC_View.Resources.Resource.Esporta_Excel;
            TabSpeciali.Header = GestGareC_View.Resources.Resource.Speciali;
            lClassifica1.Content = GestGareC_View.Resources.Resource.Classifica;
            lDallaserie1.Content = GestGareC_View.Resources.Resource.Dalla_serie;
            lAllaserie1.Content = GestGareC_View.Resources.Resource.Alla_serie;
            rbSerE5.Content = GestGareC_View.Resources.Resource.Esporta_Excel;
            TabSquadre.Header = GestGareC_View.Resources.Resource.Squadre;
            lClassifica2.Content = GestGareC_View.Resources.Resource.Classifica;
            lDallaserie2.Content = GestGareC_View.Resources.Resource.Dalla_serie;
            lAllaserie2.Content = GestGareC_View.Resources.Resource.Alla_serie;
            rbSerE6.Content = GestGareC_View.Resources.Resource.Esporta_Excel;
            TabTrofeo.Header = GestGareC_View.Resources.Resource.Trofeo_m;
            lTrofeo.Content = GestGareC_View.Resources.Resource.Trofeo_m;
            // lGara and lAnno keep the competition keys as content; later queries and print texts
            // read them back from these labels instead of from glo.
            lGara.Content = MainWindow.glo.gara;
            lAnno.Content = MainWindow.glo.anno;


            DataTable gara = new DataTable();
            DataTable iscrtiratori = new DataTable();
            DataTable iscrsociet = new DataTable();
            DataTable iscrofficial = new DataTable();
            DataTable iscrsquadre = new DataTable();
            DataTable iscrpropost = new DataTable();

            // LeggiGara fills the six tables passed by ref, and only gara is read here. A false
            // result shows a message and leaves every combo empty, so the selection and print
            // handlers later find no items to work with.
            bool ret = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref gara, ref iscrtiratori, ref iscrsociet, ref iscrofficial, ref iscrsquadre, ref iscrpropost);

            if (!ret)
            {
                MessageBox.Show("La gara non esiste in archivio");
            }
            else
            {
                // gara.Rows[0] is read on the assumption that a true result from LeggiGara means
                // the competition row is present; the controller turns the specialty code into its
                // description.
                lSpecialita.Content = MainWindow._controller._90D01_desSpe(gara.Rows[0]["Specialita"].ToString());
                // The group, special, team, team-filter and trophy combos are filled here; the
                // series combos filled below must also be ready before the user picks a group,
                // because cGruppo_SelectionChanged reads their selected items by index.
                popolaclassifiche();
                popolaclassifichespeciali();
                popolaclassifichesquadra();
                popolasquadre();
                popolatrofei();

                decimal piattelli;
                // The number of series is the individual target count divided by the targets per
                // series. With 125 and 25 the result is 5: every series combo lists 1 to 5, the
                // Dalla combos select 1 and the Alla combos select 5 at index 4. A non-numeric
                // Piattelli_Ind skips the whole range without any message.
                bool isnum = decimal.TryParse(gara.Rows[0]["Piattelli_Ind"].ToString().Trim(), out piattelli);
                if (isnum)
                {
                    decimal piattelliserie;
                    isnum = decimal.TryParse(gara.Rows[0]["PiattelliSerie"].ToString().Trim(), out piattelliserie);
                    // A zero or unreadable targets-per-series value cannot divide the total, so
                    // the user is asked to set the specialty and the six series combos stay empty.
                    if (isnum && piattelliserie != 0)
                    {
                        decimal serie = piattelli / piattelliserie;
                        // The loop compares an int with a decimal, so a fractional quotient such
                        // as 100 / 30 = 3.33 lists series 1 to 3.
                        for (int i = 1; i <= serie; i++)
                        {
                            cDallaSerie.Items.Add(i.ToString());
                            cAllaSerie.Items.Add(i.ToString());
                            cDallaSerieSpeciale.Items.Add(i.ToString());
                            cAllaSerieSpeciale.Items.Add(i.ToString());
                            cDallaSerieSquadra.Items.Add(i.ToString());
                            cAllaSerieSquadra.Items.Add(i.ToString());
                        }
                        cDallaSerie.SelectedIndex = 0;
                        // Convert.ToInt32 rounds the decimal to the nearest whole number; for a
                        // whole quotient such as 5 the selected index is 4, the last item.
                        cAllaSerie.SelectedIndex = Convert.ToInt32(serie) - 1;
                        cDallaSerieSpeciale.SelectedIndex = 0;
                        cAllaSerieSpeciale.SelectedIndex = Convert.ToInt32(serie) - 1;
                        cDallaSerieSquadra.SelectedIndex = 0;
                        cAllaSerieSquadra.SelectedIndex = Convert.ToInt32(serie) - 1;
                    }
                    else
                    {
                        MessageBox.Show("Indicare la specialità!");
                    }
                }
                // With mixed teams off the team final checkbox is hidden; the non-mixed team
                // ranking functions do not take it as an argument.
                if (MainWindow.glo.mixedTeam == 0)
                    chFinaleSquadre.Visibility = Visibility.Hidden;

            }
        }


        /// <summary>
        /// Fills the team-category combo: "Generale" first, then one "Categoria X" entry per
        /// distinct non-empty Cat_Squadra of this competition, in sort order. The team handlers
        /// treat index 0 as all categories and take the word after the first space as the category,
        /// so "Categoria B" gives "B".
        /// </summary>
        private void popolaclassifichesquadra()
        {
            // selezione gruppi
            var sel = "Select Cat_Squadra from gestgaredb.iscrizioni where " +
                      "Anno = " + MainWindow.glo.anno.ToString() +
                      " and Gara = " + MainWindow.glo.gara.ToString() +
                       " and Cat_Squadra <> ''" +
                        " and Cat_Squadra is not null" +
                       " group by Cat_Squadra" +
                      " order by Cat_Squadra ";
            DataTable RB = MainWindow._controller.EseguiQuery(sel);
            // Without any categorized team entry the combo stays empty and does not even hold
            // "Generale", so the team tab has nothing to select.
            if (RB.Rows.Count > 0)
            {
                cGruppoSquadra.Items.Add("Generale");
                for (int i = 0; i < RB.Rows.Count; i++)
                {
                    // Values are trimmed so the category passed later carries no padding from the
                    // database column.
                    cGruppoSquadra.Items.Add("Categoria " + RB.Rows[i][0].ToString().Trim());
                }
            }

        }
        /// <summary>
        /// Fills the special-ranking combo with one item per special ranking linked to this
        /// competition's programme, shown as column 2 and column 3 of the joined row separated by "
        /// - ". The year and competition come from the labels set earlier in Page_Loaded, so this
        /// must run after they are assigned.
        /// </summary>
        private void popolaclassifichespeciali()
        {
            // selezione gruppi
            var sel = "SELECT * FROM gestgaredb.programma_claspeciali a, gestgaredb.tabclaspeciali b where \r\n" +
                    "                a.claspeciale = b.Codice and idprogramma = (select id from gestgaredb.programma c where c.ANNO=" + lAnno.Content + " \r\n" +
                    "                AND c.GARA=" + lGara.Content + ") order by b.Descrizione";
            DataTable RB = MainWindow._controller.EseguiQuery(sel);
            if (RB.Rows.Count > 0)
            {
                for (int i = 0; i < RB.Rows.Count; i++)
                {
                    // The selection and print handlers take the text before the first '-' as the
                    // code passed to _05_ClassificaSpeciale, so a hyphen inside the first value
                    // would cut that code short.
                    cGruppoSpeciale.Items.Add(RB.Rows[i][2].ToString().Trim() + " - " + RB.Rows[i][3].ToString().Trim());
                }
            }

        }
        /// <summary>
        /// Fills the team filter combo. Each item after the first reads "Squadra - Cat_Squadra -
        /// Criteri_Squadra" and is passed whole, trimmed, as the team argument of the individual
        /// ranking functions; bStampaClassificaPerSquadra walks every non-empty item to print one
        /// block per team.
        /// </summary>
        private void popolasquadre()
        {
            // selezione gruppi
            var sel = "Select Squadra, Cat_Squadra, Criteri_Squadra from gestgaredb.iscrizioni where " +
                      "Anno = " + MainWindow.glo.anno.ToString() +
                      " and Gara = " + MainWindow.glo.gara.ToString() +
                       " and Cat_Squadra <> ''" +
                        " and Cat_Squadra is not null" +
                       " group by Squadra, Cat_Squadra, Criteri_Squadra" +
                      " order by Squadra, Cat_Squadra, Criteri_Squadra ";
            // The empty item is added before the query, so index 0 is the no-filter entry whatever
            // the query returns; an empty team text means no filter in every ranking call of this
            // page.
            cbSquadra.Items.Add("");
            DataTable RB = MainWindow._controller.EseguiQuery(sel);
            if (RB.Rows.Count > 0)
            {
                for (int i = 0; i < RB.Rows.Count; i++)
                {
                    cbSquadra.Items.Add(RB.Rows[i][0].ToString().Trim() + " - " + RB.Rows[i][1].ToString().Trim() + " - " + RB.Rows[i][2].ToString().Trim());
                }
            }

        }
        /// <summary>
        /// Fills the group combo. Item 0 is the overall individual ranking with group number 0, and
        /// each further item starts with the value of column 5, followed by column 6.
        /// </summary>
        private void popolaclassifiche()
        {
            // selezione gruppi
            var sel = "Select * from gestgaredb.gruppi where " +
                      "Anno = " + MainWindow.glo.anno.ToString() +
                      " and Gara = " + MainWindow.glo.gara.ToString() +
                      " order by Gruppo";
            DataTable RB = MainWindow._controller.EseguiQuery(sel);
            cGruppo.Items.Add("0 - Classifica Individuale");
            for (int i = 0; i < RB.Rows.Count; i++)
            {
                // Handlers recover the group with Split('-')[0] and Convert.ToInt32, so the first
                // column must be numeric: "3 - Name (OFFLINE)" gives 3. Any Online value other
                // than "S" shows the offline mark, while cGruppo_SelectionChanged labels a group
                // offline only for "N".
                cGruppo.Items.Add(RB.Rows[i][5].ToString().Trim() + " - " + RB.Rows[i][6].ToString().Trim() + " " + (RB.Rows[i]["Online"].ToString().Trim() == "S" ? "" : "(OFFLINE)") );
            }
        }
        /// <summary>
        /// Fills the trophy combo with each distinct non-empty description of the batterie rows
        /// whose Serie is 'T' or starts with 'L'.
        /// </summary>
        private void popolatrofei()
        {
            // selezione gruppi
            var sel = "Select Descrizione from gestgaredb.batterie where " +
                      "Anno = " + MainWindow.glo.anno.ToString() +
                      " and Gara = " + MainWindow.glo.gara.ToString() +
                      " and (Serie = 'T' or Serie like 'L%') and Descrizione is not null and Descrizione <> '' " +
                       " group by Descrizione order by Descrizione";
            DataTable RB = MainWindow._controller.EseguiQuery(sel);
            for (int i = 0; i < RB.Rows.Count; i++)
            {
                // The trimmed description is passed unchanged to _05_Classifica_trofei as the
                // trophy key.
                cTrofeo.Items.Add(RB.Rows[i][0].ToString().Trim() );
            }
        }

        /// <summary>
        /// Rebuilds the individual ranking grid for the chosen group. SequenzaCampiClass "0" uses
        /// _05_Classifica with the final flag from chFinale; any other value uses
        /// _05_ClassificaPriorita, which takes no final flag. The result is copied into a string
        /// table with a leading Posizione column, some target columns are dropped, a few names are
        /// translated, and the table is bound to dgClassifica.
        /// </summary>
        private void cGruppo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared; nothing is computed then.
            if (cGruppo.SelectedIndex < 0) return;

            var Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
                MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());

            DataTable ClassificaQuery = new DataTable();
            DataTable Classifica = new DataTable();
            // Programma.Rows[0] assumes a programma row exists for this year and competition.
            // priorita sets the name-length threshold used when filtering columns below.
            bool priorita = Programma.Rows[0][0].ToString().Trim() != "0";

            if (Programma.Rows[0][0].ToString().Trim() == "0")

                ClassificaQuery = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara,
                        Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                        cDallaSerie.Items[cDallaSerie.SelectedIndex].ToString().Trim(), cAllaSerie.Items[cAllaSerie.SelectedIndex].ToString().Trim(), 0,
                        (cbSquadra.SelectedIndex < 0 ? "" : cbSquadra.Items[cbSquadra.SelectedIndex].ToString().Trim()), false, "T", (bool)chFinale.IsChecked,-1);
            else
                ClassificaQuery = MainWindow._controller._05_ClassificaPriorita(MainWindow.glo.anno, MainWindow.glo.gara,
                        Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                        cDallaSerie.Items[cDallaSerie.SelectedIndex].ToString().Trim(), cAllaSerie.Items[cAllaSerie.SelectedIndex].ToString().Trim(), 0,
                        (cbSquadra.SelectedIndex < 0 ? "" : cbSquadra.Items[cbSquadra.SelectedIndex].ToString().Trim()), false);

            // Posizione is the first column, so newrow[0] below writes the rank. The query's
            // columns 0 and 1 are left out because the next loop starts at 2;
            // dgClassifica_MouseDoubleClick reads those two from a fresh query.
            Classifica.Columns.Add("Posizione");

            for (int i = 2; i < ClassificaQuery.Columns.Count; i++)
            {
                // Names shorter than the threshold are kept without inspection, which also keeps
                // Substring(0, 9) from throwing on short names. Standard mode, threshold 9, drops
                // names of 9 or more characters starting with "Piattello", such as "Piattello12".
                // Priority mode, threshold 10, also drops names of 10 or more starting with
                // "Piattelli", while any 9-character name is kept.
                if (ClassificaQuery.Columns[i].ColumnName.Length < (priorita ? 10 : 9))
                {
                    string nomecol = ClassificaQuery.Columns[i].ColumnName;
                    Classifica.Columns.Add(nomecol);
                    continue;
                }
                if (ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattello" &&
                    (!priorita || ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattelli"))
                {
                    string nomecol = ClassificaQuery.Columns[i].ColumnName;
                    Classifica.Columns.Add(nomecol);
                }
            }

            // Rows are numbered 1, 2, 3 in the order the query returns them, so equal scores still
            // get distinct numbers.
            for (int i = 0; i < ClassificaQuery.Rows.Count; i++)
            {
                DataRow newrow = Classifica.NewRow();
                newrow[0] = (i + 1).ToString();
                for (int y = 0; y < ClassificaQuery.Columns.Count; y++)
                {
                    if (Classifica.Columns.Contains(ClassificaQuery.Columns[y].ColumnName))
                    {
                        // Values are trimmed and stored as strings, because the columns were added
                        // without a type and so default to string.
                        newrow[ClassificaQuery.Columns[y].ColumnName] = ClassificaQuery.Rows[i][y].ToString().Trim();
                    }

                }
                Classifica.Rows.Add(newrow);
            }
            // Renaming runs only after the copy, because the copy matches columns by their
            // original names. The new names are the ones DataGrid_AutoGeneratingColumn looks for
            // to style totals and the shoot-in and shoot-off columns.
            for (int i = 0; i < Classifica.Columns.Count; i++)
            {
                string decodselezionato = Classifica.Columns[i].ColumnName;
                if (Classifica.Columns[i].ColumnName == "SerieF")
                {
                    decodselezionato = "Serie Finale";
                }
                if (Classifica.Columns[i].ColumnName == "SerieB")
                {
                    decodselezionato = "Shoot Off";
                }
                if (Classifica.Columns[i].ColumnName == "SerieA")
                {
                    decodselezionato = "Shoot In";
                }
                if (Classifica.Columns[i].ColumnName == "TotaleQualifica")
                {
                    decodselezionato = "Totale Qualifica";
                }
                if (Classifica.Columns[i].ColumnName == "TotaleFinale")
                {
                    decodselezionato = "Totale Finale";
                }


                // Unmatched names are assigned back unchanged, so only the five listed columns
                // change their header.
                Classifica.Columns[i].ColumnName = decodselezionato;
            }

            // AutoGeneratingColumn fires for each column when ItemsSource is set, so the handler
            // must be attached before the assignment that follows.
            dgClassifica.AutoGeneratingColumn += new EventHandler<DataGridAutoGeneratingColumnEventArgs>(DataGrid_AutoGeneratingColumn);
            dgClassifica.ItemsSource = Classifica.DefaultView;
            // Group 0 is the overall list and is labelled online without a query.
            if (cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim() == "0")
                lbIsOnline.Content = "CLASSIFICA ONLINE";
            else
            {
                lbIsOnline.Content = "CLASSIFICA ONLINE";
                // Rows[0] assumes the group picked from the combo still exists in gruppi. Only an
                // Online value of "N" switches the label to offline; "S", an empty value or any
                // other text leaves it online.
                var Gruppo = MainWindow._controller.EseguiQuery("Select * from gestgaredb.gruppi where " +
                          "Anno = " + MainWindow.glo.anno.ToString() +
                          " and Gara = " + MainWindow.glo.gara.ToString() +
                          " and Gruppo = " + cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim());
                if (Gruppo.Rows[0]["Online"].ToString().Trim() == "N")
                {
                    lbIsOnline.Content = "CLASSIFICA OFFLINE";
                }

            }

        }
        /// <summary>
        /// Styles each generated column of dgClassifica by header name. Every text column gets 16
        /// pt text; names in the list or starting with "Serie" or "ISSF" are bold, the two totals
        /// also blue and Posizione also green. "Totale Qualifica" only matches after
        /// cGruppo_SelectionChanged renames TotaleQualifica, and "Serie Finale" is bold through its
        /// "Serie" prefix.
        /// </summary>
        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            var columnsToMakeBold = new string[] { "Totale Qualifica", "Totale Finale", "Shoot In", "Shoot Off", "Posizione", "Tiratore", "Tessera" };

            // Columns generated from string fields of a DataTable are DataGridTextColumn; any
            // other kind of column keeps its default style.
            if (e.Column is DataGridTextColumn textColumn)
            {
                var textStyle = new Style(typeof(TextBlock));
                textStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16.0));  // Adjust size as needed
                textColumn.ElementStyle = textStyle;
            }

            // The pattern match binds boldColumn only for text columns, so the bold branch never
            // touches other column kinds.
            if ((columnsToMakeBold.Contains(e.PropertyName) || e.PropertyName.StartsWith("Serie") || e.PropertyName.StartsWith("ISSF")) && e.Column is DataGridTextColumn boldColumn)
            {
                // Each branch builds a whole new Style because ElementStyle is replaced, not
                // merged, with the 16 pt style set above; the size is repeated so bold columns
                // keep the same size as the others.
                if (e.PropertyName == "Totale Qualifica" || e.PropertyName == "Totale Finale")
                {
                    var boldStyle = new Style(typeof(TextBlock));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));

                    boldStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Blue));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16.0));  // Adjust size as needed
                    boldColumn.ElementStyle = boldStyle;
                }
                else if (e.PropertyName == "Posizione")
                {
                    var boldStyle = new Style(typeof(TextBlock));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                    boldStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Green));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16.0));  // Adjust size as needed
                    boldColumn.ElementStyle = boldStyle;
                }
                else
                {
                    var boldStyle = new Style(typeof(TextBlock));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16.0));  // Adjust size as needed
                    boldColumn.ElementStyle = boldStyle;
                }

            }


        }
        /// <summary>
        /// Same scheme for the team grid. Totale is bold and blue, Posizione and Squadra are bold
        /// and dark blue, and the other listed names and any column starting with "Serie" or "ISSF"
        /// are bold. Every text column is 16 pt.
        /// </summary>
        private void DataGridSquadra_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            var columnsToMakeBold = new string[] { "Totale", "Sp", "Posizione", "Nominativo", "Tessera", "Squadra", "CategoriaSquadra" };

            if (e.Column is DataGridTextColumn textColumn)
            {
                var textStyle = new Style(typeof(TextBlock));
                textStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16.0));  // Adjust size as needed
                textColumn.ElementStyle = textStyle;
            }

            if ((columnsToMakeBold.Contains(e.PropertyName) || e.PropertyName.StartsWith("Serie") || e.PropertyName.StartsWith("ISSF")) && e.Column is DataGridTextColumn boldColumn)
            {
                // Only the exact header "Totale" matches here; a mixed-team "Totale Finale" column
                // is not in the list and starts with neither prefix, so it stays plain.
                if (e.PropertyName == "Totale" )
                {
                    var boldStyle = new Style(typeof(TextBlock));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));

                    boldStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Blue));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16.0));  // Adjust size as needed
                    boldColumn.ElementStyle = boldStyle;
                }
                else if (e.PropertyName == "Posizione" || e.PropertyName == "Squadra")
                {
                    var boldStyle = new Style(typeof(TextBlock));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                    boldStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.DarkBlue));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16.0));  // Adjust size as needed
                    boldColumn.ElementStyle = boldStyle;
                }
                else
                {
                    var boldStyle = new Style(typeof(TextBlock));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                    boldStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16.0));  // Adjust size as needed
                    boldColumn.ElementStyle = boldStyle;
                }

            }


        }

        /// <summary>
        /// Prints the ranking of the chosen group through the external print program. It recomputes
        /// the ranking, rearranges its columns, records a version, writes one text line per entry
        /// and starts the program. Unlike cGruppo_SelectionChanged it reads the series and team
        /// filters through the combos' Text and treats an empty SequenzaCampiClass as standard
        /// mode.
        /// </summary>
        private void bStampaClassifica_Click(object sender, RoutedEventArgs e)
        {
            if (cGruppo.SelectedIndex < 0) return;

            // The output type read here is appended as the last field of the print argument.
            string tipoStampa = MainWindow.glo.tipoStampa;

            var Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
                MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
            DataTable ClassificaQuery = new DataTable();
            DataTable Classifica = new DataTable();

            if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
            {
                // cbSquadra.Text is the shown text of the team filter; with the leading empty item
                // selected, or nothing selected, it is empty, as in the grid's call.
                ClassificaQuery = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara,
                        Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                        cDallaSerie.Text, cAllaSerie.Text, 0,
                        cbSquadra.Text, false, "T", (bool)chFinale.IsChecked,-1);

                // A null ranking ends the click before anything is inserted into the print tables.
                if (ClassificaQuery == null) return;

                // In standard mode the print table holds Posizione, the kept columns from index 2
                // on, and then the query's first two columns appended at the end, so every print
                // line ends with those two values.
                Classifica.Columns.Add("Posizione");

                for (int i = 2; i < ClassificaQuery.Columns.Count; i++)
                {
                    if (ClassificaQuery.Columns[i].ColumnName.Length < 9)
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        Classifica.Columns.Add(nomecol);
                        continue;
                    }
                    // Columns named Progressivo or Reiscrizione are not taken in this position;
                    // the next loop appends the query's first two columns after all the others.
                    if (ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattello" &&
                       ClassificaQuery.Columns[i].ColumnName != "Progressivo" &&
                       ClassificaQuery.Columns[i].ColumnName != "Reiscrizione")
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        Classifica.Columns.Add(nomecol);
                    }
                }
                for (int i = 0; i < 2; i++)
                {
                    string nomecol = ClassificaQuery.Columns[i].ColumnName;
                    Classifica.Columns.Add(nomecol);
                }
            }
            else
            {
                // The priority branch adds no Posizione column and appends nothing at the end; it
                // keeps names shorter than 10 and drops longer ones starting with "Piattello" or
                // "Piattelli".
                ClassificaQuery = MainWindow._controller._05_ClassificaPriorita(MainWindow.glo.anno, MainWindow.glo.gara,
                        Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                        cDallaSerie.Text, cAllaSerie.Text, 0,
                        cbSquadra.Text, false);

                for (int i = 2; i < ClassificaQuery.Columns.Count; i++)
                {
                    if (ClassificaQuery.Columns[i].ColumnName.Length < 10)
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        Classifica.Columns.Add(nomecol);
                        continue;
                    }
                    if (ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattello" &&
                        ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattelli")
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        Classifica.Columns.Add(nomecol);
                    }
                }
            }


            // Values are copied by column name, so the column order chosen above decides the field
            // order of each print line.
            for (int i = 0; i < ClassificaQuery.Rows.Count; i++)
            {
                DataRow newrow = Classifica.NewRow();
                newrow[0] = (i + 1).ToString();
                for (int y = 0; y < ClassificaQuery.Columns.Count; y++)
                {
                    if (Classifica.Columns.Contains(ClassificaQuery.Columns[y].ColumnName))
                    {
                        newrow[ClassificaQuery.Columns[y].ColumnName] = ClassificaQuery.Rows[i][y].ToString().Trim();
                    }

                }
                Classifica.Rows.Add(newrow);
            }

            // The header is inserted first so that its id, read back later as the newest
            // stampetestata id, can key the stamperiga lines.
            var sel = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA CLASSIFICA','classifiche')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(sel);
            Int32 versione = 0;
            // Only the most recent version record with the same print name is read: eventsummary
            // when chFinale is checked, resultsqualification otherwise. With no earlier record the
            // version stays 0 and no comparison is made.
            sel = "select * from gestgaredb.versioningstampe where stampa = '" + ((bool)chFinale.IsChecked ? "eventsummary" : "resultsqualification") + "' order by id desc limit 0,1";
            var versioning = MainWindow._controller.EseguiQuery(sel);
            var note = "";
            if (versioning.Rows.Count > 0)
            {
                versione = Convert.ToInt32(versioning.Rows[0]["Versione"].ToString().Trim());
                var cercadifferenza = false;
                // Each line's text is rebuilt in the same form stored in versioningstamperiga and
                // searched under the previous version's ID. The first line not found stops the
                // search; a changed value, a new line or a different column set all count as a
                // difference.
                for (int i = 0; i < Classifica.Rows.Count; i++)
                {
                    var testo = "";
                    // The group number is taken again from the combo text, so the third field
                    // holds, for example, "0" for the overall ranking.
                    testo = lAnno.Content + "|" + lGara.Content + "|" + cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "|";
                    for (int j = 0; j < Classifica.Columns.Count; j++)
                    {
                        // Pipes inside values become spaces because '|' separates the fields of
                        // the stored text.
                        testo = testo + Classifica.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                    }
                    // The mnclass suffix with year and competition ends the text, matching the
                    // version lines written below.
                    testo = testo + "mnclass-" + lAnno.Content + "-" + lGara.Content + "|";
                    // Safe is applied to the text before it is placed between quotes in the query
                    // string.
                    sel = "select * from gestgaredb.versioningstamperiga where ID = " + versioning.Rows[0]["ID"].ToString().Trim() + " and Testo = '" + MainWindow._controller.Safe(testo) + "'";
                    var verifica = MainWindow._controller.EseguiQuery(sel);
                    if (verifica.Rows.Count == 0)
                    {
                        cercadifferenza = true;
                        break;
                    }
                }

                // A difference raises the version by one and lets the user add a note; with no
                // difference the new record repeats the previous version number with an empty
                // note. Example: previous version 3 and one changed score give version 4.
                if (cercadifferenza)
                {
                    versione++;
                    InputBoxDialog inputDialog = new InputBoxDialog("Indicare Eventuali Note", "string");

                    inputDialog.ShowDialog();
                    // risultato is a static field of InputBoxDialog, read after ShowDialog
                    // returns.
                    note = InputBoxDialog.risultato;
                }
            }
            // A version record is inserted on every print, changed or not, stamped with the
            // database time from NOW().
            sel = "insert into gestgaredb.versioningstampe (Anno, gara, stampa, dataora, versione, note) values (" +
                  MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + " , '" + ((bool)chFinale.IsChecked ? "eventsummary" : "resultsqualification") + "', NOW()," +
                  versione.ToString() + ",'" + MainWindow._controller.Safe(note) + "')";
            ok = MainWindow._controller.EseguiQueryGenerica(sel);
            // Both ids are taken as the highest id in their tables right after the inserts above;
            // the header and version record written in this click are expected to be the newest
            // ones.
            sel = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable Idstampa = MainWindow._controller.EseguiQuery(sel);
            sel = "select id from gestgaredb.versioningstampe order by id desc limit 0,1;";
            DataTable Idversioning = MainWindow._controller.EseguiQuery(sel);

            // Version lines keep the full text with the mnclass suffix, indexed from 0; this is
            // the text the next print of the same name compares against.
            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                var versioningriga = "";
                versioningriga = lAnno.Content + "|" + lGara.Content + "|" + cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "|";
                for (int j = 0; j < Classifica.Columns.Count; j++)
                {
                    versioningriga = versioningriga + Classifica.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                }
                versioningriga = versioningriga + "mnclass-" + lAnno.Content + "-" + lGara.Content + "|";
                sel = "insert into gestgaredb.versioningstamperiga values (" + Idversioning.Rows[0][0].ToString().Trim() + ", " + i.ToString() + " , '" + MainWindow._controller.Safe(versioningriga) + "')";
                MainWindow._controller.EseguiQueryGenerica(sel);
            }

            // Print lines use the same text without the mnclass suffix, numbered from 0.
            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                var testo = "";
                testo = lAnno.Content + "|" + lGara.Content + "|" + cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "|";
                for (int j = 0; j < Classifica.Columns.Count; j++)
                {
                    testo = testo + Classifica.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                }
                ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + i.ToString() + ", '" + MainWindow._controller.Safe(testo) + "')");
                // A failed insert shows a message and stops before the print program starts; lines
                // already written stay in stamperiga.
                if (!ok)
                {
                    MessageBox.Show("Errore nella generazione della stampa");
                    return;
                }
            }
            // Outside GiochiMediterraneo mode the print name depends on the ranking mode and on
            // chSocieta. In that mode the versioned name is used and the version record id follows
            // as a sixth field.
            if (!MainWindow.glo.GiochiMediterraneo)
            {
                Process newprocess = new Process();
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                newprocess.StartInfo.FileName = path;
                // The argument is "id|name|logo||type" encoded as UTF-8 and then Base64, so
                // separators and non-ASCII text travel as one command-line argument. With id 812,
                // SequenzaCampiClass "0", chSocieta unchecked, logo L and type PDF the plain text
                // is "812|classifiche|L||PDF".
                byte[] bytes = Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|" + (Programma.Rows[0][0].ToString().Trim() == "0" ? (chSocieta.IsChecked == false ? "classifiche" : "classifichecs") : "classifichepriorita") + "|" + logo + "||" + tipoStampa);
                newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);

                newprocess.Start();
            }
            else
            {
                Process newprocess = new Process();
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                newprocess.StartInfo.FileName = path;
                // Here the name is eventsummary or resultsqualification, as in the version lookup,
                // so the print program receives the same name and the version id it belongs to.
                byte[] bytes = Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|" + ((bool)chFinale.IsChecked ? "eventsummary" : "resultsqualification") + "|" + logo + "||" + tipoStampa + "|" + Idversioning.Rows[0][0].ToString().Trim());
                newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);

                newprocess.Start();
            }
        }

        /// <summary>
        /// Rebuilds the team grid for the chosen category. Index 0 passes an empty category, and
        /// any other item passes the word after "Categoria". With mixed teams off,
        /// SequenzaCampiClass "0" uses _05_ClassificheSquadraNew and other values use
        /// _05_ClassificheSquadraPrioritaNew; with mixed teams on, _05_ClassificheSquadraMixedTeam
        /// also gets the team final flag. The table is bound as returned, without the column
        /// rewriting of the individual grid.
        /// </summary>
        private void cGruppoSquadra_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The style handler must be attached before ItemsSource is set, since columns are
            // generated when the source is assigned.
            dgClassificaSquadra.AutoGeneratingColumn += new EventHandler<DataGridAutoGeneratingColumnEventArgs>(DataGridSquadra_AutoGeneratingColumn);

            if (MainWindow.glo.mixedTeam == 0)
            {

                DataTable Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
               MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
                DataTable Classifica = new DataTable();

                // Here only "0" selects standard mode, while the team print handlers also accept
                // an empty value for it.
                if (Programma.Rows[0][0].ToString().Trim() == "0")
                {
                    if (cGruppoSquadra.SelectedIndex == 0)
                    {
                        string categoria = "";
                        // Timestamps go to the console around extraction and binding; in the
                        // HH:mm:ss ffff format the last field is ten-thousandths of a second.
                        Console.WriteLine("Inizio estrazione " + DateTime.Now.ToString("HH:mm:ss ffff"));
                        Classifica = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                        Console.WriteLine("Fine estrazione " + DateTime.Now.ToString("HH:mm:ss ffff"));
                        // A null result leaves the previous ranking in the grid.
                        if (Classifica == null) return;
                        Console.WriteLine("Inizio binding " + DateTime.Now.ToString("HH:mm:ss ffff"));
                        dgClassificaSquadra.ItemsSource = Classifica.DefaultView;
                        Console.WriteLine("Fine binding " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    }
                    else
                    {
                        // Split(' ')[1] takes the word after "Categoria "; a category made of
                        // several words passes only its first word, so "Categoria A B" gives "A".
                        string categoria = cGruppoSquadra.Items[cGruppoSquadra.SelectedIndex].ToString().Split(' ')[1].ToString().Trim();
                        Classifica = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                        if (Classifica == null) return;
                        dgClassificaSquadra.ItemsSource = Classifica.DefaultView;
                    }
                }
                else
                {
                    if (cGruppoSquadra.SelectedIndex == 0)
                    {
                        string categoria = "";
                        Classifica = MainWindow._controller._05_ClassificheSquadraPrioritaNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                        if (Classifica == null) return;
                        dgClassificaSquadra.ItemsSource = Classifica.DefaultView;
                    }
                    else
                    {
                        string categoria = cGruppoSquadra.Items[cGruppoSquadra.SelectedIndex].ToString().Split(' ')[1].ToString().Trim();
                        Classifica = MainWindow._controller._05_ClassificheSquadraPrioritaNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                        if (Classifica == null) return;
                        dgClassificaSquadra.ItemsSource = Classifica.DefaultView;
                    }
                }
                // colorsApplied is reset only in the non-mixed branch; the mixed-team branch
                // leaves it unchanged.
                colorsApplied = false;

            }
            else
            {
                if (cGruppoSquadra.SelectedIndex == 0)
                {
                    string categoria = "";
                    Console.WriteLine("Inizio estrazione " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    // The mixed-team function also receives chFinaleSquadre, the checkbox
                    // Page_Loaded leaves visible only in this mode.
                    DataTable Classifica = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true,
                    cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria, (bool)chFinaleSquadre.IsChecked);
                    Console.WriteLine("Fine estrazione " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    if (Classifica == null) return;
                    Console.WriteLine("Inizio binding " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    dgClassificaSquadra.ItemsSource = Classifica.DefaultView;
                    Console.WriteLine("Fine binding " + DateTime.Now.ToString("HH:mm:ss ffff"));


                }
                else
                {
                    string categoria = cGruppoSquadra.Items[cGruppoSquadra.SelectedIndex].ToString().Split(' ')[1].ToString().Trim();
                    DataTable Classifica = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true,
                    cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria, (bool)chFinaleSquadre.IsChecked);
                    if (Classifica == null) return;
                    dgClassificaSquadra.ItemsSource = Classifica.DefaultView;
                }
            }

        }

        /// <summary>
        /// Colours the realized rows of the team grid in one pass: green for a non-empty first
        /// column, otherwise yellow or white. The alternation follows a counter that advances only
        /// on non-green rows and starts with white, so member rows alternate across team rows:
        /// white, yellow, green team row, then white again.
        /// </summary>
        private void CreaColori()
        {
            Console.WriteLine("Inizio crea colori " + DateTime.Now.ToString("HH:mm:ss ffff"));
            bool isColorYellow = false;  // Flag per alternare i colori
            SolidColorBrush brushGreen = new SolidColorBrush(Colors.LightGreen);
            SolidColorBrush brushYellow = new SolidColorBrush(Colors.LightYellow);
            SolidColorBrush brushWhite = new SolidColorBrush(Colors.White);

            // Usa un indice per controllare il ciclo esplicitamente
            for (int i = 0; i < dgClassificaSquadra.Items.Count; i++)
            {
                // Items that are not DataRowView are skipped without changing the counter.
                var row = dgClassificaSquadra.Items[i] as DataRowView;
                if (row == null)
                {
                    continue;

                }

                // Ottieni il primo valore della colonna (potrebbe essere id o altro)
                string firstColumnValue = row.Row.ItemArray[0]?.ToString().Trim();
                // ContainerFromIndex returns null for rows without a generated container, which
                // under virtualization are those out of view; they are skipped here and coloured
                // by DgClassificaSquadra_LoadingRow when created.
                DataGridRow dataGridRow = dgClassificaSquadra.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                if (dataGridRow == null) continue;

                if (!string.IsNullOrEmpty(firstColumnValue))
                {
                    // Applica il colore LightGreen alla riga
                    dataGridRow.Background = brushGreen;
                }
                else
                {
                    // Alterna i colori LightYellow e White per le righe successive
                    dataGridRow.Background = isColorYellow ? brushYellow : brushWhite;
                    // The flag flips only after a non-green row, so green rows do not break the
                    // yellow and white sequence.
                    isColorYellow = !isColorYellow;  // Alterna il flag
                }
            }
            Console.WriteLine("Fine Crea Colori " + DateTime.Now.ToString("HH:mm:ss ffff"));
        }

        private void dgClassificaSquadra_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Prints the individual ranking of the chosen group split by team. For every non-empty
        /// item of cbSquadra it runs _05_Classifica with that team as filter and the final flag set
        /// to true, numbers the rows from 1 within the team, and writes them all under one header
        /// with a running line number. The priority function is not used here, whatever
        /// SequenzaCampiClass holds.
        /// </summary>
        private void bStampaClassificaPerSquadra_Click(object sender, RoutedEventArgs e)
        {
            // The group combo is the only guard, since the team combo is walked in full.
            if (cGruppo.SelectedIndex < 0) return;

            string tipoStampa = MainWindow.glo.tipoStampa;
            var sel = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA CLASSIFICA','classifiche')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(sel);

            sel = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable Idstampa = MainWindow._controller.EseguiQuery(sel);
            var progrigastampa = 0;
            for (int u = 0; u < cbSquadra.Items.Count; u++)
            {
                // Item 0 of cbSquadra is the empty no-filter entry and is skipped by this test.
                if (cbSquadra.Items[u].ToString().Trim() != "")
                {
                    DataTable Classifica = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara,
                        Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                        cDallaSerie.Text, cAllaSerie.Text, 0, cbSquadra.Items[u].ToString().Trim(), false, "T", true, -1);
                    // A team whose ranking comes back null adds no lines and the loop moves on to
                    // the next team.
                    if (Classifica != null)
                    {
                        var ClassificaDef = new DataTable();
                        ClassificaDef.Columns.Add("Posizione");
                        // Same filter as the grid's standard mode: columns 0 and 1 are left out
                        // and names of 9 or more characters starting with "Piattello" are dropped.
                        for (int i = 2; i < Classifica.Columns.Count; i++)
                        {
                            if (Classifica.Columns[i].ColumnName.Length < 9)
                            {
                                string nomecol = Classifica.Columns[i].ColumnName;
                                ClassificaDef.Columns.Add(nomecol);
                                continue;
                            }
                            if (Classifica.Columns[i].ColumnName.Substring(0, 9) != "Piattello")
                            {
                                string nomecol = Classifica.Columns[i].ColumnName;
                                ClassificaDef.Columns.Add(nomecol);
                            }
                        }

                        for (int i = 0; i < Classifica.Rows.Count; i++)
                        {
                            DataRow newrow = ClassificaDef.NewRow();
                            // Positions restart at 1 for every team, so each block shows the
                            // ranking within that team.
                            newrow[0] = (i + 1).ToString();
                            for (int y = 0; y < Classifica.Columns.Count; y++)
                            {
                                if (ClassificaDef.Columns.Contains(Classifica.Columns[y].ColumnName))
                                {
                                    newrow[Classifica.Columns[y].ColumnName] = Classifica.Rows[i][y].ToString().Trim();
                                }
                            }
                            ClassificaDef.Rows.Add(newrow);
                        }
                        for (int x = 0; x < ClassificaDef.Rows.Count; x++)
                        {

                            var testo = "";
                            testo = lAnno.Content + "|" + lGara.Content + "|" + cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "|";
                            // The loop stops one column early, leaving the last column of
                            // ClassificaDef out of the text; the team item text then takes the
                            // final field.
                            for (int j = 0; j < ClassificaDef.Columns.Count - 1; j++)
                            {
                                testo = testo + ClassificaDef.Rows[x][j].ToString().Trim().Replace('|', ' ') + "|";

                            }
                            testo = testo + cbSquadra.Items[u].ToString().Trim() + "|";
                            ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + progrigastampa.ToString() + ", '" + MainWindow._controller.Safe(testo) + "')");
                            if (!ok)
                            {
                                MessageBox.Show("Errore nella generazione della stampa");
                                return;
                            }
                            progrigastampa++;
                        }
                    }

                }
            }

            Process newprocess = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            newprocess.StartInfo.FileName = path;
            // No version record is written for this print and the print name is fixed.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|classificaindividualexsquadre|" + logo + "||" + tipoStampa);
            newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);

            newprocess.Start();

        }
        /// <summary>
        /// Prints the team ranking of the chosen category. It picks the ranking function as the
        /// team grid does, then walks the result group by group: a group is the run of rows before
        /// the next row whose Squadra field is not empty, and that row supplies the team name,
        /// category and position for every member line. Each member gives one line in stamperiga,
        /// numbered from 1; team rows produce no line of their own.
        /// </summary>
        private void bStampaClassificaSquadra_Click(object sender, RoutedEventArgs e)
        {
            if (cGruppoSquadra.SelectedIndex < 0) return;

            var Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
                MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());

            string tipoStampa = MainWindow.glo.tipoStampa;

            var sel = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA CLASSIFICA','classifichesquadra')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(sel);

            sel = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable Idstampa = MainWindow._controller.EseguiQuery(sel);

            // The category follows cGruppoSquadra_SelectionChanged: index 0 passes "", other items
            // the word after "Categoria". Here an empty SequenzaCampiClass also counts as standard
            // mode.
            DataTable Classifica = new DataTable();
            var categoria = "";
            if (cGruppoSquadra.SelectedIndex == 0)
            {
                categoria = "";
                if (MainWindow.glo.mixedTeam == 0)
                {
                    if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                    else
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraPrioritaNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                }
                else
                {
                    Classifica = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true,
                    cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria, (bool)chFinaleSquadre.IsChecked);
                }
            }
            else
            {
                categoria = cGruppoSquadra.Items[cGruppoSquadra.SelectedIndex].ToString().Split(' ')[1].ToString().Trim();
                if (MainWindow.glo.mixedTeam == 0)
                {
                    if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                    else
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraPrioritaNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                }
                else
                {
                    Classifica = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true,
                    cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria, (bool)chFinaleSquadre.IsChecked);
                }
            }
            // iniziogruppo marks the first member row of the next group, and fingruppo the team
            // row that closes it.
            var iniziogruppo = 0;
            var fingruppo = 0;
            var numerosquadra = "";
            var nomesquadra = "";
            var stamparigasquadra = "";
            var progrigastampa = 0;
            // A null ranking ends the click after the header was inserted, so that header keeps no
            // lines and no program is started.
            if (Classifica == null) return;
            // The outer index only bounds the number of passes; the rows printed are driven by
            // iniziogruppo and fingruppo. Example: members at rows 0-2 with team row 3, then
            // members 4-6 with team row 7. Pass one prints rows 0-2 under row 3 and moves
            // iniziogruppo to 4; pass two prints rows 4-6 under row 7.
            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                for (int j = iniziogruppo; j < Classifica.Rows.Count; j++)
                {
                    // If no team row is left, fingruppo keeps its last value, which is below
                    // iniziogruppo, so the member loop prints nothing on that pass.
                    if (Classifica.Rows[j]["Squadra"].ToString().Trim() != "")
                    {
                        nomesquadra = Classifica.Rows[j]["Squadra"].ToString().Trim() + " - " + Classifica.Rows[j]["Categoria_Squadra"].ToString().Trim();
                        // The team's Posizione is shared by every member line of the group as the
                        // team position field.
                        numerosquadra = Classifica.Rows[j]["Posizione"].ToString().Trim();
                        fingruppo = j;
                        break;
                    }
                }
                if (MainWindow.glo.mixedTeam == 0)
                {
                    // Standard line: anno|gara|categoria|Squadra - Categoria_Squadra|team
                    // position|Nominativo-Tessera|Pettorale|Categoria-Qualifica|score
                    // fields|Totale|Sp|.
                    for (int x = iniziogruppo; x < fingruppo; x++)
                    {
                        stamparigasquadra = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                        // Pipes in the team name become spaces so the name stays one field.
                        stamparigasquadra = stamparigasquadra + categoria + "|" + nomesquadra.Replace("|", " ") + "|" + numerosquadra + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Nominativo"].ToString().Trim() + "-" + Classifica.Rows[x]["Tessera"].ToString().Trim() + "|" + Classifica.Rows[x]["Pettorale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Categoria"].ToString().Trim() + "-" + Classifica.Rows[x]["Qualifica"].ToString().Trim() + "|";
                        if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
                        {
                            // In standard mode one field per series from Dalla to Alla is read
                            // from columns Serie1, Serie2 and so on; with series 2 to 4 the fields
                            // come from Serie2, Serie3 and Serie4.
                            for (int j = Convert.ToInt32(cDallaSerieSquadra.Text); j <= Convert.ToInt32(cAllaSerieSquadra.Text); j++)
                            {
                                stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Serie" + j.ToString().Trim()].ToString().Trim() + "|";
                            }
                        }
                        else
                        {
                            // The priority table names its score columns after the configured
                            // fields: "C" plus the Campo value, and "CA" plus Campo for a second
                            // set. Fields are sorted by Campo padded to two digits, so 2 sorts
                            // before 10.
                            sel = "SELECT * FROM gestgaredb.programma_campi where idprogramma = (select ID from programma where Anno = " +
                                   MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + ") order by RIGHT(CONCAT('00', Campo),2)";
                            var campi = MainWindow._controller.EseguiQuery(sel);
                            // The field columns read below run up to the number of configured
                            // fields. With 6 fields and "alla serie" 5, fields 1 to 6 are read.
                            // Each step uses campi row serie-1, so the loops stop at the last
                            // configured field.

                            for (int serie = Convert.ToInt32(cDallaSerieSquadra.Text); serie <= campi.Rows.Count; serie++)
                            {
                                stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["C" + campi.Rows[serie - 1]["Campo"].ToString().Trim()].ToString().Trim() + "|";
                            }
                            // The CA columns are added only when fewer fields are configured than
                            // the last series selected.
                            if (campi.Rows.Count < Convert.ToInt32(cAllaSerieSquadra.Text))
                            {
                                for (int serie = Convert.ToInt32(cDallaSerieSquadra.Text); serie <= campi.Rows.Count; serie++)
                                {
                                    stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["CA" + campi.Rows[serie - 1]["Campo"].ToString().Trim()].ToString().Trim() + "|";
                                }
                            }
                        }

                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Totale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Sp"].ToString().Trim() + "|";
                        progrigastampa++;
                        // progrigastampa is raised before the insert, so team print lines start at
                        // 1, while the individual prints start at 0.
                        ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + progrigastampa.ToString() + ", '" + MainWindow._controller.Safe(stamparigasquadra) + "')");
                    }
                }
                else
                {
                    // Mixed-team lines carry no card number and read the Serie columns for every
                    // series in the range, whatever SequenzaCampiClass holds, followed by the
                    // mixed-team result columns.
                    for (int x = iniziogruppo; x < fingruppo; x++)
                    {
                        stamparigasquadra = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + categoria + "|" + nomesquadra.Replace("|", " ") + "|" + numerosquadra + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Nominativo"].ToString().Trim() + "|" + Classifica.Rows[x]["Pettorale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Categoria"].ToString().Trim() + "-" + Classifica.Rows[x]["Qualifica"].ToString().Trim() + "|";

                        for (int j = Convert.ToInt32(cDallaSerieSquadra.Text); j <= Convert.ToInt32(cAllaSerieSquadra.Text); j++)
                        {
                            stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Serie" + j.ToString().Trim()].ToString().Trim() + "|";
                        }

                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Totale"].ToString().Trim() + "|";
                        // Shoot IN, Step1 to Step3, Totale Finale and Shoot OFF are column names
                        // of the mixed-team table and must match it exactly, capitals included.
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Shoot IN"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Step1"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Step2"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Step3"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Totale Finale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Shoot OFF"].ToString().Trim() + "|";
                        progrigastampa++;
                        ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + progrigastampa.ToString() + ", '" + MainWindow._controller.Safe(stamparigasquadra) + "')");
                    }
                }
                // The next group starts after the team row. Setting i to fingruppo + 1 plus the
                // loop's own increment leaves i at fingruppo + 2, which only affects how soon the
                // outer loop ends.
                iniziogruppo = fingruppo + 1;
                i = fingruppo + 1;

            }

            Process newprocess = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            newprocess.StartInfo.FileName = path;
            // GiochiMediterraneo is tested first: then the mixed names chosen by chFinaleSquadre
            // are used; otherwise classificasquadre in standard mode or
            // classifichesquadrapriorita. The trailing "|1" is a fixed last field.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|" +
                (MainWindow.glo.GiochiMediterraneo?(chFinaleSquadre.IsChecked==false?"resultsqualificationmx":"eventsummarymx"):(Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "") ? "classificasquadre" : "classifichesquadrapriorita") + "| " + logo + "||" + tipoStampa + 
                "|1"
                );
            newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);
            newprocess.Start();

        }

        private void bEsporta_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Asks the print program for an Excel ranking. It writes a single stamperiga line holding
        /// year, competition and group number joined by hyphens, and starts the program with only
        /// id, name and logo, without an output type. Nothing is versioned.
        /// </summary>
        private void bExcelClassifica_Click(object sender, RoutedEventArgs e)
        {
            if (cGruppo.SelectedIndex < 0) return;
            var sel = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA CLASSIFICA','classifichesquadra')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(sel);

            sel = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable Idstampa = MainWindow._controller.EseguiQuery(sel);

            // The line number is fixed at 1 because this print has only one line.
            ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", 1, '" +
                MainWindow.glo.anno.ToString().Trim() + "-" + MainWindow.glo.gara.ToString().Trim() + "-" +
                cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "')");

            Process newprocess = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            newprocess.StartInfo.FileName = path;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|classificheexcel|" + logo);
            newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);

            newprocess.Start();
        }

        private DataRow selectedrow = null;

        /// <summary>
        /// Opens the results page for the shooter in the double-clicked row of the individual grid.
        /// It reacts only when the element under the mouse sits directly in a DataGridCell, which
        /// excludes headers and empty grid space, and when exactly one row is selected.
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
                        DataRowView rowselected = grid.SelectedItem as DataRowView;
                        if (rowselected != null)
                        {
                            DataRow row = rowselected.Row;

                            // The first cell holds the Posizione text written by
                            // cGruppo_SelectionChanged, such as "7", which becomes row index 6 of
                            // the re-read table.
                            string posizione = row.ItemArray[0].ToString().Trim();
                            var Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
                   MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
                            DataTable ClassificaQuery = new DataTable();
                            DataTable Classifica = new DataTable();
                            // The ranking is read again to find the shooter's keys. The row's
                            // Posizione, numbered in query order, is used as a row index, so this
                            // run must return the rows in the same order as the grid's query. This
                            // call uses the same final flag as the grid.
                            if (Programma.Rows[0][0].ToString().Trim() == "0")
                            {
                                ClassificaQuery = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara,
                            Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                            cDallaSerie.Text, cAllaSerie.Text, 0,
                            (cbSquadra.SelectedIndex < 0 ? "" : cbSquadra.Items[cbSquadra.SelectedIndex].ToString().Trim()), false, "T", (bool)chFinale.IsChecked,-1);
                            }
                            else
                            {
                                ClassificaQuery = MainWindow._controller._05_ClassificaPriorita(MainWindow.glo.anno, MainWindow.glo.gara,
                                Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                                cDallaSerie.Text, cAllaSerie.Text, 0,
                                (cbSquadra.SelectedIndex < 0 ? "" : cbSquadra.Items[cbSquadra.SelectedIndex].ToString().Trim()), false);

                            }

                            int indice = Convert.ToInt32(posizione) - 1;
                            // Columns 0 and 1 are the ones the grid leaves out; they and Pettorale
                            // are stored in static MainWindow fields, where the Risultati page can
                            // read them after navigation.
                            var progressivo = ClassificaQuery.Rows[indice][0].ToString().Trim();
                            var Reiscriozione = ClassificaQuery.Rows[indice][1].ToString().Trim();
                            var Pettorale = ClassificaQuery.Rows[indice]["Pettorale"].ToString().Trim();
                            // Convert.ToInt32 expects the first column to hold a whole number.
                            MainWindow.progressivoselezionato = Convert.ToInt32(progressivo);
                            MainWindow.reiscrizioneselezionato = Reiscriozione;
                            MainWindow.pettoraledaclassifica = Pettorale;

                            // Relative pack URI of the Risultati page in the GestGareC_View
                            // assembly; NavigationService belongs to the frame or window hosting
                            // this page.
                            Uri uri = new Uri("GestGareC_View;component/Risultati.xaml", UriKind.Relative);
                            NavigationService.Navigate(uri);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Prints the chosen special ranking. Rows are numbered from 1, columns 0 and 1 are left
        /// out together with long "Piattello" names, and each line carries the special code as
        /// third field and the mnclass suffix at the end. No version record is written.
        /// </summary>
        private void bStampaSpeciale_Click(object sender, RoutedEventArgs e)
        {
            if (cGruppoSpeciale.SelectedIndex < 0) return;
            string tipoStampa = MainWindow.glo.tipoStampa;
            var ClassificaDef = new DataTable();

            // The code is the text before the first '-' of the combo item built in
            // popolaclassifichespeciali.
            DataTable Classifica = MainWindow._controller._05_ClassificaSpeciale(MainWindow.glo.anno, MainWindow.glo.gara,
            cGruppoSpeciale.Items[cGruppoSpeciale.SelectedIndex].ToString().Trim().Split('-')[0].Trim(),
            cDallaSerieSpeciale.Text, cAllaSerieSpeciale.Text, 0);
            // A null ranking stops before any header is inserted.
            if (Classifica == null) return;

            ClassificaDef.Columns.Add("Posizione");
            for (int i = 2; i < Classifica.Columns.Count; i++)
            {
                if (Classifica.Columns[i].ColumnName.Length < 9)
                {
                    string nomecol = Classifica.Columns[i].ColumnName;
                    ClassificaDef.Columns.Add(nomecol);
                    continue;
                }
                if (Classifica.Columns[i].ColumnName.Substring(0, 9) != "Piattello")
                {
                    string nomecol = Classifica.Columns[i].ColumnName;
                    ClassificaDef.Columns.Add(nomecol);
                }
            }

            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                DataRow newrow = ClassificaDef.NewRow();
                newrow[0] = (i + 1).ToString();
                for (int y = 0; y < Classifica.Columns.Count; y++)
                {
                    if (ClassificaDef.Columns.Contains(Classifica.Columns[y].ColumnName))
                    {
                        newrow[Classifica.Columns[y].ColumnName] = Classifica.Rows[i][y].ToString().Trim();
                    }
                }
                ClassificaDef.Rows.Add(newrow);
            }
            // The header is inserted only after the table is built, then read back as the newest
            // stampetestata id.
            var sel = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA CLASSIFICA','classifiche')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(sel);
            sel = "select id from gestgaredb.stampetestata order by id desc limit 0,1";
            DataTable Idstampa = MainWindow._controller.EseguiQuery(sel);
            for (int i = 0; i < ClassificaDef.Rows.Count; i++)
            {
                var testo = "";
                testo = lAnno.Content + "|" + lGara.Content + "|" + cGruppoSpeciale.Items[cGruppoSpeciale.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "|";
                for (int j = 0; j < ClassificaDef.Columns.Count; j++)
                {
                    testo = testo + ClassificaDef.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                }
                testo = testo + "mnclass-" + lAnno.Content + "-" + lGara.Content + "|";
                // Lines are numbered from 0; a failed insert shows a message and stops before the
                // print program starts.
                ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + i.ToString() + ", '" + MainWindow._controller.Safe(testo) + "')");
                if (!ok)
                {
                    MessageBox.Show("Errore nella generazione della stampa");
                    return;
                }
            }
            Process newprocess = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            newprocess.StartInfo.FileName = path;
            // The print name is fixed as classificaspeciale, followed by logo and output type.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|classificaspeciale|" + logo + "||" + tipoStampa);
            newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);

            newprocess.Start();

        }

        /// <summary>
        /// Builds the special ranking grid with the same rewriting as the individual grid:
        /// Posizione from row order, columns from index 2 with long "Piattello" names dropped, then
        /// the same header renames. A selection must exist when it runs, as SelectedIndex is used
        /// directly as an item index.
        /// </summary>
        private void cGruppoSpeciale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataTable Classifica;
            Classifica = MainWindow._controller._05_ClassificaSpeciale(MainWindow.glo.anno, MainWindow.glo.gara,
            cGruppoSpeciale.Items[cGruppoSpeciale.SelectedIndex].ToString().Trim().Split('-')[0].Trim(), cDallaSerieSpeciale.Text, cAllaSerieSpeciale.Text, 0);
            // A null ranking leaves the grid as it was.
            if (Classifica == null) return;

            var ClassificaDef = new DataTable();

            ClassificaDef.Columns.Add("Posizione");
            for (int i = 2; i < Classifica.Columns.Count; i++)
            {
                if (Classifica.Columns[i].ColumnName.Length < 9)
                {
                    string nomecol = Classifica.Columns[i].ColumnName;
                    ClassificaDef.Columns.Add(nomecol);
                    continue;
                }
                if (Classifica.Columns[i].ColumnName.Substring(0, 9) != "Piattello")
                {
                    string nomecol = Classifica.Columns[i].ColumnName;
                    ClassificaDef.Columns.Add(nomecol);
                }
            }

            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                DataRow newrow = ClassificaDef.NewRow();
                newrow[0] = (i + 1).ToString();
                for (int y = 0; y < Classifica.Columns.Count; y++)
                {
                    if (ClassificaDef.Columns.Contains(Classifica.Columns[y].ColumnName))
                    {
                        newrow[Classifica.Columns[y].ColumnName] = Classifica.Rows[i][y].ToString().Trim();
                    }

                }
                ClassificaDef.Rows.Add(newrow);
            }

            // Renaming comes after the copy for the same reason as in cGruppo_SelectionChanged,
            // since the copy matches original names.
            for (int i = 0; i < ClassificaDef.Columns.Count; i++)
            {
                string decodselezionato = ClassificaDef.Columns[i].ColumnName;
                if (ClassificaDef.Columns[i].ColumnName == "SerieF")
                {
                    decodselezionato = "Serie Finale";
                }
                if (ClassificaDef.Columns[i].ColumnName == "SerieB")
                {
                    decodselezionato = "Shoot Off";
                }
                if (ClassificaDef.Columns[i].ColumnName == "SerieA")
                {
                    decodselezionato = "Shoot In";
                }
                if (ClassificaDef.Columns[i].ColumnName == "TotaleQualifica")
                {
                    decodselezionato = "Totale Qualifica";
                }
                if (ClassificaDef.Columns[i].ColumnName == "TotaleFinale")
                {
                    decodselezionato = "Totale Finale";
                }


                ClassificaDef.Columns[i].ColumnName = decodselezionato;
            }

            // No AutoGeneratingColumn handler is attached to this grid in this method, so its
            // columns keep the style set elsewhere.
            dgClassificaSpeciale.ItemsSource = ClassificaDef.DefaultView;

        }

        private void dgClassificaSpeciale_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Shows the ranking of the chosen trophy. In standard mode _05_Classifica_trofei is called
        /// with group 0 and the trophy description, then the result is rewritten as in the
        /// individual grid with two more renames, SerieT and SerieU. In priority mode the table
        /// keeps no columns, so the grid shows nothing.
        /// </summary>
        private void cTrofeo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cTrofeo.SelectedIndex < 0) return;
            var Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
             MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
            DataTable ClassificaQuery = new DataTable();
            DataTable ClassificaInvertita = new DataTable();
            if (Programma.Rows[0][0].ToString().Trim() == "0")
            {
                // The series range and team filter come from the individual tab's combos, not from
                // a trophy-specific range.
                ClassificaQuery = MainWindow._controller._05_Classifica_trofei(MainWindow.glo.anno, MainWindow.glo.gara,
                                0, cDallaSerie.Text, cAllaSerie.Text, 0,
                                 (cbSquadra.SelectedIndex < 0 ? "" : cbSquadra.Items[cbSquadra.SelectedIndex].ToString().Trim()),
                                 cTrofeo.Items[cTrofeo.SelectedIndex].ToString().Trim(), false);



                ClassificaInvertita.Columns.Add("Posizione");

                for (int i = 2; i < ClassificaQuery.Columns.Count; i++)
                {
                    if (ClassificaQuery.Columns[i].ColumnName.Length < 9)
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        ClassificaInvertita.Columns.Add(nomecol);
                        continue;
                    }
                    if (ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattello")
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        ClassificaInvertita.Columns.Add(nomecol);
                    }
                }

                for (int i = 0; i < ClassificaQuery.Rows.Count; i++)
                {
                    DataRow newrow = ClassificaInvertita.NewRow();
                    newrow[0] = (i + 1).ToString();
                    for (int y = 0; y < ClassificaQuery.Columns.Count; y++)
                    {
                        if (ClassificaInvertita.Columns.Contains(ClassificaQuery.Columns[y].ColumnName))
                        {
                            newrow[ClassificaQuery.Columns[y].ColumnName] = ClassificaQuery.Rows[i][y].ToString().Trim();
                        }

                    }
                    ClassificaInvertita.Rows.Add(newrow);
                }
                for (int i = 0; i < ClassificaInvertita.Columns.Count; i++)
                {
                    string decodselezionato = ClassificaInvertita.Columns[i].ColumnName;
                    if (ClassificaInvertita.Columns[i].ColumnName == "SerieF")
                    {
                        decodselezionato = "Serie Finale";
                    }
                    // SerieT and SerieU are renamed only here, as trophy series and trophy
                    // shoot-off.
                    if (ClassificaInvertita.Columns[i].ColumnName == "SerieT")
                    {
                        decodselezionato = "Serie Trofeo";
                    }
                    if (ClassificaInvertita.Columns[i].ColumnName == "SerieU")
                    {
                        decodselezionato = "Shoot Off Trofeo";
                    }
                    if (ClassificaInvertita.Columns[i].ColumnName == "SerieB")
                    {
                        decodselezionato = "Shoot Off";
                    }
                    if (ClassificaInvertita.Columns[i].ColumnName == "SerieA")
                    {
                        decodselezionato = "Shoot In";
                    }
                    if (ClassificaInvertita.Columns[i].ColumnName == "TotaleQualifica")
                    {
                        decodselezionato = "Totale Qualifica";
                    }
                    if (ClassificaInvertita.Columns[i].ColumnName == "TotaleFinale")
                    {
                        decodselezionato = "Totale Finale";
                    }


                    ClassificaInvertita.Columns[i].ColumnName = decodselezionato;
                }
            }

            // The binding runs in both modes; in priority mode it replaces any earlier trophy
            // ranking with an empty view.
            dgClassificaTrofeo.ItemsSource = ClassificaInvertita.DefaultView;

        }

        /// <summary>
        /// Prints the team ranking with the prize layouts. The ranking choice and the group walk
        /// match bStampaClassificaSquadra, but standard lines carry Nominativo without the card
        /// number and the print names end in "premi".
        /// </summary>
        private void bStampaSQuadraToolBar_Copy_Click(object sender, RoutedEventArgs e)
        {

            if (cGruppoSquadra.SelectedIndex < 0) return;

            var Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
                MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());

            string tipoStampa = MainWindow.glo.tipoStampa;

            // The header uses the classifichesquadra description like the other team prints; only
            // the print name sent to the program differs.
            var sel = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA CLASSIFICA','classifichesquadra')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(sel);

            sel = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable Idstampa = MainWindow._controller.EseguiQuery(sel);

            DataTable Classifica = new DataTable();
            var categoria = "";
            if (cGruppoSquadra.SelectedIndex == 0)
            {
                categoria = "";
                if (MainWindow.glo.mixedTeam == 0)
                {
                    if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                    else
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraPrioritaNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                }
                else
                {
                    Classifica = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true,
                    cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria, (bool)chFinaleSquadre.IsChecked);
                }
            }
            else
            {
                categoria = cGruppoSquadra.Items[cGruppoSquadra.SelectedIndex].ToString().Split(' ')[1].ToString().Trim();
                if (MainWindow.glo.mixedTeam == 0)
                {
                    if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                    else
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraPrioritaNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                }
                else
                {
                    Classifica = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true,
                    cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria, (bool)chFinaleSquadre.IsChecked);
                }
            }
            var iniziogruppo = 0;
            var fingruppo = 0;
            var numerosquadra = "";
            var nomesquadra = "";
            var stamparigasquadra = "";
            var progrigastampa = 0;
            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                for (int j = iniziogruppo; j < Classifica.Rows.Count; j++)
                {
                    // A row with a non-empty Squadra closes a group, exactly as in
                    // bStampaClassificaSquadra.
                    if (Classifica.Rows[j]["Squadra"].ToString().Trim() != "")
                    {
                        nomesquadra = Classifica.Rows[j]["Squadra"].ToString().Trim() + " - " + Classifica.Rows[j]["Categoria_Squadra"].ToString().Trim();
                        numerosquadra = Classifica.Rows[j]["Posizione"].ToString().Trim();
                        fingruppo = j;
                        break;
                    }
                }
                if (MainWindow.glo.mixedTeam == 0)
                {
                    for (int x = iniziogruppo; x < fingruppo; x++)
                    {
                        stamparigasquadra = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + categoria + "|" + nomesquadra.Replace("|", " ") + "|" + numerosquadra + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Nominativo"].ToString().Trim() + "|" + Classifica.Rows[x]["Pettorale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Categoria"].ToString().Trim() + "-" + Classifica.Rows[x]["Qualifica"].ToString().Trim() + "|";
                        if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
                        {
                            for (int j = Convert.ToInt32(cDallaSerieSquadra.Text); j <= Convert.ToInt32(cAllaSerieSquadra.Text); j++)
                            {
                                stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Serie" + j.ToString().Trim()].ToString().Trim() + "|";
                            }
                        }
                        else
                        {
                            sel = "SELECT * FROM gestgaredb.programma_campi where idprogramma = (select ID from programma where Anno = " +
                                   MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + ") order by RIGHT(CONCAT('00', Campo),2)";
                            var campi = MainWindow._controller.EseguiQuery(sel);
                            var massimaserie = Convert.ToInt32(cAllaSerieSquadra.Text);
                            if (campi.Rows.Count > massimaserie) massimaserie = campi.Rows.Count;

                            for (int serie = Convert.ToInt32(cDallaSerieSquadra.Text); serie <= massimaserie; serie++)
                            {
                                stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["C" + campi.Rows[serie - 1]["Campo"].ToString().Trim()].ToString().Trim() + "|";
                            }
                            if (campi.Rows.Count < Convert.ToInt32(cAllaSerieSquadra.Text))
                            {
                                for (int serie = Convert.ToInt32(cDallaSerieSquadra.Text); serie <= massimaserie; serie++)
                                {
                                    stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["CA" + campi.Rows[serie - 1]["Campo"].ToString().Trim()].ToString().Trim() + "|";
                                }
                            }
                        }

                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Totale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Sp"].ToString().Trim() + "|";
                        progrigastampa++;
                        ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + progrigastampa.ToString() + ", '" + MainWindow._controller.Safe(stamparigasquadra) + "')");
                    }
                }
                else
                {
                    for (int x = iniziogruppo; x < fingruppo; x++)
                    {
                        stamparigasquadra = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + categoria + "|" + nomesquadra.Replace("|", " ") + "|" + numerosquadra + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Nominativo"].ToString().Trim() + "|" + Classifica.Rows[x]["Pettorale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Categoria"].ToString().Trim() + "-" + Classifica.Rows[x]["Qualifica"].ToString().Trim() + "|";
                        for (int j = Convert.ToInt32(cDallaSerieSquadra.Text); j <= Convert.ToInt32(cAllaSerieSquadra.Text); j++)
                        {
                            stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Serie" + j.ToString().Trim()].ToString().Trim() + "|";
                        }
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Totale"].ToString().Trim() + "|";

                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Shoot IN"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Step1"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Step2"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Step3"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Totale Finale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Shoot OFF"].ToString().Trim() + "|";

                        progrigastampa++;
                        ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + progrigastampa.ToString() + ", '" + MainWindow._controller.Safe(stamparigasquadra) + "')");
                    }
                }
                iniziogruppo = fingruppo + 1;
                i = fingruppo + 1;

            }

            Process newprocess = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            newprocess.StartInfo.FileName = path;

            // The prize names, classificasquadrepremi or classifichesquadraprioritapremi, are used
            // only outside GiochiMediterraneo mode.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|" +
            (MainWindow.glo.GiochiMediterraneo?(chFinaleSquadre.IsChecked==false?"resultsqualificationmx":"eventsummarymx"):(Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "") ? "classificasquadrepremi" : "classifichesquadraprioritapremi") + "| " + logo + "||" + tipoStampa + "|1");
            newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);
            newprocess.Start();
        }

        /// <summary>
        /// Prints the same team lines as bStampaClassificaSquadra for the first N teams only, N
        /// being typed by the user, and sends them with the "firma" layouts.
        /// </summary>
        private void bStampaSQuadraPremi_Click(object sender, RoutedEventArgs e)
        {
            if (cGruppoSquadra.SelectedIndex < 0) return;

            InputBoxDialog inputDialog = new InputBoxDialog("Indicare il numero di squadre da stampare", "int");


            inputDialog.ShowDialog();

            // An empty answer cancels before anything is written, so no empty header is left
            // behind.
            if (InputBoxDialog.risultato == "") return;

            var Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
                MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());

            string tipoStampa = MainWindow.glo.tipoStampa;

            var sel = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA CLASSIFICA','classifichesquadra')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(sel);

            sel = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable Idstampa = MainWindow._controller.EseguiQuery(sel);

            DataTable Classifica = new DataTable();
            var categoria = "";
            if (cGruppoSquadra.SelectedIndex == 0)
            {
                categoria = "";
                if (MainWindow.glo.mixedTeam == 0)
                {
                    if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                    else
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraPrioritaNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                }
                else
                {
                    Classifica = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true,
                    cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria, (bool)chFinaleSquadre.IsChecked);
                }
            }
            else
            {
                categoria = cGruppoSquadra.Items[cGruppoSquadra.SelectedIndex].ToString().Split(' ')[1].ToString().Trim();
                if (MainWindow.glo.mixedTeam == 0)
                {
                    if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                    else
                    {
                        Classifica = MainWindow._controller._05_ClassificheSquadraPrioritaNew(MainWindow.glo.anno, MainWindow.glo.gara, true,
                        cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria);
                    }
                }
                else
                {
                    Classifica = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true,
                    cDallaSerieSquadra.Text, cAllaSerieSquadra.Text, categoria, (bool)chFinaleSquadre.IsChecked);
                }
            }
            var iniziogruppo = 0;
            var fingruppo = 0;
            var numerosquadra = "";
            var nomesquadra = "";
            var stamparigasquadra = "";
            var progrigastampa = 0;
            if (Classifica == null) return;
            // The typed count is parsed only after the ranking was fetched and found non-null.
            int remaining = Convert.ToInt32(InputBoxDialog.risultato);
            int squadrestampate = 0;
            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                for (int j = iniziogruppo; j < Classifica.Rows.Count; j++)
                {
                    if (Classifica.Rows[j]["Squadra"].ToString().Trim() != "")
                    {
                        squadrestampate++;
                        nomesquadra = Classifica.Rows[j]["Squadra"].ToString().Trim() + " - " + Classifica.Rows[j]["Categoria_Squadra"].ToString().Trim();
                        numerosquadra = Classifica.Rows[j]["Posizione"].ToString().Trim();
                        fingruppo = j;
                        break;
                    }
                }
                // Teams are counted when their team row is found, so the loop stops once the count
                // passes the limit: with 3 requested, the fourth team row raises the count to 4
                // and nothing of that team is written. A limit of 0 prints no lines.
                if (squadrestampate > remaining)
                {
                    break;
                }
                if (MainWindow.glo.mixedTeam == 0)
                {
                    for (int x = iniziogruppo; x < fingruppo; x++)
                    {
                        stamparigasquadra = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + categoria + "|" + nomesquadra.Replace("|", " ") + "|" + numerosquadra + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Nominativo"].ToString().Trim() + "|" + Classifica.Rows[x]["Pettorale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Categoria"].ToString().Trim() + "-" + Classifica.Rows[x]["Qualifica"].ToString().Trim() + "|";
                        if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
                        {
                            for (int j = Convert.ToInt32(cDallaSerieSquadra.Text); j <= Convert.ToInt32(cAllaSerieSquadra.Text); j++)
                            {
                                stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Serie" + j.ToString().Trim()].ToString().Trim() + "|";
                            }
                        }
                        else
                        {
                            sel = "SELECT * FROM gestgaredb.programma_campi where idprogramma = (select ID from programma where Anno = " +
                                MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + ") order by RIGHT(CONCAT('00', Campo),2)";
                            var campi = MainWindow._controller.EseguiQuery(sel);

                            for (int serie = Convert.ToInt32(cDallaSerieSquadra.Text); serie <= campi.Rows.Count; serie++)
                            {
                                stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["C" + campi.Rows[serie - 1]["Campo"].ToString().Trim()].ToString().Trim() + "|";
                            }
                            if (campi.Rows.Count < Convert.ToInt32(cAllaSerieSquadra.Text))
                            {
                                for (int serie = Convert.ToInt32(cDallaSerieSquadra.Text); serie <= campi.Rows.Count; serie++)
                                {
                                    stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["CA" + campi.Rows[serie - 1]["Campo"].ToString().Trim()].ToString().Trim() + "|";
                                }
                            }
                        }
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Totale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Sp"].ToString().Trim() + "|";
                        progrigastampa++;
                        ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + progrigastampa.ToString() + ", '" + MainWindow._controller.Safe(stamparigasquadra) + "')");
                    }
                }
                else
                {
                    for (int x = iniziogruppo; x < fingruppo; x++)
                    {
                        stamparigasquadra = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + categoria + "|" + nomesquadra.Replace("|", " ") + "|" + numerosquadra + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Nominativo"].ToString().Trim() + "|" + Classifica.Rows[x]["Pettorale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Categoria"].ToString().Trim() + "-" + Classifica.Rows[x]["Qualifica"].ToString().Trim() + "|";
                        for (int j = Convert.ToInt32(cDallaSerieSquadra.Text); j <= Convert.ToInt32(cAllaSerieSquadra.Text); j++)
                        {
                            stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Serie" + j.ToString().Trim()].ToString().Trim() + "|";
                        }
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Totale"].ToString().Trim() + "|";

                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Shoot IN"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Step1"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Step2"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Step3"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Totale Finale"].ToString().Trim() + "|";
                        stamparigasquadra = stamparigasquadra + Classifica.Rows[x]["Shoot OFF"].ToString().Trim() + "|";

                        progrigastampa++;
                        ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + progrigastampa.ToString() + ", '" + MainWindow._controller.Safe(stamparigasquadra) + "')");
                    }
                }
                iniziogruppo = fingruppo + 1;
                i = fingruppo + 1;

            }

            Process newprocess = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            newprocess.StartInfo.FileName = path;

            // Outside GiochiMediterraneo mode the names are classificasquadrefirma or
            // classifichesquadraprioritafirma.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|" +
            (MainWindow.glo.GiochiMediterraneo?(chFinaleSquadre.IsChecked==false?"resultsqualificationmx":"eventsummarymx"):(Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "") ? "classificasquadrefirma" : "classifichesquadraprioritafirma") + "| " + logo + "||" + tipoStampa + "|1");
            newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);
            newprocess.Start();


        }

        /// <summary>
        /// Builds a check print of the overall ranking restricted to series 1, sorted by Tiratore,
        /// then versions and prints it as bStampaClassifica_Click does, but without the mnclass
        /// suffix in either text.
        /// </summary>
        private void bStampaDiControllo_Click(object sender, RoutedEventArgs e)
        {
            // The check print covers group 0, the overall ranking, whatever group was showing.
            if (cGruppo.SelectedIndex != 0) cGruppo.SelectedIndex = 0;

            string tipoStampa = MainWindow.glo.tipoStampa;

            var Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
            MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
            DataTable ClassificaQuery = new DataTable();
            DataTable Classifica = new DataTable();

            if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
            {
                // Series "1" to "1" restricts the ranking to the first series, whatever the series
                // combos hold.
                ClassificaQuery = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara,
                        Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                        "1", "1", 0,
                        cbSquadra.Text, false, "T", (bool)chFinale.IsChecked,-1);

                if (ClassificaQuery == null) return;

                // In standard mode the first two query columns are again appended at the end, as
                // in bStampaClassifica_Click.
                Classifica.Columns.Add("Posizione");

                for (int i = 2; i < ClassificaQuery.Columns.Count; i++)
                {
                    if (ClassificaQuery.Columns[i].ColumnName.Length < 9)
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        Classifica.Columns.Add(nomecol);
                        continue;
                    }
                    if (ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattello")
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        Classifica.Columns.Add(nomecol);
                    }
                }
                for (int i = 0; i < 2; i++)
                {
                    string nomecol = ClassificaQuery.Columns[i].ColumnName;
                    Classifica.Columns.Add(nomecol);
                }
            }
            else
            {
                ClassificaQuery = MainWindow._controller._05_ClassificaPriorita(MainWindow.glo.anno, MainWindow.glo.gara,
                        Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()),
                        "1", "1", 0,
                        cbSquadra.Text, false);

                for (int i = 2; i < ClassificaQuery.Columns.Count; i++)
                {
                    if (ClassificaQuery.Columns[i].ColumnName.Length < 10)
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        Classifica.Columns.Add(nomecol);
                        continue;
                    }
                    if (ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattello" &&
                        ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattelli" &&
                       ClassificaQuery.Columns[i].ColumnName != "Progressivo" &&
                       ClassificaQuery.Columns[i].ColumnName != "Reiscrizione")
                    {
                        string nomecol = ClassificaQuery.Columns[i].ColumnName;
                        Classifica.Columns.Add(nomecol);
                    }
                }
            }

            for (int i = 0; i < ClassificaQuery.Rows.Count; i++)
            {
                DataRow newrow = Classifica.NewRow();
                newrow[0] = (i + 1).ToString();
                for (int y = 0; y < ClassificaQuery.Columns.Count; y++)
                {
                    if (Classifica.Columns.Contains(ClassificaQuery.Columns[y].ColumnName))
                    {
                        newrow[ClassificaQuery.Columns[y].ColumnName] = ClassificaQuery.Rows[i][y].ToString().Trim();
                    }

                }
                Classifica.Rows.Add(newrow);
            }

            if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
            {
                var righesenzapettorale = ClassificaQuery.AsEnumerable()
     .Where(r => !r.IsNull("Serie1") && r.Field<Int32>("Serie1") == 0)
    .ToList();
                foreach (var row in righesenzapettorale) row.Delete();
                ClassificaQuery.AcceptChanges();
            }


            // DataView.Sort on Tiratore and ToTable give a copy ordered by that column; every
            // column is a string, so the order is textual. Posizione was filled before sorting and
            // keeps the rank, so the print lists shooters by name with their ranking position.
            DataView view = Classifica.DefaultView;
            view.Sort = "Tiratore ASC"; // ascending order
            Classifica = view.ToTable();


            var sel = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA CLASSIFICA','classifiche')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(sel);
            Int32 versione = 0;
            sel = "select * from gestgaredb.versioningstampe where stampa = '" + ((bool)chFinale.IsChecked ? "eventsummary" : "resultsqualification") + "' order by id desc limit 0,1";
            var versioning = MainWindow._controller.EseguiQuery(sel);
            var note = "";
            if (versioning.Rows.Count > 0)
            {
                versione = Convert.ToInt32(versioning.Rows[0]["Versione"].ToString().Trim());
                var cercadifferenza = false;
                for (int i = 0; i < Classifica.Rows.Count; i++)
                {
                    var testo = "";
                    testo = lAnno.Content + "|" + lGara.Content + "|" + cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "|";
                    for (int j = 0; j < Classifica.Columns.Count; j++)
                    {
                        testo = testo + Classifica.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                    }
                    // The comparison text has no mnclass suffix, matching the version lines this
                    // method writes.
                    sel = "select * from gestgaredb.versioningstamperiga where ID = " + versioning.Rows[0]["ID"].ToString().Trim() + " and Testo = '" + MainWindow._controller.Safe(testo) + "'";
                    var verifica = MainWindow._controller.EseguiQuery(sel);
                    if (verifica.Rows.Count == 0)
                    {
                        cercadifferenza = true;
                        break;
                    }
                }

                if (cercadifferenza)
                {
                    versione++;
                    InputBoxDialog inputDialog = new InputBoxDialog("Indicare Eventuali Note", "string");

                    inputDialog.ShowDialog();
                    note = InputBoxDialog.risultato;
                }
            }
            // As in bStampaClassifica_Click, a version record is inserted on every print, with the
            // version raised only when a difference was found.
            sel = "insert into gestgaredb.versioningstampe (Anno, gara, stampa, dataora, versione, note) values (" +
                  MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + " , '" + ((bool)chFinale.IsChecked ? "eventsummary" : "resultsqualification") + "', NOW()," +
                  versione.ToString() + ",'" + MainWindow._controller.Safe(note) + "')";
            ok = MainWindow._controller.EseguiQueryGenerica(sel);
            sel = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable Idstampa = MainWindow._controller.EseguiQuery(sel);
            sel = "select id from gestgaredb.versioningstampe order by id desc limit 0,1;";
            DataTable Idversioning = MainWindow._controller.EseguiQuery(sel);

            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                var versioningriga = "";
                versioningriga = lAnno.Content + "|" + lGara.Content + "|" + cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "|";
                for (int j = 0; j < Classifica.Columns.Count; j++)
                {
                    versioningriga = versioningriga + Classifica.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                }
                sel = "insert into gestgaredb.versioningstamperiga values (" + Idversioning.Rows[0][0].ToString().Trim() + ", " + i.ToString() + " , '" + MainWindow._controller.Safe(versioningriga) + "')";
                MainWindow._controller.EseguiQueryGenerica(sel);
            }

            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                var testo = "";
                testo = lAnno.Content + "|" + lGara.Content + "|" + cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim() + "|";
                for (int j = 0; j < Classifica.Columns.Count; j++)
                {
                    testo = testo + Classifica.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                }
                ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + i.ToString() + ", '" + MainWindow._controller.Safe(testo) + "')");
                if (!ok)
                {
                    MessageBox.Show("Errore nella generazione della stampa");
                    return;
                }
            }
            if (!MainWindow.glo.GiochiMediterraneo)
            {
                Process newprocess = new Process();
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                newprocess.StartInfo.FileName = path;
                // The print names and argument layout are those of bStampaClassifica_Click, so the
                // print program receives the sorted lines under the same name.
                byte[] bytes = Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim()  + "|" + (Programma.Rows[0][0].ToString().Trim() == "0" ? (chSocieta.IsChecked == false ? "classifiche" : "classifichecs") : "classifichepriorita") + "|" + logo + "||" + tipoStampa);
                newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);

                newprocess.Start();
            }
            else
            {
                Process newprocess = new Process();
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                newprocess.StartInfo.FileName = path;
                byte[] bytes = Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|" + ((bool)chFinale.IsChecked ? "eventsummary" : "resultsqualification") + "|" + logo + "||" + tipoStampa+"|"+Idversioning.Rows[0][0].ToString().Trim());
                newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);

                newprocess.Start();

            }

        }

        /// <summary>
        /// Prints the rankings of every group in cGruppo in one job, item 0 included. Each group is
        /// ranked separately; its rows are numbered from 1 and tagged with the group number in an
        /// extra Gruppo column. All rows then go through the same versioning and print steps as a
        /// single ranking, in combo order.
        /// </summary>
        private void bStampaMassiva_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;

            var Programma = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " +
            MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
            DataTable ClassificaQuery = new DataTable();
            DataTable Classifica = new DataTable();

            if (Programma.Rows[0][0].ToString().Trim() == "0" || Programma.Rows[0][0].ToString().Trim() == "")
            {
                for (int k = 0; k < cGruppo.Items.Count; k++)
                {
                    ClassificaQuery = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara,
                        Convert.ToInt32(cGruppo.Items[k].ToString().Trim().Split('-')[0].Trim()),
                        cDallaSerie.Text, cAllaSerie.Text, 0,
                        cbSquadra.Text, false, "T", (bool)chFinale.IsChecked,-1);
                    // A null ranking for any group ends the click with nothing written, even if
                    // earlier groups succeeded.
                    if (ClassificaQuery == null) return;

                    // Columns are defined from the first group's result only. Later groups fill
                    // the columns with matching names, so a column returned only by them is
                    // dropped and one they lack stays empty.
                    if (k == 0)
                    {
                        Classifica.Columns.Add("Posizione");

                        for (int i = 2; i < ClassificaQuery.Columns.Count; i++)
                        {
                            if (ClassificaQuery.Columns[i].ColumnName.Length < 9)
                            {
                                string nomecol = ClassificaQuery.Columns[i].ColumnName;
                                Classifica.Columns.Add(nomecol);
                                continue;
                            }
                            if (ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattello")
                            {
                                string nomecol = ClassificaQuery.Columns[i].ColumnName;
                                Classifica.Columns.Add(nomecol);
                            }
                        }
                        for (int i = 0; i < 2; i++)
                        {
                            string nomecol = ClassificaQuery.Columns[i].ColumnName;
                            Classifica.Columns.Add(nomecol);
                        }
                        // Gruppo is the last column. The print loop that stops at Count - 1
                        // leaves it out of the text, because the group number is already the
                        // third field.
                        Classifica.Columns.Add("Gruppo");

                    }
                    for (int i = 0; i < ClassificaQuery.Rows.Count; i++)
                    {
                        DataRow newrow = Classifica.NewRow();
                        // Positions restart at 1 for each group, so the position field is only
                        // meaningful together with the group field.
                        newrow[0] = (i + 1).ToString();
                        for (int y = 0; y < ClassificaQuery.Columns.Count; y++)
                        {
                            if (Classifica.Columns.Contains(ClassificaQuery.Columns[y].ColumnName))
                            {
                                newrow[ClassificaQuery.Columns[y].ColumnName] = ClassificaQuery.Rows[i][y].ToString().Trim();
                            }

                        }
                        // The group number comes from the combo text, such as "0" for the overall
                        // item.
                        newrow["Gruppo"] = cGruppo.Items[k].ToString().Trim().Split('-')[0].Trim();
                        Classifica.Rows.Add(newrow);
                    }

                }
            }
            else
            {
                for (int k = 0; k < cGruppo.Items.Count; k++)
                {
                    ClassificaQuery = MainWindow._controller._05_ClassificaPriorita(MainWindow.glo.anno, MainWindow.glo.gara,
                        Convert.ToInt32(cGruppo.Items[k].ToString().Trim().Split('-')[0].Trim()),
                        cDallaSerie.Text, cAllaSerie.Text, 0,
                        cbSquadra.Text, false);
                    // In priority mode no Posizione column is added and nothing is appended apart
                    // from Gruppo, which is the last column in both modes.
                    if (k == 0)
                    {


                        for (int i = 2; i < ClassificaQuery.Columns.Count; i++)
                        {
                            if (ClassificaQuery.Columns[i].ColumnName.Length < 10)
                            {
                                string nomecol = ClassificaQuery.Columns[i].ColumnName;
                                Classifica.Columns.Add(nomecol);
                                continue;
                            }
                            if (ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattello" &&
                                ClassificaQuery.Columns[i].ColumnName.Substring(0, 9) != "Piattelli" &&
                               ClassificaQuery.Columns[i].ColumnName != "Progressivo" &&
                               ClassificaQuery.Columns[i].ColumnName != "Reiscrizione")
                            {
                                string nomecol = ClassificaQuery.Columns[i].ColumnName;
                                Classifica.Columns.Add(nomecol);
                            }
                        }
                        Classifica.Columns.Add("Gruppo");

                    }
                    for (int i = 0; i < ClassificaQuery.Rows.Count; i++)
                    {
                        DataRow newrow = Classifica.NewRow();
                        newrow[0] = (i + 1).ToString();
                        for (int y = 0; y < ClassificaQuery.Columns.Count; y++)
                        {
                            if (Classifica.Columns.Contains(ClassificaQuery.Columns[y].ColumnName))
                            {
                                newrow[ClassificaQuery.Columns[y].ColumnName] = ClassificaQuery.Rows[i][y].ToString().Trim();
                            }

                        }
                        newrow["Gruppo"] = cGruppo.Items[k].ToString().Trim().Split('-')[0].Trim();
                        Classifica.Rows.Add(newrow);
                    }

                }
            }

            var sel = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA CLASSIFICA','classifiche')";
            bool ok = MainWindow._controller.EseguiQueryGenerica(sel);
            Int32 versione = 0;
            sel = "select * from gestgaredb.versioningstampe where stampa = '" + ((bool)chFinale.IsChecked ? "eventsummary" : "resultsqualification") + "' order by id desc limit 0,1";
            var versioning = MainWindow._controller.EseguiQuery(sel);
            var note = "";
            if (versioning.Rows.Count > 0)
            {
                versione = Convert.ToInt32(versioning.Rows[0]["Versione"].ToString().Trim());
                var cercadifferenza = false;
                for (int i = 0; i < Classifica.Rows.Count; i++)
                {
                    var testo = "";
                    // The third field is each row's own group, not the selected group, since rows
                    // from several groups share one print.
                    testo = lAnno.Content + "|" + lGara.Content + "|" + Classifica.Rows[i]["Gruppo"].ToString().Trim() + "|";
                    for (int j = 0; j < Classifica.Columns.Count; j++)
                    {
                        testo = testo + Classifica.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                    }
                    sel = "select * from gestgaredb.versioningstamperiga where ID = " + versioning.Rows[0]["ID"].ToString().Trim() + " and Testo = '" + MainWindow._controller.Safe(testo) + "'";
                    var verifica = MainWindow._controller.EseguiQuery(sel);
                    if (verifica.Rows.Count == 0)
                    {
                        cercadifferenza = true;
                        break;
                    }
                }

                if (cercadifferenza)
                {
                    versione++;
                    InputBoxDialog inputDialog = new InputBoxDialog("Indicare Eventuali Note", "string");

                    inputDialog.ShowDialog();
                    note = InputBoxDialog.risultato;
                }
            }
            sel = "insert into gestgaredb.versioningstampe (Anno, gara, stampa, dataora, versione, note) values (" +
                  MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + " , '" + ((bool)chFinale.IsChecked ? "eventsummary" : "resultsqualification") + "', NOW()," +
                  versione.ToString() + ",'" + MainWindow._controller.Safe(note) + "')";
            ok = MainWindow._controller.EseguiQueryGenerica(sel);
            sel = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable Idstampa = MainWindow._controller.EseguiQuery(sel);
            sel = "select id from gestgaredb.versioningstampe order by id desc limit 0,1;";
            DataTable Idversioning = MainWindow._controller.EseguiQuery(sel);

            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                var versioningriga = "";
                versioningriga = lAnno.Content + "|" + lGara.Content + "|" + Classifica.Rows[i]["Gruppo"].ToString().Trim() + "|";
                // Version rows include every column, so they end with the group number twice. The
                // comparison above builds its text the same way.
                for (int j = 0; j < Classifica.Columns.Count; j++)
                {
                    versioningriga = versioningriga + Classifica.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                }
                sel = "insert into gestgaredb.versioningstamperiga values (" + Idversioning.Rows[0][0].ToString().Trim() + ", " + i.ToString() + " , '" + MainWindow._controller.Safe(versioningriga) + "')";
                MainWindow._controller.EseguiQueryGenerica(sel);
            }

            for (int i = 0; i < Classifica.Rows.Count; i++)
            {
                var testo = "";
                testo = lAnno.Content + "|" + lGara.Content + "|" + Classifica.Rows[i]["Gruppo"].ToString().Trim() + "|";
                // Print lines use the same group field but no mnclass suffix, numbered from 0
                // across all groups.
                for (int j = 0; j < Classifica.Columns.Count - 1; j++)
                {
                    testo = testo + Classifica.Rows[i][j].ToString().Trim().Replace('|', ' ') + "|";

                }
                ok = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + Idstampa.Rows[0][0].ToString() + ", " + i.ToString() + ", '" + MainWindow._controller.Safe(testo) + "')");
                if (!ok)
                {
                    MessageBox.Show("Errore nella generazione della stampa");
                    return;
                }
            }
            // Outside GiochiMediterraneo mode the "massive" print names are used; in that mode the
            // same versioned names and version id as a single ranking print are sent.
            Process newprocess = new Process();
            if (!MainWindow.glo.GiochiMediterraneo)
            {
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                newprocess.StartInfo.FileName = path;
                byte[] bytes = Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|" + (Programma.Rows[0][0].ToString().Trim() == "0" ? (chSocieta.IsChecked == false ? "classificheindmassive" : "classifichecsmassive") : "classificheprioritamassive") + "|" + logo + "||" + tipoStampa);
                newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);

                newprocess.Start();
            }
            else
            {
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                newprocess.StartInfo.FileName = path;
                byte[] bytes = Encoding.UTF8.GetBytes(Idstampa.Rows[0][0].ToString().Trim() + "|" + ((bool)chFinale.IsChecked ? "eventsummary" : "resultsqualification") + "|" + logo + "||" + tipoStampa+"|"+Idversioning.Rows[0][0].ToString().Trim());
                newprocess.StartInfo.Arguments = Convert.ToBase64String(bytes);

                newprocess.Start();

            }

        }
    }
}
