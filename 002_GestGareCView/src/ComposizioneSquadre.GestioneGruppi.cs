/*
 * Lists a race's team groups with shooter totals, loads one group into the editing controls and
 * the category/qualification grid, saves it through the controller, starts a new group, and
 * empties the per-shooter entry slots. State passes between methods through page controls.
 * Selection lives in dgCatGruppi cell backgrounds: Blue marks cells chosen for the current group
 * and LightCyan marks cells returned for other groups. Labels such as lGruppo, lTotGruppo and
 * lImpegnare hand values from the loading code to the saving code. _007_LeggiGruppoSquadre fills
 * these and totals the shooters, _008_ScriviGruppoSquadre refuses to save unless lImpegnare is 0,
 * and a successful save reloads the group list. Most failures are caught and logged through
 * _99_ScriviErrore with a method label.
 */
using GestGareC_Controller;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using static GestGareC_Controller.DataController;
using Clipboard = System.Windows.Clipboard;
using DataGridCell = System.Windows.Controls.DataGridCell;
using MessageBox = System.Windows.MessageBox;
using Style = System.Windows.Style;
using TextBox = System.Windows.Controls.TextBox;

namespace GestGareC_View
{
    public partial class ComposizioneSquadre : System.Windows.Controls.Page
    {
        /// <summary>
        /// Fills two grids for the current race: dgGruppi with the raw group list, and
        /// dgGruppiSorteggio with a per-group summary plus shooter and squad totals. It then shows
        /// the race's enrolment count beside the summed group shooters.
        /// </summary>
        private void _003_ListaGruppi()
        {
            try
            {
                // If the day label is not numeric or holds 0, Giorno comes out 0 and falls back to
                // day 1.
                xBool=int.TryParse(lGiornoSort.Content.ToString(), out int Giorno);
                if (Giorno == 0) Giorno = 1;

                // prima query

                string ssql="SELECT Gruppo, Descrizione, Squadra_Iniziale 'Da squadra' FROM GRUPPISQUADRE WHERE IDGARA="+MainWindow.glo.idgara.ToString()+ " ORDER BY GRUPPO";

                // EseguiQuery's result is read through Rows without a null check, so the code
                // relies on it returning a table even when there are no rows.
                DataTable dt = MainWindow._controller.EseguiQuery(ssql);
                if (dt.Rows.Count > 0)
                {
                    dgGruppi.ItemsSource = dt.DefaultView;
                    dgGruppi.Visibility = Visibility.Visible;
                }
                else
                {
                    // With no groups stored, day 1 composition is flagged as not done in TRACKING.
                    // An existing row is updated; otherwise a row is created.
                    dgGruppi.ItemsSource=null;
                    ssql = "SELECT * FROM TRACKING WHERE IDGARA=" + MainWindow.glo.idgara.ToString()+ " AND GIORNO=1";
                    DataTable dtT = MainWindow._controller.EseguiQuery(ssql);
                    if (dtT.Rows.Count > 0)
                    {
                        ssql = "UPDATE TRACKING SET COMPOSIZIONE_SQUADRE=0 WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=1";
                        MainWindow._controller.EseguiQueryGenerica(ssql);
                    }
                    else
                    {
                        // The new tracking row is for day 1 and starts with composition, draw and
                        // shooting-order flags all at 0.
                        ssql = "INSERT INTO TRACKING (ANNO, GARA, GIORNO, COMPOSIZIONE_SQUADRE, SORTEGGIO, ORDINE_TIRO, IDGARA) VALUES (";
                        ssql = ssql + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", 1, 0, 0, 0, " + MainWindow.glo.idgara.ToString() + " )";
                        MainWindow._controller.EseguiQueryGenerica(ssql);
                    }
                    
                }

                // seconda query

                DataTable dtnew = new DataTable();
                // Every column is string-typed because the table is only for display. Tiratori and
                // n° Squadre come from the per-group detail sum below; the other columns are
                // copied from GRUPPISQUADRE.
                dtnew.Columns.Add("Gruppo", typeof(string));  // 0
                dtnew.Columns.Add("Descrizione", typeof(string));  // 1
                dtnew.Columns.Add("Tiratori", typeof(string));  // 2
                dtnew.Columns.Add("da Squadra", typeof(string));  // 3
                dtnew.Columns.Add("da Pett", typeof(string));  // 4
                dtnew.Columns.Add("MatPom", typeof(string));  // 5
                dtnew.Columns.Add("2* Giorno", typeof(string)); // 6
                dtnew.Columns.Add("n° Squadre", typeof(string));// 7


                // prende i dati dalla tabella GRUPPISQUADRE
                ssql = "SELECT GRUPPISQUADRE.Gruppo, GRUPPISQUADRE.Descrizione, GRUPPISQUADRE.Squadra_Iniziale 'da Squadra', GRUPPISQUADRE.Pettorale_Iniziale 'da Pettorale', GRUPPISQUADRE.MATPOM 'MatPom', GRUPPISQUADRE.ISC2GIORNO '2* Giorno'  ";
                ssql = ssql + " FROM GRUPPISQUADRE WHERE IDGARA=" + MainWindow.glo.idgara.ToString();
                // The day filter applies only when second-day enrolment is enabled. Day 1 shows
                // groups with ISC2GIORNO=0, day 2 shows those with ISC2GIORNO=1, and any other day
                // adds no filter.
                if (MainWindow.glo.Isc_2Giorno)
                {
                    if (Giorno == 1) ssql = ssql + " AND GRUPPISQUADRE.ISC2GIORNO=0 ";
                    if (Giorno == 2) ssql = ssql + " AND GRUPPISQUADRE.ISC2GIORNO=1 ";
                }
                ssql += " ORDER BY GRUPPO";
                DataTable dtnewT =MainWindow._controller.EseguiQuery(ssql);
                int tTir=0;
                int nSqu=0;
                if (dtnewT.Rows.Count>0)
                {
                    for (int i = 0; i < dtnewT.Rows.Count; i++)
                    {
                        // dtnew starts empty and gains one row per source row, so index i
                        // addresses the same group in both tables.
                        dtnew.Rows.Add();
                        dtnew.Rows[i]["Gruppo"] = dtnewT.Rows[i]["Gruppo"];
                        dtnew.Rows[i]["Descrizione"] = dtnewT.Rows[i]["Descrizione"];                      
                        // DataTable column lookup falls back to a case-insensitive match, so "da
                        // squadra" and "Da Pett" resolve to the columns declared as "da Squadra"
                        // and "da Pett".
                        dtnew.Rows[i]["da squadra"] = dtnewT.Rows[i]["da squadra"];
                        dtnew.Rows[i]["Da Pett"] = dtnewT.Rows[i]["da Pettorale"];
                        dtnew.Rows[i]["MatPom"] = dtnewT.Rows[i]["MatPom"];
                        dtnew.Rows[i]["2* Giorno"] = dtnewT.Rows[i]["2* Giorno"];
                        // leggo il totale per questo gruppo + il N° squadre
                        ssql = "SELECT SUM(N_Squadre * N_Componenti) 'Tiratori', SUM(N_SQUADRE) 'Squadre' FROM GRUPPISQUADRE, GRUPPISQUADRE_DETT  WHERE GRUPPISQUADRE.ID=GRUPPISQUADRE_DETT.IDGRUPPISQUADRE  AND IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GRUPPO=" + dtnewT.Rows[i]["Gruppo"]?.ToString();
                        
                        // The SUM aggregate yields one row even when the group has no detail rows.
                        // Example: details of 2 squads × 6 and 1 squad × 5 give Tiratori 17 and
                        // Squadre 3.
                        DataTable dt1 =MainWindow._controller.EseguiQuery(ssql);
                        if (dt1.Rows.Count>0)
                        {
                            dtnew.Rows[i]["Tiratori"] = dt1.Rows[0]["Tiratori"];
                            dtnew.Rows[i]["n° Squadre"] = dt1.Rows[0]["Squadre"];
                            // With no detail rows, SUM returns NULL, so ToString gives "".
                            // TryParse then fails and adds 0 to the running total.
                            xBool = int.TryParse(dt1.Rows[0]["Tiratori"].ToString(), out int hTir);
                            tTir += hTir;
                        }                    
                    }
                }
                // Totals are only written when at least one group is listed; otherwise lTotTir and
                // lTotTir2 keep their previous values.
                if (dtnew.Rows.Count>0)
                {
                    dgGruppiSorteggio.ItemsSource = dtnew.DefaultView;
                    dgGruppiSorteggio.Visibility = Visibility.Visible;
                    
                    // conta il totale
                    if (!MainWindow.glo.Isc_2Giorno)
                    {
                        // This count filters on the lIdProgramma label, not on glo.idgara as the
                        // group queries do.
                        ssql = "select count(*) from Iscrizioni where IdGara = " + lIdProgramma.Content?.ToString();
                    }
                    else
                    {
                        // Giorno-1 maps day 1 to GIORNOISC=0 and day 2 to GIORNOISC=1, matching
                        // the ISC2GIORNO filter above.
                        ssql = "select count(*) from Iscrizioni where IdGara = " + lIdProgramma.Content?.ToString() + " AND GIORNOISC=" + (Giorno-1).ToString();
                    }
                    DataTable dtq = MainWindow._controller.EseguiQuery(ssql);
                    if (dtq.Rows.Count > 0) nSqu = Convert.ToInt32(dtq.Rows[0][0]);
                    // lTotTir gets the enrolment count and lTotTir2 gets the shooters planned
                    // across the listed groups, so the two can be compared on screen.
                    lTotTir.Content=nSqu.ToString();
                    lTotTir2.Content = tTir.ToString();
                }                
            }
            catch (System.Exception ex)
            {
                // The error is logged under the label "_00_ListaGruppi".
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_ListaGruppi", ex.Message);
            }
        }

        /// <summary>
        /// Asks the controller for a suggested starting squad and bib number for the group and puts
        /// them in tPartenza and tPettorale. Both stay 0 if the controller leaves the ref values
        /// untouched.
        /// </summary>
        private void _00_CalcolaInizio(int gruppo)
        {
            try
            {
                int Iscritto=0; int Pettorale=0;
                xBool =MainWindow._controller._03C11_CalcolaInizioGruppo(idProgramma, gruppo, ref Iscritto, ref Pettorale);
                tPartenza.Text = Iscritto.ToString();
                tPettorale.Text = Pettorale.ToString();
            }
            catch (System.Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_CalcolaInizio", ex.Message);
            }
        }
    
        

        /// <summary>
        /// Paints onto dgCatGruppi, in LightCyan with the group number in blue, each
        /// category/qualification pair the controller returns in Modo 1 for this group.
        /// </summary>
        private void _004_ImpegnatiInGriglia(int gruppo)
        {
            try
            {
                DataTable iMattina = new DataTable();
                DataTable iPomeriggio = new DataTable();
                DataTable p = new DataTable();
                DataTable dtScopo = new DataTable();
                DataTable dtQualifiche = new DataTable();

                // The row is added before any column exists. Each column added later gives that
                // row a DBNull slot, which is then assigned.
                p.Rows.Add();
                p.Columns.Add("IdGara", typeof(Int32));
                // IdGara here comes from the lIdProgramma label, while _007_LeggiGruppoSquadre
                // sends glo.idgara.
                p.Rows[0]["IdGara"] = lIdProgramma.Content; 
                p.Columns.Add("Gruppo", typeof(Int32));
                p.Rows[0]["Gruppo"] = gruppo;
                p.Columns.Add("Modo", typeof(Int32));
                p.Rows[0]["Modo"] = 1; // Squadre

                int sGara=0;
                // In Modo 1 only the third ref table (dtScopo) is read here. It needs Categoria,
                // Qualifica and Gruppo columns.
                xBool =MainWindow._controller._03C01_LeggiGruppoSquadre(p, ref iMattina, ref iPomeriggio, ref dtScopo, ref dtQualifiche, ref sGara);
                if (dtScopo == null) return;
                string cat, qua;
                int gru = 0;
                string xQua;
                if (dtScopo.Rows.Count>0)
                {                   
                    for (int j = 0; j < dtScopo.Rows.Count; j++)
                    {
                        cat = dtScopo.Rows[j]["Categoria"].ToString();
                        qua = dtScopo.Rows[j]["Qualifica"].ToString();
                        gru= Convert.ToInt32(dtScopo.Rows[j]["Gruppo"]);
                        // Grid row 1 stands for the empty qualification and row i ≥ 2 for
                        // DTQualifiche row i-2. The loops use the page-level DTQualifiche and
                        // DTCategorie, not the locals filled by the controller. Example: with 3
                        // qualifications, i runs 1..4.
                        for (int i = 1; i < DTQualifiche.Rows.Count + 2; i++)
                        {
                            if (i == 1)
                            {
                                xQua= "";
                            }
                            else
                            {
                                xQua = DTQualifiche.Rows[i-2][1].ToString().Trim();
                            }
                            // cerca su riga
                            if (qua == xQua)
                            {
                                // ContainerFromIndex returns null for rows whose container has not
                                // been generated, for example when it is virtualised off screen,
                                // and such rows are skipped.
                                DataGridRow row = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(i);
                                if (row != null)
                                {
                                    // Grid column k (from 1) stands for DTCategorie row k-1. Every
                                    // matching column is painted, so a duplicate category name
                                    // marks more than one cell.
                                    for (int k=1;k<DTCategorie.Rows.Count+1;k++)
                                    {
                                        if (cat==DTCategorie.Rows[k-1][1].ToString().Trim())
                                        {
                                            DataGridCell cell = GetCellIndex(row, k);
                                            
                                            if (cell != null)
                                            {
                                                // LightCyan is not the Blue used as the selection
                                                // marker, so these cells are not counted or saved as
                                                // part of the current group.
                                                cell.Background = System.Windows.Media.Brushes.LightCyan;
                                                cell.Content = gru;
                                                cell.Foreground = System.Windows.Media.Brushes.Blue;
                                                cell.FontSize = 14;
                                                var style = new Style();
                                                style.Setters.Add(new Setter(TextBox.TextAlignmentProperty, TextAlignment.Center));
                                                cell.Style = style;
                                            }
                                        }
                                    }
                                    
                                }
                            }
                        }
                        
                    }
                }
            }
            catch (System.Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_ImpegnatiInGriglia", ex.Message);
            }
        }

        /// <summary>
        /// Counts enrolments for every cell marked Blue in dgCatGruppi and writes the sum to
        /// lTotGruppo. The count is filtered by morning/afternoon and by second-day enrolment when
        /// those race options are on.
        /// </summary>
        private void _00_TiratoriGruppo()  // lette il numero di tiratori selezionati per il gruppo
        {
            try
            {
                string cat, qua;
                int nTot = 0;
                string ssql;
                
                string PoM="";
                int M2G = -1;
                // controlla se scelto il pomeriggio
                if (MainWindow.glo.MatPom)
                {
                    // PoM stays "" when the race has no morning/afternoon split, and the MATPOM
                    // filter below is then left out.
                    PoM = "M";
                    if (rbPomeriggio.IsChecked == true) PoM = "P";
                }
                if (MainWindow.glo.Isc_2Giorno)
                {

                    // M2G stays -1 when second-day enrolment is off, and the GIORNOISC filter is
                    // then left out.
                    M2G = 0;
                    if (chIsc2g.IsChecked==true) M2G = 1;
                }
                
                // Row i ≥ 2 reads DTQualifiche row i-2, so the grid must not have more rows than
                // DTQualifiche.Rows.Count+2. Likewise its column count must not exceed
                // DTCategorie.Rows.Count+1; otherwise an index exception ends the method in the
                // catch, before lTotGruppo is set.
                for (int i = 1; i < dgCatGruppi.Items.Count; i++)
                {
                    if (i == 1)
                    {
                        qua = "";
                    }
                    else
                    {
                        qua = DTQualifiche.Rows[i - 2][1].ToString().Trim();
                    }

                    for (int j = 1; j < dgCatGruppi.Columns.Count; j++)
                    {
                        cat = DTCategorie.Rows[j-1][1].ToString().Trim();
                        DataGridRow row = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(i);
                        // row can be null for an ungenerated row container, and the cell lookup is
                        // then relied on to return null.
                        DataGridCell cell = GetCellIndex(row, j);
                        if (cell != null)
                        {
                            
                            // Brush does not overload ==, so this is a reference comparison. A
                            // cell counts as selected only if its Background was set to exactly
                            // Brushes.Blue.
                            if (cell.Background == System.Windows.Media.Brushes.Blue)  // selezionato
                            {
                                // cerca il totale iscritti per questa cat + qua
                                ssql = "select count(*) from Iscrizioni where IdGara=" + lIdProgramma.Content?.ToString();
                                // Single quotes in names are doubled so the values stay inside
                                // their SQL string literals.
                                ssql = ssql + " AND QUALIFICA='" + qua.Replace("'", "''") + "' AND CATEGORIA='" + cat.Replace("'", "''") + "' ";
                                if (PoM != "") ssql += " AND MATPOM='" + PoM + "' ";
                                if (M2G >= 0) ssql += " AND GIORNOISC=" + M2G.ToString();
                                DataTable dt = MainWindow._controller.EseguiQuery(ssql);
                                if (dt.Rows.Count > 0)
                                {
                                    nTot += Convert.ToInt32(dt.Rows[0][0]);
                                }
                            }
                        }
                    }
                }
                // An int is stored here. _007_LeggiGruppoSquadre reads it back with
                // Convert.ToInt32 and _008_ScriviGruppoSquadre reads it with int.TryParse.
                lTotGruppo.Content = nTot;
                _00_updateGruppi();
            }
            catch (System.Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_TiratoriGruppo", ex.Message);
            }
        }

        /// <summary>
        /// Loads one stored group into the editing controls and marks its category/qualification
        /// cells Blue. It then fills the per-day series grid, recomputes the shooter total and sets
        /// lImpegnare, the shooters still to allocate. It returns false only when an exception is
        /// caught.
        /// </summary>
        private bool _007_LeggiGruppoSquadre(int gruppo) // legge il gruppo scelto nella griglia
        {
            try
            {
                DataTable dt_GruppoSquadre = new DataTable();
                DataTable Ingr = new DataTable();
                DataTable dtScopo = new DataTable();
                DataTable dtSerie = new DataTable();
                DataTable dtQualifiche = new DataTable();

                int xModo=0;  // totalizzazione categorie x squadre

                // Clearing first ensures marks and fields from a previously loaded group do not
                // carry over.
                _005_ClearGruppi();
                lGruppo.Content = gruppo;

                Ingr.Rows.Add();
                Ingr.Columns.Add("IdGara", typeof(Int32));
                Ingr.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                Ingr.Columns.Add("Gruppo", typeof(Int32));
                Ingr.Rows[0]["Gruppo"] = gruppo;
                Ingr.Columns.Add("Modo", typeof(Int32));
                Ingr.Rows[0]["Modo"] = 0; // Squadre

                // In Modo 0 the ref tables are, in order: the group header row, the table bound to
                // dgSqu, the selected category/qualification pairs, and the per-day series. xModo
                // receives the count later subtracted from the shooter total.
                xBool=MainWindow._controller._03C01_LeggiGruppoSquadre(Ingr, ref dt_GruppoSquadre, ref dtQualifiche, ref dtScopo, ref dtSerie, ref xModo);

                string cat, qua, xQua;

                if (dt_GruppoSquadre.Rows.Count>0)
                {
                    // The second returned table feeds dgSqu. _008_ScriviGruppoSquadre reads that
                    // grid back when saving.
                    dgSqu.ItemsSource=dtQualifiche.DefaultView;
                    
                    tDescrizione.Text=dt_GruppoSquadre.Rows[0]["Descrizione"].ToString();
                    tPartenza.Text = dt_GruppoSquadre.Rows[0]["Squadra_Iniziale"].ToString();
                    tPettorale.Text = dt_GruppoSquadre.Rows[0]["Pettorale_Iniziale"].ToString();
                    // Any MatPom value other than "P", including empty, selects the morning
                    // option.
                    if (dt_GruppoSquadre.Rows[0]["MatPom"].ToString()=="P")
                    {
                        rbPomeriggio.IsChecked = true;
                    }
                    else
                    {
                        rbMattino.IsChecked= true;
                    }
                    // Only the text "1" ticks the second-day box; any other value clears it.
                    if (dt_GruppoSquadre.Rows[0]["Isc2Giorno"].ToString()=="1")
                    {
                        chIsc2g.IsChecked = true;
                    }
                    else
                    {
                        chIsc2g.IsChecked = false;
                    }
                }   
                else
                {
                    // azzera il tracking
                    string ssql = "SELECT * FROM TRACKING WHERE IDGARA=" + MainWindow.glo.idgara.ToString()+ " AND GIORNO=1";
                    // An unknown group resets day 1 composition tracking the same way
                    // _003_ListaGruppi does.
                    DataTable dtT = MainWindow._controller.EseguiQuery(ssql);
                    if (dtT.Rows.Count > 0)
                    {
                        ssql = "UPDATE TRACKING SET COMPOSIZIONE_SQUADRE=0 WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=1";
                        MainWindow._controller.EseguiQueryGenerica(ssql);
                    }
                    else
                    {
                        ssql = "INSERT INTO TRACKING (ANNO, GARA, GIORNO, COMPOSIZIONE_SQUADRE, SORTEGGIO, ORDINE_TIRO, IDGARA) VALUES (";
                        ssql = ssql + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", 1, 0, 0, 0, " + MainWindow.glo.idgara.ToString() + " )";
                        MainWindow._controller.EseguiQueryGenerica(ssql);
                    }
                }

                // griglia per selezione cat + qua
                if (dtScopo.Rows.Count>0)
                {
                    // colora i selezionati
                    for (int j = 0; j < dtScopo.Rows.Count; j++)
                    {

                        cat = dtScopo.Rows[j]["Categoria"].ToString();
                        qua = dtScopo.Rows[j]["Qualifica"].ToString();
                        for (int i = 1; i < DTQualifiche.Rows.Count + 2; i++)
                        {
                            if (i == 1)
                            {
                                xQua = "";
                            }
                            else
                            {
                                xQua = DTQualifiche.Rows[i - 2][1].ToString().Trim();
                            }

                            // cerca su riga
                            if (qua == xQua)
                            {
                                DataGridRow row = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(i); // qualifica
                                if (row != null)
                                {
                                    for (int k = 1; k < DTCategorie.Rows.Count+1; k++)
                                    {
                                        if (cat == DTCategorie.Rows[k - 1][1].ToString().Trim())
                                        {
                                            DataGridCell cell = GetCellIndex(row, k);

                                            if (cell != null)
                                            {
                                                // Brushes.Blue is the selection marker that
                                                // _00_TiratoriGruppo and _008_ScriviGruppoSquadre
                                                // test for by reference.
                                                cell.Background = System.Windows.Media.Brushes.Blue;
                                                cell.Content = gruppo;
                                                cell.Foreground = System.Windows.Media.Brushes.White;
                                                cell.FontSize = 14;
                                                cell.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                int sqN = 0;
                DataTable dt = new DataTable();
                // One column per race day. dtSerie row i fills column i, so more series rows than
                // race days raises an exception and the method returns false.
                for (int i = 0; i < MainWindow.glo.giorniDiGara; i++)
                {
                    dt.Columns.Add($"Giorno {i + 1}");
                }
                // Creare una nuova riga e aggiungere alla DataTable
                DataRow newRow = dt.NewRow();
                for (int i = 0; i < dtSerie.Rows.Count; i++)
                {
                    // A non-numeric N_Serie is shown as "0". Days with no series row keep an empty
                    // cell.
                    xBool = int.TryParse(dtSerie.Rows[i]["N_Serie"].ToString(), out sqN);
                    newRow[i] = sqN.ToString();
                }
                dt.Rows.Add(newRow);
                dgSerie.ItemsSource = dt.DefaultView;

                // totalizza tiratori per gruppo
                _00_TiratoriGruppo();

                // raggruppati in griglia
                _004_ImpegnatiInGriglia(gruppo);
                // The shooter total is computed while the Blue marks are still intact.
                // _004_ImpegnatiInGriglia runs afterwards, and any cell it repaints LightCyan no
                // longer counts as selected.
                int nTot = Convert.ToInt32(lTotGruppo.Content);
                // Example: lTotGruppo 24 and xModo 24 give 0, the only value that lets
                // _008_ScriviGruppoSquadre save.
                lImpegnare.Content = (nTot - xModo).ToString();
                return true;
            }
            catch (System.Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_LeggiGruppoSquadre", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds a header row, collects the Blue category/qualification pairs and reads the dgSqu
        /// and dgSerie grids. It then passes all four tables to the controller in one write. It
        /// returns true only when the controller reports success.
        /// </summary>
        private bool _008_ScriviGruppoSquadre()
        {
            try
            {
                int[] MaxComp = new int[7]; int nTot = 0; int iscritto = 0; int pettorale = 0; int ngruppo = 0;
                
                // _00_updateGruppi runs before the labels below are read.
                _00_updateGruppi();
                try
                {                   
                    // "NEW" (set by _009_NuovoGruppo) or any other non-numeric label parses to 0,
                    // which selects the new-group path.
                    xBool = int.TryParse(lGruppo.Content.ToString(), out ngruppo);
                    if (ngruppo == 0)
                    {
                        // se numero gruppo = 0 il gruppo è di nuova creazione
                        ngruppo = 1;
                        // New group number = highest stored Gruppo + 1, or 1 when the race has
                        // none. Example: highest 4 gives 5.
                        DataTable dtCC = MainWindow._controller.EseguiQuery("select * from GruppiSquadre where IdGara=" + lIdProgramma.Content?.ToString() + " ORDER BY GRUPPO DESC");
                        if (dtCC.Rows.Count > 0) ngruppo = Convert.ToInt32(dtCC.Rows[0]["Gruppo"]) + 1;
                        lGruppo.Content = ngruppo;
                    }
                    DataTable dtGSQU = new DataTable();
                    // The two grids are read back as shown on screen, so unsaved edits in them are
                    // included.
                    dtGSQU = ConvertDataGridToDataTable(dgSqu);
                    DataTable dtSerie = new DataTable();
                    dtSerie = ConvertDataGridToDataTable(dgSerie);
                    // conto quanti ne devo impegnare
                    int iMan = 0;
                    xBool = int.TryParse(lImpegnare.Content.ToString(),out iMan);

                    // totale tiratori del gruppo
                    xBool = int.TryParse(lTotGruppo.Content.ToString(), out nTot);
                    // parte squadre e pettorale
                    xBool = int.TryParse(tPartenza.Text, out iscritto);
                    xBool = int.TryParse(tPettorale.Text, out pettorale);
                    // lGruppo has already been given the new number by this point. After a
                    // rejected save, the label keeps that number and a later save writes to it
                    // instead of computing another.
                    if (iMan!=0)
                    {
                        MessageBox.Show("Manca quadratura tiratori");
                        return false;
                    }

                    // scrivo per le catetgorie
                    DataTable dtD = new DataTable();
                    // The parameter table has a single row, created before its columns, and each
                    // column is filled as soon as it is added.
                    dtD.Rows.Add();
                    dtD.Columns.Add("massimoCompBatteria", typeof(Int32));
                    dtD.Rows[0]["massimoCompBatteria"] = MainWindow.glo.massimoCompBatteria;
                    dtD.Columns.Add("IdGara", typeof(Int32));
                    dtD.Rows[0]["IdGara"] = MainWindow.glo.idgara;
                    dtD.Columns.Add("Anno", typeof(Int32));
                    dtD.Rows[0]["Anno"] = MainWindow.glo.anno;
                    dtD.Columns.Add("Gara", typeof(Int32));
                    dtD.Rows[0]["Gara"] = MainWindow.glo.gara;
                    dtD.Columns.Add("Gruppo", typeof(Int32));
                    dtD.Rows[0]["Gruppo"] = ngruppo;
                    dtD.Columns.Add("Descrizione", typeof(string));

                    dtD.Rows[0]["Descrizione"] = tDescrizione.Text;
                    dtD.Columns.Add("Squadra_Iniziale", typeof(Int32));
                    dtD.Rows[0]["Squadra_Iniziale"] = iscritto;
                    dtD.Columns.Add("Pettorale_Iniziale", typeof(Int32));
                    dtD.Rows[0]["Pettorale_Iniziale"] = pettorale;
                    dtD.Columns.Add("Isc2Giorno", typeof(Int32));
                    // Isc2Giorno is 1 only when the race allows second-day enrolment and the box
                    // is ticked; otherwise it is 0.
                    dtD.Rows[0]["Isc2Giorno"] = 0;
                    if (MainWindow.glo.Isc_2Giorno)
                    {
                        if (chIsc2g.IsChecked == true) dtD.Rows[0]["Isc2Giorno"] = 1;
                    }
                    dtD.Columns.Add("MatPom", typeof(string));
                    // MatPom is "" when the race has no morning/afternoon split, otherwise "M", or
                    // "P" when afternoon is chosen.
                    if (MainWindow.glo.MatPom==false)
                    {
                        dtD.Rows[0]["MatPom"] = "";
                    }
                    else
                    {
                        dtD.Rows[0]["MatPom"] = "M";
                        if (rbPomeriggio.IsChecked == true) dtD.Rows[0]["MatPom"] = "P";
                    }


                    DataTable dtCat = new DataTable();
                    string Qua;
                    int n2=0;
                    // The same row/column mapping as _00_TiratoriGruppo: row 1 is the empty
                    // qualification and column k is DTCategorie row k-1.
                    for (int i = 1; i < dgCatGruppi.Items.Count; i++)
                    {
                        if (i == 1)
                        {
                            Qua = "";
                        }
                        else
                        {
                            Qua = DTQualifiche.Rows[i - 2][1].ToString().Trim();
                        }                        
                        
                        for (int k = 1; k < dgCatGruppi.Columns.Count; k++)
                        {
                            string dtM = DTCategorie.Rows[k-1][1].ToString().Trim();
                            DataGridRow row = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(i);
                            DataGridCell cell = GetCellIndex(row, k);
                            if (cell != null)
                            {
                                if (cell.Background == System.Windows.Media.Brushes.Blue)
                                {
                                    // The columns are only created with the first selected cell.
                                    // With nothing selected, dtCat reaches the controller with no
                                    // columns and no rows.
                                    dtCat.Rows.Add();

                                    if (n2 == 0)
                                    {
                                        dtCat.Columns.Add("Cat", typeof(string));
                                        dtCat.Rows[0]["Cat"] = dtM;
                                        dtCat.Columns.Add("Qua", typeof(string));
                                        dtCat.Rows[0]["Qua"] = Qua;
                                    }                                        
                                    else
                                    {
                                        dtCat.Rows[n2]["Cat"] = dtM;
                                        dtCat.Rows[n2]["Qua"] = Qua;
                                    }
                                    n2 = n2 + 1;
                                }
                            }
                        }
                    }

                    // The controller's result also decides the return value.
                    xBool = MainWindow._controller._03C24_ScriviGruppoSquadre(dtD, dtGSQU, dtCat, dtSerie);                 

                    if (xBool)
                    {
                        MessageBox.Show("Memorizzazione completata");
                        // After a successful save the group list is rebuilt first, then
                        // _003_ControlloGruppi runs.
                        _003_ListaGruppi();
                        _003_ControlloGruppi();
                        return true;
                    }
                }
                catch (System.Exception ex)
                {
                    // Exceptions in this inner block are shown in a message box and not logged;
                    // the outer catch logs only those raised before it.
                    MessageBox.Show("_00_ScriviGruppoSquadre " + ex.Message);
                    return false;
                }
               
                // Reached when the controller returns false, so a failed write reports false.
                return false;
            }
            catch (System.Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_ScriviGruppoSquadre", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Prepares the page for a new group. It proposes the next group number, paints the
        /// LightCyan marks for that number, fills the suggested start squad and bib, and finally
        /// shows "NEW" in lGruppo.
        /// </summary>
        private void _009_NuovoGruppo()
        {
            int gruppo = 1;
            _005_ClearGruppi();
            string ssql = "SELECT GRUPPO FROM GRUPPISQUADRE WHERE IdGara = " + MainWindow.glo.idgara.ToString() + " ORDER BY GRUPPO DESC";
            DataTable dt = MainWindow._controller.EseguiQuery(ssql);
            // The next number is the highest stored group + 1, or 1 for a race with no groups.
            if (dt.Rows.Count > 0) gruppo = Convert.ToInt32(dt.Rows[0][0]) + 1;
            lGruppo.Content = gruppo.ToString();
            _004_ImpegnatiInGriglia(gruppo);
            _00_CalcolaInizio(gruppo);
            // "NEW" makes _008_ScriviGruppoSquadre take its new-group path and work out the number
            // again at save time.
            lGruppo.Content = "NEW";
        }
        private void dgSqu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs _00_updateGruppi on every selection change in dgSqu.
            _00_updateGruppi();
        }
    
        /// <summary>
        /// Empties and hides every shooter entry slot up to massimoCompBatteria and shows whether
        /// the day 1 draw is done. The slots become read-only when it is. Each control array must
        /// hold at least massimoCompBatteria entries.
        /// </summary>
        private void _01_ClearImpegni()
        {
            bool sort = false;
            string ssql = "SELECT * FROM GESTGAREDB.TRACKING WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=1";
            DataTable dtS = MainWindow._controller.EseguiQuery(ssql);
            // bool.TryParse accepts only "True"/"False" text. Any other value, or no tracking row,
            // leaves sort false and the slots editable.
            if (dtS.Rows.Count > 0) xBool = bool.TryParse(dtS.Rows[0]["Sorteggio"].ToString(),out sort);
            if (sort)
                lSorteggioEffettuato.Visibility = Visibility.Visible;
            else
                lSorteggioEffettuato.Visibility = Visibility.Hidden;
            for (int i = 0; i < MainWindow.glo.massimoCompBatteria; i++)
            {
                tIscritto[i].Text = "";
                tRei[i].Text = "0";
                tNome[i].Text = "";
                lPettorale[i].Content = "";
                lNazione[i].Content = "";
                lCat[i].Content = "";
                lQua[i].Content = "";
                tIscritto[i].Visibility = Visibility.Hidden;
                tRei[i].Visibility = Visibility.Hidden;
                bRicerca[i].Visibility = Visibility.Hidden;
                tNome[i].Visibility = Visibility.Hidden;
                lPettorale[i].Visibility = Visibility.Hidden;
                lNazione[i].Visibility = Visibility.Hidden;
                lCat[i].Visibility = Visibility.Hidden;
                lQua[i].Visibility = Visibility.Hidden;
                // Once the draw is recorded, the slot fields and search buttons are locked.
                if (!sort)
                {
                    tIscritto[i].IsReadOnly = false;
                    bRicerca[i].IsEnabled = true;
                    tRei[i].IsReadOnly = false;
                    tNome[i].IsReadOnly = false;
                }
                else
                {
                    tIscritto[i].IsReadOnly = true;
                    bRicerca[i].IsEnabled = false;
                    tRei[i].IsReadOnly = true;
                    tNome[i].IsReadOnly = true;
                }
            }
            
            xBool=int.TryParse(tSquadra.Text, out int s);
            // setta il focus sul tiratore
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // BeginInvoke at Input priority defers the focus until the current work finishes.
                // tNome[0] was just hidden above, and a hidden element cannot take focus, so this
                // only takes effect if the slot has been made visible by then.
                tNome[0].Focus();
                System.Windows.Input.Keyboard.Focus(tNome[0]);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

    }
}
