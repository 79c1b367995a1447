/*
 * Shows competition rankings on one borderless monitor form and scrolls them upward in an endless
 * loop. On load the form reads the monitor's setup from the visgare tables and derives row
 * heights, column widths and a font size from the screen height. LoadTable then fills three
 * DataTables: a label row for dataGridViewH1, section-title rows for dataGridViewH, and every
 * heading and competitor row for dataGridView1. timer1 moves dataGridView1 up inside panel2 a
 * pixel or more per tick, counts the rows that pass the top to update the section title, and
 * rebuilds everything when the last row is reached. timer2 provides the pause before each pass: it
 * runs once for Par_Ritardo_SCO milliseconds and then restarts timer1 at Par_Frequenza.
 */
using GestGareC_Controller;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GestGare25_VS.Class;

namespace GestGare25_VS
{
    public partial class FormVisClassifica : Form
    {
        /// <summary>
        /// Font for data cells, the title box and the dataGridViewH title row. LoadSetup_Parametri
        /// builds it at SizeFontRisoluzioneG or at the configured CARATTERE_DIMENSIONE, bold when
        /// CARATTERE_GRASSETTO reads "TRUE".
        /// </summary>
        private Font Font_Col;
        /// <summary>
        /// Same face as Font_Col but 2 points smaller and built without a style argument; it is
        /// used only for the label row of dataGridViewH1.
        /// </summary>
        private Font Font_Col_Testata;
        /// <summary>
        /// Colour settings read from SETUP_CLASSIFICA, each split on ';' and handed to
        /// clsFunction.EstraiColore. In every use, the arrays ending in _T feed ForeColor and the
        /// arrays ending in _S feed BackColor; the title pair also colours the form background.
        /// </summary>
        private string[] Col_Titolo_T;
        private string[] Col_Titolo_S;
        /// <summary>
        /// Colours for the label row of dataGridViewH1 (Pos., bib, name, total).
        /// </summary>
        private string[] Col_Testata_T;
        private string[] Col_Testata_S;
        /// <summary>
        /// Colours for heading rows in dataGridView1 (cells 2 onward) and for the whole title row
        /// of dataGridViewH.
        /// </summary>
        private string[] Col_Testata_Classifica_T;
        private string[] Col_Testata_Classifica_S;
        /// <summary>
        /// Colours for the position cell of heading rows, the rows whose TITOLO cell is empty.
        /// </summary>
        private string[] Col_Specialita_T;
        private string[] Col_Specialita_S;
        /// <summary>
        /// Colours for the position cell of competitor rows.
        /// </summary>
        private string[] Col_Posizione_T;
        private string[] Col_Posizione_S;
        /// <summary>
        /// Bib cell colours for competitor rows whose PREMIATO cell is not "P".
        /// </summary>
        private string[] Col_Pettorale_T;
        private string[] Col_Pettorale_S;
        /// <summary>
        /// Name cell colours; the background is always used, and the fore colour is replaced by
        /// cyan when the row's bib is empty.
        /// </summary>
        private string[] Col_Nominativo_T;
        private string[] Col_Nominativo_S;
        /// <summary>
        /// Colours for column 4, which holds Categoria followed by Qualifica.
        /// </summary>
        private string[] Col_Categoria_T;
        private string[] Col_Categoria_S;
        /// <summary>
        /// Colours for the TOTALE column of competitor rows.
        /// </summary>
        private string[] Col_Totali_T;
        private string[] Col_Totali_S;
        /// <summary>
        /// Colours for the series cells; the background is shared by all of them, while a cell
        /// reading "25" gets a red fore colour instead of this one.
        /// </summary>
        private string[] Col_Serie_T;
        private string[] Col_Serie_S;
        /// <summary>
        /// Bib cell colours for rows marked "P" in PREMIATO, which LoadTable sets when the entry
        /// matches an award record.
        /// </summary>
        private string[] Col_Pettorale_Premio_T;
        private string[] Col_Pettorale_Premio_S;
        /// <summary>
        /// Monitor number from the constructor; it is 1-based, used as index NumMonitor - 1 into
        /// clsINI.lstListaScreen and as the MONITOR filter in every visgare.gruppi query.
        /// </summary>
        private int NumMonitor = 0;
        /// <summary>
        /// Id of the SETUP_CLASSIFICA row to read; the load handler replaces it with the monitor's
        /// ID_SETUP_CLASSIFICA and forces it back to 1 when that value is zero or negative.
        /// </summary>
        private int ID_Setup = 1;
        /// <summary>
        /// False means the next timer1 tick must hand over to timer2 for the start pause; that tick
        /// sets it true, and the end-of-list reset sets it false again.
        /// </summary>
        private bool PrimaVolta1 = false;
        /// <summary>
        /// Index of the dataGridView1 row that has most recently scrolled past the threshold in
        /// Start; timer1 reads the section title and SF value from this row.
        /// </summary>
        private int NumRow1 = 0;
        /// <summary>
        /// Height of one data row in pixels, and also the scroll distance that moves NumRow1 on by
        /// one row.
        /// </summary>
        private int HRow = 30;
        /// <summary>
        /// Width used for series, total and position columns; each time LoadTable binds a section
        /// it is recomputed from HColORI and NumCaratteriMax.
        /// </summary>
        private int HCol = 55;
        /// <summary>
        /// Base column width measured from the font: four digit widths plus 5 pixels, set at the
        /// end of LoadSetup_Risoluzione.
        /// </summary>
        private int HColORI = 55;
        /// <summary>
        /// Height of panel1 and of the single visible row of dataGridViewH.
        /// </summary>
        private int HRowH = 55;
        /// <summary>
        /// Height of panelH1 and of the label row of dataGridViewH1.
        /// </summary>
        private int HRowH1 = 55;
        /// <summary>
        /// Grid Top value below which NumRow1 advances. It moves down by HRow at each step, so one
        /// step happens for every HRow pixels scrolled.
        /// </summary>
        private int Start = 22;
        /// <summary>
        /// Point size derived from the screen height; clamped to 10..38 and used both for Font_Col
        /// when fonts are automatic and for measuring digit widths.
        /// </summary>
        private float SizeFontRisoluzioneG = 22;
        /// <summary>
        /// When "SI" in the setup, fonts follow SizeFontRisoluzioneG; otherwise the configured size
        /// is used and TAB_SETTING_FONT supplies the row heights.
        /// </summary>
        private bool FontAutomatico = true;
        /// <summary>
        /// When false the bib column is hidden and its width is added to the name column through
        /// Colonna5.
        /// </summary>
        private bool VisualizzaPettorate = true;

        /// <summary>
        /// Flips on every timer1 tick so moves alternate between Par_MoltiplicatoreVelocita pixels
        /// and 1 pixel; with a multiplier of 3 the grid moves 3, 1, 3, 1, averaging 2 pixels per
        /// tick.
        /// </summary>
        private Boolean Motiplicatore = false;
        /// <summary>
        /// Nothing in this class assigns it, so it stays 2 and LoadTable sets HCol equal to
        /// HColORI.
        /// </summary>
        private int NumCaratteriMax = 2;
        /// <summary>
        /// timer1 interval in milliseconds; defaults to 10 when FREQUENZA is empty.
        /// </summary>
        private int Par_Frequenza = 10;
        /// <summary>
        /// Pixels moved on every other tick; defaults to 1 when MOLTIPLICATORE_VELOCITA is empty,
        /// which gives a steady 1 pixel per tick.
        /// </summary>
        private int Par_MoltiplicatoreVelocita = 1;
        /// <summary>
        /// Pause in milliseconds before each scroll pass, used as the timer2 interval; defaults to
        /// 2000.
        /// </summary>
        private int Par_Ritardo_SCO = 2000;
        private int Par_N_Primi = 0;
        private bool Par_Det_Squadre = false;
        /// <summary>
        /// Adds S7 and S8 to the row tables, which shifts every later column index by two: SF goes
        /// from 12 to 14 and PREMIATO from 15 to 17.
        /// </summary>
        private bool Par_Vis_8Serie = false;
        /// <summary>
        /// Set false when a section finishes with no rows in dtT; the load handler starts timer2
        /// only while it is still true.
        /// </summary>
        private bool RowTrovati = true;

        /// <summary>
        /// Size preset read from GRUPPI.SIZE_FONT: "P" and "M" pick the small and medium divisors
        /// in LoadSetup_Risoluzione, and any other value picks the large one. "G" also hides the
        /// bib column.
        /// </summary>
        private string sFont = "P";
        /// <summary>
        /// Identifies one awarded entry by its Progressivo and Reiscrizione pair; LoadTable
        /// compares both values as trimmed strings to mark rows "P".
        /// </summary>
        public class premiati
        {
            public int progressivo { get; set; }
            public int reiscrizione { get; set; }

        }


        /// <summary>
        /// InitializeComponent runs first so the controls exist, and the monitor number is then
        /// stored for the load handler.
        /// </summary>
        public FormVisClassifica(int Monitor)
        {
            InitializeComponent();
            NumMonitor = Monitor;
        }
        private void FormVisClassifica_Load(object sender, EventArgs e)
        {
            // Opens the connection used by the EseguiQuery_VS calls below.
            UserController.ConnessioneDB_VS();

            // Only the first GRUPPI row with ORDINE>0 for this monitor decides the setup id. A
            // monitor with no such row makes Rows[0] throw here, outside any try block, so nothing
            // later in the handler runs.
            DataTable dataTable = UserController.EseguiQuery_VS("select ID_SETUP_CLASSIFICA from visgare.GRUPPI where ORDINE>0 and GRUPPI.MONITOR=" + NumMonitor.ToString());
            ID_Setup = Convert.ToInt32(dataTable.Rows[0][0].ToString().Trim());
            dataTable = UserController.EseguiQuery_VS("select distinct(SIZE_FONT) from visgare.GRUPPI where ORDINE>0 and GRUPPI.MONITOR=" + NumMonitor.ToString());
            // Only the first distinct SIZE_FONT value is used; an empty value falls back to the
            // application-wide App.APP_FONT_CLASSIFICA.
            sFont = dataTable.Rows[0][0].ToString().Trim();
            if (sFont == "") sFont = App.APP_FONT_CLASSIFICA.ToString();

            if (ID_Setup <= 0) ID_Setup = 1;
            // This call must come before the layout code, because the panel heights, fonts and
            // colour arrays used below are all filled by it.
            LoadSetup_Risoluzione(sFont);

            txtTitle.Text = "";
            // Font_Col and the title colours come from LoadSetup_Parametri; if that method hit an
            // exception, these fields keep whatever they held before.
            txtTitle.Font = Font_Col;
            txtTitle.BackColor = clsFunction.EstraiColore(Col_Titolo_S);
            txtTitle.ForeColor = clsFunction.EstraiColore(Col_Titolo_T);


            // Stacks the panels top to bottom: title, label row, section title, scrolling list.
            panelH1.Height = HRowH1;
            panel1.Height = HRowH;
            // Keeps the label panel at least 35 pixels down even when the title box is shorter.
            if (txtTitle.Height < 35) panelH1.Top = 35;
            else panelH1.Top = txtTitle.Height;

            // Example: title 35, HRowH1 51 and HRowH 56 put panel1 at 86 and panel2 at 35 + 51 +
            // 56 - 21 = 121, so panel2 overlaps panel1 by 21 pixels.
            panel1.Top = txtTitle.Height + panelH1.Height;

            panel2.Top = txtTitle.Height + panelH1.Height + panel1.Height - 21;

            // Builds and binds all rows; the title and the grid offsets below depend on the bound
            // columns.
            LoadTable();

            if (dataGridView1.RowCount > 0)
            {
                // Index 14 with eight series, or 12 otherwise, is the SF column of dtT. The title
                // starts from the first row's value and timer1 keeps it in step with NumRow1.
                if (Par_Vis_8Serie) txtTitle.Text = dataGridView1[14, 0].Value.ToString();
                else txtTitle.Text = dataGridView1[12, 0].Value.ToString();
            }

            // Moving the grid 21 pixels above its panel pushes the strip above its first row out
            // of view. Shifting it 47 pixels left and widening it by 47 keeps the right edge in
            // place while the left 47 pixels fall outside the panel.
            dataGridViewH1.Top = dataGridViewH1.Location.Y - 21;
            dataGridViewH1.Width = panelH1.Width + 47;
            dataGridViewH1.Height = panelH1.Height;
            dataGridViewH1.Left = panelH1.Left - 47;
            dataGridViewH1.BackgroundColor = Color.Black;
            dataGridViewH1.ClearSelection();

            // Same 21-pixel and 47-pixel offsets for the section-title grid inside panel1.
            dataGridViewH.Top = dataGridViewH.Location.Y - 21;
            dataGridViewH.Width = panel1.Width + 47;
            dataGridViewH.Height = panel1.Height;
            dataGridViewH.Left = panel1.Left - 47;
            dataGridViewH.BackgroundColor = Color.Black;
            dataGridViewH.ClearSelection();

            // RowTemplate applies only to rows added later, so the loop also gives the rows
            // already bound by LoadTable a minimum of HRow.
            dataGridView1.RowTemplate.Resizable = DataGridViewTriState.True;
            dataGridView1.RowTemplate.Height = HRow;
            dataGridView1.RowTemplate.MinimumHeight = HRow;
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                row.MinimumHeight = HRow;
            }
            dataGridView1.RowTemplate.Height = HRow;
            // Header colours set in code take effect only with visual styles off; the header
            // height equals one row.
            dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.ColumnHeadersHeight = HRow;

            // LoadTable already moved the grid up by HRow, so with HRow 41 the grid now sits at
            // -41 - 21 = -62.
            dataGridView1.Top = dataGridView1.Location.Y - 21;
            dataGridView1.Width = panel2.Width + 47;
            // With scroll bars off, the grid must be tall enough to lay out every row; the
            // scrolling comes from moving its Top inside panel2, which clips it.
            dataGridView1.Height = 300000;
            dataGridView1.Left = panel2.Left - 47;
            dataGridView1.BackgroundColor = Color.Black;

            // The form background shows the title colour around the black panels.
            this.BackColor = clsFunction.EstraiColore(Col_Titolo_S);
            panelH1.BackColor = Color.Black;
            panel1.BackColor = Color.Black;
            panel2.BackColor = Color.Black;


            // Example with HRow 41: Start is -63, so the grid at -62 moves 2 pixels before Top
            // first drops below -63. NumRow1 then becomes 1 and Start moves to -104.
            Start = -22 - HRow;
            // timer2 gives the initial pause; when it fires it starts timer1 at Par_Frequenza.
            if (RowTrovati)
            {
                timer2.Interval = Par_Ritardo_SCO;
                timer2.Start();
            }

        }

        private void LoadSetup_Font(int SizeFont)
        {
            string SQLDB = "";

            try
            {
                // Reads the fixed layout for one point size; it is used only when FONT_AUTOMATICO
                // is not "SI".
                SQLDB = " select * FROM visgare.TAB_SETTING_FONT where SIZE_FONT=" + SizeFont.ToString();
                UserController.ConnessioneDB_VS();
                DataTable FilterTable = UserController.EseguiQuery_VS(SQLDB);

                // With several matching rows, the last one wins. With none, HRow, HCol, HRowH1 and
                // HRowH keep the values derived from the screen height.
                for (int i = 0; i < FilterTable.Rows.Count; i++)
                {
                    HRow = Convert.ToInt32(FilterTable.Rows[i]["HROW"].ToString());
                    HCol = Convert.ToInt32(FilterTable.Rows[i]["HCOL"].ToString());
                    HRowH1 = Convert.ToInt32(FilterTable.Rows[i]["HROW_TITLE1"].ToString());
                    HRowH = Convert.ToInt32(FilterTable.Rows[i]["HROW_TITLE2"].ToString());
                }
            }
            catch (Exception)
            {
                // Any read or conversion error leaves whatever values were already assigned; the
                // caller is not told.
                return;
            }
        }

        private void LoadSetup_Parametri()
        {
            string SQLDB = "";

            try
            {
                // Settings are keyed by ID_Setup; if several rows match, each one overwrites the
                // fields and the last row wins.
                SQLDB = " select * FROM visgare.SETUP_CLASSIFICA where ID_TAB_CONFIGURAZIONE_CLASSIFICA= " + ID_Setup.ToString();
                UserController.ConnessioneDB_VS();
                DataTable FilterTable = UserController.EseguiQuery_VS(SQLDB);
                for (int i = 0; i < FilterTable.Rows.Count; i++)
                {

                    // Colour fields are stored as ';'-separated strings; the resulting arrays go
                    // unchanged to clsFunction.EstraiColore.
                    Col_Titolo_T = FilterTable.Rows[i]["COLORE_TITOLO_T"].ToString().Split(';');
                    Col_Titolo_S = FilterTable.Rows[i]["COLORE_TITOLO_S"].ToString().Split(';');
                    Col_Testata_T = FilterTable.Rows[i]["COLORE_TESTATA_T"].ToString().Split(';');
                    Col_Testata_S = FilterTable.Rows[i]["COLORE_TESTATA_S"].ToString().Split(';');
                    Col_Testata_Classifica_T = FilterTable.Rows[i]["COLORE_TESTATA_CLASS_T"].ToString().Split(';');
                    Col_Testata_Classifica_S = FilterTable.Rows[i]["COLORE_TESTATA_CLASS_S"].ToString().Split(';');
                    Col_Specialita_T = FilterTable.Rows[i]["COLORE_SPECIALITA_T"].ToString().Split(';');
                    Col_Specialita_S = FilterTable.Rows[i]["COLORE_SPECIALITA_S"].ToString().Split(';');
                    Col_Posizione_T = FilterTable.Rows[i]["COLORE_POSIZIONE_T"].ToString().Split(';');
                    Col_Posizione_S = FilterTable.Rows[i]["COLORE_POSIZIONE_S"].ToString().Split(';');
                    Col_Pettorale_T = FilterTable.Rows[i]["COLORE_PETTORALE_T"].ToString().Split(';');
                    Col_Pettorale_S = FilterTable.Rows[i]["COLORE_PETTORALE_S"].ToString().Split(';');
                    Col_Nominativo_T = FilterTable.Rows[i]["COLORE_NOMINATIVO_T"].ToString().Split(';');
                    Col_Nominativo_S = FilterTable.Rows[i]["COLORE_NOMINATIVO_S"].ToString().Split(';');
                    Col_Categoria_T = FilterTable.Rows[i]["COLORE_CATEGORIA_T"].ToString().Split(';');
                    Col_Categoria_S = FilterTable.Rows[i]["COLORE_CATEGORIA_S"].ToString().Split(';');
                    Col_Totali_T = FilterTable.Rows[i]["COLORE_TOTALI_T"].ToString().Split(';');
                    Col_Totali_S = FilterTable.Rows[i]["COLORE_TOTALI_S"].ToString().Split(';');
                    Col_Serie_T = FilterTable.Rows[i]["COLORE_SERIE_T"].ToString().Split(';');
                    Col_Serie_S = FilterTable.Rows[i]["COLORE_SERIE_S"].ToString().Split(';');

                    Col_Pettorale_Premio_T = FilterTable.Rows[i]["COLORE_PETTORALE_PREMIO_T"].ToString().Split(';');
                    Col_Pettorale_Premio_S = FilterTable.Rows[i]["COLORE_PETTORALE_PREMIO_S"].ToString().Split(';');
                    // Empty numeric fields take the class defaults: FREQUENZA 10,
                    // MOLTIPLICATORE_VELOCITA 1, RITARDO_SCO 2000, N_PRIMI 0. A non-numeric value
                    // throws and ends the method.
                    Par_Frequenza = Convert.ToInt32(String.IsNullOrEmpty(FilterTable.Rows[i]["FREQUENZA"].ToString()) ? "10" : FilterTable.Rows[i]["FREQUENZA"].ToString());
                    Par_MoltiplicatoreVelocita = Convert.ToInt32(String.IsNullOrEmpty(FilterTable.Rows[i]["MOLTIPLICATORE_VELOCITA"].ToString()) ? "1" : FilterTable.Rows[i]["MOLTIPLICATORE_VELOCITA"].ToString());
                    Par_Ritardo_SCO = Convert.ToInt32(String.IsNullOrEmpty(FilterTable.Rows[i]["RITARDO_SCO"].ToString()) ? "2000" : FilterTable.Rows[i]["RITARDO_SCO"].ToString());
                    Par_N_Primi = Convert.ToInt32(String.IsNullOrEmpty(FilterTable.Rows[i]["N_PRIMI"].ToString()) ? "0" : FilterTable.Rows[i]["N_PRIMI"].ToString());
                    // Only the exact text "SI" turns a flag on; any other value, including lower
                    // case, turns it off.
                    if (FilterTable.Rows[i]["DET_SQUADRE"].ToString() == "SI") Par_Det_Squadre = true; else Par_Det_Squadre = false;
                    if (FilterTable.Rows[i]["VIS_8SERIE"].ToString() == "SI") Par_Vis_8Serie = true; else Par_Vis_8Serie = false;


                    if (FilterTable.Rows[i]["FONT_AUTOMATICO"].ToString() == "SI") FontAutomatico = true; else FontAutomatico = false;
                    // The bib column is shown when the field is "SI" or empty, so only an explicit
                    // other value hides it.
                    if ((FilterTable.Rows[i]["VISUALIZZA_PETTORALE"].ToString() == "SI") || (FilterTable.Rows[i]["VISUALIZZA_PETTORALE"].ToString() == "")) VisualizzaPettorate = true; else VisualizzaPettorate = false;

                    // SizeFontRisoluzioneG must already be computed, which is why
                    // LoadSetup_Risoluzione sets it before calling this method.
                    if (FontAutomatico)
                    {
                        if (FilterTable.Rows[i]["CARATTERE_GRASSETTO"].ToString().ToUpper() == "TRUE")
                            Font_Col = new Font(FilterTable.Rows[i]["CARATTERE_FONT"].ToString(), SizeFontRisoluzioneG, FontStyle.Bold);
                        else
                            Font_Col = new Font(FilterTable.Rows[i]["CARATTERE_FONT"].ToString(), SizeFontRisoluzioneG, FontStyle.Regular);
                        Font_Col_Testata = new Font(FilterTable.Rows[i]["CARATTERE_FONT"].ToString(), SizeFontRisoluzioneG - 2);

                    }
                    else
                    {
                        // Convert.ToInt32 on a decimal rounds to the nearest integer with ties to
                        // even, so 12.5 becomes 12 and 13.5 becomes 14.
                        if (FilterTable.Rows[i]["CARATTERE_GRASSETTO"].ToString().ToUpper() == "TRUE")
                            Font_Col = new Font(FilterTable.Rows[i]["CARATTERE_FONT"].ToString(), Convert.ToInt32(Convert.ToDecimal(FilterTable.Rows[i]["CARATTERE_DIMENSIONE"].ToString())), FontStyle.Bold);
                        else
                            Font_Col = new Font(FilterTable.Rows[i]["CARATTERE_FONT"].ToString(), Convert.ToInt32(Convert.ToDecimal(FilterTable.Rows[i]["CARATTERE_DIMENSIONE"].ToString())), FontStyle.Regular);
                        Font_Col_Testata = new Font(FilterTable.Rows[i]["CARATTERE_FONT"].ToString(), Convert.ToInt32(Convert.ToDecimal(FilterTable.Rows[i]["CARATTERE_DIMENSIONE"].ToString())) - 2);
                        // With a fixed font size, the row heights come from TAB_SETTING_FONT for
                        // the same rounded size, replacing the values derived from the screen.
                        LoadSetup_Font(Convert.ToInt32(Convert.ToDecimal(FilterTable.Rows[i]["CARATTERE_DIMENSIONE"].ToString())));
                    }
                }
            }
            catch (Exception)
            {
                // An exception keeps every field assigned so far; colour arrays not yet reached
                // stay as they were.
                return;
            }
        }
        /// <summary>
        /// Returns the pixel width of one digit in Font_Col's family at SizeFontRisoluzioneG.
        /// TextRenderer pads each measured string, so "__" is measured once and subtracted from
        /// "_d_" to leave the digit alone.
        /// </summary>
        private int LarghezzaFont()
        {
            int width = 0;
            System.Drawing.Font font = new System.Drawing.Font(Font_Col.FontFamily, SizeFontRisoluzioneG, FontStyle.Regular);
            int width10 = TextRenderer.MeasureText("__", font).Width;
            // Each pass overwrites width, so the value returned is the one measured for 9.
            for (int j = 0; j < 10; j++)
            {
                width = TextRenderer.MeasureText("_" + j.ToString() + "_", font).Width - width10;
            }
            return width;
        }

        /// <summary>
        /// Derives HRow, both heading heights and SizeFontRisoluzioneG from the monitor's pixel
        /// height, loads the setup and fonts, and finally measures HColORI, which needs Font_Col.
        /// </summary>
        private void LoadSetup_Risoluzione(string Font)
        {
            try
            {


                // The list is 0-based while NumMonitor is 1-based. An out-of-range monitor throws
                // into the empty catch, leaving the field defaults and skipping
                // LoadSetup_Parametri.
                int HeightScreen = clsINI.lstListaScreen[NumMonitor - 1].HEIGHT;
                int ImpostazioneIgnora = 26;
                int ImpostazioneIgnora1 = 21;
                int ImpostazioneIgnoraPiccolo = 16;
                // Screens under 900 pixels tall use slightly smaller divisors, which gives more
                // pixels per row.
                if (HeightScreen < 900)
                {
                    ImpostazioneIgnora = 25;
                    ImpostazioneIgnora1 = 20;
                    ImpostazioneIgnoraPiccolo = 14;
                }
                if (Font == "P")
                {
                    // Integer division: a 1080-pixel screen gives 1080 / 26 = 41, so the heading
                    // rows are 51 and 56 pixels.
                    HRow = HeightScreen / ImpostazioneIgnora;
                    HRowH1 = HRow + 10;
                    HRowH = HRow + 15;
                    // Continuing the example, (41 - 12) * 0.75 = 21.75 points, which is inside the
                    // 10..38 clamp.
                    SizeFontRisoluzioneG = (HRow - 12) * 0.75f;
                    if (SizeFontRisoluzioneG > 38) SizeFontRisoluzioneG = 38;
                    if (SizeFontRisoluzioneG < 10) SizeFontRisoluzioneG = 10;
                    LoadSetup_Parametri();
                    // Example: a 14-pixel digit gives 14 * 4 + 5 = 61 pixels, enough for four
                    // digits.
                    HColORI = LarghezzaFont() * 4 + 5;
                }
                else if (Font == "M")
                {
                    // Medium preset: 1080 / 21 = 51, giving (51 - 12) * 0.75 = 29.25 points.
                    HRow = HeightScreen / ImpostazioneIgnora1;
                    HRowH1 = HRow + 10;
                    HRowH = HRow + 15;
                    SizeFontRisoluzioneG = (HRow - 12) * 0.75f;
                    if (SizeFontRisoluzioneG > 38) SizeFontRisoluzioneG = 38;
                    if (SizeFontRisoluzioneG < 10) SizeFontRisoluzioneG = 10;
                    LoadSetup_Parametri();
                    HColORI = LarghezzaFont() * 4 + 5;
                }
                else
                {
                    // Large preset: 1080 / 16 = 67. That is above 60, so the size is (67 - 20) *
                    // 0.75 - 1 = 34.25 points.
                    HRow = HeightScreen / ImpostazioneIgnoraPiccolo;
                    HRowH1 = HRow + 10;
                    HRowH = HRow + 15;
                    if (HRow > 60)
                        SizeFontRisoluzioneG = (HRow - 20) * 0.75f - 1;
                    else
                        SizeFontRisoluzioneG = (HRow - 15) * 0.75f - 1;
                    if (SizeFontRisoluzioneG > 38) SizeFontRisoluzioneG = 38;
                    if (SizeFontRisoluzioneG < 10) SizeFontRisoluzioneG = 10;
                    LoadSetup_Parametri();
                    HColORI = LarghezzaFont() * 4 + 5;
                }


            }
            catch (Exception)
            {
            }

        }

        private void FormVisClassifica_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in the designer, so Escape reaches the form even while a grid has
            // focus.
            if (e.KeyCode == Keys.Escape)
            {

                Close();

            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // The first tick of a pass only arranges the start pause: timer1 stops and timer2
                // runs for Par_Ritardo_SCO. The move below still happens once on this tick.
                if (!PrimaVolta1)
                {

                    timer1.Stop();
                    timer2.Interval = Par_Ritardo_SCO;
                    timer2.Start();
                    PrimaVolta1 = true;
                }
                // Alternating moves give an average speed of (Par_MoltiplicatoreVelocita + 1) / 2
                // pixels per tick.
                if (!Motiplicatore)
                {
                    dataGridView1.Top = dataGridView1.Location.Y - Par_MoltiplicatoreVelocita;
                    Motiplicatore = true;
                }
                else
                {
                    dataGridView1.Top = dataGridView1.Location.Y - 1;
                    Motiplicatore = false;
                }
                // Once Top drops below Start, one more row has passed the top edge, and Start
                // moves down by HRow for the next row.
                int Stop = dataGridView1.Location.Y;
                if (Stop < Start)
                {
                    NumRow1++;
                    Start = Start - HRow;
                }
                if (NumRow1 < 0)
                {
                    NumRow1 = 0;

                }
                // Keeps NumRow1 from growing past the row count; the reset check below restarts
                // the pass once it reaches the last row.
                if (NumRow1 >= dataGridView1.Rows.Count)
                {

                    NumRow1 = dataGridView1.Rows.Count;
                }
                // Language 4 shows Italian labels and also keeps the title box in step with the
                // current row; every other language only updates the section title in English.
                if (App.iLingua == 4)
                {
                    if (dataGridView1.RowCount > 0)
                    {
                        // Heading rows carry "Tot." in column 5; for them the first cell of the
                        // section-title grid takes the heading's position cell.
                        if (dataGridView1[5, NumRow1].Value.ToString().ToUpper() == "TOT.")
                            dataGridViewH[0, 0].Value = dataGridView1[1, NumRow1].Value.ToString();
                        // Column 0 of the current row is its TITOLO, the section description, so
                        // the title follows the section under the top edge.
                        dataGridViewH[1, 0].Value = "CLASSIFICA " + dataGridView1[0, NumRow1].Value.ToString();
                    }
                    else if (dataGridViewH.RowCount > 0) dataGridViewH[1, 0].Value = "CLASSIFICA NON SETTATA ";
                    if (dataGridView1.RowCount > 0)
                    {
                        if (Par_Vis_8Serie) txtTitle.Text = dataGridView1[14, NumRow1].Value.ToString();
                        else txtTitle.Text = dataGridView1[12, NumRow1].Value.ToString();
                    }
                }
                else
                {
                    // When dataGridView1 has no rows but dataGridViewH has one, its title cell
                    // shows a fixed notice instead.
                    if (dataGridView1.RowCount > 0)
                        dataGridViewH[1, 0].Value = "CLASSIFICATION " + dataGridView1[0, NumRow1].Value.ToString();
                    else if (dataGridViewH.RowCount > 0) dataGridViewH[1, 0].Value = "NON-SETTLED CLASSIFICATION ";
                }
                // Reaching the last row ends the pass. The grids are hidden and moved back to the
                // top, the panels are stacked again, and LoadTable rebuilds all rows with fresh
                // data before the scroll restarts.
                if (NumRow1 >= dataGridView1.RowCount - 1)
                {
                    timer1.Stop();

                    Start = 22;
                    NumRow1 = 0;
                    txtTitle.Text = "";
                    dataGridViewH.Visible = false;
                    dataGridViewH1.Visible = false;
                    dataGridView1.Visible = false;
                    dataGridView1.Top = 0;
                    dataGridViewH.Top = 0;
                    dataGridViewH1.Top = 0;


                    // Restacks the panels from the current title height; this time there is no
                    // 35-pixel minimum and panel2 has no 21-pixel overlap.
                    panelH1.Height = HRowH1;
                    panel1.Height = HRowH;
                    panelH1.Top = txtTitle.Height;

                    panel1.Top = txtTitle.Height + panelH1.Height;
                    panel2.Top = txtTitle.Height + panelH1.Height + panel1.Height;
                    // Lets the hidden grids repaint before LoadTable runs its database queries.
                    Application.DoEvents();

                    LoadTable();



                    // LoadTable has just moved dataGridView1 up by HRow; these lines reapply the
                    // same 21-pixel and 47-pixel offsets that the load handler uses.
                    dataGridViewH1.Top = dataGridViewH1.Location.Y - 21;
                    dataGridViewH1.Width = panelH1.Width + 47;
                    dataGridViewH1.Height = panelH1.Height;
                    dataGridViewH1.Left = panelH1.Left - 47;
                    dataGridViewH1.BackgroundColor = Color.Black;
                    dataGridViewH1.ClearSelection();

                    dataGridViewH.Top = dataGridViewH.Location.Y - 21;
                    dataGridViewH.Width = panel1.Width + 47;
                    dataGridViewH.Height = panel1.Height;
                    dataGridViewH.Left = panel1.Left - 47;
                    dataGridViewH.BackgroundColor = Color.Black;
                    dataGridViewH.ClearSelection();

                    dataGridView1.RowTemplate.Height = HRow;
                    dataGridView1.EnableHeadersVisualStyles = false;
                    dataGridView1.ColumnHeadersHeight = HRow;

                    dataGridView1.Top = dataGridView1.Location.Y - 21;
                    dataGridView1.Width = panel2.Width + 47;
                    dataGridView1.Height = 300000;
                    dataGridView1.Left = panel2.Left - 47;
                    dataGridView1.BackgroundColor = Color.Black;
                    panelH1.BackColor = Color.Black;
                    panel1.BackColor = Color.Black;
                    panel2.BackColor = Color.Black;
                    // Resets the row threshold for the new pass, matching the start value set at
                    // load.
                    Start = -22 - HRow;
                    // With PrimaVolta1 false, the first tick after this restart stops timer1 again
                    // and lets timer2 give the start pause.
                    PrimaVolta1 = false;
                    dataGridViewH.Visible = true;
                    dataGridViewH1.Visible = true;
                    dataGridView1.Visible = true;

                    timer1.Interval = Par_Frequenza;
                    timer1.Start();

                }

            }
            catch (Exception)
            {
                // Any exception, for example from indexing a row that does not exist, stops the
                // scroll; nothing restarts it in this class.
                timer1.Stop();
            }
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // One-shot: it stops itself and starts the scroll at the configured frequency.
            timer2.Stop();
            timer1.Interval = Par_Frequenza;
            timer1.Start();
        }

        private void LoadTable()
        {
            string SQLDB = "";
            // Stays 0 in this method, so every "< 6" test below takes the branch that labels the
            // last series "S.F".
            int Ordine_Class_Parziali = 0;
            // Prefix for section titles in dataGridViewH; only language 3 switches it to the
            // English word.
            string CLASSIFICA="CLASSIFICA ";
            if (App.iLingua == 3) CLASSIFICA = "CLASSIFICATION ";
            try
            {

                // Prefix for series labels in dataGridViewH, giving "S.1" to "S.5" and then "S.F"
                // or "S.6".
                string SpAr = "S.";

                // Columns of the single label row bound to dataGridViewH1.
                DataTable dt = new DataTable();
                dt.Columns.Add("POS", typeof(string));
                dt.Columns.Add("PETT", typeof(string));
                dt.Columns.Add("NOMINATIVO", typeof(string));
                dt.Columns.Add("TOTALE", typeof(string));
                dt.Columns.Add("S1", typeof(string));

                // Section-title rows bound to dataGridViewH; its first data column is the title
                // and the rest hold the series labels.
                DataTable dtHT = new DataTable();
                dtHT.Columns.Add("POS", typeof(string));
                dtHT.Columns.Add("NOMINATIVO", typeof(string));
                dtHT.Columns.Add("TOTALE", typeof(string));
                dtHT.Columns.Add("S1", typeof(string));
                dtHT.Columns.Add("S2", typeof(string));
                dtHT.Columns.Add("S3", typeof(string));
                dtHT.Columns.Add("S4", typeof(string));
                dtHT.Columns.Add("S5", typeof(string));
                dtHT.Columns.Add("S6", typeof(string));
                if (Par_Vis_8Serie)
                {
                    dtHT.Columns.Add("S7", typeof(string));
                    dtHT.Columns.Add("S8", typeof(string));
                }

                // Every row scrolled in dataGridView1. Column indices are used directly later: 0
                // TITOLO, 1 POS, 2 PET, 3 NOMINATIVO, 4 NAZIONE, 5 TOTALE, then the series, then
                // SF, PROGRAMMA, GARA and PREMIATO.
                DataTable dtT = new DataTable();
                dtT.Columns.Add("TITOLO", typeof(string));
                dtT.Columns.Add("POS", typeof(string));
                dtT.Columns.Add("PET", typeof(string));
                dtT.Columns.Add("NOMINATIVO", typeof(string));
                dtT.Columns.Add("NAZIONE", typeof(string));
                dtT.Columns.Add("TOTALE", typeof(string));
                dtT.Columns.Add("S1", typeof(string));
                dtT.Columns.Add("S2", typeof(string));
                dtT.Columns.Add("S3", typeof(string));
                dtT.Columns.Add("S4", typeof(string));
                dtT.Columns.Add("S5", typeof(string));
                dtT.Columns.Add("S6", typeof(string));
                if (Par_Vis_8Serie)
                {
                    dtT.Columns.Add("S7", typeof(string));
                    dtT.Columns.Add("S8", typeof(string));
                }
                // With six series SF is column 12 and PREMIATO column 15; with eight they become
                // 14 and 17, matching the Arretrati and Raidenominazione indices used below.
                dtT.Columns.Add("SF", typeof(string));
                dtT.Columns.Add("PROGRAMMA", typeof(string));
                dtT.Columns.Add("GARA", typeof(string));
                dtT.Columns.Add("PREMIATO", typeof(string));

                App.dataViewLingua.RowFilter = String.Format("TIPO_OGGETTO='DataGrid' and NOME_OGGETTO='ORDINE_TIRO_COL3_1'");

                UserController.ConnessioneDB_VS();
                // Competitions running today that have at least one visgare.gruppi entry for this
                // monitor in the same year and are not cancelled, ordered by year and competition
                // so that repeated pairs are adjacent.
                SQLDB = "select * from programma a " +
                        "where Data_Inizio <= DATE(NOW()) and Data_Fine >= DATE(NOW()) " +
                        "and exists (select * from visgare.gruppi b where YEAR(Data) = a.Anno and b.gara = a.gara and Monitor = " + NumMonitor.ToString() + ") and Annullata = 0 order by Anno, Gara";
                DataTable dataTableH = UserController.EseguiQuery_VS(SQLDB);
                string vAnno = "";
                string vGara = "";
                // Award keys for the current competition. They are refilled only when Anno or Gara
                // changes from the previous programme row.
                List<premiati> premiat = new List<premiati>();
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss"));
                // Entries with a non-empty Nazione for the current competition; it is searched by
                // Progressivo and Reiscrizione to prefix names with "(Nazione) ".
                DataTable premiati = new DataTable();
                for (int i = 0; i < dataTableH.Rows.Count; i++)
                {
                    // "0" or empty selects the standard team ranking below; any other value
                    // selects the mixed-team ranking.
                    string MixedTeam = dataTableH.Rows[i]["MixedTeam"].ToString().Trim();
                    // Rows sharing the same year and competition reuse the award and entry data
                    // loaded for the first of them.
                    if (dataTableH.Rows[i]["Anno"].ToString() != vAnno || dataTableH.Rows[i]["Gara"].ToString() != vGara)
                    {
                        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss"));
                        premiat.Clear();
                        vAnno = dataTableH.Rows[i]["Anno"].ToString();
                        vGara = dataTableH.Rows[i]["Gara"].ToString();
                        premiati = UserController.EseguiQuery_VS("select Progressivo, Reiscrizione,Nazione from gestgaredb.iscrizioni where anno = " + vAnno + " and gara = " + vGara + " and Nazione <> '' order by Progressivo, Reiscrizione");
                        // One award list per group: each group in gestgaredb.premi is passed to
                        // _08_premi_VS and every returned Progressivo and Reiscrizione pair is
                        // added to premiat.
                        DataTable dt2 = UserController.EseguiQuery_VS("select * from gestgaredb.premi where Anno = " + Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()) + " and gara = " + Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString()) + " order by Gruppo");
                        for (int ii = 0; ii < dt2.Rows.Count; ii++)
                        {
                            DataTable dtPr = UserController._08_premi_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString()), Convert.ToInt32(dt2.Rows[ii]["Gruppo"].ToString()));
                            for (int j = 0; j < dtPr.Rows.Count; j++)
                            {
                                premiati pr = new premiati();
                                pr.progressivo = Convert.ToInt32(dtPr.Rows[j]["Progressivo"].ToString().Trim());
                                pr.reiscrizione = Convert.ToInt32(dtPr.Rows[j]["Reiscrizione"].ToString().Trim());
                                premiat.Add(pr);
                            }
                        }
                        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss"));
                    }
                    // SequenzaCampiClass "0" selects the plain ranking calls and reads series by
                    // name ("Serie1"...); any other value selects the priority calls and reads
                    // series by position.
                    string SqlDB = "select SequenzaCampiClass from programma where Anno = " + Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()) + " and gara = " + Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString());
                    DataTable dataTable = UserController.EseguiQuery_VS(SqlDB);
                    // Number of series shown per competitor; for example, 150 and 25 give 6. A
                    // quotient above 6 without Par_Vis_8Serie names a missing column such as "S7",
                    // which throws into the catch.
                    int Par_N_SerieRing = Convert.ToInt32(dataTableH.Rows[i]["Piattelli_Ind"].ToString().Trim()) / Convert.ToInt32(dataTableH.Rows[i]["PiattelliSerie"].ToString().Trim());

                    // Groups of this competition whose description is configured for this monitor,
                    // returned with the gestgaredb.gruppi columns (Gruppo, Descrizione) and in the
                    // monitor's Ordine order.
                    DataTable MostraClassifica = UserController.EseguiQuery_VS("select b.* from visgare.gruppi a, gestgaredb.gruppi b where YEAR(DATA) = " + dataTableH.Rows[i]["Anno"].ToString() + " and a.Gara = " + dataTableH.Rows[i]["Gara"].ToString() + " and YEAR(DATA) = b.Anno and a.Gara = b.Gara and a.Descrizione = b.Descrizione and Monitor = " + NumMonitor.ToString() + " order by a.Ordine");
                    bool GeneraleIndividualePresente = false;
                    // When no configured description matches a real group but the monitor lists
                    // "GENERALE INDIVIDUALE", one synthetic group row with Gruppo "0" is built so
                    // that the overall individual ranking is still shown.
                    if (MostraClassifica.Rows.Count == 0)
                    {
                        MostraClassifica = UserController.EseguiQuery_VS("select * from visgare.gruppi where Descrizione = 'GENERALE INDIVIDUALE' and Monitor = " + NumMonitor.ToString());
                        if (MostraClassifica.Rows.Count > 0)
                        {
                            MostraClassifica.Columns.Clear();
                            MostraClassifica.Rows.Clear();
                            MostraClassifica.Columns.Add("id");
                            MostraClassifica.Columns.Add("IdGara");
                            MostraClassifica.Columns.Add("Anno");
                            MostraClassifica.Columns.Add("Gara");
                            MostraClassifica.Columns.Add("Tipo");
                            MostraClassifica.Columns.Add("Gruppo");
                            MostraClassifica.Columns.Add("Descrizione");
                            MostraClassifica.Columns.Add("TipoFinale");
                            DataRow dr = MostraClassifica.NewRow();
                            dr[0] = "0";
                            dr[1] = dataTableH.Rows[i]["ID"].ToString().Trim();
                            dr[2] = dataTableH.Rows[i]["Anno"].ToString().Trim();
                            dr[3] = dataTableH.Rows[i]["Gara"].ToString().Trim();
                            dr[4] = "C";
                            dr[5] = "0";
                            dr[6] = "GENERALE INDIVIDUALE";
                            dr[7] = "N";
                            MostraClassifica.Rows.Add(dr);
                        }
                    }
                    // Each group adds a heading row and its ranked competitors to dtT. The bind,
                    // sizing and styling that follow are redone after every group, so the last
                    // pass styles the whole table.
                    for (int ii = 0; ii < MostraClassifica.Rows.Count; ii++)
                    {
                        int j = 0;
                        string Descr = "";
                        Descr = MostraClassifica.Rows[ii]["Descrizione"].ToString().Trim();
                        DataTable dataTable1 = new DataTable();
                        // The SequenzaCampiClass test picks the ranking call; the priority variant
                        // takes fewer arguments.
                        if (dataTable.Rows[0][0].ToString().Trim() == "0")
                        {
                            dataTable1 = UserController._05_Classifica_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString().Trim()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString().Trim()), Convert.ToInt32(MostraClassifica.Rows[ii]["Gruppo"].ToString().Trim()), "1", Par_N_SerieRing.ToString(), 0, "", false, "T", true, -1);
                        }
                        else
                        {
                            dataTable1 = UserController._05_ClassificaPriorita_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString().Trim()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString().Trim()), Convert.ToInt32(MostraClassifica.Rows[ii]["Gruppo"].ToString().Trim()), "1", Par_N_SerieRing.ToString(), 0, "", false);
                        }
                        // Groups with an empty ranking add nothing and skip the rebinding.
                        if (dataTable1.Rows.Count > 0)
                        {
                            // Before the first group that has rows, the overall individual ranking
                            // is inserted when this competition's monitor setup includes "GENERALE
                            // INDIVIDUALE".
                            if (ii == 0)
                            {
                                DataTable GenerInd = UserController.EseguiQuery_VS("select * from visgare.gruppi where YEAR(DATA) = " + dataTableH.Rows[i]["Anno"].ToString() + " and Gara = " + dataTableH.Rows[i]["Gara"].ToString() + " and Descrizione = 'GENERALE INDIVIDUALE' and Monitor = " + NumMonitor.ToString());
                                if (GenerInd.Rows.Count > 0)
                                {
                                    if (Par_Vis_8Serie)
                                    {
                                        // A heading row leaves TITOLO empty, which is how the
                                        // styling loop later tells headings from competitors. It
                                        // puts the section name in NOMINATIVO, "Tot." in TOTALE
                                        // and the labels S1..Sn in the series cells.
                                        DataRow row1 = dtT.NewRow();
                                        row1[0] = "";
                                        row1[1] = "";
                                        row1[2] = "";
                                        row1[3] = "GENERALE INDIVIDUALE";
                                        row1[4] = "";
                                        row1[5] = "Tot.";
                                        for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                                        {
                                            row1["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                                        }
                                        dtT.Rows.Add(row1);
                                    }
                                    else
                                    {
                                        if (Ordine_Class_Parziali < 6)
                                        {
                                            DataRow row1 = dtT.NewRow();
                                            row1[0] = "";
                                            row1[1] = "";
                                            row1[2] = "";
                                            row1[3] = "GENERALE INDIVIDUALE";
                                            row1[4] = "";
                                            row1[5] = "Tot.";
                                            for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                                            {
                                                row1["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                                            }
                                            dtT.Rows.Add(row1);
                                        }
                                        else
                                        {
                                            DataRow row1 = dtT.NewRow();
                                            row1[0] = "";
                                            row1[1] = "";
                                            row1[2] = "";
                                            row1[3] = "GENERALE INDIVIDUALE";
                                            row1[4] = "";
                                            row1[5] = "Tot.";
                                            for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                                            {
                                                row1["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                                            }
                                            dtT.Rows.Add(row1);
                                        }

                                    }
                                    // Tells the dataGridViewH code below to add a "GENERALE
                                    // INDIVIDUALE" title row before the group's own title.
                                    GeneraleIndividualePresente = true;
                                    DataTable dataTable11 = new DataTable();
                                    // Group 0 is requested here, the same value given to the
                                    // synthetic group row, to get the overall ranking.
                                    if (dataTable.Rows[0][0].ToString().Trim() == "0")
                                    {
                                        dataTable11 = UserController._05_Classifica_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString().Trim()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString().Trim()), 0, "1", Par_N_SerieRing.ToString(), 0, "", false, "T", true, -1);
                                    }
                                    else
                                    {
                                        dataTable11 = UserController._05_ClassificaPriorita_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString().Trim()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString().Trim()), 0, "1", Par_N_SerieRing.ToString(), 0, "", false);
                                    }
                                    for (int jj1 = 0; jj1 < dataTable11.Rows.Count; jj1++)
                                    {

                                        // Position is a 1-based counter within the section, so
                                        // ties reported by the ranking still get consecutive
                                        // numbers.
                                        j++;
                                        string Premiato = "";
                                        // Linear search of the award keys; the first match marks
                                        // the row "P", which later switches its bib cell to the
                                        // award colours.
                                        for (int k = 0; k < premiat.Count; k++)
                                        {
                                            if (premiat[k].progressivo.ToString().Trim() == dataTable11.Rows[jj1]["Progressivo"].ToString().Trim() &&
                                                premiat[k].reiscrizione.ToString().Trim() == dataTable11.Rows[jj1]["Reiscrizione"].ToString().Trim())
                                            {
                                                Premiato = "P"; break;
                                            }
                                        }
                                        string Nazione = "";
                                        // The entry's Nazione, when found and not blank, becomes a
                                        // prefix such as "(ITA) " in front of the shooter's name.
                                        for (int k = 0; k < premiati.Rows.Count; k++)
                                        {
                                            if (premiati.Rows[k]["Progressivo"].ToString().Trim() == dataTable11.Rows[jj1]["Progressivo"].ToString().Trim() &&
                                                premiati.Rows[k]["Reiscrizione"].ToString().Trim() == dataTable11.Rows[jj1]["Reiscrizione"].ToString().Trim())
                                            {
                                                Nazione = premiati.Rows[k]["Nazione"].ToString().Trim() == "" ? "" : "(" + premiati.Rows[k]["Nazione"].ToString().Trim() + ") ";
                                                break;
                                            }
                                        }
                                        string Spe = "";
                                        if (dataTableH.Rows[i]["Specialita"].ToString() != "") Spe = clsFunction.CodSpe(dataTableH.Rows[i]["Specialita"].ToString());
                                        DataRow row1 = dtT.NewRow();
                                        row1["Premiato"] = Premiato;
                                        // TITOLO holds the section name for competitor rows; the
                                        // styling loop compares it, together with SF, against the
                                        // next row to keep one section's rows together.
                                        row1[0] = GenerInd.Rows[ii]["Descrizione"].ToString().Trim();
                                        row1[1] = j;
                                        row1[2] = dataTable11.Rows[jj1]["Pettorale"].ToString().Trim();
                                        row1[3] = Nazione + dataTable11.Rows[jj1]["Tiratore"].ToString().Trim();
                                        // The NAZIONE column actually receives Categoria followed
                                        // by Qualifica.
                                        row1[4] = dataTable11.Rows[jj1]["Categoria"].ToString().Trim() + dataTable11.Rows[jj1]["Qualifica"].ToString().Trim();
                                        row1[5] = dataTable11.Rows[jj1]["TotaleQualifica"].ToString().Trim();
                                        if (dataTable.Rows[0][0].ToString().Trim() == "0")
                                        {
                                            for (int k = 1; k <= Par_N_SerieRing; k++)
                                            {
                                                row1["S" + k.ToString().Trim()] = dataTable11.Rows[jj1]["Serie" + k.ToString().Trim()].ToString().Trim();
                                            }
                                        }
                                        else
                                        {
                                            // In priority rankings, series k is read from column 4
                                            // + k, so series 1 is column 5.
                                            for (int k = 1; k <= Par_N_SerieRing; k++)
                                            {
                                                row1["S" + k.ToString().Trim()] = dataTable11.Rows[jj1][4 + k].ToString().Trim();
                                            }
                                        }
                                        // The five ISSF step values are summed, ignoring any that
                                        // do not parse. Steps 10, 9, blank, 8 and 7 give 34, and
                                        // that total replaces S6.
                                        int ISSF = 0;
                                        bool isNp = false;
                                        for (int k = 1; k < 6; k++)////ISSF Step
                                        {
                                            int num;
                                            bool isNummel = int.TryParse(dataTable11.Rows[jj1]["ISSF Step " + k.ToString().Trim()].ToString().Trim(), out num);
                                            if (isNummel)
                                            {
                                                isNp = true;
                                                ISSF = ISSF + num;
                                            }
                                        }
                                        int numSF;
                                        bool isNummelSF = int.TryParse(dataTable11.Rows[jj1]["SerieF"].ToString().Trim(), out numSF);
                                        if (isNp)
                                        {
                                            row1["S6"] = ISSF.ToString();
                                        }
                                        // A numeric SerieF replaces S6 last, so it wins over the
                                        // ISSF total when both are present.
                                        if (isNummelSF)
                                        {

                                            row1["S6"] = numSF.ToString();
                                        }
                                        dtT.Rows.Add(row1);

                                    }
                                }
                            }

                            // Restarts the position counter for this group's own ranking, which
                            // follows the optional overall section.
                            j = 0;
                            if (Par_Vis_8Serie)
                            {
                                DataRow row = dtT.NewRow();
                                row[0] = "";
                                row[1] = "";
                                row[2] = "";
                                row[3] = Descr;
                                row[4] = "";
                                row[5] = "Tot.";
                                for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                                {
                                    row["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                                }
                                dtT.Rows.Add(row);
                            }
                            else
                            {
                                if (Ordine_Class_Parziali < 6)
                                {
                                    DataRow row = dtT.NewRow();
                                    row[0] = "";
                                    row[1] = "";
                                    row[2] = "";
                                    row[3] = Descr;
                                    row[4] = "";
                                    row[5] = "Tot.";
                                    for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                                    {
                                        row["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                                    }
                                    dtT.Rows.Add(row);
                                }
                                else
                                {
                                    DataRow row = dtT.NewRow();
                                    row[0] = "";
                                    row[1] = "";
                                    row[2] = "";
                                    row[3] = Descr;
                                    row[4] = "";
                                    row[5] = "Tot.";
                                    for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                                    {
                                        row["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                                    }
                                    dtT.Rows.Add(row);
                                }
                            }
                            // Same per-competitor row build as the overall section, using this
                            // group's ranking and the group description as TITOLO.
                            for (int jj = 0; jj < dataTable1.Rows.Count; jj++)
                            {
                                j++;
                                string Premiato = "";
                                for (int k = 0; k < premiat.Count; k++)
                                {
                                    if (premiat[k].progressivo.ToString().Trim() == dataTable1.Rows[jj]["Progressivo"].ToString().Trim() &&
                                        premiat[k].reiscrizione.ToString().Trim() == dataTable1.Rows[jj]["Reiscrizione"].ToString().Trim())
                                    {
                                        Premiato = "P";
                                        break;
                                    }
                                }
                                string Nazione = "";
                                for (int k = 0; k < premiati.Rows.Count; k++)
                                {
                                    if (premiati.Rows[k]["Progressivo"].ToString().Trim() == dataTable1.Rows[jj]["Progressivo"].ToString().Trim() &&
                                        premiati.Rows[k]["Reiscrizione"].ToString().Trim() == dataTable1.Rows[jj]["Reiscrizione"].ToString().Trim())
                                    {
                                        Nazione = premiati.Rows[k]["Nazione"].ToString().Trim() == "" ? "" : "(" + premiati.Rows[k]["Nazione"].ToString().Trim() + ") ";
                                        break;
                                    }
                                }
                                string Spe = "";
                                if (dataTableH.Rows[i]["Specialita"].ToString() != "") Spe = clsFunction.CodSpe(dataTableH.Rows[i]["Specialita"].ToString());
                                DataRow row = dtT.NewRow();
                                row["Premiato"] = Premiato;
                                row[0] = MostraClassifica.Rows[ii]["Descrizione"].ToString().Trim();
                                row[1] = j;
                                row[2] = dataTable1.Rows[jj]["Pettorale"].ToString().Trim();
                                row[3] = Nazione + dataTable1.Rows[jj]["Tiratore"].ToString().Trim();
                                row[4] = dataTable1.Rows[jj]["Categoria"].ToString().Trim() + dataTable1.Rows[jj]["Qualifica"].ToString().Trim();
                                row[5] = dataTable1.Rows[jj]["TotaleQualifica"].ToString().Trim();
                                if (dataTable.Rows[0][0].ToString().Trim() == "0")
                                {
                                    for (int k = 1; k <= Par_N_SerieRing; k++)
                                    {
                                        row["S" + k.ToString().Trim()] = dataTable1.Rows[jj]["Serie" + k.ToString().Trim()].ToString().Trim();
                                    }
                                }
                                else
                                {
                                    for (int k = 1; k <= Par_N_SerieRing; k++)
                                    {
                                        row["S" + k.ToString().Trim()] = dataTable1.Rows[jj][4 + k].ToString().Trim();
                                    }
                                }
                                int ISSF = 0;
                                bool isN = false;
                                for (int k = 1; k < 6; k++)////ISSF Step
                                {
                                    int num;
                                    bool isNummel = int.TryParse(dataTable1.Rows[jj]["ISSF Step " + k.ToString().Trim()].ToString().Trim(), out num);
                                    if (isNummel)
                                    {
                                        isN = true;
                                        ISSF = ISSF + num;
                                    }
                                }
                                int numS;
                                bool isNummelS = int.TryParse(dataTable1.Rows[jj]["SerieF"].ToString().Trim(), out numS);
                                if (isN)
                                {
                                    row["S6"] = ISSF.ToString();
                                }
                                if (isNummelS)
                                {

                                    row["S6"] = numS.ToString();
                                }
                                dtT.Rows.Add(row);
                            }
                            // Checked after adding rows, so it only becomes false if even the
                            // heading rows were skipped; nothing here sets it back to true.
                            if (dtT.Rows.Count == 0) RowTrovati = false;
                            // Rebinding regenerates the grid columns from dtT, so the widths,
                            // visibility and styles below must be applied again after every bind.
                            dataGridView1.DataSource = dtT;
                            // NumCaratteriMax is 2 here, so HCol equals HColORI; 3 would add 10
                            // pixels and more than 3 would add 18.
                            if (NumCaratteriMax == 3) HCol = HColORI + 10;
                            else if (NumCaratteriMax > 3) HCol = HColORI + 18;
                            else HCol = HColORI;
                            // Colonna2 widens the category column; Colonna5 is subtracted from the
                            // name column and turns negative when the bib column is hidden, so the
                            // name column absorbs its space.
                            var Colonna2 = 15;
                            var Colonna5 = 25;
                            // The "G" preset always hides the bib column and adds its width to the
                            // name and category columns.
                            if (sFont == "G")
                            {
                                dataGridView1.Columns[0].Width = dataGridView1.Columns[0].MinimumWidth; // larghezza 0: il minimo consentito (.NET lo applica da solo, Mono solleva eccezione)
                                dataGridView1.Columns[1].Width = HCol + 5;
                                Colonna2 = 24;
                                Colonna5 = 34 - (HCol + 6);
                                dataGridView1.Columns[2].Visible = false;
                            }
                            else
                            {
                                dataGridView1.Columns[0].Width = dataGridView1.Columns[0].MinimumWidth;
                                dataGridView1.Columns[1].Width = HCol + 5;
                                // With a bib column and six series, the visible widths add up to
                                // panel2.Width + 5: the HCol terms cancel and 5 + 5 + 5 - 25 + 15
                                // + 6 - 6 = 5.
                                if (VisualizzaPettorate) dataGridView1.Columns[2].Width = HCol + 5;
                                else
                                {
                                    Colonna5 = Colonna5 - (HCol + 6);
                                    dataGridView1.Columns[2].Visible = false;
                                }
                            }
                            if (Par_Vis_8Serie)
                            {
                                // The name column takes what is left. With panel2 1920 wide, HCol
                                // 61 and Colonna5 25, it is 1920 - 610 - 25 = 1285 pixels.
                                dataGridView1.Columns[3].Width = panel2.Width - HCol * 12 - Colonna5;
                            }
                            else
                            {
                                dataGridView1.Columns[3].Width = panel2.Width - HCol * 10 - Colonna5;
                            }
                            dataGridView1.Columns[4].Width = HCol + Colonna2;
                            if (Par_Vis_8Serie)
                            {
                                // The total column is 2 pixels wider when eight series are shown.
                                dataGridView1.Columns[5].Width = HCol + 8;
                            }
                            else
                            {
                                dataGridView1.Columns[5].Width = HCol + 6;
                            }
                            // Six series columns; SF, PROGRAMMA, GARA and PREMIATO after them keep
                            // the default width.
                            dataGridView1.Columns[6].Width = HCol - 1;
                            dataGridView1.Columns[7].Width = HCol - 1;
                            dataGridView1.Columns[8].Width = HCol - 1;
                            dataGridView1.Columns[9].Width = HCol - 1;
                            dataGridView1.Columns[10].Width = HCol - 1;
                            dataGridView1.Columns[11].Width = HCol - 1;
                            if (Par_Vis_8Serie)
                            {
                                dataGridView1.Columns[12].Width = HCol - 1;
                                dataGridView1.Columns[13].Width = HCol - 1;
                            }

                            // Spe1 holds the TITOLO plus SF key of the section in progress. It
                            // starts null, so row 0, a heading, never matches and is styled as a
                            // heading.
                            string Spe1 = null;
                            var Arretrati = 12;
                            for (int k = 0; k < dataGridView1.Rows.Count; k++)
                            {
                                // Arretrati is the SF column index, which moves from 12 to 14 with
                                // eight series.
                                if (Par_Vis_8Serie) Arretrati = 14;
                                // Rows whose TITOLO plus SF equals the key are competitors.
                                // Heading rows have an empty TITOLO, so they fail the comparison
                                // and take the heading style below.
                                if (Spe1 == dataGridView1[0, k].Value.ToString() + dataGridView1[Arretrati, k].Value.ToString())
                                {
                                    var vHdC = new DataGridViewCellStyle();
                                    vHdC.Font = Font_Col;
                                    vHdC.BackColor = clsFunction.EstraiColore(Col_Posizione_S);
                                    vHdC.ForeColor = clsFunction.EstraiColore(Col_Posizione_T);
                                    vHdC.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    dataGridView1[1, k].Style = vHdC;
                                    // The "P" is written while building rows, when the entry's
                                    // Progressivo and Reiscrizione match one of the award keys in
                                    // premiat.
                                    var Raidenominazione = 15;
                                    if (Par_Vis_8Serie)
                                    {
                                        Raidenominazione = 17;
                                    }
                                    if (dataGridView1[Raidenominazione, k].Value.ToString().Trim().Length > 0)
                                    {
                                        if (dataGridView1[Raidenominazione, k].Value.ToString() == "P")
                                        {
                                            DataGridViewCellStyle vHdC2 = new DataGridViewCellStyle();
                                            vHdC2.Font = Font_Col;
                                            vHdC2.BackColor = clsFunction.EstraiColore(Col_Pettorale_Premio_S);
                                            vHdC2.ForeColor = clsFunction.EstraiColore(Col_Pettorale_Premio_T);
                                            vHdC2.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            dataGridView1[2, k].Style = vHdC2;
                                        }
                                        else
                                        {
                                            DataGridViewCellStyle vHdC2 = new DataGridViewCellStyle();
                                            vHdC2.Font = Font_Col;
                                            vHdC2.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                                            vHdC2.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                                            vHdC2.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            dataGridView1[2, k].Style = vHdC2;
                                        }
                                    }
                                    else
                                    {
                                        DataGridViewCellStyle vHdC2 = new DataGridViewCellStyle();
                                        vHdC2.Font = Font_Col;
                                        vHdC2.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                                        vHdC2.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                                        vHdC2.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        dataGridView1[2, k].Style = vHdC2;
                                    }
                                    var vHdC3 = new DataGridViewCellStyle();
                                    vHdC3.Font = Font_Col;
                                    vHdC3.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                                    vHdC3.ForeColor = clsFunction.EstraiColore(Col_Nominativo_T);
                                    vHdC3.Alignment = DataGridViewContentAlignment.MiddleLeft;

                                    var vHdC4 = new DataGridViewCellStyle();
                                    vHdC4.Font = Font_Col;
                                    vHdC4.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                                    vHdC4.ForeColor = Color.Cyan;
                                    vHdC4.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    // An empty bib marks a name-only line, such as a team member
                                    // under a team row, and shows it in cyan.
                                    if (dataGridView1[2, k].Value.ToString().Trim() == "") dataGridView1[3, k].Style = vHdC4;
                                    else dataGridView1[3, k].Style = vHdC3;


                                    var vHdC5 = new DataGridViewCellStyle();
                                    vHdC5.Font = Font_Col;
                                    vHdC5.BackColor = clsFunction.EstraiColore(Col_Categoria_S);
                                    vHdC5.ForeColor = clsFunction.EstraiColore(Col_Categoria_T);
                                    vHdC5.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    dataGridView1[4, k].Style = vHdC5;

                                    var vHdC6 = new DataGridViewCellStyle();
                                    vHdC6.Font = Font_Col;
                                    vHdC6.BackColor = clsFunction.EstraiColore(Col_Totali_S);
                                    vHdC6.ForeColor = clsFunction.EstraiColore(Col_Totali_T);
                                    vHdC6.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    dataGridView1[5, k].Style = vHdC6;

                                    var vHdC7 = new DataGridViewCellStyle();
                                    vHdC7.Font = Font_Col;
                                    vHdC7.BackColor = clsFunction.EstraiColore(Col_Serie_S);
                                    vHdC7.ForeColor = clsFunction.EstraiColore(Col_Serie_T);
                                    vHdC7.Alignment = DataGridViewContentAlignment.MiddleRight;

                                    var vHdC8 = new DataGridViewCellStyle();
                                    vHdC8.Font = Font_Col;
                                    vHdC8.BackColor = clsFunction.EstraiColore(Col_Serie_S);
                                    vHdC8.ForeColor = Color.Red;
                                    vHdC8.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    var vHdC6_1 = 11;
                                    if (Par_Vis_8Serie) vHdC6_1 = 13;
                                    // Series cells reading exactly "25" get the red style; all
                                    // other series cells use the configured series colours.
                                    for (int jj = 6; jj <= vHdC6_1; jj++)
                                    {
                                        if (dataGridView1[jj, k].Value.ToString() == "25")
                                            dataGridView1[jj, k].Style = vHdC8;
                                        else
                                            dataGridView1[jj, k].Style = vHdC7;
                                    }
                                }
                                else
                                {
                                    // Heading row: the position cell takes the Specialita colours
                                    // and every cell from the bib to the last series takes the
                                    // classification-heading colours.
                                    var vHdC = new DataGridViewCellStyle();
                                    vHdC.Font = Font_Col;
                                    vHdC.BackColor = clsFunction.EstraiColore(Col_Specialita_S);
                                    vHdC.ForeColor = clsFunction.EstraiColore(Col_Specialita_T);
                                    vHdC.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    dataGridView1.Rows[k].Cells[1].Style = vHdC;
                                    var vHdC1_1 = new DataGridViewCellStyle();
                                    vHdC1_1.Font = Font_Col;
                                    vHdC1_1.BackColor = clsFunction.EstraiColore(Col_Testata_Classifica_S);
                                    vHdC1_1.ForeColor = clsFunction.EstraiColore(Col_Testata_Classifica_T);
                                    vHdC1_1.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    dataGridView1.Rows[k].Cells[2].Style = vHdC1_1;
                                    dataGridView1.Rows[k].Cells[3].Style = vHdC1_1;
                                    dataGridView1.Rows[k].Cells[4].Style = vHdC1_1;
                                    var vHdC6_1 = 11;
                                    if (Par_Vis_8Serie) vHdC6_1 = 13;
                                    for (int jj = 5; jj <= vHdC6_1; jj++)
                                    {
                                        dataGridView1.Rows[k].Cells[jj].Style = vHdC1_1;
                                    }
                                }
                                // The key is updated only when the next row is a competitor. With
                                // rows heading, A, A, heading, B, the key becomes "A" before row 1
                                // and "B" before row 4, while both headings fail the comparison.
                                if (k != dataGridView1.Rows.Count - 1 && dataGridView1[0, k + 1].Value.ToString() != "") Spe1 = dataGridView1[0, k + 1].Value.ToString() + dataGridView1[Arretrati, k + 1].Value.ToString();
                            }

                            // Language 4 gives Italian labels, others English. Each pass adds one
                            // more row to dt, but only row 0 is sized and styled and fits in
                            // panelH1.
                            if (App.iLingua == 4)
                            {
                                if (sFont == "G") dt.Rows.Add(new object[] { "Pos.", "", "Nominativo", "Totale", "" });
                                else
                                {
                                    if (VisualizzaPettorate) dt.Rows.Add(new object[] { "Pos.", "Pettorale", "Nominativo", "Totale", "" });
                                    else dt.Rows.Add(new object[] { "Pos.", "", "Nominativo", "Totale", "" });

                                }
                            }
                            else
                            {
                                if (sFont == "G") dt.Rows.Add(new object[] { "Pos.", "", "Shooter", "Total", "" });
                                else
                                {
                                    if (VisualizzaPettorate) dt.Rows.Add(new object[] { "Pos.", "Back", "Shooter", "Total", "" });
                                    else dt.Rows.Add(new object[] { "Pos.", "", "Shooter", "Total", "" });
                                }
                            }
                            dataGridViewH1.DataSource = dt;
                            // HCol + 10 covers the hidden TITOLO column (minimum 5) plus the
                            // position column (HCol + 5), so the labels line up with the list.
                            dataGridViewH1.Columns[0].Width = HCol + 10;
                            dataGridViewH1.Columns[1].Width = HCol + 120;
                            if (Par_Vis_8Serie)
                            {
                                // The five label widths sum to panel2.Width + 10 in both layouts;
                                // with six series, 3 and 4 together give 7 * HCol, spanning the
                                // total and series columns.
                                dataGridViewH1.Columns[2].Width = panel2.Width - HCol * 11 - 120;
                                dataGridViewH1.Columns[3].Width = HCol + 100;
                                dataGridViewH1.Columns[4].Width = HCol * 8 - 100;
                            }
                            else
                            {
                                dataGridViewH1.Columns[2].Width = panel2.Width - HCol * 9 - 120;
                                dataGridViewH1.Columns[3].Width = HCol + 100;
                                dataGridViewH1.Columns[4].Width = HCol * 6 - 100;
                            }
                            // The label row uses Font_Col_Testata, 2 points smaller than the list
                            // font.
                            dataGridViewH1.Rows[0].Height = HRowH1;
                            var vHC = new DataGridViewCellStyle();
                            vHC.Font = Font_Col_Testata;
                            vHC.BackColor = clsFunction.EstraiColore(Col_Testata_S);
                            vHC.ForeColor = clsFunction.EstraiColore(Col_Testata_T);
                            for (int k = 0; k <= 4; k++)
                            {
                                if (k == 1) vHC.Alignment = DataGridViewContentAlignment.TopCenter;
                                else vHC.Alignment = DataGridViewContentAlignment.TopLeft;
                                dataGridViewH1[k, 0].Style = vHC;
                            }
                            // The general-individual title comes first in dtHT, ahead of this
                            // group's title. Only row 0 fits in panel1, and timer1 rewrites its
                            // title cell while scrolling.
                            if (GeneraleIndividualePresente)
                            {
                                if (Par_Vis_8Serie) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " GENERALE INDIVIDUALE", "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6", SpAr + "7", SpAr + "8" });
                                else
                                {
                                    if (Ordine_Class_Parziali < 6) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " GENERALE INDIVIDUALE", "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "F" });
                                    else dtHT.Rows.Add(new object[] { "", CLASSIFICA + " GENERALE INDIVIDUALE", "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6" });
                                }
                            }
                            if (Par_Vis_8Serie) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + Descr, "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6", SpAr + "7", SpAr + "8" });
                            else
                            {
                                if (Ordine_Class_Parziali < 6) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + Descr, "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "F" });
                                else dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + Descr, "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6" });
                            }
                            dataGridViewH.DataSource = dtHT;
                            dataGridViewH.Columns[0].Width = HCol + 10;
                            // The title column takes the remaining width, so the grid spans
                            // panel2.Width + 5 and the series labels sit over the series columns.
                            if (Par_Vis_8Serie) dataGridViewH.Columns[1].Width = panel2.Width - HCol * 10 - 5;
                            else dataGridViewH.Columns[1].Width = panel2.Width - HCol * 8 - 5;
                            if (Par_Vis_8Serie) dataGridViewH.Columns[2].Width = HCol + 8;
                            else dataGridViewH.Columns[2].Width = HCol + 6;
                            dataGridViewH.Columns[3].Width = HCol - 1;
                            dataGridViewH.Columns[4].Width = HCol - 1;
                            dataGridViewH.Columns[5].Width = HCol - 1;
                            dataGridViewH.Columns[6].Width = HCol - 1;
                            dataGridViewH.Columns[7].Width = HCol - 1;
                            dataGridViewH.Columns[8].Width = HCol - 1;
                            if (Par_Vis_8Serie)
                            {
                                dataGridViewH.Columns[9].Width = HCol - 1;
                                dataGridViewH.Columns[10].Width = HCol - 1;
                            }
                            // panel1 is HRowH tall, so only this first title row shows.
                            dataGridViewH.Rows[0].Height = HRowH;
                            var vHC1 = new DataGridViewCellStyle();
                            vHC1.Font = Font_Col;
                            vHC1.BackColor = clsFunction.EstraiColore(Col_Testata_Classifica_S);
                            vHC1.ForeColor = clsFunction.EstraiColore(Col_Testata_Classifica_T);
                            vHC1.Alignment = DataGridViewContentAlignment.TopCenter;
                            dataGridViewH[1, 0].Style = vHC1;
                            // Styles cells 0 to 8, or 0 to 10 with eight series: every column of
                            // the title row.
                            var r0_10 = 8;
                            if (Par_Vis_8Serie) r0_10 = 10;
                            for (int k = 0; k <= r0_10; k++)
                            {
                                dataGridViewH[k, 0].Style = vHC1;
                            }
                        }
                    }
                    // Monitor groups for this competition whose description does not appear within
                    // any gestgaredb.gruppi description. It excludes the general individual and
                    // team groups, so it keeps the special rankings.
                    DataTable FinaleSpeciali = UserController.EseguiQuery_VS("select * from visgare.gruppi a where YEAR(DATA) = " + dataTableH.Rows[i]["Anno"].ToString() + " and a.Gara = " + dataTableH.Rows[i]["Gara"].ToString() + " and Monitor = " + NumMonitor.ToString() + "  and not exists " +
                        "(Select * from gestgaredb.gruppi b where b.Anno = YEAR(DATA) and b.gara = a.gara and b.Descrizione like CONCAT('%', a.descrizione, '%')) " +
                        "and a.Descrizione <> 'GENERALE INDIVIDUALE' and not (Descrizione = 'Generale Squadre' or Descrizione like 'CATEGORIA%') order by a.Ordine");
                    // Same SequenzaCampiClass lookup as before, kept separately for the team
                    // section where it picks the ranking call and the C1..C6 labels.
                    DataTable datatableTab = UserController.EseguiQuery_VS("select SequenzaCampiClass from programma where Anno = " + dataTableH.Rows[i]["Anno"].ToString() + " and gara = " + dataTableH.Rows[i]["Gara"].ToString());
                    for (int ii = 0; ii < FinaleSpeciali.Rows.Count; ii++)
                    {
                        // Finds the special ranking code by its description; single quotes in the
                        // description are backslash-escaped before it is placed in the SQL text.
                        string sqlTab = "SELECT * FROM gestgaredb.programma_claspeciali a, gestgaredb.tabclaspeciali b where " +
                            "a.claspeciale = b.Codice and idprogramma = (select id from gestgaredb.programma c where c.ANNO=" + dataTableH.Rows[i]["Anno"].ToString() + " " +
               "AND c.GARA=" + dataTableH.Rows[i]["Gara"].ToString() + ") and b.Descrizione = '" + FinaleSpeciali.Rows[ii]["Descrizione"].ToString().Trim().Replace("'", "\\'") + "'";
                        DataTable dTableTab = UserController.EseguiQuery_VS(sqlTab);
                        // Descriptions with no matching special ranking are skipped, with no
                        // heading and no rebinding.
                        if (dTableTab.Rows.Count > 0)
                        {
                            int j = 0;
                            string Descr = FinaleSpeciali.Rows[ii]["Descrizione"].ToString().Trim();
                            if (Par_Vis_8Serie)
                            {
                                DataRow row1 = dtT.NewRow();
                                row1[0] = "";
                                row1[1] = "";
                                row1[2] = "";
                                row1[3] = Descr;
                                row1[4] = "";
                                row1[5] = "Tot.";
                                for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                                {
                                    row1["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                                }
                                dtT.Rows.Add(row1);
                            }
                            else
                            {
                                if (Ordine_Class_Parziali < 6)
                                {
                                    DataRow row1 = dtT.NewRow();
                                    row1[0] = "";
                                    row1[1] = "";
                                    row1[2] = "";
                                    row1[3] = Descr;
                                    row1[4] = "";
                                    row1[5] = "Tot.";
                                    for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                                    {
                                        row1["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                                    }
                                    dtT.Rows.Add(row1);
                                }
                                else
                                {
                                    DataRow row1 = dtT.NewRow();
                                    row1[0] = "";
                                    row1[1] = "";
                                    row1[2] = "";
                                    row1[3] = Descr;
                                    row1[4] = "";
                                    row1[5] = "Tot.";
                                    for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                                    {
                                        row1["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                                    }
                                    dtT.Rows.Add(row1);
                                }

                            }
                            // Only the first matching code is used. Special rankings carry no
                            // award check, so PREMIATO stays empty and bibs keep the normal
                            // colours.
                            DataTable dataTableSpe = UserController._05_ClassificaSpeciale_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString()), dTableTab.Rows[0]["Codice"].ToString().Trim(), "1", Par_N_SerieRing.ToString().Trim(), 0);
                            for (int jj = 0; jj < dataTableSpe.Rows.Count; jj++)
                            {
                                j++;
                                string Spe = "";
                                if (dataTableH.Rows[i]["Specialita"].ToString() != "") Spe = clsFunction.CodSpe(dataTableH.Rows[i]["Specialita"].ToString());
                                DataRow row1 = dtT.NewRow();
                                string Nazione = "";
                                for (int k = 0; k < premiati.Rows.Count; k++)
                                {
                                    if (premiati.Rows[k]["Progressivo"].ToString().Trim() == dataTableSpe.Rows[jj]["Progressivo"].ToString().Trim() &&
                                        premiati.Rows[k]["Reiscrizione"].ToString().Trim() == dataTableSpe.Rows[jj]["Reiscrizione"].ToString().Trim())
                                    {
                                        Nazione = premiati.Rows[k]["Nazione"].ToString().Trim() == "" ? "" : "(" + premiati.Rows[k]["Nazione"].ToString().Trim() + ") ";
                                        break;
                                    }
                                }
                                // Competitor rows use the special ranking's description as TITOLO,
                                // giving the section its own styling key.
                                row1[0] = FinaleSpeciali.Rows[ii]["Descrizione"].ToString().Trim();
                                row1[1] = j;
                                row1[2] = dataTableSpe.Rows[jj]["Pettorale"].ToString().Trim();
                                row1[3] = Nazione + dataTableSpe.Rows[jj]["Tiratore"].ToString().Trim();
                                row1[4] = dataTableSpe.Rows[jj]["Categoria"].ToString().Trim() + dataTableSpe.Rows[jj]["Qualifica"].ToString().Trim();
                                row1[5] = dataTableSpe.Rows[jj]["TotaleQualifica"].ToString().Trim();
                                // Series are read the same way as in group rankings: by name when
                                // SequenzaCampiClass is "0", by position otherwise.
                                if (dataTable.Rows[0][0].ToString().Trim() == "0")
                                {
                                    for (int k = 1; k <= Par_N_SerieRing; k++)
                                    {
                                        row1["S" + k.ToString().Trim()] = dataTableSpe.Rows[jj]["Serie" + k.ToString().Trim()].ToString().Trim();
                                    }
                                }
                                else
                                {
                                    for (int k = 1; k <= Par_N_SerieRing; k++)
                                    {
                                        row1["S" + k.ToString().Trim()] = dataTableSpe.Rows[jj][4 + k].ToString().Trim();
                                    }
                                }
                                int ISSF = 0;
                                bool isN = false;
                                for (int k = 1; k < 6; k++)////ISSF Step
                                {
                                    int num;
                                    bool isNummel = int.TryParse(dataTableSpe.Rows[jj]["ISSF Step " + k.ToString().Trim()].ToString().Trim(), out num);
                                    if (isNummel)
                                    {
                                        isN = true;
                                        ISSF = ISSF + num;
                                    }
                                }
                                int numS;
                                bool isNummelS = int.TryParse(dataTableSpe.Rows[jj]["SerieF"].ToString().Trim(), out numS);
                                if (isN)
                                {
                                    row1["S6"] = ISSF.ToString();
                                }
                                if (isNummelS)
                                {
                                    row1["S6"] = numS.ToString();
                                }
                                dtT.Rows.Add(row1);
                            }
                            if (dtT.Rows.Count == 0) RowTrovati = false;
                            // Binding and styling repeat after each special ranking, exactly as
                            // after each group.
                            dataGridView1.DataSource = dtT;
                            if (NumCaratteriMax == 3) HCol = HColORI + 10;
                            else if (NumCaratteriMax > 3) HCol = HColORI + 18;
                            else HCol = HColORI;
                            var Colonna2 = 15;
                            var Colonna5 = 25;
                            if (sFont == "G")
                            {
                                dataGridView1.Columns[0].Width = dataGridView1.Columns[0].MinimumWidth;
                                dataGridView1.Columns[1].Width = HCol + 5;
                                Colonna2 = 24;
                                Colonna5 = 34 - (HCol + 6);
                                dataGridView1.Columns[2].Visible = false;
                            }
                            else
                            {
                                dataGridView1.Columns[0].Width = dataGridView1.Columns[0].MinimumWidth;
                                dataGridView1.Columns[1].Width = HCol + 5;
                                if (VisualizzaPettorate) dataGridView1.Columns[2].Width = HCol + 5;
                                else
                                {
                                    Colonna5 = Colonna5 - (HCol + 6);
                                    dataGridView1.Columns[2].Visible = false;
                                }
                            }
                            if (Par_Vis_8Serie)
                            {
                                dataGridView1.Columns[3].Width = panel2.Width - HCol * 12 - Colonna5;
                            }
                            else
                            {
                                dataGridView1.Columns[3].Width = panel2.Width - HCol * 10 - Colonna5;
                            }
                            dataGridView1.Columns[4].Width = HCol + Colonna2;
                            if (Par_Vis_8Serie)
                            {
                                dataGridView1.Columns[5].Width = HCol + 8;
                            }
                            else
                            {
                                dataGridView1.Columns[5].Width = HCol + 6;
                            }
                            dataGridView1.Columns[6].Width = HCol - 1;
                            dataGridView1.Columns[7].Width = HCol - 1;
                            dataGridView1.Columns[8].Width = HCol - 1;
                            dataGridView1.Columns[9].Width = HCol - 1;
                            dataGridView1.Columns[10].Width = HCol - 1;
                            dataGridView1.Columns[11].Width = HCol - 1;
                            if (Par_Vis_8Serie)
                            {
                                dataGridView1.Columns[12].Width = HCol - 1;
                                dataGridView1.Columns[13].Width = HCol - 1;
                            }

                            string Spe1 = null;
                            var Arretrati = 12;
                            // Same heading and competitor styling pass over all rows bound so far.
                            for (int k = 0; k < dataGridView1.Rows.Count; k++)
                            {
                                if (Par_Vis_8Serie) Arretrati = 14;
                                if (Spe1 == dataGridView1[0, k].Value.ToString() + dataGridView1[Arretrati, k].Value.ToString())
                                {
                                    var vHdC = new DataGridViewCellStyle();
                                    vHdC.Font = Font_Col;
                                    vHdC.BackColor = clsFunction.EstraiColore(Col_Posizione_S);
                                    vHdC.ForeColor = clsFunction.EstraiColore(Col_Posizione_T);
                                    vHdC.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    dataGridView1[1, k].Style = vHdC;
                                    // Column 15 is PREMIATO with six series and column 17 is
                                    // PREMIATO with eight series. A "P" there switches the bib
                                    // cell to the award colours.
                                    var Raidenominazione = 15;
                                    if (Par_Vis_8Serie)
                                    {
                                        Raidenominazione = 17;
                                    }
                                    if (dataGridView1[Raidenominazione, k].Value.ToString().Trim().Length > 0)
                                    {
                                        if (dataGridView1[Raidenominazione, k].Value.ToString() == "P")
                                        {
                                            DataGridViewCellStyle vHdC2 = new DataGridViewCellStyle();
                                            vHdC2.Font = Font_Col;
                                            vHdC2.BackColor = clsFunction.EstraiColore(Col_Pettorale_Premio_S);
                                            vHdC2.ForeColor = clsFunction.EstraiColore(Col_Pettorale_Premio_T);
                                            vHdC2.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            dataGridView1[2, k].Style = vHdC2;
                                        }
                                        else
                                        {
                                            DataGridViewCellStyle vHdC2 = new DataGridViewCellStyle();
                                            vHdC2.Font = Font_Col;
                                            vHdC2.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                                            vHdC2.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                                            vHdC2.Alignment = DataGridViewContentAlignment.MiddleRight;
                                            dataGridView1[2, k].Style = vHdC2;
                                        }
                                    }
                                    else
                                    {
                                        DataGridViewCellStyle vHdC2 = new DataGridViewCellStyle();
                                        vHdC2.Font = Font_Col;
                                        vHdC2.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                                        vHdC2.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                                        vHdC2.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        dataGridView1[2, k].Style = vHdC2;
                                    }
                                    var vHdC3 = new DataGridViewCellStyle();
                                    vHdC3.Font = Font_Col;
                                    vHdC3.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                                    vHdC3.ForeColor = clsFunction.EstraiColore(Col_Nominativo_T);
                                    vHdC3.Alignment = DataGridViewContentAlignment.MiddleLeft;

                                    var vHdC4 = new DataGridViewCellStyle();
                                    vHdC4.Font = Font_Col;
                                    vHdC4.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                                    vHdC4.ForeColor = Color.Cyan;
                                    vHdC4.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                    // Cyan marks rows that have a name but no bib.
                                    if (dataGridView1[2, k].Value.ToString().Trim() == "") dataGridView1[3, k].Style = vHdC4;
                                    else dataGridView1[3, k].Style = vHdC3;


                                    var vHdC5 = new DataGridViewCellStyle();
                                    vHdC5.Font = Font_Col;
                                    vHdC5.BackColor = clsFunction.EstraiColore(Col_Categoria_S);
                                    vHdC5.ForeColor = clsFunction.EstraiColore(Col_Categoria_T);
                                    vHdC5.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    dataGridView1[4, k].Style = vHdC5;

                                    var vHdC6 = new DataGridViewCellStyle();
                                    vHdC6.Font = Font_Col;
                                    vHdC6.BackColor = clsFunction.EstraiColore(Col_Totali_S);
                                    vHdC6.ForeColor = clsFunction.EstraiColore(Col_Totali_T);
                                    vHdC6.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    dataGridView1[5, k].Style = vHdC6;

                                    var vHdC7 = new DataGridViewCellStyle();
                                    vHdC7.Font = Font_Col;
                                    vHdC7.BackColor = clsFunction.EstraiColore(Col_Serie_S);
                                    vHdC7.ForeColor = clsFunction.EstraiColore(Col_Serie_T);
                                    vHdC7.Alignment = DataGridViewContentAlignment.MiddleRight;

                                    var vHdC8 = new DataGridViewCellStyle();
                                    vHdC8.Font = Font_Col;
                                    vHdC8.BackColor = clsFunction.EstraiColore(Col_Serie_S);
                                    vHdC8.ForeColor = Color.Red;
                                    vHdC8.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    var vHdC6_1 = 11;
                                    if (Par_Vis_8Serie) vHdC6_1 = 13;
                                    for (int jj = 6; jj <= vHdC6_1; jj++)
                                    {
                                        if (dataGridView1[jj, k].Value.ToString() == "25")
                                            dataGridView1[jj, k].Style = vHdC8;
                                        else
                                            dataGridView1[jj, k].Style = vHdC7;
                                    }
                                }
                                else
                                {
                                    // Headings in special sections take the same colours as group
                                    // headings.
                                    var vHdC = new DataGridViewCellStyle();
                                    vHdC.Font = Font_Col;
                                    vHdC.BackColor = clsFunction.EstraiColore(Col_Specialita_S);
                                    vHdC.ForeColor = clsFunction.EstraiColore(Col_Specialita_T);
                                    vHdC.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    dataGridView1.Rows[k].Cells[1].Style = vHdC;
                                    var vHdC1_1 = new DataGridViewCellStyle();
                                    vHdC1_1.Font = Font_Col;
                                    vHdC1_1.BackColor = clsFunction.EstraiColore(Col_Testata_Classifica_S);
                                    vHdC1_1.ForeColor = clsFunction.EstraiColore(Col_Testata_Classifica_T);
                                    vHdC1_1.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    dataGridView1.Rows[k].Cells[2].Style = vHdC1_1;
                                    dataGridView1.Rows[k].Cells[3].Style = vHdC1_1;
                                    dataGridView1.Rows[k].Cells[4].Style = vHdC1_1;
                                    var vHdC6_1 = 11;
                                    if (Par_Vis_8Serie) vHdC6_1 = 13;
                                    for (int jj = 5; jj <= vHdC6_1; jj++)
                                    {
                                        dataGridView1.Rows[k].Cells[jj].Style = vHdC1_1;
                                    }
                                }
                                // The key only changes on a competitor row, so a heading between
                                // two sections resets the comparison.
                                if (k != dataGridView1.Rows.Count - 1 && dataGridView1[0, k + 1].Value.ToString() != "") Spe1 = dataGridView1[0, k + 1].Value.ToString() + dataGridView1[Arretrati, k + 1].Value.ToString();
                            }
                            if (App.iLingua == 4)
                            {
                                if (sFont == "G") dt.Rows.Add(new object[] { "Pos.", "", "Nominativo", "Totale", "" });
                                else
                                {
                                    if (VisualizzaPettorate) dt.Rows.Add(new object[] { "Pos.", "Pettorale", "Nominativo", "Totale", "" });
                                    else dt.Rows.Add(new object[] { "Pos.", "", "Nominativo", "Totale", "" });
                                }
                            }
                            else
                            {
                                if (sFont == "G") dt.Rows.Add(new object[] { "Pos.", "", "Shooter", "Total", "" });
                                else
                                {
                                    if (VisualizzaPettorate) dt.Rows.Add(new object[] { "Pos.", "Back", "Shooter", "Total", "" });
                                    else dt.Rows.Add(new object[] { "Pos.", "", "Shooter", "Total", "" });
                                }
                            }
                            // The label row is rebound after every special section too, with the
                            // same widths.
                            dataGridViewH1.DataSource = dt;
                            dataGridViewH1.Columns[0].Width = HCol + 10;
                            dataGridViewH1.Columns[1].Width = HCol + 120;
                            if (Par_Vis_8Serie)
                            {
                                dataGridViewH1.Columns[2].Width = panel2.Width - HCol * 11 - 120;
                                dataGridViewH1.Columns[3].Width = HCol + 100;
                                dataGridViewH1.Columns[4].Width = HCol * 8 - 100;
                            }
                            else
                            {
                                dataGridViewH1.Columns[2].Width = panel2.Width - HCol * 9 - 120;
                                dataGridViewH1.Columns[3].Width = HCol + 100;
                                dataGridViewH1.Columns[4].Width = HCol * 6 - 100;
                            }
                            dataGridViewH1.Rows[0].Height = HRowH1;
                            var vHC = new DataGridViewCellStyle();
                            vHC.Font = Font_Col_Testata;
                            vHC.BackColor = clsFunction.EstraiColore(Col_Testata_S);
                            vHC.ForeColor = clsFunction.EstraiColore(Col_Testata_T);
                            for (int k = 0; k <= 4; k++)
                            {
                                if (k == 1) vHC.Alignment = DataGridViewContentAlignment.TopCenter;
                                else vHC.Alignment = DataGridViewContentAlignment.TopLeft;
                                dataGridViewH1[k, 0].Style = vHC;
                            }
                            // Each special section appends more title rows to dtHT; row 0 still
                            // holds the first title added, and timer1 rewrites its title cell.
                            if (GeneraleIndividualePresente)
                            {
                                if (Par_Vis_8Serie) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " GENERALE INDIVIDUALE", "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6", SpAr + "7", SpAr + "8" });
                                else
                                {
                                    if (Ordine_Class_Parziali < 6) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " GENERALE INDIVIDUALE", "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "F" });
                                    else dtHT.Rows.Add(new object[] { "", CLASSIFICA + " GENERALE INDIVIDUALE", "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6" });
                                }
                            }
                            if (Par_Vis_8Serie) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + Descr, "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6", SpAr + "7", SpAr + "8" });
                            else
                            {
                                if (Ordine_Class_Parziali < 6) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + Descr, "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "F" });
                                else dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + Descr, "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6" });
                            }
                            dataGridViewH.DataSource = dtHT;
                            dataGridViewH.Columns[0].Width = HCol + 10;
                            if (Par_Vis_8Serie) dataGridViewH.Columns[1].Width = panel2.Width - HCol * 10 - 5;
                            else dataGridViewH.Columns[1].Width = panel2.Width - HCol * 8 - 5;
                            if (Par_Vis_8Serie) dataGridViewH.Columns[2].Width = HCol + 8;
                            else dataGridViewH.Columns[2].Width = HCol + 6;
                            dataGridViewH.Columns[3].Width = HCol - 1;
                            dataGridViewH.Columns[4].Width = HCol - 1;
                            dataGridViewH.Columns[5].Width = HCol - 1;
                            dataGridViewH.Columns[6].Width = HCol - 1;
                            dataGridViewH.Columns[7].Width = HCol - 1;
                            dataGridViewH.Columns[8].Width = HCol - 1;
                            if (Par_Vis_8Serie)
                            {
                                dataGridViewH.Columns[9].Width = HCol - 1;
                                dataGridViewH.Columns[10].Width = HCol - 1;
                            }
                            dataGridViewH.Rows[0].Height = HRowH;
                            var vHC1 = new DataGridViewCellStyle();
                            vHC1.Font = Font_Col;
                            vHC1.BackColor = clsFunction.EstraiColore(Col_Testata_Classifica_S);
                            vHC1.ForeColor = clsFunction.EstraiColore(Col_Testata_Classifica_T);
                            vHC1.Alignment = DataGridViewContentAlignment.TopCenter;
                            dataGridViewH[1, 0].Style = vHC1;
                            var r0_10 = 8;
                            if (Par_Vis_8Serie) r0_10 = 10;
                            for (int k = 0; k <= r0_10; k++)
                            {
                                dataGridViewH[k, 0].Style = vHC1;
                            }
                        }
                    }


                    // Team rankings set for this monitor: "Generale Squadre" and any description
                    // starting with CATEGORIA, kept only if no gestgaredb group description
                    // contains them.
                    DataTable GeneraleSquadre = UserController.EseguiQuery_VS("select * from visgare.gruppi a where YEAR(DATA) = " + dataTableH.Rows[i]["Anno"].ToString() + " and a.Gara = " + dataTableH.Rows[i]["Gara"].ToString() + " and Monitor = " + NumMonitor.ToString() + "  and not exists " +
                        "(Select * from gestgaredb.gruppi b where b.Anno = YEAR(DATA) and b.gara = a.gara and b.Descrizione like CONCAT('%', a.descrizione, '%')) " +
                        "and a.Descrizione <> 'GENERALE INDIVIDUALE' and (Descrizione = 'Generale Squadre' or Descrizione like 'CATEGORIA%') order by a.Ordine");
                    for (int ii = 0; ii < GeneraleSquadre.Rows.Count; ii++)
                    { 
                        DataTable GeneraleSquadre1 = new DataTable();
                        if (GeneraleSquadre.Rows[ii]["Descrizione"].ToString().Trim() == "Generale Squadre")
                        {
                            // "0" uses the standard or mixed-team calls, chosen by MixedTeam; any
                            // other value uses the priority team call.
                            if (datatableTab.Rows[0][0].ToString().Trim() == "0")
                            {
                                if (MixedTeam == "0" || MixedTeam == "")
                                {
                                    GeneraleSquadre1 = UserController._05_ClassificheSquadra_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString()), true, "1", Par_N_SerieRing.ToString().Trim(), "");
                                }
                                else
                                {
                                    GeneraleSquadre1 = UserController._05_ClassificheSquadraMixedTeam_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString()), true, "1", Par_N_SerieRing.ToString().Trim(),"",true);
                                }
                            }
                            else
                            {
                                GeneraleSquadre1 = UserController._05_ClassificheSquadraPrioritaNew_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString()), true, "1", Par_N_SerieRing.ToString().Trim(), "");
                            }
                        }
                        else 
                        {
                            // The second word of the description is passed as the filter, so
                            // "CATEGORIA A" asks for the "A" ranking. A one-word description
                            // throws into the catch.
                            string Spe = GeneraleSquadre.Rows[ii]["Descrizione"].ToString().Trim().Split(' ')[1].ToString().Trim();
                            if (datatableTab.Rows[0][0].ToString().Trim() == "0")
                            {
                                if (MixedTeam == "0" || MixedTeam == "")
                                {
                                    GeneraleSquadre1 = UserController._05_ClassificheSquadra_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString()), true, "1", Par_N_SerieRing.ToString().Trim(), Spe);
                                }
                                else
                                {
                                    GeneraleSquadre1 = UserController._05_ClassificheSquadraMixedTeam_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString()), true, "1", Par_N_SerieRing.ToString().Trim(), Spe, true);
                                }
                            }
                            else
                            {
                                GeneraleSquadre1 = UserController._05_ClassificheSquadraPrioritaNew_VS(Convert.ToInt32(dataTableH.Rows[i]["Anno"].ToString()), Convert.ToInt32(dataTableH.Rows[i]["Gara"].ToString()), true, "1", Par_N_SerieRing.ToString().Trim(), Spe);
                            }
                        } 

                        // A null result skips the team rows, but the bind, sizing and styling
                        // below still run for this description.
                        if (GeneraleSquadre1 != null)
                        {
                            // Priority team rankings use the labels C1 to C6 instead of S.1 to
                            // S.6.
                            if (datatableTab.Rows[0][0].ToString().Trim() == "1")
                            {
                                dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + GeneraleSquadre.Rows[ii]["Descrizione"].ToString().Trim(), "Tot.", "C1", "C2", "C3", "C4", "C5", "C6" });
                            }
                            else
                            {
                                dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + GeneraleSquadre.Rows[ii]["Descrizione"].ToString().Trim(), "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6" });
                            }
                            // Team heading row, built like the individual headings, with an empty
                            // TITOLO so the styling loop treats it as a heading.
                            DataRow row = dtT.NewRow();
                            row[0] = "";
                            row[1] = "";
                            row[2] = "";
                            row[3] = GeneraleSquadre.Rows[ii]["Descrizione"].ToString().Trim();
                            row[4] = "";
                            row[5] = "Tot.";
                            for (int kr = 1; kr <= Par_N_SerieRing; kr++)
                            {
                                row["S" + kr.ToString().Trim()] = "S" + kr.ToString().Trim();
                            }
                            dtT.Rows.Add(row);
                            for (int j = 0; j < GeneraleSquadre1.Rows.Count; j++)
                            {
                                DataRow row1 = dtT.NewRow();
                                row1[0] = GeneraleSquadre.Rows[ii]["Descrizione"].ToString().Trim();
                                // A team row has a Posizione and shows the team name with its bib.
                                // Rows with an empty Posizione are member lines that show
                                // Nominativo with no bib, which later turns them cyan.
                                row1[1] = GeneraleSquadre1.Rows[j]["Posizione"].ToString().Trim();
                                row1[2] = GeneraleSquadre1.Rows[j]["Posizione"].ToString().Trim() == "" ? "" : GeneraleSquadre1.Rows[j]["Pettorale"].ToString().Trim().Trim();
                                row1[3] = GeneraleSquadre1.Rows[j]["Posizione"].ToString().Trim() != "" ? GeneraleSquadre1.Rows[j]["Squadra"].ToString().Trim() : GeneraleSquadre1.Rows[j]["Nominativo"].ToString().Trim();
                                row1[4] = GeneraleSquadre1.Rows[j]["Categoria"].ToString().Trim() + GeneraleSquadre1.Rows[j]["Qualifica"].ToString().Trim(); ;
                                row1[5] = GeneraleSquadre1.Rows[j]["Totale"].ToString().Trim();
                                // Team series are read by position from column 6; with six series,
                                // columns 6 to 11 fill S1 to S6.
                                for (int k = 6; k <= 6 + Par_N_SerieRing - 1; k++)
                                {
                                    row1["S" + (k - 5).ToString().Trim()] = GeneraleSquadre1.Rows[j][k].ToString().Trim();
                                }
                                dtT.Rows.Add(row1);
                            }

                        }
                        // Rebinding after each team ranking, with the same widths as the other
                        // sections.
                        dataGridView1.DataSource = dtT;
                        if (NumCaratteriMax == 3) HCol = HColORI + 10;
                        else if (NumCaratteriMax > 3) HCol = HColORI + 18;
                        else HCol = HColORI;
                        var Colonna2 = 15;
                        var Colonna5 = 25;
                        // The "G" preset hides the bib column, the same as elsewhere.
                        if (sFont == "G")
                        {
                            dataGridView1.Columns[0].Width = dataGridView1.Columns[0].MinimumWidth;
                            dataGridView1.Columns[1].Width = HCol + 5;
                            Colonna2 = 24;
                            Colonna5 = 34 - (HCol + 6);
                            dataGridView1.Columns[2].Visible = false;
                        }
                        else
                        {
                            dataGridView1.Columns[0].Width = dataGridView1.Columns[0].MinimumWidth;
                            dataGridView1.Columns[1].Width = HCol + 5;
                            if (VisualizzaPettorate) dataGridView1.Columns[2].Width = HCol + 5;
                            else
                            {
                                Colonna5 = Colonna5 - (HCol + 6);
                                dataGridView1.Columns[2].Visible = false;
                            }
                        }
                        if (Par_Vis_8Serie)
                        {
                            dataGridView1.Columns[3].Width = panel2.Width - HCol * 12 - Colonna5;
                        }
                        else
                        {
                            dataGridView1.Columns[3].Width = panel2.Width - HCol * 10 - Colonna5;
                        }
                        dataGridView1.Columns[4].Width = HCol + Colonna2;
                        if (Par_Vis_8Serie)
                        {
                            dataGridView1.Columns[5].Width = HCol + 8;
                        }
                        else
                        {
                            dataGridView1.Columns[5].Width = HCol + 6;
                        }
                        dataGridView1.Columns[6].Width = HCol - 1;
                        dataGridView1.Columns[7].Width = HCol - 1;
                        dataGridView1.Columns[8].Width = HCol - 1;
                        dataGridView1.Columns[9].Width = HCol - 1;
                        dataGridView1.Columns[10].Width = HCol - 1;
                        dataGridView1.Columns[11].Width = HCol - 1;
                        if (Par_Vis_8Serie)
                        {
                            dataGridView1.Columns[12].Width = HCol - 1;
                            dataGridView1.Columns[13].Width = HCol - 1;
                        }

                        // The styling pass runs once more, so rows from every earlier section are
                        // styled again.
                        string Spe1 = null;
                        var Arretrati = 12;
                        for (int k = 0; k < dataGridView1.Rows.Count; k++)
                        {
                            if (Par_Vis_8Serie) Arretrati = 14;
                            // Team rows and member lines both have TITOLO set, so both take the
                            // competitor style.
                            if (Spe1 == dataGridView1[0, k].Value.ToString() + dataGridView1[Arretrati, k].Value.ToString())
                            {
                                var vHdC = new DataGridViewCellStyle();
                                vHdC.Font = Font_Col;
                                vHdC.BackColor = clsFunction.EstraiColore(Col_Posizione_S);
                                vHdC.ForeColor = clsFunction.EstraiColore(Col_Posizione_T);
                                vHdC.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                dataGridView1[1, k].Style = vHdC;
                                var Raidenominazione = 15;
                                if (Par_Vis_8Serie)
                                {
                                    Raidenominazione = 17;
                                }
                                if (dataGridView1[Raidenominazione, k].Value.ToString().Trim().Length > 0)
                                {
                                    if (dataGridView1[Raidenominazione, k].Value.ToString() == "P")
                                    {
                                        DataGridViewCellStyle vHdC2 = new DataGridViewCellStyle();
                                        vHdC2.Font = Font_Col;
                                        vHdC2.BackColor = clsFunction.EstraiColore(Col_Pettorale_Premio_S);
                                        vHdC2.ForeColor = clsFunction.EstraiColore(Col_Pettorale_Premio_T);
                                        vHdC2.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        dataGridView1[2, k].Style = vHdC2;
                                    }
                                    else
                                    {
                                        DataGridViewCellStyle vHdC2 = new DataGridViewCellStyle();
                                        vHdC2.Font = Font_Col;
                                        vHdC2.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                                        vHdC2.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                                        vHdC2.Alignment = DataGridViewContentAlignment.MiddleRight;
                                        dataGridView1[2, k].Style = vHdC2;
                                    }
                                }
                                else
                                {
                                    DataGridViewCellStyle vHdC2 = new DataGridViewCellStyle();
                                    vHdC2.Font = Font_Col;
                                    vHdC2.BackColor = clsFunction.EstraiColore(Col_Pettorale_S);
                                    vHdC2.ForeColor = clsFunction.EstraiColore(Col_Pettorale_T);
                                    vHdC2.Alignment = DataGridViewContentAlignment.MiddleRight;
                                    dataGridView1[2, k].Style = vHdC2;
                                }
                                var vHdC3 = new DataGridViewCellStyle();
                                vHdC3.Font = Font_Col;
                                vHdC3.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                                vHdC3.ForeColor = clsFunction.EstraiColore(Col_Nominativo_T);
                                vHdC3.Alignment = DataGridViewContentAlignment.MiddleLeft;

                                var vHdC4 = new DataGridViewCellStyle();
                                vHdC4.Font = Font_Col;
                                vHdC4.BackColor = clsFunction.EstraiColore(Col_Nominativo_S);
                                vHdC4.ForeColor = Color.Cyan;
                                vHdC4.Alignment = DataGridViewContentAlignment.MiddleLeft;
                                if (dataGridView1[2, k].Value.ToString().Trim() == "") dataGridView1[3, k].Style = vHdC4;
                                else dataGridView1[3, k].Style = vHdC3;


                                var vHdC5 = new DataGridViewCellStyle();
                                vHdC5.Font = Font_Col;
                                vHdC5.BackColor = clsFunction.EstraiColore(Col_Categoria_S);
                                vHdC5.ForeColor = clsFunction.EstraiColore(Col_Categoria_T);
                                vHdC5.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                dataGridView1[4, k].Style = vHdC5;

                                var vHdC6 = new DataGridViewCellStyle();
                                vHdC6.Font = Font_Col;
                                vHdC6.BackColor = clsFunction.EstraiColore(Col_Totali_S);
                                vHdC6.ForeColor = clsFunction.EstraiColore(Col_Totali_T);
                                vHdC6.Alignment = DataGridViewContentAlignment.MiddleRight;
                                dataGridView1[5, k].Style = vHdC6;

                                var vHdC7 = new DataGridViewCellStyle();
                                vHdC7.Font = Font_Col;
                                vHdC7.BackColor = clsFunction.EstraiColore(Col_Serie_S);
                                vHdC7.ForeColor = clsFunction.EstraiColore(Col_Serie_T);
                                vHdC7.Alignment = DataGridViewContentAlignment.MiddleRight;

                                var vHdC8 = new DataGridViewCellStyle();
                                vHdC8.Font = Font_Col;
                                vHdC8.BackColor = clsFunction.EstraiColore(Col_Serie_S);
                                vHdC8.ForeColor = Color.Red;
                                vHdC8.Alignment = DataGridViewContentAlignment.MiddleRight;
                                var vHdC6_1 = 11;
                                if (Par_Vis_8Serie) vHdC6_1 = 13;
                                // Same "25" test on the series cells of team rows.
                                for (int jj = 6; jj <= vHdC6_1; jj++)
                                {
                                    if (dataGridView1[jj, k].Value.ToString() == "25")
                                        dataGridView1[jj, k].Style = vHdC8;
                                    else
                                        dataGridView1[jj, k].Style = vHdC7;
                                }
                            }
                            else
                            {
                                // Team headings use the same Specialita and heading colours as the
                                // other sections.
                                var vHdC = new DataGridViewCellStyle();
                                vHdC.Font = Font_Col;
                                vHdC.BackColor = clsFunction.EstraiColore(Col_Specialita_S);
                                vHdC.ForeColor = clsFunction.EstraiColore(Col_Specialita_T);
                                vHdC.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                dataGridView1.Rows[k].Cells[1].Style = vHdC;
                                var vHdC1_1 = new DataGridViewCellStyle();
                                vHdC1_1.Font = Font_Col;
                                vHdC1_1.BackColor = clsFunction.EstraiColore(Col_Testata_Classifica_S);
                                vHdC1_1.ForeColor = clsFunction.EstraiColore(Col_Testata_Classifica_T);
                                vHdC1_1.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                dataGridView1.Rows[k].Cells[2].Style = vHdC1_1;
                                dataGridView1.Rows[k].Cells[3].Style = vHdC1_1;
                                dataGridView1.Rows[k].Cells[4].Style = vHdC1_1;
                                var vHdC6_1 = 11;
                                if (Par_Vis_8Serie) vHdC6_1 = 13;
                                for (int jj = 5; jj <= vHdC6_1; jj++)
                                {
                                    dataGridView1.Rows[k].Cells[jj].Style = vHdC1_1;
                                }
                            }
                            // As before, the key advances only when the next row is a competitor.
                            if (k != dataGridView1.Rows.Count - 1 && dataGridView1[0, k + 1].Value.ToString() != "") Spe1 = dataGridView1[0, k + 1].Value.ToString() + dataGridView1[Arretrati, k + 1].Value.ToString();
                        }
                        // One more label row per team ranking; only row 0 is shown.
                        if (App.iLingua == 4)
                        {
                            if (sFont == "G") dt.Rows.Add(new object[] { "Pos.", "", "Nominativo", "Totale", "" });
                            else
                            {
                                if (VisualizzaPettorate) dt.Rows.Add(new object[] { "Pos.", "Pettorale", "Nominativo", "Totale", "" });
                                else dt.Rows.Add(new object[] { "Pos.", "", "Nominativo", "Totale", "" });
                            }
                        }
                        else
                        {
                            if (sFont == "G") dt.Rows.Add(new object[] { "Pos.", "", "Shooter", "Total", "" });
                            else
                            {
                                if (VisualizzaPettorate) dt.Rows.Add(new object[] { "Pos.", "Back", "Shooter", "Total", "" });
                                else dt.Rows.Add(new object[] { "Pos.", "", "Shooter", "Total", "" });
                            }
                        }
                        dataGridViewH1.DataSource = dt;
                        dataGridViewH1.Columns[0].Width = HCol + 10;
                        dataGridViewH1.Columns[1].Width = HCol + 120;
                        if (Par_Vis_8Serie)
                        {
                            dataGridViewH1.Columns[2].Width = panel2.Width - HCol * 11 - 120;
                            dataGridViewH1.Columns[3].Width = HCol + 100;
                            dataGridViewH1.Columns[4].Width = HCol * 8 - 100;
                        }
                        else
                        {
                            dataGridViewH1.Columns[2].Width = panel2.Width - HCol * 9 - 120;
                            dataGridViewH1.Columns[3].Width = HCol + 100;
                            dataGridViewH1.Columns[4].Width = HCol * 6 - 100;
                        }
                        dataGridViewH1.Rows[0].Height = HRowH1;
                        var vHC = new DataGridViewCellStyle();
                        vHC.Font = Font_Col_Testata;
                        vHC.BackColor = clsFunction.EstraiColore(Col_Testata_S);
                        vHC.ForeColor = clsFunction.EstraiColore(Col_Testata_T);
                        for (int k = 0; k <= 4; k++)
                        {
                            if (k == 1) vHC.Alignment = DataGridViewContentAlignment.TopCenter;
                            else vHC.Alignment = DataGridViewContentAlignment.TopLeft;
                            dataGridViewH1[k, 0].Style = vHC;
                        }
                        // The team title row is preceded by another general-individual title
                        // whenever that section was present, so dtHT grows with each team ranking.
                        if (GeneraleIndividualePresente)
                        {
                            if (Par_Vis_8Serie) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " GENERALE INDIVIDUALE", "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6", SpAr + "7", SpAr + "8" });
                            else 
                            {
                                if (Ordine_Class_Parziali < 6) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " GENERALE INDIVIDUALE", "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "F" });
                                else dtHT.Rows.Add(new object[] { "", CLASSIFICA + " GENERALE INDIVIDUALE", "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6" });
                            }
                        }
                        // Adds a second title row for the same team ranking, labelled with S.F or
                        // S.6 like the individual sections.
                        if (Par_Vis_8Serie) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + GeneraleSquadre.Rows[ii]["Descrizione"].ToString().Trim(), "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6", SpAr + "7", SpAr + "8" });
                        else
                        {
                            if (Ordine_Class_Parziali < 6) dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + GeneraleSquadre.Rows[ii]["Descrizione"].ToString().Trim(), "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "F" });
                            else dtHT.Rows.Add(new object[] { "", CLASSIFICA + " " + GeneraleSquadre.Rows[ii]["Descrizione"].ToString().Trim(), "Tot.", SpAr + "1", SpAr + "2", SpAr + "3", SpAr + "4", SpAr + "5", SpAr + "6" });
                        }
                        // The section-title grid is rebound and resized after each team ranking.
                        dataGridViewH.DataSource = dtHT;

                        dataGridViewH.Columns[0].Width = HCol + 10;
                        if (Par_Vis_8Serie) dataGridViewH.Columns[1].Width = panel2.Width - HCol * 10 - 5;
                        else dataGridViewH.Columns[1].Width = panel2.Width - HCol * 8 - 5;
                        if (Par_Vis_8Serie) dataGridViewH.Columns[2].Width = HCol + 8;
                        else dataGridViewH.Columns[2].Width = HCol + 6;
                        dataGridViewH.Columns[3].Width = HCol - 1;
                        dataGridViewH.Columns[4].Width = HCol - 1;
                        dataGridViewH.Columns[5].Width = HCol - 1;
                        dataGridViewH.Columns[6].Width = HCol - 1;
                        dataGridViewH.Columns[7].Width = HCol - 1;
                        dataGridViewH.Columns[8].Width = HCol - 1;
                        if (Par_Vis_8Serie)
                        {
                            dataGridViewH.Columns[9].Width = HCol - 1;
                            dataGridViewH.Columns[10].Width = HCol - 1;
                        }
                        // Row 0 again fills panel1; later rows of dtHT stay below its visible
                        // area.
                        dataGridViewH.Rows[0].Height = HRowH;
                        var vHC1 = new DataGridViewCellStyle();
                        vHC1.Font = Font_Col;
                        vHC1.BackColor = clsFunction.EstraiColore(Col_Testata_Classifica_S);
                        vHC1.ForeColor = clsFunction.EstraiColore(Col_Testata_Classifica_T);
                        vHC1.Alignment = DataGridViewContentAlignment.TopCenter;
                        dataGridViewH[1, 0].Style = vHC1;
                        var r0_10 = 8;
                        if (Par_Vis_8Serie) r0_10 = 10;
                        for (int k = 0; k <= r0_10; k++)
                        {
                            dataGridViewH[k, 0].Style = vHC1;
                        }
                    }
                }
                // Prints a timestamp to the console with those printed for each competition.
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss"));
                // Moves the list up by one row height, so the first row sits at the top once the
                // callers add their 21-pixel offset.
                dataGridView1.Top = dataGridView1.Location.Y - HRow;

            }
            catch (Exception)
            {
                // Any exception ends the build; the grids keep the last data they were bound to
                // and the caller is not told.
                return;
            }
        }
        /// <summary>
        /// These handlers are wired by InitializeComponent; their empty bodies leave clicks and
        /// painting to the controls' default behaviour.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void panel2_Paint(object sender, PaintEventArgs e)
        {

        }

        private void dataGridViewH_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void dataGridViewH1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }
    }
}
