/*
 * Partial page code for the Risultati form that turns on-screen batteries of shooters into
 * DataTables and passes them to MainWindow._controller to create squads, store per-target results,
 * or delete them. Each create or save method builds one DataTable. Row 0 holds the header fields
 * (race, year, field, day, squad, series) together with the first shooter, and there is one more
 * row per further shooter; delete sends a one-row key table instead. The ISSF methods read the
 * second block of the shared lIsc, lRei and lPiattello arrays, starting at MaxComponentiBatteria,
 * while the regular method uses the first block and the Mab method uses two grids. After a
 * successful write the EP centralina may be notified through multipull and the form is reset. Only
 * IOException is caught and logged through _99_ScriviErrore; other exceptions leave the methods.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GestGareC_Controller;
using GestGareC_Model;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Risultati.xaml
    /// </summary>
    public partial class Risultati : Page
    {
        /// <summary>
        /// Creates a new ISSF squad. The squad number box must be empty and the field must be
        /// known. The header and the component rows from the ISSF block go into one DataTable, and
        /// _06C011_CreaSquadra assigns the squad number and battery sequence. Those values are then
        /// written to a text file and shown in tSquadraISSF and tBatteriaISSF.
        /// </summary>
        private void _043_CreaSquadraISSF()
        {
            try
            {
                // Slot 0 takes the header line and slots 1 onward take one line per component
                // found in Iscrizioni. Only slots 0 to 8 are written to the file.
                string[] righe_txt = new string[10];
                int nsquadra = 0;
                int ncampo = 0;
                int indi = 0;
                int battseq = 0;
                int gruppo = 0;
                
                _001_aggiornaPulsantiIssf(1); //pulisce aggiornapulsanti

                // TryParse leaves 0 when the box is empty or not numeric, which is the value
                // creation requires; gruppo likewise falls back to 0.
                xBool = int.TryParse(tSquadraISSF.Text.ToString(), out nsquadra);
                xBool = int.TryParse(tGruppo.Text.ToString(), out gruppo);
                // A nonzero number means the squad already exists. Creation only starts from 0,
                // which is also the value handed to the controller by ref to be filled in.
                if (nsquadra > 0)
                {
                    MessageBox.Show("Per creare la squadra il Numero Squadra Non deve essere Inserito");
                    return;
                }
                // campoInt resolves the field text for this race; 0 means the field is not part of
                // the race and stops creation.
                ncampo = MainWindow._controller.campoInt(MainWindow.glo.idgara, tCampoISSF.Text.ToString());
                if(ncampo == 0) { MessageBox.Show("Campo non immesso"); return; }


                System.Data.DataTable DT = new System.Data.DataTable();
                // The row is added before any column exists. Columns added later extend it, so row
                // 0 holds both the header values and the first component's Progressivo and
                // Reiscrizione.
                DT.Rows.Add();
                DT.Columns.Add("IdGara", typeof(int));
                DT.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                DT.Columns.Add("Anno", typeof(int));
                DT.Rows[0]["Anno"] = lAnno.Content;
                DT.Columns.Add("Gara", typeof(int));
                DT.Rows[0]["Gara"] = lGara.Content;
                DT.Columns.Add("Gruppo", typeof(int));
                DT.Rows[0]["Gruppo"] = gruppo;
                DT.Columns.Add("Campo", typeof(int));
                DT.Rows[0]["Campo"] = ncampo;
                DT.Columns.Add("Giorno", typeof(int));
                DT.Rows[0]["Giorno"] = MainWindow.glo.giorno;
                DT.Columns.Add("Squadra", typeof(int));
                DT.Rows[0]["Squadra"] = nsquadra;
                DT.Columns.Add("Serie", typeof(string));
                DT.Rows[0]["Serie"] = tIdentificativo.Text + tSerieISSF.Text;
                DT.Columns.Add("Orario", typeof(string));
                DT.Rows[0]["Orario"] = tOrarioISSF.Text;
                DT.Columns.Add("Descrizione", typeof(string));
                DT.Rows[0]["Descrizione"] = "";
                DT.Columns.Add("DataBatteria", typeof(string));
                // The battery date is the race end date from glo.dataFine, formatted yyyy-MM-dd.
                DT.Rows[0]["DataBatteria"] = MainWindow.glo.dataFine.ToString("yyyy-MM-dd");
                DT.Columns.Add("NComponenti", typeof(int));
                DT.Rows[0]["NComponenti"] = componentiBatteria;
                DT.Columns.Add("NFasi", typeof(int));
                // A vnFasi_c of 0 is replaced by 5 phases.
                int nFasi = vnFasi_c;
                if (nFasi == 0) nFasi = 5;
                DT.Rows[0]["NFasi"] = nFasi;

                DT.Columns.Add("Progressivo", typeof(int));
                DT.Columns.Add("Reiscrizione", typeof(string));
                for (int k = 0; k < componentiBatteria; k++)
                {
                    // Row 0 already exists from the header, so new rows start from the second
                    // component. Rows 1 onward carry only Progressivo and Reiscrizione, and their
                    // header columns stay DBNull.
                    if (k > 0) DT.Rows.Add();
                    indi = 0;
                    try
                    {
                        if (k >= 8) return;
                        // Any failure reading the label is swallowed by the empty catch and leaves
                        // Progressivo at 0.
                        xBool = int.TryParse(lIsc[MaxComponentiBatteria + k].Content.ToString(), out indi);
                    }
                    catch { }
                    DT.Rows[k]["Progressivo"] = indi;
                    DT.Rows[k]["Reiscrizione"] = lRei[MaxComponentiBatteria + k].Content;
                    //esegui query nelle iscrizioni x aggiungere righe_txt x il numero giusto di tiratori
                    string strqSelect = "select * from Iscrizioni where IdGara=" + MainWindow.glo.idgara.ToString()
                        + " AND PROGRESSIVO=" + indi.ToString()
                        + " AND REISCRIZIONE='" + Convert.ToString(lRei[MaxComponentiBatteria + k].Content).Replace("'", "''") + "'";
                    // The lookup matches race, progressivo and reiscrizione, with single quotes
                    // doubled so the reiscrizione stays inside its SQL literal. With no matching
                    // registration the text slot for that component stays null.
                    DataTable DTi = MainWindow._controller.EseguiQuery(strqSelect);
                    if(DTi.Rows.Count > 0)
                    {
                        // Each line is the 1-based slot, progressivo, reiscrizione, name, bib
                        // number and nation, separated by semicolons. The first component goes
                        // into slot 1, after the header.
                        righe_txt[k+1] = (k+1).ToString() +";"+indi.ToString() +";"+lRei[MaxComponentiBatteria + k].Content+";"+DTi.Rows[0]["Cognome_Nome"] + ";" + DTi.Rows[0]["BibNumber"] + ";" + DTi.Rows[0]["Nazione"];
                    }
                }

                // On success nsquadra and battseq hold the values assigned by the controller, and
                // the file header and form fields below use them.
                xBool = MainWindow._controller._06C011_CreaSquadra(DT, ref nsquadra, ref battseq);

                // The header line is built only after creation because it needs the returned squad
                // number. It holds today's date, year, race, speciality, field, squad, series and
                // component count.
                if (xBool)
                {
                    //qui calcolo la riga_1_txt dato gara giorno specialita campo seriie  orario ncomponenti
                    righe_txt[0] = DateTime.Now.ToString("dd/MM/yyyy") + ";"
                        + MainWindow.glo.anno.ToString() + ";" + MainWindow.glo.gara.ToString() + ";"
                        + MainWindow.glo.specialita.ToString() + ";" + ncampo.ToString() + ";"
                        + nsquadra.ToString() + ";" + tIdentificativo.Text
                        + tSerieISSF.Text + ";" + componentiBatteria.ToString();
                    // The file name is year-race-speciality.txt in a fixed folder. StreamWriter
                    // opened on a path overwrites an existing file, so each new squad replaces the
                    // previous file for the same race and speciality.
                    string percorso = "C:/Gestgare25/" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + "-" + MainWindow.glo.specialita.ToString() + ".txt";
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(percorso))
                    {
                        // Writes slots 0 to 8, that is the header plus up to eight component
                        // lines; WriteLine with a null slot writes only a line break.
                        for (int k = 0; k <= 8; k++)
                        {
                            file.WriteLine(righe_txt[k]);
                        }
                    }

                    tSquadraISSF.Text = Convert.ToString(nsquadra);
                    tBatteriaISSF.Text = Convert.ToString(battseq);
                    // The results button is shown only now that the squad exists.
                    bScriviRisultatiISSF.Visibility = Visibility.Visible;
                    string strerr = "";
                    if (MainWindow.glo.centralinaAttiva)
                    {
                        // With the EP centralina active, the batteries of this field are sent to
                        // it.
                        if (MainWindow.glo.centralinaInUso == "EP") multipull.inviaBatterieMultipull(MainWindow.glo.idgara, ncampo, 0, ref strerr);
                    }
                    // Refreshes the stored battery state for the whole race day after the new
                    // squad is added.
                    MainWindow._controller._02_AggiornaStatoBatterieGlobale(MainWindow.glo.idgara, MainWindow.glo.giorno);
                }
            }
            catch (System.IO.IOException m)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_043_CreaSquadraISSF", m.Message);
            }
        }
        /// <summary>
        /// Lists squads whose series is I1, J1 or L1, ordered by series then squad, in
        /// DgSquadreISSFEsistenti. With no matching rows the grid keeps its previous source.
        /// </summary>
        private void _321_LeggiSquadreEsistentiISSF()
        {
            try
            {
                string strselect = "SELECT BATTERIA, SQUADRA, SERIE, ORARIO, DESCRIZIONE, MAXCOMPONENTI FROM BATTERIE WHERE IDGARA="+MainWindow.glo.idgara.ToString()+" AND (SERIE='I1' OR SERIE='J1' OR SERIE='L1')   ORDER BY SERIE, SQUADRA";
                DataTable DT = MainWindow._controller.EseguiQuery(strselect);
                int nComp = 0;
                string iser = "";
                string descr = "";
                if(DT.Rows.Count > 0)
                {
                    DataTable DT2 = new DataTable();
                    DT2.Columns.Add("Sq", typeof(int));
                    DT2.Columns.Add("Serie", typeof(string));
                    DT2.Columns.Add("Tipologia", typeof(string));
                    DT2.Columns.Add("Descrizione", typeof(string));
                    DT2.Columns.Add("Comp", typeof(int));

                    for(int i=0;i< DT.Rows.Count; i++)
                    {
                        DT2.Rows.Add();
                        DT2.Rows[i]["Sq"]=Convert.ToInt32(DT.Rows[i]["Squadra"]);
                        // A MaxComponenti that does not parse gives 0 components.
                        xBool = int.TryParse(DT.Rows[i]["MaxComponenti"].ToString(), out nComp);

                        // Only the first letter of the series is kept. A letter matching neither
                        // test below keeps the description left from the previous row.
                        iser = DT.Rows[i]["Serie"].ToString().Substring(0,1);
                        DT2.Rows[i]["Serie"]= iser.ToString();
                        if (iser == "T" | iser=="L") descr = "TROFEO a " + nComp.ToString() + " componenti";
                        if (iser == "I" | iser=="J") descr = "FINALE ISSF a "+nComp.ToString()+" componenti";
                        DT2.Rows[i]["Tipologia"] = descr;
                        DT2.Rows[i]["Descrizione"] = DT.Rows[i]["Descrizione"].ToString();
                        DT2.Rows[i]["Comp"]=nComp;
                    }
                    DgSquadreISSFEsistenti.ItemsSource = DT2.DefaultView;
                }
            }
            catch (System.IO.IOException e)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_044_LeggiSquadraISSF", e.Message);
            }
        }
        /// <summary>
        /// Saves the results of the regular squad in tSquadra from the first block of labels.
        /// Filled slots are compacted into rows, and each shooter's cells become a string plus hit
        /// and zero counts. The table then goes to _06C012_ScriviRisultati.
        /// </summary>
        private void _01_ScriviRisultati()
        {
            try
            {
                int ns = 0, ip = 0, buo = 0, zer = 0, totalebuoni = 0, campo = 0, giorno = 1, guadagnatore = 0;
                string strp = "", strp2 = "";
                // A squad must already exist; an empty or non-numeric box gives 0 and stops here.
                xBool = int.TryParse(tSquadra.Text.ToString(), out ns);
                if (ns == 0)
                {
                    MessageBox.Show("Numero Squadra Non Inserito o Squadra non Creata");
                    return;
                }
                lCopiaSquadra.Content = tSquadra.Text;
                
                campo = MainWindow._controller.campoInt(MainWindow.glo.idgara, tCampo.Text);
                if(campo == 0) { MessageBox.Show("campo non previsto nella gara"); }

                // | binds tighter than &&, so this reads (T or U) and an empty description: trophy
                // batteries need one.
                if (tipoBatteria == "T" | tipoBatteria == "U" && tTrofeo.Text.Trim() == "")
                {
                    MessageBox.Show("Non è stata inserita la descrizione del Trofeo");
                    return;
                }

                // The day defaults to 1 when the box is empty, not numeric or below 1.
                xBool = int.TryParse(tGiorno.Text.ToString(), out giorno);
                if (giorno < 1) giorno = 1;


                DataTable DT = new DataTable();
                DT.Rows.Add();
                DT.Columns.Add("IdGara", typeof(int));
                DT.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                DT.Columns.Add("Anno", typeof(int));
                DT.Rows[0]["Anno"] = lAnno.Content;
                DT.Columns.Add("Gara", typeof(int));
                DT.Rows[0]["Gara"] = MainWindow.glo.gara;
                DT.Columns.Add("Campo", typeof(int));
                // The lowercase key still finds the Campo column because DataTable column lookup
                // falls back to a case-insensitive match.
                DT.Rows[0]["campo"] = campo;
                DT.Columns.Add("Giorno", typeof(int));
                DT.Rows[0]["Giorno"] = giorno;
                DT.Columns.Add("Squadra", typeof(int));
                DT.Rows[0]["Squadra"] = ns;
                DT.Columns.Add("Descrizione", typeof(string));
                DT.Rows[0]["Descrizione"] = tTrofeo.Text;
                DT.Columns.Add("Serie", typeof(string));
                DT.Rows[0]["Serie"] = tSerie.Text;
                DT.Columns.Add("NComponenti", typeof(int));
                DT.Rows[0]["NComponenti"] = componentiBatteria;
                DT.Columns.Add("PiattelliSerie", typeof(int));
                DT.Rows[0]["PiattelliSerie"] = MainWindow.glo.piattelliSerie;
                DT.Columns.Add("Progressivo", typeof(int));
                DT.Columns.Add("Reiscrizione", typeof(string));
                DT.Columns.Add("Posizione", typeof(int));
                DT.Columns.Add("Pettorale", typeof(int));
                DT.Columns.Add("Buoni", typeof(int));
                DT.Columns.Add("Zeri", typeof(int));
                DT.Columns.Add("Piattelli", typeof(string));
                DT.Columns.Add("Piattelli2", typeof(string));

                // k counts output rows and advances only for filled slots, so rows stay contiguous
                // while Posizione keeps the slot number. E.g. filled slots at indexes 0 and 2 give
                // rows 0 and 1 with Posizione 1 and 3.
                int k = -1;
                for (int i = 0; i < componentiBatteria; i++)
                {
                    ip = 0;
                    // A slot counts as filled when its lIsc label parses to a positive
                    // progressivo.
                    xBool = int.TryParse(lIsc[i].Content.ToString(), out ip);
                    if (ip > 0)
                    {
                        k++;
                        if (k > 0) DT.Rows.Add();
                        buo = 0;
                        zer = 0;
                        totalebuoni = 0;
                        guadagnatore = 0;
                        // The bib comes from the lPettorale label and is 0 when it is not numeric.
                        xBool = int.TryParse(lPettorale[i].Content.ToString(), out guadagnatore);
                        DT.Rows[k]["Posizione"] = (i + 1).ToString();
                        DT.Rows[k]["Pettorale"] = guadagnatore;
                        DT.Rows[k]["Progressivo"] = ip;
                        DT.Rows[k]["Reiscrizione"] = lRei[i].Content;
                        strp = ""; strp2 = "";
                        //Memorizzazione della TOTALITA' dei piattelli
                        if (tSerie.Text == "A" | tSerie.Text == "B" | tSerie.Text == "Q" | tSerie.Text == "U" | tSerie.Text == "X")
                        {
                            // For series A, B, Q, U and X the expected hit count is tTotBuoni,
                            // replaced by lTotale when that is positive. Cells are read only until
                            // that many hits are counted, and a blank cell counts as a hit stored
                            // as 1. E.g. buo 3 and cells 1, blank, 0, 1, 1 give Piattelli 1101 and
                            // Zeri 1, and the fifth cell is never read; with buo 0 the string
                            // stays empty.
                            int n = 0;
                            xBool = int.TryParse(tTotBuoni[i].Text.ToString(), out buo);
                            xBool = int.TryParse(lTotale[i].Content.ToString(), out totalebuoni);
                            if (totalebuoni > 0) buo = totalebuoni;
                            for (int j = 0; j < MainWindow.glo.piattelliSerie; j++)
                            {
                                if (n == buo) break;
                                if (lPiattello[j, i].Content.ToString().Trim() == "1") n = n + 1;
                                if (lPiattello[j, i].Content.ToString().Trim() == "0") zer++;
                                if (lPiattello[j, i].Content.ToString().Trim() == "")
                                {
                                    strp = strp + "1";
                                    n = n + 1;
                                }
                                else
                                {
                                    strp = strp + lPiattello[j, i].Content;
                                }
                            }

                        }
                        else
                        {
                            // For other series with ShootingData, each cell is worth three points.
                            // A 1 scores 3, a 2 scores 2 and adds one zero, and a 0 adds three
                            // zeros. Piattelli keeps hit or miss, and Piattelli2 marks any score
                            // as a hit. E.g. cells 1, 2, 0 give Piattelli 100, Piattelli2 110,
                            // Buoni 5 and Zeri 4. Without ShootingData the cells are copied as
                            // they are and only 1 and 0 are counted.
                            for (int j = 0; j < MainWindow.glo.piattelliSerie; j++)
                            {
                                if (MainWindow.glo.ShootingData)
                                {
                                    if (lPiattello[j, i].Content.ToString() == "1") { strp += "1"; strp2 += "1"; buo += 3; }
                                    if (lPiattello[j, i].Content.ToString() == "2") { strp += "0"; strp2 += "1"; buo += 2; zer++; }
                                    if (lPiattello[j, i].Content.ToString() == "0") { strp += "0"; strp2 += "0"; zer += 3; }
                                }
                                else
                                {
                                    strp = strp + lPiattello[j, i].Content;
                                    if (lPiattello[j, i].Content.ToString() == "1") buo++;
                                    if (lPiattello[j, i].Content.ToString() == "0") zer++;
                                }
                            }
                        }
                        DT.Rows[k]["Buoni"] = buo;
                        DT.Rows[k]["Zeri"] = zer;
                        DT.Rows[k]["Piattelli"] = strp;
                        DT.Rows[k]["Piattelli2"] = strp2;
                    }
                }
                // The controller stores the header and every shooter row from this single table.
                xBool = MainWindow._controller._06C012_ScriviRisultati(DT);

                if (xBool)
                {
                    MessageBox.Show("Memorizzazione completata");
                    string strerr = "";
                    if (MainWindow.glo.centralinaAttiva)
                    {
                        // With the EP centralina active, the saved squad and series are sent to
                        // it.
                        if (MainWindow.glo.centralinaInUso == "EP") multipull.inviaRisultatoMultipull(MainWindow.glo.idgara, MainWindow.glo.gara, MainWindow.glo.giorniDiGara, ns, tSerie.Text, ref strerr);
                    }
                    // The series is captured before the clearing calls so the trophy check does
                    // not depend on what they leave in tSerie.
                    string serie = tSerie.Text;
                    _01_ClearRisultati();
                    tTrofeo.Text = "";
                    tSquadra.Text = "";
                    // After a trophy series the trophy lists are reloaded and the first tab is
                    // shown, skipping the focus on tSquadra.
                    if (serie == "T")
                    {
                        _01_2_listaTrofei();
                        _70_CaricaListaTrofei();
                        tab.SelectedIndex = 0;
                        return;
                    }
                    tSquadra.Focus();
                }

            }
            catch (System.IO.IOException m)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_01_ScriviRisultati", m.Message);
            }
        }
        /// <summary>
        /// Saves a squad's results from two grids. In DGmabNomi each row gives a shooter's Pro,
        /// Pett, Pos and Rei, and the same row index in DGmabRis gives that shooter's cells, one
        /// per column. Unlike _01_ScriviRisultati, an unknown field stops the save.
        /// </summary>
        private void _01_ScriviRisultatiMab()
        {
            string strpMab = "";
            try
            {
                int ns = 0, ip = 0, buo = 0, zer = 0, totalebuoni = 0, campo = 0, guadagnatore = 0, giorno=1, punti=0;
                xBool = int.TryParse(tSquadraMab.Text.ToString(), out ns);
                if (ns == 0)
                {
                    MessageBox.Show("Numero Squadra Non Inserito o Squadra non Creata");
                    return;
                }
                lCopiaSquadraMab.Content = tSquadraMab.Text;
                campo = MainWindow._controller.campoInt(MainWindow.glo.idgara, tCampoMab.Text.ToString());
                if(campo == 0) { MessageBox.Show("Campo non previsto nella gara"); return; }
                xBool = int.TryParse(tGiornoMab.Text.ToString(), out giorno);
                if (giorno < 1) giorno = 1;
                DataTable DT = new DataTable();
                DT.Rows.Add();
                DT.Columns.Add("IdGara", typeof(int));
                DT.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                DT.Columns.Add("Anno", typeof(int));
                DT.Rows[0]["Anno"] = lAnno.Content;
                DT.Columns.Add("Gara", typeof(int));
                DT.Rows[0]["Gara"] = MainWindow.glo.gara;
                DT.Columns.Add("Campo", typeof(int));
                DT.Rows[0]["campo"] = campo;
                DT.Columns.Add("Giorno", typeof(int));
                DT.Rows[0]["Giorno"] = giorno;
                DT.Columns.Add("Squadra", typeof(int));
                DT.Rows[0]["Squadra"] = ns;
                DT.Columns.Add("Descrizione", typeof(string));
                DT.Rows[0]["Descrizione"] = "";
                DT.Columns.Add("Serie", typeof(string));
                DT.Rows[0]["Serie"] = tSerieMab.Text;
                DT.Columns.Add("NComponenti", typeof(int));
                DT.Rows[0]["NComponenti"] = componentiBatteria;
                DT.Columns.Add("PiattelliSerie", typeof(int));
                DT.Rows[0]["PiattelliSerie"] = MainWindow.glo.piattelliSerie;
                DT.Columns.Add("Progressivo", typeof(int));
                DT.Columns.Add("Reiscrizione", typeof(string));
                DT.Columns.Add("Posizione", typeof(int));
                DT.Columns.Add("Pettorale", typeof(int));
                DT.Columns.Add("Buoni", typeof(int));
                DT.Columns.Add("Zeri", typeof(int));
                DT.Columns.Add("Piattelli", typeof(string));
                DT.Columns.Add("Piattelli2", typeof(string));

                int k = -1;

                DataTable DT1 = ConvertDataGridToDataTable(DGmabNomi);
                DataTable DT2 = ConvertDataGridToDataTable(DGmabRis);
                // Rows of the two grids pair by index, so DGmabRis needs at least as many rows as
                // DGmabNomi.
                for (int i = 0; i < DT1.Rows.Count; i++)
                {
                    ip = 0;
                    xBool = int.TryParse(DT1.Rows[i]["Pro"].ToString(), out ip);
                    if (ip > 0)
                    {
                        k++;
                        if (k > 0) DT.Rows.Add();
                        buo = 0;
                        zer = 0;
                        totalebuoni = 0;
                        punti = 0;
                        // punti first carries the Pett value into Pettorale and is reset for each
                        // cell below.
                        xBool = int.TryParse(DT1.Rows[i]["Pett"].ToString(), out punti);
                        // The Pos column becomes Posizione here, whereas the regular form uses the
                        // slot number.
                        xBool = int.TryParse(DT1.Rows[i]["Pos"].ToString(), out guadagnatore);
                        DT.Rows[k]["Posizione"] = guadagnatore;
                        DT.Rows[k]["Pettorale"] = punti;
                        DT.Rows[k]["Progressivo"] = ip;
                        DT.Rows[k]["Reiscrizione"] = DT1.Rows[i]["Rei"].ToString();
                        strpMab = "";
                        // Each cell is trimmed and cut to its first character, and a blank becomes
                        // a space, so every column adds exactly one character. A positive digit
                        // adds its value to Buoni; anything else counts one zero. E.g. cells 2, 0,
                        // blank, 15 give Piattelli "20 1", Buoni 3 and Zeri 2.
                        for (int j = 0; j < DT2.Columns.Count; j++)
                        {
                            string strLi = DT2.Rows[i][j].ToString().Trim();
                            if (strLi.Length > 1) strLi = strLi.Substring(0, 1);
                            if (strLi.Length == 0) strLi = " ";
                            strpMab = strpMab + strLi;

                            punti = 0;
                            xBool = int.TryParse(strLi, out punti);
                            if (punti > 0) buo += punti; else zer++;

                        }
                        DT.Rows[k]["Buoni"] = buo;
                        DT.Rows[k]["Zeri"] = zer;
                        // Piattelli2 is not filled in this form and stays DBNull.
                        DT.Rows[k]["Piattelli"] = strpMab;
                    }
                }
                xBool = MainWindow._controller._06C012_ScriviRisultati(DT);

                if (xBool)
                {
                    MessageBox.Show("Memorizzazione completata");
                    string strerr = "";
                    if (MainWindow.glo.centralinaAttiva)
                    {
                        if (MainWindow.glo.centralinaInUso == "EP") multipull.inviaRisultatoMultipull(MainWindow.glo.idgara, MainWindow.glo.gara, MainWindow.glo.giorniDiGara, ns, tSerie.Text, ref strerr);
                    }
                    // The field, time and day boxes are cleared and the grids hidden, ready for
                    // the next squad number.
                    _01_ClearRisultatiMab();
                    tSquadraMab.Text = "";
                    tSquadraMab.Focus();
                }

            }
            catch (System.IO.IOException m)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_01_ScriviRisultatiMab", m.Message);
            }
        }
        /// <summary>
        /// Empties the field, time and day boxes and hides the four Mab grids;
        /// _01_ScriviRisultatiMab clears the squad box itself.
        /// </summary>
        private void _01_ClearRisultatiMab()
        {
            try
            {
                tCampoMab.Text = "";
                tOrarioMab.Text = "";
                tGiornoMab.Text = "";
                DGmabNomi.Visibility = Visibility.Hidden;
                DGmabRis.Visibility = Visibility.Hidden;
                DGmabTot.Visibility = Visibility.Hidden;
                DGTutti1.Visibility = Visibility.Hidden;
            }
            catch (System.IO.IOException m)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_01_ClearRisultatiMab", m.Message);
            }
        }
        /// <summary>
        /// Deletes a regular squad after a Yes/No confirmation. A one-row key table (race, day,
        /// squad, series) is sent to _06C013_EliminaRisultati.
        /// </summary>
        private void _01_EliminaRisultati()
        {
            try
            {
                string strd = "";
                int ns = 0;
                int giorno = 1;

                xBool = int.TryParse(tSquadra.Text.ToString(), out ns);
                if (ns == 0)
                {
                    MessageBox.Show("Numero Squadra Non Inserito");
                    return;
                }
                lCopiaSquadra.Content = tSquadra.Text;
                if (tSerie.Text == "A") strd = "SHOOT-IN";
                if (tSerie.Text == "B") strd = "SHOOT-OFF";
                if (tSerie.Text == "F") strd = "FINALE";
                if (tSerie.Text == "I") strd = "ISSF";
                MessageBoxResult result = MessageBox.Show("Vuoi ELIMINARE tutte la squadra " + tSquadra.Text + ", serie " + strd + "?", "ELIMINA " + strd, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No) return;
                // The day follows the same fallback to 1 as when saving, so deletion targets the
                // same day key.
                xBool = int.TryParse(tGiorno.Text.ToString(), out giorno);
                if (giorno < 1) giorno = 1;

                DataTable DT = new DataTable();
                DT.Rows.Add();
                DT.Columns.Add("IdGara", typeof(int));
                DT.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                DT.Columns.Add("Giorno", typeof(int));
                DT.Rows[0]["Giorno"] = giorno;
                DT.Columns.Add("Squadra", typeof(int));
                DT.Rows[0]["Squadra"] = ns;
                DT.Columns.Add("Serie", typeof(string));
                DT.Rows[0]["Serie"] = tSerie.Text;

                xBool = MainWindow._controller._06C013_EliminaRisultati(DT);

                if (xBool)
                {
                    MessageBox.Show("La squadra è stata eliminata");
                    string strerr = "";
                    if (MainWindow.glo.centralinaAttiva)
                    {
                        // After deletion the EP centralina is called with the squad and series
                        // through the same call used after saving.
                        if (MainWindow.glo.centralinaInUso == "EP") multipull.inviaRisultatoMultipull(MainWindow.glo.idgara, MainWindow.glo.gara, MainWindow.glo.giorniDiGara, ns, tSerie.Text, ref strerr);
                    }
                    _01_ClearRisultati();
                    tSquadra.Text = "";
                    tSquadra.Focus();
                }



            }
            catch (System.IO.IOException m)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_01_ScriviRisultati", m.Message);
            }
        }
        /// <summary>
        /// Saves an ISSF squad from the second label block, with positions read from dgISSF. It
        /// then runs advancement: _06C041_AvanzamentoISSF_MixedTeam when tipoBatteria is X,
        /// _06C041_AvanzamentoISSF_NEW otherwise. Finally it refreshes the ISSF grid.
        /// </summary>
        private void _047_ScriviRisultatiISSF()
        {
            try
            {
                int ns = 0, ip = 0, buo = 0, zer = 0, totalebuoni = 0, campo = 0, giorno = 1, guadagnatore = 0, posizione=0;
                string strp = "";
                int piattelliSerie = MainWindow.glo.piattelliSerie;
                // The piattelli box overrides the global count. If it is not a number, the
                // global count is kept.
                xBool = int.TryParse(tPiattelli.Text, out piattelliSerie);
                if (!xBool) piattelliSerie = MainWindow.glo.piattelliSerie;
                xBool = int.TryParse(tSquadraISSF.Text.ToString(), out ns);
                if (ns == 0)
                {
                    MessageBox.Show("Numero Squadra Non Inserito");
                    return;
                }
                // The field is parsed as a plain number rather than resolved through campoInt; a
                // non-number gives 0.
                xBool = int.TryParse(tCampoISSF.Text.ToString(), out campo);
                // The day is taken from glo.giorniDiGara, not from a form box, with a minimum of
                // 1.
                giorno = MainWindow.glo.giorniDiGara;
                if (giorno < 1) giorno = 1;

                // Grid row r supplies Pos for ISSF slot MaxComponentiBatteria + r, so dgISSF needs
                // at least componentiBatteria rows.
                DataTable DT1 = ConvertDataGridToDataTable(dgISSF);
                DataTable DT = new DataTable();
                DT.Rows.Add();
                DT.Columns.Add("IdGara", typeof(int));
                DT.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                DT.Columns.Add("Anno", typeof(int));
                DT.Rows[0]["Anno"] = lAnno.Content;
                DT.Columns.Add("Gara", typeof(int));
                DT.Rows[0]["Gara"] = MainWindow.glo.gara;
                DT.Columns.Add("Campo", typeof(int));
                DT.Rows[0]["campo"] = campo;
                DT.Columns.Add("Giorno", typeof(int));
                DT.Rows[0]["Giorno"] = giorno;
                DT.Columns.Add("Squadra", typeof(int));
                DT.Rows[0]["Squadra"] = ns;
                DT.Columns.Add("Serie", typeof(string));
                DT.Rows[0]["Serie"] = tIdentificativo.Text + tSerieISSF.Text;
                DT.Columns.Add("Descrizione", typeof(string));
                DT.Rows[0]["Descrizione"] = "";
                DT.Columns.Add("NComponenti", typeof(int));
                DT.Rows[0]["NComponenti"] = componentiBatteria;
                DT.Columns.Add("PiattelliSerie", typeof(int));
                DT.Rows[0]["PiattelliSerie"] = piattelliSerie;
                DT.Columns.Add("Progressivo", typeof(int));
                DT.Columns.Add("Reiscrizione", typeof(string));
                DT.Columns.Add("Posizione", typeof(int));
                DT.Columns.Add("Pettorale", typeof(int));
                DT.Columns.Add("Buoni", typeof(int));
                DT.Columns.Add("Zeri", typeof(int));
                DT.Columns.Add("Piattelli", typeof(string));
                DT.Columns.Add("Piattelli2", typeof(string));
                int k;
                // A row is added for every slot after the first, filled or not, so row k always
                // matches slot MaxComponentiBatteria + k. An empty slot leaves its row without
                // shooter data.
                for (int i = MaxComponentiBatteria; i < MaxComponentiBatteria + componentiBatteria; i++)
                {
                    ip = 0;
                    xBool = int.TryParse(lIsc[i].Content.ToString(), out ip);
                    posizione = 0;
                    xBool = int.TryParse(DT1.Rows[i - MaxComponentiBatteria]["Pos"].ToString(), out posizione);
                    if (i > MaxComponentiBatteria) DT.Rows.Add();
                    if (ip > 0)
                    {
                        k = i - MaxComponentiBatteria;

                        buo = 0;
                        zer = 0;
                        totalebuoni = 0;
                        guadagnatore = 0;
                        
                        // Pettorale is the 1-based slot within the ISSF block, e.g. slot
                        // MaxComponentiBatteria + 2 gives 3.
                        guadagnatore = i - MaxComponentiBatteria + 1;
                        DT.Rows[k]["Posizione"] = posizione;
                        DT.Rows[k]["Pettorale"] = guadagnatore;
                        DT.Rows[k]["Progressivo"] = ip;
                        DT.Rows[k]["Reiscrizione"] = lRei[i].Content;
                        strp = "";
                        //Memorizzazione della TOTALITA' dei piattelli
                        for (int j = 0; j < piattelliSerie; j++)
                        {
                            // Cells are copied as they are for piattelliSerie cells; 1 counts as a
                            // hit, 0 as a zero, and other values enter the string uncounted.
                            strp = strp + lPiattello[j, i].Content;
                            if (lPiattello[j, i].Content.ToString() == "1") buo++;
                            if (lPiattello[j, i].Content.ToString() == "0") zer++;
                        }
                        DT.Rows[k]["Buoni"] = buo;
                        DT.Rows[k]["Zeri"] = zer;
                        DT.Rows[k]["Piattelli"] = strp;
                    }
                }
                xBool = MainWindow._controller._06C012_ScriviRisultati(DT);
                
                if (xBool)
                {
                    // X batteries use the mixed-team advancement, and all others use the general
                    // ISSF advancement.
                    if (tipoBatteria == "X")
                    {
                        xBool = MainWindow._controller._06C041_AvanzamentoISSF_MixedTeam(DT);
                    }
                    else
                    {
                        xBool = MainWindow._controller._06C041_AvanzamentoISSF_NEW(DT);
                    }
                    /* Questa è la parte che scrive i risultati sulla centralina
                     */
                    string strerr = "";
                    if (MainWindow.glo.centralinaAttiva)
                    {
                        if (MainWindow.glo.centralinaInUso == "EP") multipull.inviaRisultatoMultipull(MainWindow.glo.idgara, MainWindow.glo.gara, MainWindow.glo.giorniDiGara, ns, tSerie.Text, ref strerr);
                    }
                    _01_ClearRisultati();
                    // The grid is converted again after the save so _049_AggiornaDTISSF works on
                    // its current contents.
                    DataTable DT2 = ConvertDataGridToDataTable(dgISSF);
                    _049_AggiornaDTISSF(DT2);
                    tSquadra.Focus();
                }

            }
            catch (System.IO.IOException m)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_047_ScriviRisultatiISSF", m.Message);
            }
        }
        /// <summary>
        /// Collects shooters whose Class is 1 in a classification table ordered like the ISSF
        /// slots. When more than one has it, the page switches to series B shoot-off mode and loads
        /// them into the first slots of the regular block. It then opens tab 1 with focus on
        /// tCampo; with one or none nothing changes.
        /// </summary>
        private void _048_proponeShootOffISSF(DataTable DT)
        {
            try
            {
                int[] vett=new int[componentiBatteria];
                string[] vetts = new string[componentiBatteria];
                string[] vetta = new string[componentiBatteria];
                // j counts the Class 1 rows and is the next free index in the three arrays.
                int j = 0, ik=0;
                for (int i = 0; i < DT.Rows.Count; i++)
                {
                    ik = 0;
                    xBool = int.TryParse(DT.Rows[i]["Class"].ToString(), out ik);


                    if(ik == 1)
                    {
                        j = j + 1;
                        // Row i of DT is read against ISSF slot MaxComponentiBatteria + i, so DT
                        // must be in slot order.
                        vett[j-1] = Convert.ToInt32(lIsc[MaxComponentiBatteria + i].Content);
                        vetts[j-1] = lRei[MaxComponentiBatteria + i].Content.ToString();
                        vetta[j-1] = DT.Rows[i]["Nominativo"].ToString();
                    }
                }
                if (j > 1)
                {
                    // Series B is set both on the page and in MainWindow.opzioneselezionata, with
                    // group 0, so later steps treat the battery as a shoot-off.
                    tipoBatteria = "B";
                    labelTrofeo.Visibility = Visibility.Hidden;
                    tTrofeo.Visibility = Visibility.Hidden;
                    _01_ricalcolaControlli(tipoBatteria);
                    lMessaggioRis.Content = "SPAREGGIO DOPO FINALE";
                    MainWindow.opzioneselezionata = "B";
                    MainWindow.grupposelezionato = 0;
                    lHelp.Content = "Immettere i tiratori con il pulsante <ricerca>, quindi scrivere campo, orario e creare la squadra. Poi basta mettere il numero di buoni e premere <invio> ";
                    lHelp2.Content = "Per leggere e/o modificare uno shootoff già creato, andare nella maschera INSERISCI/MODIFICA RISULTATI ed inserire serie=B";
                    // Only slots 0 to j-1 are overwritten; later slots of the regular block keep
                    // their previous contents.
                    for (int k = 0; k < j; k++)
                    {
                        lNome[k].Content = vetta[k];
                        lIsc[k].Content = vett[k];
                        lRei[k].Content = vetts[k];
                    }
                    tCampo.Focus();
                    System.Windows.Input.Keyboard.Focus(tCampo);
                    tab.SelectedIndex = 1;
                }
            }
            catch (System.IO.IOException m)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "Risultati", "_048_proponeShootOffISSF", m.Message);
            }
        }
    }
}
