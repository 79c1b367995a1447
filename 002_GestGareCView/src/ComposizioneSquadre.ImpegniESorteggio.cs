/*
 * Reads and saves how shooters are placed into teams for a competition day, and runs the team
 * draws, on the ComposizioneSquadre page. _01_LeggiImpegno loads one team into the slot controls
 * (tIscritto, tRei, tNome and the labels). _01_ScriviImpegnoRiga writes a single slot straight to
 * ISCRIZIONI_GIORNI as it is edited, and _01_ScriviImpegno hands six positions of the team to the
 * controller in one call. The draw methods build one-row parameter DataTables, call the
 * controller's draw routines and mark the day in TRACKING with SORTEGGIO=1. Shared page state
 * includes gloN, the name last written by a slot (reset whenever a team is loaded), and xBool,
 * which collects TryParse and controller results.
 */
using GestGareC_Model;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per ComposizioneSquadre.xaml
    /// </summary>
    public partial class ComposizioneSquadre : Page
    {
        /// <summary>
        /// Loads the team typed in tSquadra for the day in cGiornoImpegno. It first finds the
        /// team's group to decide how many slots to show, then fills each slot from the
        /// registrations placed in that team. Unparsable text leaves the day or team at 0.
        /// </summary>
        void _01_LeggiImpegno()
        {
            try
            {
                int giornoImp;
                int squadraImp;

                int gruppo;
                int numTir;

                int xMat;


                string mySql;

                DataTable Tab1, Tab2;


                _01_ClearImpegni();



                // controlla il gruppo dell'impegno

                lGruppo1.Content = "";
                lDesGruppo1.Content = "";

                giornoImp = 0;
                squadraImp = 0;

                xBool = int.TryParse(cGiornoImpegno.Text, out giornoImp);

                xBool = int.TryParse(tSquadra.Text, out squadraImp);


                xMat = 0;
                // xMat selects the second-day set: it is 1 only when the competition uses two-day
                // registration and day 2 is chosen, otherwise 0. It filters both the group table
                // (ISC2GIORNO) and the registrations (GiornoIsc).
                if (MainWindow.glo.Isc_2Giorno && giornoImp == 2) xMat = 1;

                // Team 0 loads nothing; this is also the result of empty or non-numeric text. The
                // group labels have already been cleared at this point.
                if (squadraImp == 0) return;
                

                // The query returns groups starting at or before the team, sorted by starting team
                // descending, so row 0 is the group the team falls into. For example, with groups
                // starting at 1 and 11, team 14 matches both and row 0 is the group starting at
                // 11.
                mySql = "SELECT GRUPPO, DESCRIZIONE, SQUADRA_INIZIALE, PETTORALE_INIZIALE, ID, ISC2GIORNO, MATPOM FROM GRUPPISQUADRE WHERE IDGARA=" + MainWindow.glo.idgara.ToString();
                mySql += " AND SQUADRA_INIZIALE<=" + squadraImp.ToString();
                if (MainWindow.glo.Isc_2Giorno) mySql += " AND ISC2GIORNO=" + xMat.ToString();
                mySql += "  ORDER BY SQUADRA_INIZIALE DESC";

                Tab1 = MainWindow._controller.EseguiQuery(mySql);

                if (Tab1.Rows.Count > 0)
                {
                    lGruppo1.Content = Tab1.Rows[0]["GRUPPO"];
                    lDesGruppo1.Content = Tab1.Rows[0]["Descrizione"];
                    lSquadraIniziale.Content = Tab1.Rows[0]["SQUADRA_INIZIALE"];
                    lPettoraleIniziale.Content = Tab1.Rows[0]["PETTORALE_INIZIALE"];

                    if (MainWindow.glo.MatPom) lMatPom.Content = Tab1.Rows[0]["MATPOM"].ToString();

                    gruppo = Convert.ToInt32(Tab1.Rows[0]["SQUADRA_INIZIALE"]);
                    // numTir is the team's 1-based position inside its group. For example, team 14
                    // in a group starting at 11 gives 14-11+1 = 4.
                    numTir = squadraImp - gruppo + 1;

                    int Componenti = 0;
                    int Squadre = 0;

                    // Detail rows say how many teams of each size the group holds, largest size
                    // first; the loop below consumes them in that order.
                    mySql = "SELECT * FROM GRUPPISQUADRE_DETT WHERE IDGRUPPISQUADRE=" + Tab1.Rows[0]["ID"]?.ToString() + " ORDER BY N_COMPONENTI DESC";
                    
                    Tab2 = MainWindow._controller.EseguiQuery(mySql);

                    if (Tab2.Rows.Count > 0)
                    {
                        // Walks the size blocks, subtracting each block's team count until numTir
                        // falls within one. Example: numTir 4 with blocks of 3 teams of 6 and 2
                        // teams of 5 gives 4-3 = 1, which fits the second block, so Componenti is
                        // 5. If numTir exceeds every block, Componenti stays 0 and no slots are
                        // shown.
                        for (int j = 0; j < Tab2.Rows.Count; j++)
                        {
                            xBool = int.TryParse(Tab2.Rows[j]["N_Squadre"].ToString(), out Squadre);
                            // Blocks with a zero or unparsable team count are skipped without
                            // reducing numTir.
                            if (Squadre > 0)
                            {
                                if (numTir <= Squadre)
                                {
                                    xBool = int.TryParse(Tab2.Rows[j]["N_Componenti"].ToString(), out Componenti);
                                    break;
                                }
                                else
                                {
                                    numTir -= Squadre;
                                } 
                            }
                        }
                    }

                    Tab2.Dispose();

                    // Only the first Componenti slots are made visible, so every slot control
                    // array must hold at least that many entries.
                    for (int k = 0; k < Componenti; k++)
                    {


                        // colora le caselle coi tiratori
                        tIscritto[k].Visibility = Visibility.Visible;
                        tRei[k].Visibility = Visibility.Visible;
                        bRicerca[k].Visibility = Visibility.Visible;
                        tNome[k].Visibility = Visibility.Visible;

                        lPettorale[k].Visibility = Visibility.Visible;
                        lNazione[k].Visibility = Visibility.Visible;
                        lCat[k].Visibility = Visibility.Visible;
                        lQua[k].Visibility = Visibility.Visible;

                        // In two-day mode the name box colour shows which set the group belongs
                        // to. ISC2GIORNO 0 gives white (yellow when MATPOM is P); any other value
                        // gives cyan (light green when MATPOM is P).
                        if (MainWindow.glo.Isc_2Giorno)
                        {
                            if(Convert.ToInt32(Tab1.Rows[0]["ISC2GIORNO"].ToString()) == 0)
                            {
                                tNome[k].Background = Brushes.White; 
                                if(Tab1.Rows[0]["MATPOM"].ToString()=="P") tNome[k].Background = Brushes.Yellow;
                            }
                            else
                            {
                                tNome[k].Background = Brushes.Cyan;
                                if(Tab1.Rows[0]["MATPOM"].ToString()=="P") tNome[k].Background = Brushes.LightGreen;
                            }
                        }
                    }

                }

                Tab1.Dispose();


                // riempie il box col tiratore
                mySql = @"select * from Iscrizioni,Iscrizioni_Giorni where Iscrizioni.IdGara=" + MainWindow.glo.idgara.ToString();
                mySql += @" AND ISCRIZIONI.ID=ISCRIZIONI_GIORNI.IDISCRIZIONI ";

                // In two-day mode registrations are filtered by their registration set (GiornoIsc
                // = xMat) instead of by the day stored in Iscrizioni_Giorni.
                if (MainWindow.glo.Isc_2Giorno)
                {
                    mySql += " AND Iscrizioni.GiornoIsc=" + xMat.ToString();
                }
                else
                {
                    mySql += " AND Iscrizioni_Giorni.Giorno=" + giornoImp.ToString();
                }
                
                
                mySql += " AND Iscrizioni_Giorni.N_Squadra=" + squadraImp.ToString();

                Tab2 = MainWindow._controller.EseguiQuery(mySql);

                if (Tab2.Rows.Count > 0)
                {
                    for (int j = 0; j < Tab2.Rows.Count; j++)
                    {
                        // gruppo is reused here as the 1-based slot number. Rows with N_Posizione
                        // 0 or less are unplaced and skipped; a placed row fills slot index
                        // N_Posizione-1.
                        gruppo = Convert.ToInt32(Tab2.Rows[j]["N_Posizione"]);
                        if (gruppo > 0)
                        {
                            tIscritto[gruppo - 1].Text = Tab2.Rows[j]["Progressivo"].ToString();
                            tRei[gruppo - 1].Text = Tab2.Rows[j]["Reiscrizione"].ToString();

                            tNome[gruppo - 1].Text = Tab2.Rows[j]["Cognome_Nome"].ToString();

                            lPettorale[gruppo - 1].Content = Tab2.Rows[j]["Pettorale"].ToString();
                            lNazione[gruppo - 1].Content = Tab2.Rows[j]["Nazione"].ToString();
                            lCat[gruppo - 1].Content = Tab2.Rows[j]["Categoria"].ToString();
                            lQua[gruppo - 1].Content = Tab2.Rows[j]["Qualifica"].ToString();
                        }
                    }
                }

                Tab2.Dispose();

                // Resetting gloN lets _01_ScriviImpegnoRiga write the first slot edited on the
                // newly loaded team, even when it holds the same name as the last write.
                gloN = "";
                bRicerca[0].Focus();
            }
            catch (Exception err)
            {
                // Any failure is logged through the controller with this page and method name; no
                // message is shown to the user.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_01_LeggiImpegno", err.Message);
            }
        }

        /// <summary>
        /// Saves six positions of the current team in one call to _03C_ScriviImpegno. T1 is a
        /// single header row (competition id from idProgramma, day, Specifica Q, team) and T2 holds
        /// one row per position. A non-numeric team number makes Convert throw; the error is logged
        /// and nothing is saved.
        /// </summary>
        void _01_ScriviImpegno()
        {
            try
            {
                int giornoImp;
                int num_Pos;


                DataTable T1, T2;

                xBool = int.TryParse(cGiornoImpegno.Text, out giornoImp);

                T1 = new DataTable();
                // The row is added before any column exists. Each column added afterwards gets a
                // cell in that row, so the values can still be set by name.
                T1.Rows.Add();
                T1.Columns.Add("IdGara", typeof(int));
                T1.Rows[0]["IdGara"] = idProgramma;

                T1.Columns.Add("Giorno", typeof(int));
                T1.Rows[0]["Giorno"] = giornoImp;

                T1.Columns.Add("Specifica", typeof(string));
                T1.Rows[0]["Specifica"] = "Q";

                T1.Columns.Add("Squadra", typeof(int));
                T1.Rows[0]["Squadra"] = Convert.ToInt32(tSquadra.Text);

                T2 = new DataTable();
                T2.Columns.Add("Progressivo", typeof(int));
                T2.Columns.Add("Reiscrizione", typeof(string));
                T2.Columns.Add("Posizione", typeof(int));
                T2.Columns.Add("Pettorale", typeof(int));

                // Exactly six positions are sent, however many slots are visible, and Posizione is
                // 1-based. A slot without a valid progressivo is written as 0, with Reiscrizione
                // "0" and Pettorale 0.
                for(int i=0; i< 6; i++)
                {
                    T2.Rows.Add();
                    num_Pos = 0;
                    xBool = int.TryParse(tIscritto[i].Text.ToString(), out num_Pos);

                    T2.Rows[i]["Progressivo"] = num_Pos;
                    T2.Rows[i]["Posizione"] = i+1;
                    if (num_Pos > 0)
                    {
                        T2.Rows[i]["Reiscrizione"] = tRei[i].Text;
                        // The bib label must hold a number here; otherwise Convert throws and the
                        // save ends in the catch without calling the controller.
                        T2.Rows[i]["Pettorale"] = Convert.ToInt32(lPettorale[i].Content);
                    }
                    else
                    {
                        T2.Rows[i]["Reiscrizione"] = "0";
                        T2.Rows[i]["Pettorale"] = 0;
                    }

                }

                xBool = MainWindow._controller._03C_ScriviImpegno(T1, T2);

                if (!xBool)
                {
                    MessageBox.Show("Errore nel salvataggio");
                }
                else
                {
                    MessageBox.Show("Memorizzazione completata");
                }
            }
            catch (Exception err)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_01_ScriviImpegno", err.Message);
            }
        }

        /// <summary>
        /// Writes a single slot (0-based indice) straight to the database. A filled slot assigns
        /// that registration to the team and position; an empty slot frees whichever registration
        /// held them. Nothing is written when the day is 0 or unparsable.
        /// </summary>
        void _01_ScriviImpegnoRiga(int indice)
        {
            try
            {
                int progr;
                int num_SQ, num_Pos;
                int giornoImp;

                string mySql;
                DataTable Tab;

                progr = 0;
                num_SQ = 0;
                xBool = int.TryParse(tIscritto[indice].Text, out progr);
                xBool = int.TryParse(tSquadra.Text, out num_SQ);

                xBool = int.TryParse(cGiornoImpegno.Text, out giornoImp);

                if (giornoImp == 0) return;

                // A blank name overrides any progressivo, turning the call into a removal of the
                // slot.
                if (tNome[indice].Text.ToString().Trim() == "") progr = 0;

                // A placement with the same name as the last successful write is not written again.
                if (progr > 0 && gloN == tNome[indice].Text.ToString().Trim()) return;


                // Before assigning, looks for the same registration (progressivo plus
                // reiscrizione, with quotes doubled for the SQL literal) already placed on this
                // day in another team or position. Only the exact current team-and-position pair
                // is excluded, so saving the same slot again is not flagged.
                if (progr > 0)
                {
                    // controlla che il tiratore non sia già inserito
                    mySql = "SELECT * FROM ISCRIZIONI, ISCRIZIONI_GIORNI " +
                        " WHERE ISCRIZIONI.IDGARA=" + MainWindow.glo.idgara.ToString() +
                        " AND ISCRIZIONI.PROGRESSIVO=" + progr.ToString() +
                        " AND ISCRIZIONI.REISCRIZIONE='" + tRei[indice].Text.ToString().Replace("'", "''") + "'" +
                        " AND ISCRIZIONI.ID=ISCRIZIONI_GIORNI.IDISCRIZIONI AND ISCRIZIONI_GIORNI.GIORNO=" + giornoImp.ToString() +
                        " AND N_SQUADRA>0 " +
                        " AND (ISCRIZIONI_GIORNI.N_SQUADRA <>" + num_SQ.ToString() + " OR ISCRIZIONI_GIORNI.N_POSIZIONE <>" + (indice + 1).ToString() + ")";
                    Tab = MainWindow._controller.EseguiQuery(mySql);

                    if (Tab.Rows.Count > 0)
                    {
                        // On a duplicate the slot is cleared, the existing placement is reported,
                        // and nothing is written.
                        tIscritto[indice].Text = "";
                        tRei[indice].Text = "0";
                        lPettorale[indice].Content = "";
                        lNazione[indice].Content = "";
                        lCat[indice].Content = "";
                        lQua[indice].Content = "";
                        mySql = "Il tiratore " + Tab.Rows[0]["Cognome_Nome"].ToString() + " è già posizionato nella squadra " + Tab.Rows[0]["N_Squadra"].ToString() + " nella posizione " + Tab.Rows[0]["N_Posizione"].ToString();
                        MessageBox.Show(mySql);

                        // Clearing the name and moving focus back are queued on the dispatcher at
                        // Input priority, so they run once the current event handling has
                        // finished.
                        Dispatcher.BeginInvoke(new Action(() => {
                            tNome[indice].Text = "";
                            tNome[indice].Focus();
                            Keyboard.Focus(tNome[indice]);
                        }), System.Windows.Threading.DispatcherPriority.Input);
                        return;
                    }


                    // controlla se il tiratore è nuovo o risulta già impegnato

                    num_Pos = (num_SQ - 1) * MainWindow.glo.massimoCompBatteria + indice + 1;
                    // The bib number comes from team and slot: (team-1) * massimoCompBatteria +
                    // slot number. For example, team 3, slot index 2 and six per battery give 2*6
                    // + 3 = 15. The same update sets IMPEGNOMANUALE=1 on the registration.
                    mySql = "UPDATE ISCRIZIONI, ISCRIZIONI_GIORNI SET ISCRIZIONI_GIORNI.N_SQUADRA=" + num_SQ.ToString() + ", ISCRIZIONI_GIORNI.N_POSIZIONE=" + (indice + 1).ToString() + ", ISCRIZIONI_GIORNI.PETTORALE=" + num_Pos.ToString() + ", ISCRIZIONI.IMPEGNOMANUALE=1 " +
                        " WHERE ISCRIZIONI.IDGARA=" + MainWindow.glo.idgara.ToString() +
                        " AND ISCRIZIONI.PROGRESSIVO=" + progr.ToString() +
                        " AND ISCRIZIONI.REISCRIZIONE='" + tRei[indice].Text.ToString().Replace("'", "''") + "'" +
                        " AND ISCRIZIONI.ID=ISCRIZIONI_GIORNI.IDISCRIZIONI AND ISCRIZIONI_GIORNI.GIORNO=" + giornoImp.ToString();

                    MainWindow._controller.EseguiQueryGenerica(mySql);

                    // The name is remembered so that an immediate repeat for the same name is
                    // skipped by the gloN check.
                    gloN = tNome[indice].Text.ToString().Trim(); 

                }
                else
                {
                    // cancella il tiratore se cancellato

                    mySql = "UPDATE ISCRIZIONI, ISCRIZIONI_GIORNI SET ISCRIZIONI_GIORNI.N_SQUADRA=0, ISCRIZIONI_GIORNI.PETTORALE=0, ISCRIZIONI_GIORNI.SPECIFICA='', ISCRIZIONI.IMPEGNOMANUALE=1  " +
                        " WHERE ISCRIZIONI.IDGARA=" + MainWindow.glo.idgara.ToString() + 
                        " AND ISCRIZIONI_GIORNI.N_POSIZIONE=" + (indice + 1).ToString() + 
                        " AND ISCRIZIONI.ID=ISCRIZIONI_GIORNI.IDISCRIZIONI AND ISCRIZIONI_GIORNI.GIORNO=" + giornoImp.ToString()  + " AND ISCRIZIONI_GIORNI.N_SQUADRA = " + num_SQ.ToString();
                    // The removal matches by day, team and position only, so it frees whichever
                    // registration occupied the slot. It resets that registration's team, bib and
                    // Specifica and marks it as manual.
                    MainWindow._controller.EseguiQueryGenerica(mySql);

                    tIscritto[indice].Text = "";
                    tRei[indice].Text = "";
                    lPettorale[indice].Content = "";
                    lNazione[indice].Content = "";
                    lCat[indice].Content = "";
                    lQua[indice].Content = "";
                }
            }
            catch (Exception err)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_01_ScriviImpegnoRiga", err.Message);
            }
        }


        /// <summary>
        /// Checks whether the shooter in slot indice belongs to the group shown in lGruppo1. ret
        /// comes back from _92_CalcolaGruppoTiratore and is forced to 1 when the computed group
        /// differs from the displayed one. It is 0 only when the groups match and the controller
        /// also returned 0.
        /// </summary>
        private void _01_ControllaImpegnoRiga(int indice, ref int ret)
        {
            ret = 0;

            int xpr;

            xBool = int.TryParse(tIscritto[indice].Text, out xpr);

            int gruppo1;
            xBool = int.TryParse(lGruppo1.Content.ToString(), out gruppo1);

            int giorno;
            xBool = int.TryParse(cGiornoImpegno.Text, out giorno);

            int CgruppoTIro = 0;

            // gesGiorno is "N" without two-day registration. With it, day 1 becomes "0" and day 2
            // becomes "1", the same values used for ISC2GIORNO.
            string gesGiorno = "N";
            if (MainWindow.glo.Isc_2Giorno)
            {
                gesGiorno = (giorno - 1).ToString();
            }
                
            

            MainWindow._controller._92_CalcolaGruppoTiratore(MainWindow.glo.idgara, xpr, tRei[indice].Text.ToString(), giorno, ref CgruppoTIro, gesGiorno, lMatPom.Content.ToString(), ref ret);

            if (!(gruppo1 == CgruppoTIro)) ret = 1;
        }

        /// <summary>
        /// Redraws the day giornoSort keeping the previous day's teams, and reorders positions with
        /// a permutation. When para is 1 the permutation is read from the tSequenzaNumero boxes;
        /// otherwise the identity 1..massimoCompBatteria is used. On success it marks the day as
        /// drawn in TRACKING and refreshes the states.
        /// </summary>
        private void _031_SorteggioConSequenza(int para)
        {
            try
            {
                int giornoSort;
                int ret = 0;

                int[] ord = new int[MainWindow.glo.massimoCompBatteria];

                int sqOrig;

                DataTable dt;

                string mySql;
                DataTable dt1;


                if (para == 1)
                {
                    // trova lo schema di permutazioni

                    for (int i = 0; i < MainWindow.glo.massimoCompBatteria; i++)
                    {
                        sqOrig = 0;
                        // Each box must hold a nonzero integer; an empty or non-numeric box aborts
                        // with a message.
                        xBool = int.TryParse(tSequenzaNumero[i].Text.ToString(), out sqOrig);

                        if (sqOrig == 0)
                        {
                            MessageBox.Show("Sequenza incompleta");
                            return;
                        }
                        

                        ord[i] = sqOrig;
                    }

                    // controlla che la permutazione sia corretta
                    for (int i = 0; i < MainWindow.glo.massimoCompBatteria; i++)
                    {
                        // Every entry must differ from all the others; a repeated value aborts
                        // with the same message.
                        sqOrig = 1;

                        for (int j = 0; j < MainWindow.glo.massimoCompBatteria; j++)
                        {
                            if (ord[i] == ord[j] && i != j)
                            {
                                sqOrig = 0;
                                break;
                            }                            
                        }

                        if (sqOrig == 0)
                        {
                            MessageBox.Show("Sequenza incompleta");
                            return;
                        }
                    }
                    
                }
                else
                {
                    for (int i = 1; i <= MainWindow.glo.massimoCompBatteria; i++) ord[i - 1] = i;
                }

                xBool = int.TryParse(lGiornoSort.Content.ToString(), out giornoSort);
                // A draw day below 2, or an unparsable label, returns without doing anything,
                // since day 1 has no earlier day to copy.
                if (giornoSort < 2) return;

                // sorteggia squadre uguali gior precedente
                dt = new DataTable();

                dt.Rows.Add();
                dt.Columns.Add("IdGara", typeof(int));
                dt.Rows[0]["IdGara"] = MainWindow.glo.idgara;

                dt.Columns.Add("Anno", typeof(int));
                dt.Rows[0]["Anno"] = MainWindow.glo.anno;

                dt.Columns.Add("Gara", typeof(int));
                dt.Rows[0]["Gara"] = MainWindow.glo.gara;

                dt.Columns.Add("GiornoSorteggio", typeof(int));
                dt.Rows[0]["GiornoSorteggio"] = giornoSort;

                dt.Columns.Add("SeriePrecedente", typeof(int));
                // SeriePrecedente is the serieGiorno entry at index giornoSort-1.
                dt.Rows[0]["SeriePrecedente"] = MainWindow.glo.serieGiorno[giornoSort - 1];

                dt.Columns.Add("massimoCompBatteria", typeof(int));
                dt.Rows[0]["massimoCompBatteria"] = MainWindow.glo.massimoCompBatteria; 

                // If the controller sets ret above 0, the method returns right after this call,
                // without touching TRACKING or showing a message.
                xBool = MainWindow._controller._03C33_SorteggioModificaSequenza(dt, ord, ref ret);


                // scrive tracking
                if (ret > 0) return;

                // Marks the day as drawn. It updates SORTEGGIO on an existing TRACKING row, or
                // inserts a new row with SORTEGGIO 1 and the other stage flags at 0.
                mySql = "SELECT * FROM TRACKING WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=" + giornoSort.ToString();
                dt1 = MainWindow._controller.EseguiQuery(mySql);

                if (dt1.Rows.Count > 0)
                {
                    mySql = "UPDATE TRACKING SET SORTEGGIO=1 WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=" + giornoSort.ToString();
                    MainWindow._controller.EseguiQueryGenerica(mySql);
                }
                else
                {
                    mySql = "INSERT INTO TRACKING (ANNO, GARA, GIORNO, COMPOSIZIONE_SQUADRE, SORTEGGIO, ORDINE_TIRO, IDGARA) VALUES (" + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", " + giornoSort.ToString() + ", 0, 1, 0, " + MainWindow.glo.idgara.ToString() + " )";
                    MainWindow._controller.EseguiQueryGenerica(mySql);
                }

                MessageBox.Show("Sorteggio Completato"); 

                _00_VisualizzaStati();

            }
            catch (Exception err)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "bSorteggioUguale_Click", err.Message);
            }
        }

        /// <summary>
        /// Runs the draw for the day in lGiornoSort, group by group. It first totals each group's
        /// shooters from GRUPPISQUADRE_DETT, then passes one parameter row per group to the
        /// controller routine chosen by tipoSorteggio. TRACKING is marked only when no group call
        /// reports ret above 0. ret is 1 when no groups are defined, otherwise it carries the
        /// controller's value, and it is reset to 0 at the end.
        /// </summary>
        void _03_Sorteggio(ref int ret)
        {
            try
            {
                int giornoSort, gruppoSort;
                int ultimoGruppo = 0, gruppoIndice, totTir = 0;
                int limiteSorteggio;

                int[] Gruppo = new int[100];
                int[] Tot = new int[100];
                int[] Isc = new int[100];
                string[] MatPom = new string[100];

                int indice; 
                int indiceMatPom;

                ret = 0;

                lEsito.Visibility = Visibility.Visible;

                xBool = int.TryParse(lGiornoSort.Content.ToString(), out giornoSort);

                // A day below 1 returns with ret 0 and nothing drawn.
                if(giornoSort < 1) return;

                // In two-day mode, day 1 draws the groups with ISC2GIORNO 0 and day 2 the groups
                // with 1.
                limiteSorteggio = giornoSort - 1;


                string mySql = "SELECT * FROM GRUPPISQUADRE, GRUPPISQUADRE_DETT WHERE GRUPPISQUADRE.ID=GRUPPISQUADRE_DETT.IDGRUPPISQUADRE";
                mySql += " AND GRUPPISQUADRE.IDGARA=" + MainWindow.glo.idgara.ToString();

                if (MainWindow.glo.Isc_2Giorno)
                    mySql += " AND ISC2GIORNO=" + limiteSorteggio.ToString();

                mySql += " ORDER BY GRUPPISQUADRE.GRUPPO";

                DataTable T = MainWindow._controller.EseguiQuery(mySql);


                if (T.Rows.Count > 0)
                {
                    gruppoIndice = -1;

                    // Rows arrive sorted by GRUPPO, one per size block, so a new group is detected
                    // when the value rises. Groups are stored from index 1, which lets the arrays
                    // hold up to 99 groups.
                    for (int k = 0; k < T.Rows.Count; k++)
                    {

                        gruppoSort = Convert.ToInt32(T.Rows[k]["Gruppo"]);

                        if (gruppoSort > gruppoIndice)       // primo gruppo dopodiché cambio di gruppo
                        {
                            // Before opening the next group, the running total is stored for the
                            // group just finished.
                            if (ultimoGruppo > 0) Tot[ultimoGruppo] = totTir;

                            ultimoGruppo++;
                            Gruppo[ultimoGruppo] = gruppoSort;
                            totTir = 0;
                            if (MainWindow.glo.Isc_2Giorno)
                                Isc[ultimoGruppo] = Convert.ToInt32(T.Rows[k]["Isc2Giorno"]);
                            else
                                Isc[ultimoGruppo] = -1;

                            if (MainWindow.glo.MatPom)
                                MatPom[ultimoGruppo] = T.Rows[k]["MatPom"].ToString();
                            else
                                MatPom[ultimoGruppo] = "";
                            

                            gruppoIndice = gruppoSort;
                        }

                        indice = Convert.ToInt32(T.Rows[k]["N_Componenti"]);
                        indiceMatPom = Convert.ToInt32(T.Rows[k]["N_Squadre"]);

                        // Each block adds components times teams. For example, blocks of 3 teams
                        // of 6 and 2 teams of 5 give 18 + 10 = 28 shooters for the group.
                        totTir += (indice * indiceMatPom);
                    }

                    // Stores the total of the last group, which no later group change would save.
                    if (ultimoGruppo >= 0) Tot[ultimoGruppo] = totTir;
                 }
                else
                {
                    MessageBox.Show("Gruppi Squadre non Definiti");
                    ret = 1;
                    return;
                }

                DataTable dt;

                // One controller call is made per group, in GRUPPO order. Each call gets a fresh
                // one-row table with the group, its total and the competition settings; Isc2G is
                // -1 and MatPom is empty when those modes are off.
                for (int i = 1; i <= ultimoGruppo; i++)
                {
                    dt = new DataTable();

                    dt.Rows.Add();
                    dt.Columns.Add("IdGara", typeof(int));
                    dt.Rows[0]["IdGara"] = MainWindow.glo.idgara;

                    dt.Columns.Add("Gruppo", typeof(int));
                    dt.Rows[0]["Gruppo"] = Gruppo[i];

                    dt.Columns.Add("Tot", typeof(int));
                    dt.Rows[0]["Tot"] = Tot[i];

                    dt.Columns.Add("TipoSorteggio", typeof(int));
                    dt.Rows[0]["TipoSorteggio"] = tipoSorteggio;
                    dt.Columns.Add("GaraIsc2g", typeof(Boolean));

                    dt.Rows[0]["GaraIsc2g"] = MainWindow.glo.Isc_2Giorno;
                    dt.Columns.Add("GaraMatPom", typeof(Boolean));

                    dt.Rows[0]["GaraMatPom"] = MainWindow.glo.MatPom;
                    dt.Columns.Add("GiornoSorteggio", typeof(int));

                    dt.Rows[0]["GiornoSorteggio"] = giornoSort;
                    dt.Columns.Add("Isc2G", typeof(int));

                    dt.Rows[0]["Isc2G"] = Isc[i];
                    dt.Columns.Add("ComponentiBatteria", typeof(int));
                    dt.Rows[0]["ComponentiBatteria"] = MainWindow.glo.massimoCompBatteria;
                    dt.Columns.Add("MatPom", typeof(string));

                    dt.Rows[0]["MatPom"] = MatPom[i];
                                        
                    // Values of tipoSorteggio up to 2 use the random draw. The value 3 uses
                    // prefixed teams, or the mixed-team routine when glo.mixedTeam is nonzero. Any
                    // other value calls no routine but still reaches the TRACKING update.
                    if (tipoSorteggio <= 2)
                    {
                        xBool = MainWindow._controller._03C31_SorteggioCasuale(dt, ref ret);
                        if (ret > 0) return;
                    }

                    // se è selezionato squadre prefissate vai a sorteggiare con questa routine
                    if(tipoSorteggio == 3)
                    {
                        if(MainWindow.glo.mixedTeam == 0)
                        {
                            xBool = MainWindow._controller._03C34_SorteggioSquadrePrefissate(dt, ref ret);
                        }
                        else
                        {
                            xBool = MainWindow._controller._03C35_SorteggioMixedTeam(dt, ref ret);
                        }
                        

                        // When a group call fails, the prefixed and mixed branches show a message
                        // before returning, while the random branch returns silently. In either
                        // case TRACKING is left unchanged.
                        if (ret > 0)
                        { 
                            MessageBox.Show("Sorteggio non andato a buon fine");
                            return;
                        }

                        if (ret > 0) return;
                    }

                }

                // scrive tracking
                String mySQLtra = "SELECT * FROM TRACKING WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=" + giornoSort.ToString();
                DataTable Ttra = MainWindow._controller.EseguiQuery(mySQLtra);

                if (Ttra.Rows.Count > 0)
                {
                    mySQLtra = "UPDATE TRACKING SET SORTEGGIO=1 WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND GIORNO=" + giornoSort.ToString();
                    MainWindow._controller.EseguiQueryGenerica(mySQLtra);
                }
                else
                {
                    mySQLtra = "INSERT INTO TRACKING (ANNO, GARA, GIORNO, COMPOSIZIONE_SQUADRE, SORTEGGIO, ORDINE_TIRO, IDGARA) VALUES (" + MainWindow.glo.anno.ToString() + ", " + MainWindow.glo.gara.ToString() + ", " + giornoSort.ToString() + ", 0, 1, 0, " + MainWindow.glo.idgara.ToString() + " )";
                    MainWindow._controller.EseguiQueryGenerica(mySQLtra);
                }
                ret = 0;
            }
            catch (Exception err)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_03_Sorteggio", err.Message);
            }
        }

        /// <summary>
        /// Loads the draw result for giorno into DTvisSort, binds it to dgVisSort, starts the page
        /// timer and returns the same table. The squadrePrefissate setting is passed to the
        /// controller as sqPre.
        /// </summary>
        System.Data.DataTable _037_VisualizzaSorteggio(int giorno)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            bool sqPre = false;
            if (MainWindow.glo.squadrePrefissate == 1) sqPre = true;



            DTvisSort = MainWindow._controller._03C71_LeggiSorteggio(MainWindow.glo.idgara, giorno, sqPre, MainWindow.glo.MatPom);

            // The source is cleared first and then set to the new table, so the grid drops the
            // previous items before taking the new ones.
            dgVisSort.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = null });
            dgVisSort.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = DTvisSort });

            dgVisSort.Visibility = Visibility.Hidden;

            int poscol;

            Style st = new Style(typeof(DataGridCell));
            st.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));

            // Widths and the centred, unsortable cell style are applied to the columns of dgOti.
            // Display index 0 gets width 50, all others 40, and every column shares the same Style
            // instance.
            foreach (DataGridColumn col in dgOti.Columns)
            {
                poscol = col.DisplayIndex;
                if (poscol == 0) col.Width = 50;
                else col.Width = 40;

                col.CellStyle = st;
                col.CanUserSort = false;
            }

            dgVisSort.HeadersVisibility = DataGridHeadersVisibility.All;

            dgVisSort.Visibility = Visibility.Visible;
            Mouse.OverrideCursor = null;

            timer.Start();
            return DTvisSort;
        }




    }
}
