/*
 * Window showing the history of battery position changes for one competition. A selection dialog
 * supplies the year and competition through the shared GP fields. A query joining the position log
 * with registrations is then built from the optional filters and shown in the grid, ordered by
 * event time.
 */
using GestGareC_Controller;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per LogBatterie.xaml
    /// </summary>
    public partial class LogBatterie : Window
    {
        public LogBatterie()
        {
            InitializeComponent();
        }

        private void bCerca_Click(object sender, RoutedEventArgs e)
        {
            // GP is cleared before the dialog so that closing it without choosing leaves the boxes
            // empty rather than showing an older selection. It is cleared again afterwards so the
            // values don't carry over to other windows.
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";
            SelezionaGara selezionagara = new SelezionaGara();
            selezionagara.ShowDialog();
            tAnno.Text = GP.anno;
            tGara.Text = GP.gara;
            lDenominazione.Content = GP.denominazione;
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";
        }

        private void bCercaLog_Click(object sender, RoutedEventArgs e)
        {
            if (tAnno.Text == "")
            {
                MessageBox.Show("Indicare la gara");
                return;
            }
            // Both year and competition must be integers because they are concatenated directly
            // into the join conditions.
            if (!int.TryParse(tAnno.Text, out int anno) || !int.TryParse(tGara.Text, out int gara))
            {
                MessageBox.Show("Indicare la gara");
                return;
            }
            string sql = "SELECT Operazione, DataOra 'Data Evento', Campo, a.Squadra, Serie,Posizione, Cognome_Nome 'Tiratore', Categoria, Qualifica, Pettorale, Piattelli1, Piattelli2, Buoni,Zeri  \r\n" +
                         "            FROM gestgaredb.batterie_posizione_log a, gestgaredb.iscrizioni b \r\n" +
                         "            where a.Progressivo = b.Progressivo and a.Reiscrizione = b.Reiscrizione and a.anno = b.anno and a.gara = b.gara and a.anno = " + anno + " and a.gara = " + gara;
            // Each numeric filter is added only when its box parses as an integer, so empty or
            // non-numeric boxes add no condition; for example, Campo '2' appends ' and Campo = 2'.
            // Giorno and Batteria are matched through a subquery on the battery referenced by
            // idbatteria.
            if (int.TryParse(tGiorno.Text, out int giorno)) sql += " and (select Giorno from gestgaredb.batterie c where c.id = a.idbatteria) =  " + giorno;
            if (int.TryParse(tCampo.Text, out int campo)) sql += " and Campo = " + campo;
            if (int.TryParse(tBatteria.Text, out int batteria)) sql += " and (select Batteria from gestgaredb.batterie c where c.id = a.idbatteria) =  " + batteria;
            if (int.TryParse(tSquadra.Text, out int squadra)) sql += " and a.Squadra = " + squadra;
            // Serie is quoted as text, with backslashes and single quotes doubled.
            if (tSerie.Text.Trim() != "") sql += " and Serie = '" + tSerie.Text.Replace("\\", "\\\\").Replace("'", "''") + "' ";
            sql += $" order by DataOra";
            System.Data.DataTable dt = MainWindow._controller.EseguiQuery(sql);
            dgRisultati.ItemsSource = dt.DefaultView;
        }
    }
}
