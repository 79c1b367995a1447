/*
 * Lets the user choose, per monitor, which ranking groups of today's races are shown, together
 * with a setup type and a font size, and stores the choice in visgare.GRUPPI. On load it fills the
 * setup-type combo, builds the monitor list from clsINI.lstListaScreen, and reads a catalog of
 * groups from gestgaredb for races running today. It then crosses that catalog with the monitors
 * into lstElencoGruppiMonitor, whose SEL flag marks the groups chosen for each monitor.
 * CaricaParametriMonitorDB sets those flags from visgare.GRUPPI and copies the selected monitor's
 * choices into lstElencoGruppiMonitorTmp, the list bound to dbGrid2; the arrow buttons edit both
 * lists, and Salva rewrites the monitor's rows from the Tmp list. ID_MONITOR_Selezionato is the
 * shared state that the reload, the arrow buttons and Salva filter on, and InCarica suppresses
 * monitor-click handling while the window loads or reloads.
 */
using GestGare25_VS.Class;
using GestGareC_Controller;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GestGare25_VS
{
    /// <summary>
    /// Logica di interazione per ImpostazioniClassifiche.xaml
    /// </summary>
    public partial class ImpostazioniClassifiche : Window
    {
        #region  VARIABILI GLOBALI

        // BOOLEANI
        private bool InCarica = true;
        /// <summary>
        /// Becomes true only after Salva completes without an exception; Window_Closing then skips
        /// its own INI write and returns this value as DialogResult, so the caller sees true only
        /// when something was saved.
        /// </summary>
        private bool inModifica = false;

        // INT
        private int ID_MONITOR_Selezionato = 0;

        // STRING
        private string StatoMonitorSelezionato = "";

        // COLORI 
        private byte colorA_Verde = 255;
        /// <summary>
        /// Together with colorA_Verde above, these form opaque green (#FF00FF00 as a Color string)
        /// for monitors whose ALERT is 1; the four Rosso bytes form opaque red (#FFFF0000) for all
        /// other monitors.
        /// </summary>
        private byte colorR_Verde = 0;
        private byte colorG_Verde = 255;
        private byte colorB_Verde = 0;
        private byte colorA_Rosso = 255;
        private byte colorR_Rosso = 255;
        private byte colorG_Rosso = 0;
        private byte colorB_Rosso = 0;

        #endregion

        #region CLASSI       

        /// <summary>
        /// Row of the monitor list: IdMonitor and Numero both hold the 1-based position in
        /// clsINI.lstListaScreen, Colore holds the ARGB string of the status colour, and Note is
        /// either Attivato or Disattivato, which LoadTableGruppi later turns into ATTIVO.
        /// </summary>
        private class ElencoMonior
        {
            public Int32 IdMonitor { get; set; }
            public Int32 Numero { get; set; }
            public string Colore { get; set; }
            public string Note { get; set; }
        }

        /// <summary>
        /// One entry of the catalog of rankings available today, shown in dbGrid1; ID is assigned
        /// by LoadTableGruppi in separate ranges per source and is the key the per-monitor lists
        /// use to refer back to the entry.
        /// </summary>
        public class ElencoGruppi
        {
            public Int32 ID { get; set; }
            public string SP { get; set; }
            public string GARA { get; set; }
            public string GRUPPO { get; set; }
        }

        /// <summary>
        /// Pairing of one catalog entry (same ID) with one monitor. ATTIVO copies the monitor's
        /// active state, SEL is 1 while the group is chosen for that monitor, and
        /// ID_SETUP_CLASSIFICA and SIZE_FONT carry the values read from visgare.GRUPPI.
        /// </summary>
        public class ElencoGruppiMonitor
        {
            public Int32 ID { get; set; }
            public Int32 ID_SETUP_CLASSIFICA { get; set; }
            public Int32 MONITOR { get; set; }
            public Int32 ATTIVO { get; set; }
            public Int32 SEL { get; set; }
            public string SP { get; set; }
            public string GARA { get; set; }
            public string GRUPPO { get; set; }
            public string SIZE_FONT { get; set; }

        }

        #endregion

        #region LISTE

        /// <summary>
        /// Bound to lstMonitor and rebuilt from clsINI.lstListaScreen by LoadTableElencoMonitor.
        /// </summary>
        private List<ElencoMonior> lstElencoMonior = new List<ElencoMonior>();
        /// <summary>
        /// Catalog of groups, filled once at load and bound to dbGrid1 in Window_ContentRendered.
        /// </summary>
        private List<ElencoGruppi> lstElencoGruppiOri = new List<ElencoGruppi>();
        /// <summary>
        /// One entry per monitor and catalog group, with monitors as the outer loop: 3 monitors and
        /// 10 groups give 30 entries, the first ten belonging to monitor 1. It holds the SEL state
        /// for every monitor at once.
        /// </summary>
        private List<ElencoGruppiMonitor> lstElencoGruppiMonitor = new List<ElencoGruppiMonitor>();

        /// <summary>
        /// Groups shown in dbGrid2 for the selected monitor only. It is rebuilt from the database
        /// on each monitor change and replaced by a new list when rows are removed, so dbGrid2 is
        /// rebound after every change.
        /// </summary>
        private List<ElencoGruppiMonitor> lstElencoGruppiMonitorTmp = new List<ElencoGruppiMonitor>();

        #endregion

        #region FUNZIONI

        public ImpostazioniClassifiche()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the grid headers from the language table and every other caption from fixed
        /// strings. In each table row, column 2 holds the object name and column App.iLingua holds
        /// the text in the current language.
        /// </summary>
        private void SettaLingua()
        {
            Console.Write(App.dsLingua);

            App.dataViewLingua = App.dsLingua.Tables[0].DefaultView;
            // Keeps only DataGrid entries whose name contains CLASSIFICHE; the filter sets the
            // view's Count, which bounds the loop.
            App.dataViewLingua.RowFilter = string.Format(" TIPO_OGGETTO='DataGrid' and NOME_OGGETTO LIKE '%{0}%'", "CLASSIFICHE");
            for (int i = 0; i < App.dataViewLingua.Count; i++)
            {
                if (App.dataViewLingua.Table.Rows[i][2].ToString() == "CLASSIFICHE_SP")
                {
                    // Each dbGrid1 column sits one position to the right of its dbGrid2
                    // counterpart, so SP goes to column 2 of dbGrid1 and column 1 of dbGrid2.
                    dbGrid1.Columns[2].Header = App.dataViewLingua.Table.Rows[i][App.iLingua].ToString();
                    dbGrid2.Columns[1].Header = App.dataViewLingua.Table.Rows[i][App.iLingua].ToString();
                }
                else if (App.dataViewLingua.Table.Rows[i][2].ToString() == "CLASSIFICHE_GARA")
                {
                    dbGrid1.Columns[3].Header = App.dataViewLingua.Table.Rows[i][App.iLingua].ToString();
                    dbGrid2.Columns[2].Header = App.dataViewLingua.Table.Rows[i][App.iLingua].ToString();
                }
                else if (App.dataViewLingua.Table.Rows[i][2].ToString() == "CLASSIFICHE_GRUPPO")
                {
                    dbGrid1.Columns[4].Header = App.dataViewLingua.Table.Rows[i][App.iLingua].ToString();
                    dbGrid2.Columns[3].Header = App.dataViewLingua.Table.Rows[i][App.iLingua].ToString();
                }
            };

            // A value of 4 selects the Italian captions; any other value selects the English ones.
            if (App.iLingua == 4)
           {
                Title = "Impostazione Visualizzazione Classifiche";
                lblTitoloInfo.Text = "   Pannello di Configurazione CLASSIFICHE";
                txtAttenzione.Text = "ATTENZIONE:";
                txtAttenzioneInfo.Text = "Cliccare sul Monitor Verde desiderato per impostare i vari parametri di visualizzazione  ";
                lblTitoloInfoBox.Text = "Legenda Monitor";
                lblTitoloInfoBoxVerde.Text = "Selezionato";
                lblTitoloInfoBoxRosso.Text = "Escluso";
                lblTitoloElencoMonitor.Text = "   Elenco Monitor";
                // Ends in 1 because monitor 1 is shown first; VisualizzaParametriMonitor rewrites
                // it with the number actually selected.
                lblTitoloImpostazioni.Text = " Impostazioni Parametri Monitor 1";
                lblTitoloGruppo1.Text = "Gruppi Disponibili";
                lblTitoloGruppo2.Text = "Gruppi Selezionati";
                lblFiltraNome.Content = "Tipologia Setup Impostazioni";
                txtSetupColori.Text = "Gestione Impostazioni e Colori Griglia";
                lblTitleGrandezzaFont.Content = "Grandezza Font:";
                rbGrandezzaFontP.Content = "Piccolo";
                rbGrandezzaFontM.Content = "Medio";
                rbGrandezzaFontG.Content = "Grande";
                lblTitoloVisGruppo.Text = "Visualizza tutti i gruppi";
                lblTitoloGruppoNote.Text = "NOTE: Per selezionare o eliminare un gruppo, doppio click sulla riga oppure usare le frecce.";
                rbVisGruppiSI.Content = "SI";
                btnOK.Content = "Salva";
                btnOKEsci.Content = "Salva/Esci";
                btnChiudi.Content = "Chiudi";
            }
            else
            {
                Title = "Setting Display Rankings";
                lblTitoloInfo.Text = "   CLASSIFICATION CONFIGURATION PANEL";
                txtAttenzione.Text = "CAUTION:";
                txtAttenzioneInfo.Text = "Click on the desired Green Monitor to set the various display parameters                 ";
                lblTitoloInfoBox.Text = "Monitor Legend";
                lblTitoloInfoBoxVerde.Text = "Selected";
                lblTitoloInfoBoxRosso.Text = "Excluding";
                lblTitoloElencoMonitor.Text = "   Monitor List";
                lblTitoloImpostazioni.Text = " Settings Monitor Parameters 1";
                lblTitoloGruppo1.Text = "Available Groups";
                lblTitoloGruppo2.Text = "Selected Groups";
                lblFiltraNome.Content = "Setup Type Settings";
                txtSetupColori.Text = "Grid Settings and Colors Management";
                lblTitleGrandezzaFont.Content = "Font Size:";
                rbGrandezzaFontP.Content = "Small";
                rbGrandezzaFontM.Content = "Middle";
                rbGrandezzaFontG.Content = "Great";
                lblTitoloVisGruppo.Text = "View all groups";
                lblTitoloGruppoNote.Text = "NOTES: To select or delete a group, double click on the line or use the arrows.";
                rbVisGruppiSI.Content = "YES";
                btnOK.Content = "Save";
                btnOKEsci.Content = "Save/Exit";
                btnChiudi.Content = "Close";
            }
        }

        /// <summary>
        /// Fills the setup-type combo from visgare.TAB_CONFIGURAZIONE_CLASSIFICA, showing TIPOLOGIA
        /// and using ID as the value. It is called at load and after SetupClassifica closes, and it
        /// always resets the selection, so callers that need another value must set it afterwards.
        /// </summary>
        private void cmbTabSupport_Loaded()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                UserController.ConnessioneDB_VS();
                string strQuery = " SELECT T1.ID as ID,T1.DESCRIZIONE AS TIPOLOGIA " +
                                  " FROM visgare.TAB_CONFIGURAZIONE_CLASSIFICA T1 " +
                                  " ORDER BY T1.ID";

                DataTable dt = UserController.EseguiQuery_VS(strQuery);

                cmbTabSupport.ItemsSource = dt.DefaultView;
                // DataColumn.ToString returns the column name, so display binds to TIPOLOGIA and
                // the value binds to ID.
                cmbTabSupport.DisplayMemberPath = dt.Columns["TIPOLOGIA"].ToString();
                cmbTabSupport.SelectedValuePath = dt.Columns["ID"].ToString();
                // Selects the row whose ID is 1 when the table has rows. If no row has that ID,
                // nothing is selected, Text stays empty, and the later reads of the combo fall
                // back to 1.
                if (dt.Rows.Count > 0) cmbTabSupport.SelectedValue = 1; else cmbTabSupport.SelectedValue = 0;

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message.ToString(), "Load Table DB TAB_CONFIGURAZIONE_CLASSIFICA ", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            finally { }
        }

        /// <summary>
        /// Builds one list entry per screen in clsINI.lstListaScreen, in order, numbering them from
        /// 1. A screen with ALERT 1 gets the green colour and the note Attivato; any other value
        /// gets red and Disattivato.
        /// </summary>
        private void LoadTableElencoMonitor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                System.Windows.Media.Color _coloreMinuti;
                _coloreMinuti = System.Windows.Media.Color.FromArgb(colorA_Verde, colorR_Verde, colorG_Verde, colorB_Verde);

                // Cleared first so that a repeated call does not duplicate monitors.
                lstElencoMonior.Clear();
                for (int i = 0; i < clsINI.lstListaScreen.Count; i++)
                {
                    if (clsINI.lstListaScreen[i].ALERT == 1)
                    {
                        _coloreMinuti = System.Windows.Media.Color.FromArgb(colorA_Verde, colorR_Verde, colorG_Verde, colorB_Verde);
                        // Color.ToString yields the #AARRGGBB form, here #FF00FF00.
                        lstElencoMonior.Add(new ElencoMonior { IdMonitor = i + 1, Numero = i + 1, Colore = _coloreMinuti.ToString(), Note = "Attivato" });
                    }
                    else
                    {
                        _coloreMinuti = System.Windows.Media.Color.FromArgb(colorA_Rosso, colorR_Rosso, colorG_Rosso, colorB_Rosso);
                        lstElencoMonior.Add(new ElencoMonior { IdMonitor = i + 1, Numero = i + 1, Colore = _coloreMinuti.ToString(), Note = "Disattivato" });
                    }
                }
                lstMonitor.ItemsSource = lstElencoMonior;
                lstMonitor.Items.Refresh();
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // On an error, whatever was added before it stays in the list.
                Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message.ToString(), "Load Elenco Monitor", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Builds the catalog of rankings from four queries, one per source, each numbered in its
        /// own ID range, covering races whose Data_Inizio to Data_Fine span includes today. It then
        /// crosses every monitor with every catalog entry. It appends without clearing, so each
        /// call adds to both lists; Window_Loaded calls it once, after cmbTabSupport_Loaded and
        /// LoadTableElencoMonitor.
        /// </summary>
        private void LoadTableGruppi()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            int iNum = 0;
            string strSP = "";

            try
            {
                UserController.ConnessioneDB_VS();
                string strQuery = "";
                // First source: one GENERALE INDIVIDUALE entry per race that is not cancelled,
                // with IDs counting up from 0.
                strQuery = "select Gara, Specialita from gestgaredb.programma b where Data_Inizio <= DATE(NOW()) and Data_Fine >= DATE(NOW()) and Annullata = 0";
                DataTable dt = UserController.EseguiQuery_VS(strQuery);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    lstElencoGruppiOri.Add(new ElencoGruppi { ID = iNum, SP = dt.Rows[i]["Specialita"].ToString().Trim(), GARA = dt.Rows[i]["Gara"].ToString().Trim(), GRUPPO = "GENERALE INDIVIDUALE" });
                    iNum = iNum + 1;
                }
                // Second source: the groups defined for those races, with the race's Specialita
                // looked up through IdGara; IDs continue from where the first loop stopped.
                strQuery = "SELECT Anno, Gara, (select Specialita from gestgaredb.programma b where a.IdGara = b.ID) 'Specialita',Descrizione " +
                                "FROM gestgaredb.gruppi a " +
                                "where a.IdGara in (select ID from gestgaredb.programma b where Data_Inizio <= DATE(NOW()) and Data_Fine >= DATE(NOW()) and Annullata = 0)";
                DataTable dtgruppi = UserController.EseguiQuery_VS(strQuery);
                for (int i = 0; i < dtgruppi.Rows.Count; i++)
                {
                    if (dtgruppi.Rows[i]["Specialita"].ToString().Trim() != "")
                    {
                        strSP = dtgruppi.Rows[i]["Specialita"].ToString().Trim();
                    }
                    else
                    {
                        strSP = "";
                    }
                    lstElencoGruppiOri.Add(new ElencoGruppi { ID = iNum, SP = strSP, GARA = dtgruppi.Rows[i]["Gara"].ToString().Trim(), GRUPPO = dtgruppi.Rows[i]["Descrizione"].ToString().Trim() });
                    iNum = iNum + 1;
                }
                // Third source: team categories having at least one non-empty Squadra, one row per
                // year, race and Cat_Squadra.
                strQuery = "select Anno, Gara, Cat_Squadra, (Select Specialita from gestgaredb.programma b where a.Anno = b.anno and a.Gara = b.Gara) 'Specialita' " +
                "from gestgaredb.iscrizioni a where IdGara in ((select ID from gestgaredb.programma b where Data_Inizio <= DATE(NOW()) and Data_Fine >= DATE(NOW()) and Annullata = 0))" +
                "and Squadra <> '' " +
                "group by Anno, Gara, Cat_Squadra";
                DataTable dtIscrizioni = UserController.EseguiQuery_VS(strQuery);
                // Team entries are numbered from 300, independently of the counter used above.
                iNum = 300;

                int iAnno = 0;
                int iGara = 0;
                for (int i = 0; i < dtIscrizioni.Rows.Count; i++)
                {
                    // When the year or race differs from the previous row, a Generale Squadre
                    // entry is added before the category. Rows (Y,5,A), (Y,5,B), (Y,6,A) yield
                    // Generale Squadre 300, Categoria A 301, Categoria B 302, Generale Squadre
                    // 303, Categoria A 304. Starting the trackers at 0 makes the first row open a
                    // new race.
                    if (dtIscrizioni.Rows[i][0].ToString().Trim() != iAnno.ToString().Trim() || dtIscrizioni.Rows[i][1].ToString().Trim() != iGara.ToString().Trim())
                    {
                        lstElencoGruppiOri.Add(new ElencoGruppi { ID = iNum, SP = dtIscrizioni.Rows[i]["Specialita"].ToString().Trim(), GARA = dtIscrizioni.Rows[i]["Gara"].ToString().Trim(), GRUPPO = "Generale Squadre" });
                        iNum = iNum + 1;
                        iAnno = System.Convert.ToInt32(dtIscrizioni.Rows[i][0].ToString().Trim());
                        iGara = System.Convert.ToInt32(dtIscrizioni.Rows[i][1].ToString().Trim());
                    }
                    if (dtIscrizioni.Rows[i]["Specialita"].ToString().Trim() != "")
                    {
                        strSP = dtIscrizioni.Rows[i]["Specialita"].ToString().Trim();
                    }
                    else
                    {
                        strSP = "";
                    }
                    lstElencoGruppiOri.Add(new ElencoGruppi { ID = iNum, SP = dtIscrizioni.Rows[i]["Specialita"].ToString().Trim(), GARA = dtIscrizioni.Rows[i]["Gara"].ToString().Trim(), GRUPPO = "Categoria " + dtIscrizioni.Rows[i][2].ToString().Trim() });
                    iNum = iNum + 1;
                }

                // Fourth source: special rankings attached to programmes running today, joined to
                // their description table and programme and ordered by year, race and description.
                strQuery = "SELECT *	FROM gestgaredb.programma_claspeciali a, gestgaredb.tabclaspeciali b, gestgaredb.programma d where " +
                "a.claspeciale = b.Codice and a.idprogramma in (select id from gestgaredb.programma c where Data_Inizio <= DATE(NOW()) and Data_Fine >= DATE(NOW()))" + 
                "and a.idprogramma = d.id order by Anno, Gara, Descrizione";

                dtIscrizioni = UserController.EseguiQuery_VS(strQuery);
                // Special rankings are numbered from 501.
                iNum = 501;

                iAnno = 0;
                iGara = 0;
                if (dtIscrizioni.Rows.Count > 0)
                {
                    for (int i = 0; i < dtIscrizioni.Rows.Count; i++)
                    {
                        if (dtIscrizioni.Rows[i][0].ToString().Trim() != iAnno.ToString().Trim() || dtIscrizioni.Rows[i][1].ToString().Trim() != iGara.ToString().Trim())
                        {
                            iAnno = System.Convert.ToInt32(dtIscrizioni.Rows[i]["Anno"].ToString().Trim());
                            iGara = System.Convert.ToInt32(dtIscrizioni.Rows[i]["Gara"].ToString().Trim());
                        }
                        if (dtIscrizioni.Rows[i]["Specialita"].ToString().Trim() != "")
                        {
                            strSP = dtIscrizioni.Rows[i]["Specialita"].ToString().Trim();
                        }
                        else
                        {
                            strSP = "";
                        }

                        // Every row becomes its own entry, named by its Descrizione.
                        lstElencoGruppiOri.Add(new ElencoGruppi { ID = iNum,
                            SP = dtIscrizioni.Rows[i]["Specialita"].ToString().Trim(),
                            GARA = dtIscrizioni.Rows[i]["Gara"].ToString().Trim(),
                            GRUPPO = dtIscrizioni.Rows[i]["Descrizione"].ToString().Trim()
                        });
                        iNum = iNum + 1;
                    }
                }

                // Cross product of monitors and catalog: each pair gets SEL 0, and ATTIVO is 1
                // only when the monitor's note is Attivato.
                for (int w = 0; w < lstElencoMonior.Count; w++)
                {
                    for (int y = 0; y < lstElencoGruppiOri.Count; y++)
                    {
                        Int32 _iAttivo = 0;
                        // ATTIVO is derived from the note text set in LoadTableElencoMonitor, not
                        // from clsINI directly.
                        if (lstElencoMonior[w].Note == "Attivato") _iAttivo = 1;
                        // The setup type is the combo's value, or 1 when the combo shows no text.
                        lstElencoGruppiMonitor.Add(new ElencoGruppiMonitor
                        {
                            ID = lstElencoGruppiOri[y].ID,
                            ID_SETUP_CLASSIFICA = System.Convert.ToInt32(string.IsNullOrEmpty(cmbTabSupport.Text.ToString()) ? "1" : cmbTabSupport.SelectedValue.ToString()),
                            SEL = 0,
                            MONITOR = lstElencoMonior[w].Numero,
                            ATTIVO = _iAttivo,
                            SP = lstElencoGruppiOri[y].SP,
                            GARA = lstElencoGruppiOri[y].GARA,
                            GRUPPO = lstElencoGruppiOri[y].GRUPPO
                        });
                    }
                }

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message.ToString(), "Load Table DB CLASSIFICHE, PROGRAMMA ORI", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            finally { }
        }

        /// <summary>
        /// Escapes a value for a single-quoted SQL literal in backslash style. Backslashes are
        /// doubled before quotes are prefixed, so the backslash added for a quote is not doubled
        /// again: l'anno becomes l\'anno, a\b becomes a\\b, and null becomes an empty string.
        /// </summary>
        private static string EscapeSql(string valore)
        {
            if (valore == null) return "";
            return valore.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        #endregion

        #region EVENTI

        /// <summary>
        /// The order of calls matters. The combo must be filled before LoadTableGruppi reads its
        /// value, and the monitor list must exist before the cross product is built and matched.
        /// ID_MONITOR_Selezionato is still 0 here, so the last call sets the SEL flags but adds
        /// nothing to the Tmp list; Window_ContentRendered then loads monitor 1.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InCarica = true;
            SettaLingua();
            cmbTabSupport_Loaded();
            LoadTableElencoMonitor();
            LoadTableGruppi();
            CaricaParametriMonitorDB();

        }

        /// <summary>
        /// Resets every SEL to 0 and sets it again from visgare.GRUPPI, so any unsaved arrow-button
        /// change is discarded. For each database row, the first entry with the same monitor, an
        /// active monitor, the same GARA and a GRUPPO equal to the row's DESCRIZIONE is marked and
        /// takes the row's setup type and font. That entry is also copied into the Tmp list when it
        /// belongs to the selected monitor.
        /// </summary>
        private void CaricaParametriMonitorDB()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                lstElencoGruppiMonitorTmp.Clear();
                for (int y = 0; y < lstElencoGruppiMonitor.Count; y++)
                    lstElencoGruppiMonitor[y].SEL = 0;

                // Ordering by ORDINE keeps the Tmp list in the order Salva wrote it.
                string strQuery = "select * FROM visgare.GRUPPI order by MONITOR,ORDINE";
                UserController.ConnessioneDB_VS();
                DataTable dt = UserController.EseguiQuery_VS(strQuery);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int y = 0; y < lstElencoGruppiMonitor.Count; y++)
                    {
                        if (lstElencoGruppiMonitor[y].MONITOR == System.Convert.ToInt32(dt.Rows[i]["MONITOR"].ToString()) && (lstElencoGruppiMonitor[y].ATTIVO == 1))
                        {
                            // Matches on DESCRIZIONE, which Salva fills with the full group name,
                            // rather than the GRUPPO column, which Salva cuts to 10 characters.
                            if (lstElencoGruppiMonitor[y].GARA == dt.Rows[i]["GARA"].ToString() && lstElencoGruppiMonitor[y].GRUPPO == dt.Rows[i]["DESCRIZIONE"].ToString())
                            {
                                lstElencoGruppiMonitor[y].SEL = 1;
                                // An empty setup type in the database counts as 1.
                                lstElencoGruppiMonitor[y].ID_SETUP_CLASSIFICA = System.Convert.ToInt32(string.IsNullOrEmpty(dt.Rows[i]["ID_SETUP_CLASSIFICA"].ToString()) ? "1" : dt.Rows[i]["ID_SETUP_CLASSIFICA"].ToString());
                                lstElencoGruppiMonitor[y].SIZE_FONT = dt.Rows[i]["SIZE_FONT"].ToString();

                                if (lstElencoGruppiMonitor[y].MONITOR == ID_MONITOR_Selezionato)
                                {
                                    lstElencoGruppiMonitorTmp.Add(new ElencoGruppiMonitor
                                    {
                                        ID = lstElencoGruppiMonitor[y].ID,
                                        MONITOR = lstElencoGruppiMonitor[y].MONITOR,
                                        SP = lstElencoGruppiMonitor[y].SP,
                                        GARA = lstElencoGruppiMonitor[y].GARA,
                                        GRUPPO = lstElencoGruppiMonitor[y].GRUPPO,
                                        ID_SETUP_CLASSIFICA = lstElencoGruppiMonitor[y].ID_SETUP_CLASSIFICA,
                                        SEL = 1,
                                        ATTIVO = 1,
                                        SIZE_FONT = dt.Rows[i]["SIZE_FONT"].ToString()
                                    });
                                }
                                // Stops at the first match, so one database row marks at most one
                                // entry.
                                break;
                            }
                        }
                    }
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message.ToString(), "CaricaParametriMonitorDB", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
            finally { }
        }

        /// <summary>
        /// True when the selected monitor has any entry with ATTIVO 1, that is, when its screen has
        /// ALERT 1 and the catalog is not empty. When there are no groups today, every monitor
        /// counts as inactive.
        /// </summary>
        private bool VerificaMonitorAttivo()
        {
            bool _bOk = false;
            for (int y = 0; y < lstElencoGruppiMonitor.Count; y++)
            {
                if (lstElencoGruppiMonitor[y].MONITOR == ID_MONITOR_Selezionato && (lstElencoGruppiMonitor[y].ATTIVO == 1))
                {
                    _bOk = true;
                    break;
                }
            }
            return _bOk;
        }

        /// <summary>
        /// Reloads the selected monitor's groups from the database into dbGrid2 and sets the
        /// controls accordingly. An inactive monitor shows the font stored in
        /// App.APP_FONT_CLASSIFICA and disables the setup combo and both save buttons; an active
        /// one takes its font and setup type from its first saved group and enables them.
        /// </summary>
        private void VisualizzaParametriMonitor(int Monitor)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (App.iLingua == 4)
                lblTitoloImpostazioni.Text = " Impostazioni Parametri Monitor " + Monitor.ToString();
            else
                lblTitoloImpostazioni.Text = " Settings Monitor Parameters " + Monitor.ToString();
            try
            {
                CaricaParametriMonitorDB();

                // Rebinding is needed because RigaSelezionataElimina may have replaced the Tmp
                // list object.
                dbGrid2.ItemsSource = lstElencoGruppiMonitorTmp;
                dbGrid2.Items.Refresh();

                if (!VerificaMonitorAttivo())
                {
                    // P and G map to their own buttons; any other value, including an empty one,
                    // selects medium.
                    if (App.APP_FONT_CLASSIFICA == "P")
                        rbGrandezzaFontP.IsChecked = true;
                    else if (App.APP_FONT_CLASSIFICA == "G")
                        rbGrandezzaFontG.IsChecked = true;
                    else
                        rbGrandezzaFontM.IsChecked = true;

                    // The combo returns to 1 and the save buttons are disabled, so nothing can be
                    // written for an inactive monitor; adding a group there only shows the warning
                    // in RigaSelezionataInLista.
                    cmbTabSupport.SelectedValue = 1;
                    cmbTabSupport.IsEnabled = false;
                    btnOK.IsEnabled = false;
                    btnOKEsci.IsEnabled = false;
                    rbVisGruppiNO.IsChecked = true;
                    dbGrid1.IsEnabled = true;
                    dbGrid2.IsEnabled = true;
                    lblTitoloGruppoNote.Visibility = Visibility.Visible;
                }
                else
                {
                    // Here the fallback differs: a SIZE_FONT other than P or M, including an empty
                    // one, selects large, and a monitor with no saved groups gets medium.
                    if (lstElencoGruppiMonitorTmp.Count > 0)
                    {
                        if (lstElencoGruppiMonitorTmp[0].SIZE_FONT == "P")
                            rbGrandezzaFontP.IsChecked = true;
                        else if (lstElencoGruppiMonitorTmp[0].SIZE_FONT == "M")
                            rbGrandezzaFontM.IsChecked = true;
                        else
                            rbGrandezzaFontG.IsChecked = true;
                    }
                    else
                        rbGrandezzaFontM.IsChecked = true;

                    // Salva writes one setup type for all groups of a monitor, so the first row
                    // stands for the whole monitor.
                    if (lstElencoGruppiMonitorTmp.Count > 0)
                        cmbTabSupport.SelectedValue = (lstElencoGruppiMonitorTmp[0].ID_SETUP_CLASSIFICA);
                    else
                        cmbTabSupport.SelectedValue = 1;
                    cmbTabSupport.IsEnabled = true;
                    btnOK.IsEnabled = true;
                    btnOKEsci.IsEnabled = true;
                    rbVisGruppiNO.IsChecked = true;
                    dbGrid1.IsEnabled = true;
                    dbGrid2.IsEnabled = true;
                    lblTitoloGruppoNote.Visibility = Visibility.Visible;
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageBox.Show(ex.Message.ToString(), "Visualizza Parametri Monitor", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }


        /// <summary>
        /// Runs after the window is first drawn. It binds the catalog, selects the first monitor
        /// and shows monitor 1, and only then clears InCarica, so the selection made here does not
        /// pass through lstbSezCItemSelected. It expects the monitor list to hold at least one
        /// entry.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            dbGrid1.ItemsSource = lstElencoGruppiOri;
            dbGrid1.Items.Refresh();

            lstMonitor.SelectedItem = lstElencoMonior[0];
            ID_MONITOR_Selezionato = 1;
            VisualizzaParametriMonitor(ID_MONITOR_Selezionato);

            InCarica = false;
        }

        /// <summary>
        /// Handles a click on a monitor in the list; it does nothing while InCarica is true.
        /// </summary>
        private void lstbSezCItemSelected(object sender, RoutedEventArgs e)
        {
            if (InCarica)
                return;

            try
            {
                var item = e.Source as ListBoxItem;
                var row = item.DataContext;
                Console.WriteLine("item selected");

                // ElencoMonior has no ToString override, so its Content prints as the nested
                // type's full name; this test tells a monitor row apart from other items. For any
                // other item, the previously selected monitor is simply shown again.
                if (item.Content.ToString() == "GestGare25_VS.ImpostazioniClassifiche+ElencoMonior")
                {
                    // Clearing the selection lets the same monitor raise Selected again on the
                    // next click.
                    lstMonitor.UnselectAll();
                    // IdMonitor becomes the shared selection read by the reload, the arrow buttons
                    // and Salva.
                    ID_MONITOR_Selezionato = ((ElencoMonior)row).IdMonitor;
                    StatoMonitorSelezionato = ((ElencoMonior)row).Colore.ToString();                  
                }
                VisualizzaParametriMonitor(ID_MONITOR_Selezionato);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString(), "lstbSezCItemSelected", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// When no save succeeded, the chosen font is still kept in App.APP_FONT_CLASSIFICA and
        /// written by clsFunction.WriteINI; after a save, Salva has already done both. With no
        /// radio button checked, the value is G. DialogResult reports whether a save happened.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!inModifica)
            {
                string _strFont = "M";
                if (rbGrandezzaFontP.IsChecked == true)
                    _strFont = "P";
                else if (rbGrandezzaFontM.IsChecked == true)
                    _strFont = "M";
                else
                    _strFont = "G";

                App.APP_FONT_CLASSIFICA = _strFont;
                clsFunction.WriteINI(true);
            }
            DialogResult = inModifica;
        }

        private void dbGrid2_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void rbVisGruppiSI_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void rbVisGruppiNO_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The right arrows add the selected group, or all groups, to the monitor; the left arrows
        /// remove them.
        /// </summary>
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

        private void ListBoxItem_Selected(object sender, RoutedEventArgs e)
        {

        }

        private void dbGrid1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void cmbTabSupport_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void cmbTabSupport_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void cmbTabSupport_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        private void cmbTabSupport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens SetupClassifica for the current setup type, using 1 when the combo is empty.
        /// Unless the dialog returns false, the combo is reloaded and the previous ID is selected
        /// again, because cmbTabSupport_Loaded resets it to 1; InCarica is raised around the
        /// reload.
        /// </summary>
        private void btnSetupColori_Click(object sender, RoutedEventArgs e)
        {
            int l_Id = System.Convert.ToInt32(string.IsNullOrEmpty(cmbTabSupport.Text.ToString()) ? "1" : cmbTabSupport.SelectedValue.ToString());

            SetupClassifica wSetupClassifica = new SetupClassifica(l_Id);
            bool? dlgRes = wSetupClassifica.ShowDialog();
            if (dlgRes != false)
            {
                InCarica = true;
                cmbTabSupport_Loaded();
                cmbTabSupport.SelectedValue = l_Id;
                InCarica = false;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Salva();
        }

        /// <summary>
        /// Closes even when Salva failed and showed its error; closing runs Window_Closing.
        /// </summary>
        private void btnOKEsci_Click(object sender, RoutedEventArgs e)
        {
            Salva();
            Close();
        }

        private void btnChiudi_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Marks one catalog group (the row selected in dbGrid1), or every group, as SEL 1 for the
        /// selected monitor. It then appends to the Tmp list each selected entry of that monitor
        /// whose ID is not there yet, so groups already listed keep their position and new ones go
        /// to the end. Nothing reaches the database until Salva.
        /// </summary>
        private void RigaSelezionataInLista(bool bTutti)
        {
            if (dbGrid1.Visibility == Visibility.Visible)
            {
                int xID = 0;

                if (bTutti == false)
                {
                    // Single mode needs a selected row; without one, a message in the current
                    // language is shown and nothing changes.
                    if (dbGrid1.SelectedIndex < 0)
                    {
                        if (App.iLingua == 4)
                            MessageBox.Show("Nessuna riga selezionata", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        else
                            MessageBox.Show("No row selected", "Caution", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        return;
                    }
                    var temp = dbGrid1.SelectedItem as ElencoGruppi;
                    xID = temp.ID;
                }

                bool _bOk = false;

                for (int y = 0; y < lstElencoGruppiMonitor.Count; y++)
                {
                    // Only entries of an active monitor are marked, so on an inactive monitor
                    // nothing matches and the warning below appears.
                    if (lstElencoGruppiMonitor[y].MONITOR == ID_MONITOR_Selezionato && (lstElencoGruppiMonitor[y].ATTIVO == 1))
                    {
                        if (bTutti == false)
                        {
                            if (lstElencoGruppiMonitor[y].ID == xID)
                            {
                                lstElencoGruppiMonitor[y].SEL = 1;
                                _bOk = true;
                                break;
                            }
                        }
                        else
                        {
                            lstElencoGruppiMonitor[y].SEL = 1;
                             _bOk = true;
                        }
                    }
                }
                if (_bOk == false)
                {
                    if (App.iLingua == 4)
                        MessageBox.Show("Il Monitor selezionato non è attivo per la visualizzazione della classifica.", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                    else
                        MessageBox.Show("The selected Monitor is not active for the ranking display.", "Caution", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }
                else
                {
                    for (int y = 0; y < lstElencoGruppiMonitor.Count; y++)
                    {
                        if (lstElencoGruppiMonitor[y].MONITOR == ID_MONITOR_Selezionato && lstElencoGruppiMonitor[y].SEL == 1)
                        {
                            bool _bOkSet = false;
                            for (int w = 0; w < lstElencoGruppiMonitorTmp.Count; w++)
                            {
                                if (lstElencoGruppiMonitorTmp[w].ID == lstElencoGruppiMonitor[y].ID)
                                {
                                    _bOkSet = true;
                                    break;
                                }
                            }

                            // The ID check keeps a group from appearing twice when it is added
                            // again.
                            if (_bOkSet == false)
                            {
                                // The copy leaves SIZE_FONT empty; Salva takes the font from the
                                // radio buttons instead.
                                lstElencoGruppiMonitorTmp.Add(new ElencoGruppiMonitor
                                {
                                    ID = lstElencoGruppiMonitor[y].ID,
                                    MONITOR = lstElencoGruppiMonitor[y].MONITOR,
                                    SP = lstElencoGruppiMonitor[y].SP,
                                    GARA = lstElencoGruppiMonitor[y].GARA,
                                    GRUPPO = lstElencoGruppiMonitor[y].GRUPPO,
                                    ID_SETUP_CLASSIFICA = lstElencoGruppiMonitor[y].ID_SETUP_CLASSIFICA,
                                    SEL = 1,
                                    ATTIVO = 1
                                });
                            }
                        }
                    }
                    dbGrid2.ItemsSource = lstElencoGruppiMonitorTmp;
                    dbGrid2.Items.Refresh();

                    // Choosing a setup type and saving are possible only while the monitor has at
                    // least one group.
                    if (lstElencoGruppiMonitorTmp.Count > 0)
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
                }
            }
        }

        /// <summary>
        /// Removes the group selected in dbGrid2, or every group, from the selected monitor: SEL is
        /// cleared on the matching entries and the Tmp list is replaced by a new list without them.
        /// The change reaches the database only through Salva, which deletes all the monitor's rows
        /// and writes the Tmp list again.
        /// </summary>
        private void RigaSelezionataElimina(bool bTutti)
        {
            if (dbGrid2.Visibility == Visibility.Visible)
            {
                int xID = 0;

                if (bTutti == false)
                {
                    if (dbGrid2.SelectedIndex < 0)
                    {
                        if (App.iLingua == 4)
                            MessageBox.Show("Nessuna riga selezionata", "Attenzione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        else
                            MessageBox.Show("No row selected", "Caution", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                        return;
                    }
                    var temp = dbGrid2.SelectedItem as ElencoGruppiMonitor;
                    xID = temp.ID;
                }

                for (int y = 0; y < lstElencoGruppiMonitor.Count; y++)
                {
                    // Unlike adding, this step does not check ATTIVO.
                    if (lstElencoGruppiMonitor[y].MONITOR == ID_MONITOR_Selezionato)
                    {
                        if (bTutti == false)
                        {
                            if (lstElencoGruppiMonitor[y].ID == xID)
                            {
                                lstElencoGruppiMonitor[y].SEL = 0;
                                break;
                            }
                        }
                        else
                        {
                            lstElencoGruppiMonitor[y].SEL = 0;
                        }
                    }
                }

                // In all-mode the new list stays empty. The copies carry only the ID, monitor,
                // names and flags, so ID_SETUP_CLASSIFICA becomes 0 and SIZE_FONT becomes null;
                // Salva reads both from the controls.
                List<ElencoGruppiMonitor> _lstElencoGruppiMonitorTmp = new List<ElencoGruppiMonitor>();
                if (bTutti == false)
                {
                    for (int y = 0; y < lstElencoGruppiMonitorTmp.Count; y++)
                    {
                        if (lstElencoGruppiMonitorTmp[y].ID != xID)
                        {
                            _lstElencoGruppiMonitorTmp.Add(new ElencoGruppiMonitor
                            {
                                ID = lstElencoGruppiMonitorTmp[y].ID,
                                MONITOR = lstElencoGruppiMonitorTmp[y].MONITOR,
                                SP = lstElencoGruppiMonitorTmp[y].SP,
                                GARA = lstElencoGruppiMonitorTmp[y].GARA,
                                GRUPPO = lstElencoGruppiMonitorTmp[y].GRUPPO,
                                SEL = 1,
                                ATTIVO = 1
                            });
                        }
                    }
                }
                // dbGrid2 is still bound to the old list, so it is rebound below to the new one.
                lstElencoGruppiMonitorTmp.Clear();
                lstElencoGruppiMonitorTmp = _lstElencoGruppiMonitorTmp;

                dbGrid2.ItemsSource = lstElencoGruppiMonitorTmp;
                dbGrid2.Items.Refresh();
            }
        }

        /// <summary>
        /// Stores the font choice in App and the INI file, then replaces the selected monitor's
        /// rows in visgare.GRUPPI with the Tmp list, keeping its order. The INI write comes before
        /// the database work, so it remains even if the database part fails.
        /// </summary>
        private void Salva()
        {
            string strQuery = "";
            DateTime sqlFormattedDate = DateTime.Now;
            int _iOrdine = 1;

            string newSize = "M";
            if (rbGrandezzaFontP.IsChecked == true)
                newSize = "P";
            else if (rbGrandezzaFontM.IsChecked == true)
                newSize = "M";
            else
                newSize = "G";

            App.APP_FONT_CLASSIFICA = newSize;
            clsFunction.WriteINI(true);

            try
            {
                // All existing rows of the monitor are deleted first; groups removed with the left
                // arrows disappear this way.
                bool Iok = UserController.EseguiQueryGenerica_VS("DELETE FROM visgare.GRUPPI where MONITOR=" + ID_MONITOR_Selezionato.ToString());

                for (int i = 0; i < lstElencoGruppiMonitorTmp.Count; i++)
                {
                    if (lstElencoGruppiMonitorTmp[i].MONITOR == ID_MONITOR_Selezionato)
                    {
                        if (lstElencoGruppiMonitorTmp[i].SEL == 1 && lstElencoGruppiMonitorTmp[i].ATTIVO == 1)
                        {
                            string pdGRUPPO = "";
                            // The GRUPPO column gets at most the first 10 characters, while
                            // DESCRIZIONE below gets the whole name, which
                            // CaricaParametriMonitorDB matches on.
                            if (lstElencoGruppiMonitorTmp[i].GRUPPO.Length > 10)
                                pdGRUPPO = lstElencoGruppiMonitorTmp[i].GRUPPO.Substring(0, 10);
                            else
                                pdGRUPPO = lstElencoGruppiMonitorTmp[i].GRUPPO;

                            // After the delete, this lookup can find only rows inserted earlier in
                            // this loop, so a second entry with the same description, race and
                            // monitor is skipped.
                            strQuery = "select * from visgare.gruppi where Descrizione = '" + EscapeSql(lstElencoGruppiMonitorTmp[i].GRUPPO) + "' and Gara = '" + EscapeSql(lstElencoGruppiMonitorTmp[i].GARA) + "' and Monitor =  '" + lstElencoGruppiMonitorTmp[i].MONITOR.ToString() + "'";
                            DataTable _dt = UserController.EseguiQuery_VS(strQuery);

                            if (_dt.Rows.Count == 0)
                            {
                                // Every row gets the combo's setup type and the chosen font, so
                                // all groups of a monitor share them.
                                strQuery = "INSERT INTO visgare.GRUPPI " +
                                   " (`GRUPPO`,`SPECIALITA`,`GARA`,`ORDINE`,`DATA`,`MONITOR`,`DESCRIZIONE`,`ID_SETUP_CLASSIFICA`,`SIZE_FONT`) " +
                                   "  VALUES ('" + EscapeSql(pdGRUPPO) + "','" + EscapeSql(clsFunction.DesSpe(lstElencoGruppiMonitorTmp[i].SP)) + "','" + EscapeSql(lstElencoGruppiMonitorTmp[i].GARA) + "'," +
                                   _iOrdine.ToString() + ",NOW(),'" + lstElencoGruppiMonitorTmp[i].MONITOR.ToString() + "','" + EscapeSql(lstElencoGruppiMonitorTmp[i].GRUPPO) + "','" +
                                   cmbTabSupport.SelectedValue.ToString() + "','" + newSize + "' ) ";
                                Iok = UserController.EseguiQueryGenerica_VS(strQuery);
                            }
                            // ORDINE counts every qualifying entry, whether inserted or skipped:
                            // with entries A, B and A again, the inserted rows get 1 and 2 and the
                            // counter ends at 4.
                            _iOrdine = _iOrdine + 1;
                        }
                    }
                }

                if (App.iLingua == 4)
                    MessageBox.Show("Salvataggio Effettuato!", "Informazione", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                else
                    MessageBox.Show("Saving made!", "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                // Marks the window as saved, so Window_Closing returns true and does not write the
                // INI again.
                inModifica = true;
            }
            catch (Exception ex)
            {
                // On an exception nothing is rolled back: the delete may already have run,
                // inModifica stays unchanged and focus is not moved.
                MessageBox.Show(ex.Message.ToString(), "Save GRUPPI", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                return;
            }
            finally { }
            btnChiudi.Focus();
        }

        #endregion

    }
}
