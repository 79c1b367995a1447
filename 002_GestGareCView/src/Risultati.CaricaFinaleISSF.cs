/*
 * Loads a shooting final into a canvas grid on the results page. _31_DefinisceControlliISSFc
 * builds one score box per phase and shooter, plus name, total, position and amount columns, and
 * _312_rimuoveControlli removes them by walking the arrays with the counts vnTiratori_c and
 * vnFasi_c. Each loader parses a "code-description-..." string and reads the phase definition from
 * FINALI and FINALIFASI to set those counts. It then rebuilds the grid and fills names either from
 * saved battery rows or from a ranking returned by the controller. Score boxes carry their grid
 * position in a numeric Tag, which the LostFocus handler decodes to check the entry and refresh
 * totals through _315_totaleRiga. When a loader does not return early, it ends by selecting the
 * tab tagged "FinaliCompatto".
 */
namespace GestGareC_View {
    using System;
    using System.Windows.Controls;
    using GestGareC_Controller;
    using GestGareC_Model;
    /// <summary>
    /// Interaction logic for Risultati.xaml
    /// </summary>
    public partial class Risultati : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Doubles every single quote so the value can be placed inside a quoted SQL literal, e.g.
        /// D'Ari becomes D''Ari. A null input gives null back, which string concatenation then
        /// turns into an empty string.
        /// </summary>
        private static string _30_testoSql(string valore) {
            return valore?.Replace("'", "''");
        }

        /// <summary>
        /// Expects finale to split on '-' into at least three parts: a numeric code, a description
        /// and an identifier. For example "12-Finale A-F" gives idgara 12, description "Finale A"
        /// and identifier "F". With fewer than three parts, cc[1] or cc[2] throws.
        /// </summary>
        private void _30_caricaFinaleISSFc(string finale) {
            int idgara;
            int inp = 0;
            int npass = 0;
            int batt = 0;
            int cal = 0;
            int squadra;
            int progressivo;
            int ee;
            int ev;
            int ri;
            int app;
            int bl;
            string identificativo;
            string query;
            string errore = "";
            // Must run before vnTiratori_c and vnFasi_c are overwritten, because the removal loops
            // walk the previous arrays using the previous counts. If the order were reversed,
            // controls from the last build could stay on the canvas or be indexed out of range.
            _312_rimuoveControlli(false);
            string[] cc = finale.ToString().Split('-');
            lCodFinc.Content = cc[0];
            // If the code part is not numeric, TryParse leaves idgara at 0. The batteries query
            // then filters on GRUPPO=0.
            xBool = int.TryParse(cc[0], out idgara);
            tBatteriaISSFc.Text = "";
            tCampoISSFc.Text = "";
            tSquadraISSFc.Text = "";
            squadra = 0;
            // Default start time is fifteen minutes from now, e.g. at 14:50 the box shows "15:05".
            tOrarioISSFc.Text = DateTime.Now.AddMinutes(15d).ToString("HH:mm");
            tFasec.Text = "1";
            tDescrizioneISSFc.Text = cc[1];
            identificativo = cc[2].Trim();
            lIdentificativo.Content = identificativo;
            // Returns one row per phase of the final that matches the identifier and the current
            // specialty, ordered by FASE. The shooter and phase counts are read from the first row
            // only.
            query = "SELECT * FROM FINALI, FINALIFASI WHERE FINALI.CODICE=FINALIFASI.CODICEFINALE  AND IDENTIFICATIVO='" + _30_testoSql(identificativo) + "' AND SPECIALITA = '" + _30_testoSql(MainWindow.glo.specialita) + "' ORDER BY FINALIFASI.FASE";
            System.Data.DataTable t = MainWindow._controller.EseguiQuery(query);
            // When no row matches, the counts and control arrays keep their previous values, even
            // though the controls were already removed from the canvas.
            if (t.Rows.Count > 0) {
                xBool = int.TryParse(t.Rows[0]["NTiratori"].ToString(), out vnTiratori_c);
                xBool = int.TryParse(t.Rows[0]["NStep"].ToString(), out vnFasi_c);
                // A zero count, whether from a zero value or a failed parse, aborts with a
                // message. The grid has already been torn down at this point and is not rebuilt.
                if (vnTiratori_c == 0 | vnFasi_c == 0) {
                    System.Windows.MessageBox.Show("Errore nella definizione della fase");
                    return;
                }
                // Reallocates every control array with the new sizes. The loop below writes each
                // phase row into the slot of the same index, so it expects no more FINALIFASI rows
                // than NStep.
                _31_DefinisceControlliISSFc(vnTiratori_c, vnFasi_c, false);
                for (int cn = 0; cn < t.Rows.Count; cn++) {
                    // Piattelli is the maximum score for the phase. Its label is what
                    // tRisultatic_LostFocus later reads to validate an entry.
                    vFasi_c[cn] = Convert.ToInt32(t.Rows[cn]["Piattelli"].ToString());
                    vEscludere_c[cn] = Convert.ToInt32(t.Rows[cn]["TiratoridaEscludere"].ToString());
                    lPiattelli_c[cn].Content = vFasi_c[cn];
                }
            }
            // Resets every cell to empty, blue and disabled. Only the phases found in saved data
            // are re-enabled further down.
            _30_ClearFinalec();
            tNComponentiSquadra.Text = vnTiratori_c.ToString();
            npass = 0;
            System.Data.DataTable t1 = new System.Data.DataTable();
            // Looks for the battery row whose series is the identifier followed by "1", e.g. "F1".
            // If it exists, the final is read back through _06C042_LeggiISSFEsistente; otherwise
            // the starting list comes from _05_Classifica.
            string stringaQ = "SELECT * FROM BATTERIE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + idgara.ToString() + " AND SERIE='" + _30_testoSql(identificativo) + "1'";
            System.Data.DataTable tBatterie = MainWindow._controller.EseguiQuery(stringaQ);
            if (tBatterie.Rows.Count > 0) {
                // The ref arguments receive team, battery, field, an error text and the result
                // table t1. A true result sets npass to 1, which switches on the reload of saved
                // phase scores below.
                xBool = MainWindow._controller._06C042_LeggiISSFEsistente(MainWindow.glo.idgara, idgara, identificativo + "1", ref squadra, ref batt, ref cal, ref errore, ref t1);
                if (xBool) {
                    npass = 1;
                    tBatteriaISSFc.Text = t1.Rows[0]["Batteria"].ToString();
                    // Campo is stored as a number; campoStri turns it into the text shown for the
                    // current competition. Convert.ToInt32 throws if the stored value is not
                    // numeric.
                    tCampoISSFc.Text = MainWindow._controller.campoStri(MainWindow.glo.idgara, Convert.ToInt32(t1.Rows[0]["Campo"].ToString()));
                    tSquadraISSFc.Text = t1.Rows[0]["Squadra"].ToString();
                    squadra = Convert.ToInt32(t1.Rows[0]["Squadra"].ToString());
                    tOrarioISSFc.Text = t1.Rows[0]["Orario"].ToString();
                    tFasec.Text = "1";
                    // Repeats the blank, blue and disabled reset so that only cells with saved
                    // series are reopened by the per-shooter loop.
                    for (ee = 0; ee < vnFasi_c; ee++) {
                        for (ev = 0; ev < vnTiratori_c; ev++) {
                            tRisultati_c[ee, ev].Background = System.Windows.Media.Brushes.Blue;
                            tRisultati_c[ee, ev].IsEnabled = false;
                            tRisultati_c[ee, ev].Text = "";
                        }
                    }
                }
                else {
                    tBatteriaISSFc.Text = "";
                    tCampoISSFc.Text = "";
                    tSquadraISSFc.Text = "";
                    squadra = 0;
                    tOrarioISSFc.Text = DateTime.Now.AddMinutes(15d).ToString("HH:mm");
                    tFasec.Text = "1";
                }
            }
            else {
                // In this branch npass stays 0, so only names, qualification sums and amounts are
                // filled and no phase scores are read.
                t1 = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara, idgara, "1", "8", 6, "", false, "T", true, -1);
                tSquadraISSF.Text = "";
                tFasec.Text = "1";
                tOrarioISSFc.Text = DateTime.Now.AddMinutes(15d).ToString("HH:mm");
            }
            // A null table leaves the grid empty and skips the tab switch.
            if (t1 == null) return;
            if (t1.Rows.Count > 0) {
                // inp tracks the highest phase seen. It starts at 1 so the phase box shows 1 when
                // nothing is saved yet.
                inp = 1;
                for (ri = 0; ri < t1.Rows.Count; ri++) {
                    // Rows beyond the number of shooters defined for the final are ignored, since
                    // the name and total arrays have exactly that length.
                    if (ri >= vnTiratori_c) break;
                    lNomi_c[ri].Content = t1.Rows[ri]["Tiratore"].ToString();
                    app = 0;
                    xBool = int.TryParse(t1.Rows[ri]["TotaleQualifica"].ToString(), out app);
                    xBool = int.TryParse(t1.Rows[ri]["Progressivo"].ToString(), out progressivo);
                    // Only column 0 of vPro_c is written here. The progressive number and re-entry
                    // value stored by row index identify the shooter in later queries.
                    vPro_c[ri, 0] = progressivo;
                    vRei_c[ri] = t1.Rows[ri]["Reiscrizione"].ToString();
                    // A progressive number of 0, including an unparsable one, skips all
                    // per-shooter queries, so that row shows only the name.
                    if (progressivo > 0) {
                        // SERIE is compared as text. "3" and "10" fall inside '1'..'9', while "9A"
                        // and "F1" do not, because "9A" sorts after "9" and "F" sorts after "9".
                        // The sum goes to vQualifica_c, and a DBNull sum (no matching positions)
                        // becomes 0.
                        query = "select sum(Batterie_Posizione.buoni) BUONI from Batterie, Batterie_Posizione where batterie.IdGara=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA  AND PROGRESSIVO=" + progressivo.ToString() + " AND REISCRIZIONE='" + _30_testoSql(vRei_c[ri]) + "' AND SERIE>='1' AND SERIE<='9'";
                        System.Data.DataTable t2 = MainWindow._controller.EseguiQuery(query);
                        if (t2.Rows.Count > 0) vQualifica_c[ri] = t2.Rows[0][0] == DBNull.Value ? 0 : Convert.ToInt32(t2.Rows[0][0].ToString());
                        query = "select IMPORTO_FINALI from ISCRIZIONI where IdGara=" + MainWindow.glo.idgara.ToString() + " AND PROGRESSIVO=" + progressivo.ToString() + " AND REISCRIZIONE='" + _30_testoSql(vRei_c[ri]) + "'";
                        System.Data.DataTable t3 = MainWindow._controller.EseguiQuery(query);
                        // The stored finals amount, trimmed, pre-fills the shooter's amount box.
                        // If there is no enrollment row, the box stays empty.
                        if (t3.Rows.Count > 0) tImporto_c[ri].Text = t3.Rows[0]["Importo_Finali"].ToString().Trim();
                        if (npass == 1) {
                            // Reads every saved series of this final for the shooter, e.g. "F1",
                            // "F2", ordered by series name.
                            query = "select SERIE, BUONI from Batterie, Batterie_Posizione where batterie.IdGara=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA  AND PROGRESSIVO=" + progressivo.ToString() + " AND REISCRIZIONE='" + _30_testoSql(t1.Rows[ri]["Reiscrizione"]?.ToString()) + "' AND SERIE LIKE '" + _30_testoSql(identificativo) + "%' ORDER BY SERIE";
                            System.Data.DataTable tSerie = MainWindow._controller.EseguiQuery(query);
                            if (tSerie.Rows.Count > 0) {
                                for (int b = 0; b < tSerie.Rows.Count; b++) {
                                    // The second character of the series name is taken as the
                                    // phase number: "F3" gives 3 and fills row index 2. This
                                    // assumes a one-character identifier and single-digit phases.
                                    // A series name shorter than two characters makes Substring
                                    // throw.
                                    xBool = int.TryParse(tSerie.Rows[b]["Serie"].ToString().Substring(1, 1), out bl);
                                    if (bl > 0) {
                                        if (bl > inp)
                                            inp = bl;
                                        int gg;
                                        xBool = int.TryParse(tSerie.Rows[b]["Buoni"].ToString(), out gg);
                                        // A score of zero or less leaves the cell blank. The cell
                                        // is still enabled and turned white, so it can be edited.
                                        if (gg > 0) {
                                            if (bl > inp)
                                                inp = bl;
                                            tRisultati_c[bl - 1, ri].Text = gg.ToString();
                                        }
                                        else {
                                            tRisultati_c[bl - 1, ri].Text = "";
                                        }
                                        tRisultati_c[bl - 1, ri].Background = System.Windows.Media.Brushes.White;
                                        tRisultati_c[bl - 1, ri].IsEnabled = true;
                                    }
                                }
                                // Recomputes the shooter's total once all saved phases have been
                                // written into the row.
                                _315_totaleRiga(ri);
                            }
                        }
                    }
                }
                // Only after a reload of saved scores is the ranking recomputed, and then up to
                // the highest phase found.
                if (npass == 1) {
                    _37_CalcolaClassificaISSFc(inp);
                    // While phases remain, the column of the highest saved phase is enabled for
                    // every shooter, including those without a saved row, and the first shooter's
                    // cell gets focus. When all phases are saved, nothing is reopened.
                    if (inp < vnFasi_c) {
                        for (ev = 0; ev < vnTiratori_c; ev++) {
                            tRisultati_c[inp - 1, ev].Background = System.Windows.Media.Brushes.White;
                            tRisultati_c[inp - 1, ev].IsEnabled = true;
                        }
                        tRisultati_c[inp - 1, 0].Focus();
                    }
                }
                tFasec.Text = inp.ToString();
            }
            // Items that are not TabItem are skipped by the as cast. The first TabItem tagged
            // "FinaliCompatto" becomes the selected tab.
            foreach (Object m in tab.Items) {
                System.Windows.Controls.TabItem b = m as System.Windows.Controls.TabItem;
                if (b != null) {
                    string nn = b.Tag?.ToString();
                    if (nn == "FinaliCompatto") {
                        tab.SelectedItem = b;
                        break;
                    }
                }
            }
        }
        // Carica la parte di finale ISSF
        private void _30_MT_caricaFinaleMIXEDTEAMc(string finale) {
            // Same flow as the single final, but with the fixed identifier "X". Rows come from
            // _05_ClassificheSquadraMixedTeam, where team rows and member rows are interleaved in
            // one table.
            int idgara;
            int progressivo;
            int s;
            int rPosizione;
            int ev;
            int ri;
            string identificativo;
            string query;
            _312_rimuoveControlli(false);
            string[] cc = finale.ToString().Split('-');
            lCodFinc.Content = cc[0];
            // A non-numeric code leaves idgara at 0, which is then used as GRUPPO in the series
            // lookup.
            xBool = int.TryParse(cc[0], out idgara);
            tBatteriaISSFc.Text = "";
            tCampoISSFc.Text = "";
            tSquadraISSFc.Text = "";
            tOrarioISSFc.Text = DateTime.Now.AddMinutes(15d).ToString("HH:mm");
            tFasec.Text = "1";
            tDescrizioneISSFc.Text = cc[1];
            // The identifier is a constant here rather than the third part of finale, so strings
            // with only two parts are accepted.
            identificativo = "X";
            lIdentificativo.Content = identificativo;
            query = "SELECT * FROM FINALI, FINALIFASI WHERE FINALI.CODICE=FINALIFASI.CODICEFINALE  AND IDENTIFICATIVO='" + identificativo + "' AND SPECIALITA = '" + _30_testoSql(MainWindow.glo.specialita) + "' ORDER BY FINALIFASI.FASE";
            System.Data.DataTable t = MainWindow._controller.EseguiQuery(query);
            if (t.Rows.Count > 0) {
                xBool = int.TryParse(t.Rows[0]["NTiratori"].ToString(), out vnTiratori_c);
                xBool = int.TryParse(t.Rows[0]["NStep"].ToString(), out vnFasi_c);
                if (vnTiratori_c == 0 | vnFasi_c == 0) {
                    System.Windows.MessageBox.Show("Errore nella definizione della fase");
                    return;
                }
                // The layout branch inside _31_DefinisceControlliISSFc follows
                // MainWindow.glo.mixedTeam, not this argument. The team label arrays exist only
                // when that flag is 1.
                _31_DefinisceControlliISSFc(vnTiratori_c, vnFasi_c, false);
                for (s = 0; s < t.Rows.Count; s++) {
                    vFasi_c[s] = Convert.ToInt32(t.Rows[s]["Piattelli"].ToString());
                    vEscludere_c[s] = Convert.ToInt32(t.Rows[s]["TiratoridaEscludere"].ToString());
                    lPiattelli_c[s].Content = vFasi_c[s];
                }
            }
            // Empties and disables all cells. Nothing in this method re-enables them.
            _30_ClearFinalec();
            // ricerca parziali Mixed Team
            string stringaQ = "SELECT * FROM BATTERIE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + idgara.ToString() + " AND SERIE='" + identificativo + "1'";
            System.Data.DataTable tBatterie = MainWindow._controller.EseguiQuery(stringaQ);
            if (tBatterie.Rows.Count > 0) {

            }
            else {
                // If the controller returns null, the method exits before the tab switch.
                System.Data.DataTable t1 = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true, "1", MainWindow.glo.numeroSerie.ToString(), "", true);
                if (t1 == null) return;
                // Both counters start at -1 and are incremented before use, so the first team and
                // the first member each land at index 0.
                ri = -1;
                int gg = -1;
                for (ev = 0; ev < t1.Rows.Count; ev++) {
                    if (ri == 7) {
                        Console.Write("Passo da qui");
                    }
                    try {
                        // A positive Posizione marks a team row. Zero, a negative value or an
                        // unparsable value marks a member row.
                        xBool = Int32.TryParse(t1.Rows[ev]["Posizione"].ToString(), out rPosizione);
                        if (rPosizione > 0) {
                            // Squadra mixed team
                            gg++;
                            // Team rows fill the yellow team labels in order. lNomiTeam_c has four
                            // entries, so a fifth team row throws; the catch below writes the
                            // exception and moves on.
                            lNomiTeam_c[gg].Content = t1.Rows[ev]["Squadra"].ToString();
                            lPosTeam_c[gg].Content = rPosizione.ToString();
                        }
                        else {
                            ri++;
                            // Member rows fill the shooter rows in order. Consecutive members
                            // therefore form the pairs that _315_totaleRiga sums as one team.
                            lNomi_c[ri].Content = t1.Rows[ev]["Nominativo"].ToString();
                            xBool = Int32.TryParse(t1.Rows[ev]["Progressivo"].ToString(), out progressivo);
                            // Progressivo and Reiscrizione are stored by member index ri, the
                            // same row as the shooter name.
                            vPro_c[ri, 0] = progressivo;
                            vRei_c[ri] = t1.Rows[ev]["Reiscrizione"].ToString();
                        }
                    }
                    catch (Exception ee1) {
                        // Any row that throws, for example a missing column or an index beyond the
                        // arrays, is written to the console and skipped.
                        System.Console.Write(ee1.Message);
                    }

                    // Ends the loop once ri exceeds 7, that is after a ninth member row has been
                    // reached, whether or not its write succeeded.
                    if (ri > 7) {
                        break;
                    }
                }
                tRisultati_c[0, 0].Focus();
            }
            foreach (Object m in tab.Items) {
                System.Windows.Controls.TabItem b = m as System.Windows.Controls.TabItem;
                if (b != null) {
                    string nn = b.Tag?.ToString();
                    if (nn == "FinaliCompatto") {
                        tab.SelectedItem = b;
                        break;
                    }
                }
            }


        }
        // clear finale ISSF
        private void _30_ClearFinalec() {
            // Uses the current counts to index tRisultati_c, so the array must already have been
            // built with at least these sizes.
            for (int ee = 0; ee < vnFasi_c; ee++) {
                for (int ev = 0; ev < vnTiratori_c; ev++) {
                    tRisultati_c[ee, ev].Text = "";
                    tRisultati_c[ee, ev].Background = System.Windows.Media.Brushes.Blue;
                    tRisultati_c[ee, ev].IsEnabled = false;
                }
            }
        }


        /// <summary>
        /// Parte di finale
        /// </summary>
        private void tRisultatic_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            // Tag holds (shooter + 1) * 100 + phase. For example, tag 305 gives shooter index 2
            // and phase index 5, and the cell is tRisultati_c[5, 2], because the first index is
            // the phase.
            int ri;
            int ev;
            int npiatti;
            int rPunti;
            System.Windows.Controls.TextBox t = sender as System.Windows.Controls.TextBox;
            // The unboxing cast needs a boxed int in Tag, which _31_DefinisceControlliISSFc sets
            // on every score box.
            int numero = (Int32)t.Tag;
            ri = (numero / 100) - 1;
            ev = (numero % 100);
            // The phase's maximum comes from the label text. Non-numeric text in either label or
            // box parses as 0, so a blank box always passes the check.
            xBool = Int32.TryParse(lPiattelli_c[ev].Content.ToString(), out npiatti);
            xBool = Int32.TryParse(tRisultati_c[ev, ri].Text.ToString(), out rPunti);  // punti
            // Example: with a phase maximum of 10, typing 12 shows the message, resets the box to
            // "0" and puts focus back. The row total is not updated on this path.
            if (rPunti > npiatti) {
                System.Windows.MessageBox.Show("Il numero di piattelli eccede il massimo");
                tRisultati_c[ev, ri].Text = "0";
                tRisultati_c[ev, ri].Focus();
                return;
            }
            _315_totaleRiga(ri);
        }
        /// <summary>
        /// Sums the row over all phases, counting blank or non-numeric cells as 0. With
        /// MainWindow.glo.mixedTeam at 1, it also sums both members of the pair: row 5 gives pair
        /// 2, i.e. rows 4 and 5, and writes the result to lTotTeam_c[2].
        /// </summary>
        private void _315_totaleRiga(int riga) {
            int totale;
            int totTeam;
            int x;
            int iRiga;
            totale = 0;
            totTeam = 0;
            iRiga = riga / 2;
            for (int a = 0; a < vnFasi_c; a++) {
                xBool = Int32.TryParse(tRisultati_c[a, riga].Text.ToString(), out x);
                totale += x;
                if (MainWindow.glo.mixedTeam == 1) {
                    xBool = Int32.TryParse(tRisultati_c[a, iRiga * 2].Text.ToString(), out x);
                    totTeam += x;
                    xBool = Int32.TryParse(tRisultati_c[a, iRiga * 2 + 1].Text.ToString(), out x);
                    totTeam += x;
                }
            }
            lTot_c[riga].Content = totale.ToString();
            if (MainWindow.glo.mixedTeam == 1)
                lTotTeam_c[iRiga].Content = totTeam.ToString();
        }
        /// <summary>
        /// Places every control on Canvasc through its left and top margin. Phase column n starts
        /// at x = 20 + 215 + 55 * n, e.g. 235 for the first phase and 290 for the second. With five
        /// phases, Totale sits at 520, Posiz. at 575 and Importo at 630.
        /// </summary>
        private void _31_DefinisceControlliISSFc(int nTiratori, int nFasi, bool mixedTeam) {
            int nFase;
            int nTiratore;
            // With a zero count, nothing is built and the arrays keep their previous contents.
            if (nTiratori == 0 | nFasi == 0) return;
            int Ver = 20;
            int VerO = 23;
            int nc = 215;
            int lsx = 55;
            int hAtt = 30;
            int hAlt = 45;
            int hAlt3 = 20;
            // ver0 holds the top y of each shooter row. Every other control in that row, and the
            // buttons below the last row, is placed relative to it.
            int[] ver0 = new int[nTiratori];
            labelTot = new Label();
            labelTot.Margin = new System.Windows.Thickness((Ver + nc + nFasi * lsx + 10), VerO, 0, 0);
            labelTot.Content = "Totale";
            Canvasc.Children.Add(labelTot);

            labelPos = new Label();
            labelPos.Margin = new System.Windows.Thickness((Ver + nc + nFasi * lsx + lsx + 10), VerO, 0, 0);
            labelPos.Content = "Posiz.";
            Canvasc.Children.Add(labelPos);

            labelImp = new Label();
            labelImp.Margin = new System.Windows.Thickness((Ver + nc + nFasi * lsx + lsx * 2 + 10), VerO, 0, 0);
            labelImp.Content = "Importo";
            Canvasc.Children.Add(labelImp);

            bConferma_c = new System.Windows.Controls.Button[nFasi];
            lPiattelli_c = new Label[nFasi];
            lStep_c = new Label[nFasi];
            bCerca_c = new System.Windows.Controls.Button[nTiratori];
            lNomi_c = new Label[nTiratori];
            lTot_c = new Label[nTiratori];
            tImporto_c = new System.Windows.Controls.TextBox[nTiratori];
            tRisultati_c = new System.Windows.Controls.TextBox[nFasi, nTiratori];
            if (MainWindow.glo.mixedTeam == 1) {
                // Four team slots are allocated, one per shooter pair, so the team labels fit at
                // most eight shooters.
                lNomiTeam_c = new Label[4];
                lTotTeam_c = new Label[4];
                lPosTeam_c = new Label[4];
                hAtt = 25;
                // Mixed rows are 25 apart, with an extra 25 added after each odd shooter to leave
                // room for the team row. Trace: shooters 0 to 4 get 48, 73, 123, 148 and 198, and
                // the first team row sits at 73 + 25 = 98.
                int verMixed = VerO + hAtt; // la partenza dove teminano i controlli sopra
                for (nTiratore = 0; nTiratore < nTiratori; nTiratore++) {
                    ver0[nTiratore] = verMixed + hAtt * nTiratore;
                    if (nTiratore % 2 == 1) verMixed = verMixed + hAtt;
                }
            }
            else {
                // lPos_c is allocated only in this branch. In mixed mode it keeps whatever value
                // it had before.
                lPos_c = new Label[nTiratori];
                hAtt = 30;
                for (nTiratore = 0; nTiratore < nTiratori; nTiratore++) {
                    // Without teams, rows are evenly spaced 30 apart, starting at 53 for the first
                    // shooter.
                    ver0[nTiratore] = VerO + hAtt + hAtt * nTiratore;
                }
            }
            for (nFase = 0; nFase < nFasi; nFase++) {
                // The step caption sits 20 above the row of maximum-score labels in the same
                // column.
                lStep_c[nFase] = new Label() {
                    Width = hAlt,
                    Height = hAlt3,
                    FontSize = 12,
                    FontWeight = System.Windows.FontWeights.Bold,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Padding = new System.Windows.Thickness(0, -2, 0, 0),
                    Margin = new System.Windows.Thickness(Ver + nc + lsx * nFase, (VerO - 20), 0, 0),
                    Content = "Step " + (nFase + 1).ToString()
                };
                Canvasc.Children.Add(lStep_c[nFase]);
                // This label's content is the phase maximum, written by the loaders and read back
                // on each score entry.
                lPiattelli_c[nFase] = new Label() {
                    Width = hAlt,
                    Height = hAlt3,
                    FontSize = 12,
                    FontWeight = System.Windows.FontWeights.Bold,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Background = System.Windows.Media.Brushes.LightCyan,
                    BorderBrush = System.Windows.Media.Brushes.Black,
                    Padding = new System.Windows.Thickness(0, -2, 0, 0),
                    BorderThickness = new System.Windows.Thickness(1, 1, 1, 1),
                    Margin = new System.Windows.Thickness(Ver + nc + lsx * nFase, VerO, 0, 0),
                    Name = string.Format("lPiattellic_{0}", nFase)
                };
                Canvasc.Children.Add(lPiattelli_c[nFase]);

                // One confirm button per phase is placed under the last shooter row. Its Tag
                // carries the phase index for bConfermaC_Click.
                bConferma_c[nFase] = new System.Windows.Controls.Button() {
                    Width = hAlt,
                    Content = "Conferma",
                    FontSize = (9),
                    Foreground = System.Windows.Media.Brushes.Black,
                    Height = (hAlt3 + 5),
                    Margin = new System.Windows.Thickness(Ver + nc + lsx * nFase, ver0[nTiratori - 1] + hAtt + 7, 0, 5),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"),
                    Background = (System.Windows.Media.Brush)FindResource("Gradiente_Giallo"),
                    Name = string.Format("bConferma_{0}", nFase),
                    Tag = nFase
                };
                Canvasc.Children.Add(bConferma_c[nFase]);
                bConferma_c[nFase].Click += new System.Windows.RoutedEventHandler(bConfermaC_Click);
            }
            int inn;
            inn = 0;
            for (nTiratore = 0; nTiratore < nTiratori; nTiratore++) {
                // One search button per shooter at the left edge. Its Tag carries the shooter
                // index for bCercaC_Click.
                bCerca_c[nTiratore] = new System.Windows.Controls.Button() {
                    Width = hAlt,
                    Content = "Cerca",
                    FontSize = (9),
                    Foreground = System.Windows.Media.Brushes.Black,
                    Height = (hAlt3),
                    Margin = new System.Windows.Thickness(Ver, ver0[nTiratore] - 1, 0, 0),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"),
                    Background = (System.Windows.Media.Brush)FindResource("Gradiente_Blu"),
                    Name = string.Format("bCerca_{0}", nTiratore),
                    Tag = nTiratore
                };
                Canvasc.Children.Add(bCerca_c[nTiratore]);
                bCerca_c[nTiratore].Click += new System.Windows.RoutedEventHandler(bCercaC_Click);

                lNomi_c[nTiratore] = new Label() {
                    Width = 150,
                    Height = hAlt3,
                    FontSize = 12,
                    FontWeight = System.Windows.FontWeights.Bold,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Background = System.Windows.Media.Brushes.LightCyan,
                    BorderBrush = System.Windows.Media.Brushes.Black,
                    Padding = new System.Windows.Thickness(0, -2, 0, 0),
                    BorderThickness = new System.Windows.Thickness(1, 1, 1, 1),
                    Margin = new System.Windows.Thickness(Ver + hAlt + 10, ver0[nTiratore], 0, 0),
                    Name = string.Format("lNomic_{0}", nTiratore)
                };
                Canvasc.Children.Add(lNomi_c[nTiratore]);

                lTot_c[nTiratore] = new Label() {
                    Width = hAlt,
                    Height = hAlt3,
                    FontSize = 12,
                    FontWeight = System.Windows.FontWeights.Bold,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Background = System.Windows.Media.Brushes.LightCyan,
                    BorderBrush = System.Windows.Media.Brushes.Black,
                    Padding = new System.Windows.Thickness(0, -2, 0, 0),
                    BorderThickness = new System.Windows.Thickness(1, 1, 1, 1),
                    Margin = new System.Windows.Thickness(Ver + nc + nFasi * lsx + 10, ver0[nTiratore], 0, 0),
                    Name = string.Format("lTotc_{0}", nTiratore)
                };
                Canvasc.Children.Add(lTot_c[nTiratore]);

                if (MainWindow.glo.mixedTeam == 1) {
                    // A pair is complete at each odd shooter. Its team name, total and position
                    // labels go one row step below that shooter, and inn advances to the next pair
                    // slot.
                    if (nTiratore % 2 == 1) {
                        lNomiTeam_c[inn] = new Label() {
                            Width = 150,
                            Height = hAlt3,
                            FontSize = 12,
                            FontWeight = System.Windows.FontWeights.Bold,
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            Background = System.Windows.Media.Brushes.Yellow,
                            BorderBrush = System.Windows.Media.Brushes.Black,
                            Padding = new System.Windows.Thickness(0, -2, 0, 0),
                            BorderThickness = new System.Windows.Thickness(1, 1, 1, 1),
                            Margin = new System.Windows.Thickness(Ver, ver0[nTiratore] + hAtt, 0, 0),
                            Name = string.Format("lNomiTeam_c{0}", inn)
                        };
                        Canvasc.Children.Add(lNomiTeam_c[inn]);
                        lTotTeam_c[inn] = new Label() {
                            Width = hAlt,
                            Height = hAlt3,
                            FontSize = 12,
                            FontWeight = System.Windows.FontWeights.Bold,
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            Background = System.Windows.Media.Brushes.Yellow,
                            BorderBrush = System.Windows.Media.Brushes.Black,
                            Padding = new System.Windows.Thickness(0, -2, 0, 0),
                            BorderThickness = new System.Windows.Thickness(1, 1, 1, 1),
                            Margin = new System.Windows.Thickness(Ver + nc + nFasi * lsx + 10, ver0[nTiratore] + hAtt, 0, 0),
                            Name = string.Format("lTotTeam_c{0}", inn)
                        };
                        Canvasc.Children.Add(lTotTeam_c[inn]);
                        lPosTeam_c[inn] = new Label() {
                            Width = hAlt,
                            Height = hAlt3,
                            FontSize = 12,
                            FontWeight = System.Windows.FontWeights.Bold,
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                            VerticalAlignment = System.Windows.VerticalAlignment.Center,
                            Background = System.Windows.Media.Brushes.Yellow,
                            BorderBrush = System.Windows.Media.Brushes.Black,
                            Padding = new System.Windows.Thickness(0, -2, 0, 0),
                            BorderThickness = new System.Windows.Thickness(1, 1, 1, 1),
                            Margin = new System.Windows.Thickness(Ver + nc + nFasi * lsx + lsx + 10, ver0[nTiratore] + hAtt, 0, 0),
                            Name = string.Format("lPosTeam_c{0}", inn)
                        };
                        Canvasc.Children.Add(lPosTeam_c[inn]);
                        inn++;
                    }
                }
                else {

                    // Without teams, each shooter has their own position label in the column after
                    // the total.
                    lPos_c[nTiratore] = new Label() {
                        Width = hAlt,
                        Height = hAlt3,
                        FontSize = 12,
                        FontWeight = System.Windows.FontWeights.Bold,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Background = System.Windows.Media.Brushes.LightCyan,
                        BorderBrush = System.Windows.Media.Brushes.Black,
                        Padding = new System.Windows.Thickness(0, -2, 0, 0),
                        BorderThickness = new System.Windows.Thickness(1, 1, 1, 1),
                        Margin = new System.Windows.Thickness(Ver + nc + nFasi * lsx + lsx + 10, ver0[nTiratore], 0, 0),
                        Name = string.Format("lPosc_{0}", nTiratore)
                    };
                    Canvasc.Children.Add(lPos_c[nTiratore]);
                }
                // The amount box sits in the third column after the phases, on the shooter's row.
                tImporto_c[nTiratore] = new System.Windows.Controls.TextBox() {
                    Width = (hAlt + 20),
                    Height = hAlt3,
                    Focusable = true,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    IsEnabled = true,
                    Margin = new System.Windows.Thickness(Ver + nc + nFasi * lsx + lsx * 2 + 10, ver0[nTiratore], 0, 0),
                    Text = ""
                };
                Canvasc.Children.Add(tImporto_c[nTiratore]);
            }
            // A single confirm button for the amounts is placed under the last row, with the same
            // vertical offset as the phase confirm buttons.
            bImporti_c = new System.Windows.Controls.Button() {
                Width = (hAlt + 20),
                Height = (hAlt3 + 5),
                Foreground = System.Windows.Media.Brushes.Black,
                Margin = new System.Windows.Thickness(Ver + nc + nFasi * lsx + lsx * 2 + 10, ver0[nTiratori - 1] + hAtt + 7, 0, 0),
                Cursor = System.Windows.Input.Cursors.Hand,
                Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"),
                Background = (System.Windows.Media.Brush)FindResource("Gradiente_Giallo"),
                Content = "Conferma",
                Name = "bConfermaImp"
            };
            Canvasc.Children.Add(bImporti_c);
            // A new button is created on every build, so the handler is attached once per button
            // instance.
            bImporti_c.Click += bImporti_c_Click;

            // Score boxes are created after all labels and buttons. MaxLength 2 limits entries to
            // two characters.
            for (nFase = 0; nFase < nFasi; nFase++) {
                for (nTiratore = 0; nTiratore < nTiratori; nTiratore++) {
                    tRisultati_c[nFase, nTiratore] = new System.Windows.Controls.TextBox() {
                        Width = (hAlt),
                        Height = (hAlt3 + 3),
                        FontSize = (13),
                        Padding = new System.Windows.Thickness(0, 1, 0, 0),
                        FontWeight = System.Windows.FontWeights.Bold,
                        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                        MaxLength = 2,
                        Margin = new System.Windows.Thickness(Ver + nc + lsx * nFase, ver0[nTiratore] - 1, 0, 5),
                        Focusable = true,
                        IsEnabled = true,
                        Tag = ((nTiratore + 1) * 100 + nFase),
                        Text = ""
                    };
                    // Each box reports its own position through Tag when it loses focus, so a
                    // single handler serves the whole grid.
                    Canvasc.Children.Add(tRisultati_c[nFase, nTiratore]);
                    tRisultati_c[nFase, nTiratore].LostFocus += new System.Windows.RoutedEventHandler(tRisultatic_LostFocus);
                }
            }
        }
        // remove controlli finale ISSF
        private void _312_rimuoveControlli(bool mixedTeam) {
            // Uses the counts from the last build. Each array and element is null-checked, so the
            // per-shooter and per-phase loops do nothing harmful before the first build.
            Canvasc.Children.Remove(labelTot);
            Canvasc.Children.Remove(labelPos);
            Canvasc.Children.Remove(labelImp);
            Canvasc.Children.Remove(bImporti_c);
            for (int nTiratore = 0; nTiratore < vnTiratori_c; nTiratore++) {
                if (bCerca_c != null && bCerca_c[nTiratore] != null) {
                    Canvasc.Children.Remove(bCerca_c[nTiratore]);
                }
                if (lNomi_c != null && lNomi_c[nTiratore] != null) {
                    Canvasc.Children.Remove(lNomi_c[nTiratore]);
                }
                if (lTot_c != null && lTot_c[nTiratore] != null) {
                    Canvasc.Children.Remove(lTot_c[nTiratore]);
                }
                if (lPos_c != null && lPos_c[nTiratore] != null) {
                    Canvasc.Children.Remove(lPos_c[nTiratore]);
                }
                if (tImporto_c != null && tImporto_c[nTiratore] != null) {
                    Canvasc.Children.Remove(tImporto_c[nTiratore]);
                }
                for (int nFase = 0; nFase < vnFasi_c; nFase++) {
                    if (tRisultati_c != null && tRisultati_c[nFase, nTiratore] != null) {
                        Canvasc.Children.Remove(tRisultati_c[nFase, nTiratore]);
                    }
                }
            }
            // Team labels are iterated over the array length rather than the counts, because their
            // array has a fixed size of four.
            for (int inn = 0; lNomiTeam_c != null && inn < lNomiTeam_c.Length; inn++) {
                if (lNomiTeam_c[inn] != null) Canvasc.Children.Remove(lNomiTeam_c[inn]);
                if (lTotTeam_c != null && lTotTeam_c[inn] != null) Canvasc.Children.Remove(lTotTeam_c[inn]);
                if (lPosTeam_c != null && lPosTeam_c[inn] != null) Canvasc.Children.Remove(lPosTeam_c[inn]);
            }
            // Per-phase headers and confirm buttons are removed with the same phase count that
            // sized them.
            for (int nFase = 0; nFase < vnFasi_c; nFase++) {
                if (lPiattelli_c != null && lPiattelli_c[nFase] != null) {
                    Canvasc.Children.Remove(lPiattelli_c[nFase]);
                }
                if (lStep_c != null && lStep_c[nFase] != null) {
                    Canvasc.Children.Remove(lStep_c[nFase]);
                }
                if (bConferma_c != null && bConferma_c[nFase] != null) {
                    Canvasc.Children.Remove(bConferma_c[nFase]);
                }
            }
        }
    }
}
