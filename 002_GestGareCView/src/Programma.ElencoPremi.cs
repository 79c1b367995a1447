/*
 * Event handlers on the Programma page for a race's prizes and its team-composition criteria.
 * Double-clicking the prize list fills the edit tab from the gestgaredb tables, either as a normal
 * prize or as a reserved-prize group. The reserved-prize buttons and the category/qualification
 * buttons build rows in the page's shared tables dtPremiRiservati, dtCriteriCategoria and
 * dtCriteriQualifica. Selections in the category/qualification grids are stored only as cell
 * backgrounds: Brushes.Blue marks a selected cell and white clears it. Every query goes through
 * MainWindow._controller, with ids and codes joined into the SQL text, and MainWindow.glo holds
 * the race (anno, gara) that several handlers read or reset.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


using GestGareC_Controller;
using static GestGare25.Modulo_Comune;
using static GestGareC_Controller.Models;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;

using HorizontalAlignment = System.Windows.HorizontalAlignment;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using Path = System.IO.Path;
using System.Runtime;
using System.Runtime.InteropServices;
using MimeKit;
using MimeKit.Text;
using MailKit.Net.Smtp;
using System.Windows.Automation.Peers;
using System.Windows.Shell;



namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Programma.xaml
    /// </summary>
    public partial class Programma : System.Windows.Controls.Page, Interface1
    {
        



        /// <summary>
        /// Computes the total value of the prize-detail grid, the sum over rows of column 0 (prize
        /// count, integer) times column 1 (amount, decimal), and writes it to the console. For
        /// example, rows (3, 50) and (2, 25) give 3*50 + 2*25 = 200. A row is skipped when either
        /// cell does not parse, or when its cell content is not a TextBlock, because GetCellValue
        /// then returns an empty string.
        /// </summary>
        private void dgDettaglioPremio_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
               
                
                // Decimal, so amounts add up without binary rounding.
                decimal totale = 0;

                foreach (var item in dataGrid.Items)
                {
                    string cellValueField1 = GetCellValue(dataGrid, item, 1); // Indice del secondo campo
                    string cellValueField0 = GetCellValue(dataGrid, item, 0); // Indice del primo campo



                    // Prova a convertire i valori in importo e numero premi
                    if (decimal.TryParse(cellValueField1, out decimal perimetro))
                    {
                        if (int.TryParse(cellValueField0, out int valoreLatiInt))
                        {
                            // Both parses must succeed; a row with an empty or non-numeric count
                            // or amount adds nothing to the total.
                            totale += perimetro * valoreLatiInt;
                        }
                    }

                }

                // Stampa della somma totale
                Console.WriteLine($"Totale (CellEditEnding): {totale}");
            }
        }
        /// <summary>
        /// Sets a fixed width of 100 on columns 1 through Count-2 of the grid. Column 0 and the
        /// last column keep their widths; for example, 5 columns give colcount 4 and resize columns
        /// 1, 2 and 3. A grid whose Width is zero or negative is left unchanged.
        /// </summary>
        private void AdattaColonne(DataGrid odt)
        {
            if (odt.Width <= 0) return;


            // Calcola la larghezza disponibile (considerando la larghezza della prima colonna fissa)
            double availableWidth = odt.Width - 30; // Aggiungi un po' di margine se necessario
            // One less than the column count; the resize loop stops before this index, which is
            // why the last column is not resized.
            var colcount = odt.Columns.Count-1;
            // Calcola la larghezza per le colonne dinamiche
            double colWidth = availableWidth / colcount;

            if (colcount <= 4)
            {
               
                colWidth = availableWidth / 2 / colcount;
            }
            double[] numeri = { 0.7, 2.5, 0.8 };
            double somma = numeri.Sum();

            // Imposta le larghezze delle colonne dinamiche
            for (int i = 1; i < colcount; i++) // Partiamo da 1 per evitare la colonna fissa
            {
                // Every resized column gets the same fixed width, whatever availableWidth works
                // out to.
                odt.Columns[i].Width = 100;
            }
           
             
        }
        /// <summary>
        /// Reads the text shown in one cell for a given row item. A cell whose content is not a
        /// TextBlock, or a row with no generated container (GetCellContent then returns null),
        /// gives an empty string instead of an exception. An out-of-range columnIndex throws from
        /// the Columns indexer.
        /// </summary>
        private string GetCellValue(DataGrid dataGrid, object rowItem, int columnIndex)
        {
            // Ottieni la colonna dalla DataGrid
            DataGridColumn column = dataGrid.Columns[columnIndex];

            // Ottieni la cella dalla colonna per questo elemento di riga
            TextBlock cellContent = column.GetCellContent(rowItem) as TextBlock;

            // Restituisci il valore della cella se è un TextBlock
            if (cellContent != null)
            {
                return cellContent.Text;
            }

            return string.Empty; // Restituisci una stringa vuota se la cella non è un TextBlock
        }
        /// <summary>
        /// Loads the double-clicked prize into the edit tab. Column 0 of the row is the prize id
        /// and column 5 decides the branch: "N" fills the normal prize form from premi,
        /// premi_importi, premi_catqua and premi_serie, while any other value treats the row as a
        /// reserved prize and rebuilds dgPremiRiservati. There is no try/catch here, so a missing
        /// database row makes Rows[0] throw out of the handler.
        /// </summary>
        private void dgElencoPremi_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Ottieni l'elemento della DataGrid su cui è stato effettuato il doppio clic
            var element = e.MouseDevice.DirectlyOver;
            // Only a double-click whose direct target sits inside a DataGridCell counts, so clicks
            // on headers or empty grid space do nothing.
            if (element != null && element is FrameworkElement && ((FrameworkElement)element).Parent is DataGridCell)
            {
                // Ottieni la DataGrid che ha scatenato l'evento
                DataGrid currentDataGrid = sender as DataGrid;
                if (currentDataGrid != null)
                {
                    // Ottieni l'elemento selezionato nella DataGrid
                    if (currentDataGrid.SelectedItems != null && currentDataGrid.SelectedItems.Count == 1)
                    {
                        // Rows must come from a DataTable view; any other item type is ignored.
                        DataRowView currentRow = currentDataGrid.SelectedItem as DataRowView;
                        if (currentRow != null)
                        {
                            // Switches to the second tab before its controls are filled.
                            tab.SelectedIndex = 1;
                            DataRow row = currentRow.Row;
                            var nProgr = row.ItemArray[0].ToString().Trim();
                            var gestioneExt = row.ItemArray[5].ToString().Trim();


                            // Normal prize branch: one row of premi drives the header fields and
                            // combo boxes.
                            if (gestioneExt == "N")
                            {
                                // nProgr is inserted into the SQL as is, so it must be the numeric
                                // id from column 0.
                                string query = "select * from gestgaredb.premi where id = " + nProgr;
                                DataTable dtCriteriPremi = MainWindow._controller.EseguiQuery(query);


                                tGruppoPremio.Text = row.ItemArray[1].ToString().Trim();
                                // Expects exactly the premi row for this id; with none, Rows[0]
                                // throws.
                                tDescrizionePremio.Text = dtCriteriPremi.Rows[0]["Descrizione"].ToString().Trim();
                                tNumeroPremi.Text = dtCriteriPremi.Rows[0]["Numero_Premi"].ToString().Trim();
                                // The loaded count is remembered, so leaving the field unchanged
                                // keeps the loaded prize lines.
                                int.TryParse(tNumeroPremi.Text, out int numeroPremiCaricati);
                                // A count that is not an integer stores 0 in Tag.
                                tNumeroPremi.Tag = numeroPremiCaricati;
                                tAliquota.Text = dtCriteriPremi.Rows[0]["Ritenuta_Acconto"].ToString().Trim();
                                tTotalePremi.Text = dtCriteriPremi.Rows[0]["Importo_Lordo"].ToString().Trim();
                                // Index 0 is the fallback for ClaSpe: the loop starts at 1, so
                                // when no item's code matches, the first item stays selected.
                                cbClaSpePremi.SelectedIndex = 0;
                                for (int i = 1; i < cbClaSpePremi.Items.Count; i++)
                                {
                                    // Items look like "code - description"; only the trimmed part
                                    // before the first '-' is compared, e.g. "12 - xyz" gives
                                    // "12".
                                    if (cbClaSpePremi.Items[i].ToString().Trim().Split('-')[0].Trim() == dtCriteriPremi.Rows[0]["ClaSpe"].ToString().Trim())
                                    {
                                        cbClaSpePremi.SelectedIndex = i;
                                        break;
                                    }
                                }
                                // Unlike ClaSpe, a Giorno value with no match leaves whatever
                                // selection the combo already had.
                                for (int i = 0; i < cbGiornoPremio.Items.Count; i++)
                                {
                                    if (cbGiornoPremio.Items[i].ToString().Trim().Split('-')[0].Trim() == dtCriteriPremi.Rows[0]["Giorno"].ToString().Trim())
                                    {
                                        cbGiornoPremio.SelectedIndex = i;
                                        break;
                                    }
                                }
                                for (int i = 0; i < cbTipoFinalePremi.Items.Count; i++)
                                {
                                    // TipoFinale items are compared on the text between the first
                                    // ':' and the next '-', e.g. "X: A - desc" gives "A"; an item
                                    // with no ':' makes Split(':')[1] throw.
                                    if (cbTipoFinalePremi.Items[i].ToString().Trim().Split(':')[1].Split('-')[0].Trim() == dtCriteriPremi.Rows[0]["TipoFinale"].ToString().Trim())
                                    {
                                        cbTipoFinalePremi.SelectedIndex = i;
                                        break;
                                    }
                                }

                                for (int i = 0; i < cbTipoFinalePremi.Items.Count; i++)
                                {
                                    if (cbTipoFinalePremi.Items[i].ToString().Trim().Split(':')[1].Split('-')[0].Trim() == dtCriteriPremi.Rows[0]["TipoFinale"].ToString().Trim())
                                    {
                                        cbTipoFinalePremi.SelectedIndex = i;
                                        break;
                                    }
                                }

                                // Same ':'-then-'-' matching, against the Tipo column.
                                for (int i = 0; i < cbPer.Items.Count; i++)
                                {
                                    if (cbPer.Items[i].ToString().Trim().Split(':')[1].Split('-')[0].Trim() == dtCriteriPremi.Rows[0]["Tipo"].ToString().Trim())
                                    {
                                        cbPer.SelectedIndex = i;
                                        break;
                                    }
                                }
                                // The column aliases become the grid headers, and ordering by
                                // Progressivo shows the lines in stored order. Count lands in
                                // column 0 and amount in column 1, the positions
                                // dgDettaglioPremio_CellEditEnding reads.
                                query = "select NumeroPremi 'Numero Premi', ImportoPremio 'Importo' from gestgaredb.premi_importi where IdPremi = " + nProgr + " order by Progressivo";
                                DataTable dtDettaglioPremi = MainWindow._controller.EseguiQuery(query);
                                dgDettaglioPremio.ItemsSource = dtDettaglioPremi.DefaultView;


                                query = "select * from gestgaredb.premi_catqua where IdPremi = " + nProgr;
                                DataTable dtDettaglioCatQua = MainWindow._controller.EseguiQuery(query);
                                // Clears the category/qualification grid before highlighting. Row
                                // 0 and column 0 are skipped because row 0 holds the category
                                // names and column 0 the qualification names, as the highlight
                                // loop below relies on.
                                for (int rr = 1; rr < dgCatQuaPremi.Items.Count; rr++)
                                {
                                    DataRowView rowView = (DataRowView)dgCatGruppi.Items[rr];
                                    for (int d = 1; d < dgCatQuaPremi.Columns.Count; d++)
                                    {

                                        // Converti l'indice in una riga effettiva
                                        DataGridRow row1 = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(rr);
                                        // ContainerFromIndex returns null for rows that have no
                                        // generated container, so such rows are not reset.
                                        if (row1 == null) continue;
                                        // Ottieni la cella
                                        DataGridCell cell = GetCellIndex(row1, d);

                                        // Azzera la cella
                                        cell.Background = Brushes.White;

                                    }

                                }

                                // Each premi_serie row names, in its second column, a series to
                                // tick in cSeriePremi.
                                query = "select * from gestgaredb.premi_serie where IdPremio = " + nProgr;
                                DataTable dtPremiSerie = MainWindow._controller.EseguiQuery(query);
                                // azzera flag seriePremi
                                for (int c = 0; c < cSeriePremi.Items.Count; c++)
                                {
                                    MyItem myItem = (MyItem)cSeriePremi.Items[c];
                                    myItem.IsSelected = false;
                                }
                                // aggiorna cSeriePremi
                                for (int c = 0; c < dtPremiSerie.Rows.Count; c++)
                                {
                                    for (int cc = 0; cc < cSeriePremi.Items.Count; cc++)
                                    {
                                        MyItem myItem = (MyItem)cSeriePremi.Items[cc];
                                        // Compared with the trimmed series name; only the first
                                        // item with that Nome is ticked.
                                        if (myItem.Nome == dtPremiSerie.Rows[c][1].ToString().Trim())
                                        {
                                            myItem.IsSelected = true;
                                            break;
                                        }
                                    }
                                }

                                // Aggiorna categorie qualifiche
                                for (int rr = 0; rr < dtDettaglioCatQua.Rows.Count; rr++)
                                {
                                    for (int rr1 = 1; rr1 < dgCatQuaPremi.Items.Count; rr1++)
                                    {
                                        for (int dd = 1; dd < dgCatQuaPremi.Columns.Count; dd++)
                                        {
                                            DataRowView rowView = (DataRowView)dgCatQuaPremi.Items[rr1];
                                            DataRowView rowView1 = (DataRowView)dgCatQuaPremi.Items[0];
                                            
                                            if (rowView.Row.ItemArray[0].ToString().Trim() == dtDettaglioCatQua.Rows[rr][2].ToString().Trim()
                                                && rowView1.Row.ItemArray[dd].ToString().Trim() == dtDettaglioCatQua.Rows[rr][1].ToString().Trim())
                                            {

                                                // Converti l'indice in una riga effettiva
                                                DataGridRow row1 = (DataGridRow)dgCatQuaPremi.ItemContainerGenerator.ContainerFromIndex(rr1);
                                                // Here continue only moves to the next column, so
                                                // for a row with no container the check is repeated
                                                // for each remaining column of that row.
                                                if (row1 == null) continue;
                                                // Ottieni la cella
                                                DataGridCell cell = GetCellIndex(row1, dd);

                                                // Evidenzia la cella
                                                cell.Background = Brushes.Blue;

                                            }
                                        }
                                    }
                                }

                            }
                            else // Premio Riservato
                            {

                                // Ottieni numero gruppo riservato dal gruppo primario
                                string query = "select * from gestgaredb.premi where id = " + nProgr;
                                // Reserved prize branch: the clicked prize gives the
                                // reserved-group number and the race id used to find all prizes in
                                // that group.
                                DataTable dtCriteriPremi = MainWindow._controller.EseguiQuery(query);
                                tGruppoPremioRiservato.Text = dtCriteriPremi.Rows[0]["GruppoPremioRiservato"].ToString().Trim();

                                // Imposta Gruppo
                                tGruppoPremioR.Text = row.ItemArray[1].ToString().Trim();

                                // Estrai dettaglio gruppi del raggruppamento riservato
                                query = "select * from gestgaredb.premi where GruppoPremioRiservato = " + dtCriteriPremi.Rows[0]["GruppoPremioRiservato"].ToString().Trim() + " and IdGara = " + dtCriteriPremi.Rows[0]["IdGara"].ToString().Trim() + " and Riservato = 'S' order by GRuppo";
                                // Every reserved ('S') prize of the same group and race, ordered
                                // by group; the fields below take the shared settings from the
                                // first row, so the query must return at least one row.
                                DataTable dtCriteriPremiRiservati = MainWindow._controller.EseguiQuery(query);

                                // Svuota Datatable dettaglio premi riservati
                                dtPremiRiservati.Rows.Clear();

                                int pre = 0;
                                // ContaReiscritti stored as "S" ticks the checkbox; any other
                                // value leaves it unticked.
                                cbEscludiPremiAssegnati.IsChecked = dtCriteriPremiRiservati.Rows[0]["ContaReiscritti"].ToString().Trim() == "S";
                                tNumeroPremiRiservati.Text = dtCriteriPremiRiservati.Rows[0]["NumeroPremiRiservato"].ToString().Trim();
                                // pre and tot add up Numero_Premi and Importo_Lordo across the
                                // group's prizes.
                                decimal tot = 0;

                                // Calcola Numero Premi totali
                                for (int r = 0; r < dtCriteriPremiRiservati.Rows.Count; r++)
                                {
                                    // Convert.ToInt32 and Convert.ToDecimal throw on empty or
                                    // non-numeric database text; nothing here catches it.
                                    pre = pre + Convert.ToInt32(dtCriteriPremiRiservati.Rows[r]["Numero_Premi"].ToString().Trim());
                                    tot = tot + Convert.ToDecimal(dtCriteriPremiRiservati.Rows[r]["Importo_Lordo"].ToString().Trim());
                                    // Overwritten on every pass, so the withholding rate shown is
                                    // the one from the last row of the group.
                                    tAliquotaRiservati.Text = dtCriteriPremiRiservati.Rows[r]["Ritenuta_Acconto"].ToString().Trim();
                                    // group_concat returns one row whose single value lists the
                                    // prize's pairs as "Categoria;Qualifica" joined by '|', the
                                    // same shape bAggiungiPremioRiservato_Click builds into
                                    // strCatQua.
                                    query = "select group_concat(concat(Categoria,';',Qualifica) separator '|') FROM gestgaredb.premi_catqua where IdPremi = " + dtCriteriPremiRiservati.Rows[r][0].ToString().Trim();
                                    DataTable dtCriteriPremiRiservatiCatQua = MainWindow._controller.EseguiQuery(query);



                                    DataRow riga = dtPremiRiservati.NewRow();


                                    riga[3] = dtCriteriPremiRiservati.Rows[r]["Numero_Premi"].ToString().Trim();
                                    riga[4] = dtCriteriPremiRiservatiCatQua.Rows[0][0].ToString().Trim();
                                    var strCatQua1 = dtCriteriPremiRiservatiCatQua.Rows[0][0].ToString().Trim();



                                    // Column 0 of dtPremiRiservati holds entrant counts; their sum
                                    // is the base for each row's share.
                                    int nTotIscritti = 0;
                                    for (int q = 0; q < dtPremiRiservati.Rows.Count; q++)
                                    {
                                        nTotIscritti = nTotIscritti + Convert.ToInt32(dtPremiRiservati.Rows[q][0].ToString().Trim());
                                    }

                                    tTotalePremiRiservati.Text = nTotIscritti.ToString();
                                    if (nTotIscritti != 0) // Non calcola se si seleziona sola una checkbox raggrumento
                                    {
                                        for (int q = 0; q < dtPremiRiservati.Rows.Count; q++)
                                        {
                                            // Share of entrants as a percentage rounded to 3
                                            // decimals, then that share of the reserved prize
                                            // count. For example, rows with 30 and 10 entrants
                                            // (total 40) and 8 prizes give 75.000% → 6.000 prizes
                                            // and 25.000% → 2.000 prizes.
                                            decimal percentuale = Math.Round((new decimal(100) * Convert.ToInt32(dtPremiRiservati.Rows[q][0].ToString().Trim()) / nTotIscritti), 3);
                                            dtPremiRiservati.Rows[q][1] = percentuale.ToString();
                                            decimal premiPercentuale = Math.Round((Convert.ToDecimal(tNumeroPremiRiservati.Text) * percentuale / 100), 3);
                                            dtPremiRiservati.Rows[q][2] = premiPercentuale.ToString();

                                        }
                                    }

                                }

                                // The table is replaced by the controller's calculation for the
                                // reserved count, the group number and the race in MainWindow.glo,
                                // so the grid shows this result, not the rows worked out above.
                                dtPremiRiservati = MainWindow._controller._01_CalcolaPremiRiservati(Convert.ToInt32(tNumeroPremiRiservati.Text), dtCriteriPremiRiservati.Rows[0]["GruppoPremioRiservato"].ToString().Trim(), MainWindow.glo.anno, MainWindow.glo.gara);

                                // Removes columns from index Count-6 down to 0, keeping the last
                                // five. For example, 9 columns lose indices 3, 2, 1 and 0; with
                                // five or fewer columns the start index is negative and nothing is
                                // removed.
                                for (int r = dtPremiRiservati.Columns.Count - 1 - 5; r >= 0; r--)
                                {
                                    dtPremiRiservati.Columns.RemoveAt(r);
                                }

                                dgPremiRiservati.ItemsSource = dtPremiRiservati.DefaultView;

                            }

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Rounds half up: the integer part comes from Math.Floor and one is added when the
        /// remaining fraction is at least 0.5. So 2.5 gives 3, 2.49 gives 2 and -2.5 (floor -3,
        /// fraction 0.5) gives -2. The (int) cast needs the value to fit in an int.
        /// </summary>
        int ArrotondaPersonalizzato(decimal valore)
        {
            int parteIntera = (int)Math.Floor(valore); // Parte intera
            decimal parteDecimale = valore - parteIntera; // Parte decimale

            if (parteDecimale >= 0.5m)
            {
                return parteIntera + 1;
            }
            else
            {
                return parteIntera;
            }
        }

        /// <summary>
        /// Adds one row to dtPremiRiservati for the blue-marked category/qualification cells of
        /// dgCatQuaPremiRiservati. Its first column is the number of entrants in the current race
        /// who match those pairs and already have a battery position. Prize count and amount must
        /// parse before anything is read. query holds a step label so an exception message says
        /// which step failed.
        /// </summary>
        private void bAggiungiPremioRiservato_Click(object sender, RoutedEventArgs e)
        {
            string query = "";
            try
            {
                bool isNumeric = int.TryParse(tNumeroPremiRiservati.Text, out _);

                if (!isNumeric)
                {
                    MessageBox.Show("Indicare il numero dei premi");
                    return;
                }
                isNumeric = decimal.TryParse(tImportoPremiRiservati.Text, out _);
                if (!isNumeric)
                {
                    MessageBox.Show("Indicare importo dei premi");
                    return;
                }
                string strCatQua = "";
                string strCatQuaExtL = "";
                // Row 0 holds category names and column 0 qualification names, so the scan starts
                // at 1 on both axes.
                for (int rr = 1; rr < dgCatQuaPremiRiservati.Items.Count; rr++)
                {
                    DataRowView rowView = (DataRowView)dgCatQuaPremiRiservati.Items[rr];
                    for (int d = 1; d < dgCatQuaPremiRiservati.Columns.Count; d++)
                    {
                        // Converti l'indice in una riga effettiva
                        DataGridRow row1 = (DataGridRow)dgCatQuaPremiRiservati.ItemContainerGenerator.ContainerFromIndex(rr);
                        // Ottieni la cella
                        DataGridCell cell = GetCellIndex(row1, d);

                        // Brush has no == overload, so this compares references: only a cell whose
                        // Background was set to the Brushes.Blue object counts, as done by the
                        // highlight code.
                        if (cell.Background == Brushes.Blue)
                        {
                            DataRowView rowView1 = (DataRowView)dgCatQuaPremiRiservati.Items[0];
                            // strCatQua gets "Categoria;Qualifica|" for each selected cell, ending
                            // with a trailing '|'.
                            strCatQua = strCatQua + rowView1.Row.ItemArray[d].ToString().Trim() + ";" + rowView.Row.ItemArray[0].ToString().Trim() + "|";
                            // The same pair as an SQL condition joined with " or ", with single
                            // quotes doubled so names containing an apostrophe stay inside the
                            // literal.
                            strCatQuaExtL = strCatQuaExtL + "(Categoria = '" + rowView1.Row.ItemArray[d].ToString().Trim().Replace("'", "''") + "' and Qualifica = '" + rowView.Row.ItemArray[0].ToString().Trim().Replace("'", "''") + "' ) or ";
                        }

                    }

                }
                // With no cells selected the SQL condition would be empty, so the handler stops
                // here; this also makes the Substring below safe.
                if (strCatQua == "")
                {
                    MessageBox.Show("Selezionare Categorie e/o Qualifiche");
                    return;
                }
                // Drops the final "or " (3 characters), e.g. "(A) or " becomes "(A) ", then wraps
                // the whole condition in parentheses.
                strCatQuaExtL = strCatQuaExtL.Substring(0, strCatQuaExtL.Length - 3);
                strCatQuaExtL = "(" + strCatQuaExtL + ")";
                query = "estraggo premi";
                // Counts distinct entrants (PROGRESSIVO) per category and qualification in the
                // current anno and gara of MainWindow.glo that match the selected pairs. Only
                // entrants with a row in batterie_posizione, for a battery of the same year and
                // race, are counted.
                string sql = "select categoria, qualifica,count(DISTINCT PROGRESSIVO) from gestgaredb.iscrizioni a where anno = " + MainWindow.glo.anno + " \r\n                and gara = " + MainWindow.glo.gara + " and " + strCatQuaExtL + " and\r\n                exists (select * from gestgaredb.batterie_posizione b where b.Progressivo = a.Progressivo and  \r\n                IDBatteria in (select ID from gestgaredb.batterie c where a.Anno = c.Anno and a.gara = c.gara))\r\n                group by Categoria, Qualifica";

                DataTable dtPremiDaAttribuire = MainWindow._controller.EseguiQuery(sql);
                int numeroPartentiNelGruppo = 0;
                if (dtPremiDaAttribuire.Rows.Count > 0)
                {
                    // The per-pair counts are summed into one entrant total for the new row; no
                    // matches leave it at 0.
                    for (int i = 0; i < dtPremiDaAttribuire.Rows.Count; i++)
                        numeroPartentiNelGruppo = numeroPartentiNelGruppo + Convert.ToInt32(dtPremiDaAttribuire.Rows[i][2].ToString().Trim());
                }
                query = "aggiungo riga";
                DataRow riga = dtPremiRiservati.NewRow();
                // Column 0 is the entrant count, columns 1 to 3 (percentage, computed prizes,
                // assigned prizes) start at "0", and column 4 keeps the selected pairs.
                riga[0] = numeroPartentiNelGruppo.ToString();
                riga[1] = "0";
                riga[2] = "0";
                riga[3] = "0";
                riga[4] = strCatQua;
                dtPremiRiservati.Rows.Add(riga);

                query = "elenco premi";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + query);
            }
        }


        /// <summary>
        /// Saves the race and its reserved prizes. Count and amount must parse and at least one
        /// detail row must exist. The save runs only if _01_ControllaGara and then _01_ScriviGara
        /// both return true for the year and race typed on the form. Any exception, including a
        /// non-integer in column 3, is shown as a message.
        /// </summary>
        private void bTerminaRiservati_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                bool isNumeric = int.TryParse(tNumeroPremiRiservati.Text, out _);

                if (!isNumeric)
                {
                    MessageBox.Show("Indicare il numero dei premi");
                    return;
                }
                isNumeric = decimal.TryParse(tImportoPremiRiservati.Text, out _);
                if (!isNumeric)
                {
                    MessageBox.Show("Indicare l'importo dei premi");
                    return;
                }
                if (dtPremiRiservati.Rows.Count == 0)
                {
                    MessageBox.Show("Inserire il dettaglio dei premi");
                    return;
                }
                int totalePremiDettaglio = 0;
                for (int i = 0; i < dtPremiRiservati.Rows.Count; i++)
                {
                    // Column 3 of every row must be integer text, or Convert.ToInt32 throws into
                    // the catch below.
                    totalePremiDettaglio = totalePremiDettaglio + Convert.ToInt32(dtPremiRiservati.Rows[i][3].ToString().Trim());
                }

                if (_01_ControllaGara(tAnno.Text, tGara.Text))
                {

                    if (_01_ScriviGara(tAnno.Text, tGara.Text))
                    {
                        scrivipriorita();
                        // The year and race from the form go into MainWindow.glo before
                        // _01_ScriviPremiRiservati("S") runs; tAnno and tGara must be integers
                        // here or Convert.ToInt32 throws.
                        MainWindow.glo.anno = Convert.ToInt32(tAnno.Text);
                        MainWindow.glo.gara = Convert.ToInt32(tGara.Text);
                        _01_ScriviPremiRiservati("S");
                        MessageBox.Show("Memorizzazione avvenuta correttamente");
                        MainWindow.glo.anno = Convert.ToInt32(tAnno.Text);
                        MainWindow.glo.gara = Convert.ToInt32(tGara.Text);



                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Online registration can only be switched on when the licence flag iol is set; otherwise
        /// the box is unticked again and a message is shown. When switched on, the race must
        /// already have a year and number on the form; then the remote gestgareiol.gare table is
        /// queried for this company code, year and race.
        /// </summary>
        private void chIscrizioniOnLine_Checked(object sender, RoutedEventArgs e)
        {
            if (MainWindow.lic.iol == false && chIscrizioniOnLine.IsChecked == true)
            {
                chIscrizioniOnLine.IsChecked = false;
                MessageBox.Show("Modulo IOL non abilitato. Contattare IxbeLix.");
                return;
            }

            // The online-registration tab follows the checkbox state, hidden whenever it is not
            // ticked.
            tbIscrizioniOnLine.Visibility = chIscrizioniOnLine.IsChecked == true ? Visibility.Visible : Visibility.Hidden;


            if (chIscrizioniOnLine.IsChecked == true)  // Allinea Tabella gare Iscrizione Online
            {
                if ((tAnno.Text == "") || (tGara.Text == ""))
                {
                    MessageBox.Show("E' necessario salvare la gara prima di procedere alle iscrizioni online");
                    chIscrizioniOnLine.IsChecked = false;
                    return;
                }
                else
                {
                    // Non-numeric text becomes 0 in the query.
                    int.TryParse(tAnno.Text, out int anno);
                    int.TryParse(tGara.Text, out int gara);
                    // The company code is forced to a string, so null becomes empty, and single
                    // quotes are doubled for the SQL literal.
                    string query = "select * from gestgareiol.gare where Codice_Societa = '" + ("" + glo.codiceSocieta).Replace("'", "''") + "' and Anno = " + anno + " and Gara = " + gara;
                    DataTable dt = MainWindow._controller.EseguiQueryRemoto(query);
                }

            }



        }


        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Delete removes the selected group from dtgruppi, using the grid's SelectedIndex as the
        /// table row index, then clears the group edit fields and whitens every cell of the
        /// category/qualification grid. With no selection SelectedIndex is -1 and Rows[-1] throws.
        /// </summary>
        private void dgGruppi_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                int r = dgGruppi.SelectedIndex;

                // DataRow.Delete removes a newly added row at once and marks a loaded row as
                // Deleted until changes are accepted.
                dtgruppi.Rows[r].Delete();

                tDescrizione.Text = "";
                tGruppo.Text = "";
                cbTipoFinale.Text = "";
                cbTipoFinale.SelectedIndex = 0;
                tDescrizione.Focus();

                // azzera cat/qua gruppi 
                for (int rr = 1; rr < dgCatGruppi.Items.Count; rr++)
                {
                    DataRowView rowView = (DataRowView)dgCatGruppi.Items[rr];
                    for (int d = 1; d < dgCatGruppi.Columns.Count; d++)
                    {

                        // Converti l'indice in una riga effettiva
                        DataGridRow row1 = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(rr);
                        // Ottieni la cella
                        DataGridCell cell = GetCellIndex(row1, d);

                        // Azzera la cella
                        cell.Background = Brushes.White;

                    }

                }


            }
        }

        /// <summary>
        /// After confirmation, deletes the selected prize and its category/qualification, amount
        /// and series rows by id, then reloads the prize list via _01_ElencoPremi.
        /// </summary>
        private void dgElencoPremi_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                MessageBoxResult result = MessageBox.Show("Sei sicuro di voler procedre alla cancellazione del premio selezionato?", "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    // SelectedIndex -1 (no selection) makes the Items indexer throw.
                    int index = dgElencoPremi.SelectedIndex;
                    DataRowView selectedrow = (DataRowView)dgElencoPremi.Items[index];
                    var nProgr = selectedrow.Row.ItemArray[0].ToString().Trim();
                    string query = "delete from gestgaredb.premi where Id = " + nProgr;
                    MainWindow._controller.EseguiQuery(query);
                    query = "delete from gestgaredb.premi_catqua where IdPremi = " + nProgr;
                    MainWindow._controller.EseguiQuery(query);
                    query = "delete from gestgaredb.premi_importi where IdPremi = " + nProgr;
                    MainWindow._controller.EseguiQuery(query);
                    query = "delete from gestgaredb.premi_serie where IdPremio = " + nProgr;
                    MainWindow._controller.EseguiQuery(query);
                    _01_ElencoPremi();




                }
            }
        }

        /// <summary>
        /// Same deletion for the second prize list, covering premi, premi_catqua and premi_importi
        /// before the list is reloaded.
        /// </summary>
        private void dgElencoPremi2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                MessageBoxResult result = MessageBox.Show("Sei sicuro di voler procedre alla cancellazione del premio selezionato?", "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    int index = dgElencoPremi2.SelectedIndex;
                    DataRowView selectedrow = (DataRowView)dgElencoPremi2.Items[index];
                    var nProgr = selectedrow.Row.ItemArray[0].ToString().Trim();
                    string query = "delete from gestgaredb.premi where Id = " + nProgr;
                    MainWindow._controller.EseguiQuery(query);
                    query = "delete from gestgaredb.premi_catqua where IdPremi = " + nProgr;
                    MainWindow._controller.EseguiQuery(query);
                    query = "delete from gestgaredb.premi_importi where IdPremi = " + nProgr;
                    MainWindow._controller.EseguiQuery(query);
                    _01_ElencoPremi();




                }
            }
        }

        /// <summary>
        /// Two confirmations are needed. The race is only flagged with Annullata = 1, not deleted,
        /// and the selected year, race and idgara are reset to 0 with aggiorna_tree set to 1.
        /// </summary>
        private void bCancellaGara_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Sei sicuro di voler CANCELLARE la gara selezionata?", "ATTENZIONE", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                result = MessageBox.Show("Cancellando la gara, non potrai più recuperare i dati. Sei veramente sicuro di voler continuare?", "ATTENZIONE", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    // A non-numeric year or race becomes 0, so the update then matches Anno = 0 or
                    // Gara = 0.
                    int.TryParse(tAnno.Text, out int anno);
                    int.TryParse(tGara.Text, out int gara);
                    string query = "Update gestgaredb.programma set Annullata = 1 where Anno = " + anno + " and Gara = " + gara;
                    MainWindow._controller.EseguiQueryGenerica(query);
                    MainWindow.garaselezionata = 0;
                    MainWindow.annoselezionato = 0;
                    MainWindow.glo.anno = 0;
                    MainWindow.glo.gara = 0;
                    MainWindow.glo.idgara = 0;
                    MainWindow.aggiorna_tree = 1;
                }
            }
        }

        /// <summary>
        /// Shows the criteria panel for the race mode whose code comes before '-' in cModogara's
        /// text: "S" shows spCriteriSquadre, "P" shows spCriteriPrefissate, and any other code or
        /// no selection leaves both hidden.
        /// </summary>
        private void tabCriteri_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            spCriteriSquadre.Visibility = Visibility.Hidden;
            spCriteriPrefissate.Visibility = Visibility.Hidden;
            if (cModogara.SelectedIndex >= 0)
            {
                if (cModogara.Text.Split('-')[0].Trim() == "S")
                {
                    spCriteriSquadre.Visibility = Visibility.Visible;
                }
                if (cModogara.Text.Split('-')[0].Trim() == "P")
                {
                    spCriteriPrefissate.Visibility = Visibility.Visible;
                }
            }


        }

        /// <summary>
        /// Adds a category-pair criterion [category 1, category 2, minimum, maximum] to
        /// dtCriteriCategoria and clears the inputs. Both category combos must have a selection and
        /// tNumeroComponenti must be an integer. An empty or non-integer minimum becomes "0" and an
        /// empty or non-integer maximum becomes the component count. For example, with 5
        /// components: min blank and max 3 gives 0..3, and min 2 with max blank gives 2..5.
        /// </summary>
        private void bSalvaCriteriCategoria_Click(object sender, RoutedEventArgs e)
        {

            bool isNumeric = int.TryParse(tNumeroComponenti.Text, out _);

            if (!isNumeric)
            {
                MessageBox.Show("Definire il numero componenti");
                return;
            }

            if (cbCategoria1Criteri.SelectedIndex < 0 || cbCategoria2Criteri.SelectedIndex < 0)
            {
                MessageBox.Show("Selezionare la categoria");
                return;
            }
            string st1, st2;
            st1 = "";
            st2 = "";
            bool isMinimoCategoria = int.TryParse(tMinimoCategoria.Text, out _);
            bool isMassimoCategoria = int.TryParse(tMassimoCategoria.Text, out _);
            if (!isMinimoCategoria && !isMassimoCategoria)
            {
                st2 = tNumeroComponenti.Text;
                st1 = "0";
            }
            if (!isMinimoCategoria && isMassimoCategoria)
            {
                st2 = tMassimoCategoria.Text;
                st1 = "0";
            }

            if (isMinimoCategoria && !isMassimoCategoria)
            {
                st1 = tMinimoCategoria.Text;
                st2 = tNumeroComponenti.Text;
            }
            if (isMinimoCategoria && isMassimoCategoria)
            {
                st1 = tMinimoCategoria.Text;
                st2 = tMassimoCategoria.Text;
            }




            if (cbCategoria1Criteri.SelectedIndex < 0 && cbCategoria2Criteri.SelectedIndex < 0)
            {
                MessageBox.Show("Selezionare almeno una categoria");
                return;
            }
            else
            {
                // Controlla categoria duplicata
                for (int i = 0; i < dtCriteriCategoria.Rows.Count; i++)
                {
                    // A category is a duplicate if it already appears in either column of any
                    // existing row; an empty combo text never counts as a duplicate.
                    if ((dtCriteriCategoria.Rows[i][0].ToString().Trim() == cbCategoria1Criteri.Text || dtCriteriCategoria.Rows[i][1].ToString().Trim() == cbCategoria1Criteri.Text) && cbCategoria1Criteri.Text != "")
                    {
                        MessageBox.Show("Categoria duplicata, impossibile continuare");
                        return;
                    }
                    if ((dtCriteriCategoria.Rows[i][0].ToString().Trim() == cbCategoria2Criteri.Text || dtCriteriCategoria.Rows[i][1].ToString().Trim() == cbCategoria2Criteri.Text) && cbCategoria2Criteri.Text != "")
                    {
                        MessageBox.Show("Categoria duplicata, impossibile continuare");
                        return;
                    }
                }


                DataRow riga = dtCriteriCategoria.NewRow();
                riga[0] = cbCategoria1Criteri.Text;
                riga[1] = cbCategoria2Criteri.Text;
                riga[2] = st1;
                riga[3] = st2;
                dtCriteriCategoria.Rows.Add(riga);
                // SelectedIndex -1 clears both combos ready for the next entry.
                cbCategoria1Criteri.SelectedIndex = -1;
                cbCategoria2Criteri.SelectedIndex = -1;
                tMinimoCategoria.Text = "";
                tMassimoCategoria.Text = "";
            }
        }

        /// <summary>
        /// Adds a qualification criterion [qualification, minimum, maximum] to dtCriteriQualifica,
        /// with the same defaults: a missing minimum becomes "0" and a missing maximum becomes
        /// tNumeroComponenti.
        /// </summary>
        private void bSalvaCriteriQualifica_Click(object sender, RoutedEventArgs e)
        {
            bool isNumeric = int.TryParse(tNumeroComponenti.Text, out _);

            if (!isNumeric)
            {
                MessageBox.Show("Definire il numero componenti");
                return;
            }

            if (cbQualificaCriteri.SelectedIndex < 0)
            {
                MessageBox.Show("Selezionare la qualifica");
                return;
            }
            string st1, st2;
            st1 = "";
            st2 = "";
            bool isMinimoQualifica = int.TryParse(tMinimoQualifica.Text, out _);
            bool isMassimoQualifica = int.TryParse(tMassimoQualifica.Text, out _);
            if (!isMinimoQualifica && !isMassimoQualifica)
            {
                st2 = tNumeroComponenti.Text;
                st1 = "0";
            }
            if (!isMinimoQualifica && isMassimoQualifica)
            {
                st2 = tMassimoQualifica.Text;
                st1 = "0";
            }
            if (isMinimoQualifica && !isMassimoQualifica)
            {
                st1 = tMinimoQualifica.Text;
                st2 = tNumeroComponenti.Text;
            }
            if (isMinimoQualifica && isMassimoQualifica)
            {
                st1 = tMinimoQualifica.Text;
                st2 = tMassimoQualifica.Text;
            }




            if (cbQualificaCriteri.SelectedIndex < 0)
            {
                MessageBox.Show("Selezionare almeno una qualifica");
                return;
            }
            else
            {


                // Controlla qualifica duplicata
                for (int i = 0; i < dtCriteriQualifica.Rows.Count; i++)
                {
                    // Only column 0 is compared, so each qualification can appear in one criterion
                    // row only.
                    if ((dtCriteriQualifica.Rows[i][0].ToString().Trim() == cbQualificaCriteri.Text))
                    {
                        MessageBox.Show("Qualifica duplicata, impossibile continuare");
                        return;
                    }

                }


                DataRow riga = dtCriteriQualifica.NewRow();
                riga[0] = cbQualificaCriteri.Text;
                riga[1] = st1;
                riga[2] = st2;
                dtCriteriQualifica.Rows.Add(riga);
                cbQualificaCriteri.SelectedIndex = -1;
                tMinimoQualifica.Text = "";
                tMassimoQualifica.Text = "";
            }
        }

        /// <summary>
        /// After confirmation, deletes the criterion row at the grid's selected index; this relies
        /// on the grid rows matching dtCriteriCategoria's row order.
        /// </summary>
        private void dgCriteriCategoria_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                MessageBoxResult result = MessageBox.Show("Sei sicuro di voler procedre alla cancellazione del gruppo categoria selezionato?", "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    int index = dgCriteriCategoria.SelectedIndex;
                    dtCriteriCategoria.Rows[index].Delete();
                }
            }
        }

        /// <summary>
        /// Same confirmed deletion for dtCriteriQualifica, by the selected index of
        /// dgCriteriQualifica.
        /// </summary>
        private void dgCriteriQualifica_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                MessageBoxResult result = MessageBox.Show("Sei sicuro di voler procedre alla cancellazione del gruppo qualifica selezionato?", "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    int index = dgCriteriQualifica.SelectedIndex;
                    dtCriteriQualifica.Rows[index].Delete();
                }
            }
        }

        private void dgPremiRiservati_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }


}
