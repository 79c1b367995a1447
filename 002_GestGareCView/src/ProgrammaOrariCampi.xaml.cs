/*
 * Lets the user set a start time and three durations for each field on each day of the current
 * race, stored in programma_campi_orari. The constructor loads the day list from the race's start
 * and end dates, loads the field grid for the first day, and fills the start-time combo with
 * 5-minute slots. Double-clicking a grid row copies its values into the edit controls. The save
 * button validates them, replaces that field's record for the selected day and reloads the grid.
 * Queries go through MainWindow._controller with the year and race in MainWindow.glo, and
 * leggicampi also stores the programme id in MainWindow.glo.idgara, which saving relies on.
 */
using System.Windows;
using System.Windows.Input;
using GestGareC_View.Resources;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls;
using System;
using System.Linq;
using GestGareC_Controller;
using System.Threading;
using System.Globalization;
using static GestGareC_View.Programma;
using GestGareC_Model;
using static GestGareC_Controller.UserController;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace GestGareC_View
{
    public partial class ProgrammaOrariCampi : Window
    {
        UserController _controller;
        public ProgrammaOrariCampi()
        {
            InitializeComponent();
            leggiSituazione();
            // The field grid is loaded only when at least one day exists, since leggicampi reads
            // the selected day's text.
            if (cGiorno.SelectedIndex >= 0) leggicampi();
            popolaorari();
        }
        void leggiSituazione()
        {
            // The database formats both dates as yyyy-MM-dd, so the ParseExact calls below do not
            // depend on the current culture.
            string query = "select date_format(Data_Inizio, '%Y-%m-%d'), date_format(Data_fine, '%Y-%m-%d') from gestgaredb.programma where Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
            var dt = MainWindow._controller.EseguiQuery(query);
            if (dt.Rows.Count > 0)
            {
                DateTime datainizio = DateTime.ParseExact(dt.Rows[0][0].ToString().Trim(), "yyyy-MM-dd", null);
                DateTime datafine = DateTime.ParseExact(dt.Rows[0][1].ToString().Trim(), "yyyy-MM-dd", null);
                // Adds every day from start to end inclusive: an end three days after the start
                // gives four entries. If the end is before the start, the list stays empty and no
                // day is selected.
                for (DateTime current = datainizio; current <= datafine; current = current.AddDays(1))
                {
                    cGiorno.Items.Add(current.ToString("yyyy-MM-dd"));
                }
                cGiorno.SelectedIndex = 0;
            }
            
            tAnno.Text = MainWindow.glo.anno.ToString();
            tGara.Text = MainWindow.glo.gara.ToString();



        }
        void popolaorari() //popola il combo orario inizio
        {
            // Produces 24 × 12 = 288 entries from 00:00 to 23:55. The double-click handler matches
            // stored times against these strings, so a stored time off the 5-minute grid selects
            // nothing.
            for (int ore = 0; ore <= 23; ore++)
            {
                for (int minuti = 0; minuti < 60; minuti += 5)
                {
                    string time = string.Format("{0:D2}:{1:D2}", ore, minuti);
                    cbOrarioInizio.Items.Add(time);
                }
            }
        }
        void leggicampi()
        {
            // Lists every field of the race's programme in Sequenza order. Each correlated
            // subquery fetches one value for the selected day, so a field with no record that day
            // shows an empty time and durations. Columns 0 to 6 (Sequenza, Campo, Giorno, Orario
            // inizio, Durata, Durata prima batteria, Durata tra serie) are read by position in
            // dgElencoCampi_MouseDoubleClick.
            string query = "SELECT Sequenza, Campo, \r\n                (Select DATE_FORMAT(Giorno, '%Y-%m-%d') from gestgaredb.programma_campi_orari b where a.idProgramma = b.idprogramma and a.Sequenza = b.SequenzaCampo and \r\n                Giorno = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "') 'Giorno',\r\n                (Select OrarioInizio from gestgaredb.programma_campi_orari b where a.idProgramma = b.idprogramma and a.Sequenza = b.SequenzaCampo and \r\n                Giorno = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "') 'Orario inizio'\r\n                , (Select Durata from gestgaredb.programma_campi_orari b where a.idProgramma = b.idprogramma and a.Sequenza = b.SequenzaCampo and \r\n                Giorno = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "') 'Durata'\r\n                , (Select DurataPrimaBatteria from gestgaredb.programma_campi_orari b where a.idProgramma = b.idprogramma and a.Sequenza = b.SequenzaCampo and \r\n                Giorno = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "') 'Durata prima batteria'\r\n                , (Select DurataTraSerie from gestgaredb.programma_campi_orari b where a.idProgramma = b.idprogramma and a.Sequenza = b.SequenzaCampo and \r\n                Giorno = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "') 'Durata tra serie' \r\n                FROM gestgaredb.programma_campi a where a.IDProgramma in (Select id from gestgaredb.programma b where b.Anno =  " + MainWindow.glo.anno.ToString() + " and b.gara = " + MainWindow.glo.gara.ToString() + ") \r\n                order by a.Sequenza";
            dgElencoCampi.ItemsSource = MainWindow._controller.EseguiQuery(query).DefaultView;
            query = "select id from gestgaredb.programma where Anno =  " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString();
            var dt = MainWindow._controller.EseguiQuery(query);
            // Reads the first row unconditionally, so a programme row for the current year and
            // race must exist; this id is written as idprogramma when saving.
            MainWindow.glo.idgara = Convert.ToInt32(dt.Rows[0][0].ToString().Trim());
        }
        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        private void cGiorno_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads the grid for the newly chosen day; the edit controls keep whatever they
            // held.
            leggicampi();
        }
        void resettacampi()
        {
            tDurataPrima.Text = "";
            tDurataSerie.Text = "";
            tDurataTraSerie.Text = "";
            cbOrarioInizio.SelectedIndex = -1;
            tCampoSelezionato.Text = "";
        }
        private void dgElencoCampi_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks that land on a cell's content proceed, so clicks on headers or
            // empty grid space are ignored.
            IInputElement item = e.MouseDevice.DirectlyOver;
            if (item != null && item is FrameworkElement)
            {
                if ((((FrameworkElement)item).Parent is DataGridCell))
                {
                    DataGrid grd = (DataGrid)sender;
                    if (grd.SelectedItems != null && grd.SelectedItems.Count == 1)
                    {
                        DataRowView row_selected = grd.SelectedItem as DataRowView;
                        if (row_selected != null)
                        {
                            DataRow row = row_selected.Row;
                            string campo, sequenza, durata, durataprima, durataserie, orario;
                            // Column 0 is Sequenza; tCampoSelezionato begins with it, and
                            // bMemorizza parses the part before the first '-' back as the field
                            // sequence number.
                            campo = row.ItemArray[0].ToString().Trim();
                            sequenza = row.ItemArray[0].ToString().Trim();
                            orario = row.ItemArray[3].ToString().Trim();
                            durata = row.ItemArray[4].ToString().Trim();
                            durataprima = row.ItemArray[5].ToString().Trim();
                            durataserie = row.ItemArray[6].ToString().Trim();
                            tCampoSelezionato.Text = campo + " - " + sequenza;
                            // Cerca l'elemento nel combo box
                            for (int i = 0; i < cbOrarioInizio.Items.Count; i++)
                            {
                                // A time such as "08:30:00" is cut to "08:30" and compared with
                                // the combo entries; shorter or unmatched values leave the
                                // previous selection in place.
                                if (orario.Length >= 5)
                                {
                                    if (cbOrarioInizio.Items[i].ToString().Trim() == orario.Substring(0, 5))
                                    {
                                        cbOrarioInizio.SelectedIndex = i; // Imposta come selezionato l'elemento trovato
                                        break; // Termina il ciclo
                                    }
                                }
                            }
                            // The Durata column feeds tDurataSerie, which is saved as the series
                            // duration.
                            tDurataSerie.Text = durata;
                            tDurataPrima.Text = durataprima;
                            tDurataTraSerie.Text = durataserie;
                        }
                    }
                }
            }
        }

        private void bMemorizza_Click(object sender, RoutedEventArgs e)
        {
            // An empty gap between series is treated as zero, while the other two durations must
            // be filled in.
            if (tDurataTraSerie.Text == "") tDurataTraSerie.Text = "0";
            if (!MainWindow._controller.controllo_integer(tDurataSerie.Text) || !MainWindow._controller.controllo_integer(tDurataPrima.Text) || !MainWindow._controller.controllo_integer(tDurataTraSerie.Text))
            {
                MessageBox.Show("Valore non valido");
                return;
            }
            int durataSerie, durataPrima, durataTraSerie;
            // Parsed, and later written, with the invariant culture, so the Italian culture set in
            // Page_Loaded does not change the digits put into the SQL text.
            if (!int.TryParse(tDurataSerie.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out durataSerie)
                || !int.TryParse(tDurataPrima.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out durataPrima)
                || !int.TryParse(tDurataTraSerie.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out durataTraSerie))
            {
                MessageBox.Show("Valore non valido");
                return;
            }
            if (cbOrarioInizio.SelectedIndex < 0)
            {
                MessageBox.Show("Indicare orario inizio");
                return;
            }
            int sequenzaCampo;
            // An empty field label, as left by resettacampi, yields no number and stops the save.
            if (!int.TryParse(tCampoSelezionato.Text.Split('-')[0].Trim(), out sequenzaCampo))
            {
                MessageBox.Show("Selezionare un campo");
                return;
            }
            // Deleting before inserting means that saving the same day and field again replaces
            // the earlier row instead of adding a second one.
            var query = "delete from gestgaredb.programma_campi_orari where idprogramma = " + MainWindow.glo.idgara + " and Giorno = '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "' and SequenzaCampo = " + sequenzaCampo;
            MainWindow._controller.EseguiQueryGenerica(query);
            // Values are positional (programme id, day, field sequence, start time, series
            // duration, first-heat duration, gap between series), so they must follow the table's
            // column order.
            query = "insert into gestgaredb.programma_campi_orari values (" + MainWindow.glo.idgara + ", \r\n                    '" + cGiorno.Items[cGiorno.SelectedIndex].ToString().Trim() + "', " + sequenzaCampo + ",\r\n                    '" + cbOrarioInizio.Items[cbOrarioInizio.SelectedIndex].ToString().Trim() + "', " + durataSerie.ToString(CultureInfo.InvariantCulture) + " , " + durataPrima.ToString(CultureInfo.InvariantCulture) + ", " + durataTraSerie.ToString(CultureInfo.InvariantCulture) + ")";
            MainWindow._controller.EseguiQuery(query);
            // The grid is reloaded first so it shows the saved row, then the edit controls are
            // cleared for the next field.
            leggicampi();
            resettacampi();
        }

        private void bCancella_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The culture is assigned to the current thread, and ShortDatePattern is then set on
            // that same object, so the dd/MM/yyyy pattern applies to it.
            var culture = new CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;      // Questo influenza DateTime.ToString() predefinito
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            // Captions come from the resource strings, which follow the UI culture just set.
            lAnno.Content = Resource.Anno;
            lGara.Content = Resource.Gara;
            lSpecialità.Content = Resource.Specialità;
            lGiorno.Content = Resource.Giorno;
            lCampoSelezionato.Content = Resource.Campo_Selezionato;
            lOrarioInizio.Content = Resource.Ora_Inizio;
            lDurataSerie.Content = Resource.Durata_Serie__min__;
            lDurataPrimaBatteria.Content = Resource.Durata_Prima_Batteria;
            lDurataTraSerie.Content = Resource.Durata_Tra_Serie;
            bMemorizza.Content = Resource.Memorizza;
            bCancella.Content = Resource.Chiudi;


        }
    }
}
