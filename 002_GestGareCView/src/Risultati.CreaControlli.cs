/*
 * Builds, in code, every control of the results page and registers their event handlers.
 * Competitor rows go into two panels, sk and skISSF. Target headers and one row per series go into
 * skT, five numbered series buttons go into SpSerie, and eight squad rows go into spaSqu. Each
 * control is placed by its left and top Margin, using a running horizontal offset (aal) that grows
 * by each control's width plus a gap. Rows are created once and kept in the partial class's
 * arrays, so other code reaches each control by row index, or by row and target index for the
 * target buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Controller;
namespace GestGareC_View {
    public partial class Risultati : Page {
        /// <summary>
        /// Expects sk, skISSF, skT, SpSerie and spaSqu to be non-null and MaxComponentiBatteria and
        /// MainWindow.glo.piattelliSerie to be set, since all are dereferenced or used as array
        /// sizes here. Each call appends a fresh set of children and never removes earlier ones.
        /// </summary>
        private void _00_creaControlli() {
            // This runs before any Spz lookup below. Both target loops index Spz by target number,
            // so Spz needs at least piattelliSerie entries.
            _00_spaziPiattelli(MainWindow.glo.specialita, tipoBatteria);
            // Every per-row array holds MaxComponentiBatteria * 2 slots. The first half belongs to
            // sk and the second half to skISSF, as the split in the row loop shows.
            bCerca = new Button[MaxComponentiBatteria * 2]; lNome = new Label[MaxComponentiBatteria * 2]; lPettorale = new Label[MaxComponentiBatteria * 2]; lIsc = new Label[MaxComponentiBatteria * 2]; lRei = new Label[MaxComponentiBatteria * 2];
            // lPiattello is indexed [target, row], while nomePiattello holds one header per target
            // for each of the two panels, column 0 for sk and column 1 for skISSF.
            lPiattello = new Button[MainWindow.glo.piattelliSerie, MaxComponentiBatteria * 2]; nomePiattello = new Label[MainWindow.glo.piattelliSerie, 2]; lTotale = new Label[MaxComponentiBatteria * 2];
            tPosZero = new TextBox[MaxComponentiBatteria * 2]; tTotZeri = new TextBox[MaxComponentiBatteria * 2]; tTotBuoni = new TextBox[MaxComponentiBatteria * 2]; bRipeti = new Button[MaxComponentiBatteria * 2]; bTutti0 = new Button[MaxComponentiBatteria * 2];
            bTutti1 = new Button[MaxComponentiBatteria * 2]; bSerieIssf = new Button[5];
            // Each column caption exists twice, one instance per panel, because a WPF element can
            // have only one parent and cannot be added to both sk and skISSF.
            labelNome = new Label[2]; labelNome[0] = new Label(); labelNome[1] = new Label(); labelNome[0].Content = "Nominativo"; labelNome[1].Content = "Nominativo"; labelNome[0].HorizontalContentAlignment = HorizontalAlignment.Left; labelNome[1].HorizontalContentAlignment = HorizontalAlignment.Left;
            sk.Children.Add(labelNome[0]); skISSF.Children.Add(labelNome[1]);
            labelPettorale = new Label[2]; labelPettorale[0] = new Label(); labelPettorale[1] = new Label(); labelPettorale[0].Content = "Pett."; labelPettorale[1].Content = labelPettorale[0].Content; labelPettorale[0].HorizontalContentAlignment = HorizontalAlignment.Left; labelPettorale[1].HorizontalContentAlignment = HorizontalAlignment.Left;
            sk.Children.Add(labelPettorale[0]); skISSF.Children.Add(labelPettorale[1]);
            labelRisultati = new Label[2]; labelRisultati[0] = new Label(); labelRisultati[1] = new Label(); labelRisultati[0].Content = "Piattelli"; labelRisultati[1].Content = labelRisultati[0].Content; labelRisultati[0].HorizontalContentAlignment = HorizontalAlignment.Left; labelRisultati[1].HorizontalContentAlignment = HorizontalAlignment.Left;
            sk.Children.Add(labelRisultati[0]); skISSF.Children.Add(labelRisultati[1]);
            // The Pos.0 caption is the only caption created once, and it goes only into sk.
            labelPosZero = new Label(); labelPosZero.Content = "Pos.0"; labelPosZero.HorizontalContentAlignment = HorizontalAlignment.Left;
            sk.Children.Add(labelPosZero);
            labelTotZeri = new Label[2]; labelTotZeri[0] = new Label(); labelTotZeri[1] = new Label(); labelTotZeri[0].Content = "Tot.0"; labelTotZeri[1].Content = labelTotZeri[0].Content; labelTotZeri[0].HorizontalContentAlignment = HorizontalAlignment.Left; labelTotZeri[1].HorizontalContentAlignment = HorizontalAlignment.Left;
            sk.Children.Add(labelTotZeri[0]); skISSF.Children.Add(labelTotZeri[1]);
            labelTotBuoni = new Label[2]; labelTotBuoni[0] = new Label(); labelTotBuoni[1] = new Label(); labelTotBuoni[0].Content = "Tot.1"; labelTotBuoni[1].Content = labelTotBuoni[0].Content; labelTotBuoni[0].HorizontalContentAlignment = HorizontalAlignment.Left; labelTotBuoni[1].HorizontalContentAlignment = HorizontalAlignment.Left;
            sk.Children.Add(labelTotBuoni[0]); skISSF.Children.Add(labelTotBuoni[1]);
            labelTotale = new Label[2]; labelTotale[0] = new Label(); labelTotale[1] = new Label(); labelTotale[0].Content = "Totale"; labelTotale[1].Content = labelTotale[0].Content; labelTotale[0].HorizontalContentAlignment = HorizontalAlignment.Left; labelTotale[1].HorizontalContentAlignment = HorizontalAlignment.Left;
            sk.Children.Add(labelTotale[0]); skISSF.Children.Add(labelTotale[1]);
            // Scale factor in tenths: every size written as N * spaziPuried / 10 becomes N * 1.2
            // with integer truncation. For example, 24 * 12 / 10 = 28 and 13 * 12 / 10 = 15.
            Int32 spaziPuried = 12;
            // inizioLabel is -5, the top margin of the caption row, a little above the first data
            // row.
            inizioLabel = 0 - 5;
            inizio = 20;
            // passo is the vertical step between competitor rows, 28 with the values above.
            // passoOri (7) is the horizontal gap added after most controls.
            passo = 24 * spaziPuried / 10;
            passoOri = 7;

            Int32 aal = 0;
            // Common control height, 21. The same value is reused as Height for nearly every row
            // control in all panels.
            Int32 _larghezzaBCerca = 18 * spaziPuried / 10;
            // Height of the small numbered target headers, 15 (13 * 12 / 10 truncated).
            Int32 _larghezzaLPiattello = 13 * spaziPuried / 10;
            Int32 _grandCar = 12;
            Int32 smallCar = 9;

            Int32 ii = 0, jj = 0;
            // inizio becomes 40 and stays at that value for every later top margin, including skT
            // and the ISSF headers.
            aal = 0; inizio = inizio + 20;
            for (Int32 kk = 0; kk < MaxComponentiBatteria * 2; kk++) {
                // kk walks both halves. ii is the row within a panel and jj picks the panel. For
                // example, with MaxComponentiBatteria = 6, kk = 8 gives ii = 2, jj = 1, so it is
                // the third row of skISSF.
                ii = kk % MaxComponentiBatteria; jj = kk / MaxComponentiBatteria;
                aal = passoOri;
                // Row top is inizio + (ii - 1) * passo + 5, so row 0 sits at 40 - 28 + 5 = 17 and
                // row 1 at 45. Tag carries kk as an int so the click handler can find its row.
                // FindResource throws if the style or brush key is not found.
                bCerca[kk] = new Button { Width = 40 * spaziPuried / 10, Content = "Ricerca", Height = _larghezzaBCerca, Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 5), Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"), Background = (System.Windows.Media.Brush)FindResource("Gradiente_Blu"), Name = string.Format("bCerca_{0}", kk), Tag = kk }; bCerca[kk].Click += new RoutedEventHandler(bCerca_Click);
                // aal advances past the button and the gap: 7 + 48 + 7 = 62, where the name label
                // starts.
                aal = aal + Convert.ToInt32(bCerca[kk].Width) + passoOri;
                // jj selects the parent panel for this row, and the same test is repeated for
                // every control in the row.
                if (jj == 0) sk.Children.Add(bCerca[kk]);
                else skISSF.Children.Add(bCerca[kk]);
                // The name label is 140 * 1.2 = 168 wide, so the pettorale column starts at 62 +
                // 168 + 7 = 237.
                lNome[kk] = new Label { Width = 140 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 0), Name = string.Format("lNome_{0}", kk) };
                aal = aal + Convert.ToInt32(lNome[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(lNome[kk]);
                else skISSF.Children.Add(lNome[kk]);
                lPettorale[kk] = new Label { Width = 30 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 0), Name = string.Format("lPettorale_{0}", kk) };
                aal = aal + Convert.ToInt32(lPettorale[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(lPettorale[kk]);
                else skISSF.Children.Add(lPettorale[kk]);
                // One clickable button per target in the series. They are laid left to right
                // starting after the pettorale label (x = 280 with the values above).
                for (Int32 j = 0; j < MainWindow.glo.piattelliSerie; j++) {
                    // The Tag is a string packing row and target as kk * 100 + j, so row 3, target
                    // 7 gives "307". The packing stays unambiguous only while piattelliSerie is
                    // below 100. Name uses the same number.
                    lPiattello[j, kk] = new Button { Width = 13 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 0), Tag = (kk * 100 + j).ToString(), Name = string.Format("lPiattello_{0}", (kk * 100 + j)) };
                    // Headers are built only while laying out row 0. Every row starts at the same
                    // aal, so header j lines up with target column j in all rows of both panels.
                    if (kk == 0) {
                        // The sk header sits at top inizioLabel - 20 = -25, above the caption row.
                        nomePiattello[j, 0] = new Label { Width = 13 * spaziPuried / 10, Height = _larghezzaLPiattello, FontSize = smallCar, Content = (j + 1).ToString(), FontWeight = FontWeights.Normal, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.White, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, 0, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(aal, (inizioLabel - 20), 0, 0), Name = string.Format("nomePiattello_{0}", j) };
                        sk.Children.Add(nomePiattello[j, 0]);
                        // The skISSF header starts hidden and sits at top inizio - 20 = 20. Its
                        // content is the 1-based target number, like the sk header.
                        nomePiattello[j, 1] = new Label { Width = 13 * spaziPuried / 10, Height = _larghezzaLPiattello, FontSize = smallCar, Content = (j + 1).ToString(), Visibility = System.Windows.Visibility.Hidden, FontWeight = FontWeights.Normal, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.White, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, 0, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(aal, (inizio - 20), 0, 0), Name = string.Format("nomePiattello_{0}", j) };
                        skISSF.Children.Add(nomePiattello[j, 1]);
                    }
                    // Each target advances aal by width - 1 (15 - 1 = 14), so adjacent borders
                    // overlap by one pixel. Where Spz[j] is 1, seven extra pixels open a visual
                    // gap after that target.
                    aal = aal + Convert.ToInt32(lPiattello[j, kk].Width) - 1; if (Spz[j] == 1) aal = aal + 7;
                    lPiattello[j, kk].Click += new RoutedEventHandler(bPiattello_Click);
                    if (jj == 0) sk.Children.Add(lPiattello[j, kk]);
                    else skISSF.Children.Add(lPiattello[j, kk]);

                }
                // After the last target, aal gets the usual gap before the yellow total label.
                aal = aal + passoOri;
                lTotale[kk] = new Label { Width = 25 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.Yellow, FontWeight = FontWeights.Bold, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 5), Name = string.Format("lTotale_{0}", kk) };
                aal = aal + Convert.ToInt32(lTotale[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(lTotale[kk]);
                else skISSF.Children.Add(lTotale[kk]);
                // The three text boxes share the same layout. Each stores kk in Tag and gets its
                // own KeyDown and LostFocus handlers, so edits can be tied back to the row.
                tPosZero[kk] = new TextBox { Width = 25 * spaziPuried / 10, Height = _larghezzaBCerca, Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 5), Focusable = true, IsEnabled = true, Tag = kk, Name = string.Format("tPosZero_{0}", kk), Text = "" }; tPosZero[kk].KeyDown += tPosZero_KeyDown; tPosZero[kk].LostFocus += tPosZero_LostFocus;
                aal = aal + Convert.ToInt32(tPosZero[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(tPosZero[kk]);
                else skISSF.Children.Add(tPosZero[kk]);
                tTotZeri[kk] = new TextBox { Width = 25 * spaziPuried / 10, Height = _larghezzaBCerca, Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 5), Tag = kk, Name = string.Format("tTotZeri_{0}", kk), Text = "" }; tTotZeri[kk].KeyDown += tTotZeri_KeyDown; tTotZeri[kk].LostFocus += tTotZeri_LostFocus;
                aal = aal + Convert.ToInt32(tTotZeri[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(tTotZeri[kk]);
                else skISSF.Children.Add(tTotZeri[kk]);
                tTotBuoni[kk] = new TextBox { Width = 25 * spaziPuried / 10, Height = _larghezzaBCerca, Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 5), Tag = kk, Name = string.Format("tTotBuoni_{0}", kk), Text = "" }; tTotBuoni[kk].KeyDown += tTotBuoni_KeyDown; tTotBuoni[kk].LostFocus += tTotBuoni_LostFocus;
                aal = aal + Convert.ToInt32(tTotBuoni[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(tTotBuoni[kk]);
                else skISSF.Children.Add(tTotBuoni[kk]);
                // The "Ripeti" button uses the Gradiente_Sfondo brush, while the Ricerca and Tutti
                // buttons use Gradiente_Blu.
                bRipeti[kk] = new Button { Width = 40 * spaziPuried / 10, Content = "Ripeti", Height = _larghezzaBCerca, Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 5), Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"), Background = (System.Windows.Media.Brush)FindResource("Gradiente_Sfondo"), Name = string.Format("bRipeti_{0}", kk), Tag = kk }; bRipeti[kk].Click += new RoutedEventHandler(bRipeti_Click);
                aal = aal + Convert.ToInt32(bRipeti[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(bRipeti[kk]);
                else skISSF.Children.Add(bRipeti[kk]);
                bTutti0[kk] = new Button { Width = 40 * spaziPuried / 10, Content = "Tutti 0", Height = _larghezzaBCerca, Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 5), FontWeight = FontWeights.Bold, Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"), Foreground = (System.Windows.Media.Brush)Brushes.Black, Background = (System.Windows.Media.Brush)FindResource("Gradiente_Blu"), Name = string.Format("bTutti0_{0}", kk), Tag = kk }; bTutti0[kk].Click += new RoutedEventHandler(bTutti0_Click);
                aal = aal + Convert.ToInt32(bTutti0[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(bTutti0[kk]);
                else skISSF.Children.Add(bTutti0[kk]);
                bTutti1[kk] = new Button { Width = 40 * spaziPuried / 10, Content = "Tutti 1", Height = _larghezzaBCerca, Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 5), FontWeight = FontWeights.Bold, Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"), Foreground = (System.Windows.Media.Brush)Brushes.Black, Background = (System.Windows.Media.Brush)FindResource("Gradiente_Blu"), Name = string.Format("bTutti1_{0}", kk), Tag = kk }; bTutti1[kk].Click += new RoutedEventHandler(bTutti1_Click);
                aal = aal + Convert.ToInt32(bTutti1[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(bTutti1[kk]);
                else skISSF.Children.Add(bTutti1[kk]);
                // lIsc and lRei start hidden and take space at the end of the row. lIsc's Name
                // uses kk * 10 rather than kk.
                lIsc[kk] = new Label { Width = 25 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, Visibility = System.Windows.Visibility.Hidden, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 5), Name = string.Format("lIsc_{0}", kk * 10) };
                aal = aal + Convert.ToInt32(lIsc[kk].Width) + passoOri;
                if (jj == 0) sk.Children.Add(lIsc[kk]);
                else skISSF.Children.Add(lIsc[kk]);
                // aal is not advanced after lRei, because it is the last control of the row.
                lRei[kk] = new Label { Width = 25 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, Visibility = System.Windows.Visibility.Hidden, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(aal, inizio + (ii - 1) * passo + 5, 0, 0), Name = string.Format("lRei_{0}", kk) };

                if (jj == 0) sk.Children.Add(lRei[kk]);
                else skISSF.Children.Add(lRei[kk]);
            }
            // Series rows in skT are 25 * 1.2 = 30 apart, so row add sits at top 40 + add * 30.
            passoT = 25 * spaziPuried / 10;
            // skT always gets 20 series rows, whatever the number of competitors.
            Int32 ss = 20;
            lSerieT = new Label[ss]; lEstesaT = new Label[ss]; lCampoT = new Label[ss]; lBatteriaT = new Label[ss]; lOrarioT = new Label[ss];
            // lPiattelloT is indexed [target, series row]. nomePiattelloT has one header per
            // target because skT is a single panel.
            lPiattelloT = new Button[MainWindow.glo.piattelliSerie, ss]; nomePiattelloT = new Label[MainWindow.glo.piattelliSerie];
            lTotaleT = new Label[ss]; bTutti1T = new Button[ss]; bTutti0T = new Button[ss]; bTuttiSpaziT = new Button[ss];
            labelSerieT = new Label(); labelSerieT.Content = "Serie"; labelSerieT.HorizontalContentAlignment = HorizontalAlignment.Left; skT.Children.Add(labelSerieT);
            labelCampoT = new Label(); labelCampoT.Content = "Campo"; labelCampoT.HorizontalContentAlignment = HorizontalAlignment.Left; skT.Children.Add(labelCampoT);
            labelBatteriaT = new Label(); labelBatteriaT.Content = "Batteria"; labelBatteriaT.HorizontalContentAlignment = HorizontalAlignment.Left; skT.Children.Add(labelBatteriaT);
            labelOrarioT = new Label(); labelOrarioT.Content = "Orario"; labelOrarioT.HorizontalContentAlignment = HorizontalAlignment.Left; skT.Children.Add(labelOrarioT);
            labelPiattelloT = new Label(); labelPiattelloT.Content = "Piattelli"; labelPiattelloT.HorizontalContentAlignment = HorizontalAlignment.Left; skT.Children.Add(labelPiattelloT);
            labelTotaleT = new Label(); labelTotaleT.Content = "Totale"; labelTotaleT.HorizontalContentAlignment = HorizontalAlignment.Left; skT.Children.Add(labelTotaleT);
            // aal restarts at passoOri for every series row, so all 20 rows share the same column
            // positions.
            for (Int32 add = 0; add < ss; add++) { aal = passoOri;
                // lSerieT starts hidden, and aal is not advanced past it. lEstesaT therefore
                // begins at the same left position, x = 7.
                lSerieT[add] = new Label { Width = 15 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new Thickness(aal, inizio + (add * passoT), 0, 0), Name = string.Format("lSerieT_{0}", add), Visibility = System.Windows.Visibility.Hidden }; skT.Children.Add(lSerieT[add]);
                // Captions are positioned only once, while building row 0, at top inizioLabel and
                // slightly left of their column.
                if (add == 0) labelSerieT.Margin = new Thickness(aal - 5, inizioLabel, 0, 0);
                lEstesaT[add] = new Label { Width = 80 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new Thickness(aal, inizio + (add * passoT), 0, 0), Name = string.Format("lEstesaT_{0}", add) };
                // Column positions traced with the values above: lEstesaT 96 wide takes aal to 110
                // (Campo caption at 105), lCampoT 24 takes it to 141 (Batteria at 136), lBatteriaT
                // 39 to 187 (Orario at 182), and lOrarioT 48 to 242 (Piattelli at 237).
                aal = aal + Convert.ToInt32(lEstesaT[add].Width) + passoOri; skT.Children.Add(lEstesaT[add]);
                if (add == 0) labelCampoT.Margin = new Thickness(aal - 15, inizioLabel, 0, 0);
                lCampoT[add] = new Label { Width = 20 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new Thickness(aal, inizio + (add * passoT), 0, 0), Name = string.Format("lCampoT_{0}", add) };
                aal = aal + Convert.ToInt32(lCampoT[add].Width) + passoOri; skT.Children.Add(lCampoT[add]);
                if (add == 0) labelBatteriaT.Margin = new Thickness(aal - 5, inizioLabel, 0, 0);
                lBatteriaT[add] = new Label { Width = 33 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new Thickness(aal, inizio + (add * passoT), 0, 0), Name = string.Format("lBatteriaT_{0}", add) };
                aal = aal + Convert.ToInt32(lBatteriaT[add].Width) + passoOri; skT.Children.Add(lBatteriaT[add]);
                if (add == 0) labelOrarioT.Margin = new Thickness(aal - 5, inizioLabel, 0, 0);
                lOrarioT[add] = new Label { Width = 40 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(2, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new Thickness(aal, inizio + (add * passoT), 0, 0), Name = string.Format("lOrarioT_{0}", add) };
                aal = aal + Convert.ToInt32(lOrarioT[add].Width) + passoOri; skT.Children.Add(lOrarioT[add]);
                if (add == 0) labelPiattelloT.Margin = new Thickness(aal - 5, inizioLabel, 0, 0);
                // Same packing as the competitor targets: the Tag string is add * 100 + jja, so
                // series row 12, target 4 gives "1204".
                for (Int32 jja = 0; jja < MainWindow.glo.piattelliSerie; jja++) { lPiattelloT[jja, add] = new Button { Width = 13 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new Thickness(aal, inizio + (add * passoT), 0, 0), Tag = (add * 100 + jja).ToString(), Name = string.Format("lPiattelloT_{0}", (add * 100 + jja)) };
                    // Target headers for skT are built only on row 0, at top inizio - 20 = 20,
                    // above the first series row at 40.
                    if (add == 0) {
                        nomePiattelloT[jja] = new Label { Width = 13 * spaziPuried / 10, Height = _larghezzaLPiattello, FontSize = smallCar, Content = (jja + 1).ToString(), FontWeight = FontWeights.Normal, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.White, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, 0, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(aal, (inizio - 20), 0, 0), Name = string.Format("nomePiattelloT_{0}", jja) };
                        skT.Children.Add(nomePiattelloT[jja]);
                    }
                    // Same width-minus-one step and Spz gap as the competitor rows, so target
                    // columns in skT line up the same way when Spz matches.
                    aal = aal + Convert.ToInt32(lPiattelloT[jja, add].Width) - 1; if (Spz[jja] == 1) aal = aal + 7; lPiattelloT[jja, add].Click += new RoutedEventHandler(bPiattelloT_Click); skT.Children.Add(lPiattelloT[jja, add]);
                }
                // The Totale caption is placed after the targets, once aal has taken the trailing
                // gap.
                aal = aal + passoOri; if (add == 0) labelTotaleT.Margin = new Thickness(aal - 5, inizioLabel, 0, 0);
                lTotaleT[add] = new Label { Width = 30 * spaziPuried / 10, Height = _larghezzaBCerca, FontSize = _grandCar, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new Thickness(aal, inizio + (add * passoT), 0, 0), Name = string.Format("lTotaleT_{0}", add) };
                aal = aal + Convert.ToInt32(lTotaleT[add].Width) + passoOri; skT.Children.Add(lTotaleT[add]);
                // Tag holds the series row index add for the click handler.
                bTutti1T[add] = new Button { Width = 40 * spaziPuried / 10, Content = "Tutti 1", Height = _larghezzaBCerca, Margin = new System.Windows.Thickness(aal, inizio + (add * passoT), 0, 5), FontWeight = FontWeights.Bold, Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"), Foreground = (System.Windows.Media.Brush)Brushes.Black, Background = (System.Windows.Media.Brush)FindResource("Gradiente_Blu"), Name = string.Format("bTutti1T_{0}", add), Tag = add }; bTutti1T[add].Click += new RoutedEventHandler(bTutti1T_Click);
                aal = aal + Convert.ToInt32(bTutti1T[add].Width) + passoOri;
                skT.Children.Add(bTutti1T[add]);
                bTutti0T[add] = new Button { Width = 40 * spaziPuried / 10, Content = "Tutti 0", Height = _larghezzaBCerca, FontWeight = FontWeights.Bold, Margin = new System.Windows.Thickness(aal, inizio + (add * passoT), 0, 5), Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"), Foreground = (System.Windows.Media.Brush)Brushes.Black, Background = (System.Windows.Media.Brush)FindResource("Gradiente_Blu"), Name = string.Format("bTutti0T_{0}", add), Tag = add }; bTutti0T[add].Click += new RoutedEventHandler(bTutti0T_Click);
                skT.Children.Add(bTutti0T[add]);
                // The order here differs from the Tutti 1 button: the child is added first and aal
                // is advanced afterwards. The result is the same, because Margin was already fixed
                // with the old aal.
                aal = aal + Convert.ToInt32(bTutti0T[add].Width) + passoOri;
                bTuttiSpaziT[add] = new Button { Width = 40 * spaziPuried / 10, Content = "Reinizia", Height = _larghezzaBCerca, Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"), Background = (System.Windows.Media.Brush)FindResource("Gradiente_Sfondo"), Margin = new System.Windows.Thickness(aal, inizio + (add * passoT), 0, 5), Name = string.Format("bTuttiSpaziT_{0}", add), Tag = add }; bTuttiSpaziT[add].Click += new RoutedEventHandler(bTuttiSpaziT_Click);
                skT.Children.Add(bTuttiSpaziT[add]);
                // aal advances by bTutti0T's width, which equals bTuttiSpaziT's 48, to the right
                // edge of the row plus the gap.
                aal = aal + Convert.ToInt32(bTutti0T[add].Width) + passoOri;
                // Assigned on every row. All rows end at the same aal, so the final value is the
                // right edge of the last button plus passoOri plus 20.
                skT.Width = aal + 20;
            }
            // The extra Piattelli caption is added to skISSF.
            labelPiattelloISSF = new Label(); labelPiattelloISSF.Content = "Piattelli"; labelPiattelloISSF.HorizontalContentAlignment = HorizontalAlignment.Left; skISSF.Children.Add(labelPiattelloISSF);
            // The caption's left margin uses aal as left by the last skT row, not a position from
            // the skISSF rows.
            labelPiattelloISSF.Margin = new Thickness(aal - 5, inizioLabel, 0, 0);
            // Series buttons are 28 - 2 = 26 pixels square, with no margin. SpSerie arranges them.
            Int32 larghezzaBorSerie = 28;
            for (Int32 i = 0; i < 5; i++) {
                // Buttons show 1 to 5, but Tag holds the zero-based index i.
                bSerieIssf[i] = new Button { Width = larghezzaBorSerie - 2, Content = (i + 1).ToString(), Height = larghezzaBorSerie - 2, FontSize = 15, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Top, Name = string.Format("borIssf_{0}", i), Tag = i }; bSerieIssf[i].Click += new RoutedEventHandler(bSerieIssf_Click);
                this.SpSerie.Children.Add(bSerieIssf[i]);
            }
            // Squad rows are 27 apart starting at top 105, so row j sits at 105 + j * 27 (row 7 at
            // 294).
            Int32 lspaSquAlza = 27; Int32 margToppaSqu = 105;
            // Fixed capacity of eight squad rows, independent of MaxComponentiBatteria.
            lspaSquNome = new Label[8]; lspaSquIsc = new Label[8]; lspaSquRei = new Label[8]; tspaSquBuoni = new TextBox[8];
            Int32 mm1 = 16;
            for (Int32 j = 0; j < 8; j++) {

                // The squad panel uses absolute pixel sizes and positions, unscaled by
                // spaziPuried. The name label spans x 16 to 176.
                lspaSquNome[j] = new Label { Width = 160, Height = _larghezzaBCerca, FontSize = _grandCar, Content = "", FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(mm1, margToppaSqu + j * lspaSquAlza, 0, 0), Name = string.Format("lspaSquNome{0}", j) };
                spaSqu.Children.Add(lspaSquNome[j]);

                // lspaSquIsc and lspaSquRei start hidden at x 220 and 240, inside and just past
                // the span of the text box at 195.
                lspaSquIsc[j] = new Label { Width = 20, Height = _larghezzaBCerca, FontSize = _grandCar, Content = "", Visibility = System.Windows.Visibility.Hidden, FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(220, margToppaSqu + j * lspaSquAlza, 0, 0), Name = string.Format("lspaSquIsc{0}", j) };
                spaSqu.Children.Add(lspaSquIsc[j]);
                lspaSquRei[j] = new Label { Width = 20, Height = _larghezzaBCerca, FontSize = _grandCar, Content = "", FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, Visibility = System.Windows.Visibility.Hidden, VerticalAlignment = System.Windows.VerticalAlignment.Center, Background = System.Windows.Media.Brushes.LightCyan, BorderBrush = System.Windows.Media.Brushes.Black, Padding = new Thickness(0, -2, 0, 0), BorderThickness = new Thickness(1, 1, 1, 1), Margin = new System.Windows.Thickness(240, margToppaSqu + j * lspaSquAlza, 0, 0), Name = string.Format("lspaSquRei{0}", j) };
                spaSqu.Children.Add(lspaSquRei[j]);
                // The text box spans x 195 to 235 and has no event handler attached here.
                tspaSquBuoni[j] = new TextBox { Width = 40, Height = _larghezzaBCerca, FontSize = _grandCar, Text = "", FontWeight = FontWeights.Bold, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new System.Windows.Thickness(195, margToppaSqu + j * lspaSquAlza, 0, 0), Name = string.Format("tspaSquBuoni{0}", j) };
                spaSqu.Children.Add(tspaSquBuoni[j]);
            }
        }

    }
}
