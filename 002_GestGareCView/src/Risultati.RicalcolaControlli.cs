/*
 * Rebuilds the per-shooter result grid of the Risultati page for the chosen series type, and adds
 * helpers that fill shoot-off and trophy lists, read grid cells back into a table, move keyboard
 * focus, run timer ticks and bind the team ranking. The type string picks which per-row controls
 * are visible and which header fields are editable. A layout pass then positions every active row
 * from left to right. Most queries run through MainWindow._controller, and the shared
 * MainWindow.glo object supplies the gara, year and series size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Microsoft.Win32;
using GestGareC_Model;
using GestGareC_Controller;
using System.Threading.Tasks;
using System.Windows.Threading;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit;
using System.Linq;

namespace GestGareC_View
{
    public partial class Risultati : Page
    {
        /// <summary>
        /// Works in three passes over the parallel control arrays. The switch on tipo sets
        /// visibility for rows 0 to componentiBatteria-1 and editability of the header boxes. The
        /// layout loop then places each active row using the visibility just set. The last loop
        /// hides the row controls from componentiBatteria up to MaxComponentiBatteria. The switch
        /// must run before the layout loop, because the loop reads Visibility to decide which
        /// columns take space.
        /// </summary>
        private void _01_ricalcolaControlli(string tipo)
        {
            int x, y;

            // Records the selected type in the shared MainWindow.glo object before anything else
            // is reset.
            MainWindow.glo.gloTipoRis = tipo;

            _01_ClearRisultati();

            // The zero-count and trophy-list controls start hidden, so only the cases that use
            // them turn them back on.
            tSquadra.Text = "";
            lNumeroZeri.Visibility = Visibility.Hidden;
            labelNumeroZeri.Visibility = Visibility.Hidden;
            labelListaTrofei.Visibility = Visibility.Hidden;
            listaTrofeiMem.Visibility = Visibility.Hidden;

            // Across the three named groups, Squadra and Serie are locked and cyan while Campo and
            // Orario can be edited. The default branch does the reverse.
            switch (tipo)
            {
                // These types show the zero-position, zero-total and both Tutti buttons and hide
                // the search button. The TotBuoni column is shown only under the condition tested
                // below.
                case "I":
                case "J":
                case "F":
                case "S":
                    tSerie.Text = tipo;
                    for (x = 0; x < componentiBatteria; x++)
                       lNome[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        lNome[x].Visibility = Visibility.Hidden;
                   
                    for (x = 0; x < componentiBatteria; x++)
                        tPosZero[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        tPosZero[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tTotZeri[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        tTotZeri[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bCerca[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tTotBuoni[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bTutti0[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        bTutti0[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bTutti1[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        bTutti1[x].Visibility = Visibility.Hidden;
                    
                    tSquadra.Background = System.Windows.Media.Brushes.LightCyan;
                    tSquadra.IsReadOnly = true;
                    tSerie.Background = System.Windows.Media.Brushes.LightCyan;
                    tSerie.IsReadOnly = true;
                    tCampo.Background = System.Windows.Media.Brushes.White;
                    tCampo.IsReadOnly = false;
                    tOrario.Background = System.Windows.Media.Brushes.White;
                    tOrario.IsReadOnly = false;
                    // A positive zero limit outside ISSF mode shows the limit and the good-target
                    // column. For example, numeroZeri 3 with flagIssf 0 puts 3 in the label. Zero
                    // or ISSF mode shows "Tutti".
                    if (numeroZeri > 0 && this.flagIssf == 0)
                    {
                        lNumeroZeri.Content = numeroZeri.ToString();
                        lNumeroZeri.Content = numeroZeri;
                        // This loop covers only the active members of the squad.
                        for (x = 0; x < componentiBatteria; x++)
                            tTotBuoni[x].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        lNumeroZeri.Content = "Tutti";
                    }
                    tCampo.Focus();
                    break;

                // These types use search buttons and good-target totals instead of the zero
                // columns and Tutti buttons.
                case "A":
                case "B":
                case "U":
                case "X":
                    tSerie.Text = tipo;
                    for (x = 0; x < componentiBatteria; x++)
                        lNome[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        lNome[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bCerca[x].Visibility = Visibility.Visible;
                   
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        bCerca[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tTotBuoni[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        tTotBuoni[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tTotZeri[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tPosZero[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bTutti0[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bTutti1[x].Visibility = Visibility.Hidden;
                    
                    tSquadra.Background = System.Windows.Media.Brushes.LightCyan;
                    tSquadra.IsReadOnly = true;
                    tSerie.Background = System.Windows.Media.Brushes.LightCyan;
                    tSerie.IsReadOnly = true;
                    tCampo.Background = System.Windows.Media.Brushes.White;
                    tCampo.IsReadOnly = false;
                    tOrario.Background = System.Windows.Media.Brushes.White;
                    tOrario.IsReadOnly = false;
                    tCampo.Focus();
                    break;

                // The trophy type combines the search button with the zero columns, keeps TotBuoni
                // hidden, and also shows and fills the list of saved trophy teams.
                case "T":
                    tSerie.Text = tipo;
                    for (x = 0; x < componentiBatteria; x++)
                        lNome[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        lNome[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bCerca[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        bCerca[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tTotBuoni[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tTotZeri[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        tTotZeri[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tPosZero[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        tPosZero[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bTutti0[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        bTutti0[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bTutti1[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        bTutti1[x].Visibility = Visibility.Hidden;
                    tSquadra.Background = System.Windows.Media.Brushes.LightCyan;
                    tSquadra.IsReadOnly = true;
                    tSerie.Background = System.Windows.Media.Brushes.LightCyan;
                    tSerie.IsReadOnly = true;
                    tCampo.Background = System.Windows.Media.Brushes.White;
                    tCampo.IsReadOnly = false;
                    tOrario.Background = System.Windows.Media.Brushes.White;
                    tOrario.IsReadOnly = false;
                    labelListaTrofei.Visibility = Visibility.Visible;
                    listaTrofeiMem.Visibility = Visibility.Visible;
                    // Fills listaTrofeiMem, which was made visible on the previous lines.
                    _70_CaricaListaTrofei();
                    tCampo.Focus();
                    break;

                // Any other type leaves tSerie.Text untouched, always shows the zero-count label,
                // and hides every search button and TotBuoni box up to the maximum before the
                // zero-limit check may show some again.
                default:
                    for (x = 0; x < componentiBatteria; x++)
                        lNome[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        lNome[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < MaxComponentiBatteria; x++)
                        bCerca[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < MaxComponentiBatteria; x++)
                        tTotBuoni[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bTutti0[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        bTutti0[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        bTutti1[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        bTutti1[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tTotZeri[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        tTotZeri[x].Visibility = Visibility.Hidden;
                    for (x = 0; x < componentiBatteria; x++)
                        tPosZero[x].Visibility = Visibility.Visible;
                    for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                        tPosZero[x].Visibility = Visibility.Hidden;
                    // The team and series boxes become the editable inputs here, so focus goes to
                    // tSquadra instead of tCampo.
                    tSquadra.Background = System.Windows.Media.Brushes.White;
                    tSquadra.IsReadOnly = false;
                    tSerie.Background = System.Windows.Media.Brushes.White;
                    tSerie.IsReadOnly = false;
                    tCampo.Background = System.Windows.Media.Brushes.LightCyan;
                    tCampo.IsReadOnly = true;
                    tOrario.Background = System.Windows.Media.Brushes.LightCyan;
                    tOrario.IsReadOnly = true;
                    lNumeroZeri.Visibility = Visibility.Visible;
                    labelNumeroZeri.Visibility = Visibility.Visible;
                    if (numeroZeri > 0 && this.flagIssf == 0)
                    {
                        lNumeroZeri.Content = numeroZeri.ToString();
                        lNumeroZeri.Content = numeroZeri;
                        for (x = 0; x < componentiBatteria; x++)
                            tTotBuoni[x].Visibility = Visibility.Visible;

                        for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
                            tTotBuoni[x].Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        lNumeroZeri.Content = "Tutti";
                    }
                    tSquadra.Focus();
                    break;
            }

            int y1,y2;

            // Only active rows are laid out. Each control is placed at the running offset, and
            // then the offset moves past the control's width plus the gap passoOri.
            for (x = 0; x < componentiBatteria; x++)
            {
                // The top of a row is inizio + y1 * passo. For example, with inizio 40 and passo
                // 30, row 2 sits at 100.
                y1 = x % MaxComponentiBatteria;
                y2 = x / MaxComponentiBatteria;

                // y is the running left offset of the row.
                y = passoOri;
                // Type J keeps the search button hidden but still reserves its width. As a result,
                // a J row starts its name column one button width plus passoOri further right than
                // a hidden-button row of type I.
                if (bCerca[x].Visibility == Visibility.Visible | tipo == "J")
                {
                    bCerca[x].Margin = new Thickness(y, inizio + y1 * passo, 0, 5);
                    y += System.Convert.ToInt32(bCerca[x].Width) + passoOri;
                }
                lNome[x].Margin = new Thickness(y, inizio + y1 * passo, 5, 5);
                // The column headers have no per-row copy, so row 0 alone positions them, 5 pixels
                // left of the row-0 control and at height inizioLabel.
                if (x == 0)
                {
                    labelNome[0].Margin = new Thickness(y - 5, inizioLabel, 0, 5);
                    labelNome[1].Margin = labelNome[0].Margin;
                }
                y += System.Convert.ToInt32(lNome[x].Width) + passoOri;
                lPettorale[x].Margin = new Thickness(y, inizio + y1 * passo, 0, 5);
                if (x == 0)
                {
                    labelPettorale[0].Margin = new Thickness(y - 5, inizioLabel, 0, 0);
                    labelPettorale[1].Margin = new Thickness(y - 5, inizioLabel, 0, 0);
                }
                y += System.Convert.ToInt32(lPettorale[x].Width) + passoOri;
                // The result headers stay hidden whenever at least one row is active.
                if (x == 0)
                {
                    labelRisultati[0].Visibility = Visibility.Hidden;
                    labelRisultati[1].Visibility = Visibility.Hidden;
                }
                // Places one cell per target in the series, and the target-name headers follow row
                // 0.
                for (int mmm = 0; mmm < MainWindow.glo.piattelliSerie; mmm++)
                {
                    lPiattello[mmm, x].Margin = new Thickness(y, inizio + y1 * passo, 0, 0);
                    if (x == 0)
                    {
                        nomePiattello[mmm, 0].Margin = new Thickness(y, inizio - 20, 0, 0);
                    }
                    if (x == componentiBatteria)
                    {
                        nomePiattello[mmm, 1].Margin = new Thickness(y, inizio - 20, 0, 0);
                        if (lPiattello[mmm, x].Visibility == Visibility.Visible)
                            nomePiattello[mmm, 1].Visibility = Visibility.Visible;
                        else
                            nomePiattello[mmm, 1].Visibility = Visibility.Hidden;
                    }
                    // Cells advance by their width minus one, so adjacent target cells overlap by
                    // a pixel.
                    y += System.Convert.ToInt32(lPiattello[mmm, x].Width) - 1;
                    
                    // A target flagged 1 in Spz adds 7 pixels after itself. For example, with
                    // 20-pixel cells starting at 100 and Spz[1] set, the cells land at 100, 119
                    // and 145.
                    if (Spz[mmm] == 1) y += 7;
                }
                // Extra gap between the last target cell and the total.
                y += passoOri;
                if (x == 0)
                {
                    labelTotale[0].Margin = new Thickness(y - 5, inizioLabel, 0, 0);
                    labelTotale[1].Margin = new Thickness(y - 5, inizioLabel, 0, 0);
                }
                lTotale[x].Margin = new Thickness(y, inizio + y1 * passo, 0, 5);
                y += System.Convert.ToInt32(lTotale[x].Width) + passoOri;
                // Optional columns take space only when visible, so later columns shift left when
                // they are hidden. The shared header follows the same visibility.
                if (tPosZero[x].Visibility == Visibility.Visible)
                {
                    if (x == 0)
                    {
                        labelPosZero.Margin = new Thickness(y - 5, inizioLabel, 0, 0);
                        labelPosZero.Visibility = Visibility.Visible;
                    }
                    tPosZero[x].Margin = new Thickness(y, inizio + y1 * passo, 0, 5);
                    y += System.Convert.ToInt32(tPosZero[x].Width) + passoOri;
                }
                else
                {
                    labelPosZero.Visibility = Visibility.Hidden;
                }
                if (tTotZeri[x].Visibility == Visibility.Visible)
                {
                    if (x == 0)
                    {
                        labelTotZeri[0].Margin = new Thickness(y - 5, inizioLabel, 0, 0);
                        labelTotZeri[0].Visibility = Visibility.Visible;
                        labelTotZeri[1].Margin = new Thickness(y - 5, inizioLabel, 0, 0);
                        labelTotZeri[1].Visibility = Visibility.Visible;
                    }
                    tTotZeri[x].Margin = new Thickness(y, inizio + y1 * passo, 0, 5);
                    y += System.Convert.ToInt32(tTotZeri[x].Width) + passoOri;
                }
                else
                {
                    labelTotZeri[0].Visibility = Visibility.Hidden;
                    labelTotZeri[1].Visibility = Visibility.Hidden;
                }
                // Unlike the other headers, the good-target headers sit at the offset itself with
                // no 5-pixel shift.
                if (tTotBuoni[x].Visibility == Visibility.Visible)
                {
                    if (x == 0)
                    {
                        labelTotBuoni[0].Margin = new Thickness(y, inizioLabel, 0, 0);
                        labelTotBuoni[0].Visibility = Visibility.Visible;
                        labelTotBuoni[1].Margin = new Thickness(y, inizioLabel, 0, 0);
                        labelTotBuoni[1].Visibility = Visibility.Visible;
                    }
                    tTotBuoni[x].Margin = new Thickness(y, inizio + y1 * passo, 0, 5);
                    y += System.Convert.ToInt32(tTotBuoni[x].Width) + passoOri;
                }
                else
                {
                    labelTotBuoni[0].Visibility = Visibility.Hidden;
                    labelTotBuoni[1].Visibility = Visibility.Hidden;
                }
                // The repeat button is always placed, whatever the type.
                bRipeti[x].Margin = new Thickness(y, inizio + y1 * passo, 0, 5);
                y += System.Convert.ToInt32(bRipeti[x].Width) + passoOri;
                if (bTutti0[x].Visibility == Visibility.Visible)
                {
                    bTutti0[x].Margin = new Thickness(y, inizio + y1 * passo, 0, 5);
                    y += System.Convert.ToInt32(bTutti0[x].Width) + passoOri;
                }
                if (bTutti1[x].Visibility == Visibility.Visible)
                {
                    bTutti1[x].Margin = new Thickness(y, inizio + y1 * passo, 0, 5);
                    y += System.Convert.ToInt32(bTutti1[x].Width) + passoOri;
                }
                y += System.Convert.ToInt32(bTutti1[x].Width) + passoOri;
            }

            // Rows past the active count lose their buttons, bib, total and target cells. Names
            // and the optional columns were already hidden in the switch.
            for (x = componentiBatteria; x < MaxComponentiBatteria; x++)
            {
                bCerca[x].Visibility = Visibility.Hidden;
                bRipeti[x].Visibility = Visibility.Hidden;
                lPettorale[x].Visibility = Visibility.Hidden;
                lTotale[x].Visibility = Visibility.Hidden;
                for (int mmy = 0; mmy < MainWindow.glo.piattelliSerie; mmy++)
                {
                    lPiattello[mmy, x].Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Scans the second block of row controls, from componentiBatteria + index up to 2 *
        /// componentiBatteria - 1, and focuses the zero-position box of the first row whose name is
        /// not blank. If every name in that range is blank, focus does not change.
        /// </summary>
        private void _049_PosizionaPrimoPuntatoreISSF(int index)
        {
            int z;
            for (z = componentiBatteria + index; z < componentiBatteria * 2; z++)
            {
                // Trimming means a name made only of spaces counts as empty.
                if (lNome[z].Content.ToString().Trim() != "")
                {
                    tPosZero[z].Focus();
                    System.Windows.Input.Keyboard.Focus(tPosZero[z]);
                    break;
                }
            }
        }

        /// <summary>
        /// Prepara la griglia per il trofeo a squadre+shootoff
        /// </summary>
        private void _050_PreparaShootOffTrofeo()
        {
            // Builds a five-column string table of the shooters in one trophy team for shoot-off
            // selection, then binds it to DGSOTrofei. Each row starts unselected.
            int w;
            int z;
            DataTable gene = new DataTable();
            gene.Columns.Add("Selezionato", typeof(string));
            gene.Columns.Add("Posizione", typeof(string));
            gene.Columns.Add("Pettorale", typeof(string));
            gene.Columns.Add("Nominativo", typeof(string));
            gene.Columns.Add("Totale",typeof(string));
            // If the text does not parse, w becomes 0 and the query looks for team 0.
            xBool = int.TryParse(tSquadraTrofeo.Text, out w);
            // Joins entries to battery positions on both PROGRESSIVO and REISCRIZIONE, limited to
            // this gara, the given team and series 'T', in entry order.
            string query = "SELECT * FROM ISCRIZIONI, BATTERIE, BATTERIE_POSIZIONE WHERE " +
                    "BATTERIE.IDGARA=" + MainWindow.glo.idgara + " AND ISCRIZIONI.IDGARA=" + MainWindow.glo.idgara + " AND " +
                    "BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA AND " +
                    "BATTERIE_POSIZIONE.PROGRESSIVO=ISCRIZIONI.PROGRESSIVO AND " +
                    "BATTERIE_POSIZIONE.REISCRIZIONE=ISCRIZIONI.REISCRIZIONE AND " +
                    "BATTERIE.SQUADRA=" + w + " AND BATTERIE.SERIE='T' ORDER BY BATTERIE_POSIZIONE.PROGRESSIVO";
            DataTable dat = MainWindow._controller.EseguiQuery(query);
            if (dat.Rows.Count > 0)
            {
                for (z = 0; z < dat.Rows.Count; z++)
                {
                    // gene starts empty, so the row just added is always at index z.
                    gene.Rows.Add();
                    gene.Rows[z]["Selezionato"] = "NO";
                    gene.Rows[z]["Posizione"] = dat.Rows[z]["Posizione"].ToString();
                    gene.Rows[z]["Nominativo"] = dat.Rows[z]["Cognome_Nome"].ToString();
                    gene.Rows[z]["Pettorale"] = dat.Rows[z]["Pettorale"].ToString();
                    // The shoot-off total is copied from the Buoni column of the query result.
                    gene.Rows[z]["Totale"] = dat.Rows[z]["Buoni"].ToString();
                }
            }
            dat.Dispose();
            DGSOTrofei.ItemsSource = gene.DefaultView;
            // The grid is locked against touch manipulation and new-row entry, so it shows only
            // the query rows.
            DGSOTrofei.IsManipulationEnabled = false;
            DGSOTrofei.CanUserAddRows = false;
        }

        /// <summary>
        /// Reloads the trophy list from scratch with one entry per series-'T' battery of the
        /// current gara, in team order. For example, team 3 described as Finale appears as
        /// "3-Finale".
        /// </summary>
        private void _70_CaricaListaTrofei()
        {
            listaTrofeiMem.Items.Clear();
            string query = "SELECT * FROM BATTERIE WHERE IDGARA=" + MainWindow.glo.idgara.ToString() + " AND " +
                "SERIE='T' ORDER BY SQUADRA";
            DataTable ddt = MainWindow._controller.EseguiQuery(query);
            if (ddt.Rows.Count > 0)
            {
                for (int i = 0; i < ddt.Rows.Count; i++)
                {
                    string elemento = ddt.Rows[i]["Squadra"].ToString() + "-" + ddt.Rows[i]["Descrizione"].ToString();
                    listaTrofeiMem.Items.Add(elemento);
                }
            }
            ddt.Dispose();
        }

        /// <summary>
        /// Copies the displayed contents of a DataGrid into a new string-column table, using the
        /// column headers as column names.
        /// </summary>
        private DataTable ConvertDataGridToDataTable(DataGrid dataGrid)
        {
            DataTable dataTable = new DataTable();

            // Aggiungi le colonne al DataTable
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                // DataTable column names must be unique, so two columns with the same header text
                // make Add throw.
                dataTable.Columns.Add(column.Header.ToString());
            }

            // Aggiungi le righe al DataTable
            foreach (var item in dataGrid.Items)
            {
                DataRow dataRow = dataTable.NewRow();
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    var column = dataGrid.Columns[i];

                    // Ottieni il contenuto della cella
                    var cellContent = dataGrid.Columns[i].GetCellContent(item);

                    // Only cells that render as a TextBlock are copied. Cells that yield no
                    // TextBlock, such as template cells or rows with no generated container, stay
                    // DBNull.
                    if (cellContent is TextBlock textBlock)
                    {
                        dataRow[i] = textBlock.Text;
                    }
                }
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }
      
        /// <summary>
        /// Waits 200 ms without blocking the UI thread, then queues a keyboard-focus change at
        /// Input priority. The delay lets pending layout and input settle before focus moves.
        /// </summary>
        private async void Sleep(int para)
        {
            await Task.Delay(200);
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                // Codes 1, 2, 3 and 5 each pick one input box, and any other value does nothing.
                switch (para)
                {
                    case 1:
                        System.Windows.Input.Keyboard.Focus(tCampo);
                        break;
                    case 2:
                        System.Windows.Input.Keyboard.Focus(tCampoISSF);
                        break;
                    case 3:
                        System.Windows.Input.Keyboard.Focus(tSquadra);
                        break;
                    case 5:
                        System.Windows.Input.Keyboard.Focus(tPettoraleT);
                        break;
                }
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Acts as a one-shot delay: recalculates the total of the row in gloRiga, then stops the
        /// timer until it is started again.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            _90_calcolaTotale(gloRiga);
            Timer1.Stop();
        }

        /// <summary>
        /// Also one-shot. gloColora 1 colors battery state, 2 colors missing series, and any other
        /// value only stops the timer.
        /// </summary>
        private void timerColora_Tick(object sender, EventArgs e)
        {
            if (gloColora == 1) _96_coloraStatoBatterie();
            if (gloColora == 2) _81_coloraSerieMancanti();
            TimerColora.Stop();
        }

        /// <summary>
        /// Loads the gara, works out the individual-to-series target ratio, and binds one of three
        /// team-ranking queries to dgClassificaSquadre.
        /// </summary>
        private void caricaclassificasquadre()
        {
            DataTable dtGaraEst = new DataTable();
            DataTable dtGara = new DataTable();
            DataTable dtComp = new DataTable();
            DataTable dtAtleti = new DataTable();
            DataTable dtIscritti = new DataTable();
            DataTable dtSquadre = new DataTable();

            // The six tables are filled through ref parameters, and only dtGara is used
            // afterwards.
            bool risposta = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref dtGaraEst,
              ref dtGara, ref dtComp,
                ref dtAtleti, ref dtIscritti, ref dtSquadre);
            if (!risposta)
            {
                System.Windows.MessageBox.Show("La gara non esiste in archivio");
                return;
            }

            // Ind is the ratio of individual targets to targets per series, for example 100 / 25 =
            // 4. It stays 1 if either value does not parse or PiattelliSerie is zero.
            decimal Ind = 1;
            bool x = decimal.TryParse(dtGara.Rows[0]["Piattelli_Ind"].ToString().Trim(), out decimal pInd);
            if (x)
            {
                x = decimal.TryParse(dtGara.Rows[0]["PiattelliSerie"].ToString().Trim(), out decimal pSer);
                if (x && pSer != 0)
                {
                    Ind = pInd / pSer;
                }
            }

            // Expects the programma table to hold a row for this year and gara, since Rows[0] is
            // read directly.
            DataTable dtC = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where Anno = " + MainWindow.glo.anno +
                " and gara = " + MainWindow.glo.gara);
            DataTable oo = new DataTable();
            // A value of "0" selects the standard ordering, which splits into normal and
            // mixed-team rankings. Any other value selects the priority ranking.
            if (dtC.Rows[0][0].ToString().Trim() == "0")
            {
                if(MainWindow.glo.mixedTeam == 0)
                {
                    string xgenere = "";
                    Console.WriteLine("Inizio estrazione " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    // Ind is passed as text formatted with the current culture. The Console lines
                    // time the extraction and the binding.
                    oo = MainWindow._controller._05_ClassificheSquadraNew(MainWindow.glo.anno, MainWindow.glo.gara, true, "1", Ind.ToString().Trim(), xgenere);
                    Console.WriteLine("Fine estrazione " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    // A null result returns early and leaves the previous ranking bound.
                    if (oo == null) return;
                    Console.WriteLine("Inizio binding " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    dgClassificaSquadre.ItemsSource = oo.DefaultView;
                    Console.WriteLine("Fine binding " + DateTime.Now.ToString("HH:mm:ss ffff"));
                }
                else
                {
                    string xgenere = "";
                    Console.WriteLine("Inizio estrazione " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    oo = MainWindow._controller._05_ClassificheSquadraMixedTeam(MainWindow.glo.anno, MainWindow.glo.gara, true, "1",
                        Ind.ToString().Trim(), xgenere, true);
                    Console.WriteLine("Fine estrazione " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    if (oo == null) return;
                    Console.WriteLine("Inizio binding " + DateTime.Now.ToString("HH:mm:ss ffff"));
                    dgClassificaSquadre.ItemsSource = oo.DefaultView;
                    Console.WriteLine("Fine binding " + DateTime.Now.ToString("HH:mm:ss ffff"));
                }
            }
            else
            {
                string xgenere = "";
                DataTable oo1 = MainWindow._controller._05_ClassificheSquadraPrioritaNew(MainWindow.glo.anno, MainWindow.glo.gara, true, "1",
                   Ind.ToString().Trim(), xgenere);
                if (oo1 == null) return;
                dgClassificaSquadre.ItemsSource = oo1.DefaultView;
            }
        }

        /// <summary>
        /// Periodic sync. While glo.aggiornamentoBatteria is positive, it refreshes whichever view
        /// is open on the first tab control. Unlike the other ticks, it does not stop its timer.
        /// </summary>
        private void timerSincro_Tick(object sender, EventArgs e)
        {
            string alfa = "";
            string beta = "";

            // The names of the selected TabItems in tab and tab2 decide what gets refreshed, and
            // an empty name matches nothing.
            var selectedTab1 = tab.SelectedItem as TabItem;

            if (selectedTab1 != null) alfa = selectedTab1.Name;

            var selectedTab2 = tab2.SelectedItem as TabItem;

            if (selectedTab2 != null) beta = selectedTab2.Name;
          

            Int32 x = new Int32();

            if (MainWindow.glo.aggiornamentoBatteria > 0)
            {
                if (alfa == "risultatiSquadra")
                {
                    // The count returned through x is not used here.
                    _01_LeggiRisultati(ref x);
                }

                if (alfa == "finaliISSF")
                {
                    // Sets AGGIORNATA to 1 on every battery of the gara. Then the ISSF grid is
                    // copied to a table from its displayed cells and rebuilt from that table.
                    MainWindow._controller.EseguiQueryGenerica("UPDATE BATTERIE SET AGGIORNATA=1 WHERE IDGARA=" + MainWindow.glo.idgara);
                    DataTable tabella = this.ConvertDataGridToDataTable(dgISSF);
                    this._041_AggiornaGrigliaISSF(tabella, MainWindow.glo.specialita);

                    // Resets the current row to glo.massimoCompBatteria, then focuses the first
                    // named shooter from the start of the second row block.
                    rigaCorrente = glo.massimoCompBatteria;
                    _049_PosizionaPrimoPuntatoreISSF(0);

                }
            }

        }

    }
}
