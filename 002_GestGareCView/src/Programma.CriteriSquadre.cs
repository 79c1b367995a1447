/*
 * Code-behind of the Programma page for three jobs: saving field-priority groups to
 * PRIORITA_CAMPI, recalculating the reserved-prizes grid, and editing team criteria. The criteria
 * editor uses a category-by-qualification grid (dgCatQuaCriteri) whose row 0 holds categories and
 * column 0 holds qualifications, and a body cell counts as chosen when its background is the Blue
 * brush. Choices are stored in dtgruppicriteri as "category;qualification|" strings, one row per
 * group with minimum and maximum, and that table is persisted only by the save-button chains of
 * _01_ methods. GruppoCriterioSelezionato decides whether a save appends a new group or overwrites
 * an existing one. UserController.id_ricerca carries the pick made in the RicercaDinamica search
 * dialogs.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.Drawing;
using System.Windows.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Microsoft.Win32;

using GestGareC_View;
using GestGareC_Controller;


namespace GestGareC_View
{
	/// <summary>
	/// Logica di interazione per Programma.xaml
	/// </summary>
	public partial class Programma : Page, GestGareC_Controller.Interface1
	{

		#region GarePriorita

		/// <summary>
		/// Stores the chPriorita flag on the PROGRAMMA record, then syncs PRIORITA_CAMPI from
		/// dtPriorita: row k becomes group k+1 and column i (from 1) becomes sequence i. Column 0
		/// is skipped both when testing and when writing.
		/// </summary>
		private void scrivipriorita()
		{
			int seq = 0;
			int anno=0;
			int gara=0;
			int p=0;

			// No race number means nothing is written; anno and gara fall back to 0 if their text
			// is not numeric.
			if (tGara.Text == "") return;
			xBool = int.TryParse(tGara.Text, out gara);
			xBool = int.TryParse(tAnno.Text, out anno);

			// The flag is 1 only when the box is checked; unchecked or indeterminate both write 0.
			if (chPriorita.IsChecked == true) seq = 1;
			string query = "UPDATE gestgaredb.PROGRAMMA SET SequenzaCampiClass=" + seq + " WHERE ANNO=" + anno + " AND GARA=" + gara;
			xBool=MainWindow._controller.EseguiQueryGenerica(query);

			DataTable dt = dtPriorita;
			String campo;
			for (int k = 0; k < dt.Rows.Count; k++)
			{
				Boolean isrecord = false;
				// A row counts as a record as soon as one cell after column 0 is non-blank; fully
				// blank rows go to the delete branch below.
				for (int i = 1; i < dt.Columns.Count; i++)
				{
					if (dt.Rows[k][i].ToString().Trim() != "")
					{
						isrecord = true;
						break;
					}
				}
				if (isrecord == true)
				{
					for (int i = 1; i < dt.Columns.Count; i++)
					{
						int h;
						// An empty or non-numeric cell fails the parse and leaves h at 0, so campo
						// is "0". Non-numeric text then replaces it with the cell text; a numeric
						// cell keeps its digits, e.g. " 5" becomes "5".
						xBool=int.TryParse(dt.Rows[k][i].ToString(), out h);
						campo = h.ToString();
						if (dt.Rows[k][i].ToString() != "")
						{
							if (xBool == false)
							{
								campo = dt.Rows[k][i].ToString();
							}
						}
						// Doubles backslashes and single quotes so the value can sit inside the
						// quoted SQL literal of the subqueries below.
						string campoSql = campo.Replace("\\", "\\\\").Replace("'", "''");

						DataTable dtapp=new DataTable();
						// A "0" (or empty) first column removes every stored priority of this
						// group; the other columns are still processed afterwards.
						if (i == 1 && campo == "0")
						{
							query = "DELETE FROM gestgaredb.PRIORITA_CAMPI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + (k + 1) + "";
							xBool=MainWindow._controller.EseguiQueryGenerica(query);
						}
						else
						{
							// Looks for an existing row at this group and sequence to choose
							// between INSERT and UPDATE, so reruns overwrite instead of
							// duplicating.
							dtapp = MainWindow._controller.EseguiQuery("SELECT * FROM PRIORITA_CAMPI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + (k + 1) + " AND SEQUENZA = " + i);
							if (dtapp.Rows.Count == 0)
							{

								// PRIORITA is not the cell text but the sequence of the field with
								// that name in programma_campi for the current race. E.g. a cell
								// "Tempo" in row 0, column 2 stores group 1, sequence 2 with the
								// sequence of field "Tempo".
								query = "INSERT INTO gestgaredb.PRIORITA_CAMPI (IDGARA, GRUPPO, SEQUENZA, PRIORITA) VALUES (" + MainWindow.glo.idgara.ToString() + ", " + (k + 1) + ", " + i + ", (select sequenza from gestgaredb.programma_campi where idprogramma= " + MainWindow.glo.idgara + " and Campo = '" + campoSql + "'))";
								xBool=MainWindow._controller.EseguiQueryGenerica(query);
							}
							else
							{

								query = "UPDATE gestgaredb.PRIORITA_CAMPI SET Priorita=(select sequenza from gestgaredb.programma_campi where idprogramma= " + MainWindow.glo.idgara + " and Campo = '" + campoSql + "') WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + (k + 1) + " AND SEQUENZA = " + i + "";
								xBool=MainWindow._controller.EseguiQueryGenerica(query);


							}
						}
					}

				}
				else
				{
					// A blank row clears its whole group.
					query = "DELETE FROM gestgaredb.PRIORITA_CAMPI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + (k + 1) + "";
					xBool=MainWindow._controller.EseguiQueryGenerica(query);
				}

			}
		}
		#endregion

		/// <summary>
		/// Double-clicking a cell of the reserved-prizes grid asks for a number of prizes and
		/// writes it to the second-to-last column of the selected row.
		/// </summary>
		private void dgPremiRiservati_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			IInputElement element = e.MouseDevice.DirectlyOver;
			if (element != null && element is FrameworkElement)
			{
				if (((FrameworkElement)element).Parent is DataGridCell)
				{
					var grid = sender as DataGrid;
					if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
					{
						var rowview = grid.SelectedItem as DataRowView;
						if (rowview != null)
						{
							DataGridCell cell = FindVisualParent<DataGridCell>((FrameworkElement)element);

							if (cell != null)
							{

								int colonna = grid.Columns.IndexOf(cell.Column);

								// The grid's selected index is used directly as the row index in
								// dtPremiRiservati, so this relies on the grid showing the table
								// rows in their own order.
								int iRiga = grid.SelectedIndex;

								InputBoxDialog od = new InputBoxDialog("Indicare numero premi", "int");
								od.ShowDialog();
								// An empty result leaves the cell untouched.
								if (InputBoxDialog.risultato != "")
								{
									dtPremiRiservati.Rows[iRiga][dtPremiRiservati.Columns.Count - 2] = InputBoxDialog.risultato;
								}

							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Recomputes the reserved-prizes table. Column 2 is the requested count, optionally
		/// reduced by prizes already found. Column 3 is its percentage of the total, column 4 the
		/// exact share of tNumeroPremiRiservati, and column 5 that share after
		/// ArrotondaPersonalizzato.
		/// </summary>
		private void bRicalcolaPremi_Click(object sender, RoutedEventArgs e)
		{
			string errore = "";
			int totale = 0;
			int totaledec = 0;
			decimal rapporto=0;
			int a3 = 0;
			DataTable dtpremi;
			
			// Prize rows for the current year and race in gruppo order; each gives a value in
			// column 4 that is passed to _08_premi.
			dtpremi=MainWindow._controller.EseguiQuery("select * from gestgaredb.premi where Anno = " + MainWindow.glo.anno + " and Gara = " + MainWindow.glo.gara + " order by gruppo");
			int n = 0;
			errore = "estraggo premi";
			for (int i = 0; i < dtPremiRiservati.Rows.Count; i++)
			{
				n = 0;
				int k = 0;
				for (; k < dtpremi.Rows.Count; k++)
				{
					// Column 4 of the prize row goes through Convert.ToInt32, so a non-numeric
					// value there throws.
					DataTable dt = MainWindow._controller._08_premi(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(dtpremi.Rows[k][4].ToString().Trim()));
					errore = "controllo i premi ";
					int p = 0;
					for (; p < dt.Rows.Count; p++)
					{
						// A row matches when column 3 equals the reserved row's column 0 and
						// column 4 its column 1, or when the reserved row's column 0 is "T" and
						// column 3 equals its column 1. With "T", only column 1 is compared.
						if ((dt.Rows[p][3].ToString().Trim() == dtPremiRiservati.Rows[i][0].ToString().Trim() && dt.Rows[p][4].ToString().Trim() == dtPremiRiservati.Rows[i][1].ToString().Trim())||(dt.Rows[p][3].ToString().Trim() == dtPremiRiservati.Rows[i][1].ToString().Trim()&& "T"== dtPremiRiservati.Rows[i][0].ToString().Trim()))
						{
							errore = "premio trovato";
							n++;

						}
					}
				}
				// With cbEscludiPremiAssegnati checked, matches are subtracted and the count is
				// floored at 0. E.g. 2 requested and 3 found gives 0; 5 requested and 3 found
				// gives 2.
				if (cbEscludiPremiAssegnati.IsChecked == true)
				{
					if ((Convert.ToInt32(dtPremiRiservati.Rows[i][2].ToString().Trim()) - n) < 0)
					{
						dtPremiRiservati.Rows[i][2] = "0";
					}

					else
					{
						dtPremiRiservati.Rows[i][2] = (Convert.ToInt32(dtPremiRiservati.Rows[i][2].ToString().Trim()) - n).ToString();
					}
				}
			}
			errore = "modico colonna 2";
			for (int i = 0; i < dtPremiRiservati.Rows.Count; i++)
			{
				errore = "calcolo totale riga " + i.ToString();
				// Column 2 must be an integer in every row, or Convert.ToInt32 throws.
				totale = totale + Convert.ToInt32(dtPremiRiservati.Rows[i][2].ToString().Trim());
			}
			errore = "importo totalepremiriservati";
			tTotalePremiRiservati.Text = totale.ToString();
			// A zero total skips the split, so columns 3 to 5 keep their previous values instead
			// of dividing by zero.
			if (totale != 0)
			{
				for (int i = 0; i < dtPremiRiservati.Rows.Count; i++)
				{
					errore = "primo ciclo for";
					// E.g. counts 3 and 1 give a total of 4; row 0 gets 300 / 4 = 75.000. With
					// tNumeroPremiRiservati at 10, column 4 becomes 10 * 75 / 100 = 7.500.
					rapporto = Math.Round((100 * Convert.ToInt32(dtPremiRiservati.Rows[i][2].ToString().Trim())) / Convert.ToDecimal(totale), 3);
					dtPremiRiservati.Rows[i][3] = rapporto.ToString();
					rapporto = Math.Round((Convert.ToDecimal(tNumeroPremiRiservati.Text) * rapporto) / 100, 3);
					dtPremiRiservati.Rows[i][4] = rapporto.ToString();
				}

				totaledec = 0;
				for (int i = 0; i < dtPremiRiservati.Rows.Count; i++)
				{
					errore = "secondo ciclo for";
					// Column 5 is computed from the percentage already rounded to three decimals
					// and stored as text in column 3, not from column 4.
					a3 = ArrotondaPersonalizzato(Convert.ToDecimal(dtPremiRiservati.Rows[i][3].ToString().Trim()) * Convert.ToDecimal(tNumeroPremiRiservati.Text) / 100);
					dtPremiRiservati.Rows[i][5] = a3.ToString();
					totaledec = totaledec + a3;
				}
			}
		}
		#region Criteri Squadra Pag 6

		/// <summary>
		/// Toggles the Blue/White background of the clicked cell or a block of cells. (0,0) flips
		/// every body cell, a column-0 cell flips its row, and a row-0 cell flips its column. Each
		/// cell flips on its own, so a mixed block stays mixed but inverted.
		/// </summary>
		private void dgCatQuaCriteri_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Needs at least one selected cell; indexing an empty SelectedCells throws.
			System.Windows.Controls.DataGridCellInfo cellInfo = dgCatQuaCriteri.SelectedCells[0];
			var rowIndex = dgCatQuaCriteri.Items.IndexOf(cellInfo.Item);
			var columnIndex = cellInfo.Column.DisplayIndex;
			var value = ((DataRowView)cellInfo.Item)[columnIndex];

			// Loops start at 1 so the header row and header column are never coloured.
			if (rowIndex == 0 && columnIndex == 0)
			{
				for (int i = 1; i < dgCatQuaCriteri.Items.Count; i++)
				{
					// ContainerFromIndex gives null for rows that have no generated container, and
					// those rows are skipped.
					DataGridRow row = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(i);
					if (row != null)
					{
						for (int j = 1; j < dgCatQuaCriteri.Columns.Count; j++)
						{
							DataGridCell cell = GetCellIndex(row, j);
							if (cell != null)
							{
								cell.Background = cell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;
							}
						}
					}
				}
			}
			else 
			{
				if (rowIndex != 0 && columnIndex == 0)
				{
					DataGridRow row = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(rowIndex);
					if (row != null)
					{
						for (int j = 1; j < dgCatQuaCriteri.Columns.Count; j++)
						{
							DataGridCell cell = GetCellIndex(row, j);
							if (cell != null)
							{
								cell.Background = cell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;
							}
						}
					}
				}
				else 
				{
					if (rowIndex == 0 && columnIndex != 0)
					{
						for (int i = 1; i < dgCatQuaCriteri.Items.Count; i++)
						{
							DataGridRow row = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(i);
							DataGridCell cell = GetCellIndex(row, columnIndex);
							if (cell != null)
							{
								cell.Background = cell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;
							}
						}
					}
					else
					{
						// Any other cell toggles only itself.
						DataGridCell currentCell = GetCell(dgCatQuaCriteri, cellInfo);
						currentCell.Background = currentCell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;

					}
				}
			}
		}

		/// <summary>
		/// Adds or updates one group of category/qualification choices in dtgruppicriteri from the
		/// blue cells of dgCatQuaCriteri. It then clears the grid colours and the edit state.
		/// </summary>
		private void bSalvaCriterioSquadra_Click(object sender, RoutedEventArgs e)
		{
			if (tDescrizioneCriterioSquadra.Text == "")
			{
				MessageBox.Show("Descrizione Obbligatoria");
				return;
			}
			// Blank limits default to 0 and 6 and are written back into the text boxes.
			if (tMinimoCriteri.Text.Trim() == "") tMinimoCriteri.Text = "0";
			if (tMassimoCriteri.Text.Trim() == "") tMassimoCriteri.Text = "6";

			Boolean dirigenti = false;
			string scelte = "";
			// Each blue body cell adds "category;qualification|", taking the category from row 0
			// of the same column and the qualification from column 0 of the same row. E.g. two
			// blue cells give "A;X|B;X|".
			for (int i = 1; i < dgCatQuaCriteri.Items.Count; i++)
			{
				DataRowView row = (DataRowView)dgCatQuaCriteri.Items[i];
				for (int j = 1; j < dgCatQuaCriteri.Columns.Count; j++)
				{
					DataGridRow dgr = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(i);
					// Only rows with a generated container are read, so choices in other rows are
					// not collected.
					if (dgr != null)
					{
						DataGridCell cell = GetCellIndex(dgr, j);
						if (cell.Background == System.Windows.Media.Brushes.Blue)
						{
							DataRowView row1 = (DataRowView)dgCatQuaCriteri.Items[0];
							scelte = scelte + row1.Row.ItemArray[j].ToString().Trim() + ";" + row.Row.ItemArray[0].ToString().Trim() + "|";
						}
					}
				}
			}

			string gruppoattuale = "0";
			if (tGruppoCriterio.Text == "")
			{
				// Empty means a new group: its number is one more than the largest number shown in
				// dtCriteriDettaglio, starting from 0. Groups 1 and 3 give 4; an empty list gives
				// 1.
				if (GruppoCriterioSelezionato == "")
				{
					for (int i = 0; i < dtCriteriDettaglio.Items.Count; i++)
					{
						DataRowView row = (DataRowView)dtCriteriDettaglio.Items[i];
						if (Convert.ToInt32(row.Row.ItemArray[0].ToString().Trim()) >= Convert.ToInt32(gruppoattuale))
						{
							gruppoattuale = row.Row.ItemArray[0].ToString().Trim();
						}
					}

					gruppoattuale = (Convert.ToInt32(gruppoattuale) + 1).ToString().Trim();
					DataRow drv = dtgruppicriteri.NewRow();
					drv[0] = gruppoattuale;
					drv[1] = scelte;
					drv[2] = tMinimoCriteri.Text;
					drv[3] = tMassimoCriteri.Text;
					dtgruppicriteri.Rows.Add(drv);
				}
				else
				{
					// Editing locates the row shown in dtCriteriDettaglio and uses its position
					// in dtgruppicriteri.
					// If no row matches, gruppoattuale stays "" and Convert.ToInt32 throws.
					gruppoattuale = "";
					for (int i = 0; i < dtCriteriDettaglio.Items.Count; i++)
					{
						DataRowView row = (DataRowView)dtCriteriDettaglio.Items[i];
						if (row.Row.ItemArray[0].ToString().Trim() == GruppoCriterioSelezionato)
						{
							gruppoattuale = dtgruppicriteri.Rows.IndexOf(row.Row).ToString().Trim();
						}
					}
					dtgruppicriteri.Rows[Convert.ToInt32(gruppoattuale)][1] = scelte;
					dtgruppicriteri.Rows[Convert.ToInt32(gruppoattuale)][2] = tMinimoCriteri.Text;
					dtgruppicriteri.Rows[Convert.ToInt32(gruppoattuale)][3] = tMassimoCriteri.Text;
					dtgruppicriteri.AcceptChanges();

				}
			}
			else
			{
				// Same steps as the branch for an empty tGruppoCriterio.
				if (GruppoCriterioSelezionato == "")
				{
					for (int i = 0; i < dtCriteriDettaglio.Items.Count; i++)
					{
						DataRowView row = (DataRowView)dtCriteriDettaglio.Items[i];
						if (Convert.ToInt32(row.Row.ItemArray[0].ToString().Trim()) >= Convert.ToInt32(gruppoattuale))
						{
							gruppoattuale = row.Row.ItemArray[0].ToString().Trim();
						}
					}

					gruppoattuale = (Convert.ToInt32(gruppoattuale) + 1).ToString().Trim();
					DataRow drv = dtgruppicriteri.NewRow();
					drv[0] = gruppoattuale;
					drv[1] = scelte;
					drv[2] = tMinimoCriteri.Text;
					drv[3] = tMassimoCriteri.Text;
					dtgruppicriteri.Rows.Add(drv);
				}
				else
				{
					gruppoattuale = "";
					for (int i = 0; i < dtCriteriDettaglio.Items.Count; i++)
					{
						DataRowView row = (DataRowView)dtCriteriDettaglio.Items[i];
						if (row.Row.ItemArray[0].ToString().Trim() == GruppoCriterioSelezionato)
						{
							gruppoattuale = dtgruppicriteri.Rows.IndexOf(row.Row).ToString().Trim();
						}
					}
					dtgruppicriteri.Rows[Convert.ToInt32(gruppoattuale)][1] = scelte;
					dtgruppicriteri.Rows[Convert.ToInt32(gruppoattuale)][2] = tMinimoCriteri.Text;
					dtgruppicriteri.Rows[Convert.ToInt32(gruppoattuale)][3] = tMassimoCriteri.Text;
					dtgruppicriteri.AcceptChanges();
				}
			}

			//Pulisco Sfondo
			for (int i = 1; i < dgCatQuaCriteri.Items.Count; i++)
			{
				DataRowView row = (DataRowView)dgCatQuaCriteri.Items[i];
				for (int j = 1; j < dgCatQuaCriteri.Columns.Count; j++)
				{
					DataGridRow dgr = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(i);
					if (dgr != null)
					{
						DataGridCell cell = GetCellIndex(dgr, j);
						cell.Background = System.Windows.Media.Brushes.White;
					}
				}
			}
			// Clearing the selection makes the next save append a new group instead of
			// overwriting.
			GruppoCriterioSelezionato = "";
			tMinimoCriteri.Text = "";
			tMassimoCriteri.Text = "";

		}

		/// <summary>
		/// Persists everything: the race check, the race write and the team-group write run in
		/// order. Each runs only if the previous returned true, and the message appears only when
		/// all three succeed.
		/// </summary>
		private void bSalvaGruppiCriteri_Click(object sender, RoutedEventArgs e)
		{

			if (_01_ControllaGara(tAnno.Text, tGara.Text))
			{
				if (_01_ScriviGara(tAnno.Text, tGara.Text))
				{
					if (_01_ScriviGruppoSquadra(tAnno.Text, tGara.Text))
					{
						MessageBox.Show("Memorizzazione completata");
					}
				}
			}

		}

		private void tGruppo_Copy_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{

		}

		private void tGruppoCriterio_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{

		}

		/// <summary>
		/// Loads a team criterion chosen in the search dialog into the header fields.
		/// </summary>
		private void bCercaGruppoCriterio_Click(object sender, RoutedEventArgs e)
		{
			// Cleared first so a dialog closed without a choice leaves it empty and nothing loads.
			UserController.id_ricerca = "";
			RicercaDinamica od = new RicercaDinamica("gruppocriterio", "");
			od.ShowDialog();
			if (UserController.id_ricerca != "")
			{
				tIdCriterio.Text = UserController.id_ricerca;
				long idCriterio;
				// The ID is parsed to a number before it goes into the SQL text; non-numeric input
				// stops here.
				if (!long.TryParse(tIdCriterio.Text.Trim(), out idCriterio)) return;
				string query = "select * from gestgaredb.criterisquadre where ID = " + idCriterio;
				DataTable dt = MainWindow._controller.EseguiQuery(query);
				if (dt.Rows.Count > 0)
				{
					tIdCriterio.Text = dt.Rows[0][0].ToString().Trim();
					tNumeroComponenti.Text = dt.Rows[0]["N_Componenti"].ToString().Trim();
					// Convert.ToBoolean on a string accepts only "True" or "False" (any case), so
					// other stored values throw.
					cbAccettaCategorieInferiori.IsChecked = Convert.ToBoolean(dt.Rows[0]["Flag_Inferiore"].ToString().Trim());
					cbConsideraQualifica.SelectedIndex = 0;
					// "S" in SoloCategorie selects the second option, anything else the first.
					if (dt.Rows[0]["SoloCategorie"].ToString().Trim() == "S") cbConsideraQualifica.SelectedIndex = 1;
					tNumeroMinimoQualifiche.Text = dt.Rows[0]["TotMinimoQua"].ToString().Trim();
					cbAccettaNumeroInferiore.IsChecked = Convert.ToBoolean(dt.Rows[0]["AccettaNumeroInferiore"].ToString().Trim());
					tDescrizioneGruppoCriterio.Text = dt.Rows[0]["Descrizione"].ToString().Trim();
				}
			}
		}

		/// <summary>
		/// Loads one header of the current criterion with its groups. It needs a criterion ID and
		/// replaces the whole content of dtgruppicriteri with what is stored.
		/// </summary>
		private void bCercaGruppoCriterio_Click_1(object sender, RoutedEventArgs e)
		{
			if (tIdCriterio.Text == "") return;
			UserController.id_ricerca = "";
			RicercaDinamica od = new RicercaDinamica("gruppodettaglio", tIdCriterio.Text);
			od.ShowDialog();
			if (UserController.id_ricerca != "")
			{
				tGruppoCriterio.Text = UserController.id_ricerca;
				long idCriterio;
				long idGruppoCriterio;
				if (!long.TryParse(tIdCriterio.Text.Trim(), out idCriterio)) return;
				if (!long.TryParse(tGruppoCriterio.Text.Trim(), out idGruppoCriterio)) return;
				string query = "select * from gestgaredb.criteri_catqua_testata where IDCriterio = " + idCriterio + " and IdCriterioTestata = " + idGruppoCriterio;
				DataTable dt = MainWindow._controller.EseguiQuery(query);
				if (dt.Rows.Count > 0)
				{
					// Header columns 2, 3 and 4 hold minimum, maximum and description.
					tMinimoCriteri.Text = dt.Rows[0][2].ToString().Trim();
					tMassimoCriteri.Text = dt.Rows[0][3].ToString().Trim();
					tDescrizioneCriterioSquadra.Text = dt.Rows[0][4].ToString().Trim();
					// group_concat rebuilds each group's choices as "Categoria;Qualifica" pairs
					// joined by '|', one result row per IDGruppo.
					query = "select  a.IDCriterioTestata, a.IDGruppo, group_concat(CONCAT(Categoria,';',Qualifica) separator '|') 'Scelte', Minimo, Massimo FROM gestgaredb.criteri_catqua_righe a, gestgaredb.criteri_catqua_gruppi b  where a.IdCriterio = " + idCriterio + " and a.IDCriterioTestata = " + idGruppoCriterio + " and a.IdCriterio = b.IdCriterio and a.IdCriterioTestata = b.IdCriterioTestata and a.IDGRUPPO = b.IDGruppo group by a.IdCriterio, a.IDCriterioTestata, a.IDGruppo ";

					dtgruppicriteri.Rows.Clear();
					DataTable dt0 = MainWindow._controller.EseguiQuery(query);
					for (int i = 0; i < dt0.Rows.Count; i++)
					{
						DataRow drv = dtgruppicriteri.NewRow();
						drv[0] = dt0.Rows[i][1].ToString().Trim();
						// The trailing '|' gives the same format that bSalvaCriterioSquadra_Click
						// builds, so loaded and newly edited groups look the same.
						drv[1] = dt0.Rows[i][2].ToString().Trim() + "|";
						drv[2] = dt0.Rows[i][3].ToString().Trim();
						drv[3] = dt0.Rows[i][4].ToString().Trim();
						dtgruppicriteri.Rows.Add(drv);
					}

				}

			}
		}

		/// <summary>
		/// Switches to the TabVarie1 tab and its second sub-tab.
		/// </summary>
		private void bDefinisciFinale_Click(object sender, RoutedEventArgs e)
		{
			tabMain.SelectedItem = TabVarie1;
			TabVarie.SelectedIndex = 1;
		}

		private void bMemorizzaFinaleCustom_Click(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Double-clicking a group row puts it in edit mode: its number, minimum and maximum go
		/// into the editor, and its saved choices are painted Blue on dgCatQuaCriteri.
		/// </summary>
		private void dtCriteriDettaglio_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			IInputElement element = e.MouseDevice.DirectlyOver;
			if (element != null && element is FrameworkElement)
			{
				if (((FrameworkElement)element).Parent is DataGridCell)
				{
					var grid = sender as DataGrid;
					if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
					{
						var rowview = grid.SelectedItem as DataRowView;
						if (rowview != null)
						{
							DataRow dataRow = (DataRow)rowview.Row;

							string gruppoattuale = dataRow.ItemArray[0].ToString().Trim();
							string minimo = dataRow.ItemArray[2].ToString().Trim();
							string massimo = dataRow.ItemArray[3].ToString().Trim();

							// Setting this makes the next bSalvaCriterioSquadra_Click overwrite
							// this group instead of adding one.
							GruppoCriterioSelezionato = gruppoattuale;
							tMinimoCriteri.Text = minimo;
							tMassimoCriteri.Text = massimo;

							//Pulisco Sfondo
							for (int i = 1; i < dgCatQuaCriteri.Items.Count; i++)
							{
								DataRowView row = (DataRowView)dgCatQuaCriteri.Items[i];
								for (int j = 1; j < dgCatQuaCriteri.Columns.Count; j++)
								{
									DataGridRow dgr = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(i);
									if (dgr != null)
									{
										DataGridCell cell = GetCellIndex(dgr, j);
										cell.Background = System.Windows.Media.Brushes.White;
									}
								}
							}

							// Headers are read from dtGruppiClassificheTabellone but cells are
							// coloured in dgCatQuaCriteri at the same indices, so both must share
							// row and column order.
							for (int i = 1; i < dtGruppiClassificheTabellone.Rows.Count; i++)
							{
								for (int j = 1; j < dtGruppiClassificheTabellone.Columns.Count; j++)
								{

									string[] s1 = dataRow.ItemArray[1].ToString().Trim().Split('|');
									for (int k = 0; k < s1.Length; k++)
									{
										string[] s2 = s1[k].Split(';');
										// A cell turns blue when the pair's category equals this
										// column's row-0 header and its qualification equals this
										// row's column-0 value.
										if (s2[0] == dtGruppiClassificheTabellone.Rows[0].ItemArray[j].ToString().Trim() && dtGruppiClassificheTabellone.Rows[i].ItemArray[0].ToString().Trim() == s2[1])
										{
											DataGridRow row = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(i);
											if (row == null) continue;
											DataGridCell cell = GetCellIndex(row, j);
											cell.Background = System.Windows.Media.Brushes.Blue;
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
		/// Resets the criterion editor through _01_PulisciCriteri.
		/// </summary>
		private void bNuovoCriterioSquadra_Click(object sender, RoutedEventArgs e)
		{
			_01_PulisciCriteri();
		}

		/// <summary>
		/// Clears the group editor: text fields, the in-memory group list and every body cell
		/// colour. GruppoCriterioSelezionato is left as it is.
		/// </summary>
		private void bNuovoGruppoCriterioSquadra_Click(object sender, RoutedEventArgs e)
		{
			tGruppoCriterio.Text = "";
			tMinimoCriteri.Text = "";
			tMassimoCriteri.Text = "";
			tDescrizioneCriterioSquadra.Text = "";
			dtgruppicriteri.Rows.Clear();
			for (int i = 1; i < dgCatQuaCriteri.Items.Count; i++)
			{
				DataRowView row = (DataRowView)dgCatQuaCriteri.Items[i];
				for (int j = 1; j < dgCatQuaCriteri.Columns.Count; j++)
				{
					DataGridRow dgr = (DataGridRow)dgCatQuaCriteri.ItemContainerGenerator.ContainerFromIndex(i);
					if (dgr != null)
					{
						DataGridCell cell = GetCellIndex(dgr, j);
						cell.Background = System.Windows.Media.Brushes.White;
					}
				}
			}
		}
		#endregion

		#region Criteri Squadra Pag 7

		/// <summary>
		/// Same toggle rules as dgCatQuaCriteri_MouseUp, applied to the reserved-prizes category
		/// grid.
		/// </summary>
		private void dgCatQuaPremiRiservati_MouseUp(object sender, MouseButtonEventArgs e)
		{
			System.Windows.Controls.DataGridCellInfo cellInfo = dgCatQuaPremiRiservati.SelectedCells[0];
			var rowIndex = dgCatQuaPremiRiservati.Items.IndexOf(cellInfo.Item);
			var columnIndex = cellInfo.Column.DisplayIndex;
			var value = ((DataRowView)cellInfo.Item)[columnIndex];

			if (rowIndex == 0 && columnIndex == 0)
			{
				for (int i = 1; i < dgCatQuaPremiRiservati.Items.Count; i++)
				{
					DataGridRow row = (DataGridRow)dgCatQuaPremiRiservati.ItemContainerGenerator.ContainerFromIndex(i);
					if (row != null)
					{
						for (int j = 1; j < dgCatQuaPremiRiservati.Columns.Count; j++)
						{
							DataGridCell cell = GetCellIndex(row, j);
							if (cell != null)
							{
								cell.Background = cell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;
							}
						}
					}
				}
			}
			else
			{
				if (rowIndex != 0 && columnIndex == 0)
				{
					DataGridRow row = (DataGridRow)dgCatQuaPremiRiservati.ItemContainerGenerator.ContainerFromIndex(rowIndex);
					if (row != null)
					{
						for (int j = 1; j < dgCatQuaPremiRiservati.Columns.Count; j++)
						{
							DataGridCell cell = GetCellIndex(row, j);
							if (cell != null)
							{
								cell.Background = cell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;
							}
						}
					}
				}
				else
				{
					if (rowIndex == 0 && columnIndex != 0)
					{
						for (int i = 1; i < dgCatQuaPremiRiservati.Items.Count; i++)
						{
							DataGridRow row = (DataGridRow)dgCatQuaPremiRiservati.ItemContainerGenerator.ContainerFromIndex(i);
							DataGridCell cell = GetCellIndex(row, columnIndex);
							if (cell != null)
							{
								cell.Background = cell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;
							}
						}
					}
					else
					{
						DataGridCell currentCell = GetCell(dgCatQuaPremiRiservati, cellInfo);
						currentCell.Background = currentCell.Background == System.Windows.Media.Brushes.Blue ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Blue;

					}
				}
			}
		}
		
		private void dgPremiRiservati_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				// Delete asks for confirmation first; Cancel leaves the row.
				MessageBoxResult r = MessageBox.Show("Sei sicuro di voler procedre alla cancellazione del premio selezionato?", "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Question);
				if (r == MessageBoxResult.OK)
				{
					int iRiga = dgPremiRiservati.SelectedIndex;
					// DataRow.Delete removes a row that was only added, otherwise marks it
					// Deleted. No AcceptChanges follows, so a marked row stays in Rows.
					dtPremiRiservati.Rows[iRiga].Delete();

				}
			}
		}
		
		/// <summary>
		/// Unlike the prize grid, no confirmation is asked. The selected row of dtCriteriDettaglio
		/// is deleted from dtgruppicriteri.
		/// </summary>
		private void dtCriteriDettaglio_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				int iRiga = dtCriteriDettaglio.SelectedIndex;
				((DataRowView)dtCriteriDettaglio.Items[iRiga]).Row.Delete();
				// AcceptChanges drops the row marked deleted, so the save loops over Rows do not
				// meet it.
				dtgruppicriteri.AcceptChanges();
			}
		}

		/// <summary>
		/// Deletes the current group criterion, then clears the group editor.
		/// </summary>
		private void bCancellaGruppoCriterio_Click(object sender, RoutedEventArgs e)
		{
			_01_CancellaGruppoCriterio();
			_01_PulisciGruppoCriteri();
		}

		/// <summary>
		/// Deletes the whole criterion only when no registration of the current year and race uses
		/// it with a non-empty Squadra.
		/// </summary>
		private void bCancellaCriterio_Click(object sender, RoutedEventArgs e)
		{
			if (tIdCriterio.Text == "") return;
			long idCriterio;
			if (!long.TryParse(tIdCriterio.Text.Trim(), out idCriterio)) return;

			// The ID is parsed as a number before it goes into the SQL text; anno and gara come
			// from MainWindow.glo, not from the text boxes.
			string query = "select * from gestgaredb.iscrizioni where anno = "+ MainWindow.glo.anno+" and gara = "+ MainWindow.glo.gara + " and Criteri_Squadra = "+idCriterio+" and Squadra <> ''";
			DataTable dt= MainWindow._controller.EseguiQuery(query);

			if (dt.Rows.Count > 0)
			{
				MessageBox.Show("Attenzione. Criteri Squadra già associato a uno o più iscritti. Impossibile continuare");
			}
			else
			{
				_01_CancellaCriterio();
				_01_PulisciCriteri();
			}
		}
		
		#endregion

		#region Criteri Squadra Pag 8

		private void tabCriteriPrefissate_MouseUp(object sender, MouseButtonEventArgs e)
		{

		}

		private void bNuovoCriterioSquadraPrefissate_Click(object sender, RoutedEventArgs e)
		{
			_01_PulisciGruppoCriteriPrefissate();
		}

		/// <summary>
		/// Same three-step save chain as bSalvaGruppiCriteri_Click, ending with the prefixed-teams
		/// write.
		/// </summary>
		private void bSalvaGruppiCriteriPrefissate_Click(object sender, RoutedEventArgs e)
		{
			if (_01_ControllaGara(tAnno.Text, tGara.Text))
			{
				if (_01_ScriviGara(tAnno.Text, tGara.Text))
				{
					if (_01_ScriviGruppoSquadraPrefissate(tAnno.Text, tGara.Text))
					{
						MessageBox.Show("Memorizzazione completata");
					}
				}
			}
		}
		#endregion


	}
}
