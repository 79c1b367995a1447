/*
 * Builds the team-composition page's shooting-order grid, lets users toggle cells in the group
 * grid, and places shooters into slots. _04_LeggiOrdineDiTiro reads the configured fields from
 * PROGRAMMA_CAMPI and the saved ORDINETIRO data. It shows them in dgOti as a 40-row table with one
 * column per field, styled by dgOti_AutoGeneratedColumns, and returns through squPartenza the team
 * a day starts from. Clicks on dgCatGruppi switch cell backgrounds between blue and white through
 * the visual-tree helpers GetCell, GetCellIndex and GetVisualChild. A shooter reaches a slot
 * either by typing a name (tNome handlers and _01_cercaTiratore) or by double-clicking dgTiratori
 * after lPosRic has been given the 1-based slot. Queries are built by string concatenation, and
 * text taken from the UI or from earlier results goes through EscapeSql.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GestGareC_View
{
    public partial class ComposizioneSquadre : Page
    {
        /// <summary>
        /// Doubles each backslash and each single quote so the value can sit between single quotes
        /// in a concatenated SQL string, and turns null into an empty string; for example O'Neil
        /// becomes O''Neil.
        /// </summary>
        private static string EscapeSql(string valore)
        {
            return valore == null ? "" : valore.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Fills dgOti with a time column plus one column per configured field for 40 rows, and
        /// sets squPartenza to the team the day should start from. The day used for the
        /// starting-team arithmetic comes from tGiornoOti, while the per-field queries use the
        /// giorno argument. Exceptions are logged through _99_ScriviErrore and not rethrown.
        /// </summary>
        private void _04_LeggiOrdineDiTiro(int giorno, ref int squPartenza)
        {
            try
            {
                DataTable otiFinale = new DataTable();
                int numeroCampi = 1;
                // Gives the first 100 entries of otiRiga the labels "1" to "100".
                for (int i = 0; i < 100; i++) otiRiga[i] = (i + 1).ToString();

                DataTable dt = MainWindow._controller.EseguiQuery("SELECT CAMPO FROM PROGRAMMA_CAMPI WHERE IDPROGRAMMA=" + MainWindow.glo.idgara.ToString() + " ORDER BY SEQUENZA");
                // numeroCampi stays 1 when no field is configured, so the grid still gets one
                // field column; its name is null, so the header is just the prefix.
                if (dt.Rows.Count > 0) numeroCampi = dt.Rows.Count;
                string[] nomeCampi = new string[numeroCampi];
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        nomeCampi[i] = dt.Rows[i][0].ToString();
                    }
                }
                dt.Dispose();

                DataTable oti = new DataTable();
                string h;
                string j;
                bool xaaa;
                DateTime jj;
                bool xbbb;
                int xint;
                // An empty start time defaults to 09:00. CheckOra's result is joined to today's
                // date with seconds so that DateTime.TryParse can produce the first slot time.
                if (tOraOT.Text.ToString().Trim() == "") tOraOT.Text = "09:00";
                h = MainWindow._controller.CheckOra(tOraOT.Text);
                j = System.DateTime.Now.ToString("dd/MM/yyyy") + " " + h + ":00.000";
                xaaa = DateTime.TryParse(j, out jj);
                // If tDurata is not an integer, xint is 0 and every row shows the same time.
                xbbb = int.TryParse(tDurata.Text, out xint);

                oti.Columns.Add("Orario", typeof(string));
                for (int i = 0; i < numeroCampi; i++) oti.Columns.Add("C: " + nomeCampi[i]);
                // Each of the 40 rows gets the running time, advanced by xint minutes per row; for
                // example, 09:00 with a duration of 12 gives 09:00, 09:12, 09:24. If the start
                // time did not parse, the column stays blank.
                for (int i = 0; i < 40; i++)
                {
                    oti.Rows.Add();
                    if (xaaa)
                    {
                        oti.Rows[i][0] = jj.ToString("HH:mm");
                        jj = jj.AddMinutes(xint);
                    }
                    else
                    {
                        oti.Rows[i][0] = "";
                    }
                }

                otiFinale.Columns.Add("Orario");
                for (int i = 0; i < numeroCampi; i++)
                {
                    otiFinale.Columns.Add("C. " + nomeCampi[i], typeof(string));
                }
                for (int i = 0; i < 40; i++)
                {
                    otiFinale.Rows.Add();
                    otiFinale.Rows[i][0] = "Batt " + (i + 1).ToString();
                }

                // Removes the previous table's columns; if the method returns early below, dgOti
                // is left without columns.
                dgOti.Columns.Clear();

                int xGiorno = giorno;

                // The day typed in tGiornoOti replaces the giorno argument from here on. A
                // non-numeric or zero entry returns with squPartenza unchanged.
                xBool = int.TryParse(tGiornoOti.Text.ToString(), out xGiorno);
                if (xGiorno == 0) return;
                int xconfPrimoGiorno = MainWindow.glo.giorniDiGara;
                // A day beyond giorniDiGara starts from team 1, and the grid is not refreshed.
                if (xGiorno > xconfPrimoGiorno)
                {
                    squPartenza = 1;
                    return;
                }

                // xOTI[k] holds the team at the k-th position of the day-1, field-1 order; index 0
                // is not used.
                int[] xOTI = new int[200];

                int ii = 0;
                int xMaxBatt = 0;
                int xCont = 0;
                int xCentro = 0;
                int xx1 = 0;
                int xx2 = 0;

                // The reference order is always day 1, field 1, filtered to morning or afternoon
                // when MatPom is on, because later days take their starting team from a position
                // in that first order.
                string stringa = "SELECT SQUADRA FROM gestgaredb.ORDINETIRO, gestgaredb.ORDINETIRO_SQUADRE  WHERE IDGARA = " + MainWindow.glo.idgara.ToString() + " AND ORDINETIRO.ID=ORDINETIRO_SQUADRE.IDORDINETIRO  AND GIORNO = 1 AND CAMPO = 1";
                if (MainWindow.glo.MatPom)
                {
                    if (rbPomOti.IsChecked == true)
                        stringa += " AND ORDINETIRO.MATPOM='P'";
                    else
                        stringa += " AND ORDINETIRO.MATPOM='M'";
                }
                stringa += " ORDER BY PROGRESSIVO";
                DataTable dg = MainWindow._controller.EseguiQuery(stringa);
                if (dg != null)
                {
                    if (dg.Rows.Count > 0)
                    {
                        // i counts positions from 1, and positions whose team is 0 or less are
                        // skipped. xMaxBatt ends as the highest position holding a positive team.
                        // xCont becomes 1 as soon as any positive team is found, which is what
                        // enables the starting-team calculation below.
                        for (int i = 1; i <= dg.Rows.Count; i++)
                        {
                            ii = Convert.ToInt32(dg.Rows[i - 1][0]);
                            if (ii > 0)
                            {
                                xOTI[i] = ii;
                                if (i > xMaxBatt)
                                {
                                    xMaxBatt = i;
                                    xCont = 1;
                                }
                                else
                                {
                                    if (i == xMaxBatt) xCont++;
                                }
                            }
                        }
                    }
                }

                // Fields are numbered from 1 in ORDINETIRO, so loop index campo maps to CAMPO
                // campo+1 and to grid column campo+1, since column 0 is Orario. Rows follow
                // PROGRESSIVO, so the k-th team lands in row k-1, and a team of 0 leaves that cell
                // empty.
                for (int campo = 0; campo < numeroCampi; campo++)
                {
                    stringa = "SELECT SQUADRA FROM gestgaredb.ORDINETIRO, gestgaredb.ORDINETIRO_SQUADRE  WHERE IDGARA = " + MainWindow.glo.idgara.ToString() + " AND ORDINETIRO.ID=ORDINETIRO_SQUADRE.IDORDINETIRO  AND GIORNO = " + giorno.ToString() + " AND CAMPO = " + (campo + 1).ToString();
                    if (MainWindow.glo.MatPom)
                    {
                        if (rbPomOti.IsChecked == true)
                            stringa += " AND ORDINETIRO.MATPOM='P'";
                        else
                            stringa += " AND ORDINETIRO.MATPOM='M'";
                    }
                    stringa += " ORDER BY PROGRESSIVO";
                    DataTable xotig = MainWindow._controller.EseguiQuery(stringa);
                    if (xotig != null)
                    {
                        if (xotig.Rows.Count > 0)
                        {
                            for (int i = 1; i <= xotig.Rows.Count; i++)
                            {
                                ii = Convert.ToInt32(xotig.Rows[i - 1][0]);
                                if (ii > 0)
                                {
                                    oti.Rows[i - 1][campo + 1] = ii.ToString();
                                }
                            }
                        }
                    }
                }

                int uno = xOTI[1];
                int due = xOTI[2];
                // Day 1 always starts from team 1. For later days, xx1 is a position in the day-1
                // order, derived from the number of positions xx2 and the number of race days.
                if (xGiorno == 1)
                {
                    squPartenza = 1;
                }
                else
                {
                    if (xCont > 0)
                    {
                        xx2 = xMaxBatt;
                        if (xGiorno <= xconfPrimoGiorno)
                        {
                            // Even days: with 20 positions and 4 race days, Round(20/4) is 5, so
                            // xx1 is 6. With fewer than 3 race days the quotient is truncated
                            // instead, so 20 positions over 2 days give 20/2+1 = 11.
                            if (xGiorno % 2 == 0)
                            {
                                if (xconfPrimoGiorno >= 3)
                                {
                                    xx1 = ((int)Math.Round(((double)xx2) / ((double)xconfPrimoGiorno), MidpointRounding.AwayFromZero) + 1);
                                }
                                else
                                {
                                    xx1 = (int)(((double)xx2) / ((double)xconfPrimoGiorno) + 1);
                                }
                            }
                            else
                            {
                                // Odd days after the first: xCentro is the rounded share per day,
                                // and xx1 is the midpoint of the positions after it. With 20
                                // positions and 4 days, xCentro is 5 and xx1 is (15/2)+1+5 = 13
                                // using integer division.
                                xCentro = (int)Math.Round(((double)xx2) / ((double)xconfPrimoGiorno), MidpointRounding.AwayFromZero);
                                xx1 = ((xx2 - xCentro) / 2) + 1 + xCentro;
                            }
                            // An empty position, including one past the loaded positions, reads 0
                            // from xOTI and gives team 1.
                            if (xOTI[xx1] > 0) squPartenza = xOTI[xx1]; else squPartenza = 1;
                        }
                    }
                    else
                    {
                        squPartenza = 1;
                    }
                }

                dgOti.Visibility = Visibility.Hidden;
                dgOti.ItemsSource = oti.DefaultView;
                dgOti.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_04_LeggiOrdineDiTiro", ex.Message);
            }
        }

        /// <summary>
        /// Every column of dgOti becomes 40 wide, unsortable, with bold centred cells. The first
        /// column is then widened to 50 and gets its own style: white on blue when its header is
        /// Orario, black on cyan when it is Serie. New style objects are built on each call.
        /// </summary>
        private void dgOti_AutoGeneratedColumns(object sender, EventArgs e)
        {
            Style oStyle = new Style(typeof(DataGridCell));
            oStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            oStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            oStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            oStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextAlignmentProperty, TextAlignment.Center));
            foreach (DataGridColumn column in dgOti.Columns)
            {
                column.CanUserSort = false;
                column.Width = 40;
                column.CellStyle = oStyle;
            }

            if (dgOti.Columns.Count > 0)
            {
                DataGridColumn column = dgOti.Columns[0];
                column.Width = 50;
                Style cellStyle = new Style(typeof(DataGridCell));
                cellStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
                cellStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
                cellStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
                cellStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextAlignmentProperty, TextAlignment.Center));
                // Header?.ToString() keeps a null header from throwing; any other header leaves
                // the first column bold and centred with no colours.
                switch (column.Header?.ToString())
                {
                    case "Orario":
                        cellStyle.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.Blue));
                        cellStyle.Setters.Add(new Setter(Control.ForegroundProperty, System.Windows.Media.Brushes.White));
                        break;
                    case "Serie":
                        cellStyle.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.Cyan));
                        cellStyle.Setters.Add(new Setter(Control.ForegroundProperty, System.Windows.Media.Brushes.Black));
                        break;
                }
                column.CellStyle = cellStyle;
            }
            dgOti.HeadersVisibility = DataGridHeadersVisibility.All;
        }

        private void dgOti_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// The top-left cell toggles every cell below row 0 and right of column 0. Another cell in
        /// column 0 toggles its row, another cell in row 0 toggles its column, and any other cell
        /// toggles only itself. Blue turns white and any other background turns blue, then
        /// _00_TiratoriGruppo is called. With no selected cell, SelectedCells[0] throws and the
        /// error is logged.
        /// </summary>
        private void dgCatGruppi_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGridCellInfo cellInfo = dgCatGruppi.SelectedCells[0];
                int row = dgCatGruppi.Items.IndexOf(cellInfo.Item);
                int columnIndex = cellInfo.Column.DisplayIndex;
                string content = ((DataRowView)cellInfo.Item)[columnIndex].ToString();

                if (row == 0 && columnIndex == 0)
                {
                    // ContainerFromIndex returns null for rows whose containers have not been
                    // generated, for example rows scrolled out of view under virtualization, so
                    // those rows are skipped and keep their colours.
                    for (int r = 1; r < dgCatGruppi.Items.Count; r++)
                    {
                        DataGridRow rowContainer = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(r);
                        if (rowContainer != null)
                        {
                            for (int cIdx = 1; cIdx < dgCatGruppi.Columns.Count; cIdx++)
                            {
                                DataGridCell singleCell = GetCellIndex(rowContainer, cIdx);
                                if (singleCell != null)
                                {
                                    singleCell.Background = (singleCell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue);
                                }
                            }
                        }
                    }
                }
                else if (row != 0 && columnIndex == 0)
                {
                    // Accendi/Spegni riga intera
                    DataGridRow rowContainer = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(row);
                    if (rowContainer != null)
                    {
                        for (int cIdx = 1; cIdx < dgCatGruppi.Columns.Count; cIdx++)
                        {
                            DataGridCell singleCell = GetCellIndex(rowContainer, cIdx);
                            if (singleCell != null)
                            {
                                singleCell.Background = (singleCell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue);
                            }
                        }
                    }
                }
                else if (row == 0 && columnIndex != 0)
                {
                    // Accendi/Spegni colonna intera
                    for (int r = 1; r < dgCatGruppi.Items.Count; r++)
                    {
                        DataGridRow rowContainer = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(r);
                        // rowContainer is not checked here, but GetCellIndex returns null for a
                        // null row, so ungenerated rows are skipped here as well.
                        DataGridCell singleCell = GetCellIndex(rowContainer, columnIndex);
                        if (singleCell != null)
                        {
                            singleCell.Background = (singleCell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue);
                        }
                    }
                }
                else
                {
                    // Singola cella: Cambiamento istantaneo
                    DataGridCell selectedCell = GetCell(dgCatGruppi, cellInfo);
                    selectedCell.Background = (selectedCell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue);
                }

                _00_TiratoriGruppo();
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "dgCatGruppi_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Finds the row's DataGridCellsPresenter and returns the cell container at the given
        /// column position. Returns null when the row is null or has no presenter yet.
        /// </summary>
        private DataGridCell GetCellIndex(DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                var presenter = GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);
                if (presenter != null)
                {
                    DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                    return cell;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like GetCellIndex but starts from a DataGridCellInfo: it takes the row container
        /// for the item and the column's index in dataGrid.Columns. Returns null when the row has
        /// no container or the column is not in the grid.
        /// </summary>
        private DataGridCell GetCell(DataGrid dataGrid, DataGridCellInfo cellInfo)
        {
            DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromItem(cellInfo.Item);
            if (row != null)
            {
                int columnIndex = dataGrid.Columns.IndexOf(cellInfo.Column);
                if (columnIndex > -1)
                {
                    System.Windows.Controls.Primitives.DataGridCellsPresenter presenter = GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);
                    DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
                    return cell;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of the visual tree in which each child is tested before its own
        /// descendants. Returns the first match in that order, or null.
        /// </summary>
        private childItem GetVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                childItem childOfChild = GetVisualChild<childItem>(child);
                if (childOfChild != null) { return childOfChild; }
            }
            return null;
        }
        /// <summary>
        /// Acts only when the double-click lands on an element whose parent is a DataGridCell and
        /// exactly one row is selected. The row's first column is parsed as an integer for
        /// _007_LeggiGruppoSquadre; a non-numeric value throws and is logged.
        /// </summary>
        private void dgGruppi_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                IInputElement i = e.MouseDevice.DirectlyOver;
                if (i != null && i is FrameworkElement)
                {
                    if (((FrameworkElement)i).Parent is DataGridCell)
                    {
                        DataGrid ddd = sender as DataGrid;
                        if (ddd != null && ddd.SelectedItems != null && ddd.SelectedItems.Count == 1)
                        {
                            DataRowView rowview = ddd.SelectedItem as DataRowView;
                            if (rowview != null)
                            {
                                DataRow row = rowview.Row;
                                int xYY = Convert.ToInt32(row.ItemArray[0].ToString().Trim());
                                _007_LeggiGruppoSquadre(xYY);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "dgGruppi_MouseDoubleClick", ex.Message);
            }
        }

        private void dgCatGruppi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// The wait cursor is cleared before any message box. A nonzero code from _03_Sorteggio
        /// shows nothing here and skips the state refresh.
        /// </summary>
        private void bSorteggio_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            int xcodice = 0;
            _03_Sorteggio(ref xcodice);
            Mouse.OverrideCursor = null;
            if (xcodice == 0)
            {
                MessageBox.Show("Sorteggio Completato");
                _00_VisualizzaStati();
            }
        }

        private void dgGruppi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void bLeggiImpegno_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Finds the last day whose draw is marked in Tracking and refuses to undo it once that
        /// day's shooting order exists. After confirmation it passes a one-row table to
        /// _03C36_EliminaSorteggio and refreshes the states whatever that call reports.
        /// </summary>
        private void bAnnullaSorteggio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int ii = 1;
                int xcodice = 0;
                // ii becomes the 1-based position, in Giorno order, of the last row whose
                // sorteggio is 1, and is then used as the GIORNO value; for example, flags 1,1,0
                // give 2. With no flagged row ii stays 1.
                string stringa = "select sorteggio from Tracking where IdGara=" + MainWindow.glo.idgara.ToString() + " Order by Giorno";
                DataTable dt = MainWindow._controller.EseguiQuery(stringa);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (Convert.ToInt32(dt.Rows[i]["sorteggio"]) == 1) ii = i + 1;
                    }
                }
                if (ii < 1) return;

                stringa = "select ordine_tiro from Tracking where IdGara=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=" + ii.ToString();
                DataTable xp1 = MainWindow._controller.EseguiQuery(stringa);
                if (xp1.Rows.Count > 0)
                {
                    // A true ordine_tiro means an order already exists for that day, so the undo
                    // stops here.
                    if (Convert.ToBoolean(xp1.Rows[0][0]))
                    {
                        MessageBox.Show("Impossibile annullare il sorteggio perchè è già stato effettuato l'ordine di tiro");
                        return;
                    }
                }

                MessageBoxResult xp = MessageBox.Show("Vuoi eliminare il sorteggio per il giorno " + ii.ToString() + "?", "Elimina Sorteggio", MessageBoxButton.YesNo);
                if (xp == MessageBoxResult.No) return;

                // The row is added before the columns; the columns added afterwards extend that
                // existing row, so both values land in row 0. IdGara is read from the lIdProgramma
                // label, not from glo.idgara.
                DataTable dt3 = new DataTable();
                dt3.Rows.Add();
                dt3.Columns.Add("IdGara", typeof(int));
                dt3.Rows[0]["IdGara"] = Convert.ToInt32(lIdProgramma.Content);
                dt3.Columns.Add("GiornoSorteggio", typeof(int));
                dt3.Rows[0]["GiornoSorteggio"] = ii;
                xBool = MainWindow._controller._03C36_EliminaSorteggio(dt3, ref xcodice);

                _00_VisualizzaStati();
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "bAnnullaSorteggio_Click", ex.Message);
            }
        }
        private void bScriviImpegno_Click(object sender, RoutedEventArgs e)
        {
            _01_ScriviImpegno();
        }

        /// <summary>
        /// Places the shooter double-clicked in dgTiratori into the slot recorded in lPosRic, which
        /// is 1-based, with 0 meaning no slot is pending. Bibs run six per team: pet = (current
        /// team - initial team) * 6 + slot, so teams 10 and 12 with slot 3 give 15. Team fields
        /// that do not parse count as 0.
        /// </summary>
        private void dgTiratori_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int iii = 0;
                int pet = 0;
                int squadraIniziale = 0;
                int squadraCorrente = 0;
                iii = Convert.ToInt32(lPosRic.Content);

                xBool = int.TryParse(lSquadraIniziale.Content.ToString(), out squadraIniziale);
                xBool = int.TryParse(tSquadra.Text.ToString(), out squadraCorrente);
                pet = ((squadraCorrente - squadraIniziale) * 6) + iii;

                if (iii == 0) return;
                IInputElement i = e.MouseDevice.DirectlyOver;
                if (i != null && i is FrameworkElement)
                {
                    if (((FrameworkElement)i).Parent is DataGridCell)
                    {
                        DataGrid ddd = sender as DataGrid;
                        if (ddd != null && ddd.SelectedItems != null && ddd.SelectedItems.Count == 1)
                        {
                            DataRowView rowview = ddd.SelectedItem as DataRowView;
                            if (rowview != null)
                            {
                                DataRow row = rowview.Row;
                                string xYY = row.ItemArray[0].ToString().Trim();
                                string xZZ = row.ItemArray[1].ToString().Trim();
                                // When squadrePrefissate is 1, the shooter's whole registered team
                                // (same SQUADRA, CAT_SQUADRA and CRITERI_SQUADRA) is placed from
                                // the chosen slot onward; otherwise only the single shooter is
                                // placed.
                                if (MainWindow.glo.squadrePrefissate == 1)
                                {
                                    string cerca = "select squadra, cat_squadra, criteri_squadra from Iscrizioni where IdGara=" + MainWindow.glo.idgara.ToString() + " AND Progressivo=" + Convert.ToInt32(xYY).ToString() + " AND REiscrizione='" + EscapeSql(xZZ) + "'";
                                    DataTable dt = MainWindow._controller.EseguiQuery(cerca);
                                    if (dt.Rows.Count > 0)
                                    {
                                        if (dt.Rows[0][0].ToString().Trim() != "")
                                        {
                                            int quantita = 0;
                                            // Converted to an integer so that only a number is
                                            // concatenated into the following queries.
                                            string criteri = Convert.ToInt32(dt.Rows[0][2]).ToString();
                                            cerca = "select count(*) from Iscrizioni where IdGara=" + MainWindow.glo.idgara.ToString() + " AND SQUADRA='" + EscapeSql(dt.Rows[0][0].ToString()) + "' AND CAT_SQUADRA='" + EscapeSql(dt.Rows[0][1]?.ToString()) + "' AND CRITERI_SQUADRA=" + criteri;
                                            DataTable dt1 = MainWindow._controller.EseguiQuery(cerca);
                                            if (dt1.Rows.Count > 0) quantita = Convert.ToInt32(dt1.Rows[0][0]);
                                            dt1.Dispose();
                                            // The team must fit in the slots left from the chosen
                                            // one. With massimoCompBatteria 6 and slot 3 there are
                                            // 4 free slots, so a team of up to 4 is placed and a
                                            // larger team places nobody. A shooter with no team
                                            // also places nothing.
                                            if (quantita > 0 && quantita <= (MainWindow.glo.massimoCompBatteria - iii + 1))
                                            {
                                                cerca = "select progressivo, reiscrizione, cognome_nome, nazione, categoria, qualifica from Iscrizioni where IdGara=" + MainWindow.glo.idgara.ToString() + " AND SQUADRA='" + EscapeSql(dt.Rows[0][0].ToString()) + "' AND CAT_SQUADRA='" + EscapeSql(dt.Rows[0][1]?.ToString()) + "' AND CRITERI_SQUADRA=" + criteri;
                                                dt1 = MainWindow._controller.EseguiQuery(cerca);
                                                if (dt1.Rows.Count > 0)
                                                {
                                                    int indiceRiga = 0;
                                                    int iiii;
                                                    for (iiii = 0; iiii < dt1.Rows.Count; iiii++)
                                                    {
                                                        // Members fill consecutive slots starting at index
                                                        // iii-1, and member k gets bib pet+k.
                                                        indiceRiga = iiii + iii - 1;
                                                        tIscritto[indiceRiga].Text = dt1.Rows[iiii]["Progressivo"].ToString();
                                                        tRei[indiceRiga].Text = dt1.Rows[iiii]["reiscrizione"].ToString();
                                                        tNome[indiceRiga].Text = dt1.Rows[iiii]["cognome_nome"].ToString();
                                                        int esitoControllo = 0;
                                                        _01_ControllaImpegnoRiga(indiceRiga, ref esitoControllo);
                                                        // A member that fails _01_ControllaImpegnoRiga is
                                                        // cleared and placement stops; members already
                                                        // written to earlier slots stay.
                                                        if (esitoControllo > 0)
                                                        {
                                                            MessageBox.Show("Il Tiratore non appartiene al gruppo " + lDesGruppo1.Content?.ToString());
                                                            tIscritto[indiceRiga].Text = "";
                                                            tRei[indiceRiga].Text = "0";
                                                            tNome[indiceRiga].Text = "";
                                                            tNome[indiceRiga].Focus();
                                                            return;
                                                        }
                                                        lPettorale[indiceRiga].Content = (pet + iiii).ToString();
                                                        lNazione[indiceRiga].Content = dt1.Rows[iiii]["nazione"].ToString();
                                                        lCat[indiceRiga].Content = dt1.Rows[iiii]["categoria"].ToString();
                                                        lQua[indiceRiga].Content = dt1.Rows[iiii]["qualifica"].ToString();
                                                        _01_ScriviImpegnoRiga(indiceRiga);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Grid columns 0, 1, 2, 4, 5 and 6 supply the values for
                                    // tIscritto, tRei, tNome, lNazione, lCat and lQua. After the
                                    // row is written, _01_completaGruppoImpegno gets the slot,
                                    // number, re-registration value and bib.
                                    tIscritto[iii - 1].Text = xYY;
                                    tRei[iii - 1].Text = xZZ;
                                    tNome[iii - 1].Text = row.ItemArray[2].ToString().Trim();
                                    int xr3 = 0;
                                    _01_ControllaImpegnoRiga(iii - 1, ref xr3);
                                    if (xr3 > 0)
                                    {
                                        MessageBox.Show("Il Tiratore non appartiene al gruppo " + lDesGruppo1.Content?.ToString());
                                        tIscritto[iii - 1].Text = "";
                                        tRei[iii - 1].Text = "0";
                                        tNome[iii - 1].Text = "";
                                        return;
                                    }
                                    lPettorale[iii - 1].Content = pet.ToString();
                                    lNazione[iii - 1].Content = row.ItemArray[4].ToString().Trim();
                                    lCat[iii - 1].Content = row.ItemArray[5].ToString().Trim();
                                    lQua[iii - 1].Content = row.ItemArray[6].ToString().Trim();
                                    _01_ScriviImpegnoRiga(iii - 1);
                                    _01_completaGruppoImpegno(iii - 1, Convert.ToInt32(xYY), xZZ, pet);
                                }
                                // The tab is set now and again through the dispatcher, so the
                                // second assignment is reapplied after the current input handling
                                // completes.
                                tabcontrol.SelectedIndex = 1;
                                this.Dispatcher.BeginInvoke(new Action(() => tabcontrol.SelectedIndex = 1));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "dgTiratori_MouseDoubleClick", ex.Message);
            }
        }

        private void dgTiratori_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// Tag holds the slot's 0-based index. A positive number calls popolaiscritti with gloI1
        /// set to it, stores slot index+1 in lPosRic for the double-click handler and switches to
        /// tab 5. gloI1 and gloS1 are reset right afterwards, so they hold the value only during
        /// that call, and any other entry does nothing.
        /// </summary>
        private void tIscritto_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox b = sender as TextBox;
            int index = (int)b.Tag;
            string xS = tIscritto[index].Text;
            int xI = 0;
            xBool = int.TryParse(xS, out xI);
            if (xI > 0)
            {
                gloI1 = xI;
                popolaiscritti();
                lPosRic.Content = (index + 1);
                tabcontrol.SelectedIndex = 5;
                this.Dispatcher.BeginInvoke(new Action(() => tabcontrol.SelectedIndex = 5));
                gloS1 = "";
                gloI1 = 0;
            }
        }
        /// <summary>
        /// gloN keeps the trimmed name present on focus so that tNome_LostFocus can skip the search
        /// when the name is unchanged.
        /// </summary>
        private void tNome_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox b = sender as TextBox;
            int index = (int)b.Tag;
            gloN = tNome[index].Text.ToString().Trim();
        }
        private void tNome_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox b = sender as TextBox;
            int index = (int)b.Tag;
            string xs = tNome[index].Text.ToString().Trim();
            if (xs == gloN) return;
            _01_cercaTiratore(index);
        }
        /// <summary>
        /// A non-empty name is matched as a prefix of COGNOME_NOME. No match clears the box and
        /// shows a message; several matches open tab 5 with gloS1 set for popolaiscritti and store
        /// the slot in lPosRic; exactly one match fills and checks the slot. An empty box writes
        /// the cleared row only if it held a name on focus.
        /// </summary>
        private void _01_cercaTiratore(int indice)
        {
            string xs = tNome[indice].Text;
            if (xs.Length > 0)
            {
                string cerca = "SELECT PROGRESSIVO, REISCRIZIONE, COGNOME_NOME, CATEGORIA, QUALIFICA, NAZIONE FROM GESTGAREDB.ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND COGNOME_NOME LIKE '" + EscapeSql(xs) + "%' ";
                if (MainWindow.glo.Isc_2Giorno)
                {
                    int xy;
                    xBool = int.TryParse(cGiornoImpegno.Text, out xy);
                    // With Isc_2Giorno on, the filter uses the cGiornoImpegno day minus 1; a
                    // non-numeric entry gives -1.
                    cerca += " AND GIORNOISC=" + (xy - 1).ToString();
                }
                DataTable dt = MainWindow._controller.EseguiQuery(cerca);
                if (dt.Rows.Count == 0)
                {
                    tNome[indice].Text = "";
                    MessageBox.Show("Non esistono nominativi con queste iniziali");
                    return;
                }
                if (dt.Rows.Count > 0)
                {
                    if (dt.Rows.Count > 1)
                    {
                        gloS1 = xs;
                        popolaiscritti();
                        lPosRic.Content = (indice + 1);
                        tabcontrol.SelectedIndex = 5;
                        this.Dispatcher.BeginInvoke(new Action(() => tabcontrol.SelectedIndex = 5));
                        gloS1 = "";
                    }
                    else
                    {
                        int pett = 0;
                        int squadraIniziale = 0;
                        int squadraCorrente = 0;

                        xBool = int.TryParse(lSquadraIniziale.Content.ToString(), out squadraIniziale);
                        xBool = int.TryParse(tSquadra.Text.ToString(), out squadraCorrente);
                        // indice is 0-based, so +1 matches the 1-based slot used in
                        // dgTiratori_MouseDoubleClick.
                        pett = ((squadraCorrente - squadraIniziale) * 6) + indice + 1;
                        int xx2 = 0;
                        xBool = int.TryParse(dt.Rows[0]["Progressivo"].ToString(), out xx2);
                        tIscritto[indice].Text = xx2.ToString();
                        tRei[indice].Text = dt.Rows[0]["reiscrizione"].ToString();
                        int esitoControllo = 0;
                        _01_ControllaImpegnoRiga(indice, ref esitoControllo);
                        if (esitoControllo > 0)
                        {
                            MessageBox.Show("Il Tiratore non appartiene al gruppo " + lDesGruppo1.Content?.ToString());
                            tIscritto[indice].Text = "";
                            tRei[indice].Text = "0";
                            tNome[indice].Text = "";
                            tNome[indice].Focus();
                            return;
                        }
                        tNome[indice].Text = dt.Rows[0]["cognome_nome"].ToString();
                        lPettorale[indice].Content = pett.ToString();
                        lNazione[indice].Content = dt.Rows[0]["nazione"].ToString();
                        lCat[indice].Content = dt.Rows[0]["categoria"].ToString();
                        lQua[indice].Content = dt.Rows[0]["qualifica"].ToString();
                        _01_ScriviImpegnoRiga(indice);
                        _01_completaGruppoImpegno(indice, xx2, dt.Rows[0]["reiscrizione"].ToString(), pett);
                    }
                }
            }
            else
            {
                if (gloN != "") _01_ScriviImpegnoRiga(indice);
            }
            // The early returns above leave gloN as it was.
            gloN = xs;
        }
    }
}
