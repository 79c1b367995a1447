/*
 * Registration-page code for a shooting race. It builds MySQL text by joining label, text-box and
 * page-field values, runs it through MainWindow._controller.EseguiQuery, and shows the rows in
 * grids or combo boxes. Typing a card number fills dgFiltroTiratori from the central shooter
 * tables. Double-clicking a row there copies that shooter into the form, and picks the
 * re-registration number, team and region code. Changing the category recomputes the fees.
 * _90_GeneraIscrittiCasuali picks random eligible shooters and writes them one at a time through
 * _02C_ScriviIscrizioni. It then reloads the list with popolaiscritti and sets
 * MainWindow.aggiorna_iscritti.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using MimeKit;
using MailKit.Net.Smtp;
using GestGareC_Controller;

using System.IO;
using DataTable = System.Data.DataTable; 
using Microsoft.Win32;


namespace GestGareC_View
{
    public partial class Iscrizioni : System.Windows.Controls.Page, Interface1
    {
        /// <summary>
        /// Prepares a value for use inside a single-quoted SQL literal. Null becomes empty text.
        /// Backslashes are doubled first, then each quote gets a backslash in front. The order
        /// matters: O'Neil becomes O\'Neil, but doing the steps the other way round would give
        /// O\\'Neil, which closes the literal early.
        /// </summary>
        private static string sqlEsc(string valore)
        {
            return (valore ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Loads the registrations for the year and race shown in lAnno and lGara whose name
        /// contains the filter text. An empty filter gives '%%', which matches every non-null name.
        /// Rows come back sorted by progressive number, then re-registration number.
        /// </summary>
        void popolaiscritti()
        {
            string sQuery;
            // The Pettorale subquery searches only the heats (batterie) of the row's own race, and
            // limit 0,1 keeps it to one value. The column aliases become the DataView column names
            // the grid binds to. Year and race go in unquoted as numbers.
            sQuery = "SELECT Progressivo 'Progressivo', Reiscrizione 'Reiscrizione', (Select Pettorale from gestgaredb.batterie_posizione b where a.Progressivo = b.Progressivo and a.Reiscrizione = b.Reiscrizione and b.IdBatteria in \r\n" +
                    "            (select id from gestgaredb.batterie c where c.idgara = a.idgara) limit 0,1) 'Pettorale', Cognome_Nome 'Tiratore', \r\n" +
                    "            Categoria , Qualifica, Squadra, Cat_Squadra, Criteri_Squadra 'Criteri', Tessera, GruppoSorteggio 'Gruppo per sorteggio', MatPom,GiornoIsc, Nazione " +
                    " FROM ISCRIZIONI a\r\n            WHERE ANNO=" + lAnno.Content?.ToString() + " AND GARA=" + lGara.Content?.ToString() + " and Cognome_Nome like '%" + sqlEsc(tTiratoreFiltro.Text) + "%' order by Progressivo, Reiscrizione";
            DataTable tIscritti = MainWindow._controller.EseguiQuery(sQuery);
            dgTiratori.ItemsSource = tIscritti.DefaultView;
            dgTiratori.Background = new SolidColorBrush(Colors.LightGreen);
        }

        /// <summary>
        /// Fills the gun combo box. The empty first item lets the user leave the gun blank. Each
        /// later item is "code - description", built from the first two columns and trimmed. Items
        /// are appended without clearing the list first.
        /// </summary>
        void popolafucili()
        {
            string sQuery = "Select * from tabfucili order by Descrizione";
            DataTable dati = MainWindow._controller.EseguiQuery(sQuery);
            cFucile.Items.Add("");
            for (int i = 0; i < dati.Rows.Count; i++)
            {
                cFucile.Items.Add(dati.Rows[i][0].ToString().Trim() + " - " + dati.Rows[i][1].ToString().Trim());
            }
        }

        /// <summary>
        /// Adds one unselected ClassificheSpeciali entry, named "Codice - Descrizione", for each
        /// special ranking linked to the current year and race's programme. The = subquery needs at
        /// most one programma row for that year and race, because MySQL rejects a scalar subquery
        /// that returns more rows.
        /// </summary>
        void popolaclassifichespeciali()
        {
            string sQuery = $@"SELECT * FROM gestgaredb.programma_claspeciali a, gestgaredb.tabclaspeciali b where 
                a.claspeciale = b.Codice and idprogramma = (select id from gestgaredb.programma c where c.ANNO={lAnno.Content?.ToString() } 
                AND c.GARA={ lGara.Content?.ToString()}) order by b.Descrizione";
            DataTable rtgaraspeciale = MainWindow._controller.EseguiQuery(sQuery);
            foreach (DataRow row in rtgaraspeciale.Rows)
            {
                ListaTipiGara.Add(new ClassificheSpeciali
                {
                    Nome = row["Codice"].ToString() + " - " + row["Descrizione"].ToString(),
                    IsSelected = false
                });
            }
        }

        /// <summary>
        /// Fills the cartridge combo box the same way as the gun list: an empty first item, then
        /// "code - description" entries, appended without clearing.
        /// </summary>
        void popolacartucce()
        {
            string sQuery = "Select * from tabcartucce order by Descrizione";
            DataTable dati = MainWindow._controller.EseguiQuery(sQuery);
            cCartucce.Items.Add("");
            for (int i = 0; i < dati.Rows.Count; i++)
            {
                cCartucce.Items.Add(dati.Rows[i][0].ToString().Trim() + " - " + dati.Rows[i][1].ToString().Trim());
            }
        }

        private void tabcontrol_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing when no registration is loaded, that is, when the progressive label is
        /// empty. Deletion needs a Yes answer. Afterwards the shared MainWindow.aggiorna_iscritti
        /// flag is set to 1.
        /// </summary>
        private void bCancella_Click(object sender, RoutedEventArgs e)
        {
            if (lProgressivo.Content.ToString() == "") return;
            var Answer = System.Windows.MessageBox.Show("Sei sicuro di voler cancellare l'iscritto?", "Cancellazione Iscritto", MessageBoxButton.YesNo);
            if (Answer == MessageBoxResult.No) return;
            _02_CancellaIscritto();
            MainWindow.aggiorna_iscritti = 1;
        }

        /// <summary>
        /// Asks the controller to write the receipt for the loaded registration. The controller
        /// fills count and count_send by reference, and the receipt is printed only when count_send
        /// comes back above zero.
        /// </summary>
        private void bStampaRicevuta_Click(object sender, RoutedEventArgs e)
        {
            if (lProgressivo.Content.ToString() == "") return;
            int count = 0;
            int count_send = 0;
            int prog = 0;

            // If the label text is not a number, TryParse leaves prog at 0, and that 0 is what
            // gets passed on.
            xBool = int.TryParse(lProgressivo.Content.ToString(), out prog);
            MainWindow._controller._02C1_ScriviRicevutaIscrizioni(MainWindow.glo.idgara, prog, tReiscrizione.Text, ref count, ref count_send);
            if (count_send > 0) _81_stampaRicevutaIscrizioni(prog, tReiscrizione.Text);
        }

        private void tCognome_Nome_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            
        }

        private void tReiscrizione_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tCognome_Nome_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }
        private void tCognome_Nome_GotFocus(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Hides the shooter lookup grid once the user moves on to the re-registration box.
        /// </summary>
        private void tReiscrizione_GotFocus(object sender, RoutedEventArgs e)
        {
            dgFiltroTiratori.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Copies the chosen shooter from the lookup grid into the form. It does nothing without a
        /// specialty code. It only reacts when the element under the mouse sits inside a
        /// DataGridCell, so double-clicks on headers or empty space are ignored. Exactly one row
        /// must be selected.
        /// </summary>
        private void dgFiltroTiratori_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (codice_specialita == "") return;
            var element = e.MouseDevice.DirectlyOver;
            if (element == null || !(element is FrameworkElement)) return;
            if (((FrameworkElement)element).Parent is System.Windows.Controls.DataGridCell)
            {
                var grid = sender as System.Windows.Controls.DataGrid;
                if (grid == null || grid.SelectedItems == null || grid.SelectedItems.Count != 1) return;
                var rowView = grid.SelectedItem as DataRowView;
                if (rowView == null) return;
                var row = rowView.Row;

                // The positions follow the column order of the query in tTessera_TextChanged: 0
                // name, 1 card, 2 birth date, 3 category, 4 qualification, 5 and 6 society code
                // and name, 7 region, 8 Anno, 9 Sesso.
                string cognomenome = row.ItemArray[0].ToString().Trim();
                string tessera = row.ItemArray[1].ToString().Trim();
                // With ten columns, Length - 2 is index 8, the Anno membership-year column.
                string Anno = row.ItemArray[row.ItemArray.Length - 2].ToString().Trim();
                if (Anno != DateTime.Now.Year.ToString().Trim())
                {
                    var Q = System.Windows.MessageBox.Show("Il tiratore non risulta tesserato nell'anno in corso. Vuoi iscriverlo comunque?", "ATTENZIONE", MessageBoxButton.YesNo,
                        MessageBoxImage.Question);
                    if (Q == MessageBoxResult.No)
                        return;
                }
                string sQuery;
                // Fetches this card's latest registration in the current race. Ordering by
                // Reiscrizione descending with limit 0,1 returns the highest re-registration
                // number.
                sQuery = "select Reiscrizione, Progressivo from gestgaredb.iscrizioni where Anno = " + lAnno.Content?.ToString() + " and Gara = " + lGara.Content?.ToString() + " and Tessera = '" + sqlEsc(tessera) + "' order by Reiscrizione DESC limit 0,1";
                DataTable dati = MainWindow._controller.EseguiQuery(sQuery);
                // "0" marks a first registration and stays if no earlier row exists.
                tReiscrizione.Text = "0";
                if (dati.Rows.Count > 0)
                {
                    // When the page field reiscrizione is "N", a shooter who is already registered
                    // cannot be entered again.
                    if (reiscrizione == "N")
                    {
                        System.Windows.MessageBox.Show("Tiratore già iscritto, impossibile continuare");
                        return;
                    }
                    var Q = System.Windows.MessageBox.Show("Il tiratore è già iscritto, procedere con la reiscrizione?", "ATTENZIONE", MessageBoxButton.YesNo,
                        MessageBoxImage.Question);
                    if (Q == MessageBoxResult.No)
                        return;
                    // The new re-registration number is the latest one plus 1, so a stored 2
                    // becomes 3. The existing progressive number is reused, so all entries for the
                    // shooter share it. Convert.ToInt32 throws if the stored value is not numeric.
                    tReiscrizione.Text = (Convert.ToInt32(dati.Rows[0][0].ToString().Trim()) + 1).ToString().Trim();
                    lProgressivo.Content = dati.Rows[0][1].ToString().Trim();
                    lProgressivo_Last.Content = (lProgressivo.Content);
                }
                string sesso = "";

                string dtn = row.ItemArray[2].ToString().Trim();
                string categoria = row.ItemArray[3].ToString().Trim();
                string qualifica = row.ItemArray[4].ToString().Trim();
                string codsoc = row.ItemArray[5].ToString().Trim();
                string descrsoc = row.ItemArray[6].ToString().Trim();
                sesso = row.ItemArray[9].ToString().Trim();

                tCognome_Nome.Text = cognomenome;
                tTessera.Text = tessera;

                cSesso.Text = sesso;

                tCodiceSocieta.Text = codsoc;
                // The team is pre-filled only when a team mode is active and the team box is
                // empty. It takes the first team already used by the same society in this race.
                if (MainWindow.glo.squadreNonPrefissate == 1 | MainWindow.glo.squadrePrefissate == 1)
                {
                    if (cSquadra.Text.Trim() == "")
                    {
                        sQuery = "SELECT Squadra, Cat_Squadra, Criteri_Squadra FROM gestgaredb.iscrizioni WHERE idGara = " + MainWindow.glo.idgara.ToString() + " and societa = '" + sqlEsc(codsoc) + "' AND SQUADRA <>''";
                        DataTable dtSquadre = MainWindow._controller.EseguiQuery(sQuery);
                        if (dtSquadre.Rows.Count > 0)
                        {
                            cSquadra.Text = dtSquadre.Rows[0][0].ToString();
                            tCatSquadra.Text = dtSquadre.Rows[0][1].ToString();
                            cbCriterioSquadra.SelectedIndex = -1;
                            // A criterion item matches when its text before the first '-' equals
                            // the stored value; for example, an item "2 - x" matches "2". If
                            // nothing matches, the index set to -1 above stays.
                            for (int f = 0; f < cbCriterioSquadra.Items.Count; f++)
                            {
                                if (cbCriterioSquadra.Items[f].ToString().Trim().Split('-')[0].Trim() == dtSquadre.Rows[0][2].ToString().Trim())
                                {
                                    cbCriterioSquadra.SelectedIndex = f;
                                    break;
                                }
                            }
                        }
                    }

                }

                tNomeSocieta.Text = descrsoc;

                dgFiltroTiratori.Visibility = System.Windows.Visibility.Hidden;
                // Clearing both selections first means a category or qualification with no
                // matching item ends up unselected rather than keeping the old choice.
                cQualifica.SelectedIndex = -1;
                cCategoria.SelectedIndex = -1;

                tRegione.Text = row.ItemArray[7].ToString().Trim();
                tCodReg.Text = "";
                string squery;
                // Looks up the region code by region name. tCodReg stays empty when there is no
                // match.
                squery = "SELECT CODICE FROM quariza.codificaregioni WHERE REGIONE='" + sqlEsc(tRegione.Text) + "'";

                DataTable dtCodReg = MainWindow._controller.EseguiQuery(squery);
                if (dtCodReg.Rows.Count > 0) tCodReg.Text = dtCodReg.Rows[0][0].ToString();
                dtCodReg.Dispose();
                // Combo items are matched on exact trimmed text, and the first match wins.
                for (int f = 0; f < cCategoria.Items.Count; f++)
                {
                    if (cCategoria.Items[f].ToString().Trim() == categoria)
                    {
                        cCategoria.SelectedIndex = f;
                        break;
                    }
                }
                for (int f = 0; f < cQualifica.Items.Count; f++)
                {
                    if (cQualifica.Items[f].ToString().Trim() == qualifica)
                    {
                        cQualifica.SelectedIndex = f;
                        break;
                    }
                }
                DateTime gn;
                // The lookup query formats the birth date as dd/MM/yyyy, which is the only format
                // accepted here. If parsing fails, the date picker keeps its old value.
                if (DateTime.TryParseExact(dtn, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out gn))
                {
                    dtpDataNascita.SelectedDate = gn;
                }
            }
        }

        // Ricerca dei tiratori dal file centralizzato
        private void tTessera_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fewer than three characters starts no search, and the grid keeps showing its
            // previous results.
            if (tTessera.Text.Length < 3) return;
            // Looks up shooters whose card contains the typed text. Category and qualification
            // come from scalar subqueries for the current specialty, and MySQL fails if one card
            // has more than one row for that specialty. The region comes from the first
            // municipality and province matching the society's ISTAT code. The column order is
            // what the double-click handler relies on.
            DataTable dati = MainWindow._controller.EseguiQuery($@"select Cognome_Nome 'Tiratore', Tessera,DATE_FORMAT(Data_Nascita,'%d/%m/%Y') 'Data di Nascita', (select Categoria from quariza.tiratoririga b where a.Tessera = b.Tessera and Specialita = '" + sqlEsc(codice_specialita) + "') 'Categoria', \r\n" +
                @"(select Qualifica from quariza.tiratoririga b where a.Tessera = b.Tessera and Specialita = '" + sqlEsc(codice_specialita) + "' ) 'Qualifica',\r\n" +
                @"a.Societa 'Codice Soc', b.ragionesociale 'Descrizione Soc', (select d.Regione from quariza.comuni c, quariza.province d where c.Provincia = d.codice and 
                c.CodiceIstat = b.codiceistat limit 0,1) 'Regione', a.Anno, a.Sesso
                from quariza.tiratoritestata a, quariza.societa b  where Tessera like '%" + sqlEsc(tTessera.Text) + "%' and a.Societa = b.codice order by Cognome_Nome");
            if (dati == null) return;
            dgFiltroTiratori.ItemsSource = dati.DefaultView;
        }

        /// <summary>
        /// Recomputes the entry fee and the field-service fee. It returns early while the page
        /// field leggo is true.
        /// </summary>
        private void cCategoria_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (leggo) return;
            string sQuery = "";
            if (cCategoria.SelectedIndex >= 0)
            {
                // When a qualification is selected, the fee is looked up by qualification;
                // otherwise it is looked up by category. Index 0 of the qualification list counts
                // as no qualification. These queries use the year and race from MainWindow.glo,
                // not from the labels.
                sQuery = @"select * from gestgaredb.importiiscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() +
                        " and " + (cQualifica.SelectedIndex <= 0 ? "Categoria = '" + sqlEsc(cCategoria.Items[cCategoria.SelectedIndex].ToString().Trim()) + "' " :
                         " Qualifica = '" + sqlEsc(cQualifica.Items[cQualifica.SelectedIndex].ToString().Trim()) + "'");
                DataTable dt1 = MainWindow._controller.EseguiQuery(sQuery);
                if (dt1.Rows.Count > 0)
                {
                    // The fee is read from the fifth column (index 4) of importiiscrizioni.
                    tIscrizione.Text = dt1.Rows[0][4].ToString().Trim();
                }
            }
            sQuery = @"select Importo_Servizio_Campo from gestgaredb.programma where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
            DataTable dt = MainWindow._controller.EseguiQuery(sQuery);
            if (dt.Rows.Count > 0)
            {
                tServizioCampo.Text = dt.Rows[0][0].ToString().Trim();
            }
            // For a re-registration, the programme's Importo_Reiscrizione replaces any category or
            // qualification fee set above.
            if (tReiscrizione.Text != "0")
            {
                sQuery = @"select Importo_Reiscrizione from gestgaredb.programma where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
                DataTable dt2 = MainWindow._controller.EseguiQuery(sQuery);
                tIscrizione.Text = dt2.Rows[0][0].ToString().Trim();
            }
        }

        /// <summary>
        /// Creates up to numero test registrations from randomly picked eligible shooters. modo 0
        /// gives no team, 1 puts each shooter in a random team, and 2 fills teams in order.
        /// nsquadre arrives as shooters per team, and 0 means 10.
        /// </summary>
        private void _90_GeneraIscrittiCasuali(int modo, int numero, int nsquadre, int nazioni)
        {
            // The wait cursor is cleared on every exit path below, including the early return and
            // the exception handler.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (nsquadre == 0) nsquadre = 10;
                int ns = nsquadre;
                // From here on, ns is the number of shooters per team and nsquadre is the number
                // of teams. For example, 50 shooters with ns = 10 gives 5 teams. The division
                // rounds up, so a partial last team still gets its own slot.
                nsquadre = (numero + ns - 1) / ns;
                string[] Squadre;
                string[] Categorie_Squadre;
                Squadre = new string[nsquadre];
                Categorie_Squadre = new string[nsquadre];
                string Squadra = "";
                string CatSqu = "";
                string Nazione = "";
                int nnn = 0;
                if (modo > 0)
                {
                    int xy;
                    for (int i = 0; i < nsquadre; i++)
                    {
                        // Team names use the last two digits of 101 + i: i = 0 gives "101", then
                        // "01", so "Squa01"; i = 11 gives "Squa12".
                        Squadre[i] = "Squa" + (101 + i).ToString().Substring(1, 2);
                        // Team categories cycle "1" to "5": i = 0 gives "1", i = 4 gives "5", i =
                        // 5 gives "1" again.
                        xy = i % 5;
                        Categorie_Squadre[i] = (xy + 1).ToString().Trim();
                    }
                }
                string sQuery = "";

                // Nation codes are loaded into the page field tNaz only when nations are
                // requested. Each new shooter then gets a random code from it.
                if (chNazioni.IsChecked == true)
                {
                    tNaz = MainWindow._controller.EseguiQuery("SELECT CODICE FROM TABNAZIONI");
                }
                DataTable rt, rt1, rt2, rt3, rt4, tGara;
                rt = new DataTable();
                rt1 = new DataTable();
                rt2 = new DataTable();
                rt3 = new DataTable();
                rt4 = new DataTable();
                tGara = new DataTable();
                // LeggiGara fills the race tables by reference. Here, rt2 supplies the allowed
                // categories and rt3 the allowed qualifications, each read from column 1.
                // read_gara is reused later to hold each write's result.
                bool read_gara = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref rt, ref rt1, ref rt2, ref rt3, ref rt4, ref tGara);
                // Candidates are shooters of the current specialty whose record is for the current
                // year. The birth date is formatted yyyy-MM-dd so it can be stored unchanged.
                sQuery = "SELECT  tiratoritestata.Cognome_Nome 'Tiratore', tiratoritestata.Tessera, tiratoritestata.Sesso, tiratoririga.CATEGORIA, tiratoririga.QUALIFICA,  DATE_FORMAT(tiratoritestata.Data_Nascita, '%Y-%m-%d') 'Data_Nascita', tiratoritestata.Societa FROM quariza.tiratoririga, quariza.tiratoriTESTATA WHERE tiratoririga.TESSERA = tiratoriTESTATA.TESSERA AND SPECIALITA = '" + sqlEsc(codice_specialita) + "' and anno = YEAR(NOW()) ";
                // Either one chosen category, or one CATEGORIA term for each race category joined
                // by OR, with the parenthesis closed after the last term.
                if (cCategoria_Test.Text != "" & cCategoria_Test.Text != "TUTTE")
                {
                    sQuery += @" AND CATEGORIA='" + sqlEsc(cCategoria_Test.Text) + @"' ";
                }
                else
                {
                    sQuery += @" AND (";

                    for (int i = 0; i < rt2.Rows.Count; i++)
                    {
                        sQuery += "CATEGORIA='" + sqlEsc(rt2.Rows[i][1]?.ToString()) + "' ";
                        if (i < rt2.Rows.Count - 1) sQuery += " OR "; else sQuery += ") ";
                    }
                }
                if (cQualifica_Test.Text != "" & cQualifica_Test.Text != "TUTTE")
                {
                    sQuery += @" AND QUALIFICA='" + sqlEsc(cQualifica_Test.Text) + "' ";
                }
                else
                {
                    if (rt3.Rows.Count > 0)
                    {
                        sQuery += " AND (";

                        for (int i = 0; i < rt3.Rows.Count; i++)
                        {
                            sQuery += "QUALIFICA='" + sqlEsc(rt3.Rows[i][1]?.ToString()) + "' ";
                            // The list always ends with QUALIFICA='', so shooters without a
                            // qualification still qualify. Rows A and B give (QUALIFICA='A' OR
                            // QUALIFICA='B' OR QUALIFICA=''). An empty rt3 adds no condition at
                            // all.
                            if (i < rt3.Rows.Count - 1) sQuery += " OR "; else sQuery += " OR QUALIFICA='') ";
                        }
                    }
                }

                DataTable candidati = MainWindow._controller.EseguiQuery(sQuery);
                int rigaCasuale = 0;
                int nn = 0;
                int count = 0;
                // New progressive numbers continue from the highest one in this race. If the
                // highest is 42, the first new registration gets 43.
                DataTable tIscritti = MainWindow._controller.EseguiQuery("select progressivo from Iscrizioni where IDGARA=" + MainWindow.glo.idgara.ToString() + " order by Progressivo desc");
                if (tIscritti.Rows.Count > 0)
                {
                    count = Convert.ToInt32(tIscritti.Rows[0][0]);
                }
                if (candidati.Rows.Count == 0)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    System.Windows.MessageBox.Show("Non risultano tiratori con le caratteristiche richieste");
                    return;
                }
                Random Rand = new Random();
                int Tiratori = 0;
                // Runs at most as many rounds as there are candidates, picking rows at random with
                // repeats allowed. An already registered card is skipped and counted in Tiratori.
                // The loop stops at numero successful writes, at more than 1000 skips, or when the
                // rounds run out, so fewer than numero registrations can result.
                for (int x = 0; x < candidati.Rows.Count; x++)
                {
                    rigaCasuale = Rand.Next(0, candidati.Rows.Count);
                    sQuery = "SELECT * FROM ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND TESSERA='" + sqlEsc(candidati.Rows[rigaCasuale]["Tessera"]?.ToString()) + "'";
                    DataTable xx = MainWindow._controller.EseguiQuery(sQuery);
                    if (xx.Rows.Count == 0)
                    {
                        // Registro in iscrizioni
                        count++;

                        // A single-row table is built one column at a time, with names matching
                        // the registration fields passed to _02C_ScriviIscrizioni. The row is
                        // added before the columns, and each new column still gives it a value
                        // slot, starting as DBNull.
                        DataTable isc = new DataTable();
                        isc.Rows.Add();

                        isc.Columns.Add("IdGara", typeof(int));
                        isc.Rows[0]["IdGara"] = MainWindow.glo.idgara;

                        isc.Columns.Add("Anno", typeof(int));
                        isc.Rows[0]["Anno"] = MainWindow.glo.anno;

                        isc.Columns.Add("Gara", typeof(int));
                        isc.Rows[0]["Gara"] = MainWindow.glo.gara;

                        isc.Columns.Add("Progressivo", typeof(int));
                        isc.Rows[0]["Progressivo"] = count;

                        isc.Columns.Add("Reiscrizione", typeof(string));
                        isc.Rows[0]["Reiscrizione"] = "0";

                        isc.Columns.Add("Cognome_Nome", typeof(string));
                        isc.Rows[0]["Cognome_Nome"] = candidati.Rows[rigaCasuale]["Tiratore"];

                        isc.Columns.Add("Tessera", typeof(string));
                        isc.Rows[0]["Tessera"] = candidati.Rows[rigaCasuale]["Tessera"];

                        isc.Columns.Add("bibNumber", typeof(int));
                        isc.Rows[0]["bibNumber"] = 0;

                        isc.Columns.Add("Codice_Regione_Tessera", typeof(string));
                        isc.Rows[0]["Codice_Regione_Tessera"] = "";

                        isc.Columns.Add("Categoria", typeof(string));
                        isc.Rows[0]["Categoria"] = candidati.Rows[rigaCasuale]["Categoria"];

                        isc.Columns.Add("Qualifica", typeof(string));
                        // The qualification is copied only when the test qualification box has
                        // text; otherwise it is stored as an empty string.
                        if (cQualifica_Test.Text != "") isc.Rows[0]["Qualifica"] = candidati.Rows[rigaCasuale]["Qualifica"]; else isc.Rows[0]["Qualifica"] = "";

                        if (chNazioni.IsChecked == true)
                        {
                            if (tNaz.Rows.Count > 0)
                            {
                                nnn = Rand.Next(0, tNaz.Rows.Count);
                                Nazione = tNaz.Rows[nnn][0].ToString();
                            }
                        }
                        isc.Columns.Add("Nazione", typeof(string));
                        isc.Rows[0]["Nazione"] = Nazione;

                        isc.Columns.Add("Sesso", typeof(string));
                        isc.Rows[0]["Sesso"] = candidati.Rows[rigaCasuale]["Sesso"];

                        isc.Columns.Add("Importo_Iscrizione", typeof(decimal));
                        isc.Rows[0]["Importo_Iscrizione"] = 0;

                        isc.Columns.Add("Sconto_Soci", typeof(decimal));
                        isc.Rows[0]["Sconto_Soci"] = 0;

                        isc.Columns.Add("Fucile", typeof(string));
                        isc.Rows[0]["Fucile"] = "";

                        isc.Columns.Add("Cartucce", typeof(string));
                        isc.Rows[0]["Cartucce"] = "";

                        isc.Columns.Add("Importo_Servizio_Campo", typeof(decimal));
                        isc.Rows[0]["Importo_Servizio_Campo"] = 0;

                        isc.Columns.Add("Calibro", typeof(decimal));
                        isc.Rows[0]["Calibro"] = 0;

                        isc.Columns.Add("Giorni", typeof(int));
                        isc.Rows[0]["Giorni"] = giorniDiDifferenza;

                        isc.Columns.Add("Data_Nascita", typeof(string));
                        // An empty birth date is stored as "1900-01-01".
                        isc.Rows[0]["Data_Nascita"] = (candidati.Rows[rigaCasuale]["Data_Nascita"].ToString().Trim() == "" ? "1900-01-01" : candidati.Rows[rigaCasuale]["Data_Nascita"]);

                        isc.Columns.Add("Societa", typeof(string));
                        isc.Rows[0]["Societa"] = candidati.Rows[rigaCasuale]["Societa"];

                        // Under modo 0, Squadra and CatSqu keep their initial empty values.
                        if (modo == 1)
                        {
                            nnn = Rand.Next(0, nsquadre);
                            Squadra = Squadre[nnn];
                            CatSqu = Categorie_Squadre[nnn];
                        }

                        if (modo == 2)
                        {
                            // Sequential fill uses successful writes so far: with ns = 10, nn from
                            // 0 to 9 gives team 0 and nn = 10 gives team 1. Since nn stays below
                            // numero and nsquadre is numero / ns rounded up, the index stays in
                            // range.
                            nnn = (nn / ns);
                            Squadra = Squadre[nnn];
                            CatSqu = Categorie_Squadre[nnn];
                        }

                        isc.Columns.Add("Squadra", typeof(string));
                        isc.Rows[0]["Squadra"] = Squadra;

                        isc.Columns.Add("Cat_Squadra", typeof(string));
                        isc.Rows[0]["Cat_Squadra"] = CatSqu;

                        isc.Columns.Add("Criteri_Squadra", typeof(int));
                        isc.Rows[0]["Criteri_Squadra"] = 1;

                        isc.Columns.Add("IndirizzoEMail", typeof(string));
                        isc.Columns.Add("MatPom", typeof(string));
                        // With afternoon/morning sessions on, the value is "P" when rbPome1 is
                        // checked and "M" otherwise. Otherwise the column stays DBNull.
                        if (MainWindow.glo.MatPom == true)
                        {
                            if (rbPome1.IsChecked == true) isc.Rows[0]["MatPom"] = "P"; else isc.Rows[0]["MatPom"] = "M";
                        }
                        isc.Columns.Add("GiornoIsc", typeof(int));
                        isc.Rows[0]["GiornoIsc"] = 0;
                        // GiornoIsc becomes 1 when the second-day option is on and either
                        // rb2giorno or chIsc2g is checked. It stays 0 otherwise.
                        if (MainWindow.glo.Isc_2Giorno == true)
                        {
                            if (rb2giorno.IsChecked == true) isc.Rows[0]["GiornoIsc"] = 1;
                        }
                        isc.Columns.Add("GruppoSorteggio", typeof(string));
                        isc.Rows[0]["GruppoSorteggio"] = "";
                        if (MainWindow.glo.Isc_2Giorno == true)
                        {
                            if (chIsc2g.IsChecked == true) isc.Rows[0]["GiornoIsc"] = 1;
                        }
                        isc.Columns.Add("EscludeReintegro", typeof(string));
                        isc.Rows[0]["EscludeReintegro"] = "0";
                        isc.Columns.Add("Status", typeof(int));
                        isc.Rows[0]["Status"] = 0;
                        isc.Columns.Add("IndirizzoEmail", typeof(string));
                        isc.Rows[0]["IndirizzoEmail"] = "";
                        read_gara = MainWindow._controller._02C_ScriviIscrizioni(isc);
                        // Only a successful write counts toward numero and toward the sequential
                        // team position.
                        if (read_gara) nn += 1;
                        if (nn >= numero) break;

                    }
                    else Tiratori++;
                    if (Tiratori > 1000) break;
                    xx.Dispose();
                }
                // The list is reloaded and the shared flag set. The message reports count, which
                // is the highest progressive number reached.
                popolaiscritti();
                MainWindow.aggiorna_iscritti = 1;
                System.Windows.Input.Mouse.OverrideCursor = null;
                System.Windows.MessageBox.Show("Operazione completata. In totale ci sono " + count.ToString() + " iscritti");
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
