/*
 * Lets the user set, monitor by monitor, how today's firing order is displayed: the number of
 * columns, the field numbers for each column, the scroll option, the font size and the setup type.
 * On load it builds one monitor entry and one default settings entry per screen in
 * clsINI.lstListaScreen. It then lists today's distinct CAMPO values from BATTERIE, deletes
 * ORDINE_TIRO rows not dated today, and overlays today's saved rows onto the default entries.
 * Clicking a monitor copies its entry into the controls. Saving replaces today's row for that
 * monitor with values read back from the controls. InCarica keeps the event handlers quiet while
 * loading, and inModifica becomes the dialog result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Windows.Input;
using System.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Data.Odbc;
using GestGare25_VS.Class;

namespace GestGare25_VS
{
    public partial class ImpostazioniOrdineDiTiro : Window
    {
        /// <summary>
        /// True from construction until the end of Window_ContentRendered, and again while
        /// btnSetupColori_Click reloads the combo. While it is set, the radio Checked handlers and
        /// the monitor click handler return at once, and VisualizzaParametriMonitor skips its "not
        /// active" warning.
        /// </summary>
        bool InCarica = true;               //se la finestre sta caricando
        /// <summary>
        /// Set to true only by a successful Salva. Window_Closing and btnChiudi_Click hand it back
        /// as DialogResult, so the caller can tell whether anything was saved.
        /// </summary>
        bool inModifica = false;
        /// <summary>
        /// Item source of lstMonitor, with one entry per screen and 1-based IdMonitor and Numero.
        /// LoadTableElencoMonitor reads the Note text ("Attivato" or "Disattivato") back to decide
        /// each monitor's ATTIVO flag.
        /// </summary>
        List<ElencoMonior> lstElencoMonior = new List<ElencoMonior>();      // lstElencoMonior
        /// <summary>
        /// Rows of the grid of today's fields. The first eight values fill CAMPO1, and later values
        /// fill CAMPO2 from the top row down. ControllaCampi checks the typed field numbers against
        /// both columns.
        /// </summary>
        List<ElencoCampi> lstElencoCampi = new List<ElencoCampi>();

        /// <summary>
        /// Working settings with one entry per monitor, matched by MONITOR. Entries start with
        /// defaults, are overlaid from today's ORDINE_TIRO rows, and are the source
        /// VisualizzaParametriMonitor copies into the controls.
        /// </summary>
        List<ElencoGruppiMonitor> lstElencoGruppiMonitor = new List<ElencoGruppiMonitor>();

        /// <summary>
        /// 1-based number of the monitor being edited. Salva uses it to pick both the database row
        /// to replace and the entry to write.
        /// </summary>
        int ID_MONITOR_Selezionato = 0;
        /// <summary>
        /// Colore string of the last monitor clicked in the list.
        /// </summary>
        string StatoMonitorSelezionato = "";

        /// <summary>
        /// Opaque green (A 255, R 0, G 255, B 0), used as Colore for monitors whose screen has
        /// ALERT equal to 2.
        /// </summary>
        byte colorA_Verde = 255;
        byte colorR_Verde = 000;
        byte colorG_Verde = 255;
        byte colorB_Verde = 000;

        /// <summary>
        /// Opaque red (A 255, R 255, G 0, B 0), used as Colore for every other monitor.
        /// </summary>
        byte colorA_Rosso = 255;
        byte colorR_Rosso = 255;
        byte colorG_Rosso = 000;
        byte colorB_Rosso = 000;
        /// <summary>
        /// One row of the monitor list; Colore holds the colour as a string from Color.ToString.
        /// </summary>
        private class ElencoMonior
        {
            public int IdMonitor { get; set; }
            public int Numero { get; set; }
            public string Colore { get; set; }
            public string Note { get; set; }
        }
        /// <summary>
        /// One grid row showing up to two field values side by side; CAMPO2 stays "" when there is
        /// no partner value.
        /// </summary>
        public class ElencoCampi
        {
            public string CAMPO1 { get; set; }
            public string CAMPO2 { get; set; }
        }
        /// <summary>
        /// In-memory copy of one monitor's ORDINE_TIRO settings; the BATC columns hold field
        /// numbers, with 0 meaning not displayed.
        /// </summary>
        public class ElencoGruppiMonitor
        {
            /// <summary>
            /// Entries built by LoadTableElencoMonitor carry -1 here, and CaricaParametriMonitorDB
            /// leaves it untouched.
            /// </summary>
            public int ID { get; set; }        
            /// <summary>
            /// ID of the TAB_CONFIGURAZIONE_ORDINE_TIRO row chosen in cmbTabSupport; it defaults to
            /// 1 when the source value is empty.
            /// </summary>
            public int ID_SETUP_ORDINE_TIRO { get; set; }
            public int MONITOR { get; set; }
            /// <summary>
            /// 1 when the screen's ALERT is 2, otherwise 0; entries with 0 are never shown,
            /// overlaid or saved.
            /// </summary>
            public int ATTIVO { get; set; }
            /// <summary>
            /// 1 once the entry holds settings to show and save; set by CaricaParametriMonitorDB
            /// for saved rows and by VisualizzaParametriMonitor when an active monitor is opened.
            /// </summary>
            public int SEL { get; set; }
            /// <summary>
            /// Column count: 2, 3 or 4, matching rbCampoi2, rbCampoi3 and rbCampoi4.
            /// </summary>
            public int BATVISMON { get; set; }
            /// <summary>
            /// BATC1 to BATC4 map to txtC1 to txtC4; BATC5 to BATC9 are kept from the database, and
            /// Salva always writes them as 0.
            /// </summary>
            public int BATC1 { get; set; }
            public int BATC2 { get; set; }
            public int BATC3 { get; set; }
            public int BATC4 { get; set; }
            public int BATC5 { get; set; }
            public int BATC6 { get; set; }
            public int BATC7 { get; set; }
            public int BATC8 { get; set; }
            public int BATC9 { get; set; }
            /// <summary>
            /// Scroll option 1, 2 or 3, matching rbBatScorrimento1 to rbBatScorrimento3.
            /// </summary>
            public int BATVID { get; set; }
            /// <summary>
            /// "P" or "M" pick the small or medium radio; any other value, including empty, shows
            /// the large one.
            /// </summary>
            public string SIZE_FONT { get; set; }
        }
        public ImpostazioniOrdineDiTiro()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The order of these calls matters. The combo must be filled first, because
        /// LoadTableElencoMonitor reads its selected value as each entry's default setup ID. The
        /// monitor entries must exist before CaricaParametriMonitorDB, which only updates entries
        /// and never adds them. Old rows are purged before the load, so only today's rows are read.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InCarica = true;
            SettaLingua();

            cmbTabSupport_Loaded();
           
            //Elenco Monitor
            LoadTableElencoMonitor();

            //Tabella Campi
            LoadTableCampi();

            //Pulisce la tabela degli ORDINI 
            clsDB.DeleteRecord("DELETE FROM visgare.ORDINE_TIRO where DATA_BATTERIE <> DATE(NOW())");

            //Carico la tabella BATTERIE_VIS_MONITOR
            CaricaParametriMonitorDB();


        }
        /// <summary>
        /// Runs after Window_Loaded with InCarica still true. Opening monitor 1 here therefore
        /// shows no warning even when that monitor is inactive; the save buttons are simply
        /// disabled.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {


            dbGrid1.ItemsSource = lstElencoCampi;
            dbGrid1.Items.Refresh();


            // The click handler returns early while InCarica is set, so the monitor ID is assigned
            // directly instead of through the selection.
            lstMonitor.SelectedItem = lstElencoMonior[0];
            ID_MONITOR_Selezionato = 1;
            VisualizzaParametriMonitor(ID_MONITOR_Selezionato);

            // Called directly because the Checked handlers skip their own call while loading.
            SettaColVis();

            InCarica = false;

        }
        /// <summary>
        /// Hands back whether a save happened, whichever way the window is closed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogResult = inModifica;
        }
        /// <summary>
        /// Fills cmbTabSupport with the setup types, showing TIPOLOGIA and using ID as the value.
        /// It then selects ID 1 when the table has rows, otherwise value 0. Errors are shown in a
        /// message box after the wait cursor is cleared.
        /// </summary>
        private void cmbTabSupport_Loaded()
        {// cmbTabSupport
            Mouse.OverrideCursor = Cursors.Wait;

            DataTable dt = new DataTable();
            try
            {
                //ricarico combo tipegare
                string query = " SELECT T1.ID as ID,T1.DESCRIZIONE AS TIPOLOGIA  FROM visgare.TAB_CONFIGURAZIONE_ORDINE_TIRO T1  ORDER BY T1.ID";

                GestGareC_Controller.UserController.ConnessioneDB_VS();
                dt = GestGareC_Controller.UserController.EseguiQuery_VS(query);
                cmbTabSupport.ItemsSource = dt.DefaultView;
                // DataColumn.ToString gives the column name here, so the display path is
                // "TIPOLOGIA" and the value path is "ID".
                cmbTabSupport.DisplayMemberPath = dt.Columns["TIPOLOGIA"].ToString();
                cmbTabSupport.SelectedValuePath = dt.Columns["ID"].ToString();

                if (dt.Rows.Count > 0)
                    cmbTabSupport.SelectedValue = 1;
                else
                    cmbTabSupport.SelectedValue = 0;

                Mouse.OverrideCursor = null;
            }
            catch (Exception errore)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(errore.Message.ToString(), "Load Table DB TAB_CONFIGURAZIONE_ORDINE_TIRO ", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Builds the monitor list from the screen settings, then adds one default settings entry
        /// per monitor. For example, three screens with ALERT 2, 0 and 2 give monitors 1, 2 and 3,
        /// coloured green, red and green, with ATTIVO 1, 0 and 1.
        /// </summary>
        private void LoadTableElencoMonitor()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                Color c;

                // This first colour is overwritten inside the loop for every screen.
                c = Color.FromArgb(colorA_Verde, colorR_Verde, colorG_Verde, colorB_Verde);
                lstElencoMonior.Clear();
                for (int i = 0; i < clsINI.lstListaScreen.Count; i++)
                {
                    if (clsINI.lstListaScreen[i].ALERT == 2)
                    {
                        c = Color.FromArgb(colorA_Verde, colorR_Verde, colorG_Verde, colorB_Verde);
                        // Colore receives the "#AARRGGBB" text of the colour, for example
                        // "#FF00FF00" for the green.
                        lstElencoMonior.Add(new ElencoMonior { IdMonitor = i + 1, Numero = i + 1, Colore = "" + c.ToString() + "", Note = "Attivato" });
                    }
                    else
                    {
                        c = Color.FromArgb(colorA_Rosso, colorR_Rosso, colorG_Rosso, colorB_Rosso);
                        lstElencoMonior.Add(new ElencoMonior { IdMonitor = i + 1, Numero = i + 1, Colore = "" + c.ToString() + "", Note = "Disattivato" });
                    }
                }

                //Riempo la tabella su visulizzo solo il campo di quella Batteria
                for (int y = 0; y < lstElencoMonior.Count; y++)
                {
                    int att = 0;
                    // ATTIVO is derived from the Note text set just above, so the two strings must
                    // stay in step.
                    if (lstElencoMonior[y].Note == "Attivato")
                        att = 1;

                    // Defaults: 2 columns, no fields (all BATC values 0), scroll option 1 and SEL
                    // 0. The setup ID is 1 when the combo text is empty, otherwise the combo's
                    // selected ID.
                    lstElencoGruppiMonitor.Add(
                        new ElencoGruppiMonitor
                        {
                            ID = -1,
                            ID_SETUP_ORDINE_TIRO = Convert.ToInt32(String.IsNullOrEmpty(cmbTabSupport.Text.ToString()) ? "1" : cmbTabSupport.SelectedValue.ToString()),
                            SEL = 0,
                            MONITOR = lstElencoMonior[y].Numero,
                            ATTIVO = att,
                            BATVISMON = 2,
                            BATC1 = 0,
                            BATC2 = 0,
                            BATC3 = 0,
                            BATC4 = 0,
                            BATC5 = 0,
                            BATC6 = 0,
                            BATC7 = 0,
                            BATC8 = 0,
                            BATC9 = 0,
                            BATVID = 1,
                        }
                    );
                }
                // The list is bound only after it is complete; Refresh redraws it because List<T>
                // raises no change notifications.
                lstMonitor.ItemsSource = lstElencoMonior;
                lstMonitor.Items.Refresh();

                Mouse.OverrideCursor = null;
            }
            catch (Exception errore)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(errore.Message.ToString(), "Load Elenco Monitor", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
        }
        /// <summary>
        /// Reads today's distinct fields and lays them out in two columns. z counts the values read
        /// and y is the row receiving a CAMPO2 value. For example, 11 values give 8 rows, and rows
        /// 1 to 3 receive values 9 to 11 as CAMPO2.
        /// </summary>
        private void LoadTableCampi()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            int y = 0;
            int z = 0;

            try
            {

                string sql = "select DISTINCT CAMPO from  BATTERIE   where DATA = DATE(NOW()) order by CAMPO";
                GestGareC_Controller.UserController.ConnessioneDB_VS();
                DataTable dt = GestGareC_Controller.UserController.EseguiQuery_VS(sql);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Only the first eight values open new rows; each later value pairs with an
                    // existing row.
                    if (z < 8)
                    {
                        lstElencoCampi.Add(
                            new ElencoCampi
                            {
                                CAMPO1 = dt.Rows[i][0].ToString(),
                                CAMPO2 = "",
                            });
                    }
                    else
                    {
                        lstElencoCampi[y].CAMPO2 = dt.Rows[i][0].ToString();
                        y++;
                    }
                    z++;
                }

                Mouse.OverrideCursor = null;
                return;
            }
            catch (Exception errore)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(errore.Message.ToString(), "Load Table DB BATTERIE", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Overlays today's saved rows onto the monitor entries. For each row, the first active
        /// entry with the same MONITOR gets SEL 1 and the row's values, while rows for inactive
        /// monitors are ignored. Entries without a row keep whatever they held before, so a reload
        /// after saving updates entries but never resets them.
        /// </summary>
        private void CaricaParametriMonitorDB()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {

                string sql = "select * FROM visgare.ORDINE_TIRO where  DATA_BATTERIE = DATE(NOW()) order by MONITOR";
                GestGareC_Controller.UserController.ConnessioneDB_VS();
                DataTable dt = GestGareC_Controller.UserController.EseguiQuery_VS(sql);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int y = 0; y < lstElencoGruppiMonitor.Count; y++)
                    {
                        // A value that Convert.ToInt32 cannot parse raises an exception, which the
                        // catch below reports in a message box.
                        if ((lstElencoGruppiMonitor[y].MONITOR == Convert.ToInt32(dt.Rows[i]["MONITOR"].ToString()))
                            && (lstElencoGruppiMonitor[y].ATTIVO == 1))
                        {
                            lstElencoGruppiMonitor[y].SEL = 1;
                            // Database nulls become empty strings through ToString and are
                            // replaced with defaults: setup 1, 2 columns, field 0 and scroll
                            // option 1.
                            lstElencoGruppiMonitor[y].ID_SETUP_ORDINE_TIRO = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["ID_SETUP_ORDINE_TIRO"].ToString()) ? "1" : dt.Rows[i]["ID_SETUP_ORDINE_TIRO"].ToString());
                            lstElencoGruppiMonitor[y].BATVISMON = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATVISMON"].ToString()) ? "2" : dt.Rows[i]["BATVISMON"].ToString());
                            lstElencoGruppiMonitor[y].BATC1 = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATC1"].ToString()) ? "0" : dt.Rows[i]["BATC1"].ToString());
                            lstElencoGruppiMonitor[y].BATC2 = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATC2"].ToString()) ? "0" : dt.Rows[i]["BATC2"].ToString());
                            lstElencoGruppiMonitor[y].BATC3 = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATC3"].ToString()) ? "0" : dt.Rows[i]["BATC3"].ToString());
                            lstElencoGruppiMonitor[y].BATC4 = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATC4"].ToString()) ? "0" : dt.Rows[i]["BATC4"].ToString());
                            lstElencoGruppiMonitor[y].BATC5 = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATC5"].ToString()) ? "0" : dt.Rows[i]["BATC5"].ToString());
                            lstElencoGruppiMonitor[y].BATC6 = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATC6"].ToString()) ? "0" : dt.Rows[i]["BATC6"].ToString());
                            lstElencoGruppiMonitor[y].BATC7 = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATC7"].ToString()) ? "0" : dt.Rows[i]["BATC7"].ToString());
                            lstElencoGruppiMonitor[y].BATC8 = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATC8"].ToString()) ? "0" : dt.Rows[i]["BATC8"].ToString());
                            lstElencoGruppiMonitor[y].BATC9 = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATC9"].ToString()) ? "0" : dt.Rows[i]["BATC9"].ToString());
                            lstElencoGruppiMonitor[y].BATVID = Convert.ToInt32(String.IsNullOrEmpty(dt.Rows[i]["BATVID"].ToString()) ? "1" : dt.Rows[i]["BATVID"].ToString());
                            // Copied as it stands; an empty value later selects the large font
                            // radio.
                            lstElencoGruppiMonitor[y].SIZE_FONT = dt.Rows[i]["SIZE_FONT"].ToString();
                            break;
                        }
                    }
                }

                Mouse.OverrideCursor = null;
                return;
            }
            catch (Exception errore)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(errore.Message.ToString(), "CaricaParametriMonitorDB", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Shows one monitor's settings in the controls. The controls are reset first: text boxes
        /// empty and 2 columns. An active entry for the selected monitor is then marked SEL 1, so
        /// an active monitor with no saved row opens with its defaults. Finally the entry's values
        /// are copied into the controls, and the save buttons are enabled only when a matching
        /// entry was found.
        /// </summary>
        private void VisualizzaParametriMonitor(int Monitor)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // iLingua 4 selects the Italian title text; any other value selects English.
            if (App.iLingua == 4)
                lblTitoloImpostazioni.Text = " Impostazioni Parametri Monitor " + Monitor.ToString();
            else
                lblTitoloImpostazioni.Text = " Settings Monitor Parameters " + Monitor.ToString();

            txtC1.Text = "";
            txtC2.Text = "";
            txtC3.Text = "";
            txtC4.Text = "";

            rbCampoi2.IsChecked = true;
            bool RP = false;
            bool MP = false;
            try
            {
                for (int i = 0; i < lstElencoGruppiMonitor.Count; i++)
                {
                    // This search uses the field ID_MONITOR_Selezionato, while the copy loop below
                    // uses the Monitor parameter; every caller passes that same field.
                    if ((lstElencoGruppiMonitor[i].MONITOR == ID_MONITOR_Selezionato)
                        && (lstElencoGruppiMonitor[i].ATTIVO == 1))
                    {
                        lstElencoGruppiMonitor[i].SEL = 1;
                        MP = true;
                        break;
                    }
                }
                // While loading, the warning is skipped and the code runs on, finds no entry, and
                // disables the save controls below.
                if (MP == false && InCarica == false)
                {
                    Mouse.OverrideCursor = null;
                    if (App.iLingua == 4)
                        MessageBox.Show("Il Monitor selezionato non è attivo per la visualizzazione dell'ordine di tiro.", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    else
                        MessageBox.Show("The selected Monitor is not active for the display of the firing order.", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                for (int i = 0; i < lstElencoGruppiMonitor.Count; i++)
                {

                    if (lstElencoGruppiMonitor[i].MONITOR == Monitor
                        && lstElencoGruppiMonitor[i].SEL == 1
                        && lstElencoGruppiMonitor[i].ATTIVO == 1)
                    {
                        // A value of 0 leaves the box empty, matching the on-screen note that 0 or
                        // blank means not displayed.
                        if (lstElencoGruppiMonitor[i].BATC1 > 0) txtC1.Text = lstElencoGruppiMonitor[i].BATC1.ToString();
                        if (lstElencoGruppiMonitor[i].BATC2 > 0) txtC2.Text = lstElencoGruppiMonitor[i].BATC2.ToString();
                        if (lstElencoGruppiMonitor[i].BATC3 > 0) txtC3.Text = lstElencoGruppiMonitor[i].BATC3.ToString();
                        if (lstElencoGruppiMonitor[i].BATC4 > 0) txtC4.Text = lstElencoGruppiMonitor[i].BATC4.ToString();

                        // BATVISMON 2 and 3 select their radios; any other value selects 4
                        // columns.
                        if (lstElencoGruppiMonitor[i].BATVISMON == 2) rbCampoi2.IsChecked = true;
                        else
                            if (lstElencoGruppiMonitor[i].BATVISMON == 3) rbCampoi3.IsChecked = true;
                        else
                            rbCampoi4.IsChecked = true;

                        // Setting a radio fires its Checked handler only outside loading, so
                        // visibility is also refreshed directly here.
                        SettaColVis();


                        if (lstElencoGruppiMonitor[i].BATVID == 1) rbBatScorrimento1.IsChecked = true;
                        else
                            if (lstElencoGruppiMonitor[i].BATVID == 2) rbBatScorrimento2.IsChecked = true;
                        else
                            rbBatScorrimento3.IsChecked = true;

                        if (lstElencoGruppiMonitor[i].SIZE_FONT == "P") rbGrandezzaFontP.IsChecked = true;
                        else
                            if (lstElencoGruppiMonitor[i].SIZE_FONT == "M") rbGrandezzaFontM.IsChecked = true;
                        else
                            rbGrandezzaFontG.IsChecked = true;

                               
                               
                        cmbTabSupport.SelectedValue = lstElencoGruppiMonitor[i].ID_SETUP_ORDINE_TIRO;
                        RP = true;
                    }
                }

                // When no active entry matched, the combo goes back to setup 1 and the combo and
                // both save buttons are disabled until an active monitor is chosen.
                if (RP == true)
                {
                    cmbTabSupport.IsEnabled = true;
                    btnOK.IsEnabled = true;
                    btnOKEsci.IsEnabled = true;
                }
                else
                {
                    cmbTabSupport.SelectedValue = 1;
                    cmbTabSupport.IsEnabled = false;
                    btnOK.IsEnabled = false;
                    btnOKEsci.IsEnabled = false;
                }


                Mouse.OverrideCursor = null;
            }
            catch (Exception errore)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(errore.Message.ToString(), "VisualizzaParametriMonitor", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            finally
            {


            }
        }
        /// <summary>
        /// After saving, the entries are reloaded from the database, because Salva writes values
        /// straight from the controls without updating the in-memory entry.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

            if (ControllaCampi())
            {
                Salva();
                CaricaParametriMonitorDB();
            }
        }
        /// <summary>
        /// Salva reports its own errors and returns no result, so once validation passes the window
        /// closes either way. Close then runs Window_Closing, which sets the dialog result.
        /// </summary>
        private void btnOKEsci_Click(object sender, RoutedEventArgs e)
        {
            if (ControllaCampi())
            {
                Salva();
                Close();
            }
        }
        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it, and Window_Closing
        /// then assigns the same value again.
        /// </summary>
        private void btnChiudi_Click(object sender, RoutedEventArgs e)
        {

            DialogResult = inModifica;
        }
        /// <summary>
        /// Opens the setup editor for the currently selected setup ID, or ID 1 when the combo text
        /// is empty. If the editor returns true or null, the combo is rebuilt and that ID
        /// reselected, with InCarica raised during the rebuild.
        /// </summary>
        private void btnSetupColori_Click(object sender, RoutedEventArgs e)
        {
            int l_Id = Convert.ToInt32(String.IsNullOrEmpty(cmbTabSupport.Text.ToString()) ? "1" : cmbTabSupport.SelectedValue.ToString());

            // Colours, font and speed of the selected type (SETUP_ORDINE_TIRO); its type button opens Supporto.
            SetupOrdineTiro wSetupOrdineTiro = new SetupOrdineTiro(l_Id);
            bool? dlgRes = wSetupOrdineTiro.ShowDialog();
            if (dlgRes != false)
            {
                InCarica = true;
                cmbTabSupport_Loaded();
                cmbTabSupport.SelectedValue = l_Id;
                InCarica = false;
            }
        }
        /// <summary>
        /// Sets every caption in Italian when App.iLingua is 4, otherwise in English. The
        /// parameters title names monitor 1, because that is the monitor Window_ContentRendered
        /// opens first.
        /// </summary>
        private void SettaLingua()
        {
            if (App.iLingua == 4)
            {
                this.Title = "Impostazione Visualizzazione Ordine Tiro";
                lblTitoloInfo.Text = "   Pannello di Configurazione ORDINE TIRO";
                txtAttenzione.Text = "ATTENZIONE:";
                txtAttenzioneInfo.Text = "Cliccare sul Monitor Verde desiderato per impostare i vari parametri di visualizzazione  ";
                lblTitoloInfoBox.Text = "Legenda Monitor";
                lblTitoloInfoBoxVerde.Text = "Selezionato";
                lblTitoloInfoBoxRosso.Text = "Escluso";
                lblTitoloElencoMonitor.Text = "   Elenco Monitor";
                lblTitoloImpostazioni.Text = " Impostazioni Parametri Monitor 1";
                lblTitoloGruppo1.Text = "Gruppi Disponibili";
                lblFiltraColonna.Content = "Visualizzazione a:";
                rbCampoi2.Content = "2 colonne";
                rbCampoi3.Content = "3 colonne";
                rbCampoi4.Content = "4 colonne";
                lblNote1.Content = "NOTE: Immettere numero campo da visualizzare";
                lblNote2.Content = "in sequenza per ciascuna colonna ";
                lblNote3.Content = "[0 o Vuoto= NON VISUALIZZARE]";
                lblSeq1.Content = "Sequenza";
                lblScorrimentoVideata.Content = "Batteria Scorrimento Videata:";
                lblFiltraNome.Content = "Tipologia Setup Impostazioni";
                txtSetupColori.Text = "Gestione Impostazioni e Colori Griglia";
                lblTitleGrandezzaFont.Content = "Grandezza Font:";
                rbGrandezzaFontP.Content = "Piccolo";
                rbGrandezzaFontM.Content = "Medio";
                rbGrandezzaFontG.Content = "Grande";

                btnOK.Content = "Salva";
                btnOKEsci.Content = "Salva/Esci";
                btnChiudi.Content = "Chiudi";


            }
            else //English
            {
                this.Title = "Shooting Order Display Setting";
                lblTitoloInfo.Text = "   SHOOTING ORDER CONFIGURATION PANEL";
                txtAttenzione.Text = "CAUTION:";
                txtAttenzioneInfo.Text = "Click on the desired Green Monitor to set the various display parameters                 ";
                lblTitoloInfoBox.Text = "Monitor Legend";
                lblTitoloInfoBoxVerde.Text = "Selected";
                lblTitoloInfoBoxRosso.Text = "Excluding";
                lblTitoloElencoMonitor.Text = "   Monitor List";
                lblTitoloImpostazioni.Text = " Settings Monitor Parameters 1";
                lblTitoloGruppo1.Text = "Available Groups";
                lblFiltraColonna.Content = "Display a:";
                rbCampoi2.Content = "2 columns";
                rbCampoi3.Content = "3 columns";
                rbCampoi4.Content = "4 columns";
                lblNote1.Content = "NOTES: Enter the field number to be displayed";
                lblNote2.Content = "in sequence for each column ";
                lblNote3.Content = "[0 or Blank = DO NOT DISPLAY]";
                lblSeq1.Content = "Sequence";
                lblScorrimentoVideata.Content = "Screen Scroll Battery:";
                lblFiltraNome.Content = "Setup Type Settings";
                txtSetupColori.Text = "Grid Settings and Colors Management";
                lblTitleGrandezzaFont.Content = "Font Size:";
                rbGrandezzaFontP.Content = "Small";
                rbGrandezzaFontM.Content = "Middle";
                rbGrandezzaFontG.Content = "Great";


                btnOK.Content = "Save";
                btnOKEsci.Content = "Save/Exit";
                btnChiudi.Content = "Close";
            }
        }
        /// <summary>
        /// Normalises a text box value for the numeric SQL columns: "12" gives "12", "007" gives
        /// "7", and "" or any non-integer text gives "0".
        /// </summary>
        private string ValoreCampo(string testo)
        {
            int valore;
            return int.TryParse(testo, out valore) ? valore.ToString() : "0";
        }
        /// <summary>
        /// Turns the radios into stored codes: columns 2, 3 or 4 (2 when neither 3 nor 4 is
        /// checked), scroll 1, 2 or 3, and font "P", "M" or "G". It then replaces today's row for
        /// the selected monitor. On success it shows a confirmation, sets inModifica and moves
        /// focus to Chiudi; on an exception it reports the error and returns before either.
        /// </summary>
        private void Salva()
        {

            string sql="";
            DateTime dataCopy = DateTime.Now;
            int visMon = 2;
            if (rbCampoi3.IsChecked == true) visMon = 3;
            else
            if (rbCampoi4.IsChecked == true) visMon = 4;

            int BATVID = 1;
            if (rbBatScorrimento2.IsChecked == true) BATVID = 2;
            else
            if (rbBatScorrimento3.IsChecked == true) BATVID = 3;

           // The chain below always reassigns this value; "G" is chosen when neither the small nor
           // the medium radio is checked.
           string  SIZE_FONT= "M";
            if (rbGrandezzaFontP.IsChecked == true) SIZE_FONT = "P";
            else
            if (rbGrandezzaFontM.IsChecked == true) SIZE_FONT = "M";
            else
            SIZE_FONT = "G";

            // Today's row for the monitor is deleted before the insert, so the table keeps at most
            // one row per monitor per day. If the insert then fails, the monitor has no row for
            // today.
            try {
               

                //se il monitor selezioanto collideva gia con un'altro elo cancello.
                clsDB.DeleteRecord("DELETE FROM visgare.ORDINE_TIRO where MONITOR=" + ID_MONITOR_Selezionato.ToString() + " and  DATA_BATTERIE=DATE(NOW())");

                //Preparo le stringhe delle Batteria da caricare
                for (int i = 0; i < lstElencoGruppiMonitor.Count; i++)
                {
                    // Matches the single entry of the monitor being edited, provided
                    // VisualizzaParametriMonitor marked it SEL 1 and it is active.
                    if (lstElencoGruppiMonitor[i].SEL == 1
                        && lstElencoGruppiMonitor[i].ATTIVO == 1
                        && lstElencoGruppiMonitor[i].MONITOR == ID_MONITOR_Selezionato)
                    {
                        // Values come from the controls, not from the entry: the combo's setup ID,
                        // the column code, the four field numbers through ValoreCampo, 0 for BATC5
                        // to BATC9, the scroll code and the font letter. The date is set by the
                        // database with DATE(NOW()).
                        sql = "INSERT INTO visgare.ORDINE_TIRO " +
                              " (`DATA_BATTERIE`,`ID_SETUP_ORDINE_TIRO`,`MONITOR`,`BATVISMON`, " +
                              " `BATC1`,`BATC2`,`BATC3`,`BATC4`,`BATC5`,`BATC6`,`BATC7`,`BATC8`,`BATC9`,`BATVID`,`SIZE_FONT`)  " +
                              " VALUES (" +
                                "DATE(NOW()), " +
                              " '" + this.cmbTabSupport.SelectedValue.ToString() + "', " +
                              " '" + lstElencoGruppiMonitor[i].MONITOR.ToString() + "', " +
                              " '" + visMon.ToString() + "', " +
                              " " + ValoreCampo(this.txtC1.Text) + ", " +
                              " " + ValoreCampo(this.txtC2.Text) + ", " +
                              " " + ValoreCampo(this.txtC3.Text) + ", " +
                              " " + ValoreCampo(this.txtC4.Text) + ", 0, 0, 0, 0, 0, " +
                              " '" + BATVID.ToString() + "', " +
                              " '" + SIZE_FONT + "')";
                        bool X = GestGareC_Controller.UserController.EseguiQueryGenerica_VS(sql);
                    }
                }

                if (App.iLingua == 4)
                    MessageBox.Show("Salvataggio Effettuato!", "Informazione", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                else
                    MessageBox.Show("Saving made!", "Information", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                inModifica = true;
            }
            catch (Exception errore)
            {
                MessageBox.Show(errore.Message.ToString(), "Save ORDINE_TIRO", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            finally
            {

            }

            this.btnChiudi.Focus();
        }
        /// <summary>
        /// Checks that the typed field numbers exist in today's field grid for the visible columns.
        /// Matching is exact string equality against CAMPO1 or CAMPO2, so "07" does not match "7".
        /// For example, with fields 3, 5 and 7 and 2 columns, C1 "5" and C2 "9" fail, show a
        /// warning, focus txtC1 and return false.
        /// </summary>
        private bool ControllaCampi()
        {

            //controllo.
            bool ec1 = false;
            // Each flag turns true once its non-blank box equals any grid value; a blank box keeps
            // its flag false.
            bool ec2 = false;
            bool ec3 = false;
            bool ec4 = false;
            for (int i = 0; i < lstElencoCampi.Count; i++)
            {
                if (this.txtC1.Text.Trim().Length > 0
                                   && (txtC1.Text == lstElencoCampi[i].CAMPO1.ToString()
                                   || txtC1.Text == lstElencoCampi[i].CAMPO2.ToString()))
                    ec1 = true;

                if (this.txtC2.Text.Trim().Length > 0
                    && (txtC2.Text == lstElencoCampi[i].CAMPO1.ToString()
                    || txtC2.Text == lstElencoCampi[i].CAMPO2.ToString()))
                    ec2 = true;

                if (this.txtC3.Text.Trim().Length > 0
                    && (txtC3.Text == lstElencoCampi[i].CAMPO1.ToString()
                    || txtC3.Text == lstElencoCampi[i].CAMPO2.ToString()))
                    ec3 = true;

                if (this.txtC4.Text.Trim().Length > 0
                    && (txtC4.Text == lstElencoCampi[i].CAMPO1.ToString()
                    || txtC4.Text == lstElencoCampi[i].CAMPO2.ToString()))
                    ec4 = true;
            }

            // Columns are only required when there are enough fields: 2 columns need more than one
            // field, while 3 and 4 columns need at least three. With fewer fields the check
            // passes.
            if (rbCampoi2.IsChecked == true && lstElencoCampi.Count > 1)
            {
                if (ec1 == false || ec2 == false)
                {
                    if (App.iLingua == 4)
                        MessageBox.Show("Controllare i valori dei campi inserite nelle prime 2 colonne", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    else
                        MessageBox.Show("Check the values \u200B\u200Bof the fields inserted in the first 2 columns", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    txtC1.Focus();

                    return false;
                }
            }
            if (rbCampoi3.IsChecked == true && lstElencoCampi.Count > 2)
            {
                if (ec1 == false || ec2 == false || ec3 == false)
                {
                    if (App.iLingua == 4)
                        MessageBox.Show("Controllare i valori dei campi inserite nelle prime 3 colonne", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    else
                        MessageBox.Show("Check the values \u200B\u200Bof the fields inserted in the first 3 columns", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    txtC3.Focus();
                    return false;
                }
            }
            if (rbCampoi4.IsChecked == true && lstElencoCampi.Count > 2)
            {
                if (ec1 == false || ec2 == false || ec3 == false || ec4 == false)
                {
                    if (App.iLingua == 4)
                        MessageBox.Show("Controllare i valori dei campi inserite nelle prime 4 colonne", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    else
                        MessageBox.Show("Check the values \u200B\u200Bof the fields inserted in the first 4 columns", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    txtC4.Focus();
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Opens the clicked monitor unless the window is loading. The list selection is cleared
        /// after the monitor ID and colour are read from the item's data. Any exception, such as a
        /// source that is not a ListBoxItem, is reported in a message box.
        /// </summary>
        private void lstbSezCItemSelected(object sender, RoutedEventArgs e)
        {
            if (InCarica == true) return;
            try
            {
                ListBoxItem item = e.Source as ListBoxItem;
                object itemData = item.DataContext;
                Console.WriteLine("item selected");
                if (item.Content is ElencoMonior)
                {
                    lstMonitor.UnselectAll();
                    this.ID_MONITOR_Selezionato = ((ElencoMonior)itemData).IdMonitor;
                    this.StatoMonitorSelezionato = ((ElencoMonior)itemData).Colore;
                }
                VisualizzaParametriMonitor(this.ID_MONITOR_Selezionato);
            }
            catch (Exception errore)
            {
                MessageBox.Show(errore.Message.ToString(), "lstbSezCItemSelected", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }
        /// <summary>
        /// Key.Next shares its value with PageDown and Key.Prior with PageUp, and ToString may
        /// return either name, so both names are compared. Both directions lead to btnOK.
        /// </summary>
        private void cmbTabSupport_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Tab" || e.Key.ToString() == "Return")
            {
                this.btnOK.Focus();
            }
            else if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
            {
                this.btnOK.Focus();
            }
        }
        /// <summary>
        /// The focused input is highlighted in yellow, and LostFocus restores white.
        /// </summary>
        private void cmbTabSupport_GotFocus(object sender, RoutedEventArgs e)
        {
            cmbTabSupport.Background = Brushes.Yellow;
        }
        private void cmbTabSupport_LostFocus(object sender, RoutedEventArgs e)
        {
            cmbTabSupport.Background = Brushes.White;
        }
        /// <summary>
        /// Forward keys and Tab move to txtC1, and backward keys move to txtC4. The same mapping is
        /// used for all three column radios.
        /// </summary>
        private void rbCampoi2_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Return")
            {
                this.txtC1.Focus();
            }
            else if (e.Key.ToString() == "Tab")
            {
                this.txtC1.Focus();
            }
            else if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
            {
                this.txtC4.Focus();
            }
        }
        private void rbCampoi3_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Return")
            {
                this.txtC1.Focus();
            }
            else if (e.Key.ToString() == "Tab")
            {
                this.txtC1.Focus();
            }
            else if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
            {
                this.txtC4.Focus();
            }
        }
        private void rbCampoi4_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Return")
            {
                this.txtC1.Focus();
            }
            else if (e.Key.ToString() == "Tab")
            {
                this.txtC1.Focus();
            }
            else if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
            {
                this.txtC4.Focus();
            }
        }
        /// <summary>
        /// Blocks a text input whose last character is not a digit. isStrikeout is always false, so
        /// only the digit test decides; typing "a" is rejected and "4" passes.
        /// </summary>
        private void txtC1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isStrikeout = false;
            if (!char.IsDigit(e.Text, e.Text.Length - 1) && !(isStrikeout))
                e.Handled = true;
        }
        /// <summary>
        /// Forward keys move C1, C2, C3, C4 and then btnOK; backward keys move C4, C3, C2, C1 and
        /// then btnOK.
        /// </summary>
        private void txtC1_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Return" ||
                e.Key.ToString() == "Tab")
            {
                this.txtC2.Focus();
            }

            else if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
            {
                this.btnOK.Focus();
            }
        }
        private void txtC1_LostFocus(object sender, RoutedEventArgs e)
        {
            txtC1.Background = Brushes.White;
        }
        private void txtC1_GotFocus(object sender, RoutedEventArgs e)
        {
            txtC1.Background = Brushes.Yellow;
        }
        private void txtC2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isStrikeout = false;
            if (!char.IsDigit(e.Text, e.Text.Length - 1) && !(isStrikeout))
                e.Handled = true;
        }
        /// <summary>
        /// Forward goes to txtC3 and backward to txtC1.
        /// </summary>
        private void txtC2_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Return" ||
                e.Key.ToString() == "Tab")
            {
                this.txtC3.Focus();
            }

            else if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
            {
                this.txtC1.Focus();
            }
        }
        private void txtC2_LostFocus(object sender, RoutedEventArgs e)
        {
            txtC2.Background = Brushes.White;
        }
        private void txtC2_GotFocus(object sender, RoutedEventArgs e)
        {
            txtC2.Background = Brushes.Yellow;
        }
        private void txtC3_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isStrikeout = false;
            if (!char.IsDigit(e.Text, e.Text.Length - 1) && !(isStrikeout))
                e.Handled = true;
        }
        /// <summary>
        /// Forward goes to txtC4 and backward to txtC2.
        /// </summary>
        private void txtC3_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Return" ||
                e.Key.ToString() == "Tab")
            {
                this.txtC4.Focus();
            }

            else if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
            {
                this.txtC2.Focus();
            }
        }
        private void txtC3_LostFocus(object sender, RoutedEventArgs e)
        {
            txtC3.Background = Brushes.White;
        }
        private void txtC3_GotFocus(object sender, RoutedEventArgs e)
        {
            txtC3.Background = Brushes.Yellow;
        }
        private void txtC4_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            bool isStrikeout = false;
            if (!char.IsDigit(e.Text, e.Text.Length - 1) && !(isStrikeout))
                e.Handled = true;
        }
        /// <summary>
        /// Forward goes to btnOK and backward to txtC3.
        /// </summary>
        private void txtC4_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.ToString() == "Next" || e.Key.ToString() == "Return" ||
                e.Key.ToString() == "Tab")
            {
                this.btnOK.Focus();
            }
            else if (e.Key.ToString() == "PageUp" || e.Key.ToString() == "Prior")
            {
                this.txtC3.Focus();
            }
        }
        private void txtC4_LostFocus(object sender, RoutedEventArgs e)
        {
            txtC4.Background = Brushes.White;
        }
        private void txtC4_GotFocus(object sender, RoutedEventArgs e)
        {
            txtC4.Background = Brushes.Yellow;
        }
        /// <summary>
        /// Ignored while loading; VisualizzaParametriMonitor and Window_ContentRendered call
        /// SettaColVis themselves at that time.
        /// </summary>
        private void rbCampoi2_Checked(object sender, RoutedEventArgs e)
        {
            if (InCarica == true) return;
            SettaColVis();
        }
        private void rbCampoi3_Checked(object sender, RoutedEventArgs e)
        {
            if (InCarica == true) return;
            SettaColVis();
        }
        private void rbCampoi4_Checked(object sender, RoutedEventArgs e)
        {
            if (InCarica == true) return;
            SettaColVis();
        }
        /// <summary>
        /// Shows the labels and text boxes for as many columns as the checked radio: 2 hides
        /// columns 3 and 4, 3 hides column 4, and any other state shows all four. Collapsing only
        /// hides the boxes; their text stays, and Salva writes all four.
        /// </summary>
        private void SettaColVis()
        {
            if (rbCampoi2.IsChecked == true)
            {
                lblCol3.Visibility = Visibility.Collapsed;
                lblCol4.Visibility = Visibility.Collapsed;
                txtC3.Visibility = Visibility.Collapsed;
                txtC4.Visibility = Visibility.Collapsed;
            }
            else if (rbCampoi3.IsChecked == true)
            {
                lblCol3.Visibility = Visibility.Visible;
                lblCol4.Visibility = Visibility.Collapsed;
                txtC3.Visibility = Visibility.Visible;
                txtC4.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblCol3.Visibility = Visibility.Visible;
                lblCol4.Visibility = Visibility.Visible;
                txtC3.Visibility = Visibility.Visible;
                txtC4.Visibility = Visibility.Visible;
            }
        }
    }
}
