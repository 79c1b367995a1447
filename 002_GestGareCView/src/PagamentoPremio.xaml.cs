/*
 * Shows the payment summary for one prize receipt and lets the user choose how it is paid.
 * Window_Loaded reads the current fiscal-year row, totals the prizes already paid to the same card
 * holder in that period, and recomputes the withholding for this receipt. It writes imponibile,
 * ritenuta, reintegro and netto into static fields of GP and shows them in a one-row grid.
 * bMemorizza_Click then stores the chosen payment code in GP.modalita and closes the window.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using System.Windows.Controls;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per PagamentoPremio.xaml
    /// </summary>
    public partial class PagamentoPremio : Window
    {
        private GestGareC_Controller.UserController _controller;
        /// <summary>
        /// Anno, Progressivo and Tipo together select the single ricevutepremi row this window
        /// works on.
        /// </summary>
        public String annopremio = "";
        public String progressivopremio = "";
        public String tipopremio = "";
        public PagamentoPremio(String anno, String progressivo, String tipo)
        {
            InitializeComponent();
            annopremio = anno;
            progressivopremio = progressivo;
            tipopremio = tipo;
        }
        public void SetController(GestGareC_Controller.UserController controller)
        {
            _controller = controller;
        }
        private void bMemorizza_Click(object sender, RoutedEventArgs e)
        {
            // Window_Loaded preselects index 0, so this guard only fires if the selection has been
            // cleared.
            if(modalita.SelectedIndex < 0)
            {
                MessageBox.Show("Prego, selezionare la modalità di pagamento");
                return;
            }
            // Maps list position to the stored code: 0 gives "C", 1 gives "B", 2 gives "A"; any
            // further index leaves GP.modalita unchanged.
            switch(modalita.SelectedIndex)
            {
                case 0:
                    GestGareC_View.GP.modalita = "C";
                    break;
                case 1:
                    GestGareC_View.GP.modalita = "B";
                    break;
                case 2:
                    GestGareC_View.GP.modalita = "A";
                    break;
            }
           
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Globalization.CultureInfo cc = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = cc;
            System.Threading.Thread.CurrentThread.CurrentCulture = cc;
            // Forces day/month/year date formatting on the Italian culture just set on this
            // thread.
            cc.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            lModalitàdiPagamento.Header = GestGareC_View.Resources.Resource.Modalità_di_Pagamento;

            tessera_Copy.Content = GestGareC_View.Resources.Resource.Modalità;
            bMemorizza.Content = GestGareC_View.Resources.Resource.Memorizza;

            decimal sommapremi = 0;
            decimal sommaritenute = 0;
            decimal sommaimponibili = 0;
            // recupero soglia imponibile anno fiscale
            String Query = "select Ritenuta,Date_Format(DataInizio, '%Y-%m-%d'),Date_Format(DataFine, '%Y-%m-%d') from gestpremi.annofiscale " +
                    "where DataInizio <= DATE(NOW()) and DataFine >= DATE(NOW()) and Anno = YEAR(NOW())";
            DataTable risultato = MainWindow._controller.EseguiQuery(Query);
            // Column 0 of the fiscal-year row is used as the threshold the yearly total is
            // compared against; if no row matches today, it stays 0.
            decimal perciento = 0;
            if (risultato.Rows.Count > 0)
            {
                perciento = Convert.ToDecimal(risultato.Rows[0][0].ToString().Trim());
            }
            else
            {
                MessageBox.Show("ATTENZIONE -- Impostazioni anno fiscale non impostato. Il cumulo annuo non verrà considerato.");
            }
            // cerco se tiratore ha premi nell'anno in corso
            
            Query = "select * from gestpremi.movimenti a, gestpremi.premi b where a.Anno = b.Anno and a.Progressivo = b.Progressivo and a.Tipo = b.Tipo and " +
                "Annullato = 'N' and b.DataPagamento >= '" +(risultato.Rows.Count > 0?risultato.Rows[0][1].ToString().Trim():DateTime.Now.ToString("yyyy")+"-01-01 ")+"' " +
            "and DataPagamento <= "+(risultato.Rows.Count > 0?"'" + risultato.Rows[0][2].ToString().Trim()+"'":"NOW() ");
            DataTable premigialiquidati = MainWindow._controller.EseguiQuery(Query);
            
            Query = "Select * from gestgaredb.ricevutepremi where Anno = " + annopremio + " and Progressivo = " + progressivopremio + " and Tipo = '" + (tipopremio ?? "").Replace("\\", "\\\\").Replace("'", "''") + "'";
            DataTable premi = MainWindow._controller.EseguiQuery(Query);
            // Assumes the receipt exists: the first row is read without checking the count.
            tiratore.Content = premi.Rows[0]["Cognome"].ToString().Trim() + " " + premi.Rows[0]["Nome"].ToString().Trim();
            tessera.Content = premi.Rows[0]["Tessera"].ToString().Trim();
            // Every receipt ever issued for the same card number, used below to restrict paid
            // movements to this shooter.
            Query = "Select Anno, Progressivo, Tipo, imponibile, imposta,importopremio from ricevutepremi where Tessera = '"+ premi.Rows[0]["Tessera"].ToString().Trim().Replace("\\", "\\\\").Replace("'", "''")+"'";
            DataTable premigia = MainWindow._controller.EseguiQuery(Query);
            // For each paid movement, looks for a receipt of this shooter with equal first three
            // columns; the break stops at the first match, so each movement is added once even if
            // several receipts match.
            for(Int32 k = 0; k < premigialiquidati.Rows.Count; k++)
            {
                for (Int32 ii = 0; ii < premigia.Rows.Count; ii++)
                {
                    if (premigialiquidati.Rows[k][0].ToString().Trim() == premigia.Rows[ii][0].ToString().Trim() && premigialiquidati.Rows[k][1].ToString().Trim() == premigia.Rows[ii][1].ToString().Trim() && premigialiquidati.Rows[k][2].ToString().Trim() == premigia.Rows[ii][2].ToString().Trim())
                    {
                        // Positions 5, 6 and 3 of the joined select * result are read as prize
                        // amount, withheld tax and taxable amount.
                        sommapremi += Convert.ToDecimal(premigialiquidati.Rows[k][5].ToString().Trim());
                        sommaritenute += Convert.ToDecimal(premigialiquidati.Rows[k][6].ToString().Trim());
                        sommaimponibili += Convert.ToDecimal(premigialiquidati.Rows[k][3].ToString().Trim());
                        break;
                    }
                }
            }
            decimal imponibilecorrente = Convert.ToDecimal(premi.Rows[0]["Imponibile"].ToString().Trim());
            decimal ritenutacorrente = Convert.ToDecimal(premi.Rows[0]["Imposta"].ToString().Trim());
            // Withholding applies only when prizes already paid plus this taxable amount exceed
            // the threshold; with the threshold at 0 any positive total takes this branch.
            if(sommapremi + imponibilecorrente > perciento)
            {
                // Withholds 20% of the whole yearly total minus what was already withheld, e.g.
                // paid 800, current 300, withheld so far 0: 1100 * 20 / 100 - 0 = 220.
                ritenutacorrente = ((sommapremi + imponibilecorrente) * 20 / 100) - sommaritenute;
                GP.imponibile = imponibilecorrente;
                GP.ritenuta = ritenutacorrente;
                GP.reintegro = Convert.ToDecimal(premi.Rows[0]["Reintegro"].ToString().Trim());
                // Net adds back the receipt's own Imposta before subtracting the recomputed
                // withholding and the reintegro, e.g. ImportoPremio 250, Imposta 50, ritenuta 220,
                // reintegro 10 gives 70.
                GP.netto = Convert.ToDecimal(premi.Rows[0]["ImportoPremio"].ToString().Trim()) + Convert.ToDecimal(premi.Rows[0]["Imposta"].ToString().Trim()) - ritenutacorrente - GP.reintegro;
            }
            else 
            {
                GP.imponibile = imponibilecorrente;
                GP.ritenuta = 0;
                GP.reintegro = Convert.ToDecimal(premi.Rows[0]["Reintegro"].ToString().Trim());
                // Here ritenutacorrente still equals the receipt's Imposta, so net is
                // ImportoPremio + Imposta - reintegro.
                GP.netto = Convert.ToDecimal(premi.Rows[0]["ImportoPremio"].ToString().Trim()) + ritenutacorrente - GP.reintegro;
            }

            DataTable riepilogopremi = new DataTable();
            riepilogopremi.Columns.Add("Importo Premio");
            riepilogopremi.Columns.Add("Ritenuta");
            riepilogopremi.Columns.Add("Reintegro");
            riepilogopremi.Columns.Add("Netto a pagare");
            DataRow riga = riepilogopremi.NewRow();
            // The "Importo Premio" column shows the taxable amount, not ImportoPremio.
            riga[0] = GP.imponibile;
            riga[1] = GP.ritenuta;
            riga[2] = GP.reintegro;
            riga[3] = GP.netto;
            riepilogopremi.Rows.Add(riga);
            dgRiepilogo.ItemsSource = riepilogopremi.DefaultView;
            modalita.SelectedIndex = 0;
        }
    }
}
