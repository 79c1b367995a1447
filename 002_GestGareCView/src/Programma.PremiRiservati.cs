/*
 * Builds the heat schedule for one day of the race, publishes it, and manages the reserved-prize
 * groups on the same page. bSviluppa_Click turns the selected entries of lvSequenze into rows of
 * dtSequenzeIOL. It then steps through the race's time range to fill dtSviluppoIOL with one heat
 * per group per time slot, and bMemoriaSviluppoIOL_Click writes those rows to two databases. The
 * prize handlers fill dtPremiRiservati from the IsSelected flags of Categorie and Qualifiche,
 * which they overwrite and clear as they go, and they load, delete or save reserved groups through
 * MainWindow._controller. Text values go through TestoSql before being concatenated into SQL
 * literals.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using GestGareC_Controller;
using GestGareC_Model;
using System.Windows.Controls;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Programma.xaml
    /// </summary>
    public partial class Programma : Page, Interface1
    {
        /// <summary>
        /// Works in two passes: first it validates the input and copies the selected groups into
        /// dtSequenzeIOL, then it walks the time slots and adds a heat row for every group whose
        /// time window covers the slot. Any failed check shows a message and returns before either
        /// table is touched.
        /// </summary>
        private void bSviluppa_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex <= 0 rejects both "nothing selected" (-1) and the first entry (0), so
            // the first item of cGiorno can never be used as a day.
            if (cGiorno.SelectedIndex <= 0)
            {
                MessageBox.Show("Seleziona il giorno");
                return;
            }
                 
            // The duration is in minutes and must be positive, because the time loop below
            // advances by this amount and would never move past a zero step.
            if (int.TryParse(tDurataSerie.Text, out int durataserie) == false || durataserie <= 0)
            {
                MessageBox.Show("Durata serie non definita");
                return;
            }               

            var selezionati1 = listCategorie.ItemsSource;
            // The foreach casts each item to ElementoIOL, so the list must hold only that type or
            // the loop throws InvalidCastException.
            var selezionati2 = lvSequenze.ItemsSource;
            string sequenza = "";
            string gruppi = "";
            string orari = "";
            // contagruppi counts every item, selected or not, so the stored group number is the
            // item's 1-based position in the list; selecting the 2nd and 4th items gives gruppi
            // "2|4|".
            int contagruppi = 0;
            foreach (ElementoIOL iol in selezionati2) //Lista gruppi categorie
            {
                contagruppi++;
                if (iol.Selezionato)
                {
                    // The three strings stay parallel: the k-th "|"-separated entry of each refers
                    // to the same selected item, and each entry ends with "|".
                    gruppi += contagruppi.ToString().Trim() + "|";
                    sequenza += iol.Nome + "|";
                    orari += iol.Inizio + "-" + iol.Fine + "|";
                    // The empty-time check runs after appending, which is harmless because a
                    // return here discards the strings before any table is changed.
                    if (iol.Inizio == "" || iol.Fine == "")
                    {
                        MessageBox.Show("Prego indicare ora inizio e fine");
                        return;
                    }

                }
            }
            if (sequenza == "")
            {
                MessageBox.Show("Selezionare i gruppi");
                return;
            }
            // Only the start text is trimmed before the emptiness test; both texts must also parse
            // as TimeSpan further down, where a bad value throws with no handler.
            if (cbDaOraGara.Text.Trim() == "" || cbAOraGara.Text == "")
            {
                MessageBox.Show("Indicare ora inizio e ora fine");
                return;
            }
                     
            // Because every entry ends with "|", Split yields one trailing empty element, e.g.
            // "2|4|" gives ["2","4",""]; that is why the loop below stops at Length - 1.
            string[] sequenze = sequenza.Split('|'); //Sequenza cat/sesso
            string[] nrgruppi = gruppi.Split('|'); //Nr gruppi scelti
            string[] tmporari = orari.Split('|');

            // The table is rebuilt on every run. Its columns are day index, group number, group
            // name, the name's first segment, day text, start time and end time.
            dtSequenzeIOL.Rows.Clear();
            for (int i = 0; i < sequenze.Length - 1; i++)
            {
                // cp is the part of the name before the first '-', e.g. "JUN-M" gives "JUN"; a
                // name without '-' is kept whole.
                var tmpantepos = sequenze[i].Split('-');
                string cp = tmpantepos[0];
                       
                // Each entry was built as start + "-" + end, so tmpori[1] exists as long as the
                // time texts contain no '-' themselves.
                var tmpori = tmporari[i].Split('-');
                string BattI = tmpori[0];
                string BattF = tmpori[1];
                DataRow nr = dtSequenzeIOL.NewRow();
                nr[0] = cGiorno.SelectedIndex;
                nr[1] = nrgruppi[i];
                nr[2] = sequenze[i];
                nr[3] = cp;
                nr[4] = cGiorno.Text;
                nr[5] = BattI;
                nr[6] = BattF;
                dtSequenzeIOL.Rows.Add(nr);
            }

            // TimeSpan.Parse throws FormatException on text such as "9.30"; nothing here catches
            // it.
            TimeSpan oraini = TimeSpan.Parse(cbDaOraGara.Text);
            TimeSpan orafin = TimeSpan.Parse(cbAOraGara.Text);

            // nrbatt numbers heats across the whole day and never restarts per series. contatore
            // numbers series, one per time slot, and still advances when no group falls in a slot.
            int nrbatt = 0;
            dtSviluppoIOL.Rows.Clear();
            int contatore = 0;

            // The end time is inclusive: from 09:00 to 10:00 in steps of 20 the slots are 09:00,
            // 09:20, 09:40 and 10:00, which become series 1 to 4.
            for (TimeSpan tm = oraini; tm <= orafin; tm = tm.Add(TimeSpan.FromMinutes(durataserie)))
            {
                // The slot is formatted as hh:mm and parsed back below, so only hours and minutes
                // take part in the comparison.
                string str = tm.ToString(@"hh\:mm");
                contatore++;
                for (int x = 0; x < dtSequenzeIOL.Rows.Count; x++)
                {
                    var oraDa = TimeSpan.Parse(dtSequenzeIOL.Rows[x][5].ToString());
                    var oraA = TimeSpan.Parse(dtSequenzeIOL.Rows[x][6].ToString());
                    var oraDaS = TimeSpan.Parse(str);
                    // Both bounds are inclusive. With group 1 at 09:00-09:20 and group 2 at
                    // 09:20-10:00 in 20-minute steps, 09:00 gives heat 1 (group 1); 09:20 gives
                    // heats 2 and 3 (both groups, same series 2); 09:40 gives heat 4; and 10:00
                    // gives heat 5, both for group 2.
                    if (oraDaS >= oraDa && oraDaS <= oraA)
                    {
                        nrbatt++;

                        DataRow nr = dtSviluppoIOL.NewRow();
                        nr[0] = cGiorno.Text; //Giorno
                        nr[1] = str; //Orario
                        nr[2] = dtSequenzeIOL.Rows[x][1].ToString(); //Gruppo
                        nr[3] = dtSequenzeIOL.Rows[x][2].ToString(); //Des_Gruppo (cat + sesso)
                        nr[4] = contatore; //Serie
                        // The Campi column is written empty here.
                        nr[5] = "";//Campi
                        nr[6] = nrbatt; //Batteria

                        dtSviluppoIOL.Rows.Add(nr);
                    }
                }
            }
        }

        /// <summary>
        /// Fills only the empty start and end times of the selected items with the race's overall
        /// start and end, so times already set per group are never overwritten.
        /// </summary>
        private void cbDaOraGara_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ElementiSequenza == null) return;
            foreach (var item in ElementiSequenza)
            {
                if (!item.Selezionato) continue;

                if (string.IsNullOrEmpty(item.Inizio) && !string.IsNullOrEmpty(cbDaOraGara.Text))
                    item.Inizio = cbDaOraGara.Text;

                if (string.IsNullOrEmpty(item.Fine) && !string.IsNullOrEmpty(cbAOraGara.Text))
                    item.Fine = cbAOraGara.Text;
            }

            // Clearing and re-assigning ItemsSource makes the ListView rebuild its rows and show
            // the times just assigned.
            lvSequenze.ItemsSource = null;
            lvSequenze.ItemsSource = ElementiSequenza;
        }
        /// <summary>
        /// Opens CambioOrarioIOL modally for the double-clicked item. The new times are read from
        /// the fields nuovoorainizio and nuovoorafine after ShowDialog returns.
        /// </summary>
        private void lvSequenze_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lvSequenze.SelectedItem == null) return;
            var item = lvSequenze.SelectedItem as ElementoIOL;
            if (item == null) return;

            // The two fields are cleared first so that values from a previous edit are not
            // applied; an empty value after the dialog leaves that time unchanged.
            nuovoorafine = "";
            nuovoorainizio = "";

            CambioOrarioIOL dialog = new CambioOrarioIOL(item.Inizio, item.Fine);
            dialog.ShowDialog();

            // Se l’orario è cambiato, aggiorniamo
            if (nuovoorainizio != "")
            {
                item.Inizio = nuovoorainizio;
            }
            if (nuovoorafine != "")
            {
                item.Fine = nuovoorafine;
            }
            // Items.Refresh re-reads the edited item so the new times appear in the list.
            lvSequenze.Items.Refresh();
        }
 
        /// <summary>
        /// Publishes each row of dtSviluppoIOL twice: once through EseguiQueryGenerica into
        /// gestgaredb.batterieonline, and once through EseguiQueryGenericaRemoto into
        /// gestgareiol.batterie. Only the answer No cancels. The rows are read by column name
        /// ("Data", "Orario", "Gruppo", "Sequenza Campi", "Batteria", "Squadra"), so the table must
        /// have those columns. Gruppo is inserted unquoted and must be numeric. The day written is
        /// the current cGiorno index, not a value from the row.
        /// </summary>
        private void bMemoriaSviluppoIOL_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Questa procedura provvede a pubblicare online lo sviluppo delle batterie. Sei sicuro di voler continuare??", "ATTENZIONE!", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
                return;

            for (int i = 0; i < dtSviluppoIOL.Rows.Count; i++)
            {  //Memorizzo su gestgaredb perchè il client web lo legge a numerazione seriale

                        
                //Scrivo su gestgaredb.batterieonline
                string query = @"insert into gestgaredb.batterieonline (Anno, Gara,Codice_Societa,
                                DataCorr,Giorno,Orario,Gruppo,Des_Gruppo,Campo,Batteria,
                                Serie,Squadra,
                                Impegni,BattChiusa,FlagSospesa) values (" + MainWindow.glo.anno.ToString() + " , " + MainWindow.glo.gara.ToString() + " , '" + TestoSql(tCodice_Societa.Text) + @"', 
                    '" + TestoSql(dtSviluppoIOL.Rows[i]["Data"].ToString().Trim()) + @"'," + cGiorno.SelectedIndex.ToString() + @" , 
                '" + TestoSql(dtSviluppoIOL.Rows[i]["Orario"].ToString().Trim()) + @"' , " + dtSviluppoIOL.Rows[i]["Gruppo"].ToString().Trim() + @",  
                '" + TestoSql(dtSviluppoIOL.Rows[i]["Sequenza Campi"].ToString().Trim()) + @"', 
                '" + TestoSql(dtSviluppoIOL.Rows[i]["Sequenza Campi"].ToString().Trim().Split('-')[0].Trim()) + @"',
                '" + TestoSql(dtSviluppoIOL.Rows[i]["Batteria"].ToString().Trim()) + @"', '1', 
                '" + TestoSql(dtSviluppoIOL.Rows[i]["Squadra"].ToString().Trim()) + @"', 0, '',0)";
                //AGGIORNO GARA REMOTA
                query += "ON DUPLICATE KEY UPDATE Orario=values(Orario), Gruppo=values(Gruppo),Des_Gruppo=values(Des_Gruppo)";
                // The ON DUPLICATE KEY UPDATE clause changes only Orario, Gruppo and Des_Gruppo
                // when a row with the same key exists, so publishing again updates those fields
                // instead of adding duplicates.
                MainWindow._controller.EseguiQueryGenerica(query);

                //Scrivo su gestgareiol.batterie
                query = @"insert into gestgareiol.batterie (Anno, Gara,Codice_Societa,
                                Data_Corr,Giorno,Orario,Gruppo,Des_Gruppo,Campo,Batteria,
                                Impegni,FlagSospesa) values (" + MainWindow.glo.anno.ToString() + " , " + MainWindow.glo.gara.ToString() + " , '" + TestoSql(tCodice_Societa.Text) + @"', 
                    '" + TestoSql(dtSviluppoIOL.Rows[i]["Data"].ToString().Trim()) + @"'," + cGiorno.SelectedIndex.ToString() + @" , 
                '" + TestoSql(dtSviluppoIOL.Rows[i]["Orario"].ToString().Trim()) + @"' , " + dtSviluppoIOL.Rows[i]["Gruppo"].ToString().Trim() + @",  
                '" + TestoSql(dtSviluppoIOL.Rows[i]["Sequenza Campi"].ToString().Trim()) + @"', 
                '" + TestoSql(dtSviluppoIOL.Rows[i]["Sequenza Campi"].ToString().Trim().Split('-')[0].Trim()) + @"',
                '" + TestoSql(dtSviluppoIOL.Rows[i]["Batteria"].ToString().Trim()) + @"', 
                0,0)";     
                //AGGIORNO GARA REMOTA
                query += "ON DUPLICATE KEY UPDATE Orario=values(Orario), Gruppo=values(Gruppo),Des_Gruppo=values(Des_Gruppo)";
                // The second insert has no Serie, Squadra or BattChiusa columns. Campo is the part
                // of "Sequenza Campi" before the first '-', just as in the first insert.
                MainWindow._controller.EseguiQueryGenericaRemoto(query);

            }
            // The message appears only after every row has gone through both queries.
            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Chooses an action from the Tag of the selected TabItem. Only "TipiFinali" does anything,
        /// and it reloads through _070_LeggiTipiFinali. Exceptions are logged with _99_ScriviErrore
        /// under the race id and are not shown to the user.
        /// </summary>
        private void TabVarie_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ti = sender as TabControl;
            try
            {
                var item = ti.SelectedItem as TabItem;
                if (item != null)
                {
                    switch (item.Tag?.ToString())
                    {
                        case "TipiFinali":
                            _070_LeggiTipiFinali();
                            break;
                    }
                }
            }
            catch (Exception x)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Programma", "TabVarie_SelectionChanged", x.Message);
            }
        }

        /// <summary>
        /// IsChecked is a nullable bool; when it is null neither branch runs and the read-only
        /// state stays as it was.
        /// </summary>
        private void chReiscrizione_Checked_1(object sender, RoutedEventArgs e)
        {
            if (chReiscrizione.IsChecked == true)
            {
                tImportoReiscrizione.IsReadOnly = false;
            }
            else if (chReiscrizione.IsChecked == false)
                tImportoReiscrizione.IsReadOnly = true;
        }

        /// <summary>
        /// Moves columns 1 to 5 of dgElencoPremi to display positions 0 to 4 and column 0 to
        /// position 5, so the display order becomes 1,2,3,4,5,0. If the grid has fewer than six
        /// columns the exception is swallowed and the order is left partly changed.
        /// </summary>
        private void TabItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                dgElencoPremi.Columns[1].DisplayIndex = 0;
                dgElencoPremi.Columns[2].DisplayIndex = 1;
                dgElencoPremi.Columns[3].DisplayIndex = 2;
                dgElencoPremi.Columns[4].DisplayIndex = 3;
                dgElencoPremi.Columns[5].DisplayIndex = 4;
                dgElencoPremi.Columns[0].DisplayIndex = 5;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Clears the reserved-prize fields without the "New" suffix, together with the detail
        /// table.
        /// </summary>
        private void bNuovoPremioRiservato_Click(object sender, RoutedEventArgs e)
        {
            tGruppoPremioRiservato.Text = "";
            dtPremiRiservati.Rows.Clear();
            tAliquotaRiservati.Text = "";
            tNumeroPremiRiservati.Text = "";
            tImportoPremiRiservati.Text = "";
            tTotalePremiRiservati.Text = "";
            tGruppoPremioR.Text = "";
        }

        /// <summary>
        /// Does the same reset as bNuovoPremioRiservato_Click, but for the "New" set of fields.
        /// </summary>
        private void pulisci_premio_riservato()
        {
            tGruppoPremioRiservatoNew.Text = "";
            dtPremiRiservati.Rows.Clear();
            tAliquotaRiservatiNew.Text = "";
            tNumeroPremiRiservatiNew.Text = "";
            tImportoPremiRiservatiNew.Text = "";
            tGruppoPremioRNew.Text = "";
        }

        /// <summary>
        /// Adds rows to dtPremiRiservati in one of three modes. With "all categories" it adds one
        /// row per category, with "all qualifiche" one row per qualifica from index 1 onward, and
        /// otherwise a single row for the current selection. Each row holds the count of registered
        /// shooters placed in heats, three "0" values and the gruppo string. The number and amount
        /// fields are only checked to parse here.
        /// </summary>
        private void bAggiungiPremioRiservatoNew_Click(object sender, RoutedEventArgs e)
        {
            string locstr = "";
            try
            {
                //PREMIO RISERVATO
                if (int.TryParse(tNumeroPremiRiservatiNew.Text, out int numeropremiriservato) == false)
                {
                    MessageBox.Show("Indicare il numero dei premi");
                    return;
                }
                if (decimal.TryParse(tImportoPremiRiservatiNew.Text, out decimal importorisriservato) == false)
                {
                    MessageBox.Show("Indicare importo dei premi");
                    return;
                }

                //CERCO QUALI TIRATORI CI SONO DOPO AVER EFFETTUATO L'ISCRIZIONE
                //NON SOLO LE TESTE DI SERIE, MA ANCHE I QUALIFICATI

                if (chSelezionaTuttiCategorie.IsChecked == true)
                {
                    // On each pass the category selection is reset to category xy alone. The
                    // qualifica selection is carried over between passes, and the cleanup at the
                    // end clears qualifiche only on the last pass.
                    for (int xy = 0; xy < Categorie.Count; xy++)
                    {
                        for (int y = 0; y < Categorie.Count; y++)
                        {
                            Categorie[y].IsSelected = false;
                            if (y == xy) Categorie[y].IsSelected = true;
                        }

                        string gruppo = "";
                        string filtro = "";

                        // Both flags are read after the reset. In this mode one category is always
                        // selected, so only the second normalising branch below can apply.
                        bool hasAnySelectedCategoria = Categorie.Any(c => c.IsSelected);
                        bool hasAnySelectedQualifica = Qualifiche.Any(q => q.IsSelected);

                        // If no category but some qualifica is selected, all categories are
                        // selected. If categories are selected but no qualifica, only the entry
                        // named "Tiratori senza Qualifica" is selected, meaning shooters whose
                        // Qualifica is empty. If nothing is selected, gruppo stays empty and the
                        // handler stops.
                        if (hasAnySelectedCategoria == false && hasAnySelectedQualifica == true)
                        {
                            // Seleziona tutte le categorie
                            foreach (var categoria in Categorie)
                            {
                                categoria.IsSelected = true;
                            }
                        }
                        else if (hasAnySelectedCategoria == true && hasAnySelectedQualifica == false)
                        {
                            // Deseleziona tutte le qualifiche tranne "Tiratori senza Qualifica"
                            foreach (var qualifica in Qualifiche)
                            {
                                qualifica.IsSelected = false;
                            }

                            // Seleziona "Tiratori senza Qualifica"
                            var tiratoriSenzaQualifica = Qualifiche.FirstOrDefault(q => q.Nome == "Tiratori senza Qualifica");
                            if (tiratoriSenzaQualifica != null)
                            {
                                tiratoriSenzaQualifica.IsSelected = true;
                            }
                        }

                        // Builds one "Categoria;Qualifica|" entry and one OR clause per selected
                        // pair. For category A with Q1 and "Tiratori senza Qualifica" selected,
                        // gruppo is "A;Q1|A;|" and filtro is "(Categoria = 'A' and Qualifica =
                        // 'Q1' ) or (Categoria = 'A' and Qualifica = '' ) or ".
                        for (int i = 0; i < Categorie.Count; i++)
                        {
                            if (Categorie[i].IsSelected)
                            {
                                for (int x = 0; x < Qualifiche.Count; x++)
                                {
                                    if (Qualifiche[x].IsSelected)
                                    {
                                        if (Qualifiche[x].Nome == "Tiratori senza Qualifica")
                                        {
                                            gruppo += Categorie[i].Nome + ";|";
                                            filtro += "(Categoria = '" + TestoSql(Categorie[i].Nome) + "' and Qualifica = '' ) or ";
                                        }
                                        else
                                        {
                                            gruppo += Categorie[i].Nome + ";" + Qualifiche[x].Nome + "|";
                                            filtro += "(Categoria = '" + TestoSql(Categorie[i].Nome) + "' and Qualifica = '" + TestoSql(Qualifiche[x].Nome) + "' ) or ";
                                        }
                                    }
                                }
                            }
                        }
                        // The return leaves any rows added in earlier passes in the table and
                        // stops the remaining passes.
                        if (gruppo == "")
                        {
                            MessageBox.Show("Selezionare Categorie e/o Qualifiche");
                            return;
                        }

                        // Drops the trailing "or " (three characters), then wraps the clauses in
                        // parentheses so the ORs do not mix with the ANDs of the surrounding
                        // query.
                        filtro = filtro.Substring(0, filtro.Length - 3);
                        filtro = "(" + filtro + ")";
                        // The query counts distinct Progressivo per Categoria/Qualifica among this
                        // year's and race's registrations that match the filter and hold a
                        // position in at least one heat of the same race.
                        locstr = "estraggo premi";
                        //Leggo categorie e qualifiche premiati
                        string qcq = "select categoria, qualifica,count(DISTINCT PROGRESSIVO) from gestgaredb.iscrizioni a where anno = " + MainWindow.glo.anno.ToString() + @" 
                    and gara = " + MainWindow.glo.gara.ToString() + " and " + filtro + @" and
                    exists (select * from gestgaredb.batterie_posizione b where b.Progressivo = a.Progressivo and  
                    IDBatteria in (select ID from gestgaredb.batterie c where a.Anno = c.Anno and a.gara = c.gara))
                    group by Categoria, Qualifica";
                        DataTable dt1 = MainWindow._controller.EseguiQuery(qcq);
                        int numPremiSelezionatiGruppo = 0;

                        // The row's count is the sum over all groups returned, e.g. 12 and 5 give
                        // 17; an empty result gives 0.
                        if (dt1.Rows.Count > 0)
                        {
                            for (int y = 0; y < dt1.Rows.Count; y++)
                                numPremiSelezionatiGruppo += Convert.ToInt32(dt1.Rows[y][2].ToString().Trim());
                        }

                        locstr = "aggiungo riga";
                        // Column 0 holds the count, columns 1 to 3 start as "0" (column 3 is the
                        // one summed by bTerminaRiservatiNew_Click), and column 4 holds the gruppo
                        // string.
                        DataRow dr = dtPremiRiservati.NewRow();
                        //CREo griglia
                        dr[0] = numPremiSelezionatiGruppo.ToString();
                        dr[1] = "0";
                        dr[2] = "0";
                        dr[3] = "0";
                        dr[4] = gruppo;
                        dtPremiRiservati.Rows.Add(dr);

                        locstr = "elenco premi";

                        //Pulisco i check
                        for (int x = 0; x < Categorie.Count; x++)
                        {
                            Categorie[x].IsSelected = false;
                        }
                        // The extra condition xy == Categorie.Count - 1 restricts clearing the
                        // qualifiche to the final pass.
                        for (int y = 0; y < Qualifiche.Count && xy == Categorie.Count - 1; y++)
                        {
                            Qualifiche[y].IsSelected = false;
                        }
                        // Clearing the checkboxes does not end the loop, because the loop bound is
                        // Categorie.Count and not the checkbox state.
                        chSelezionaTuttiCategorie.IsChecked = false;
                        chSelezionaTuttiQualifiche.IsChecked = false;
                    }

                }
                else if (chSelezionaTuttiQualifiche.IsChecked == true)
                {
                    // Index 0 is left out of both loops, so the flag of Qualifiche[0] is changed
                    // only by the cleanup at the end of a pass. Each pass keeps qualifica xy as
                    // the only one selected among the rest.
                    for (int xy = 1; xy < Qualifiche.Count; xy++)
                    {
                        for (int y = 1; y < Qualifiche.Count; y++)
                        {
                            Qualifiche[y].IsSelected = false;
                            if (y == xy) Qualifiche[y].IsSelected = true;
                        }
                        string gruppo = "";
                        string filtro = "";

                        bool hasAnySelectedCategoria = Categorie.Any(c => c.IsSelected);
                        bool hasAnySelectedQualifica = Qualifiche.Any(q => q.IsSelected);

                        // When no category is selected this selects all of them. Since categories
                        // are cleared only after the last pass, that selection holds for every
                        // pass.
                        if (hasAnySelectedCategoria == false && hasAnySelectedQualifica == true)
                        {
                            // Seleziona tutte le categorie
                            foreach (var categoria in Categorie)
                            {
                                categoria.IsSelected = true;
                            }
                        }
                        else if (hasAnySelectedCategoria == true && hasAnySelectedQualifica == false)
                        {
                            // Deseleziona tutte le qualifiche tranne "Tiratori senza Qualifica"
                            foreach (var qualifica in Qualifiche)
                            {
                                qualifica.IsSelected = false;
                            }

                            // Seleziona "Tiratori senza Qualifica"
                            var tiratoriSenzaQualifica = Qualifiche.FirstOrDefault(q => q.Nome == "Tiratori senza Qualifica");
                            if (tiratoriSenzaQualifica != null)
                            {
                                tiratoriSenzaQualifica.IsSelected = true;
                            }
                        }

                        for (int i = 0; i < Categorie.Count; i++)
                        {
                            if (Categorie[i].IsSelected)
                            {
                                for (int x = 0; x < Qualifiche.Count; x++)
                                {
                                    if (Qualifiche[x].IsSelected)
                                    {
                                        if (Qualifiche[x].Nome == "Tiratori senza Qualifica")
                                        {
                                            gruppo += Categorie[i].Nome + ";|";
                                            filtro += "(Categoria = '" + TestoSql(Categorie[i].Nome) + "' and Qualifica = '' ) or ";
                                        }
                                        else
                                        {
                                            gruppo += Categorie[i].Nome + ";" + Qualifiche[x].Nome + "|";
                                            filtro += "(Categoria = '" + TestoSql(Categorie[i].Nome) + "' and Qualifica = '" + TestoSql(Qualifiche[x].Nome) + "' ) or ";
                                        }
                                    }
                                }
                            }
                        }
                        // As in the category mode, returning here keeps the rows already added by
                        // earlier passes.
                        if (gruppo == "")
                        {
                            MessageBox.Show("Selezionare Categorie e/o Qualifiche");
                            return;
                        }

                        filtro = filtro.Substring(0, filtro.Length - 3);
                        filtro = "(" + filtro + ")";
                        locstr = "estraggo premi";
                        //Leggo categorie e qualifiche premiati
                        string qcq = "select categoria, qualifica,count(DISTINCT PROGRESSIVO) from gestgaredb.iscrizioni a where anno = " + MainWindow.glo.anno.ToString() + @" 
                    and gara = " + MainWindow.glo.gara.ToString() + " and " + filtro + @" and
                    exists (select * from gestgaredb.batterie_posizione b where b.Progressivo = a.Progressivo and  
                    IDBatteria in (select ID from gestgaredb.batterie c where a.Anno = c.Anno and a.gara = c.gara))
                    group by Categoria, Qualifica";

                        DataTable dt1 = MainWindow._controller.EseguiQuery(qcq);
                        int numPremiSelezionatiGruppo = 0;

                        if (dt1.Rows.Count > 0)
                        {
                            for (int y = 0; y < dt1.Rows.Count; y++)
                                numPremiSelezionatiGruppo += Convert.ToInt32(dt1.Rows[y][2].ToString().Trim());
                        }

                        locstr = "aggiungo riga";
                        DataRow dr = dtPremiRiservati.NewRow();
                        //CREo griglia
                        dr[0] = numPremiSelezionatiGruppo.ToString();
                        dr[1] = "0";
                        dr[2] = "0";
                        dr[3] = "0";
                        dr[4] = gruppo;
                        dtPremiRiservati.Rows.Add(dr);

                        locstr = "elenco premi";

                        //Pulisco i check
                        for (int x = 0; x < Categorie.Count && xy == Qualifiche.Count - 1; x++)
                        {
                            Categorie[x].IsSelected = false;
                        }
                        for (int y = 0; y < Qualifiche.Count; y++)
                        {
                            Qualifiche[y].IsSelected = false;
                        }
                        chSelezionaTuttiCategorie.IsChecked = false;
                        chSelezionaTuttiQualifiche.IsChecked = false;
                    }
                }
                else
                {
                    // Single-row mode: builds one group from whatever categories and qualifiche
                    // are selected, after the same normalisation as above.
                    string gruppo = "";
                    string filtro = "";

                    bool hasAnySelectedCategoria = Categorie.Any(c => c.IsSelected);
                    bool hasAnySelectedQualifica = Qualifiche.Any(q => q.IsSelected);

                    if (hasAnySelectedCategoria == false && hasAnySelectedQualifica == true)
                    {
                        // Seleziona tutte le categorie
                        foreach (var categoria in Categorie)
                        {
                            categoria.IsSelected = true;
                        }
                    }
                    else if (hasAnySelectedCategoria == true && hasAnySelectedQualifica == false)
                    {
                        // Deseleziona tutte le qualifiche tranne "Tiratori senza Qualifica"
                        foreach (var qualifica in Qualifiche)
                        {
                            qualifica.IsSelected = false;
                        }

                        // Seleziona "Tiratori senza Qualifica"
                        var tiratoriSenzaQualifica = Qualifiche.FirstOrDefault(q => q.Nome == "Tiratori senza Qualifica");
                        if (tiratoriSenzaQualifica != null)
                        {
                            tiratoriSenzaQualifica.IsSelected = true;
                        }
                    }

                    for (int i = 0; i < Categorie.Count; i++)
                    {
                        if (Categorie[i].IsSelected)
                        {
                            for (int x = 0; x < Qualifiche.Count; x++)
                            {
                                if (Qualifiche[x].IsSelected)
                                {
                                    if (Qualifiche[x].Nome == "Tiratori senza Qualifica")
                                    {
                                        gruppo += Categorie[i].Nome + ";|";
                                        filtro += "(Categoria = '" + TestoSql(Categorie[i].Nome) + "' and Qualifica = '' ) or ";
                                    }
                                    else
                                    {
                                        gruppo += Categorie[i].Nome + ";" + Qualifiche[x].Nome + "|";
                                        filtro += "(Categoria = '" + TestoSql(Categorie[i].Nome) + "' and Qualifica = '" + TestoSql(Qualifiche[x].Nome) + "' ) or ";
                                    }
                                }
                            }
                        }
                    }
                    if (gruppo == "")
                    {
                        MessageBox.Show("Selezionare Categorie e/o Qualifiche");
                        return;
                    }

                    // The same trailing "or " trim is applied; it is safe here because the
                    // empty-gruppo check above ensures at least one clause exists.
                    filtro = filtro.Substring(0, filtro.Length - 3);
                    filtro = "(" + filtro + ")";
                    locstr = "estraggo premi";
                    //Leggo categorie e qualifiche premiati
                    string qcq = "select categoria, qualifica,count(DISTINCT PROGRESSIVO) from gestgaredb.iscrizioni a where anno = " + MainWindow.glo.anno.ToString() + @" 
                        and gara = " + MainWindow.glo.gara.ToString() + " and " + filtro + @" and
                        exists (select * from gestgaredb.batterie_posizione b where b.Progressivo = a.Progressivo and  
                        IDBatteria in (select ID from gestgaredb.batterie c where a.Anno = c.Anno and a.gara = c.gara))
                        group by Categoria, Qualifica";
                    DataTable dt1 = MainWindow._controller.EseguiQuery(qcq);
                    int numPremiSelezionatiGruppo = 0;

                    if (dt1.Rows.Count > 0)
                    {
                        for (int y = 0; y < dt1.Rows.Count; y++)
                            numPremiSelezionatiGruppo += Convert.ToInt32(dt1.Rows[y][2].ToString().Trim());
                    }

                    locstr = "aggiungo riga";
                    DataRow dr = dtPremiRiservati.NewRow();
                    //CREo griglia
                    dr[0] = numPremiSelezionatiGruppo.ToString();
                    dr[1] = "0";
                    dr[2] = "0";
                    dr[3] = "0";
                    dr[4] = gruppo;
                    dtPremiRiservati.Rows.Add(dr);

                    locstr = "elenco premi";

                    //Pulisco i check
                    for (int x = 0; x < Categorie.Count; x++)
                    {
                        Categorie[x].IsSelected = false;
                    }
                    for (int y = 0; y < Qualifiche.Count; y++)
                    {
                        Qualifiche[y].IsSelected = false;
                    }
                    chSelezionaTuttiCategorie.IsChecked = false;
                    chSelezionaTuttiQualifiche.IsChecked = false;
                }
            }
            catch (Exception x)
            {
                // locstr names the last step reached ("estraggo premi", "aggiungo riga", "elenco
                // premi"), so the message shows where the failure happened.
                MessageBox.Show(x.Message + " " + locstr);
            }
        }
        private void bEliminaPremioRiservato_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Deletes one reserved-prize group of the current year and race. The group number is
        /// concatenated unquoted, so the TryParse requires it to be an integer.
        /// </summary>
        private void bCancellaPremio_Click(object sender, RoutedEventArgs e)
        {
            if (tGruppoPremioRiservatoNew.Text == "") return;
            if (!int.TryParse(tGruppoPremioRiservatoNew.Text, out _)) return;
            MessageBoxResult result = MessageBox.Show("Sei sicuro di voler procedre alla cancellazione del gruppo premio selezionato?", "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                // The child tables premi_importi and premi_catqua are emptied first because their
                // subselects find the ids in premi; deleting premi first would leave those
                // subselects with no rows to match.
                string query = "delete from gestgaredb.premi_importi where idpremi in (select id from gestgaredb.premi where Anno =  " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and GruppoPremioRiservato = " + tGruppoPremioRiservatoNew.Text + ")";
                MainWindow._controller.EseguiQueryGenerica(query);
                query = "delete from gestgaredb.premi_catqua where idpremi in (select id from gestgaredb.premi where Anno =  " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and GruppoPremioRiservato = " + tGruppoPremioRiservatoNew.Text + ")";
                MainWindow._controller.EseguiQueryGenerica(query);
                query = "delete from gestgaredb.premi where Anno =  " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and GruppoPremioRiservato = " + tGruppoPremioRiservatoNew.Text;
                MainWindow._controller.EseguiQueryGenerica(query);
                MessageBox.Show("Gruppo Premio Cancellato!");
                // After deleting, the detail table is cleared and the prize list is reloaded
                // through _01_ElencoPremi.
                dtPremiRiservati.Rows.Clear();
                _01_ElencoPremi();
            }
        }

        /// <summary>
        /// Only child nodes (items whose parent is a TreeViewItem) load a group; top-level nodes
        /// are ignored. The child's Tag must be an integer group number.
        /// </summary>
        private void tvPremiRiservati_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.TreeViewItem tvItems = tvPremiRiservati.SelectedItem as System.Windows.Controls.TreeViewItem;
            if (tvItems != null)
            {
                System.Windows.Controls.TreeViewItem tvParent = tvItems.Parent as System.Windows.Controls.TreeViewItem;
                if (tvParent != null)
                {
                    string gruppo = tvItems.Tag.ToString().Trim();
                    if (!int.TryParse(gruppo, out _)) return;
                    string sql = "Select * from gestgaredb.premi where Anno = " + MainWindow.glo.anno.ToString().Trim() + @" and Gara = 
                        " + MainWindow.glo.gara.ToString().Trim() + @" and GruppoPremioRiservato = " + gruppo + " order by Gruppo";
                    DataTable dt = MainWindow._controller.EseguiQuery(sql);
                    if (dt.Rows.Count > 0)
                    {
                        // The header fields come from the first premi row of the group, in Gruppo
                        // order.
                        tImportoPremiRiservatiNew.Text = dt.Rows[0]["Importo_Lordo_Riservati"].ToString().Trim();
                        tNumeroPremiRiservatiNew.Text = dt.Rows[0]["NumeroPremiRiservato"].ToString().Trim();
                        tGruppoPremioRiservatoNew.Text = gruppo;
                        // ContaReiscritti equal to "S" checks the box; any other value clears it.
                        cbEscludiPremiAssegnatiNew.IsChecked = dt.Rows[0]["ContaReiscritti"].ToString().Trim() == "S" ? true : false;
                        //Vado ad aprire il riservato che contiene le categorie e qualifiche da scorrere
                        dtPremiRiservati = MainWindow._controller._01_CalcolaPremiRiservati(Convert.ToInt32(tNumeroPremiRiservatiNew.Text), gruppo, MainWindow.glo.anno, MainWindow.glo.gara);
                        tGruppoPremioRNew.Text = dt.Rows[0]["Gruppo"].ToString().Trim();
                        tAliquotaRiservatiNew.Text = dt.Rows[0]["Ritenuta_Acconto"].ToString().Trim();

                        // Removing columns from index Count-6 down to 0 keeps only the last five.
                        // For 9 columns it removes indices 3,2,1,0. Going backwards keeps the
                        // remaining indices valid, and with five or fewer columns nothing is
                        // removed.
                        for (int i = dtPremiRiservati.Columns.Count - 6; i >= 0; i--)
                        {
                            dtPremiRiservati.Columns.RemoveAt(i);
                        }

                        dgPremiRiservatiNew.ItemsSource = dtPremiRiservati.DefaultView;
                    }
                }
            }
        }
        /// <summary>
        /// Saves the race and the reserved prizes. It refuses while
        /// MainWindow.calcolo_premi_in_corso is set, and it requires a numeric count, a numeric
        /// amount and at least one detail row.
        /// </summary>
        private void bTerminaRiservatiNew_Click(object sender, RoutedEventArgs e)
        {
            //PROGRAMMA GARA
            try
            {
                if (MainWindow.calcolo_premi_in_corso)
                {
                    MessageBox.Show("Calcolo premi riservati in corso, riprovare tra qualche minuto");
                    return;
                }

                //PREMIO RISERVATO
                if (int.TryParse(tNumeroPremiRiservatiNew.Text, out int numeropremiriservato) == false)
                {
                    MessageBox.Show("Indicare il numero dei premi");
                    return;
                }
                if (decimal.TryParse(tImportoPremiRiservatiNew.Text, out decimal importorisriservato) == false)
                {
                    MessageBox.Show("Indicare l'importo dei premi");
                    return;
                }
                if (dtPremiRiservati.Rows.Count == 0)
                {
                    MessageBox.Show("Inserire il dettaglio dei premi");
                    return;
                }
                int numPremiSelezionati = 0;
                for (int x = 0; x < dtPremiRiservati.Rows.Count; x++)
                {
                    // Column 3 must hold integer text, which the rows from the add handler do
                    // ("0").
                    numPremiSelezionati += Convert.ToInt32(dtPremiRiservati.Rows[x][3].ToString().Trim());
                }

                // Saving proceeds only if _01_ControllaGara and then _01_ScriviGara both return
                // true; scrivipriorita runs before the prizes are written.
                if (_01_ControllaGara(tAnno.Text, tGara.Text))
                {
                    if (_01_ScriviGara(tAnno.Text, tGara.Text))
                    {
                        scrivipriorita();
                        // The global year and race are set from the text boxes before
                        // _01_ScriviPremiRiservatiNew runs. Convert.ToInt32 throws on non-numeric
                        // text, which the catch shows as a message.
                        MainWindow.glo.anno = Convert.ToInt32(tAnno.Text);
                        MainWindow.glo.gara = Convert.ToInt32(tGara.Text);
                        if (_01_ScriviPremiRiservatiNew("S")) MessageBox.Show("Memorizzazione avvenuta correttamente");
                        MainWindow.glo.anno = Convert.ToInt32(tAnno.Text);
                        MainWindow.glo.gara = Convert.ToInt32(tGara.Text);
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        /// <summary>
        /// Copies the checkbox state to every category. IsChecked.Value throws if the checkbox is
        /// ever in the null (indeterminate) state.
        /// </summary>
        private void chSelezionaTuttiCategorie_Click(object sender, RoutedEventArgs e)
        {
            for (int x = 0; x < Categorie.Count; x++)
            {
                Categorie[x].IsSelected = chSelezionaTuttiCategorie.IsChecked.Value;
            }
        }

        /// <summary>
        /// Same as the category version, applied to every qualifica including index 0.
        /// </summary>
        private void chSelezionaTuttiQualifiche_Click(object sender, RoutedEventArgs e)
        {
            for (int x = 0; x < Qualifiche.Count; x++)
            {
                Qualifiche[x].IsSelected = chSelezionaTuttiQualifiche.IsChecked.Value;
            }
        }

        /// <summary>
        /// Prepares text to be placed between single quotes in the concatenated SQL. Null becomes
        /// "", backslashes are doubled and single quotes are doubled, e.g. l'arma\x becomes
        /// l''arma\\x.
        /// </summary>
        private static string TestoSql(string valore)
        {
            if (valore == null) return "";
            return valore.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
