/*
 * Handles the ISSF squad part of the results page: it deletes a squad's series, loads one squad
 * into the compact finals grid, and produces printouts such as the squad sheet, start list, bibs
 * and blank score sheets. Loading a squad reads the final's definition, builds the grid through
 * _31_DefinisceControlliISSFc and fills it from BATTERIE and BATTERIE_POSIZIONE. The load also
 * fills the class arrays vPro_c, vRei_c and the counts vnTiratori_c and vnFasi_c, and deleting and
 * squad printing read them back, so they act on the last squad loaded. Printouts write rows to
 * work tables keyed by a new header id. They then start the external print program, whose path
 * comes from gestgarecstampe.ini, passing it a pipe-separated argument string encoded as UTF-8 and
 * then Base64.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;

using System.Windows;

using System.Windows.Controls;
using System.Windows.Input;

namespace GestGareC_View
{
    public partial class Risultati : Page
    {
        void _37_CalcolaClassificaMixedTeamc(int fase)
        {

        }

        private void tOrarioISSFc_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Deletes every series of the squad shown in tSquadraISSFc for the current identifier and
        /// resets the final fees of that squad's shooters. The shooter list comes from vPro_c and
        /// vRei_c, so it is the one filled by the last _325_LeggiSquadraISSFc load.
        /// </summary>
        private void bElimina_c_Click(object sender, RoutedEventArgs e)
        {
            int squadra;
            // Empty or non-numeric text makes TryParse leave squadra at 0, which the next check
            // turns into the "nothing to delete" message.
            xBool = int.TryParse(tSquadraISSFc.Text.ToString(), out squadra);
            if (squadra == 0)
            {
                MessageBox.Show("Non esiste squadra da eliminare");
                return;
            }
            MessageBoxResult result = MessageBox.Show("Vuoi ELIMINARE tutte le batterie ISSF e i risultati inseriti per il gruppo ISSF ?", "ELIMINA ISSF", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No) return;
            // LIKE with the identifier as a prefix picks up all series of the squad, e.g.
            // identifier "J" matches "J1" and "J2".
            string sqlString = "select batterie.id from batterie where IdGara=" + MainWindow.glo.idgara.ToString() + " AND SQUADRA=" + squadra.ToString()
            +          " AND SERIE LIKE '" + MainWindow._controller.Safe(Convert.ToString(lIdentificativo.Content)) + "%'";
            DataTable dt = MainWindow._controller.EseguiQuery(sqlString);
            if (dt.Rows.Count > 0)
            {
                for (int l = 0; l < dt.Rows.Count; l++)
                {
                    // The position rows of a battery are deleted before the battery row itself, so
                    // no BATTERIE_POSIZIONE row is left pointing at a removed battery.
                    sqlString = "DELETE FROM BATTERIE_POSIZIONE WHERE IDBATTERIA=" + dt.Rows[l][0]?.ToString();
                    MainWindow._controller.EseguiQueryGenerica(sqlString);
                    sqlString = "DELETE FROM BATTERIE WHERE ID=" + dt.Rows[l]["Id"]?.ToString();
                    MainWindow._controller.EseguiQueryGenerica(sqlString);
                }
            }
            // aggiorno importi N.6 di iscrizioni
            for (int l = 0; l < vnTiratori_c; l++)
            {
                // Slots whose entry number is 0 hold no shooter and are skipped; the others get
                // IMPORTO_FINALI set to 0 by entry number and re-entry code.
                if (vPro_c[l, 0] > 0)
                {
                    sqlString = "UPDATE ISCRIZIONI set IMPORTO_FINALI=0 where IdGara=" + MainWindow.glo.idgara.ToString() + " AND PROGRESSIVO=" + vPro_c[l, 0].ToString() + " AND REISCRIZIONE='" + MainWindow._controller.Safe(Convert.ToString(vRei_c[l])) + "'";
                    MainWindow._controller.EseguiQueryGenerica(sqlString);
                }
            }
            // After deleting, the squad fields are cleared, the first tab is shown again and the
            // list of existing squads is reread so the removed squad disappears.
            tSquadraISSFc.Text = "";
            tBatteriaISSFc.Text = "";
            tCampoISSFc.Text = "";
            tab.SelectedIndex = 0;
            _321_LeggiSquadreEsistentiISSF();
        }

        private void bMixedTeam_Click(object sender, RoutedEventArgs e)
        {

        }

        private void listMixedTeam_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void listMixedTeam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Switches tab2 to the page tagged "spareggiosquadre"; if no page carries that tag the
        /// selection stays as it was.
        /// </summary>
        private void bSpareggioSquadre_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in tab2.Items)
            {
                TabItem ti = item as TabItem;
                if (ti != null && ti.Tag?.ToString() == "spareggiosquadre")
                {
                    tab2.SelectedItem = ti;
                    break;
                }
            }
        }

        private void bCreaSpareggio_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Normalises the typed time through CheckOra when the field loses focus, so the value
        /// saved later has the controller's time format.
        /// </summary>
        private void tOrarioISSFc_LostFocus(object sender, RoutedEventArgs e)
        {
            tOrarioISSFc.Text = MainWindow._controller.CheckOra(tOrarioISSFc.Text);
        }

        private void bFinaleLibera_Click(object sender, RoutedEventArgs e)
        {
            _30_creaFinaleLiberaISSFc("J");
        }

        private void listSquadreISSF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void listSquadreISSF_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void chTrofeo_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void DgSquadreISSFEsistenti_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens a squad from the existing-squads grid when the mouse is released on a cell. Column
        /// 0 gives the squad number, column 1 the series identifier, column 3 the description and
        /// column 4 the number of members.
        /// </summary>
        private void DgSquadreISSFEsistenti_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                IInputElement originalElement;
                originalElement = e.MouseDevice.DirectlyOver;
                if (originalElement != null && originalElement is FrameworkElement)
                {
                    // Clicks on headers, scroll bars or empty grid space have no DataGridCell
                    // parent and are ignored.
                    if (((FrameworkElement)originalElement).Parent is DataGridCell)
                    {
                        DataGrid grid = sender as DataGrid;
                        // The squad is opened only when exactly one row is selected; a multiple
                        // selection does nothing.
                        if (grid != null && grid.SelectedItems != null && grid.SelectedItems.Count == 1)
                        {
                            DataRowView rowview = grid.SelectedItem as DataRowView;
                            if (rowview != null)
                            {
                                DataRow row = rowview.Row;
                                int squadra = Convert.ToInt32(row.ItemArray[0].ToString().Trim());
                                string serie = row.ItemArray[1].ToString().Trim();
                                int nComponenti = Convert.ToInt32(row.ItemArray[4].ToString().Trim());
                                _325_LeggiSquadraISSFc(squadra, serie, nComponenti, row.ItemArray[3].ToString().Trim());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A cell that does not convert to a number throws in Convert.ToInt32; the error is
                // written to the log rather than shown to the user.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "DgSquadreISSFEsistenti_MouseUp", ex.Message);
            }
        }

        /// <summary>
        /// Loads one squad into the compact finals grid. It sets the header fields, reads the
        /// final's phases and builds the controls, then locks every cell. Each stored series then
        /// fills one grid row, which unlocks only the cells that have data. Row totals and the
        /// ranking are computed at the end, and the "FinaliCompatto" tab is shown.
        /// </summary>
        void _325_LeggiSquadraISSFc(int squadra, string serie, int nComponenti, string descrizione)
        {
            string sqlstring = "";
            _312_rimuoveControlli(false);

            tBatteriaISSFc.Text = "";
            tDescrizioneISSFc.Text = descrizione;
            tCampoISSFc.Text = "";
            tSquadraISSFc.Text = squadra.ToString();
            tFasec.Text = "1";
            string ident = serie;
            lIdentificativo.Content = ident;
            // The trophy box is checked only for identifier "L". The label keeps "L", but the
            // final definition is looked up as "J", so both use the same phase layout.
            if (ident == "L") chTrofeo.IsChecked = true; else chTrofeo.IsChecked = false;
            tNComponentiSquadra.Text = nComponenti.ToString();
            if (ident == "L") ident = "J";
            string QuerySql = "SELECT * FROM FINALI, FINALIFASI WHERE FINALI.CODICE=FINALIFASI.CODICEFINALE  AND IDENTIFICATIVO='" + MainWindow._controller.Safe(ident) + "' AND SPECIALITA = '" + MainWindow.glo.specialita + "' ORDER BY FINALIFASI.FASE";
            DataTable dt = MainWindow._controller.EseguiQuery(QuerySql);
            if (dt.Rows.Count > 0)
            {
                xBool = int.TryParse(dt.Rows[0]["NTiratori"].ToString(), out vnTiratori_c);
                xBool = int.TryParse(dt.Rows[0]["NStep"].ToString(), out vnFasi_c);
                // A zero shooter count or phase count, including one that failed to parse, stops
                // the load before any control is built. The header fields set above stay filled.
                if (vnTiratori_c == 0 | vnFasi_c == 0)
                {
                    MessageBox.Show("Errore nella definizione della fase");
                    return;
                }
                _31_DefinisceControlliISSFc(vnTiratori_c, vnFasi_c, false);
                // Each row of the join, ordered by FASE, gives phase l its target count
                // (Piattelli) and the number of shooters to exclude, and the count is shown in
                // that phase's label.
                for (int l = 0; l < dt.Rows.Count; l++)
                {
                    vFasi_c[l] = Convert.ToInt32(dt.Rows[l]["Piattelli"].ToString());
                    vEscludere_c[l] = Convert.ToInt32(dt.Rows[l]["TiratoridaEscludere"].ToString());
                    lPiattelli_c[l].Content = vFasi_c[l];
                }
            }
            // Clear batterie
            _30_ClearFinalec();
            // Every cell starts blue, disabled and empty; only cells matched to a stored series
            // are turned white and enabled below, so phases without a series stay locked.
            for (int t = 0; t < vnFasi_c; t++)
            {
                for (int y = 0; y < vnTiratori_c; y++)
                {
                    tRisultati_c[t, y].Background = System.Windows.Media.Brushes.Blue;
                    tRisultati_c[t, y].IsEnabled = false;
                    tRisultati_c[t, y].Text = "";
                }
            }
            // estraggo ogni riga delle batterie, carico le posizioni e riassegno alle variabili di classe
            DataTable dtResult = new DataTable();
            int progre = 0;
            // Ordering by SERIE makes the row index m follow the series, e.g. "J1" becomes grid
            // row 0 and "J2" row 1.
            string batt = "SELECT * FROM BATTERIE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND SQUADRA=" + squadra.ToString()
            + " AND SERIE LIKE '" + MainWindow._controller.Safe(serie) + "%' ORDER BY SERIE";
            DataTable dtBatterie = MainWindow._controller.EseguiQuery(batt);
            if (dtBatterie.Rows.Count > 0)
            {
                // Battery, field and time shown in the header are taken from the first series
                // only.
                tBatteriaISSFc.Text = dtBatterie.Rows[0]["Batteria"].ToString();
                tCampoISSFc.Text = MainWindow._controller.campoStri(MainWindow.glo.idgara, Convert.ToInt32(dtBatterie.Rows[0]["Campo"].ToString()));
                tOrarioISSFc.Text = dtBatterie.Rows[0]["Orario"].ToString();
                tFasec.Text = "1";
                for (int m = 0; m < dtBatterie.Rows.Count; m++)
                {
                    string QuerySqlBatt = "SELECT * FROM BATTERIE_POSIZIONE, ISCRIZIONI WHERE IDBATTERIA=" + dtBatterie.Rows[m]["Id"]?.ToString() + " AND ISCRIZIONI.IDGARA=" + MainWindow.glo.idgara.ToString()
                        + " AND ISCRIZIONI.PROGRESSIVO=BATTERIE_POSIZIONE.PROGRESSIVO AND ISCRIZIONI.REISCRIZIONE=BATTERIE_POSIZIONE.REISCRIZIONE";
                    DataTable dt1 = MainWindow._controller.EseguiQuery(QuerySqlBatt);
                    if (dt1.Rows.Count > 0)
                    {
                        for (int l = 0; l < dt1.Rows.Count; l++)
                        {
                            // Posizione is 1-based while the slot arrays are 0-based, so position
                            // 3 fills slot 2.
                            progre = Convert.ToInt32(dt1.Rows[l]["Posizione"]);
                            // The first series fixes the slot layout: name, final fee, entry
                            // number, re-entry code, and the first-series position in column 1 of
                            // vPro_c.
                            if (m == 0) // assegno il nominativo alla lista
                            {
                                lNomi_c[progre - 1].Content = dt1.Rows[l]["Cognome_Nome"].ToString();
                                tImporto_c[progre - 1].Text = dt1.Rows[l]["Importo_Finali"].ToString().Trim();
                                vPro_c[(progre - 1), 0] = Convert.ToInt32(dt1.Rows[l]["Progressivo"]);
                                vRei_c[(progre - 1)] = dt1.Rows[l]["Reiscrizione"].ToString();
                                vPro_c[(progre - 1), 1] = progre;
                            }
                            // For the first series the grid column is simply the position slot;
                            // later series replace it below with the slot found by entry number.
                            int prog = progre - 1;
                            if (m > 0)
                            {
                                for (int qq = 0; qq < vnTiratori_c; qq++)
                                {
                                    // Later series can list shooters at different positions, so
                                    // the shooter is matched by entry number against the
                                    // first-series layout to find the grid column; every slot
                                    // of the grid is searched.
                                    if (vPro_c[qq, 0] == Convert.ToInt32(dt1.Rows[l]["Progressivo"])) prog = qq;
                                }
                                // Column 2 of vPro_c takes the shooter's position in a later
                                // series; with several later series the last one read is kept.
                                vPro_c[prog, 2] = progre;
                            }
                            // A score of 0, or one that does not parse, leaves the cell empty
                            // instead of showing 0, but the cell is still enabled.
                            Int32 buoni = 0;
                            xBool = Int32.TryParse(dt1.Rows[l]["Buoni"].ToString(), out buoni);
                            if (buoni > 0)
                            {
                                tRisultati_c[m, prog].Text = buoni.ToString();
                            }
                            else { tRisultati_c[m, prog].Text = ""; }
                            tRisultati_c[m, prog].Background = System.Windows.Media.Brushes.White;
                            tRisultati_c[m, prog].IsEnabled = true;
                        }
                    }
                }
                // Row totals are computed for every slot before the ranking, which starts from the
                // last phase.
                for (int g = 0; g < vnTiratori_c; g++) _315_totaleRiga(g);
                _37_CalcolaClassificaISSFc(vnFasi_c); // calcolo la classifica a partire dalla fase finale
            }
            //// visualizzo il tabItem ed i suoi figli
            foreach (var item in tab.Items)
            {
                TabItem ti = item as TabItem;
                if (ti != null && ti.Tag?.ToString() == "FinaliCompatto")
                {
                    tab.SelectedItem = ti;
                    break;
                }
            }
        }

        /// <summary>
        /// Prints the sheet of the loaded squad. It clears APPOSORTEGGIO and writes one row per
        /// slot, then starts the print program with the "statinoa8" report for the current year and
        /// competition.
        /// </summary>
        private void bStampaSquadraISSFc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string StringaSQlSorteggio = "";
                // APPOSORTEGGIO is emptied first so the printout holds only this squad's rows.
                MainWindow._controller.EseguiQueryGenerica("DELETE FROM APPOSORTEGGIO");
                for (int l = 0; l < vnTiratori_c; l++)
                {
                    int nsorteggio;
                    // The squad number is stored as NSORTEGGIO; text that does not parse is stored
                    // as 0.
                    xBool = int.TryParse(tSquadraISSFc.Text, out nsorteggio);
                    int campo;
                    xBool = int.TryParse(tCampoISSFc.Text, out campo);
                    // Each row carries the 1-based slot number as POS, the shooter name as
                    // TIRATORE, the squad description as TESSERA and the field text as CAT.
                    StringaSQlSorteggio = "INSERT INTO APPOSORTEGGIO (ANNO, GARA, NSORTEGGIO, POS, TIRATORE, TESSERA, CAT) VALUES (" + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", " + nsorteggio.ToString() + ", '" + (l + 1).ToString() +
                         "', '" + MainWindow._controller.Safe(lNomi_c[l].Content.ToString().Trim()) + "', '" + MainWindow._controller.Safe(tDescrizioneISSFc.Text.ToString().Trim()) + "', '" + MainWindow._controller.Safe(tCampoISSFc.Text) + "')";
                    MainWindow._controller.EseguiQueryGenerica(StringaSQlSorteggio);
                }
                // The wait cursor covers the process start and is restored to the arrow afterwards
                // and in the IOException branch.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                string tipoStampa = MainWindow.glo.tipoStampa;
                Process process = new Process();
                string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                process.StartInfo.FileName = path;
                // The arguments are "0", the report name, year, competition and print type,
                // separated by pipes; the print program receives them Base64-encoded.
                byte[] stringaToByte = System.Text.Encoding.UTF8.GetBytes("0|statinoa8|" + MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString() + "|" + tipoStampa);
                process.StartInfo.Arguments = Convert.ToBase64String(stringaToByte);
                process.Start();
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (IOException ioe)
            {
                // I/O errors, such as a failure starting the print program, are logged under the
                // competition number.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.gara, "Risultati", "bStampaSquadraISSFc_Click", ioe.Message);
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
            catch ( Exception)
            {
                // Any other failure, e.g. a slot label with no content, is reported as a wrong
                // number of shooters.
                MessageBox.Show("Numero dei Tiratori errato");
            }
        }
        /// <summary>
        /// Builds the start list in two sections under one print header. Section "A" has one row
        /// per time slot with the squad on each field. Section "B" has one row per shooter with
        /// series-1 result and total. Section B is also stored as a new version, whose number goes
        /// up when its rows differ from the last stored version. Then the print program starts.
        /// </summary>
        private void bStartList_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            //Pettorali per il campo
            string statement = "select Orario, group_concat(Campo order by Campo separator '|') 'Campo' ,\r\n" +
            "            group_concat(Squadra order by Campo separator '|') 'Squadra' \r\n" +
            "            from gestgaredb.batterie where Anno = " + MainWindow.glo.anno.ToString() + " and Gara =  " + MainWindow.glo.gara.ToString() + "  and Serie = '" + MainWindow._controller.Safe(tIdentificativo.Text) + "1' \r\n" +
            "            group by Orario\r\n" +
            "            order by Orario";

            DataTable dtPerCampo = MainWindow._controller.EseguiQuery(statement);
            DataTable dtPerCampoG = new DataTable();
            if (dtPerCampo.Rows.Count > 0)
            {
                // The field columns come from the time slot with the most fields; a field that
                // slot lacks gets its column when another slot uses it.
                string[] campi = dtPerCampo.Rows[0][1].ToString().Trim().Split(new char[] { '|' });
                for (int i = 1; i < dtPerCampo.Rows.Count; i++)
                {
                    string[] altri = dtPerCampo.Rows[i][1].ToString().Trim().Split(new char[] { '|' });
                    // Keeps the longest field list; with slots "1|2" and "1|2|3", the columns
                    // become 1, 2 and 3.
                    if (altri.Length > campi.Length) campi = altri;
                }

                DataTable dtCampi = new DataTable();
                // The first column is named "Campo" but holds the time slot; the next columns are
                // named after field numbers.
                dtCampi.Columns.Add("Campo");
                for (int i = 0; i < campi.Length; i++)
                {
                    dtCampi.Columns.Add(campi[i]);
                }
                for (int i = 0; i < dtPerCampo.Rows.Count; i++)
                {
                    string[] campisq = dtPerCampo.Rows[i][2].ToString().Trim().Split(new char[] { '|' });
                    string[] campiRiga = dtPerCampo.Rows[i][1].ToString().Trim().Split(new char[] { '|' });
                    for (int j = 0; j < campiRiga.Length; j++)
                    {
                        // A field missing from the longest list gets its own column when a later
                        // slot uses it.
                        if (!dtCampi.Columns.Contains(campiRiga[j])) dtCampi.Columns.Add(campiRiga[j]);
                    }

                    DataRow dwRow = dtCampi.NewRow();
                    dwRow[0] = dtPerCampo.Rows[i][0].ToString().Trim();
                    // Each squad goes in the column of its own field.
                    for (int j = 0; j < campisq.Length; j++)
                    {
                        dwRow[campiRiga[j]] = campisq[j];
                    }
                    dtCampi.Rows.Add(dwRow);
                }
                //Scrittura stampe
                statement = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('StartList','StartListOris')";
                bool bRes = MainWindow._controller.EseguiQueryGenerica(statement);
                dtPerCampoG = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                for (int iter = 0; iter < dtCampi.Rows.Count; iter++)
                {
                    string anno = (MainWindow.glo.anno).ToString().Trim();
                    string gara = (MainWindow.glo.gara).ToString().Trim();
                    // Section A rows are tagged "A" after year and competition, followed by the
                    // time and each field's squad; fields without a squad in that slot add an
                    // empty value.
                    string data = anno + "|" + gara + "|" + "A" + "|";
                    for (int il = 0; il < dtCampi.Columns.Count; il++)
                    {
                        data = data + dtCampi.Rows[iter][il].ToString().Trim() + "|";
                    }
                    // stamperiga rows carry the header id, a sequence number and the pipe-joined
                    // text.
                    statement = " insert into gestgaredb.stamperiga values (" + dtPerCampoG.Rows[0][0].ToString().Trim() + " , " + iter.ToString() + " , '" + MainWindow._controller.Safe(data) + "')";
                    bRes = MainWindow._controller.EseguiQueryGenerica(statement);

                }
            }
            else
            {
                // When no time slot exists a header is still created, so section B and the print
                // program have an id to use.
                MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('StartList','StartListOris')");
                dtPerCampoG = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
            }
            //Fine Pettorali per il campo
            //inizio ordine batterie
            statement = "SELECT b.Squadra, c.Posizione," + (MainWindow.glo.bibNumber ? "a.BibNumber" : " c.Pettorale") + ", Cognome_Nome, Nazione, DATE_FORMAT(Data_Nascita, '%d/%m/%Y') 'Data di Nascita',\r\n" +
            "                group_concat(c.Buoni order by b.Serie SEPARATOR  '|') 'Risultati' ,\r\n" +
            "                group_concat(b.Serie order by b.Serie SEPARATOR  '|') 'Serie' ,\r\n" +
            "                sum(c.Buoni) 'Totale'\r\n" +
            "                FROM gestgaredb.iscrizioni a, gestgaredb.batterie b, gestgaredb.batterie_posizione  c\r\n" +
            "                where a.anno = " + MainWindow.glo.anno.ToString() + " and a.gara = " + MainWindow.glo.gara.ToString() + "\r\n" +
            "                and a.IdGara = b.IdGara and b.Serie = '" + MainWindow._controller.Safe(tIdentificativo.Text) + "1'  and\r\n" +
            "                b.ID = c.IdBatteria and\r\n" +
            "                a.Progressivo = c.Progressivo and a.Reiscrizione = c.Reiscrizione \r\n" +
            "                group by b.Squadra, c.Posizione, " + (MainWindow.glo.bibNumber ? "a.BibNumber" : " c.Pettorale") + ", Cognome_Nome, Nazione, Data_Nascita\r\n" +
            "                order by b.Squadra, c.Posizione";
            DataTable dt = MainWindow._controller.EseguiQuery(statement);
            DataTable dt1 = new DataTable();
            dt1.Columns.Add("Squadra");
            dt1.Columns.Add("Posizione");
            dt1.Columns.Add("Pettorale");
            dt1.Columns.Add("Tiratore");
            dt1.Columns.Add("Nazione");
            dt1.Columns.Add("Dt Nascita");
            // The loop adds a single column "Serie 1", so dt1 has eight columns: six identity
            // columns, the series result at index 6 and the total at index 7.
            for (int t = 1; t <= 1; t++)
            {
                dt1.Columns.Add("Serie " + t.ToString().Trim());
            }
            dt1.Columns.Add("Totale");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dwRow = dt1.NewRow();
                // The first six query columns are copied by position into the same six output
                // columns.
                for (int h = 0; h < 6; h++)
                {
                    dwRow[h] = dt.Rows[i][h].ToString().Trim();
                }

                string[] noRisultati = dt.Rows[i]["Risultati"].ToString().Trim().Split(new char[] { '|' });
                for (int il = 0; il < noRisultati.Length; il++)
                {
                    // Results fill columns from index 6; because the query reads only series "…1",
                    // one value is expected per shooter.
                    dwRow[6 + il] = noRisultati[il];
                }
                dwRow[7] = dt.Rows[i]["Totale"].ToString().Trim();
                dt1.Rows.Add(dwRow);
            }
            //Scrittura stampe
            for (int iter = 0; iter < dt1.Rows.Count; iter++)
            {
                string anno = (MainWindow.glo.anno).ToString().Trim();
                string gara = (MainWindow.glo.gara).ToString().Trim();
                string data = anno + "|" + gara + "|" + "B" + "|";
                for (int il = 0; il < dt1.Columns.Count; il++)
                {
                    data = data + dt1.Rows[iter][il].ToString().Trim() + "|";
                }
                // Section B sequence numbers start after the section A rows, e.g. with three time
                // slots A uses 0 to 2 and B starts at 3.
                statement = " insert into gestgaredb.stamperiga values (" + dtPerCampoG.Rows[0][0].ToString().Trim() + " , " + (iter + dtPerCampo.Rows.Count).ToString() + " , '" + MainWindow._controller.Safe(data) + "')";
                bool bRes = MainWindow._controller.EseguiQueryGenerica(statement);

            }
            // Version stays 0 and no notes are asked for when the report has no earlier version.
            int versione = 0;
            statement = "select * from gestgaredb.versioningstampe where stampa = '" + (!MainWindow.glo.GiochiMediterraneo ? "startlistoris" : "startlistmediterraneo") + "' order by id desc limit 0,1";
            DataTable dtVersion = MainWindow._controller.EseguiQuery(statement);
            string Notes = "";
            if (dtVersion.Rows.Count > 0)
            {
                versione = Convert.ToInt32(dtVersion.Rows[0]["Versione"].ToString().Trim());
                bool bver = false;

                // Each current section B row is looked up by exact text among the rows of the last
                // stored version. The first one not found marks a change, so the version number
                // goes up. Rows that exist only in the old version are not searched for.
                for (int iter = 0; iter < dt1.Rows.Count; iter++)
                {
                    string anno = (MainWindow.glo.anno).ToString().Trim();
                    string gara = (MainWindow.glo.gara).ToString().Trim();
                    string data = anno + "|" + gara + "|" + "B" + "|";
                    for (int il = 0; il < dt1.Columns.Count; il++)
                    {
                        data = data + dt1.Rows[iter][il].ToString().Trim() + "|";
                    }
                    statement = "select * from gestgaredb.versioningstamperiga where ID = " + dtVersion.Rows[0]["ID"].ToString().Trim() + " and Testo = '" + MainWindow._controller.Safe(data) + "'";
                    DataTable dtVersionRif = MainWindow._controller.EseguiQuery(statement);
                    if (dtVersionRif.Rows.Count == 0)
                    {
                        bver = true;
                        break;
                    }
                }
                if (bver) versione++;
                //Note Versionamento
                InputBoxDialog ibd = new InputBoxDialog("Indicare Eventuali Note", "string");
                ibd.ShowDialog();
                Notes = InputBoxDialog.risultato;

            }

            // A new version record is stored on every run with NOW() as timestamp, even when the
            // number did not change.
            statement = "insert into gestgaredb.versioningstampe (Anno, gara, stampa, dataora,versione, note) values (" + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + " , '" + (!MainWindow.glo.GiochiMediterraneo ? "startlistoris" : "startlistmediterraneo") + "', NOW()," + versione.ToString() + ",'" + MainWindow._controller.Safe(Notes) + "')";
            xBool = MainWindow._controller.EseguiQueryGenerica(statement);
            // The new version id is read back as the highest id in versioningstampe.
            statement = "select id from gestgaredb.versioningstampe order by id desc limit 0,1;";
            DataTable dtIdIns = MainWindow._controller.EseguiQuery(statement);
            // The version rows repeat the section B text with sequence numbers from 0, so the next
            // run can compare against them.
            for (int iter = 0; iter < dt1.Rows.Count; iter++)
            {
                string anno = (MainWindow.glo.anno).ToString().Trim();
                string gara = (MainWindow.glo.gara).ToString().Trim();
                string data = anno + "|" + gara + "|" + "B" + "|";
                for (int il = 0; il < dt1.Columns.Count; il++)
                {
                    data = data + dt1.Rows[iter][il].ToString().Trim() + "|";
                }
                statement = "insert into gestgaredb.versioningstamperiga values (" + dtIdIns.Rows[0][0].ToString().Trim() + ", " + iter.ToString() + " , '" + MainWindow._controller.Safe(data) + "')";
                bool bRes = MainWindow._controller.EseguiQueryGenerica(statement);

            }
            // The competition end date, formatted year-month-day, is passed to the print program
            // as the last argument.
            statement = "SELECT date_format(Data_Fine, '%Y-%m-%d') from gestgaredb.programma where anno =  " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
            DataTable dtDat = MainWindow._controller.EseguiQuery(statement);
            Process process = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            process.StartInfo.FileName = path;
            // Argument layout: header id, report name, logo, an empty field, print type, version
            // id and end date.
            byte[] stringaToByte = System.Text.Encoding.UTF8.GetBytes(dtPerCampoG.Rows[0][0].ToString().Trim() + "|" + (!MainWindow.glo.GiochiMediterraneo ? "startlistorisf" : "startlistmediterraneof") + "|" + logo + "||" + tipoStampa + "|" + dtIdIns.Rows[0][0].ToString().Trim() + "|" + dtDat.Rows[0][0].ToString().Trim());
            process.StartInfo.Arguments = Convert.ToBase64String(stringaToByte);
            process.Start();
            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Prints bibs from the rows currently in the dgISSF grid under a new "pettorale" header.
        /// Each row text holds year, competition, grid column 2, the name column, the competition's
        /// Denominazione1 and the row index.
        /// </summary>
        private void bPettorale_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            string statement = "";
            statement = "select * from Gestgaredb.programma where id = " + MainWindow.glo.idgara.ToString();
            // The competition record is read by idgara only for Denominazione1, which goes into
            // every bib row.
            DataTable dt = MainWindow._controller.EseguiQuery(statement);
            statement = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Statino','pettorale')";
            bool bRes = MainWindow._controller.EseguiQueryGenerica(statement);
            DataTable dtStatPettIss9 = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
            string turno = "";
            string fase = "";
            int iter = 0;
            DataTable dtgrid = ConvertDataGridToDataTable(dgISSF);
            for (int p = 0; p < dtgrid.Rows.Count; p++)
            {
                string data = MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                // For mixed team (mixedTeam 1) the second grid column is used, otherwise the
                // first.
                data = data
                     + dtgrid.Rows[p][2].ToString().Trim() + "|"
                     + (MainWindow.glo.mixedTeam == 1 ? dtgrid.Rows[p][1].ToString().Trim() : dtgrid.Rows[p][0].ToString().Trim()) + "|"
                     + dt.Rows[0]["Denominazione1"].ToString().Trim() + "|"
                     + p.ToString().Trim() + "|";
                statement = " insert into gestgaredb.stamperiga values (" + dtStatPettIss9.Rows[0][0].ToString().Trim() + " , " + p.ToString() + " , '" + MainWindow._controller.Safe(data) + "')";
                bRes = MainWindow._controller.EseguiQueryGenerica(statement);
            }

            Process process = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            process.StartInfo.FileName = path;
            // The report name depends on mixed team and on GiochiMediterraneo, giving four
            // possible layouts.
            byte[] stringaToByte = System.Text.Encoding.UTF8.GetBytes(dtStatPettIss9.Rows[0][0].ToString().Trim() + "|" + (MainWindow.glo.mixedTeam == 1 ? (!MainWindow.glo.GiochiMediterraneo ? "pettoraleorizzontalebib" : "pettoraleorizzontalebibmed") : (!MainWindow.glo.GiochiMediterraneo ? "pettoraleorizzontale" : "pettoraleorizzontalemed")) + "|" + logo + "||" + tipoStampa);
            process.StartInfo.Arguments = Convert.ToBase64String(stringaToByte);
            process.Start();
            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Prints blank score sheets. Only a header row naming the layout is written; no detail
        /// rows are stored before the print program starts.
        /// </summary>
        private void bStatiniBianco_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            string tipoFunzione = "";
            string statement = "";
            // For individual squads the final definition is reread, which also overwrites the
            // shared vnTiratori_c and vnFasi_c used by the compact grid.
            if (MainWindow.glo.mixedTeam == 0)
            {
                statement = "SELECT * FROM FINALI, FINALIFASI WHERE FINALI.CODICE=FINALIFASI.CODICEFINALE  AND IDENTIFICATIVO='" + MainWindow._controller.Safe(tIdentificativo.Text) + "' AND SPECIALITA = '" + MainWindow.glo.specialita + "' ORDER BY FINALIFASI.FASE";
                DataTable dt_C = MainWindow._controller.EseguiQuery(statement);
                int vnPiatt = 0;
                if (dt_C.Rows.Count > 0)
                {
                    xBool = int.TryParse(dt_C.Rows[0]["NTiratori"].ToString(), out vnTiratori_c);
                    xBool = int.TryParse(dt_C.Rows[0]["NStep"].ToString(), out vnFasi_c);

                    vnPiatt = vnTiratori_c;
                }
                // Only "FO" and "SK" set a layout; any other speciality leaves tipoFunzione empty
                // and an empty name is written to the header.
                switch (MainWindow.glo.specialita)
                {
                    // Fossa 
                    case "FO":
                        tipoFunzione = !MainWindow.glo.GiochiMediterraneo ? "statinoissffossa26" : "statinoissffossa26med";
                        break;
                    // Skeet
                    case "SK":
                        tipoFunzione = !MainWindow.glo.GiochiMediterraneo ? "statinoissfskeet26" : "statinoissfskeet26med";
                        break;
                }
            }
            else
            {
                switch (MainWindow.glo.specialita)
                {
                    // Fossa 
                    case "FO":
                        // In mixed team the non-Mediterranean layout is the same as for individual
                        // squads; only the Mediterranean case uses "statino8mixedteamb".
                        tipoFunzione = !MainWindow.glo.GiochiMediterraneo ? "statinoissffossa26" : "statino8mixedteamb";
                        break;
                    // Skeet
                    case "SK":
                        tipoFunzione = !MainWindow.glo.GiochiMediterraneo ? "statinoissfskeet26" : "statino8mixedteamb";
                        break;
                }
            }
            statement = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Iscritti Servizio','" + tipoFunzione + "')";
            bool bRes = MainWindow._controller.EseguiQueryGenerica(statement);
            // The header id is read back as the highest id in stampetestata and is the first
            // argument passed to the print program.
            DataTable dtStatPettIss9 = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1");

            Process process = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            process.StartInfo.FileName = path;
            byte[] stringaToByte = System.Text.Encoding.UTF8.GetBytes(dtStatPettIss9.Rows[0][0].ToString().Trim() + "|" + tipoFunzione + "| " + logo + "||" + tipoStampa);
            process.StartInfo.Arguments = Convert.ToBase64String(stringaToByte);
            process.Start();
            MessageBox.Show("Elaborazione completata");
        }

    }
}
