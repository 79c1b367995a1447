/*
 * Shows the page's list of finals, a one-row grid with one column per day of the event, and the
 * category and qualification pickers with their fee tables and cross grid. Double-clicking a
 * checkbox cell in dgCat or dgQual flips the Item's IsSelected flag and calls generatabellone.
 * That method rebuilds the shared fields dtCategorie, dtQualifiche and
 * dtGruppiClassificheTabellone from the selected items and binds them again to their grids.
 * Double-clicking an amount cell opens InputBoxDialog and writes the entered decimal into every
 * row whose code matches the clicked row. Recursive visual-tree helpers locate rows, cell
 * presenters and cells so that dgCatGruppi cells can be coloured.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using GestGareC_Controller;
using GestGareC_Model;
using GestGareC_View;
using System.Windows.Markup;


namespace GestGareC_View
{
    public partial class Programma : Page, Interface1
    {
        /// <summary>
        /// Loads the FINALI rows for the current specialita into dgFinali, and the SQL aliases
        /// become the column headers. Prefixing "" turns a null specialita into an empty string,
        /// and single quotes are doubled so that the value stays inside the SQL string literal.
        /// When the query returns no rows, the grid keeps the source it already had.
        /// </summary>
        void _070_LeggiTipiFinali()
        {
            string sselect = "SELECT CODICE 'Cod', IDENTIFICATIVO 'Id', DESCRIZIONE 'Descrizione', NTIRATORI 'n° Finalisti', NSTEP 'Fasi'  FROM FINALI WHERE SPECIALITA='" + ("" + MainWindow.glo.specialita).Replace("'", "''") + "'";
            var dt = MainWindow._controller.EseguiQuery(sselect);
            if (dt.Rows.Count > 0)
            {
                // Setting the source to null first makes the grid release the previous table
                // before the new one is attached.
                dgFinali.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = null });
                dgFinali.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dt });

            }
        }

        /// <summary>
        /// Both methods return true without reading or writing anything.
        /// </summary>
        bool _07_LeggiFinaleCustom()
        {
            return true;
        }
        bool _07_ScriviFinaleCustom()
        {
            return true;
        }
        /// <summary>
        /// Lazily enumerates every descendant of type T, depth first, yielding a parent before its
        /// own children. The recursion continues below a match, so nested matches are returned as
        /// well. A null root yields an empty sequence.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        /// <summary>
        /// Passing Count makes GetSelectedValue read the last selected cell, at index Count - 1.
        /// </summary>
        private void seriepergiorno_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(dgSerie.SelectedCells.Count>0)
            {
                System.Windows.MessageBox.Show(GetSelectedValue(dgSerie,dgSerie.SelectedCells.Count));
            }
        }
        /// <summary>
        /// Builds a one-row table with one empty column per day, from the start date to the end
        /// date inclusive. For example, a start of 10/03 and an end of 12/03 gives time.Days = 2,
        /// so giorni = 3 and the columns are "Giorno 1" to "Giorno 3". TryParse on the text only
        /// gates the work, and the span itself comes from SelectedDate. If the end date is one day
        /// before the start, giorni is 0 and the table gets one row but no columns.
        /// </summary>
        void _00_gridSerie()
        {
            if(tData_Inizio.Text!="" && tData_Fine.Text!="")
            {
                bool isDateStart = DateTime.TryParse(tData_Inizio.Text, out DateTime result1);
                bool isDateEnd = DateTime.TryParse(tData_Fine.Text, out DateTime result2);
                if (isDateStart && isDateEnd)
                {
                    TimeSpan time = tData_Fine.SelectedDate.Value - tData_Inizio.SelectedDate.Value;
                    int giorni = time.Days + 1;
                    tTotale_Giorni.Text = Convert.ToString(giorni);
                    dgSerie.Columns.Clear();
                    System.Data.DataTable dt = new DataTable();
                    for (int i = 1; i <= giorni; i++)
                    {
                        dt.Columns.Add("Giorno " + i.ToString().Trim());
                    }
                    System.Data.DataRow valueRow = dt.NewRow();
                    // Fills each cell with an empty string so that no cell holds DBNull.
                    for (int i = 0; i < giorni; i++)
                        valueRow[i] = "";
                    dt.Rows.Add(valueRow);
                    dgSerie.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dt });
                }
            }
            
        }
       
        /// <summary>
        /// Reads a selected cell's displayed value without touching the visual tree. The column's
        /// own Binding is applied to a throwaway element whose DataContext is the row item, and
        /// then its Tag is read. selezione is 1-based and must lie in 1..SelectedCells.Count.
        /// Columns that are not DataGridBoundColumn, such as template columns, return null.
        /// </summary>
        string GetSelectedValue(DataGrid grid,int selezione)
        {
            var cell = grid.SelectedCells[selezione-1];
            var boundColumn = cell.Column as DataGridBoundColumn;
            if (boundColumn == null) return null;

            var element = new FrameworkElement { DataContext = cell.Item };
            BindingOperations.SetBinding(element, FrameworkElement.TagProperty, boundColumn.Binding);
            return element.Tag.ToString();
        }
        private void bLogo_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The three "Oggi" buttons set only the start date to today, tomorrow or the day after, in
        /// dd/MM/yyyy form. They do not rebuild dgSerie.
        /// </summary>
        private void bOggi_Click(object sender, RoutedEventArgs e)
        {
            tData_Inizio.Text=DateTime.Now.ToString("dd/MM/yyyy");
        }

        private void bOggi1_Click(object sender, RoutedEventArgs e)
        {
            tData_Inizio.Text = DateTime.Now.AddDays(1).ToString("dd/MM/yyyy");
        }

        private void bOggi2_Click(object sender, RoutedEventArgs e)
        {
            tData_Inizio.Text = DateTime.Now.AddDays(2).ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Copies the start date to the end date, which gives a one-day grid. Any exception is
        /// swallowed, so a failed rebuild leaves the previous grid in place.
        /// </summary>
        private void bFine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tData_Fine.Text = this.tData_Inizio.Text;
                this._00_gridSerie();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets the end date to the start date plus one day, which gives two day columns. Nothing
        /// happens when the start text does not parse.
        /// </summary>
        private void bFine1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isDateStart = DateTime.TryParse(tData_Inizio.Text, out DateTime result);
                if (isDateStart)
                {
                    tData_Fine.Text = result.AddDays(1).ToString("dd/MM/yyyy");
                    this._00_gridSerie();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets the end date to the start date plus two days, which gives three day columns.
        /// </summary>
        private void bFine2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isDateStart = DateTime.TryParse(tData_Inizio.Text, out DateTime result);
                if (isDateStart)
                {
                    tData_Fine.Text = result.AddDays(2).ToString("dd/MM/yyyy");
                    this._00_gridSerie();
                }
            }
            catch
            {

            }
        }

        private void listCategorie_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void listCategorie_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed || e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                MessageBox.Show("CIAO");
            }
        }

        private void listCategorie_MouseDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
       
            if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed || e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                MessageBox.Show("CIAO");
            }
        }

        /// <summary>
        /// The null-conditional operator means that nothing is written when no item is selected.
        /// </summary>
        private void listCategorie_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Console.Write(listCategorie.SelectedItem?.ToString());
        }

        private void listCategorie_Selected(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Ciao");
        }

        /// <summary>
        /// Walks ItemsSource in order and sets Selezionato on the Elemento at SelectedIndex. Flags
        /// are only ever set to true here, so earlier selections stay marked and accumulate. A
        /// SelectedIndex of -1 matches no element.
        /// </summary>
        private void listCategorie_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var pippo = this.listCategorie.ItemsSource;
            int i = 0;
            foreach (Elemento el in pippo)
            {
                if (i == listCategorie.SelectedIndex)
                {
                    el.Selezionato = true;
                    break;
                }
                i++;
            }
        }

        private void bImportaCategorie_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Replaces dtQualifiche with one row per Elemento whose Selezionato is true. Each Nome is
        /// split at '-': the first piece becomes Codice and the second becomes Descrizione, so "SEN
        /// - Senior" gives "SEN" and "Senior". Every Nome must therefore contain a '-'. Importo
        /// takes the fee box text with dots turned into commas, or 0 when the box is blank, and
        /// Reintegro starts at 0.
        /// </summary>
        private void bImportaQualifiche_Click(object sender, RoutedEventArgs e)
        {
            var pippo = this.listQualifiche.ItemsSource;
            int i = 0;
            // A new instance replaces the previous table, so the Clear calls that follow act on an
            // empty table.
            dtQualifiche = new DataTable();
            dtQualifiche.Rows.Clear();
            dtQualifiche.Columns.Clear();
            dtQualifiche.Columns.Add("Codice");
            dtQualifiche.Columns.Add("Importo", typeof(decimal));
            dtQualifiche.Columns.Add("Reintegro", typeof(decimal));
            dtQualifiche.Columns.Add("Descrizione");
            foreach (Elemento el in pippo)
            {
                if (el.Selezionato == true)
                {
                    DataRow valueRow = dtQualifiche.NewRow();
                    valueRow[0] = el.Nome.Split('-')[0].ToString().Trim();
                    valueRow[3] = el.Nome.Split('-')[1].ToString().Trim();
                    // The text is stored in a decimal column, so DataTable converts it on
                    // assignment. For example, "12.50" is stored from "12,50".
                    valueRow[1] = this.tImportoIscrizioni.Text.Trim() == "" ? (object)0m : this.tImportoIscrizioni.Text.Replace(".",",");
                    valueRow[2] = 0;
                    dtQualifiche.Rows.Add(valueRow);
                }
            }
            this.dgQualifiche.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtQualifiche });
        }

        /// <summary>
        /// Lets the user set Importo (column 1) or Reintegro (column 2) of a category by
        /// double-clicking the cell. Only clicks on an element whose direct parent is a
        /// DataGridCell count, and exactly one row must be selected. InputBoxDialog.risultato is
        /// static and is read after the modal ShowDialog returns, and an empty result leaves the
        /// data unchanged.
        /// </summary>
        private void dgCategorie_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var enent = e.MouseDevice.DirectlyOver; 
            if(enent!=null && enent is FrameworkElement)
            {
                if (((FrameworkElement)enent).Parent is DataGridCell)
                {
                    var grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1) 
                    {
                        var rowView = grid.SelectedItem as DataRowView;
                        if (rowView != null)
                        {
                            DataGridCell cell = FindVisualParent<DataGridCell>(enent as FrameworkElement);
                            if (cell != null)
                            {
                                int columnIndex = grid.Columns.IndexOf(cell.Column);
                                if (columnIndex == 1)
                                {
                                    InputBoxDialog ib1 = new InputBoxDialog("Indicare importo per la categoria selezionata", "decimal");
                                    ib1.ShowDialog();
                                    if (InputBoxDialog.risultato != "")
                                    {
                                        DataRow row = rowView.Row;
                                        // Every dtCategorie row whose trimmed code equals the
                                        // clicked row's code receives the value, so duplicate
                                        // codes are all updated together. Convert.ToDecimal throws
                                        // a FormatException on text that does not parse.
                                        for (int i = 0; i < dtCategorie.Rows.Count; i++)
                                        {
                                            if (dtCategorie.Rows[i][0].ToString().Trim() == row.ItemArray[0].ToString().Trim())
                                            {
                                                dtCategorie.Rows[i][1] = Convert.ToDecimal(InputBoxDialog.risultato.Replace(".", ","));
                                            }
                                        }

                                    }
                                }
                                if (columnIndex == 2)
                                {
                                    InputBoxDialog ib1 = new InputBoxDialog("Indicare reintegro per la categoria selezionata", "decimal");
                                    ib1.ShowDialog();
                                    if (InputBoxDialog.risultato != "")
                                    {
                                        DataRow row = rowView.Row;
                                        for (int i = 0; i < dtCategorie.Rows.Count; i++)
                                        {
                                            if (dtCategorie.Rows[i][0].ToString().Trim() == row.ItemArray[0].ToString().Trim())
                                            {
                                                dtCategorie.Rows[i][2] = Convert.ToDecimal(InputBoxDialog.risultato.Replace(".", ","));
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
        /// <summary>
        /// Works like dgCategorie_MouseDoubleClick but reads and writes dtQualifiche, with column 1
        /// for Importo and column 2 for Reintegro, matched by code.
        /// </summary>
        private void dgQualifiche_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var enent = e.MouseDevice.DirectlyOver;
            if (enent != null && enent is FrameworkElement)
            {
                if (((FrameworkElement)enent).Parent is DataGridCell)
                {
                    var grid = sender as DataGrid;
                    if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                    {
                        var rowView = grid.SelectedItem as DataRowView;
                        if (rowView != null)
                        {
                            DataGridCell cell = FindVisualParent<DataGridCell>(enent as FrameworkElement);
                            if (cell != null)
                            {
                                int columnIndex = grid.Columns.IndexOf(cell.Column);
                                if (columnIndex == 1)
                                {
                                    InputBoxDialog ib1 = new InputBoxDialog("Indicare importo per la qualifica selezionata", "decimal");
                                    ib1.ShowDialog();
                                    if (InputBoxDialog.risultato != "")
                                    {
                                        DataRow row = rowView.Row;
                                        for (int i = 0; i < dtQualifiche.Rows.Count; i++)
                                        {
                                            if (dtQualifiche.Rows[i][0].ToString().Trim() == row.ItemArray[0].ToString().Trim())
                                            {
                                                dtQualifiche.Rows[i][1] = Convert.ToDecimal(InputBoxDialog.risultato.Replace(".", ","));
                                            }
                                        }

                                    }
                                }
                                if (columnIndex == 2)
                                {
                                    InputBoxDialog ib1 = new InputBoxDialog("Indicare reintegro per la qualifica selezionata", "decimal");
                                    ib1.ShowDialog();
                                    if (InputBoxDialog.risultato != "")
                                    {
                                        DataRow row = rowView.Row;
                                        for (int i = 0; i < dtQualifiche.Rows.Count; i++)
                                        {
                                            if (dtQualifiche.Rows[i][0].ToString().Trim() == row.ItemArray[0].ToString().Trim())
                                            {
                                                dtQualifiche.Rows[i][2] = Convert.ToDecimal(InputBoxDialog.risultato.Replace(".", ","));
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
        /// <summary>
        /// When the fee box loses focus with text in it and either table has rows, asks the user
        /// before overwriting Importo in every qualification and category row. Reintegro is left
        /// unchanged. Dots are turned into commas before the conversion, and text that does not
        /// parse throws.
        /// </summary>
        private void tImportoIscrizioni_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((dtQualifiche.Rows.Count > 0 || dtCategorie.Rows.Count > 0) && tImportoIscrizioni.Text.Trim() != "")
            {
                MessageBoxResult result = MessageBox.Show("Vuoi aggiornare gli importi categorie e qualifiche?", "ATTENZIONE?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < dtQualifiche.Rows.Count; i++)
                    {
                        dtQualifiche.Rows[i][1] = Convert.ToDecimal(tImportoIscrizioni.Text.Replace(".", ","));
                    }
                    for (int i = 0; i < dtCategorie.Rows.Count; i++)
                    {
                        dtCategorie.Rows[i][1] = Convert.ToDecimal(tImportoIscrizioni.Text.Replace(".", ","));
                    }


                }
            }
            
        }
        /// <summary>
        /// Each left-button release on the category list rebuilds every derived table and grid.
        /// </summary>
        private void listCategorie_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            generatabellone();
        }

        /// <summary>
        /// Rebuilds the category table, the qualification table and the cross grid from the
        /// IsSelected flags in dgCat and dgQual. Slot 0 of categorie holds the corner label, and
        /// selected category codes (the text before the first '-') fill slots 1..nc, up to 999. The
        /// grid gets one column per slot. Its first row repeats the column names, then comes a row
        /// for qualifiche[0], which is always "", then one row per qualification. With categories A
        /// and B and qualification X, the rows are ["Qual e Cat","A","B"], ["","",""] and
        /// ["X","",""].
        /// </summary>
        void generatabellone()
        {

            // Rows are cleared before columns, and the table is refilled from scratch on every
            // call.
            dtGruppiClassificheTabellone.Rows.Clear();
            dtGruppiClassificheTabellone.Columns.Clear();
            string[] categorie = new string[1000];
            for (int i = 0; i < 1000; i++) categorie[i] = "";
            categorie[0] = "Qual e Cat";
            int nc = 0;
            // dtCategorie is emptied and refilled with zero amounts, so any Importo or Reintegro
            // entered before the rebuild is lost.
            dtCategorie.Rows.Clear();
            dtCategorie.Columns.Clear();
            dtCategorie.Columns.Add("Codice");
            dtCategorie.Columns.Add("Importo", typeof(decimal));
            dtCategorie.Columns.Add("Reintegro", typeof(decimal));
            // The criteria combo boxes are refilled with the same codes used as grid columns, so
            // they always match the current selection.
            cbCategoria1Criteri.Items.Clear();
            cbCategoria2Criteri.Items.Clear();
            cbQualificaCriteri.Items.Clear();
            foreach (var item in dgCat.Items)
            {
                Item myitem = item as Item;
                if (myitem.IsSelected)
                {
                    nc++;
                    categorie[nc] = myitem.Description.Split('-')[0].ToString().Trim();
                    cbCategoria1Criteri.Items.Add(myitem.Description.Split('-')[0].ToString().Trim());
                    cbCategoria2Criteri.Items.Add(myitem.Description.Split('-')[0].ToString().Trim());
                }

            }
            // DataTable column names must be unique, so two selected categories with the same code
            // make Columns.Add throw.
            for (int i = 0; i <= nc; i++)
            {
                dtGruppiClassificheTabellone.Columns.Add(categorie[i]);
                DataRow row = dtCategorie.NewRow();
                row[0] = categorie[i];
                row[1] = 0;
                row[2] = 0;
                // Slot 0 is the corner label and not a category, so it gets a grid column but no
                // dtCategorie row.
                if (i != 0)
                {
                    dtCategorie.Rows.Add(row);
                }
            }

            string[] qualifiche = new string[1000];
            for (int i = 0; i < 1000; i++) qualifiche[i] = "";
            int nq = 0;
            foreach (var item in dgQual.Items)
            {
                Item myitem = item as Item;
                if (myitem.IsSelected)
                {
                    nq++;
                    qualifiche[nq] = myitem.Description.Split('-')[0].ToString().Trim();
                    cbQualificaCriteri.Items.Add(myitem.Description.Split('-')[0].ToString().Trim());
                }
            }
            // A new dtQualifiche replaces the old one without the Descrizione column that
            // bImportaQualifiche_Click adds, and all amounts restart at 0.
            dtQualifiche = new DataTable();
            dtQualifiche.Rows.Clear();
            dtQualifiche.Columns.Clear();
            dtQualifiche.Columns.Add("Codice");
            dtQualifiche.Columns.Add("Importo", typeof(decimal));
            dtQualifiche.Columns.Add("Reintegro", typeof(decimal));
            for (int i = 0; i <= nq; i++)
            {
                // The header row is added once, before the first qualification row, and copies the
                // category codes so that they appear as data while the headers are hidden.
                if (i == 0)
                {
                    DataRow row1 = dtGruppiClassificheTabellone.NewRow();
                    for (int j = 0; j <= nc; j++)
                    {
                        row1[j] = categorie[j];
                    }
                    dtGruppiClassificheTabellone.Rows.Add(row1);
                }
                DataRow row = dtGruppiClassificheTabellone.NewRow();
                row[0] = qualifiche[i];
                for (int j = 1; j <= nc; j++)
                {
                    row[j] = "";
                }
                DataRow row2 = dtQualifiche.NewRow();
                row2[0] = qualifiche[i];
                row2[1] = 0;
                row2[2] = 0;
                // Qualification rows with an empty code, always including slot 0, are left out of
                // dtQualifiche but still get a line in the cross grid.
                if (qualifiche[i] != "")
                {
                    dtQualifiche.Rows.Add(row2);
                }
                dtGruppiClassificheTabellone.Rows.Add(row);
            }
            this.dgQualifiche.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtQualifiche });
            this.dgCategorie.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtCategorie });
            // All five grids are bound to the same DataTable, so a value written through one of
            // them is in the table the others display. Binding to null first makes each grid
            // release its previous source before the rebuilt table is attached.
            dgCatGruppi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = null });
            dgCatGruppi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtGruppiClassificheTabellone });
            foreach (DataGridColumn column in dgCatGruppi.Columns)
            {
                column.CanUserSort = false;
            }
            // Headers are hidden because row 0 already shows the category codes, and sorting is
            // turned off so that this header row stays at the top.
            dgCatGruppi.HeadersVisibility = DataGridHeadersVisibility.None;
            dgCatQuaPremi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = null });
            dgCatQuaPremi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtGruppiClassificheTabellone });
            dgCatQuaPremi.HeadersVisibility = DataGridHeadersVisibility.None;
            foreach (DataGridColumn column in dgCatQuaPremi.Columns)
            {
                column.CanUserSort = false;
            }
            dgCatQuaPremiRiservati.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = null });
            dgCatQuaPremiRiservati.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtGruppiClassificheTabellone });
            dgCatQuaPremiRiservati.HeadersVisibility = DataGridHeadersVisibility.None;
            foreach (DataGridColumn column in dgCatQuaPremiRiservati.Columns)
            {
                column.CanUserSort = false;
            }
            dgCatQuaCriteri.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = null });
            dgCatQuaCriteri.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtGruppiClassificheTabellone });
            dgCatQuaCriteri.HeadersVisibility = DataGridHeadersVisibility.None;
            dgCatQuaCriteriPrefissate.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = null });
            dgCatQuaCriteriPrefissate.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding { Source = dtGruppiClassificheTabellone });
            dgCatQuaCriteriPrefissate.HeadersVisibility = DataGridHeadersVisibility.None;
            // ResizeColumns and ResizeRows have empty bodies, so these two calls have no effect.
            ResizeColumns();
            ResizeRows();
            AdattaColonne(dgCatQuaPremi);
        }
        /// <summary>
        /// Returns the cell container at a column index inside a row. The index is read from the
        /// row's DataGridCellsPresenter. If the cell is not realized, the grid scrolls it into view
        /// and the lookup is tried once more, so the result can still be null.
        /// </summary>
        private DataGridCell GetCell(DataGridRow row, int column, DataGrid grid)
        {
            if (row != null)
            {
                System.Windows.Controls.Primitives.DataGridCellsPresenter presenter = FindVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);
                if (presenter != null)
                {
                    DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                    if (cell == null)
                    {
                        grid.ScrollIntoView(row, dgCat.Columns[column]);
                        cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                    }
                    return cell;
                }
            }
            return null;
        }
        /// <summary>
        /// Checkbox cells never enter edit mode here. The toggle is done instead by
        /// gridtest_PreviewMouseDoubleClick.
        /// </summary>
        private void gridtest_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (e.Column is DataGridCheckBoxColumn)
            {
                e.Cancel = true;//disable editing until double click

            }
        }
        private void gridtest_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Climbs from the clicked element to the nearest CheckBox ancestor, and shows the message
        /// only when one is found.
        /// </summary>
        private void gridtest_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is CheckBox))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            CheckBox check = dep as CheckBox;

            if (check != null)
            {
                System.Windows.MessageBox.Show("Checkbox clicked!");
            }

        }
        /// <summary>
        /// Double-clicking a checkbox cell flips the box and copies its state into the row's
        /// Item.IsSelected. generatabellone then rebuilds every derived table from the new
        /// selection. Cells without a CheckBox are ignored.
        /// </summary>
        private void gridtest_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            DependencyObject dep = (DependencyObject)e.OriginalSource;

            DataGridCell cell = FindVisualParent<DataGridCell>(dep);
            if (cell != null && cell.Column != null)
            {
                CheckBox check = FindVisualChild<CheckBox>(cell);
                if (check == null) return;
                check.IsChecked = !check.IsChecked;

                Item myitem = (Item)cell.DataContext;
                if (myitem != null)
                {
                    myitem.IsSelected = check.IsChecked.Value;
                }
                generatabellone();
            }

        }
        /// <summary>
        /// Starts at obj's parent, so obj itself is never tested, and returns null after passing
        /// the root.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// Searches depth first in child order and returns the first match. This can be a deep
        /// descendant of an early child rather than the shallowest match.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject obj)
            where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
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
        /// Works like gridtest_PreviewMouseDoubleClick but for the qualification grid, which also
        /// triggers a full rebuild.
        /// </summary>
        private void dgQual_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            DependencyObject dep = (DependencyObject)e.OriginalSource;

            DataGridCell cell = FindVisualParent<DataGridCell>(dep);
            if (cell != null && cell.Column != null)
            {
                Console.WriteLine(cell.ToString());
                CheckBox check = FindVisualChild<CheckBox>(cell);
                TextBlock text = GetVisualChild<TextBlock>(cell);
                if (check == null) return;
                check.IsChecked = !check.IsChecked;

                Item myitem = (Item)cell.DataContext;
                if (myitem != null)
                {
                    myitem.IsSelected = check.IsChecked.Value;
                }
                generatabellone();
            }

        }

        /// <summary>
        /// Toggles cell highlight in the cross grid. The corner cell (0,0) flips every cell below
        /// row 0 and right of column 0. A cell in column 0 flips its row, a cell in row 0 flips its
        /// column, and any other cell flips itself. Each cell flips on its own, so a mixed block
        /// stays mixed. Brushes.Blue returns a shared frozen brush, so the reference comparison
        /// works, and any other background counts as not blue.
        /// </summary>
        private void dgCatGruppi_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reads the first selected cell; with no selection nothing happens.
            if (dgCatGruppi.SelectedCells.Count == 0) return;
            DataGridCellInfo cell = dgCatGruppi.SelectedCells[0];
            int riga = dgCatGruppi.Items.IndexOf(cell.Item);
            int colonna = cell.Column.DisplayIndex;
            string testo = ((DataRowView)cell.Item)[colonna].ToString();
            if (riga == 0 && colonna == 0)
            {
                for (int riga2 = 1; riga2 < dgCatGruppi.Items.Count; riga2++)
                {
                    // Rows that have not been generated, such as rows scrolled out of a
                    // virtualized view, give null and are skipped.
                    DataGridRow item = (DataGridRow)this.dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(riga2);
                    if (item != null)
                    {
                        for (int colonna2 = 1; colonna2 < dgCatGruppi.Columns.Count; colonna2++)
                        {
                            DataGridCell cella2 = GetCellIndex(item, colonna2);
                            if (cella2 != null)
                            {
                                cella2.Background = cella2.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;
                            }
                        }
                    }
                }
            }
            else
            if (riga != 0 && colonna == 0)
            {
                DataGridRow item = (DataGridRow)this.dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(riga);
                if (item != null)
                {
                    for (int colonna2 = 1; colonna2 < dgCatGruppi.Columns.Count; colonna2++)
                    {
                        DataGridCell cella2 = GetCellIndex(item, colonna2);
                        if (cella2 != null)
                        {
                            cella2.Background = cella2.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;
                        }
                    }
                }
            }
            else if (riga == 0 && colonna != 0)
            {
                for (int riga2 = 1; riga2 < dgCatGruppi.Items.Count; riga2++)
                {
                    DataGridRow item = (DataGridRow)this.dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(riga2);
                    DataGridCell cella2 = GetCellIndex(item, colonna);
                    if (cella2 != null)
                    {
                        cella2.Background = cella2.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;
                    }
                }
            }
            else
            {
                DataGridCell cl2 = GetCell(dgCatGruppi, cell);
                cl2.Background = cl2.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;

            }

        }
        /// <summary>
        /// Returns the cell container at a column index inside a row, or null when the row or its
        /// presenter is not realized. Unlike GetCell(row, column, grid), it does not scroll the
        /// cell into view.
        /// </summary>
        private DataGridCell GetCellIndex(DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                System.Windows.Controls.Primitives.DataGridCellsPresenter presenter = GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);
                if (presenter != null)
                {
                    return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the row container for the cell's item and takes the cell at that column's index in
        /// Columns. It returns null when the row is not generated or the column does not belong to
        /// the grid.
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
                    return (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
                }
            }
            return null;
        }
        /// <summary>
        /// Depth-first search that returns the first descendant of type childItem, or null when
        /// there is none.
        /// </summary>
        private childItem GetVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem) return (childItem)child;
                else
                {
                    childItem childOfChild = GetVisualChild<childItem>(child);
                    if (childOfChild != null) return childOfChild;
                }
            }
            return null;
        }

        private void ResizeColumns()
        {


        }
        private void ResizeRows()
        {


        }

        private void TabItem_GotFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}
