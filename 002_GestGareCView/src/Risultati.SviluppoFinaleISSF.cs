/*
 * Drives the ISSF final, mixed-team final and trophy parts of the results page. Picking a final
 * sets the phase layout, either fixed for the mixed team ("X") or read from the FINALI/FINALIFASI
 * tables. It then builds a fixed-column DataTable for dgISSF and fills it from the existing heat
 * through the controller, or from the qualification ranking when no heat exists yet. The page
 * fields vnFasi_c, vFasi_c, vEscludere_c, componentiBatteria and tipoBatteria are set first and
 * read later by _049_AggiornaDTISSF, which sums the step series and assigns ranks. Button handlers
 * write results, create the squad, delete a whole group or switch the page into trophy mode
 * (flagIssf 0).
 */
using GestGareC_Model;
using GestGareC_Controller;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.ServiceProcess;

namespace GestGareC_View
{
    public partial class Risultati : Page
    {
        #region Funzioni ISSF

        /// <summary>
        /// Sets up an ISSF final from a list entry of the form "identifier-group", e.g. "F-3" gives
        /// identifier "F" and group 3. It loads the phase layout, fills the grid and the
        /// per-shooter labels, and, when a heat for this group already exists, reloads its squad
        /// and recomputes totals and ranks.
        /// </summary>
        private void _040_sviluppaFinaleIssf(String voce)
        {
            String testo = "";
            // Puts the page in ISSF mode; bTrofei_Click sets this back to 0.
            flagIssf = 1;
            String gra = "";
            int i = 0, xElenco = 0, xBatteria = 0, xGruppo = 0, xSquadra = 0, xmancaQualifiche = 0;
            int p = 0;
            DataTable DT = new DataTable();
            // valori[1] must hold the numeric group: it is parsed at the TryParse below and
            // converted again when the selection is stored in MainWindow.
            String[] valori = voce.Split('-');
            tipoFinaleISSF = valori[0];
            gra = valori[0];
            tSerieISSF.Text = "1";
            tIdentificativo.Text = valori[0];

            //Identifica la fase 
            if (gra == "X")
            {
                //vnFasi_c e vnTiratori_c li calcolo;
                vnFasi_c = 3;
                // Mixed team: three phases with eight shooters and two excluded after each phase;
                // only the targets per phase depend on the specialty.
                vnTiratori_c = 8;
                componentiBatteria = 8;
                vEscludere_c[0] = 2;
                vEscludere_c[1] = 2;
                vEscludere_c[2] = 2;
                if (MainWindow.glo.specialita == "SK")
                {
                    // SK uses 12, 12 and 4 targets for the three phases. Other specialties use 10,
                    // 5 and 5.
                    vFasi_c[0] = 12;
                    vFasi_c[1] = 12;
                    vFasi_c[2] = 4;
                }
                else
                {
                    vFasi_c[0] = 10;
                    vFasi_c[1] = 5;
                    vFasi_c[2] = 5;
                }
            }
            else
            {
                // Joins the final header with its phases, filtered by identifier and specialty. It
                // is ordered by FASE so that row n holds phase n+1. Single quotes are doubled to
                // keep the literals intact.
                String query = "SELECT * FROM FINALI, FINALIFASI WHERE FINALI.CODICE=FINALIFASI.CODICEFINALE  AND IDENTIFICATIVO='" + gra.Replace("'", "''") + "' AND SPECIALITA = '" + MainWindow.glo.specialita.Replace("'", "''") + "' ORDER BY FINALIFASI.FASE";
                DataTable dtS = MainWindow._controller.EseguiQuery(query);
                if (dtS.Rows.Count > 0)
                {
                    // NTiratori and NStep come from the header, so every joined row carries the
                    // same values and row 0 is enough. A failed parse leaves 0, which the check
                    // below catches.
                    xBool = Int32.TryParse(dtS.Rows[0]["NTiratori"].ToString(), out vnTiratori_c);
                    xBool = Int32.TryParse(dtS.Rows[0]["NStep"].ToString(), out vnFasi_c);
                    componentiBatteria = vnTiratori_c;
                    // The non-short-circuit `|` evaluates both sides. Either a zero shooter count
                    // or a zero phase count aborts before any control is touched.
                    if (vnTiratori_c == 0 | vnFasi_c == 0)
                    {
                        MessageBox.Show("Errore nella definizione della fase");
                        return;
                    }
                    // Row dt fills slot dt, so targets and exclusions per phase end up in FASE
                    // order. If the query returns no rows, the arrays keep whatever the previous
                    // final left there.
                    for (int dt = 0; dt < dtS.Rows.Count; dt++)
                    {
                        vFasi_c[dt] = Convert.ToInt32(dtS.Rows[dt]["Piattelli"].ToString());
                        vEscludere_c[dt] = Convert.ToInt32(dtS.Rows[dt]["TiratoridaEscludere"].ToString());
                    }
                }
            }
            // When the group is not an integer, the grid is not built, but the status labels and
            // the tab switch at the end still run.
            xBool = Int32.TryParse(valori[1], out xGruppo);
            if (xBool)
            {
                //Assegnazione delle caselle di testo
                int xx = MaxComponentiBatteria;
                tipoBatteria = tipoFinaleISSF;
                // Only the first phase's target count is shown. The later phases are read from
                // vFasi_c by the step logic.
                tPiattelli.Text = vFasi_c[0].ToString();
                String spec = MainWindow.glo.specialita;
                // SK is passed as "SKF" for target spacing, so finals use that layout instead of
                // the qualification one.
                if (spec == "SK")
                    spec = "SKF";
                _00_spaziPiattelli(spec, tipoBatteria);
                _001_aggiornaPulsantiIssf(1);
                // Spacing, buttons and controls are recalculated before the grid is filled,
                // because the label arrays written in the loop below depend on tipoBatteria.
                _01_ricalcolaControlli(tipoBatteria);

                // The first row is added before the columns; columns added later get DBNull in
                // that row. Because row 0 already exists, the fill loop adds a row only for t > 0.
                DT.Rows.Add();
                DT.Columns.Add("Pos", typeof(String));
                DT.Columns.Add("Pet", typeof(String));
                DT.Columns.Add("Nominativo", typeof(String));
                DT.Columns.Add("Naz", typeof(String));
                DT.Columns.Add("Cat", typeof(String));
                DT.Columns.Add("Qua", typeof(String));
                DT.Columns.Add("Serie", typeof(String));
                DT.Columns.Add("Sh-In", typeof(String));
                DT.Columns.Add("Step1", typeof(String));
                DT.Columns.Add("Step2", typeof(String));
                DT.Columns.Add("Step3", typeof(String));
                DT.Columns.Add("Step4", typeof(String));
                DT.Columns.Add("Step5", typeof(String));
                DT.Columns.Add("Totale", typeof(String));
                DT.Columns.Add("Class", typeof(String));
                DT.Columns.Add("Sh-Of", typeof(String));
                DT.Columns.Add("Progressivo", typeof(String));
                DT.Columns.Add("Reiscrizione", typeof(String));

                DataTable dt2 = new DataTable();
                DataTable dt3 = new DataTable();

                // Series names are the identifier followed by the step number (e.g. "F1", "F2"),
                // so LIKE 'F%' finds any step already created for this group. A match means the
                // final was already saved.
                String query1 = "SELECT * FROM BATTERIE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + xGruppo + " AND SERIE LIKE '" + gra.Replace("'", "''") + "%'";
                DataTable DT1 = MainWindow._controller.EseguiQuery(query1);
                if (DT1.Rows.Count > 0)
                {
                    //la batteria esiste
                    int nqua = 0;
                    // Reads the saved heat into dt2 and returns heat, squad and list numbers
                    // through the ref arguments. When it fails, the header boxes are cleared but
                    // dt2 is still used below.
                    xBool = MainWindow._controller._06C042_LeggiISSFEsistente(MainWindow.glo.idgara, xGruppo, gra, ref xElenco, ref xSquadra, ref xBatteria, ref testo, ref dt2);
                    if (xBool)
                    {
                        tBatteriaISSF.Text = dt2.Rows[0]["Batteria"].ToString();
                        // The field is stored as a number and shown through campoStri as the
                        // display text for this competition.
                        tCampoISSF.Text = MainWindow._controller.campoStri(MainWindow.glo.idgara, Convert.ToInt32(dt2.Rows[0]["Campo"].ToString()));
                        tSquadraISSF.Text = dt2.Rows[0]["Squadra"].ToString();
                        xSquadra = Convert.ToInt32(dt2.Rows[0]["Squadra"].ToString());
                        tOrarioISSF.Text = dt2.Rows[0]["Orario"].ToString();
                    }
                    else
                    {
                        tBatteriaISSF.Text = "";
                        tCampoISSF.Text = "";
                        tSquadraISSF.Text = "";
                        xSquadra = 0;
                        tOrarioISSF.Text = "";
                    }
                }
                else
                {
                    // No heat yet: the eight finalists come from the ranking, positions "1" to
                    // "8". The mixed team uses the team ranking, while individual finals use the
                    // group ranking sized by componentiBatteria.
                    if (tipoBatteria == "X")
                    {
                        dt2 = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true, "1", "8", "", true);
                    }
                    else
                    {
                        dt2 = MainWindow._controller._05_Classifica(MainWindow.glo.anno, MainWindow.glo.gara, xGruppo, "1", "8", componentiBatteria, "", false, "T", true, -1);
                    }
                    tSquadraISSF.Text = "";
                }
                // A null ranking leaves the grid untouched but keeps the header boxes and controls
                // already set above.
                if (dt2 == null)
                    return;
                if (dt2.Rows.Count > 0)
                {
                    for (int t = 0; t < dt2.Rows.Count; t++)
                    {
                        // Caps the grid at componentiBatteria rows, even if the source returns
                        // more (e.g. ties at eighth place).
                        if (t >= componentiBatteria)
                        {
                            break;
                        }
                        if (t > 0)
                            DT.Rows.Add();
                        DT.Rows[t]["Pos"] = (t + 1).ToString();

                        // A non-numeric bib shows as 0 rather than stopping the load.
                        xBool = Int32.TryParse(dt2.Rows[t]["Pettorale"].ToString(), out p);
                        DT.Rows[t]["Pet"] = p.ToString();
                        if (tipoBatteria == "X")
                        {
                            DT.Rows[t]["Nominativo"] = dt2.Rows[t]["Nominativo"].ToString();
                        }
                        else
                        {
                            DT.Rows[t]["Nominativo"] = dt2.Rows[t]["Tiratore"].ToString();
                            // Only individual rows carry TotaleQualifica. The value goes into
                            // Serie and is reset right after, so mixed-team rows start from 0.
                            xBool = Int32.TryParse(dt2.Rows[t]["TotaleQualifica"].ToString(), out xmancaQualifiche);
                        }
                        DT.Rows[t]["Cat"] = dt2.Rows[t]["Categoria"].ToString();
                        DT.Rows[t]["Qua"] = dt2.Rows[t]["Qualifica"].ToString();
                        DT.Rows[t]["Serie"] = xmancaQualifiche;
                        xmancaQualifiche = 0;
                        // The name, entry and re-entry labels for finals start at index
                        // MaxComponentiBatteria. Row t writes label xx + t, so the arrays need at
                        // least xx + componentiBatteria entries.
                        int j = xx + t;
                        lNome[j].Content = DT.Rows[t]["Nominativo"].ToString();
                        lIsc[j].Content = dt2.Rows[t]["Progressivo"].ToString();
                        lRei[j].Content = dt2.Rows[t]["Reiscrizione"].ToString();
                        DT.Rows[t]["Progressivo"] = dt2.Rows[t]["Progressivo"].ToString();
                        DT.Rows[t]["Reiscrizione"] = dt2.Rows[t]["Reiscrizione"].ToString();
                        i = 0;
                        // A zero or non-numeric entry number means no shooter is linked, so the
                        // three score lookups below are skipped.
                        xBool = Int32.TryParse(dt2.Rows[t]["Progressivo"].ToString(), out i);


                        if (i > 0)
                        {
                            // Sums the hits over series '1' to '9', compared as text, and
                            // overwrites the Serie value taken from the ranking. A SUM over no
                            // rows returns NULL, which is shown as 0.
                            query1 = "select sum(Batterie_Posizione.buoni) BUONI from Batterie, Batterie_Posizione where batterie.IdGara=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA  AND PROGRESSIVO=" + i.ToString() + " AND REISCRIZIONE='" + dt2.Rows[t]["Reiscrizione"].ToString().Replace("'", "''") + "' AND SERIE>='1' AND SERIE<='9'";
                            DataTable dt3x = MainWindow._controller.EseguiQuery(query1);
                            if (dt3x.Rows.Count > 0)
                                DT.Rows[t]["Serie"] = (dt3x.Rows[0][0] == DBNull.Value ? 0 : Convert.ToInt32(dt3x.Rows[0][0])).ToString();
                            //Shoot-In
                            query1 = "select BUONI from Batterie, Batterie_Posizione where batterie.IdGara=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA  AND PROGRESSIVO=" + i.ToString() + " AND REISCRIZIONE='" + dt2.Rows[t]["Reiscrizione"].ToString().Replace("'", "''") + "' AND SERIE='A'";
                            // Series 'A' holds the shoot-in hits. The column stays empty when no
                            // such row exists.
                            dt3x = MainWindow._controller.EseguiQuery(query1);
                            if (dt3x.Rows.Count > 0)
                                DT.Rows[t]["Sh-In"] = Convert.ToInt32(dt3x.Rows[0][0]).ToString();
                            //Shoot-Off
                            query1 = "select BUONI from Batterie, Batterie_Posizione where batterie.IdGara=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA  AND PROGRESSIVO=" + i.ToString() + " AND REISCRIZIONE='" + dt2.Rows[t]["Reiscrizione"].ToString().Replace("'", "''") + "' AND SERIE='B'";
                            // Series 'B' holds the shoot-off hits, read the same way as the
                            // shoot-in.
                            dt3x = MainWindow._controller.EseguiQuery(query1);
                            if (dt3x.Rows.Count > 0)
                                DT.Rows[t]["Sh-Of"] = Convert.ToInt32(dt3x.Rows[0][0]).ToString();
                        }

                    }
                    dgISSF.ItemsSource = DT.DefaultView;
                }
                // The saved squad and step results are reloaded only for an existing heat. A
                // freshly ranked list has no step series to read yet.
                if (DT1.Rows.Count > 0)
                {
                    _041_AggiornaGrigliaISSF(DT,MainWindow.glo.specialita);
                    // The squad is read from the first step series (identifier + "1") before _049
                    // sums all steps into the table.
                    _044_LeggiSquadraISSF(tIdentificativo.Text + "1");
                    _049_AggiornaDTISSF(DT);
                }
            }
            lMessaggioRis.Content = "Finale ISSF: " + valori[1];

            // Stores the chosen final and group in MainWindow statics so that other parts of the
            // program work on the same selection.
            MainWindow.opzioneselezionata = tipoFinaleISSF;
            MainWindow.grupposelezionato = Convert.ToInt32(valori[1]);
            lHelp.Content = "Immettere i tiratori con il pulsante <ricerca>, quindi scrivere campo, orario e creare la squadra. Poi basta mettere il numero di buoni e premere <invio> ";
            lHelp2.Content = "Per leggere e/o modificare uno shootoff già creato, andare nella maschera INSERISCI/MODIFICA RISULTATI";
            tGruppo.Text = xGruppo.ToString();
            int stat = 1;
            _001_aggiornaPulsantiIssf(stat);
            // Switches to the fourth tab, which hosts the ISSF grid.
            tab.SelectedIndex = 3;
            Sleep(2);
        }

        /// <summary>
        /// Fills Step1..StepN and Totale for every linked row by reading series identifier + step
        /// for step 1..vnFasi_c, then assigns Class. Ranking uses a 10x2 array: column 0 holds a
        /// sort key and column 1 flags rows already placed. The table must have at most 10 rows,
        /// and the phase count may not exceed the five Step columns.
        /// </summary>
        private void _049_AggiornaDTISSF(DataTable DT)
        {
            String query1 = "";
            String stri = tIdentificativo.Text.Replace("'", "''");
            int maxrighe = 0;
            int[,] posdaassegnare = new int[10, 2];
            int scozz, scozzpos;
            if (DT.Rows.Count > 0)
            {
                maxrighe = DT.Rows.Count;
                for (int t = 0; t < DT.Rows.Count; t++)
                {
                    int isc;
                    xBool = Int32.TryParse(DT.Rows[t]["Progressivo"].ToString(), out isc);
                    String rei = DT.Rows[t]["Reiscrizione"].ToString();
                    // An empty re-entry is queried as '0'.
                    if (rei == "")
                        rei = "0";
                    if (isc > 0)
                    {
                        int score = 0, buoni = 0;
                        // Steps are numbered from 1, matching both the series suffix and the Step
                        // column names.
                        for (int step = 1; step <= vnFasi_c; step++)
                        {
                            query1 = "SELECT * FROM BATTERIE, BATTERIE_POSIZIONE WHERE BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA AND BATTERIE.IDGARA=" + MainWindow.glo.idgara.ToString() + " AND BATTERIE.SERIE='" + stri + step.ToString() + "' AND BATTERIE_POSIZIONE.PROGRESSIVO=" + isc.ToString() + " AND BATTERIE_POSIZIONE.REISCRIZIONE='" + rei + "'";
                            DataTable dt1 = MainWindow._controller.EseguiQuery(query1);
                            if (dt1.Rows.Count > 0)
                            {
                                // A failed parse gives 0. A step with no saved row leaves its cell
                                // and the running score untouched.
                                xBool = Int32.TryParse(dt1.Rows[0]["Buoni"].ToString(), out buoni);
                                // Zero hits are shown as an empty cell rather than "0".
                                if (buoni > 0)
                                    DT.Rows[t]["Step" + step.ToString()] = buoni.ToString();
                                else
                                    DT.Rows[t]["Step" + step.ToString()] = "";
                                score += buoni;
                            }
                        }
                        // Rows with no hits get an empty Totale, but they still enter the ranking
                        // below through the position part of the key.
                        if (score > 0)
                        {
                            DT.Rows[t]["Totale"] = score.ToString();
                            posdaassegnare[t, 0] += score;
                        }
                        else
                        {
                            DT.Rows[t]["Totale"] = "";
                        }
                    }
                }
            }
            scozz = 999;
            scozzpos = 0;
            // Mixed team: rows pair up as (0,1), (2,3) and so on, one team per pair. The key in
            // the even row is the team total times 1000 plus (10 - r). For example, hits 18+20 in
            // rows 0-1 give 38010 and 38 in rows 2-3 give 38008, so the earlier pair wins the tie.
            // This expects an even row count.
            if (tipoBatteria == "X")
            {
                // calcolo il totale di squadra e sommo a quello individualeù
                for (int r = 0; r < maxrighe; r += 2)
                    posdaassegnare[r, 0] = (posdaassegnare[r, 0] + posdaassegnare[r + 1, 0]) * 1000 + (10 - r);
                // Assegno le classifiche
                for (int r = 0; r < maxrighe; r += 2)
                {
                    // ricavo il riferimento del punteggio preso in esame
                    scozzpos = -1;
                    // Each pass does a selection step: it picks the highest key not yet placed.
                    // Keys are at least 1 for r < 10, so every row is picked even with a zero
                    // score.
                    scozz = 0;
                    for (int t = 0; t < maxrighe; t += 2)
                    {
                        if (posdaassegnare[t, 0] > scozz && posdaassegnare[t, 1] == 0)
                        {
                            scozz = posdaassegnare[t, 0];
                            scozzpos = t;
                        }
                    }
                    // Skipped only when no unplaced row is left.
                    if (scozzpos < 0)
                        continue;
                    posdaassegnare[scozzpos, 1] = 1;
                    // Pass r = 0, 2, 4 gives ranks 1, 2, 3. The rank follows the pass number, not
                    // the row found.
                    int classificazione = ((r + 2) / 2);
                    DT.Rows[scozzpos]["Class"] = classificazione.ToString();
                    // The rank and the team total go on the team's first row. The partner row
                    // shows neither.
                    DT.Rows[scozzpos + 1]["Class"] = "";
                    int punsquadra;
                    xBool = Int32.TryParse(DT.Rows[scozzpos]["Totale"].ToString(), out punsquadra);
                    int puntot;
                    xBool = Int32.TryParse(DT.Rows[scozzpos + 1]["Totale"].ToString(), out puntot);
                    // The first member's total plus the second member's total is written back to
                    // the first row, replacing the individual value shown there.
                    punsquadra = punsquadra + puntot;
                    DT.Rows[scozzpos]["Totale"] = punsquadra.ToString();
                    DT.Rows[scozzpos + 1]["Totale"] = "";
                }
            }
            else
            {
                // Individual key: score times 1000 plus (10 - r). For example, 20 hits in row 0
                // gives 20010 and 20 hits in row 3 gives 20007, so on equal hits the upper row
                // ranks first.
                for (int r = 0; r < maxrighe; r++)
                    posdaassegnare[r, 0] = posdaassegnare[r, 0] * 1000 + (10 - r);
                // Assegno le classifiche
                for (int r = 0; r < maxrighe; r++)
                {
                    // ricavo il riferimento del punteggio preso in esame
                    scozzpos = -1;
                    scozz = 0;
                    for (int t = 0; t < maxrighe; t++)
                    {
                        if (posdaassegnare[t, 0] > scozz && posdaassegnare[t, 1] == 0)
                        {
                            scozz = posdaassegnare[t, 0];
                            scozzpos = t;
                        }
                    }
                    if (scozzpos < 0)
                        continue;
                    posdaassegnare[scozzpos, 1] = 1;
                    // The rank is the pass number plus one, so ranks run 1..maxrighe without gaps.
                    DT.Rows[scozzpos]["Class"] = (r + 1).ToString();
                }
            }
            // Rebinding the grid makes it show the recomputed steps, totals and ranks.
            dgISSF.ItemsSource = DT.DefaultView;
        }

        private void dgISSF_AutoGeneratedColumns(object sender, EventArgs e)
        {

            foreach (DataGridColumn column in dgISSF.Columns)
            {
                Style style = new Style(typeof(DataGridCell), (Style)FindResource("StyleGiallo"));
                if (column.Header?.ToString() == "Serie")
                {
                    column.CellStyle = (Style)FindResource("StyleCeleste");
                    if (column is DataGridTextColumn ttre)
                    {
                        ttre.ElementStyle = (Style)FindResource("StyleTestoCentrato");
                    }
                }
                if (column.Header?.ToString() == "Totale")
                {
                    column.CellStyle = (Style)FindResource("StyleVerde");
                    if (column is DataGridTextColumn tt)
                    {
                        tt.ElementStyle = (Style)FindResource("StyleTestoCentrato");
                    }
                }
                if (column.Header?.ToString() == "Class")
                {
                    column.CellStyle = (Style)FindResource("StyleGiallo");
                    if (column is DataGridTextColumn tt)
                    {
                        tt.ElementStyle = (Style)FindResource("StyleTestoCentrato");
                    }
                }
                if (column.Header?.ToString().Substring(0, 2) == "St")
                {
                    if (column is DataGridTextColumn tt)
                    {
                        tt.ElementStyle = (Style)FindResource("StyleTestoCentrato");
                    }
                }
                if (column.Header?.ToString() == "Reiscrizione")
                {
                    column.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Sets up the mixed-team final for a "text-list" entry. The identifier is fixed to "X"
        /// with three phases of eight shooters. It fills the grid from the saved heat or from the
        /// team ranking, skipping rows without a name. Unlike the individual path, it does not call
        /// _049 and uses the headers T-Serie and Sh-Off.
        /// </summary>
        private void _040_sviluppaFinaleMixedTeam(String voce)
        {
            String xOrario = "";
            String Nominativo = "";
            flagIssf = 1;
            String testo = "";
            int xElenco = 0, xSquadra = 0, xBatteria1 = 0;
            int xmancaQualifiche = 0;
            int i = 0;
            int p = 0;
            vnFasi_c = 3;
            vnTiratori_c = 8;
            if (MainWindow.glo.specialita == "SK")
            {
                // Same phase targets as the mixed-team branch of _040_sviluppaFinaleIssf: 12, 12,
                // 4 for SK and 10, 5, 5 otherwise.
                vFasi_c[0] = 12;
                vFasi_c[1] = 12;
                vFasi_c[2] = 4;
            }
            else
            {
                vFasi_c[0] = 10;
                vFasi_c[1] = 5;
                vFasi_c[2] = 5;
            }
            DataTable DT = new DataTable();
            String[] valori = voce.Split('-');
            tipoFinaleISSF = "X";
            tIdentificativo.Text = "X";
            componentiBatteria = 8;
            // The second part of the entry is the group number used in the heat query and stored
            // in tGruppo.
            xBool = Int32.TryParse(valori[1], out xElenco);
            if (xBool)
            {
                //Assegnazione delle caselle di testo
                int xx = MaxComponentiBatteria;
                tipoBatteria = tipoFinaleISSF;
                // The target count shown is fixed text, whatever vFasi_c holds.
                tPiattelli.Text = "25";
                String spec = MainWindow.glo.specialita;
                if (spec == "SK")
                    spec = "SKF";
                _00_spaziPiattelli(spec, tipoBatteria);
                int stat = 1;
                _001_aggiornaPulsantiIssf(stat);
                _01_ricalcolaControlli(tipoBatteria);

                DT.Rows.Add();
                DT.Columns.Add("Pos", typeof(String));
                DT.Columns.Add("Pet", typeof(String));
                DT.Columns.Add("Nominativo", typeof(String));
                DT.Columns.Add("Naz", typeof(String));
                DT.Columns.Add("Cat", typeof(String));
                DT.Columns.Add("Qua", typeof(String));
                DT.Columns.Add("T-Serie", typeof(String));
                DT.Columns.Add("Sh-In", typeof(String));
                DT.Columns.Add("Step1", typeof(String));
                DT.Columns.Add("Step2", typeof(String));
                DT.Columns.Add("Step3", typeof(String));
                DT.Columns.Add("Step4", typeof(String));
                DT.Columns.Add("Step5", typeof(String));
                DT.Columns.Add("Totale", typeof(String));
                DT.Columns.Add("Class", typeof(String));
                DT.Columns.Add("Sh-Off", typeof(String));
                DT.Columns.Add("Progressivo", typeof(String));
                DT.Columns.Add("Reiscrizione", typeof(String));

                DataTable dt2 = new DataTable();
                DataTable dt3 = new DataTable();


                String query1 = "SELECT * FROM BATTERIE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + xElenco + " AND SERIE LIKE '" + tipoFinaleISSF + "%'";
                DataTable DT1 = MainWindow._controller.EseguiQuery(query1);
                // The name column differs by source: TIRATORE in the saved heat and Nominativo in
                // the team ranking.
                String tipoNomina = "Nominativo";
                if (DT1.Rows.Count > 0)
                {
                    //la batteria esiste
                    int nqua = 0;
                    tipoNomina = "TIRATORE";
                    // The saved mixed-team heat is looked up under identifier "X" for this group.
                    xBool = MainWindow._controller._06C042_LeggiISSFEsistente(MainWindow.glo.idgara, xElenco, "X", ref xBatteria1, ref xSquadra, ref nqua, ref testo, ref dt2);
                    if (xBool)
                    {
                        tBatteriaISSF.Text = dt2.Rows[0]["Batteria"].ToString();
                        tCampoISSF.Text = MainWindow._controller.campoStri(MainWindow.glo.idgara, Convert.ToInt32(dt2.Rows[0]["Campo"].ToString()));
                        tSquadraISSF.Text = dt2.Rows[0]["Squadra"].ToString();
                        xSquadra = Convert.ToInt32(dt2.Rows[0]["Squadra"].ToString());
                        tOrarioISSF.Text = dt2.Rows[0]["Orario"].ToString();
                    }
                    else
                    {
                        tBatteriaISSF.Text = "";
                        tCampoISSF.Text = "";
                        tSquadraISSF.Text = "";
                        xSquadra = 0;
                        tOrarioISSF.Text = "";
                    }
                }
                else
                {
                    dt2 = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true, "1", "8", "", true);
                    tSquadraISSF.Text = "";
                }
                if (dt2 == null)
                    return;
                // conta counts the filled grid rows, not the source rows, because skipped source
                // rows must not leave gaps in the grid or the labels.
                int conta = 0;
                if (dt2.Rows.Count > 0)
                {
                    for (int t = 0; t < dt2.Rows.Count; t++)
                    {
                        // Stops once eight members are placed, even if more source rows follow.
                        if (conta >= componentiBatteria)
                        {
                            break;
                        }
                        Nominativo = dt2.Rows[t][tipoNomina].ToString();
                        // An empty name marks an incomplete team. No grid row is created for it.
                        if (Nominativo == "")
                        {
                            // se il nome è vuoto, vuol dire la squadra non è completa
                            // ho quindi incassato il valore della squadra e passo avanti
                            // la linea seguente è superflua ma rimane per chiarezza
                            xOrario = dt2.Rows[t]["Squadra"].ToString();
                        }
                        else
                        {
                            if (conta > 0)
                                DT.Rows.Add();
                            DT.Rows[conta]["Pos"] = (conta + 1).ToString();
                            // The team and member number take the place of the bib. conta 0, 1, 2,
                            // 3 gives "1.1", "1.2", "2.1", "2.2", which matches the row pairs that
                            // _049 ranks as teams.
                            DT.Rows[conta]["Pet"] = ((conta / 2) + 1).ToString() + "." + ((conta % 2) + 1).ToString();
                            DT.Rows[conta]["Nominativo"] = Nominativo;
                            DT.Rows[conta]["Cat"] = dt2.Rows[t]["Categoria"].ToString();
                            DT.Rows[conta]["Qua"] = dt2.Rows[t]["Qualifica"].ToString();
                            DT.Rows[conta]["Naz"] = dt2.Rows[t]["Nazione"].ToString();
                            i = 0;
                            // The same MaxComponentiBatteria offset as in the individual final is
                            // used for the label arrays.
                            int j = xx + conta;
                            lNome[j].Content = Nominativo;
                            lIsc[j].Content = dt2.Rows[t]["Progressivo"].ToString();
                            lRei[j].Content = dt2.Rows[t]["Reiscrizione"].ToString();
                            DT.Rows[conta]["Progressivo"] = dt2.Rows[t]["Progressivo"].ToString();
                            DT.Rows[conta]["Reiscrizione"] = dt2.Rows[t]["Reiscrizione"].ToString();
                            conta++;
                        }
                    }
                    dgISSF.ItemsSource = DT.DefaultView;
                }
                if (DT1.Rows.Count > 0)
                {
                    _041_AggiornaGrigliaISSF(DT,MainWindow.glo.specialita);
                    // The squad is read from series "X1", the first mixed-team step.
                    _044_LeggiSquadraISSF("X1");
                }
            }
            lMessaggioRis.Content = "Finale ISSF: " + valori[1];

            MainWindow.opzioneselezionata = "X";
            MainWindow.grupposelezionato = Convert.ToInt32(valori[1]);
            lHelp.Content = "Immettere i tiratori con il pulsante <ricerca>, quindi scrivere campo, orario e creare la squadra. Poi basta mettere il numero di buoni e premere <invio> ";
            lHelp2.Content = "Per leggere e/o modificare uno shootoff già creato, andare nella maschera INSERISCI/MODIFICA RISULTATI";
            tGruppo.Text = xElenco.ToString();
            _001_aggiornaPulsantiIssf(1);
            tab.SelectedIndex = 3;
            Sleep(2);
        }

        /// <summary>
        /// After leaving the series box, this reloads the results. If _01_LeggiRisultati reports a
        /// positive value in razRis, it stops there. Otherwise rigaCorrente is reset to -1 and
        /// RicavaProssimoIndex(0) is trusted to set it to a valid row. The focus move is queued at
        /// Input priority so that it runs after the current focus change has finished; setting
        /// focus directly inside LostFocus could be overridden by it.
        /// </summary>
        private void tSerie_LostFocus(object sender, RoutedEventArgs e)
        {
            int razRis = 0;
            TextBox t = sender as TextBox;
            if (t != null)
            {
                _01_LeggiRisultati(ref razRis);
                if (razRis > 0)
                    return;
                rigaCorrente = -1;

                RicavaProssimoIndex(0);
                Dispatcher.BeginInvoke((Action)delegate ()
                {
                    tPosZero[rigaCorrente].Focus();
                    Keyboard.Focus(tPosZero[rigaCorrente]);
                }, System.Windows.Threading.DispatcherPriority.Input);
            }
        }

        #endregion

        #region Funzioni FITAV
        private void tSerieMab_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tTotZeri_LostFocus(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        private void bImportaDaEP_Click(object sender, RoutedEventArgs e)
        {
        }

        private void listFinaliFitav_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {

        }

        private void listFinaliISSF_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Saves the entered ISSF results first, then rebuilds a DataTable from what the grid
        /// shows. It refreshes the grid for the current specialty and moves the input pointer back
        /// to the first position.
        /// </summary>
        private void bScriviRisultatiISSF_Click(object sender, RoutedEventArgs e)
        {
            _047_ScriviRisultatiISSF();
            DataTable dt = ConvertDataGridToDataTable(dgISSF);
            _041_AggiornaGrigliaISSF(dt, MainWindow.glo.specialita);
            _049_PosizionaPrimoPuntatoreISSF(0);
        }

        /// <summary>
        /// An empty time is filled with now plus 15 minutes in "HH:mm" before the squad is created,
        /// so the squad always has a time.
        /// </summary>
        private void bCreaSquadraISSF_Click(object sender, RoutedEventArgs e)
        {
            int stat = 1;
            _001_aggiornaPulsantiIssf(stat);
            if (tOrarioISSF.Text.Trim() == "")
                tOrarioISSF.Text = DateTime.Now.AddMinutes(15).ToString("HH:mm");
            _043_CreaSquadraISSF();
            _049_PosizionaPrimoPuntatoreISSF(0);
        }

        private void bStartTest_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Deletes every heat of the group in this competition, whatever its series. The position
        /// rows of each heat are removed first and then the heats themselves, so no positions are
        /// left without a heat. Nothing is deleted if the user answers No or the group box is not
        /// an integer.
        /// </summary>
        private void bEliminaISSF_Click(object sender, RoutedEventArgs e)
        {
            // qui elimino tutto del gruppo indicato e torno all'inizio
            var mbResult = MessageBox.Show("Vuoi ELIMINARE tutte le batterie ISSF e i risultati inseriti per il gruppo ISSF  " + tGruppo.Text + "?", "ELIMINA ISSF", MessageBoxButton.YesNo);
            if (mbResult == MessageBoxResult.No)
                return;
            int gruppo;
            if (!Int32.TryParse(tGruppo.Text, out gruppo))
                return;
            String st = "select batterie.id from batterie where IdGara=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + gruppo.ToString();
            DataTable DTB = MainWindow._controller.EseguiQuery(st);
            if (DTB.Rows.Count > 0)
            {
                for (int i = 0; i < DTB.Rows.Count; i++)
                {
                    st = "DELETE FROM BATTERIE_POSIZIONE WHERE IDBATTERIA=" + DTB.Rows[i][0]?.ToString();
                    MainWindow._controller.EseguiQueryGenerica(st);
                }
            }
            st = "DELETE from batterie where IdGara=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + gruppo.ToString();
            MainWindow._controller.EseguiQueryGenerica(st);
            // Clears the ISSF controls and returns to the first tab, because the selected group no
            // longer has any data.
            _042_ClearISSF();
            tab.SelectedIndex = 0;

        }

        private void listFinaliISSF_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {

        }


        #region Shootoff Trofei
        #region trofei
        /// <summary>
        /// Switches the page to trophy mode: heat type "T", ISSF flag cleared and the trophy field
        /// shown. It then selects the tab whose Tag is "RisSquadra", matched by tag rather than by
        /// index. If no tab carries that tag, the current tab stays selected.
        /// </summary>
        private void bTrofei_Click(object sender, RoutedEventArgs e)
        {
            tipoBatteria = "T";
            flagIssf = 0;
            labelTrofeo.Visibility = Visibility.Visible;
            tTrofeo.Visibility = Visibility.Visible;
            _01_ricalcolaControlliSerie(tipoBatteria);

            lMessaggioRis.Content = "TROFEI";
            lHelp.Content = "Immettere i tiratori con il pulsante <ricerca>, quindi scrivere campo, orario e creare il Trofeo.";
            lHelp2.Content = "inserire la posizione degli zeri, utilizzare il tasto <invio> per andare avanti";
            Sleep(1);
            String cc = "RisSquadra";
            foreach (var item in tab.Items)
            {
                var tabItem = item as TabItem;
                if (tabItem != null && tabItem.Tag?.ToString() == cc)
                {
                    tab.SelectedItem = tabItem;
                    break;
                }
            }
        }
        private void bTrofeiShootOff_Click(object sender, RoutedEventArgs e)
        {
        }
        private void listTrofei_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the trophy squad for editing. It sets the controls for type "T", copies the trophy
        /// squad into the general squad box, and sets the series to "T" before reading results into
        /// the second tab.
        /// </summary>
        private void bTrofeiMod_Click(object sender, RoutedEventArgs e)
        {
            int razRis = 0;
            _01_ricalcolaControlli("T");
            tSquadra.Text = tSquadraTrofeo.Text.ToString();
            tSerie.Text = "T";
            _01_LeggiRisultati(ref razRis);
            tab.SelectedIndex = 1;
        }

        /// <summary>
        /// Shows the search dialog modally, then reads the chosen entry and re-entry numbers from
        /// the MainWindow statics. It loads the registration for day 1. Only when a registration is
        /// found are the name, bib and entry labels filled and that shooter's results read.
        /// </summary>
        private void bRicercaT_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            RicercaFinaleFITAV ricercatore = new RicercaFinaleFITAV();
            ricercatore.ShowDialog();
            String query = "select * from Iscrizioni, Iscrizioni_Giorni where IdGara=" + MainWindow.glo.idgara.ToString() + " AND PROGRESSIVO=" + MainWindow.progressivoselezionato.ToString() + " AND REISCRIZIONE='" + MainWindow.reiscrizioneselezionato.ToString().Replace("'", "''") + "' AND Iscrizioni.ID=Iscrizioni_Giorni.IdIscrizioni and Iscrizioni_Giorni.giorno=1";
            DataTable iter = MainWindow._controller.EseguiQuery(query);
            if (iter.Rows.Count > 0)
            {
                lNominativoT.Content = iter.Rows[0]["Cognome_Nome"].ToString();
                tPettoraleT.Text = iter.Rows[0]["Pettorale"].ToString();
                lIscT.Content = MainWindow.progressivoselezionato.ToString();
                lReiT.Content = MainWindow.reiscrizioneselezionato.ToString();
                _03_LeggiRisultatiTiratore();
            }

        }

        /// <summary>
        /// The shoot-off data is prepared before the shoot-off grid is made visible.
        /// </summary>
        private void bShootOffTrofei_Click(object sender, RoutedEventArgs e)
        {
           _050_PreparaShootOffTrofeo();
            GridShootOffTrofei.Visibility = Visibility.Visible;
        }
        #endregion

        #endregion
    }
}
