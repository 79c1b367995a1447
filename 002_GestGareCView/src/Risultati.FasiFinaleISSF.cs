/*
 * Runs the phased final on the results page: shooters are placed in a grid, a squad is created for
 * them, the hits for each phase are saved, survivors are carried into the next phase's battery,
 * and the grid is ranked. It also holds the handlers for the trophy shoot-off, name search and
 * prize amounts. The methods share per-row state: vPro_c[i,0] holds the registration progressive,
 * [i,1] the phase-1 slot and [i,2] the slot from phase 2 on. vRei_c holds the re-registration
 * code. In tRisultati_c[phase,row] a white cell is active and a blue cell is eliminated or not yet
 * open. The usual order is: search fills the rows, the squad is created with a blank squad number,
 * then each phase's confirm button writes, advances and ranks.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using GestGareC_Model;
using GestGareC_Controller;
using GestGare25Utility;


namespace GestGareC_View {
	/// <summary> Pagina dei risultati
	/// Risultati.xaml
	/// </summary>
	public partial class Risultati:Page {

        /// <summary>
        /// Creates the phase-1 battery for the final grid through the controller and writes the new
        /// squad and battery numbers back into their boxes. It refuses to run when a squad number
        /// is already typed or when the field is unknown for the current competition. Only
        /// IOException is caught and logged.
        /// </summary>
        private void _32_CreaSquadraISSF_c() {
            try {
                int vSquadra = 0, vBatteria = 0, vCampo = 0, vOk = 0, vGruppo = 0;
                xBool = int.TryParse(tSquadraISSFc.Text.ToString(), out vSquadra);
                xBool = int.TryParse(lCodFinc.Content.ToString(), out vGruppo);
                // A typed squad number means the squad already exists, so creation stops here. A
                // blank or non-numeric box parses to 0 and lets creation go on.
                if (vSquadra > 0) {
                    MessageBox.Show("Per creare la squadra il Numero Squadra Non deve essere Inserito");
                    return;
                }
                vCampo = MainWindow._controller.campoInt(MainWindow.glo.idgara, tCampoISSFc.Text.ToString());
                if (vCampo == 0) {
                    MessageBox.Show("Campo non immesso oppure non è tra i campi impostati per la gara in corso");
                    return;
                }

                //prima di creare il nuovo store che va più veloce, creo il datatable
                DataTable rs = new DataTable();
                // The first row is added before any column exists. The header values (competition,
                // field, series, counts) are set only on row 0, while the per-shooter rows added
                // below carry just Progressivo and Reiscrizione.
                rs.Rows.Add();
                rs.Columns.Add("IdGara", typeof(System.Int32)); rs.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                rs.Columns.Add("Anno", typeof(System.Int32)); rs.Rows[0]["Anno"] = lAnno.Content;
                rs.Columns.Add("Gara", typeof(System.Int32)); rs.Rows[0]["Gara"] = lGara.Content;
                rs.Columns.Add("Gruppo", typeof(System.Int32)); rs.Rows[0]["Gruppo"] = vGruppo;
                rs.Columns.Add("Campo", typeof(System.Int32)); rs.Rows[0]["Campo"] = vCampo;
                rs.Columns.Add("Giorno", typeof(System.Int32)); rs.Rows[0]["Giorno"] = MainWindow.glo.giorno;
                rs.Columns.Add("Squadra", typeof(System.Int32)); rs.Rows[0]["Squadra"] = vSquadra;
                // Creation always targets the first phase, so the series is the identifier
                // followed by 1, for example "L1" when the trophy box set the identifier to L.
                rs.Columns.Add("Serie", typeof(string)); rs.Rows[0]["Serie"] = lIdentificativo.Content.ToString() + "1";
                rs.Columns.Add("Orario", typeof(string)); rs.Rows[0]["Orario"] = tOrarioISSFc.Text;
                rs.Columns.Add("Descrizione", typeof(string)); rs.Rows[0]["Descrizione"] = tDescrizioneISSFc.Text.Trim();
                rs.Columns.Add("DataBatteria", typeof(string)); rs.Rows[0]["DataBatteria"] = DateTime.Now.ToString("yyyy-MM-dd");
                rs.Columns.Add("NComponenti", typeof(int)); rs.Rows[0]["NComponenti"] = vnTiratori_c;
                rs.Columns.Add("NFasi", typeof(int)); rs.Rows[0]["NFasi"] = vnFasi_c;
                rs.Columns.Add("Progressivo", typeof(int));
                rs.Columns.Add("Reiscrizione", typeof(string));

                // One row per grid position, empty positions included. Row 0 is reused for the
                // first shooter, so with zero shooters the table holds only the header row.
                for (int i = 0; i < vnTiratori_c; i++) {
                    if (i > 0) rs.Rows.Add();
                    vBatteria = 0;
                    rs.Rows[i]["Progressivo"] = vPro_c[i, 0];
                    rs.Rows[i]["Reiscrizione"] = vRei_c[i];
                }

                // The controller fills vSquadra and vBatteria by reference. The boxes are updated
                // only when it reports success.
                xBool = MainWindow._controller._06C011_CreaSquadra(rs, ref vSquadra, ref vBatteria);
                if (xBool) {
                    tSquadraISSFc.Text = Convert.ToString(vSquadra);
                    tBatteriaISSFc.Text = Convert.ToString(vBatteria);
                    string errore = "";
                    if (MainWindow.glo.centralinaAttiva) {
                        // The batteries are pushed to the scoring unit only when a unit is active
                        // and it is of type "EP". A failure text lands in errore, which is not
                        // shown here.
                        if (MainWindow.glo.centralinaInUso == "EP") multipull.inviaBatterieMultipull(MainWindow.glo.idgara, vCampo, 0, ref errore);
                    }

                    MainWindow._controller._02_AggiornaStatoBatterieGlobale(MainWindow.glo.idgara, MainWindow.glo.giorno);
                }

            } catch (IOException ex) {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_043_CreaSquadraISSF", ex.Message.ToString());
            }
        }
        /// <summary>
        /// The button Tag is the 0-based phase column, so column 0 saves phase 1. After saving,
        /// every row total is recomputed before ranking. Passing vnFasi_c makes the ranking also
        /// apply the final tie-for-first marking.
        /// </summary>
        private void bConfermaC_Click(object sender, RoutedEventArgs e) {
			var button = sender as Button;
			var index = (int)button.Tag;
			_35_ScriviFaseISSFc(index + 1);
			for (int i = 0; i < vnTiratori_c; i++) _315_totaleRiga(i);
            _37_CalcolaClassificaISSFc(vnFasi_c);
		}
		/// <summary>
		/// Opens the search dialog and copies each chosen registration into the grid, starting at
		/// the row given by the button Tag. When the squad already exists, the matching phase-1
		/// battery slot is updated or inserted as well.
		/// </summary>
		private void bCercaC_Click(object sender, RoutedEventArgs e) {
			var button = sender as Button;
			var index = (int)button.Tag; // Fase da cui parte la ricerca
			MainWindow.Lista.Clear();
			RicercaFinaleFITAV win = new RicercaFinaleFITAV();
			win.ShowDialog();
			int totLista = MainWindow.Lista.Count();
			int vpro = 0;
			string vrei = "";
			// xpos starts one below the Tag and is incremented before use, so the first chosen
			// shooter lands in row index. It advances even when the registration lookup finds
			// nothing, which leaves that grid row untouched.
			int xpos = index - 1;
			foreach (var item in MainWindow.Lista) {
				foreach (var riga in item.lista) {
					xBool = int.TryParse(riga.progressivo, out vpro);
					vrei = riga.reiscrizione;
					xpos++;
					// This break leaves only the inner loop. For any later item, xpos is already
					// past the end, so each of its entries breaks at once and nothing more is
					// written.
					if (xpos >= vnTiratori_c) {
						break; // Vado in uscita dal primo foreach
					}
					string sql = "select * from Iscrizioni where IdGara=" + MainWindow.glo.idgara.ToString() + " AND PROGRESSIVO=" + vpro.ToString() + " AND REISCRIZIONE='" + vrei?.Replace("'", "''") + "'";
					DataTable localTable = MainWindow._controller.EseguiQuery(sql);
					if (localTable.Rows.Count > 0) { // Riempio la riga della griglia se non è mai vuota la prima riga
						lNomi_c[xpos].Content = localTable.Rows[0]["Cognome_Nome"].ToString();
						// The phase-1 slot and bib become the grid row number plus one. Slot [2]
						// is cleared so the phase-2 numbering is worked out again when the shooter
						// passes.
						vPro_c[xpos, 0] = vpro;
						vPro_c[xpos, 1] = xpos + 1;
						vPro_c[xpos, 2] = 0;
						vRei_c[xpos] = vrei;
						// Gestione inserimento nella batteria dei risultati dei tiratori
						int vsquadra;
						xBool = int.TryParse(tSquadraISSFc.Text.ToString(), out vsquadra);
						// Battery slots are written only when a squad number is present. Before
						// the squad is created, only the grid arrays are filled, and creation
						// later writes them all.
						if (vsquadra > 0) {
							sql = "SELECT * from batterie where IdGara=" + MainWindow.glo.idgara.ToString() + " AND SQUADRA=" + vsquadra.ToString() + " and serie='" + lIdentificativo.Content.ToString() + "1'";
							DataTable tsquad = MainWindow._controller.EseguiQuery(sql);
							if (tsquad.Rows.Count > 0) {
								sql = "SELECT * FROM BATTERIE_POSIZIONE WHERE IDBATTERIA=" + tsquad.Rows[0]["Id"]?.ToString() + " AND POSIZIONE=" + (xpos + 1).ToString();
								DataTable batpos = MainWindow._controller.EseguiQuery(sql);
								// The existing slot at this position is overwritten; otherwise a
								// new slot is inserted with the same number as position and bib,
								// zero hits and zeros, and state '1'.
								if (batpos.Rows.Count > 0) {
									sql = "UPDATE BATTERIE_POSIZIONE SET PROGRESSIVO=" + vPro_c[xpos, 0].ToString() + ", REISCRIZIONE='" + vRei_c[xpos]?.Replace("'", "''") + "' WHERE IDBATTERIA=" + tsquad.Rows[0]["Id"]?.ToString() + " AND POSIZIONE=" + (xpos + 1).ToString();
									MainWindow._controller.EseguiQueryGenerica(sql);
								} else {
									sql = "INSERT INTO BATTERIE_POSIZIONE(IDBATTERIA, POSIZIONE, PROGRESSIVO, REISCRIZIONE, PETTORALE, BUONI, ZERI, STATO) VALUES(" + tsquad.Rows[0]["Id"]?.ToString() + ", " + (xpos + 1).ToString() + ", " + vPro_c[xpos, 0].ToString() + ", '" + vRei_c[xpos]?.Replace("'", "''") + "', " + (xpos + 1).ToString() + ", 0, 0, '1')";
									MainWindow._controller.EseguiQueryGenerica(sql);
								} // else batpos.Rows.Count > 0
							} // if tsquad.Rows.Count > 0
						} // if vsquadra > 0
					} // localTable.Rows.Count > 0
				}// end foreach lista
			} // end foreach Lista
		} // end method
		private void bImporti_c_Click(object sender, RoutedEventArgs e) {
			// Scrivo importi finali
			_351_ScriviImportic();
		}
		/// <summary>
		/// Saves the final prize amount typed for each occupied grid row into its registration. The
		/// wait cursor is shown while the updates run.
		/// </summary>
		private void _351_ScriviImportic() {
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			for (int i = 0; i < vnTiratori_c; i++) {
				// A box holding only spaces is cleared so it reads as empty.
				if (tImporto_c[i].Text.Trim() == "") tImporto_c[i].Text = "";
				if (vPro_c[i, 0] > 0) {
					Decimal val;
					// Unparsable or empty text leaves val at 0, so such a row stores an amount of
					// 0. The decimal is written with the current culture's formatting.
					xBool = Decimal.TryParse(tImporto_c[i].Text, out val);
					string sql = "UPDATE ISCRIZIONI set IMPORTO_FINALI='" + val.ToString() + "' where IdGara=" + MainWindow.glo.idgara.ToString() + " AND PROGRESSIVO=" + vPro_c[i, 0].ToString() + " AND REISCRIZIONE='" + vRei_c[i]?.Replace("'", "''") + "'";
					MainWindow._controller.EseguiQueryGenerica(sql);
				}
			}
			Mouse.OverrideCursor = null;
			MessageBox.Show("Importi Finali Memorizzati");
		}
		/// <summary>
		/// Switches the page to the trophy shoot-off: series type "U", trophy fields shown, series
		/// controls rebuilt for "U", the shared selection set to "U" with group 0, help text
		/// updated, and the tab tagged "RisSquadra" selected.
		/// </summary>
		private void bTrofei_SOFF_Click(object sender, RoutedEventArgs e) {
			
			flagIssf = 0;
			tipoBatteria = "U";
			labelTrofeo.Visibility = Visibility.Visible;
			tTrofeo.Visibility = Visibility.Visible;
			_01_ricalcolaControlliSerie(tipoBatteria);
			// sono in shootoff trofeo
			lMessaggioRis.Content = "SPAREGGIO DOPO TROFEO";
			MainWindow.opzioneselezionata = "U";
			MainWindow.grupposelezionato = 0;
			lHelp.Content = "Immettere i tiratori con il pulsante <ricerca>, quindi scrivere campo, orario e creare la squadra con il pulsante +. Poi basta mettere il numero di buoni e premere <invio> ";
			lHelp2.Content = "Per leggere e/o modificare uno shootoff già creato, andare nella maschera INSERISCI/MODIFICA RISULTATI ed inserire serie=U";
			Sleep(1);
			var t = "RisSquadra";
			// Only the first tab whose Tag is "RisSquadra" is selected. When none matches, the
			// current tab stays.
			foreach (var item in tab.Items) {
				var tabItem = item as TabItem;
				if (tabItem != null && tabItem.Tag?.ToString() == t) {
					tab.SelectedItem = tabItem;
					break;
				}
			}
		}
		/// <summary>
		/// Looks up a registration by any part of the name, limited to entries registered for day 1
		/// of this competition.
		/// </summary>
		private void tNominativoRicerca_LostFocus(object sender, RoutedEventArgs e) {
			if (tNominativoRicerca.Text == "") return;
			string sql = "select ISCRIZIONI.COGNOME_NOME, ISCRIZIONI.PROGRESSIVO, ISCRIZIONI.REISCRIZIONE  from ISCRIZIONI, Iscrizioni_giorni where IdGara=" + MainWindow.glo.idgara.ToString() + " AND ISCRIZIONI.ID=Iscrizioni_giorni.IDISCRIZIONI  AND Iscrizioni_giorni.GIORNO=1 AND ISCRIZIONI.COGNOME_NOME LIKE '%" + tNominativoRicerca.Text.Replace("'", "''") + "%'";
			DataTable localTable = MainWindow._controller.EseguiQuery(sql);
			// Only a single match fills the shooter labels and loads the results. Several matches
			// show a message, and no match does nothing.
			if (localTable.Rows.Count == 1) {
				lNominativoT.Content = localTable.Rows[0]["Cognome_Nome"].ToString();
				lIscT.Content = localTable.Rows[0]["Progressivo"].ToString();
				lReiT.Content = localTable.Rows[0]["Reiscrizione"].ToString();
				_03_LeggiRisultatiTiratore();
			}
			if (localTable.Rows.Count > 1) {
				MessageBox.Show("La ricerca ha prodotto più di un risultato. Impossibile continuare");
			}
		}
		private void bCreaSquadraShootOff_Click(object sender, RoutedEventArgs e) {
			// When the shoot-off time box is blank, a time fifteen minutes from now in HH:mm is
			// written into tOrario before the squad is created.
			if (tOrarioSOTrofeo.Text.Trim() == "") { tOrario.Text = DateTime.Now.AddMinutes(15).ToString("HH:mm"); }
			_01_CreaSquadraShootOffTrofeo();
		}
		/// <summary>
		/// Turns the total of hits typed for one row into per-target marks and moves the focus to
		/// the next input. A total of 0 or an unparsable value leaves the row unchanged.
		/// </summary>
		private void eTotBuoni(int posizione) {
			int totbuoni = 0, buoni = 0, zeri = 0;
			int nzeri = 0;
			xBool = int.TryParse(tTotBuoni[posizione].Text, out buoni);
			if (buoni == 0) return;
			// In A and B batteries the first `buoni` targets get "1" and the rest are blanked. For
			// example, 25 targets with 23 hits gives 23 ones, 2 blanks and a total of 23. Hits
			// above the target count are capped, because the loop stops at piattelliSerie.
			if (tipoBatteria == "A" | tipoBatteria == "B") {
				if (buoni > 0) {
					for (int i = 0; i < MainWindow.glo.piattelliSerie; i++) {
						lPiattello[i, posizione].Foreground = Brushes.Black;
						lPiattello[i, posizione].Background = Brushes.White;
						lPiattello[i, posizione].Content = "";
						if (i < buoni) { lPiattello[i, posizione].Content = "1"; totbuoni++; }
					}
				}
				lTotale[posizione].Content = totbuoni.ToString();
				tTotBuoni[posizione].Text = "";
				rigaCorrente = posizione;
				// rigaCorrente is set to this row first, so the next-index search starts from it.
				// The focus is queued at Input priority so it is applied after this key handling
				// ends.
				if (RicavaProssimoIndex(0)) {
					Dispatcher.BeginInvoke((Action)(() => {
						tTotBuoni[rigaCorrente].Focus();
						Keyboard.Focus(tTotBuoni[rigaCorrente]);
					}), System.Windows.Threading.DispatcherPriority.Input);
				}
			} else {
				// Other batteries also need the number of zeros typed. Targets already marked "0"
				// are counted first and kept as they are.
				xBool = int.TryParse(tTotZeri[posizione].Text, out zeri);
				for (int i = 0; i < MainWindow.glo.piattelliSerie; i++) if (lPiattello[i, posizione].Content.ToString() == "0") nzeri++;
				// Hits and zeros must add up to the targets in the series. For example, 25 targets
				// with 23 hits requires exactly 2 zeros; otherwise the focus goes back to the
				// zeros box.
				if (MainWindow.glo.piattelliSerie - zeri != buoni) {
					MessageBox.Show("Numero zeri immesso errato");
					tTotZeri[posizione].Focus();
					return;
				}
				// New zeros fill the first targets that are not already "0" until the typed count
				// is reached. Every remaining target becomes a hit, and only these new hits are
				// summed into the total.
				for (int i = 0; i < MainWindow.glo.piattelliSerie; i++) {
					if (lPiattello[i, posizione].Content.ToString() != "0") {
						if (nzeri < zeri) {
							lPiattello[i, posizione].Content = "0";
							lPiattello[i, posizione].Foreground = Brushes.Yellow;
							lPiattello[i, posizione].Background = Brushes.Red;
							nzeri++;
						} else {
							lPiattello[i, posizione].Content = "1";
							lPiattello[i, posizione].Foreground = Brushes.Black;
							lPiattello[i, posizione].Background = Brushes.White;
							totbuoni++;
						}
					}
				}
				lTotale[posizione].Content = totbuoni.ToString();
				// The queued lambda reads rigaCorrente when it runs, which is after the
				// RicavaProssimoIndex call below, so it focuses the row that call leaves current.
				Dispatcher.BeginInvoke((Action)(() => {
					tPosZero[rigaCorrente].Focus();
					Keyboard.Focus(tPosZero[rigaCorrente]);
				}), System.Windows.Threading.DispatcherPriority.Input);
				int flagzeri = 0;
				// Rows at or beyond componentiBatteria ask the next-index search for flag 1
				// instead of 0.
				if (posizione >= componentiBatteria) flagzeri = 1;
				RicavaProssimoIndex(flagzeri);
			}
		}
		private void listaTrofeiMem_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			int num = 0;
			var tr = listaTrofeiMem.SelectedItem;
			if (tr == null) return;
			// The text before the first '-' of the chosen entry is used as the squad number to
			// load.
			string[] filestringa = tr.ToString().Split('-');
			tSquadra.Text = filestringa[0];
			_01_LeggiRisultati(ref num);
			// A nonzero num from the load ends the handler before any focus change. Otherwise the
			// search runs from rigaCorrente -1 and the zero box of the row it selects gets the
			// focus.
			if (num > 0) return;
			rigaCorrente = -1;
			RicavaProssimoIndex(0);
			tPosZero[rigaCorrente].Focus();
		}
		private void bCreaSquadraISSFc_Click(object sender, RoutedEventArgs e) {
			if (tOrarioISSFc.Text.Trim() == "") { tOrarioISSFc.Text = DateTime.Now.AddMinutes(15).ToString("HH:mm"); }
			if (chTrofeo.IsChecked == true) lIdentificativo.Content = "L"; // Se è un trofeo la serie finale sarà L e non F
			_32_CreaSquadraISSF_c();
			_33_AggiornaText();
		}
		/// <summary>
		/// Prepares the grid for the phase typed in tFasec. Columns before that phase are white and
		/// editable, and the column for that phase and all later ones are blank, blue and disabled.
		/// For example, phase 1 of 3 leaves only column 0 open.
		/// </summary>
		private void _33_AggiornaText() {
			int fase;
			xBool = int.TryParse(tFasec.Text, out fase);
			// An empty or non-numeric phase parses to 0 and leaves the grid unchanged.
			if (fase == 0) return;
			// Preparo le caselle per le singole fasi
			for (int i = fase; i < vnFasi_c; i++) {
				for (int j = 0; j < vnTiratori_c; j++) {
					tRisultati_c[i, j].Text = "";
					tRisultati_c[i, j].Background = Brushes.Blue;
					tRisultati_c[i, j].IsEnabled = false;
				}
			}
			//Trasformo in bianco le caselle che appartengono alle fasi attive della batteria e riabilito le caselle
			for (int i = 0; i < fase; i++) {
				for (int j = 0; j < vnTiratori_c; j++) {
					if (tRisultati_c[i, j] == null) tRisultati_c[i, j].Text = "";
					tRisultati_c[i, j].Background = Brushes.White;
					tRisultati_c[i, j].IsEnabled = true;
				}
			}
			// With a mixed team, the four team total labels are cleared.
			if (MainWindow.glo.mixedTeam == 1) {
				for (int i = 0; i < 4; i++) {
					lTotTeam_c[i].Content = "";
				}
			}
			// The focus moves to the first row of the current phase, except when it is the last
			// phase.
			if (fase < vnFasi_c) tRisultati_c[fase - 1, 0].Focus();
		}
		/// <summary>
		/// Saves the hits of one 1-based phase as a battery through the controller. Before that, it
		/// clears the slots and grid columns of every later phase. After saving, it either builds
		/// the next phase or, on the last phase, gathers everyone tied for first for a shoot-off,
		/// and finally ranks the grid.
		/// </summary>
		private void _35_ScriviFaseISSFc(int fase) { // Scrive i risultati ottenuti nella fase inserita (vQuale)
			try {
				int vSquadra = 0;
				int vQuanti = 0;
				int vZeri = 0;
				int vPiattelli = 0;
				int vGruppo = 0;
				int vDifetto = 1, vAzzeccate = 0;
				int vpro = 0;
				int vpos = 0;
				string vpiatstring = "";
				int vPiaTotc;
				// The target count for this phase comes from the label of its column and fills
				// both the zero count and the target string below.
				xBool = int.TryParse(lPiattelli_c[fase - 1].Content.ToString(), out vPiaTotc);
				xBool = int.TryParse(tSquadraISSFc.Text.ToString(), out vSquadra);
				int vgara;
				xBool = int.TryParse(lCodFinc.Content.ToString(), out vgara);
				if (vSquadra == 0) {
					MessageBox.Show("Numero Squadra Non Inserito");
					return;
				}
				// The value of the field box is stored in the Campo column. The group used to find
				// later batteries comes from lCodFinc.
				xBool = int.TryParse(tCampoISSFc.Text.ToString(), out vGruppo);
				// The day column takes the number of competition days, with a minimum of 1.
				vDifetto = MainWindow.glo.giorniDiGara;
				if (vDifetto < 1) vDifetto = 1;
				// inizio la scrittura delle fasi in termini generali
				if (fase < vnFasi_c) { // Se la fase non è l'ultima elimino tutte le serie successive
					int idbatt = 0;
					for (int i = fase + 1; i <= vnFasi_c; i++) {
						string vserie = lIdentificativo.Content.ToString() + i.ToString();
						string sql = "SELECT * FROM GESTGAREDB.BATTERIE WHERE IDGARA = " + MainWindow.glo.idgara.ToString()
						 + " AND SQUADRA=" + vSquadra.ToString()
						 + " AND SERIE='" + vserie + "' AND GRUPPO=" + vgara.ToString();
						DataTable campi = MainWindow._controller.EseguiQuery(sql);
						if (campi.Rows.Count > 0) idbatt = Convert.ToInt32(campi.Rows[0]["id"]);
						campi.Dispose();
						sql = "DELETE FROM BATTERIE_POSIZIONE WHERE IDBATTERIA = " + idbatt.ToString();
						MainWindow._controller.EseguiQueryGenerica(sql);
						for (int j = 0; j < vnTiratori_c; j++) {
							tRisultati_c[i - 1, j].Background = Brushes.Blue;
							tRisultati_c[i - 1, j].IsEnabled = false;
							tRisultati_c[i - 1, j].Text = "";
						}

					}
				}

				// faccio il datatable
				DataTable rs = new DataTable();
				rs.Rows.Add();
				rs.Columns.Add("IdGara", typeof(System.Int32)); rs.Rows[0]["IdGara"] = MainWindow.glo.idgara;
				rs.Columns.Add("Anno", typeof(System.Int32)); rs.Rows[0]["Anno"] = lAnno.Content;
				rs.Columns.Add("Gara", typeof(System.Int32)); rs.Rows[0]["Gara"] = MainWindow.glo.gara;
				rs.Columns.Add("Campo", typeof(System.Int32)); rs.Rows[0]["campo"] = vGruppo;
				rs.Columns.Add("Giorno", typeof(System.Int32)); rs.Rows[0]["Giorno"] = vDifetto;
				rs.Columns.Add("Squadra", typeof(System.Int32)); rs.Rows[0]["Squadra"] = vSquadra;
				rs.Columns.Add("Serie", typeof(string)); rs.Rows[0]["Serie"] = lIdentificativo.Content.ToString() + fase.ToString();
				rs.Columns.Add("Descrizione", typeof(string)); rs.Rows[0]["Descrizione"] = tDescrizioneISSFc.Text.Trim();
				rs.Columns.Add("NComponenti", typeof(int)); rs.Rows[0]["NComponenti"] = vnTiratori_c;
				rs.Columns.Add("PiattelliSerie", typeof(int)); rs.Rows[0]["PiattelliSerie"] = vPiaTotc;
				rs.Columns.Add("Progressivo", typeof(int));
				rs.Columns.Add("Reiscrizione", typeof(string));
				rs.Columns.Add("Posizione", typeof(int));
				rs.Columns.Add("Pettorale", typeof(int));
				rs.Columns.Add("Buoni", typeof(int));
				rs.Columns.Add("Zeri", typeof(int));
				rs.Columns.Add("Piattelli", typeof(string));
				rs.Columns.Add("Piattelli2", typeof(string));
				int k = 0;
				for (int i = 0; i < vnTiratori_c; i++) {
					if (fase == 1) {
						// Phase 1 uses the entry slot. Later phases use the slot given when the
						// shooter passed into phase 2, so a row with slot 0 there is left out of
						// the table.
						vAzzeccate = vPro_c[i, 1];
					} else {
						vAzzeccate = vPro_c[i, 2];
					}
					if (vPro_c[i, 0] > 0 && vAzzeccate > 0) { // Ho messo anche vPro_c[i,1] > 0
						if (k > 0) rs.Rows.Add();
						vQuanti = 0;
						vZeri = 0;
						rs.Rows[k]["Pettorale"] = vAzzeccate; // Variabile
						// Only a white cell, compared by reference with the shared Brushes.White
						// instance, gives a scored slot. Any other colour writes the slot with
						// progressive and position 0.
						if (tRisultati_c[fase - 1, i].Background == Brushes.White) {
							rs.Rows[k]["Posizione"] = vAzzeccate; // variabile
							rs.Rows[k]["Progressivo"] = vPro_c[i, 0];
							rs.Rows[k]["Reiscrizione"] = vRei_c[i];
							vpiatstring = "";
							xBool = int.TryParse(tRisultati_c[fase - 1, i].Text.ToString(), out vQuanti);
							// The targets string holds the hits as "1"s followed by the misses as
							// "0"s. For example, 10 targets with 7 typed gives Buoni 7, Zeri 3 and
							// "1111111000".
							vZeri = vPiaTotc - vQuanti;
							for (int j = 0; j < vQuanti; j++) {
								vpiatstring = vpiatstring + "1";
							}
							for (int j = vQuanti; j < vPiaTotc; j++) {
								vpiatstring = vpiatstring + "0";
							}
							rs.Rows[k]["Buoni"] = vQuanti;
							rs.Rows[k]["Zeri"] = vZeri;
							rs.Rows[k]["Piattelli"] = vpiatstring;
						} else { // Se bianco lascia progressivo a 0
							rs.Rows[k]["Progressivo"] = 0;
							rs.Rows[k]["Posizione"] = 0;
						}
						k++;
					}
				}
				xBool = MainWindow._controller._06C012_ScriviRisultati(rs);
				// Fine scrittura Generica
				if (xBool) {
					MessageBox.Show("Memorizzazione completata");
					string errore = "";
					if (MainWindow.glo.centralinaAttiva) {
						// The results sent to an "EP" scoring unit use the series text from
						// tSerie, not the phase series built above.
						if (MainWindow.glo.centralinaInUso == "EP") multipull.inviaRisultatoMultipull(MainWindow.glo.idgara, MainWindow.glo.gara, MainWindow.glo.giorniDiGara, vSquadra, tSerie.Text, ref errore);
					}

					// Before the last phase, the survivors are moved into the next phase's
					// battery. The mixed-team routine has no body here, so for mixed teams that
					// step does nothing.
					if (fase < vnFasi_c) {
						if (MainWindow.glo.mixedTeam == 1) {
							_36_FaseSuccessivaMixedTeamc(fase);
						} else {
							_36_FaseSuccessiva(fase); // Trova i passati alle altre fasi e li inserisce nella prossima
						}
					} else {
						//Batteria finale, creo tabella temporanea per creare il datatricolor
						if (!(MainWindow.glo.mixedTeam == 1)) {
							DataTable dtemp = new DataTable();
							dtemp.Columns.Add("Nominativo", typeof(System.String));
							dtemp.Columns.Add("Progressivo", typeof(System.Int32));
							dtemp.Columns.Add("Reiscrizione", typeof(System.String));
							// At the final phase, everyone currently shown in place 1 is gathered
							// so a shoot-off can be offered for the tie. Place 1 comes from the
							// ranking recomputed here from the current totals.
							for (int i = 0; i < vnTiratori_c; i++) _315_totaleRiga(i);
							_37_CalcolaClassificaISSFc(fase);
							int xc = -1;
							for (int i = 0; i < vnTiratori_c; i++) {
								int pos;
								xBool = int.TryParse(lPos_c[i].Content.ToString(), out pos);
								if (pos == 1) {
									xc++;
									dtemp.Rows.Add();
									dtemp.Rows[xc]["Nominativo"] = lNomi_c[i].Content.ToString();
									dtemp.Rows[xc]["Progressivo"] = vPro_c[i, 0];
									dtemp.Rows[xc]["Reiscrizione"] = vRei_c[i];
								}
							}
							// Everyone holding place 1 is passed with the value 6 to the shoot-off
							// proposal. A single winner still yields a one-row table.
							_048_proponeShootOffISSFNew(6, dtemp);
						}
					}
					if (MainWindow.glo.mixedTeam == 1) {
						_37_CalcolaClassificaMixedTeamc(fase);
					} else {
						_37_CalcolaClassificaISSFc(fase);
					}
				}
			} catch (IOException ex) {
				MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_047_ScriviRisultatiISSF", ex.Message.ToString());
			}
		}
		/// <summary>
		/// Builds the battery of the phase after the one just saved. It drops the weakest shooters
		/// still in, writes the remaining ones into the new series, and recolours the grid so that
		/// only the survivors are editable in the new column.
		/// </summary>
		private void _36_FaseSuccessiva(int fase) {
			fase = fase + 1;
			tFasec.Text = fase.ToString();
			int[,] risultati = new int[vnTiratori_c, 4];
			string[] reiscrizioni = new string[vnTiratori_c];
			int contatoreRinviati = 0;
			for (int i = 0; i < vnTiratori_c; i++) {
				// Entering phase 2 clears every phase-2 slot, so they are renumbered below from
				// this result.
				if (fase == 2) vPro_c[i, 2] = 0;
				risultati[i, 1] = i;
				risultati[i, 3] = vPro_c[i, 0];
				reiscrizioni[i] = vRei_c[i];
				// A blue cell in the completed column means the shooter was already out. Its key
				// 9999 and flag 0 keep it from being picked again.
				if (tRisultati_c[fase - 2, i].Background == Brushes.Blue) { // Se la serie era blu sono squadre non passanti
					risultati[i, 0] = 9999;
					risultati[i, 2] = 0; // Tiratore non passante
				} else {
					contatoreRinviati++;
					xBool = int.TryParse(lTot_c[i].Content.ToString(), out risultati[i, 0]);
					// The key is the total times 100 plus a row bonus that shrinks down the grid,
					// so for equal totals a later row has the smaller key. For example, with 8
					// rows and a total of 45 in rows 2 and 5, the keys are 4506 and 4503, and row
					// 5 is dropped first.
					risultati[i, 0] = risultati[i, 0] * 100 + (vnTiratori_c - i);
					risultati[i, 2] = 1;
				}
			}
			// Esclusione del numero di passanti risultato eccedenti
			int vposmassima = -1;
			int vTrovati = 0;
			// Each pass drops the passing shooter with the smallest key, as many times as
			// vEscludere_c gives for the completed phase. Only keys below 9999 can be picked, so a
			// total of 100 or more is never dropped.
			for (int i = 0; i < vEscludere_c[fase - 2]; i++) {
				int vBuoni = 9999;
				vposmassima = -1;
				for (int j = 0; j < vnTiratori_c; j++) {
					if (risultati[j, 0] < vBuoni && risultati[j, 2] == 1) { // Trovato tiratore con risultato minore
						vBuoni = risultati[j, 0];
						vposmassima = j;
						vTrovati++;
					}
				}
				if (vposmassima > -1) risultati[vposmassima, 2] = 0;
			}
			if (fase <= vnFasi_c) {
				int idbat = 0;
				int posqui = 0;
				int vptemp = 0;
				int vPettQui = 0;
				string vserie = lIdentificativo.Content.ToString() + fase.ToString();
				int vPiaTotc;
				xBool = int.TryParse(lPiattelli_c[fase - 1].Content.ToString(), out vPiaTotc);
				int vsquadra;
				xBool = int.TryParse(tSquadraISSFc.Text.ToString(), out vsquadra);
				int vgruppo;
				xBool = int.TryParse(lCodFinc.Content.ToString(), out vgruppo);
				string sql = "SELECT * FROM GESTGAREDB.BATTERIE WHERE IDGARA = " + MainWindow.glo.idgara.ToString()
				 + " AND SQUADRA=" + vsquadra.ToString()
				 + " AND SERIE='" + vserie + "' AND GRUPPO=" + vgruppo.ToString();
				DataTable campi = MainWindow._controller.EseguiQuery(sql);
				if (campi.Rows.Count > 0) idbat = Convert.ToInt32(campi.Rows[0]["id"]);
				campi.Dispose();
				// The slots of the new series are deleted before the survivors are inserted again,
				// so saving a phase twice rewrites its successor cleanly.
				sql = "DELETE FROM BATTERIE_POSIZIONE WHERE IDBATTERIA = " + idbat.ToString();
				MainWindow._controller.EseguiQueryGenerica(sql);
				int[] progrcorretti = new int[vnTiratori_c]; // Salvo l'array corretto dei progressivi (No 9999) per riordinare 
				string[] reicorretti = new string[vnTiratori_c];
				int xppos;
				// With eight shooters in phase 2, survivors are renumbered 1..n in grid order and
				// that number becomes their position and bib in the next phase; other sizes take
				// their grid position as slot in phase 2 and keep it in vPro_c[i,2].
				if (fase == 2 && vnTiratori_c == 8) {// solo per ISSF Normale riordino i tiratori passati alle altre fasi
					int vj = 0;
					for (int j = 0; j < 8; j++) {
						if (risultati[j, 2] == 1) {
							vPro_c[j, 2] = vj + 1;
							progrcorretti[vj] = risultati[j, 3];
							reicorretti[vj] = reiscrizioni[j];
							vj++;
						}
					}
				} else {
					for (int j = 0; j < vnTiratori_c; j++) {
						progrcorretti[j] = 0;
						if (risultati[j, 2] == 1) {
							if (fase == 2) vPro_c[j, 2] = j + 1;
							progrcorretti[j] = risultati[j, 3];
							reicorretti[j] = reiscrizioni[j];
						}
					}
				}
				xppos = 0;
				for (int i = 0; i < vnTiratori_c; i++) {
					xppos = 0;
					// Here fase is always at least 2, so the position is the stored phase-2 slot.
					// A survivor with slot 0 gets no battery row.
					if (fase == 1) xppos = i + 1; else xppos = vPro_c[i, 2];
					if (xppos > 0 && risultati[i, 2] == 1) {
						sql = "INSERT INTO BATTERIE_POSIZIONE (IDBATTERIA, POSIZIONE, PROGRESSIVO, REISCRIZIONE, PETTORALE, BUONI, ZERI, STATO) VALUES ("
						+ idbat.ToString() + ", "
						+ xppos.ToString() + ", " // Posizione
						+ vPro_c[i, 0].ToString() + ", "
						+ "'" + vRei_c[i]?.Replace("'", "''") + "', "
						+ xppos.ToString() + ", "
						+ "0, 0, '1')";
						MainWindow._controller.EseguiQueryGenerica(sql);
					}
				}
				// Imposta il max componenti a 6
				if (fase > 1) MainWindow._controller.EseguiQueryGenerica("UPDATE BATTERIE SET MAXCOMPONENTI=6 WHERE ID=" + idbat.ToString());
				// The new phase column is white and editable only for survivors. Every column
				// after it stays blue and disabled until its own phase is reached.
				for (int j = 0; j < vnTiratori_c; j++) {
					if (tRisultati_c[fase - 1, j].Text == null) { tRisultati_c[fase - 1, j].Text = ""; }
					if (risultati[j, 2] == 0) {
						tRisultati_c[fase - 1, j].Background = Brushes.Blue;
						tRisultati_c[fase - 1, j].IsEnabled = false;
					} else {
						tRisultati_c[fase - 1, j].Background = Brushes.White;
						tRisultati_c[fase - 1, j].IsEnabled = true;
					}
				}
				for (int j = fase; j < vnFasi_c; j++) {
					for (int i = 0; i < vnTiratori_c; i++) {
						tRisultati_c[j, i].Background = Brushes.Blue;
						tRisultati_c[j, i].IsEnabled = false;
					}
				}
			}

		}

		private void _36_FaseSuccessivaMixedTeamc(int fase) {

		}
        /// <summary>
        /// Ranks the grid by the total shown in lTot_c and writes 1..n into lPos_c on a cyan
        /// background. When the given phase is the last one, everyone tied with the leader is shown
        /// as "1" on yellow.
        /// </summary>
        private void _37_CalcolaClassificaISSFc(int faseA) {
            // faseA passata è la fase conclusa, la fase attiva non è calcolabile
            int tmpPosT, k = 0;
            int[,] vtemp = new int[vnTiratori_c, 2];
            int[] vPosSpareggio;
            while (k < vnTiratori_c) {
                // A row with no total shown is given "0" so it ranks last.
                if (lTot_c[k].Content == null) lTot_c[k].Content = "0";
                xBool = int.TryParse(lTot_c[k].Content.ToString(), out vtemp[k, 0]);
                vtemp[k, 1] = k; k++;
            }
            // The bubble sort is descending and swaps only on a strictly lower total, so tied rows
            // keep their grid order.
            for (int x = 0; x < vnTiratori_c; x++) {
                for (int y = 0; y < vnTiratori_c - 1; y++) {
                    if (vtemp[y, 0] < vtemp[y + 1, 0]) {
                        k = 0;
                        while (k < 2) {
                            tmpPosT = vtemp[y, k];
                            vtemp[y, k] = vtemp[y + 1, k];
                            vtemp[y + 1, k] = tmpPosT;
                            k++;
                        }
                    }
                }
            }

            vPosSpareggio = new int[2];
            vPosSpareggio[0] = vtemp[0, 1]; //Posizione del primo in classifica
            for (int i = 0; i < vnTiratori_c; i++) {
                lPos_c[vtemp[i, 1]].Content = (i + 1).ToString();
                lPos_c[vtemp[i, 1]].Background = Brushes.Cyan;
            }
            // On the last phase, totals of 48, 50 and 50 in rows 0, 1 and 2 give rows 1 and 2 the
            // value "1" on yellow and row 0 the value "3" on cyan. The place after a tie is not
            // renumbered.
            if (faseA == vnFasi_c) {
                for (int i = 0; i < vnTiratori_c; i++) {
                    lPos_c[vtemp[i, 1]].Content = (i + 1).ToString();
                    if (i == 0 | vtemp[i, 0] == vtemp[0, 0]) {
                        if (i != 0) vPosSpareggio[1] = vtemp[i, 1];
                        lPos_c[vtemp[i, 1]].Background = Brushes.Yellow;
                        lPos_c[vtemp[i, 1]].Content = "1";
                        //scorre la classifica finale per riconoscere gli ex-equo
                    } else {
                        lPos_c[vtemp[i, 1]].Background = Brushes.Cyan;
                    }
                }
            }
        }
    }
}
