/*
 * Drives result entry on the Risultati page: grids of per-target cells for each row, the running
 * row totals and the buttons that switch between qualification, shoot-off and ISSF phase entry.
 * Each target cell holds "", "0", "1" or "2", and clicks on a cell move it through a fixed cycle
 * while adjusting the row total in place, so the total is only ever changed by difference and
 * never recomputed from the cells. Rows below MaxComponentiBatteria are field team rows tied to
 * tSquadra; rows from MaxComponentiBatteria upward are ISSF shoot-off rows tied to tSquadraISSF,
 * whose visible target count follows the selected phase. State is shared through page fields (Spz,
 * tipoBatteria, flagIssf, w, the control arrays) and the MainWindow.glo settings, chiefly
 * piattelliSerie and ShootingData. The mode buttons set tipoBatteria, rebuild Spz through
 * _00_spaziPiattelli where they call it, and then bring the results tab forward.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Timers;
using Microsoft.Win32;

using GestGareC_Model;
using GestGareC_Controller;
using Utility = GestGare25Utility.Class1;
using WpfMessageBox = GestGareC_View.WpfMessageBox;
using WpfStandardButton = GestGareC_View.WpfMessageBox.StandardButton;
using WpfMessageBoxButton = GestGareC_View.WpfMessageBox.MessageBoxButton;
using MailKit;
using MailKit.Net.Smtp;


namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Risultati.xaml
    /// </summary>
    public partial class Risultati : System.Windows.Controls.Page
    {
        /// <summary>
        /// Rebuilds Spz from the specialty code and the battery type: every entry is set back to 0,
        /// then a fixed set of indexes is set to 1. An empty tipoBatteria leaves Spz all zero. The
        /// cleared range is the first piattelliSerie entries, while the fixed indexes reach up to
        /// 24 in the SK case, so Spz needs room for index 24.
        /// </summary>
        private void _00_spaziPiattelli(string tipo, string tipoBatteria)
        {
            for (int a = 0; a < MainWindow.glo.piattelliSerie; a++)
                Spz[a] = 0;
            if (tipoBatteria == "")
                return;
            if (tipo == "SK")
            {
                // For SK and SKF alike, type "X" flags every fourth index: 3, 7, 11, 15 and 19.
                if (tipoBatteria == "X") // x non dovrebbe succedere
                {
                    Spz[3] = 1;
                    Spz[7] = 1;
                    Spz[11] = 1;
                    Spz[15] = 1;
                    Spz[19] = 1;
                }
                else
                {
                    // SK with any other non-empty type flags nine uneven positions, from 2 up to
                    // 24.
                    Spz[2] = 1;
                    Spz[5] = 1;
                    Spz[8] = 1;
                    Spz[10] = 1;
                    Spz[13] = 1;
                    Spz[16] = 1;
                    Spz[18] = 1;
                    Spz[22] = 1; // ultimo spazio corsa 3
                    Spz[24] = 1;
                }
            }
            else if (tipo == "SKF")
            {
                if (tipoBatteria == "X")
                {
                    Spz[3] = 1;
                    Spz[7] = 1;
                    Spz[11] = 1;
                    Spz[15] = 1;
                    Spz[19] = 1;
                }
                else
                {
                    // SKF with a non-X type flags six positions, from 3 to 19; the SKF shoot-off
                    // before the final (bShootOffPrimaDiFinale_Click) gets this layout because it
                    // maps SK to SKF.
                    Spz[3] = 1;
                    Spz[5] = 1;
                    Spz[9] = 1;
                    Spz[13] = 1;
                    Spz[15] = 1;
                    Spz[19] = 1;
                }
            }
            else 
            {
                // Any other specialty flags every fifth index, 4, 9, 14 and 19, whatever the
                // battery type, provided the type is not empty.
                Spz[4] = 1;
                Spz[9] = 1;
                Spz[14] = 1;
                Spz[19] = 1;
            }
        }
        /// <summary>
        /// Clears one row so its results can be typed again. The button Tag is the row index. The
        /// row must have a non-zero team number first; otherwise nothing is touched.
        /// </summary>
        private void bRipeti_Click(object sender, RoutedEventArgs e)
        {
           Button b = sender as Button;
            int xNumSquadra = 0;
            int xSquadra = (int)b.Tag;
            // Field rows take the team number from tSquadra and ISSF rows from tSquadraISSF. A
            // text that does not parse leaves xNumSquadra at 0, which the check below treats as
            // missing.
            if (xSquadra < MaxComponentiBatteria)
                xBool = int.TryParse(tSquadra.Text.ToString(), out xNumSquadra);
            else
                xBool = int.TryParse(tSquadraISSF.Text.ToString(), out xNumSquadra);
            if (xNumSquadra == 0)
            {
                MessageBox.Show("Numero Squadra Non Inserito");  // se va in errore non serve fare altro
                return;
            }
            // Only the first piattelliSerie cells are reset, whatever the phase length of an ISSF
            // row.
            for (int xPiatt = 0; xPiatt < MainWindow.glo.piattelliSerie; xPiatt++)// reset delle palline e totali
            {
                lPiattello[xPiatt, xSquadra].Content = "";
                lPiattello[xPiatt, xSquadra].Foreground = Brushes.Black;
                lPiattello[xPiatt, xSquadra].Background = Brushes.White;
            }
            // The total goes back to "0" so that later cell clicks, which add to and subtract from
            // this text, start from zero. Focus goes to the zero-position box, where entry of the
            // row starts again.
            lTotale[xSquadra].Content = "0";
            tTotZeri[xSquadra].Text = "";
            tTotBuoni[xSquadra].Text = "";
            tPosZero[xSquadra].Text = "";
            tPosZero[xSquadra].Focus();
        }

        /// <summary>
        /// Cycles one target cell and adjusts the row total by the difference. The Tag packs row
        /// and target as row*100 + target, so a Tag of 1207 selects row 12, target 7.
        /// </summary>
        private void bPiattello_Click(object sender, RoutedEventArgs e)
        {
            Button xBtn = sender as Button;
            int xxValue = Convert.ToInt32(xBtn.Tag);  // xxValue  va da 0 a 55x100+15
            int xSquadra = 0;
            int xPiattello = 0;
            Int32 xTotale;
            xSquadra = xxValue / 100;  // da 0 a 49
            xPiattello = xxValue % 100;
            // A cell whose Content was never set is ignored; _001_aggiornaPulsantiIssf turns null
            // into "" for the visible ISSF cells so they can be clicked.
            if (lPiattello[xPiattello, xSquadra].Content == null)
                return;
            try
            {
                string xStato = lPiattello[xPiattello, xSquadra].Content.ToString();
                // If the total text does not parse, for example after _01_ClearRisultati sets it
                // to "", TryParse leaves xTotale at 0 and the change is applied from zero.
                xBool = Int32.TryParse(lTotale[xSquadra].Content.ToString(), out xTotale);
                // Whitespace-only content is treated the same as empty. Any value other than "",
                // "0", "1" or "2" changes nothing, but the total is still written back below.
                switch (xStato.Trim() == "" ? "" : xStato)
                {
                    // With ShootingData a hit is worth 3 and "2" is worth 2, so going from "1" to
                    // "2" takes off 1. Without it the cell simply drops from hit to miss.
                    case "1":
                        if (MainWindow.glo.ShootingData)
                        {
                            lPiattello[xPiattello, xSquadra].Content = "2";   // spareggio Io: buono perdente
                            lPiattello[xPiattello, xSquadra].Foreground = Brushes.Black;
                            lPiattello[xPiattello, xSquadra].Background = Brushes.Yellow;
                            xTotale -= 1;
                        }
                        else
                        {
                            lPiattello[xPiattello, xSquadra].Content = "0";
                            lPiattello[xPiattello, xSquadra].Foreground = Brushes.Yellow;
                            lPiattello[xPiattello, xSquadra].Background = Brushes.Red;
                            xTotale -= 1;
                        }

                        break;

                    // A miss becomes a hit again: +3 with ShootingData, +1 otherwise, the same as
                    // the first click on an empty cell.
                    case "0":
                        lPiattello[xPiattello, xSquadra].Content = "1";
                        lPiattello[xPiattello, xSquadra].Foreground = Brushes.Black;
                        lPiattello[xPiattello, xSquadra].Background = Brushes.White;
                        if (MainWindow.glo.ShootingData)
                            xTotale += 3;
                        else
                            xTotale += 1;
                        break;
                    // Only reached in the ShootingData cycle: "2" (worth 2) becomes a miss, so 2
                    // is taken off. Trace with ShootingData from an empty cell: "" gives 3, "1" to
                    // "2" gives 2, "2" to "0" gives 0, "0" to "1" gives 3 again.
                    case "2":
                        lPiattello[xPiattello, xSquadra].Content = "0";
                        lPiattello[xPiattello, xSquadra].Foreground = Brushes.Yellow;
                        lPiattello[xPiattello, xSquadra].Background = Brushes.Red;
                        xTotale = xTotale - 2;
                        break;
                    case "":
                        lPiattello[xPiattello, xSquadra].Content = "1";
                        lPiattello[xPiattello, xSquadra].Foreground = Brushes.Black;
                        lPiattello[xPiattello, xSquadra].Background = Brushes.White;
                        if (MainWindow.glo.ShootingData)
                            xTotale += 3;
                        else
                            xTotale += 1;
                        break;
                }
                // The floor at zero keeps a total that started from an unparsed or edited value
                // from showing a negative score.
                if (xTotale < 0) xTotale = 0;
                lTotale[xSquadra].Content = xTotale.ToString();
            }
            catch
            {   // non fa nulla, non deve succedere mai
            }
        }

        /// <summary>
        /// Same cell cycle and the same point values as bPiattello_Click, applied to the
        /// lPiattelloT grid and its lTotaleT totals, with the same row*100 + target Tag encoding.
        /// </summary>
        private void bPiattelloT_Click(object sender, RoutedEventArgs e)
        {
            Button xBtn = sender as Button;
            int xxValue = Convert.ToInt32(xBtn.Tag);  // xxValue  va da 0 a 55x100+15
            int xSquadra = 0;
            int xPiattello = 0;
            Int32 xTotale;
            xSquadra = xxValue / 100;  // da 0 a 49
            xPiattello = xxValue % 100;
            string xStato = lPiattelloT[xPiattello, xSquadra].Content.ToString();
            xBool = Int32.TryParse(lTotaleT[xSquadra].Content.ToString(), out xTotale);
            switch (xStato.Trim() == "" ? "" : xStato)
            {
                case "1":
                    if (MainWindow.glo.ShootingData)
                    {
                        lPiattelloT[xPiattello, xSquadra].Content = "2";   // spareggio Io: buono perdente
                        lPiattelloT[xPiattello, xSquadra].Foreground = Brushes.Black;
                        lPiattelloT[xPiattello, xSquadra].Background = Brushes.Yellow;
                        xTotale -= 1;
                    }
                    else
                    {
                        lPiattelloT[xPiattello, xSquadra].Content = "0";
                        lPiattelloT[xPiattello, xSquadra].Foreground = Brushes.Yellow;
                        lPiattelloT[xPiattello, xSquadra].Background = Brushes.Red;
                        xTotale -= 1;
                    }

                    break;

                case "0":
                    lPiattelloT[xPiattello, xSquadra].Content = "1";
                    lPiattelloT[xPiattello, xSquadra].Foreground = Brushes.Black;
                    lPiattelloT[xPiattello, xSquadra].Background = Brushes.White;
                    if (MainWindow.glo.ShootingData)
                        xTotale += 3;
                    else
                        xTotale += 1;
                    break;
                case "2":
                    lPiattelloT[xPiattello, xSquadra].Content = "0";
                    lPiattelloT[xPiattello, xSquadra].Foreground = Brushes.Yellow;
                    lPiattelloT[xPiattello, xSquadra].Background = Brushes.Red;
                    xTotale = xTotale - 2;
                    break;
                case "":
                    lPiattelloT[xPiattello, xSquadra].Content = "1";
                    lPiattelloT[xPiattello, xSquadra].Foreground = Brushes.Black;
                    lPiattelloT[xPiattello, xSquadra].Background = Brushes.White;
                    if (MainWindow.glo.ShootingData)
                        xTotale += 3;
                    else
                        xTotale += 1;
                    break;
            }
            if (xTotale < 0)
                xTotale = 0;
            lTotaleT[xSquadra].Content = xTotale.ToString();
        }

        /// <summary>
        /// Marks every target of a row as a miss and sets its total to "0". The same team-number
        /// check as bRipeti_Click applies.
        /// </summary>
        private void bTutti0_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            int xSquadra = (int)b.Tag;
            int xPiattiSerie = MainWindow.glo.piattelliSerie;
            int xxx = 0;
            // For ISSF rows the number of targets comes from tPiattelli, the current phase length.
            // If that text does not parse, the global count is kept.
            if (xSquadra < componentiBatteria)
            {
                xBool = Int32.TryParse(tSquadra.Text.ToString(), out xxx);
            }
            else
            {
                if (!Int32.TryParse(tPiattelli.Text, out xPiattiSerie))
                    xPiattiSerie = MainWindow.glo.piattelliSerie;
                xBool = Int32.TryParse(tSquadraISSF.Text.ToString(), out xxx);
            }
            // xxx stays 0 when the team-number text is empty or not numeric, and then nothing is
            // changed.
            if (xxx == 0)
            {
                MessageBox.Show("Numero Squadra Non Inserito");  // se va in errore non serve fare altro
                return;
            }
            // For an ISSF row on a 15-target phase, only cells 0 to 14 are set; cells beyond the
            // phase length keep their content.
            for (int xPiatt = 0; xPiatt < xPiattiSerie; xPiatt++)// reset delle palline e totali
            {
                lPiattello[xPiatt, xSquadra].Content = "0";
                lPiattello[xPiatt, xSquadra].Foreground = Brushes.Yellow;
                lPiattello[xPiatt, xSquadra].Background = Brushes.Red;
            }
            lTotale[xSquadra].Content = "0";
        }

        /// <summary>
        /// Marks every target of a row as a hit and writes the full total directly instead of
        /// adding per cell. For ISSF rows the count comes from tPiattelli, with the global count as
        /// the fallback.
        /// </summary>
        private void bTutti1_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            int xSquadra = (int)b.Tag;
            int xPiattiSerie = MainWindow.glo.piattelliSerie;
            int xxx = 0;
            if (xSquadra < componentiBatteria)
            {
                xBool = Int32.TryParse(tSquadra.Text.ToString(), out xxx);
            }
            else
            {
                if (!Int32.TryParse(tPiattelli.Text, out xPiattiSerie))
                    xPiattiSerie = MainWindow.glo.piattelliSerie;
                xBool = Int32.TryParse(tSquadraISSF.Text.ToString(), out xxx);
            }
            if (xxx == 0)
            {
                MessageBox.Show("Numero Squadra Non Inserito");  // se va in errore non serve fare altro
                return;
            }
            for (int xPiatt = 0; xPiatt < xPiattiSerie; xPiatt++)// reset delle palline e totali
            {
                lPiattello[xPiatt, xSquadra].Content = "1";
                lPiattello[xPiatt, xSquadra].Foreground = Brushes.Black;
                lPiattello[xPiatt, xSquadra].Background = Brushes.White;
            }
            // The total uses the same per-hit weight as the click cycle: 25 targets give 75 with
            // ShootingData, or 25 without.
            if (MainWindow.glo.ShootingData)
                lTotale[xSquadra].Content = (xPiattiSerie * 3).ToString();
            else
                lTotale[xSquadra].Content = (xPiattiSerie * 1).ToString();
        }

        /// <summary>
        /// Sets every cell of a row in the T grid to a miss with a total of "0". Unlike the main
        /// grid there is no team-number check, and the count is always the global piattelliSerie.
        /// </summary>
        private void bTutti0T_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            int xSquadra = (int)b.Tag;
            for (int xPiatt = 0; xPiatt < MainWindow.glo.piattelliSerie; xPiatt++)// reset delle palline e totali
            {
                lPiattelloT[xPiatt, xSquadra].Content = "0";
                lPiattelloT[xPiatt, xSquadra].Foreground = Brushes.Yellow;
                lPiattelloT[xPiatt, xSquadra].Background = Brushes.Red;
            }
            lTotaleT[xSquadra].Content = "0";
        }

        /// <summary>
        /// Sets every cell of a T-grid row to a hit. The total is piattelliSerie times 3 with
        /// ShootingData, or times 1 without, matching the per-click weights of bPiattelloT_Click.
        /// </summary>
        private void bTutti1T_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            int xSquadra = (int)b.Tag;
            for (int xPiatt = 0; xPiatt < MainWindow.glo.piattelliSerie; xPiatt++)// reset delle palline e totali
            {
                lPiattelloT[xPiatt, xSquadra].Content = "1";
                lPiattelloT[xPiatt, xSquadra].Foreground = Brushes.Black;
                lPiattelloT[xPiatt, xSquadra].Background = Brushes.White;
            }
            if (MainWindow.glo.ShootingData)
                lTotaleT[xSquadra].Content = (MainWindow.glo.piattelliSerie * 3).ToString();
            else
                lTotaleT[xSquadra].Content = ((MainWindow.glo.piattelliSerie) * 1).ToString();

        }

        /// <summary>
        /// Empties every cell of a T-grid row and sets its total to "0", so the next click on a
        /// cell starts the cycle from empty.
        /// </summary>
        private void bTuttiSpaziT_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            int xSquadra = (int)b.Tag;
            for (int xPiatt = 0; xPiatt < MainWindow.glo.piattelliSerie; xPiatt++)// reset delle palline e totali
            {
                lPiattelloT[xPiatt, xSquadra].Content = "";
                lPiattelloT[xPiatt, xSquadra].Foreground = Brushes.Black;
                lPiattelloT[xPiatt, xSquadra].Background = Brushes.White;
            }
            lTotaleT[xSquadra].Content = "0";
        }

        private void _001_aggiornaPulsantiIssf(int fase)
        {
            int v;
            // sbianca i pulsanti
            for (int xx = 0; xx < vnFasi_c; xx++)
            {
                // Only the first vnFasi_c phase buttons are shown; the rest up to the fifth are
                // hidden below, so at most five phases can be offered.
                bSerieIssf[xx].Background = Brushes.LightGray;
                bSerieIssf[xx].Visibility = Visibility.Visible;
            }
            if (vnFasi_c < 5)
            {
                for (int xx = vnFasi_c; xx < 5; xx++)
                    bSerieIssf[xx].Visibility = Visibility.Hidden;
            }
            // fase is 1-based: it selects bSerieIssf[fase - 1] and vFasi_c[fase - 1], so it must
            // be between 1 and vnFasi_c. The highlight is applied after the reset loop, leaving
            // exactly one yellow button.
            bSerieIssf[fase - 1].Background = Brushes.Yellow;
            tSerieISSF.Text = fase.ToString();
            // The phase length is published in tPiattelli, which bTutti0_Click and bTutti1_Click
            // read back for ISSF rows.
            v = vFasi_c[fase - 1];
            tPiattelli.Text = v.ToString();
            // ISSF rows occupy indexes MaxComponentiBatteria to MaxComponentiBatteria +
            // vnTiratori_c - 1, one per shooter in the shoot-off.
            for (int xSq = MaxComponentiBatteria; xSq < (MaxComponentiBatteria + vnTiratori_c); xSq++)
            {

                // vn is the number of targets shown for the phase, falling back to 25 when the
                // phase length is not positive; for example, a phase length of 15 shows cells 0 to
                // 14 and hides 15 to 24.
                int vn = 25;
                if (fase > 0)
                    if (vFasi_c[fase - 1] > 0)
                        vn = vFasi_c[fase - 1];
                for (int xPz = 0; xPz < vn; xPz++)
                {
                    // Null content becomes "" so that bPiattello_Click, which ignores null cells,
                    // will accept clicks on these cells. Existing content is kept, but the colors
                    // are reset to black on white whatever the stored value.
                    if (lPiattello[xPz, xSq].Content == null)
                        lPiattello[xPz, xSq].Content = "";
                    lPiattello[xPz, xSq].Visibility = Visibility.Visible;
                    lPiattello[xPz, xSq].Foreground = Brushes.Black;
                    lPiattello[xPz, xSq].Background = Brushes.White;
                    nomePiattello[xPz, 1].Visibility = Visibility.Visible;
                }
                // nomePiattello column 1 is switched by the same limit on every row pass, so the
                // header follows the phase length.
                for (int xPz = vn; xPz < 25; xPz++)
                {
                    lPiattello[xPz, xSq].Visibility = Visibility.Hidden;
                    nomePiattello[xPz, 1].Visibility = Visibility.Hidden;
                }
                lNome[xSq].Visibility = Visibility.Visible;
                lPettorale[xSq].Visibility = Visibility.Visible;
                tTotBuoni[xSq].Visibility = Visibility.Visible;
                tTotZeri[xSq].Visibility = Visibility.Visible;
                bTutti0[xSq].Visibility = Visibility.Visible;
                bTutti1[xSq].Visibility = Visibility.Visible;
                bCerca[xSq].Visibility = Visibility.Visible;
                bRipeti[xSq].Visibility = Visibility.Visible;
                lTotale[xSq].Visibility = Visibility.Visible;
                tPosZero[xSq].Visibility = Visibility.Visible;
            }
            // ISSF rows beyond the current shooter count, up to MaxComponentiBatteria * 2, are
            // hidden entirely, including their buttons and totals.
            for (int xSq = (MaxComponentiBatteria + vnTiratori_c); xSq < (MaxComponentiBatteria * 2); xSq++)
            {
                for (int xPz = 0; xPz < 25; xPz++)
                {
                    lPiattello[xPz, xSq].Visibility = Visibility.Hidden;
                    nomePiattello[xPz, 1].Visibility = Visibility.Hidden;
                }
                lNome[xSq].Visibility = Visibility.Hidden;
                lPettorale[xSq].Visibility = Visibility.Hidden;
                tTotBuoni[xSq].Visibility = Visibility.Hidden;
                tTotZeri[xSq].Visibility = Visibility.Hidden;
                bTutti0[xSq].Visibility = Visibility.Hidden;
                bTutti1[xSq].Visibility = Visibility.Hidden;
                bCerca[xSq].Visibility = Visibility.Hidden;
                bRipeti[xSq].Visibility = Visibility.Hidden;
                lTotale[xSq].Visibility = Visibility.Hidden;
                tPosZero[xSq].Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Runs _95_statoBatterie once each time the tab tagged "statoBatterie" becomes selected.
        /// SelectionChanged is a routed event, so selection changes in lists inside the tabs also
        /// arrive here; the w flag stops the refresh from running again while that tab stays
        /// selected.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;
            try
            {
                if (tabControl != null)
                {
                    TabItem item = tabControl.SelectedItem as TabItem;

                    // A tab without a Tag leaves w unchanged. Any other tagged tab resets w to 0,
                    // so coming back to the statoBatterie tab refreshes it again.
                    if (item.Tag != null)
                    {
                        if (item.Tag.ToString() == "statoBatterie")
                        {
                            if (w == 0)
                            {
                                _95_statoBatterie();
                                w = 1;
                            }
                        }
                        else
                        {
                            w = 0;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "TabControl_SelectionChanged", exc.Message);
            }
        }

        private void dgCampi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The button Tag is the zero-based phase index, and the phase number is appended to the
        /// tIdentificativo text; for example, "F" with Tag 0 gives "F1". The grid is laid out for
        /// the phase before the ISSF team is read into it.
        /// </summary>
        private void bSerieIssf_Click(object sender, RoutedEventArgs e)
        {
            Button xBtn = sender as Button;
            int xIdFase = (int)xBtn.Tag;
            string xIdentificativo = tIdentificativo.Text.ToString() + (xIdFase + 1).ToString();
            _001_aggiornaPulsantiIssf(xIdFase + 1);
            _044_LeggiSquadraISSF(xIdentificativo);
        }

        /// <summary>
        /// Lets the user pick a shooter through the RicercaFinaleFITAV dialog and loads that
        /// shooter's entry data into the row given by the button Tag. For ISSF rows it also fills
        /// the matching dgISSF line.
        /// </summary>
        private void bCerca_Click(object sender, RoutedEventArgs e)
        {
            String stringSql;

            Button xBtn = sender as Button;
            int xIdSquadra = (int)xBtn.Tag;   // 0 - (componentiBatteria-1) squadra di campo  oppone uno dei 10 tiratori di shoot off issf
            int xSerieissf = 0;
            // Rows from 10 up read the current ISSF phase. Field rows keep xSerieissf at 0 and are
            // never blocked by the check below.
            if (xIdSquadra >= 10)
                xBool = int.TryParse(tSerieISSF.Text.ToString(), out xSerieissf);
            // Shooters can be changed only in phase 1 of an ISSF shoot-off.
            if (xSerieissf > 1)
            {
                MessageBox.Show("Non è possibile modificare i tiratori");
                return;
            }
            string reiscrizione = lRei[xIdSquadra].Content.ToString();

            // 1) ricerca caricamento dati singoli tiratori

            MainWindow.Lista.Clear();
            // ShowDialog blocks until the dialog closes. The chosen shooter is read back from
            // MainWindow.progressivoselezionato and MainWindow.reiscrizioneselezionato in the
            // query below.
            RicercaFinaleFITAV form5 = new RicercaFinaleFITAV();
            form5.ShowDialog();

            // Writes the entries the dialog left in MainWindow.Lista to the console; nothing here
            // feeds the rest of the method.
            for (int x = 0; x < MainWindow.Lista.Count; x++)
            {
                System.Console.WriteLine(MainWindow.Lista[x].classifica);
                for (int y = 0; y < MainWindow.Lista[x].lista.Count; y++)
                {
                    System.Console.WriteLine(MainWindow.Lista[x].lista[y].progressivo);
                    System.Console.WriteLine(MainWindow.Lista[x].lista[y].reiscrizione);
                }

            }

            String xCat = "";
            String xQua = "";
            String xNaz = "";
            int xPettorale = 0;

            // Looks up the day-1 entry of the chosen shooter in this competition. Single quotes in
            // the reiscrizione value are doubled so it stays inside its SQL string literal.
            stringSql = "select * from Iscrizioni, Iscrizioni_Giorni where IdGara=" + MainWindow.glo.idgara +
                  " AND ISCRIZIONI.ID=ISCRIZIONI_GIORNI.IDISCRIZIONI AND ISCRIZIONI_GIORNI.GIORNO=1 " +
                  " AND PROGRESSIVO=" + MainWindow.progressivoselezionato + " AND REISCRIZIONE='" +
                  (MainWindow.reiscrizioneselezionato + "").Replace("'", "''") + "'";

            DataTable dt = MainWindow._controller.EseguiQuery(stringSql);

            // When no entry matches, the row and the grid are left as they were and focus is not
            // moved.
            if (dt.Rows.Count > 0)
            {
                lNome[xIdSquadra].Content = dt.Rows[0]["Cognome_Nome"].ToString();
                xCat = dt.Rows[0]["Categoria"].ToString();
                xQua = dt.Rows[0]["Qualifica"].ToString();
                xNaz = dt.Rows[0]["Nazione"].ToString();
                xBool = Int32.TryParse(dt.Rows[0]["Pettorale"].ToString(), out xPettorale);
                lIsc[xIdSquadra].Content = MainWindow.progressivoselezionato.ToString();
                lRei[xIdSquadra].Content = MainWindow.reiscrizioneselezionato.ToString();
                // For type "U" the trophy box takes the selected shooter's ranking. A different
                // trophy from the one already shown only triggers a warning; the new value still
                // replaces the old one.
                if (tipoBatteria == "U")    // Trofeo inventato apposta per le batterie Uniche
                {
                    if (tTrofeo.Text.Trim() != "" && tTrofeo.Text.Trim()!=MainWindow.classificaselezionata )
                    {
                        MessageBox.Show("Il tiratore selezionato appartiene ad un Trofeo diverso dal precedente");
                    }
                    tTrofeo.Text = MainWindow.classificaselezionata;
                }

                // ISSF row 10 + n maps to line n of dgISSF, so the grid must already hold at least
                // n + 1 lines.
                if (xIdSquadra >= 10) // inserisce i dati nella struttura dati
                {
                    DataTable dgIssf = ConvertDataGridToDataTable(dgISSF);
                    if (dgIssf != null)
                    {
                        dgIssf.Rows[xIdSquadra - 10]["Progressivo"] = lIsc[xIdSquadra].Content;
                        dgIssf.Rows[xIdSquadra - 10]["Reiscrizione"] = lRei[xIdSquadra].Content;
                        dgIssf.Rows[xIdSquadra - 10]["Nominativo"] = lNome[xIdSquadra].Content;
                        dgIssf.Rows[xIdSquadra - 10]["Cat"] = xCat;
                        dgIssf.Rows[xIdSquadra - 10]["Qua"] = xQua;
                        dgIssf.Rows[xIdSquadra - 10]["Naz"] = xNaz;
                        dgIssf.Rows[xIdSquadra - 10]["Pet"] = xPettorale;




                        // Adds up the shooter's good targets over series '1' to '9' for this
                        // competition; a missing sum (DBNull) is stored as 0.
                        String Sql = "select sum(Batterie_Posizione.buoni) BUONI from Batterie, Batterie_Posizione where batterie.IdGara=" + MainWindow.glo.idgara +
                            " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA " +
                            " AND PROGRESSIVO=" + lIsc[xIdSquadra].Content + " AND REISCRIZIONE='" +
                            (lRei[xIdSquadra].Content + "").Replace("'", "''") + "' AND SERIE>='1' AND SERIE<='9'";
                        DataTable dt1 = MainWindow._controller.EseguiQuery(Sql);
                        if (dt1.Rows.Count > 0)
                            dgIssf.Rows[xIdSquadra - 10]["Serie"] = (dt1.Rows[0][0] == DBNull.Value ? 0 : Convert.ToInt32(dt1.Rows[0][0])).ToString();
                        // The edited table is bound back to dgISSF so the grid shows the new line.
                        dgISSF.ItemsSource = dgIssf.DefaultView;

                    }
                }
                // Focus is queued on the dispatcher at Input priority, so it runs after this
                // handler returns rather than in the middle of it. It always goes to the first
                // row's good-count box, whichever row was filled.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.tTotBuoni[0].Focus();
                    Keyboard.Focus(this.tTotBuoni[0]);
                }),
                System.Windows.Threading.DispatcherPriority.Input);
            }
        }
        /// <summary>
        /// Switches to qualification entry: type "Q", no ISSF, trophy and delete controls hidden.
        /// Spz is rebuilt for the current specialty before the series controls are recalculated.
        /// The Make-a-Break setting selects the "MAB" tab instead of "RisSquadra".
        /// </summary>
        private void bQualifica_Click(object sender, RoutedEventArgs e)
        {
            tipoBatteria = "Q";
            flagIssf = 0;
            labelTrofeo.Visibility = Visibility.Hidden;
            tTrofeo.Visibility = Visibility.Hidden;
            bCancellaTiratoreToolbar.Visibility = Visibility.Hidden;
            _00_spaziPiattelli(MainWindow.glo.specialita, tipoBatteria);
            _01_ricalcolaControlliSerie(tipoBatteria);
            string tag = "RisSquadra";
            if (MainWindow.glo.MakeaBreak)
                tag = "MAB";
            foreach (var t in tab.Items)
            {
                TabItem tt = t as TabItem;
                if (tt != null)
                    if (tt.Tag != null)
                    {
                        if (tt.Tag.ToString() == tag)
                        {
                            tab.SelectedItem = tt;
                            break;
                        }
                    }
            }
            lMessaggioRis.Content = "RISULTATI SERIE";
            lHelp.Content = "Dopo aver letto la batteria, inserire la posizione degli zeri, utilizzare il tasto <invio> per andare avanti";
            lHelp2.Content = "Per modificare i dati dello shoot-in/off andare nella procedura Modifica/Elimina Shoot-In/Off Memorizzati";
            Sleep(3);
        }

        /// <summary>
        /// Switches to the shoot-off before the final (type "A"). MainWindow.opzioneselezionata and
        /// grupposelezionato are set for later steps, and the "RisSquadra" tab is brought forward.
        /// </summary>
        private void bShootOffPrimaDiFinale_Click(object sender, RoutedEventArgs e)
        {
            tipoBatteria = "A";
            flagIssf = 0;
            labelTrofeo.Visibility = Visibility.Hidden;
            tTrofeo.Visibility = Visibility.Hidden;
            String xSpecialita = MainWindow.glo.specialita;
            // SK uses the SKF target layout for this shoot-off, so _00_spaziPiattelli takes the
            // SKF branch.
            if (xSpecialita == "SK")
                xSpecialita = "SKF";
            _00_spaziPiattelli(xSpecialita, tipoBatteria);
            _01_ricalcolaControlliSerie(tipoBatteria);
            lMessaggioRis.Content = "SPAREGGIO PRIMA DI FINALE";
            MainWindow.opzioneselezionata = "A";
            MainWindow.grupposelezionato = 0;

            lHelp.Content = "Immettere i tiratori con il pulsante <ricerca>, scrivere campo, orario e creare la " +
                "squadra con il pulsante +. Poi basta mettere il numero di buoni e premere <invio> ";
            lHelp2.Content = "Per leggere e/o modificare uno shootoff già creato, andare nella " +
                "maschera INSERISCI/MODIFICA RISULTATI ed inserire serie=A";
            Sleep(1);
            string tag = "RisSquadra";
            foreach (var t in tab.Items)
            {
                TabItem tt = t as TabItem;
                if (tt != null)
                    if (tt.Tag != null)
                    {
                        if (tt.Tag.ToString() == tag)
                        {
                            tab.SelectedItem = tt;
                            break;
                        }
                    }
            }
        }

        /// <summary>
        /// Switches to the shoot-off after the final (type "B"). Unlike the other mode buttons it
        /// does not call _00_spaziPiattelli, so Spz keeps whatever layout the previous mode left.
        /// </summary>
        private void bShootOffDopoFinale_Click(object sender, RoutedEventArgs e)
        {
            flagIssf = 0;
            tipoBatteria = "B";
            labelTrofeo.Visibility = Visibility.Hidden;
            tTrofeo.Visibility = Visibility.Hidden;
            _01_ricalcolaControlliSerie(tipoBatteria);
            lMessaggioRis.Content = "SPAREGGIO DOPO FINALE";
            MainWindow.opzioneselezionata = "B";
            MainWindow.grupposelezionato = 0;
            lHelp.Content = "Immettere i tiratori con il pulsante <ricerca>, quindi scrivere campo, orario e creare la squadra con il" +
               " pulsante +. Poi basta mettere il numero di buoni e premere <invio> ";
            lHelp2.Content = "Per leggere e/o modificare uno shootoff già creato, andare nella maschera " +
                "INSERISCI/MODIFICA RISULTATI ed inserire serie=B";
            Sleep(1);

            string tag = "RisSquadra";
            foreach (var t in tab.Items)
            {
                TabItem tt = t as TabItem;
                if (tt != null)
                    if (tt.Tag != null)
                    {
                        if (tt.Tag.ToString() == tag)
                        {
                            tab.SelectedItem = tt;
                            break;
                        }
                    }
            }
        }

        /// <summary>
        /// An empty time is filled in before the team is created: at 09:50 it becomes "10:05", 15
        /// minutes from now in 24-hour format.
        /// </summary>
        private void bCreaSquadra_Click(object sender, RoutedEventArgs e)
        {
            if (tOrario.Text.Trim() == "")
                tOrario.Text = DateTime.Now.AddMinutes(15).ToString("HH:mm");

            _01_CreaSquadra();
        }

		/// <summary>
		/// Asks the controller to generate random results for one series, with the series number
		/// and the percentage of good targets taken from the page.
		/// </summary>
		private void bGeneraCasuale_Click(object sender, RoutedEventArgs e)
        {
            int xNumSerie = 0;
            int xPercento = 50;

            Messaggio.Visibility = Visibility.Hidden;
            // A text that does not parse sets its value to 0, so the default of 50 for the
            // percentage is lost at this point and restored by the range check below.
            xBool = int.TryParse(tSerie_Random.Text, out xNumSerie);
            xBool = int.TryParse(tPercentoBuoni.Text, out xPercento);
            // The series must be between 1 and glo.numeroSerie. The single | evaluates both
            // comparisons, which gives the same result here.
            if (xNumSerie == 0 | xNumSerie > MainWindow.glo.numeroSerie)
            {
                MessageBox.Show("Numero serie errato");
                tSerie_Random.Focus();
                return;
            }
            // A percentage of 0, one that did not parse, or one over 100 becomes 50; for example,
            // "120" or "abc" both give 50.
            if (xPercento == 0 | xPercento > 100)
                xPercento = 50;
            // A one-row parameter table: the row is added first and each column added afterwards,
            // and every value is assigned once its column exists.
            DataTable xDTablePO = new DataTable();
            xDTablePO.Rows.Add();
            xDTablePO.Columns.Add("IdGara", typeof(int));
            xDTablePO.Rows[0]["IdGara"] = MainWindow.glo.idgara;
            xDTablePO.Columns.Add("Anno", typeof(int));
            xDTablePO.Rows[0]["Anno"] = MainWindow.glo.anno;
            xDTablePO.Columns.Add("Gara", typeof(int));
            xDTablePO.Rows[0]["Gara"] = MainWindow.glo.gara;
            xDTablePO.Columns.Add("NumeroSerie", typeof(int));
            xDTablePO.Rows[0]["NumeroSerie"] = xNumSerie;
            xDTablePO.Columns.Add("PercentoBuoni", typeof(int));
            xDTablePO.Rows[0]["PercentoBuoni"] = xPercento;
            xBool = MainWindow._controller._06C033_RisultatiCasuali(xDTablePO);
            // The message is shown after the call whatever value the controller returned in xBool.
            Messaggio.Visibility = Visibility.Visible;

        }

        private void bLeggiRisultati_Click(object sender, RoutedEventArgs e)
        {
        }

        private void bScriviRisultati_Click(object sender, RoutedEventArgs e)
        {
            _01_ScriviRisultati();
        }

        /// <summary>
        /// Blanks the header fields and every field team row, from 0 to MaxComponentiBatteria - 1.
        /// ISSF rows are left untouched.
        /// </summary>
        private void _01_ClearRisultati()
        {
            tCampo.Text = "";
            tOrario.Text = "";
            tGiorno.Text = "";
            for (int xSquadra = 0; xSquadra < MaxComponentiBatteria; xSquadra++)
            {
                lPettorale[xSquadra].Content = "";
                // The reiscrizione label is reset to "0" rather than empty, while the total is set
                // to "", which bPiattello_Click later reads as 0.
                lRei[xSquadra].Content = "0";
                lIsc[xSquadra].Content = "";
                lNome[xSquadra].Content = "";
                tPosZero[xSquadra].Text = "";
                tTotZeri[xSquadra].Text = "";
                tTotBuoni[xSquadra].Text = "";
                lTotale[xSquadra].Content = "";
                // Only the first piattelliSerie cells of each row are cleared, and each one goes
                // back to black on white.
                for (int xPiatt = 0; xPiatt < MainWindow.glo.piattelliSerie; xPiatt++)// la ciclo tutto x fare prima
                {
                    lPiattello[xPiatt, xSquadra].Content = "";
                    lPiattello[xPiatt, xSquadra].Foreground = Brushes.Black;
                    lPiattello[xPiatt, xSquadra].Background = Brushes.White;
                }
                tTrofeo.Text = "";
            }
        }

    }
}
