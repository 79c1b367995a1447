/*
 * Builds and colours a per-field grid of battery status for one day of the current competition,
 * and lets the operator mark a battery as current. It also holds Risultati page handlers for
 * clearing results, copying a stand scheme into the MAB grid, loading FITAV and ISSF finals, and
 * checking typed zero counts. _95_statoBatterie fills dgStato with six columns per field from
 * PROGRAMMA_CAMPI and BATTERIE, and _96_coloraStatoBatterie later styles the realised rows through
 * GetCell and FindVisualChild. A double-click on dgStato fills and shows the cvStato panel,
 * bCambiaStato_Click writes FLAG_STATO and rebuilds the grid, and most handlers share xBool,
 * MainWindow._controller and MainWindow.glo.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using GestGareC_Controller;
using GestGareC_View;


namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for risultati.xaml
    /// </summary>
    public partial class Risultati : Page
    {
        private void _95_statoBatterie()
        {
            // The grid is rebuilt from scratch, so any open change-state panel would refer to a
            // cell that no longer exists.
            cvStato.Visibility = Visibility.Hidden;
            int giorno;
            // If the day text is not a number, giorno stays 0 and the battery query filters on
            // GIORNO=0.
            xBool = int.TryParse(cGiorno.Text, out giorno);
            // Gets six columns per field, in field order: Batt, Sq, Se, OK, Stato and a separator
            // column named after the field.
            DataTable t = new DataTable();
            t.Clear();
            int nCampo = 0;
            int rigaTotale = 0;
            int nCampoFisico = 0;
            int consun = 0;
            int posiz = 0;

            string app;
            // The fields come in SEQUENZA order, so block t1 is the t1-th field. CAMPO supplies
            // the column names and labels, and SEQUENZA is the value later matched against
            // BATTERIE.CAMPO.
            DataTable dt= MainWindow._controller.EseguiQuery("SELECT CAMPO, SEQUENZA FROM PROGRAMMA_CAMPI WHERE IDPROGRAMMA="+MainWindow.glo.idgara.ToString() + " ORDER BY SEQUENZA");
            if (dt.Rows.Count > 0)
            {
                for (int t1 = 0; t1 < dt.Rows.Count; t1++ )
                {
                    app = dt.Rows[t1][0].ToString();
                    nCampo = Convert.ToInt32(dt.Rows[t1][1].ToString());

                    // Column names come from the CAMPO value. If two program rows had the same
                    // CAMPO, Columns.Add would throw DuplicateNameException.
                    t.Columns.Add("Batt" + app);
                    t.Columns.Add("Sq" + app);
                    t.Columns.Add("Se" + app);
                    t.Columns.Add("OK" + app);
                    t.Columns.Add("Stato" + app);
                    // This sixth column is the separator between blocks; the colouring pass blanks
                    // it and paints it gray.
                    t.Columns.Add((app).ToString());

                    // First column of this field's block, e.g. the third field (t1 = 2) uses
                    // columns 12 to 17.
                    posiz = t1 * 6;

                    // Rows 0 and 1 are created only for the first field; later fields write their
                    // headers into the same two rows.
                    if (t1 == 0)
                        t.Rows.Add();
                    // Row 0 holds the field title. The colouring pass later joins "CAMPO " and the
                    // name into column posiz+2 and hides the other cells.
                    t.Rows[0][posiz] = "CAMPO ";
                    t.Rows[0][posiz + 1] = app.ToString();
                    t.Rows[0][posiz + 2] = "    ";
                    t.Rows[0][posiz + 3] = "     ";

                    if (t1 == 0)
                        t.Rows.Add();
                    // Row 1 acts as the column header row, because the grid's own headers are
                    // turned off below; the separator column stays empty.
                    t.Rows[1][posiz] = "Batt.";
                    t.Rows[1][posiz + 1] = "Sq.";
                    t.Rows[1][posiz + 2] = "Serie";
                    t.Rows[1][posiz + 3] = "Cons.";
                    t.Rows[1][posiz + 4] = "Stato";

                    // rigaTotale starts from the rows already in the table. A field with more
                    // squads than the fields before it adds extra rows,
                    // and those rows are empty in the earlier blocks.
                    rigaTotale = t.Rows.Count;
                    // One query per field, filtered by day and by the field's SEQUENZA value, with
                    // batteries in ascending order.
                    DataTable dtx = MainWindow._controller.EseguiQuery("SELECT BATTERIA, SQUADRA, SERIE, CONSUNTIVATA, FLAG_STATO FROM BATTERIE WHERE IDGARA="+MainWindow.glo.idgara.ToString() + " AND CAMPO=" + nCampo.ToString() + " AND GIORNO="+giorno.ToString() + " ORDER BY BATTERIA");
                    if (dtx.Rows.Count > 0)
                    {
                        for (int t2 = 0; t2 < dtx.Rows.Count; t2 ++)
                        {
                            // Data starts at row 2, below the two header rows. Example: a second
                            // field with 5 batteries while the table has 5 rows: t2 = 3 gives r =
                            // 5, r+1 = 6 > 5, so one row is added.
                            int r = t2 + 2;
                            if (r + 1 > rigaTotale)
                            {
                                t.Rows.Add();
                                rigaTotale = rigaTotale+1;
                            }
                            t.Rows[r][posiz] = dtx.Rows[t2]["Batteria"].ToString();
                            t.Rows[r][posiz + 1] = dtx.Rows[t2]["Squadra"].ToString();
                            t.Rows[r][posiz + 2] = dtx.Rows[t2]["Serie"].ToString();
                            // Convert.ToInt32 throws InvalidCastException if CONSUNTIVATA is
                            // DBNull.
                            consun = Convert.ToInt32(dtx.Rows[t2]["Consuntivata"]);
                            if (consun == 1)
                                t.Rows[r][posiz + 3] = "OK";
                            else
                                t.Rows[r][posiz + 3] = "";
                            // The raw FLAG_STATO value is stored; the colouring pass compares its
                            // string form with "1" and "2".
                            t.Rows[r][posiz + 4] = dtx.Rows[t2]["Flag_Stato"];
                            // The separator cell holds empty text.
                            t.Rows[r][posiz + 5] = "".ToString();
                        }
                    }
                }
            }
            dt.Dispose();

            // The DataGrid column headers are hidden because rows 0 and 1 already carry the titles
            // and labels.
            dgStato.ItemsSource = t.DefaultView;
            dgStato.HeadersVisibility = DataGridHeadersVisibility.None;
            // No cell styling happens here. WPF generates row containers only after it lays out
            // the new ItemsSource, so gloColora is set and TimerColora is started instead.
            gloColora = 1;
            TimerColora.Start();

        }

        /// <summary>
        /// Hides the first four cells of the first realised row by setting their opacity to 0 and
        /// writes a fixed field title into column 4 of that row's data.
        /// </summary>
        private void _96_Test ()
        {
            string nbatteria = "";
            for (int i = 0; i < dgStato.Items.Count; i ++)
            {
                DataRowView drv = (DataRowView)dgStato.Items[i];

                DataGridRow row1 = (DataGridRow)dgStato.ItemContainerGenerator.ContainerFromIndex(i);
                // A new zero-opacity cell style is built for each row. Opacity 0 hides a cell's
                // content but keeps its space in the layout.
                Style st1 = new Style(typeof(DataGridCell));
                st1.Setters.Add(new Setter(OpacityProperty, 0.0));

                if (row1 != null)
                {
                    for (int j = 0; j < dgStato.Columns.Count; j++)
                    {
                        if (i == 0)
                        {
                            drv[4] = "CAMPO 1       ";
                            DataGridCell cell0 = GetCell(row1, 0);
                            DataGridCell cell1 = GetCell(row1, 1);
                            DataGridCell cell2 = GetCell(row1, 2);
                            DataGridCell cell3 = GetCell(row1, 3);
                            cell0.Style = st1;
                            cell1.Style = st1;
                            cell2.Style = st1;
                            cell3.Style = st1;
                        }

                    }
                }
            }


        }

        /// <summary>
        /// Walks every realised row and each six-column block. In row 0 it merges and hides the
        /// title cells. In other cells it colours by position in the block: OK cells blue on
        /// yellow, flag 2 cyan, flag 1 yellow, and separators gray with their text cleared.
        /// </summary>
        private void _96_coloraStatoBatterie ()
        {
            string nbatteria = "";
            for (int i = 0; i < dgStato.Items.Count; i ++)
            {
                DataRowView drv = (DataRowView)dgStato.Items[i];

                // ContainerFromIndex returns null for rows that have no generated container yet
                // (for example rows scrolled out of view), and such rows are skipped.
                DataGridRow row1 = (DataGridRow)dgStato.ItemContainerGenerator.ContainerFromIndex(i);
                Style st1 = new Style(typeof(DataGridCell));
                st1.Setters.Add(new Setter(OpacityProperty, 0.0));

                if (row1 != null)
                {
                    // Columns.Count is six times the number of fields, so j visits the first
                    // column of each block.
                    for (int j = 0; j < dgStato.Columns.Count; j+=6)
                    {
                        for (int k = j; k < (j + 6); k++)
                        {
                            // Only the first cell of a block in row 0 takes this branch. The rest
                            // of row 0 and row 1 go through the switch, where their texts ("
                            // ", "Cons.", "Stato") match no colour case, and only their separator
                            // turns gray.
                            if (i == 0 && k == j)
                            {
                                // Writing through the DataRowView changes the bound DataTable
                                // itself, e.g. "CAMPO " + "3" becomes "CAMPO 3" in column k+2.
                                drv[k + 2] = drv[k].ToString()+drv[k+1].ToString();
                                DataGridCell cell0 = GetCell(row1, k);
                                DataGridCell cell1 = GetCell(row1, k+1);
                                DataGridCell cell4 = GetCell(row1, k+4);
                                DataGridCell cell3 = GetCell(row1, k+3);
                                cell0.Style = st1;
                                cell1.Style = st1;
                                cell4.Style = st1;
                                cell3.Style = st1;
                            }
                            else
                            {
                                nbatteria = drv[k].ToString();
                                int xx = k % 6; // xx == 0 - batteria, xx == 1 - squadra, xx == 2 - Serie, xx == 3 - Consuntivo, xx == 4 - Flag per stato campo corrente, xx == 5 - fine campo e inizio campo successivo

                                // Example for a block starting at column 6: k = 9 gives xx = 3 (OK
                                // column), k = 10 gives xx = 4 (state), k = 11 gives xx = 5
                                // (separator).
                                switch (xx) // gestione stato campo/batteria corrente
                                {
                                    case 3: // ok serie consuntivata
                                        DataGridCell cell33 = GetCell(row1, k);
                                        if (nbatteria == "OK")
                                        {
                                            cell33.Background = Brushes.Blue;
                                            cell33.Foreground = Brushes.Yellow;
                                        }
                                        break;

                                    case 4: // cursore, segna lo stato corrente di campo e batteria
                                        DataGridCell cell44 = GetCell(row1, k);
                                        // FLAG_STATO 2 marks batteries before the current one and
                                        // 1 marks the current battery, as written by
                                        // bCambiaStato_Click.
                                        if (nbatteria == "2") // flag_stato = 2
                                        { 
                                            cell44.Background = Brushes.Cyan;
                                        }
                                        
                                        else if (nbatteria == "1")// flag_stato == 1
                                            cell44.Background = Brushes.Yellow;
                                        break;

                                    case 5: //fine campo e inizio campo successivo
                                        DataGridCell cell55 = GetCell(row1, k);
                                        drv[k] = "";
                                        cell55.Background = Brushes.Gray;
                                        break;
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Highlights column 1 (the Sq cell of the first block) of the row with index 3, a fixed
        /// position, with light blue fill, bold dark blue text and a red border.
        /// </summary>
        private void dgStato_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // colora batteria corrente
            int rr = 3; //valore della batteria corrente
            int kk = 1; // primo campo batteria corrente
            if (e.Row.GetIndex() == rr)
            {
                DataGridCell cellnone = GetCell(e.Row, kk);
                // During LoadingRow the cell containers may not exist yet, so the cell can be null
                // and is then left unstyled.
                if (cellnone != null)
                {
                    cellnone.Background = Brushes.LightBlue;
                    cellnone.Foreground = Brushes.DarkBlue;
                    cellnone.FontWeight = FontWeights.Bold;
                    cellnone.BorderBrush = Brushes.Red;
                    cellnone.BorderThickness = new Thickness(2);
                }
            }  
        }

        /// <summary>
        /// Finds the row's DataGridCellsPresenter in its visual tree. If the row has no template
        /// applied yet, it applies the template and searches again, then asks the presenter for the
        /// cell container at columnIndex. The result is null when that cell has not been generated.
        /// </summary>
        public DataGridCell GetCell(DataGridRow row, int columnIndex)
        {
            if (row == null) return null;

            var presenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                row.ApplyTemplate();
                presenter = FindVisualChild<DataGridCellsPresenter>(row);
            }

            var cell = presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex)
                       as DataGridCell;
            return cell;
        }


        /// <summary>
        /// Depth-first, pre-order search: each child is tested, then its subtree, before the next
        /// sibling. Returns the first match, or null if the subtree has none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent)
            where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    return (T)child;

                var result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        private void DGmabRis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only the character "3" is handled here. It is inserted at the caret by hand and the
        /// caret moves one place right; any selected text is not removed. Every other character
        /// goes through normal input handling.
        /// </summary>
        private void DGmabRis_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var dataGrid03 = sender as DataGrid;

            var cell = dataGrid03.CurrentCell;
            if (dataGrid03.CurrentColumn is DataGridTextColumn)
            {
                var textBox = dataGrid03.CurrentColumn.GetCellContent(dataGrid03.CurrentItem) as TextBox;
                if (textBox != null)
                {
                    if (e.Text == "3")
                    {
                        e.Handled = true;
                        var selectionStart = textBox.SelectionStart;
                        textBox.Text = textBox.Text.Insert(selectionStart, e.Text);
                        textBox.SelectionStart = selectionStart + 1;
                    }
                }
            }
        }

        /// <summary>
        /// After a Yes on the confirmation, blanks the targets, hits and zeros of every battery
        /// position in the competition, resets every battery's FLAG_STATO to 0, then deletes
        /// batteries of series A, B, F, I, J, K, L and M. Any exception is shown in a message box.
        /// </summary>
        private void bEliminaTutti_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult dialogResult = System.Windows.MessageBox.Show("Sei sicuro di voler procedere alla cancellazione di TUTTI i risultati?", "ATTENZIONE", MessageBoxButton.YesNo);
                if (dialogResult == MessageBoxResult.No)
                    return;

                DataTable dtBatt = MainWindow._controller.EseguiQuery("SELECT ID FROM BATTERIE WHERE IDGARA=" + MainWindow.glo.idgara.ToString());
                if (dtBatt.Rows.Count > 0)
                {
                    for (int i = 0; i < dtBatt.Rows.Count; i ++)
                    {
                        // One UPDATE per battery, keyed by the battery ID read above.
                        xBool = MainWindow._controller.EseguiQueryGenerica("UPDATE BATTERIE_POSIZIONE SET PIATTELLI1='', PIATTELLI2='', BUONI=0, ZERI=0 WHERE IDBATTERIA=" + dtBatt.Rows[i][0]?.ToString() );
                    }
                }
                xBool = MainWindow._controller.EseguiQueryGenerica("UPDATE BATTERIE SET FLAG_STATO=0 WHERE IDGARA="+ MainWindow.glo.idgara.ToString());
                xBool = MainWindow._controller.EseguiQueryGenerica("DELETE FROM BATTERIE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND (SERIE='A' OR SERIE='B' OR SERIE='F' OR SERIE='I' OR SERIE='J' OR SERIE='K' OR SERIE='L' OR SERIE='M') ");
                System.Windows.MessageBox.Show("Operazione terminata");
            }
            catch (Exception ec)
            {
                System.Windows.MessageBox.Show(ec.Message);
            }
        }

        private void DGTutti1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Copies the stand scheme of the field typed in tCampoMab into the DGmabRis row with the
        /// same index as the clicked DGTutti1 row, then records that row in gloRiga and starts
        /// Timer1. Every exception is swallowed, including the one thrown when no cell is selected,
        /// and then gloRiga is left unchanged.
        /// </summary>
        private void DGTutti1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            int nCampo = 0;
            try
            {
                var cell = DGTutti1.SelectedCells[0];
                // This index is reused as a row of DGmabRis's data, so both grids are expected to
                // list their rows in the same order.
                int rowIndex = DGTutti1.Items.IndexOf(cell.Item);

                nCampo = MainWindow._controller.campoInt(MainWindow.glo.idgara, tCampoMab.Text.ToString());
                string query = "SELECT SCHEMAMAB FROM gestgaredb.SCHEMIPEDANE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND CAMPO=" + nCampo.ToString();

                DataTable dt = MainWindow._controller.EseguiQuery(query);
                if (dt.Rows.Count > 0)
                {
                    DataTable dt1 = ConvertDataGridToDataTable(DGmabRis);
                    // The scheme is a dash-separated list, e.g. "1-2-3-4" becomes four values. A
                    // trailing dash yields one extra empty value.
                    string[] words = dt.Rows[0][0].ToString().Trim().Split('-');
                    int k = words.Length;
                    // Values beyond the grid's column count are dropped, e.g. four values into
                    // three columns copies only the first three.
                    if (k > dt1.Columns.Count)
                        k = dt1.Columns.Count;
                    for (int j = 0; j < k; j ++)
                        dt1.Rows[rowIndex][j] = words[j];
                    DGmabRis.ItemsSource = dt1.DefaultView;
                }
                gloRiga = rowIndex;
                Timer1.Start();
            }
            catch
            {
            }

        }

        private void DGmabRis_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void DGTutti1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void bLeggiMab_Click(object sender, RoutedEventArgs e)
        {
            int vnBatteria = 0;
           // Passes 0 as the battery number.
           _01_LeggiRisultatiMab(vnBatteria);
        }

        /// <summary>
        /// The selected item text is expected as "group-description". A non-numeric group does
        /// nothing. A group with no batteries yet gets its shooters filled from the ranking for a
        /// new squad; otherwise its saved results are loaded.
        /// </summary>
        private void listFinaliFitavSPre_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string txtFinale="";
            flagIssf = 0;
            int g;
            if (listFinaliFitavSPre.SelectedItem != null)
            {
                txtFinale = listFinaliFitavSPre.SelectedItem.ToString();
                string[] words = txtFinale.Split('-');
                xBool = int.TryParse(words[0], out g);
                if (xBool)
                {
                    // Switches the page into series "S" mode before loading, so the controls are
                    // rebuilt for that series type.
                    tipoBatteria = "S";
                    tSerie.Text = "S";
                    _01_ricalcolaControlli(tipoBatteria);
                    classificaselezionata = words[0].Trim();
                    string query = "Select * from gestgaredb.batterie where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + g.ToString();
                    DataTable dt = MainWindow._controller.EseguiQuery(query);
                    if (dt.Rows.Count == 0)
                    {
                        DataTable dt1 = new DataTable();
                        DataTable dt2 = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara, g, "1", "8", 6, "", false, "T", true, -1);
                        if (dt2.Rows.Count > 0)
                        {

                            // Ranking rows are copied in order, but never more than
                            // componentiBatteria of them, since the label arrays hold one entry
                            // per squad member.
                            for (int i = 0; i < dt2.Rows.Count; i ++)
                            {
                                if (i >= componentiBatteria)
                                    break;
                                lNome[i].Content = dt2.Rows[i]["Tiratore"].ToString();
                                lIsc[i].Content = dt2.Rows[i]["Progressivo"].ToString();
                                lRei[i].Content = dt2.Rows[i]["Reiscrizione"].ToString();
                            }
                        }
                        lHelp.Content = "Scrivere campo, orario e creare la squadra cliccando sul segno +.";
                        lHelp2.Content = "Inserire la posizione degli zeri, utilizzare il tasto <invio> per andare avanti";
                        lMessaggioRis.Content = "Finale FITAV Senza Precedente: " + words[1];
                    }
                    else
                    {
                        int xx = 0;
                        int offLine = 0;
                        tSquadra.Text = dt.Rows[0]["Squadra"].ToString().Trim();
                        // When the routine reports offLine greater than 0, the handler stops here,
                        // and the selected option, the group and the tab are left unchanged.
                        _01_LeggiRisultati(ref offLine);
                        if (offLine > 0)
                            return;
                        // rigaCorrente is reset to -1 before RicavaProssimoIndex(0), and its new
                        // value then picks which zero-position box receives focus.
                        rigaCorrente = -1;
                        RicavaProssimoIndex(0);
                        tPosZero[rigaCorrente].Focus();
                    }
                    MainWindow.opzioneselezionata = "S";
                    MainWindow.grupposelezionato = Convert.ToInt32(words[0]);
                    tab.SelectedIndex = 1;

                    // Focus is queued at Input priority, so it runs after this handler returns and
                    // the tab change above has been processed, rather than inside it.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        tCampo.Focus();
                        Keyboard.Focus(tCampo);
                    }), System.Windows.Threading.DispatcherPriority.Input);

                }
            }
        }

        private void listFinaliFitavSPre_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void tOrarioISSF_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void tOrario_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void tOrarioSOTrofeo_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void tOrarioSOTrofeo_LostFocus(object sender, RoutedEventArgs e)
        {
            // The time text is normalised through CheckOra when the field loses focus.
            tOrarioSOTrofeo.Text = MainWindow._controller.CheckOra(tOrarioSOTrofeo.Text);
        }

        /// <summary>
        /// Counts the "0" labels in row posizione over modalita targets, checks that count against
        /// the typed zero total, marks every other target as a hit ("1") and writes the row total.
        /// Focus then moves to the next row, or back to tSquadra when none is left.
        /// </summary>
        private void eTotZeri(int posizione)
        {
            int elTotZeri = 0;
            int tZeri = 0;
            int nZero = 0;
            int modalita = MainWindow.glo.piattelliSerie;

            // A non-numeric total leaves elTotZeri at 0, so the check passes only when the row has
            // no "0" labels.
            xBool = int.TryParse(tTotZeri[posizione].Text, out elTotZeri);
            // Rows at or beyond componentiBatteria use the target count typed in tPiattelli
            // instead of the per-series setting, which stays when that text is not a number.
            if (posizione >= componentiBatteria && !int.TryParse(tPiattelli.Text, out modalita))
                modalita = MainWindow.glo.piattelliSerie;
            for (int i = 0; i < modalita; i++)
            {
                // Null label contents are set to "", so the ToString calls here and in the hit
                // loop cannot fail on them.
                if (lPiattello[i, posizione].Content == null)
                    lPiattello[i, posizione].Content = "";
                if (lPiattello[i, posizione].Content.ToString() == "0")
                    nZero = nZero + 1;
            }
            // With numeroZeri above 0 outside ISSF mode, the zero check and the scoring are
            // skipped and focus goes to the hits box.
            if (numeroZeri > 0 && flagIssf == 0)
            {
                tTotBuoni[posizione].Focus();
                return;
            }

            if (nZero != elTotZeri)
            {
                System.Windows.MessageBox.Show("Numero zeri immesso errato");
                tTotZeri[posizione].Focus();
                return;
            }
            for (int i1 = 0; i1 < modalita; i1++)
            {
                if (lPiattello[i1, posizione].Content.ToString() != "0")
                {
                    lPiattello[i1, posizione].Content = "1";
                    lPiattello[i1, posizione].Foreground = Brushes.Black;
                    lPiattello[i1, posizione].Background = Brushes.White;
                    tZeri = tZeri + 1;
                }
            }
            // Example: 25 targets with 3 zeros gives tZeri = 22, so the total is "22", or "66"
            // when ShootingData is on.
            if (MainWindow.glo.ShootingData)
                lTotale[posizione].Content = (tZeri * 3).ToString();
            else
                lTotale[posizione].Content = tZeri.ToString();

            int vRif = 0;
            // Rows at or beyond componentiBatteria pass 1 to RicavaProssimoIndex; squad rows pass
            // 0.
            if (posizione >= componentiBatteria)
                vRif = 1;
            if (!RicavaProssimoIndex(vRif))
            {
                rigaCorrente = 0;
                tSquadra.Focus();
                return;
            }
            else
                tPosZero[rigaCorrente].Focus();

        }

        private void tab2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void dgStato_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Maps the clicked column to its field block and reads that block's battery number in the
        /// clicked row, then fills and shows the change-state panel. Example: DisplayIndex 14 gives
        /// 14/6 = 2, so colx = 3 and the battery is read from column 12.
        /// </summary>
        private void dgStato_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (dgStato.SelectedCells.Count == 0) return;
            var cell = dgStato.SelectedCells[0];
            int r = dgStato.Items.IndexOf(cell.Item);

            int col = cell.Column.DisplayIndex;
            int colx = col/6 + 1;
            if (colx < 1)
                return;
            string bat = ((DataRowView)cell.Item)[((colx-1)*6)].ToString();
            // Nothing happens if the clicked block's Batt cell is not a number, as in the header rows.
            int batx;
            if (!int.TryParse(bat, out batx))
                return;
            if (colx < 1)
                return;
            // colx is the block's 1-based position, which equals the SEQUENZA used to order the
            // blocks, so this finds the field name shown in lbCampo.
            DataTable dt = MainWindow._controller.EseguiQuery("SELECT campo FROM PROGRAMMA_CAMPI WHERE IDPROGRAMMA=" + MainWindow.glo.idgara.ToString() + " AND SEQUENZA="+colx.ToString());
            if (dt.Rows.Count>0)
            {
                lbCampo.Content = dt.Rows[0][0].ToString();
            }
            lbBatteria.Content = batx.ToString();
            lbGiorno.Content = cGiorno.Text.ToString();
            bCambiaStato.Content = "Vuoi impostare la batteria " + batx.ToString() + " del campo "+ colx.ToString() + " come corrente?";
            cvStato.Visibility = Visibility.Visible;
        }

        private void dgStato_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void bChiudiStato_Click(object sender, RoutedEventArgs e)
        {
            cvStato.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// After confirmation, sets FLAG_STATO to 1 for the chosen battery, 2 for lower battery
        /// numbers and 0 for higher ones, for the same competition, day and physical field. Then it
        /// rebuilds the grid, so the colouring pass can show the new state.
        /// </summary>
        private void bCambiaStato_Click(object sender, RoutedEventArgs e)
        {
            int giorno;
            xBool = int.TryParse(cGiorno.Text, out giorno);
            MessageBoxResult dialogResult = System.Windows.MessageBox.Show("Vuoi impostare la batteria "
                + lbBatteria.Content.ToString() + " del campo "+ lbCampo.Content.ToString() + ", giorno " + giorno.ToString()  +" come batteria corrente?", "IMPOSTA BATTERIA CORRENTE", MessageBoxButton.YesNo);
            if (dialogResult == MessageBoxResult.No)
                return;

            int nbatteria;
            xBool = int.TryParse(lbBatteria.Content.ToString(), out nbatteria);
            int campoFisico;
            // lbCampo holds the field name from PROGRAMMA_CAMPI, matched here against CAMPOFISICO;
            // a non-numeric name gives 0.
            int.TryParse(lbCampo.Content.ToString(), out campoFisico);
            string query = "UPDATE BATTERIE SET FLAG_STATO='1' WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO="+ giorno.ToString() + " AND CAMPOFISICO=" + campoFisico.ToString() + " AND BATTERIA=" + nbatteria.ToString();
            xBool = MainWindow._controller.EseguiQueryGenerica(query);
            // Runs after the current battery is set. Example: choosing battery 4 gives 1 to
            // battery 4, 2 to batteries 1 to 3 and 0 to batteries 5 and up.
            query = "UPDATE BATTERIE SET FLAG_STATO='2' WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO="+ giorno.ToString() + " AND CAMPOFISICO=" + campoFisico.ToString() + " AND BATTERIA<" + nbatteria.ToString();
            xBool = MainWindow._controller.EseguiQueryGenerica(query);
            query = "UPDATE BATTERIE SET FLAG_STATO='0' WHERE IDGARA=" + MainWindow.glo.idgara.ToString()  +  " AND GIORNO="+ giorno.ToString() + " AND CAMPOFISICO=" + campoFisico.ToString() + " AND BATTERIA>" + nbatteria.ToString();
            xBool = MainWindow._controller.EseguiQueryGenerica(query);
            cvStato.Visibility = Visibility.Hidden;
            _95_statoBatterie();
        }

        private void button_Click_1(object sender, RoutedEventArgs e)
        {
            // Runs the colouring pass on demand over the rows realised at that moment.
            _96_coloraStatoBatterie();
        }


        /// <summary>
        /// Walks up the visual tree starting with the element itself, so it returns child when
        /// child is already a T. Returns null when no ancestor matches.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                var parent = child as T;
                if (parent != null)
                    return parent;
                child = VisualTreeHelper.GetParent(child);
            }

            return null;
        }

        /// <summary>
        /// Uses the clicked row's day (column 0) and series (column 1) to list shooters whose
        /// positions in that day's batteries still have no hits or zeros. Each shooter shows squad,
        /// bib, name, field and battery.
        /// </summary>
        private void dgSerMan_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cell = dgSerMan.SelectedCells[0];
            DataTable dtx = new DataTable();
            dtx.Clear();
            int r = dgSerMan.Items.IndexOf(cell.Item);
            int col = cell.Column.DisplayIndex;

            string iGiorno = ((DataRowView)cell.Item)[0].ToString();
            // Convert.ToInt32 throws on a non-numeric cell. The series is compared as the text of
            // the parsed number, e.g. "03" becomes 3 and is matched as '3'.
            int gg = Convert.ToInt32(iGiorno);
            string iSerie = ((DataRowView)cell.Item)[1].ToString();
            int ss = Convert.ToInt32(iSerie);

            string query = "SELECT i.COGNOME_NOME, g.N_SQUADRA, g.PETTORALE, b.BATTERIA, b.CAMPO FROM BATTERIE b, BATTERIE_POSIZIONE p, ISCRIZIONI i, ISCRIZIONI_GIORNI g " +
                            " WHERE b.IDGARA=" + MainWindow.glo.idgara.ToString() + " AND b.ID=p.IDBATTERIA AND p.PROGRESSIVO>0 " +
                            "AND i.IDGARA=b.IDGARA AND i.PROGRESSIVO=p.PROGRESSIVO AND i.REISCRIZIONE=p.REISCRIZIONE " +
                            "AND i.ID=g.IDISCRIZIONI " +
                            "AND (p.BUONI+p.ZERI)=0   " +
                            "AND b.GIORNO = " + gg.ToString() + " AND g.GIORNO= b.GIORNO AND b.SERIE = '" + ss.ToString() + "'";

            DataTable dt = MainWindow._controller.EseguiQuery(query);
            // With no matches, dtx stays without columns and the detail grid shows nothing.
            if (dt.Rows.Count > 0)
            {

                dtx.Columns.Add("Squadra");
                dtx.Columns.Add("Pettorale");
                dtx.Columns.Add("Nominativo");
                dtx.Columns.Add("Campo");
                dtx.Columns.Add("Batteria");

                for (int i = 0; i < dt.Rows.Count; i ++)
                {
                    dtx.Rows.Add();

                    dtx.Rows[i]["Squadra"] = dt.Rows[i]["N_Squadra"].ToString();
                    dtx.Rows[i]["Pettorale"] = dt.Rows[i]["Pettorale"].ToString();
                    dtx.Rows[i]["Nominativo"] = dt.Rows[i]["Cognome_Nome"].ToString();
                    dtx.Rows[i]["Batteria"] = dt.Rows[i]["Batteria"].ToString();
                    dtx.Rows[i]["Campo"] = dt.Rows[i]["Campo"].ToString();
                }
            }

            dgSerManDett.ItemsSource = dtx.DefaultView;
        }

        private void dgStato_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {

        }


        private void cGiorno_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string s = cGiorno.SelectedItem?.ToString();
            // During SelectionChanged the combo's Text can still hold the previous day, and
            // _95_statoBatterie reads the day from Text, so the selected item is copied into it
            // first.
            cGiorno.Text = s;
            _95_statoBatterie();
        }

        private void bHelpStato_Click(object sender, RoutedEventArgs e)
        {
            // Shows or hides the state-grid help panel.
            cvHelpStato.Visibility = Visibility.Visible;
        }

        private void bChiudiHelpStato_Click(object sender, RoutedEventArgs e)
        {
            cvHelpStato.Visibility = Visibility.Hidden;
        }

        private void listFinISSF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void listFinISSF_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listFinISSF.SelectedItem != null)
            {
                // Mixed-team competitions (mixedTeam = 1) use the mixed-team final loader; all
                // others use the ISSF compact one.
                if (MainWindow.glo.mixedTeam == 1)
                    _30_MT_caricaFinaleMIXEDTEAMc(listFinISSF.SelectedItem.ToString());
                else
                    _30_caricaFinaleISSFc(listFinISSF.SelectedItem.ToString());

            }
        }


        /// <summary>
        /// Resets the compact ISSF final form for a free final with identifier "J", reads its
        /// phases for the current specialty, builds the shooter and phase controls, stores each
        /// phase's target count and number of shooters to exclude, then selects the tab tagged
        /// "FinaliCompatto".
        /// </summary>
        private void _30_creaFinaleLiberaISSFc(string finale)
        {
            int grupposfondo = 0;
            int nbatteria = 0;
            int nbat;
            int nfase = 0;
            int nfin;
            String finaleInserita = "";

            _312_rimuoveControlli(false);
            tBatteriaISSFc.Text = "";
            tDescrizioneISSFc.Text = "";
            tNComponentiSquadra.Text = "8";
            tCampoISSFc.Text = "";
            tSquadraISSFc.Text = "";
            nfase = 0;
            // Suggests a start 15 minutes from now, formatted as HH:mm, so 23:50 becomes 00:05.
            tOrarioISSFc.Text = DateTime.Now.AddMinutes(15).ToString("HH:mm");
            tFasec.Text = "1";

            string idf = "J";
            lIdentificativo.Content = idf;


            string query = "SELECT * FROM FINALI, FINALIFASI WHERE FINALI.CODICE=FINALIFASI.CODICEFINALE " +
                " AND IDENTIFICATIVO='" + idf + "' AND SPECIALITA = '" + MainWindow.glo.specialita +
                "' ORDER BY FINALIFASI.FASE";
            // Rows come one per phase in FASE order; the first row also carries the final's
            // shooter count and number of steps.
            DataTable dtFinali = MainWindow._controller.EseguiQuery(query);
            if (dtFinali.Rows.Count > 0)
            {
                xBool = int.TryParse(dtFinali.Rows[0]["NTiratori"].ToString(), out vnTiratori_c);
                xBool = int.TryParse(dtFinali.Rows[0]["NStep"].ToString(), out vnFasi_c);

                // A zero shooter or step count, which also covers a non-numeric value, stops
                // before any controls are built.
                if (vnTiratori_c == 0 | vnFasi_c == 0)
                {
                    MessageBox.Show("Errore nella definizione della fase");
                    return;
                }

                _31_DefinisceControlliISSFc(vnTiratori_c, vnFasi_c, false);

                for (int i = 0; i < dtFinali.Rows.Count; i++)
                {
                    // Row i fills phase slot i, so phase arrays and labels follow the FASE order
                    // of the query.
                    vFasi_c[i] = Convert.ToInt32(dtFinali.Rows[i]["Piattelli"].ToString());
                    vEscludere_c[i] = Convert.ToInt32(dtFinali.Rows[i]["TiratoridaEscludere"].ToString());
                    lPiattelli_c[i].Content = vFasi_c[i];
                }
            }
            // The form is cleared and the tab switched even when the query returns no phases.
            _30_ClearFinalec();

            foreach (object item in tab.Items)
            {
                TabItem tab1 = item as TabItem;
                if (tab1 != null && (tab1.Tag?.ToString() == "FinaliCompatto"))
                {
                    tab.SelectedItem = tab1;
                    break;
                }
            }
        }
    }
}
