/*
 * Reconfigures the results page for one series type and then lays out every active row of the
 * battery grid. The switch on the type decides which per-row controls are visible for the first
 * componentiBatteria rows, hides them for the rows up to MaxComponentiBatteria, and chooses
 * whether the header fields (team and series, or field and time) are editable. The layout loop
 * that follows reads those Visibility values to decide which columns get space, so the switch must
 * run first. A last loop hides the remaining controls of the unused rows.
 */
using System;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Timers;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Risultati.xaml
    /// </summary>
    public partial class Risultati : Page
    {
        /// <summary>
        /// Takes the series type code, stores it globally, shows or hides controls per type, then
        /// positions each active row horizontally by accumulating an x offset from control widths.
        /// </summary>
        private void _01_ricalcolaControlliSerie(string tipo)
        {
            // i is reused by every loop below; spaz is the running left margin of the next control
            // in a row.
            int i = 0, spaz = 0;
            int z = 1;
            // y bounds the rows that exist on the page, while componentiBatteria bounds the rows
            // in use; rows from componentiBatteria up to y are hidden.
            int y = MaxComponentiBatteria;
            // The type is kept in MainWindow.glo so code outside this method can read which series
            // type is currently shown.
            MainWindow.glo.gloTipoRis = tipo;

            // Called before any visibility is set, so the branch below applies its settings after
            // this call.
            _01_ClearRisultati();

            this.tSquadra.Text = "";

            // These four are hidden for every type and only the default and T branches show them
            // again.
            this.lNumeroZeri.Visibility = Visibility.Hidden;
            this.labelNumeroZeri.Visibility = Visibility.Hidden;
            this.labelListaTrofei.Visibility = Visibility.Hidden;
            this.listaTrofeiMem.Visibility = Visibility.Hidden;

            // F and S, A/B/U/X and T lock team and series and let the user edit field and time;
            // any other code, J included, does the reverse.
            switch (tipo)
            {
                case "F":
                case "S":
                    this.tSerie.Text = tipo;
                    for (i = 0; i < componentiBatteria; i++) lNome[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) lNome[i].Visibility = Visibility.Hidden;
                    // In this branch the search buttons are hidden for active rows, so the layout
                    // loop does not reserve a column for them.
                    for (i = 0; i < componentiBatteria; i++) bCerca[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) tPosZero[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) tPosZero[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) tTotZeri[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) tTotZeri[i].Visibility = Visibility.Hidden;
                    // Good-count fields start hidden here and are shown below only when a zero
                    // count applies.
                    for (i = 0; i < componentiBatteria; i++) tTotBuoni[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) bTutti0[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) bTutti0[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) bTutti1[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) bTutti1[i].Visibility = Visibility.Hidden;
                    this.tSquadra.Background = System.Windows.Media.Brushes.LightCyan; this.tSquadra.IsReadOnly = true;
                    this.tSerie.Background = System.Windows.Media.Brushes.LightCyan; this.tSerie.IsReadOnly = true;
                    this.tCampo.Background = System.Windows.Media.Brushes.White; this.tCampo.IsReadOnly = false;
                    this.tOrario.Background = System.Windows.Media.Brushes.White; this.tOrario.IsReadOnly = false;
                    //CALCOLO I ZERI SERIE
                    if (numeroZeri > 0 && flagIssf == 0)
                    {
                        this.lNumeroZeri.Content = numeroZeri.ToString();
                        this.lNumeroZeri.Content = numeroZeri;
                        // Only the active members' good-count fields are shown.
                        for (i = 0; i < componentiBatteria; i++) tTotBuoni[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.lNumeroZeri.Content = "Tutti";
                    }
                    // Focus goes to the field box because it is the first editable field for this
                    // type.
                    this.tCampo.Focus();
                    break;
                case "A":
                case "B":
                case "U":
                case "X":
                    this.tSerie.Text = tipo;
                    for (i = 0; i < componentiBatteria; i++) lNome[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) lNome[i].Visibility = Visibility.Hidden;
                    // In these types each active row shows a search button and a good-count total,
                    // while the zero columns and both bulk buttons stay hidden.
                    for (i = 0; i < componentiBatteria; i++) bCerca[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) bCerca[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) tTotBuoni[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) tTotBuoni[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) tTotZeri[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) tPosZero[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) bTutti0[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) bTutti1[i].Visibility = Visibility.Hidden;
                    // Same header locking as the F/S branch: team and series are read-only, field
                    // and time editable.
                    this.tSquadra.Background = System.Windows.Media.Brushes.LightCyan; this.tSquadra.IsReadOnly = true;
                    this.tSerie.Background = System.Windows.Media.Brushes.LightCyan; this.tSerie.IsReadOnly = true;
                    this.tCampo.Background = System.Windows.Media.Brushes.White; this.tCampo.IsReadOnly = false;
                    this.tOrario.Background = System.Windows.Media.Brushes.White; this.tOrario.IsReadOnly = false;
                    this.tCampo.Focus();
                    break;
                case "T":
                    this.tSerie.Text = tipo;
                    for (i = 0; i < componentiBatteria; i++) lNome[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) lNome[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) bCerca[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) bCerca[i].Visibility = Visibility.Hidden;
                    // Type T shows zero totals and zero positions instead of good counts, and also
                    // shows the trophy list.
                    for (i = 0; i < componentiBatteria; i++) tTotBuoni[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) tTotZeri[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) tTotZeri[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) tPosZero[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) tPosZero[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) bTutti0[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) bTutti0[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) bTutti1[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) bTutti1[i].Visibility = Visibility.Hidden;
                    this.tSquadra.Background = System.Windows.Media.Brushes.LightCyan; this.tSquadra.IsReadOnly = true;
                    this.tSerie.Background = System.Windows.Media.Brushes.LightCyan; this.tSerie.IsReadOnly = true;
                    this.tCampo.Background = System.Windows.Media.Brushes.White; this.tCampo.IsReadOnly = false;
                    this.tOrario.Background = System.Windows.Media.Brushes.White; this.tOrario.IsReadOnly = false;
                    this.labelListaTrofei.Visibility = Visibility.Visible;
                    this.listaTrofeiMem.Visibility = Visibility.Visible;
                    // The trophy list is loaded after its controls are made visible.
                    _70_CaricaListaTrofei();
                    this.tCampo.Focus();
                    break;
                default:
                    // All rows are made visible and then rows from componentiBatteria onward are
                    // hidden again, so the net result is names shown only for active rows.
                    for (i = 0; i < y; i++) lNome[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) lNome[i].Visibility = Visibility.Hidden;
                    // Search buttons and good counts are hidden for every row, active or not; good
                    // counts may be shown again just below.
                    for (i = 0; i < y; i++) bCerca[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < y; i++) tTotBuoni[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) bTutti0[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) bTutti0[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) bTutti1[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) bTutti1[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) tTotZeri[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) tTotZeri[i].Visibility = Visibility.Hidden;
                    for (i = 0; i < componentiBatteria; i++) tPosZero[i].Visibility = Visibility.Visible;
                    for (i = componentiBatteria; i < y; i++) tPosZero[i].Visibility = Visibility.Hidden;
                    // Opposite locking from the named types: team and series become editable,
                    // field and time read-only.
                    this.tSquadra.Background = System.Windows.Media.Brushes.White; this.tSquadra.IsReadOnly = false;
                    this.tSerie.Background = System.Windows.Media.Brushes.White; this.tSerie.IsReadOnly = false;
                    this.tCampo.Background = System.Windows.Media.Brushes.LightCyan; this.tCampo.IsReadOnly = true;
                    this.tOrario.Background = System.Windows.Media.Brushes.LightCyan; this.tOrario.IsReadOnly = true;
                    // Only this branch shows the zero-count label and its caption.
                    this.lNumeroZeri.Visibility = Visibility.Visible;
                    this.labelNumeroZeri.Visibility = Visibility.Visible;
                    //CALCOLO I ZERI TUTTI
                    if (numeroZeri > 0 && flagIssf == 0)
                    {
                        this.lNumeroZeri.Content = numeroZeri.ToString();
                        this.lNumeroZeri.Content = numeroZeri;
                        for (i = 0; i < componentiBatteria; i++) tTotBuoni[i].Visibility = Visibility.Visible;
                        for (i = componentiBatteria; i < y; i++) tTotBuoni[i].Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.lNumeroZeri.Content = "Tutti";
                    }
                    // Focus goes to the team box since it is the first editable field here.
                    this.tSquadra.Focus();
                    break;

            }
            // Each active row is laid out left to right at vertical offset inizio + i * passo. For
            // example, with passoOri 5 and a 100-wide name box, spaz goes from 5 to 110 before the
            // bib is placed.
            for (i = 0; i < componentiBatteria; i++)
            {
                spaz = passoOri;
                // The search button takes a column when it is visible or when the type is J;
                // otherwise the name starts at passoOri.
                if (bCerca[i].Visibility == Visibility.Visible | tipo == "J") { bCerca[i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 5); spaz = spaz + Convert.ToInt32(this.bCerca[i].Width) + passoOri; };
                lNome[i].Margin = new Thickness(spaz, inizio + (i * passo), 5, 5);
                // Header labels are placed only while handling row 0, 5 pixels left of the column
                // start and at height inizioLabel.
                if (i == 0) { labelNome[0].Margin = new Thickness(spaz - 5, inizioLabel, 0, 5); labelNome[1].Margin = labelNome[0].Margin; }
                spaz = spaz + Convert.ToInt32(this.lNome[i].Width) + passoOri;
                lPettorale[i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 5);
                if (i == 0) { labelPettorale[0].Margin = new Thickness(spaz - 5, inizioLabel, 0, 0); }
                spaz = spaz + Convert.ToInt32(this.lPettorale[i].Width) + passoOri;

                // The generic results header is hidden; the per-target headers below take its
                // place.
                if (i == 0) { labelRisultati[0].Visibility = Visibility.Hidden; }
                // One cell per target in the series, each advancing spaz by its width minus 1 so
                // neighbouring cells share a one-pixel border.
                for (int x = 0; x < MainWindow.glo.piattelliSerie; x++)
                {
                    lPiattello[x, i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 0);
                    // Target headers sit 20 pixels above the first row.
                    if (i == 0) { nomePiattello[x, 0].Margin = new Thickness(spaz, inizio - 20, 0, 0); }
                    if (i == componentiBatteria)
                    {
                        nomePiattello[x, 1].Margin = new Thickness(spaz, inizio - 20, 0, 0);
                        if (lPiattello[x, i].Visibility == System.Windows.Visibility.Visible) nomePiattello[x, 1].Visibility = Visibility.Visible;
                        else nomePiattello[x, 1].Visibility = Visibility.Hidden;
                    }
                    spaz = spaz + Convert.ToInt32(this.lPiattello[x, i].Width) - 1;
                    // Where Spz marks a target with 1, a 7-pixel gap follows it. For example,
                    // 20-wide cells advance by 19, or by 26 after a marked target.
                    if (Spz[x] == 1) spaz += 7;
                }

                // An extra passoOri separates the last target cell from the total.
                spaz += passoOri;
                if (i == 0) { labelTotale[0].Margin = new Thickness(spaz - 5, inizioLabel, 0, 0); labelTotale[1].Margin = new Thickness(spaz - 5, inizioLabel, 0, 0); }
                lTotale[i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 5);
                spaz = spaz + Convert.ToInt32(this.lTotale[i].Width) + passoOri;

                // Optional columns take space only when visible; otherwise their header is hidden
                // and spaz does not move, so the next column shifts left.
                if (this.tPosZero[i].Visibility == System.Windows.Visibility.Visible)
                {
                    // The header is placed only on row 0, but it is hidden on any row whose field
                    // is not visible. The switch gives all active rows the same visibility, so
                    // these agree.
                    if (i == 0) { this.labelPosZero.Margin = new Thickness(spaz - 5, inizioLabel, 0, 0); this.labelPosZero.Visibility = Visibility.Visible; };
                    this.tPosZero[i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 5);
                    spaz = spaz + Convert.ToInt32(this.tPosZero[i].Width) + passoOri;
                }
                else
                {
                    this.labelPosZero.Visibility = Visibility.Hidden;
                }
                if (this.tTotZeri[i].Visibility == System.Windows.Visibility.Visible)
                {
                    if (i == 0) { this.labelTotZeri[0].Margin = new Thickness(spaz - 5, inizioLabel, 0, 0); this.labelTotZeri[0].Visibility = Visibility.Visible; this.labelTotZeri[1].Margin = new Thickness(spaz - 5, inizioLabel, 0, 0); this.labelTotZeri[1].Visibility = Visibility.Visible; };
                    this.tTotZeri[i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 5);
                    spaz = spaz + Convert.ToInt32(this.tTotZeri[i].Width) + passoOri;
                }
                else
                {
                    this.labelTotZeri[0].Visibility = Visibility.Hidden;
                    this.labelTotZeri[1].Visibility = Visibility.Hidden;
                }
                if (this.tTotBuoni[i].Visibility == System.Windows.Visibility.Visible)
                {
                    // Unlike the other headers, the good-count header is aligned at spaz without
                    // the 5-pixel shift.
                    if (i == 0) { this.labelTotBuoni[0].Margin = new Thickness(spaz, inizioLabel, 0, 0); this.labelTotBuoni[0].Visibility = Visibility.Visible; this.labelTotBuoni[1].Margin = new Thickness(spaz, inizioLabel, 0, 0); this.labelTotBuoni[1].Visibility = Visibility.Visible; };
                    this.tTotBuoni[i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 5);
                    spaz = spaz + Convert.ToInt32(this.tTotBuoni[i].Width) + passoOri;
                }
                else
                {
                    this.labelTotBuoni[0].Visibility = Visibility.Hidden;
                    this.labelTotBuoni[1].Visibility = Visibility.Hidden;
                }
                // The repeat button is always placed, regardless of type.
                this.bRipeti[i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 5);
                spaz = spaz + Convert.ToInt32(this.bRipeti[i].Width) + passoOri;
                // The two bulk-entry buttons follow the repeat button only when the switch made
                // them visible.
                if (this.bTutti0[i].Visibility == System.Windows.Visibility.Visible)
                {
                    this.bTutti0[i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 5);
                    spaz = spaz + Convert.ToInt32(this.bTutti0[i].Width) + passoOri;
                }
                if (this.bTutti1[i].Visibility == System.Windows.Visibility.Visible)
                {
                    this.bTutti1[i].Margin = new Thickness(spaz, inizio + (i * passo), 0, 5);
                    spaz = spaz + Convert.ToInt32(this.bTutti1[i].Width) + passoOri;
                }
                spaz = spaz + Convert.ToInt32(this.bTutti1[i].Width) + passoOri;
            }
            // Rows beyond the battery size lose their search, repeat, bib, total and target cells;
            // names and the other fields were already hidden by the switch.
            for (i = componentiBatteria; i < y; i++)
            {
                this.bCerca[i].Visibility = Visibility.Hidden;
                this.bRipeti[i].Visibility = Visibility.Hidden;
                this.lPettorale[i].Visibility = Visibility.Hidden;
                this.lTotale[i].Visibility = Visibility.Hidden;
                for (int j = 0; j < MainWindow.glo.piattelliSerie; j++)
                {
                    this.lPiattello[j, i].Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
