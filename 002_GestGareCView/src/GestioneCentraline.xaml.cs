/*
 * Code-behind for a WPF page that picks which field-control unit mode is in use (codes EL, BA, EP,
 * or none), stores that choice and the unit parameters in IMPOSTAZIONI_INTERFACCE, starts and
 * stops the unit, and shows per-field battery status in dgCampi. All data goes through
 * MainWindow._controller. Queries load the settings and the grid, grid edits are read back through
 * ConvertDataGridToDataTable and written as UPDATE statements, and QueryEP reads results from a
 * remote server whose address comes from text boxes. MainWindow.glo is the shared state, holding
 * the mode code, campiImpianto, campiCentralina and the active/working flags. Page_Loaded must run
 * first: it builds the indicator controls, loads campiImpianto and wires the timers the other
 * methods restart.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using GestGareC_Controller;
using GestGareC_View.Properties;
using GestGareC_View.Resources;
using GestGareC_Model;

using System.Windows.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Linq;
using System.Windows.Documents;


namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for GestioneCentraline.xaml
    /// </summary>
    public partial class GestioneCentraline : Page
    {
        public DB _database;
        /// <summary>
        /// Windows service name that bStop_Click checks with IsServiceRunning and passes to the "sc
        /// stop" command for mode EL.
        /// </summary>
        public string serviceName = "ElfipaService";

        /// <summary>
        /// Taken from MainWindow.glo when the page is constructed; the methods below read and write
        /// MainWindow.glo directly rather than this field.
        /// </summary>
        Glo glo = MainWindow.glo;
        /// <summary>
        /// Sixteen indicator buttons built by creaControlliFunzionalita. Index c stands for field
        /// c+1, so verificaStati colours bCampi[n - 1] for field n.
        /// </summary>
        private Button[] bCampi;
        /// <summary>
        /// Two-character field number labels shown above bCampi, using the same 0-based index.
        /// </summary>
        private Label[] lCampi;
        /// <summary>
        /// Scratch flag overwritten by most methods with TryParse or query results; where it is
        /// read, it is read right after being set in the same method.
        /// </summary>
        bool xBool = true;
        CentralinaElfipa elfipa = new CentralinaElfipa();
        Multipull multipull = new Multipull();
        string[] dgRiga = new string[16];
        private UserController _controller;
        private int elfipaSeriale = 1;
        private int campiImpianto = 1;

        /// <summary>
        /// One-shot 200 ms timer started each time the grid is rebound. Its tick colours the rows
        /// once the DataGrid has had time to generate row containers, then stops itself.
        /// </summary>
        DispatcherTimer TimerColora = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Started by bNuovoGruppo_Click; each 400 ms tick asks the controller for a reading and
        /// shows two values in label1 and label2.
        /// </summary>
        DispatcherTimer Timer1 = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Started in Page_Loaded; every 10 seconds it recolours the field indicators from
        /// MainWindow.glo.campiCentralina.
        /// </summary>
        DispatcherTimer TimerStati = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// TimerEP and TimerEP2 both tick every 100 ms while the live-reading test runs;
        /// bStartTest_Click starts them and bStopTestEP_Click stops them.
        /// </summary>
        DispatcherTimer TimerEP = new System.Windows.Threading.DispatcherTimer();
        DispatcherTimer TimerEP2 = new System.Windows.Threading.DispatcherTimer();

        public GestioneCentraline()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the controller passed in, but every method below calls MainWindow._controller
        /// instead.
        /// </summary>
        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Prepares text for the SQL strings built in this page. It doubles backslashes first and
        /// then apostrophes, so O'Ne\x becomes O''Ne\\x; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null) return "";
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Order matters here. The labels are localised first, then the mode panels are set. The
        /// indicator controls must exist before verificaStati and the hiding loop use bCampi.
        /// leggiParametriElfipa sets MainWindow.glo.campiImpianto, which the grid load and the
        /// hiding loop depend on.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The culture is assigned to the current (UI) thread, so resource lookups and number
            // and date formatting on this page use Italian rules.
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            // Changes the short date pattern on the same CultureInfo object that was just assigned
            // to the thread.
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";


            TabSceltaCentralina.Header = Resource.Scelta_Centralina;
            lMessaggio16.Content = Resource.Messaggio16;
            labelAttiva.Content = Resource.Messaggio17;
            labelAvvio.Content = Resource.Messaggio18;
            labelElfipa.Content = Resource.Messaggio19;
            rbNessuna.Content = Resource.Nessuna_Centralina;
            rbElfipa.Content = Resource.Centralina_ELFIPA;
            rbBallerini.Content = Resource.Centralina_BALLERINI;
            rbEP.Content = Resource.Centralina_MULTIPULL;

            chAvvioAutomaticoInterfaccia.Content = Resource.Start_centralina_all_avvio_del_programma;
            button1.Content = Resource.Test;

            bStart.Content = Resource.AVVIO_ELFIPA;
            bStartBallerini.Content = Resource.AVVIO_BALLERINI;
            bStartEP.Content = Resource.AVVIO_MULTIPULL;

            bStop.Content = Resource.STOP;
            bStopBallerini.Content = Resource.STOP;
            bStopEP.Content = Resource.STOP;

            TabGestione.Header = Resource.Gestione;

            bInvioBatterie.Content = Resource.INVIO_BATTERIE_A_ELFIPA;
            bEsportaVersoEP.Content = Resource.Esporta_Batterie_verso_Multipull;
            bImportaDaEP.Content = Resource.Importa_da_Multipull;

            Messaggio21.Content = Resource.Messaggio21;
            Messaggio22.Content = Resource.Messaggio22;
            modLabel.Content = Resource.Modifica_batteria_per_il_campo;
            modBatteria.Content = Resource.Da_batteria;
            modlBatteria_Copy.Content = Resource.a_batteria;
            modConferma.Content = Resource.Conferma;
            modChiudi.Content = Resource.Chiudi;

            bScriviAbilitazioni.Content = Resource.Memorizza_variazioni_Abilitazioni;
            lFunzionalitàcentraline.Content = Resource.Funzionalità_centraline;

            TabParamentriCentraline.Header = Resource.Parametri_Centraline;
            lPortaseriale.Content = Resource.Porta_seriale;
            lN_campi_impianto.Content = Resource.Numero_campi_impianto;
            lFrequenza_acquisizione.Content = Resource.Frequenza_acquisizione__ms_;
            lvaloreminimo200millisecondi.Content = Resource.valore_minimo_200_millisecondi;
            lFrequenza_aggiorna_batterie.Content = Resource.Frequenza_aggiorna_batterie__secondi_;
            lvaloreminimo10secondi.Content = Resource.valore_minimo_10_secondi;
            
            bScriviParametriElfipa.Content = Resource.Memorizza;
            lFrequenza_acquisizione2.Content = Resource.Frequenza_acquisizione__ms_;
            lvaloreminimo100millisecondi.Content = Resource.valore_minimo_100_millisecondi;

            bScriviParametriElfipa1.Content = Resource.Memorizza;
            lFrequenza_acquisizione3.Content = Resource.Frequenza_acquisizione__ms_;
            lvaloreminimo100millisecondi2.Content = Resource.valore_minimo_100_millisecondi;
            lTime_Out_Consutivazione.Content = Resource.Time_out_Consuntivazione__minuti_;
            bScriviParametriBallerini.Content = Resource.Memorizza;
            button.Content = Resource.Azzera_WatchDog;

            bStartTest.Content = Resource.START_Lettura_real_time;
            LCampo.Content = Resource.Campo;
            lGara.Content = Resource.Gara;
            bStopTestEP.Content = Resource.STOP;
            bImportaDaEP_Copy.Content = Resource.Importa_da_Multipull;

            TabTestLetturaCampi.Header = Resource.Test_Lettura_Campi;
            lDescrizione.Content = Resource.Descrizione;
            lTotaleIscritti.Content = Resource.Totale_Iscritti;
            bLeggiElfipa.Content = Resource.Leggi_Elfipa;
            bSalvaGruppo.Content = Resource.Memorizza;

            // Checks the radio button that matches the stored mode and shows only that mode's
            // panels and buttons.
            _00_CentralinaInUso();

            // Fills the port list with the serial port names present on this machine;
            // leggiParametriElfipa then puts the stored port name into the combo text.
            string[] ports = SerialPort.GetPortNames();
            comboPorteSeriali.ItemsSource = ports;

            creaControlliFunzionalita();

            modifica.Visibility = Visibility.Hidden;

            // The colouring tick is wired here once; _02_leggiBatterieAttuali only starts the
            // timer.
            TimerColora.Tick += new EventHandler(timerColora_Tick);
            TimerColora.Interval = TimeSpan.FromMilliseconds(200);

            // Each of the three readers inserts a default settings row if IMPOSTAZIONI_INTERFACCE
            // is empty.
            leggiParametriElfipa();
            leggiParametriEP();
            leggiParametriBallerini();


            labelElfipa.Visibility = Visibility.Hidden;
            // The stored flag is 1 for on and 0 for off; the checkbox and its label mirror it.
            if (MainWindow.glo.AvvioAutomaticoInterfaccia == 1)
            {
                chAvvioAutomaticoInterfaccia.IsChecked = true;
                labelAvvio.Visibility = Visibility.Visible;
            }
            else
            {
                chAvvioAutomaticoInterfaccia.IsChecked = false;
                labelAvvio.Visibility = Visibility.Hidden;
            }

            // labelAttiva is shown only when a unit was marked active by a start action earlier in
            // the session.
            if (MainWindow.glo.centralinaAttiva)
            {
                labelAttiva.Visibility = Visibility.Visible;
            }
            else
            {
                labelAttiva.Visibility = Visibility.Hidden;
            }

            verificaStati();
            _02_leggiBatterieAttuali();

            TimerStati.Tick += new EventHandler(TimerStati_Tick);
            TimerStati.Interval = TimeSpan.FromSeconds(10);
            TimerStati.Start();


            // Hides the indicators for fields beyond the plant size. For example, with
            // campiImpianto 8 the loop hides indexes 8 to 15, that is fields 9 to 16.
            if (MainWindow.glo.campiImpianto < 16)
            {
                for (int c = MainWindow.glo.campiImpianto; c < 16; c++)
                {
                    bCampi[c].Visibility = Visibility.Hidden;
                    lCampi[c].Visibility = Visibility.Hidden;
                }
            }
            // Runs verificaStati a second time, now that the unused indicators are hidden.
            verificaStati();

        }

        /// <summary>
        /// Builds the sixteen indicator buttons and labels in code and adds them to the
        /// funzionalita panel. Each one starts red, meaning no state, until verificaStati recolours
        /// it.
        /// </summary>
        private void creaControlliFunzionalita()
        {
            bCampi = new Button[16];
            lCampi = new Label[16];

            // Horizontal step in pixels between indicators: the left margin is c times 20, and
            // each label sits 5 pixels left of its button.
            int n = 20;
            string sReplace = "";
            for (int c = 0; c < 16; c++)
            {
                bCampi[c] = new Button
                {
                    Width = 16,
                    Height = 16,
                    Margin = new Thickness(c * n, 16, 18, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                    Name = string.Format("bCCampi_{0}", c),
                    Style = (System.Windows.Style)FindResource("PulsanteDrarilin1"),
                    Tag = c,
                    Background = new SolidColorBrush(Colors.Red),
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                funzionalita.Children.Add(bCampi[c]);

                // Pads the number with two spaces and keeps the last two characters, so every
                // label is two characters wide: c 0 gives " 1", and c 15 gives "16".
                sReplace = "  " + (c + 1).ToString();
                lCampi[c] = new Label
                {
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                    Content = sReplace.Substring((sReplace.Length - 2), 2),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    BorderBrush = Brushes.Black,
                    Margin = new Thickness(c * n - 5, -5, 22, 0),
                    Visibility = Visibility.Visible,
                    Name = string.Format("lNome_{0}", c),

                };
                funzionalita.Children.Add(lCampi[c]);

            }


        }


        /// <summary>
        /// Resets every mode-specific control to hidden, then shows the run and settings panels and
        /// action buttons for the current mode code.
        /// </summary>
        private void _00_CentralinaInUso()
        {

            bStart.Visibility = Visibility.Visible;
            bStop.Visibility = Visibility.Hidden;
            caElfipa.Visibility = Visibility.Hidden;
            caBallerini.Visibility = Visibility.Hidden;
            caEP.Visibility = Visibility.Hidden;

            impoELFIPA.Visibility = Visibility.Hidden;
            impoEP.Visibility = Visibility.Hidden;
            impoBallerini.Visibility = Visibility.Hidden;
            lNomeCentralina.Content = "CENTRALINA NON IMPOSTATA";

            bEsportaVersoEP.Visibility = Visibility.Hidden;
            bImportaDaEP.Visibility = Visibility.Hidden;
            bInvioBatterie.Visibility = Visibility.Hidden;

            // "EL" shows the battery send button, and "EP" shows the export and import buttons.
            // Any other code, including "NO", checks rbNessuna and also hides bStart.
            switch (MainWindow.glo.centralinaInUso)
            {
                case "EL":
                    rbElfipa.IsChecked = true;
                    caElfipa.Visibility = Visibility.Visible;
                
                    impoELFIPA.Visibility = Visibility.Visible;
                    lNomeCentralina.Content = "CENTRALINA ELFIPA";
                    bInvioBatterie.Visibility = Visibility.Visible;
                    break;
                case "BA":
                    rbBallerini.IsChecked = true;
                    caBallerini.Visibility = Visibility.Visible;
                    
                    impoBallerini.Visibility = Visibility.Visible;
                    lNomeCentralina.Content = "CENTRALINA BALLERINI";

                    break;
                case "EP":
                    rbEP.IsChecked = true;
                    caEP.Visibility = Visibility.Visible;

                    impoEP.Visibility = Visibility.Visible;
                    lNomeCentralina.Content = "CENTRALINA MULTIPULL";

                    bEsportaVersoEP.Visibility = Visibility.Visible;
                    bImportaDaEP.Visibility = Visibility.Visible;
                    break;
                default:
                    rbNessuna.IsChecked = true;
                    bStart.Visibility = Visibility.Hidden;
                    bStop.Visibility = Visibility.Hidden;
                    break;

            }





        }
        /// <summary>
        /// Reloads the battery grid whenever the tab whose Tag is "Gestione" becomes selected.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabControl = sender as TabControl;
            try
            {
                if (tabControl != null)
                {
                    var selectedTab = tabControl.SelectedItem as TabItem;
                    // If no TabItem is selected, this line throws inside the try, and the error is
                    // logged through _99_ScriviErrore instead of reaching the user.
                    if (selectedTab.Tag != null)
                    {
                        if (selectedTab.Tag.ToString() == "Gestione")
                        {
                            _02_leggiBatterieAttuali();
                        }

                    }


                }
            }
            catch (Exception ex)
            {
               MainWindow._controller._99_ScriviErrore(MainWindow.glo.idgara, "ComposizioneSquadre", "TabControl_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Starts the 400 ms reading poll shown in label1 and label2.
        /// </summary>
        private void bNuovoGruppo_Click(object sender, RoutedEventArgs e)
        {
            Timer1.Tick += new EventHandler(timer1_Tick);
            Timer1.Interval = TimeSpan.FromMilliseconds(400);
            Timer1.Start();

        }

        private void dgCampi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


        }

        /// <summary>
        /// Handles the edit button in a grid row. The button's DataContext is the row's
        /// DataRowView, and the field, race id and day are copied into the hidden labels lCampo,
        /// lidGara and lGiorno. modConferma_Click later parses those labels.
        /// </summary>
        private void bModifica_Click(object sender, RoutedEventArgs e)
        {

            int x = 0, y = 0, z = 0, w = 0;

            DataTable dt = new DataTable();
            try
            {



                DataRowView row = (DataRowView)((Button)e.Source).DataContext;
                string s = row["Campo"].ToString();

                lCampo.Content = s;
                modLabel.Content = "Modifica batteria per il campo: " + s;
                modBatteria.Content = "Da batteria: " + row["Batteria"].ToString();
                lidGara.Content = row["idGara"].ToString();
                lGiorno.Content = row["giorno"].ToString();

                // Opens the edit panel only when all the reads above succeeded; any failure is
                // swallowed and the panel stays hidden.
                modifica.Visibility = Visibility.Visible;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Flips the SOSPENSIONE flag for the row's field between 0 and 1, then reloads the grid,
        /// which restarts TimerColora so the new state is painted.
        /// </summary>
        private void Sospendi_Click(object sender, RoutedEventArgs e)
        {
            string s;

            DataRowView row = (DataRowView)((Button)e.Source).DataContext;
            string sCampo = row["Campo"].ToString();
            string sCampoSql = SqlText(sCampo);

            // This looks the field up by its CAMPO text, while coloraDgCampi looks it up by
            // CAMPOINT, the grid row index plus 1.
            s = "SELECT SOSPENSIONE FROM ABILITAZIONECAMPI WHERE CAMPO='" + sCampoSql + "'";
            DataTable dt = MainWindow._controller.EseguiQuery(s);
            if (dt.Rows.Count > 0)
            {
                int n = Convert.ToInt32(dt.Rows[0][0]);
                // The flip works because the flag holds 0 or 1: 1 - 0 gives 1, and 1 - 1 gives 0.
                // If no row matches, nothing is written.
                n = 1 - n;
                MainWindow._controller.EseguiQueryGenerica("UPDATE ABILITAZIONECAMPI SET SOSPENSIONE=" + n.ToString() + " WHERE CAMPO='" + sCampoSql + "'");
                _02_leggiBatterieAttuali();

            }
        }


        /// <summary>
        /// Paints the grid rows from ABILITAZIONECAMPI, running one query per row. Rows without a
        /// generated container (for example, scrolled out of a virtualised grid) return null and
        /// are skipped.
        /// </summary>
        private void coloraDgCampi()
        {
            for (int r = 0; r < dgCampi.Items.Count; r++)
            {
                DataGridRow dataGridRow = (DataGridRow)dgCampi.ItemContainerGenerator.ContainerFromIndex(r);
                if (dataGridRow != null)
                {
                    bool b = false;
                    // Column 8 being selected drives the colour of column 2; b is true only when
                    // that cell is selected.
                    DataGridCell cell = GetCell(dataGridRow, 8);

                    if (cell != null)
                    {
                        if (cell.IsSelected)
                            b = true;
                    }

                    // Row r is matched to CAMPOINT r+1, so the grid rows must be in field order,
                    // starting at field 1.
                    string s = "SELECT ABILITATO,SOSPENSIONE FROM ABILITAZIONECAMPI WHERE CAMPOINT=" + (r + 1).ToString();

                    DataTable dt = MainWindow._controller.EseguiQuery(s);
                    if (dt.Rows.Count > 0)
                    {
                        int n = Convert.ToInt32(dt.Rows[0]["ABILITATO"]);
                        int x = Convert.ToInt32(dt.Rows[0]["SOSPENSIONE"]);
                        // When ABILITATO is 0, the whole row is red except column 2, which is red
                        // only when b is true.
                        if (n == 0)
                        {
                            cell = GetCell(dataGridRow, 0);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 0);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 1);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 2);
                            cell.Background = b ? Brushes.Red : Brushes.White;
                            cell = GetCell(dataGridRow, 3);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 4);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 5);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 6);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 7);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 8);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 9);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 10);
                            cell.Background = Brushes.Red;
                            cell = GetCell(dataGridRow, 11);
                            cell.Background = Brushes.Red;

                        }
                        else
                        {
                            // An enabled row is first reset to white, so colours from an earlier
                            // pass do not linger.
                            cell = GetCell(dataGridRow, 0);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 1);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 2);
                            cell.Background = b ? Brushes.Red : Brushes.White;
                            cell = GetCell(dataGridRow, 3);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 4);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 5);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 6);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 7);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 8);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 9);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 10);
                            cell.Background = Brushes.White;
                            cell = GetCell(dataGridRow, 11);
                            cell.Background = Brushes.White;

                            // A suspended field turns every column red except column 2. For
                            // example, with ABILITATO 1, SOSPENSIONE 1 and column 8 not selected,
                            // columns 0, 1 and 3 to 11 are red and column 2 is white.
                            if (x == 1)
                            {
                                cell = GetCell(dataGridRow, 0);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 1);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 3);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 4);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 5);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 6);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 7);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 8);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 9);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 10);
                                cell.Background = Brushes.Red;
                                cell = GetCell(dataGridRow, 11);
                                cell.Background = Brushes.Red;

                            }


                        }


                    }

                }
            }
        }

        /// <summary>
        /// Colours the grid once and then stops, so each rebind gets exactly one pass 200 ms later.
        /// </summary>
        private void timerColora_Tick(object sender, EventArgs e)
        {
            coloraDgCampi();
            TimerColora.Stop();

        }

        /// <summary>
        /// Returns the cell at columnIndex in a generated row, or null if the row is null. If the
        /// row's cells presenter is not in the visual tree yet, it applies the row template and
        /// searches again.
        /// </summary>
        public DataGridCell GetCell(DataGridRow row, int columnIndex)
        {
            if (row == null) return null;
            DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null)
            {
                row.ApplyTemplate();
                presenter = FindVisualChild<DataGridCellsPresenter>(row);
            }
            return presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
        }
        /// <summary>
        /// Searches the visual tree depth-first in child order and returns the first descendant of
        /// type T. It checks each child before that child's subtree, and returns null if nothing
        /// matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent)
            where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T result = child as T;
                if (result != null)
                    return result;

                result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Reads the field number from the row's first column. A non-numeric or zero value does
        /// nothing. Otherwise, after a Yes answer, it queues the field in gestgaredb.svuotacampo;
        /// any error is swallowed.
        /// </summary>
        private void Svuota_Click(object sender, RoutedEventArgs e)
        {
            int n = 0;

            try
            {
                DataRowView row = (DataRowView)((Button)e.Source).DataContext;
                string s = row[0].ToString();
                xBool = int.TryParse(s, out n);
                if (n > 0)
                {
                    MessageBoxResult mb = MessageBox.Show("Vuoi inviare una batteria vuota al campo " + n.ToString() + "?", "Invia batteria vuota", MessageBoxButton.YesNo);
                    if (mb == MessageBoxResult.No) return;
                    string s1 = "Insert into gestgaredb.svuotacampo values (" + n.ToString() + ")";

                    MainWindow._controller.EseguiQuery(s1);



                }
            }
            catch
            {


            }
        }
        /// <summary>
        /// Runs a command through cmd /c with the runas verb, so Windows asks for elevation. It
        /// waits for the command to finish and treats exit code 0 as success. Any exception,
        /// including the user refusing elevation, gives false.
        /// </summary>
        private static bool RunCommand(string command)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c " + command,
                    Verb = "runas",  // Esegui come amministratore
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = true
                };

                Process proc = Process.Start(startInfo);
                proc.WaitForExit();
                return proc.ExitCode == 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns true only when the service exists and reports Running. A missing service throws
        /// on the status read and is reported as false.
        /// </summary>
        private static bool IsServiceRunning(string serviceName)
        {
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                return sc.Status == ServiceControllerStatus.Running;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Matches the name against installed services without regard to case.
        /// </summary>
        private static bool DoesServiceExist(string serviceName)
        {
            return ServiceController.GetServices().Any(s => s.ServiceName.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Ferma un servizio Windows
        /// </summary>
        private static bool StopService(string serviceName)
        {
            // A service that is not in Running state counts as already stopped and returns true.
            // When it is running, it waits up to 10 seconds; a timeout throws and is caught as
            // false.
            try
            {
                ServiceController sc = new ServiceController(serviceName);
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                    return sc.Status == ServiceControllerStatus.Stopped;
                }
                Console.WriteLine("Il servizio '" + serviceName + "' non è in esecuzione.");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore: " + ex.Message);
                return false;
            }
        }

        private static bool StartService(string serviceName)
        {
            // Starts the service only from Stopped or Paused, waiting up to 10 seconds for
            // Running. Any other state, including pending states, returns true without acting.
            try
            {
                ServiceController sc = new ServiceController(serviceName);


                if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.Paused)
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    return sc.Status == ServiceControllerStatus.Running;
                }
                Console.WriteLine("Il servizio '" + serviceName + "' è già in esecuzione.");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// x collects an error message from the start routine. If it stays empty, the unit is
        /// marked active and labelAttiva is shown; otherwise the message is shown and
        /// centralinaFunzionante is cleared.
        /// </summary>
        private void bStart_Click(object sender, RoutedEventArgs e)
        {
            string x = "";

            switch (MainWindow.glo.centralinaInUso)
            {
                case "EL":

                    DataTable dtInterfaccia = MainWindow._controller.EseguiQuery("SELECT * FROM IMPOSTAZIONI_INTERFACCE");

                    string process = "ElfipaCentrale25";
                    // If a process with this name is already running, the unit is marked active
                    // and the method returns at once, without showing labelAttiva.
                    Process[] procs = Process.GetProcessesByName(process);
                    if (procs.Length > 0)
                    {
                        MessageBox.Show("ElfipaCentrale25 è già attivo");
                        MainWindow.glo.centralinaAttiva = true;
                        return;
                    }
                    // The executable is looked for only at this fixed path; if it is missing,
                    // nothing changes.
                    if (!File.Exists("c:\\GestGare25\\ElfipaCentrale25.exe"))
                    {
                        MessageBox.Show("ElfipaCentrale25 non è installato nel pc");

                        return;
                    }
                    Process p = new Process();
                    p.StartInfo.FileName = "c:\\GestGare25\\ElfipaCentrale25.exe";
                    p.StartInfo.UseShellExecute = true;
                    p.Start();

                    labelAttiva.Content = "GESTIONE ELFIPA AVVIATA";
                    MainWindow.glo.centralinaAttiva = true;
                    break;
                // Mode BA starts nothing, but x stays empty, so the code below still marks the
                // unit active.
                case "BA":

                    break;
                case "EP":
                    // The EP start routine reports failure by filling x.
                    multipull.startMultipull(ref x);
                    break;
            }
            if (x != "")
            {
                MessageBox.Show(x);
                MainWindow.glo.centralinaFunzionante = false;
            }
            else
            {
                MainWindow.glo.centralinaAttiva = true;
                labelAttiva.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Copies each grid row's Abil checkbox into ABILITAZIONECAMPI.ABILITATO as 1 or 0. Grid
        /// row n is matched to CAMPOINT n+1, the same mapping coloraDgCampi uses.
        /// </summary>
        private void scriviAbilitazioni()
        {
            DataTable dtCampi = ConvertDataGridToDataTable(dgCampi);
            if (dtCampi.Rows.Count > 0)
            {
                for (int n = 0; n < dtCampi.Rows.Count; n++)
                {
                    xBool = Convert.ToBoolean(dtCampi.Rows[n]["Abil"]);
                    int w = 0;
                    if (xBool) w = 1;

                    string s = "UPDATE ABILITAZIONECAMPI SET ABILITATO=" + w.ToString() + " WHERE CAMPOINT=" + (n + 1).ToString();
                    MainWindow._controller.EseguiQueryGenerica(s);
                }
            }
        }

        /// <summary>
        /// Stops the unit for the current mode. Only the EL branch can return early; every other
        /// path, including modes BA and NO, marks the unit inactive and hides labelAttiva.
        /// </summary>
        private void bStop_Click(object sender, RoutedEventArgs e)
        {
            string x = "";
            switch (MainWindow.glo.centralinaInUso)
            {
                case "EL":

                    // If the service is not running, a message is shown and the active flag is
                    // left as it was.
                    if (!IsServiceRunning(serviceName))
                    {

                        MessageBox.Show("Il servizio non è avviato");
                        return;

                    }
                    // If the elevated "sc stop" fails, the label shows the failure and the method
                    // returns, so centralinaAttiva stays true.
                    if (!RunCommand($"sc stop {serviceName}"))
                    {
                        labelAttiva.Content = "Impossibile stoppare il servizio.";
                        return;
                    }
                    break;
                case "EP":
                    bool yz = true;
                    multipull.stopMultipull(ref yz);
                    break;
                default:
                    break;
            }
            labelAttiva.Content = "Servizio stoppato";
            labelAttiva.Visibility = Visibility.Hidden;
            MainWindow.glo.centralinaAttiva = false;


        }

        /// <summary>
        /// Saves the checkbox state first so ABILITAZIONECAMPI matches the grid. It then sends each
        /// enabled row's battery through the controller on the stored serial port, and stops before
        /// sending if no port is stored.
        /// </summary>
        private void bInvioBatterie_Click(object sender, RoutedEventArgs e)
        {
            string s = "";
            string sPortaSeriale = "";
            string spec = "";
            int yy = 0, n4 = 0, n2 = 0, n3 = 0;

            scriviAbilitazioni();
            DataTable dtPorte = MainWindow._controller.EseguiQuery("SELECT * FROM IMPOSTAZIONI_INTERFACCE");
            if (dtPorte.Rows.Count > 0)
                sPortaSeriale = dtPorte.Rows[0]["ELFIPAPORTASERIALE"].ToString();

            if (sPortaSeriale == "")
            {
                MessageBox.Show("Porta seriale non impostata");
                return;

            }

            DataTable dtCampi = new DataTable();
            dtCampi = ConvertDataGridToDataTable(dgCampi);
            if (dtCampi.Rows.Count > 0)
            {
                for (int n = 0; n < dtCampi.Rows.Count; n++)
                {
                    if (Convert.ToBoolean(dtCampi.Rows[n]["Abil"]))
                    {
                        n4 = 0;
                        n2 = 0;
                        n3 = 0;
                        yy = 0;
                        // Each value falls back to 0 when the cell text is not an integer, because
                        // TryParse sets its output to 0 on failure.
                        xBool = int.TryParse(dtCampi.Rows[n]["Campo"].ToString(), out n4);
                        xBool = int.TryParse(dtCampi.Rows[n]["Batteria"].ToString(), out n2);
                        xBool = int.TryParse(dtCampi.Rows[n]["Gara"].ToString(), out n3);
                        xBool = int.TryParse(dtCampi.Rows[n]["idGara"].ToString(), out yy);

                        spec = dtCampi.Rows[n]["Spec."].ToString();


                        // textMessaggio and centralinaFunzionante are overwritten for each enabled
                        // row, so they end up showing the result of the last row sent.
                        xBool = MainWindow._controller._20C00_InviaBatterieElfipa(yy, n3, spec, n4, n2, sPortaSeriale, ref s);

                        textMessaggio.Text = s;

                        if (xBool) MainWindow.glo.centralinaFunzionante = true;
                        else MainWindow.glo.centralinaFunzionante = false;

                    }
                }
            }
        }
        private void bScriviParametriElfipa_Click(object sender, RoutedEventArgs e)
        {
            // A failed TryParse sets its output to 0, and the clamps raise it. For example, "150"
            // or "abc" saves frequency 200 and "500" saves 500; the battery refresh value has a
            // floor of 10.
            int n = 200;
            xBool = int.TryParse(tElfipaFrequenza.Text, out n);
            if (n < 200) n = 200;
            int x = 10;
            xBool = int.TryParse(tElfipaBatterie.Text, out x);
            if (x < 10) x = 10;

            // A non-numeric field count stops the save and nothing is written.
            // The UPDATE has no WHERE, so it writes every row of IMPOSTAZIONI_INTERFACCE; the
            // settings are treated as a single row.
            int nTotaleCampi;
            if (!int.TryParse(tElfipaTotaleCampi.Text, out nTotaleCampi))
            {
                MessageBox.Show("Numero campi impianto non valido");
                return;
            }
            string s = "UPDATE IMPOSTAZIONI_INTERFACCE SET ELFIPAPORTASERIALE='" + SqlText(comboPorteSeriali.Text) + "' , TOTALECAMPI=" + nTotaleCampi.ToString() + ", ELFIPAFREQUENZA=" + n.ToString() + ", ELFIPABATTERIE=" + x.ToString();
            xBool = MainWindow._controller.EseguiQueryGenerica(s);
            // Reloads the stored values so the boxes and MainWindow.glo.campiImpianto show what
            // was written.
            leggiParametriElfipa();

        }
        /// <summary>
        /// Loads the serial port, field count and timings from the first settings row. It also sets
        /// MainWindow.glo.campiImpianto, which limits the grid load, the indicator hiding and
        /// verificaStati.
        /// </summary>
        private void leggiParametriElfipa()
        {

            string sq = "";
            int n = 0;
            int n2 = 100;
            int x = 10;
            DataTable dt = new DataTable();
            dt = MainWindow._controller.EseguiQuery("SELECT * FROM IMPOSTAZIONI_INTERFACCE");
            if (dt.Rows.Count > 0)
            {
                comboPorteSeriali.Text = dt.Rows[0]["ElfipaPortaSeriale"].ToString();
                // A non-numeric TotaleCampi gives 0 fields.
                xBool = int.TryParse(dt.Rows[0]["TotaleCampi"].ToString(), out n);
                MainWindow.glo.campiImpianto = n;
                tElfipaTotaleCampi.Text = n.ToString();
                xBool = int.TryParse(dt.Rows[0]["ElfipaFrequenza"].ToString(), out n2);
                tElfipaFrequenza.Text = n2.ToString();
                xBool = int.TryParse(dt.Rows[0]["ElfipaBatterie"].ToString(), out x);
                tElfipaBatterie.Text = x.ToString();
            }
            else
            {
                // With no settings row, it inserts one using port COM1 and 8 fields; the frequency
                // boxes keep their current text in this branch.
                sq = "INSERT INTO IMPOSTAZIONI_INTERFACCE (ELFIPAPORTASERIALE, TOTALECAMPI) VALUES('COM1', 8)";
                xBool = MainWindow._controller.EseguiQueryGenerica(sq);
                comboPorteSeriali.Text = "COM1";
                MainWindow.glo.campiImpianto = 8;

            }

        }

        /// <summary>
        /// The poll frequency has a floor of 100 ms, and a non-numeric entry also becomes 100. The
        /// server address is saved as typed, with apostrophes and backslashes doubled.
        /// </summary>
        private void bScriviParametriEP_Click(object sender, RoutedEventArgs e)
        {
            int n = 100;
            xBool = int.TryParse(tMultipullFrequenza.Text, out n);
            if (n < 100) n = 100;

            string s = "UPDATE IMPOSTAZIONI_INTERFACCE SET SERVEREP='" + SqlText(tIPEP.Text) + "', MULTIPULLFREQUENZA=" + n.ToString();
            xBool = MainWindow._controller.EseguiQueryGenerica(s);
            leggiParametriEP();

        }

        private void leggiParametriEP()
        {
            string sq = "";
            int n = 0;
            int n2 = 100;


            DataTable dt = new DataTable();
            dt = MainWindow._controller.EseguiQuery("SELECT * FROM IMPOSTAZIONI_INTERFACCE");
            if (dt.Rows.Count > 0)
            {
                tIPEP.Text = dt.Rows[0]["SERVEREP"].ToString();
                xBool = int.TryParse(dt.Rows[0]["MultipullFrequenza"].ToString(), out n2);
                tMultipullFrequenza.Text = n2.ToString();
            }
            else
            {
                sq = "INSERT INTO IMPOSTAZIONI_INTERFACCE (SERVEREP, MULTIPULLFREQUENZA) VALUES('127.0.0.1', 100)";
                xBool = MainWindow._controller.EseguiQueryGenerica(sq);
                tIPEP.Text = "127.0.0.1";
            }
            // Runs in both branches, so MainWindow.glo.serverEP always ends up as the trimmed
            // address shown in tIPEP.
            MainWindow.glo.serverEP = tIPEP.Text.Trim();
        }

        /// <summary>
        /// Asks the controller for the current batteries of campiImpianto fields and binds them to
        /// dgCampi. It then starts TimerColora, because the rows only get coloured after the grid
        /// has generated them.
        /// </summary>
        private void _02_leggiBatterieAttuali()
        {


            DataTable dt = new DataTable();

            xBool = MainWindow._controller._20C01_LeggiBatterieAttuali(MainWindow.glo.campiImpianto, ref dt);
            dgCampi.ItemsSource = dt.DefaultView;

            TimerColora.Start();

        }

        /// <summary>
        /// The four mode handlers act only on checking, not unchecking. The UPDATE has no WHERE, so
        /// every settings row gets the new mode code; MainWindow.glo and the visible panels follow
        /// it.
        /// </summary>
        private void rbElfipa_Checked(object sender, RoutedEventArgs e)
        {
            if (rbElfipa.IsChecked == true)
            {
                string s = "UPDATE IMPOSTAZIONI_INTERFACCE SET CENTRALINAINUSO='EL'";
                xBool = MainWindow._controller.EseguiQueryGenerica(s);
                MainWindow.glo.centralinaInUso = "EL";
                _00_CentralinaInUso();
            }
        }

        private void rbNessuna_Checked(object sender, RoutedEventArgs e)
        {
            if (rbNessuna.IsChecked == true)
            {
                string s = "UPDATE IMPOSTAZIONI_INTERFACCE SET CENTRALINAINUSO='NO'";
                xBool = MainWindow._controller.EseguiQueryGenerica(s);
                MainWindow.glo.centralinaInUso = "NO";
                _00_CentralinaInUso();
            }
        }

        private void rbBallerini_Checked(object sender, RoutedEventArgs e)
        {
            if (rbBallerini.IsChecked == true)
            {
                string s = "UPDATE IMPOSTAZIONI_INTERFACCE SET CENTRALINAINUSO='BA'";
                xBool = MainWindow._controller.EseguiQueryGenerica(s);
                MainWindow.glo.centralinaInUso = "BA";
                _00_CentralinaInUso();
            }
        }

        private void rbEP_Checked(object sender, RoutedEventArgs e)
        {
            if (rbEP.IsChecked == true)
            {
                string s = "UPDATE IMPOSTAZIONI_INTERFACCE SET CENTRALINAINUSO='EP'";
                xBool = MainWindow._controller.EseguiQueryGenerica(s);
                MainWindow.glo.centralinaInUso = "EP";
                _00_CentralinaInUso();
            }
        }

        /// <summary>
        /// Colours the indicator for each field from 1 up to campiImpianto, capped at 16.
        /// campiCentralina is 1-based: 0 gives red, 1 or 2 gives green, and anything above 2 gives
        /// orange. A negative value matches no case and leaves the colour unchanged.
        /// </summary>
        private void verificaStati()
        {
            for (int n = 1; n <= MainWindow.glo.campiImpianto && n <= bCampi.Length; n++)
            {

                if (MainWindow.glo.campiCentralina[n] == 0) bCampi[n - 1].Background = new SolidColorBrush(Colors.Red);
                if ((MainWindow.glo.campiCentralina[n] <= 2) & (MainWindow.glo.campiCentralina[n] > 0)) bCampi[n - 1].Background = new SolidColorBrush(Colors.Green);
                if (MainWindow.glo.campiCentralina[n] > 2) bCampi[n - 1].Background = new SolidColorBrush(Colors.Orange);

            }
        }

        private void TimerStati_Tick(object sender, EventArgs e)
        {
            verificaStati();

        }

        /// <summary>
        /// Passes a 10-slot array that leggiElfipa fills for unit 1. Only the first two slots are
        /// displayed, and the boolean result is not used.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {

            string[] x = new string[10];
            bool z = MainWindow._controller.leggiElfipa(1, x);
            label1.Content = x[0];
            label2.Content = x[1];


        }

        /// <summary>
        /// Rebuilds the grid as a DataTable whose columns are named by the header text, so callers
        /// must look up columns such as "Abil", "Campo" and "Spec." by exactly those headers. Two
        /// columns with the same header make Columns.Add throw.
        /// </summary>
        private DataTable ConvertDataGridToDataTable(DataGrid dataGrid)
        {
            DataTable dataTable = new DataTable();

            // Crea le colonne del DataTable basandosi sulle colonne del DataGrid
            foreach (var column in dataGrid.Columns)
            {
                dataTable.Columns.Add(column.Header.ToString());
            }

            // Aggiungi le righe al DataTable dai dati del DataGrid
            foreach (var item in dataGrid.Items)
            {
                DataRow row = dataTable.NewRow();
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    DataGridColumn column = dataGrid.Columns[i];
                    // GetCellContent returns an element only for generated rows. TextBlock cells
                    // give their text and CheckBox cells give their IsChecked value; any other
                    // content leaves the value as DBNull.
                    FrameworkElement cellContent = dataGrid.Columns[i].GetCellContent(item);

                    if (cellContent is TextBlock)
                    {
                        row[i] = (cellContent as TextBlock).Text;
                    }

                    if (cellContent is CheckBox)
                    {
                        row[i] = (cellContent as CheckBox).IsChecked;
                    }

                }
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        /// <summary>
        /// Writes the auto-start flag to every settings row only when the checkbox differs from
        /// MainWindow.glo.AvvioAutomaticoInterfaccia. It then refreshes the mode panels.
        /// </summary>
        private void chAvvioAutomaticoInterfaccia_Click(object sender, RoutedEventArgs e)
        {
            if(chAvvioAutomaticoInterfaccia.IsChecked == true)
            {
                if (MainWindow.glo.AvvioAutomaticoInterfaccia == 0) 
                {
                    MainWindow.glo.AvvioAutomaticoInterfaccia = 1;
                    string s = "UPDATE IMPOSTAZIONI_INTERFACCE SET AvvioAutomaticoInterfaccia=1";
                    xBool = MainWindow._controller.EseguiQueryGenerica(s);
                    labelAvvio.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (MainWindow.glo.AvvioAutomaticoInterfaccia == 1) //ho cambiato voce
                {
                    MainWindow.glo.AvvioAutomaticoInterfaccia = 0;
                    string s = "UPDATE IMPOSTAZIONI_INTERFACCE SET AvvioAutomaticoInterfaccia=0";
                    xBool = MainWindow._controller.EseguiQueryGenerica(s);
                    labelAvvio.Visibility = Visibility.Hidden;

                }
            }
            _00_CentralinaInUso();
        }

        private void bScriviAbilitazioni_Click(object sender, RoutedEventArgs e)
        {
            scriviAbilitazioni();

        }

        /// <summary>
        /// For each enabled row with a Gara value above 0, it sends the row's idGara and field
        /// number to the EP unit with a third argument of 0. Any message the routine returns in
        /// mess is not shown.
        /// </summary>
        private void bEsportaVersoEP_Click(object sender, RoutedEventArgs e)
        {

            int n2 = 0;
            int n3 = 0;
            int yy = 0;
            int n4 = 0;
            string spec = "";
            string mess = "";

            DataTable dtCampi = new DataTable();
            dtCampi = ConvertDataGridToDataTable(dgCampi);
            if (dtCampi.Rows.Count > 0)
            {
                for (int n = 0; n < dtCampi.Rows.Count; n++)
                {
                    if (Convert.ToBoolean(dtCampi.Rows[n]["Abil"]))
                    {

                        yy = 0;
                        xBool = int.TryParse(dtCampi.Rows[n]["Gara"].ToString(), out yy);
                        if (yy > 0)
                        {
                            n4 = Convert.ToInt32(dtCampi.Rows[n]["Campo"]);
                            n2 = 1;
                            xBool = int.TryParse(dtCampi.Rows[n]["Batteria"].ToString(), out n2);
                            spec = dtCampi.Rows[n]["Spec."].ToString();
                            n3 = Convert.ToInt32(dtCampi.Rows[n]["idGara"]);
                            multipull.inviaBatterieMultipull(n3, n4, 0, ref mess);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The frequency has a floor of 100 ms. The consuntivazione timeout has no floor, and a
        /// non-numeric entry saves 0.
        /// </summary>
        private void bScriviParametriBallerini_Click(object sender, RoutedEventArgs e)
        {
            int n = 100;
            xBool = int.TryParse(tBalleriniFrequenza.Text, out n);
            if (n < 100) n = 100;
            int n2 = 0;
            xBool = int.TryParse(tBalleriniTimeOutConsuntiva.Text, out n2);
           

            string s = "UPDATE IMPOSTAZIONI_INTERFACCE SET BALLERINITIMEOUTCONSUNTIVA=" + n2.ToString() + ", BALLERINIFREQUENZA=" + n.ToString();
            xBool = MainWindow._controller.EseguiQueryGenerica(s);
            leggiParametriBallerini();

        }
        /// <summary>
        /// Loads the BA poll frequency and timeout from the first settings row, or inserts a row
        /// with 100 and 0 if the table is empty.
        /// </summary>
        private void leggiParametriBallerini()
        {

            string sq = "";
            int n =0;
            int n2 = 100;
           


            DataTable dt = new DataTable();
            dt = MainWindow._controller.EseguiQuery("SELECT * FROM IMPOSTAZIONI_INTERFACCE");
            if (dt.Rows.Count > 0)
            {
                xBool = int.TryParse(dt.Rows[0]["BalleriniFrequenza"].ToString(), out n2);
                tBalleriniFrequenza.Text = n2.ToString();
                xBool = int.TryParse(dt.Rows[0]["BalleriniTimeOutConsuntiva"].ToString(), out n);
                tBalleriniTimeOutConsuntiva.Text = n.ToString();
            }
            else
            {
                sq = "INSERT INTO IMPOSTAZIONI_INTERFACCE (BalleriniFrequenza, BalleriniTimeOutConsuntiva) VALUES(100,0)";
                xBool = MainWindow._controller.EseguiQueryGenerica(sq);
            
            }

        }

        private void modChiudi_Click(object sender, RoutedEventArgs e)
        {
            modifica.Visibility = Visibility.Hidden;


        }

        /// <summary>
        /// Makes the typed battery the current one for the field chosen in bModifica_Click. If the
        /// battery number is 0 or not numeric, a message is shown and the panel stays open.
        /// </summary>
        private void modConferma_Click(object sender, RoutedEventArgs e)
        {

            DataTable dt = new DataTable();
            string s = "";
            int x = 0;
            int n = 0;
            int n2 = 0;
            int n3 = 0;

            xBool = int.TryParse(lCampo.Content.ToString(), out x);
            xBool = int.TryParse(lidGara.Content.ToString(), out n2);
            xBool = int.TryParse(lGiorno.Content.ToString(), out n3);
            xBool = int.TryParse(tBatteria.Text.ToString(), out n);

            try
            {
                if (n == 0)
                {
                    MessageBox.Show("Indicare il numero di batteria che si vuole aggiornare");
                    return;
                }



                // The field, race id and day parsed from the hidden labels must all be positive,
                // otherwise nothing is written. Answering No returns and leaves the panel open.
                if ((x > 0) & (n2 > 0) & (n3 > 0))
                {
                    MessageBoxResult mb = MessageBox.Show("Vuoi aggiornare come corrente la batteria " + n.ToString() + " sul campo " + x.ToString() + "?", "Aggiorna batteria", MessageBoxButton.YesNo);
                    if (mb == MessageBoxResult.No) return;

                    // The three UPDATEs renumber the states around the chosen battery on that
                    // race, day and field. For example, with battery 3, batteries 1 and 2 get
                    // FLAG_STATO '2', battery 3 gets '1', and 4 and above get '0'.
                    s = "UPDATE BATTERIE SET FLAG_STATO='1' WHERE IDGARA=" + n2.ToString() + " AND GIORNO=" + n3.ToString() + " AND CAMPOFISICO=" + x.ToString() + " AND BATTERIA=" + n.ToString();
                    MainWindow._controller.EseguiQueryGenerica(s);
                    s = "UPDATE BATTERIE SET FLAG_STATO='2' WHERE IDGARA=" + n2.ToString() + " AND GIORNO=" + n3.ToString() + " AND CAMPOFISICO=" + x.ToString() + " AND BATTERIA<" + n.ToString();
                    MainWindow._controller.EseguiQueryGenerica(s);
                    s = "UPDATE BATTERIE SET FLAG_STATO='0' WHERE IDGARA=" + n2.ToString() + " AND GIORNO=" + n3.ToString() + " AND CAMPOFISICO=" + x.ToString() + " AND BATTERIA>" + n.ToString();
                    MainWindow._controller.EseguiQueryGenerica(s);

                    xBool = MainWindow._controller._20C01_LeggiBatterieAttuali(MainWindow.glo.campiImpianto, ref dt);
                    dgCampi.ItemsSource = dt.DefaultView;

                    // Deletes any queued entry for the same race, battery and field before
                    // inserting a new one with flag 'N', so at most one entry per key comes from
                    // here.
                    s = "Delete from gestgaredb.inviobatteriaelfipa where idgara = " + n2.ToString() + " and batteria = " + n.ToString() + " and Campo = " + x.ToString();
                    MainWindow._controller.EseguiQueryGenerica(s);
                    s = "insert into gestgaredb.inviobatteriaelfipa values (" + n2.ToString() + ", " + n.ToString() + " , " + x.ToString() + ", 'N')";
                    MainWindow._controller.EseguiQueryGenerica(s);
                }
            }

            catch
            {

            }
            // Reached after a confirmed update or after a swallowed exception.
            modifica.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Imports shot results for the race typed in tGaraGestgare from the EP server into local
        /// battery positions. It does nothing on empty or non-numeric input, or when QueryEP
        /// returns null.
        /// </summary>
        private void bImportaDaEP_Click(object sender, RoutedEventArgs e)
        {
            if (tGaraGestgare.Text == "") return;
            int nGaraEP;
            if (!int.TryParse(tGaraGestgare.Text.Trim(), out nGaraEP)) return;
            string sq = "select * from risultati where Gara = " + nGaraEP.ToString() + " and posizione > 0 and Batteria >= 1  order by N_Campo, Batteria, Posizione";
            DataTable dtp = MainWindow._controller.QueryEP(sq, tIPEP.Text);
            if (dtp == null) return;
            for (int n = 0; n < dtp.Rows.Count; n++)
            {
                int nGiornoEP, nCampoEP, nBatteriaEP, nPosizioneEP;
                // A result row is skipped when its day, field, battery or position is not an
                // integer.
                if (!int.TryParse(dtp.Rows[n]["Giorno"].ToString().Trim(), out nGiornoEP)
                    || !int.TryParse(dtp.Rows[n]["N_Campo"].ToString().Trim(), out nCampoEP)
                    || !int.TryParse(dtp.Rows[n]["Batteria"].ToString().Trim(), out nBatteriaEP)
                    || !int.TryParse(dtp.Rows[n]["Posizione"].ToString().Trim(), out nPosizioneEP))
                    continue;
                // Local rows are matched on year and race from MainWindow.glo plus day, field,
                // battery, series and position; a result with no matching local position is
                // ignored.
                sq = @"Select * from gestgaredb.batterie_posizione where IDBatteria in 
                (Select ID FROM gestgaredb.batterie where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString()
                + "        and Giorno = " + nGiornoEP.ToString() + " and " +
                @"        CampoFisico = " + nCampoEP.ToString() + " and Batteria = " + nBatteriaEP.ToString() + @" and Serie = '" + SqlText(dtp.Rows[n]["Serie"].ToString()) + "') and Posizione = " + nPosizioneEP.ToString();
                DataTable dt = MainWindow._controller.EseguiQuery(sq);
                if (dt.Rows.Count > 0)
                {

                    // Zeri counts '0' characters in the whole trimmed Piattelli text. Piattelli1
                    // keeps the first 25 characters with '2' turned into spaces and the ends
                    // trimmed. Buoni is that length minus Zeri: "1101" followed by 21 '2'
                    // characters stores "1101", with Zeri 1 and Buoni 3.
                    int z = dtp.Rows[n]["Piattelli"].ToString().Trim().Count(c => c == '0');
                    sq = "update gestgaredb.batterie_posizione set Piattelli1 = '" + SqlText(dtp.Rows[n]["Piattelli"].ToString().Substring(0, 25).Replace('2', ' ').Trim())
                        + "', Zeri = " + z.ToString() + @", 
                    Buoni = " + (dtp.Rows[n]["Piattelli"].ToString().Substring(0, 25).Replace('2', ' ').Trim().Length - z).ToString() + @" where IDBatteria in 
                (Select ID FROM gestgaredb.batterie where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString()
                + @"        and Giorno = " + nGiornoEP.ToString() + @"
                        and CampoFisico = " + nCampoEP.ToString() + " and Batteria = " + nBatteriaEP.ToString()
                         + @" and Serie = '" + SqlText(dtp.Rows[n]["Serie"].ToString()) + "') and Posizione = " + nPosizioneEP.ToString();

                    xBool = MainWindow._controller.EseguiQueryGenerica(sq);
                }

            }
            // Shown once the loop ends, however many rows were updated.
            MessageBox.Show("Importazione completata");
        }

        /// <summary>
        /// Starts both 100 ms live-reading timers: TimerEP fills DGEP with the latest battery per
        /// field, and TimerEP2 fills DGEP2 with raw result rows.
        /// </summary>
        private void bStartTest_Click(object sender, RoutedEventArgs e)
        {
            TimerEP.Tick += new EventHandler(timerEP_Tick);
            TimerEP.Interval = TimeSpan.FromMilliseconds(100);
            TimerEP.Start();
            TimerEP2.Tick += new EventHandler(timerEP2_Tick);
            TimerEP2.Interval = TimeSpan.FromMilliseconds(100);
            TimerEP2.Start();
        }

        /// <summary>
        /// Reads battery, bib number and shots from the EP server at tIPEPtest, newest battery
        /// first. A positive number in tCampoTest limits it to that field; otherwise all fields are
        /// read. Errors are swallowed and the grid keeps its last content.
        /// </summary>
        private void timerEP2_Tick(object sender, EventArgs e)
        {
            int n4 = 0;
            try
            {

                xBool = int.TryParse(tCampoTest.Text, out n4);
                string sq = "select BATTERIA, PETTORALE, PIATTELLI from risultati ";
                if (n4 > 0) sq = sq + "WHERE N_CAMPO=" + n4.ToString() + " ";
                sq = sq + " ORDER BY BATTERIA DESC, POSIZIONE";
                DataTable dtTest = MainWindow._controller.QueryEP(sq, tIPEPtest.Text);
                if (dtTest == null) return;
                DGEP2.ItemsSource = dtTest.DefaultView;
            }
            catch { }
        }

        /// <summary>
        /// Builds one display row per shooter in the highest battery of each field. The table is
        /// bound only after every field is processed, so any exception abandons the tick and DGEP
        /// keeps the previous table.
        /// </summary>
        private void timerEP_Tick(object sender, EventArgs e)
        {
            try
            {
                int nCampo = 0, nBatteria = 0, nPos = 0, nPett = 0, y = 0, z = 0, nTot = 0, nGara = 0, nGiorno = 0;
                string s = "", sq = "", piatt = "";
                string[] sNomi = new string[6];
                DataTable dtD, dtN, dt, dtNomi;

                dt = new DataTable();
                dt.Columns.Add("Campo", typeof(string));
                dt.Columns.Add("Gara", typeof(string));
                dt.Columns.Add("Batt", typeof(string));
                dt.Columns.Add("Pett", typeof(string));
                dt.Columns.Add("Pos", typeof(string));
                dt.Columns.Add("Nome", typeof(string));
                dt.Columns.Add("Piattelli", typeof(string));
                dt.Columns.Add("Totale", typeof(string));

                sq = "select distinct (N_Campo) campo, gara, giorno from risultati order by campo";
                DataTable dtCampi = MainWindow._controller.QueryEP(sq, tIPEPtest.Text);
                // A null result from QueryEP ends the tick without touching DGEP.
                if (dtCampi == null) return;
                if (dtCampi.Rows.Count > 0)
                {
                    for (int n = 0; n < dtCampi.Rows.Count; n++)
                    {
                        nCampo = Convert.ToInt32(dtCampi.Rows[n][0]);
                        nGara = Convert.ToInt32(dtCampi.Rows[n][1]);
                        nGiorno = Convert.ToInt32(dtCampi.Rows[n][2]);



                        // Rows are sorted by POSIZIONE within each squad; names are picked below by
                        // the POSIZIONE value.
                        sq = "SELECT BATTERIA, PETTORALE, POSIZIONE, PIATTELLI FROM RISULTATI WHERE N_CAMPO=" + nCampo.ToString() + " ORDER BY BATTERIA DESC, POSIZIONE";


                        dtD = MainWindow._controller.QueryEP(sq, tIPEPtest.Text);
                        if (dtD.Rows.Count > 0)
                        {
                            // Rows come sorted by battery descending, so row 0 holds the highest
                            // battery number, which is the one displayed.
                            nBatteria = Convert.ToInt32(dtD.Rows[0][0]);
                            sq = "SELECT * FROM NOMI WHERE N_CAMPO=" + nCampo.ToString() + " AND BATTERIA=" + nBatteria.ToString() + " AND GIORNO=" + nGiorno.ToString() + " AND GARA=" + nGara.ToString();
                            dtNomi = MainWindow._controller.QueryEP(sq, tIPEPtest.Text);
                            if (dtNomi.Rows.Count > 0)
                            {
                                // The names come from columns Nome1 to Nome6 of the matching NOMI
                                // row; without one, the placeholders "SHOOTER 1" to "SHOOTER 6"
                                // are used.
                                for (int p = 0; p < 6; p++)
                                    sNomi[p] = dtNomi.Rows[0]["Nome" + (p + 1).ToString()].ToString();
                            }
                            else
                            {
                                for (int p = 0; p < 6; p++)
                                    sNomi[p] = "SHOOTER " + (p + 1).ToString();
                            }




                            for (int o = 0; o < dtD.Rows.Count; o++)
                            {
                                z = Convert.ToInt32(dtD.Rows[o][0]);
                                // The loop stops at the first row of a lower battery, so only the
                                // highest battery's rows are used.
                                if (z < nBatteria)
                                {
                                    break;
                                }
                                nPett = Convert.ToInt32(dtD.Rows[o][1]);


                                nPos = Convert.ToInt32(dtD.Rows[o][2]);
                                sq = dtD.Rows[o][3].ToString();

                                piatt = "";
                                nTot = 0;
                                // Reads the first 25 shot characters: '1' is kept and counted, '0'
                                // is kept, and anything else becomes a space. For example, "1120"
                                // followed by 21 other characters gives "11 0" plus spaces, with a
                                // total of 2.
                                for (int p = 0; p < 25; p++)
                                {
                                    s = sq.Substring(p, 1);
                                    if (s == "1") nTot++;
                                    else if (s == "0") { }
                                    else s = " ";
                                    piatt += s;
                                }
                                // Rows with position 0 or below are skipped; y counts only the
                                // rows actually added to dt.
                                if (nPos > 0)
                                {
                                    dt.Rows.Add();
                                    dt.Rows[y]["Campo"] = nCampo.ToString();
                                    dt.Rows[y]["Gara"] = nGara.ToString();
                                    dt.Rows[y]["Batt"] = nBatteria.ToString();
                                    dt.Rows[y]["Pos"] = nPos.ToString();
                                    dt.Rows[y]["Pett"] = nPett.ToString();
                                    // Names are taken by the POSIZIONE value; sNomi holds only six
                                    // entries, so a higher position gets no name.
                                    dt.Rows[y]["Nome"] = nPos <= sNomi.Length ? sNomi[nPos - 1] : "";
                                    dt.Rows[y]["Piattelli"] = piatt;
                                    dt.Rows[y]["Totale"] = nTot;
                                    y++;
                                }
                            }
                        }

                    }
                    DGEP.ItemsSource = dt.DefaultView;
                }


            }
            catch { }

        }
        /// <summary>
        /// Builds the same DGEP table in a different way. It skips a field when no NOMI row exists,
        /// re-reads the top battery ordered by position, and takes each name from column "Nome"
        /// plus the position. It has no exception handling of its own.
        /// </summary>
        private void timerEP_OLD(object sender, EventArgs e)
        {
            int nCampo = 0, nBatteria = 0, nPos = 0, nPett = 0, y = 0, nTot = 0, nGara = 0, nGiorno = 0;
            string s = "", sq = "", piatt = "";
            DataTable dtD, dtN, dt;
            dt = new DataTable();
            dt.Columns.Add("Campo", typeof(string));
            dt.Columns.Add("Gara", typeof(string));
            dt.Columns.Add("Batt", typeof(string));
            dt.Columns.Add("Pett", typeof(string));
            dt.Columns.Add("Pos", typeof(string));
            dt.Columns.Add("Nome", typeof(string));
            dt.Columns.Add("Piattelli", typeof(string));
            dt.Columns.Add("Totale", typeof(string));

            sq = "select distinct (N_Campo) campo, gara, giorno from risultati order by campo";
            DataTable dtCampi = MainWindow._controller.QueryEP(sq, tIPEPtest.Text);
            // Each field is processed only when NOMI has a row for its top battery, race and day.
            if (dtCampi.Rows.Count > 0)
            {
                for (int n = 0; n < dtCampi.Rows.Count; n++)
                {
                    nCampo = Convert.ToInt32(dtCampi.Rows[n][0]);
                    nGara = Convert.ToInt32(dtCampi.Rows[n][1]);
                    nGiorno = Convert.ToInt32(dtCampi.Rows[n][2]);
                    sq = "SELECT BATTERIA, PETTORALE, POSIZIONE, PIATTELLI FROM RISULTATI WHERE N_CAMPO=" + nCampo.ToString() + " ORDER BY BATTERIA DESC";
                    dtD = MainWindow._controller.QueryEP(sq, tIPEPtest.Text);
                    if (dtD.Rows.Count > 0)
                    {
                        nBatteria = Convert.ToInt32(dtD.Rows[0][0]);
                        sq = "SELECT * FROM NOMI WHERE N_CAMPO=" + nCampo.ToString() + " AND BATTERIA=" + nBatteria.ToString() + " AND GIORNO=" + nGiorno.ToString() + " AND GARA=" + nGara.ToString();
                        dtN = MainWindow._controller.QueryEP(sq, tIPEPtest.Text);
                        if (dtN.Rows.Count > 0)
                        {
                            sq = "SELECT BATTERIA, PETTORALE, POSIZIONE, PIATTELLI FROM RISULTATI WHERE N_CAMPO=" + nCampo.ToString() + " AND BATTERIA =" + nBatteria.ToString() + " ORDER BY POSIZIONE";
                            dtD = MainWindow._controller.QueryEP(sq, tIPEPtest.Text);
                            if (dtD.Rows.Count > 0)
                            {

                                for (int o = 0; o < dtD.Rows.Count; o++)
                                {
                                    nPett = Convert.ToInt32(dtD.Rows[o][1]);
                                    nPos = Convert.ToInt32(dtD.Rows[o][2]);
                                    s = "";
                                    if (nPos > 0)
                                    {
                                        s = dtN.Rows[0]["Nome" + nPos.ToString()].ToString();

                                        dt.Rows.Add();
                                        dt.Rows[y]["Campo"] = nCampo.ToString();
                                        dt.Rows[y]["Gara"] = nGara.ToString();
                                        dt.Rows[y]["Batt"] = nBatteria.ToString();
                                        dt.Rows[y]["Pos"] = nPos.ToString();
                                        dt.Rows[y]["Pett"] = nPett.ToString();
                                        dt.Rows[y]["Nome"] = s;
                                        sq = dtD.Rows[o][3].ToString();
                                        piatt = "";
                                        nTot = 0;
                                        for (int p = 0; p < 25; p++)
                                        {
                                            s = sq.Substring(p, 1);
                                            if (s == "1") nTot++;
                                            else if (s == "0") { }
                                            else s = " ";
                                            piatt += s;
                                        }
                                        dt.Rows[y]["Piattelli"] = piatt;
                                        dt.Rows[y]["Totale"] = nTot;
                                        y++;
                                    }
                                }
                            }


                        }
                    }

                }
                DGEP.ItemsSource = dt.DefaultView;
            }


        }

        /// <summary>
        /// Stops both live-reading timers; their tick handlers stay attached.
        /// </summary>
        private void bStopTestEP_Click(object sender, RoutedEventArgs e)
        {
            TimerEP.Stop();
            TimerEP2.Stop();
        }

        /// <summary>
        /// Sends "0" to the controller's WriteWatchDog.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow._controller.WriteWatchDog("0");
        }

        /// <summary>
        /// Appends a line with the current time to a daily file named with the date in yyyyMMdd
        /// form. AppendText creates the file if it is missing, but the folder must already exist.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            string FName = "1-AnalisiPrestazioni-" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            using (StreamWriter w2 = File.AppendText("C:\\Gestgare25\\DigRecDati\\" + FName))
            {
                w2.WriteLine("PIPPO-" + DateTime.Now.ToString("HH.mm.ss.fff"));
            }
        }



        /// <summary>
        /// Builds typed columns, string for text columns and bool for checkbox columns, and skips
        /// other column kinds. Each value is read by reflection from the item's property named by
        /// the column's binding path; a checkbox with no value becomes false.
        /// </summary>
        public DataTable ConvertDataGridToDataTableNewNONFUNZIONA(DataGrid dataGrid)
        {
            DataTable dataTable = new DataTable();


            // Aggiungi colonne
            foreach (var column in dataGrid.Columns)
            {
                if (column is DataGridTextColumn textColumn)
                {
                    dataTable.Columns.Add(textColumn.Header.ToString(), typeof(string));
                }
                else if (column is DataGridCheckBoxColumn checkBoxColumn)
                {
                    dataTable.Columns.Add(checkBoxColumn.Header.ToString(), typeof(bool));
                }
            }

            foreach (var item in dataGrid.Items)
            {
                DataRow row = dataTable.NewRow();
                foreach (var column in dataGrid.Columns)
                {
                    if (column is DataGridTextColumn textColumn)
                    {
                        var binding = (textColumn.Binding as Binding)?.Path.Path;
                        row[textColumn.Header.ToString()] = item.GetType().GetProperty(binding)?.GetValue(item, null)?.ToString();
                    }
                    else if (column is DataGridCheckBoxColumn checkBoxColumn)
                    {
                        var binding = (checkBoxColumn.Binding as Binding)?.Path.Path;
                        row[checkBoxColumn.Header.ToString()] = item.GetType().GetProperty(binding)?.GetValue(item, null) ?? false;
                    }
                }
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }


    }
}
