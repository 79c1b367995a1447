/*
 * Code-behind for a WPF page that fills selection lists and grids from the competition database
 * and produces registration reports for the year and competition held in MainWindow.glo. The
 * populate methods run SQL through MainWindow._controller.EseguiQuery and load result rows into
 * combo boxes, many as "code - description" text whose code part is later split off and used as a
 * filter value. The summary grids come from pivot queries: a first query lists the categories
 * present, then one SUM(CASE ...) column per category is spliced into a WITH ROLLUP query whose
 * grand-total row is labelled 'TOTALE GENERALE'. The registrant list is either bound to a grid on
 * screen or, for external printing, written as a StampeTestata header plus pipe-delimited
 * stamperiga rows, whose header id and sort order are passed Base64-encoded to a program named in
 * an ini file.
 */
using System;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Stampe.xaml
    /// </summary>

    public partial class Stampe : Page
    {
        /// <summary>
        /// Fills two fixed option lists: cOrdinamento2 gets eight sort labels, and cSelezioneCampi
        /// gets 24 MyItem entries, each a field name, an initial checked state and a Lunghezza
        /// width; seven entries start checked, and the order of the Add calls is the order shown to
        /// the user.
        /// </summary>
        private void popolaselezionecampi()
        {
            // ordinamento
            cOrdinamento2.Items.Add("Progressivo");
            cOrdinamento2.Items.Add("Cognome Nome");
            cOrdinamento2.Items.Add("Categoria e Qualifica");
            cOrdinamento2.Items.Add("Nazione");
            cOrdinamento2.Items.Add("Squadra");
            cOrdinamento2.Items.Add("Gruppo Sorteggio");
            cOrdinamento2.Items.Add("Mattina/Pomeriggio");
            cOrdinamento2.Items.Add("Giorno Iscrizione");

            cSelezioneCampi.Items.Add(new MyItem { Nome = "Progressivo", IsSelected = false, Lunghezza = 3 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Reiscrizione", IsSelected = false, Lunghezza = 1 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Cognome_Nome", IsSelected = true, Lunghezza = 30 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Codice_Tiratore", IsSelected = true, Lunghezza = 10 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Tessera", IsSelected = true, Lunghezza = 10 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Data_Nascita", IsSelected = false, Lunghezza = 10 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Squadra", IsSelected = false, Lunghezza = 20 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Cat_Squadra", IsSelected = false, Lunghezza = 1 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Nazione", IsSelected = false, Lunghezza = 3 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Categoria", IsSelected = true, Lunghezza = 1 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Qualifica", IsSelected = true, Lunghezza = 2 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Importo_Iscrizione", IsSelected = false, Lunghezza = 6 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Fucile", IsSelected = false, Lunghezza = 10 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Cartucce", IsSelected = false, Lunghezza = 10 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Calibro", IsSelected = false, Lunghezza = 3 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Importo_Servizio_Campo", IsSelected = false, Lunghezza = 6 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Societa", IsSelected = true, Lunghezza = 30 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Pettorale", IsSelected = true, Lunghezza = 3 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Regione", IsSelected = false, Lunghezza = 20 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Posizione", IsSelected = false, Lunghezza = 3 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "Sesso", IsSelected = false, Lunghezza = 1 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "GruppoSorteggio", IsSelected = false, Lunghezza = 15 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "MatPom", IsSelected = false, Lunghezza = 6 });
            cSelezioneCampi.Items.Add(new MyItem { Nome = "GiornoIsc", IsSelected = false, Lunghezza = 6 });

        }
        /// <summary>
        /// Loads the distinct bib numbers of the current competition into both range combos, so
        /// that From and To offer the same sorted list.
        /// </summary>
        private void popolapettorali()
        {
            // When bibNumber is false the value is Pettorale from batterie_posizione; otherwise it
            // is bibnumber from iscrizioni, matched to the position row on year, competition,
            // Progressivo and reiscrizione. Both branches keep only series '1' and Pettorale > 0.
            if (MainWindow.glo.bibNumber == false)
            {
                // Pettorali
                string query = @"SELECT b.Pettorale FROM gestgaredb.batterie a, gestgaredb.batterie_posizione b where a.ID = b.IdBatteria and 
                a.Anno = " + MainWindow.glo.anno.ToString().Trim()
                    + " and a.Gara = " + MainWindow.glo.gara.ToString()
                    + " and Pettorale > 0 and Serie = '1' group by b.Pettorale order by b.Pettorale";
                // GROUP BY makes each value appear once, and ORDER BY fixes the list order used by
                // the two default selections below.
                DataTable dt = MainWindow._controller.EseguiQuery(query);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    cDaPettorale.Items.Add(dt.Rows[i][0].ToString().Trim());
                    cAPettorale.Items.Add(dt.Rows[i][0].ToString().Trim());
                }
                // From starts at the first value, but only when the list is not empty.
                if (cDaPettorale.Items.Count > 0) cDaPettorale.SelectedIndex = 0;
                // To starts at the last value; on an empty list this sets -1, which leaves the
                // combo with no selection instead of failing.
                cAPettorale.SelectedIndex = cAPettorale.Items.Count - 1;
            }
            else
            {
                // Pettorali
                 string query = @"SELECT c.bibnumber FROM gestgaredb.batterie a, gestgaredb.batterie_posizione b, gestgaredb.iscrizioni c where a.ID = b.IdBatteria and 
                a.Anno = " + MainWindow.glo.anno.ToString().Trim()
                    + " and a.Gara = " + MainWindow.glo.gara.ToString()
                    + @" and Pettorale > 0 and Serie = '1' and a.anno = c.anno and a.gara = c.gara and 
                b.Progressivo = c.progressivo and b.reiscrizione = c.reiscrizione group by c.bibnumber order by c.bibnumber";
                DataTable dt = MainWindow._controller.EseguiQuery(query);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    cDaPettorale.Items.Add(dt.Rows[i][0].ToString().Trim());
                    cAPettorale.Items.Add(dt.Rows[i][0].ToString().Trim());
                }
                // Same defaults as the other branch: From on the first value, To on the last, or
                // no selection when the list is empty.
                if (cDaPettorale.Items.Count > 0) cDaPettorale.SelectedIndex = 0;
                cAPettorale.SelectedIndex = cAPettorale.Items.Count - 1;
            }
        }
        // carica la squadra di appartenenza
        // le squadre
        private void popolateam()
        {
            // Each distinct team and team category pair becomes one entry of the form "Squadra -
            // Cat_Squadra", sorted by team, then category.
            string query2 = @"SELECT CONCAT(a.Squadra, ' - ',a.Cat_Squadra) 'Squadra' FROM gestgaredb.iscrizioni a where 
                a.Anno = " + MainWindow.glo.anno.ToString().Trim()
                    + " and a.Gara = " + MainWindow.glo.gara.ToString()
                    + " group by a.Squadra, a.Cat_Squadra order by a.Squadra, a.Cat_Squadra";
            DataTable dt2 = MainWindow._controller.EseguiQuery(query2);
            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                cSquadraPettorale.Items.Add(dt2.Rows[i][0].ToString().Trim());
            }
        }
        /// <summary>
        /// Builds the field-selection grid and the officials' field combo from the field list that
        /// LeggiGaraDettagli returns for the current competition.
        /// </summary>
        private void popolacampi()
        {
            DataTable dtGara = new DataTable();
            DataTable dtBatDistanza = new DataTable();
            DataTable dtCampiOrdine = new DataTable();

            // Prelevo solo categoria e qualifica presenti nella gara corrente
            bool rc = MainWindow._controller.LeggiGaraDettagli(
                MainWindow.glo.anno.ToString(),
                MainWindow.glo.gara.ToString(),
                ref dtGara,
                ref dtCampiOrdine,
                ref dtBatDistanza);
            // Elementi is replaced on each call, so it holds only the fields loaded here.
            Elementi = new ObservableCollection<Elemento>();

            DataGridCheckBoxColumn checkBoxColumn = new DataGridCheckBoxColumn();
            checkBoxColumn.Header = "Sel.";
            checkBoxColumn.Binding = new Binding("IsSelected");

            DataGridTextColumn textBoxColumn = new DataGridTextColumn();
            textBoxColumn.Header = "Campo";
            textBoxColumn.Binding = new Binding("Description");

            // Columns are appended, not replaced, so calling this method a second time would add a
            // second pair of columns.
            dgCampiStatino.Columns.Add(checkBoxColumn);
            dgCampiStatino.Columns.Add(textBoxColumn);

            // Column 1 of each dtCampiOrdine row holds the field name; every field starts
            // unchecked in the grid.
            for (int i = 0; i < dtCampiOrdine.Rows.Count; i++)
            {
                string _nomecampo = dtCampiOrdine.Rows[i][1].ToString().Trim();
                Elemento elemento = new Elemento { Nome = _nomecampo };
                Elementi.Add(elemento);
                // Rows go straight into Items, which WPF allows only while the grid has no
                // ItemsSource.
                dgCampiStatino.Items.Add(new Item { IsSelected = false, Description = _nomecampo });
                // per comopetenze ufficiali
                cCampoUfficiali.Items.Add(dtCampiOrdine.Rows[i][1].ToString().Trim());
            }
        }
        /// <summary>
        /// Dispatcher callback queued by DoEvents: setting Continue to false ends the nested frame
        /// so PushFrame returns.
        /// </summary>
        public object ExitFrames(object f)
        {

            ((System.Windows.Threading.DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// Lets the dispatcher process pending work before a blocking operation: the nested frame
        /// runs until ExitFrames, queued at Background priority, executes after the higher-priority
        /// work already waiting, such as rendering a cursor change.
        /// </summary>
        public void DoEvents()
        {

            System.Windows.Threading.DispatcherFrame frame = new System.Windows.Threading.DispatcherFrame();

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new System.Windows.Threading.DispatcherOperationCallback(ExitFrames), frame);

            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Loads the filtered registrant list for the current competition and binds it to
        /// dgIscritti.
        /// </summary>
        private void visualizzaiscritti()
        {
            string OB = "";

            OB = _ordinamento(cOrdinamento.SelectedIndex);

            // Combos filled as "code - description" pass only the text before the first '-',
            // trimmed: "ITA - Italia" becomes "ITA", and an empty selection stays "". Category,
            // qualification and team are passed as typed.
            DataTable dt = MainWindow._controller._07_ElencoIscritti(MainWindow.glo.anno, MainWindow.glo.gara, cCategoria.Text, cQualifica.Text, cSquadra.Text, cNazione.Text.Split('-')[0].Trim(), cFucile.Text.Split('-')[0].Trim(), cCartucce.Text.Split('-')[0].Trim(), cClassSpe.Text.Split('-')[0].Trim(), cSocieta.Text.Split('-')[0].Trim(), OB);
            dgIscritti.ItemsSource = dt.DefaultView;
        }

        /// <summary>
        /// Maps a sort-combo index to the ORDER BY column list passed to _07_ElencoIscritti: for
        /// example 3 gives "Categoria, Qualifica", and -1 (nothing selected) or any index above 7
        /// falls back to "Progressivo, Reiscrizione".
        /// </summary>
        private string _ordinamento(int selectedindex)
        {
            string OB = "";

            switch (selectedindex)
            {
                case -1:
                case 0:
                    OB = "Progressivo, Reiscrizione";
                    break;
                case 1:
                    OB = "Cognome_Nome";
                    break;
                case 2:
                    OB = "Pettorale";
                    break;
                case 3:
                    OB = "Categoria, Qualifica";
                    break;
                case 4:
                    OB = "Nazione";
                    break;
                case 5:
                    OB = "Squadra";
                    break;
                case 6:
                    OB = "Fucile";
                    break;
                case 7:
                    OB = "Cartucce";
                    break;
                default:
                    OB = "Progressivo, Reiscrizione";
                    break;
            }
            return OB;
        }

        /// <summary>
        /// Fills three team combos: the From and To combos come from the teams in the heats
        /// (batterie), the filter combo from the teams in the registrations.
        /// </summary>
        private void popolasquadre()
        {
            // Selezione sia dalla batterie
            string query = "SELECT Squadra FROM gestgaredb.batterie where Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString()
                + @" group by Squadra order by Squadra";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            // Only the filter combo gets a leading empty entry, so a blank choice is available
            // there; the range combos have none and no default selection.
            cSquadra.Items.Add("");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cDaSquadra.Items.Add(dt.Rows[i][0].ToString().Trim());
                cASquadra.Items.Add(dt.Rows[i][0].ToString().Trim());
            }

            // Selezione sia dalla batterie
            query = "SELECT Squadra FROM gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString()
                + @" group by Squadra order by Squadra";
            dt = MainWindow._controller.EseguiQuery(query);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Entries are added after the blank one, distinct and sorted by name.
                cSquadra.Items.Add(dt.Rows[i][0].ToString().Trim());
            }
        }
        /// <summary>
        /// Columns 0 and 1 of tabnazioni are written as "code - description", the form split on '-'
        /// when the filter is read back; both nation combos get the same list, with a blank entry
        /// only in cNazione.
        /// </summary>
        private void popolanazioni()
        {
            string query = "Select * from tabnazioni order by codice";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            cNazione.Items.Add("");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cNazione.Items.Add(dt.Rows[i][0].ToString().Trim() + " - " + dt.Rows[i][1].ToString().Trim());
                cNazionePettorale.Items.Add(dt.Rows[i][0].ToString().Trim() + " - " + dt.Rows[i][1].ToString().Trim());
            }
        }

        /// <summary>
        /// Same "code - description" layout from columns 0 and 1 of the club table, with a leading
        /// blank entry.
        /// </summary>
        private void popolasocieta()
        {
            string query = "Select * from quariza.societa order by codice";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            cSocieta.Items.Add("");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cSocieta.Items.Add(dt.Rows[i][0].ToString().Trim() + " - " + dt.Rows[i][1].ToString().Trim());
            }
        }
        /// <summary>
        /// Rows are sorted by description but displayed code first, so the split on '-' still
        /// yields the code.
        /// </summary>
        private void popolafucili()
        {
            string query = "Select * from tabfucili order by Descrizione";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            cFucile.Items.Add("");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cFucile.Items.Add(dt.Rows[i][0].ToString().Trim() + " - " + dt.Rows[i][1].ToString().Trim());
            }
        }
        /// <summary>
        /// Same layout as the rifle list: code first, sorted by description, blank entry on top.
        /// </summary>
        private void popolacartucce()
        {
            string query = "Select * from tabcartucce order by Descrizione";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            cCartucce.Items.Add("");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cCartucce.Items.Add(dt.Rows[i][0].ToString().Trim() + " - " + dt.Rows[i][1].ToString().Trim());
            }
        }

        /// <summary>
        /// Builds the count of registrations by qualification and category, one column per
        /// category, with a total column and a grand-total row. Nothing is bound when the
        /// competition has no non-empty category.
        /// </summary>
        private void percategoriaqualifica()
        {
            string query = "";
            query = @"select distinct Categoria from gestgaredb.iscrizioni where Categoria <> '' and " +
                @" Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";

            DataTable dtprovv = MainWindow._controller.EseguiQuery(query);
            if (dtprovv.Rows.Count > 0)
            {
                string Categorie = "";
                string Colonne = "";

                // Each category adds a SUM(CASE ...) term and a backtick-quoted column name; the
                // separator is skipped after the last item so the text can be spliced before the
                // next select item. With categories A and B, Colonne becomes "`Cat A` , `Cat B`".
                for (int i = 0; i < dtprovv.Rows.Count; i++)
                {
                    // formula bene per concatenare e non concatenare!
                    Categorie = Categorie + "SUM(CASE WHEN Categoria = '" + dtprovv.Rows[i][0].ToString().Trim() + "' THEN Conteggio ELSE 0 END) AS 'Cat " + dtprovv.Rows[i][0].ToString().Trim() + "' " + (i == dtprovv.Rows.Count - 1 ? "" : " , ");
                    Colonne = Colonne + "`Cat " + dtprovv.Rows[i][0].ToString().Trim() + "`" + (i == dtprovv.Rows.Count - 1 ? "" : " , ");
                }

                // This query has one column for each category found for this competition.
                query = @"
                    SELECT
                        Qualifica,
                        " + Categorie + @",
                        SUM(Conteggio) AS Totale
                    FROM
                    (
                        SELECT
                            IFNULL(Qualifica, '') AS Qualifica,
                            Categoria,
                            COUNT(*) AS Conteggio
                        FROM gestgaredb.iscrizioni
                        WHERE Anno = " + MainWindow.glo.anno.ToString().Trim() + @"
                          AND Gara = " + MainWindow.glo.gara.ToString().Trim() + @"
                        GROUP BY Categoria, Qualifica
                    ) AS sottoquery
                    GROUP BY Qualifica WITH ROLLUP
                    ";

                // Wraps the rollup query: the row whose Qualifica is NULL, which the rollup adds
                // as the grand total, is relabelled 'TOTALE GENERALE'. The inner query turns
                // missing qualifications into '', so they are kept apart from that row, and the
                // ORDER BY ranks '' first, other qualifications next and NULL last.
                query = @"
                    SELECT
                        CASE
                            WHEN Qualifica IS NULL THEN 'TOTALE GENERALE'
                            ELSE Qualifica
                        END AS Qualifica,
                        " + Colonne + @",
                        Totale
                    FROM (
                        " + query + @"
                    ) x
                    ORDER BY
                        CASE
                            WHEN Qualifica = '' THEN 0
                            WHEN Qualifica IS NULL THEN 2
                            ELSE 1
                        END,
                        Qualifica;";

                    DataTable dt = MainWindow._controller.EseguiQuery(query);
                    // A null result leaves the grid as it was.
                    if (dt == null) return;
                    dgPerCategoriaQualifica.ItemsSource = dt.DefaultView;
            }

        }
        /// <summary>
        /// Gives each generated text column a centered cell style.
        /// </summary>
        private void dgPerCategoriaQualifica_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.Column is DataGridTextColumn textColumn)
            {
                var centerAlignment = new Style(typeof(TextBlock));
                centerAlignment.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                centerAlignment.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center)); // Allineamento verticale
                centerAlignment.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center)); // Allineamento orizzontale

                // Imposta il colore del testo blu solo per la prima colonna (indice 0)
                var dataGrid = (DataGrid)sender;
                // The count of columns already in the grid at the time of the event is used as the
                // position, so the blue text is set only when the grid holds no columns yet.
                int columnIndex = dataGrid.Columns.Count;
                if (columnIndex == 0)
                {
                    centerAlignment.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Blue));
                }

                textColumn.ElementStyle = centerAlignment;
            }
        }
        /// <summary>
        /// Builds the count of registrations by the region of the membership card, one column per
        /// category, with a grand-total row. Registrations whose Codice_Regione_Tessera has no
        /// match in codificaregioni drop out of the inner join and are not counted.
        /// </summary>
        private void perregionetessera()
        {
            // Prima estraggo quello per regione - no società estere
            // prima elenco
            string query = "";
            query = @"select distinct Categoria from gestgaredb.iscrizioni where Categoria <> '' and " +
                @" Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";

            // The category list is taken by year and competition, while the counting query below
            // filters on idgara.
            DataTable dtprovv = MainWindow._controller.EseguiQuery(query);
            if (dtprovv.Rows.Count > 0)
            {
                string Categorie = "";

                for (int i = 0; i < dtprovv.Rows.Count; i++)
                {
                    // formula bene per concatenare e non concatenare!
                    Categorie = Categorie + "SUM(CASE WHEN Categoria = '" + dtprovv.Rows[i][0].ToString().Trim() + "' THEN count_per_categoria ELSE 0 END) AS 'Cat " + dtprovv.Rows[i][0].ToString().Trim() + "' " + (i == dtprovv.Rows.Count - 1 ? "" : " , ");
                }

                // WITH ROLLUP adds a row with NULL Regione holding the sums over all regions; the
                // CASE labels it and the ORDER BY places it after the region rows.
                query = @"SELECT
            CASE
                WHEN Regione IS NULL THEN 'TOTALE GENERALE'
                ELSE Regione
            END AS Regione,
            " + Categorie + @",
            SUM(count_per_categoria) AS Totali
        FROM (
                SELECT
                    a.Codice_Regione_Tessera,
                    a.Categoria,
                    r.regione AS regione,
                    COUNT(*) AS count_per_categoria
                FROM
                    gestgaredb.iscrizioni a,
                    quariza.codificaregioni r
                WHERE
                    a.idgara = " + MainWindow.glo.idgara.ToString() + @" 
                    AND a.Codice_Regione_Tessera = r.codice
                GROUP BY regione, Categoria
            ) AS subquery
        GROUP BY regione WITH ROLLUP
        ORDER BY
            CASE
                WHEN Regione IS NULL THEN 1
                ELSE 0
            END,
            Regione";

                DataTable dt = MainWindow._controller.EseguiQuery(query);
                if (dt == null) return;
                dgPerRegioneTessera.ItemsSource = dt.DefaultView;
            }

        }
        /// <summary>
        /// Builds the count of registrations by club, one column per category, with a grand-total
        /// row.
        /// </summary>
        private void persocieta()
        {
            string query = "";
            query = @"select distinct Categoria from gestgaredb.iscrizioni where Categoria <> '' and " +
                @" Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";

            DataTable dtprovv = MainWindow._controller.EseguiQuery(query);
            if (dtprovv.Rows.Count > 0)
            {
                string Categorie = "";

                for (int i = 0; i < dtprovv.Rows.Count; i++)
                {
                    // formula bene per concatenare e non concatenare!
                    Categorie = Categorie + "SUM(CASE WHEN Categoria = '" + dtprovv.Rows[i][0].ToString().Trim() + "' THEN count_per_categoria ELSE 0 END) AS 'Cat " + dtprovv.Rows[i][0].ToString().Trim() + "' " + (i == dtprovv.Rows.Count - 1 ? "" : " , ");
                }

                // The club is reached by joining the registration to the shooter record on Tessera
                // and the shooter record to societa on the club code; registrations lacking either
                // match are left out of the counts. The rollup row with NULL ragionesociale
                // becomes 'TOTALE GENERALE' and is sorted last.
                query = @"SELECT 
            CASE
                WHEN ragionesociale IS NULL THEN 'TOTALE GENERALE'
                ELSE ragionesociale
            END AS Società,
            " + Categorie + @",
            SUM(count_per_categoria) AS Totali
        FROM (
            SELECT 
                c.ragionesociale, 
                a.Categoria, 
                COUNT(*) AS count_per_categoria
            FROM 
                gestgaredb.iscrizioni a,
                quariza.tiratoritestata b,
                quariza.societa c
            WHERE 
                a.Anno = " + MainWindow.glo.anno.ToString().Trim() + @"
                AND a.Gara = " + MainWindow.glo.gara.ToString().Trim() + @"
                AND a.Tessera = b.Tessera 
                AND b.Societa = c.codice 
            GROUP BY 
                c.ragionesociale, Categoria
        ) AS subquery
        GROUP BY ragionesociale WITH ROLLUP
        ORDER BY 
            CASE
                WHEN ragionesociale IS NULL THEN 1
                ELSE 0
            END,
            Società";

                DataTable dt = MainWindow._controller.EseguiQuery(query);
                if (dt == null) return;
                dgPerSocieta.ItemsSource = dt.DefaultView;
            }

        }
        /// <summary>
        /// Builds the count of registrations by the shooter's nationality, one column per category,
        /// with a grand-total row.
        /// </summary>
        private void pernazionalita()
        {
            string query = "";
            query = @"select distinct Categoria from gestgaredb.iscrizioni where Categoria <> '' and " +
                @" Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";

            DataTable dtprovv = MainWindow._controller.EseguiQuery(query);
            if (dtprovv.Rows.Count > 0)
            {
                string Categorie = "";

                for (int i = 0; i < dtprovv.Rows.Count; i++)
                {
                    // formula bene per concatenare e non concatenare!
                    Categorie = Categorie + "SUM(CASE WHEN Categoria = '" + dtprovv.Rows[i][0].ToString().Trim() + "' THEN count_per_categoria ELSE 0 END) AS 'Cat " + dtprovv.Rows[i][0].ToString().Trim() + "' " + (i == dtprovv.Rows.Count - 1 ? "" : " , ");
                }

                // Nationality comes from the shooter record joined on card number. A NULL
                // nationality is turned into an empty string, so only the rollup row is labelled
                // as the grand total.
                query = @"SELECT 
            CASE
                WHEN Nazionalita IS NULL THEN 'TOTALE GENERALE'
                ELSE Nazionalita
            END AS Nazionalita,
            " + Categorie + @",
            SUM(count_per_categoria) AS Totali
        FROM (
            SELECT 
                IFNULL(b.Nazionalita, '') AS Nazionalita, 
                a.Categoria, 
                COUNT(*) AS count_per_categoria
            FROM 
                gestgaredb.iscrizioni a,
                quariza.tiratoritestata b 
            WHERE
                a.Anno = " + MainWindow.glo.anno.ToString().Trim() + @"
                AND a.Gara = " + MainWindow.glo.gara.ToString().Trim() + @"
                AND a.Tessera = b.Tessera 
            GROUP BY 
                IFNULL(b.Nazionalita, ''), Categoria
        ) AS subquery
        GROUP BY Nazionalita WITH ROLLUP
        ORDER BY 
            CASE
                WHEN Nazionalita IS NULL THEN 1
                ELSE 0
            END,
            Nazionalita";

                DataTable dt = MainWindow._controller.EseguiQuery(query);
                if (dt == null) return;
                dgPerNazionalita.ItemsSource = dt.DefaultView;
            }

        }

        /// <summary>
        /// Highlights the grid's last row; the pivot queries put their grand-total row at the end
        /// of the result.
        /// </summary>
        private void dgPerCategoriaQualifica_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var dataGrid = (DataGrid)sender;
            // The index is taken from the item count at the time each row loads, so only the row
            // at the final position is styled.
            var lastItemIndex = dataGrid.Items.Count - 1;
            if (e.Row.GetIndex() == lastItemIndex)
            {
                e.Row.Background = Brushes.GreenYellow;
                e.Row.Foreground = Brushes.Blue;
                e.Row.FontWeight = FontWeights.Bold;
            }
        }

        /// <summary>
        /// Sets the wait cursor and lets it render through DoEvents before the blocking query, then
        /// restores the arrow.
        /// </summary>
        private void bStampaIscritti_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            DoEvents();

            visualizzaiscritti();

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Lists the special rankings attached to the current competition programme; the displayed
        /// text uses positions 1 and 3 of the joined SELECT * row, so the column order of both
        /// tables decides what appears.
        /// </summary>
        private void popolaclassifichespeciali()
        {
            string query = "SELECT * FROM gestgaredb.programma_claspeciali a, gestgaredb.tabclaspeciali b where a.claspeciale = b.Codice and idprogramma = "
                + MainWindow.glo.idgara.ToString() + " order by Descrizione";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            cClassSpe.Items.Add("");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cClassSpe.Items.Add(dt.Rows[i][1].ToString().Trim() + " - " + dt.Rows[i][3].ToString().Trim());
            }
        }

        /// <summary>
        /// Exports the filtered registrant list for external printing: a header row, one stored
        /// line per registrant, then a launch of the print program. Nothing happens when the
        /// competition has no non-empty category.
        /// </summary>
        private void bStampaIscrittiExt_Click(object sender, RoutedEventArgs e)
        {
            string query = "";
            string strvisualizza = MainWindow.glo.tipoStampa;

            query = @"select distinct Categoria from gestgaredb.iscrizioni where Categoria <> '' and " +
                @" Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";

            DataTable dtprovv = MainWindow._controller.EseguiQuery(query);
            if (dtprovv.Rows.Count > 0)
            {
                string Categorie = "";

                for (int i = 0; i < dtprovv.Rows.Count; i++)
                {
                    // formula bene per concatenare e non concatenare!
                    Categorie = Categorie + "SUM(CASE WHEN Categoria = '" + dtprovv.Rows[i][0].ToString().Trim() + "' THEN Conteggio ELSE 0 END) AS 'Categoria " + dtprovv.Rows[i][0].ToString().Trim() + "' " + (i == dtprovv.Rows.Count - 1 ? "" : " , ");
                }

                string OB = "";

                OB = _ordinamento(cOrdinamento.SelectedIndex);

                // Same filters and sort order as the on-screen list, so the printout matches what
                // visualizzaiscritti shows.
                DataTable dt = MainWindow._controller._07_ElencoIscritti(MainWindow.glo.anno, MainWindow.glo.gara, cCategoria.Text, cQualifica.Text, cSquadra.Text, cNazione.Text.Split('-')[0].Trim(), cFucile.Text.Split('-')[0].Trim(), cCartucce.Text.Split('-')[0].Trim(), cClassSpe.Text.Split('-')[0].Trim(), cSocieta.Text.Split('-')[0].Trim(), OB);


                // Creo StampeTestata e integro anche le righe di quello che visualizzo
                query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('STAMPA ISCRITTI','iscritti')";
                bool rc = MainWindow._controller.EseguiQueryGenerica(query);
                // The highest id in stampetestata is taken as the header just inserted and links
                // every line written below.
                DataTable _dt = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");


                // Each line is "anno|gara|col1|...|colN|mnstmp-anno-gara|": with lAnno showing Y,
                // lGara showing 7 and a row of "ROSSI MARIO" and "A", it is "Y|7|ROSSI
                // MARIO|A|mnstmp-Y-7|".
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string r = "";
                    r = lAnno.Content?.ToString() + "|" +
                        lGara.Content?.ToString() + "|";
                    for (int ii = 0; ii < dt.Columns.Count; ii++)
                    {
                        // A '|' inside a value becomes a space, so values cannot add extra fields
                        // to the delimited line.
                        r = r + dt.Rows[i][ii].ToString().Trim().Replace('|', ' ') + "|";
                    }
                    r = r + "mnstmp-" + lAnno.Content?.ToString() + "-" + lGara.Content?.ToString() + "|";

                    // The line number is the loop index, starting at 0; backslashes are doubled
                    // and single quotes escaped so the text fits inside the quoted SQL string.
                    query = "insert into gestgaredb.stamperiga values (" + _dt.Rows[0][0].ToString().Trim() + " , " + i.ToString() + ", '" + r.Replace("\\", "\\\\").Replace("'", "\\'") + "')";
                    rc = MainWindow._controller.EseguiQueryGenerica(query);
                }

                Process prog = new Process();
                // The program path and logo both come from the Generale section of
                // gestgarecstampe.ini.
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                prog.StartInfo.FileName = path;
                // The argument is "headerId|iscrittioris|logo|sort|tipoStampa" as UTF-8 encoded in
                // Base64; for header 42 sorted by name it starts "42|iscrittioris|".
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(_dt.Rows[0][0].ToString().Trim() + "|iscrittioris|" + logo + "|" + OB + "|" + strvisualizza);
                prog.StartInfo.Arguments = Convert.ToBase64String(plainTextBytes);
                prog.Start();

                // Process.Start returns once the program is launched, so this message does not
                // wait for the print program to finish.
                MessageBox.Show("Elaborazione completata");
            }

        }
    }
}
