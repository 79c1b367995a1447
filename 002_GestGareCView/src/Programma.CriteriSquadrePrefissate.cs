/*
 * Drives the criterion editing part of the Programma page. A search dialog returns an ID through
 * UserController.id_ricerca, and the handlers then query gestgaredb through MainWindow._controller
 * to fill text fields and the in-memory table dtgruppicriteriprefissate, one row per group. In the
 * dgCatQuaCriteriPrefissate grid, a blue cell background is the only record of which category and
 * qualification pairs are chosen: clicks toggle it, double-clicking a group row repaints it, and
 * saving reads it back into a "Categoria;Qualifica|" string. GruppoCriterioSelezionato links the
 * steps: a double click sets it so the next save edits that group, while an empty value makes save
 * append a new group. The other handlers copy one refund amount into the category and
 * qualification tables, and load a chosen day's schedule into two tables.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using ListViewItem = System.Windows.Controls.ListViewItem;
using ListView = System.Windows.Controls.ListView;
using ComboBox = System.Windows.Controls.ComboBox;
using Button = System.Windows.Controls.Button;
using GestGareC_Controller;
using Window = System.Windows.Window;
using DataGrid = System.Windows.Controls.DataGrid;
using System.Data.Odbc;
using System.Windows.Markup;




namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Programma.xaml
    /// </summary>
    public partial class Programma : System.Windows.Controls.Page, Interface1
    {
        /// <summary>
        /// Opens the criterion search and, when a result comes back, clears the grid highlights and
        /// reloads the criterion header, its first testata and that testata's groups. Clearing
        /// id_ricerca before the modal dialog lets an empty value afterwards mean that nothing was
        /// picked.
        /// </summary>
        private void bCercaCriterioSquadra_Click(object sender, RoutedEventArgs e)
        {
            UserController.id_ricerca = "";
            RicercaDinamica a = new RicercaDinamica("gruppoprefissate", "");
            a.ShowDialog();

            if (UserController.id_ricerca != "")
            {
                // Row 0 and column 0 hold the headers, so both loops start at 1 and only data
                // cells are reset to white. ContainerFromIndex gives null for rows whose container
                // has not been generated, and those rows are skipped.
                for (int j = 1; j < dgCatQuaCriteriPrefissate.Items.Count; j++)
                {
                    DataRowView rowView = (DataRowView)dgCatQuaCriteriPrefissate.Items[j];
                    for (int i = 1; i < dgCatQuaCriteriPrefissate.Columns.Count; i++)
                    {
                        DataGridRow row = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(j);
                        if (row != null)
                        {
                            DataGridCell cell = GetCellIndex(row, i);
                            cell.Background = Brushes.White;

                        }
                    }

                }
                tIdCriterioPrefissate.Text = UserController.id_ricerca;
                string query = "select * from gestgaredb.criterisquadreprefissate where ID = " + tIdCriterioPrefissate.Text;
                // The query is built from the search result ID that was just written into the text
                // box.
                DataTable dt = MainWindow._controller.EseguiQuery(query);
                if (dt.Rows.Count > 0)
                {
                    // Column 3 of the criterion row overwrites the ID just written, while the
                    // queries below keep using UserController.id_ricerca.
                    tIdCriterioPrefissate.Text = dt.Rows[0][3].ToString().Trim();
                    tNumeroComponentiPrefissate.Text = dt.Rows[0]["N_Componenti"].ToString().Trim();
                    // Only the text "0" clears the box; any other stored value, including an empty
                    // one, ticks it.
                    cbAccettaCategorieInferioriPrefissate.IsChecked = (dt.Rows[0]["AccettaCategorieInferiori"].ToString().Trim() == "0" ? false : true);

                    // limit 0,1 after ordering by IDTestata picks the testata with the lowest
                    // number, so that one is shown after a criterion search.
                    query = "Select * from gestgaredb.criterisquadreprefissate_testata where IDCriterio = " + UserController.id_ricerca +
                        "  order by IDTestata limit 0,1";
                    DataTable valori = MainWindow._controller.EseguiQuery(query);
                    // Clearing here, before the testata check, leaves the groups table empty when
                    // the criterion has no testata.
                    dtgruppicriteriprefissate.Rows.Clear();
                    tGruppoCriterioPrefissate.Text = "";
                    tDescrizioneCriterioSquadraPrefissate.Text = "";
                    if (valori.Rows.Count > 0)
                    {
                        tGruppoCriterioPrefissate.Text = valori.Rows[0][1].ToString().Trim();
                        tDescrizioneCriterioSquadraPrefissate.Text = valori.Rows[0][2].ToString().Trim();
                        // Returns one row per group: group_concat joins each "Categoria;Qualifica"
                        // pair with '|', and the join with the gruppi table adds that group's
                        // Minimo and Massimo.
                        query = $@"select  a.IDTestata, a.IDGruppo, group_concat(CONCAT(Categoria,';',Qualifica) separator '|') 'Scelte', Minimo, Massimo 
			                    FROM gestgaredb.criterisquadreprefissate_catqua a, gestgaredb.criterisquadreprefissate_gruppi b 
			                     where a.IDCriterio = {UserController.id_ricerca} and a.IDTestata = { valori.Rows[0][1].ToString().Trim()} and 
			                    a.IdCriterio = b.IdCriterio and a.IDTestata = b.IDTestata and a.IDGRUPPO = b.IDGruppo 
                                group by a.IDCriterio, a.IDTestata, a.IDGruppo ";
                        DataTable dt3 = MainWindow._controller.EseguiQuery(query);
                        for (int i = 0; i < dt3.Rows.Count; i++)
                        {
                            DataRow row = dtgruppicriteriprefissate.NewRow();
                            row[0] = dt3.Rows[i][1].ToString().Trim(); //numero gruppo
                            // The extra trailing '|' gives the same shape the save handler builds,
                            // where every pair ends with '|'; for example "A;Q1|B;Q1" becomes
                            // "A;Q1|B;Q1|".
                            row[1] = dt3.Rows[i][2].ToString().Trim() + "|";
                            row[2] = dt3.Rows[i][3].ToString().Trim();
                            row[3] = dt3.Rows[i][4].ToString().Trim();

                            dtgruppicriteriprefissate.Rows.Add(row);

                        }




                    }



                }
            }
        }

        /// <summary>
        /// A criterion that a registration with a team still uses in the current year and
        /// competition cannot be deleted. The check needs a numeric ID, so empty or non-numeric
        /// text returns without a message.
        /// </summary>
        private void bCancellaCriterioPrefissate_Click(object sender, RoutedEventArgs e)
        {
            if (tIdCriterioPrefissate.Text == "") return;
            if (!int.TryParse(tIdCriterioPrefissate.Text, out int idCriterio)) return;
            // Year and competition come from MainWindow.glo, not from the tAnno and tGara boxes.
            string query = "select * from gestgaredb.iscrizioni where anno = " + MainWindow.glo.anno.ToString()
                + " and gara = " + MainWindow.glo.gara.ToString() + " and Criteri_Squadra = " + idCriterio.ToString() +
                " and Squadra <> ''";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            if (dt.Rows.Count > 0)
            {

                MessageBox.Show("Attenzione. Criteri Squadra già associato a uno o più iscritti. Impossibile continuare");
                return;

            }

            // Runs only after the check passes: delete first, then clear the group fields.
            _01_CancellaCriterioPrefissate();
            _01_PulisciGruppoCriteriPrefissate();
        }

        /// <summary>
        /// Needs a loaded criterion, whose ID is passed to the dialog as its filter; the chosen
        /// testata number comes back through UserController.id_ricerca.
        /// </summary>
        private void bCercaGruppoCriterioPrefissate_Click(object sender, RoutedEventArgs e)
        {
            if (tIdCriterioPrefissate.Text == "") return;
            UserController.id_ricerca = "";
            RicercaDinamica a = new RicercaDinamica("gruppodettaglioprefissate", tIdCriterioPrefissate.Text);
            a.ShowDialog();

            if (UserController.id_ricerca != "")
            {
                for (int j = 1; j < dgCatQuaCriteriPrefissate.Items.Count; j++)
                {
                    DataRowView rowView = (DataRowView)dgCatQuaCriteriPrefissate.Items[j];
                    for (int i = 1; i < dgCatQuaCriteriPrefissate.Columns.Count; i++)
                    {
                        DataGridRow row = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(j);
                        if (row != null)
                        {
                            DataGridCell cell = GetCellIndex(row, i);
                            cell.Background = Brushes.White;

                        }
                    }

                }

                // The highlights are already cleared when a non-numeric year, competition or
                // criterion ID makes this return, so the grid is left blank beside the old fields.
                if (!int.TryParse(tAnno.Text, out int anno) || !int.TryParse(tGara.Text, out int gara) || !int.TryParse(tIdCriterioPrefissate.Text, out int idCriterio)) return;
                // Looks the criterion up by year, competition and IDCriterio and takes the row
                // with the lowest Id; column 0 of that row then keys the testata and group
                // queries.
                string query = $@"select * from gestgaredb.criterisquadreprefissate where Anno = {anno} and Gara = {gara} and IDCriterio = {idCriterio} order by Id limit 0,1";
                DataTable dt = MainWindow._controller.EseguiQuery(query);
                if (dt.Rows.Count > 0)
                {
                    // As in the criterion search, column 3 replaces the ID text; here Descrizione
                    // also fills the group description box.
                    tIdCriterioPrefissate.Text = dt.Rows[0][3].ToString().Trim();
                    tNumeroComponentiPrefissate.Text = dt.Rows[0]["N_Componenti"].ToString().Trim();
                    tDescrizioneGruppoCriterioPrefissate.Text = dt.Rows[0]["Descrizione"].ToString().Trim();
                    cbAccettaCategorieInferioriPrefissate.IsChecked = (dt.Rows[0]["AccettaCategorieInferiori"].ToString().Trim() == "0" ? false : true);

                    query = "Select * from gestgaredb.criterisquadreprefissate_testata where IDCriterio = " + dt.Rows[0][0].ToString().Trim() +
                        " and IDTestata =" + UserController.id_ricerca + " ";
                    DataTable valori = MainWindow._controller.EseguiQuery(query);
                    if (valori.Rows.Count > 0)
                    {
                        tGruppoCriterioPrefissate.Text = valori.Rows[0][1].ToString().Trim();
                        tDescrizioneCriterioSquadraPrefissate.Text = valori.Rows[0][2].ToString().Trim();
                        // Reads the same testata again by the number just shown in
                        // tGruppoCriterioPrefissate, to fill tDescrizioneCriterioSquadra.
                        query = "select * from gestgaredb.criterisquadreprefissate_testata where IDTestata = " + tGruppoCriterioPrefissate.Text + " and IDCriterio = " + dt.Rows[0][0].ToString().Trim();
                        DataTable dt2 = MainWindow._controller.EseguiQuery(query);
                        if (dt2.Rows.Count > 0)
                        {
                            tDescrizioneCriterioSquadra.Text = dt2.Rows[0][2].ToString().Trim();
                            query = $@"select  a.IDTestata, a.IDGruppo, group_concat(CONCAT(Categoria,';',Qualifica) separator '|') 'Scelte', Minimo, Massimo FROM gestgaredb.criterisquadreprefissate_catqua a, gestgaredb.criterisquadreprefissate_gruppi b  where a.IDCriterio = {dt.Rows[0][0].ToString().Trim()} and a.IDTestata = {tGruppoCriterioPrefissate.Text} and a.IdCriterio = b.IdCriterio and a.IDTestata = b.IDTestata and a.IDGRUPPO = b.IDGruppo group by a.IdCriterio, a.IDTestata, a.IDGruppo ";
                            // The groups table is cleared only here, so when either testata lookup
                            // finds nothing, the groups shown before stay.
                            dtgruppicriteriprefissate.Rows.Clear();
                            DataTable dt3 = MainWindow._controller.EseguiQuery(query);
                            for (int i = 0; i < dt3.Rows.Count; i++)
                            {
                                DataRow row = dtgruppicriteriprefissate.NewRow();
                                row[0] = dt3.Rows[i][1].ToString().Trim(); //numero gruppo
                                row[1] = dt3.Rows[i][2].ToString().Trim() + "|";
                                row[2] = dt3.Rows[i][3].ToString().Trim();
                                row[3] = dt3.Rows[i][4].ToString().Trim();

                                dtgruppicriteriprefissate.Rows.Add(row);
                            }
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Prepares the form for a new group by clearing the group number, the limits, the
        /// description, the groups table and the grid highlights.
        /// </summary>
        private void bNuovoGruppoCriterioSquadraPrefissate_Click(object sender, RoutedEventArgs e)
        {
            tGruppoCriterioPrefissate.Text = "";
            tMinimoCriteriPrefissate.Text = "";
            tMassimoCriteriPrefissate.Text = "";
            tDescrizioneCriterioSquadraPrefissate.Text = "";
            dtgruppicriteriprefissate.Rows.Clear();
            for (int j = 1; j < dgCatQuaCriteriPrefissate.Items.Count; j++)
            {
                DataRowView rowView = (DataRowView)dgCatQuaCriteriPrefissate.Items[j];
                for (int i = 1; i < dgCatQuaCriteriPrefissate.Columns.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(j);
                    if (row != null)
                    {
                        DataGridCell cell = GetCellIndex(row, i);
                        cell.Background = Brushes.White;

                    }
                }
            }

        }

        private void bCancellaGruppoCriterioPrefissate_Click(object sender, RoutedEventArgs e)
        {
            // Same order as the criterion delete: remove first, then clear the group fields.
            _01_CancellaGruppoCriterioPrefissate();
            _01_PulisciGruppoCriteriPrefissate();
        }


        /// <summary>
        /// Collects every blue data cell into a group string, then either appends a new row to
        /// dtgruppicriteriprefissate or rewrites the row picked by double click, and finally clears
        /// the highlights and the limit fields.
        /// </summary>
        private void bSalvaCriterioSquadraPrefissate_Click(object sender, RoutedEventArgs e)
        {


            string gruppo = "";

            for (int j = 1; j < dgCatQuaCriteriPrefissate.Items.Count; j++)
            {
                DataRowView rowView = (DataRowView)dgCatQuaCriteriPrefissate.Items[j];
                for (int i = 1; i < dgCatQuaCriteriPrefissate.Columns.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(j);
                    if (row != null)
                    {

                        DataGridCell cell = GetCellIndex(row, i);
                        // Comparing by reference with Brushes.Blue works because the click and
                        // double-click handlers assign that same shared brush.
                        if (cell.Background == Brushes.Blue)
                        {
                            DataRowView rowView1 = (DataRowView)dgCatQuaCriteriPrefissate.Items[0];
                            // Each blue cell adds "category from row 0;qualification from column
                            // 0|". For example, with "A" in column 1 and "B" in column 2 of row 0,
                            // and row 2 starting with "Q1", blue cells at (2,1) and (2,2) give
                            // "A;Q1|B;Q1|".
                            gruppo = gruppo + rowView1.Row.ItemArray[i].ToString().Trim() + ";" + rowView.Row.ItemArray[0].ToString().Trim() + "|";
                        }
                    }
                }
            }
            // Starting from "0" gives the first group in an empty table the number 1.
            string ID = "0";
            if (tGruppoCriterioPrefissate.Text == "")
            {

                // An empty GruppoCriterioSelezionato means no group was picked by double click, so
                // a new group is added.
                if (GruppoCriterioSelezionato == "")    // aggiungo grupe prima vuoto
                {



                    // Takes the largest group number shown and adds 1; for example, numbers 1, 3
                    // and 2 give a maximum of 3, so the new group is 4. Column 0 must hold whole
                    // numbers for Convert.ToInt32.
                    for (int i = 0; i < dtCriteriDettaglioPrefissate.Items.Count; i++)
                    {
                        DataRowView rowView1 = (DataRowView)dtCriteriDettaglioPrefissate.Items[i];

                        if (Convert.ToInt32(rowView1.Row.ItemArray[0].ToString().Trim()) >= Convert.ToInt32(ID))
                        {
                            ID = rowView1.Row.ItemArray[0].ToString().Trim();

                        }
                    }
                    ID = (Convert.ToInt32(ID) + 1).ToString().Trim();



                    // Columns are 0 group number, 1 pair string, 2 Minimo and 3 Massimo, the same
                    // layout the load handlers fill.
                    DataRow row0 = dtgruppicriteriprefissate.NewRow();
                    row0[0] = ID;
                    row0[1] = gruppo;
                    row0[2] = tMinimoCriteriPrefissate.Text;
                    row0[3] = tMassimoCriteriPrefissate.Text;
                    dtgruppicriteriprefissate.Rows.Add(row0);


                }
                else // modifico su gruppo preesistente già selezionato
                {
                    // Finds the shown row whose number matches the selected group and takes its
                    // position in dtgruppicriteriprefissate; if numbers repeat, the last match
                    // wins. The selected number must be present, because ID otherwise stays empty
                    // and Convert.ToInt32 needs a number.
                    ID = "";

                    for (int i = 0; i < dtCriteriDettaglioPrefissate.Items.Count; i++)
                    {
                        DataRowView rowView = (DataRowView)dtCriteriDettaglioPrefissate.Items[i];
                        if (rowView.Row.ItemArray[0].ToString().Trim() == GruppoCriterioSelezionato)
                        {
                            ID = dtgruppicriteriprefissate.Rows.IndexOf(rowView.Row).ToString().Trim();

                        }

                    }
                    dtgruppicriteriprefissate.Rows[Convert.ToInt32(ID)][1] = gruppo;
                    dtgruppicriteriprefissate.Rows[Convert.ToInt32(ID)][2] = tMinimoCriteriPrefissate.Text;
                    dtgruppicriteriprefissate.Rows[Convert.ToInt32(ID)][3] = tMassimoCriteriPrefissate.Text;
                    // AcceptChanges commits the three edits as the row's current values.
                    dtgruppicriteriprefissate.AcceptChanges();


                }

            }
            else
            {
                // Same add and edit steps as above, for when a group number is shown in the text
                // box.
                if (GruppoCriterioSelezionato == "")    // aggiungo grupe prima vuoto
                {

                    for (int i = 0; i < dtCriteriDettaglioPrefissate.Items.Count; i++)
                    {
                        DataRowView rowView1 = (DataRowView)dtCriteriDettaglioPrefissate.Items[i];

                        if (Convert.ToInt32(rowView1.Row.ItemArray[0].ToString().Trim()) >= Convert.ToInt32(ID))
                        {
                            ID = rowView1.Row.ItemArray[0].ToString().Trim();

                        }

                    }
                    ID = (Convert.ToInt32(ID) + 1).ToString().Trim();
                    DataRow row0 = dtgruppicriteriprefissate.NewRow();
                    row0[0] = ID;
                    row0[1] = gruppo;
                    row0[2] = tMinimoCriteriPrefissate.Text;
                    row0[3] = tMassimoCriteriPrefissate.Text;
                    dtgruppicriteriprefissate.Rows.Add(row0);


                }
                else // modifico su gruppo preesistente già selezionato
                {
                    ID = "";

                    for (int i = 0; i < dtCriteriDettaglioPrefissate.Items.Count; i++)
                    {
                        DataRowView rowView = (DataRowView)dtCriteriDettaglioPrefissate.Items[i];
                        if (rowView.Row.ItemArray[0].ToString().Trim() == GruppoCriterioSelezionato)
                        {
                            ID = dtgruppicriteriprefissate.Rows.IndexOf(rowView.Row).ToString().Trim();

                        }

                    }
                    dtgruppicriteriprefissate.Rows[Convert.ToInt32(ID)][1] = gruppo;
                    dtgruppicriteriprefissate.Rows[Convert.ToInt32(ID)][2] = tMinimoCriteriPrefissate.Text;
                    dtgruppicriteriprefissate.Rows[Convert.ToInt32(ID)][3] = tMassimoCriteriPrefissate.Text;
                    dtgruppicriteriprefissate.AcceptChanges();
                }

            }
            // After either path the highlights are reset and the selection cleared, so the next
            // save starts a new group unless another group is double-clicked first.
            for (int j = 1; j < dgCatQuaCriteriPrefissate.Items.Count; j++)
            {
                DataRowView rowView = (DataRowView)dgCatQuaCriteriPrefissate.Items[j];
                for (int i = 1; i < dgCatQuaCriteriPrefissate.Columns.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(j);
                    if (row != null)
                    {
                        DataGridCell cell = GetCellIndex(row, i);
                        cell.Background = Brushes.White;

                    }
                }
            }

            GruppoCriterioSelezionato = "";
            tMinimoCriteriPrefissate.Text = "";
            tMassimoCriteriPrefissate.Text = "";


        }

        /// <summary>
        /// Toggles the blue selection for the clicked area: the corner cell flips every data cell,
        /// a cell in column 0 flips its row, a cell in row 0 flips its column, and any other cell
        /// flips only itself.
        /// </summary>
        private void dgCatQuaCriteriPrefissate_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dgCatQuaCriteriPrefissate.SelectedCells.Count == 0) return;
            // Only SelectedCells[0] is used, even when more cells are selected.
            DataGridCellInfo cell = dgCatQuaCriteriPrefissate.SelectedCells[0];

            int rowIndex = dgCatQuaCriteriPrefissate.Items.IndexOf(cell.Item);

            // DisplayIndex is the column's on-screen position, and it serves both as the index
            // into the row data and as the cell index passed to GetCellIndex.
            int columnIndex = cell.Column.DisplayIndex;

            string cellContent = ((DataRowView)cell.Item)[columnIndex].ToString();

            if (rowIndex == 0 && columnIndex == 0)
            {
                for (int j = 1; j < dgCatQuaCriteriPrefissate.Items.Count; j++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(j);
                    if (row != null)
                    {
                        for (int i = 1; i < dgCatQuaCriteriPrefissate.Columns.Count; i++)
                        {
                            DataGridCell cell1 = GetCellIndex(row, i);
                            if (cell1 != null)
                            {
                                // Each cell flips on its own: blue becomes white and any other
                                // background becomes blue. For example, clicking the corner when
                                // Q1/A is blue and Q2/A is white leaves Q1/A white and Q2/A blue.
                                cell1.Background = cell1.Background == Brushes.Blue ? Brushes.White : Brushes.Blue;

                            }
                        }

                    }
                }
            }
            else if (rowIndex != 0 && columnIndex == 0)
            {
                DataGridRow row = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(rowIndex);
                if (row != null)
                {
                    for (int i = 1; i < dgCatQuaCriteriPrefissate.Columns.Count; i++)
                    {
                        DataGridCell cellrow = GetCellIndex(row, i);
                        if (cellrow != null)
                        {
                            cellrow.Background = cellrow.Background == Brushes.Blue ? Brushes.White : Brushes.Blue;

                        }
                    }
                }
            }
            else if (rowIndex == 0 && columnIndex != 0)
            {
                // Row 0 is the header row, so only rows 1 and up are toggled in the chosen column.
                for (int j = 1; j < dgCatQuaCriteriPrefissate.Items.Count; j++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(j);
                    DataGridCell cellColumn = GetCellIndex(row, columnIndex);
                    if (cellColumn != null)
                    {
                        cellColumn.Background = cellColumn.Background == Brushes.Blue ? Brushes.White : Brushes.Blue;

                    }
                }
            }
            else
            {
                DataGridCell cell1 = GetCell(dgCatQuaCriteriPrefissate, cell);
                cell1.Background = cell1.Background == Brushes.Blue ? Brushes.White : Brushes.Blue;
            }


        }

        /// <summary>
        /// Delete removes the selected group row; with no selection nothing happens.
        /// </summary>
        private void dtCriteriDettaglioPrefissate_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                int li1 = dtCriteriDettaglioPrefissate.SelectedIndex;
                if (li1 >= 0 && dtCriteriDettaglioPrefissate.SelectedItem is DataRowView rigaSel)
                {
                    rigaSel.Row.Delete();
                    // AcceptChanges drops the row marked deleted, so the save loops over Rows
                    // do not meet it.
                    dtgruppicriteriprefissate.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Double-clicking a group row loads it for editing: its number becomes
        /// GruppoCriterioSelezionato, its columns 2 and 3 fill the limit boxes, and its pair string
        /// is painted back onto the grid as blue cells.
        /// </summary>
        private void dtCriteriDettaglioPrefissate_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {


            System.Windows.IInputElement element = e.MouseDevice.DirectlyOver;
            if (element != null && element is FrameworkElement)
            {
                // Reacts only when the element under the mouse sits directly inside a DataGridCell
                // and exactly one row is selected; other double clicks do nothing.
                if (((FrameworkElement)element).Parent is DataGridCell)
                {
                    var grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        var rowView = grid.SelectedItem as DataRowView;
                        if (rowView != null)
                        {
                            DataRow row = rowView.Row;
                            string numero = row.ItemArray[0].ToString().Trim();
                            string valori = row.ItemArray[2].ToString().Trim();
                            string qualifiche = row.ItemArray[3].ToString().Trim();
                            GruppoCriterioSelezionato = numero;
                            tMinimoCriteriPrefissate.Text = valori;
                            tMassimoCriteriPrefissate.Text = qualifiche;
                            // Clears all highlights before painting, so only the picked group's
                            // pairs end up blue.
                            for (int j = 1; j < dgCatQuaCriteriPrefissate.Items.Count; j++)
                            {
                                DataRowView rowView1 = (DataRowView)dgCatQuaCriteriPrefissate.Items[j];
                                for (int i = 1; i < dgCatQuaCriteriPrefissate.Columns.Count; i++)
                                {
                                    DataGridRow row1 = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(j);
                                    if (row1 != null)
                                    {
                                        DataGridCell cell = GetCellIndex(row1, i);
                                        cell.Background = Brushes.White;

                                    }
                                }
                            }
                            // Walks the row and column headers of dtGruppiClassificheTabellone and
                            // paints grid cell (j,i) blue when a pair's category equals the row 0
                            // value of column i and its qualification equals the column 0 value of
                            // row j. For example, the pair "A;Q1" matches where row 0 holds "A"
                            // and the row starts with "Q1".
                            for (int j = 1; j < dtGruppiClassificheTabellone.Rows.Count; j++)
                            {
                                for (int i = 1; i < dtGruppiClassificheTabellone.Columns.Count; i++)
                                {
                                    string[] valoriCriteri = row.ItemArray[1].ToString().Trim().Split('|');
                                    for (int sk = 0; sk < valoriCriteri.Length; sk++)
                                    {
                                        string[] valoriCriteri1 = valoriCriteri[sk].Split(';');

                                        if (valoriCriteri1[0] == dtGruppiClassificheTabellone.Rows[0].ItemArray[i].ToString().Trim() &&
                                            dtGruppiClassificheTabellone.Rows[j].ItemArray[0].ToString().Trim() == valoriCriteri1[1])
                                        {
                                            DataGridRow row2 = (DataGridRow)dgCatQuaCriteriPrefissate.ItemContainerGenerator.ContainerFromIndex(j);
                                            if (row2 != null)
                                            {
                                                DataGridCell cell = GetCellIndex(row2, i);
                                                cell.Background = Brushes.Blue;

                                            }
                                        }
                                    }
                                }
                            }


                        }
                    }
                }
            }

        }

        private void dtCriteriDettaglioPrefissate_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void dgCat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {




        }



        /// <summary>
        /// Offers to copy the reference refund amount into column 2 of every qualification and
        /// category row. It asks first, and does nothing when both tables are empty or the box is
        /// blank.
        /// </summary>
        private void tImportoRifReintegro_LostFocus(object sender, RoutedEventArgs e)
        {
            if (dtQualifiche.Rows.Count == 0 && dtCategorie.Rows.Count == 0) return;


            // Aggiorna gli importi reintegro per categorie e qualifiche
            if (tImportoRifReintegro.Text.Trim() == "") return;
            MessageBoxResult result = System.Windows.MessageBox.Show("Vuoi aggiornare gli importi reintegro per categorie e qualifiche?", "ATTENZIONE?", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;

            for (int i = 0; i < dtQualifiche.Rows.Count; i++)
            {
                // Dots become commas before Convert.ToDecimal, which parses with the current
                // culture, so "12.50" reads as 12.5 where the comma is the decimal separator. Text
                // that is not a number makes the conversion throw.
                dtQualifiche.Rows[i][2] = Convert.ToDecimal(tImportoRifReintegro.Text.Replace(".", ","));
            }
            for (int i = 0; i < dtCategorie.Rows.Count; i++)
            {
                dtCategorie.Rows[i][2] = Convert.ToDecimal(tImportoRifReintegro.Text.Replace(".", ","));
            }
        }

        private void dgCatGruppi_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Loads the schedule for the chosen day: one dtSequenzeIOL row per group with its first
        /// and last time, one dtSviluppoIOL row per entry, and the day's first and last time in the
        /// two time boxes.
        /// </summary>
        private void cGiorno_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The tables are emptied before the index check, so choosing the first item or
            // clearing the selection leaves both empty.
            dtSviluppoIOL.Rows.Clear();
            dtSequenzeIOL.Rows.Clear();

            if (cGiorno.SelectedIndex <= 0) return;

            // Grouping by day, group, description, field and date gives one row for each distinct
            // combination on that date.
            string query = @"select Giorno, Gruppo, Des_Gruppo 'Descrizione Gruppo',
                Campo,DATE_FORMAT(DataCorr,'%Y-%m-%d') 'Data' 
                from gestgaredb.batterieonline where anno = " + MainWindow.glo.anno.ToString() + @" and Gara = " + MainWindow.glo.gara.ToString() + @"
                and DataCorr = '" + cGiorno.Items[cGiorno.SelectedIndex]?.ToString() + "'\r\n                group by giorno, Gruppo,Des_Gruppo, Campo,DataCorr\t\r\n                order by Gruppo";
            DataTable dt = MainWindow._controller.EseguiQuery(query);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Ordering by Orario descending with limit 0,1 gives the group's latest time
                // (dt1), and the next query, without DESC, gives its earliest (dt2). Anno and Gara
                // are written as @p0 and @p1 and passed separately to Seleziona.
                query = "Select Orario from gestgaredb.batterieonline where anno = @p0 and Gara = @p1 and DataCorr = '" + dt.Rows[i]["Data"].ToString().Trim() + "' and Gruppo = " + dt.Rows[i]["Gruppo"].ToString().Trim() + " order by Orario DESC limit 0,1";
                DataTable dt1 = MainWindow._controller.Seleziona(query, MainWindow.glo.anno, MainWindow.glo.gara);
                query = "Select Orario from gestgaredb.batterieonline where anno = @p0 and Gara = @p1 and DataCorr = '" + dt.Rows[i]["Data"].ToString().Trim() + "' and Gruppo = " + dt.Rows[i]["Gruppo"].ToString().Trim() + " order by Orario limit 0,1";
                DataTable dt2 = MainWindow._controller.Seleziona(query, MainWindow.glo.anno, MainWindow.glo.gara);

                // Values are copied by position, so the first columns of dtSequenzeIOL must follow
                // the select order Giorno, Gruppo, Descrizione Gruppo, Campo, Data; the two times
                // then go into named columns.
                DataRow row1 = dtSequenzeIOL.NewRow();
                for (int i1 = 0; i1 < dt.Columns.Count; i1++)
                {
                    row1[i1] = dt.Rows[i][i1].ToString().Trim();
                }
                row1["Ora Inizio"] = dt2.Rows[0][0].ToString().Trim();
                row1["Ora Fine"] = dt1.Rows[0][0].ToString().Trim();
                dtSequenzeIOL.Rows.Add(row1);

                // Marks each sequence element whose Nome equals the group description; elements
                // already marked stay marked.
                foreach (var elemento in ElementiSequenza)
                {
                    if (elemento.Nome == dt.Rows[i]["Descrizione Gruppo"].ToString().Trim())
                    {
                        elemento.Selezionato = true;

                    }
                }
                // Setting ItemsSource to null and back makes the ListView rebuild its items, so
                // the changed Selezionato values show.
                lvSequenze.ItemsSource = null;
                lvSequenze.ItemsSource = ElementiSequenza;

            }
            // Note is an empty column in the result. Rows are ordered by time and then field, and
            // are copied by position into dtSviluppoIOL, so its column order must match this
            // select.
            query = @"select DATE_FORMAT(DataCorr,'%Y-%m-%d') 'Data' , Orario, Gruppo, Des_Gruppo 'Sequenza Campi', Batteria, '' as 'Note',Squadra
                from gestgaredb.batterieonline where anno = " + MainWindow.glo.anno.ToString() + @" and Gara = " + MainWindow.glo.gara.ToString() + @"
                and DataCorr = '" + cGiorno.Items[cGiorno.SelectedIndex]?.ToString() + "'\r\n                order by Orario, Campo";
            DataTable dt3 = MainWindow._controller.EseguiQuery(query);
            for (int i = 0; i < dt3.Rows.Count; i++)
            {
                DataRow row2 = dtSviluppoIOL.NewRow();
                for (int i1 = 0; i1 < dt3.Columns.Count; i1++)
                {
                    row2[i1] = dt3.Rows[i][i1].ToString().Trim();
                }
                dtSviluppoIOL.Rows.Add(row2);
            }
            // Day-wide latest (dt4) and earliest (dt5) times: the earliest fills cbDaOraGara and
            // the latest fills cbAOraGara.
            query = "Select Orario from gestgaredb.batterieonline where anno = @p0 and Gara = @p1 and DataCorr = '" + cGiorno.Items[cGiorno.SelectedIndex]?.ToString() + "'  order by Orario DESC limit 0,1";
            DataTable dt4 = MainWindow._controller.Seleziona(query, MainWindow.glo.anno, MainWindow.glo.gara);
            query = "Select Orario from gestgaredb.batterieonline where anno = @p0 and Gara = @p1 and DataCorr = '" + cGiorno.Items[cGiorno.SelectedIndex]?.ToString() + "'  order by Orario limit 0,1";
            DataTable dt5 = MainWindow._controller.Seleziona(query, MainWindow.glo.anno, MainWindow.glo.gara);
            if (dt4.Rows.Count > 0) cbDaOraGara.Text = dt5.Rows[0][0].ToString().Trim();
            if (dt5.Rows.Count > 0) cbAOraGara.Text = dt4.Rows[0][0].ToString().Trim();

        }
    }
}
