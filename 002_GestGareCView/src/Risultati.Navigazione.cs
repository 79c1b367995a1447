/*
 * Fills the finals-group and trophy lists from the database for the current competition. It moves
 * between teams, series and bib numbers, reloading results after each step. It prints a team's
 * score sheet by writing pipe-delimited rows into print tables and then starting an external print
 * program. Its handlers share page state (rigaCorrente, tipoBatteria, flagIssf, xBool and the
 * tPosZero input boxes). After _01_LeggiRisultati a nonzero gloX ends the handler before focus is
 * placed. The missing-series view builds per-series counts, then starts TimerColora with gloColora
 * set to 2, and _81_coloraSerieMancanti colours the status cells of the rows that have been
 * generated.
 */
using System;
using System.Data.OleDb;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Odbc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using GestGareC_Model;
using GestGareC_Controller;
using System.IO;
using System.Net.Mime;
using Microsoft.Win32;
using MimeKit;
using System.Windows.Threading;
using MailKit.Net.Smtp;

namespace GestGareC_View
{
    public partial class Risultati : System.Windows.Controls.Page
    {
        /// <summary>
        /// Rebuilds four list boxes from the gruppi table for the current idgara, then refreshes
        /// the existing ISSF teams and the trophy list. Each list is cleared first, so calling this
        /// again replaces the entries rather than adding duplicates.
        /// </summary>
        private void _01_1_caricaListe()
        {
            // SQUADRE FITAV
            listFinaliFitav.Items.Clear();
            string testo;
            // Groups with TipoFinale 'F' are shown as "GRUPPO - DESCRIZIONE". For example, group 3
            // with description "Open" becomes "3 - Open".
            string xSelect = "SELECT GRUPPO, DESCRIZIONE FROM gruppi WHERE IDGara = " + MainWindow.glo.idgara.ToString() +
                             " and TipoFinale ='F' ORDER BY GRUPPO  ";
            DataTable dt = MainWindow._controller.EseguiQuery(xSelect);
            for (int c = 0; c < dt.Rows.Count; c++)
            {
                testo = dt.Rows[c][0].ToString().Trim() + " - " + dt.Rows[c][1].ToString().Trim();
                listFinaliFitav.Items.Add(testo);
            }

            listFinaliFitavSPre.Items.Clear();
            // Same query and format as above, but for groups with TipoFinale 'S'; the result goes
            // into the second list.
            xSelect = "SELECT GRUPPO, DESCRIZIONE FROM gruppi WHERE IDGara = " + MainWindow.glo.idgara.ToString() +
                            " and TipoFinale ='S' ORDER BY GRUPPO  ";
            DataTable dt2 = MainWindow._controller.EseguiQuery(xSelect);
            for (int c = 0; c < dt2.Rows.Count; c++)
            {
                testo = dt2.Rows[c][0].ToString().Trim() + " - " + dt2.Rows[c][1].ToString().Trim();
                listFinaliFitavSPre.Items.Add(testo);
            }


            // ISSF
            listFinaliISSF.Items.Clear();
            // When mixedTeam is 1, a fixed "X-0 - General" entry is placed ahead of the queried
            // groups.
            if (MainWindow.glo.mixedTeam == 1) listFinaliISSF.Items.Add("X-0 - General");
            xSelect = "SELECT GRUPPO, DESCRIZIONE, TIPOFINALE FROM gruppi WHERE IDGara = " + MainWindow.glo.idgara.ToString() +
                      " and (TipoFinale ='I' or TipoFinale ='J'or TipoFinale ='X')  ORDER BY GRUPPO  ";
            DataTable dt1 = MainWindow._controller.EseguiQuery(xSelect);
            for (int c = 0; c < dt1.Rows.Count; c++)
            {
                // The format is TIPOFINALE-GRUPPO - DESCRIZIONE. A row (4, "Men", "I") gives "I-4
                // - Men", because column 2 is the type and columns 0 and 1 are the group and
                // description.
                testo = dt1.Rows[c][2].ToString().Trim() + "-" + dt1.Rows[c][0].ToString().Trim() + " - " + dt1.Rows[c][1].ToString().Trim();
                listFinaliISSF.Items.Add(testo);
            }


            listFinISSF.Items.Clear();
            if (MainWindow.glo.mixedTeam == 1)
            {
                listFinISSF.Items.Add("0 - Generale");
            }
            else
            {
                xSelect = "SELECT * FROM gruppi WHERE IDGara = " + MainWindow.glo.idgara.ToString() +
                      " and (TipoFinale ='I' or TipoFinale ='J')   ORDER BY GRUPPO  ";
                dt1 = MainWindow._controller.EseguiQuery(xSelect);
                for (int c = 0; c < dt1.Rows.Count; c++)
                {
                    // Columns are read by name because the query uses SELECT *, so column
                    // positions are not fixed here.
                    testo = dt1.Rows[c]["Gruppo"].ToString().Trim() + " - " + dt1.Rows[c]["Descrizione"].ToString().Trim() +
                        " - " + dt1.Rows[c]["TipoFinale"].ToString().Trim();
                    listFinISSF.Items.Add(testo);
                }
            }






            _321_LeggiSquadreEsistentiISSF();

            _01_2_listaTrofei();
        }
        #region Gestione eventi



        private void DGSOTrofei_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clicking a row flips its first column. "NO" becomes "SI", and any other value, "SI"
        /// included, becomes "NO". The whole grid is copied into a DataTable and rebound, so the
        /// change shows at once. With no selected cell, SelectedCells[0] throws and the empty catch
        /// leaves the grid unchanged.
        /// </summary>
        private void DGSOTrofei_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var cellInfo = DGSOTrofei.SelectedCells[0];
                // The clicked row is located by the position of its item in the grid's Items, and
                // that position is matched against the converted table's row index.
                var rowIndex = DGSOTrofei.Items.IndexOf(cellInfo.Item);
                DataTable dtris = ConvertDataGridToDataTable(DGSOTrofei);
                for (int z = 0; z < dtris.Rows.Count; z++)
                {
                    if (z == rowIndex)
                        if (dtris.Rows[z][0].ToString() == "NO") dtris.Rows[z][0] = "SI";
                        else dtris.Rows[z][0] = "NO";
                }
                // Rebinding to the new table's view replaces the previous ItemsSource; the grid
                // shows the toggled value from the new table.
                DGSOTrofei.ItemsSource = dtris.DefaultView;

            }
            catch
            {

            }
        }

        private void bImpegnoIndietro_Click(object sender, RoutedEventArgs e)
        {

        }

        private void tSerie_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void bImpegnoAvanti_Click(object sender, RoutedEventArgs e)
        {

        }

        

        private void bModificaShootOffPrimaDiFinale_Click(object sender, RoutedEventArgs e)
        {
            // tipoBatteria has to be set before ModificaShootOff runs, because that method
            // rebuilds the series controls and loads results for this battery letter.
            flagIssf = 0;
            tipoBatteria = "A";
            ModificaShootOff();
        }
        /// <summary>
        /// Puts the results page into shoot-off editing for the letter in tipoBatteria. It hides
        /// the trophy and good-total fields and rebuilds the series controls. It starts from team 1
        /// with the letter as series, loads the results and focuses the first input position. Last,
        /// it switches to the tab tagged "RisSquadra".
        /// </summary>
        private void ModificaShootOff()
        {
            int gloX = 0;
            labelTrofeo.Visibility = Visibility.Hidden;
            tTrofeo.Visibility = Visibility.Hidden;
            _01_ricalcolaControlliSerie(tipoBatteria);
            bCreaSquadra.Visibility = Visibility.Hidden;
            lMessaggioRis.Content = "SPAREGGIO PRIMA DI FINALE";
            // The selected option and group are stored in MainWindow statics, and group 0 is used
            // for shoot-offs.
            MainWindow.opzioneselezionata = tipoBatteria;
            MainWindow.grupposelezionato = 0;
            bCancellaTiratoreToolbar.Visibility = Visibility.Visible;
            lHelp.Content = "Usare le frecce per visualizzare tutti gli shootoff inseriti. ";
            lHelp2.Content = "Modificare o eliminare lo shootoff interessato. CLICCARE SUI PIATTELLI PER MODIFICARE IL VALORE";
            for (int i = 0; i < componentiBatteria; i++) tTotBuoni[i].Visibility = Visibility.Hidden;
            labelTotBuoni[0].Visibility = Visibility.Hidden;
            // lCopiaSquadra is kept equal to tSquadra because the team arrow handlers parse
            // lCopiaSquadra, not the text box, to find the current team.
            tSquadra.Text = "1";
            lCopiaSquadra.Content = "1";
            // The series box holds the letter "A" or "B", not a number. The series arrow handlers
            // then get 0 from TryParse and return without moving.
            tSerie.Text = tipoBatteria;


            // gloX comes back by reference; a value above 0 stops the method before any focus or
            // tab change.
            _01_LeggiRisultati(ref gloX);

            if (gloX > 0) return;

            // rigaCorrente is reset to -1 before RicavaProssimoIndex(0). The index it leaves in
            // rigaCorrente chooses which tPosZero box gets focus.
            rigaCorrente = -1;
            RicavaProssimoIndex(0);
            tPosZero[rigaCorrente].Focus();
           

            string tabname = "RisSquadra";
            // The tab is found by its Tag, not its header. The loop stops at the first match, and
            // if no tab carries the tag the selection stays as it was.
            foreach (var item in tab.Items)
            {
                if (item is TabItem)
                {
                    TabItem tabItem = item as TabItem;
                    if (tabItem != null && tabItem.Tag?.ToString() == tabname)
                    {
                        tab.SelectedItem = tabItem;
                        break;
                    }
                }
            }






        }

        private void bEliminaRisultati_Click(object sender, RoutedEventArgs e)
        {
            _01_EliminaRisultati();
        }

        private void bModificaShootOffDopoFinale_Click(object sender, RoutedEventArgs e)
        {
            // This is the after-final variant with letter "B". flagIssf is set to 0 only after
            // ModificaShootOff returns, while the "A" handler sets it before the call.
            tipoBatteria = "B";
            ModificaShootOff();
            flagIssf = 0;
        }

        /// <summary>
        /// Prints the score sheet for the team in tSquadra. It inserts a header row in
        /// stampetestata and takes the newest id, then writes one stamperiga row per sheet line
        /// under that id. Last, it starts the print program, passing that id in an encoded
        /// argument.
        /// </summary>
        private void bStampaStatino_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            // An empty team number stops the method before anything is written to the print
            // tables.
            if (tSquadra.Text.Trim() == "") return;

            string xSQLStampa = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Statino','statino')";
            bool rit = MainWindow._controller.EseguiQueryGenerica(xSQLStampa);
            // The header id is taken as the highest id in stampetestata (LIMIT 0,1 after ordering
            // by id descending). Every stamperiga row below is keyed to it.
            DataTable recStampa = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
            // The same team number is passed as both the start and the end of the range, so the
            // sheet covers only that one team.
            DataTable gridStatino = MainWindow._controller._07_StatinoPerSquadra(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(tSquadra.Text), Convert.ToInt32(tSquadra.Text), tSerie.Text);
            string xCampo = "";
            string z1 = "";
            string xAppoggio1 = "";
            int pagina = 0;
            for (int i = 0; i < gridStatino.Rows.Count; i++)
            {
                // A new page starts whenever column 3 or column 4 differs from the previous row.
                // Rows with (col3, col4) of (1, A), (1, A), (2, A) get pages 1, 1, 2. If both
                // values of the first row are empty, the counter stays 0 until one of them
                // changes.
                if (gridStatino.Rows[i][3].ToString().Trim() != xCampo || gridStatino.Rows[i][4].ToString().Trim() != xAppoggio1)
                {
                    pagina++;
                    xCampo = gridStatino.Rows[i][3].ToString().Trim();
                    xAppoggio1 = gridStatino.Rows[i][4].ToString().Trim();
                }

                string zPrint = "";
                // Every line starts with the year and competition, then the row's fields, all
                // separated by "|".
                zPrint = MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";


                for (int k = 0; k < 8; k++)
                {
                    // Columns 0 to 7 are copied as fields. Column 0 is cut to its first 10
                    // characters, so it must be at least that long or Substring throws.
                    zPrint = zPrint + ((k == 0) ? gridStatino.Rows[i][k].ToString().Trim().Substring(0, 10) : gridStatino.Rows[i][k].ToString().Trim()) + "|";
                }
                // Column 8 is split into one field per character. "1101" gives "1|1|0|1|".
                for (int k = 0; k < gridStatino.Rows[i][8].ToString().Trim().Length; k++)
                {
                    zPrint = zPrint + gridStatino.Rows[i][8].ToString().Trim().Substring(k, 1) + "|";
                }
                // Padding with " |" brings the per-character fields to 25. "1101" adds 21 blank
                // fields. A value longer than 25 characters gets no padding and produces more
                // fields.
                for (int k = gridStatino.Rows[i][8].ToString().Trim().Length; k < 25; k++)
                {
                    zPrint += " |";
                }
                // Columns 9 and 10 print blank when their value is "0", so zero totals do not show
                // on the sheet.
                if (gridStatino.Rows[i][9].ToString().Trim() == "0") z1 = "";
                else z1 = gridStatino.Rows[i][9].ToString().Trim();
                zPrint = zPrint + z1 + "|";
                if (gridStatino.Rows[i][10].ToString().Trim() == "0") z1 = "";
                else z1 = gridStatino.Rows[i][10].ToString().Trim();
                // The line ends with an empty field and the page number. Column 9 "23", column 10
                // "0" and page 1 end the line with "23|||1|".
                zPrint = zPrint + z1 +
                    "||" + pagina.ToString().Trim() +
                    "|";
                // The row index i is the line's sequence number under the header id. Backslashes
                // are doubled and single quotes escaped with a backslash so the text fits inside
                // the quoted SQL literal.
                xSQLStampa = " insert into gestgaredb.stamperiga values (" + recStampa.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + zPrint.Replace("\\", "\\\\").Replace("'", "\\'") + "')";
                rit = MainWindow._controller.EseguiQueryGenerica(xSQLStampa);
            }
            Process p = new Process();
            // The print program's path and logo come from the "Generale" section of
            // gestgarecstampe.ini.
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string cLogo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            p.StartInfo.FileName = path;

            // The arguments are "id|statino|logo||tipoStampa" ("statinomed" when
            // GiochiMediterraneo is set), encoded as UTF-8 and then Base64. Pipes and spaces
            // therefore reach the program as one argument.
            p.StartInfo.Arguments = Convert.ToBase64String(Encoding.UTF8.GetBytes(recStampa.Rows[0][0].ToString().Trim() + "|" + ((MainWindow.glo.GiochiMediterraneo) ? "statinomed" : "statino") + "|" + cLogo + "||" + tipoStampa));
            // The print program is started and not waited on, so the page stays responsive while
            // it prints.
            p.Start();

        }

        private void tSquadra_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// CheckOra normalises the typed time on leaving the field. Focus is then moved to the
        /// first entry box through the Dispatcher at Input priority, so it runs after WPF has
        /// finished the focus change that raised LostFocus.
        /// </summary>
        private void tOrario_LostFocus(object sender, RoutedEventArgs e)
        {
            tOrario.Text = MainWindow._controller.CheckOra(tOrario.Text);
            rigaCorrente = -1;
            RicavaProssimoIndex(0);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tPosZero[rigaCorrente].Focus();
                Keyboard.Focus(tPosZero[rigaCorrente]);
            }),
                System.Windows.Threading.DispatcherPriority.Input);
        }
        /// <summary>
        /// ISSF version: rigaCorrente is recomputed as in the standard version, but focus goes to
        /// the box at index componentiBatteria, the position after the regular battery positions.
        /// </summary>
        private void tOrarioISSF_LostFocus(object sender, RoutedEventArgs e)
        {
            tOrarioISSF.Text = MainWindow._controller.CheckOra(tOrarioISSF.Text);
            rigaCorrente = -1;
            RicavaProssimoIndex(0);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tPosZero[componentiBatteria].Focus();
                Keyboard.Focus(tPosZero[componentiBatteria]);
            }),
                System.Windows.Threading.DispatcherPriority.Input);

        }

        /// <summary>
        /// The Mab time field is only normalised; focus is not moved.
        /// </summary>
        private void tOrarioMab_LostFocus(object sender, RoutedEventArgs e)
        {
            tOrarioMab.Text = MainWindow._controller.CheckOra(tOrarioMab.Text);
        }
        /// <summary>
        /// Goes to the previous team, starting from the last loaded team in lCopiaSquadra and
        /// stopping at 1. From team 1 the value drops to 0 and is raised back to 1, so team 1 is
        /// reloaded. Unparseable text gives 0, then -1, then 1.
        /// </summary>
        private void bSquadraIndietro_Click(object sender, RoutedEventArgs e)
        {
            int gloEle0 = 0;
            int gloX = 0;
            xBool = Int32.TryParse(lCopiaSquadra.Content.ToString(), out gloEle0);
            gloEle0--;
            if (gloEle0 < 1) gloEle0 = 1;
            tSquadra.Text = gloEle0.ToString();
            _01_LeggiRisultati(ref gloX);
            if (gloX > 0) return;
            rigaCorrente = -1;
            RicavaProssimoIndex(0);
            tPosZero[rigaCorrente].Focus();
        }

        /// <summary>
        /// Next team has no upper bound. If lCopiaSquadra cannot be parsed, TryParse yields 0 and
        /// team 1 is loaded.
        /// </summary>
        private void bSquadraAvanti_Click(object sender, RoutedEventArgs e)
        {
            int gloEle0 = 0;
            int gloX = 0;
            xBool = Int32.TryParse(lCopiaSquadra.Content.ToString(), out gloEle0);
            tSquadra.Text = (gloEle0 + 1).ToString();
            _01_LeggiRisultati(ref gloX);
            if (gloX > 0) return;
            rigaCorrente = -1;
            RicavaProssimoIndex(0);
            tPosZero[rigaCorrente].Focus();
        }

        /// <summary>
        /// An empty series box means series 1. A non-numeric value or "0" returns without loading,
        /// which is the case for the shoot-off letters. Otherwise the series goes down by one,
        /// stopping at 1.
        /// </summary>
        private void bSerieIndietro_Click(object sender, RoutedEventArgs e)
        {
            int gloEle0 = 0;
            int gloX = 0;
            if (tSerie.Text.Trim() == "")
            {
                gloEle0 = 1;
            }
            else
            {
                xBool = Int32.TryParse(tSerie.Text.ToString(), out gloEle0);
                if (gloEle0 == 0) return;
                gloEle0--;
                if (gloEle0 < 1) gloEle0 = 1;
            }

            tSerie.Text = gloEle0.ToString();
            _01_LeggiRisultati(ref gloX);
            if (gloX > 0) return;
            rigaCorrente = -1;
            RicavaProssimoIndex(0);
            tPosZero[rigaCorrente].Focus();
        }

        /// <summary>
        /// The series goes up by one and is capped at numeroSerie. With 8 series, moving forward
        /// from "8" computes 9, clamps it back to 8 and reloads series 8.
        /// </summary>
        private void bSerieAvanti_Click(object sender, RoutedEventArgs e)
        {
            int gloEle0 = 0;
            int gloX = 0;
            if (tSerie.Text.Trim() == "")
            {
                gloEle0 = 1;
            }
            else
            {
                xBool = Int32.TryParse(tSerie.Text.ToString(), out gloEle0);
                if (gloEle0 == 0) return;
                gloEle0++;
                if (gloEle0 > MainWindow.glo.numeroSerie) gloEle0 = MainWindow.glo.numeroSerie;
            }

            tSerie.Text = gloEle0.ToString();
            _01_LeggiRisultati(ref gloX);
            if (gloX > 0) return;
            rigaCorrente = -1;
            RicavaProssimoIndex(0);
            tPosZero[rigaCorrente].Focus();
        }


        /// <summary>
        /// Looks up the shooter with the typed bib among the day-1 entries of the current
        /// competition and fills the name, progressive and re-entry labels. A bib of 0 or
        /// non-numeric text returns at once. An unknown bib leaves the labels and results as they
        /// were.
        /// </summary>
        private void pettorale_LostFocus(object sender, RoutedEventArgs e)
        {
            int gloPett = 0;
            int x = 0;
            xBool = Int32.TryParse(tPettoraleT.Text.ToString(), out gloPett);
            if (gloPett == 0) return;
            string s1 = "select ISCRIZIONI.COGNOME_NOME, ISCRIZIONI.PROGRESSIVO, ISCRIZIONI.REISCRIZIONE " +
                        " from ISCRIZIONI, Iscrizioni_giorni where IdGara=" + MainWindow.glo.idgara.ToString() +
                        " AND ISCRIZIONI.ID=Iscrizioni_giorni.IDISCRIZIONI  AND Iscrizioni_giorni.GIORNO=1 " +
                        "AND Iscrizioni_giorni.PETTORALE=" + gloPett.ToString();
            DataTable dt = MainWindow._controller.EseguiQuery(s1);
            if (dt.Rows.Count > 0)
            {
                lNominativoT.Content = dt.Rows[0]["Cognome_Nome"].ToString();
                lIscT.Content = dt.Rows[0]["Progressivo"].ToString();
                lReiT.Content = dt.Rows[0]["Reiscrizione"].ToString();
                _03_LeggiRisultatiTiratore();
            }
        }

        /// <summary>
        /// Finds the nearest lower bib: the day-1 rows below the current bib are sorted descending
        /// and the first is taken. From bib 12 with bibs 5, 9 and 15, it picks 9. When none is
        /// lower, a message is shown and the handler returns.
        /// </summary>
        private void bPettoraleIndietro_Click(object sender, RoutedEventArgs e)
        {
            DataTable pettorale = new DataTable();
            int gloEle0 = 0;
            int gloX = 0;
            xBool = Int32.TryParse(tPettoraleT.Text.ToString(), out gloEle0);
            if (gloEle0 == 0) return;
            string s1 = "select ISCRIZIONI.COGNOME_NOME, ISCRIZIONI.PROGRESSIVO, ISCRIZIONI.REISCRIZIONE, ISCRIZIONI_GIORNI.PETTORALE " +
                        " from ISCRIZIONI, Iscrizioni_giorni where IdGara=" + MainWindow.glo.idgara.ToString() +
                        " AND ISCRIZIONI.ID=Iscrizioni_giorni.IDISCRIZIONI  " +
                        " AND Iscrizioni_giorni.GIORNO=1  AND Iscrizioni_giorni.PETTORALE<" + gloEle0.ToString() + " ORDER BY PETTORALE DESC";
            pettorale = MainWindow._controller.EseguiQuery(s1);
            if (pettorale.Rows.Count > 0)
            {
                tPettoraleT.Text = pettorale.Rows[0]["Pettorale"].ToString();
                lNominativoT.Content = pettorale.Rows[0]["Cognome_Nome"].ToString();
                lIscT.Content = pettorale.Rows[0]["Progressivo"].ToString();
                lReiT.Content = pettorale.Rows[0]["Reiscrizione"].ToString();
                _03_LeggiRisultatiTiratore();
            }
            else
            {
                MessageBox.Show("Non ci sono pettorali inferiori");
                return;
            }
            pettorale.Dispose();


        }

        /// <summary>
        /// Finds the nearest higher bib: rows are sorted ascending and the first is taken. There is
        /// no zero check, so an empty or invalid box gives 0 and moves to the lowest bib.
        /// </summary>
        private void bPettoraleAvanti_Click(object sender, RoutedEventArgs e)
        {
            DataTable pettorale = new DataTable();
            int gloEle0 = 0;
            int gloX = 0;
            xBool = Int32.TryParse(tPettoraleT.Text.ToString(), out gloEle0);
            string s1 = "select ISCRIZIONI.COGNOME_NOME, ISCRIZIONI.PROGRESSIVO, ISCRIZIONI.REISCRIZIONE, ISCRIZIONI_GIORNI.PETTORALE " +
                        " from ISCRIZIONI, Iscrizioni_giorni where IdGara=" + MainWindow.glo.idgara.ToString() +
                        " AND ISCRIZIONI.ID=Iscrizioni_giorni.IDISCRIZIONI  " +
                        " AND Iscrizioni_giorni.GIORNO=1  AND Iscrizioni_giorni.PETTORALE>" + gloEle0.ToString() + " ORDER BY PETTORALE";
            pettorale = MainWindow._controller.EseguiQuery(s1);
            if (pettorale.Rows.Count > 0)
            {
                tPettoraleT.Text = pettorale.Rows[0]["Pettorale"].ToString();
                lNominativoT.Content = pettorale.Rows[0]["Cognome_Nome"].ToString();
                lIscT.Content = pettorale.Rows[0]["Progressivo"].ToString();
                lReiT.Content = pettorale.Rows[0]["Reiscrizione"].ToString();
                _03_LeggiRisultatiTiratore();
            }
            else
            {
                MessageBox.Show("Non ci sono pettorali superiori");
                return;
            }
            pettorale.Dispose();
        }
        /// <summary>
        /// Switches to the tab tagged "RisTiratore", resets flagIssf and re-lays out the target
        /// fields for the competition's specialty and the current tipoBatteria.
        /// </summary>
        private void bRisTiratore_Click(object sender, RoutedEventArgs e)
        {
            string tabname = "RisTiratore";
            foreach (var item in tab.Items)
            {
                if (item is TabItem)
                {
                    TabItem tabItem = item as TabItem;
                    if (tabItem != null && tabItem.Tag?.ToString() == tabname)
                    {
                        tab.SelectedItem = tabItem;
                        break;
                    }
                }
            }
            flagIssf = 0;
            _00_spaziPiattelli(MainWindow.glo.specialita, tipoBatteria);
            Sleep(5);

        }


        // LISTA VALORI TROFEI

        private void _01_2_listaTrofei()
        {
            // Trophies are stored as BATTERIE rows with SERIE 'T' and listed as "SQUADRA -
            // DESCRIZIONE", ordered by team.
            listTrofei.Items.Clear();
            string testo;
            string xSelect = "SELECT SQUADRA, DESCRIZIONE FROM BATTERIE WHERE IDGara = " + MainWindow.glo.idgara.ToString() +
                             " and SERIE ='T' ORDER BY SQUADRA  ";
            DataTable dt = MainWindow._controller.EseguiQuery(xSelect);
            for (int c = 0; c < dt.Rows.Count; c++)
            {
                testo = dt.Rows[c][0].ToString().Trim() + " - " + dt.Rows[c][1].ToString().Trim();
                listTrofei.Items.Add(testo);
            }
        }


        /// <summary>
        /// The missing-series table is built before the tab switch, so the tab opens with current
        /// counts.
        /// </summary>
        private void bSerieMancanti_Click(object sender, RoutedEventArgs e)
        {
            _80_serieMancanti();
            string tabname = "serieMancanti";
            foreach (var item in tab2.Items)
            {
                if (item is TabItem)
                {
                    TabItem tabItem = item as TabItem;
                    if (tabItem != null && tabItem.Tag?.ToString() == tabname)
                    {
                        tab2.SelectedItem = tabItem;
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// A time already in the field is kept; the current time is written only when the field is
        /// empty.
        /// </summary>
        private void bCreaSquadraMab_Click(object sender, RoutedEventArgs e)
        {
            // "HH" is the 24-hour clock, so 14:30 is written as "14:30".
            if (tOrarioMab.Text.Trim() == "") tOrarioMab.Text = DateTime.Now.ToString("HH:mm");
        }

        /// <summary>
        /// Mab version of previous team. It reads lCopiaSquadraMab, stops at 1 and reloads through
        /// _01_LeggiRisultatiMab.
        /// </summary>
        private void bSquadraIndietroMab_Click(object sender, RoutedEventArgs e)
        {
            int gloEle0 = 0;
            int gloX = 0;
            xBool = Int32.TryParse(lCopiaSquadraMab.Content.ToString(), out gloEle0);
            gloEle0--;
            if (gloEle0 < 1) gloEle0 = 1;
            tSquadraMab.Text = gloEle0.ToString();
            _01_LeggiRisultatiMab(gloX);
            if (gloX > 0) return;
            rigaCorrente = -1;
            RicavaProssimoIndex(0);
            tPosZero[rigaCorrente].Focus();

        }

        /// <summary>
        /// Mab version of next team. There is no upper bound, and only the reload runs, with no
        /// focus step after it.
        /// </summary>
        private void bSquadraAvantiMab_Click(object sender, RoutedEventArgs e)
        {
            int gloEle0 = 0;
            int gloX = 0;
            xBool = Int32.TryParse(lCopiaSquadraMab.Content.ToString(), out gloEle0);
            tSquadraMab.Text = (gloEle0 + 1).ToString();
            _01_LeggiRisultatiMab(gloX);
        }


        private void tSerieMab_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Mab version of previous series, with the same rules for empty, zero and the floor at 1.
        /// </summary>
        private void bSerieIndietroMab_Click(object sender, RoutedEventArgs e)
        {
            int gloEle0 = 0;
            int gloX = 0;
            if (tSerieMab.Text.Trim() == "")
            {
                gloEle0 = 1;
            }
            else
            {
                xBool = Int32.TryParse(tSerieMab.Text.ToString(), out gloEle0);
                if (gloEle0 == 0) return;
                gloEle0--;
                if (gloEle0 < 1) gloEle0 = 1;
            }

            tSerieMab.Text = gloEle0.ToString();
            _01_LeggiRisultatiMab(gloX);
        }

        /// <summary>
        /// Mab version of next series, capped at numeroSerie like the standard version.
        /// </summary>
        private void bSerieAvantiMab_Click(object sender, RoutedEventArgs e)
        {
            int gloEle0 = 0;
            int gloX = 0;
            if (tSerieMab.Text.Trim() == "")
            {
                gloEle0 = 1;
            }
            else
            {
                xBool = Int32.TryParse(tSerieMab.Text.ToString(), out gloEle0);
                if (gloEle0 == 0) return;
                gloEle0++;
                if (gloEle0 > MainWindow.glo.numeroSerie) gloEle0 = MainWindow.glo.numeroSerie;
            }

            tSerieMab.Text = gloEle0.ToString();
            _01_LeggiRisultatiMab(gloX);
        }

        /// <summary>
        /// Same sheet printing as bStampaStatino_Click but driven by the Mab team and series. The
        /// print type is always "statino", whatever the GiochiMediterraneo setting.
        /// </summary>
        private void bStampaStatinoMab_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;
            if (tSquadraMab.Text.Trim() == "") return;

            string xSQLStampa = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Statino','statino')";
            bool rit = MainWindow._controller.EseguiQueryGenerica(xSQLStampa);
            DataTable recStampa = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
            DataTable gridStatino = MainWindow._controller._07_StatinoPerSquadra(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(tSquadraMab.Text), Convert.ToInt32(tSquadraMab.Text), tSerieMab.Text);
            string xCampo = "";
            string z1 = "";
            string xAppoggio1 = "";
            int pagina = 0;
            for (int i = 0; i < gridStatino.Rows.Count; i++)
            {
                if (gridStatino.Rows[i][3].ToString().Trim() != xCampo || gridStatino.Rows[i][4].ToString().Trim() != xAppoggio1)
                {
                    pagina++;
                    xCampo = gridStatino.Rows[i][3].ToString().Trim();
                    xAppoggio1 = gridStatino.Rows[i][4].ToString().Trim();
                }

                string zPrint = "";
                zPrint = MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";


                for (int k = 0; k < 8; k++)
                {
                    zPrint = zPrint + ((k == 0) ? gridStatino.Rows[i][k].ToString().Trim().Substring(0, 10) : gridStatino.Rows[i][k].ToString().Trim()) + "|";
                }
                for (int k = 0; k < gridStatino.Rows[i][8].ToString().Trim().Length; k++)
                {
                    zPrint = zPrint + gridStatino.Rows[i][8].ToString().Trim().Substring(k, 1) + "|";
                }
                for (int k = gridStatino.Rows[i][8].ToString().Trim().Length; k < 25; k++)
                {
                    zPrint += " |";
                }
                if (gridStatino.Rows[i][9].ToString().Trim() == "0") z1 = "";
                else z1 = gridStatino.Rows[i][9].ToString().Trim();
                zPrint = zPrint + z1 + "|";
                if (gridStatino.Rows[i][10].ToString().Trim() == "0") z1 = "";
                else z1 = gridStatino.Rows[i][10].ToString().Trim();
                zPrint = zPrint + z1 +
                    "||" + pagina.ToString().Trim() +
                    "|";
                xSQLStampa = " insert into gestgaredb.stamperiga values (" + recStampa.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + zPrint.Replace("\\", "\\\\").Replace("'", "\\'") + "')";
                rit = MainWindow._controller.EseguiQueryGenerica(xSQLStampa);
            }
            Process p = new Process();
            string path = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string cLogo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            p.StartInfo.FileName = path;

            p.StartInfo.Arguments = Convert.ToBase64String(Encoding.UTF8.GetBytes(recStampa.Rows[0][0].ToString().Trim() + "|" + "statino" + "|" + cLogo + "||" + tipoStampa));
            p.Start();

        }




        private void bEliminaRisultatiMab_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bScriviRisultatiMab_Click(object sender, RoutedEventArgs e)
        {
            _01_ScriviRisultatiMab();
        }

        private void DGmabRis_KeyDown(object sender, KeyEventArgs e)
        {
            // Returns when no cell is selected, so SelectedCells[0] is only read when at least one
            // cell exists.
            string key = e.Key.ToString();
            if (DGmabRis.SelectedCells.Count == 0) return;
            var cellInfo = DGmabRis.SelectedCells[0];
        }

        /// <summary>
        /// CellEditEnding fires before the edited value is committed to the row. The row index is
        /// therefore saved in gloRiga and the work is left to Timer1 instead of running here.
        /// </summary>
        private void DGmabRis_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            gloRiga = e.Row.GetIndex();
            Timer1.Start();
        }
        #endregion
        #region Procedure colorazioni
        /// <summary>
        /// Builds one row per series across all competition days, numbering the series
        /// continuously. Day 1 with 3 series and day 2 with 2 give series 1 to 3 on day 1 and 4 to
        /// 5 on day 2. For each series it counts the occupied positions and those with no score.
        /// Stato is "OK" when none are missing and "NO" otherwise.
        /// </summary>
        private void _80_serieMancanti()
        {
            DataTable serieMan = new DataTable();
            serieMan.Columns.Add("Giorno");
            serieMan.Columns.Add("Serie");
            serieMan.Columns.Add("Tiratori");
            serieMan.Columns.Add("Mancanti");
            serieMan.Columns.Add("Stato");
            int bb = 0;
            int buoni = 0;
            int mancanti = 0;

            string xSelect = "SELECT g.GIORNO, g.NUMERO_SERIE FROM PROGRAMMA p, PROGRAMMA_GIORNI g  \r\n                WHERE p.ID=" + MainWindow.glo.idgara.ToString() + " AND p.ID=g.IDPROGRAMMA ORDER BY g.GIORNO";
            DataTable datiRis = MainWindow._controller.EseguiQuery(xSelect);
            if (datiRis.Rows.Count > 0)
            {
                for (int k = 0; k < datiRis.Rows.Count; k++)
                {
                    // j is read once from NUMERO_SERIE, and bbb counts that many series for the
                    // day.
                    for (int j = (Convert.ToInt32(datiRis.Rows[k][1])), bbb = 0; bbb < j; bbb++)
                    {
                        serieMan.Rows.Add();
                        bb++;
                        buoni = 0;
                        mancanti = 0;
                        // Rows are added only here, so bb - 1 is always the index of the row just
                        // added.
                        serieMan.Rows[bb - 1]["Giorno"] = datiRis.Rows[k][0].ToString();
                        serieMan.Rows[bb - 1]["Serie"] = bb.ToString();

                        // Occupied positions are those with PROGRESSIVO above 0. SERIE is compared
                        // as a quoted string built from the running number bb.
                        xSelect = "SELECT COUNT(*) FROM BATTERIE b, BATTERIE_POSIZIONE p \r\n                            WHERE b.IDGARA=" + MainWindow.glo.idgara.ToString() + " AND b.ID=p.IDBATTERIA AND p.PROGRESSIVO>0 \r\n                                AND b.GIORNO=" + datiRis.Rows[k][0].ToString()
                                + " AND b.SERIE='" + bb.ToString() + "'";
                        DataTable dati1 = MainWindow._controller.EseguiQuery(xSelect);
                        if (dati1.Rows.Count > 0) buoni = Convert.ToInt32(dati1.Rows[0][0]);

                        // A position counts as missing when BUONI plus ZERI is 0, meaning neither
                        // hits nor misses have been recorded.
                        xSelect = "SELECT COUNT(*) FROM BATTERIE b, BATTERIE_POSIZIONE p \r\n                            WHERE b.IDGARA=" + MainWindow.glo.idgara.ToString() + " AND b.ID=p.IDBATTERIA AND p.PROGRESSIVO>0 \r\n                            AND (p.BUONI+p.ZERI)=0   \r\n                            AND b.GIORNO = " + datiRis.Rows[k][0].ToString() + " AND b.SERIE = '" + bb.ToString() + "'";
                        DataTable dati2 = MainWindow._controller.EseguiQuery(xSelect);
                        if (dati2.Rows.Count > 0) mancanti = Convert.ToInt32(dati2.Rows[0][0]);

                        serieMan.Rows[bb - 1]["Tiratori"] = buoni.ToString();
                        serieMan.Rows[bb - 1]["Mancanti"] = mancanti.ToString();
                        if (mancanti == 0)
                            serieMan.Rows[bb - 1]["Stato"] = "OK";
                        else
                            serieMan.Rows[bb - 1]["Stato"] = "NO";
                    }
                }
            }
            dgSerMan.ItemsSource = serieMan.DefaultView;
            // gloColora is set to 2 and TimerColora started after binding, so the colouring runs
            // later rather than inside this method.
            gloColora = 2;
            TimerColora.Start();
        }
        /// <summary>
        /// Colours column 4 (Stato) of each visible row: blue for "OK", red for "NO". Rows whose
        /// container has not been generated give null from ContainerFromIndex and are skipped, and
        /// cells with other values keep their background.
        /// </summary>
        private void _81_coloraSerieMancanti()
        {
            string zErr = "";
            for (int i = 0; i < dgSerMan.Items.Count; i++)
            {
                DataRowView data = (DataRowView)dgSerMan.Items[i];
                DataGridRow row = (DataGridRow)dgSerMan.ItemContainerGenerator.ContainerFromIndex(i);
                System.Windows.Style style = new System.Windows.Style(typeof(DataGridCell));
                style.Setters.Add(new Setter(OpacityProperty, 0.0d));
                if (row != null)
                {
                    // The j loop steps by 6. With the five columns built by _80_serieMancanti it
                    // runs only once, for j = 0.
                    for (int j = 0; j < dgSerMan.Columns.Count; j += 6)
                    {
                        zErr = data[4].ToString();
                        DataGridCell cell3 = GetCell(row, 4);
                        if (cell3 != null)
                        {
                            if (zErr == "OK")
                            {
                                cell3.Background = Brushes.Blue;
                            }
                            if (zErr == "NO")
                            {
                                cell3.Background = Brushes.Red;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Totals one row of the Mab results grid into the same row's "Totale" cell of DGmabTot.
        /// Every column is summed. Cells that do not parse count as 0, because TryParse sets its
        /// output to 0 on failure. Cells "10", "9" and "x" give 19. DGmabTot must have a row at
        /// index riga and a "Totale" column.
        /// </summary>
        private void _90_calcolaTotale(int riga)
        {

            DataTable dt = ConvertDataGridToDataTable(DGmabRis);
            DataTable dtTot = ConvertDataGridToDataTable(DGmabTot);
            int totTot = 0;
            int gloEle = 0;
            for (int y = 0; y < dt.Columns.Count; y++)
            {
                xBool = Int32.TryParse(dt.Rows[riga][y].ToString(), out gloEle);
                totTot = totTot + gloEle;
            }
            dtTot.Rows[riga]["Totale"] = totTot.ToString();
            // The totals grid is rebound to the updated table so the new total is displayed.
            DGmabTot.ItemsSource = dtTot.DefaultView;
        }
    }
}
