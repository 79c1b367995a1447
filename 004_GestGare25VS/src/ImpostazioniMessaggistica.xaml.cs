/*
 * A WPF window that chooses which configured messages each monitor shows and at what scroll speed,
 * and saves the choice to the MESSAGGISTICA table. Window_Loaded builds the monitor list from
 * clsINI.lstListaScreen, then the message catalogue from the database, then applies the saved
 * selections. The order matters because the message step creates one ElencoMessaggiMonitor row for
 * every monitor/message pair, and the saved-selection step only flags rows that already exist. The
 * two grids and the arrow buttons only switch the SEL flag on those rows for the monitor in
 * ID_MONITOR_Selezionato. Salva deletes the whole table and inserts one row per flagged pair, and
 * the dialog result reports whether a save succeeded.
 */
#pragma warning disable CS8625
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GestGare25_VS.Class;

namespace GestGare25_VS
{
    public partial class ImpostazioniMessaggistica : Window
    {
        #region Variabili
        /// <summary>
        /// Stays true from Window_Loaded until Window_ContentRendered finishes, so
        /// lstbSezCItemSelected ignores the selection that is set on lstMonitor during start-up.
        /// </summary>
        private bool InCarica = true;
        /// <summary>
        /// Set only by a successful Salva. Both closing paths copy it into DialogResult, so the
        /// caller gets true only if something was saved.
        /// </summary>
        private bool inModifica = false;
        /// <summary>
        /// 1-based monitor number, matching ElencoMonior.IdMonitor and
        /// ElencoMessaggiMonitor.MONITOR. Every grid operation filters the flat row list by this
        /// value.
        /// </summary>
        private int ID_MONITOR_Selezionato = 0;
        private string StatoMonitorSelezionato = "";

        /// <summary>
        /// Opaque green (A=255, G=255) marks monitors whose screen has ALERT == 3. Color.ToString
        /// turns it into "#FF00FF00" for ElencoMonior.Colore.
        /// </summary>
        private byte colorA_Verde = 255;
        private byte colorR_Verde = 0;
        private byte colorG_Verde = 255;
        private byte colorB_Verde = 0;

        /// <summary>
        /// Opaque red (A=255, R=255) marks every other monitor.
        /// </summary>
        private byte colorA_Rosso = 255;
        private byte colorR_Rosso = 255;
        private byte colorG_Rosso = 0;
        private byte colorB_Rosso = 0;

        /// <summary>
        /// The three lists are filled with Clear and Add and never replaced. A grid bound to one of
        /// them therefore stays bound after a reload and only needs Items.Refresh.
        /// </summary>
        List<ElencoMonior> lstElencoMonior = new List<ElencoMonior>();
        List<ElencoMessaggi> lstElencoMessaggi = new List<ElencoMessaggi>();
        List<ElencoMessaggiMonitor> lstElencoMessaggiMonitor = new List<ElencoMessaggiMonitor>();
        /// <summary>
        /// One entry per screen in clsINI.lstListaScreen. Note is "Attivato" or "Disattivato", and
        /// LoadTableMessaggi compares against that exact text to set ATTIVO.
        /// </summary>
        private class ElencoMonior
        {
            public int IdMonitor { get; set; }
            public int Numero { get; set; }
            public string Colore { get; set; }
            public string Note { get; set; }
        }
        /// <summary>
        /// Catalogue row: ID is SETUP_MESSAGGISTICA.ID, and DESCRIZIONE comes from the joined
        /// configuration table. It is shown in dbGrid1 and is the same for all monitors.
        /// </summary>
        public class ElencoMessaggi
        {
            public int ID { get; set; }
            public string DESCRIZIONE { get; set; }
        }
        /// <summary>
        /// One row per monitor/message pair. ATTIVO is 1 when the monitor is green, and SEL is 1
        /// when the message is chosen for that monitor. Copies shown in dbGrid2 carry only ID,
        /// MONITOR and DESCRIZIONE.
        /// </summary>
        public class ElencoMessaggiMonitor
        {
            public int ID { get; set; }
            public int MONITOR { get; set; }
            public int ATTIVO { get; set; }
            public int SEL { get; set; }
            public string DESCRIZIONE { get; set; }
        }
        #endregion

        public ImpostazioniMessaggistica()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs before the window is drawn. The grids are filled in Window_ContentRendered, after
        /// these lists exist.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InCarica = true;
            SettaLingua();

            // Default scroll speed. CaricaParametriMonitorDB overwrites it if any saved row
            // matches an active monitor.
            txtFrequenza.Text = "8000";
            // Must come before LoadTableMessaggi, which loops over lstElencoMonior to build the
            // per-monitor rows.
            LoadTableElencoMonitor();
            LoadTableMessaggi();

            // Depends on the rows built just above. With no rows, nothing is flagged and the
            // frequency stays at 8000.
            CaricaParametriMonitorDB();
        }

        /// <summary>
        /// Sets labels, column headers and button captions. App.iLingua == 4 selects Italian, and
        /// any other value selects English. The header indexes assume the column layout declared in
        /// the XAML.
        /// </summary>
        private void SettaLingua()
        {
            if (App.iLingua == 4) //italiano
            {
                this.Title = "Impostazione Visualizzazione Messaggistica";
                lblTitoloInfo.Text = "   Pannello di Configurazione MESSAGGISTICA";
                txtAttenzione.Text = "ATTENZIONE:";
                txtAttenzioneInfo.Text = "Cliccare sul Monitor Verde desiderato per impostare i vari parametri di visualizzazione  ";

                lblTitoloInfoBox.Text = "Legenda Monitor";
                lblTitoloInfoBoxVerde.Text = "Selezionato";
                lblTitoloInfoBoxRosso.Text = "Escluso";
                lblTitoloElencoMonitor.Text = "   Elenco Monitor";

                lblTitoloImpostazioni.Text = " Impostazioni Parametri Monitor 1";

                lblTitoloGruppo1.Text = "Messaggi Disponibili";
                lblTitoloGruppo2.Text = "Messaggi Selezionati";

                lblTitleFrequenzaRefresh.Content = "Velocità di scorrimento:";
                txtSetupMessaggistica.Text = "Gestione Impostazioni Messaggi";

                lblTitoloGruppoNote.Text = "NOTE: Per selezionare o eliminare un messaggio, doppio click sulla riga oppure usare le frecce.";

                // Fisso le intestazioni dei campi
                dbGrid1.Columns[2].Header = "TITOLO MESSAGGIO";
                dbGrid2.Columns[1].Header = "TITOLO MESSAGGIO";

                btnOK.Content = "Salva";
                btnOKEsci.Content = "Salva/Esci";
                btnChiudi.Content = "Chiudi";
            }
            else
            {
                this.Title = "Messaging Display Setting";
                lblTitoloInfo.Text = "   MESSAGING CONFIGURATION PANEL";
                txtAttenzione.Text = "CAUTION:";
                txtAttenzioneInfo.Text = "Click on the desired Green Monitor to set the various display parameters                 ";

                lblTitoloInfoBox.Text = "Monitor Legend";
                lblTitoloInfoBoxVerde.Text = "Selected";
                lblTitoloInfoBoxRosso.Text = "Excluding";
                lblTitoloElencoMonitor.Text = "   Monitor List";

                lblTitoloImpostazioni.Text = " Settings Monitor Parameters 1";

                lblTitoloGruppo1.Text = "Available Messages";
                lblTitoloGruppo2.Text = "Selected Messages";

                lblTitleFrequenzaRefresh.Content = "Scroll speed:";
                txtSetupMessaggistica.Text = "Message Settings Manager";

                lblTitoloGruppoNote.Text = "NOTES: To select or delete a message, double click on the line or use the arrows.";

                dbGrid1.Columns[2].Header = "TITLE MESSAGE";
                dbGrid2.Columns[1].Header = "TITLE MESSAGE";

                btnOK.Content = "Save";
                btnOKEsci.Content = "Save/Exit";
                btnChiudi.Content = "Close";
            }
        }

        /// <summary>
        /// Runs after the first render. It binds the catalogue, selects the first monitor and shows
        /// its selected messages. Monitor 1 is used whether or not it is green.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            dbGrid1.ItemsSource = lstElencoMessaggi;
            dbGrid1.Items.Refresh();

            // Done while InCarica is still true, so the selection handler does not run for this
            // programmatic change.
            lstMonitor.SelectedItem = lstElencoMonior[0];
            ID_MONITOR_Selezionato = 1; // Monitor 1
            VisualizzaParametriMonitor(ID_MONITOR_Selezionato);

            // From here on, clicks in lstMonitor are handled by lstbSezCItemSelected.
            InCarica = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Covers closing by the title bar and by btnOKEsci. Setting DialogResult here does not
            // cancel the close.
            this.DialogResult = inModifica;
        }

        private void btnDestra_Click(object sender, RoutedEventArgs e)
        {
            RigaSelezionataInLista(false);
        }

        private void btnDestraTutti_Click(object sender, RoutedEventArgs e)
        {
            RigaSelezionataInLista(true);
        }

        private void btnSinistra_Click(object sender, RoutedEventArgs e)
        {
            RigaSelezionataElimina(false);
        }

        private void btnSinistraTutti_Click(object sender, RoutedEventArgs e)
        {
            RigaSelezionataElimina(true);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Salva();
        }

        private void btnOKEsci_Click(object sender, RoutedEventArgs e)
        {
            // Salva does not return a result, so the window closes even when saving failed. In
            // that case inModifica stays at its earlier value.
            Salva();

            this.Close();
        }

        private void btnChiudi_Click(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, assigning DialogResult also closes it, and then
            // Window_Closing runs.
            this.DialogResult = inModifica;
        }

        /// <summary>
        /// After the message setup dialog, the rows are rebuilt from the database and both grids
        /// are shown again. Any selection changes that were not saved are lost, because every
        /// row starts again at SEL = 0.
        /// </summary>
        private void btnSetupMessaggistica_Click(object sender, RoutedEventArgs e)
        {
            SetupMessaggistica s = new SetupMessaggistica();
            s.ShowDialog();
            // Must come before CaricaParametriMonitorDB, which flags the freshly rebuilt rows from
            // the stored table.
            LoadTableMessaggi();
            CaricaParametriMonitorDB();
            // dbGrid1 still holds lstElencoMessaggi, which was refilled in place, so a refresh
            // picks up added or renamed messages.
            dbGrid1.Items.Refresh();
            VisualizzaParametriMonitor(ID_MONITOR_Selezionato);
        }

        #region FUNZIONI
        /// <summary>
        /// Rebuilds lstElencoMonior from the screen list, one entry per screen numbered from 1.
        /// Errors are shown in a message box, and the wait cursor is reset on both paths.
        /// </summary>
        private void LoadTableElencoMonitor()
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                Color vColore = Color.FromArgb(colorA_Verde, colorR_Verde, colorG_Verde, colorB_Verde);

                lstElencoMonior.Clear();

                for (int i = 0; i < clsINI.lstListaScreen.Count; i++)
                {
                    // Example: with ALERT values 3, 1, 3 the entries are monitor 1 green, monitor
                    // 2 red and monitor 3 green. Only the value 3 counts as enabled.
                    if (clsINI.lstListaScreen[i].ALERT == 3)
                    {
                        vColore = Color.FromArgb(colorA_Verde, colorR_Verde, colorG_Verde, colorB_Verde);
                        lstElencoMonior.Add(new ElencoMonior { IdMonitor = i + 1, Numero = i + 1, Colore = vColore.ToString(), Note = "Attivato" });
                    }
                    else
                    {
                        vColore = Color.FromArgb(colorA_Rosso, colorR_Rosso, colorG_Rosso, colorB_Rosso);
                        lstElencoMonior.Add(new ElencoMonior { IdMonitor = i + 1, Numero = i + 1, Colore = vColore.ToString(), Note = "Disattivato" });
                    }
                }

                lstMonitor.ItemsSource = lstElencoMonior;
                lstMonitor.Items.Refresh();

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                System.Windows.MessageBox.Show(ex.Message.ToString(), "Load Elenco Monitor", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Loads the message catalogue and builds the monitor-by-message cross product with every
        /// SEL at 0. For example, 3 monitors and 4 messages give 12 rows. Both lists are cleared
        /// before the query, so on a database error they stay empty.
        /// </summary>
        private void LoadTableMessaggi()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            lstElencoMessaggi.Clear();
            lstElencoMessaggiMonitor.Clear();

            try
            {
                string vQuery = null;

                // leggo dal DB
                vQuery = "select T1.ID, T2.DESCRIZIONE from  visgare.SETUP_MESSAGGISTICA as T1, visgare.TAB_CONFIGURAZIONE_MESSAGGISTICA as T2  where T2.ID = T1.ID_TAB_CONFIGURAZIONE_MESSAGGISTICA    order by T2.DESCRIZIONE";
                // The connection is opened again before each query, as every database method in
                // this window does.
                GestGareC_Controller.UserController.ConnessioneDB_VS();
                DataTable dt = GestGareC_Controller.UserController.EseguiQuery_VS(vQuery);
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    lstElencoMessaggi.Add(new ElencoMessaggi { ID = Convert.ToInt32(dt.Rows[r]["ID"].ToString()), DESCRIZIONE = dt.Rows[r]["DESCRIZIONE"].ToString() });
                }

                // creo una riga per ogni messaggio su ogni monitor
                for (int m = 0; m < lstElencoMonior.Count; m++)
                {
                    for (int r = 0; r < lstElencoMessaggi.Count; r++)
                    {
                        int Attivo = 0;
                        // The ATTIVO flag is copied from the monitor into each of its rows. Later
                        // filters check ATTIVO row by row instead of looking the monitor up again.
                        if (lstElencoMonior[m].Note == "Attivato")
                            Attivo = 1;

                        lstElencoMessaggiMonitor.Add(new ElencoMessaggiMonitor { ID = lstElencoMessaggi[r].ID, SEL = 0, MONITOR = lstElencoMonior[m].Numero, ATTIVO = Attivo, DESCRIZIONE = lstElencoMessaggi[r].DESCRIZIONE });
                    }
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                System.Windows.MessageBox.Show(ex.Message.ToString(), "Load Table DB MESSAGGI", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Applies saved selections. For each stored row, the matching monitor/message pair gets
        /// SEL = 1 when that monitor is currently green. Stored rows for red monitors are not
        /// flagged, so the next Salva, which deletes all rows, does not write them back.
        /// </summary>
        private void CaricaParametriMonitorDB()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                string vQuery = "select * FROM visgare.MESSAGGISTICA order by MONITOR,ID_SETUP_MESSAGGISTICA";
                GestGareC_Controller.UserController.ConnessioneDB_VS();
                DataTable dt = GestGareC_Controller.UserController.EseguiQuery_VS(vQuery);
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    for (int k = 0; k < lstElencoMessaggiMonitor.Count; k++)
                    {
                        // The row's MONITOR and ID_SETUP_MESSAGGISTICA are converted again for
                        // every k. A non-numeric value throws and ends in the catch, leaving
                        // earlier flags set.
                        if (lstElencoMessaggiMonitor[k].MONITOR == Convert.ToInt32(dt.Rows[r]["MONITOR"].ToString()) && lstElencoMessaggiMonitor[k].ATTIVO == 1)
                        {
                            if (lstElencoMessaggiMonitor[k].ID == Convert.ToInt32(dt.Rows[r]["ID_SETUP_MESSAGGISTICA"].ToString()))
                            {
                                lstElencoMessaggiMonitor[k].SEL = 1;
                                // Only one frequency box exists for all monitors. With rows
                                // ordered by MONITOR, the last matching row wins. An empty
                                // database value falls back to "8000".
                                txtFrequenza.Text = string.IsNullOrEmpty(dt.Rows[r]["FREQUENZA"].ToString()) ? "8000" : dt.Rows[r]["FREQUENZA"].ToString();
                            }
                        }
                    }
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                System.Windows.MessageBox.Show(ex.Message.ToString(), "CaricaParametriMonitorDB", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Fills dbGrid2 with copies of the flagged rows of the given monitor and sets the title to
        /// its number. It enables the save buttons only when VerificaMonitorAttivo finds an active
        /// row for ID_MONITOR_Selezionato.
        /// </summary>
        private void VisualizzaParametriMonitor(int Monitor)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            if (App.iLingua == 4) //italiano
                lblTitoloImpostazioni.Text = " Impostazioni Parametri Monitor " + Monitor.ToString();
            else
                lblTitoloImpostazioni.Text = " Settings Monitor Parameters " + Monitor.ToString();

            try
            {
                // A new list is built on each call, so dbGrid2 never shares objects with
                // lstElencoMessaggiMonitor. Removal later maps back by ID.
                List<ElencoMessaggiMonitor> lstListaSelezionati = new List<ElencoMessaggiMonitor>();
                for (int i = 0; i < lstElencoMessaggiMonitor.Count; i++)
                {
                    if (lstElencoMessaggiMonitor[i].MONITOR == Monitor && lstElencoMessaggiMonitor[i].SEL == 1 && lstElencoMessaggiMonitor[i].ATTIVO == 1)
                    {
                        // devo visualizzare i selezionati
                        lstListaSelezionati.Add(new ElencoMessaggiMonitor { ID = lstElencoMessaggiMonitor[i].ID, MONITOR = lstElencoMessaggiMonitor[i].MONITOR, DESCRIZIONE = lstElencoMessaggiMonitor[i].DESCRIZIONE });
                    }
                }

                dbGrid2.ItemsSource = lstListaSelezionati;
                dbGrid2.Items.Refresh();

                // VerificaMonitorAttivo checks ID_MONITOR_Selezionato, not the Monitor argument.
                // Every caller passes that same field. Both branches keep the grids enabled and
                // the note visible, and only the save buttons differ.
                if (VerificaMonitorAttivo() == false)
                {
                    btnOK.IsEnabled = false;
                    btnOKEsci.IsEnabled = false;

                    dbGrid1.IsEnabled = true;
                    dbGrid2.IsEnabled = true;

                    lblTitoloGruppoNote.Visibility = Visibility.Visible;
                }
                else
                {
                    btnOK.IsEnabled = true;
                    btnOKEsci.IsEnabled = true;

                    dbGrid1.IsEnabled = true;
                    dbGrid2.IsEnabled = true;
                    lblTitoloGruppoNote.Visibility = Visibility.Visible;
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                System.Windows.MessageBox.Show(ex.Message.ToString(), "Visualizza Parametri Monitor", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Replaces the whole MESSAGGISTICA table. It deletes everything, then inserts one row for
        /// each pair with SEL = 1 and ATTIVO = 1, and every row gets the same frequency. Any
        /// failure, whether a false result or an exception, shows a message and returns before the
        /// success flag and the focus change.
        /// </summary>
        private void Salva()
        {
            string vQuery = "";

            try
            {
                // cancello il contenuto e risalvo i dati sul DB
                GestGareC_Controller.UserController.ConnessioneDB_VS();
                // The delete runs first and is not undone if a later insert fails. The inserts
                // already done stay, and the rest are skipped.
                bool bRet = GestGareC_Controller.UserController.EseguiQueryGenerica_VS("DELETE FROM visgare.MESSAGGISTICA");
                // A false result is reported by the catch below.
                if (!bRet)
                    throw new Exception(App.iLingua == 4 ? "Salvataggio non riuscito" : "Saving failed");

                // An empty box falls back to "8000".
                string vFrequenza = string.IsNullOrEmpty(txtFrequenza.Text) ? "8000" : txtFrequenza.Text;
                // Accepts digits with an optional decimal point in invariant culture. For example,
                // "12.5" is kept, while "-5" or "1,5" becomes "8000".
                if (!decimal.TryParse(vFrequenza, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _))
                    vFrequenza = "8000";

                for (int i = 0; i < lstElencoMessaggiMonitor.Count; i++)
                {
                    // If no rows are selected, the table is left empty and the save still counts
                    // as a success.
                    if (lstElencoMessaggiMonitor[i].SEL == 1 && lstElencoMessaggiMonitor[i].ATTIVO == 1)
                    {
                        vQuery = "INSERT INTO visgare.MESSAGGISTICA  (`ID_SETUP_MESSAGGISTICA`,`MONITOR`,`FREQUENZA`) ";
                        vQuery = vQuery + "  VALUES ('" + lstElencoMessaggiMonitor[i].ID.ToString() + "', '" + lstElencoMessaggiMonitor[i].MONITOR.ToString() + "', '" + vFrequenza + "')  ";

                        bRet = GestGareC_Controller.UserController.EseguiQueryGenerica_VS(vQuery);
                        if (!bRet)
                            throw new Exception(App.iLingua == 4 ? "Salvataggio non riuscito" : "Saving failed");
                    }
                }

                // This success message is always in Italian, whatever App.iLingua is.
                System.Windows.MessageBox.Show("Salvataggio Effettuato!", "Informazione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                // This is set only when the delete and every insert succeed. Closing then
                // returns true as the DialogResult.
                inModifica = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message.ToString(), "Save MESSAGGISTICA", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                return;
            }

            // Reached only after a successful save, because the catch returns early.
            btnChiudi.Focus();
        }

        /// <summary>
        /// True when at least one row for the selected monitor is active. A green monitor with no
        /// messages in the catalogue has no rows, so it also gives false and keeps saving disabled.
        /// </summary>
        private bool VerificaMonitorAttivo()
        {
            bool bOk = false;

            for (int i = 0; i < lstElencoMessaggiMonitor.Count; i++)
            {
                if (lstElencoMessaggiMonitor[i].MONITOR == ID_MONITOR_Selezionato && lstElencoMessaggiMonitor[i].ATTIVO == 1)
                {
                    bOk = true;
                    break;
                }
            }

            return bOk;
        }

        /// <summary>
        /// Handles a click on a monitor item. It reads the monitor from the item's DataContext,
        /// clears the list's visual selection and shows that monitor's messages. Red monitors can
        /// be chosen too, and then VisualizzaParametriMonitor disables saving.
        /// </summary>
        private void lstbSezCItemSelected(object sender, RoutedEventArgs e)
        {
            // Skips the selection made during start-up, before the grids are bound.
            if (InCarica)
                return;

            try
            {
                ListBoxItem item = e.Source as ListBoxItem;
                object obj = item.DataContext;

                Console.WriteLine("item selected");
                if (item.Content is ElencoMonior)
                {
                    // The visual selection is cleared, so the same monitor can be clicked again.
                    // The choice is kept in ID_MONITOR_Selezionato.
                    lstMonitor.UnselectAll();
                    ID_MONITOR_Selezionato = ((ElencoMonior)obj).IdMonitor;
                    StatoMonitorSelezionato = ((ElencoMonior)obj).Colore.ToString();
                }

                VisualizzaParametriMonitor(ID_MONITOR_Selezionato);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message.ToString(), "lstbSezCItemSelected", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        private void dbGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RigaSelezionataInLista(false);
        }

        /// <summary>
        /// Marks as selected, for the current monitor, either the message chosen in dbGrid1 or all
        /// messages (bTutti). Then it rebuilds dbGrid2. Marking an already selected message only
        /// sets SEL to 1 again, so dbGrid2 gets no duplicate.
        /// </summary>
        private void RigaSelezionataInLista(bool bTutti)
        {
            bool bOk = false;
            int vID = 0;

            // Rows of inactive monitors are never flagged. If the current monitor is red, bOk
            // stays false and the warning is shown instead.
            if (dbGrid1.Visibility == Visibility.Visible)
            {
                if (bTutti == false)
                {
                    if (dbGrid1.SelectedIndex < 0)
                    {
                        System.Windows.MessageBox.Show("Nessuna riga selezionata", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        return;
                    }

                    // Prendo il dato della riga selezionata
                    vID = ((ElencoMessaggi)dbGrid1.SelectedItem).ID;
                }

                bOk = false;
                for (int i = 0; i < lstElencoMessaggiMonitor.Count; i++)
                {
                    if (lstElencoMessaggiMonitor[i].MONITOR == ID_MONITOR_Selezionato && lstElencoMessaggiMonitor[i].ATTIVO == 1)
                    {
                        if (bTutti == false)
                        {
                            if (lstElencoMessaggiMonitor[i].ID == vID)
                            {
                                lstElencoMessaggiMonitor[i].SEL = 1;
                                bOk = true;
                                break;
                            }
                        }
                        else
                        {
                            lstElencoMessaggiMonitor[i].SEL = 1;
                            bOk = true;
                        }
                    }
                }

                // Also reached when the catalogue is empty, because the monitor then has no rows
                // to flag.
                if (bOk == false)
                {
                    System.Windows.MessageBox.Show("Il Monitor selezionato non è attivo per la visualizzazione della messaggistica.", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
                else
                {
                    // visualizzo i messaggi
                    List<ElencoMessaggiMonitor> lstListaSelezionati = new List<ElencoMessaggiMonitor>();
                    dbGrid2.ItemsSource = lstListaSelezionati;

                    for (int i = 0; i < lstElencoMessaggiMonitor.Count; i++)
                    {
                        if (lstElencoMessaggiMonitor[i].MONITOR == ID_MONITOR_Selezionato && lstElencoMessaggiMonitor[i].SEL == 1)
                        {
                            // devo visualizzare i selezionati
                            lstListaSelezionati.Add(new ElencoMessaggiMonitor { ID = lstElencoMessaggiMonitor[i].ID, MONITOR = lstElencoMessaggiMonitor[i].MONITOR, DESCRIZIONE = lstElencoMessaggiMonitor[i].DESCRIZIONE });
                        }
                    }

                    // The list was bound before it was filled. This second assignment plus Refresh
                    // makes the grid show its final contents.
                    dbGrid2.ItemsSource = lstListaSelezionati;
                    dbGrid2.Items.Refresh();

                    // The save buttons follow the number of selected messages, so with none
                    // selected saving is not allowed from this path.
                    if (lstListaSelezionati.Count > 0)
                    {
                        btnOK.IsEnabled = true;
                        btnOKEsci.IsEnabled = true;
                    }
                    else
                    {
                        btnOK.IsEnabled = false;
                        btnOKEsci.IsEnabled = false;
                    }
                }
            }
        }

        private void dbGrid2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RigaSelezionataElimina(false);
        }

        /// <summary>
        /// Clears SEL for the message chosen in dbGrid2, or for all of the current monitor's
        /// messages when bTutti is set, then rebuilds dbGrid2 from the remaining flags.
        /// </summary>
        private void RigaSelezionataElimina(bool bTutti)
        {
            int vID = 0;

            if (dbGrid2.Visibility == Visibility.Visible)
            {
                if (bTutti == false)
                {
                    if (dbGrid2.SelectedIndex < 0)
                    {
                        System.Windows.MessageBox.Show("Nessuna riga selezionata", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        return;
                    }

                    // Prendo il dato della riga selezionata
                    vID = ((ElencoMessaggiMonitor)dbGrid2.SelectedItem).ID;
                }

                for (int i = 0; i < lstElencoMessaggiMonitor.Count; i++)
                {
                    // Here the rows are matched by monitor only. ATTIVO is not checked, unlike
                    // when adding.
                    if (lstElencoMessaggiMonitor[i].MONITOR == ID_MONITOR_Selezionato)
                    {
                        if (bTutti == false)
                        {
                            if (lstElencoMessaggiMonitor[i].ID == vID)
                            {
                                lstElencoMessaggiMonitor[i].SEL = 0;
                                break;
                            }
                        }
                        else
                        {
                            lstElencoMessaggiMonitor[i].SEL = 0;
                        }
                    }
                }

                // Same rebuild as in RigaSelezionataInLista: a new list of copies is bound, filled
                // and refreshed. The save buttons keep their current state.
                List<ElencoMessaggiMonitor> lstListaSelezionati = new List<ElencoMessaggiMonitor>();
                dbGrid2.ItemsSource = lstListaSelezionati;

                for (int i = 0; i < lstElencoMessaggiMonitor.Count; i++)
                {
                    if (lstElencoMessaggiMonitor[i].MONITOR == ID_MONITOR_Selezionato && lstElencoMessaggiMonitor[i].SEL == 1)
                    {
                        // devo visualizzare i selezionati
                        lstListaSelezionati.Add(new ElencoMessaggiMonitor { ID = lstElencoMessaggiMonitor[i].ID, MONITOR = lstElencoMessaggiMonitor[i].MONITOR, DESCRIZIONE = lstElencoMessaggiMonitor[i].DESCRIZIONE });
                    }
                }

                dbGrid2.ItemsSource = lstListaSelezionati;
                dbGrid2.Items.Refresh();
            }
        }

        #region VALIDAZIONI
        /// <summary>
        /// Lets through a typed character only if it is a digit, or a "." when the box has no "."
        /// yet. For example, "80.5" can be typed, but a second "." is blocked.
        /// </summary>
        private void txtFrequenza_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var vVal = false;
            if (e.Text == ".")
            {
                if (!((TextBox)sender).Text.Contains("."))
                    vVal = true;
            }

            // Only the last character of the composed text is checked for being a digit.
            if (!(Char.IsDigit(e.Text, e.Text.Length - 1) || vVal))
                e.Handled = true;
        }

        /// <summary>
        /// Enter, Tab and page keys move focus to btnOK, so saving is one key press away after the
        /// speed is typed.
        /// </summary>
        private void txtFrequenza_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Next shares its value with Key.PageDown, and Key.Prior with Key.PageUp. Enum
            // ToString can give either name, which is why both page-up names are compared below.
            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Return" || e.Key.ToString() == "Tab")
            {
                btnOK.Focus();
            }
            else if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
            {
                btnOK.Focus();
            }
        }

        /// <summary>
        /// Resets the yellow highlight set in txtFrequenza_GotFocus.
        /// </summary>
        private void txtFrequenza_LostFocus(object sender, RoutedEventArgs e)
        {
            txtFrequenza.Background = System.Windows.Media.Brushes.White;
        }

        /// <summary>
        /// Yellow marks the speed box while it is being edited.
        /// </summary>
        private void txtFrequenza_GotFocus(object sender, RoutedEventArgs e)
        {
            txtFrequenza.Background = System.Windows.Media.Brushes.Yellow;
        }
        #endregion
        #endregion
    }
}
