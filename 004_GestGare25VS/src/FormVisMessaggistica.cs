/*
 * Shows the messages assigned to one monitor on a borderless board, one title and text at a time.
 * The Load handler reads that monitor's rows once into Messaggi, scales the two labels to the form
 * height, shows the first row and starts timer1. Each tick moves iMessaggio on, wrapping at the
 * end, and redraws. Escape closes the board.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using GestGareC_Controller;
using MySql.Data.MySqlClient;

namespace GestGare25_VS
{
    /// <summary>
    /// Tabellone a tutto schermo della messaggistica: mostra a turno i messaggi scelti per il monitor
    /// (visgare.MESSAGGISTICA), uno ogni FREQUENZA millisecondi.
    /// </summary>
    public partial class FormVisMessaggistica : Form
    {
        private int NumMonitor = 0;
        private int Par_Frequenza = 8000;
        /// <summary>
        /// Index into Messaggi of the row on screen; each tick wraps it with a modulo, so it stays
        /// between 0 and Rows.Count-1.
        /// </summary>
        private int iMessaggio = 0;
        private DataTable Messaggi = new DataTable();

        public FormVisMessaggistica(int Monitor)
        {
            InitializeComponent();
            NumMonitor = Monitor;
        }

        private void FormVisMessaggistica_Load(object sender, EventArgs e)
        {
            UserController.ConnessioneDB_VS();
            // The rows come in ID_SETUP_MESSAGGISTICA order, which is the order the board cycles
            // through. They are read only here, so later edits show only after the board is
            // reopened.
            string Query = "select T2.DESCRIZIONE, T1.TESTO, M.FREQUENZA from visgare.MESSAGGISTICA M " +
                           " join visgare.SETUP_MESSAGGISTICA T1 on T1.ID = M.ID_SETUP_MESSAGGISTICA " +
                           " join visgare.TAB_CONFIGURAZIONE_MESSAGGISTICA T2 on T2.ID = T1.ID_TAB_CONFIGURAZIONE_MESSAGGISTICA " +
                           " where M.MONITOR = @MONITOR order by M.ID_SETUP_MESSAGGISTICA";
            using (MySqlConnection conn = new MySqlConnection(UserController.glo.connectionString))
            using (MySqlDataAdapter da = new MySqlDataAdapter(Query, conn))
            {
                da.SelectCommand.Parameters.AddWithValue("@MONITOR", NumMonitor);
                da.Fill(Messaggi);
            }

            // Caratteri in proporzione all'altezza dello schermo.
            txtTitle.Height = Height / 10;
            // Sizes are integer divisions of Height. For a 1080-pixel form the title strip is 108
            // px tall with 54 px type, and the message uses 90 px type.
            txtTitle.Font = new Font(txtTitle.Font.FontFamily, Height / 20, FontStyle.Bold, GraphicsUnit.Pixel);
            lblMessaggio.Font = new Font(lblMessaggio.Font.FontFamily, Height / 12, FontStyle.Bold, GraphicsUnit.Pixel);

            // With no rows the timer never starts, so timer1_Tick never takes a modulo by a zero
            // row count.
            if (Messaggi.Rows.Count == 0) return;
            // Stessa velocità su tutte le righe del monitor; 8000 se vuota, come in ImpostazioniMessaggistica.
            if (!int.TryParse(Messaggi.Rows[0]["FREQUENZA"].ToString(), out Par_Frequenza) || Par_Frequenza <= 0) Par_Frequenza = 8000;
            // The first message is shown at once instead of after one full interval.
            MostraMessaggio();
            timer1.Interval = Par_Frequenza;
            timer1.Start();
        }

        private void MostraMessaggio()
        {
            txtTitle.Text = Messaggi.Rows[iMessaggio]["DESCRIZIONE"].ToString();
            lblMessaggio.Text = Messaggi.Rows[iMessaggio]["TESTO"].ToString();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // With three rows the index runs 0, 1, 2, 0 and so on.
            iMessaggio = (iMessaggio + 1) % Messaggi.Rows.Count;
            MostraMessaggio();
        }

        private void FormVisMessaggistica_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }
    }
}
