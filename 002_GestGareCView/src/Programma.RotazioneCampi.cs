/*
 * Drives part of the competition program page: classification groups, field rotations per series
 * and prize details. Group selections exist only as blue cell backgrounds in dgCatGruppi and
 * dgCatQuaPremi. The save handler turns them into a 'header;rowCode|' string, and the double-click
 * handlers paint them back from it. Field data flows through shared tables in a set order: the
 * piattelli boxes and the specialty give the per-series figures, tNumeroCampi sizes dtCampi,
 * tNumeroGruppiCampi builds dtGruppiCampi from dtCampi, and bSviluppaRotazione_Click reads both to
 * build dtRotazione. The prize handlers keep the detail grid and its running total in step with
 * the stated number of prizes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GestGareC_Controller;
using GestGareC_Model;
using System.Data;

using System.Windows.Controls.Primitives;
using MailKit.Search;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Programma.xaml
    /// </summary>

    public partial class Programma : Page, Interface1
    {
        /// <summary>
        /// Saves the group being edited into dtgruppi. It adds a new row when tGruppo is empty,
        /// otherwise it updates the row whose code equals tGruppo. The form is then reset. When
        /// glo.gara is positive, the competition is written through _01_ScriviGara with the global
        /// year and number.
        /// </summary>
        private void bSalvaGruppoClassifica_Click(object sender, RoutedEventArgs e)
        {
            if (tDescrizione.Text.Trim() == "")
            {
                MessageBox.Show("Descrizione obbligatoria");
                return;
            }

            // An empty final type falls back to the first list entry, so the new row and the
            // update below read that entry's text instead of a blank.
            if(cbTipoFinale.Text.Trim()=="")
            {
                cbTipoFinale.SelectedIndex = 0;
            }

            // Creo il parsing delle informazioni dei gruppi classifiche selezionati

            String Elementi = "";
            // Row 0 and column 0 of dgCatGruppi hold header values, so both loops start at 1. Each
            // blue cell adds 'value of row 0 at that column;value of column 0 in that row|'. For
            // example, blue cells under header A in rows R1 and R2 give 'A;R1|A;R2|'. Rows without
            // a realised container are skipped, so their selections are not saved.
            for (int i = 1; i < dgCatGruppi.Items.Count; i++)
            {
                DataRowView dataRow = (DataRowView)dgCatGruppi.Items[i];
                for (int j = 1; j < dgCatGruppi.Columns.Count; j++)
                {
                    DataGridRow row = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row != null)
                    {
                        DataGridCell cells = GetCellIndex(row, j);

                        // The test compares against the Brushes.Blue instance that the painting
                        // and toggling code assigns; the cell colour is the only record of which
                        // pairs are selected.
                        if (cells.Background == Brushes.Blue)
                        {
                            DataRowView dataRow1 = (DataRowView)dgCatGruppi.Items[0];
                            Elementi = Elementi + dataRow1.Row.ItemArray[j].ToString().Trim() + ";" + dataRow.Row.ItemArray[0].ToString().Trim() + "|";

                        }
                    }
                }
            }

            string maxid = "0";
            // The key on 'Codice Gruppo' lets Rows.Find in the update branch look up the edited
            // group by its code.
            dtgruppi.PrimaryKey = new DataColumn[] { dtgruppi.Columns["Codice Gruppo"] };
            if (tGruppo.Text == "")
            {
                //Nuova Cat
                for (int i = 0; i < dgGruppi.Items.Count; i++)
                {
                    DataRowView dataRow = (DataRowView)dgGruppi.Items[i];
                    // The new code is one above the highest code shown in dgGruppi: codes 1, 3, 2
                    // give 4, and an empty grid gives 1. Convert.ToInt32 throws on a code that is
                    // not an integer.
                    if (Convert.ToInt32(dataRow.Row.ItemArray[0].ToString().Trim()) >= Convert.ToInt32(maxid))
                    {
                        maxid = dataRow.Row.ItemArray[0].ToString().Trim();
                    }
                }
                maxid = (Convert.ToInt32(maxid) + 1).ToString().Trim();

                // Columns are filled by position: code, description, final type, selection string,
                // publish flag 'S' or 'N', then the priority group, or 0 when the priority list is
                // empty. The update branch writes the same values by name and index.
                DataRow newRow = dtgruppi.NewRow();
                newRow[0] = maxid;
                newRow[1] = tDescrizione.Text;
                newRow[2] = cbTipoFinale.Text;
                newRow[3] = Elementi;
                newRow[4] = chPubblicaOnLine.IsChecked == true ? "S" : "N";
                if (cbGruppiPriorita.Items.Count > 0)
                {
                    newRow[5] = cbGruppiPriorita.Items[cbGruppiPriorita.SelectedIndex].ToString().Trim();
                }
                else
                {
                    newRow[5] = 0;
                }

                dtgruppi.Rows.Add(newRow);
            }
            else
            {
                // Find uses the primary key set above. When no row has this code, nothing is
                // updated, but the form is still cleared below.
                DataRow dataRow = dtgruppi.Rows.Find(tGruppo.Text);
                if (dataRow != null)
                {
                    dataRow["Descrizione"] = tDescrizione.Text;
                    dataRow["Tipo Finale"] = cbTipoFinale.Text;
                    dataRow["Scelte"] = Elementi;
                    dataRow["Pubblica Online"] = chPubblicaOnLine.IsChecked == true ? "S" : "N";
                    if (cbGruppiPriorita.Items.Count > 0)
                    {
                        dataRow[5] = cbGruppiPriorita.Items[cbGruppiPriorita.SelectedIndex].ToString().Trim();
                    }
                    else
                    {
                        dataRow[5] = 0;
                    }

                    // AcceptChanges marks the edited row as unchanged; rows added in the new-group
                    // branch stay in the Added state.
                    dtgruppi.AcceptChanges();
                }
            }
            // Pulisco tutti i campi 

            tDescrizione.Text = "";
            // Clearing tGruppo puts the form back into new-group mode for the next save.
            tGruppo.Text = "";
            cbTipoFinale.Text = "";
            cbTipoFinale.SelectedIndex = 0;
            tDescrizione.Focus();
            chPubblicaOnLine.IsChecked = true;
            if (cbGruppiPriorita.Items.Count > 0)
            {
                cbGruppiPriorita.SelectedIndex = 0;
            }
            else
            {
                cbGruppiPriorita.SelectedIndex = -1;
            }

            // tolgo tutto il background blue dalle celle del datagrid

            for (int i = 1; i < dgCatGruppi.Items.Count; i++)
            {
                DataRowView dataRow = (DataRowView)dgCatGruppi.Items[i];
                for (int j = 1; j < dgCatGruppi.Columns.Count; j++)
                {
                    DataGridRow row = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row != null)
                    {
                        DataGridCell cells = GetCellIndex(row, j);
                        // White is the unselected state, so this also empties what the next save
                        // will collect; cells in rows without a container keep their colour.
                        cells.Background = Brushes.White;

                    }
                }
            }

            // Only with a positive glo.gara is the competition written out; otherwise the change
            // stays in dtgruppi.
            if (MainWindow.glo.gara > 0)
            {
                _01_ScriviGara(MainWindow.glo.anno.ToString(), MainWindow.glo.gara.ToString());

            }
        }

        /// <summary>
        /// Empty handler: edits to tGruppo trigger nothing.
        /// </summary>
        private void tGruppo_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Loads the double-clicked group of dgGruppi into the edit form and repaints its
        /// selections in dgCatGruppi, so that a later save updates that same group. It acts only
        /// when the pointer is over an element whose parent is a DataGridCell and exactly one row
        /// is selected.
        /// </summary>
        private void dgGruppi_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement obj = e.MouseDevice.DirectlyOver;
            if (obj != null & obj is FrameworkElement)
            {
                if (((FrameworkElement)obj).Parent is DataGridCell)
                {
                    DataGrid dataGrid = sender as DataGrid;
                    if (dataGrid != null && dataGrid.SelectedItems != null && dataGrid.SelectedItems.Count == 1)
                    {
                        DataRowView datarow = dataGrid.SelectedItem as DataRowView;

                        if (datarow != null)
                        {
                            DataRow row = datarow.Row;
                            string codice = row.ItemArray[0].ToString().Trim();

                            // inserisco tutti i record della categoria selezionata


                            tGruppo.Text = codice;
                            tDescrizione.Text = row.ItemArray[1].ToString().Trim();

                            // The final type is matched on the text before the first '-' on both
                            // sides, so an item 'A - text' matches a stored 'A'. There is no
                            // break, so the last matching item wins.
                            for (int i = 0; i < cbTipoFinale.Items.Count; i++)
                            {
                                if (cbTipoFinale.Items[i].ToString().Trim().Split('-')[0].Trim() == row.ItemArray[2].ToString().Trim().Split('-')[0].Trim())
                                {
                                    cbTipoFinale.SelectedIndex = i;
                                }
                            }
                            // The priority is reset to no selection first, so a stored value
                            // missing from the list leaves the box empty instead of keeping the
                            // previous group's choice.
                            cbGruppiPriorita.SelectedIndex = -1;
                            for (int i = 0; i < cbGruppiPriorita.Items.Count; i++)
                            {
                                if (cbGruppiPriorita.Items[i].ToString().Trim() == row.ItemArray[5].ToString().Trim())
                                {
                                    cbGruppiPriorita.SelectedIndex = i;
                                    break;
                                }
                            }

                            // tolgo tutto il background blue dalle celle del datagrid

                            for (int i = 1; i < dgCatGruppi.Items.Count; i++)
                            {
                                // Old selections are wiped before painting, because the painting
                                // loop below only turns cells blue.
                                DataRowView dataRow = (DataRowView)dgCatGruppi.Items[i];
                                for (int j = 1; j < dgCatGruppi.Columns.Count; j++)
                                {
                                    DataGridRow row1 = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(i);
                                    if (row1 != null)
                                    {
                                        DataGridCell cells = GetCellIndex(row1, j);
                                        cells.Background = Brushes.White;

                                    }
                                }
                            }


                            // The cells are coloured by position in dtGruppiClassificheTabellone,
                            // while the containers come from dgCatGruppi, so the two must list
                            // rows in the same order. Rows that are not realised are skipped.
                            for (int i = 1; i < dtGruppiClassificheTabellone.Rows.Count; i++)
                            {
                                for (int j = 1; j < dtGruppiClassificheTabellone.Columns.Count; j++)
                                {
                                    // ItemArray[3] is the selection string written by the save
                                    // handler. The trailing '|' yields an empty last entry; it
                                    // matches no non-empty header, so the && stops before combo[1]
                                    // is read.
                                    string[] combo1 = row.ItemArray[3].ToString().Trim().Split('|');
                                    for (int x = 0; x < combo1.Length; x++)
                                    {
                                        string[] combo = combo1[x].Split(';');
                                        if (combo[0] == dtGruppiClassificheTabellone.Rows[0].ItemArray[j].ToString().Trim()
                                            && dtGruppiClassificheTabellone.Rows[i].ItemArray[0].ToString().Trim() == combo[1])
                                        {
                                            DataGridRow row1 = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(i);
                                            if (row1 != null)
                                            {
                                                DataGridCell cells = GetCellIndex(row1, j);
                                                cells.Background = Brushes.Blue;
                                            }

                                        }
                                    }

                                }
                            }
                            string pubblicaOnLine = row.ItemArray[4].ToString().Trim();
                            // Only 'S' ticks the publish box; any other stored value clears it.
                            chPubblicaOnLine.IsChecked = pubblicaOnLine == "S" ? true : false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds dtRotazione, with one row per series and one column per field, and binds it to
        /// dgRotazione. Non-numeric counts or a per-series count of zero end the method silently;
        /// only a missing group count in mode 0 is reported.
        /// </summary>
        private void bSviluppaRotazione_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(tNumeroCampi.Text, out int ccampi)) return;

            if (!int.TryParse(tPiattelli_Ind.Text, out int piattelli) || !int.TryParse(tPiattelliSerie.Text, out int piattelliserie) || piattelliserie == 0) return;

            // In mode 0 the group count only has to parse; the groups themselves are read from
            // dtGruppiCampi.
            if (cModalita.SelectedIndex == 0)
            {
                if (!int.TryParse(tNumeroGruppiCampi.Text, out int ccampiz))
                {
                    MessageBox.Show("Indicare il numero dei gruppi");
                    return;

                }
            }

            // Integer division: 100 piattelli at 25 per series give 4 series rows, and 110 also
            // give 4.
            int serie = piattelli / piattelliserie;

            // Costruisco la tabella rotazioni

            dgRotazione.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = null });

            // The grid is unbound before the columns are cleared and rebound at the end, so it
            // regenerates its columns from the rebuilt schema.
            dtRotazione.Rows.Clear();
            dtRotazione.Columns.Clear();



            int i = 0;

            // Without field groups, every series uses all fields of dtCampi, shifted right by one
            // place per series.
            if (dtGruppiCampi.Rows.Count == 0)		// Rotazione semplice
            {

                dtRotazione.Columns.Add("Serie");
                for (int a = 0; a < dtCampi.Rows.Count; a++)
                {

                    dtRotazione.Columns.Add("Campo " + dtCampi.Rows[a][1].ToString().Trim());

                }
                for (int a = 1; a <= serie; a++)
                {
                    DataRow newRow = dtRotazione.NewRow();
                    newRow[0] = "Serie " + a.ToString().Trim();
                    // i is the shift for this series: the first i cells take the last i fields,
                    // and the rest take fields from the start. With fields A, B, C the rows read A
                    // B C, C A B, B C A, then A B C again once i wraps to 0. ccampi is assumed to
                    // equal the rows in dtCampi, since tNumeroCampi_LostFocus sizes dtCampi from
                    // the same text box.
                    for (int c = 0; c < i; c++)
                    {
                        newRow[c + 1] = dtCampi.Rows[dtCampi.Rows.Count - (i - c)][1].ToString().Trim();
                    }

                    for (int c = i; c < ccampi; c++)
                    {
                        newRow[c + 1] = dtCampi.Rows[c - i][1].ToString().Trim();
                    }

                    dtRotazione.Rows.Add(newRow);

                    i += 1;
                    if (!(i < ccampi))
                    {
                        i = 0;
                    }
                }
            }
            else
            {
                // With groups, each group contributes one 'Campo' column per non-empty field,
                // followed by an empty separator column named 'S' plus the group index. A field
                // named in two groups gives a duplicate column name, which Columns.Add rejects
                // with an exception.
                dtRotazione.Columns.Add("Serie");
                for (int a1 = 0; a1 < dtGruppiCampi.Rows.Count; a1++)
                {
                    for (int a = 1; a < dtGruppiCampi.Columns.Count; a++)
                    {
                        if (dtGruppiCampi.Rows[a1][a].ToString().Trim() != "")
                        {

                            dtRotazione.Columns.Add("Campo " + dtGruppiCampi.Rows[a1][a].ToString().Trim());

                        }
                    }
                    dtRotazione.Columns.Add("S" + a1.ToString());
                }

                // Every series row starts with empty cells. The separator columns stay empty
                // throughout and mark where each group ends.
                for (int a = 1; a <= serie; a++)
                {
                    DataRow newRow = dtRotazione.NewRow();
                    newRow[0] = "Serie " + a.ToString().Trim();
                    for(int r=1; r<dtRotazione.Columns.Count; r++)
                    {
                        newRow[r]= "";
                    }

                    dtRotazione.Rows.Add(newRow);
                }

                // Each group's field names are written under their own columns in every series
                // row, so before rotation all rows repeat the base order. A group's fields are
                // read only up to its first empty cell.
                for (int a1 = 0; a1 < dtGruppiCampi.Rows.Count; a1++)
                {
                    for (int a = 1; a <=serie; a++)
                    {
                        

                        {
                            int iz = dtGruppiCampi.Columns.Count;
                            for (int j = 1; j < iz; j++)
                            {

                                if (dtGruppiCampi.Rows[a1][j].ToString().Trim() != "")
                                {
                                    for (int x = 1; x < dtRotazione.Columns.Count; x++)
                                    {


                                        if (dtRotazione.Columns[x].ColumnName == "Campo " + dtGruppiCampi.Rows[a1][j].ToString().Trim())
                                        {
                                            dtRotazione.Rows[a-1][x] = dtGruppiCampi.Rows[a1][j].ToString().Trim();
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    iz = j;
                                    break;
                                }
                            }
                        }
                    }
                }


                {
                    // Rotation pass: row 0 keeps the base order, and each later row refills every
                    // group's block from row 0, starting at offset iw and wrapping at the group's
                    // separator.
                    int cs = 0, gr = 0;
                    int[] icax = new int[dtGruppiCampi.Rows.Count];
                    for(int x = 0; x < dtGruppiCampi.Rows.Count; x++)
                    {
                        icax[x] = 0;
                    }
                    int iw=0;
                    int iwi = -1;

                    // iwi starts as the width of the first group, that is, the index of the first
                    // empty cell in row 0 minus one. For example, it is 3 for columns Serie, Campo
                    // 1, Campo 2, Campo 3, S0.
                    for (int isca = 1; isca < dtRotazione.Columns.Count; isca++)
                    {
                        if(dtRotazione.Rows[0][isca].ToString().Trim()=="")
                        {
                            iwi = isca-1;
                            break;
                        }
                    }

                    // Any exception in the rotation pass is shown only as 'Errore'. Rows already
                    // rotated keep their values, and the table is still bound below.
                    try
                    {

                        for (int j = 1; j < dtRotazione.Rows.Count; j++)
                        {
                            if (j == 1)
                            {
                                Console.WriteLine("Passo da qui");
                            }
                            int c1 = 1;
                            cs +=1;
                            if(cs>serie) cs = 1;

                            gr = 0;
                            // iwi grows by one per series row. At a separator it is reset to 1
                            // once it exceeds the group width c - c1, so the shift cycles from 1
                            // to the width.
                            iwi += 1;

                            for (int c = c1; c < dtRotazione.Columns.Count; c++)
                            {
                                if (dtRotazione.Rows[j][c].ToString().Trim() == "")
                                {
                                    if(iwi>(c - c1)) {
                                        iwi = 1;
                                    }
                                    int starti = c1;

                                    

                                    if(iw==0)
                                    {
                                        // The copy starts at iw = c - iwi. Tracing one group with
                                        // fields 1, 2, 3 in columns 1 to 3 and the separator at 4:
                                        // row 1 has iwi 1 and iw 3 and reads 3 1 2, row 2 has iw 2
                                        // and reads 2 3 1, row 3 has iw 1 and reads 1 2 3, and row
                                        // 4 repeats row 1. This gives the same right shift as the
                                        // simple rotation.
                                        iw = c - iwi;
                                    }
                                    else
                                    {
                                        // This branch is reached only when iw is still set from an
                                        // empty cell just before, that is, two separators in a
                                        // row.
                                        if ( dtRotazione.Rows[0][iw-1]!= "")
                                        {
                                            iw -= 1;
                                        }
                                        else
                                        {
                                            iw = starti;
                                        }
                                        
                                    }

                                    c1 = c + 1;

                                    int ixx = iw;

                                    // Cells from starti up to the separator are taken from row 0
                                    // starting at ixx; when ixx reaches the separator index c1 - 1
                                    // it wraps back to starti.
                                    for (int k = starti; k < c1 - 1; k++)
                                    {
                                        dtRotazione.Rows[j][k] = dtRotazione.Rows[0][ixx];
                                        ixx += 1;
                                        if (ixx == c1-1) ixx = starti;
                                    }

                                    gr = 0;
                                }
                                else
                                {
                                    iw = 0;
                                    gr += 1;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Errore");
                    }

                    
                }
                
            }

            dgRotazione.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = dtRotazione });

            // Only the series label column is set read-only here.
            dgRotazione.Columns[0].IsReadOnly = true;


        }

        /// <summary>
        /// Returns a copy shifted left by positions: [a, b, c, d] with 1 gives [b, c, d, a], and 5
        /// acts like 1 after the modulo. Null, single-element and zero-shift cases return the same
        /// array instance, not a copy. A negative positions that is not a multiple of the length
        /// leaves a negative remainder, and Array.Copy then throws.
        /// </summary>
        private static T[] Rotate<T>(T[] array, int positions)
        {
            if (array == null || array.Length <= 1) return array;

            positions %= array.Length;
            if (positions == 0) return array;

            T[] rotated = new T[array.Length];
            // The items from index positions onward go to the front, then the first positions
            // items go to the end.
            Array.Copy(array, positions, rotated, 0, array.Length - positions);
            Array.Copy(array, 0, rotated, array.Length - positions, positions);
            return rotated;
        }

        /// <summary>
        /// Resizes dtCampi to the count in tNumeroCampi when the box loses focus. CampoSelezionato
        /// holds the last count applied, so leaving the box again with the same text does nothing.
        /// Both piattelli boxes must be filled first.
        /// </summary>
        private void tNumeroCampi_LostFocus(object sender, RoutedEventArgs e)
        {
            if (cModalita.SelectedIndex < 0) return;

            if (tNumeroCampi.Text.Trim() == "")
            {
                return; // esci
            }
            else
            {
                if (CampoSelezionato == tNumeroCampi.Text)
                {
                    return;
                }

                if (tPiattelliSerie.Text == "" || tPiattelli_Ind.Text == "")
                {
                    MessageBox.Show("E' necessario indicare il numero di piattelli");
                    return;

                }

                // A non-numeric piattelli entry ends the method without a message.
                if (!int.TryParse(tPiattelli_Ind.Text, out int piattelli) || !int.TryParse(tPiattelliSerie.Text, out int piattelliserie)) return;



                if (!int.TryParse(tNumeroCampi.Text, out int ccampi))
                {
                    MessageBox.Show("Inserire un valore valido");
                    tNumeroCampi.Text = "";
                    tNumeroCampi.Focus();
                    return;

                }

                // Controllo che il numero dei campi sia superiore al totale serie
                int totserie = 0;
                // An unreadable total leaves totserie at 0, which turns off the check below.
                int.TryParse(tTotale_Serie.Text, out totserie);

                // The count is checked against the total series only in mode 0. Answering Yes
                // raises both the text and ccampi, which sizes dtCampi below, to the total series.
                if ((ccampi < totserie) && cModalita.SelectedIndex == 0)
                {
                    var result = MessageBox.Show("Numero Campi inferiore a numero serie! Vuoi creare dei campi fittizzi?", "ATTENZIONE!", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        tNumeroCampi.Text = tTotale_Serie.Text;
                        ccampi = totserie;
                    }
                }

                // Creazione Tabella PORTA PIATTELLI

                for (int i = 0; i < ccampi; i++)
                {
                    // Missing field numbers from 1 to ccampi are added with code and name both set
                    // to the number. Existing rows, including any name typed into column 1, are
                    // kept. Only the name column of dgCampi is editable.
                    Boolean trovato = false;
                    for (int j = 0; j < dtCampi.Rows.Count; j++)
                    {
                        if (dtCampi.Rows[j][0].ToString().Trim() == (i + 1).ToString().Trim())
                        {
                            trovato = true;
                            break;
                        }
                    }
                    if (!trovato)
                    {
                        DataRow newRow = dtCampi.NewRow();
                        newRow[0] = i + 1;
                        newRow[1] = i + 1;
                        dtCampi.Rows.Add(newRow);
                        dgCampi.Columns[0].IsReadOnly = true;
                        dgCampi.Columns[1].IsReadOnly = false;
                    }
                }
                // Surplus rows are removed from the end while their index is at least ccampi, so 5
                // rows with a count of 3 lose indexes 4 and 3. This trims by position, so it
                // relies on rows staying in number order.
                for (int i = dtCampi.Rows.Count - 1; !(i < ccampi); i--)	// elimina record se il totale è minore
                {
                    dtCampi.Rows.RemoveAt(i);
                }
                // The rotation grid is unbound because its columns were built from the previous
                // fields.
                dgRotazione.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = null });
                CampoSelezionato = tNumeroCampi.Text;


            }
        }


        /// <summary>
        /// Empty method: calling it changes nothing.
        /// </summary>
        private void creatabellagruppicampi(int numero)
        {

        }

        /// <summary>
        /// Rebuilds dtGruppiCampi from scratch, with one row per group and one 'Sequenza' column
        /// per field, discarding any groups typed before. Field names come from dtCampi, so it
        /// needs at least as many rows as tNumeroCampi states.
        /// </summary>
        private void tNumeroGruppiCampi_LostFocus(object sender, RoutedEventArgs e)
        {
            if (cModalita.SelectedIndex < 0) return;

            if (tNumeroGruppiCampi.Text.Trim() == "")
            {
                return; // esci
            }
            else
            {
                if (tPiattelliSerie.Text == "" || tPiattelli_Ind.Text == "")
                {
                    MessageBox.Show("E' necessario indicare il numero di piattelli");
                    return;

                }
                if (!int.TryParse(tPiattelli_Ind.Text, out int piattelli) || !int.TryParse(tPiattelliSerie.Text, out int piattelliserie)) return;



                if (!int.TryParse(tNumeroCampi.Text, out int ccampi))
                {
                    MessageBox.Show("Inserire un valore valido");
                    tNumeroCampi.Text = "";
                    tNumeroCampi.Focus();
                    return;
                }


                if (!int.TryParse(tNumeroGruppiCampi.Text, out int ccampi2))
                {
                    MessageBox.Show("Inserire un valore valido");
                    tNumeroGruppiCampi.Text = "";
                    tNumeroGruppiCampi.Focus();
                    return;

                }
                // Costruisco Tabella dei Gruppi Campi

                dtGruppiCampi.Rows.Clear();
                dtGruppiCampi.Columns.Clear();
                dtGruppiCampi.Columns.Add("Gruppo");
                for (int i = 0; i < ccampi; i++)
                {
                    dtGruppiCampi.Columns.Add("Sequenza " + dtCampi.Rows[i][1].ToString().Trim());
                }
                for (int i = 0; i < ccampi2; i++)
                {
                    DataRow newRow = dtGruppiCampi.NewRow();
                    newRow[0] = "Gruppo " + (i + 1).ToString();
                    // All cells start as empty text; the rotation reads an empty cell as the end
                    // of a group's sequence.
                    for (int j = 1; j <= ccampi; j++)
                    {
                        newRow[j] = "";
                    }
                    dtGruppiCampi.Rows.Add(newRow);
                }
                // The grid is unbound and then rebound to the rebuilt table so its columns follow
                // the new schema, and the group label column is then locked.
                dgGruppiCampi.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = null });
                dgGruppiCampi.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = dtGruppiCampi });
                dgGruppiCampi.Columns[0].IsReadOnly = true;




            }
        }

        /// <summary>
        /// Takes the specialty code before the first '-' of the selected item, looks it up in
        /// tabspecialita and puts column 4 of the result into tPiattelliSerie. When no row matches,
        /// the value stays '0'. That makes tTotale_Serie_LostFocus ask for the specialty and
        /// bSviluppaRotazione_Click return early.
        /// </summary>
        private void cSpecialita_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            String codicespecialita = cSpecialita.SelectedItem.ToString().Trim().Split('-')[0].Trim();
            // Single quotes in the code are doubled before it is placed in the SQL text.
            DataTable dtsel = MainWindow._controller.EseguiQuery("select * from gestgaredb.tabspecialita where Codice = '" + codicespecialita.Replace("'", "''") + "'");
            tPiattelliSerie.Text = "0";
            if (dtsel.Rows.Count > 0)
            {
                tPiattelliSerie.Text = dtsel.Rows[0][4].ToString().Trim();
            }

            // Code 'EL' swaps the panels: cvElica is shown at the left edge, and cvSerie is hidden
            // and moved to x = 800. Any other code does the reverse.
            if (codicespecialita == "EL")
            {
                cvSerie.Visibility = Visibility.Hidden;
                cvSerie.Margin = new Thickness(800, 161, 0, 0);
                cvElica.Visibility = Visibility.Visible;
                cvElica.Margin = new Thickness(1, 161, 0, 0);
            }
            else
            {

                cvElica.Visibility = Visibility.Hidden;
                cvElica.Margin = new Thickness(800, 161, 0, 0);
                cvSerie.Visibility = Visibility.Visible;
                cvSerie.Margin = new Thickness(1, 161, 0, 0);
            }

        }



        /// <summary>
        /// Derives the total series from the piattelli count divided by the per-series count and
        /// rejects counts that do not divide evenly. 100 and 25 give 4. 110 and 25 give 4.4, which
        /// Convert.ToInt32 rounds to 4, so the mismatch clears tPiattelli_Ind.
        /// </summary>
        private void tTotale_Serie_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!decimal.TryParse(tPiattelli_Ind.Text, out decimal piattelli)) return;

            if (!decimal.TryParse(tPiattelliSerie.Text, out decimal piattelliserie) || piattelliserie == 0)
            {
                MessageBox.Show("Indicare la specialità!");
                return;
            }


            decimal tserie = piattelli / piattelliserie;
            if (Convert.ToInt32(tserie) != tserie)
            {
                MessageBox.Show("Totale Piattelli errato");
                tPiattelli_Ind.Text = "";
                return;
            }
            tTotale_Serie.Text = tserie.ToString().Trim();
        }

        /// <summary>
        /// Empty handler: text changes here trigger nothing.
        /// </summary>
        private void tDenominazione1_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Processes pending dispatcher work on the current thread before returning. A nested frame
        /// is pushed, and a Background-priority callback stops it, so work queued at higher
        /// priorities such as input, layout and rendering runs first. It must be called on a thread
        /// that has a dispatcher.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }
        /// <summary>
        /// Setting Continue to false ends the PushFrame loop started in DoEvents.
        /// </summary>
        public object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// Empty handler: selection changes in dgQual trigger nothing.
        /// </summary>
        private void dgQual_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void chReiscrizione_Checked(object sender, RoutedEventArgs e)
        {
            // Hidden, not Collapsed, keeps the space of the amount box and its label reserved in
            // the layout.
            tImportoReiscrizione.Visibility = Visibility.Visible;
            labelRei.Visibility = Visibility.Visible;
        }

        private void chReiscrizione_Unchecked(object sender, RoutedEventArgs e)
        {
            tImportoReiscrizione.Visibility = Visibility.Hidden;
            labelRei.Visibility = Visibility.Hidden;
        }

    

        /// <summary>
        /// Saves in order: the competition through _01_ScriviGara only if _01_ControllaGara passes,
        /// then the priorities, then the prizes with argument 'N'. The global year and number are
        /// set from the text boxes before the prizes are written. The success message depends only
        /// on the result of _01_ScriviPremi.
        /// </summary>
        private void bSalvaPremio_Click(object sender, RoutedEventArgs e)
        {
            if (_01_ControllaGara(tAnno.Text, tGara.Text))
            {
                if (_01_ScriviGara(tAnno.Text, tGara.Text))            
                {
                    scrivipriorita();
                    // Convert.ToInt32 throws if tAnno or tGara is not an integer.
                    MainWindow.glo.anno = Convert.ToInt32(tAnno.Text);
                    MainWindow.glo.gara = Convert.ToInt32(tGara.Text);
                    // Scrive piazzamenti e premi
                    if (_01_ScriviPremi("N"))  MessageBox.Show("Memorizzazione avvenuta correttamente");

                    MainWindow.glo.anno = Convert.ToInt32(tAnno.Text);
                    MainWindow.glo.gara = Convert.ToInt32(tGara.Text);

                }
            }

        }

        private void tNumeroPremi_LostFocus(object sender, RoutedEventArgs e)
        {

            if (!int.TryParse(tNumeroPremi.Text, out int ccampi2)) return;                           // Controllo se è un numero
            // The last applied count is kept in Tag. When the grid already has a source and the
            // count is unchanged, leaving the box keeps the prize lines already entered.
            if (dgDettaglioPremio.ItemsSource != null && tNumeroPremi.Tag is int precedente && precedente == ccampi2) return;
            tNumeroPremi.Tag = ccampi2;

            DataTable dt = new DataTable();
            dt.Columns.Add("Numero Premi", typeof(int));
            dt.Columns.Add("Importo Premio", typeof(decimal));
            // A new empty detail table replaces any prize lines already entered when the count changes.
            dgDettaglioPremio.ItemsSource = dt.DefaultView;

        }

        /// <summary>
        /// Paints in dgCatQuaPremi the group selections stored in column 3 of the double-clicked
        /// row, using the same 'header;rowCode|' format and header lookup in
        /// dtGruppiClassificheTabellone as the group editor. Matching cells turn blue; no cell is
        /// set to white first, so earlier blue cells remain.
        /// </summary>
        private void dgCatQuaPremi_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement obj = e.MouseDevice.DirectlyOver;
            if (obj != null & obj is FrameworkElement)
            {
                if (((FrameworkElement)obj).Parent is DataGridCell)
                {
                    DataGrid dataGrid = sender as DataGrid;
                    if (dataGrid != null && dataGrid.SelectedItems != null && dataGrid.SelectedItems.Count == 1)
                    {
                        DataRowView datarow = dataGrid.SelectedItem as DataRowView;

                        if (datarow != null)
                        {
                            DataRow row = datarow.Row;


                            // Seleziono i Gruppi Classifiche da inserire nel punto (riga) selezionato

                            for (int i = 1; i < dtGruppiClassificheTabellone.Rows.Count; i++)
                            {
                                for (int j = 1; j < dtGruppiClassificheTabellone.Columns.Count; j++)
                                {
                                    string[] combo1 = row.ItemArray[3].ToString().Trim().Split('|');
                                    for (int x = 0; x < combo1.Length; x++)
                                    {
                                        string[] combo = combo1[x].Split(';');
                                        if (combo[0] == dtGruppiClassificheTabellone.Rows[0].ItemArray[j].ToString().Trim()
                                            && dtGruppiClassificheTabellone.Rows[i].ItemArray[0].ToString().Trim() == combo[1])
                                        {
                                            // Positions come from dtGruppiClassificheTabellone
                                            // while containers come from dgCatQuaPremi, so both
                                            // must list rows in the same order; rows without a
                                            // container are skipped.
                                            DataGridRow row1 = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(i);
                                            if (row1 != null)
                                            {
                                                DataGridCell cells = GetCellIndex(row1, j);
                                                cells.Background = Brushes.Blue;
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


        // Inseriscono i gruppi classifica in dgCatQuaPremi
        

        private void dgCatQuaPremi_MouseUp(object sender, MouseButtonEventArgs e)
        {

            // Nothing happens when no cell is selected. The header row and column act as toggles for a
            // whole row, a whole column or everything.
            if (dgCatQuaPremi.SelectedCells.Count == 0) return;
            // Only the first selected cell is used. Its column index is the column's DisplayIndex,
            // and the same index is used on the row values and in GetCellIndex.
            var cellInfo = dgCatQuaPremi.SelectedCells[0];
            int rowIndex = dgCatQuaPremi.Items.IndexOf(cellInfo.Item);
            int columnIndex = cellInfo.Column.DisplayIndex;
            string cellValue = ((DataRowView)cellInfo.Item)[columnIndex].ToString();

            // The corner cell inverts every body cell one by one, so a mix of blue and white is
            // swapped rather than made uniform.
            if (rowIndex == 0 && columnIndex == 0)
            {
                // cambio colore a tuttee le rige e colonne
                for (int i = 1; i < dgCatQuaPremi.Items.Count; i++)
                {
                    DataGridRow row = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row != null)
                    {
                        for (int j = 1; j < dgCatQuaPremi.Columns.Count; j++)
                        {
                            DataGridCell cells = GetCellIndex(row, j);

                            if (cells != null)
                            {
                                cells.Background = cells.Background == Brushes.Blue ? Brushes.White : Brushes.Blue;
                            }
                        }
                    }
                }
            }
            else
            {

                // A click in column 0 toggles each body cell of that row.
                if (rowIndex != 0 && columnIndex == 0)
                {
                    // cambio colore a tuttee le rige 
                    DataGridRow row = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(rowIndex);
                    if (row != null)
                    {
                        for (int j = 1; j < dgCatQuaPremi.Columns.Count; j++)
                        {
                            DataGridCell cells = GetCellIndex(row, j);

                            if (cells != null)
                            {
                                cells.Background = cells.Background == Brushes.Blue ? Brushes.White : Brushes.Blue;
                            }
                        }
                    }
                }
                else
                {
                    // A click in row 0 toggles that column in every body row.
                    if (rowIndex == 0 && columnIndex != 0)
                    {
                        // cambio colore a tuttee le rige 
                        for (int i = 1; i < dgCatQuaPremi.Items.Count; i++)
                        {
                            DataGridRow row = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(i);
                            DataGridCell cells = GetCellIndex(row, columnIndex);
                            if (cells != null)
                            {
                                cells.Background = cells.Background == Brushes.Blue ? Brushes.White : Brushes.Blue;
                            }
                        }
                    }
                    else
                    {
                        // cambio colore nelle righe e colonne intersecanti 

                        var selectedCells = GetCell(dgCatQuaPremi, cellInfo);
                        // Any other cell toggles only itself, located through GetCell from the
                        // selected cell info.
                        selectedCells.Background = selectedCells.Background == Brushes.Blue ? Brushes.White : Brushes.Blue;

                    }
                }
            }
        }

        // Calcola il totale premi 

        private void dgDettaglioPremio_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // isEditingRow blocks re-entry, since CommitEdit below can end the row edit again and
            // raise RowEditEnding a second time.
            if (isEditingRow) return;

            try
            {
                isEditingRow = true;
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    // Committing first writes the edited values into the DataRowView, so the
                    // totals below include the row being edited.
                    dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                }
                DataRowView rowView = e.Row.Item as DataRowView;
                if (rowView != null)
                {
                    decimal totalImporto = 0; // Variabile per accumulare il totale
                    int numeroPremi = 0;
                    // The last item is left out; in a grid that lets users add rows this is the
                    // new-row placeholder, which is not a DataRowView. Each line adds count times
                    // amount: lines (2, 100) and (3, 50) give 2*100 + 3*50 = 350 and 5 prizes. A
                    // line whose amount does not parse still adds its count.
                    for (int i = 0; i < dgDettaglioPremio.Items.Count - 1; i++)
                    {
                        DataRowView dataRow = (DataRowView)dgDettaglioPremio.Items[i];
                        if (decimal.TryParse(dataRow.Row.ItemArray[1].ToString(), out decimal importo))
                        {
                            string numero = dataRow.Row.ItemArray[0].ToString();
                            if (int.TryParse(numero, out int valore))
                            {
                                totalImporto += importo * valore; // Aggiunge l'importo e il numero premi al totale
                            }
                        }
                        if (int.TryParse(dataRow.Row.ItemArray[0].ToString(), out int numeropremi))
                        {
                            numeroPremi += numeropremi;
                        }
                    }
                    

                    // Visualizza il totale in una TextBox, ad esempio txtTotalImporto
                    tTotalePremi.Text = totalImporto.ToString().Trim();
                    // A count above tNumeroPremi only triggers a warning, and the lines are kept.
                    // Convert.ToInt32 throws for a non-numeric tNumeroPremi, and the finally block
                    // still clears isEditingRow.
                    if (Convert.ToInt32(tNumeroPremi.Text) < numeroPremi) 
                    {
                        MessageBox.Show("Attenzione! Inserito un totale numero premi maggiore a quello indicato");
                    }
                }
            }
            finally
            {
                isEditingRow = false;
            }
        }
    }
}
