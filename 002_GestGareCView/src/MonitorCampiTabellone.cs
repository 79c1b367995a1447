/*
 * Shows a live board of N shooting fields in a window, tiled in two columns, each field a title
 * label over a read-only grid of its shooters. Load builds the label and grid pairs, fills them
 * once, then starts a one-second timer that refills them. Resize re-runs the layout. Each refill
 * takes up to N of today's active batteries and places each in the cell given by its physical
 * field number C. It binds that battery's shooters with their 25 target characters and colours
 * those cells from the ini file. Cells that received no battery in that pass are reset to NESSUN
 * DATO.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using GestGareC_Controller;
using GestGareC_Model;
using GestGareC_View.Resources;
using Color = System.Drawing.Color;
using MessageBox = System.Windows.MessageBox;
using Label = System.Windows.Forms.Label;

namespace GestGareC_View
{
    public partial class MonitorCampiTabellone : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the label of field k at index 2k-2 and its grid at 2k-1, with k counted from 1.
        /// For example, field 3 uses label 4 and grid 5.
        /// </summary>
        private Control[] _labelsAndGrids;
        /// <summary>
        /// A WPF DispatcherTimer raises Tick on the dispatcher of the thread that created it, here
        /// the thread running Load, so the refresh can touch the WinForms controls directly.
        /// </summary>
        private DispatcherTimer timer;
        private int seconds;
        private GestGareC_Controller.UserController _controller;
        /// <summary>
        /// Number of fields. It sizes the control array, drives the row count of the layout and
        /// caps the battery query through its LIMIT.
        /// </summary>
        private int _numerocampi = 0;

        public MonitorCampiTabellone(string numerocampi)
        {
            InitializeComponent();
            // Convert.ToInt32 throws on non-numeric text, so callers validate the string first, as
            // MonitorCampi does.
            _numerocampi = Convert.ToInt32(numerocampi);
        }

        private void MonitorCampiTabellone_Load(object sender, EventArgs e)
        {

            // The order matters: the controls must exist before PopolaGriglie indexes them, and
            // the timer starts only after the first fill.
            CreateGridViewsWithLabels(_numerocampi);
            PopolaGriglie();
            InitializeTimer();
        }

        public void SetController(GestGareC_Controller.UserController controller)
        {
            _controller = controller;
        }

        private void CreateGridViewsWithLabels(int numerocampi)
        {
            // Two slots per field, label then grid.
            _labelsAndGrids = new Control[numerocampi * 2];

            for (int i = 0; i < numerocampi; i++)
            {
                Label label = new Label
                {
                    Name = string.Format("Label{0}", i + 1),
                    Text = "NESSUN DATO",
                    BackColor = Color.Black,
                    ForeColor = Color.White,
                    Font = new Font("Arial", 14, System.Drawing.FontStyle.Bold),
                    TextAlign = ContentAlignment.MiddleCenter
                };

                DataGridView gridView = new DataGridView
                {
                    Name = string.Format("GridView{0}", i + 1),
                    ReadOnly = true, // Imposta il DataGridView come sola lettura
                    RowHeadersVisible = false, // Nasconde le intestazioni delle righe
                    ColumnHeadersVisible = false, // Nasconde le intestazioni delle colonne
                };

                // Aggiungi i controlli al form
                this.Controls.Add(label);
                this.Controls.Add(gridView);

                _labelsAndGrids[i * 2] = label;
                _labelsAndGrids[i * 2 + 1] = gridView;
            }

            // The new controls have no size or position until this call lays them out.
            PositionControls();
        }

        private void PositionControls()
        {
            // Any exception stops layout for the remaining fields of this pass and is discarded.
            // That includes a Resize that fires before Load has created the array.
            try
            {
                int numColumns = 2;
                // Rows are N halved and rounded up; for example, N = 5 gives 3 rows.
                int numRows = (int)Math.Ceiling(_numerocampi / (double)numColumns);

                // N = 0 would give 0 rows and a division by zero in the cell height, so at least
                // one row is used.
                if (!(numRows > 0))
                    numRows = 1;

                int cellWidth = this.ClientSize.Width / numColumns;
                // For example, an 800x450 client area with N = 5 gives cells of 400x150.
                int cellHeight = this.ClientSize.Height / numRows;

                for (int i = 0; i < _numerocampi; i++)
                {
                    int colIndex = i % numColumns;
                    int rowIndex = i / numColumns;

                    // Calcola la posizione e la dimensione della Label
                    Label label = (Label)_labelsAndGrids[i * 2];
                    label.Size = new Size(cellWidth - 10, 30); // Altezza fissa di 30px
                    // The label is 10 px narrower than its cell and centred, at the top of the
                    // cell. With 400x150 cells, field 5 (i = 4, column 0, row 2) gets a 390x30
                    // label at (5, 300).
                    label.Location = new Point(colIndex * cellWidth + (cellWidth - label.Width) / 2,
                        rowIndex * (cellHeight));

                    // Calcola la posizione e la dimensione del DataGridView
                    DataGridView gridView = (DataGridView)_labelsAndGrids[i * 2 + 1];
                    gridView.Size = new Size(cellWidth - 10, cellHeight - 40);


                    // Sizes rows so six of them fill the grid height after subtracting
                    // ColumnHeadersHeight, even though the headers are hidden.
                    gridView.RowTemplate.Height = (gridView.Height - gridView.ColumnHeadersHeight) / 6; // Imposta l'altezza di ciascuna riga per occupare l'intero datagridview

                    // Imposta l'altezza delle righe esistenti
                    foreach (DataGridViewRow row in gridView.Rows)
                    {
                        // RowTemplate affects only rows created later, so rows already bound are
                        // resized here.
                        row.Height = gridView.RowTemplate.Height; // Imposta l'altezza della riga per riempire tutto il datagridview
                    }

                    // The grid sits 30 px below its label, matching the label height. In the
                    // example above, field 5 gets a 390x110 grid at (5, 330).
                    gridView.Location = new Point(colIndex * cellWidth + (cellWidth - gridView.Width) / 2,
                        rowIndex * (cellHeight) + 30); // Aggiunta altezza della Label

                    // Calcoliamo la larghezza dinamica per ogni colonna (modifica come preferisci)
                    float[] columnWidthPercentages = new float[gridView.Columns.Count];

                    // Imposta le percentuali di larghezza delle colonne in base alle tue esigenze
                    for (int j = 0; j < gridView.Columns.Count; j++)
                    {
                        // Assegna la percentuale di larghezza a ciascuna colonna con lo switch
                        switch (j)
                        {
                            // The indices follow the per-battery query's columns: 0 Pos, 1
                            // Tiratore, 2 Cat, 3 Qual, 4 to 28 the 25 target characters, 29 Buoni,
                            // 30 Zeri. Columns beyond 30 keep 0.
                            case 0:
                                columnWidthPercentages[j] = 0.05f; // 5% della larghezza totale
                                break;
                            case 1:
                                columnWidthPercentages[j] = 0.26f; // 26% della larghezza totale
                                break;
                            case 2:
                            case 3:
                                columnWidthPercentages[j] = 0.05f; // 5% della larghezza totale
                                break;
                            default:
                                // Per tutte le colonne tra 5 e 30, imposta la larghezza al 2% (tranne 29 e 30)
                                if (j >= 4 && j <= 28)
                                {
                                    columnWidthPercentages[j] = 0.02f; // 2% di larghezza per le colonne 5-29
                                }
                                else if (j == 29 || j == 30)
                                {
                                    columnWidthPercentages[j] = 0.05f; // 5% di larghezza per le colonne 30-31
                                }

                                break;
                        }

                    }

                    // Applichiamo le larghezze calcolate alle colonne
                    for (int j = 0; j < gridView.Columns.Count; j++)
                    {
                        // For example, a 390 px grid gives Tiratore (int)(390 × 0.26) = 101 px and
                        // each target column (int)(390 × 0.02) = 7 px.
                        gridView.Columns[j].Width = (int)(gridView.Width * columnWidthPercentages[j]); // Calcoliamo la larghezza della colonna in base alla percentuale
                    }


                }
            }
            catch (Exception)
            {

            }
        }

        private void InitializeTimer()
        {
            seconds = 0;
            timer = new DispatcherTimer();
            // Each tick triggers one full refill of every field.
            timer.Interval = TimeSpan.FromSeconds(1); // Imposta la frequenza a 1 secondo
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {

            // Stopping before the refill and restarting after it means a slow query delays the
            // next tick instead of letting ticks pile up. An exception is discarded, so refreshing
            // resumes one second later.
            timer.Stop();

            try
            {
                PopolaGriglie();
            }
            catch (Exception)
            {

            }
                                    
            timer.Start();

        }

        private void MonitorCampiTabellone_Resize(object sender, EventArgs e)
        {
            // Keeps the two-column layout proportional to the new client size.
            PositionControls();
        }

        /// <summary>
        /// Repopulates all fields from the database. It runs once from Load and then on every tick.
        /// </summary>
        private void PopolaGriglie()
        {
            // recupero i campi attuali impostati sulle batterie senza ripetizione ordinati in maniera ascendente.

            string queryCampiBatterie = $@"SELECT Anno, Gara,Giorno,(select DISTINCT Campo from 
                gestgaredb.programma_campi b where a.idgara = b.idprogramma and b.Sequenza = a.Campo) 'Campo',Batteria,Squadra,Serie,DATE_FORMAT(Data,'%d/%m/%Y') 'Data', ID, CampoFisico as 'C'
                FROM gestgaredb.batterie a where Flag_Stato = 1 and Data = '{DateTime.Now.ToString("yyyy-MM-dd")}' " +
                $@"and (select Annullata from gestgaredb.programma c where a.Anno = c.Anno and a.Gara = c.Gara) = 0 order by Campo limit 0, {_numerocampi.ToString()}";
            System.Data.DataTable parametri = MainWindow._controller.EseguiQuery(queryCampiBatterie);


            // recupero i campi attuali impostati sulle batterie e sparo la datagridview corrispondente

            bool[] usato = new bool[_numerocampi];
            // One database round trip per battery, plus three ini reads per battery, on every
            // tick.
            for (int i = 0; i < parametri.Rows.Count; i++)
            {
                // One row per shooter position in this battery. Piattelli1 is split into 25
                // one-character columns: "110" gives 1, 1, 0 and then empty strings, because
                // SUBSTRING past the end returns empty rather than NULL. COALESCE turns only a
                // NULL Piattelli1 into a single space, which is why both " " and "" are treated as
                // blank below.
                string query = $@"SELECT b.Pettorale 'Pos', c.Cognome_Nome 'Tiratore', c.Categoria 'Cat', c.Qualifica 'Qual',
                    COALESCE(SUBSTRING(b.Piattelli1, 1, 1), ' ') AS Piattello1_1,
                    COALESCE(SUBSTRING(b.Piattelli1, 2, 1), ' ') AS Piattello1_2,
                    COALESCE(SUBSTRING(b.Piattelli1, 3, 1), ' ') AS Piattello1_3,
                    COALESCE(SUBSTRING(b.Piattelli1, 4, 1), ' ') AS Piattello1_4,
                    COALESCE(SUBSTRING(b.Piattelli1, 5, 1), ' ') AS Piattello1_5,
                    COALESCE(SUBSTRING(b.Piattelli1, 6, 1), ' ') AS Piattello1_6,
                    COALESCE(SUBSTRING(b.Piattelli1, 7, 1), ' ') AS Piattello1_7,
                    COALESCE(SUBSTRING(b.Piattelli1, 8, 1), ' ') AS Piattello1_8,
                    COALESCE(SUBSTRING(b.Piattelli1, 9, 1), ' ') AS Piattello1_9,
                    COALESCE(SUBSTRING(b.Piattelli1, 10, 1), ' ') AS Piattello1_10,
                    COALESCE(SUBSTRING(b.Piattelli1, 11, 1), ' ') AS Piattello1_11,
                    COALESCE(SUBSTRING(b.Piattelli1, 12, 1), ' ') AS Piattello1_12,
                    COALESCE(SUBSTRING(b.Piattelli1, 13, 1), ' ') AS Piattello1_13,
                    COALESCE(SUBSTRING(b.Piattelli1, 14, 1), ' ') AS Piattello1_14,
                    COALESCE(SUBSTRING(b.Piattelli1, 15, 1), ' ') AS Piattello1_15,
                    COALESCE(SUBSTRING(b.Piattelli1, 16, 1), ' ') AS Piattello1_16,
                    COALESCE(SUBSTRING(b.Piattelli1, 17, 1), ' ') AS Piattello1_17,
                    COALESCE(SUBSTRING(b.Piattelli1, 18, 1), ' ') AS Piattello1_18,
                    COALESCE(SUBSTRING(b.Piattelli1, 19, 1), ' ') AS Piattello1_19,
                    COALESCE(SUBSTRING(b.Piattelli1, 20, 1), ' ') AS Piattello1_20,
                    COALESCE(SUBSTRING(b.Piattelli1, 21, 1), ' ') AS Piattello1_21,
                    COALESCE(SUBSTRING(b.Piattelli1, 22, 1), ' ') AS Piattello1_22,
                    COALESCE(SUBSTRING(b.Piattelli1, 23, 1), ' ') AS Piattello1_23,
                    COALESCE(SUBSTRING(b.Piattelli1, 24, 1), ' ') AS Piattello1_24,
                    COALESCE(SUBSTRING(b.Piattelli1, 25, 1), ' ') AS Piattello1_25, b.Buoni, b.Zeri 
                FROM gestgaredb.batterie a, gestgaredb.batterie_posizione b, gestgaredb.iscrizioni c 
                where Data = '{DateTime.Now.ToString("yyyy-MM-dd")}' and 
                Flag_Stato = 1
                and a.ID = b.IdBatteria and a.IdGara = c.IdGara and b.Progressivo = c.Progressivo and b.Reiscrizione = c.Reiscrizione
                and a.ID = {parametri.Rows[i]["ID"].ToString().Trim()} 
                order by a.Campo, b.Posizione ";
                System.Data.DataTable ds = MainWindow._controller.EseguiQuery(query);

                // C is the 1-based physical field number, and a value outside 1..N is skipped. For
                // example, with N = 4 a battery on field 6 is not shown. Non-numeric text makes
                // Convert.ToInt32 throw out of the whole refill.
                int campo = Convert.ToInt32(parametri.Rows[i]["C"].ToString().Trim());
                if (campo < 1 || campo > _numerocampi)
                    continue;
                // If two batteries share the same C, the later one overwrites the label and grid
                // of the earlier one.
                usato[campo - 1] = true;

                Label label = (Label)_labelsAndGrids[campo * 2 - 2];
                // Reads Anno, Gara and the field name by column position 0, 1 and 3, so the column
                // order of queryCampiBatterie must stay as it is.
                label.Text = "Gara " + parametri.Rows[i][0].ToString().Trim() + " - "
                    + parametri.Rows[i][1].ToString().Trim() + ", Ca. " + parametri.Rows[i][3].ToString().Trim()
                    + ", Ba. " + parametri.Rows[i]["Batteria"].ToString().Trim() + ", Sq. "
                    + parametri.Rows[i]["Squadra"].ToString().Trim() + ", S. " + parametri.Rows[i]["Serie"].ToString().Trim();

                DataGridView gridView = (DataGridView)_labelsAndGrids[campo * 2 - 1];

                // Calcoliamo la larghezza dinamica per ogni colonna (modifica come preferisci)
                float[] columnWidthPercentages = new float[ds.Columns.Count];

                // Imposta le percentuali di larghezza delle colonne in base alle tue esigenze
                for (int j = 0; j < ds.Columns.Count; j++)
                {
                    // Assegna la percentuale di larghezza a ciascuna colonna con lo switch
                    switch (j)
                    {
                        // Same width table as PositionControls, sized by the columns of the fresh
                        // result.
                        case 0:
                            columnWidthPercentages[j] = 0.05f; // 5% della larghezza totale
                            break;
                        case 1:
                            columnWidthPercentages[j] = 0.26f; // 26% della larghezza totale
                            break;
                        case 2:
                        case 3:
                            columnWidthPercentages[j] = 0.05f; // 5% della larghezza totale
                            break;
                        default:
                            // Per tutte le colonne tra 5 e 30, imposta la larghezza al 2% (tranne 29 e 30)
                            if (j >= 4 && j <= 28)
                            {
                                columnWidthPercentages[j] = 0.02f; // 2% di larghezza per le colonne 5-29
                            }
                            else if (j == 29 || j == 30)
                            {
                                columnWidthPercentages[j] = 0.05f; // 5% di larghezza per le colonne 30-31
                            }

                            break;
                    }

                }

                // With an empty result the loop body never runs, so the grid keeps its previous
                // data source and rows. Otherwise the same view is rebound once per row.
                for (int j = 0; j < ds.Rows.Count; j++)
                {
                    gridView.DataSource = ds.DefaultView;
                }

                gridView.ReadOnly = true;
                gridView.AllowUserToAddRows = false;
                gridView.AllowUserToDeleteRows = false;
                gridView.AllowUserToOrderColumns = false;

                // Applichiamo le larghezze calcolate alle colonne
                for (int j = 0; j < gridView.Columns.Count; j++)
                {
                        // The number of grid columns comes from the bound data, which matches the
                        // length of the width array when the grid was bound to ds above.
                        gridView.Columns[j].Width = (int)(gridView.Width * columnWidthPercentages[j]); // Calcoliamo la larghezza della colonna in base alla percentuale
                }


                // The three keys are the ones written by the colour buttons in MonitorCampi. They
                // are read again for every battery, so a new colour shows up on the next tick.
                string colorbianco = MainWindow._controller.leggi_ini_File("gestgareccolori.ini", "Generale", "vuoto");
                string coloresparato = MainWindow._controller.leggi_ini_File("gestgareccolori.ini", "Generale", "1");
                string colorsbagliato = MainWindow._controller.leggi_ini_File("gestgareccolori.ini", "Generale", "0");

                for (int j = 0; j < gridView.Rows.Count; j++)
                {
                    // Only columns 4 to 28, the 25 target characters, are coloured.
                    for (int k = 4; k <= 28; k++)
                    {
                        // Values other than blank, 0 or 1 keep their current cell style.
                        switch (gridView.Rows[j].Cells[k].Value.ToString())
                        {
                            case " ":
                            case "":
                                Color selectedColorbianco = ColorTranslator.FromHtml(colorbianco);
                                gridView.Rows[j].Cells[k].Style.BackColor = selectedColorbianco;
                                break;
                            case "0":
                                Color selectedColor0 = ColorTranslator.FromHtml(colorsbagliato);
                                gridView.Rows[j].Cells[k].Style.BackColor = selectedColor0;
                                break;
                            case "1":
                                Color selectedColor1 = ColorTranslator.FromHtml(coloresparato);
                                gridView.Rows[j].Cells[k].Style.BackColor = selectedColor1; 
                                break;
                        }
                    }
                }
            }

            // Clears every field that got no battery in this pass. For example, with N = 4 and
            // batteries only on fields 1 and 3, fields 2 and 4 show NESSUN DATO and an unbound
            // grid.
            for (int c = 0; c < _numerocampi; c++)
            {
                if (usato[c])
                    continue;
                ((Label)_labelsAndGrids[c * 2]).Text = "NESSUN DATO";
                ((DataGridView)_labelsAndGrids[c * 2 + 1]).DataSource = null;
            }
        }
    }
}
