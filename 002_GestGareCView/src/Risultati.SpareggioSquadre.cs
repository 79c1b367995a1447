/*
 * Handles team shoot-off entry and printing on the results page. A team's shooters are loaded into
 * eight parallel slot arrays (lspaSquIsc, lspaSquRei, lspaSquNome, tspaSquBuoni), either by
 * stepping through team numbers for the series in tSpaSerie or by double-clicking a team ranking
 * row. The slot contents are then turned into a one-row-per-shooter DataTable and saved through
 * the controller. The print buttons follow one pattern: stage rows in the database, read back the
 * newest stampetestata id where needed, then start the program named in gestgarecstampe.ini with a
 * Base64 encoded, pipe-separated argument.
 */
using GestGareC_Model;
using GestGareC_Controller;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Windows.Input;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Risultati.xaml
    /// </summary>
    public partial class Risultati : Page
    {
        /// <summary>
        /// Rebuilds APPOSORTEGGIO from the ISSF grid, one row per grid row, then starts the print
        /// program for the filled score sheets.
        /// </summary>
        private void bStatiniCompilati_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string xStrSql = "";

                // Empties the staging table first so the print reads only the rows inserted below
                // and nothing from a previous run.
                MainWindow._controller.EseguiQueryGenerica("DELETE FROM APPOSORTEGGIO");

                DataTable dt = ConvertDataGridToDataTable(dgISSF);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int xSorteggioNumeroSquadra;
                    // Team and field numbers come from the text boxes and are the same for every
                    // row. On a failed parse, TryParse leaves 0, and that 0 is still inserted.
                    // xBool is a class field and is not checked.
                    xBool = int.TryParse(tSquadraISSF.Text, out xSorteggioNumeroSquadra);
                    int xSorteggioNumeroCampoFisico;
                    xBool = int.TryParse(tCampoISSF.Text, out xSorteggioNumeroCampoFisico);

                    int xNumCat;
                    int xTrattoSb;

                    string xNomeSquadra = "";
                    if (MainWindow.glo.mixedTeam == 1)
                    {
                        // For mixed teams the entry and re-entry numbers are read from lIsc and
                        // lRei shifted by MaxComponentiBatteria. They are used to look up the team
                        // name in iscrizioni.
                        xBool = int.TryParse(lIsc[i + MaxComponentiBatteria].Content.ToString(), out xNumCat);
                        xBool = int.TryParse(lRei[i + MaxComponentiBatteria].Content.ToString(), out xTrattoSb);
                        xStrSql = "Select Squadra from gestgaredb.iscrizioni where anno = " + MainWindow.glo.anno.ToString() + " and gara = " +
                            MainWindow.glo.gara.ToString() + " and Progressivo = " + xNumCat.ToString() + " and reiscrizione = " +
                            xTrattoSb.ToString();
                        DataTable dt2 = MainWindow._controller.EseguiQuery(xStrSql);
                        if (dt2.Rows.Count > 0)
                        {
                            xNomeSquadra = dt2.Rows[0][0].ToString().Trim();
                        }
                    }
                    // POS is the 1-based grid row. TIRATORE packs grid columns 2, 3 and 1 (in that
                    // order) with '|' between them. TESSERA gets the team name, which stays empty
                    // unless mixedTeam is 1. CAT gets the raw field text.
                    xStrSql = "INSERT INTO APPOSORTEGGIO (ANNO, GARA, NSORTEGGIO, POS, TIRATORE, TESSERA, CAT) VALUES (" +
                        MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", " + xSorteggioNumeroSquadra.ToString() +
                        ", '" + (i + 1).ToString() + "', '" + MainWindow._controller.Safe(dt.Rows[i][2].ToString().Trim())  + "|" + 
                        MainWindow._controller.Safe(dt.Rows[i][3].ToString().Trim()) + "|" + MainWindow._controller.Safe(dt.Rows[i][1].ToString().Trim()) +  "', '" + 
                        MainWindow._controller.Safe(xNomeSquadra) + "', '" + MainWindow._controller.Safe(tCampoISSF.Text) + "')";
                    MainWindow._controller.EseguiQueryGenerica(xStrSql);
                }

                Mouse.OverrideCursor = Cursors.Wait;
                string pTipoStampa2 = MainWindow.glo.tipoStampa;
                Process rprocess = new Process();
                string fprg = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                rprocess.StartInfo.FileName = fprg;
                // The argument is "0|report|anno|gara|tipoStampa". The report is
                // statino8mixedteamc for Mediterranean Games with mixedTeam 1, statinoa8med for
                // Mediterranean Games otherwise, and statinoa8 in all other cases.
                byte[] enctxt = System.Text.Encoding.UTF8.GetBytes("0|"  +
                    (MainWindow.glo.GiochiMediterraneo ? MainWindow.glo.mixedTeam == 1 ? "statino8mixedteamc" : "statinoa8med" : "statinoa8")
                    + "|" +
                    MainWindow.glo.anno.ToString() + "|"  +MainWindow.glo.gara.ToString() + "|" + pTipoStampa2);
                // Base64 of the UTF-8 bytes turns the pipe-separated text into one argument with
                // no spaces or quotes to escape.
                rprocess.StartInfo.Arguments = Convert.ToBase64String(enctxt);
                rprocess.Start();
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (IOException ex)
            {
                // I/O failures are logged with the race number and the wait cursor is reset.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.gara, "Risultati", "bStatiniCompilati_Click", ex.Message);
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            catch (Exception)
            {
                // Any other exception only shows this fixed message; nothing is logged.
                MessageBox.Show("Numero dei Tiratori errato");
            }
        }

        /// <summary>
        /// Blanks the first eight slots of each slot array, so every array must hold at least eight
        /// controls.
        /// </summary>
        private void SpaSquadreClear()
        {
            for (int i = 0; i < 8; i++)
            {
                lspaSquIsc[i].Content = "";
                lspaSquRei[i].Content = "";
                lspaSquNome[i].Content = "";
                tspaSquBuoni[i].Text = "";
            }
        }

        /// <summary>
        /// Moves to the previous team and reloads its shooters. Slots are cleared first so a team
        /// with fewer shooters leaves no stale names.
        /// </summary>
        private void bSpaSquadraIndietro_Click(object sender, RoutedEventArgs e)
        {
            SpaSquadreClear();

            int xSquadra;
            bool risultato = int.TryParse(tSpaSquadra.Text, out xSquadra);
            // Non-numeric text starts from team 1 and is not decremented. For example, "abc" loads
            // team 1, "5" loads team 4, and "1" becomes 0, which clears the field.
            if (!risultato) xSquadra = 1;
            else
                xSquadra--;
            if (xSquadra<1)
            {
                tSpaSquadra.Text = "";
            }
            else
            {
                tSpaSquadra.Text = xSquadra.ToString().Trim();
                //Compilo i dati della squadra
                string queryStr = "Select * from gestgaredb.batterie where Anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and Squadra = " + xSquadra.ToString() + " and Serie = '" + MainWindow._controller.Safe(tSpaSerie.Text) + "'";
                DataTable DTBatterie = MainWindow._controller.EseguiQuery(queryStr);
                if(DTBatterie.Rows.Count==0)
                {
                    MessageBox.Show("Squadra inesistente");
                }
                else
                {
                    // The field comes from the first matching battery row. Column 0 of that row is
                    // used below as the battery id.
                    tSpaCampo.Text = DTBatterie.Rows[0]["CampoFisico"].ToString().Trim();
                    // Joins positions to entries and batteries to get each shooter of that
                    // battery, ordered by Posizione so slot i holds position i+1.
                    queryStr = "Select * from gestgaredb.batterie_posizione a, gestgaredb.iscrizioni b, gestgaredb.batterie c where a.idbatteria = c.id and b.anno = c.anno and b.gara = c.gara and a.progressivo = b.progressivo and a.reiscrizione = b.reiscrizione and c.id = " + DTBatterie.Rows[0][0].ToString().Trim() + " order by Posizione";
                    DataTable DTTiratori = MainWindow._controller.EseguiQuery(queryStr);
                    if (DTTiratori.Rows.Count==0)
                    {
                        MessageBox.Show("Errore nella selezione dei tiratori");
                    }
                    else
                    {
                        for (int i = 0; i < DTTiratori.Rows.Count; i++)
                        {
                            lspaSquIsc[i].Content = DTTiratori.Rows[i]["Progressivo"].ToString().Trim();
                            lspaSquRei[i].Content = DTTiratori.Rows[i]["Reiscrizione"].ToString().Trim();
                            lspaSquNome[i].Content = DTTiratori.Rows[i]["Cognome_Nome"].ToString().Trim();
                            tspaSquBuoni[i].Text = DTTiratori.Rows[i]["Buoni"].ToString().Trim();
                            // lSpaBatteria is overwritten on every pass, so it ends up showing the
                            // last shooter's Batteria value.
                            lSpaBatteria.Content = DTTiratori.Rows[i]["Batteria"].ToString().Trim();
                        }
                    }
                } 
            }
        }

        /// <summary>
        /// Same as the back button but moves to the next team. Non-numeric text jumps to team 1,
        /// and "4" becomes 5.
        /// </summary>
        private void bSpaSquadraAvanti_Click(object sender, RoutedEventArgs e)
        {
            SpaSquadreClear();

            int xSquadra;
            bool risultato = int.TryParse(tSpaSquadra.Text, out xSquadra);
            if (!risultato) xSquadra = 1;
            else
                xSquadra++;
            // Reached only when the field held 0 or a negative number; for example "-5" becomes -4
            // and the field is cleared.
            if (xSquadra < 1)
            {
                tSpaSquadra.Text = "";
            }
            else
            {
                tSpaSquadra.Text = xSquadra.ToString().Trim();
                //Compilo i dati della squadra
                string queryStr = "Select * from gestgaredb.batterie where Anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and Squadra = " + xSquadra.ToString() + " and Serie = '" + MainWindow._controller.Safe(tSpaSerie.Text) + "'";
                DataTable DTBatterie = MainWindow._controller.EseguiQuery(queryStr);
                if (DTBatterie.Rows.Count == 0)
                {
                    MessageBox.Show("Squadra inesistente");
                }
                else
                {
                    // Field and battery id come from the first battery row, as in the back
                    // handler.
                    tSpaCampo.Text = DTBatterie.Rows[0]["CampoFisico"].ToString().Trim();
                    queryStr = "Select * from gestgaredb.batterie_posizione a, gestgaredb.iscrizioni b, gestgaredb.batterie c where a.idbatteria = c.id and b.anno = c.anno and b.gara = c.gara and a.progressivo = b.progressivo and a.reiscrizione = b.reiscrizione and c.id = " + DTBatterie.Rows[0][0].ToString().Trim() + " order by Posizione";
                    DataTable DTTiratori = MainWindow._controller.EseguiQuery(queryStr);
                    if (DTTiratori.Rows.Count == 0)
                    {
                        MessageBox.Show("Errore nella selezione dei tiratori");
                    }
                    else
                    {
                        // Fills one slot per shooter in position order, including the saved hit
                        // count in the Buoni box.
                        for (int i = 0; i < DTTiratori.Rows.Count; i++)
                        {
                            lspaSquIsc[i].Content = DTTiratori.Rows[i]["Progressivo"].ToString().Trim();
                            lspaSquRei[i].Content = DTTiratori.Rows[i]["Reiscrizione"].ToString().Trim();
                            lspaSquNome[i].Content = DTTiratori.Rows[i]["Cognome_Nome"].ToString().Trim();
                            tspaSquBuoni[i].Text = DTTiratori.Rows[i]["Buoni"].ToString().Trim();
                            lSpaBatteria.Content = DTTiratori.Rows[i]["Batteria"].ToString().Trim();
                        }
                    }
                }
            }
        }

        private void spaSquIn_Checked(object sender, RoutedEventArgs e)
        {
            // Checking this option sets the series code to SP; unchecking it sets SD. The other
            // option mirrors this.
            if (spaSquIn.IsChecked == true)
                tSpaSerie.Text = "SP";
            else
                tSpaSerie.Text = "SD";
        }

        private void spaSquOff_Checked(object sender, RoutedEventArgs e)
        {
            // Checking this option sets the series code to SD; unchecking it sets SP.
            if (spaSquOff.IsChecked == true)
                tSpaSerie.Text = "SD";
            else
                tSpaSerie.Text = "SP";
        }

        private void bspaCreaSquadra_Click(object sender, RoutedEventArgs e)
        {
            //Chiama la prossima procedura
            _01_CreaSquadraShootOffSquadre();
        }

        private void dgClassificaSquadre_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Adds the shooters of the double-clicked team to the first free slots. It acts only when
        /// the click lands on an element inside a DataGridCell and exactly one row is selected.
        /// </summary>
        private void dgClassificaSquadre_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = e.MouseDevice.DirectlyOver;
            if (item != null && item is FrameworkElement)
            {
                if ((item as FrameworkElement).Parent is DataGridCell)
                {
                    var dataGrid = sender as DataGrid;
                    if(dataGrid!=null && dataGrid.SelectedItems != null && dataGrid.SelectedItems.Count == 1)
                    {
                        var rowView = dataGrid.SelectedItem as DataRowView;
                        {
                            if(rowView != null)
                            {
                                DataRow dr = rowView.Row;
                                // Column 1 of the ranking row holds the team name. A blank name
                                // sends control to the first branch, a filled one to the second.
                                string nomesquadra = dr.ItemArray[1].ToString().Trim();
                                if (nomesquadra.Trim() == "")
                                {
                                    var dataview = dataGrid.ItemsSource as System.Data.DataView;

                                    if (dataview != null)
                                    {
                                        int i = dataGrid.SelectedIndex;
                                        string name = null;
                                        // Searches forward from the selected row for the first row
                                        // with a team name. For example, if rows 3 and 4 are blank
                                        // and row 5 is "X", a click on row 3 uses "X". If none is
                                        // found, the name stays empty.
                                        for (int j = i; j < dataGrid.Items.Count; j++)
                                        {
                                            string sqnome = dataview[j].Row.ItemArray[1].ToString().Trim();
                                            if (sqnome != "")
                                            {
                                                name = sqnome;
                                                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                                                break;
                                            }
                                        }
                                        if (name != null)
                                        {
                                            nomesquadra = name;
                                        }
                                    }
                                    // The first slot with an empty name is where filling starts.
                                    // If all eight are filled, indice stays 0 and slot 0 onward
                                    // gets overwritten.
                                    int indice = 0;
                                    for (int j = 0; j < 8; j++)
                                    {
                                        if (lspaSquNome[j].Content.ToString().Trim() == "")
                                        {
                                            indice = j;
                                            break;
                                        }
                                    }

                                    // Selects only that team's members whose series '1' Pettorale
                                    // equals the Pettorale of the clicked row, ordered by
                                    // category.
                                    string xStrSql = "SELECT PROGRESSIVO, REISCRIZIONE, COGNOME_NOME FROM gestgaredb.ISCRIZIONI a WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND SQUADRA='" + MainWindow._controller.Safe(nomesquadra) + @"' 
                                and  (select Pettorale from gestgaredb.batterie b, gestgaredb.batterie_posizione c where 
                                a.idgara = b.idgara and b.id = c.idbatteria and b.Serie = '1' and a.progressivo = c.progressivo and a.REiscrizione = c.Reiscrizione) = " + dr["Pettorale"].ToString().Trim() + @"
                                ORDER BY CATEGORIA";
                                    DataTable DT = MainWindow._controller.EseguiQuery(xStrSql);
                                    if (DT.Rows.Count > 0)
                                    {
                                        // Appends the members to consecutive slots and stops once
                                        // slot 7 is filled. The Buoni boxes are not touched here.
                                        for (int i = 0; i < DT.Rows.Count; i++)
                                        {
                                            lspaSquIsc[indice].Content = DT.Rows[i][0].ToString();
                                            lspaSquRei[indice].Content = DT.Rows[i][1].ToString();
                                            lspaSquNome[indice].Content = DT.Rows[i][2].ToString();
                                            indice++;
                                            if (indice >= 8) break;

                                        }
                                    }
                                }
                                else //Caso di squadra a serie-squadre già completa (ad es. per completare dati del DJ. Prendo l'intera la squadra
                                {
                                    // A named team row takes the whole team with no Pettorale
                                    // filter, appended from the first empty slot in the same way.
                                    int indice = 0;
                                    for (int j = 0; j < 8; j++)
                                    {
                                        if (lspaSquNome[j].Content.ToString().Trim() == "")
                                        {
                                            indice = j;
                                            break;
                                        }
                                    }

                                    // Same member query without the series '1' Pettorale subquery,
                                    // so every entry with that team name is returned.
                                    string xStrSql = "SELECT PROGRESSIVO, REISCRIZIONE, COGNOME_NOME FROM ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND SQUADRA='" + MainWindow._controller.Safe(nomesquadra) + "' ORDER BY CATEGORIA";
                                    DataTable DT = MainWindow._controller.EseguiQuery(xStrSql);
                                    if (DT.Rows.Count > 0)
                                    {
                                        for (int i = 0; i < DT.Rows.Count; i++)
                                        {
                                            lspaSquIsc[indice].Content = DT.Rows[i][0].ToString();
                                            lspaSquRei[indice].Content = DT.Rows[i][1].ToString();
                                            lspaSquNome[indice].Content = DT.Rows[i][2].ToString();
                                            indice++;
                                            if (indice >= 8) break;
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
        /// Resets the slots together with the field and team boxes, then puts the cursor in the
        /// field box for a new entry.
        /// </summary>
        private void bspaSquCancella_Click(object sender, RoutedEventArgs e)
        {
            SpaSquadreClear();
            tSpaCampo.Text = "";
            tSpaSquadra.Text = "";
            tSpaCampo.Focus();
        }

        /// <summary>
        /// Saves the hits typed in the slots as shoot-off results for the team in tSpaSquadra,
        /// through _06C012_ScriviRisultati.
        /// </summary>
        private void bspaSquScrivi_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int xSorteggioNumeroSquadra = 0, xSorteggioNumeroPiattelli = 0, xNskzer = 0, xTotpia = 0, xTotpJump = 0, cs = 0, i = 0, p, xgiorno;
                int npro;
                string xPiattelli = "";
                string xPiattelliJump = "";

                xBool = int.TryParse(tSpaSquadra.Text.ToString(), out xSorteggioNumeroSquadra);
                // A missing or non-numeric team number parses to 0 and stops the save before
                // anything is written.
                if (xSorteggioNumeroSquadra == 0)
                {
                    MessageBox.Show("Numero Squadra Non Inserito o Squadra non Creata");
                    return;
                }
                // campoInt maps the field text to its number for this race. A result of 0 only
                // warns; the save goes on with field 0.
                int xSorteggioNumeroCampoFisico = MainWindow._controller.campoInt(MainWindow.glo.idgara, tSpaCampo.Text);
                if (xSorteggioNumeroCampoFisico == 0)
                {
                    MessageBox.Show("campo non previsto nella gara");
                }
                xgiorno = MainWindow.glo.giorno;
                // Day values below 1 are stored as day 1.
                if (xgiorno < 1) xgiorno = 1;
                DataTable xDatiKZERO = new DataTable();
                // The first row is added before any column exists; columns added later extend that
                // row. Race-level values are set only on row 0.
                xDatiKZERO.Rows.Add();
                xDatiKZERO.Columns.Add("IdGara", typeof(int));
                xDatiKZERO.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                xDatiKZERO.Columns.Add("Anno", typeof(int));
                // Year is taken from the lAnno label content, not from the global year.
                xDatiKZERO.Rows[0]["Anno"] = lAnno.Content;
                xDatiKZERO.Columns.Add("Gara", typeof(int));
                xDatiKZERO.Rows[0]["Gara"] = MainWindow.glo.gara;
                xDatiKZERO.Columns.Add("Campo", typeof(int));
                xDatiKZERO.Rows[0]["campo"] = xSorteggioNumeroCampoFisico;
                xDatiKZERO.Columns.Add("Giorno", typeof(int));
                xDatiKZERO.Rows[0]["Giorno"] = xgiorno;
                xDatiKZERO.Columns.Add("Squadra", typeof(int));
                xDatiKZERO.Rows[0]["Squadra"] = xSorteggioNumeroSquadra;
                xDatiKZERO.Columns.Add("Descrizione", typeof(string));
                xDatiKZERO.Rows[0]["Descrizione"] = "SQUADS SHOOT-OFF ";
                xDatiKZERO.Columns.Add("Serie", typeof(string));
                xDatiKZERO.Rows[0]["Serie"] = tSpaSerie.Text;
                xDatiKZERO.Columns.Add("NComponenti", typeof(int));
                // Component count and targets per series are fixed at 8 and 25 for this shoot-off.
                xDatiKZERO.Rows[0]["NComponenti"] = 8;
                xDatiKZERO.Columns.Add("PiattelliSerie", typeof(int));
                xDatiKZERO.Rows[0]["PiattelliSerie"] = 25;
                xDatiKZERO.Columns.Add("Progressivo", typeof(int));
                xDatiKZERO.Columns.Add("Reiscrizione", typeof(string));
                xDatiKZERO.Columns.Add("Posizione", typeof(int));
                xDatiKZERO.Columns.Add("Pettorale", typeof(int));
                xDatiKZERO.Columns.Add("Buoni", typeof(int));
                xDatiKZERO.Columns.Add("Zeri", typeof(int));
                xDatiKZERO.Columns.Add("Piattelli", typeof(string));
                xDatiKZERO.Columns.Add("Piattelli2", typeof(string));


                // riga counts written shooters. Row 0 already exists, so a row is added only from
                // the second shooter on. For example, if slots 0 and 2 are filled, slot 0 uses row
                // 0 and slot 2 adds row 1.
                int riga = -1;
                for (int k = 0; k < componentiBatteria; k++)
                {
                    npro = 0;
                    xBool = int.TryParse(lspaSquIsc[k].Content.ToString(), out npro);
                    // Slots whose entry number is not a positive integer are skipped entirely.
                    if (npro > 0)
                    {
                        riga++;
                        if (riga > 0)
                            xDatiKZERO.Rows.Add();
                        xNskzer = 0;
                        xTotpia = 0;
                        xTotpJump = 0;
                        // Pettorale and Posizione follow the slot index, not the written count.
                        // Slot 2 gets position 3 even if slot 1 was empty.
                        p = k + 1; //Pettorale
                        xDatiKZERO.Rows[riga]["Posizione"] = (k + 1).ToString();
                        xDatiKZERO.Rows[riga]["Pettorale"] = p;
                        xDatiKZERO.Rows[riga]["Progressivo"] = npro;
                        xDatiKZERO.Rows[riga]["Reiscrizione"] = lspaSquRei[k].Content;


                        xPiattelli = "";
                        xPiattelliJump = "";
                        var tPos = tspaSquBuoni[k].Text; //Ho solo i buoni, la somma degli zeri è per la batteria
                        // Only the hit total is known, so the target string is that many '1'
                        // characters. For example, 23 gives twenty-three '1's, Zeri 0 and an empty
                        // second string.
                        cs = MainWindow._controller.CValiInt(tPos);
                        for (int w = 0; w < cs; w++)
                            xPiattelli = xPiattelli + "1";

                        xDatiKZERO.Rows[riga]["Buoni"] = cs;
                        xDatiKZERO.Rows[riga]["Zeri"] = 0;
                        xDatiKZERO.Rows[riga]["Piattelli"] = xPiattelli;
                        xDatiKZERO.Rows[riga]["Piattelli2"] = xPiattelliJump;
                    }
                }
                // Rows after the first carry no race-level values, only the per-shooter columns.
                xBool = MainWindow._controller._06C012_ScriviRisultati(xDatiKZERO);
                if (xBool)
                {
                    MessageBox.Show("Memorizzazione completata");
                    string messaggio = "";
                    if (MainWindow.glo.centralinaAttiva)
                    {
                        // After a successful save, the result is also sent through multipull when
                        // a device is active and centralinaInUso is "EP".
                        if (MainWindow.glo.centralinaInUso == "EP")
                            multipull.inviaRisultatoMultipull(MainWindow.glo.idgara, MainWindow.glo.gara, MainWindow.glo.giorniDiGara, xSorteggioNumeroSquadra, tSerie.Text, ref messaggio);
                    }
                }
            }
            catch (IOException ex)
            {
                // Only IOException is caught here; it is logged under the race id.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_01_ScriviRisultati", ex.Message);
            }
        }

        /// <summary>
        /// Prints the final results. It stages a header row, reads its id and starts the print
        /// program.
        /// </summary>
        private void bFinalResults_Click(object sender, RoutedEventArgs e)
        {
            string pTipoStampa = MainWindow.glo.tipoStampa;

            // The header description is "anno-gara", for example "2024-3" for year 2024 and race
            // 3.
            string xStrSql = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values ('" + MainWindow.glo.anno.ToString().Trim() + "-" + MainWindow.glo.gara.ToString().Trim() + "','finalresults8med')";
            bool xBool = MainWindow._controller.EseguiQueryGenerica(xStrSql);
            // Reads the highest stampetestata id, taken as the header row just inserted.
            DataTable DT = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1");
            Process rprocess = new Process();
            string fprg = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logoFile = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            rprocess.StartInfo.FileName = fprg;
            // The argument is "id|report|logo||tipoStampa|group". The report is finalresultsmx8med
            // when mixedTeam is 1, otherwise finalresults8med.
            byte[] enctxt = System.Text.Encoding.UTF8.GetBytes(DT.Rows[0][0].ToString().Trim() + "|" + (MainWindow.glo.mixedTeam == 1 ? "finalresultsmx8med" : "finalresults8med") +
                "|" + logoFile + "||" + pTipoStampa + "|" + tGruppo.Text);
            rprocess.StartInfo.Arguments = Convert.ToBase64String(enctxt);
            rprocess.Start();
            // Shown right after the print process starts, without waiting for it to finish.
            MessageBox.Show("Elaborazione completata");
        }

        private void tSpaSquadra_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reloads the ISSF team for the series whose button is yellow and refreshes the grid.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;

            // Compares against the shared Brushes.Yellow instance. If no button matches, i ends at
            // vnFasi_c and the series number becomes vnFasi_c+1.
            for(i = 0; i < vnFasi_c; i++)
            {
                if(bSerieIssf[i].Background == Brushes.Yellow)
                {
                    break;
                }
            }
            // The series key is the identifier text plus the 1-based index; a yellow button at
            // index 1 gives identifier + "2".
            string xPassaggioSerie = tIdentificativo.Text.ToString() + (i + 1).ToString();
            _001_aggiornaPulsantiIssf(i + 1);
            _044_LeggiSquadraISSF(xPassaggioSerie);
            var DT = ConvertDataGridToDataTable(dgISSF);
            _049_AggiornaDTISSF(DT);
        }

        /// <summary>
        /// Prints the score sheet of the current shoot-off team. It stages one header row and one
        /// stamperiga row per sheet line, then starts the print program.
        /// </summary>
        private void bspaStatino_Click(object sender, RoutedEventArgs e)
        {
            var pTipoStampa = MainWindow.glo.tipoStampa;

            // An empty team box returns silently; non-numeric text shows a message.
            if (tSpaSquadra.Text.Trim() == "") return;
            int xSquadra;
            bool risultato = int.TryParse(tSpaSquadra.Text, out xSquadra);
            if (!risultato)
            {
                MessageBox.Show("Numero Squadra Non Inserito o Squadra non Creata");
                return;
            }

            string xStrSql = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Statino','statino')";
            bool xBool = MainWindow._controller.EseguiQueryGenerica(xStrSql);
            // The newest header id links the rows inserted below to this print job.
            DataTable DTTESTASTA = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");


            // Passing the same team as both bounds limits the sheet to that one team in the chosen
            // series.
            var DT = MainWindow._controller._07_StatinoPerSquadra(
                MainWindow.glo.anno, MainWindow.glo.gara, xSquadra, xSquadra, tSpaSerie.Text);
            string xStringaPosizioni = "";
            string xCommento = "";
            string xPrecSqPart = "";
            int xStampanti = 0;
            for (int i = 0; i < DT.Rows.Count; i++)
            {
                // The group counter goes up whenever column 3 or 4 differs from the previous row.
                // For example, column 3 values A, A, B give groups 1, 1, 2.
                if (DT.Rows[i][3].ToString().Trim() != xStringaPosizioni || DT.Rows[i][4].ToString().Trim() != xPrecSqPart)
                {
                    xStampanti++;
                    xStringaPosizioni = DT.Rows[i][3].ToString().Trim();
                    xPrecSqPart = DT.Rows[i][4].ToString().Trim();
                }
                string xWrite7 = "";
                xWrite7 = MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                for (int j = 0; j < 8; j++)
                {
                    // Each line starts with year and race, then columns 0–7; column 0 is cut to
                    // its first 10 characters.
                    xWrite7 = xWrite7 + (j == 0 ? DT.Rows[i][j].ToString().Trim().Substring(0,10) : DT.Rows[i][j].ToString().Trim()) + "|";
                }

                // Each character of column 8 becomes its own field, padded with " |" up to 25
                // fields. For example, "1101" gives four fields followed by 21 blanks. A longer
                // string is written in full with no padding.
                for (int j = 0; j < DT.Rows[i][8].ToString().Trim().Length; j++)
                {
                    xWrite7 = xWrite7 + DT.Rows[i][8].ToString().Trim().Substring(j, 1) + "|";
                }
                for (int j = DT.Rows[i][8].ToString().Trim().Length; j < 25; j++)
                {
                    xWrite7 = xWrite7 + " |";
                }
                // In columns 9 and 10 a value of "0" is written as an empty field.
                if (DT.Rows[i][9].ToString().Trim() == "0") xCommento = ""; else xCommento = DT.Rows[i][9].ToString().Trim();
                xWrite7 = xWrite7 + xCommento + "|";
                if (DT.Rows[i][10].ToString().Trim() == "0") xCommento = ""; else xCommento = DT.Rows[i][10].ToString().Trim();
                // An empty field comes before the group number, which ends the line.
                xWrite7 = xWrite7 + xCommento + "||" + xStampanti.ToString().Trim() + "|";
                // The row index i keeps the lines in DataTable order under the header id.
                xStrSql = " insert into gestgaredb.stamperiga values (" + DTTESTASTA.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + MainWindow._controller.Safe(xWrite7)  + "')";
                xBool = MainWindow._controller.EseguiQueryGenerica(xStrSql);
            }
            Process rprocess = new Process();
            string fprg = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logoFile = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            rprocess.StartInfo.FileName = fprg;
            // The argument is "id|report|logo||tipoStampa"; the report is statinomed for the
            // Mediterranean Games, otherwise statino.
            byte[] enctxt = System.Text.Encoding.UTF8.GetBytes(DTTESTASTA.Rows[0][0].ToString().Trim() + "|" +
                (MainWindow.glo.GiochiMediterraneo ? "statinomed" : "statino") + "|" + logoFile + "||" + pTipoStampa);
            rprocess.StartInfo.Arguments = Convert.ToBase64String(enctxt);
            rprocess.Start();
        }
    }
}
