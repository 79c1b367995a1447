using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

using System.IO;
using GestGareC_Model;
using System.Windows.Interop;
using System.Media;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using System.Data.Common;
using MailKit.Net.Smtp;

using GestGareC_Controller;

using System.Net.Mail;
using System.Net.Sockets;
using GestGareC_Model.Model;

using System.Windows.Media.Media3D;
namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Stampe.xaml
    /// </summary>
    public partial class Stampe : System.Windows.Controls.Page
    {
        /// <summary>
        /// This prints the officials' sheets for the selected day. It writes one StampeTestata
        /// header and then one stamperiga row per field in the field list, in list order.
        /// </summary>
        private void bStampaUfficiali_Click(object sender, RoutedEventArgs e)
        {
            if (cGiornoUfficiali.SelectedIndex >= 0)
            {
                string tipoStampa;
                tipoStampa = MainWindow.glo.tipoStampa;
                string sql;
                sql= "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values " +
                        "('STAMPA UFFICIALI','ufficialidigara')";
           
                bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                // The new header id is taken as the highest id in the table. That is only the row
                // just inserted if no other insert happens in between.
                DataTable last_id = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                for (int z = 0; z < cCampoUfficiali.Items.Count; z++)
                {
                    // The day is the part of the combo text before the first '-'.
                    string giorno = cGiornoUfficiali.Items[cGiornoUfficiali.SelectedIndex].ToString().Split('-')[0].ToString().Trim();
                    string campofisico = cCampoUfficiali.Items[z].ToString().Trim();
                    // Row layout: year|competition|field|each official name|coordinator|.
                    string nomi_ufficiali = MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString() + "|" + campofisico + "|";

                    sql = "Select * from gestgaredb.ufficialigara where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Giorno = '" + EscapeSqlText(giorno) + "' and campo = '" + EscapeSqlText(campofisico) + "' order by Progre";
                    DataTable ufficial = MainWindow._controller.EseguiQuery(sql);
                    if (ufficial.Rows.Count != 0)
                    {
                        for (int t = 0; t < ufficial.Rows.Count; t++)
                        {
                            nomi_ufficiali += ufficial.Rows[t]["Nome"].ToString().Trim() + "|";
                        }
                    }
                    else
                    {

                        // When no officials are stored, 4 empty slots keep the coordinator at the
                        // same position.
                        for (int t = 0; t < 4; t++)
                        {
                            nomi_ufficiali += "|";
                        }
                    }
                    nomi_ufficiali += tCoordinatore.Text + "|";
                    // Backslashes and quotes are escaped in the same way as EscapeSqlText.
                    sql = "insert into gestgaredb.stamperiga values (" + last_id.Rows[0][0].ToString().Trim() + " , " + z.ToString() + ", '" + nomi_ufficiali.Replace("\\", "\\\\").Replace("'", "\\'") + "')";
                    xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                }
                //Lanciare Stampa
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                string ggstampe = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                p.StartInfo.FileName = ggstampe;
                // The argument is Base64 of "id|layout|logo|||printType". Landscape is chosen when
                // orientation index 1 is selected.
                byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(last_id.Rows[0][0].ToString().Trim() + "|" + 
                    (cOrientamentoUfficiali.SelectedIndex == 1 ? "ufficialidigaraorizzontale" : "ufficialidigara")  + "|" + logo + "|||" + tipoStampa);

                p.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);

                p.Start();
            }
            else
            {
                MessageBox.Show("Selezionare giorno e Campo");
            }
        }

        /// <summary>
        /// This refills up to four officials for the selected day and field. Any rows beyond the
        /// fourth are ignored. The boxes are cleared first so stale names are not left when nothing
        /// is found.
        /// </summary>
        private void cGiornoUfficiali_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tUfficiale4.Text = "";
            tUfficiale1.Text = "";
            tUfficiale2.Text = "";
            tUfficiale3.Text = "";
            if (cGiornoUfficiali.SelectedIndex >= 0)
            {
                if (cCampoUfficiali.SelectedIndex >= 0)
                {
                    string giorno = cGiornoUfficiali.Items[cGiornoUfficiali.SelectedIndex].ToString().Split('-')[0].ToString().Trim();
                    string campofisico = cCampoUfficiali.Items[cCampoUfficiali.SelectedIndex].ToString().Trim();
                    string sql = "Select * from gestgaredb.ufficialigara where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Giorno = '" + EscapeSqlText(giorno) + "' and campo = '" + EscapeSqlText(campofisico) + "' order by Progre";
                    DataTable ufficial = MainWindow._controller.EseguiQuery(sql);
                    if (ufficial.Rows.Count > 0)
                    {
                        for (int i = 0; i < ufficial.Rows.Count; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    {
                                        tUfficiale1.Text = ufficial.Rows[i]["Nome"].ToString().Trim();
                                        break;
                                    }

                                case 1:
                                    {
                                        tUfficiale2.Text = ufficial.Rows[i]["Nome"].ToString().Trim();
                                        break;
                                    }

                                case 2:
                                    {
                                        tUfficiale3.Text = ufficial.Rows[i]["Nome"].ToString().Trim();
                                        break;
                                    }

                                case 3:
                                    {
                                        tUfficiale4.Text = ufficial.Rows[i]["Nome"].ToString().Trim();
                                        break;
                                    }

                            }
                        }
                    }
                }
            }
        }
      
        private void rbSerE2_Checked(object sender, RoutedEventArgs e)
        {
            MainWindow.glo.tipoStampa = "EXC";
        }

        /// <summary>
        /// This still records the header with the officials' description and function. The print
        /// tool is told "moduloiscrizioni" through the argument, together with year and
        /// competition, and no rows are written.
        /// </summary>
        private void bStampaModuloIscritti_Click(object sender, RoutedEventArgs e)
        {
            string sql = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values " +
                                    "('STAMPA UFFICIALI','ufficialidigara')";

            bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
            DataTable last_id = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
            //Lanciare Stampa
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            string ggstampe = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            p.StartInfo.FileName = ggstampe;
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(last_id.Rows[0][0].ToString().Trim() + "|moduloiscrizioni|" + MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString() + "|" + logo + "|||");
            p.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
            p.Start();
        }

        /// <summary>
        /// This builds the start-list JSON: one entry per day between Data_Inizio and Data_Fine
        /// that has at least one battery. Only the alphabetically first Serie of that day is used.
        /// The JSON is written to a file and replaces the single odt_json row for this year and
        /// competition.
        /// </summary>
        private void bStartListFormEl_Click(object sender, RoutedEventArgs e)
        {
            string sql = "SELECT Data_Inizio, Data_fine FROM gestgaredb.programma where anno = "
                + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString();
            DataTable dati = MainWindow._controller.EseguiQuery(sql);
            if (dati.Rows.Count > 0)
            {
                DateTime from = Convert.ToDateTime(dati.Rows[0]["Data_Inizio"]);
                DateTime to = Convert.ToDateTime(dati.Rows[0]["Data_Fine"]);
                OdtApi od = new OdtApi()
                {
                    competitionCode = MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString(),
                    so = new System.Collections.Generic.List<So>()
                };

                // Both ends of the range are included.
                for (DateTime day = from; day <= to; day = day.AddDays(1))
                {
                    string yyyyMMdd = day.ToString("yyyy-MM-dd");


                    sql = "select Serie from gestgaredb.batterie where Data = '"
                        + yyyyMMdd + "' and Anno = " + MainWindow.glo.anno.ToString()
                        + " and gara = " + MainWindow.glo.gara.ToString() + "  order by serie limit 0,1";

                    DataTable serie = MainWindow._controller.EseguiQuery(sql);
                    // Days with no batteries produce no entry.
                    if (serie.Rows.Count == 0)
                    {
                        continue;
                    }

                    // crea uno so solo
                    sql = "select Data,CampoFisico,a.Squadra,Posizione,bibNumber,Cognome_Nome,Batteria, Tessera " +
                        "from gestgaredb.batterie a, gestgaredb.batterie_posizione b, gestgaredb.iscrizioni c where \r\n" +
                        "                    a.id = b.idbatteria and b.progressivo = c.progressivo and b.reiscrizione = c.reiscrizione and\r\n" +
                        "                    a.anno = c.anno and a.gara = c.gara" +
                        " and Data = '" + yyyyMMdd + "' and a.anno = " + MainWindow.glo.anno.ToString() + " and a.gara = " + MainWindow.glo.gara.ToString() +
                        " and Serie = '" + EscapeSqlText(serie.Rows[0][0]?.ToString() ?? "") + "'";
                    List<So> so = new System.Collections.Generic.List<So>() {
                        new So(){ day = yyyyMMdd, detail = new System.Collections.Generic.List<Detail>()}
                    };
                    var dt_day = MainWindow._controller.EseguiQuery(sql);
                    for (int i = 0; i < dt_day.Rows.Count; i++)
                    {
                        // Columns are read by position from the select list: 1 field, 2 squad, 3
                        // position, 4 bib number, 6 battery. The battery gets a "B" prefix.
                        so[0].detail.Add(new Detail() { field = dt_day.Rows[i][1].ToString().Trim(), squad = dt_day.Rows[i][2].ToString().Trim(), post = dt_day.Rows[i][3].ToString().Trim(), bibNumber = dt_day.Rows[i][4].ToString().Trim(), code = dt_day.Rows[i]["Tessera"].ToString().Trim(), battery = "B" + dt_day.Rows[i][6].ToString().Trim() });
                    }
                    od.so.AddRange(so);
                }

                string json = MainWindow._controller.json_odt(od);
                MainWindow._controller.WriteToFileJson(json, MainWindow.glo.anno, MainWindow.glo.gara);
                // The old row is deleted before the insert, so there is at most one JSON row per
                // year and competition.
                string sql2 = "delete from gestgaredb.odt_json where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString();
                MainWindow._controller.EseguiQueryGenerica(sql2);
                sql2 = "insert into gestgaredb.odt_json values (" + MainWindow.glo.anno.ToString()
                    + ", " + MainWindow.glo.gara.ToString()
                    + ", '" + MainWindow._controller.Safe(json) + "')";
                MainWindow._controller.EseguiQueryGenerica(sql2);
            }
        }

        /// <summary>
        /// This turns the firing-order grid into numbered stamperiga rows, page by page, runs the
        /// print tool in PDF mode, waits for the PDF, and then opens the send dialog.
        /// </summary>
        private void bInviaAiTiratori_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult returnBox =
                MessageBox.Show("Sei sicuro di voler procedere all'invio del PDF ordine di tiro ai tiratori?", "ATTENZIONE", MessageBoxButton.YesNo);
                if (returnBox == MessageBoxResult.No)
                    return;
                string tipoStampa = MainWindow.glo.tipoStampa;
                string sql = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values" +
                    "('Iscritti Servizio','" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + "-ODT')";
                bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                DataTable last_id = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                //Lanciare Stampa
                double pages = odt.Columns.Count / 5;
                // Integer division happens before the cast: columns / 5 gives the number of
                // fields, and a page holds 4 fields in vertical mode or 6 in horizontal. For
                // example, 22 columns give 4 fields, and 4 / 4 is exactly 1 page.
                pages = ((double)(odt.Columns.Count / 5)) / (double)(cbModoStampaODT.SelectedIndex <= 0 ? 4 : 6);
                // If there is at least one field, pages is forced up to 1. Otherwise a fraction
                // such as 2/6 would give a page count of zero.
                if (pages < 1 && (odt.Columns.Count / 5) != 0)
                {
                    pages = 1;
                }
                // This rounds a fractional page count up to the next whole page.
                if (Convert.ToInt32(pages) != pages)
                    pages = Math.Ceiling(pages);
                pages = Convert.ToInt32(pages);
                int count_riga = 0;
                int start = 0;
                for (int q = 0; q < pages; q++)
                {
                    int conta_30 = 0;
                    string batterie_id = "";
                    int start2 = start;
                    // The exclusive column bound for this page is 4 or 6 fields of 5 columns each,
                    // starting from start2.
                    int stop = start2 + (cbModoStampaODT.SelectedIndex <= 0 ? 4 : 6) * 5;
                    int last = 0;
                    // The header row carries text like "x CPF …" in the second column of each
                    // field. Split(' ')[1] takes the second word and throws if that cell has no
                    // space.
                    for (int campo = start2; campo < odt.Columns.Count && campo < stop; campo += 5)
                    {
                        DataRowView header = (DataRowView)odt.Items[0];
                        string cp_data = header.Row.ItemArray[campo + 1].ToString().Trim();
                        string cpf = cp_data.Split(' ')[1];
                        batterie_id += cpf + "-";
                        last = campo;
                    }
                    int contaDettagli = 0;
                    // The grid is read in blocks of 9 rows per squad: a first row holding the
                    // squad name, a battery row, and the competitor rows that follow.
                    for (int riga = 2; riga < odt.Items.Count; riga += (9))
                    {
                        // The inner bound stops 2 rows short of the end because the detail row is
                        // read at stop_size_dinamic + 2.
                        for (int stop_size_dinamic = riga; stop_size_dinamic < (riga + 2 + 5) && stop_size_dinamic < odt.Items.Count - 2; stop_size_dinamic++)
                        {
                            try
                            {
                                string detail = "";
                                string detail2 = "";
                                detail += MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                                DataRowView udettaglio = (DataRowView)odt.Items[stop_size_dinamic + 2];
                                DataRowView rbattery = (DataRowView)odt.Items[riga + 1];
                                detail += batterie_id + "|";
                                detail2 = detail;
                                contaDettagli++;
                                Console.WriteLine("I = " + contaDettagli.ToString());
                                if (contaDettagli == 21)
                                {
                                    Console.WriteLine("Passo da qui");
                                }

                                // In horizontal mode, every 24th printed row is skipped and only
                                // counts toward count_riga, which leaves a gap in the row
                                // numbering.
                                if ((cbModoStampaODT.SelectedIndex <= 0 || (((count_riga + 1) % 24 != 0 && cbModoStampaODT.SelectedIndex == 1))))
                                {
                                    for (int campo = start2; campo < odt.Columns.Count && campo < stop; campo += 5)
                                    {
                                        DataRowView header = (DataRowView)odt.Items[0];
                                        string cp_data = header.Row.ItemArray[campo + 1].ToString().Trim();
                                        string cpf = cp_data.Split(' ')[1];


                                        DataRowView prima_riga = (DataRowView)odt.Items[riga];
                                        string nome_prima_riga = prima_riga.Row.ItemArray[campo + 1].ToString().Trim();
                                        string squadra_fisica = "";
                                        if (nome_prima_riga.Trim() != "")
                                            squadra_fisica = nome_prima_riga.Split(' ')[2];


                                        string posizione = udettaglio.Row.ItemArray[campo + 1].ToString().Trim();
                                        string tiratore = udettaglio.Row.ItemArray[campo + 2].ToString().Trim();
                                        string anno_societa = MainWindow.glo.GiochiMediterraneo ? (udettaglio.Row.ItemArray[campo + 3].ToString().Trim() + "-" + udettaglio.Row.ItemArray[campo + 4].ToString().Trim()) :
                                            (udettaglio.Row.ItemArray[campo + 3].ToString().Trim() + udettaglio.Row.ItemArray[campo + 4].ToString().Trim());

                                        // When both parts are empty in the Mediterranean format,
                                        // only the "-" separator remains, so the value is blanked.
                                        if (anno_societa.Trim() == "-") anno_societa = "";
                                        string tessera = "";
                                        if (rbattery.Row.ItemArray[campo + 3].ToString().Trim() != "")
                                            tessera = rbattery.Row.ItemArray[campo + 3].ToString().Trim().Split('.')[1];

                                        // Only the first row of each block also emits a header
                                        // line with the squad and battery labels, stored just
                                        // before the competitor line.
                                        if (stop_size_dinamic == riga)
                                        {
                                            // The labels switch between English and Italian
                                            // depending on GiochiMediterraneo. A label is added
                                            // only when the value it labels is present.
                                            detail2 = detail2 + "||" + (squadra_fisica != "" ? (MainWindow.glo.GiochiMediterraneo ? "Squad " : "Squadra ") : "") + squadra_fisica + " |" + (tessera != "" ? (MainWindow.glo.GiochiMediterraneo ? "R." : "S.") : "") + tessera + "||";
                                        }
                                        detail = detail + squadra_fisica + "|" + posizione + "|" + tiratore + "|" + anno_societa + "|" + tessera + "|";
                                    }
                                    count_riga++;
                                    if (count_riga == 125)
                                    {
                                        Console.Write("passo da qui");
                                    }
                                    conta_30++;
                                    if (stop_size_dinamic == riga)
                                    {
                                        // The header line takes the current count_riga, and the
                                        // counter then advances so that the detail line gets the
                                        // next sequence number.
                                        sql = " insert into gestgaredb.stamperiga values (" + last_id.Rows[0][0].ToString().Trim() + " , " + count_riga.ToString() + " , '" + EscapeSqlText(detail2) + "')";
                                        xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                                        count_riga++;
                                    }
                                    sql = " insert into gestgaredb.stamperiga values (" + last_id.Rows[0][0].ToString().Trim() + " , " + count_riga.ToString() + " , '" + EscapeSqlText(detail) + "')";
                                    xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                                }
                                else
                                {
                                    count_riga++;
                                }
                                // After 35 lines in vertical mode or 20 in horizontal mode,
                                // padding rows are written. Only vertical mode actually inserts
                                // the 4 blank rows.
                                int up_side_limit = cbModoStampaODT.SelectedIndex <= 0 ? 35 : 20;
                                if (conta_30 >= up_side_limit)
                                {

                                    if (cbModoStampaODT.SelectedIndex <= 0)
                                    {
                                        for (int ix = 0; ix < 4; ix++)
                                        {
                                            string detail_bis = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                                            detail_bis += batterie_id + "|";
                                            // The blank-row width is computed from q * 5, not from
                                            // start2, so on later pages the number of empty
                                            // "|||||" groups can differ from the fields printed.
                                            for (int campo = q * 5; campo < odt.Columns.Count && campo < q * 5 + (cbModoStampaODT.SelectedIndex <= 0 ? 4 : 6) * 5; campo += 5)
                                            {
                                                detail_bis += "|||||";
                                            }
                                            sql = " insert into gestgaredb.stamperiga values (" + last_id.Rows[0][0].ToString().Trim() + " , " + count_riga.ToString() + " , '" + EscapeSqlText(detail_bis) + "')";
                                            xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                                            count_riga++;
                                        }
                                    }
                                    conta_30 = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                    // The next page resumes at the field after the last one handled on this page.
                    start = last;
                    start += 5;
                }


                // Any previous PDF is removed so that the busy-wait below only ends once the print
                // tool has written a new file.
                if (File.Exists(@"C:/GestGare25/PDF/" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + "-ODT.pdf"))
                {
                    File.Delete("C:/GestGare25/PDF/" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + "-ODT.pdf");
                }
                //Lanciare Stampa
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                string ggstampe = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                p.StartInfo.FileName = ggstampe;
                // The tool receives one Base64 argument, a UTF-8 string split by '|': header id,
                // layout, logo, PDFT output mode, and the selected day. There is a space before
                // the logo.
                byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(last_id.Rows[0][0].ToString().Trim() + "|" + (cbModoStampaODT.SelectedIndex <= 0 ? (MainWindow.glo.GiochiMediterraneo ? "odtverticalemed" : "odtverticale") : "odtorizzontale") + "| " + logo + "||PDFT|" + cGiornoODT.Text);

                p.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
                p.Start();
                // This spins on the UI thread until the PDF appears. If the tool fails and writes
                // nothing, the loop never ends and the window freezes.
                do
                {
                } while (!File.Exists(@"C:/GestGare25/PDF/" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + "-ODT.pdf"));

                PDFTiratori abc = new PDFTiratori("S", @"C:/GestGare25/PDF/" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + "-ODT.pdf");
                abc.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
       
        /// <summary>
        /// This queues one row per entry, ordered by name, under a single header. It then runs the
        /// timetable print and waits for the tool to exit before hiding the notice.
        /// </summary>
        private async void bStampaTBTiratore_Click(object sender, RoutedEventArgs e)
        {
            DoEvents();
            AvvisoAttenderePregoGrazieNonCeDiCheMaFiguratiFaiPure.Visibility = Visibility.Visible;
            DoEvents();

            string tipoStampa = MainWindow.glo.tipoStampa;
            string sql = "Select Progressivo, Reiscrizione from gestgaredb.iscrizioni where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " order by Cognome_Nome";
            DataTable t1 = MainWindow._controller.EseguiQuery(sql);

            
                sql = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values" +
                    "('Iscritti Servizio','" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + "-ODT')";
                bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                DataTable last_id = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
            
            for (int i = 0; i < t1.Rows.Count; i++)
            {
                sql = " insert into gestgaredb.stamperiga values (" + last_id.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" + 
                    MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString() + "|" + t1.Rows[i][0].ToString() + "|" + t1.Rows[i][1].ToString() +  "')";
                xbool = MainWindow._controller.EseguiQueryGenerica(sql);
             }

                //Lanciare Stampa
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                string ggstampe = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                p.StartInfo.FileName = ggstampe;
                byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(last_id.Rows[0][0].ToString().Trim() + "|timetabletiratore|" + logo + "|||" + tipoStampa);

                p.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
                p.EnableRaisingEvents = true;

                var tcs = new TaskCompletionSource<bool>();
                p.Exited += (s, args) => tcs.TrySetResult(true);
                p.Start();
                // If the tool ends before Exited is hooked up, the event can be missed. This check
                // stops the await from hanging in that case.
                if (p.HasExited)
                    tcs.TrySetResult(true);

                await tcs.Task;
            

            AvvisoAttenderePregoGrazieNonCeDiCheMaFiguratiFaiPure.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Unlike the print, every entry gets its own header and its own PDF run, one after
        /// another. Each run is awaited so the tool never runs twice at once.
        /// </summary>
        private async void bInviaTimeTableTiratoriPerEmail_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult returnBox =
            MessageBox.Show("Sei sicuro di voler procedere all'invio del PDF TimeTable ai tiratori?", "ATTENZIONE", MessageBoxButton.YesNo);
            if (returnBox == MessageBoxResult.No)
                return;
            DoEvents();
            AvvisoAttenderePregoGrazieNonCeDiCheMaFiguratiFaiPure.Visibility = Visibility.Visible;
            DoEvents();
            string sql = "Select Progressivo, Reiscrizione from gestgaredb.iscrizioni where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString();
            DataTable t1 = MainWindow._controller.EseguiQuery(sql);

            string tipoStampa = MainWindow.glo.tipoStampa;
            for (int i = 0; i < t1.Rows.Count; i++)
            {
                sql = "insert into gestgaredb.stampetestata (Descrizione,TipoFunzione) values" +
                    "('Iscritti Servizio','" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + "-TTT')";
                bool xbool = MainWindow._controller.EseguiQueryGenerica(sql);
                DataTable last_id = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                // The row index i continues across separate headers, so each header's only row
                // carries the entry's overall position rather than 0.
                sql = " insert into gestgaredb.stamperiga values (" + last_id.Rows[0][0].ToString().Trim() + " , " + i.ToString() + " , '" +
                    MainWindow.glo.anno.ToString() + "|" + MainWindow.glo.gara.ToString() + "|" + t1.Rows[i][0].ToString() + "|" + t1.Rows[i][1].ToString() + "')";
                xbool = MainWindow._controller.EseguiQueryGenerica(sql);

                //Lanciare Stampa
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                string ggstampe = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                p.StartInfo.FileName = ggstampe;
                byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(last_id.Rows[0][0].ToString().Trim() + "|timetabletiratore|" + logo + "||PDFT");

                p.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
                p.EnableRaisingEvents = true;

                var tcs = new TaskCompletionSource<bool>();
                p.Exited += (s, args) => tcs.TrySetResult(true);
                p.Start();
                if (p.HasExited)
                    tcs.TrySetResult(true);

                await tcs.Task;
            }
            AvvisoAttenderePregoGrazieNonCeDiCheMaFiguratiFaiPure.Visibility = Visibility.Hidden;

            PDFTiratori abc = new PDFTiratori("M", String.Empty);
            abc.ShowDialog();
        }

#if DOPPIONE // stesso metodo compilato in Stampe.OrdineDiTiro.cs
        /// <summary>
        /// Backslashes are doubled first and then quotes are backslash-escaped, for string literals
        /// that use backslash escapes. Reversing the order would double the backslashes added for
        /// quotes. A null value throws.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
#endif
    }
}
