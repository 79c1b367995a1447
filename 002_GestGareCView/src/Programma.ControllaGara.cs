using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using GestGareC_Model;
using GestGareC_View.resx;
using GestGareC_Controller;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using GestGareC_View.MyUserControl;
using GestGareC_View;
using System.Windows.Media.TextFormatting;
using System.Data.SqlTypes;
using Key = System.Windows.Input.Key;
using MessageBox = System.Windows.MessageBox;
using System.ComponentModel;
using System.Data.Common;
using DataGrid = System.Windows.Controls.DataGrid;
using System.Globalization;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Programma.xaml
    /// </summary>

    public partial class Programma : Page, Interface1
    {
#if DOPPIONE // stesse classi compilate in Programma.ClassiDati.cs
        public class Item
        {
            public string Description { get; set; }

            public bool IsSelected { get; set; }
        }

        public class MyItem
        {
            public string Nome { get; set; }
            public bool IsSelected { get; set; }
        }

        public class Elemento
        {
            public string Nome { get; set; }
        }
#endif

        /// <summary>
        /// Returns the trimmed text as an invariant-culture integer literal, or the SQL keyword
        /// NULL when it does not parse, so only digits or NULL reach the concatenated queries.
        /// Empty or null input gives NULL, so a condition like "Anno = NULL" matches no rows.
        /// </summary>
        private static string SoloNumero(string testo)
        {
            long numero;
            // Leading and trailing spaces are accepted and dropped; thousands separators, decimals
            // and values beyond the range of long make the parse fail and yield NULL.
            if (long.TryParse((testo ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out numero))
                return numero.ToString(CultureInfo.InvariantCulture);
            return "NULL";
        }

        /// <summary>
        /// Fills the category, qualification and special-class lists from their lookup tables. The
        /// category and qualification grids get a checkbox column bound to Item.IsSelected and a
        /// text column bound to Description. Columns are added on every call, so a second call
        /// would duplicate them.
        /// </summary>
        private void _00_caricaCategorie()
        {
            listCategorie.Items.Clear();
            string elemento;
            DataTable dtbthis = MainWindow._controller.EseguiQuery("SELECT Codice, Descrizione FROM TABCATEGORIE order by Sequenza"); ;
            Elementi = new ObservableCollection<Elemento>();
            DataGridCheckBoxColumn checkBoxColumn = new DataGridCheckBoxColumn();
            checkBoxColumn.Header = "Sel.";
            checkBoxColumn.Binding = new System.Windows.Data.Binding("IsSelected");

            DataGridTextColumn textColumn = new DataGridTextColumn();
            textColumn.Header = "Categoria";
            textColumn.Binding = new System.Windows.Data.Binding("Description");
            dgCat.Columns.Add(checkBoxColumn);
            dgCat.Columns.Add(textColumn);

            for (int x = 0; x < dtbthis.Rows.Count; x++)
            {
                // Each entry has the form "Codice - Descrizione". Other code splits on '-' to
                // recover the code, so the code part must not itself contain a dash.
                elemento = dtbthis.Rows[x][0].ToString().Trim() + " - " + dtbthis.Rows[x][1].ToString().Trim();
                Elemento item = new Elemento { Nome = elemento };
                Elementi.Add(item);
                // The grid holds its own Item objects, separate from the Elemento list, and
                // selection is read only from the grid items.
                dgCat.Items.Add(new Item { IsSelected = false, Description = elemento });
            }
            listCategorie.ItemsSource = Elementi;

            // Qualifications with no Sequenza sort after the others, because they are given 999.
            dtbthis = MainWindow._controller.EseguiQuery("SELECT Codice, Descrizione FROM TABQUALIFICHE order by IF(Sequenza is null, 999,Sequenza)");
            checkBoxColumn = new DataGridCheckBoxColumn();
            checkBoxColumn.Header = "Sel.";
            checkBoxColumn.Binding = new System.Windows.Data.Binding("IsSelected");

            textColumn = new DataGridTextColumn();
            textColumn.Header = "Qualifica";
            textColumn.Binding = new System.Windows.Data.Binding("Description");
            dgQual.Columns.Add(checkBoxColumn);
            dgQual.Columns.Add(textColumn);

            // A new collection is needed here because the previous one is still bound to
            // listCategorie; clearing it would empty the category list.
            Elementi = new ObservableCollection<Elemento>();
            Elementi.Clear();
            for (int x = 0; x < dtbthis.Rows.Count; x++)
            {
                elemento = dtbthis.Rows[x][0].ToString().Trim() + " - " + dtbthis.Rows[x][1].ToString().Trim();
                Elementi.Add(new Elemento { Nome = elemento });
                dgQual.Items.Add(new Item { IsSelected = false, Description = elemento });
            }
            listQualifiche.ItemsSource = Elementi;

            dtbthis = MainWindow._controller.EseguiQuery("SELECT Codice, Descrizione FROM TABCLASPECIALI order by Codice");
            Elementi = new ObservableCollection<Elemento>();
            Elementi.Clear();
            // "Nessuna" is always index 0, so the special-class entries would start at index 1.
            // This loop fills only listClaSpe, not this combo.
            cbClaSpePremi.Items.Add("Nessuna");
            cbClaSpePremi.SelectedIndex = 0;
            for (int x = 0; x < dtbthis.Rows.Count; x++)
            {
                elemento = dtbthis.Rows[x][0].ToString().Trim() + " - " + dtbthis.Rows[x][1].ToString().Trim();
                Elementi.Add(new Elemento { Nome = elemento });
            }
            listClaSpe.ItemsSource = Elementi;



        }

        private string cercanumerogara()
        {
            return MainWindow._controller.CercaUltimaGara(DateTime.Now.ToString("yyyy"));

        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Blocks any typed text that contains a non-digit, so signs and decimal separators cannot
        /// be typed. Pasted text does not go through this handler.
        /// </summary>
        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text) || (e.Text).Contains(" ");
        }

        /// <summary>
        /// Space is handled separately because PreviewTextInput does not fire for the space key in
        /// a TextBox.
        /// </summary>
        private void NumericTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// The order of arrayOpzioni and arrayFitasc is significant. Validation reads cOpzioni item
        /// 1 as the daily-participation flag and cFitasc item 0 as the FITASC flag, so moving an
        /// entry changes what is checked.
        /// </summary>
        private void DefinisceOpzioni()
        {
            cModalita.Items.Add(new ComboBoxItem { Content = "1 - Scorrere" });
            cModalita.Items.Add(new ComboBoxItem { Content = "2 - Sorteggio" });

            arrayOpzioni[0] = "Iscritti 2° Giorno";
            arrayOpzioni[1] = "Partecipazione Giornaliera";
            arrayOpzioni[2] = "Reintegro";
            arrayOpzioni[3] = "Premi Netti";
            arrayOpzioni[4] = "Reiscritti con più posizioni in classifica";
            arrayOpzioni[5] = "Mattina/Pomeriggio";
            arrayOpzioni[6] = "Shooting Data";
            arrayOpzioni[7] = "Make a Break";

            List<MyItem> elencoOpzioni = new List<MyItem>();
            // The bound of 8 must match the number of entries assigned to arrayOpzioni above.
            for (int i = 0; i < 8; i++)
                elencoOpzioni.Add(new MyItem { Nome = arrayOpzioni[i], IsSelected = false });
            cOpzioni.ItemsSource = elencoOpzioni;

            cModogara.Items.Add(new ComboBoxItem { Content = "I - Individuale" });
            cModogara.Items.Add(new ComboBoxItem { Content = "S - Squadre" });
            cModogara.Items.Add(new ComboBoxItem { Content = "P - A Squadre Prefissate" });
            cModogara.Items.Add(new ComboBoxItem { Content = "X - Mixed Team" });
            cModogara.Text = "I - Individuale";

            string str = "Select * from gestgaredb.competitiontype order by id";
            DataTable dtclassificazione = MainWindow._controller.EseguiQuery(str);
            for (int i = 0; i < dtclassificazione.Rows.Count; i++)
            {
                cClassificazionegara.Items.Add(dtclassificazione.Rows[i][0].ToString().Trim() + " - " + dtclassificazione.Rows[i][1].ToString().Trim());
            }

            List<MyItem> elencoOpzTipoGara = new List<MyItem>
            {
                new MyItem { Nome = "Spare item", IsSelected = false },
                new MyItem { Nome = "Classifica Presunta", IsSelected = false },
                new MyItem { Nome = "FU Nuova Formula", IsSelected = false }
            };
            cOpztipogara.ItemsSource = elencoOpzTipoGara;

            arrayFitasc[0] = "FITASC";
            arrayFitasc[1] = "Stampa Statino FITASC";
            arrayFitasc[2] = "Batteria Tiratori < 6";
            arrayFitasc[3] = "Gara Tripletto PC";
            arrayFitasc[4] = "FITAGara Doppietto PC";

            List<MyItem> elencoFitasc = new List<MyItem>();
            // The bound of 5 must match the number of entries assigned to arrayFitasc above.
            for (int i = 0; i < 5; i++)
                elencoFitasc.Add(new MyItem { Nome = arrayFitasc[i], IsSelected = false });
            cFitasc.ItemsSource = elencoFitasc;

            cTipogara.Items.Add(new ComboBoxItem { Content = "N - Nazionale" });
            cTipogara.Items.Add(new ComboBoxItem { Content = "I - Internazionale" });
            cTipogara.Text = "N - Nazionale";
        }


        /// <summary>
        /// Validates the form, writes it, and only then checks the team criteria. The check runs
        /// after the write, so a team competition can be saved without criteria, with a warning
        /// only. The global year and competition are updated only on success.
        /// </summary>
        private void bMemorizza_Click(object sender, RoutedEventArgs e)
        {
            if (_01_ControllaGara(tAnno.Text, tGara.Text))
            {
                if (_01_ScriviGara(tAnno.Text, tGara.Text))
                {
                    // The mode is the letter before the first '-' of the combo text, for example
                    // "S - Squadre" gives "S".
                    if (cModogara.Text.Split('-')[0].Trim() == "S")
                    {
                        string str = "SELECT * FROM gestgaredb.criterisquadre where Anno = " + SoloNumero(tAnno.Text) +
                        " and Gara = " + SoloNumero(tGara.Text);

                        DataTable dtb = MainWindow._controller.EseguiQuery(str);
                        if (dtb.Rows.Count == 0)
                            MessageBox.Show("Attenzione, i dati sono stati memorizzati ma non sono stati inseriti i CRITERI SQUADRE");

                    }

                    MessageBox.Show("Memorizzazione avvenuta correttamente");
                    // Convert.ToInt32 throws on a non-numeric year or number. Validation does not
                    // check these two fields.
                    MainWindow.glo.anno = Convert.ToInt32(tAnno.Text);
                    MainWindow.glo.gara = Convert.ToInt32(tGara.Text);
                    MainWindow.aggiorna_tree = 1;
                }
            }
        }
        private void bLeggi_Click(object sender, RoutedEventArgs e)
        {
            _01_LeggiGara(tAnno.Text, tGara.Text);
        }

        /// <summary>
        /// Deletes one criteria group: groups, header, then rows, each filtered by criterion ID and
        /// group ID. It does nothing when no group is selected. If tIdCriterio is empty, SoloNumero
        /// yields NULL and no rows match.
        /// </summary>
        private void _01_CancellaGruppoCriterio()
        {
            if (tGruppoCriterio.Text == "")
                return;

            string queryElimina = "delete FROM gestgaredb.criteri_catqua_gruppi where IdCriterio = " + SoloNumero(tIdCriterio.Text)
                + " and IdCriterioTestata = " + SoloNumero(tGruppoCriterio.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete FROM gestgaredb.criteri_catqua_testata where IdCriterio = " + SoloNumero(tIdCriterio.Text)
                + " and IdCriterioTestata = " + SoloNumero(tGruppoCriterio.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete from gestgaredb.criteri_catqua_righe where IdCriterio = " + SoloNumero(tIdCriterio.Text)
                + " and IdCriterioTestata = " + SoloNumero(tGruppoCriterio.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);
        }

        /// <summary>
        /// Removes a group of a fixed-team criterion. The internal criterion ID is read from the
        /// first column of the criterisquadreprefissate row for the current global year and
        /// competition. If that row is missing, nothing is deleted.
        /// </summary>
        private void _01_CancellaGruppoCriterioPrefissate()
        {
            if (tGruppoCriterioPrefissate.Text == "")
                return;

            string query = "select * FROM gestgaredb.criterisquadreprefissate where Anno = " + MainWindow.glo.anno.ToString()
                + " and Gara = " + MainWindow.glo.gara.ToString() + " and IDCriterio = " + SoloNumero(tIdCriterioPrefissate.Text);
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            if (dt.Rows.Count == 0)
                return;

            string queryElimina = "delete FROM gestgaredb.criterisquadreprefissate_gruppi where IdCriterio = " + SoloNumero(dt.Rows[0][0].ToString())
                + " and IDTestata = " + SoloNumero(tGruppoCriterioPrefissate.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete FROM gestgaredb.criterisquadreprefissate_testata where IdCriterio = " + SoloNumero(dt.Rows[0][0].ToString())
                + " and IDTestata = " + SoloNumero(tGruppoCriterioPrefissate.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete from gestgaredb.criterisquadreprefissate_catqua where IdCriterio = " + SoloNumero(dt.Rows[0][0].ToString())
                + " and IDTestata = " + SoloNumero(tGruppoCriterioPrefissate.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);
        }

        private void _01_PulisciCriteri()
        {
            tIdCriterio.Text = "";
            tNumeroComponenti.Text = "";
            tNumeroMinimoQualifiche.Text = "";
            tGruppoCriterio.Text = "";
            tMinimoCriteri.Text = "";
            tMassimoCriteri.Text = "";
            dtgruppicriteri.Rows.Clear();
            tDescrizioneCriterioSquadra.Text = "";

            // Both loops start at 1, so the first row and the first column are never reset.
            // Containers are null for rows that are not realised (virtualised), so those cells
            // keep their colour until they are regenerated.
            for (int rows = 1; rows < dgCatQuaCriteri.Items.Count; rows++)
            {
                DataRowView rowView = (DataRowView)dgCatQuaCriteri.Items[rows];
                for (int i = 1; i < dgCatQuaCriteri.Columns.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(rows);
                    if (row != null)
                    {
                        DataGridCell cell = GetCellIndex(row, i);
                        cell.Background = Brushes.White;
                    }
                }
            }
        }
        private void _01_PulisciGruppoCriteriPrefissate()
        {
            tIdCriterioPrefissate.Text = "";
            tGruppoCriterioPrefissate.Text = "";
            tMinimoCriteriPrefissate.Text = "";
            tMassimoCriteriPrefissate.Text = "";
            dtgruppicriteriprefissate.Rows.Clear();
            tDescrizioneCriterioSquadraPrefissate.Text = "";

            for (int rows = 1; rows < dgCatQuaCriteriPrefissate.Items.Count; rows++)
            {
                DataRowView rowView = (DataRowView)dgCatQuaCriteriPrefissate.Items[rows];
                for (int i = 1; i < dgCatQuaCriteriPrefissate.Columns.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(rows);
                    if (row != null)
                    {
                        DataGridCell cell = GetCellIndex(row, i);
                        cell.Background = Brushes.White;
                    }
                }
            }
        }
        private void _01_PulisciGruppoCriteri()
        {
            tGruppoCriterio.Text = "";
            tMinimoCriteri.Text = "";
            tMassimoCriteri.Text = "";
            dtgruppicriteri.Rows.Clear();
            tDescrizioneCriterioSquadra.Text = "";

            for (int rows = 1; rows < dgCatQuaCriteri.Items.Count; rows++)
            {
                DataRowView rowView = (DataRowView)dgCatQuaCriteri.Items[rows];
                for (int i = 1; i < dgCatQuaCriteri.Columns.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(rows);
                    if (row != null)
                    {
                        DataGridCell cell = GetCellIndex(row, i);
                        cell.Background = Brushes.White;
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the child tables first and the criterisquadre row last, all keyed by the same
        /// ID.
        /// </summary>
        private void _01_CancellaCriterio()
        {
            if (tIdCriterio.Text == "")
                return;

            string queryElimina = "delete FROM gestgaredb.criteri_catqua_gruppi where IdCriterio = " + SoloNumero(tIdCriterio.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete FROM gestgaredb.criteri_catqua_testata where IdCriterio = " + SoloNumero(tIdCriterio.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete from gestgaredb.criteri_catqua_righe where IdCriterio = " + SoloNumero(tIdCriterio.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete from gestgaredb.criterisquadre where ID = " + SoloNumero(tIdCriterio.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);
        }

        /// <summary>
        /// The lookup must run before the delete of criterisquadreprefissate, because the child
        /// tables are keyed by the ID read from that row. Reversing the order leaves nothing to
        /// read.
        /// </summary>
        private void _01_CancellaCriterioPrefissate()
        {
            if (tIdCriterioPrefissate.Text == "")
                return;

            string query = "select * FROM gestgaredb.criterisquadreprefissate where Anno = " + MainWindow.glo.anno.ToString()
                    + " and Gara = " + MainWindow.glo.gara.ToString() + " and IDCriterio = " + SoloNumero(tIdCriterioPrefissate.Text);

            DataTable dt = MainWindow._controller.EseguiQuery(query);



            string queryElimina = "delete FROM gestgaredb.criterisquadreprefissate where Anno = " + MainWindow.glo.anno.ToString()
                + " and Gara = " + MainWindow.glo.gara.ToString() + " and IDCriterio = " + SoloNumero(tIdCriterioPrefissate.Text);
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete from gestgaredb.criterisquadreprefissate_testata where IDCriterio = " + SoloNumero(dt.Rows[0][0].ToString());
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete from gestgaredb.criterisquadreprefissate_gruppi where IDCriterio = " + SoloNumero(dt.Rows[0][0].ToString());
            MainWindow._controller.EseguiQueryGenerica(queryElimina);

            queryElimina = "delete from gestgaredb.criterisquadreprefissate_catqua where IDCriterio = " + SoloNumero(dt.Rows[0][0].ToString());
            MainWindow._controller.EseguiQueryGenerica(queryElimina);
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure with a message. Any
        /// exception is logged and treated as a failure.
        /// </summary>
        private bool _01_ControllaGara(string Anno, string Gara)
        {

            try
            {
                if (cSpecialita.Text == "")
                {
                    System.Windows.MessageBox.Show("Specialità non inserita");
                    return false;
                }

                if (tDenominazione1.Text.Trim() == "")
                {
                    System.Windows.MessageBox.Show("Descrizione non inserita");
                    return false;
                }
                if (tLocalita.Text.Trim() == "")
                {
                    System.Windows.MessageBox.Show("Località non inserita");
                    return false;
                }

                int piattellIndiv = 0;
                xBool = Int32.TryParse(tPiattelli_Ind.Text.ToString().Trim(), out piattellIndiv);
                // A failed parse also leaves 0 here, so non-numeric text is reported as not
                // entered.
                if (piattellIndiv == 0)
                {
                    System.Windows.MessageBox.Show("Numero piattelli non inseriti");
                    return false;
                }

                int partgio = 0;
                // Item 1 of cOpzioni is "Partecipazione Giornaliera", used below as the
                // daily-participation flag.
                MyItem item = (MyItem)cOpzioni.Items[1];

                if (item.IsSelected)
                    partgio = 1;
                bool isParsable;
                Decimal piattelliIndiv;

                // The clay-target total must be a whole multiple of the targets per series. For
                // example, 200 targets with 25 per series gives 8 series, while 210 gives 8.4 and
                // is rejected. This parse uses the current culture.
                isParsable = Decimal.TryParse(tPiattelli_Ind.Text, out piattelliIndiv);

                if (isParsable)
                {
                    Decimal serieGar;
                    // A series value of 0 parses, and the division then throws. The catch block
                    // reports that as a failed validation.
                    isParsable = Decimal.TryParse(tPiattelliSerie.Text, out serieGar);
                    if (isParsable)
                    {
                        Decimal totaleSerie = (piattelliIndiv / serieGar);
                        if ((int)Math.Round(totaleSerie) != totaleSerie)
                        {
                            System.Windows.MessageBox.Show("Totale Piattelli errato");
                            tPiattelli_Ind.Text = "";
                            return false;
                        }
                        else
                        {
                            // The derived series total is written back to the form before the
                            // remaining checks, so it changes even if validation later fails.
                            tTotale_Serie.Text = totaleSerie.ToString().Trim();
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Indicare la specialità!");
                        return false;
                    }
                }

                int n = 0;
                int piaSerie = 0;
                bool primo = true;
                // Without the flag, every numeric cell of the day grid is summed. With the flag,
                // every numeric cell must equal the first value seen on row 0. For example, days 4
                // and 4 sum to 8, which must match the series total.
                for (int i = 0; i < dgSerie.Items.Count; i++)
                {
                    DataRowView data = (DataRowView)dgSerie.Items[i];

                    for (int j = 0; j < data.Row.ItemArray.Length; j++)
                    {

                        piattellIndiv = 0;
                        xBool = Int32.TryParse(data.Row.ItemArray[j].ToString().Trim(), out piaSerie);
                        if (xBool)
                        {
                            if (partgio == 0)
                            {
                                n += piaSerie;
                            }
                            else
                            {
                                if (i == 0 && primo)
                                {
                                    n = piaSerie;
                                    primo = false;
                                }
                                if (piaSerie != n)
                                {
                                    System.Windows.MessageBox.Show("Gara a partecipazione giornaliera. Tutti i giorni devono avere lo stesso numero di serie");
                                    return false;
                                }
                            }
                        }
                    }


                }
                xBool = Int32.TryParse(tTotale_Serie.Text, out piattellIndiv);
                // A non-numeric total leaves 0 here, so it then matches only an empty day grid.
                if (piattellIndiv != n)
                {
                    System.Windows.MessageBox.Show("Serie per giorno non coerenti con totale serie");
                    return false;
                }


                piattellIndiv = 0;
                xBool = Int32.TryParse(tPiattelliSerie.Text.ToString().Trim(), out piattellIndiv);
                if (piattellIndiv == 0)
                {
                    System.Windows.MessageBox.Show("Numero piattelli serie non inseriti");
                    return false;
                }

                // A null source and an empty source are both treated as "rotation not done".
                if (dgRotazione.ItemsSource == null)
                {
                    System.Windows.MessageBox.Show("Rotazione campi non effettuato.");
                    return false;
                }
                if (dgRotazione.ItemsSource != null)
                {
                    if (dgRotazione.Items.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Rotazione campi non effettuato.");
                        return false;
                    }
                }

                isParsable = false;
                foreach (Object t in dgCat.Items)
                {
                    // dgCat contains only Item objects added at load time; any other type would
                    // make element null.
                    var element = t as Item;
                    if (element.IsSelected)
                    {
                        isParsable = true;
                    }

                }

                if (isParsable == false)
                {
                    System.Windows.MessageBox.Show("Indicare le categorie.");
                    return false;
                }

                if (cTipogara.SelectedIndex < 0)
                {
                    System.Windows.MessageBox.Show("Indicare il tipo gara");
                    return false;
                }
                if (cModogara.SelectedIndex < 0)
                {
                    System.Windows.MessageBox.Show("Indicare se Individuale o a Squadre");
                    return false;
                }
                if (cModalita.SelectedIndex < 0)
                {
                    System.Windows.MessageBox.Show("Indicare se sorteggio o scorrere");
                    return false;
                }
                if (cClassificazionegara.SelectedIndex < 0)
                {
                    System.Windows.MessageBox.Show("Indicare Classificazione Gara");
                    return false;
                }


                string c = tNpos.Text.Trim();
                if (c != "")
                {
                    int intVal;
                    xBool = Int32.TryParse(c, out intVal);
                    // A non-numeric value parses to 0, so it passes both checks. Positions 1 to 5
                    // require the FITASC flag, which is cFitasc item 0.
                    if (intVal > 5)
                    {
                        System.Windows.MessageBox.Show("Numero posizioni Fitasc troppo elevato");
                        return false;
                    }

                    if (intVal != 0)
                    {

                        item = (MyItem)cFitasc.Items[0];
                        {



                            if (item.IsSelected == false)
                            {
                                System.Windows.MessageBox.Show("E' stato inserito il numero posizioni Fitasc senza precisare che è una gara Fitasc");
                                return false;
                            }
                        }
                    }



                }

                return true;

            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Programma", "_01_ControllaGara", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds the selection string from the cells coloured blue, skipping the first row and
        /// column. Each selection is "header;rowKey|", where the header comes from row 0 and the
        /// row key from column 0. Only the exact Brushes.Blue instance counts. A row with no
        /// realised container is brought into view before its cells are read.
        /// </summary>
        private bool _01_ScriviDettaglioPremio(string id)
        {
            string sel = "";
            for (int i = 1; i < dgCatQuaPremi.Items.Count; i++)
            {
                DataRowView rows = (DataRowView)dgCatQuaPremi.Items[i];
                for (int j = 1; j < dgCatQuaPremi.Columns.Count; j++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row == null)
                    {
                        dgCatQuaPremi.ScrollIntoView(dgCatQuaPremi.Items[i]);
                        dgCatQuaPremi.UpdateLayout();
                        row = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(i);
                    }
                    DataGridCell cell = GetCellIndex(row, j);
                    if (cell.Background == Brushes.Blue)
                    {
                        DataRowView rows2 = (DataRowView)dgCatQuaPremi.Items[0];
                        // Example: header "A" on a row keyed "J" adds "A;J|". The string ends with
                        // a trailing "|", and it is empty when nothing is selected.
                        sel = sel + rows2.Row.ItemArray[j].ToString().Trim() + ";" + rows.Row.ItemArray[0].ToString().Trim() + "|";
                    }
                }
            }
            DataTable DT = new System.Data.DataTable();
            DT.Columns.Add("IDPremi");
            DT.Columns.Add("Selezioni");
            DataRow newDataRow = DT.NewRow();
            newDataRow[0] = id;
            newDataRow[1] = sel;
            DT.Rows.Add(newDataRow);
            if (MainWindow._controller._01C_ScriviCatQuaPremio(DT) == false)
            {
                System.Windows.MessageBox.Show("Errore nel salvataggio delle categorie e qualifiche");
                return false;
            }
            else
            {
                string stampa;
                DataTable DT1 = new System.Data.DataTable();
                DT1.Columns.Add("IDPremi");
                DT1.Columns.Add("Premi");
                // The last item is skipped; with an editable grid that is the new-item placeholder
                // row, not a data row.
                for (int i = 0; i < dgDettaglioPremio.Items.Count - 1; i++)
                {
                    stampa = "";
                    DataRowView rows = (DataRowView)dgDettaglioPremio.Items[i];
                    // Each line is "key|amount". Commas become dots so an amount such as "12,50"
                    // is stored as "12.50".
                    stampa = stampa + rows.Row.ItemArray[0].ToString().Trim() + "|" + rows.Row.ItemArray[1].ToString().Replace(",", ".");

                    DataRow newDataRow1 = DT1.NewRow();
                    newDataRow1[0] = id;
                    newDataRow1[1] = stampa;
                    DT1.Rows.Add(newDataRow1);
                }

                if (MainWindow._controller._01C_ScriviImportiPremio(DT1) == false)
                {
                    System.Windows.MessageBox.Show("Errore nel salvataggio degli importi");
                    return false;
                }
                else
                {
                    // The prize list is refreshed only after both writes succeed.
                    _01_ElencoPremi();
                    return true;
                }

            }
        }

        /// <summary>
        /// Lists the prizes for the year and competition shown on screen, not the global ones.
        /// Reserved groups are shown as tree nodes, one child per prize description. Missing year
        /// or number leaves the tree as it was.
        /// </summary>
        private void _01_ElencoPremi()
        {
            if (tAnno.Text == "" || tGara.Text == "")
                return;
            tvPremiRiservati.Items.Clear();
            string str = "Select Id, Gruppo as 'Gr', Descrizione, Numero_Premi 'Numero', Importo_Lordo 'Importo', Riservato 'Ris'  from gestgaredb.premi where Anno = " +
                SoloNumero(tAnno.Text) + " and Gara = " + SoloNumero(tGara.Text) + " order by Riservato, Gruppo";

            DataTable dtpremi = MainWindow._controller.EseguiQuery(str);

            // Both grids share one DataView, so sorting or filtering in one also affects the
            // other.
            dgElencoPremi.ItemsSource = dtpremi.DefaultView;
            dgElencoPremi2.ItemsSource = dtpremi.DefaultView;
            str = "Select GruppoPremioRiservato from gestgaredb.premi where Anno = " +
                SoloNumero(tAnno.Text) + " and Gara = " + SoloNumero(tGara.Text) + " and Riservato = 'S' group by GruppoPremioRiservato order by GruppoPremioRiservato";

            DataTable dt = MainWindow._controller.EseguiQuery(str);

            for (int i = 0; i < dt.Rows.Count; i++)
            {

                TreeViewItem treeItem = crea_tree(tvPremiRiservati, "Gruppo Premi Riservati " + dt.Rows[i][0].ToString().Trim(),
                dt.Rows[i][0].ToString().Trim());

                str = "select * from gestgaredb.premi where Anno = " + SoloNumero(tAnno.Text) + " and Gara = " + SoloNumero(tGara.Text) + " and Riservato = 'S' and " +
                    "GruppoPremioRiservato = " + SoloNumero(dt.Rows[i][0].ToString());

                DataTable dt1 = MainWindow._controller.EseguiQuery(str);
                for (int i1 = 0; i1 < dt1.Rows.Count; i1++)
                {
                    crea_sub_tree(treeItem, dt1.Rows[i1]["Descrizione"].ToString().Trim(), dt.Rows[i][0].ToString().Trim());
                }
            }

        }

        private void modogara_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void modogara_DropDownClosed(object sender, EventArgs e)
        {
            // The individual mode (index 0) hides the options panel and the team modes (index 1
            // and 2) show it. Other modes leave it in its current state.
            switch (cModogara.SelectedIndex)
            {
                case 0:
                    opzindsquad.Visibility = Visibility.Hidden;
                    break;
                case 1:
                    opzindsquad.Visibility = Visibility.Visible;
                    break;
                case 2:
                    opzindsquad.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void tData_Inizio_LostFocus(object sender, RoutedEventArgs e)
        {
            _00_gridSerie();
        }
    }

}
