/*
 * Drives the team-composition page: it builds the per-row input controls and the manual order grid
 * in code, reads the Tracking table to decide which day comes next for sorteggio and ordine di
 * tiro, and sets buttons and labels to match. A category-by-qualification grid and a team-size
 * grid (dgSqu) are built and reset here, and totals are computed from them. Every query goes
 * through MainWindow._controller, and most methods log failures through _99_ScriviErrore instead
 * of rethrowing. Settings come from MainWindow.glo. Saving a group writes Tracking first and then
 * runs the reload and refresh methods in a fixed order, so the status display sees the new flag.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using GestGareC_Controller;
using System.ServiceProcess;
using static System.Windows.Controls.DataGridLength;
using System.Windows.Data;
using GestGare25Utility;
using System.Windows.Markup;
using System.Data.Common;
using MailKit.Security;
using System.ComponentModel.Design;

namespace GestGareC_View
{
    public partial class ComposizioneSquadre : System.Windows.Controls.Page
    {
        /// <summary>
        /// Sets the page status from Tracking rows for the current race, taken in Giorno order. A
        /// row's position in that order, not its Giorno value, counts as the day number. The status
        /// timer is restarted only if no exception occurs, because the catch skips the Start call.
        /// </summary>
        private void _00_VisualizzaStati()
        {
            try
            {
                // A value of 0 in these counters means no day has that step done yet.
                int xComposizioneSquadre = 0;
                int xGiornoSorteggio = 0;
                int xGiornoOrdineTiro = 0;
                lMess_Composizione.Visibility = Visibility.Hidden;
                string xComando = "select * from Tracking where IdGara=" + MainWindow.glo.idgara + " Order by Giorno";
                DataTable xDT = MainWindow._controller.EseguiQuery(xComando);
                // With no Tracking rows, only lMess_Composizione is reset (hidden) and the other
                // controls keep their previous state; the timer is still restarted.
                if (xDT.Rows.Count > 0)
                {
                    // composizione squadre
                    xComposizioneSquadre = Convert.ToInt32(xDT.Rows[0]["composizione_squadre"]);
                    if (xComposizioneSquadre == 1)
                    {
                        lMess_Composizione.Visibility = Visibility.Visible;
                        lMess_Composizione.Content = "COMPOSIZIONE SQUADRE GIA' EFFETTUATA";
                    }
                    // sorteggio
                    for (int i = 0; i < xDT.Rows.Count; i++)
                    {
                        if (Convert.ToInt32(xDT.Rows[i]["sorteggio"]) == 1)
                            xGiornoSorteggio = i + 1;
                        if (Convert.ToInt32(xDT.Rows[i]["ordine_tiro"]) == 1)
                            xGiornoOrdineTiro = i + 1;
                    }
                    // If not every day has been drawn, the label shows the next day. Example:
                    // giorniDiGara 3 and 2 drawn gives "3". When all days are drawn, "--" marks
                    // that nothing is left.
                    if (xGiornoSorteggio < MainWindow.glo.giorniDiGara)
                    {
                        lGiornoSort.Content = (xGiornoSorteggio + 1).ToString(); // aggiorna le label
                        _003_ListaGruppi(); // controlla quali gruppi ci sono da sorteggiare
                    }
                    else
                    {
                        lGiornoSort.Content = "--";
                    }

                    // All sequence-editing controls are hidden first and shown again below only
                    // when the rules allow.
                    bSorteggioModSequenza.Visibility = Visibility.Hidden;
                    bSorteggioUguale.Visibility = Visibility.Hidden;
                    grModSequenza.Visibility = Visibility.Hidden;
                    lMessPomeriggio.Visibility = Visibility.Hidden;
                    int xGG = 0;
                    // "--" does not parse, so xGG stays 0. Later checks rely on this.
                    bool xBool = int.TryParse(lGiornoSort.Content.ToString(), out xGG);
                    // The sequence-editing controls appear only from the second day on, and only
                    // when PartGio is false.
                    if (xGG > 1)
                    {
                        if (!MainWindow.glo.PartGio)
                        {
                            bSorteggioModSequenza.Visibility = Visibility.Visible;
                            bSorteggioUguale.Visibility = Visibility.Visible;
                            grModSequenza.Visibility = Visibility.Visible;
                        }
                    }

                    // The cancel button targets the last completed day. Label "3" gives "GIORNO
                    // 2". Label "--" with giorniDiGara 3 gives "GIORNO 3". Label "1" hides the
                    // button because no day has been drawn.
                    if (xGG > 1 | lGiornoSort.Content.ToString() == "--")
                    {
                        // xGG is below 1 only in the "--" case, where every day has been drawn.
                        if (xGG < 1)
                            xGG = MainWindow.glo.giorniDiGara;
                        else
                            xGG = xGG - 1;
                        bAnnullaSorteggio.Content = "ANNULLA SORTEGGIO GIORNO " + xGG;
                        bAnnullaSorteggio.Visibility = Visibility.Visible;
                    }
                    else
                        bAnnullaSorteggio.Visibility = Visibility.Hidden;

                    // No draw button is offered once every day has been drawn.
                    if (lGiornoSort.Content.ToString() == "--")
                        bSorteggio.Visibility = Visibility.Hidden;
                    else
                        bSorteggio.Visibility = Visibility.Visible;
                    // ordine di tiro
                    if (xGiornoOrdineTiro < MainWindow.glo.giorniDiGara)
                    {
                        tGiornoOti.Text = (xGiornoOrdineTiro + 1).ToString();
                        ch2gOti.IsChecked = false;
                        dgOti.Visibility = Visibility.Visible;
                        if (xGiornoOrdineTiro == 0)
                        {
                            bAnnullaOti.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            bAnnullaOti.Content = "Annulla Ordine di Tiro \n Giorno " + xGiornoOrdineTiro;
                            bAnnullaOti.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Every day already has its order, so the grid is hidden and cancel
                        // targets the final day.
                        tGiornoOti.Text = "--";
                        dgOti.Visibility = Visibility.Hidden;
                        bAnnullaOti.Content = "Annulla Ordine di Tiro \n Giorno " + MainWindow.glo.giorniDiGara;
                        bAnnullaOti.Visibility = Visibility.Visible;
                    }
                    // The automatic-sequence and proceed buttons need a pending day.
                    if (tGiornoOti.Text == "--")
                    {
                        bSequenzaAutomatica.Visibility = Visibility.Hidden;
                        bProcediOti.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        bSequenzaAutomatica.Visibility = Visibility.Visible;
                        bProcediOti.Visibility = Visibility.Visible;
                    }
                    // cGiornoOT mirrors the pending day and falls back to "1" when none is
                    // pending.
                    if (tGiornoOti.Text != "--")
                        cGiornoOT.Text = tGiornoOti.Text;
                    else
                        cGiornoOT.Text = "1";
                    // verifica se ci sono giorni misti
                    if (MainWindow.glo.MatPom && xGiornoOrdineTiro > 0)
                    {
                        int xMattina = 0;
                        int xPomeriggio = 0;
                        // GIORNO is compared as a quoted value here, while IDGARA is unquoted.
                        string xComandoMP = "SELECT * FROM ORDINETIRO WHERE IDGARA = " + MainWindow.glo.idgara + " AND GIORNO = '" + xGiornoOrdineTiro + "'  AND MATPOM='M' ";
                        DataTable xDTMattina = MainWindow._controller.EseguiQuery(xComandoMP);
                        if (xDTMattina.Rows.Count > 0)
                            xMattina = 1;
                        xComandoMP = "SELECT * FROM ORDINETIRO WHERE IDGARA = " + MainWindow.glo.idgara + " AND GIORNO = '" + xGiornoOrdineTiro + "'  AND MATPOM='P' ";
                        DataTable xDTPomeriggio = MainWindow._controller.EseguiQuery(xComandoMP);
                        if (xDTPomeriggio.Rows.Count > 0)
                            xPomeriggio = 1;
                        // Only the case "morning present, afternoon missing" reopens the day. Both
                        // present, or morning absent, leaves the values from above.
                        if (xMattina > 0 && xPomeriggio == 0)
                        {
                            lMessPomeriggio.Visibility = Visibility.Visible;
                            rbPomeriggio.IsChecked = true;
                            tGiornoOti.Text = xGiornoOrdineTiro.ToString();
                            cGiornoOT.Text = xGiornoOrdineTiro.ToString();
                            bAnnullaOti.Content = "Annulla Ordine di Tiro \n Giorno " + xGiornoOrdineTiro;
                            bAnnullaOti.Visibility = Visibility.Visible;
                        }
                    }
                }
                // The table is disposed only on the normal path.
                xDT.Dispose();
                MainWindow.timerStato.Start();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the page keeps whatever state was set
                // before the failure.
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_VisualizzaStati", ex.Message);
            }

        }
        /// <summary>
        /// Shows the series count per day. It builds a one-row table with a column per race day
        /// ("Giorno 1", "Giorno 2", …) filled from PROGRAMMA_GIORNI in Giorno order. If the query
        /// returns rows but fewer than giorniDiGara, the row index throws, the catch logs it, and
        /// dgSerie is not updated.
        /// </summary>
        private void _006_VisualizzaSerieProgramma()
        {
            try
            {
                int xSerie = 0;
                DataTable xSerieOtiDt = new DataTable();
                for (int i = 0; i < MainWindow.glo.giorniDiGara; i++)
                {
                    xSerieOtiDt.Columns.Add("Giorno " + (i + 1));
                }
                DataRow xD = xSerieOtiDt.NewRow();
                // PROGRAMMA_GIORNI is filtered on IdProgramma using the race id.
                string xComando = "select * from PROGRAMMA_GIORNI where IdProgramma=" + MainWindow.glo.idgara + " Order by Giorno";
                DataTable xDT = MainWindow._controller.EseguiQuery(xComando);
                // With no program rows, the single row is still added with its cells unset.
                if (xDT.Rows.Count > 0)
                {
                    for (int i = 0; i < MainWindow.glo.giorniDiGara; i++)
                    {
                        // A value that does not parse leaves xSerie at 0, so that day shows "0".
                        // Example: Numero_serie values 5, blank, 4 produce "5", "0", "4".
                        bool xBool = int.TryParse(xDT.Rows[i]["Numero_serie"].ToString(), out xSerie);
                        xD[i] = xSerie.ToString(); // memorizza numero di serie per giornata
                    }
                }
                xSerieOtiDt.Rows.Add(xD);
                dgSerie.ItemsSource = xSerieOtiDt.DefaultView;
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_006_VisualizzaSerieProgramma", ex.Message);
            }
        }

        /// <summary>
        /// Runs page work for the newly selected tab, chosen by the tab's Tag string. gloVisOti is
        /// cleared on every selection and set to 1 only for the VisOTI tab, so it records whether
        /// the display tab is the active one.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            TabControl xTab = sender as TabControl;
            gloVisOti = 0;
            try
            {
                if (xTab != null)
                {
                    TabItem xItem = xTab.SelectedItem as TabItem;
                    // Tabs without a Tag trigger nothing.
                    if (xItem.Tag != null)
                    {
                        if (xItem.Tag.ToString() == "ImpTir")
                        {
                        }
                        if (xItem.Tag.ToString() == "Composizione")
                        {
                            // 999 is passed both as the input argument and as the initial value of
                            // the second ref output. The controller fills the starting team and
                            // shooter numbers, and its bool result is not used.
                            int xNumeroSquadra = 0;
                            int xNumeroTiratore = 999;
                            bool xBool = MainWindow._controller._03C11_CalcolaInizioGruppo(idProgramma, xNumeroTiratore, ref xNumeroSquadra, ref xNumeroTiratore);
                            // The suggestion is copied only into an empty start field, so a value
                            // the user typed is not overwritten on later tab switches.
                            if (tPartenza.Text.Trim() == "")
                            {
                                tPartenza.Text = xNumeroSquadra.ToString();
                                tPettorale.Text = xNumeroTiratore.ToString();
                            }
                        }
                        if (xItem.Tag.ToString() == "Sorteggio")
                        {
                            // Checking the groups on entry can hide the draw button when group
                            // start numbers overlap.
                            _003_ControlloGruppi();
                        }
                        if (xItem.Tag.ToString() == "TabOtiMan")
                        { // modifica a mano
                            _070_leggiOtiMan();
                        }
                        if (xItem.Tag.ToString() == "VisOTI")
                        { // visualizzazione a video
                            gloVisOti = 1;
                            // Shows the draw for the day currently held in xNumeroGiorno.
                            _037_VisualizzaSorteggio(xNumeroGiorno);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "TabControl_SelectionChanged", ex.Message);
            }
        }
        /// <summary>
        /// Allocates parallel control arrays with one entry per position up to massimoCompBatteria.
        /// Each control is added to its own column panel, so index i across all the panels forms
        /// one visual row. The Tag = i on interactive controls lets the shared handlers find their
        /// row. This must run before any code indexes these arrays.
        /// </summary>
        private void _00_CreaControlli()
        {
            tIscritto = new TextBox[MainWindow.glo.massimoCompBatteria];
            tRei = new TextBox[MainWindow.glo.massimoCompBatteria];
            bRicerca = new Button[MainWindow.glo.massimoCompBatteria];
            tNome = new TextBox[MainWindow.glo.massimoCompBatteria];
            lPettorale = new System.Windows.Controls.Label[MainWindow.glo.massimoCompBatteria];
            lNazione = new System.Windows.Controls.Label[MainWindow.glo.massimoCompBatteria];
            lCat = new System.Windows.Controls.Label[MainWindow.glo.massimoCompBatteria];
            lQua = new System.Windows.Controls.Label[MainWindow.glo.massimoCompBatteria];
            // NUOVO
            tSequenzaNumero = new TextBox[MainWindow.glo.massimoCompBatteria];
            lSequenzaNumero = new System.Windows.Controls.Label[MainWindow.glo.massimoCompBatteria];
            // FINE
            int xTopSeq = 23;
            int xC = 22;
            for (int i = 0; i < MainWindow.glo.massimoCompBatteria; i++)
            {
                // 0 = smt
                tIscritto[i] = new TextBox
                {
                    Width = 50,
                    Height = 18,
                    Margin = new Thickness(0, 1, 0, 5),
                    Name = string.Format("tIscritto_{0}", i),
                    Text = "",
                    Tag = i
                 };
                // One handler serves every row. It tells rows apart by Tag.
                tIscritto[i].LostFocus += new RoutedEventHandler(tIscritto_LostFocus);
                skIscritto.Children.Add(tIscritto[i]);
                // 2
                tRei[i] = new TextBox
                {
                    Width = 20,
                    Height = 18,
                    Margin = new Thickness(0, 1, 0, 5),
                    Name = string.Format("tRei_{0}", i),
                    Text = ""
                };
                skRei.Children.Add(tRei[i]);
                // 1
                bRicerca[i] = new Button
                {
                    Width = 30,
                    Height = 18,
                    Margin = new Thickness(0, 1, 0, 5),
                    Name = string.Format("bRicerca_{0}", i),
                    Tag = i
                };
                bRicerca[i].Click += new RoutedEventHandler(bRicerca_Click);
                skRicerca.Children.Add(bRicerca[i]);
                // 3
                tNome[i] = new TextBox
                {
                    Width = 200,
                    Height = 18,
                    Margin = new Thickness(0, 1, 0, 5),
                    Name = string.Format("tNome_{0}", i),
                    Text = "",
                    CharacterCasing = System.Windows.Controls.CharacterCasing.Upper,
                    Tag = i
                };
                // The name box has three handlers, for focus gain, focus loss and key presses.
                // CharacterCasing forces typed text to upper case.
                tNome[i].GotFocus += new RoutedEventHandler(tNome_GotFocus);
                tNome[i].LostFocus += new RoutedEventHandler(tNome_LostFocus);
                tNome[i].KeyDown += new System.Windows.Input.KeyEventHandler(tNome_KeyDown);
                skNome.Children.Add(tNome[i]);
                // 5
                lPettorale[i] = new System.Windows.Controls.Label
                {
                    Width = 50,
                    Height = 18,
                    FontSize = 12,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = Brushes.LightCyan,
                    BorderBrush = Brushes.Black,
                    Padding = new Thickness(0, -2, 0, 0),
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    Margin = new Thickness(0, 1, 0, 5),
                    Name = string.Format("lPettorale_{0}", i)
                };
                skPettorale.Children.Add(lPettorale[i]);
                // 6
                lNazione[i] = new System.Windows.Controls.Label
                {
                    Width = 50,
                    Height = 18,
                    FontSize = 12,
                    Padding = new Thickness(0, -2, 0, 0),
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = Brushes.LightCyan,
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    Margin = new Thickness(0, 1, 0, 5),
                    Name = string.Format("lNazione_{0}", i)
                };
                skNazione.Children.Add(lNazione[i]);
                // 7
                lCat[i] = new System.Windows.Controls.Label
                {
                    Width = 50,
                    Height = 18,
                    FontSize = 12,
                    Padding = new Thickness(0, -2, 0, 0),
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = Brushes.LightCyan,
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    Margin = new Thickness(0, 1, 0, 5),
                    Name = string.Format("lCat_{0}", i)
                };
                skCat.Children.Add(lCat[i]);
                // 8
                lQua[i] = new System.Windows.Controls.Label
                {
                    Width = 50,
                    Height = 18,
                    FontSize = 12,
                    Padding = new Thickness(0, -2, 0, 0),
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = Brushes.LightCyan,
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    Margin = new Thickness(0, 1, 0, 5),
                    Name = string.Format("lQua_{0}", i)
                };
                skQua.Children.Add(lQua[i]);
                // NUOVO
                lSequenzaNumero[i] = new System.Windows.Controls.Label
                {
                    Width = 25,
                    Height = 18,
                    FontSize = 12,
                    Content = (i + 1).ToString(),
                    Padding = new Thickness(0, -2, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Background = Brushes.LightCyan,
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    Margin = new Thickness(17, xTopSeq + i * xC, 0, 5),
                    Name = string.Format("lSequenzaNumero_{0}", i)
                };
                // The label sits at left 17 and the matching TextBox at left 60 on the same top,
                // so each pair lines up as one row.
                grModSequenza.Children.Add(lSequenzaNumero[i]);
                // 1
                tSequenzaNumero[i] = new TextBox
                {
                    Width = 30,
                    Height = 18,
                    FontSize = 12,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Margin = new Thickness(60, xTopSeq + i * xC, 0, 5),
                    Name = string.Format("tSequenzaNumero_{0}", i),
                    Text = "",
                    Tag = i
                };
                grModSequenza.Children.Add(tSequenzaNumero[i]);
                // FINE NUOVO
            }
        }
        /// <summary>
        /// Builds the manual order grid in skManOti: a header per campo, and per row a marker
        /// label, a time box, a hidden comment box and one button per campo. Positions are absolute
        /// margins. Column a has left = 5 + 50 + a * 65, and row i has top = 35 + i * 20. Example:
        /// row 2, campo 1 gives left 120, top 75. Array sizes are fixed from numeroRighe and
        /// numeroCampi at call time.
        /// </summary>
        private void _00_CreaControlliManOti()
        {
            int xMaxCampi = MainWindow.glo.numeroCampi;
            // 1 = smt  // 2 = ora //  3 = Commento // 4 = squadra //  5 = serie
            liManOti = new System.Windows.Controls.Label[numeroRighe];
            tOra = new TextBox[numeroRighe];
            lnCampo = new System.Windows.Controls.Label[xMaxCampi];
            ltitoloOti = new System.Windows.Controls.Label[xMaxCampi];
            tCommento = new TextBox[numeroRighe];
            tSqOti = new TextBox[numeroRighe, xMaxCampi];
            tSeOti = new TextBox[numeroRighe, xMaxCampi];
            bSqOti = new Button[numeroRighe, xMaxCampi];

            // xC/yC are the base offsets, yD the first row's top, yO the row pitch, xD the indent
            // for campo columns, xO the campo pitch, and yA the control height.
            int xC = 5;
            int yC = 5;
            int yT = 21;
            int yD = 35;
            int yO = 20;
            int yH = 5;
            int xD = 50;
            int xS = 87;
            int xO = 65;
            int yA = 18;
            int fsxp = 12; // font size xp
            for (int i = 0; i < xMaxCampi; i++)
            {
                lnCampo[i] = new System.Windows.Controls.Label { 
                    Width = 60, 
                    Height = yA, 
                    FontSize= fsxp,
                    Content = "Campo",
                    FontWeight = FontWeights.Bold,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left, 
                    VerticalAlignment = System.Windows.VerticalAlignment.Center, 
                    Background = Brushes.LightCyan, 
                    BorderBrush = Brushes.Black,
                    Padding = new Thickness(0, 1, 0, 0),
                    BorderThickness = new Thickness(1, 1, 1, 1),
                    Margin = new Thickness(xC + xD + (i * xO), yC, 0, 0),
                    Name = string.Format("lnCampo_{0}", i) };
                skManOti.Children.Add(lnCampo[i]);
                ltitoloOti[i] = new System.Windows.Controls.Label
                {
                    Width = 60,
                    Height = yA,
                    FontSize = 10,
                    Content = "Sq.- Serie",
                    FontWeight = FontWeights.Normal,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Foreground = Brushes.Blue,
                    BorderBrush = Brushes.Black,
                    Padding = new Thickness(0, 1, 0, 0),
                    Margin = new Thickness(xC + xD + (i * xO), yT, 0, 0)
                };
                skManOti.Children.Add(ltitoloOti[i]);
            }
            for (int i = 0; i < numeroRighe; i++)
            {
                // A 6-pixel label at the left of each row, with no text, sized to the row height.
                liManOti[i] = new System.Windows.Controls.Label
                {
                    Width = 6,
                    Height = yA,
                    FontSize = 1,
                    Content = "",
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Margin = new Thickness(xC - 5, yD + (i * yO), 0, 5)
                };
                skManOti.Children.Add(liManOti[i]);
                // 2 - ORA
                tOra[i] = new TextBox
                {
                    Width = 35,
                    Height = yA,
                    Margin = new Thickness(xC + yH, yD + (i * yO), 0, 5),
                    Focusable = true,
                    IsEnabled = true,
                    Tag = i,
                    Name = string.Format("tOra_{0}", i),
                    Text = ""
                };
                skManOti.Children.Add(tOra[i]);
                // 3 - commento
                tCommento[i] = new TextBox
                {
                    Width = 400,
                    Height = yA,
                    Margin = new Thickness(xC + xD, yD + (i * yO), 0, 5),
                    Focusable = true,
                    IsEnabled = true,
                    Visibility = Visibility.Hidden,
                    MaxLength = 100,
                    Tag = i,
                    Name = string.Format("tCommento_{0}", i),
                    Text = ""
                };
                skManOti.Children.Add(tCommento[i]);
                for (int a = 0; a < xMaxCampi; a++)
                {
                    // 4  TUTTO IN Sq (Numeri squadra)
                    bSqOti[i, a] = new Button
                    {
                        Width = 50,
                        Height = yA,
                        Margin = new Thickness(xC + xD + (a * xO), yD + (i * yO), 0, 5),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        Focusable = true,
                        IsEnabled = true,
                        Tag = i + "/" + a,
                        Content = ""
                    };
                    bSqOti[i, a].Click += bSqOti_Click;
                    skManOti.Children.Add(bSqOti[i, a]);
                }
            }
            // The panel height covers every row plus 10 pixels. Example: 20 rows give 35 + 400 +
            // 10 = 445.
            skManOti.Height = yD + (numeroRighe * yO) + 10;
            // Initialisation runs only after every array element exists.
            _070_inizializzaOtiMan();
        }
        /// <summary>
        /// Clears the group editor. Category grid cells are reset starting at row 1 and column 1,
        /// which skips the name row and the qualification label column built by
        /// _001_CaricaGruppiSquadre. dgSqu is then replaced with a fresh table of team sizes, all
        /// counts 0.
        /// </summary>
        private void _005_ClearGruppi()
        {
            try
            {
                tDescrizione.Text = "";
                for (int i = 1; i < dgCatGruppi.Items.Count; i++)
                {
                    for (int j = 1; j < dgCatGruppi.Columns.Count; j++)
                    {
                        // Only rows whose containers have been generated can be reached this way,
                        // and a null cell is skipped.
                        DataGridRow row = (DataGridRow)dgCatGruppi.ItemContainerGenerator.ContainerFromIndex(i);
                        DataGridCell cell = GetCellIndex(row, j);
                        if (cell != null)
                        {
                            cell.Background = Brushes.White;
                            cell.Content = "";
                        }
                    }
                }
                // azzera tab squadre
                DataTable dT = new DataTable();
                dT.Columns.Add("Comp", typeof(int));
                dT.Columns.Add("Numero", typeof(int));
                // c counts down, so sizes run from massimoCompBatteria to 1. Example: 6 gives rows
                // 6,5,4,3,2,1, each with Numero 0.
                int c = MainWindow.glo.massimoCompBatteria + 1;
                for (int i = 0; i < MainWindow.glo.massimoCompBatteria; i++)
                {
                    c--;
                    dT.Rows.Add(new object[] { c, 0 });
                }
                dgSqu.ItemsSource = dT.DefaultView;
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_ClearGruppi", ex.Message);
            }
        }
        /// <summary>
        /// Recomputes group totals from dgSqu. Column 0 is the team size and column 1 is how many
        /// teams have that size. Cells that do not parse count as 0.
        /// </summary>
        private void _00_updateGruppi()
        {
            try
            {
                DataTable dt = new DataTable();
                int xSquFine = 0;
                int xNumero = 0;
                bool xBool = true;
                dt = ConvertDataGridToDataTable(dgSqu);
                int xSquadrePresenti = 0;
                int xTotTiratori = 0;
                int xTotGruppo = 0;
                int xMaxSquadre = MainWindow.glo.massimoCompBatteria;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    xSquFine = 0;
                    xNumero = 0;
                    xBool = int.TryParse((dt.Rows[i][0].ToString()), out xSquFine);
                    xBool = int.TryParse((dt.Rows[i][1].ToString()), out xNumero);
                    // Example: rows (6,2) and (5,1) give 3 teams and 6*2 + 5*1 = 17 shooters.
                    xSquadrePresenti = xSquadrePresenti + xNumero;
                    xTotTiratori = xTotTiratori + (xSquFine * xNumero);
                }
                xBool = int.TryParse(lTotGruppo.Content.ToString(), out xTotGruppo);
                lTotSquadre.Content = xSquadrePresenti.ToString();
                // Remaining shooters = group total − assigned. With lTotGruppo 20 and the example
                // above, it shows 3, and it can go negative.
                lImpegnare.Content = (xTotGruppo - xTotTiratori).ToString();
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_updateGruppi", ex.Message);
            }
        }
        /// <summary>
        /// Fills two labels: the total number of entries, and the shooters already placed in
        /// groups, computed as the sum of N_Squadre × N_Componenti over the group detail rows. Both
        /// labels are blanked first, so a failure leaves them blank or only partly filled.
        /// </summary>
        private void _002_CalcolaTotIscritti()
        {
            try
            {
                lTotIscritti.Content = "";
                lDefinire.Content = "";
                int xInserito = 0;
                // Entries are counted by the id shown in lIdProgramma, while the group sum below
                // uses glo.idgara.
                string xComando = "select count(*) from Iscrizioni where IdGara=" + lIdProgramma.Content;
                DataTable xDT = MainWindow._controller.EseguiQuery(xComando);
                if (xDT.Rows.Count > 0)
                {
                    lTotIscritti.Content = Convert.ToInt32(xDT.Rows[0][0]);
                }
                // tiratori assegnati nei gruppi
                string xcomando1 = "SELECT IF(SUM(N_Squadre * N_Componenti) is null, 0,SUM(N_Squadre * N_Componenti))  'Tiratori' FROM GRUPPISQUADRE, GRUPPISQUADRE_DETT " +
                " WHERE GRUPPISQUADRE.ID=GRUPPISQUADRE_DETT.IDGRUPPISQUADRE " +
                " AND IDGARA=" + MainWindow.glo.idgara;
                DataTable xDT1 = MainWindow._controller.EseguiQuery(xcomando1);
                if (xDT1.Rows.Count > 0)
                    xInserito = Convert.ToInt32(xDT1.Rows[0]["Tiratori"]);
                lDefinire.Content = xInserito;
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_CalcolaTotIscritti", ex.Message);
            }
        }
        private void bNuovoGruppo_Click(object sender, RoutedEventArgs e)
        {
            _009_NuovoGruppo();
        }
        /// <summary>
        /// Saves the group being edited. A false result shows the failure message and stops there.
        /// On success, Tracking day 1 gets COMPOSIZIONE_SQUADRE = 1, by updating the existing row
        /// or inserting a new one. The page is then reloaded in order.
        /// </summary>
        private void bSalvaGruppo_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (!_008_ScriviGruppoSquadre())
                {
                    System.Windows.MessageBox.Show("Memorizzazione non andata a buon fine");
                }
                else
                {
                    // memorizza tracking
                    string xcomando = "SELECT * FROM TRACKING WHERE IDGARA=" + MainWindow.glo.idgara + " AND GIORNO=1";
                    DataTable xxdt = MainWindow._controller.EseguiQuery(xcomando);
                    if (xxdt.Rows.Count > 0)
                    {
                        xcomando = "UPDATE TRACKING SET COMPOSIZIONE_SQUADRE=1 WHERE IDGARA=" + MainWindow.glo.idgara + " AND GIORNO=1";
                        MainWindow._controller.EseguiQueryGenerica(xcomando);
                    }
                    else
                    {
                        // A new Tracking row starts with sorteggio and ordine_tiro at 0, so the
                        // status logic still sees day 1 as pending for both.
                        xcomando = "INSERT INTO TRACKING (" +
                        "ANNO, GARA, GIORNO, COMPOSIZIONE_SQUADRE, SORTEGGIO, ORDINE_TIRO, IDGARA) VALUES (" +
                        MainWindow.glo.anno + ", " + MainWindow.glo.gara + ", 1, 1, 0, 0, " + MainWindow.glo.idgara + " )";
                        MainWindow._controller.EseguiQueryGenerica(xcomando);
                    }
                    // The grid is reloaded before the status refresh so the following steps work
                    // on current data.
                    _001_CaricaGruppiSquadre(); // lancia, oltre  _001, ancher di nuovo _01_controlloNuoviGruppi
                    _004_ImpegnatiInGriglia(0); // memorizza i pettorali impegnati in griglia (in campo gioco deve esserci 0 - default)
                    // Runs after the Tracking write, so the "already done" message reflects the
                    // save.
                    _00_VisualizzaStati();
                    _009_NuovoGruppo();
                    _003_ListaGruppi();
                    _006_VisualizzaSerieProgramma();
                }
            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "bSalvaGruppo_Click", ex.Message);
            }
        }
        /// <summary>
        /// Builds the category × qualification grid. Column 0 holds row labels, with one column per
        /// DTCategorie row named from its column 1. Row 0 repeats the category names because grid
        /// headers are hidden, and then one row is added for each index 0..xRighe. Example: 3
        /// categories and 2 qualifications give 4 columns and the rows: names, an unlabelled row
        /// (xRighi[0] is never set), qual1, qual2.
        /// </summary>
        private void _001_CaricaGruppiSquadre()
        {
            try
            {
                DataTable dt = new DataTable();
                int xColonne = 0;
                int xRighe = 0;
                dt.Rows.Clear();
                dt.Columns.Clear();
                //
                string[] xCategorie = new string[1000];
                for (int ii = 0; ii < 1000; ii++)
                    xCategorie[ii] = "";
                xCategorie[0] = "Qual e Cat";
                dt.Columns.Add(xCategorie[0]);
                for (int i = 0; i < DTCategorie.Rows.Count; i++)
                {
                    xColonne++;
                    xCategorie[xColonne] = DTCategorie.Rows[i][1].ToString().Trim();
                    dt.Columns.Add(xCategorie[xColonne]);
                }
                string[] xRighi = new string[1000];
                for (int i = 0; i < DTQualifiche.Rows.Count; i++)
                {
                    xRighe++;
                    xRighi[xRighe] = DTQualifiche.Rows[i][1].ToString().Trim();
                }
                for (int xr = 0; xr <= xRighe; xr++)
                {
                    if (xr == 0)
                    {
                        DataRow xDI = dt.NewRow();
                        for (int xc = 0; xc <= xColonne; xc++)
                        {
                            xDI[xc] = xCategorie[xc];
                        }
                        dt.Rows.Add(xDI);
                    }
                    DataRow xD = dt.NewRow();
                    xD[0] = xRighi[xr];
                    for (int xc = 1; xc <= xColonne; xc++)
                    {
                        xD[xc] = "";
                    }
                    dt.Rows.Add(xD);
                }
                Style xStyle = new Style(typeof(DataGridCell));
                xStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
                //
                dgCatGruppi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = null });
                dgCatGruppi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dt });
                // 1
                foreach (DataGridColumn DC in dgCatGruppi.Columns)
                {
                    // Display index 0 is the label column and gets 90, while every category column
                    // gets 40.
                    int xColonna = DC.DisplayIndex;
                    if (xColonna > 0)
                        DC.Width = 40;
                    else
                        DC.Width = 90;
                    // The shared style centres cell text. Sorting is turned off so row 0 stays at
                    // the top as the name row.
                    DC.CellStyle = xStyle;
                    DC.CanUserSort = false;
                }
                dgCatGruppi.HeadersVisibility = DataGridHeadersVisibility.None;

            }
            catch (Exception ex)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "_00_CaricaGruppiSquadre", ex.Message);
                return;
            }
        }
        /// <summary>
        /// Checks that the group start numbers do not overlap. Groups are read in GRUPPO order, and
        /// each one's Squadra_Iniziale must be at least the previous start plus that previous
        /// group's total teams. Example: group 1 starts at 1 with 5 teams, so group 2 must start at
        /// 6 or later, and a start of 4 is flagged. Only the last error's message is shown, and the
        /// draw button is hidden. Query exceptions are not caught here.
        /// </summary>
        private void _003_ControlloGruppi()
        {
            int xNumero = 0;
            int xNumeroSquadra = 0;
            int xErrore = 0;
            string xMessaggio = "";
            string xComando = "SELECT Id, Gruppo, Descrizione, Squadra_Iniziale FROM GRUPPISQUADRE WHERE IDGARA=" + MainWindow.glo.idgara + " ORDER BY GRUPPO";
            DataTable xDT = MainWindow._controller.EseguiQuery(xComando);
            if (xDT.Rows.Count > 0)
            {
                for (int i = 0; i < xDT.Rows.Count; i++)
                {
                    int xTotSquadre = 0;
                    // A start value that does not parse becomes 0. This is flagged for any later
                    // group that follows one with teams.
                    bool xBool = int.TryParse(xDT.Rows[i]["Squadra_Iniziale"].ToString(), out xNumeroSquadra);
                    // legge righe del dettaglio per ottenere totale squadre
                    xComando = "SELECT N_SQUADRE FROM GRUPPISQUADRE_DETT WHERE IDGRUPPISQUADRE=" + xDT.Rows[i]["ID"];
                    DataTable xDT1 = MainWindow._controller.EseguiQuery(xComando);
                    for (int j = 0; j < xDT1.Rows.Count; j++)
                    {
                        // A team count that does not parse adds 0.
                        int xN;
                        xBool = int.TryParse(xDT1.Rows[j]["N_Squadre"].ToString(), out xN);
                        xTotSquadre = xTotSquadre + xN;
                    }
                    // The first group is never flagged because xNumero starts at 0.
                    if (xNumeroSquadra < xNumero)
                    {
                        xErrore = 1;
                        xMessaggio = "Errore squadra iniziale del Gruppo " + xDT.Rows[i]["Gruppo"] + " (" + xDT.Rows[i]["Descrizione"] + ")";
                    }
                    // The next group's minimum start is this start plus this group's team count.
                    xNumero = xNumeroSquadra + xTotSquadre;
                }
            }
            if (xErrore > 0)
            {
                System.Windows.MessageBox.Show(xMessaggio);
                bSorteggio.Visibility = Visibility.Hidden;

            }
        }
    }
}
