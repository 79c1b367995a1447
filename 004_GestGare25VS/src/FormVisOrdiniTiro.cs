/*
 * Shows today's shooting order on one monitor as up to four side-by-side grids, one per field,
 * that scroll upward and then reload in a loop. On load, Load_Prima_Serie records each field's
 * first series, Load_Ordine_Tiro reads this monitor's layout row, and LoadSetup_Risoluzione turns
 * the row height into a font size before calling LoadSetup_Parametri for colours, font, frequency
 * and heat range. Only then are the grids laid out and filled by LoadTable from the BATTERIE,
 * programma, batterie_posizione and iscrizioni tables. timer1_Tick then moves each grid's Top up a
 * fixed number of rows per tick, and calls LoadTable again once every grid has run past its rows.
 * All state lives in private fields, so the order of calls in the Load handler matters, and each
 * loader swallows its exceptions, leaving fields at their defaults or earlier values.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GestGare25_VS.Class;



namespace GestGare25_VS
{
    public partial class FormVisOrdiniTiro : System.Windows.Forms.Form
    {
        /// <summary>
        /// Monitor number given to the constructor, counted from 1: it is used as NumMonitor - 1 to
        /// index clsINI.lstListaScreen and as the MONITOR filter when reading ORDINE_TIRO.
        /// </summary>
        private int NumMonitor = 0;
        /// <summary>
        /// Defaults to 1 and is overwritten by Load_Ordine_Tiro from ID_SETUP_ORDINE_TIRO;
        /// LoadSetup_Parametri uses it as the key into SETUP_ORDINE_TIRO, so it must be read first.
        /// </summary>
        private int ID_Setup = 1;
        /// <summary>
        /// Chooses which of the three rows of field settings (iBatC1-3, iBatC4-6, iBatC7-9)
        /// LoadTable maps onto the display columns.
        /// </summary>
        private int GloRiga = 1;
        /// <summary>
        /// Row height in pixels, recomputed in the Load handler from panel2's height. It feeds the
        /// automatic font size, the grids' row template height and the pixel distance of each
        /// scroll step.
        /// </summary>
        private int HRiga = 36;
        /// <summary>
        /// Set in the Load handler to the number of whole rows of height HRiga that fit in panel2.
        /// </summary>
        private int NumRigheXGriglia;
        /// <summary>
        /// Rows each grid still has to scroll past. LoadTable sets them to the bound RowCount, and
        /// timer1_Tick subtracts one step per tick until they reach zero or less.
        /// </summary>
        private int NumRigheVis1, NumRigheVis2, NumRigheVis3, NumRigheVis4;
		/// <summary>
		/// Rows moved per tick, multiplied by iBatVid. A heat block is a header row plus at least
		/// six position rows, so a heat whose six positions all produce rows fills exactly seven
		/// rows and one step moves one such block.
		/// </summary>
		private int NumRigheStep = 7;
		/// <summary>
		/// Column header height and minimum row height. Grids rest at Top -(Inc1 + 1) = -21, so the
		/// 20-pixel header and one pixel above it sit outside panel2 and are clipped, and the
		/// txtTitle boxes serve as the visible headings.
		/// </summary>
		private int Inc1 = 20;
        /// <summary>
        /// Shared font for the title boxes and every cell, built by LoadSetup_Parametri. The Load
        /// handler reads its Size after the iBatVisMon check, so a setup row must have been loaded
        /// by then.
        /// </summary>
        private Font Font_Col;
        /// <summary>
        /// Colour settings split on ';' for clsFunction.EstraiColore; throughout the form each _S
        /// array becomes a BackColor and each _T array a ForeColor.
        /// </summary>
        private string[] Col_Titolo_T, Col_Titolo_S, Col_Testata_T, Col_Testata_S,
                                    Col_Campo_T, Col_Campo_S, Col_Testata_Batteria_T, Col_Testata_Batteria_S,
                                        Col_Testata_Squadra_T, Col_Testata_Squadra_S, Col_Testata_Serie_T, Col_Testata_Serie_S, Col_Pettorale_T,
                                            Col_Pettorale_S, Col_Nominativo_T, Col_Nominativo_S, Col_Categoria_T, Col_Categoria_S;
        /// <summary>
        /// First series of each field, indexed by field number and filled by Load_Prima_Serie. Only
        /// field numbers 0 to 29 fit; a larger one throws inside that loader.
        /// </summary>
        private string[] ZpriSerieCa = new string[30];
        /// <summary>
        /// When "SI", LoadTable shows only heats whose SERIE equals the series stored in
        /// ZpriSerieCa for the field.
        /// </summary>
        private string Par_PrimaSerie = "NO";
        /// <summary>
        /// Scroll period in tens of milliseconds: the timer interval is Par_Frequenza * 10, so the
        /// default 20 gives 200 ms.
        /// </summary>
        private int Par_Frequenza = 20;
        /// <summary>
        /// Lower and upper heat numbers, inclusive, used in LoadTable's BETWEEN filter; an empty
        /// setting falls back to 1 and 999.
        /// </summary>
        private int Par_BattINI = 1;
        private int Par_BattFIN = 999;
        /// <summary>
        /// The layout handles 2 to 4 columns. Grids 1 and 2 are always placed, 3 only from 3 up,
        /// and 4 only at exactly 4. A value of 0 or less makes the Load handler return before
        /// filling or starting the timer, and an empty BATVISMON gives 2.
        /// </summary>
        private int iBatVisMon = 0;     //numero di campi da visualizzare
        /// <summary>
        /// Also multiplies the scroll step, so a value of 2 moves 2 * NumRigheStep rows per tick.
        /// </summary>
        private int iBatVid = 1;        //numero di batterie da visualizzare per campo
        /// <summary>
        /// Field numbers from ORDINE_TIRO. With GloRiga 1 the columns show iBatC1, iBatC2, iBatC3
        /// and iBatC4; with 2 the first three columns show iBatC4 to iBatC6; with 3 they show
        /// iBatC7 to iBatC9. A 0 leaves that column empty.
        /// </summary>
        private int iBatC1 = 0;
        private int iBatC2 = 0;
        private int iBatC3 = 0;
        private int iBatC4 = 0;
        private int iBatC5 = 0; //aggiunte sett'21
        private int iBatC6 = 0; //aggiunte sett'21
        private int iBatC7 = 0; //aggiunte sett'21
        private int iBatC8 = 0; //aggiunte sett'21
        private int iBatC9 = 0; //aggiunte sett'21
        /// <summary>
        /// Width of the heat/bib and series/nation columns; the name column gets the rest. The Load
        /// handler picks 55, 65 or 75 from the font size.
        /// </summary>
        private int HCol = 55;
        /// <summary>
        /// Font size used when FONT_AUTOMATICO is "SI", computed from HRiga by
        /// LoadSetup_Risoluzione and clamped to 10..38.
        /// </summary>
        private float SizeFontRisoluzioneG = 22;
        private bool FontAutomatico = true;
        /// <summary>
        /// Font size code from SIZE_FONT: "P" and "M" pick smaller offsets from the row height, and
        /// any other value takes the larger-text branch; "M" stays if ORDINE_TIRO gives nothing.
        /// </summary>
        string sFont = "M";

        /// <summary>
        /// Only stores the monitor number; all loading waits for the Load event, so NumMonitor is
        /// set before any query runs.
        /// </summary>
        public FormVisOrdiniTiro(int Monitor)
        {
            // Creates the grids, title boxes and timer that the Load handler and LoadTable resize
            // and fill.
            InitializeComponent();
            NumMonitor = Monitor;
        }

        /// <summary>
        /// Order matters here: the series and layout loaders run first, HRiga is then taken from
        /// panel2's height, and the font size and setup parameters come from HRiga and ID_Setup.
        /// Only after that are the grids positioned, LoadTable run once and the timer started.
        /// </summary>
        private void FormVisOrdiniTiro_Load(object sender, EventArgs e)
        {
            #region Load_Prima_Serie
            // Must run before LoadTable, whose PRIMA_SERIE filter reads ZpriSerieCa.
            Load_Prima_Serie();
            #endregion

            //Ricerca Id Setup dalla struttura multi schermo e dimensioni
            #region Load_Ordine_Tiro
            Load_Ordine_Tiro();
            #endregion

            // Despite its name this holds panel2's height. Under 900 pixels it is split into 21
            // rows, otherwise into 28; for example 840 gives HRiga 40 and 1008 gives 36, using
            // integer division.
            int iLarghFin = panel2.Height;
			if (iLarghFin < 900) HRiga = iLarghFin / 21;
			else HRiga = iLarghFin / 28; // Aggiornato per mostrare squadre lunghe

            //carica setup in base all'altezza dello schermo visualizzato
            #region LoadSetup_Risoluzione
            LoadSetup_Risoluzione(sFont);
            #endregion

            // Nothing is configured for this monitor: the grids keep their designer layout and the
            // timer never starts.
            if (iBatVisMon <= 0) return;

            // The font size picks the side-column width and where panel2 starts below the title:
            // under 15 gives 55 and 70, 15 up to 20 gives 65 and 72, 20 or more gives 75 and 77.
            // An automatic size of 19.5 thus gives HCol 65 and a Top of 72.
            if (Font_Col.Size < 15)
            {
				HCol = 55;
				panel2.Top = 70;
			}
			else if (Font_Col.Size >= 15 && Font_Col.Size < 20)
			{
				HCol = 65;
				panel2.Top = 72;
			}
			else
			{
				HCol = 75;
				panel2.Top = 77;
			}
            
            // Template settings apply to rows created later, when LoadTable binds the tables; the
            // loop below applies the minimum to any rows that already exist.
            dGridV1.RowTemplate.Resizable = DataGridViewTriState.True;
			dGridV1.RowTemplate.Height = Inc1;
			dGridV1.RowTemplate.MinimumHeight = Inc1;

			foreach (DataGridViewRow row in dGridV1.Rows)
			{
				row.MinimumHeight = Inc1;
			}

			dGridV1.EnableHeadersVisualStyles = false;
			dGridV1.ColumnHeadersHeight = Inc1;
			// Designer Location.Y is 0, so this becomes -21, the same start position timer1_Tick
			// restores after each reload.
			dGridV1.Top = dGridV1.Location.Y - (Inc1+1);
			// Columns share panel2's width equally by integer division, for example 803 / 2 = 401;
			// the return above keeps iBatVisMon from being zero here.
			dGridV1.Width = panel2.Width / (iBatVisMon);
			// The grid is made far taller than the panel because scrolling is done by moving Top,
			// not with scrollbars; panel2 clips whatever lies outside it.
			dGridV1.Height = 5000;
			dGridV1.Left = panel2.Left;
			dGridV1.BackgroundColor = Color.Black;
			// Each title box takes its grid's width and left edge, so the heading in panelH1 lines
			// up with the column below it.
			txtTitle1.Width = dGridV1.Width;
			txtTitle1.Left = dGridV1.Left;

			dGridV2.RowTemplate.Resizable = DataGridViewTriState.True;
			dGridV2.RowTemplate.Height = Inc1;
			dGridV2.RowTemplate.MinimumHeight = Inc1;
			dGridV2.EnableHeadersVisualStyles = false;
			dGridV2.ColumnHeadersHeight = Inc1;

			dGridV2.Top = dGridV2.Location.Y - (Inc1 + 1);
			dGridV2.Width = panel2.Width / iBatVisMon;
			dGridV2.Height = 5000;
			// Each grid's Left is the sum of the widths of the grids before it plus panel2.Left,
			// placing them side by side.
			dGridV2.Left = dGridV1.Width + panel2.Left;
			dGridV2.BackgroundColor = Color.Black;
			txtTitle2.Width = dGridV2.Width;
			txtTitle2.Left = dGridV2.Left;

			// A third column appears only when at least three are configured; otherwise the grid
			// and its title are hidden, and its table stays empty in LoadTable.
			if (iBatVisMon >= 3)
            {
				dGridV3.RowTemplate.Resizable = DataGridViewTriState.True;
				dGridV3.RowTemplate.Height = Inc1;
				dGridV3.RowTemplate.MinimumHeight = Inc1;
				dGridV3.EnableHeadersVisualStyles = false;
				dGridV3.ColumnHeadersHeight = Inc1;

				dGridV3.Top = dGridV3.Location.Y - (Inc1 + 1);
				dGridV3.Width = panel2.Width / iBatVisMon;
				dGridV3.Height = 5000;
				dGridV3.Left = dGridV1.Width + dGridV2.Width + panel2.Left;
				dGridV3.BackgroundColor = Color.Black;
				txtTitle3.Width = dGridV3.Width;
				txtTitle3.Left = dGridV3.Left;
				dGridV3.Visible = true;
            }
            else
            {
				dGridV3.Visible = false;
				txtTitle3.Visible = false;
            }
            /////////
			if (iBatVisMon == 4)
			{
				dGridV4.RowTemplate.Resizable = DataGridViewTriState.True;
				dGridV4.RowTemplate.Height = Inc1;
				dGridV4.RowTemplate.MinimumHeight = Inc1;
				dGridV4.EnableHeadersVisualStyles = false;
				dGridV4.ColumnHeadersHeight = Inc1;

				dGridV4.Top = dGridV4.Location.Y - (Inc1 + 1);
				dGridV4.Width = panel2.Width / iBatVisMon;
				dGridV4.Height = 5000;
				dGridV4.Left = dGridV1.Width + dGridV2.Width + dGridV3.Width + panel2.Left;
				dGridV4.BackgroundColor = Color.Black;
				txtTitle4.Width = dGridV4.Width;
				txtTitle4.Left = dGridV4.Left;
				dGridV4.Visible = true;
			}
			else
			{
				dGridV4.Visible = false;
				txtTitle4.Visible = false;
			}
			//////
			dGridV1.RowTemplate.Height = HRiga;
			dGridV2.RowTemplate.Height = HRiga;
			dGridV3.RowTemplate.Height = HRiga;
			dGridV4.RowTemplate.Height = HRiga;

			//Lettura della Lingua dal DataSet
			App.dataViewLingua = App.dsLingua.Tables[0].DefaultView;
			App.dataViewLingua.RowFilter = string.Format("TIPO_OGGETTO='DataGrid' and NOME_OGGETTO='ORDINE_TIRO_TITOLO'");

			// Title is the translated heading, two spaces, then App.APP_TEST_DATA.
			txtTitle.Text = App.dataViewLingua[0][App.iLingua].ToString() + "  " + App.APP_TEST_DATA.ToString();

            txtTitle.Width = panel2.Width;

			NumRigheXGriglia = panel2.Height / HRiga;
			LoadTable();
            // LoadSetup_Parametri has already set Par_Frequenza, so the default of 20 gives a 200
            // ms interval.
            timer1.Interval = Par_Frequenza * 10;
            timer1.Start();
        }

        /// <summary>
        /// The designer sets KeyPreview, so the form sees Escape before the focused grid does; with
        /// no border or control box, this is the way to close the form from the keyboard.
        /// </summary>
        private void FormVisOrdiniTiro_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// All three branches convert the row height to a point size with a fixed offset times
        /// 0.75, clamp it to 10..38, then load the setup that may use it. With HRiga 40, "P" gives
        /// 17.25, "M" gives 19.5 and the other branch 22.5; with HRiga 17, "M" gives 2.25, clamped
        /// to 10.
        /// </summary>
        private void LoadSetup_Risoluzione(string Font)
        {
            try
            {
                // A NumMonitor outside the screen list throws here, before any branch runs, and
                // the catch then skips LoadSetup_Parametri, leaving the colours and Font_Col
                // unset.
                int Height = clsINI.lstListaScreen[NumMonitor - 1].HEIGHT; //altezza del monitor
                if (Font == "P")
                {
                    SizeFontRisoluzioneG = ((HRiga-17)) * 0.75f;
                    if (SizeFontRisoluzioneG > 38) SizeFontRisoluzioneG = 38;
                    if (SizeFontRisoluzioneG < 10) SizeFontRisoluzioneG = 10;
                    LoadSetup_Parametri();
                }
                else if (Font == "M")
                {                    
                    SizeFontRisoluzioneG = ((HRiga-14)) * 0.75f;
					if (SizeFontRisoluzioneG > 38) SizeFontRisoluzioneG = 38;
					if (SizeFontRisoluzioneG < 10) SizeFontRisoluzioneG = 10;
					LoadSetup_Parametri();

				}
                else
                {
                    // Above 60 pixels a smaller offset of 12 is used instead of 10; HRiga 80, for
                    // example, gives (80 - 12) * 0.75 = 51, clamped to 38.
                    if (HRiga > 60)
						SizeFontRisoluzioneG = ((HRiga-12)) * 0.75f;
					else
						SizeFontRisoluzioneG = ((HRiga-10)) * 0.75f;
					if (SizeFontRisoluzioneG > 38) SizeFontRisoluzioneG = 38;
					if (SizeFontRisoluzioneG < 10) SizeFontRisoluzioneG = 10;
					LoadSetup_Parametri();
				}
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each tick moves every non-empty grid up by HRiga * NumRigheStep * iBatVid pixels and
        /// lowers its remaining-row count by the same number of rows. With HRiga 40, step 7 and
        /// iBatVid 1, that is 280 pixels a tick, and a grid of 20 rows counts 20, 13, 6, -1, so it
        /// is done on the third tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            bool bGr1G = true, bGr2G = true, bGr3G = true, bGr4G = true;
            // Stopping first and restarting at the end makes the interval count from the end of
            // this tick, which includes any reload's database work.
            timer1.Stop();
            if (dGridV1.RowCount > 0)
            {
                NumRigheVis1 = NumRigheVis1 - (NumRigheStep * iBatVid);
                // Both branches move the grid, so a grid that has finished keeps moving up past
                // its last row until every grid has finished.
                if (NumRigheVis1 <= 0)
                {
                    bGr1G = false;
                    dGridV1.Top = dGridV1.Top - (HRiga * (NumRigheStep * iBatVid));
                }
                else
                {
                    dGridV1.Top = dGridV1.Top - (HRiga * (NumRigheStep * iBatVid));
                }

            }
            else
                bGr1G = false;

            if (dGridV2.RowCount > 0)
            {
                NumRigheVis2 = NumRigheVis2 - (NumRigheStep * iBatVid);
                if (NumRigheVis2 <= 0)
                {
                    dGridV2.Top = dGridV2.Top - (HRiga * (NumRigheStep * iBatVid));
                    bGr2G = false;
                }
                else
                {
                    dGridV2.Top = dGridV2.Top - (HRiga * (NumRigheStep * iBatVid));
                }
            }
            else
                bGr2G = false;

            if (dGridV3.RowCount > 0)
            {
                NumRigheVis3 = NumRigheVis3 - (NumRigheStep * iBatVid);
                if (NumRigheVis3 <= 0)
                {
                    bGr3G = false;
                    dGridV3.Top = dGridV3.Top - (HRiga * (NumRigheStep * iBatVid));
                }
                else
                {
                    dGridV3.Top = dGridV3.Top - (HRiga * (NumRigheStep * iBatVid));
                }
            }
            else
                bGr3G = false;

            if (dGridV4.RowCount > 0)
            {
                NumRigheVis4 = NumRigheVis4 - (NumRigheStep * iBatVid);
                if (NumRigheVis4 <= 0)
                {
                    bGr4G = false;
                    dGridV4.Top = dGridV4.Top - (HRiga * (NumRigheStep * iBatVid));
                }
                else
                {
                    dGridV4.Top = dGridV4.Top - (HRiga * (NumRigheStep * iBatVid));
                }
            }
            else
                bGr4G = false;

            // Only when all four grids have run out of rows is the data reloaded and every grid
            // put back at Top -(Inc1 + 1); LoadTable resets the remaining-row counts of the grids
            // that get rows.
            if (bGr1G == false && bGr2G == false && bGr3G == false && bGr4G == false)
            {
                timer1.Stop();
                LoadTable();
                dGridV1.Top = -(Inc1 + 1);
                dGridV2.Top = -(Inc1 + 1);
                dGridV3.Top = -(Inc1 + 1);
                dGridV4.Top = -(Inc1 + 1);
            }
            timer1.Start();
        }

        /// <summary>
        /// Null becomes an empty string, then backslashes and single quotes are doubled so the
        /// value can sit inside a quoted SQL literal; O'Neil\x becomes O''Neil\\x.
        /// </summary>
        private static string TestoSql(string valore)
        {
            return (valore ?? "").Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Builds one three-column table per display column. For each heat of that column's field,
        /// it adds a header row (heat, squad, series label) and then one row per position, with
        /// blank rows for missing positions and padding to six. It then binds the tables, colours
        /// the titles, sets the column widths and styles each row as a header or an athlete row.
        /// </summary>
        private void LoadTable()
        {
            string Query, AnnoG;
            int GaraG;
            string GiornoG, Disc1G;
            int Disc2G;
            // The whole load repeats while all four grids are empty and the last heat
            // read had a nonzero Gara. GaraG is reset to 0 at the start of every pass, so a pass
            // that reads no heats ends the loop.
            do
            {
                // The connection is opened again on every pass of the retry loop.
                GestGareC_Controller.UserController.ConnessioneDB_VS();
                GaraG = 0;
                Disc2G = 0;
                try
                {
                    // All four tables are always created with the same three columns, even for
                    // hidden grids, because the widths of Columns[0] to Columns[2] are set on all
                    // four grids after binding.
                    int iNumTabella = 4;

                    DataTable[] dtMyDataTable = new DataTable[iNumTabella];
                    for (int iMyCT = 0; iMyCT < iNumTabella; iMyCT++)
                        dtMyDataTable[iMyCT] = new DataTable("DataTable " + iMyCT);

                    dtMyDataTable[0].Columns.Add("BATTERIA", typeof(string));
                    dtMyDataTable[0].Columns.Add("SQUADRA", typeof(string));
                    dtMyDataTable[0].Columns.Add("NAZIONE", typeof(string));

                    dtMyDataTable[1].Columns.Add("BATTERIA", typeof(string));
                    dtMyDataTable[1].Columns.Add("SQUADRA", typeof(string));
                    dtMyDataTable[1].Columns.Add("NAZIONE", typeof(string));

                    dtMyDataTable[2].Columns.Add("BATTERIA", typeof(string));
                    dtMyDataTable[2].Columns.Add("SQUADRA", typeof(string));
                    dtMyDataTable[2].Columns.Add("NAZIONE", typeof(string));

                    dtMyDataTable[3].Columns.Add("BATTERIA", typeof(string));
                    dtMyDataTable[3].Columns.Add("SQUADRA", typeof(string));
                    dtMyDataTable[3].Columns.Add("NAZIONE", typeof(string));


                    int ZCampoC = 0;

                    // ZCampo indexes both dtMyDataTable and the title box for that column.
                    for (int ZCampo = 0; ZCampo < iBatVisMon; ZCampo++)
                    {
                        // A ZCampoC of 0 means no field is set for this column, so its table stays
                        // empty and its title keeps its old text.
                        ZCampoC = 0;
                        if (ZCampo == 0)
                        {
                            // With GloRiga 1, settings BATC1 = 5 and BATC2 = 7 put field 5 in the
                            // first column and field 7 in the second.
                            if (iBatC1 > 0 && GloRiga == 1) ZCampoC = iBatC1;
                            if (iBatC4 > 0 && GloRiga == 2) ZCampoC = iBatC4;
                            if (iBatC7 > 0 && GloRiga == 3) ZCampoC = iBatC7;
                        }

                        if (ZCampo == 1)
                        {
                            if (iBatC2 > 0 && GloRiga == 1) ZCampoC = iBatC2;
                            if (iBatC5 > 0 && GloRiga == 2) ZCampoC = iBatC5;
                            if (iBatC8 > 0 && GloRiga == 3) ZCampoC = iBatC8;
                        }

                        if (ZCampo == 2)
                        {
                            if (iBatC3 > 0 && GloRiga == 1) ZCampoC = iBatC3;
                            if (iBatC6 > 0 && GloRiga == 2) ZCampoC = iBatC6;
                            if (iBatC9 > 0 && GloRiga == 3) ZCampoC = iBatC9;
                        }

                        if (ZCampo == 3)
                        {
                            if (iBatC4 > 0 && GloRiga == 1) ZCampoC = iBatC4;
                        }

                        if (ZCampoC > 0)
                        {
                            // Today's heats on this field whose heat number lies within the
                            // configured range.
                            Query = " SELECT * " +
                              "FROM BATTERIE " +
                              "  WHERE   DATA =DATE(NOW()) " +
                              "    AND BATTERIA BETWEEN " + Par_BattINI.ToString() + " AND " + Par_BattFIN.ToString() + "" +
                              "    AND Campo=" + ZCampoC.ToString();


                            // With PRIMA_SERIE on, only the series that Load_Prima_Serie stored
                            // for this field is kept; a field it never stored compares against an
                            // empty value.
                            if (Par_PrimaSerie == "SI") Query = Query + " AND SERIE = '" + TestoSql(ZpriSerieCa[ZCampoC]) + "'";
                            // Heats are listed in heat order, one block after another.
                            Query = Query + " ORDER BY CAMPO, BATTERIA";

                            DataTable tabellaSQL_8 = GestGareC_Controller.UserController.EseguiQuery_VS(Query);
                            for (int ciclo_8 = 0; ciclo_8 < tabellaSQL_8.Rows.Count; ciclo_8++)
                            {
                                AnnoG = tabellaSQL_8.Rows[ciclo_8]["Anno"].ToString();
                                // An empty Gara counts as 0; the value of the last heat read also
                                // feeds the retry condition of the outer loop.
                                GaraG = Convert.ToInt32(String.IsNullOrEmpty(tabellaSQL_8.Rows[ciclo_8]["Gara"].ToString()) ? "0" : tabellaSQL_8.Rows[ciclo_8]["Gara"].ToString());
                                GiornoG = tabellaSQL_8.Rows[ciclo_8]["Giorno"].ToString();
                                Disc1G = "";
                                Disc2G = 0;

                                // Looks up the programme row of the heat's competition to get its
                                // event name and the Anno and Gara used in the athletes query.
                                Query = "Select * from programma where ANNO='" + TestoSql(AnnoG) + "' AND GARA=" + GaraG.ToString();
                                DataTable tabellaSQL_9 = GestGareC_Controller.UserController.EseguiQuery_VS(Query);
                                // A heat with no programme row throws here; the outer catch then
                                // returns before binding, so the grids keep their previous tables.
                                Disc1G = tabellaSQL_9.Rows[0]["Specialita"].ToString();

                                // Each heat overwrites the column title, so it ends up showing the
                                // event and field number of the last heat read.
                                App.dataViewLingua.RowFilter = string.Format("TIPO_OGGETTO='DataGrid' and NOME_OGGETTO='ORDINE_TIRO_GRID_TITOLO'");
                                if (ZCampo == 0) txtTitle1.Text = Disc1G + "     " + App.dataViewLingua[0][App.iLingua].ToString() + " " + tabellaSQL_8.Rows[ciclo_8]["Campo"].ToString();
                                else if (ZCampo == 1) txtTitle2.Text = Disc1G + "     " + App.dataViewLingua[0][App.iLingua].ToString() + " " + tabellaSQL_8.Rows[ciclo_8]["Campo"].ToString();
                                else if (ZCampo == 2) txtTitle3.Text = Disc1G + "     " + App.dataViewLingua[0][App.iLingua].ToString() + " " + tabellaSQL_8.Rows[ciclo_8]["Campo"].ToString();
                                else txtTitle4.Text = Disc1G + "     " + App.dataViewLingua[0][App.iLingua].ToString() + " " + tabellaSQL_8.Rows[ciclo_8]["Campo"].ToString();

                                int XBatg = Convert.ToInt32(String.IsNullOrEmpty(tabellaSQL_8.Rows[ciclo_8]["Batteria"].ToString()) ? "0" : tabellaSQL_8.Rows[ciclo_8]["Batteria"].ToString());
                                string XSerieg = tabellaSQL_8.Rows[ciclo_8]["Serie"].ToString();
                                if (XSerieg != "")
                                {
                                    if (XSerieg == "I" || XSerieg == "J" || XSerieg == "K" || XSerieg == "L" || XSerieg == "M")
                                    {
                                        int i = Convert.ToChar(XSerieg) - 72;
                                        App.dataViewLingua.RowFilter = string.Format("TIPO_OGGETTO='DataGrid' and NOME_OGGETTO='ORDINE_TIRO_COL3_2'");
                                        XSerieg = App.dataViewLingua[0][App.iLingua].ToString() + i.ToString();
                                    }
                                    else
                                    {
                                        App.dataViewLingua.RowFilter = string.Format("TIPO_OGGETTO='DataGrid' and NOME_OGGETTO='ORDINE_TIRO_COL3_1'");
                                        XSerieg = App.dataViewLingua[0][App.iLingua].ToString() + XSerieg;
                                    }
                                }

                                App.dataViewLingua.RowFilter = string.Format("TIPO_OGGETTO='DataGrid' and NOME_OGGETTO='ORDINE_TIRO_COL1'");
                                string batterialang = App.dataViewLingua[0][App.iLingua].ToString();
                                App.dataViewLingua.RowFilter = string.Format("TIPO_OGGETTO='DataGrid' and NOME_OGGETTO='ORDINE_TIRO_COL2'");
                                string squadralang = App.dataViewLingua[0][App.iLingua].ToString();

                                // One-digit heat numbers get a space after the label and longer
                                // ones do not, so heat 7 shows as label + " 7" and heat 12 as
                                // label + "12". The middle cell is squadralang, a space and the
                                // squad, which is what the styling loops later look for.
                                if (XBatg > 9)
                                    dtMyDataTable[ZCampo].Rows.Add(new object[] { batterialang + tabellaSQL_8.Rows[ciclo_8]["Batteria"].ToString(), squadralang + " " + tabellaSQL_8.Rows[ciclo_8]["Squadra"].ToString(), XSerieg });
                                else
                                    dtMyDataTable[ZCampo].Rows.Add(new object[] { batterialang + " " + tabellaSQL_8.Rows[ciclo_8]["Batteria"].ToString(), squadralang + " " + tabellaSQL_8.Rows[ciclo_8]["Squadra"].ToString(), XSerieg });

                                // Positions of this heat joined to their registrations on
                                // Progressivo and Reiscrizione, limited to the programme row's
                                // year and competition and ordered by position; Numero_Atleta is a
                                // constant empty column.
                                Query = "select a.Progressivo, a.Reiscrizione, b.Cognome_Nome, a.Pettorale, '' as 'Numero_Atleta' , b.Nazione , a.Posizione" +
                                            " from gestgaredb.batterie_posizione a, gestgaredb.iscrizioni b where " +
                                        "a.IdBatteria = " + tabellaSQL_8.Rows[ciclo_8]["ID"].ToString().Trim() + " and " +
                                        "b.Anno = " + tabellaSQL_9.Rows[0]["Anno"].ToString().Trim() + "  and " +
                                        "b.Gara =  " + tabellaSQL_9.Rows[0]["Gara"].ToString().Trim() + " and a.Progressivo = b.Progressivo and a.Reiscrizione = b.Reiscrizione order by a.Posizione ";

                                DataTable tabellaSQL_10 = GestGareC_Controller.UserController.EseguiQuery_VS(Query);

                                // Expected position, counted from 1, compared with each stored
                                // Posizione to find gaps.
                                int posizione = 0;
                                string sTesserato = "";
                                int tPettorale = 0;
                                string tCognome = "";
                                string tNazione = "";

                                for (int ciclo_11 = 0; ciclo_11 < tabellaSQL_10.Rows.Count; ciclo_11++)
                                {
                                    posizione = posizione + 1;

                                    // The comparison is on trimmed text. With stored positions 1,
                                    // 2 and 5, the third row expects 3, so blank rows are added
                                    // for 3 and 4 until the counter reaches 5. As a do-while, any
                                    // mismatch adds at least one blank row, even when the stored
                                    // position is lower than expected.
                                    if (posizione.ToString().Trim() != tabellaSQL_10.Rows[ciclo_11]["Posizione"].ToString().Trim())
                                    {
                                        //voglio elencare le posizioni mancanti
                                        do
                                        {
                                            dtMyDataTable[ZCampo].Rows.Add(new object[] { "", "", "" });
                                            posizione = posizione + 1;
                                        }
                                        while (posizione < Convert.ToInt32(String.IsNullOrEmpty(tabellaSQL_10.Rows[ciclo_11]["Posizione"].ToString().Trim()) ? "0" : tabellaSQL_10.Rows[ciclo_11]["Posizione"].ToString().Trim()));
                                    }

                                    //** 26.11.2015 Aggiunta caricatura del numero atleta
                                    tPettorale = 0;
                                    sTesserato = "";

                                    // An empty Pettorale counts as 0.
                                    tPettorale = Convert.ToInt32(String.IsNullOrEmpty(tabellaSQL_10.Rows[ciclo_11]["Pettorale"].ToString()) ? "0" : tabellaSQL_10.Rows[ciclo_11]["Pettorale"].ToString());
                                    if (Disc2G == 1)
                                        tPettorale = Convert.ToInt32(String.IsNullOrEmpty(tabellaSQL_10.Rows[ciclo_11]["Numero_Atleta"].ToString()) ? "0" : tabellaSQL_10.Rows[ciclo_11]["Numero_Atleta"].ToString());
                                    tCognome = tabellaSQL_10.Rows[ciclo_11]["Cognome_Nome"].ToString();
                                    tNazione = "";
                                    if (tabellaSQL_10.Rows[ciclo_11]["Nazione"].ToString() != "") tNazione = tabellaSQL_10.Rows[ciclo_11]["Nazione"].ToString();

                                    // Only athletes with a bib above 0 get a row, though their
                                    // position still counts toward the padding below.
                                    if (tPettorale > 0)
                                    {
                                        dtMyDataTable[ZCampo].Rows.Add(new object[] { tPettorale, tCognome, tNazione });
                                    }
                                }


                                // Pads the heat with blank rows up to position 6: four positions
                                // read leave posizione at 4 and add two blanks, no athletes add
                                // six, and six or more add none.
                                for (int ciclo_11 = posizione; ciclo_11 < 6; ciclo_11++)
                                {
                                    dtMyDataTable[ZCampo].Rows.Add(new object[] { "", "", "" });
                                }

                            }

                        }

                    }
                    // All four grids are rebound, so a column whose field has no heats today
                    // becomes empty.
                    dGridV1.DataSource = dtMyDataTable[0];
                    dGridV2.DataSource = dtMyDataTable[1];
                    dGridV3.DataSource = dtMyDataTable[2];
                    dGridV4.DataSource = dtMyDataTable[3];

                    txtTitle.BackColor = clsFunction.EstraiColore(Col_Titolo_S);
                    txtTitle.ForeColor = clsFunction.EstraiColore(Col_Titolo_T);
                    txtTitle.Font = Font_Col;

                    // Only grids with rows get their selection cleared, their row count recorded
                    // for scrolling and their title recoloured; an empty grid keeps its previous
                    // title colours.
                    if (dGridV1.RowCount > 0)
                    {
                        dGridV1.CurrentRow.Selected = false;
                        NumRigheVis1 = dGridV1.RowCount;
                        txtTitle1.BackColor = clsFunction.EstraiColore(Col_Testata_S);
                        txtTitle1.ForeColor = clsFunction.EstraiColore(Col_Testata_T);
                        txtTitle1.Font = Font_Col;
                    }

                    if (dGridV2.RowCount > 0)
                    {
                        dGridV2.CurrentRow.Selected = false;
                        NumRigheVis2 = dGridV2.RowCount;
                        txtTitle2.BackColor = clsFunction.EstraiColore(Col_Testata_S);
                        txtTitle2.ForeColor = clsFunction.EstraiColore(Col_Testata_T);
                        txtTitle2.Font = Font_Col;
                    }

                    if (dGridV3.RowCount > 0)
                    {
                        dGridV3.CurrentRow.Selected = false;
                        NumRigheVis3 = dGridV3.RowCount;
                        txtTitle3.BackColor = clsFunction.EstraiColore(Col_Testata_S);
                        txtTitle3.ForeColor = clsFunction.EstraiColore(Col_Testata_T);
                        txtTitle3.Font = Font_Col;
                    }

                    if (dGridV4.RowCount > 0)
                    {
                        dGridV4.CurrentRow.Selected = false;
                        NumRigheVis4 = dGridV4.RowCount;
                        txtTitle4.BackColor = clsFunction.EstraiColore(Col_Testata_S);
                        txtTitle4.ForeColor = clsFunction.EstraiColore(Col_Testata_T);
                        txtTitle4.Font = Font_Col;
                    }
                    // Side columns get HCol and the name column the rest; a grid 401 wide with
                    // HCol 65 gives 65, 271 and 65.
                    dGridV1.Columns[0].Width = HCol;
                    dGridV1.Columns[1].Width = dGridV1.Width - (HCol * 2);
                    dGridV1.Columns[2].Width = HCol;

                    dGridV2.Columns[0].Width = HCol;
                    dGridV2.Columns[1].Width = dGridV2.Width - (HCol * 2);
                    dGridV2.Columns[2].Width = HCol;

                    dGridV3.Columns[0].Width = HCol;
                    dGridV3.Columns[1].Width = dGridV3.Width - (HCol * 2);
                    dGridV3.Columns[2].Width = HCol;

                    dGridV4.Columns[0].Width = HCol;
                    dGridV4.Columns[1].Width = dGridV4.Width - (HCol * 2);
                    dGridV4.Columns[2].Width = HCol;

                    // Rows whose middle cell fails the squad test, blank padding rows included,
                    // take the bib, name and category colours.
                    for (int ciclo = 0; ciclo < dGridV1.Rows.Count; ciclo = ciclo + 1)
                    {
                        bool Intesta = false;

                        // A squad header row is recognised by its middle cell beginning with
                        // "SQUAD", in any case: LoadTable builds that cell as squadralang plus the
                        // squad, and both ORDINE_TIRO_COL2 texts (Squad, Squadra) start that way.
                        if (dGridV1[1, ciclo].Value.ToString().Trim().Length >= 5)
                        {
                            if (dGridV1[1, ciclo].Value.ToString().Substring(0, 5).ToUpper() == "SQUAD") Intesta = true;
                        }

                        if (Intesta == true)
                        {
                            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Batteria_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Batteria_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            dGridV1[0, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Squadra_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Squadra_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                            dGridV1[1, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Serie_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Serie_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            dGridV1[2, ciclo].Style = defaultCellStyle;
                        }
                        else
                        {
                            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            dGridV1[0, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Nominativo_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                            dGridV1[1, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Categoria_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Categoria_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            dGridV1[2, ciclo].Style = defaultCellStyle;
                        }

                    }

                    for (int ciclo = 0; ciclo < dGridV2.Rows.Count; ciclo = ciclo + 1)
                    {
                        bool Intesta = false;
                        if (dGridV2[1, ciclo].Value.ToString().Trim().Length >= 5)
                        {
                            if (dGridV2[1, ciclo].Value.ToString().Substring(0, 5).ToUpper() == "SQUAD") Intesta = true;
                        }

                        if (Intesta == true)
                        {
                            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Batteria_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Batteria_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            dGridV2[0, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Squadra_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Squadra_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                            dGridV2[1, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Serie_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Serie_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            dGridV2[2, ciclo].Style = defaultCellStyle;
                        }
                        else
                        {
                            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            dGridV2[0, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Nominativo_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                            dGridV2[1, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Categoria_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Categoria_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            dGridV2[2, ciclo].Style = defaultCellStyle;
                        }


                    }

                    for (int ciclo = 0; ciclo < dGridV3.Rows.Count; ciclo = ciclo + 1)
                    {
                        bool Intesta = false;
                        if (dGridV3[1, ciclo].Value.ToString().Trim().Length >= 5)
                        {
                            if (dGridV3[1, ciclo].Value.ToString().Substring(0, 5).ToUpper() == "SQUAD") Intesta = true;
                        }


                        if (Intesta == true)
                        {
                            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Batteria_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Batteria_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.BottomRight;
                            dGridV3[0, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Squadra_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Squadra_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                            dGridV3[1, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Serie_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Serie_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            dGridV3[2, ciclo].Style = defaultCellStyle;
                        }
                        else
                        {
                            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            dGridV3[0, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Nominativo_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                            dGridV3[1, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Categoria_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Categoria_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            dGridV3[2, ciclo].Style = defaultCellStyle;
                        }


                    }

                    for (int ciclo = 0; ciclo < dGridV4.Rows.Count; ciclo = ciclo + 1)
                    {
                        bool Intesta = false;
                        if (dGridV4[1, ciclo].Value.ToString().Trim().Length >= 5)
                        {
                            if (dGridV4[1, ciclo].Value.ToString().Substring(0, 5).ToUpper() == "SQUAD") Intesta = true;
                        }

                        if (Intesta == true)
                        {
                            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Batteria_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Batteria_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.BottomRight;
                            dGridV4[0, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Squadra_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Squadra_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                            dGridV4[1, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Testata_Serie_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Testata_Serie_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            dGridV4[2, ciclo].Style = defaultCellStyle;
                        }
                        else
                        {
                            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                            dGridV4[0, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Nominativo_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                            dGridV4[1, ciclo].Style = defaultCellStyle;

                            defaultCellStyle = new DataGridViewCellStyle();
                            defaultCellStyle.Font = Font_Col;
                            defaultCellStyle.BackColor = clsFunction.EstraiColore(Col_Categoria_S);
                            defaultCellStyle.ForeColor = clsFunction.EstraiColore(Col_Categoria_T);
                            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            dGridV4[2, ciclo].Style = defaultCellStyle;
                        }


                    }
                }
                catch (Exception)
                {
                    // Any failure in a pass returns at once without checking the loop condition,
                    // so there is no retry and the grids keep whatever was last bound.
                    return;
                }
                finally
                {

                }
            }
            while (dGridV1.RowCount <= 0 && dGridV2.RowCount <= 0 && dGridV3.RowCount <= 0 && dGridV4.RowCount <= 0 && GaraG > 0);

        }

        /// <summary>
        /// Reads this monitor's layout for today's date; if several rows match, each overwrites the
        /// fields and the last row read wins. With no row, all fields keep their defaults, and
        /// iBatVisMon stays 0 so the Load handler stops early.
        /// </summary>
        private void Load_Ordine_Tiro()
        {
            try
            {
                string Query;
                Query = " select * FROM visgare.ORDINE_TIRO " +
                " where DATA_BATTERIE = DATE(NOW()) " +
                "  and MONITOR=" + NumMonitor.ToString();

                GestGareC_Controller.UserController.ConnessioneDB_VS();
                DataTable MyData = GestGareC_Controller.UserController.EseguiQuery_VS(Query);
                for (int ciclo = 0; ciclo < MyData.Rows.Count; ciclo = ciclo + 1)
                {
                    // ID_SETUP_ORDINE_TIRO has no empty-value default; an empty value throws here,
                    // and the catch leaves this and every later field at its previous value.
                    ID_Setup = Convert.ToInt32(MyData.Rows[ciclo]["ID_SETUP_ORDINE_TIRO"].ToString());
                    // Empty values fall back to 2 columns, a scroll factor of 1 and 0 for each
                    // field, which leaves that column empty.
                    iBatVisMon = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATVISMON"].ToString()) ? "2" : MyData.Rows[ciclo]["BATVISMON"].ToString());
                    iBatVid = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATVID"].ToString()) ? "1" : MyData.Rows[ciclo]["BATVID"].ToString());
                    iBatC1 = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATC1"].ToString()) ? "0" : MyData.Rows[ciclo]["BATC1"].ToString());
                    iBatC2 = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATC2"].ToString()) ? "0" : MyData.Rows[ciclo]["BATC2"].ToString());
                    iBatC3 = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATC3"].ToString()) ? "0" : MyData.Rows[ciclo]["BATC3"].ToString());
                    iBatC4 = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATC4"].ToString()) ? "0" : MyData.Rows[ciclo]["BATC4"].ToString());
                    iBatC5 = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATC5"].ToString()) ? "0" : MyData.Rows[ciclo]["BATC5"].ToString());
                    iBatC6 = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATC6"].ToString()) ? "0" : MyData.Rows[ciclo]["BATC6"].ToString());
                    iBatC7 = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATC7"].ToString()) ? "0" : MyData.Rows[ciclo]["BATC7"].ToString());
                    iBatC8 = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATC8"].ToString()) ? "0" : MyData.Rows[ciclo]["BATC8"].ToString());
                    iBatC9 = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATC9"].ToString()) ? "0" : MyData.Rows[ciclo]["BATC9"].ToString());
                    // Read last, so any earlier conversion failure leaves sFont at "M".
                    sFont = MyData.Rows[ciclo]["SIZE_FONT"].ToString();
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Loads colours, scroll frequency, heat range, first-series mode and the cell font for
        /// ID_Setup. It is called after SizeFontRisoluzioneG has been computed, because automatic
        /// fonts use that size.
        /// </summary>
        private void LoadSetup_Parametri()
        {
            GestGareC_Controller.UserController.ConnessioneDB_VS();
            try
            {
                string Query;
                Query = " select * FROM visgare.SETUP_ORDINE_TIRO where ID_TAB_CONFIGURAZIONE_ORDINE_TIRO= " + ID_Setup.ToString();
                DataTable MyData = GestGareC_Controller.UserController.EseguiQuery_VS(Query);
                for (int ciclo = 0; ciclo < MyData.Rows.Count; ciclo = ciclo + 1)
                {
                    Col_Titolo_T = MyData.Rows[ciclo]["COLORE_TITOLO_T"].ToString().Split(';');
                    Col_Titolo_S = MyData.Rows[ciclo]["COLORE_TITOLO_S"].ToString().Split(';');
                    Col_Testata_T = MyData.Rows[ciclo]["COLORE_TESTATA_T"].ToString().Split(';');
                    Col_Testata_S = MyData.Rows[ciclo]["COLORE_TESTATA_S"].ToString().Split(';');
                    Col_Campo_T = MyData.Rows[ciclo]["COLORE_CAMPO_T"].ToString().Split(';');
                    Col_Campo_S = MyData.Rows[ciclo]["COLORE_CAMPO_S"].ToString().Split(';');
                    Col_Testata_Batteria_T = MyData.Rows[ciclo]["COLORE_TESTATA_BATT_T"].ToString().Split(';');
                    Col_Testata_Batteria_S = MyData.Rows[ciclo]["COLORE_TESTATA_BATT_S"].ToString().Split(';');
                    Col_Testata_Squadra_T = MyData.Rows[ciclo]["COLORE_TESTATA_SQUADRA_T"].ToString().Split(';');
                    Col_Testata_Squadra_S = MyData.Rows[ciclo]["COLORE_TESTATA_SQUADRA_S"].ToString().Split(';');
                    Col_Testata_Serie_T = MyData.Rows[ciclo]["COLORE_TESTATA_SERIE_T"].ToString().Split(';');
                    Col_Testata_Serie_S = MyData.Rows[ciclo]["COLORE_TESTATA_SERIE_S"].ToString().Split(';');
                    Col_Pettorale_T = MyData.Rows[ciclo]["COLORE_PETTORALE_T"].ToString().Split(';');
                    Col_Pettorale_S = MyData.Rows[ciclo]["COLORE_PETTORALE_S"].ToString().Split(';');
                    Col_Nominativo_T = MyData.Rows[ciclo]["COLORE_NOMINATIVO_T"].ToString().Split(';');
                    Col_Nominativo_S = MyData.Rows[ciclo]["COLORE_NOMINATIVO_S"].ToString().Split(';');
                    Col_Categoria_T = MyData.Rows[ciclo]["COLORE_CATEGORIA_T"].ToString().Split(';');
                    Col_Categoria_S = MyData.Rows[ciclo]["COLORE_CATEGORIA_S"].ToString().Split(';');

                    // Empty settings fall back to 20 (a 200 ms tick), heat 1 and heat 999.
                    Par_Frequenza = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["FREQUENZA"].ToString()) ? "20" : MyData.Rows[ciclo]["FREQUENZA"].ToString());
                    Par_BattINI = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATT_INI"].ToString()) ? "1" : MyData.Rows[ciclo]["BATT_INI"].ToString());
                    Par_BattFIN = Convert.ToInt32(String.IsNullOrEmpty(MyData.Rows[ciclo]["BATT_FIN"].ToString()) ? "999" : MyData.Rows[ciclo]["BATT_FIN"].ToString());

                    // Only an exact "SI" enables either switch; any other text, in any case, turns
                    // it off.
                    if (MyData.Rows[ciclo]["PRIMA_SERIE"].ToString() == "SI") Par_PrimaSerie = "SI";
                    else Par_PrimaSerie = "NO";

                    if (MyData.Rows[ciclo]["FONT_AUTOMATICO"].ToString() == "SI") FontAutomatico = true;
                    else FontAutomatico = false;
                    if (FontAutomatico == true)
                    {
                        if (MyData.Rows[ciclo]["CARATTERE_GRASSETTO"].ToString().ToUpper() == "TRUE")
                            Font_Col = new Font(MyData.Rows[ciclo]["CARATTERE_FONT"].ToString(), SizeFontRisoluzioneG, FontStyle.Bold);
                        else
                            Font_Col = new Font(MyData.Rows[ciclo]["CARATTERE_FONT"].ToString(), SizeFontRisoluzioneG, FontStyle.Regular);
                    }
                    else
                    {
                        // A manual size is parsed as a decimal and converted with Convert.ToInt32,
                        // which rounds half-way values to the even integer: 12.5 gives 12 and 13.5
                        // gives 14.
                        if (MyData.Rows[ciclo]["CARATTERE_GRASSETTO"].ToString().ToUpper() == "TRUE")
                            Font_Col = new Font(MyData.Rows[ciclo]["CARATTERE_FONT"].ToString(), Convert.ToInt32(Convert.ToDecimal(MyData.Rows[ciclo]["CARATTERE_DIMENSIONE"].ToString())), FontStyle.Bold);
                        else
                            Font_Col = new Font(MyData.Rows[ciclo]["CARATTERE_FONT"].ToString(), Convert.ToInt32(Convert.ToDecimal(MyData.Rows[ciclo]["CARATTERE_DIMENSIONE"].ToString())), FontStyle.Regular);
                    }

                }

            }
            catch (Exception)
            {
                // A failure leaves the remaining settings at their previous values; if no font was
                // built, Font_Col stays null for the Load handler.
                return;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Stores, for each field that has heats today, the first series among its distinct (field,
        /// series) pairs. The ORDER BY sorts only by CAMPO, so which series comes first within a
        /// field is whatever order the database returns.
        /// </summary>
        private void Load_Prima_Serie()
        {
            // iBatando holds the field last stored; it starts at 0, so a field 0 or an empty Campo
            // is never stored.
            int iBatando = 0, ibat;

            try
            {
                GestGareC_Controller.UserController.ConnessioneDB_VS();
                string Query;
                Query = " select distinct CAMPO,SERIE " +
                " FROM BATTERIE " +
                " where DATA =DATE(NOW()) " +
                "  order by CAMPO";

                DataTable tabellaSQL_1 = GestGareC_Controller.UserController.EseguiQuery_VS(Query);
                for (int ciclo_1 = 0; ciclo_1 < tabellaSQL_1.Rows.Count; ciclo_1 = ciclo_1 + 1)
                {
                    ibat = Convert.ToInt32(String.IsNullOrEmpty(tabellaSQL_1.Rows[ciclo_1]["Campo"].ToString()) ? "0" : tabellaSQL_1.Rows[ciclo_1]["Campo"].ToString());
                    // Only the first pair of each new field is kept; later pairs for the same
                    // field are skipped while the rows stay grouped by CAMPO.
                    if (ibat != iBatando)
                    {
                        iBatando = ibat;
                        // A field number of 30 or more is out of range for ZpriSerieCa and throws;
                        // the catch ends the scan and keeps the fields stored so far.
                        ZpriSerieCa[ibat] = tabellaSQL_1.Rows[ciclo_1]["SERIE"].ToString();
                    }

                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {

            }
        }
    }
}
