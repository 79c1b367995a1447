/*
 * A WPF page for editing, per machine, the right and left degrees and the height stored in
 * tabschemi for one speciality and one schema number. Changing the speciality reloads the schema
 * list through LeggiSchema. Picking a schema queries its rows into the risultati grid. Picking the
 * trailing "add new" entry asks for a number, refuses one already used, and inserts zeroed rows
 * for a fixed machine range. Saving walks the grid rows and, for each machine, deletes and then
 * re-writes its row. Every data call goes through the static MainWindow._controller.
 */
using GestGareC_Controller;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Schemi.xaml
    /// </summary>
    public partial class Schemi : Page, Interface1
    {
        /// <summary>
        /// Assigned by SetController; the handlers below reach data through MainWindow._controller
        /// instead.
        /// </summary>
        private UserController _controller;

        public Schemi()
        {
            InitializeComponent();
        }

        public void SetController(UserController controller)
        {
            _controller = controller;
        }


        /// <summary>
        /// Each grid row is handled on its own, so a failure on one machine does not stop the
        /// others from being saved.
        /// </summary>
        private void bMemorizza_Click(object sender, RoutedEventArgs e)
        {
            bool tuttoOk = true;
            for (int x=0; x< risultati.Items.Count; x++)
            {
                var dr = ((System.Data.DataRowView)risultati.Items[x]);
                // The grid columns follow the select order used to load it: Macchina, Gradi
                // Destra, Gradi Sinistra, Altezza, so indices 0 to 3 depend on that query.
                string macc = dr.Row.ItemArray[0].ToString().Trim();

                System.Data.DataTable distabschemi = new System.Data.DataTable();
                distabschemi.Columns.Add("Specialita", typeof(string));
                distabschemi.Columns.Add("Schema", typeof(int));
                distabschemi.Columns.Add("Macchina", typeof(int));
                System.Data.DataRow dramanual2 = distabschemi.NewRow();

                // The speciality code is the text between the first ':' and the next '-', trimmed;
                // an item reading "X:FO-Y" yields "FO". An item without ':' throws here.
                dramanual2[0] = cSpecialita.SelectedItem.ToString().Trim().Split(':')[1].Split('-')[0].Trim();
                dramanual2[1] = cSchema.SelectedItem.ToString().Trim();
                dramanual2[2] = macc;
                distabschemi.Rows.Add(dramanual2);

                // The three key values go to EseguiDeleteGenerico before the full row is written
                // below; a false return only clears tuttoOk.
                bool res = MainWindow._controller.EseguiDeleteGenerico("tabschemi", distabschemi);
                if (!res) tuttoOk = false;


                System.Data.DataTable ptabschemi = new System.Data.DataTable();
                ptabschemi.Columns.Add("Specialita", typeof(string));
                ptabschemi.Columns.Add("Schema", typeof(int));
                ptabschemi.Columns.Add("Macchina", typeof(int));
                ptabschemi.Columns.Add("Gradi_Destra", typeof(int));
                ptabschemi.Columns.Add("Gradi_Sinistra", typeof(int));
                ptabschemi.Columns.Add("Altezza", typeof(double));
                
                System.Data.DataRow dramanual = ptabschemi.NewRow();

                dramanual[0] = cSpecialita.SelectedItem.ToString().Trim().Split(':')[1].Split('-')[0].Trim();
                dramanual[1] = cSchema.SelectedItem.ToString().Trim();
                dramanual[2] = macc;
                // A cell that is not an integer throws FormatException and ends the loop, leaving
                // the machines before it already saved.
                dramanual[3] = Convert.ToInt32(dr.Row.ItemArray[1].ToString().Trim());
                dramanual[4] = Convert.ToInt32(dr.Row.ItemArray[2].ToString().Trim());
                dramanual[5] = Convert.ToDouble(dr.Row.ItemArray[3].ToString().Trim());
                
                ptabschemi.Rows.Add(dramanual);

                res = MainWindow._controller.EseguiUpdateGenerico("tabschemi", ptabschemi);
                if (!res) tuttoOk = false;
                
            }
            // The confirmation is shown only when every returned flag reports success.
            if (tuttoOk)
                MessageBox.Show("Salvataggio completato");
            else
                MessageBox.Show("Salvataggio non riuscito per una o più macchine");
        }

        private void cTabella_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The grid is emptied first so rows of the previous speciality are not shown against
            // the new schema list.
            risultati.ItemsSource = null;
            popolaschemi();
        }

        private void popolaschemi()
        {
            // Clearing can raise cSchema_SelectionChanged while the list is empty, which that
            // handler returns from at once.
            cSchema.Items.Clear();
            System.Data.DataTable dt = MainWindow._controller.LeggiSchema(cSpecialita.Items[cSpecialita.SelectedIndex].ToString().Trim().Split(':')[1].Split('-')[0].Trim());
            for(int s =0; s<dt.Rows.Count;s++)
            {
                cSchema.Items.Add(dt.Rows[s][0].ToString().Trim());
            }
            // This sentinel stays last and is matched by exact text in cSchema_SelectionChanged.
            cSchema.Items.Add("... oppure aggiungi nuovo schema");
        }

        private void cSchema_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cSchema.Items.Count == 0) return;
            string spec = cSpecialita.Items[cSpecialita.SelectedIndex].ToString().Trim().Split(':')[1].Split('-')[0].Trim();
            string schema = "";
            if(cSchema.SelectedItem.ToString().Trim()== "... oppure aggiungi nuovo schema")
            {
                // Reset first so that closing the dialog without input leaves an empty value and
                // the handler returns.
                InputBoxDialog.risultato = "";
                InputBoxDialog d = new InputBoxDialog("Inserisci il numero schema", "int");
                d.ShowDialog();
                if (InputBoxDialog.risultato.Trim() == "") return;

                int numeroSchema;
                // Non-numeric input also ends the handler, so the number is never placed in the
                // SQL text unchecked.
                if (!int.TryParse(InputBoxDialog.risultato.Trim(), out numeroSchema)) return;
                schema = numeroSchema.ToString();

                string mycommand = "select Macchina, Gradi_Destra 'Gradi Destra', Gradi_Sinistra 'Gradi Sinistra',Altezza from tabschemi where Specialita = '" + spec + "' and `Schema` = " + schema + " order by Macchina";

                System.Data.DataTable dtverifica = MainWindow._controller.EseguiQuery(mycommand);
                // Any existing row for this speciality and number means the schema is taken.
                if(dtverifica.Rows.Count>0)
                {
                    MessageBox.Show("Schema già utilizzato");
                    return;
                }

                int min=0;
                int max = 0;
                // FO gets machines 1 to 15, FU 1 to 5, DT 7 to 9; any other code leaves min and
                // max at 0, so the loop below runs once for machine 0.
                switch(spec)
                {
                    case "FO":
                        min = 1;
                        max = 15;
                        break;
                    case "FU":
                        min = 1;
                        max = 5;
                        break;
                    case "DT":
                        min = 7;
                        max = 9;
                        break;
                }

                for (int mm = min; mm <= max; mm++)
                {
                    System.Data.DataTable ptabschemi = new System.Data.DataTable();
                    ptabschemi.Columns.Add("Specialita", typeof(string));
                    ptabschemi.Columns.Add("Schema", typeof(int));
                    ptabschemi.Columns.Add("Macchina", typeof(int));
                    ptabschemi.Columns.Add("Gradi_Destra", typeof(int));
                    ptabschemi.Columns.Add("Gradi_Sinistra", typeof(int));
                    ptabschemi.Columns.Add("Altezza", typeof(double));

                    System.Data.DataRow dramanual = ptabschemi.NewRow();

                    dramanual[0] = spec;
                    // Each new machine starts with zero degrees and zero height.
                    dramanual[1] = Convert.ToInt32(InputBoxDialog.risultato);
                    dramanual[2] = mm;
                    dramanual[3] = 0;
                    dramanual[4] = 0;
                    dramanual[5] = 0;
                    ptabschemi.Rows.Add(dramanual);

                    bool res = MainWindow._controller.EseguiUpdateGenerico("tabschemi", ptabschemi);
                }

                cSchema.Items.Add(InputBoxDialog.risultato);
                // Selecting the new entry raises this handler again, and that call takes the else
                // branch and loads the zeroed rows; this call then runs the query below as well.
                cSchema.SelectedIndex = cSchema.Items.Count - 1;
            }
            else
            {
                schema = cSchema.Items[cSchema.SelectedIndex].ToString().Trim();
            }
            // Column order and aliases here set the ItemArray indices that bMemorizza_Click reads.
            string mycommand2 = "select Macchina, Gradi_Destra 'Gradi Destra', Gradi_Sinistra 'Gradi Sinistra',Altezza from tabschemi where Specialita = '" + spec + "' and `Schema` = " + schema + " order by Macchina";
            System.Data.DataTable dt = MainWindow._controller.EseguiQuery(mycommand2);

            risultati.ItemsSource = dt.DefaultView;
            // Macchina is part of the row key used on save, so it is not editable.
            risultati.Columns[0].IsReadOnly = true;
        }

        private void cSchema_DropDownClosed(object sender, EventArgs e)
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The Italian culture governs number parsing on save and the label texts read from the
            // resources.
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            // The pattern is changed on the same instance already assigned to the thread, so it
            // takes effect.
            cultureInfo.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            lSpecialità.Content = GestGareC_View.Resources.Resource.Specialità;
            lSchema.Content = GestGareC_View.Resources.Resource.Schema;
            bMemorizza.Content = GestGareC_View.Resources.Resource.Memorizza;
        }
    }
}
