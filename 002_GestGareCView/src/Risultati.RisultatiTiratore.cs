/*
 * Handles result entry and display on the results page: proposing a "B" shoot-off after an ISSF
 * final, reloading and clearing the ISSF grid between phases, reading and saving one shooter's
 * series through the controller, walking the entry cursor across squad rows, and starting FITAV
 * finals, trophy shoot-offs and ISSF finals from list double-clicks. The methods share page state:
 * the row cursor rigaCorrente, tipoBatteria, flagIssf, the scratch flag xBool, and per-row control
 * arrays. In those arrays the normal squad uses indices 0..componentiBatteria-1 and the ISSF block
 * starts at MaxComponentiBatteria. Target cells are addressed as lPiattello[column, row]. Each try
 * block catches only IOException, logging it through _99_ScriviErrore; any other exception reaches
 * the caller.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using GestGareC_Controller;
using GestGareC_Model;

namespace GestGareC_View
{
    public partial class Risultati : Page
    {
        // Procedura di proponi shoot-off spareggio issf novembre 2023
        private void _048_proponeShootOffISSFNew(int componentiBatteria, DataTable DT)
        {
            // Acts only when DT holds more than one row, i.e. more than one shooter to tie-break;
            // with zero or one row the page is left unchanged.
            try
            {
                if (DT.Rows.Count > 1)
                {
                    // Switches the page to batteria type "B" and rebuilds the controls for it;
                    // opzioneselezionata "B" and group 0 are written to MainWindow so other
                    // screens see the same selection.
                    tipoBatteria = "B";
                    labelTrofeo.Visibility = Visibility.Hidden;
                    tTrofeo.Visibility = Visibility.Hidden;
                    _01_ricalcolaControlli(tipoBatteria);
                    lMessaggioRis.Content = "SPAREGGIO DOPO FINALE";
                    MainWindow.opzioneselezionata = "B";
                    MainWindow.grupposelezionato = 0;
                    lHelp.Content = "Immettere i tiratori con il pulsante <ricerca>, quindi scrivere campo, orario e creare la squadra. Poi basta mettere il numero " +
                        "di buoni e premere <invio> ";
                    lHelp2.Content =
                        "Per leggere e/o modificare uno shootoff già creato, andare nella maschera INSERISCI/MODIFICA RISULTATI ed inserire serie=B";

                    // DT row i fills row i of the normal block, not the ISSF block at
                    // MaxComponentiBatteria, so DT must not have more rows than the label arrays;
                    // a non-numeric Progressivo makes Convert.ToInt32 throw FormatException, which
                    // the IOException handler below does not catch.
                    for (var i = 0; i < DT.Rows.Count; i++)
                    {
                        lNome[i].Content = DT.Rows[i]["Nominativo"].ToString();
                        lIsc[i].Content = Convert.ToInt32(DT.Rows[i]["Progressivo"].ToString());
                        lRei[i].Content = DT.Rows[i]["Reiscrizione"].ToString();
                    }

                    tCampo.Focus();
                    Keyboard.Focus(tCampo);

                    // Selects the first tab whose Tag text is "RisSquadra"; if no tab carries that
                    // Tag, the current tab stays selected.
                    foreach (var item in tab.Items)
                    {
                        if (item is TabItem tabItem && tabItem.Tag?.ToString() == "RisSquadra")
                        {
                            tab.SelectedItem = tabItem;
                            break;
                        }
                    }
                }
            }
            catch (IOException exc)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_048_proponeShootOffISSF",
                    exc.Message);
            }
        }


        // Procedura di aggiornamento risultati Trap e Skeet per un Issf
        private void _041_AggiornaGrigliaISSF(DataTable DT, string specialita)
        {
            // Reloads the ISSF grid for the next phase after a phase has been entered, and when
            // the series box reads "M" passes DT on to the shoot-off proposal.
            try
            {
                int piattelliBatteria = 25;

                int squadra = 0;

                int progressivo = 0, totZeri = 0, totBuoni = 0;

                // TryParse leaves squadra at 0 on failure, so an empty or non-numeric squad number
                // returns before any control is touched.
                xBool = int.TryParse(tSquadraISSF.Text.Trim(), out squadra);

                if (squadra == 0) return;

                string squadraIdentificativo = "";

                string Identificativo = tIdentificativo.Text;

                string squadraCompleto = Identificativo + tSerieISSF.Text.ToString();

                DataTable DTtiri = new DataTable();

                DTtiri.Columns.Add("Progressivo", typeof(string));
                DTtiri.Columns.Add("Reiscrizione", typeof(string));

                // Copies Progressivo and Reiscrizione from the ISSF rows, which start at index
                // MaxComponentiBatteria, before _042_ClearISSF empties them.
                for (int i = 0; i < componentiBatteria; i++)
                {
                    DTtiri.Rows.Add();
                    DTtiri.Rows[i]["Progressivo"] = lIsc[MaxComponentiBatteria + i].Content;
                    DTtiri.Rows[i]["Reiscrizione"] = lRei[MaxComponentiBatteria + i].Content;
                }

                int flagISSF = 0;

                if (tSerieISSF.Text == "M") flagISSF = 1;

                tPiattelli.Text = piattelliBatteria.ToString();

                // Reads the character at index 1 of identifier plus series as the phase number; a
                // non-digit there gives nFase 0, and text shorter than two characters makes
                // Substring throw ArgumentOutOfRangeException, which is not caught here.
                xBool = Int32.TryParse(squadraCompleto.Substring(1, 1), out int nFase);

                _042_ClearISSF();

                // Advances to the following phase only while nFase is between 1 and vnFasi_c - 1;
                // e.g. with vnFasi_c 3, phase 1 becomes 2 and phase 3 stays 3, and the squad key
                // becomes tipoBatteria followed by that number.
                if (nFase < vnFasi_c && nFase > 0) nFase = nFase + 1;
                squadraCompleto = tipoBatteria + nFase.ToString();
                _001_aggiornaPulsantiIssf(nFase);

                _044_LeggiSquadraISSF(squadraCompleto);

                // flagISSF is 1 only when tSerieISSF is exactly "M".
                if (flagISSF == 1)
                {
                    _048_proponeShootOffISSF(DT);
                }
            }
            catch (IOException exc)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_041_AggiornaGrigliaISSF",
                    exc.Message);
            }
        }


        // Procedura di clear schermata ISSF
        private void _042_ClearISSF()
        {
            // Resets only the ISSF block, rows MaxComponentiBatteria through MaxComponentiBatteria
            // + componentiBatteria - 1: text is emptied, Reiscrizione is set to "0", and each of
            // the piattelliSerie target cells goes back to black on white.
            int compStart = MaxComponentiBatteria;

            for (int i = compStart; i < MaxComponentiBatteria + componentiBatteria; i++)
            {
                lPettorale[i].Content = "";
                lRei[i].Content = "0";
                lIsc[i].Content = "";
                lNome[i].Content = "";

                tPosZero[i].Text = "";
                tTotZeri[i].Text = "";
                tTotBuoni[i].Text = "";

                lTotale[i].Content = "";

                for (int j = 0; j < MainWindow.glo.piattelliSerie; j++)
                {
                    lPiattello[j, i].Content = "";
                    lPiattello[j, i].Foreground = Brushes.Black;
                    lPiattello[j, i].Background = Brushes.White;
                }
            }
        }


        // Procedura di clear schermata ricerca singolo tiratore
        private void _03_ClearRisultatiTiratore()
        {
            // Hides and empties all 20 rows of the single-shooter view. Both the read and the save
            // methods assume at most 20 series per shooter, and the save loop relies on hidden
            // rows to know where the list ends.
            for (int i = 0; i < 20; i++)
            {
                lSerieT[i].Visibility = Visibility.Hidden;
                lSerieT[i].Content = "";
                lEstesaT[i].Visibility = Visibility.Hidden;
                lEstesaT[i].Content = "";

                lCampoT[i].Visibility = Visibility.Hidden;
                lCampoT[i].Content = "";
                lBatteriaT[i].Visibility = Visibility.Hidden;
                lBatteriaT[i].Content = "";
                lOrarioT[i].Visibility = Visibility.Hidden;
                lOrarioT[i].Content = "";

                for (int j = 0; j < MainWindow.glo.piattelliSerie; j++)
                {
                    lPiattelloT[j, i].Visibility = Visibility.Hidden;
                    lPiattelloT[j, i].Content = "";
                    lPiattelloT[j, i].Foreground = Brushes.Black;
                    lPiattelloT[j, i].Background = Brushes.White;
                }

                lTotaleT[i].Visibility = Visibility.Hidden;
                lTotaleT[i].Content = "";
                bTutti1T[i].Visibility = Visibility.Hidden;
                bTutti0T[i].Visibility = Visibility.Hidden;
                bTuttiSpaziT[i].Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Loads every series of the shooter shown in lIscT/lReiT from the controller into the
        /// 20-row view, colouring the series label and the target cells.
        /// </summary>
        private void _03_LeggiRisultatiTiratore()
        {
            try
            {
                int squadra = 0;
                int rigaCorrente = 0;

                string target1 = "";
                string target2 = "";
                string tiro1 = "";
                string tiro2 = "";

                // Clearing first ensures rows from a previously shown shooter with more series do
                // not stay visible.
                _03_ClearRisultatiTiratore();

                xBool = Int32.TryParse(lIscT.Content.ToString(), out squadra);

                if (squadra == 0) return;

                DataTable DTXChiave = new DataTable();
                DataTable DT = new DataTable();

                // A row is added before any column exists; columns added afterwards extend that
                // row, so the key values can then be assigned to row 0.
                DTXChiave.Rows.Add();
                DTXChiave.Columns.Add("IdGara", typeof(Int32));
                DTXChiave.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                DTXChiave.Columns.Add("Progressivo", typeof(Int32));
                DTXChiave.Rows[0]["Progressivo"] = squadra;
                DTXChiave.Columns.Add("Reiscrizione", typeof(string));
                DTXChiave.Rows[0]["Reiscrizione"] = lReiT.Content;
                DTXChiave.Columns.Add("PiattelliSerie", typeof(Int32));
                DTXChiave.Rows[0]["PiattelliSerie"] = MainWindow.glo.piattelliSerie;


                // The controller fills DT through the ref parameter; when it returns false,
                // nothing is shown and the view stays cleared.
                xBool = MainWindow._controller._06C031_LeggiRisultatiTiratore(DTXChiave, ref DT);

                if (xBool)
                {
                    if (DT.Rows.Count > 0)
                    {
                        // DT row i goes to view row i, so more than 20 result rows would run past
                        // the 20 rows this view clears and uses.
                        for (int i = 0; i < DT.Rows.Count; i++)
                        {
                            lSerieT[i].Content = DT.Rows[i]["Serie"].ToString();
                            lEstesaT[i].Content = DT.Rows[i]["Estesa"].ToString();

                            // The series code picks the background: "A" light yellow, "F" light
                            // green, "B" light salmon, any other code light cyan.
                            lEstesaT[i].Background = Brushes.LightCyan;
                            if (DT.Rows[i]["Serie"].ToString() == "A")
                                lEstesaT[i].Background = Brushes.LightYellow;
                            if (DT.Rows[i]["Serie"].ToString() == "F")
                                lEstesaT[i].Background = Brushes.LightGreen;
                            if (DT.Rows[i]["Serie"].ToString() == "B")
                                lEstesaT[i].Background = Brushes.LightSalmon;
                            lEstesaT[i].Visibility = Visibility.Visible;

                            lCampoT[i].Content = DT.Rows[i]["Campo"].ToString();
                            lCampoT[i].Visibility = Visibility.Visible;
                            lBatteriaT[i].Content = DT.Rows[i]["Batteria"].ToString();
                            lBatteriaT[i].Visibility = Visibility.Visible;
                            lOrarioT[i].Content = DT.Rows[i]["Orario"].ToString();
                            lOrarioT[i].Visibility = Visibility.Visible;

                            target1 = DT.Rows[i]["Piattelli1"].ToString();
                            target2 = DT.Rows[i]["Piattelli2"].ToString();

                            // Shorter strings are extended with glo.Space up to piattelliSerie
                            // characters, so char1[j] and char2[j] can be read for every column;
                            // longer strings are only read up to piattelliSerie.
                            if (target1.Length < MainWindow.glo.piattelliSerie)
                            {
                                target1 += glo.Space(MainWindow.glo.piattelliSerie - target1.Length);
                            }

                            if (target2.Length < MainWindow.glo.piattelliSerie)
                            {
                                target2 += glo.Space(MainWindow.glo.piattelliSerie - target2.Length);
                            }

                            char[] char1 = target1.ToCharArray();
                            char[] char2 = target2.ToCharArray();

                            for (int j = 0; j < MainWindow.glo.piattelliSerie; j++)
                            {
                                lPiattelloT[j, i].Visibility = Visibility.Visible;
                                // With ShootingData each target has two shot flags, Piattelli1 for
                                // the first shot and Piattelli2 for the second, which are merged
                                // into one cell code.
                                if (MainWindow.glo.ShootingData)
                                {
                                    tiro1 = Convert.ToString(char1[j]);
                                    tiro2 = Convert.ToString(char2[j]);

                                    // Code "1" means both flags are "1". Code "2" means the first
                                    // flag is "0" and the second is "1", shown on yellow.
                                    // Otherwise a second flag of "0" gives code "0" on red; e.g.
                                    // flags "1" and "0" also show "0". Any other pair leaves the
                                    // cell empty on white.
                                    if (tiro1 == "1" && tiro2 == "1")
                                    {
                                        lPiattelloT[j, i].Content = "1";
                                        lPiattelloT[j, i].Foreground = Brushes.Black;
                                        lPiattelloT[j, i].Background = Brushes.White;
                                    }
                                    else
                                    {
                                        if (tiro1 == "0" && tiro2 == "1")
                                        {
                                            lPiattelloT[j, i].Content = "2";
                                            lPiattelloT[j, i].Foreground = Brushes.Black;
                                            lPiattelloT[j, i].Background = Brushes.Yellow;
                                        }
                                        else
                                        {
                                            if (tiro2 == "0")
                                            {
                                                lPiattelloT[j, i].Content = "0";
                                                lPiattelloT[j, i].Foreground = Brushes.Yellow;
                                                lPiattelloT[j, i].Background = Brushes.Red;
                                            }
                                            else
                                            {
                                                lPiattelloT[j, i].Background = Brushes.White;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without ShootingData the cell shows the Piattelli1 character
                                    // as it is: "1" black on white, "0" yellow on red, anything
                                    // else, such as padding, on white.
                                    tiro1 = Convert.ToString(char1[j]);

                                    lPiattelloT[j, i].Content = tiro1;
                                    if (tiro1 == "1")
                                    {
                                        lPiattelloT[j, i].Foreground = Brushes.Black;
                                        lPiattelloT[j, i].Background = Brushes.White;
                                    }
                                    else
                                    {
                                        if (tiro1 == "0")
                                        {
                                            lPiattelloT[j, i].Foreground = Brushes.Yellow;
                                            lPiattelloT[j, i].Background = Brushes.Red;
                                        }
                                        else
                                        {
                                            lPiattelloT[j, i].Background = Brushes.White;
                                        }
                                    }
                                }
                            }

                            // The total is taken from the stored Buoni column, not recounted from
                            // the cells.
                            lTotaleT[i].Visibility = Visibility.Visible;
                            lTotaleT[i].Content = DT.Rows[i]["Buoni"].ToString();

                            bTutti1T[i].Visibility = Visibility.Visible;
                            bTutti0T[i].Visibility = Visibility.Visible;
                            bTuttiSpaziT[i].Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (IOException exc)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_03_LeggiRisultatiTiratore",
                    exc.Message);
            }
        }


        /// <summary>
        /// Rebuilds each visible series from its target cells into Piattelli1/Piattelli2 strings
        /// with Buoni and Zeri counts, and sends all of them in one table to the controller.
        /// </summary>
        private void _03_ScriviRisultatiTiratore(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is set back to the arrow on the early return and after the
                // message box.
                Cursor = Cursors.Wait;

                int squadra = 0;

                int buoni = 0, zeri = 0;

                string target1 = "";
                string target2 = "";

                xBool = Int32.TryParse(lIscT.Content.ToString(), out squadra);

                if (squadra == 0)
                {
                    Cursor = Cursors.Arrow;
                    return;
                }

                DataTable DTXChiave = new DataTable();

                // The key columns (IdGara, Progressivo, Reiscrizione, PiattelliSerie) are set only
                // on row 0; later rows carry just Serie, the two target strings and the counts.
                DTXChiave.Rows.Add();
                DTXChiave.Columns.Add("IdGara", typeof(Int32));
                DTXChiave.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                DTXChiave.Columns.Add("Progressivo", typeof(Int32));
                DTXChiave.Rows[0]["Progressivo"] = squadra;
                DTXChiave.Columns.Add("Reiscrizione", typeof(string));
                DTXChiave.Rows[0]["Reiscrizione"] = lReiT.Content;
                DTXChiave.Columns.Add("PiattelliSerie", typeof(Int32));
                DTXChiave.Rows[0]["PiattelliSerie"] = MainWindow.glo.piattelliSerie;
                DTXChiave.Columns.Add("Serie", typeof(string));
                DTXChiave.Columns.Add("Piattelli1", typeof(string));
                DTXChiave.Columns.Add("Piattelli2", typeof(string));
                DTXChiave.Columns.Add("Buoni", typeof(int));
                DTXChiave.Columns.Add("Zeri", typeof(int));

                // Stops at the first row whose series label is hidden, which is where the rows
                // loaded by _03_LeggiRisultatiTiratore end.
                for (int i = 0; i < 20; i++)
                {
                    if (lEstesaT[i].Visibility == Visibility.Hidden)
                    {
                        break;
                    }

                    // Row 0 already exists from the key setup, so a new row is added only from the
                    // second series on.
                    if (i > 0) DTXChiave.Rows.Add();

                    DTXChiave.Rows[i]["Serie"] = lSerieT[i].Content.ToString();

                    buoni = 0;
                    zeri = 0;

                    target1 = "";
                    target2 = "";
                    for (int j = 0; j < MainWindow.glo.piattelliSerie; j++)
                    {
						// In two-shot mode each target is worth 3 points split between Buoni and
						// Zeri. E.g. cells "1","2","0" give Piattelli1 "100", Piattelli2 "110",
						// Buoni 3+2=5 and Zeri 1+3=4. A cell with any other content adds nothing
						// to either string or count.
						if (MainWindow.glo.ShootingData)
						{
							
							if(lPiattelloT[j,i].Content.ToString() == "1")
							{
								target1 += "1";
								target2 += "1";
								buoni = buoni + 3;
							}

							if(lPiattelloT[j,i].Content.ToString() == "2")
							{
								target1 += "0";
								target2 += "1";
								buoni = buoni + 2;
								zeri++;
							}					
							if(lPiattelloT[j,i].Content.ToString() == "0")
							{
								target1 += "0";
								target2 += "0";
								zeri = zeri + 3;
							}
						
						}
						else
						{
							// In single-shot mode every cell's text is appended to Piattelli1 as
							// it is, and only "1" and "0" are counted; e.g. "1","1","0" gives
							// "110", Buoni 2, Zeri 1. Piattelli2 stays empty.
							if (lPiattelloT[j, i].Content.ToString() == "1") buoni++;
							if (lPiattelloT[j, i].Content.ToString() == "0") zeri++;

							target1 += lPiattelloT[j, i].Content.ToString();
						}

					}

                    DTXChiave.Rows[i]["Piattelli1"] = target1;

                    DTXChiave.Rows[i]["Piattelli2"] = target2;

                    DTXChiave.Rows[i]["Buoni"] = buoni;

                    DTXChiave.Rows[i]["Zeri"] = zeri;
                }


                // The controller's boolean decides which message is shown.
                xBool = MainWindow._controller._06C032_ScriviRisultatiTiratore(DTXChiave);
                if (xBool)
                {
                    System.Windows.MessageBox.Show("Memorizzazione andata a buon fine");
                }
                else
                {
                    System.Windows.MessageBox.Show("Memorizzazione NON andata a buon fine. Vedere lista errori");
                }

                Cursor = Cursors.Arrow;
            }
            catch (IOException exc)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_03_ScriviRisultatiTiratore",
                    exc.Message);
            }
        }


        // Funzione per chiedere la prossima riga di inserimento
        private bool RicavaProssimoIndex(int flagISSF)
        {
            // Moves the field rigaCorrente forward to the next row whose lIsc holds a positive
            // number and returns true. When the rows run out, it saves the results, repositions
            // the cursor and returns false. flagISSF picks between the normal block and the ISSF
            // block.
            try
            {
                int squadra = 0;

                // Verifico se si tratta di una batteria normale
                if (flagISSF == 0)
                {
                    // Ciclo sul numero dei componenti della batteria
                    for (var i = 0; i < componentiBatteria; i++)
                    {
                        // Example with componentiBatteria 6: from row 3, an empty row 4 is skipped
                        // and row 5 returns true; the next call reaches 6, writes through
                        // _01_ScriviRisultati, resets to row 0 and returns false.
                        rigaCorrente++;

                        // Se ho già raggiunto la fine allora restituisco false
                        if (rigaCorrente >= componentiBatteria)
                        {
                            // Scrivo le informazioni e verifico eventuali riflessi sulle fasi successive
                            _01_ScriviRisultati();

                            rigaCorrente = 0;

                            return false;
                        }

                        // Verifico se sulla riga corrente c'è un iscritto allora restituisco true
                        squadra = 0;
                        // An empty or non-numeric lIsc parses to 0, so that row is skipped.
                        xBool = Int32.TryParse(lIsc[rigaCorrente].Content.ToString(), out squadra);
                        if (squadra > 0) return true;
                    }
                }
                else
                {
                    // Ciclo sul numero dei componenti della batteria
                    for (var i = 0; i < componentiBatteria; i++)
                    {
                        // For ISSF the end is MaxComponentiBatteria + componentiBatteria, because
                        // the ISSF rows sit after the normal block.
                        rigaCorrente++;

                        // Se ho già raggiunto la fine allora restituisco false

                        if (rigaCorrente >= MaxComponentiBatteria + componentiBatteria)
                        {
                            // Lancio la scrittura su DB convertendo la griglia in datatable
                            _047_ScriviRisultatiISSF();

                            // The ISSF results are saved first. The dgISSF grid is then converted
                            // to a DataTable, which _041_AggiornaGrigliaISSF uses to load the next
                            // phase and, for series "M", to propose a shoot-off.
                            DataTable DT = ConvertDataGridToDataTable(this.dgISSF);

                            // Lancio l'aggiornamento della griglia per verificare uno spareggio o meno
                            _041_AggiornaGrigliaISSF(DT, MainWindow.glo.specialita);

                            // The cursor is set to glo.massimoCompBatteria, and
                            // _049_PosizionaPrimoPuntatoreISSF(0) then places the input focus.
                            rigaCorrente = glo.massimoCompBatteria;

                            // Posiziono il cursore sul primo puntatore Issf
                            _049_PosizionaPrimoPuntatoreISSF(0);

                            return false;
                        }

                        // Verifico se sulla riga corrente c'è un iscritto allora restituisco true
                        squadra = 0;
                        xBool = Int32.TryParse(lIsc[rigaCorrente].Content.ToString(), out squadra);

                        if (squadra > 0) return true;
                    }
                }

                // Reached when componentiBatteria steps pass without hitting the end or a filled
                // row; true is returned with rigaCorrente on the last row visited.
                return true;
            }
            catch (IOException exc)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "RicavaProssimoIndex",
                    exc.Message);

                // After a logged IOException, the caller is told there is no next row.
                return false;
            }
        }


        // Funzione controllo zeri da utilizzare per VER. 1.1 software
        private void tPosZero_KeyDown(object sender, KeyEventArgs e)
        {
            var txt = sender as TextBox;
            // The TextBox Tag must hold a boxed int row index; rigaCorrente is updated on every
            // key press, not only on Enter.
            rigaCorrente = (int) txt.Tag;


            if (e.Key == Key.Return)
            {
                ePosZero(rigaCorrente);
            }
        }

        private void tPosZero_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }


        // Procedura di posizionamento sugli zeri singoli per VER 1.1
        private void ePosZero(int posizione)
        {
            // Marks one missed target per Enter from the position typed in tPosZero, counted from
            // 1. An empty, zero or non-numeric position ends zero entry and moves focus to the
            // row's total-zeros box.
            int posizZero = 0;
            int zeriInseriti = 0;

            xBool = Int32.TryParse(tPosZero[posizione].Text, out posizZero);

            if (posizZero == 0)
            {
                tTotZeri[posizione].Focus();
                Keyboard.Focus(tTotZeri[posizione]);
                return;
            }
            else
            {
                // Positions above piattelliSerie are not marked, but the box is still cleared;
                // position p marks cell p - 1 as "0" on red.
                if (posizZero <= MainWindow.glo.piattelliSerie)
                {
                    lPiattello[posizZero - 1, posizione].Content = "0";
                    lPiattello[posizZero - 1, posizione].Foreground = Brushes.Yellow;
                    lPiattello[posizZero - 1, posizione].Background = Brushes.Red;
                }

                tPosZero[posizione].Text = "";

                // Only for a normal squad with a positive numeroZeri, the "0" cells in the row are
                // recounted. Once the count equals numeroZeri, focus moves on to the totals.
                // Typing the same position twice marks one cell and adds nothing to the count;
                // e.g. with numeroZeri 2, entering 5, 5 and then 12 moves on only after 12.
                if (numeroZeri > 0 && flagIssf == 0)
                {
                    for (var i = 0; i < MainWindow.glo.piattelliSerie; i++)
                        if (lPiattello[i, posizione].Content.ToString() == "0")
                            zeriInseriti++;
                    if (numeroZeri == zeriInseriti)
                    {
                        tTotZeri[posizione].Focus();
                        return;
                    }
                }

                // Otherwise focus stays in the position box for the next zero.
                tPosZero[posizione].Focus();
            }
        }


        private void tTotZeri_KeyDown(object sender, KeyEventArgs e)
        {
            // Same pattern as tPosZero_KeyDown: the Tag row becomes rigaCorrente, and Enter passes
            // it to eTotZeri.
            var txt = sender as TextBox;
            rigaCorrente = (int) txt.Tag;

            if (e.Key == Key.Return)
            {
                eTotZeri(rigaCorrente);
            }
        }


        private void tTotBuoni_KeyDown(object sender, KeyEventArgs e)
        {
            // The Tag row becomes rigaCorrente, and Enter passes it to eTotBuoni.
            var txt = sender as TextBox;
            rigaCorrente = (int) txt.Tag;


            if (e.Key == Key.Return)
            {
                eTotBuoni(rigaCorrente);
            }
        }


        private void tTotBuoni_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
        }


        private void listFinaliFitav_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        private void listFinaliFitav_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string myItem = "";
            int finale = 0;

            // Starting a FITAV final always switches off ISSF mode, before the selection is
            // checked.
            flagIssf = 0;

            if (listFinaliFitav.SelectedItem != null)
            {
                myItem = listFinaliFitav.SelectedItem.ToString();
                // The item text is split on '-': the part before the first dash must parse as the
                // final number, or nothing happens; the second part is shown in the page message.
                var myElement = myItem.Split('-');
                xBool = Int32.TryParse(myElement[0], out finale);
                if (xBool)
                {
                    tipoBatteria = "F";
                    tSerie.Text = "F";
                    _01_ricalcolaControlliSerie(tipoBatteria);

                    var DT = new DataTable();

                    // Loads the ranking for the chosen final through _05_Classifica; its rows
                    // supply the names placed in the squad.
                    DataTable DTFinale = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara,
                        finale, "1", "8", 6, "", false, "T");

                    if (DTFinale.Rows.Count > 0)
                    {
                        for (var i = 0; i < DTFinale.Rows.Count; i++)
                        {
                            // Only the first componentiBatteria ranked shooters are placed, in
                            // ranking order, into rows 0 onward.
                            if (i >= componentiBatteria)
                            {
                                break;
                            }

                            lNome[i].Content = DTFinale.Rows[i]["Tiratore"].ToString();
                            lIsc[i].Content = DTFinale.Rows[i]["Progressivo"].ToString();
                            lRei[i].Content = DTFinale.Rows[i]["Reiscrizione"].ToString();
                        }
                    }

                    lHelp.Content =
                        "Scrivere campo, orario e creare la squadra cliccando sul segno +.";
                    lHelp2.Content =
                        "Inserire la posizione degli zeri, utilizzare il tasto <invio> per andare avanti";

                    lMessaggioRis.Content = "Finale FITAV: " + myElement[1];
                    MainWindow.opzioneselezionata = "F";
                    // The final number is kept in MainWindow.grupposelezionato so later saving can
                    // find the group.
                    MainWindow.grupposelezionato = Convert.ToInt32(myElement[0]);

                    tab.SelectedIndex = 1;

                    // Focus is set through the dispatcher at Input priority, which runs after the
                    // pending layout and render of the newly selected tab, so tCampo can take
                    // keyboard focus.
                    this.Dispatcher.BeginInvoke((Action) (() =>
                    {
                        tCampo.Focus();
                        Keyboard.Focus(tCampo);
                    }), System.Windows.Threading.DispatcherPriority.Input);
                }
            }
        }


        // Seleziona shoot off
        private void listTrofei_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            string myItem = "";
            int skid = 0;

            int squadra = 0;
            int campo = 9999, batteria = 9999;
            int tipoT = 0;

            // The trophy shoot-off grid is hidden on every double-click, even when nothing is
            // selected.
            GridShootOffTrofei.Visibility = Visibility.Hidden;

            var DT = new DataTable();

            if (listTrofei.SelectedItem != null)
            {
                myItem = listTrofei.SelectedItem.ToString();
                var myElement = myItem.Split('-');
                // With a numeric part before the first dash, that number goes to tSquadraTrofeo,
                // the second part becomes the label text, and the page moves to tab index 4.
                xBool = Int32.TryParse(myElement[0], out skid);
                if (xBool)
                {
                    tSquadraTrofeo.Text = skid.ToString();
                    lTrofeo.Content = myElement[1].ToString();

                    tab.SelectedIndex = 4;
                }
            }
        }


        private void listFinaliISSF_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The text before the first dash is stored in tipoFinaleISSF and picks the builder:
            // "X" goes to the mixed-team final, any other value to the standard ISSF final. Both
            // receive the full item text.
            if (listFinaliISSF.SelectedItem != null)
            {
                string[] myElement = listFinaliISSF.SelectedItem.ToString().Split('-');
                tipoFinaleISSF = myElement[0];

                if (tipoFinaleISSF == "X")
                {
                    _040_sviluppaFinaleMixedTeam(listFinaliISSF.SelectedItem.ToString());
                }
                else
                {
                    _040_sviluppaFinaleIssf(listFinaliISSF.SelectedItem.ToString());
                }
            }
        }
    }
}
