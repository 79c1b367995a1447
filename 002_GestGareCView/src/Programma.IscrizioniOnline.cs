/*
 * Handles the online-registration, pitch-schema and field-priority sections of the competition
 * programme page. The online-registration button validates dates and series duration and writes
 * them to the local programma and programma2 tables. It then reads the competition row back and
 * copies it to the remote gestgareiol.gare table, inserting or updating by society code, year and
 * competition. It also writes the selected categories and qualifications and upserts
 * gestgareiol.gareintegrazione. Pitch schemas are stored per field in SCHEMIPEDANE as
 * dash-separated strings: caricaSchemaPedane loads them into a grid, and the write and standard
 * buttons save back one row per field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GestGareC_Controller;
using GestGareC_Model;
using GestGareC_View;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Programma.xaml
    /// </summary>
    public partial class Programma : Page, Interface1
    {
        private void dgCriteriCategoria_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Loads the double-clicked criteria row into the editors: columns 2 and 3 fill the
            // minimum and maximum boxes, column 0 is matched by trimmed text against the first
            // category combo and column 1 against the second. Nothing happens when no row is
            // selected.
            if (dgCriteriCategoria.SelectedIndex < 0) return;
            // Both combos are cleared first, so a value with no matching item leaves that combo
            // empty rather than showing the previous choice.
            cbCategoria1Criteri.SelectedIndex = -1;
            cbCategoria2Criteri.SelectedIndex = -1;
            for (int item = 0; item < cbCategoria1Criteri.Items.Count; item++)
            {
                DataRowView dataRow = (DataRowView)dgCriteriCategoria.Items[dgCriteriCategoria.SelectedIndex];

                // The minimum and maximum boxes are filled inside the first loop, so they are
                // updated only when the first category combo has at least one item.
                tMinimoCategoria.Text = dataRow.Row.ItemArray[2].ToString().Trim();
                tMassimoCategoria.Text = dataRow.Row.ItemArray[3].ToString().Trim();
                if (cbCategoria1Criteri.Items[item].ToString().Trim() == dataRow.Row.ItemArray[0].ToString().Trim())
                {
                    cbCategoria1Criteri.SelectedIndex = item;
                    break;
                }
            }
            for (int item = 0; item < cbCategoria2Criteri.Items.Count; item++)
            {
                DataRowView dataRow = (DataRowView)dgCriteriCategoria.Items[dgCriteriCategoria.SelectedIndex];
                if (cbCategoria2Criteri.Items[item].ToString().Trim() == dataRow.Row.ItemArray[1].ToString().Trim())
                {
                    cbCategoria2Criteri.SelectedIndex = item;
                    // Returning on the first match ends the handler; later items with the same
                    // text are never selected.
                    return;
                }
            }
        }

        private void tNumeroCampi_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Turns user text into a numeric literal for SQL: blank or unparsable text gives "0",
        /// commas become dots, and parsing and printing both use the invariant culture. "12,5"
        /// gives "12.5". "1.234,5" becomes "1.234.5" and gives "0". "1,000" becomes "1.000" and is
        /// read as one, not one thousand.
        /// </summary>
        private string ValoreNumericoSql(string testo)
        {
            if (string.IsNullOrWhiteSpace(testo)) return "0";
            decimal valore;
            if (decimal.TryParse(testo.Trim().Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out valore))
                return valore.ToString(CultureInfo.InvariantCulture);
            return "0";
        }

        private void bAbilitaIscrizioniOnline_Click(object sender, RoutedEventArgs e)
        {
            // Start and end registration dates and the series duration are required. The
            // end-of-changes date is optional, and whether it parses decides later between a date
            // and NULL.
            bool xBool;
            DateTime xDate;
            xBool = DateTime.TryParse(daInizioIscrizioni.Text, out xDate);
            if (!xBool)
            {
                MessageBox.Show("Indicare Data Inizio Iscrizioni");
                return;
            }
            xBool = DateTime.TryParse(daFineIscrizioni.Text, out xDate);
            if (!xBool)
            {
                MessageBox.Show("Indicare Data Fine Iscrizioni");
                return;
            }
            xBool = DateTime.TryParse(daFineModifica.Text, out xDate);
            bool xFineModifica = xBool;
            int durata = 0;
            xBool = int.TryParse(tDurataSerie.Text, out durata);
            if (!xBool)
            {
                MessageBox.Show("Indicare la durata della serie");
                return;
            }

            string cmd = "";

            // The duration update is keyed on the global year and competition in MainWindow.glo,
            // while the statements that follow use the year and competition text boxes.
            cmd = "update gestgaredb.programma set Durata_Serie = " + durata.ToString() + " where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();

            xBool = MainWindow._controller.EseguiQueryGenerica(cmd);

            // Upserts the online-registration settings. When a row already exists under a unique
            // key, the listed columns are overwritten. IOLPagamento is always written as 0 here.
            // The chosen hour gets ":00" appended, so "09:30" becomes "09:30:00", and no selection
            // gives "00:00:00".
            cmd = "insert into gestgaredb.programma2 (Anno, Gara, IOLPedana, IOLChiusura, IOLINIZIO, IOLFine, IOLCancMod, IOLEmail, IOLPagamento,Acconto, OraInizioIscrizioni, OraFineIscrizioni,Massimo, NumeroMassimoIscrizioni, MassimoIscrittiSocietaBatteria, NumeroMassimoIscrittiOra) ";
            cmd += "values (" + ValoreNumericoSql(tAnno.Text) + " , " + ValoreNumericoSql(tGara.Text) + ", " + (chIOLPedana.IsChecked == true ? "1" : "0") + " , " + (chBloccoIscrizioni.IsChecked == true ? "1" : "0") + ", \r\n                    '" + daInizioIscrizioni.SelectedDate.Value.ToString("yyyy-MM-dd") + "'\r\n                    , '" + daFineIscrizioni.SelectedDate.Value.ToString("yyyy-MM-dd") + "',\r\n                    " + (xFineModifica ? "'" + daFineModifica.SelectedDate.Value.ToString("yyyy-MM-dd") + "'" : "NULL") + ",\r\n                    '" + MainWindow._controller.Safe(tEmailSocietaIOL.Text) + "', 0, " + ValoreNumericoSql(tAccontoIOL.Text) + " , \r\n                    '" + (cbOraInizioIscrizioni.SelectedIndex < 0 ? "00:00:00" : cbOraInizioIscrizioni.Items[cbOraInizioIscrizioni.SelectedIndex].ToString().Trim() + ":00") + "' , \r\n                    '" + (cbOraFineIscrizioni.SelectedIndex < 0 ? "00:00:00" : cbOraFineIscrizioni.Items[cbOraFineIscrizioni.SelectedIndex].ToString().Trim() + ":00") + "', \r\n                    " + ValoreNumericoSql(tMassimoIscrittiGara.Text) + ", " + ValoreNumericoSql(tMassimoIscrittiGaraGruppo.Text) + ", " + ValoreNumericoSql(tMassimoIscrittoSocietaBatteria.Text) + ",\r\n                    " + ValoreNumericoSql(tMaxIscrittiOra.Text) + ") \r\n                    ON DUPLICATE KEY UPDATE IOLPedana = values(IOLPedana), IOLChiusura = values(IOLChiusura), IOLINIZIO = values(IOLINIZIO), IOLFine = values(IOLFine), IOLCancMod = values(IOLCancMod), IOLEmail = values(IOLEmail), IOLPagamento = values(IOLPagamento), Acconto = values(Acconto), OraInizioIscrizioni = values(OraInizioIscrizioni), OraFineIscrizioni = values(OraFineIscrizioni), NumeroMassimoIscrizioni = values(NumeroMassimoIscrizioni), MassimoIscrittiSocietaBatteria = values(MassimoIscrittiSocietaBatteria), NumeroMassimoIscrittiOra = values(NumeroMassimoIscrittiOra), Massimo = values(Massimo)";

            xBool = MainWindow._controller.EseguiQueryGenerica(cmd);


            // Reads the competition row back with its dates as yyyy-mm-dd text, the e-mail from
            // impostazioni and a constant 1 as Giorni. These column names become the remote column
            // list, so this select list must match columns of gestgareiol.gare.
            cmd = @"select Anno,Gara,Denominazione1,Denominazione2,Specialita, Codice_Societa, Nome_Societa,
                Localita,Provincia, Regione,date_format(Data_Inizio, '%Y-%m-%d') 'Data_Inizio', date_format(Data_Fine, '%Y-%m-%d') 'Data_Fine',Tipo_Competizione, Gara_Scorrere, Individuale, Squadre_Prefissate,
                Squadre_Non_Prefissate, Sorteggio, Reintegro, Piattelli_Ind , Importo_Iscrizione, Importo_Cauzione, Isc_2Giorno, 
                (Select Indirizzo_Email from gestgaredb.impostazioni) 'Indirizzo_Email', Importo_Servizio_Campo,  MatPom, 1 as 'Giorni', PartGio  from gestgaredb.programma where Anno = " + ValoreNumericoSql(tAnno.Text) + " and Gara = " + ValoreNumericoSql(tGara.Text);


            DataTable dt = MainWindow._controller.EseguiQuery(cmd);
            // An empty result means the competition row is not in programma. The method stops
            // before any remote write, but the local programma2 upsert has already run.
            if (dt.Rows.Count == 0)
            {
                MessageBox.Show("La gara non è stata memorizzata");
                return;
            }

            var tabellaIol = "gestgareiol.gare";

            // Parte 2: Genera la stringa SQL con i valori formattati
            var sb = new StringBuilder();

            // Comma-joined column names of the read-back row, used as the column list of the
            // remote INSERT.
            var ARR2 = string.Join(",", dt.Columns.Cast<DataColumn>().Select(col => col.ColumnName));
            string Set = "";
            // An existing remote row with the same society code, year and competition selects the
            // UPDATE branch; otherwise an INSERT is built.
            DataTable sgare = MainWindow._controller.EseguiQueryRemoto("Select * from gestgareiol.gare where Codice_Societa = '" + MainWindow._controller.Safe(dt.Rows[0]["Codice_Societa"].ToString().Trim()) + "' and Anno = " + ValoreNumericoSql(tAnno.Text) + " and Gara = " + ValoreNumericoSql(tGara.Text));

            if (sgare.Rows.Count == 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    List<string> valori = new List<string>();

                    // Formats each value as an SQL literal. DBNull gives NULL. Strings and
                    // DateTimes are quoted with embedded single quotes doubled, so O'Brien becomes
                    // 'O''Brien'. Booleans give 1 or 0. Anything else uses ToString with commas
                    // turned into dots, so a decimal printed as 3,5 becomes 3.5.
                    foreach (var item in row.ItemArray)
                    {
                        bool valoreAggiunto = false; ;

                        if (item == DBNull.Value)
                        {
                            valori.Add("NULL");
                            valoreAggiunto = true;
                        }
                        else if (item is string || item is DateTime)
                        {
                            var v = item.ToString().Replace("'", "''");
                            valori.Add("'" + v + "'");
                            valoreAggiunto = true;
                        }
                        else if (item is bool)
                        {
                            valori.Add((bool)item ? "1" : "0");

                            valoreAggiunto = true;
                        }
                        else
                        {
                            valori.Add(item.ToString().Replace(",", "."));
                            valoreAggiunto = true;
                        }
                        if (!valoreAggiunto)
                        {
                            Console.WriteLine("Passo da qui");
                        }

                    }

                    // Set is reassigned for each row, so the statement kept is the one for the
                    // last row read.
                    Set = "INSERT INTO " + tabellaIol + " (" + ARR2 + ") VALUES (" + string.Join(",", valori) + ");";

                }
            }
            else
            {
                // In the update branch ARR2 is rebuilt as a "column = value , " list instead of a
                // plain column list.
                ARR2 = "";
                int xCnt = 0;
                foreach (DataRow row in dt.Rows)
                {
                    List<string> valori = new List<string>();

                    foreach (var item in row.ItemArray)
                    {
                        // xCnt is used as the column index of the current item. Positions 0, 1 and
                        // 5 are Anno, Gara and Codice_Societa in the select above; they are
                        // skipped because they form the WHERE condition and are not reassigned.
                        if (xCnt == 0 || xCnt == 1 || xCnt == 5)
                        {
                            xCnt++;
                            continue;
                        }

                        bool valoreAggiunto = false; ;
                        ARR2 = ARR2 + dt.Columns[xCnt].ColumnName + " = ";
                        if (item == DBNull.Value)
                        {
                            valori.Add("NULL");
                            valoreAggiunto = true;
                            ARR2 = ARR2 + " NULL , ";
                        }
                        else if (item is string || item is DateTime)
                        {
                            var v = item.ToString().Replace("'", "''");
                            valori.Add("'" + v + "'");
                            valoreAggiunto = true;
                            ARR2 = ARR2 + "'" + v + "' , ";
                        }
                        else if (item is bool)
                        {
                            valori.Add((bool)item ? "1" : "0");
                            valoreAggiunto = true;
                            ARR2 = ARR2 + ((bool)item ? "1" : "0") + " , ";
                        }
                        else
                        {
                            valori.Add(item.ToString().Replace(",", "."));
                            valoreAggiunto = true;
                            ARR2 = ARR2 + item.ToString().Replace(",", ".") + " , ";
                        }
                        if (!valoreAggiunto)
                        {
                            Console.WriteLine("Passo da qui");
                        }
                        xCnt++;
                    }
                    // Drops the final comma and the space after it from the last " , " separator.
                    ARR2 = ARR2.Substring(0, ARR2.Length - 2);
                    Set = "update gestgareiol.gare set " + ARR2 + " where Codice_Societa = '" + MainWindow._controller.Safe(dt.Rows[0]["Codice_Societa"].ToString().Trim()) + "' and Anno = " + ValoreNumericoSql(tAnno.Text) + " and Gara = " + ValoreNumericoSql(tGara.Text);
                }
            }

            xBool = MainWindow._controller.EseguiQueryGenericaRemoto(Set);

            //Categorieee e Qualifiche

            int xCntCat = 0;
            string xCatQual = "";
            // Builds Categorie1, Categorie2… from the checked items of dgCat in display order,
            // keeping only the text before the first '-' of each description. "A1 - Prima" gives
            // 'A1'.
            foreach (Item item in dgCat.Items)
            {
                if (item.IsSelected == false) continue;
                xCntCat++;
                xCatQual = xCatQual + "Categorie" + xCntCat.ToString().Trim() + " = '" + MainWindow._controller.Safe(item.Description.Split('-')[0].ToString().Trim()) + "' , ";
            }
            // The counter restarts, so qualifications are numbered from Qualifiche1 whatever the
            // number of categories.
            xCntCat = 0;
            foreach (Item item in dgQual.Items)
            {
                if (item.IsSelected == false) continue;
                xCntCat++;
                xCatQual = xCatQual + "Qualifiche" + xCntCat.ToString().Trim() + " = '" + MainWindow._controller.Safe(item.Description.Split('-')[0].ToString().Trim()) + "' , ";
            }
            // With nothing checked in either list, no update is sent and the remote category and
            // qualification columns keep their values.
            if (xCatQual != "")
            {
                // Removes the trailing comma and space left by the last assignment.
                xCatQual = xCatQual.Substring(0, xCatQual.Length - 2);

                Set = "update gestgareiol.gare set " + xCatQual + " where Codice_Societa = '" + MainWindow._controller.Safe(dt.Rows[0]["Codice_Societa"].ToString().Trim()) + "' and Anno = " + ValoreNumericoSql(tAnno.Text) + " and Gara = " + ValoreNumericoSql(tGara.Text);

                xBool = MainWindow._controller.EseguiQueryGenericaRemoto(Set);
            }

            // The insert lists no columns, so these values must follow the column order of
            // gareintegrazione. The three empty strings fill the payment channels, and the
            // trailing '' and 0 fill the last two columns named in the update clause.
            Set = "insert into gestgareiol.gareintegrazione values ('" + MainWindow._controller.Safe(dt.Rows[0]["Codice_Societa"].ToString().Trim()) + "', " + ValoreNumericoSql(tAnno.Text) + " , " + ValoreNumericoSql(tGara.Text) + " , ";

            Set = Set + "" + (chIOLPedana.IsChecked == true ? "1" : "0") + " , " + (chBloccoIscrizioni.IsChecked == true ? "1" : "0") + " , ";
            Set = Set + "'" + daInizioIscrizioni.SelectedDate.Value.ToString("yyyy-MM-dd") + "',\r\n                     '" + daFineIscrizioni.SelectedDate.Value.ToString("yyyy-MM-dd") + "' , ";
            // Unlike the programma2 insert, the choice between NULL and a date here depends on
            // whether the date picker text is empty, not on whether it parses.
            Set = Set + " " + (daFineModifica.Text == "" ? " NULL " : "'" + daFineModifica.SelectedDate.Value.ToString("yyyy-MM-dd") + "'") + " , ";
            // Pagamento takes the payment checkbox here, while programma2 always receives 0.
            Set = Set + "'" + MainWindow._controller.Safe(tEmailSocietaIOL.Text) + "' , " + (chAbilitaPagamento.IsChecked == true ? "1" : "0") + " , ";
            Set = Set + "'','','', " + ValoreNumericoSql(tAccontoIOL.Text) + " , ";
            // Hours are written as selected, without the ":00" suffix used for programma2, and
            // default to "00:00".
            Set = Set + "" + ValoreNumericoSql(tMassimoIscrittiGara.Text) + ", " + ValoreNumericoSql(tMassimoIscrittiGaraGruppo.Text) + ", " + ValoreNumericoSql(tMassimoIscrittoSocietaBatteria.Text) + ",\r\n                    '" + (cbOraInizioIscrizioni.SelectedIndex < 0 ? "00:00" : cbOraInizioIscrizioni.Items[cbOraInizioIscrizioni.SelectedIndex].ToString().Trim()) + "', \r\n                    " + ValoreNumericoSql(tMaxIscrittiOra.Text) + " , \r\n                    " + (chBloccoModificaIscrizioni.IsChecked == true ? "1" : "0") + " , \r\n                    '" + (cbOraFineIscrizioni.SelectedIndex < 0 ? "00:00" : cbOraFineIscrizioni.Items[cbOraFineIscrizioni.SelectedIndex].ToString().Trim()) + "', \r\n                    " + ValoreNumericoSql(tMaxPersoneGruppo.Text) + @" , '',0) ON DUPLICATE KEY UPDATE Pedana = VALUES(Pedana),
                      Chiusura = VALUES(Chiusura),
                      Inizio = VALUES(Inizio),
                      Fine = VALUES(Fine),
                      CancMod = VALUES(CancMod),
                      Email = VALUES(Email),
                      Pagamento = VALUES(Pagamento),
                      CanalePag1 = VALUES(CanalePag1),
                      CanalePag2 = VALUES(CanalePag2),
                      CanalePag3 = VALUES(CanalePag3),
                      Acconto = VALUES(Acconto),
                      Massimo = VALUES(Massimo),
                      NumeroMassimoIscrizioni = VALUES(NumeroMassimoIscrizioni),
                      MassimoIscrittiSocietaBatteria = VALUES(MassimoIscrittiSocietaBatteria),
                      OrarioInizioIscrizioni = VALUES(OrarioInizioIscrizioni),
                      NumeroMassimoIscrittiOra = VALUES(NumeroMassimoIscrittiOra),
                      BloccoModificaIscrizioni = VALUES(BloccoModificaIscrizioni),
                      OrarioFineIscrizioni = VALUES(OrarioFineIscrizioni),
                      nGruppoSorteggio = VALUES(nGruppoSorteggio),
                      Classificazione = VALUES(Classificazione),
                      TiratoriIscritti = VALUES(TiratoriIscritti)";


            xBool = MainWindow._controller.EseguiQueryGenericaRemoto(Set);
            // The confirmation is shown after all statements have run, whatever they returned.
            MessageBox.Show("Memorizzazione completata!");

        }

        private void chBloccoIscrizioni_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void bScriviSchemaPedane_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Copies what the grid displays into an untyped table: one string column per grid column,
        /// named by its header, and one row per item. Headers must be distinct, because DataTable
        /// rejects duplicate column names. Only cells whose content is a TextBlock are copied;
        /// others, including cells of rows not yet generated, stay DBNull.
        /// </summary>
        private DataTable ConvertDataGridToDataTable(DataGrid dataGrid)
        {
            DataTable dt = new DataTable();

            // Aggiungi colonne
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                dt.Columns.Add(column.Header.ToString());
            }

            // Aggiungi righe
            foreach (object item in dataGrid.Items)
            {
                DataRow row = dt.NewRow();
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    DataGridColumn column = dataGrid.Columns[i];
                    FrameworkElement cellContent = dataGrid.Columns[i].GetCellContent(item);
                    if (cellContent is TextBlock)
                    {
                        row[i] = (cellContent as TextBlock).Text;
                    }
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        private void caricaSchemaPedane()
        {
            // The first column, Sequenza aliased Seq, is the value used as CAMPO when schemas are
            // read and written, so stored schemas are keyed by sequence.
            string strSQL = "SELECT Sequenza 'Seq', Campo, Priorita FROM programma_campi WHERE IDProgramma = " + MainWindow.glo.idgara.ToString() + " ORDER BY SEQUENZA";
            DataTable dt = MainWindow._controller.EseguiQuery(strSQL);
            DGmab.ItemsSource = dt.DefaultView;
            DataTable dt1 = new DataTable();
            // The result grid gets one column per target of the series, named "1" to n. It gets
            // one row per field, so row ix here lines up with row ix of DGmab.
            for (int i = 0; i < MainWindow.glo.piattelliSerie; i++)
                dt1.Columns.Add((i + 1).ToString());
            for (int i = 0; i < dt.Rows.Count; i++)
                dt1.Rows.Add();
            if (dt.Rows.Count > 0)
            {
                for (int ix = 0; ix < dt.Rows.Count; ix++)
                {
                    strSQL = "SELECT SCHEMAMAB FROM gestgaredb.SCHEMIPEDANE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND CAMPO=" + dt.Rows[ix][0]?.ToString();
                    DataTable xSchema = MainWindow._controller.EseguiQuery(strSQL);
                    if (xSchema.Rows.Count > 0)
                    {
                        // Splits the stored schema on '-' and writes at most as many values as
                        // there are columns. A stored "1-2-3-" yields "1", "2", "3" and an empty
                        // last element; longer schemas are cut to piattelliSerie values.
                        string[] xVettoreTn = xSchema.Rows[0][0].ToString().Trim().Split('-');
                        int xMax = xVettoreTn.Length;
                        if (xMax > dt1.Columns.Count) xMax = dt1.Columns.Count;
                        for (int iy = 0; iy < xMax; iy++) dt1.Rows[ix][iy] = xVettoreTn[iy];
                    }
                }
            }
            Binding binding = new Binding
            {
                Source = dt1  // Usiamo un DataTable come sorgente dati temporanea
            };
            // The table is bound through a Binding, whose source is the table itself.
            DGmabRis.SetBinding(ItemsControl.ItemsSourceProperty, binding);

        }

        private void caricaPrioritaCampi()
        {
            // Does nothing until a competition is selected. Otherwise it rebuilds the shared
            // dtPriorita table from scratch, clearing both rows and columns.
            if (MainWindow.glo.idgara == 0) return;
            dtPriorita.Rows.Clear();
            dtPriorita.Columns.Clear();
            int nTipoClassifiche = 0;
            string strSQL;
            DataTable dts;
            strSQL = "SELECT SequenzaCampiClass FROM programma WHERE ID=" + MainWindow.glo.idgara.ToString();
            dts = MainWindow._controller.EseguiQuery(strSQL);
            // SequenzaCampiClass equal to 1 ticks the priority checkbox. A null or non-numeric
            // value makes Convert.ToInt32 throw.
            if (dts.Rows.Count > 0) nTipoClassifiche = Convert.ToInt32(dts.Rows[0][0].ToString());
            if (nTipoClassifiche == 1) chPriorita.IsChecked = true; else chPriorita.IsChecked = false;

            strSQL = "SELECT Sequenza 'Seq', Campo FROM programma_campi WHERE IDProgramma = " + MainWindow.glo.idgara.ToString() + " ORDER BY SEQUENZA";
            DataTable dts1;
            dts1 = MainWindow._controller.EseguiQuery(strSQL);
            // This row is added before the loop, so rows 0 to 9 receive groups 1 to 10 and an
            // eleventh, blank row is left at the end.
            dtPriorita.Rows.Add();
            // Column 0 is the group number, and each field adds a "Campo" column after it in
            // sequence order.
            dtPriorita.Columns.Add("Gruppo");
            if (dts1.Rows.Count > 0)
            {
                for (int i = 0; i < dts1.Rows.Count; i++)
                {
                    dtPriorita.Columns.Add("Campo " + dts1.Rows[i][1].ToString());
                }
            }
            for (int i = 0; i < 10; i++)
            {
                dtPriorita.Rows.Add();
                dtPriorita.Rows[i][0] = (i + 1).ToString();

                // For each group, Sequenza picks the target column and the subquery turns Priorita
                // into the name of the field with that sequence. Sequenza 2 with Priorita 3 puts
                // the name of the field with sequence 3 into column 2.
                strSQL = "SELECT Sequenza, (select Campo from gestgaredb.programma_campi b where idprogramma = " + MainWindow.glo.idgara.ToString() + " and b.Sequenza = a.Priorita) FROM priorita_campi a WHERE IDGara = " + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + (i + 1).ToString();
                DataTable dtsx = MainWindow._controller.EseguiQuery(strSQL);
                for (int ix = 0; ix < dtsx.Rows.Count; ix++)
                {
                    int xVar;
                    // A Sequenza that doesn't parse leaves xVar at 0, so the name lands in the
                    // Gruppo column.
                    xBool = int.TryParse(dtsx.Rows[ix][0].ToString(), out xVar);
                    dtPriorita.Rows[i][xVar] = dtsx.Rows[ix][1].ToString();
                }
            }

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so selection changes in controls inside the tabs also
            // arrive here. The check reads the TabControl's own SelectedItem, so it simply repeats
            // for the active tab.
            TabControl ofCurrent = sender as TabControl;
            try
            {
                TabItem ofActiveTab = ofCurrent.SelectedItem as TabItem;
                if (ofActiveTab != null)
                {
                    if (ofActiveTab.Tag?.ToString() == "GruppiClassifiche")
                    {
                        // On the classification-groups tab the priority label and combo are hidden
                        // first and shown only when SequenzaCampiClass is 1.
                        labelPriorita.Visibility = System.Windows.Visibility.Hidden;
                        cbGruppiPriorita.Visibility = System.Windows.Visibility.Hidden;
                        string strSQL = "SELECT SequenzaCampiClass FROM programma WHERE ID=" + MainWindow.glo.idgara.ToString();
                        DataTable dts = MainWindow._controller.EseguiQuery(strSQL);
                        if (dts.Rows.Count > 0)
                        {
                            int xClassifiche = Convert.ToInt32(dts.Rows[0][0].ToString());
                            if (xClassifiche == 1) { labelPriorita.Visibility = Visibility.Visible; cbGruppiPriorita.Visibility = System.Windows.Visibility.Visible; }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a non-numeric SequenzaCampiClass, is logged through the
                // controller instead of reaching the UI.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Programma", "TabControl_SelectionChanged", ex.Message);
            }
        }

        private void DGmabRis_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {

        }

        private void DGmabRis_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string pressedKey = e.Key.ToString();
            DataGridCellInfo currentCell = DGmabRis.SelectedCells[0];

        }

        private void DGmabRis_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            DataGrid dg = sender as DataGrid;
            DataGridCellInfo currentCell = dg.CurrentCell;

            // Controlla se la cella corrente è una DataGridTextColumn
            if (dg.CurrentColumn is DataGridTextColumn)
            {
                // Ottieni il TextBox associato alla cella corrente
                TextBox textBox = dg.CurrentColumn.GetCellContent(dg.CurrentItem) as TextBox;
                if (textBox != null)
                {
                    if (e.Text == "3")
                    {
                        e.Handled = true;
                        int caretIndex = textBox.SelectionStart;
                        textBox.Text = textBox.Text.Insert(caretIndex, e.Text);
                        textBox.SelectionStart = caretIndex + 1;
                    }

                }
            }
        }

        private void DGmabRis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void bScriviMAB_Click(object sender, RoutedEventArgs e)
        {
            int ncampo = 0;
            string strPedana = "";
            string strSQL = "";
            int nAnnog = 0;
            int nGarag = 0;
            int xIDGara = 0;
            // An unparsable year or competition leaves 0, which finds no programme ID and ends
            // with the "not saved" message.
            xBool = int.TryParse(tGara.Text, out nGarag);
            xBool = int.TryParse(tAnno.Text, out nAnnog);
            DataTable dtIDGara = MainWindow._controller.EseguiQuery("SELECT ID FROM gestgaredb.PROGRAMMA WHERE ANNO=" + nAnnog.ToString() + " AND GARA=" + nGarag.ToString());
            if (dtIDGara.Rows.Count > 0) xIDGara = Convert.ToInt32(dtIDGara.Rows[0][0].ToString());
            dtIDGara.Dispose();
            if (xIDGara == 0)
            {
                MessageBox.Show("La gara non è stata memorizzata");
                return;
            }


            // Both grids are snapshotted from what they display. Row ix of DGmab is paired with
            // row ix of DGmabRis, so the result grid needs at least as many rows as there are
            // fields, as caricaSchemaPedane builds it.
            DataTable dt = ConvertDataGridToDataTable(DGmab);
            DataTable dt1 = ConvertDataGridToDataTable(DGmabRis);
            if (dt.Rows.Count > 0)
            {
                for (int ix = 0; ix < dt.Rows.Count; ix++)
                {
                    ncampo = Convert.ToInt32(dt.Rows[ix][0]);
                    strPedana = "";
                    for (int iy = 0; iy < dt1.Columns.Count; iy++)
                    {
                        // Each cell is followed by '-', so cells 1, 2 and 3 give "1-2-3-", and an
                        // empty cell gives an empty segment such as "1--3-".
                        strPedana = strPedana + dt1.Rows[ix][iy]?.ToString() + "-";
                    }
                    DataTable dtx = MainWindow._controller.EseguiQuery("SELECT * FROM gestgaredb.SCHEMIPEDANE WHERE IDGARA=" + xIDGara.ToString() + " AND CAMPO=" + ncampo.ToString());
                    // A schema row per programme ID and field is inserted the first time and
                    // updated afterwards.
                    if (dtx.Rows.Count == 0)
                    {
                        strSQL = "INSERT INTO gestgaredb.SCHEMIPEDANE (IDGARA,ANNO, GARA, CAMPO, SCHEMAMAB) VALUES (" + xIDGara.ToString() + ", " + nAnnog.ToString() + ", " + nGarag.ToString() + ", " + ncampo.ToString() + ", '" + MainWindow._controller.Safe(strPedana) + "')";
                        xBool = MainWindow._controller.EseguiQueryGenerica(strSQL);
                    }
                    else
                    {
                        xBool = MainWindow._controller.EseguiQueryGenerica("UPDATE SCHEMIPEDANE SET SCHEMAMAB='" + MainWindow._controller.Safe(strPedana) + "' WHERE IDGARA=" + xIDGara.ToString() + " AND CAMPO= " + ncampo.ToString());
                    }
                }
            }
            MessageBox.Show("Memorizzazione completata");
        }

        private void bLeggiMAB_Click(object sender, RoutedEventArgs e)
        {
            caricaSchemaPedane();
        }

        private void bStandard1MAB_Click(object sender, RoutedEventArgs e)
        {
            // Writes one fixed schema to every field of the competition, replacing any stored
            // schema, after the same programme-ID lookup as the write button.
            int ncampo = 0;
            string strPedana = "";
            string strSQL = "";
            int nAnnog = 0;
            int nGarag = 0;
            int xIDGara = 0;
            xBool = int.TryParse(tGara.Text, out nGarag);
            xBool = int.TryParse(tAnno.Text, out nAnnog);
            DataTable dtIDGara = MainWindow._controller.EseguiQuery("SELECT ID FROM gestgaredb.PROGRAMMA WHERE ANNO=" + nAnnog.ToString() + " AND GARA=" + nGarag.ToString());
            if (dtIDGara.Rows.Count > 0) xIDGara = Convert.ToInt32(dtIDGara.Rows[0][0].ToString());
            dtIDGara.Dispose();
            if (xIDGara == 0)
            {
                MessageBox.Show("La gara non è stata memorizzata");
                return;
            }
            DataTable dt = ConvertDataGridToDataTable(DGmab);
            DataTable dt1 = ConvertDataGridToDataTable(DGmabRis);
            if (dt.Rows.Count > 0)
            {
                for (int ix = 0; ix < dt.Rows.Count; ix++)
                {
                    ncampo = Convert.ToInt32(dt.Rows[ix][0]);
                    // The fixed sequence has 25 values in the same trailing-dash format that
                    // bScriviMAB saves. On reload, caricaSchemaPedane cuts it to piattelliSerie
                    // values.
                    strPedana = "1-2-3-4-1-2-3-4-1-2-3-4-4-2-3-1-1-2-3-4-5-1-3-2-4-";


                    DataTable dtx = MainWindow._controller.EseguiQuery("SELECT * FROM gestgaredb.SCHEMIPEDANE WHERE IDGARA=" + xIDGara.ToString() + " AND CAMPO=" + ncampo.ToString());
                    if (dtx.Rows.Count == 0)
                    {
                        strSQL = "INSERT INTO gestgaredb.SCHEMIPEDANE (IDGARA,ANNO, GARA, CAMPO, SCHEMAMAB) VALUES (" + xIDGara.ToString() + ", " + nAnnog.ToString() + ", " + nGarag.ToString() + ", " + ncampo.ToString() + ", '" + strPedana + "')";
                        xBool = MainWindow._controller.EseguiQueryGenerica(strSQL);
                    }
                    else
                    {
                        xBool = MainWindow._controller.EseguiQueryGenerica("UPDATE SCHEMIPEDANE SET SCHEMAMAB='" + strPedana + "' WHERE IDGARA=" + xIDGara.ToString() + " AND CAMPO= " + ncampo.ToString());
                    }
                }
            }
            // Reloads both grids so the display shows the stored schemas rather than the edited
            // ones.
            caricaSchemaPedane();
        }

        private void bScriviPriorità_Click(object sender, RoutedEventArgs e)
        {
            // Saving the group priorities is delegated to scrivipriorita; the confirmation follows
            // once it returns.
            scrivipriorita();

            MessageBox.Show("Memorizzazione completata");

        }
    }
}
