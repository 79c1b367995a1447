/*
 * Generates entries for the current race from the shooter archive in several modes, and fills the
 * manual entry form from a single match in the shooter filter grid. Handlers read counts or search
 * results from page controls and query through MainWindow._controller.EseguiQuery. The mixed-team
 * generator writes each new entry with _02C_ScriviIscrizioni and then refreshes the list with
 * popolaiscritti. All handlers share MainWindow.glo (idgara, anno, gara and option flags) and page
 * fields such as codice_specialita, giorniDiDifferenza and reiscrizione. SQL is built by string
 * concatenation, and free-text values go through EscapeSqlValue first.
 */
using GestGareC_Controller;
using GestGareC_Model;
using static GestGareC_View.Utilita;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Iscrizioni.xaml
    /// </summary>
    public partial class Iscrizioni : Page, Interface1
    {
        /// <summary>
        /// Prepares a string for a single-quoted SQL literal by doubling backslashes and putting a
        /// backslash before each single quote; a null input returns null. Backslashes are handled
        /// first so the ones added for quotes are not doubled again: O'Brien becomes O\'Brien, and
        /// a\b becomes a\\b.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Builds xNSquadre teams, each with one male and one female shooter from the current
        /// specialty who is not yet entered in the race. Every new entry gets the next progressive
        /// number and the team name TEAMnn.
        /// </summary>
        private void _95_bGeneraMixedTeam(object sender, RoutedEventArgs e)
        {
            string s = "", fNome = "", mNome = "", mTessera = "", fTessera = "", fSquadra = "", mSquadra = "", mDNS = "", fDNS = "", curSquadra = "";
            int maxIscrittiCasuali = 10;
            int iSquadra = 0, Presidio = 0, Progressivo = 0, maxSquadre = 0;
            int xNSquadre = 0;
            bool xBool = int.TryParse(tCoppieMixedTeam.Text, out xNSquadre);

            // int.TryParse leaves 0 in xNSquadre when the text is not a number, so an empty or
            // invalid box also stops here before the cursor is changed.
            if (xNSquadre == 0)
            {
                MessageBox.Show("Inserire Numero Coppie");
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            DataTable efnC = new DataTable(), efn = new DataTable(), sql = new DataTable();
            DataTable efnC2 = new DataTable(), efn2 = new DataTable(), ult_presidio = new DataTable();

            xBool = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref efnC , ref efn , ref ult_presidio, ref efnC2, ref efn2, ref sql);

            string tquel = "M";
            string tinqua = "W";
            lCat.Content = "Qualifiche: " + tquel + "  " + tinqua;

            // Index j pairs these arrays: pass 0 filters on Sesso M and records Categoria M, and
            // pass 1 filters on F and records W.
            string[] ctquel = {"M", "W"};
            string[] tquel_c = { "M", "F" };


            for (int i = 0; i < xNSquadre; i++)
            {
                // Takes the last two digits of 101, 102 and so on, so that i = 0 gives TEAM01 and
                // i = 9 gives TEAM10.
                curSquadra = "TEAM" + (100 + i + 1).ToString().Substring(1, 2);

                // 2 ciclo maschili e femminili

                for (int j = 0; j < 2; j++)  
                {
                    // Loads every shooter of the page's current specialty and the sex for this
                    // pass; only codice_specialita needs escaping, because the sex value comes
                    // from the fixed array.
                    s = "SELECT " +
                        " tiratoritestata.Cognome_Nome 'Tiratore', tiratoritestata.Tessera, Sesso, " +
                        " tiratoririga.CATEGORIA, tiratoririga.QUALIFICA, " +
                        " DATE_FORMAT(tiratoritestata.Data_Nascita, '%Y-%m-%d') 'Data_Nascita', " +
                        " tiratoritestata.Societa " +
                        " FROM quariza.tiratoririga, quariza.tiratoriTESTATA" +
                        " WHERE tiratoririga.TESSERA = tiratoriTESTATA.TESSERA " +
                        " AND SPECIALITA = '" + EscapeSqlValue(codice_specialita) + "' " +
                        " AND SESSO = '" + tquel_c[j] + "' ";


                    DataTable efn3 = MainWindow._controller.EseguiQuery(s);

                    // Re-read on each pass; a non-numeric box sets the limit to 0.
                    xBool = int.TryParse(tNIscrittiCasuali.Text, out maxIscrittiCasuali);

                    // The highest progressive number already used in this race is the starting
                    // point, so the numbering continues after existing entries and after those
                    // added in earlier passes.
                    DataTable x = MainWindow._controller.EseguiQuery("select progressivo from Iscrizioni where IDGARA=" + MainWindow.glo.idgara + " order by Progressivo desc");
                    if (x.Rows.Count > 0)
                        Progressivo = Convert.ToInt32(x.Rows[0][0]);

                    // With no candidates for one sex the whole run stops, and teams already
                    // written stay in the database. The list is not refreshed because
                    // popolaiscritti is skipped.
                    if (efn3.Rows.Count == 0)
                    {
                        Mouse.OverrideCursor = null;
                        MessageBox.Show("Non risultano tiratori con le caratteristiche richieste");
                        return;
                    }

                    Random rnd = new Random();
                    
                    int Anomalia = 0;
                    
                    // Candidates are tried in query order, and the first one not yet entered in
                    // this race is taken.
                    for (int ii = 0;ii < efn3.Rows.Count; ii++)
                    {
                        Presidio = rnd.Next(0, efn3.Rows.Count);

                        // Skips shooters who already have an entry for this race, whatever their
                        // team, so no shooter is placed twice.
                        s = "SELECT * FROM ISCRIZIONI WHERE IDGARA=" + MainWindow.glo.idgara + " AND TESSERA='" + EscapeSqlValue(efn3.Rows[ii]["Tessera"]?.ToString()) + "'";
                        DataTable efnY = MainWindow._controller.EseguiQuery(s);

                        if (efnY.Rows.Count == 0)
                        {
                            // Advanced before the write, so the number is taken whether or not the
                            // write succeeds.
                            Progressivo++;

                            // The single row is added before any column exists; each column added
                            // afterwards starts as DBNull on that row until it is assigned.
                            DataTable sdq = new DataTable();
                            sdq.Rows.Add();
                            sdq.Columns.Add("IdGara", typeof(int));
                            sdq.Rows[0]["IdGara"] = MainWindow.glo.idgara;

                            sdq.Columns.Add("Anno", typeof(int));
                            sdq.Rows[0]["Anno"] = MainWindow.glo.anno;

                            sdq.Columns.Add("Gara", typeof(int));
                            sdq.Rows[0]["Gara"] = MainWindow.glo.gara;

                            sdq.Columns.Add("Progressivo", typeof(int));
                            sdq.Rows[0]["Progressivo"] = Progressivo;

                            sdq.Columns.Add("Reiscrizione", typeof(string));
                            sdq.Rows[0]["Reiscrizione"] = "0";

                            sdq.Columns.Add("Cognome_Nome", typeof(string));
                            sdq.Rows[0]["Cognome_Nome"] = efn3.Rows[ii]["Tiratore"];

                            sdq.Columns.Add("Tessera", typeof(string));
                            sdq.Rows[0]["Tessera"] = efn3.Rows[ii]["Tessera"];

                            sdq.Columns.Add("bibNumber", typeof(int));
                            sdq.Rows[0]["bibNumber"] = 0;

                            sdq.Columns.Add("Codice_Regione_Tessera", typeof(string));
                            sdq.Rows[0]["Codice_Regione_Tessera"] = "";

                            sdq.Columns.Add("Categoria", typeof(string));
                            sdq.Rows[0]["Categoria"] = ctquel[j];

                            sdq.Columns.Add("Qualifica", typeof(string));
                            sdq.Rows[0]["Qualifica"] = "";

                            sdq.Columns.Add("Sesso", typeof(string));
                            sdq.Rows[0]["Sesso"] = efn3.Rows[ii]["Sesso"];

                            sdq.Columns.Add("Nazione", typeof(string));
                            sdq.Rows[0]["Nazione"] = "";

                            sdq.Columns.Add("Importo_Iscrizione", typeof(decimal));
                            sdq.Rows[0]["Importo_Iscrizione"] = 0;

                            sdq.Columns.Add("Sconto_Soci", typeof(decimal));
                            sdq.Rows[0]["Sconto_Soci"] = 0;

                            sdq.Columns.Add("Fucile", typeof(string));
                            sdq.Rows[0]["Fucile"] = "";

                            sdq.Columns.Add("Cartucce", typeof(string));
                            sdq.Rows[0]["Cartucce"] = "";

                            sdq.Columns.Add("Importo_Servizio_Campo", typeof(decimal));
                            sdq.Rows[0]["Importo_Servizio_Campo"] = 0;

                            sdq.Columns.Add("Calibro", typeof(decimal));
                            sdq.Rows[0]["Calibro"] = 0;

                            sdq.Columns.Add("Giorni", typeof(int));
                            // Filled from the page's giorniDiDifferenza field.
                            sdq.Rows[0]["Giorni"] = giorniDiDifferenza;

                            sdq.Columns.Add("Data_Nascita", typeof(string));
                            // A blank birth date from the archive is stored as 1900-01-01 so the
                            // column never holds an empty string.
                            sdq.Rows[0]["Data_Nascita"] = efn3.Rows[ii]["Data_Nascita"].ToString().Trim() == "" ? "1900-01-01" : efn3.Rows[ii]["Data_Nascita"];

                            sdq.Columns.Add("Societa", typeof(string));
                            sdq.Rows[0]["Societa"] = efn3.Rows[ii]["Societa"];

                            sdq.Columns.Add("Squadra", typeof(string));
                            sdq.Rows[0]["Squadra"] = curSquadra;

                            sdq.Columns.Add("Cat_Squadra", typeof(string));
                            sdq.Rows[0]["Cat_Squadra"] = "1";

                            sdq.Columns.Add("Criteri_Squadra", typeof(int));
                            sdq.Rows[0]["Criteri_Squadra"] = 0;

                            // Left as DBNull unless the race uses morning/afternoon sessions, set
                            // just below.
                            sdq.Columns.Add("MatPom", typeof(string));

                            sdq.Columns.Add("GiornoIsc", typeof(int));
                            sdq.Rows[0]["GiornoIsc"] = 0;

                            sdq.Columns.Add("EscludeReintegro", typeof(string));
                            sdq.Rows[0]["EscludeReintegro"] = 0;

                            sdq.Columns.Add("Status", typeof(int));
                            sdq.Rows[0]["Status"] = 0;

                            sdq.Columns.Add("GruppoSorteggio", typeof(string));
                            sdq.Rows[0]["GruppoSorteggio"] = "";

                            sdq.Columns.Add("IndirizzoEMail", typeof(string));
                            
                            // With sessions enabled, the radio button picks P for afternoon; any
                            // other state, including unchecked, gives M.
                            if (MainWindow.glo.MatPom)
                            {
                                if (rbPomeriggio.IsChecked == true)
                                    sdq.Rows[0]["MatPom"] = "P";
                                else
                                    sdq.Rows[0]["MatPom"] = "M";
                            }

                            // Marks the entry for the second day only when the race allows it and
                            // the box is ticked.
                            if (MainWindow.glo.Isc_2Giorno && chIsc2g.IsChecked == true)
                            {
                                sdq.Rows[0]["GiornoIsc"] = 1;
                            }


                            // The one-row table is passed to the controller, which returns true
                            // when the entry is stored.
                            xBool = MainWindow._controller._02C_ScriviIscrizioni(sdq);

                            // Only successful writes are counted. The counter is set once, before
                            // the team loop, so the limit applies to the total across all pairs
                            // and both sexes. The break below leaves only the shooter loop, and a
                            // successful write ends the pass, so each team gets one shooter per sex.
                            if (xBool) iSquadra++;

                            if (xBool || iSquadra >= maxIscrittiCasuali)
                                break;
                        }
                        else
                        {
                            Anomalia++;

                            // Counts candidates skipped because they are already entered. Since
                            // the loop is already bounded by the row count, this cap only matters
                            // when more than 1000 of them are skipped.
                            if (Anomalia > 1000) 
                                break;
                        }

                    }
                }
                // Set to Arrow after each team, not reset to null as the early return does.
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            popolaiscritti();
            MainWindow.aggiorna_iscritti = 1;
            // Reports Progressivo, which is the highest number used, as the total. For example, 12
            // existing entries plus 2 teams of 2 gives 16.
            MessageBox.Show("Operazione completata. In totale ci sono " + Progressivo.ToString() + " iscritti");
        }

        /// <summary>
        /// Generates random single entries without teams. The count comes from tNIscrittiCasuali
        /// and is passed as the second argument with mode 0 and no teams.
        /// </summary>
        private void bGeneraIscrittiCasuali_Click(object sender, RoutedEventArgs e)
        {
            int maxIscrittiCasuali = 10;
            xBool = int.TryParse(tNIscrittiCasuali.Text, out maxIscrittiCasuali);

            // A blank or non-numeric box parses to 0 and is rejected here, with focus returned to
            // the box.
            if (maxIscrittiCasuali == 0)
            {
                MessageBox.Show("Inserire il numero di iscritti da generare");
                tNIscrittiCasuali.Focus();
                return;
            }

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            int maxSquadre = 0;

            // maxSquadre is still 0 at this point, so the last argument is always 0.
            _90_GeneraIscrittiCasuali(0, maxIscrittiCasuali, 0, maxSquadre);

            Mouse.OverrideCursor = null;

        }

        /// <summary>
        /// Generates random entries for teams that are not fixed in advance. It passes mode 1, the
        /// entry count and the team count to _91_GeneraIscrittiCasualiSquadre, and does not change
        /// the cursor.
        /// </summary>
        private void bGeneraIscrittiSquadre_Click(object sender, RoutedEventArgs e)
        {
            int maxIscrittiCasuali = 10, maxSquadre = 0;

            // Each value becomes 0 on invalid text, and both are checked below.
            xBool = int.TryParse(tNIscrittiSquadreNP.Text, out maxIscrittiCasuali);

            xBool = int.TryParse(tNSquadre.Text, out maxSquadre);

            if (maxIscrittiCasuali == 0)
            {
                MessageBox.Show("Inserire il numero di iscritti da generare");
                tNIscrittiSquadreNP.Focus();
                return;
            }

            if (maxSquadre == 0)
            {
                MessageBox.Show("Inserire il numero di squadre da generare");
                tNSquadre.Focus();
                return;
            }
            
            _91_GeneraIscrittiCasualiSquadre(1, maxIscrittiCasuali, maxSquadre, 0);

        }

        /// <summary>
        /// Generates entries for fixed teams. The first box holds the number of teams and the
        /// second the members per team, which is stored in maxSquadre.
        /// </summary>
        private void bGeneraIscrittiSquadrePre_Click(object sender, RoutedEventArgs e)
        {
            int maxIscrittiCasuali = 10, maxSquadre = 0;

            xBool = int.TryParse(tNIscrittiCasualiSquadrePre.Text, out maxIscrittiCasuali);

            xBool = int.TryParse(tNComponentiSquadraPre.Text, out maxSquadre);

            if (maxIscrittiCasuali == 0)
            {
                MessageBox.Show("Inserire il numero di squadre da generare");
                tNIscrittiCasualiSquadrePre.Focus();
                return;
            }

            if (maxSquadre == 0)
            {
                MessageBox.Show("Inserire il numero di componenti squadra");
                tNComponentiSquadraPre.Focus();
                return;
            }

            // Turns the team count into a total entry count: 5 teams of 3 members give 15 entries.
            // The call receives mode 2, the total and the members per team.
            maxIscrittiCasuali = maxIscrittiCasuali * maxSquadre;

            _91_GeneraIscrittiCasualiSquadre(2, maxIscrittiCasuali, maxSquadre, 0);
                        
        }

        private void tCodNaz_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void cCodNaz_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Depth-first, pre-order search of the visual tree that returns the first descendant of
        /// type T, or null if there is none. Each child is tested before its own children are
        /// searched, so a match higher in a branch wins over a deeper one.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// On Enter, when the shooter filter grid shows exactly one row, copies that shooter into
        /// the entry form. Before doing so it checks the current-year membership and any earlier
        /// entry in this race.
        /// </summary>
        private void tCognome_Nome_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            // With zero or several matches nothing happens, so the user must narrow the search to
            // one shooter first.
            if (dgFiltroTiratori.Items.Count == 1)
            {
                DataGridRow row = (DataGridRow)dgFiltroTiratori.ItemContainerGenerator.ContainerFromIndex(0);
                System.Windows.Controls.Primitives.DataGridCellsPresenter presenter = FindVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(row);

                // Cells are read by column position: 0 name, 1 card number, 2 birth date, 3
                // category, 4 qualification, 5 club code, 6 club name, 7 region. The year is read
                // from the second-to-last column. A cell whose content is not a TextBlock yields
                // null.
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(0);
                string Cognome_Nome = (cell.Content as TextBlock)?.Text;
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(1);
                string Tessera = (cell.Content as TextBlock)?.Text;

                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(dgFiltroTiratori.Columns.Count - 2);
                string Anno = (cell.Content as TextBlock)?.Text;


                // Compares the year text with the current year; answering No leaves the form
                // unchanged.
                if (Anno != DateTime.Now.Year.ToString().Trim())
                {
                    var result = MessageBox.Show("Il tiratore non risulta tesserato nell'anno in corso. Vuoi iscriverlo comunque?", "ATTENZIONE", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No) return;
                }

                // Orders this shooter's entries for the race by Reiscrizione descending and keeps
                // only the first, so the highest re-entry number comes back along with its
                // progressive number.
                string s = "select Reiscrizione, Progressivo from gestgaredb.iscrizioni where Anno = " + lAnno.Content?.ToString() + " and Gara = " + lGara.Content?.ToString() + " and Tessera = '" + EscapeSqlValue(Tessera) + "' order by Reiscrizione DESC limit 0,1";

                DataTable efn = MainWindow._controller.EseguiQuery(s);

                // Starts at 0 for a first entry and is only raised below when an earlier entry
                // exists.
                tReiscrizione.Text = "0";

                if (efn.Rows.Count > 0)
                {
                    // When the page field reiscrizione is N, re-entry is not allowed and the form
                    // is left untouched.
                    if (reiscrizione == "N")
                    {
                        MessageBox.Show("Tiratore già iscritto, impossibile continuare");
                        return;
                    }


                    var result = MessageBox.Show("Il tiratore è già iscritto, procedere con la reiscrizione?", "ATTENZIONE", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No) return;

                    // Sets the next re-entry number from the highest found, so 0 becomes 1 and 1
                    // becomes 2. The existing progressive number is reused instead of taking a new
                    // one.
                    tReiscrizione.Text = (Convert.ToInt32(efn.Rows[0][0].ToString().Trim()) + 1).ToString().Trim();
                    lProgressivo.Content = efn.Rows[0][1].ToString().Trim();
                    lProgressivo_Last.Content = lProgressivo.Content;
                }

                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(2);
                string Data_Nascita = (cell.Content as TextBlock)?.Text;
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(3);
                string Categoria = (cell.Content as TextBlock)?.Text;
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(4);
                string Qualifica = (cell.Content as TextBlock)?.Text;
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(5);
                string codice_societa = (cell.Content as TextBlock)?.Text;
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(6);
                string societa = (cell.Content as TextBlock)?.Text;

                tCognome_Nome.Text = Cognome_Nome;
                tTessera.Text = Tessera;
                tCodiceSocieta.Text = codice_societa;

                // In either team mode, an empty team box is filled from the first entry of the
                // same club in this race that already has a team.
                if (MainWindow.glo.squadreNonPrefissate == 1 || MainWindow.glo.squadrePrefissate == 1)
                {
                    if (cSquadra.Text.Trim() == "")
                    {
                        s = "SELECT Squadra, Cat_Squadra, Criteri_Squadra FROM gestgaredb.iscrizioni WHERE idGara = " + MainWindow.glo.idgara + " and societa = '" + EscapeSqlValue(codice_societa) + "' AND SQUADRA <>''";

                        DataTable efn2 = MainWindow._controller.EseguiQuery(s);

                        if (efn2.Rows.Count > 0)
                        {
                            cSquadra.Text = efn2.Rows[0][0].ToString();
                            tCatSquadra.Text = efn2.Rows[0][1].ToString();
                            cbCriterioSquadra.SelectedIndex = -1;

                            for (int i = 0; i < cbCriterioSquadra.Items.Count; i++)
                            {
                                // Each criterion item is matched by the text before its first
                                // dash, so an item like 2 - name matches a stored value of 2. If
                                // no item matches, the selection stays at -1.
                                if (cbCriterioSquadra.Items[i].ToString().Trim().Split('-')[0].Trim() == efn2.Rows[0][2].ToString().Trim())
                                {
                                    cbCriterioSquadra.SelectedIndex = i;
                                    break;
                                }
                            }
                        }

                    }
                }

                tNomeSocieta.Text = societa;
                dgFiltroTiratori.Visibility = Visibility.Hidden;

                cQualifica.SelectedIndex = -1;
                cCategoria.SelectedIndex = -1;

                // The region name comes from column 7, and its code is looked up in the region
                // table. tCodReg stays empty when no match is found.
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(7);
                string reg = (cell.Content as TextBlock)?.Text;
                tRegione.Text = reg;

                tCodReg.Text = "";
                string s1 = "SELECT CODICE FROM quariza.codificaregioni WHERE REGIONE='" + tRegione.Text.Replace("'", "\\'") + "'";
                DataTable efnReg = MainWindow._controller.EseguiQuery(s1);
                if (efnReg.Rows.Count > 0)
                    tCodReg.Text = efnReg.Rows[0][0].ToString();

                // Category and qualification are selected by exact match of the trimmed item text.
                // Without a match they stay cleared at -1 from the reset above.
                for (int i = 0; i < cCategoria.Items.Count; i++)
                {
                    if (cCategoria.Items[i].ToString().Trim() == Categoria)
                    {
                        cCategoria.SelectedIndex = i;
                        break;
                    }
                }

                for (int i = 0; i < cQualifica.Items.Count; i++)
                {
                    if (cQualifica.Items[i].ToString().Trim() == Qualifica)
                    {
                        cQualifica.SelectedIndex = i;
                        break;
                    }
                }

                DateTime d;
                // Only a date in day/month/year form with two-digit day and month, such as
                // 07/03/1985, is accepted. Otherwise the date picker keeps whatever value it
                // already had.
                if (DateTime.TryParseExact(Data_Nascita, "dd/MM/yyyy", null, DateTimeStyles.None, out d))
                {
                    dtpDataNascita.SelectedDate = d;
                }

            }
        }

        private void _90_bGeneraMixedTeam(object sender, RoutedEventArgs e)
        {

        }
    }
}
