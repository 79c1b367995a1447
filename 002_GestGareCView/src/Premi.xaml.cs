/*
 * Shows the prize groups of the competition held in MainWindow.glo (anno, gara), lists each
 * group's winners, and produces prize prints and receipts. Page_Loaded localizes the labels,
 * checks through LeggiGara that the competition exists, and fills cGruppo. Picking a group shows
 * its winners in dgPremi, using _08_premi or _08_premiPriorita according to
 * programma.SequenzaCampiClass. The two print buttons write a header row to stampetestata and
 * pipe-delimited lines to stamperiga, then start the executable named in gestgarecstampe.ini with
 * a Base64 argument. bRicevute writes receipt rows to ricevutepremi, and all four buttons refuse
 * to run while MainWindow.calcolo_premi_in_corso is set.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GestGareC_Controller;


namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Premi.xaml
    /// </summary>
    public partial class Premi : Page
    {
        private UserController _controller;
        public Premi()
        {
            InitializeComponent();

        }
        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal. Null becomes "". Backslashes are doubled
        /// before quotes are escaped; in the other order, the backslash added before each quote
        /// would be doubled as well. Example: O'Neil becomes O\'Neil, and a\b becomes a\\b.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null) return "";
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow returns null when the page has no window or the window is not a
            // MainWindow, so the ?. call just skips the reset.
            var parentWindow = Window.GetWindow(this) as MainWindow;
            parentWindow?.RipristinaTipoStampa();
           
            // The same CultureInfo object is assigned to the thread and then edited, so the
            // dd/MM/yyyy pattern set below applies to the thread. Italian culture also makes
            // decimals format and parse with a comma, which bRicevute relies on when it converts
            // amounts.
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            lAnno1.Content = GestGareC_View.Resources.Resource.Anno;
            lGara1.Content = GestGareC_View.Resources.Resource.Gara;
            lSpecialita1.Content = GestGareC_View.Resources.Resource.Specialità;

            TabPremi.Header = GestGareC_View.Resources.Resource.Premi;
            TabMenùStampa.Header = GestGareC_View.Resources.Resource.Menù_Stampa;
            TabRicevute.Header = GestGareC_View.Resources.Resource.Ricevute;

            lPremio1.Content = GestGareC_View.Resources.Resource.Premio;
            bStampaSingoloPremio.Content = GestGareC_View.Resources.Resource.Premio;
            bStampaListaPremi.Content = GestGareC_View.Resources.Resource.Lista_Premi;

            bRicevute.Content = GestGareC_View.Resources.Resource.Genera;
            bStampaRicevutePremi.Content = GestGareC_View.Resources.Resource.Stampa_Ricevute;

            // The year and competition come from the static MainWindow.glo and are not chosen on
            // this page.
            lGara.Content = MainWindow.glo.gara;
            lAnno.Content = MainWindow.glo.anno;
            // LeggiGara fills all six tables by ref, but only d0 is read here.
            DataTable d0 = new DataTable();
            DataTable d1 = new DataTable();
            DataTable d2 = new DataTable();
            DataTable d3 = new DataTable();
            DataTable d3bis = new DataTable();
            DataTable d4 = new DataTable();
            // When the competition is missing the message is shown and the group combo stays
            // empty, so the other handlers have no selection to work with.
            bool ris = MainWindow._controller.LeggiGara(MainWindow.glo.anno, MainWindow.glo.gara, ref d0, ref d1, ref d2, ref d3, ref d3bis, ref d4);
            if (!ris)
            {
                MessageBox.Show("La gara non esiste in archivio");
                return;
            }
            // Assumes d0 has at least one row whenever LeggiGara returns true. The Specialita code
            // is turned into its description by _90D01_desSpe.
            lSpecialita.Content = MainWindow._controller._90D01_desSpe(d0.Rows[0]["Specialita"].ToString());
            popolaclassifiche();
        }

        /// <summary>
        /// Fills cGruppo with one item per prize group, ordered by Riservato then Gruppo. The item
        /// text "Gruppo - Descrizione" (e.g. "3 - Assoluti") is parsed back by splitting on '-', so
        /// the group number must stay before the first dash. Items are appended without clearing
        /// the combo first.
        /// </summary>
        private void popolaclassifiche()
        {
            
            string cmd = "Select Gruppo, Descrizione FROM gestgaredb.premi where Anno = " + MainWindow.glo.anno.ToString() + " and " +
                "Gara = " + MainWindow.glo.gara.ToString() + " order by Riservato, Gruppo";
            DataTable d = MainWindow._controller.EseguiQuery(cmd);
            for (int i = 0; i < d.Rows.Count; i++)
            {
                cGruppo.Items.Add(d.Rows[i][0].ToString().Trim() + " - " + d.Rows[i][1].ToString().Trim());
            }
        }

        /// <summary>
        /// Shows the winners of the selected group in dgPremi. Any exception is caught and shown,
        /// for example when programma has no row for this competition or SelectedIndex is -1 so
        /// Items[-1] throws.
        /// </summary>
        private void cGruppo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataTable d0 = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where " +
                    "Anno = "  + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
                DataTable d = new DataTable();
                DataTable d1 = new DataTable();
                // A SequenzaCampiClass of "0" selects the plain ranking (_08_premi); any other
                // value selects _08_premiPriorita. Both take the group number parsed from the text
                // before the first '-', e.g. "3 - Assoluti" gives 3.
                if (d0.Rows[0][0].ToString().Trim() == "0")
                {
                    d = MainWindow._controller._08_premi(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()));
                    // A null result leaves the grid showing whatever it bound before.
                    if (d == null) return;
                }
                else
                {
                    d = MainWindow._controller._08_premiPriorita(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()));
                    if (d == null) return;
                }
                dgPremi.ItemsSource = d.DefaultView;
            }
            catch (Exception q)
            {
                MessageBox.Show(q.Message);
            }
        }

        /// <summary>
        /// Prints the winners of the selected group. It builds the same ranking as
        /// cGruppo_SelectionChanged but has no try/catch, so a missing programma row throws here.
        /// </summary>
        private void bStampaSingoloPremio_Click(object sender, RoutedEventArgs e)
        {

            if (MainWindow.calcolo_premi_in_corso)
            {
                MessageBox.Show("Calcolo premi riservati in corso, riprovare tra qualche minuto");
                return;
            }
            string tipoStampa = MainWindow.glo.tipoStampa;
            if (cGruppo.SelectedIndex < 0)
            {
                MessageBox.Show("Selezionare il premio da stampare");
                return;
            }
            DataTable d0 = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where " +
                    "Anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
            DataTable d = new DataTable();
            DataTable d1 = new DataTable();
            // Same choice between _08_premi and _08_premiPriorita as in cGruppo_SelectionChanged.
            if (d0.Rows[0][0].ToString().Trim() == "0")
            {
                d = MainWindow._controller._08_premi(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()));
            }
            else
            {
                d = MainWindow._controller._08_premiPriorita(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim()));
            }
            if (d == null) return;
            string gruppo = cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[0].Trim();
            // Takes only the text between the first and second dash, so "3 - Under-21" gives
            // "Under" as the description.
            string descrizione = cGruppo.Items[cGruppo.SelectedIndex].ToString().Trim().Split('-')[1].Trim();
            
            // The result of this insert is overwritten by the row inserts below and is not
            // checked.
            string cmd = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA PREMI','listapremi')";
            bool ris = MainWindow._controller.EseguiQueryGenerica(cmd);
            
            // The row with the highest id is taken as the header just inserted; the later row
            // inserts and the launcher argument all use this id.
            cmd = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable idTestataNuova = MainWindow._controller.EseguiQuery(cmd);
            // Each winner becomes one 13-field line:
            // anno|gara|gruppo|descrizione|Posizione|Nominativo|Pettorale|Categoria|Qualifica|Risultato|Importo
            // Lordo|Reintegro|Importo Netto|. Pipes inside values are replaced by spaces so the
            // field count stays fixed.
            for (int i = 0; i < d.Rows.Count; i++)
            {
                string a = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                a = a + gruppo + "|" + descrizione.Replace("|", " ") + "|";
                a = a + d.Rows[i]["Posizione"].ToString().Trim().Replace("|", " ") + "|";
                a = a + d.Rows[i]["Nominativo"].ToString().Trim().Replace("|", " ") + "|";
                a = a + d.Rows[i]["Pettorale"].ToString().Trim().Replace("|", " ") + "|";
                a = a + d.Rows[i]["Categoria"].ToString().Trim().Replace("|", " ") + "|";
                a = a + d.Rows[i]["Qualifica"].ToString().Trim().Replace("|", " ") + "|";
                a = a + d.Rows[i]["Risultato"].ToString().Trim().Replace("|", " ") + "|";
                a = a + d.Rows[i]["Importo Lordo"].ToString().Trim().Replace("|", " ") + "|";
                a = a + d.Rows[i]["Reintegro"].ToString().Trim().Replace("|", " ") + "|";
                a = a + d.Rows[i]["Importo Netto"].ToString().Trim().Replace("|", " ") + "|";
                // The loop index i is the line number under the header. On the first failed insert
                // the handler stops, and the lines already written stay in stamperiga with no
                // launcher started.
                ris = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + idTestataNuova.Rows[0][0].ToString() + ", " + i.ToString() + ", '" + EscapeSql(a) + "')");
                if (!ris)
                {
                    MessageBox.Show("Errore nella generazione della stampa");
                    return;
                }
            }
            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            // Path in the [Generale] section of gestgarecstampe.ini is the program to run, and
            // Logo is passed through to it.
            string filePath = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            pro.StartInfo.FileName = filePath;
            // The argument is the UTF-8 text "id|listapremi|logo||tipoStampa" with an empty fourth
            // field, encoded in Base64. Example: header 57, logo x.png and type A give
            // "57|listapremi|x.png||A" before encoding.
            var toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(idTestataNuova.Rows[0][0].ToString().Trim() + "|listapremi|" +logo +"||" +tipoStampa);
            pro.StartInfo.Arguments = System.Convert.ToBase64String(toEncodeAsBytes);
            pro.Start();
        }

        /// <summary>
        /// Prints every prize group under a single header. Groups are read in Tipo, Gruppo order,
        /// which differs from the Riservato, Gruppo order of the combo.
        /// </summary>
        private void bStampaListaPremi_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.calcolo_premi_in_corso)
            {
                MessageBox.Show("Calcolo premi riservati in corso, riprovare tra qualche minuto");
                return;
            }

            string tipoStampa = MainWindow.glo.tipoStampa;
            
            string cmd = "Select Gruppo, Descrizione FROM gestgaredb.premi where Anno = " + MainWindow.glo.anno.ToString() + " and " +
                "Gara = " + MainWindow.glo.gara.ToString() + " order by Tipo, Gruppo";
            DataTable d = MainWindow._controller.EseguiQuery(cmd);
            
            cmd = "insert into gestgaredb.stampetestata (Descrizione, TipoFunzione) values ('STAMPA PREMI','listapremi')";
            bool ris = MainWindow._controller.EseguiQueryGenerica(cmd);
            
            cmd = "select id from gestgaredb.stampetestata order by id desc limit 0,1;";
            DataTable idTestataNuova = MainWindow._controller.EseguiQuery(cmd);
            int id = 0;
            for (int i=0; i<d.Rows.Count; i++)
            {
                // SequenzaCampiClass is re-read for each group but has the same value every time,
                // so all groups use the same ranking function.
                DataTable d0 = MainWindow._controller.EseguiQuery("select SequenzaCampiClass from programma where " +
                    "Anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString());
                DataTable d1 = new DataTable();
                DataTable d2 = new DataTable();
                if (d0.Rows[0][0].ToString().Trim() == "0")
                {
                    d1 = MainWindow._controller._08_premi(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(d.Rows[i]["Gruppo"].ToString().Trim()));
                }
                else
                {
                    d1 = MainWindow._controller._08_premiPriorita(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(d.Rows[i]["Gruppo"].ToString().Trim()));
                }
                // Groups for which the ranking function returns null contribute no lines and do
                // not advance id.
                if (d1 == null) continue;
                string gruppo = d.Rows[i]["Gruppo"].ToString().Trim();
                string descrizione = d.Rows[i]["Descrizione"].ToString().Trim();
                // Lines use the same 13-field layout as bStampaSingoloPremio_Click.
                for (int j=0; j<d1.Rows.Count; j++)
                {
                    string a = MainWindow.glo.anno.ToString().Trim() + "|" + MainWindow.glo.gara.ToString().Trim() + "|";
                    a = a + gruppo + "|" + descrizione.Replace("|", " ") + "|";
                    a = a + d1.Rows[j]["Posizione"].ToString().Trim().Replace("|", " ") + "|";
                    a = a + d1.Rows[j]["Nominativo"].ToString().Trim().Replace("|", " ") + "|";
                    a = a + d1.Rows[j]["Pettorale"].ToString().Trim().Replace("|", " ") + "|";
                    a = a + d1.Rows[j]["Categoria"].ToString().Trim().Replace("|", " ") + "|";
                    a = a + d1.Rows[j]["Qualifica"].ToString().Trim().Replace("|", " ") + "|";
                    a = a + d1.Rows[j]["Risultato"].ToString().Trim().Replace("|", " ") + "|";
                    a = a + d1.Rows[j]["Importo Lordo"].ToString().Trim().Replace("|", " ") + "|";
                    a = a + d1.Rows[j]["Reintegro"].ToString().Trim().Replace("|", " ") + "|";
                    a = a + d1.Rows[j]["Importo Netto"].ToString().Trim().Replace("|", " ") + "|";
                    ris = MainWindow._controller.EseguiQueryGenerica("insert into gestgaredb.stamperiga values (" + idTestataNuova.Rows[0][0].ToString() + ", " + id.ToString() + ", '" + EscapeSql(a) + "')");
                    if (!ris)
                    {
                        MessageBox.Show("Errore nella generazione della stampa");
                        return;
                    }
                    // Advanced only after a successful insert; a failure returns before this
                    // point.
                    id = id + 1;
                }
            }
            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            string filePath = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
            pro.StartInfo.FileName = filePath;
            // Same argument layout as the single-group print, carrying the shared header id.
            var toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(idTestataNuova.Rows[0][0].ToString().Trim() + "|listapremi|" + logo + "||"+tipoStampa);
            pro.StartInfo.Arguments = System.Convert.ToBase64String(toEncodeAsBytes);
            pro.Start();
        }

        /// <summary>
        /// Generates receipt rows in ricevutepremi, one per winner of each consolidated prize
        /// group. It runs per group in three steps: optionally delete existing receipts, check the
        /// winners' registry data, then insert the missing receipts.
        /// </summary>
        private void bRicevute_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.calcolo_premi_in_corso)
            {
                MessageBox.Show("Calcolo premi riservati in corso, riprovare tra qualche minuto");
                return;
            }

            // The flagfinegara value read here is not used later in the method.
            string cmd = "select flagfinegara from gestgaredb.programma where Anno =  " + MainWindow.glo.anno.ToString() + " and " +
                "gara = " + MainWindow.glo.gara.ToString();
            DataTable d = MainWindow._controller.EseguiQuery(cmd);
            
            // Keeps only prizes whose most recent premi_consuntivati row by dataora has Operazione
            // 'C'. A prize with no such rows yields NULL from the subquery and is excluded.
            cmd = "Select * from gestgaredb.premi a where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and " +
            " (select Operazione from gestgaredb.premi_consuntivati b where b.idpremio = a.id order by dataora desc limit 0,1) = 'C' ";
            DataTable d2 = MainWindow._controller.EseguiQuery(cmd);
            if (d2.Rows.Count==0)
            {
                MessageBox.Show("E' necessario consuntivare i premi prima di procedere alla generazione delle ricevute");
                return;
            }

            // The loop runs once per qualifying prize row and uses that row's Gruppo.
            for (int k=0; k<d2.Rows.Count; k++)
            {
                cmd = "SELECT * FROM gestgaredb.ricevutepremi where AnnoGara = " +
                        MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + d2.Rows[k]["Gruppo"].ToString().Trim();
                DataTable resr = MainWindow._controller.EseguiQuery(cmd);
                // Existing receipts for the group lead to a possible deletion before regeneration.
                if (resr.Rows.Count > 0)
                {
                    // verifica se esiste il db gestpremi
                    cmd = "SELECT SCHEMA_NAME\r\n" +
                        "                    FROM INFORMATION_SCHEMA.SCHEMATA\r\n" +
                        "                    WHERE SCHEMA_NAME = 'gestpremi'; ";
                    // The query returns one row when the gestpremi schema exists and none
                    // otherwise.
                    DataTable d3 = MainWindow._controller.EseguiQuery(cmd);
                    if (d3.Rows.Count != 0) // db gestpremi esiste
                    {
                        // Joins this group's receipts to gestpremi.premi on Anno, Progressivo and
                        // Tipo. When any match, nothing is deleted and no question is asked, so
                        // the receipts stay and the query at 309 then finds no group to generate.
                        cmd = "SELECT * FROM gestgaredb.ricevutepremi a, gestpremi.premi b where\r\n" +
                            "                        a.Anno = b.Anno and a.Progressivo = b.Progressivo and a.Tipo = b.Tipo and \r\n" +
                            "                        a.AnnoGara = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + d2.Rows[k]["Gruppo"].ToString().Trim();
                        DataTable resr3 = MainWindow._controller.EseguiQuery(cmd);
                        if (resr3.Rows.Count == 0)
                        {

                            MessageBoxResult result = MessageBox.Show("Sei sicuro di voler cancellare le ricevute premi del Gruppo "+ d2.Rows[k]["Gruppo"].ToString().Trim()+" presenti e procedere alla loro nuova generazione?",
                        "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                            // Cancel skips the rest of this group, including generation, and moves
                            // to the next group.
                            if (result == MessageBoxResult.Cancel) continue;
                            cmd = "delete from gestgaredb.ricevutepremi where AnnoGara = " +
                            MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + d2.Rows[k]["Gruppo"].ToString().Trim(); ;
                            MainWindow._controller.EseguiQueryGenerica(cmd);
                            MessageBox.Show("Ricevute premi cancellate!");
                        }
                    }
                    else // db gestpremi non esiste, nessun controllo su gestpremi
                    {
                        // Without gestpremi, existing receipts are deleted after confirmation with
                        // no further check; the delete is limited to this group.
                        MessageBoxResult result = MessageBox.Show("Sei sicuro di voler cancellare tutte le ricevute premi presenti e procedere alla loro nuova generazione?",
                    "Conferma", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Cancel) continue;
                        cmd = "delete from gestgaredb.ricevutepremi where AnnoGara = " +
                        MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and Gruppo = " + d2.Rows[k]["Gruppo"].ToString().Trim(); ;
                        MainWindow._controller.EseguiQueryGenerica(cmd);
                        MessageBox.Show("Ricevute premi cancellate!");
                    }
                }
                // Returns the group only if no ricevutepremi row remains for it. Receipts that
                // were kept therefore block regeneration, while deleted ones let it proceed.
                cmd = "Select Gruppo, Descrizione FROM gestgaredb.premi a where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and " +
                    "Gruppo = " + d2.Rows[k]["Gruppo"].ToString().Trim() + "  and not exists (select * from gestgaredb.ricevutepremi b where "
                    + " AnnoGara = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " and b.Gruppo = a.gruppo limit 0,1) order by Tipo, Gruppo";

                DataTable d1 = MainWindow._controller.EseguiQuery(cmd);
                bool ris = true;
                for (int i = 0; i < d1.Rows.Count; i++)
                {
                    // Validation pass. This one and the insert pass both always use _08_premi,
                    // whatever SequenzaCampiClass holds.
                    DataTable d0 = MainWindow._controller._08_premi(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(d1.Rows[i]["Gruppo"].ToString().Trim()));
                    if (d0 == null) continue;
                    for (int j = 0; j < d0.Rows.Count; j++)
                    {
                        // The winner's registration is found by Progressivo and Reiscrizione from
                        // the ranking row; a winner with no registration is not checked further.
                        DataTable d5 = MainWindow._controller.EseguiQuery("select * from gestgaredb.iscrizioni where Anno = " +
                            MainWindow.glo.anno.ToString()
                            + " and Gara = " + MainWindow.glo.gara.ToString() + " and Progressivo = " + d0.Rows[j]["Progressivo"].ToString()
                            + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString());
                        if (d5.Rows.Count > 0)
                        {
                            if (d5.Rows[0]["Tessera"].ToString().Trim() != "")
                            {
                                DataTable dd = MainWindow._controller.EseguiQuery("select * from gestgaredb.anagrafica where Tessera = '" + EscapeSql(d5.Rows[0]["Tessera"].ToString().Trim()) + "'");
                                // A Tessera missing from anagrafica opens the Anagrafica dialog
                                // modally for that Tessera.
                                if (dd.Rows.Count == 0)
                                {
                                    Anagrafica dg = new Anagrafica(d5.Rows[0]["Tessera"].ToString().Trim());
                                    dg.ShowDialog();
                                }
                                else
                                {
                                    // A record with a blank Cognome, Nome, DataNascita or
                                    // CodiceFiscale also opens the dialog. Generation below runs
                                    // whether or not the dialog completed the record.
                                    if (dd.Rows[0]["Cognome"].ToString().Trim() == "" || dd.Rows[0]["Nome"].ToString().Trim() == "" || dd.Rows[0]["DataNascita"].ToString().Trim() == "" || dd.Rows[0]["CodiceFiscale"].ToString().Trim() == "")
                                    {
                                        ris = true;
                                        Anagrafica dg = new Anagrafica(d5.Rows[0]["Tessera"].ToString().Trim());
                                        dg.ShowDialog();
                                    }
                                }
                            }
                            else
                            {
                                // A registration without Tessera stops the whole handler, while
                                // groups handled in earlier iterations keep the receipts already
                                // inserted.
                                MessageBox.Show("Impossibile generare la ricevuta premio per il tiratore " + d5.Rows[0]["Cognome_Nome"].ToString().Trim());
                                return;
                            }
                        }
                    }
                }

                // aggiornamento ricevutepremi
                for (int i = 0; i < d1.Rows.Count; i++)
                {
                    DataTable d0 = MainWindow._controller._08_premi(MainWindow.glo.anno, MainWindow.glo.gara, Convert.ToInt32(d1.Rows[i]["Gruppo"].ToString().Trim()));
                    if (d0 == null) continue;
                    for (int j = 0; j < d0.Rows.Count; j++)
                    {
                        // Looks for a receipt for this competition, group and Tessera, with the
                        // Tessera resolved from iscrizioni by Progressivo and Reiscrizione. A
                        // match means the winner already has a receipt.
                        cmd = "select * from gestgaredb.ricevutepremi where AnnoGara = " +
                            MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString()
                            +
                            " and Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                            "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ") and \r\n" +
                            "                    Gruppo = " + d0.Rows[j]["Gruppo"].ToString().Trim();
                        DataTable d6 = MainWindow._controller.EseguiQuery(cmd);
                        if (d6.Rows.Count == 0)
                        {
                            // The receipt number is the highest Progressivo of type 'S' for the
                            // current calendar year plus one, or 1 if there is none. Example: last
                            // number 41 gives 42, and the count restarts each year.
                            int id = 1;
                            cmd = "select Progressivo from ricevutepremi where Anno =  YEAR(NOW()) and Tipo = 'S' order by Progressivo desc limit 0,1";
                            DataTable d1d = MainWindow._controller.EseguiQuery(cmd);
                            if (d1d.Rows.Count > 0)
                            {
                                id = Convert.ToInt32(d1d.Rows[0][0].ToString().Trim()) + 1;
                            }

                            // Nominativo is split on spaces. The last token becomes the first
                            // name, and the earlier tokens are joined with no separator as the
                            // surname. "ROSSI MARIO" gives ROSSI and MARIO; "DE LUCA ANNA" gives
                            // DELUCA and ANNA; a single word leaves the surname empty. Both parts
                            // go through _controller.Safe before being embedded.
                            string NomeTiratore = MainWindow._controller.Safe(d0.Rows[j]["Nominativo"].ToString().Trim().Split(' ')[d0.Rows[j]["Nominativo"].ToString().Trim().Split(' ').Length - 1]);
                            string CognomeTiratore = "";
                            for (int m = 0; m < d0.Rows[j]["Nominativo"].ToString().Trim().Split(' ').Length - 1; m++)
                            {
                                CognomeTiratore = CognomeTiratore + d0.Rows[j]["Nominativo"].ToString().Trim().Split(' ')[m];
                            }
                            CognomeTiratore = MainWindow._controller.Safe(CognomeTiratore);

                            // The insert has no column list, so values must follow the table's
                            // column order. They are: receipt year, number and type 'S',
                            // timestamp, competition, company data from impostazioni, the winner's
                            // name, and Tessera and anagrafica fields via subqueries. These are
                            // followed by specialita, start date, Denominazione1, the amounts from
                            // ranking columns 7, 5, their difference and 6, group, group
                            // description, Progressivo and Reiscrizione.
                            cmd = "insert into gestgaredb.ricevutepremi values \r\n" +
                        "                    (YEAR(NOW()), " + id.ToString() + " , 'S', NOW(), " + MainWindow.glo.anno.ToString() + " , \r\n" +
                        "                    " + MainWindow.glo.gara.ToString() + " , (Select Codice_Societa from gestgaredb.impostazioni  ) , \r\n" +
                        "                    (Select Nome1 from gestgaredb.impostazioni) , (Select Indirizzo from gestgaredb.impostazioni  ), \r\n" +
                        "                    (Select Cap from gestgaredb.impostazioni  ), (Select Localita from gestgaredb.impostazioni  ),\r\n" +
                        "                    (Select Provincia from gestgaredb.impostazioni  ), (Select Nazionalita from gestgaredb.impostazioni  ),\r\n" +
                        "                    (Select CodiceFiscale from gestgaredb.impostazioni  ), '" + CognomeTiratore + "', '" + NomeTiratore + "', \r\n" +
                        "                    (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ") , \r\n" +
                        "                    (Select TipoTessera from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select DATE(DataNascita) from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select ComuneNascita from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select ProvinciaNascita from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select ComuneResidenza from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select IndirizzoResidenza from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select Presso from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select ProvinciaResidenza from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select Nazionalita from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select CAP from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select CodiceFiscale from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select Email from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select Telefono from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select Cellulare from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    (Select IBAN from gestgaredb.anagrafica where Tessera = (Select Tessera from gestgaredb.iscrizioni where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    and Progressivo = " + d0.Rows[j]["Progressivo"].ToString().Trim() + " and Reiscrizione = " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")),\r\n" +
                        "                    '" + EscapeSql(MainWindow.glo.specialita) + "' , '" + MainWindow.glo.dataInizio.ToString("yyyy-MM-dd") + "' , \r\n" +
                        "                    (Select Denominazione1 from gestgaredb.programma where Anno = " + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString() + " \r\n" +
                        "                    ) , 0,\r\n" +
                        "                    '" + d0.Rows[j]["Reiscrizione"].ToString().Trim() + "', '', ''," + d0.Rows[j][7].ToString().Trim().Replace(",", ".") + ", \r\n" +
                        "                    " + d0.Rows[j][5].ToString().Trim().Replace(",", ".") + ", " + (Convert.ToDecimal(d0.Rows[j][5].ToString().Trim()) - Convert.ToDecimal(d0.Rows[j][7].ToString().Trim())).ToString().Replace(",", ".") + " ,\r\n" +
                        "                    0, " + d0.Rows[j][6].ToString().Trim().Replace(",", ".") + " , " + d0.Rows[j]["Gruppo"].ToString().Trim().Replace(",", ".") + ", '" + MainWindow._controller.Safe(d0.Rows[j]["DesGruppo"].ToString().Trim().Replace("'", "\\'")) + "', \r\n" +
                        "                    " + d0.Rows[j]["Progressivo"].ToString().Trim() + " , " + d0.Rows[j]["Reiscrizione"].ToString().Trim() + ")";
                            // A failed insert shows the command text and processing moves on to
                            // the next winner.
                            bool ris2 = MainWindow._controller.EseguiQueryGenerica(cmd);
                            if (!ris2)
                            {
                                MessageBox.Show("ERrore" + cmd);
                            }
                        }
                        else
                        {
                            // A winner who already has a receipt for this group gets a message
                            // instead of a new row.
                            MessageBox.Show("Premio già generato per il tiratore " + d0.Rows[j]["Nominativo"].ToString().Trim());
                        }
                    }
                }
            }
            // Shown after all groups, even when some inserts failed.
            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Starts the receipt printout for the current competition. Any exception is shown in a
        /// message box.
        /// </summary>
        private void bStampaRicevutePremi_Click(object sender, RoutedEventArgs e)
        {

            if (MainWindow.calcolo_premi_in_corso)
            {
                MessageBox.Show("Calcolo premi riservati in corso, riprovare tra qualche minuto");
                return;
            }

            string tipoStampa = MainWindow.glo.tipoStampa;
            
            try
            {
                int width = 800;
                int height = 600;
                // The firme folder under the application directory is created if missing.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\firme\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\firme\\");
                }
                // Any existing anno-gara.jpg is deleted and replaced by a blank white 800x600
                // JPEG, so each print starts from a blank image.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\firme\\" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + ".jpg"))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + "\\firme\\" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + ".jpg");
                }
                using (var bmp = new System.Drawing.Bitmap(width, height))
                {
                    using (var g = System.Drawing.Graphics.FromImage(bmp))
                    {
                        g.Clear(System.Drawing.Color.White);
                    }
                    bmp.Save(AppDomain.CurrentDomain.BaseDirectory + "\\firme\\" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + ".jpg",
                        System.Drawing.Imaging.ImageFormat.Jpeg);
                }


                string path = AppDomain.CurrentDomain.BaseDirectory + "\\firme\\";

                // The header stores "anno-gara" as Descrizione; the newest id read right after is
                // taken as this header.
                string cmd = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('" + MainWindow.glo.anno.ToString() + "-" + MainWindow.glo.gara.ToString() + "','ricevutagestpremi')";
                bool ris = MainWindow._controller.EseguiQueryGenerica(cmd);
                DataTable d = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");
                System.Diagnostics.Process pro = new System.Diagnostics.Process();
                string filePath = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
                string logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");
                pro.StartInfo.FileName = filePath;
                // The argument is the UTF-8 text "id|ricevutapremi|logo|path|tipoStampa" in
                // Base64, where path is the firme folder ending in a backslash.
                var toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(d.Rows[0][0].ToString().Trim() + "|ricevutapremi|" + logo + "|" + path+"|"+tipoStampa);
                pro.StartInfo.Arguments = System.Convert.ToBase64String(toEncodeAsBytes);
                pro.Start();
                // Shown as soon as the process has started; the method does not wait for the
                // printing program to finish.
                MessageBox.Show("Elaborazione completata");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
