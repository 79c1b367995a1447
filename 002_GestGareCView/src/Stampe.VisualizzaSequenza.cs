/*
 * Builds the print and on-screen outputs of this results page for the year and race held in
 * MainWindow.glo, passing SQL text to MainWindow._controller. The bib print handler selects
 * athletes and writes one header row plus numbered detail rows into the print tables. It then
 * starts an external viewer, named in an ini file, and passes it the header id inside a Base64
 * argument. The sequence handler fills one grid per time slot. When the time-table box is ticked
 * it also fills a second grid with comment rows, which LoadingRow, DisegnaCommento and GetCell
 * later cover with a banner. CreaGriglia lays out a printable grid of heats and athletes, field by
 * field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using GestGareC_Controller;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Stampe.xaml
    /// </summary>
    public partial class Stampe : Page
    {
        /// <summary>
        /// Both cDaPettorale and cAPettorale need a selection, because Items[SelectedIndex] with
        /// index -1 throws. Their values go unquoted into BETWEEN, so they are expected to be
        /// numbers.
        /// </summary>
        private void bStampaPettorali_Click(object sender, RoutedEventArgs e)
        {
            string tipoStampa = MainWindow.glo.tipoStampa;

            string queryPettorali = "";

            // When glo.bibNumber is false the number comes from batterie_posizione.Pettorale,
            // otherwise from iscrizioni.BibNumber. Both queries read only heats with Serie '1',
            // and DISTINCT merges identical rows of an athlete found in several heats.
            if (!MainWindow.glo.bibNumber)
            {
                queryPettorali = "SELECT DISTINCT b.Pettorale,c.Cognome_Nome,  c.Squadra, c.Nazione,Codice_Regione_Tessera FROM gestgaredb.batterie a, gestgaredb.batterie_posizione b, gestgaredb.iscrizioni c \r\n                where a.ID = b.IdBatteria and \r\n                a.Anno = " + MainWindow.glo.anno.ToString() + " and a.Gara = " + MainWindow.glo.gara.ToString() + " and b.Progressivo = c.Progressivo and b.Reiscrizione = c.Reiscrizione and a.Anno = c.Anno and\r\n               a.Gara = c.Gara and a.Serie = '1'\r\n               and b.Pettorale between " + cDaPettorale.Items[cDaPettorale.SelectedIndex].ToString().Trim() + " and " + cAPettorale.Items[cAPettorale.SelectedIndex].ToString().Trim() + " ";
            }
            else
            {
                queryPettorali = "SELECT DISTINCT c.BibNumber,c.Cognome_Nome,  c.Squadra, c.Nazione,Codice_Regione_Tessera FROM gestgaredb.batterie a, gestgaredb.batterie_posizione b, gestgaredb.iscrizioni c \r\n                where a.ID = b.IdBatteria and \r\n                a.Anno = " + MainWindow.glo.anno.ToString() + " and a.Gara = " + MainWindow.glo.gara.ToString() + " and b.Progressivo = c.Progressivo and b.Reiscrizione = c.Reiscrizione and a.Anno = c.Anno and\r\n               a.Gara = c.Gara and a.Serie = '1'\r\n               and c.BibNumber between " + cDaPettorale.Items[cDaPettorale.SelectedIndex].ToString().Trim() + " and " + cAPettorale.Items[cAPettorale.SelectedIndex].ToString().Trim() + " ";
            }
            if (cSquadraPettorale.SelectedIndex >= 0)
            {
                // The team item is expected as "team - category": part 0 filters Squadra and part
                // 1 filters Cat_Squadra. For example "12 - A" gives Squadra '12' and Cat_Squadra
                // 'A'. An item without '-' has no part 1, and Split('-')[1] throws.
                queryPettorali = queryPettorali + " and c.Squadra = '" + MainWindow._controller.Safe(cSquadraPettorale.Items[cSquadraPettorale.SelectedIndex].ToString().Trim().Split('-')[0].Trim()) + "' and c.Cat_Squadra = '" + MainWindow._controller.Safe(cSquadraPettorale.Items[cSquadraPettorale.SelectedIndex].ToString().Trim().Split('-')[1].Trim()) + "' ";
            }

            if (cNazionePettorale.SelectedIndex >= 0)
            {
                // Only the text before the first '-' of the nation item is used, so "ITA - Italia"
                // filters on 'ITA'.
                queryPettorali = queryPettorali + "and c.Nazione = '" + MainWindow._controller.Safe(cNazionePettorale.Items[cNazionePettorale.SelectedIndex].ToString().Trim().Split('-')[0].Trim()) + "' ";
            }

            // Index -1 (nothing chosen) and index 0 both sort by number only, while 1 to 3 sort
            // first by team, nation or region code. Any other index leaves the query without ORDER
            // BY.
            switch (cOrdineStampaPettorali.SelectedIndex)
            {
                case -1:
                case 0:
                    queryPettorali = queryPettorali + " order by " + (!MainWindow.glo.bibNumber ? " b.Pettorale " : " c.bibnumber");
                    break;
                case 1:
                    queryPettorali = queryPettorali + " order by c.Squadra, " + (!MainWindow.glo.bibNumber ? " b.Pettorale " : " c.bibnumber");
                    break;
                case 2:
                    queryPettorali = queryPettorali + " order by c.Nazione, " + (!MainWindow.glo.bibNumber ? " b.Pettorale " : " c.bibnumber");
                    break;
                case 3:
                    queryPettorali = queryPettorali + " order by Codice_Regione_Tessera, " + (!MainWindow.glo.bibNumber ? " b.Pettorale " : " c.bibnumber");
                    break;
            }

            // The result columns are read by position later: 0 is the number and 1 is the name.
            DataTable dtdaStampare = MainWindow._controller.EseguiQuery(queryPettorali);

            // Each print run adds one header row. The next query takes the highest id as this
            // run's id, which holds only while no other row is inserted into stampetestata in
            // between.
            string query = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values('Statino','pettorale')";
            bool risultato = MainWindow._controller.EseguiQueryGenerica(query);

            DataTable dttestata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

            // Each detail line is "year|race|name|number|footer|index|", and the name is left
            // empty unless cStampaNomePettorale is at index 0. For example race 7, number 12, name
            // hidden, footer "F" and i 0 give "<year>|7||12|F|0|".
            for (int i = 0; i < dtdaStampare.Rows.Count; i++)
            {
                string datiriga = MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";

                datiriga = datiriga + (cStampaNomePettorale.SelectedIndex == 0 ? dtdaStampare.Rows[i][1].ToString().Trim() : "") + "|" + dtdaStampare.Rows[i][0].ToString().Trim() + "|" + tPiedePettorale.Text + "|" + i.ToString().Trim()+ "|";

                // The key of a detail row is the header id plus the 0-based position i. The line
                // text goes through EscapeSqlString before it is quoted.
                query = " insert into gestgaredb.stamperiga values (" + dttestata.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + EscapeSqlString(datiriga) + "')";

                risultato = MainWindow._controller.EseguiQueryGenerica(query);
            }
            Process myProcess = new Process();
            // The viewer executable and the logo path both come from section Generale of
            // gestgarecstampe.ini.
            string pathVisualizzatore = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string pathlogo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            myProcess.StartInfo.FileName = pathVisualizzatore;
            // The argument "headerId|layout|logo||tipoStampa" is encoded as UTF-8 and then Base64,
            // so it reaches the viewer as one token. Index 0 picks the vertical layout; otherwise
            // "bib" is added when mixedTeam is not 0 and "med" when GiochiMediterraneo is set. For
            // example index 1, mixedTeam 0 and GiochiMediterraneo true give
            // "pettoraleorizzontalemed".
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(dttestata.Rows[0][0].ToString().Trim() + "|" + (cTipoStampaPettorali.SelectedIndex == 0 ? "pettoraleverticale" : (MainWindow.glo.mixedTeam == 0 ? MainWindow.glo.GiochiMediterraneo ? "pettoraleorizzontalemed" : "pettoraleorizzontale" : MainWindow.glo.GiochiMediterraneo ? "pettoraleorizzontalebibmed" : "pettoraleorizzontalebib")) + "|" + pathlogo + "||" + tipoStampa);
            myProcess.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
            myProcess.Start();
            // Start does not wait for the viewer, so this message shows as soon as the process is
            // launched.
            MessageBox.Show("Elaborazione completata");

        }

        /// <summary>
        /// A day must be selected; its combo text is used as the Data value in every query below.
        /// </summary>
        private void bVisualizzaSequenza_Click(object sender, RoutedEventArgs e)
        {
            if (cGiornoODTSequenza.SelectedIndex <0)
            {
                MessageBox.Show("Giorno non selezionato.");
                return;
            }
            // Returns one row per (Orario, idgara) pair for that day's heats whose Serie is purely
            // numeric. The columns by position are 0 Orario, 1 Campo, 2 Squadra, 3 Serie, 4
            // Batteria and 5 idgara. The Campo list comes from programma_campi through Sequenza
            // and uses a two-digit pad, so "2" sorts before "10"; the other lists are sorted by
            // the heat's own Campo.
            string query = "select Orario,  (select DISTINCT group_concat(Campo order by RIGHT(CONCAT('00',Campo),2) SEPARATOR '|') from \r\n                gestgaredb.programma_campi b where a.idgara = b.idprogramma and exists \r\n                (Select * from gestgaredb.batterie c where Anno = " + MainWindow.glo.anno.ToString() + " and Gara =  " + MainWindow.glo.gara.ToString() + "\r\n                and Data = '" + cGiornoODTSequenza.Text + "' \r\n\t\t\t\tand Serie REGEXP '^[0-9]+$' and c.Campo = b.Sequenza and c.Orario = a.Orario) )  'Campo' ,\r\n            group_concat(Squadra order by Campo separator '|') 'Squadra'  ,\r\n            group_concat(Serie order by Campo separator '|') 'Serie' ,\r\n            group_concat(Batteria order by Campo separator '|') 'Batteria' , idgara\r\n            from gestgaredb.batterie a where Anno = " + MainWindow.glo.anno.ToString() + " and Gara =  " + MainWindow.glo.gara.ToString() + "\r\n            and Data = '" + cGiornoODTSequenza.Text + "' \r\n            and Serie REGEXP '^[0-9]+$'\r\n            group by Orario, idgara\r\n            order by Orario";

            DataTable dt = MainWindow._controller.EseguiQuery(query);

            DataTable daVisualizzare = new DataTable();

            if (dt.Rows.Count>0)
            {
                // Adds three columns per physical field used that day. For example CampoFisico 1
                // and 2 give Campo, Batteria 1, Campo 1, Serie 1, Batteria 2, Campo 2, Serie 2.
                query = "Select CampoFisico from gestgaredb.batterie where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and Data = '" + cGiornoODTSequenza.Text + "' group by campofisico order by campofisico";
                DataTable campifisici = MainWindow._controller.EseguiQuery(query);

                // This first column is headed "Campo" but holds the time slot, as r[0] below
                // shows.
                daVisualizzare.Columns.Add("Campo");
                for (int i = 0; i < campifisici.Rows.Count; i++)
                {
                    daVisualizzare.Columns.Add("Batteria " + campifisici.Rows[i][0].ToString().Trim());
                    daVisualizzare.Columns.Add("Campo " + campifisici.Rows[i][0].ToString().Trim());
                    daVisualizzare.Columns.Add("Serie " + campifisici.Rows[i][0].ToString().Trim());

                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The mapping is by position: campiriga holds the Squadra list,
                    // campifisiciriga the Campo list, seriecampiriga the Serie list and
                    // squadrecampiriga the Batteria list. All four are read with the same index j,
                    // so they must line up in length and order.
                    string[] campiriga = dt.Rows[i][2].ToString().Trim().Split('|');
                    string[] campifisiciriga = dt.Rows[i][1].ToString().Trim().Split('|');
                    string[] seriecampiriga = dt.Rows[i][3].ToString().Trim().Split('|');
                    string[] squadrecampiriga = dt.Rows[i][4].ToString().Trim().Split('|');
                    DataRow r = daVisualizzare.NewRow();
                    r[0] = dt.Rows[i][0].ToString().Trim();
                    for (int j = 0; j < campiriga.Length; j++)
                    {
                       
                        // Looks for the "Campo X" header that matches the field name. If no header
                        // matches, colonna stays 0 and r[colonna-1] throws.
                        int colonna = 0;
                        for (int k = 1;k<daVisualizzare.Columns.Count;k++)
                        {
                            if (daVisualizzare.Columns[k].ColumnName == "Campo " + campifisiciriga[j])
                            {
                                colonna = k;
                                break;
                            }
                        }
                        // The Batteria value goes in the column before the match, Squadra in the
                        // match and Serie after it. For example field 2 with Batteria 5, Squadra 3
                        // and Serie 1 fills Batteria 2=5, Campo 2=3 and Serie 2=1.
                        r[colonna-1] = squadrecampiriga[j];
                        r[colonna] = campiriga[j];
                        r[colonna+ 1] = seriecampiriga[j];
                    }
                    daVisualizzare.Rows.Add(r);
                }


            }
            // When dt has no rows the grid is bound to an empty table with no columns.
            dgODTSequenza.ItemsSource = daVisualizzare.DefaultView;
            // ==========================
            // TIME TABLE
            // ==========================
            if (chTimeTable.IsChecked == true)
            {

                // numeroserie is reset and ends up holding the highest series number among the
                // slots shown.
                numeroserie = 0;
                DataTable dt1 = new DataTable();
                dt1.Columns.Add("Orario");
                // 1) Leggi tutti i campi del programma per la gara/anno
                query = @"select Campo from 
                gestgaredb.programma_campi b where b.idprogramma in (select id from gestgaredb.programma where Anno = " + MainWindow.glo.anno.ToString() + " and Gara =  " + MainWindow.glo.gara.ToString() + ") order by Sequenza";
                // The headers come from every field of every program of this year and race, in
                // Sequenza order. If the same field name appears twice, Columns.Add throws
                // DuplicateNameException.
                DataTable campi = MainWindow._controller.EseguiQuery(query);
                for (int i = 0; i < campi.Rows.Count; i++)
                {
                    dt1.Columns.Add("Campo " + campi.Rows[i][0].ToString().Trim());
                }

                // 2) Una riga per orario con squadra e serie per campo,
                //    seguita dall'eventuale commento fino al prossimo orario
                string prossimoorario = "";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow nr = dt1.NewRow();
                    nr[0] = dt.Rows[i][0].ToString().Trim();
                    // Here the columns map as named: 1 is the Campo list, 2 is Squadra and 3 is
                    // Serie.
                    string[] campiriga = dt.Rows[i][1].ToString().Trim().Split('|');
                    string[] squadrecampiriga = dt.Rows[i][2].ToString().Trim().Split('|');
                    string[] serierighe = dt.Rows[i][3].ToString().Trim().Split('|');
                    for (int j = 0; j < campiriga.Length; j++) {
                        // The REGEXP filter lets only digit-only Serie values through, so
                        // Convert.ToInt32 parses them unless they are too large for int.
                        if (numeroserie < Convert.ToInt32(serierighe[j])) numeroserie = Convert.ToInt32(serierighe[j]);
                        for (int k = 1;k<dt1.Columns.Count;k++)
                        {

                            if (dt1.Columns[k].ColumnName == "Campo " + campiriga[j])
                            {
                                // For example Squadra 3 and Serie 2 give "Sq. 3 - S.2". A field
                                // with no matching header is skipped.
                                nr[k] = "Sq. " + squadrecampiriga[j] + " - S." + serierighe[j];
                                break;
                            }
                        }
                    }
                    dt1.Rows.Add(nr);
                    string orarioattuale = dt.Rows[i][0].ToString().Trim();
                    prossimoorario = "";
                    // For the last slot prossimoorario stays "", so its query has no upper bound.
                    if (i < dt.Rows.Count - 1) prossimoorario = dt.Rows[i + 1][0].ToString().Trim();
                    // Giorno is the day's position in the combo plus one; the second entry gives
                    // 2. The orario bounds compare against quoted strings.
                    query = @"select * from batteriecommento where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and Giorno = " + (cGiornoODTSequenza.SelectedIndex + 1).ToString() + " and orario > '" + orarioattuale + "' ";
                    if (prossimoorario != "")
                    {
                        query = query + " and orario < '" + prossimoorario + "'";
                    }
                    DataTable commenti = MainWindow._controller.EseguiQuery(query);
                    // Only the first comment between two slots is added, and only when a next slot
                    // exists. Comments after the last slot are added after the loop. Column 0
                    // takes result column 3, column 1 gets the "COMMENTO" marker that LoadingRow
                    // looks for, and column 2 takes the text from result column 4.
                    if (commenti.Rows.Count>0 && prossimoorario != "")
                    {
                        DataRow nr1 = dt1.NewRow();
                        nr1[0] = commenti.Rows[0][3].ToString().Trim();
                        nr1[1] = "COMMENTO";
                        nr1[2] = commenti.Rows[0][4].ToString();
                        dt1.Rows.Add(nr1);

                    }



                }
                string uorarioattuale = "";
                // After the loop prossimoorario is "" whenever dt had rows, so this picks the last
                // slot. With no slots uorarioattuale stays "", and the query returns every comment
                // of the day whose orario sorts above "".
                if (prossimoorario=="" && dt.Rows.Count > 0) {
                        uorarioattuale = dt.Rows[dt.Rows.Count - 1][0].ToString().Trim(); }
                    query = @"select * from batteriecommento where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and Giorno = " + (cGiornoODTSequenza.SelectedIndex + 1).ToString() + " and orario > '" + uorarioattuale + "' ";
                    DataTable ucommenti = MainWindow._controller.EseguiQuery(query);
                    // Unlike inside the loop, every trailing comment is added, in result order.
                    if (ucommenti.Rows.Count > 0)
                    {
                        for (int k = 0; k < ucommenti.Rows.Count; k++) { 
                        DataRow nr1 = dt1.NewRow();
                        nr1[0] = ucommenti.Rows[k][3].ToString().Trim();
                        nr1[1] = "COMMENTO";
                        nr1[2] = ucommenti.Rows[k][4].ToString();
                        dt1.Rows.Add(nr1);

                        }

                    }

                dgODTSequenzaNew.ItemsSource = dt1.DefaultView;

                // The flag is cleared before timer.Start, so it reads false for the rows just
                // bound.
                colorsAppliedTimeTable = false;
                timer.Start();
            }
            else
            {
                // Without the time table, the second grid shows the same view as the first.
                dgODTSequenzaNew.ItemsSource = daVisualizzare.DefaultView;
            }

        }

        /// <summary>
        /// LoadingRow fires before the row's cells exist, so the banner is drawn in the row's
        /// Loaded handler. Only rows whose second column is "COMMENTO" get a banner, with the text
        /// "&lt;time&gt; -&lt;comment&gt;", for example "10:30 -Pause".
        /// </summary>
        private void dgODTSequenzaNew_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            DataRowView drv = e.Row.Item as DataRowView;
            if (drv == null) return;
            string tipo = drv[1].ToString();
            if (tipo != "COMMENTO") return;
            // Quando la riga è pronta, personalizziamo le celle
            e.Row.Loaded += (s, ev) =>
            {
                DisegnaCommento(e.Row, drv[0].ToString() + " -" + drv[2].ToString());
            };
        }
        private void DisegnaCommento(DataGridRow row, string testo)
        {
            // UpdateLayout forces the row template and its cells to be generated, so the presenter
            // and cells can be found.
            row.UpdateLayout();

            var presenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null) return;

            // nascondi contenuto di tutte le celle tranne la prima
            for (int i = 1; i < dgODTSequenzaNew.Columns.Count; i++)
            {
                // Cells from index 1 onward are emptied, made borderless and transparent so the
                // banner shows through; column 0 keeps the time.
                var c = GetCell(row, i);
                if (c != null)
                {
                    c.BorderThickness = new Thickness(0);
                    c.Background = Brushes.Transparent;
                    c.Content = null;
                }
            }

            // Crea un Border visivo a destra della prima colonna (Orario)
            double width = dgODTSequenzaNew.Columns[0].ActualWidth;

            // The banner starts at the right edge of column 0 and spans the rest of the grid less
            // 20. For example grid 800 and column 0 100 give a left margin of 100 and a width of
            // 680. IsHitTestVisible false lets clicks reach the row underneath.
            var banner = new Border
            {
                Background = Brushes.LightGoldenrodYellow,
                BorderBrush = Brushes.DarkGray,
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(width, 0, 0, 0),
                Width = dgODTSequenzaNew.ActualWidth - width-20,
                IsHitTestVisible = false,
                Child = new TextBlock
                {
                    Text = testo,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(8,0,0,0)
                }
            };

            // Aggiungi Border dentro il Grid della DataGrid
            var grid = VisualTreeHelper.GetParent(presenter) as Grid;
            // The banner is added next to the cells presenter inside its parent Grid. If that
            // parent is not a Grid, nothing is drawn.
            if (grid != null) grid.Children.Add(banner);
        }


        /// <summary>
        /// Ottiene la DataGridCell per una riga e un indice di colonna.
        /// </summary>
        /// <param name="row">Riga della DataGrid (DataGridRow)</param>
        /// <param name="column">Indice della colonna (0‑based)</param>
        /// <returns>La cella corrispondente o null se non presente.</returns>
        private DataGridCell GetCell(DataGridRow row, int column)
        {
            // DataGridCellsPresenter contiene le celle della riga
            var presenter = FindVisualChild<DataGridCellsPresenter>(row);
            // A row whose template is not yet applied has no presenter, so ApplyTemplate runs and
            // the search is repeated.
            if (presenter == null)
            {
                row.ApplyTemplate();
                presenter = FindVisualChild<DataGridCellsPresenter>(row);
            }

            // ContainerFromIndex gives null when the cell for that column has not been generated,
            // which is why callers check for null.
            return presenter?.ItemContainerGenerator.ContainerFromIndex(column)
                   as DataGridCell;
        }


        /// <summary>
        /// Builds the printable sequence grid into odt; the two console timestamps mark the start
        /// and end of the run.
        /// </summary>
        private void CreaGriglia()
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            int anno = MainWindow.glo.anno;
            int gara = MainWindow.glo.gara;

            DataTable tempGriglia = new DataTable();

            // The padded ordering turns "2" into "02" and leaves "10" as "10", so fields sort
            // numerically up to two digits.
            string querycampi = @"
        SELECT DISTINCT Campo
        FROM gestgaredb.programma_campi
        WHERE idprogramma = " + MainWindow.glo.idgara.ToString() + @"
        ORDER BY RIGHT(CONCAT('00', Campo),2)";

            DataTable campi = MainWindow._controller.EseguiQuery(querycampi);
            // With no fields the method returns early and odt keeps its previous content.
            if (campi.Rows.Count == 0) return;

            // Lista dei campi nel giusto ordine
            List<string> campoList = campi.AsEnumerable()
                .Select(r => r["Campo"].ToString())
                .ToList();

            // Colonne per ogni campo
            foreach (string campo in campoList)
            {
                // Each field gets five columns: B for the heat, P for the number or labels, N for
                // the name, C for the category and Q for the qualification or nation.
                tempGriglia.Columns.Add("B_" + campo);
                tempGriglia.Columns.Add("P_" + campo);
                tempGriglia.Columns.Add("N_" + campo);
                tempGriglia.Columns.Add("C_" + campo);
                tempGriglia.Columns.Add("Q_" + campo);
            }

            // Riga intestazione campi
            DataRow intestazione = tempGriglia.NewRow();
            foreach (string campo in campoList)
            {
                intestazione["B_" + campo] = "";
                intestazione["P_" + campo] = "CAMPO " + campo;
                intestazione["N_" + campo] = "";
                intestazione["C_" + campo] = "";
                intestazione["Q_" + campo] = "";
            }
            tempGriglia.Rows.Add(intestazione);

            // riga vuota
            DataRow vuota = tempGriglia.NewRow();
            tempGriglia.Rows.Add(vuota);

            // Series index 0 means all series; MatPom index 0 means all, 1 means 'M' and any other
            // means 'P'. Because && binds tighter than ||, the day filter applies when scorrere is
            // 0, or when scorrere is 1 and a day is selected. With scorrere 0 and no day selected,
            // Items[-1] throws.
            string queryorari = @"
        SELECT DISTINCT Orario
        FROM gestgaredb.batterie
        WHERE Anno = " + anno + @" AND Gara = " + gara + 
        (cSerieODT.SelectedIndex <= 0 ? "" : " and Serie = '" + cSerieODT.Items[cSerieODT.SelectedIndex].ToString().Trim() + "' ")
         + " " + (
            (MainWindow.glo.scorrere == 0 || MainWindow.glo.scorrere == 1 && this.cGiornoODT.SelectedIndex >= 0) ? " and Data = '" + cGiornoODT.Items[cGiornoODT.SelectedIndex].ToString().Trim() + "' " : "") + @"
        " + ((cOdtMatPom.SelectedIndex == 0) ? "" : (cOdtMatPom.SelectedIndex == 1 ? " and MatPom = 'M' " : " and MatPom = 'P' ")) +
        @"
        ORDER BY Orario";

            DataTable orari = MainWindow._controller.EseguiQuery(queryorari);


            // QUERY UNICA per tutte le batterie
            string querybatterie = @"
        SELECT
            ID,
           ( SELECT DISTINCT b.Campo
        FROM gestgaredb.programma_campi b
        WHERE idprogramma = " + MainWindow.glo.idgara.ToString() + @"
        and b.Sequenza = a.Campo ) 'Campo',
            Orario,
            Batteria,
            Squadra,
            Serie
        FROM gestgaredb.batterie a
        WHERE Anno = " + anno + @" AND Gara = " + gara + " " + ((cOdtMatPom.SelectedIndex == 0) ? "" : (cOdtMatPom.SelectedIndex == 1 ? " and MatPom = 'M' " : " and MatPom = 'P' ")) +
            (cSerieODT.SelectedIndex <= 0 ? "" : " and Serie = '" + cSerieODT.Items[cSerieODT.SelectedIndex].ToString().Trim() + "' ")
            + " " + ((MainWindow.glo.scorrere == 0 || MainWindow.glo.scorrere == 1 && this.cGiornoODT.SelectedIndex >= 0) ? "and Data = '" + cGiornoODT.Items[cGiornoODT.SelectedIndex].ToString().Trim() + "' " : "");

            // Campo is the field name found in programma_campi by matching Sequenza. A heat with
            // no match gets null, which ToString turns into "", so it never matches campoList. The
            // index below keeps only the first heat for each (field, time) pair.
            DataTable tuttebatterie = MainWindow._controller.EseguiQuery(querybatterie);


            // Trasformo in dictionary per ricerca O(1)
            var batterieIndex = tuttebatterie.AsEnumerable()
                .GroupBy(r =>
                    (r["Campo"].ToString(),
                     r["Orario"].ToString()))
                .ToDictionary(
                    g => g.Key,
                    g => g.First()
                );

            // QUERY UNICA SU TUTTI I POSTI DI TUTTE LE BATTERIE
            string queryAllPosizioni = @"
        SELECT
            c.ID AS IdBatteria,
            a.Posizione,
            " + (MainWindow.glo.bibNumber ? "b.bibNumber as 'Pettorale' " : "a.Pettorale") + @",
            b.Cognome_Nome,
            b.Categoria,
            " + (MainWindow.glo.GiochiMediterraneo ? "b.Nazione as 'Qualifica' " : "b.Qualifica") + @"
        FROM gestgaredb.batterie c
        LEFT JOIN gestgaredb.batterie_posizione a
            ON a.IdBatteria = c.ID
        LEFT JOIN gestgaredb.iscrizioni b
            ON b.Progressivo = a.Progressivo
           AND b.Reiscrizione = a.Reiscrizione
           AND b.Anno = c.Anno
           AND b.Gara = c.Gara
        WHERE c.Anno = " + anno + " AND c.Gara = " + gara + "  " + ((cOdtMatPom.SelectedIndex == 0) ? "" : (cOdtMatPom.SelectedIndex == 1 ? " and c.MatPom = 'M' " : " and c.MatPom = 'P' ")) +
            (cSerieODT.SelectedIndex <= 0 ? "" : " and c.Serie = '" + cSerieODT.Items[cSerieODT.SelectedIndex].ToString().Trim() + "' ")
            + " " + ((MainWindow.glo.scorrere == 0 || MainWindow.glo.scorrere == 1 && this.cGiornoODT.SelectedIndex > 0) ? "and Data = '" + cGiornoODT.Items[cGiornoODT.SelectedIndex].ToString().Trim() + "' " : "");

            // The LEFT JOINs keep heats that have no positions; those rows have an empty Posizione
            // and never match the keys "1" to "6". The Pettorale column holds bibNumber when
            // glo.bibNumber is set, and the Qualifica column holds Nazione when GiochiMediterraneo
            // is set.
            DataTable alltPos = MainWindow._controller.EseguiQuery(queryAllPosizioni);


            // convertiamo in dictionary per velocità
            var posIndex = alltPos.AsEnumerable()
                .GroupBy(r => new { IdBatteria = r["IdBatteria"].ToString(),
                    Posizione = r["Posizione"].ToString() })
                .ToDictionary(
                    g => (g.Key.IdBatteria, g.Key.Posizione),
                    g => g.First()
                );

            // Riempimento della DataTable
            for (int i = 0; i < orari.Rows.Count; i++)
            {
                // Each time slot adds nine rows: a team row, a heat detail row, six athlete rows
                // and a blank row. So three slots give 2 + 27 = 29 rows.
                string orario = orari.Rows[i]["Orario"].ToString();

                // Riga principale
                DataRow datiRow = tempGriglia.NewRow();

                // Riga squadre
                foreach (string campo in campoList)
                {
                    if (batterieIndex.TryGetValue((campo, orario), out var su))
                    {
                        // The team label is worded "Squad n." when GiochiMediterraneo is set and
                        // "Squadra n." otherwise.
                        datiRow["P_" + campo] =MainWindow.glo.GiochiMediterraneo? "Squad n. " + su["Squadra"] : "Squadra n. " + su["Squadra"];
                    }

                }
                tempGriglia.Rows.Add(datiRow);

                // Riga dettagli batteria
                DataRow datiRow2 = tempGriglia.NewRow();

                foreach (string campo in campoList)
                {
                    if (batterieIndex.TryGetValue((campo, orario), out var su))
                    {
                        datiRow2["B_" + campo] = "Batt. " + su["Batteria"];
                        datiRow2["P_" + campo] = "Orario " + orario;
                        datiRow2["N_" + campo] = "Sq " + su["Squadra"];
                        // The series label uses the prefix "R." when GiochiMediterraneo is set and
                        // "S." otherwise.
                        datiRow2["C_" + campo] = (MainWindow.glo.GiochiMediterraneo?"R.":"S.") + su["Serie"];

                    }

                }
                tempGriglia.Rows.Add(datiRow2);

                // 6 righe atleti
                for (int j = 1; j <= 6; j++)
                {
                    DataRow atletaRow = tempGriglia.NewRow();

                    foreach (string campo in campoList)
                    {
                        // individuiamo la batteria del campo+orario
                        if (batterieIndex.TryGetValue((campo, orario), out var su))
                        {
                            // The heat number goes in column B only on the first athlete row.
                            string idBat = su["ID"].ToString();

                            // riga batteria
                            if (j == 1)
                                atletaRow["B_" + campo] = su["Batteria"].ToString();

                            // posizione atleta:
                            if (posIndex.TryGetValue((idBat, j.ToString()), out var atl))
                            {
                                // Positions are matched as the text of j, so only positions 1 to 6
                                // appear; any others are ignored, and an empty position leaves its
                                // cells blank.
                                atletaRow["P_" + campo] = atl["Pettorale"].ToString();
                                atletaRow["N_" + campo] = atl["Cognome_Nome"].ToString();
                                atletaRow["C_" + campo] = atl["Categoria"].ToString();
                                atletaRow["Q_" + campo] = atl["Qualifica"].ToString();
                            }
                        }
                    }

                    tempGriglia.Rows.Add(atletaRow);
                }

                // riga vuota
                tempGriglia.Rows.Add(tempGriglia.NewRow());
            }

            // Colonne generate dalla DataTable
            odt.ItemsSource = tempGriglia.DefaultView;

            // Niente intestazioni
            odt.HeadersVisibility = DataGridHeadersVisibility.None;
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }



    }
}
