/*
 * Runs the main window's periodic and background work. A one-second dispatcher timer drives
 * Timer_Tick. When flags ask for it, that tick rebuilds the race tree and reloads the programme
 * page. It then refreshes the error, service and timing-device indicators, closes finished heats
 * once, and drains pending events through leggiEventi, which rebuilds a heat snapshot and hands it
 * to the controller's advancement routines. MicroAsync copies shot results from the to_microplus
 * table into batterie_posizione for today's open heats. GetWithBodyAsync sends a hand-built HTTPS
 * GET carrying a JSON body and decodes chunked replies with two byte helpers. All of it works
 * through the shared _controller, the static glo settings and the window's aggiorna_* flags.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using GestGareC_Controller;
using System.IO;
using MailKit;
using System.Windows.Threading;
using GestGareC_View.Miei;
using System.Threading;
using GestGareC_View.Presentazione;
using System.ServiceProcess;
using GestGareC_Model;
using System.Timers;

namespace GestGareC_View

{
    public partial class MainWindow : Window, Interface1
    {
        #region Micro 12

        /// <summary>
        /// Walks today's unclosed heats and, for every matching to_microplus row, writes Piattelli
        /// and Buoni into batterie_posizione. When the target heat has no row yet for that shooter,
        /// it inserts one first. Every query runs through _controller.EseguiQuery, one after
        /// another, inside the loops.
        /// </summary>
        private async Task MicroAsync()
        {
       
                // DATE() on both sides compares calendar days only, so the time part of Data is
                // ignored. The series filter keeps every multi-character series plus the
                // single-letter B and SD.
                string sql = "Select * from gestgaredb.batterie where DATE(Data) = DATE(NOW()) and (LENGTH(Serie)>1  or Serie = 'B' or Serie = 'SD') and consuntivata = 0";
                var t1 = _controller.EseguiQuery(sql);
                for (int i = 0; i < t1.Rows.Count; i++)
                {
                        int batteria = Convert.ToInt32(t1.Rows[i]["Batteria"].ToString().Trim());
                        string ss = t1.Rows[i]["Serie"].ToString().Trim();
                        // B and SD are renamed to J6 and X4 only for the to_microplus lookup and
                        // the branch choices below. The batterie queries still use the original
                        // Serie read from t1.
                        if (ss == "B") ss = "J6";
                         if (ss == "SD") ss = "X4";
                         // For J6 and X4 the Batteria filter is left out, so every to_microplus
                         // row of that year, race, field and series is taken. For example, Serie
                         // "J3" with Batteria 2 gives "... and Batteria = 2 and Serie = 'J3'",
                         // while Serie "B" gives just "... and Serie = 'J6'". Note that batterie
                         // calls the field CampoFisico but to_microplus calls it Campo.
                         sql = "Select * from gestgaredb.to_microplus where Anno = " + t1.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + t1.Rows[i]["Gara"].ToString().Trim() + " and Campo = " + t1.Rows[i]["CampoFisico"].ToString().Trim() + "  \r\n                   " + ((ss != "J6" && ss != "X4") ? " and Batteria = " + batteria.ToString() + " " : "") + " and Serie = '" + ss + "'";
                        var t2 = _controller.EseguiQuery(sql);
                    if (t1.Rows[i]["Gara"].ToString().Trim() == "425")
                    {
                        Console.Write("Passo da qui");
                    }
                    for (int j = 0; j < t2.Rows.Count; j++)
                        {
                                // IDPosizione holds the ID of a batterie_posizione row, used below
                                // as the key of that table. A blank value means the row is passed
                                // over without any write.
                                string idposizione = t2.Rows[j]["IDPosizione"].ToString().Trim();
                                if (idposizione == "")
                                {

                                }
                                else
                                {
                                        if (ss.Length > 1)
                                        {
                                                // The first character is the series type and the
                                                // second is the step. For "J3", tiposerie is "J" and
                                                // step is "3".
                                                var step = ss.Substring(1, 1);
                                                var tiposerie = ss.Substring(0, 1);
                                                // Only J and X series are handled; any other type
                                                // moves on to the next to_microplus row.
                                                if (tiposerie != "J" && tiposerie != "X") continue;
                                                // For steps other than 1, the row that IDPosizione
                                                // points at is used only to read Progressivo and
                                                // Reiscrizione. The shooter with that pair is then
                                                // found, or created, in the target heat. Step 1
                                                // updates the pointed-at row directly.
                                                if (step != "1")
                                                {
                                                 // J6 and X4 (the renamed B and SD) go to the else
                                                 // branch, where the target heat is chosen by series
                                                 // instead of by heat number.
                                                 if (ss != "J6" && ss != "X4")

                                                {
                                                    // Fetches the id of the very heat held in t1,
                                                    // matched by its original keys.
                                                    sql = "select id from gestgaredb.batterie where Anno = " + t1.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + t1.Rows[i]["Gara"].ToString().Trim() + " and CampoFisico = " + t1.Rows[i]["CampoFisico"].ToString().Trim() + " and \r\n                                    Batteria = " + t1.Rows[i]["Batteria"].ToString().Trim() + " and Serie = '" + t1.Rows[i]["Serie"].ToString().Trim() + "'";
                                                    var dtIdBatteria = _controller.EseguiQuery(sql);
                                                    if (dtIdBatteria.Rows.Count > 0)
                                                    {
                                                        // Reads the shooter's identity pair from the row
                                                        // named by IDPosizione; if that row is gone, nothing
                                                        // is written.
                                                        sql = "Select Progressivo, Reiscrizione from gestgaredb.batterie_posizione where ID = " + idposizione;
                                                        var dtProg = _controller.EseguiQuery(sql);
                                                        if (dtProg.Rows.Count > 0)
                                                        {
                                                            // Checks whether the target heat already holds a row
                                                            // for this Progressivo and Reiscrizione, to choose
                                                            // between insert and update.
                                                            sql = "select * from gestgaredb.batterie_posizione where IDBatteria = " + dtIdBatteria.Rows[0][0].ToString().Trim() + " and Progressivo = " + dtProg.Rows[0][0].ToString().Trim() + " and Reiscrizione = " + dtProg.Rows[0][1].ToString().Trim();
                                                            var dtEsiste = _controller.EseguiQuery(sql);
                                                            if (dtEsiste.Rows.Count == 0)
                                                            {
                                                                // The new row takes Posizione, BibNo as Pettorale,
                                                                // Piattelli into Piattelli1 and Buoni from
                                                                // to_microplus. Piattelli2, Stato and Macchina are
                                                                // set to empty strings and Zeri to null.
                                                                sql = "insert into gestgaredb.batterie_posizione (IdBatteria, Posizione,Progressivo, Reiscrizione,Pettorale,Piattelli1,Piattelli2,Buoni,Zeri,Stato,Macchina)\r\n                                          values (" + dtIdBatteria.Rows[0][0].ToString().Trim() + ", " + t2.Rows[j]["Posizione"].ToString() + " , " + dtProg.Rows[0][0].ToString().Trim() + " , " + dtProg.Rows[0][1].ToString().Trim() + ", '" + t2.Rows[j]["BibNo"].ToString() + "' , '" + t2.Rows[j]["Piattelli"].ToString() + "', '', '" + t2.Rows[j]["Buoni"].ToString() + "', null,'','')";
                                                                _controller.EseguiQuery(sql);
                                                            }
                                                            else
                                                            {
                                                                // Looks the row up again by the same pair,
                                                                // restricted to heats with this heat's keys. The
                                                                // first ID returned is the one updated.
                                                                sql = "select ID from gestgaredb.batterie_posizione where Progressivo = " + dtProg.Rows[0][0].ToString().Trim() + " and Reiscrizione = " + dtProg.Rows[0][1].ToString().Trim() + " and IDBatteria in (Select ID from gestgaredb.batterie where anno =  " + t1.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + t1.Rows[i]["Gara"].ToString().Trim() + " and CampoFisico = " + t1.Rows[i]["CampoFisico"].ToString().Trim() + " and \r\n                                            Batteria = " + t1.Rows[i]["Batteria"].ToString().Trim() + " and Serie = '" + t1.Rows[i]["Serie"].ToString().Trim() + "')";
                                                                var dtNuovoID = _controller.EseguiQuery(sql);
                                                                if (dtNuovoID.Rows.Count > 0)
                                                                {
                                                                    // Only Piattelli1 and Buoni are overwritten;
                                                                    // position and bib number stay as stored.
                                                                    sql = "update gestgaredb.batterie_posizione set Piattelli1 ='" + t2.Rows[j]["Piattelli"].ToString() + "', Buoni = " + t2.Rows[j]["Buoni"].ToString() + " where ID = " + dtNuovoID.Rows[0][0].ToString().Trim();
                                                                    _controller.EseguiQuery(sql);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // J maps back to B and X to SD. "order by Batteria
                                                    // limit 0,1" picks the lowest-numbered unclosed heat
                                                    // of that series in the same year, race and field,
                                                    // so scores fill the earliest open heat first.
                                                    sql = "select id from gestgaredb.batterie where Anno = " + t1.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + t1.Rows[i]["Gara"].ToString().Trim() + " and CampoFisico = " + t1.Rows[i]["CampoFisico"].ToString().Trim() + " \r\n                                    and Serie = '" + ((tiposerie == "J") ? "B" : "SD") + "' and Consuntivata = 0 order by Batteria limit 0,1";
                                                    var dtIdBatteria = _controller.EseguiQuery(sql);
                                                    if (dtIdBatteria.Rows.Count > 0)
                                                    {
                                                        sql = "Select Progressivo, Reiscrizione from gestgaredb.batterie_posizione where ID = " + idposizione;
                                                        var dtProg = _controller.EseguiQuery(sql);
                                                        if (dtProg.Rows.Count > 0)
                                                        {
                                                            sql = "select * from gestgaredb.batterie_posizione where IDBatteria = " + dtIdBatteria.Rows[0][0].ToString().Trim() + " and Progressivo = " + dtProg.Rows[0][0].ToString().Trim() + " and Reiscrizione = " + dtProg.Rows[0][1].ToString().Trim();
                                                            var dtEsiste = _controller.EseguiQuery(sql);
                                                            if (dtEsiste.Rows.Count == 0)
                                                            {
                                                                sql = "insert into gestgaredb.batterie_posizione \r\n\r\n                                            (IdBatteria, Posizione,Progressivo, Reiscrizione,Pettorale,Piattelli1,Piattelli2,Buoni,Zeri,Stato,Macchina)\r\n                                          values (" + dtIdBatteria.Rows[0][0].ToString().Trim() + ", " + t2.Rows[j]["Posizione"].ToString() + " , " + dtProg.Rows[0][0].ToString().Trim() + " , " + dtProg.Rows[0][1].ToString().Trim() + ", '" + t2.Rows[j]["BibNo"].ToString() + "' , '" + t2.Rows[j]["Piattelli"].ToString() + "', '', '" + t2.Rows[j]["Buoni"].ToString() + "', null,'','')";
                                                                _controller.EseguiQuery(sql);
                                                            }
                                                            else
                                                            {
                                                                // This subquery accepts any unclosed B or SD heat of
                                                                // the race and field, not only the one chosen above,
                                                                // and the first returned ID is updated.
                                                                sql = "select ID from gestgaredb.batterie_posizione where Progressivo = " + dtProg.Rows[0][0].ToString().Trim() + " and Reiscrizione = " + dtProg.Rows[0][1].ToString().Trim() + " and IDBatteria in (Select ID from gestgaredb.batterie where anno =  " + t1.Rows[i]["Anno"].ToString().Trim() + " and Gara = " + t1.Rows[i]["Gara"].ToString().Trim() + " and CampoFisico = " + t1.Rows[i]["CampoFisico"].ToString().Trim() + "\r\n                                                and Serie = '" + ((tiposerie == "J") ? "B" : "SD") + "' and Consuntivata = 0 )";
                                                                var dtNuovoID = _controller.EseguiQuery(sql);
                                                                if (dtNuovoID.Rows.Count > 0)
                                                                {
                                                                    sql = "update gestgaredb.batterie_posizione set Piattelli1 ='" + t2.Rows[j]["Piattelli"].ToString() + "', Buoni = " + t2.Rows[j]["Buoni"].ToString() + " where ID = " + dtNuovoID.Rows[0][0].ToString().Trim();
                                                                    _controller.EseguiQuery(sql);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                                {
                                                    // Step 1 writes straight into the row that
                                                    // IDPosizione points at.
                                                    sql = "update gestgaredb.batterie_posizione set Piattelli1 ='" + t2.Rows[j]["Piattelli"].ToString() + "', Buoni = " + t2.Rows[j]["Buoni"].ToString() + " where ID = " + idposizione;
                                                    _controller.EseguiQuery(sql);
                                                }
                                        }
                                        else
                                        {
                                            // Series of one character also update the pointed-at
                                            // row in place.
                                            sql = "update gestgaredb.batterie_posizione set Piattelli1 ='" + t2.Rows[j]["Piattelli"].ToString() + "', Buoni = " + t2.Rows[j]["Buoni"].ToString() + " where ID = " + idposizione;
                                            _controller.EseguiQuery(sql);
                                        }
                                }
                        }
                }


        }
        #endregion
        /// <summary>
        /// Sets glo.LinguaProgramma from key LinguaPredefinita in section Lingua of gestgarec.ini.
        /// It falls back to "it" when there is no controller or when the value is null or empty.
        /// </summary>
        public void InizializzaLingua()
        {
            if (_controller == null)
            {
                glo.LinguaProgramma = "it";
                return;
            }
            string cod = _controller.leggi_ini_File("gestgarec.ini", "Lingua", "LinguaPredefinita");
            if (!string.IsNullOrEmpty(cod))
                glo.LinguaProgramma = cod;
            else
            {
                glo.LinguaProgramma = "it";
            }
        }

        /// <summary>
        /// Shows or hides the side menu by resizing the first two columns of the window's root
        /// Grid. It does nothing unless Content is a Grid with at least two column definitions and
        /// a controller exists.
        /// </summary>
        public void InizializzaMenu()
        {
            Grid griglia = this.Content as Grid;
            if (griglia == null) return;
            if (_controller == null) return;
            // A non-empty TipoMenu replaces MenuScelto; an empty one keeps whatever MenuScelto
            // already held.
            string tipoMenu = _controller.leggi_ini_File("gestgarec.ini", "Menu", "TipoMenu");
            if (!string.IsNullOrEmpty(tipoMenu))
                MenuScelto = tipoMenu;
            // "Completo" opens the menu column at 215 and the divider column at 5 and shows "<-"
            // on coll. Any other value collapses both columns to 0 and shows "->".
            if (MenuScelto == "Completo")
            {
                griglia.ColumnDefinitions[0].Width = new GridLength(215);
                griglia.ColumnDefinitions[1].Width = new GridLength(5);
                coll.Content = "<-";
            }
            else
            {
                griglia.ColumnDefinitions[0].Width = new GridLength(0);
                griglia.ColumnDefinitions[1].Width = new GridLength(0);
                coll.Content = "->";
            }
        }

        //executes when the user clicks the (X)
        public event Action CloseRequested = delegate { };

        //the Controller will call this to close the view
        public void Chiudi()
        {
            // Because CloseRequested starts with an empty delegate, this call never meets a null
            // event, even with no subscriber.
            CloseRequested();
        }
        //inizializza varibili private  
        private void InitializeTimer()
        {
            // Call once: each call creates new dispatcher timers and adds another handler to
            // TimerColora, which is used here without being created, so it must already exist.
            seconds = 0;
            // Timer per aggiornamento ogni secondo
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            // Timer, timerCentraline and timerPremiRiservati start here. TimerColora, timerStato
            // and timerLampeggio only get an interval and a handler; timerLampeggio is started and
            // stopped by Timer_Tick.
            timer.Tick += Timer_Tick;
            timer.Start();
            TimerColora.Tick += timerColora_Tick;
            TimerColora.Interval = TimeSpan.FromMilliseconds(100);

            // Timer di stato
            timerStato = new System.Windows.Threading.DispatcherTimer();
            timerStato.Interval = TimeSpan.FromSeconds(1);
            timerStato.Tick += TimerStato_Tick;

            // Inizializza il timer
            timerLive = new System.Timers.Timer(1000);
            timerLive.Elapsed += OnTimerElapsed;
            timerLive.AutoReset = true;
            timerLive.Enabled = true;

            // Timer per lampeggio se in stato di errore
             timerLampeggio = new System.Windows.Threading.DispatcherTimer();
            // Timer_Tick runs this two-second blink only while _controller.statoErrore is true.
            timerLampeggio.Interval = TimeSpan.FromSeconds(2);
            timerLampeggio.Tick += timerLampeggio_Tick;

            // Timer per comunicazione con le centraline 
                timerCentraline = new DispatcherTimer();
                // The device timer fires every 10 seconds and the reserved-prize timer every 2
                // minutes. Both run on the UI thread like the other DispatcherTimers.
                timerCentraline.Interval = TimeSpan.FromSeconds(10);
                timerCentraline.Tick += timerCentraline_Tick;
                timerCentraline.Start();

            // Timer per premi riservati ai ragazzi
            timerPremiRiservati = new DispatcherTimer();
            timerPremiRiservati.Interval = TimeSpan.FromMinutes(2);
            timerPremiRiservati.Tick += timerPremiRiservati_Tick;
            timerPremiRiservati.Start();
        }
        static void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
        }
        // Metodo eseguito dal timer // 

        
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping at entry and restarting at the end counts the next second from the end of
            // this work. If an exception escapes in between, the timer stays stopped.
            timer.Stop();
            // aggiorna_tree set to 1 asks for a tree rebuild and page refresh on the next tick; it
            // is cleared to 0 once this branch runs.
            if (aggiorna_tree == 1)
            { _01_crea_albero();
                if (glo.gara  != 0)
                {
                    garaselezionata = Convert.ToInt32(glo.gara.ToString());
                    annoselezionato = Convert.ToInt32(glo.anno.ToString());

                    LeggiGara(annoselezionato,garaselezionata);
                    // dopo la generazione della griglia , seleziono la gara in questione

                    Uri uri3 = new Uri("GestGareC_View;component/Programma.xaml", UriKind.Relative);
                    try
                    {
                        if (uri3.IsWellFormedOriginalString())
                        {
                            // When Programma.xaml is already shown, it is refreshed instead of
                            // navigated to. Then the first top-level tree item whose Tag is "anno
                            // gara" is expanded; for example, anno 5 and gara 12 match Tag "5 12".
                            if (pagine.CurrentSource == uri3)
                            {
                                pagine.NavigationService.Refresh();
                                Boolean trovato = false;
                                foreach (TreeViewItem itemOk in menu_tree.Items)
                                {

                                    if (itemOk.Tag.ToString().Trim() == annoselezionato.ToString().Trim() +" "+  garaselezionata.ToString().Trim())
                                    {
                                        trovato = true;
                                        itemOk.IsExpanded = true;
                                        break;
                                    }

                                }
                            }
                            else
                            {
                                pagine.Navigate(uri3);
                            }

                        }
                    }
                    catch (IOException i1)
                    {

                    }
                }
                else
                {
                    // nessuna gara selezionata
                    Assembly asm = typeof(RicercaGara).Assembly;
                    // With no race selected, garaselezionata is reset to 0, the programme page is
                    // shown or refreshed, and resetPie is called.
                    Uri uri3 = new Uri("GestGareC_View;component/Programma.xaml", UriKind.Relative);
                    try
                    {
                        if (uri3.IsWellFormedOriginalString())
                        {garaselezionata = 0;
                            if (pagine.CurrentSource == uri3)
                            {
                                pagine.NavigationService.Refresh();
                            }
                            else
                            {
                                pagine.Navigate(uri3);
                            }
                            resetPie();
                        }
                    }
                    catch (IOException t) { System.Windows.MessageBox.Show(t.Message); }
                }
                aggiorna_tree = 0;
            }
             // The diagnostics button turns red and blinks while the controller reports an error,
             // and goes green with the blink stopped otherwise.
             if (_controller.statoErrore == true)
            {
             bDiagnostica.Background = Brushes.Red;
            timerLampeggio.Start();
            }
else
            {
                bDiagnostica.Background = Brushes.Green;
                timerLampeggio.Stop();
            }
            if (aggiorna_iscritti == 1)
            {
                aggiornaIscritti();
                aggiorna_iscritti = 0;
            }
            // bInternet shows whether the Windows service with this name is running.
            if (IsServiceRunning("GestGare25Live"))
            {
                bInternet.Background = Brushes.Green;
            }
            else
                bInternet.Background = Brushes.Red;
            // Only the codes "BA" and "EP" set the device label and colour. Any other value leaves
            // pieCentralina and bCentralina as they were.
            if (glo.centralinaInUso == "BA")
            {
                pieCentralina.Content = "BALLERINI";
                if (glo.centralinaAttiva) bCentralina.Background = Brushes.Green;
                else bCentralina.Background = Brushes.Red;
            }
            if (glo.centralinaInUso == "EP")
            {
                pieCentralina.Content = "MULTIPULL";
                if (glo.centralinaAttiva) bCentralina.Background = Brushes.Green;
                else bCentralina.Background = Brushes.Red;
            }
            // Controlla se ci sono batterie in stato BC e aggiorna a fine gara

            if (glo.centralinaAttiva)
            {
                // Once set to 1 below, the counter advances one step per tick while the device is
                // active: 1, 2, 3, 4, 5, then back to 0. A value of 0 stays 0 until heats are
                // closed again.
                if (glo.aggiornamentoBatteria > 0) glo.aggiornamentoBatteria++;
                if (glo.aggiornamentoBatteria > 4) glo.aggiornamentoBatteria = 0;
                // Selects today's heats in state FLAG_STATO = 2 that have not yet been flagged as
                // handled.
                var dtBatterie = _controller.EseguiQuery("select *  from Batterie where data=date(now()) AND FLAG_STATO=2 AND AGGIORNATA=0");
                if (dtBatterie.Rows.Count > 0)
                {
                    var ser = "";
                    for (int i=0;i<dtBatterie.Rows.Count ; i++)
                    {
                        ser = dtBatterie.Rows[i]["Serie"].ToString();
                        // Only series I, J, K, L and M get the end-of-heat routine; | on bools
                        // gives the same result as ||, just without short-circuit.
                        if (ser== "I"| ser == "J" | ser == "K" | ser == "L" | ser == "M")
                        {
                            int id = Convert.ToInt32(dtBatterie.Rows[i]["Id"]);
                            bool xBool = _controller._06C040_FineBatteriaISSF(id,ser);
                        }
                    }
                    glo.aggiornamentoBatteria = 1;
                    // Every selected heat, of any series, is marked AGGIORNATA = 1, so the next
                    // tick does not pick it up again.
                    _controller.EseguiQueryGenerica("UPDATE BATTERIE SET AGGIORNATA=1 where data=date(now()) AND FLAG_STATO=2 AND AGGIORNATA=0");
                }
                    dtBatterie.Dispose();
            }


            //Svuota eventi 

            leggiEventi();

            timer.Start();

        }

        /// <summary>
        /// Handles each MANBOX or ACQBOX event in order, then deletes it. An event whose heat
        /// cannot be found is deleted without processing. An exception before the final delete
        /// leaves the event in place, so it is retried on a later tick.
        /// </summary>
        private void leggiEventi()
        {
            var dtEventi = _controller.EseguiQuery("Select * from EVENTI WHERE TIPO='MANBOX' OR TIPO='ACQBOX'");
            if (dtEventi.Rows.Count > 0)
            {
                
                for (int i=0; i < dtEventi.Rows.Count;i++)
                {
                    // A failed parse leaves the value at 0, which then goes into the heat query as
                    // is.
                    xBool = Int32.TryParse(dtEventi.Rows[i]["idGara"].ToString(), out int idGara);
                    xBool = Int32.TryParse(dtEventi.Rows[i]["campo"].ToString(),out int campo);
                    xBool = Int32.TryParse(dtEventi.Rows[i]["codice"].ToString(), out int batteria);
                    DataTable dtgara = _controller.EseguiQuery("Select * from BATTERIE WHERE IDGARA=" + idGara + " AND CAMPOFISICO=" + campo + " AND BATTERIA=" + batteria);
                    if (dtgara.Rows.Count == 0) { _controller.EseguiQueryGenerica("DELETE FROM EVENTI WHERE ID=" + dtEventi.Rows[i]["id"].ToString()); continue; }
                    // Builds a snapshot table of the heat. Row 0 carries the heat-level columns,
                    // and rows 1 to maxcomp-1 are added below so there is one row per position.
                    // The first row is added before any column exists; columns added later hold
                    // DBNull in existing rows until set.
                    var conv = new DataTable();
                    conv.Rows.Add();
                    conv.Columns.Add("IdGara", typeof(int));
                    conv.Rows[0]["IdGara"] = idGara;
                    conv.Columns.Add("Anno", typeof(int));
                    conv.Rows[0]["Anno"] = dtgara.Rows[0]["Anno"];
                    conv.Columns.Add("Gara", typeof(int));
                    conv.Rows[0]["Gara"] = dtgara.Rows[0]["Gara"];
                    conv.Columns.Add("Campo", typeof(int));
                    // DataTable column lookup is case-insensitive when the name is unambiguous, so
                    // "campo" reaches the "Campo" column.
                    conv.Rows[0]["campo"] = campo;
                    conv.Columns.Add("Giorno", typeof(int));
                    conv.Rows[0]["Giorno"] = dtgara.Rows[0]["Giorno"];
                    conv.Columns.Add("Squadra", typeof(int));
                     // The parsed Squadra value is the one later passed as giornidigara to the
                     // device call.
                     xBool = Int32.TryParse(dtgara.Rows[0]["Squadra"].ToString(), out int giornidigara);
                    conv.Rows[0]["Squadra"] = dtgara.Rows[0]["Squadra"];
                    conv.Columns.Add("Serie", typeof(string));
                    conv.Rows[0]["Serie"] = dtgara.Rows[0]["Serie"];
                    conv.Columns.Add("Descrizione", typeof(string));
                    conv.Rows[0]["Descrizione"] = "";
                    conv.Columns.Add("NComponenti", typeof(int));
                    xBool = Int32.TryParse(dtgara.Rows[0]["MaxComponenti"].ToString(), out int maxcomp);
                    conv.Rows[0]["NComponenti"] = dtgara.Rows[0]["MaxComponenti"];
                    conv.Columns.Add("PiattelliSerie", typeof(int));
                    conv.Rows[0]["PiattelliSerie"] = dtgara.Rows[0]["NPiattelli"];
                    conv.Columns.Add("Progressivo", typeof(int));
                    conv.Columns.Add("Reiscrizione", typeof(string));
                    conv.Columns.Add("Posizione", typeof(int));
                    conv.Columns.Add("Pettorale", typeof(int));
                    conv.Columns.Add("Buoni", typeof(int));
                    conv.Columns.Add("Zeri", typeof(int));
                    conv.Columns.Add("Piattelli", typeof(string));
                    conv.Columns.Add("Piattelli2", typeof(string));
                    // With maxcomp 6 the table ends with rows 0 to 5. If MaxComponenti is 1, 0 or
                    // fails to parse, only row 0 exists.
                    for (int j = 1; j < maxcomp; j++) conv.Rows.Add();
                    var dtpos = _controller.EseguiQuery("Select * from BATTERIE_POSIZIONE WHERE IDBATTERIA=" + dtgara.Rows[0]["ID"].ToString());
                    if (dtpos.Rows.Count > 0)
                    {
                        for (int j = 0; j < dtpos.Rows.Count; j++)
                        {
                            xBool = Int32.TryParse(dtpos.Rows[j]["Posizione"].ToString(), out int pos);
                            xBool = Int32.TryParse(dtpos.Rows[j]["Progressivo"].ToString(), out int prog);
                            // Positions and progressives that are 0 or missing are skipped. Each
                            // shooter goes into row pos-1, so position 3 fills row 2. A position
                            // above the row count throws. Pettorale and Piattelli2 stay empty.
                            if (pos > 0 & prog > 0)
                            {
                                conv.Rows[pos - 1]["Posizione"] = pos;
                                conv.Rows[pos - 1]["Progressivo"] = prog;
                                conv.Rows[pos - 1]["Reiscrizione"] = dtpos.Rows[j]["Reiscrizione"].ToString();
                                conv.Rows[pos - 1]["Buoni"] = dtpos.Rows[j]["Buoni"];
                                conv.Rows[pos - 1]["Zeri"] = dtpos.Rows[j]["Zeri"];
                                conv.Rows[pos - 1]["Piattelli"] = dtpos.Rows[j]["Piattelli1"].ToString();
                            }
                        }
                    }
                    string nuovaBatteria = "";
                    // The first character of Serie picks the routine: "X" goes to the mixed-team
                    // advancement and anything else to the other one. An empty Serie makes
                    // Substring throw.
                    string serie = dtgara.Rows[0]["Serie"].ToString().Substring(0, 1);
                    

                    if (serie == "X")
                    {
                        xBool = _controller._06C041_AvanzamentoISSF_MixedTeam(conv);
                    }
                    else {
                        xBool = _controller._06C041_AvanzamentoISSF_NEW(conv);
                    }
                    
                    
                    // The result is sent to the timing device only when it is active and the code
                    // in use is "EP".
                    if (glo.centralinaAttiva) {
                        if (glo.centralinaInUso == "EP") multipull.inviaRisultatoMultipull(glo.idgara, glo.gara, glo.giorniDiGara, giornidigara, dtgara.Rows[0]["Serie"].ToString(), ref nuovaBatteria);
                    }
                    // The event is deleted only after advancement and any device call have run.
                    _controller.EseguiQueryGenerica("DELETE FROM EVENTI WHERE ID=" + dtEventi.Rows[i]["id"].ToString());
                }
            }    
        }

        /// <summary>
        /// Sends an HTTP/1.1 GET with a JSON body and a bearer token over a raw TcpClient wrapped
        /// in SslStream. It reads until the server closes the connection, drops the response
        /// headers and returns the body as UTF-8 text, un-chunking it when needed. The status line
        /// is not examined, so an error response returns its body like any other.
        /// </summary>
        private static async Task<string> GetWithBodyAsync(HttpClient clientUnused, string url, string token, string jsonBody)
        {
            Uri uri = new Uri(url);
            string host = uri.Host;
            int port = uri.Port;
            string pathAndQuery = uri.PathAndQuery;

            // A null body becomes empty, giving Content-Length 0 and no body write. The length
            // counts UTF-8 bytes, not characters: "é" adds 2.
            byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonBody ?? "");
            StringBuilder sb = new StringBuilder();
            sb.Append("GET ").Append(pathAndQuery).Append(" HTTP/1.1\r\n");
            // The Host header always includes the port, even the default one, for example "Host:
            // server:443".
            sb.Append("Host: ").Append(host).Append(":").Append(port).Append("\r\n");
            sb.Append("Authorization: Bearer ").Append(token).Append("\r\n");
            sb.Append("Content-Type: application/json\r\n");
            sb.Append("Content-Length: ").Append(bodyBytes.Length).Append("\r\n");
            // "Connection: close" makes the server end the connection after replying, which is
            // what ends the read loop below.
            sb.Append("Connection: close\r\n");
            sb.Append("\r\n");

            byte[] headerBytes = Encoding.ASCII.GetBytes(sb.ToString());

            using (var tcp = new TcpClient())
            {
                await tcp.ConnectAsync(host, port);
                // The TLS handshake checks the certificate against host, sends no client
                // certificate, offers only TLS 1.2 and skips revocation checks. The network stream
                // is closed with the SslStream because leaveInnerStreamOpen is false.
                using (var netStream = tcp.GetStream())
                using (var ssl = new SslStream(netStream, false))
                {
                    // autentica come client TLS
                    await ssl.AuthenticateAsClientAsync(host, null, System.Security.Authentication.SslProtocols.Tls12, false);

                    // invia header + body
                    await ssl.WriteAsync(headerBytes, 0, headerBytes.Length);
                    if (bodyBytes.Length > 0) await ssl.WriteAsync(bodyBytes, 0, bodyBytes.Length);
                    await ssl.FlushAsync();

                    // leggi interamente la risposta
                    byte[] raw;
                    using (var ms = new MemoryStream())
                    {
                        byte[] buffer = new byte[8192];
                        int read;
                        // ReadAsync returns 0 only when the peer closes, so the whole response is
                        // buffered in memory before parsing.
                        while ((read = await ssl.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            ms.Write(buffer, 0, read);
                        }
                        raw = ms.ToArray();
                    }

                    // separa header e body
                    int headerEnd = IndexOfSequence(raw, Encoding.ASCII.GetBytes("\r\n\r\n"));
                    // Without a blank line separating headers from body, the whole raw response is
                    // returned as text.
                    if (headerEnd < 0)
                    {
                        return Encoding.UTF8.GetString(raw);
                    }

                    string headersText = Encoding.ASCII.GetString(raw, 0, headerEnd);
                    // The body starts after the four bytes of CRLFCRLF; a header block ending at
                    // index 100 puts the body at 104.
                    int bodyStart = headerEnd + 4;

                    byte[] responseBody = new byte[raw.Length - bodyStart];
                    Array.Copy(raw, bodyStart, responseBody, 0, responseBody.Length);

                    // se chunked, decodifica i blocchi
                    if (headersText.IndexOf("Transfer-Encoding: chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Chunked coding is detected by a case-insensitive match on the exact text
                        // "Transfer-Encoding: chunked", with a single space after the colon.
                        responseBody = DecodeChunkedBytes(responseBody);
                    }

                    return Encoding.UTF8.GetString(responseBody);
                }
            }
        }

        /// <summary>
        /// Naive byte search that returns the first index where pattern occurs in buffer, or -1. A
        /// buffer shorter than the pattern returns -1, and an empty pattern returns 0.
        /// </summary>
        private static int IndexOfSequence(byte[] buffer, byte[] pattern)
        {
            for (int i = 0; i <= buffer.Length - pattern.Length; i++)
            {
                bool uguale = true;
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (buffer[i + j] != pattern[j])
                    {
                        uguale = false;
                        break;
                    }
                }
                if (uguale) return i;
            }
            return -1;
        }

        /// <summary>
        /// Decodes an HTTP chunked body: each pass reads a hexadecimal size line, copies that many
        /// bytes and skips the CRLF after them. For "5\r\nhello\r\n0\r\n\r\n", lineEnd is 1, data
        /// starts at 3, "hello" is written and pos moves to 3+5+2 = 10. The "0" line then ends the
        /// loop, so "hello" is returned. Trailers after the final chunk are ignored.
        /// </summary>
        private static byte[] DecodeChunkedBytes(byte[] data)
        {
            using (MemoryStream outMs = new MemoryStream())
            {
                int pos = 0;
                byte[] crlf = Encoding.ASCII.GetBytes("\r\n");

                while (pos < data.Length)
                {
                    // The rest of the data is copied into a new array on each pass so
                    // IndexOfSequence can search from position 0.
                    byte[] remaining = new byte[data.Length - pos];
                    Array.Copy(data, pos, remaining, 0, remaining.Length);

                    int lineEnd = IndexOfSequence(remaining, crlf);
                    // A size line with no CRLF ends decoding, and whatever was gathered so far is
                    // returned.
                    if (lineEnd < 0) break;

                    // dimensione del blocco in esadecimale, eventuali estensioni dopo ';'
                    string sizeLine = Encoding.ASCII.GetString(data, pos, lineEnd);
                    // Chunk extensions after ';' are dropped before parsing the size.
                    int semicolon = sizeLine.IndexOf(';');
                    if (semicolon >= 0) sizeLine = sizeLine.Substring(0, semicolon);

                    // The size is hexadecimal, so "1A" gives 26. A line that is not hex throws
                    // FormatException, and a chunk shorter than its stated size makes Write throw.
                    int chunkSize = Convert.ToInt32(sizeLine.Trim(), 16);
                    if (chunkSize == 0) break;

                    int chunkDataStart = pos + lineEnd + 2;
                    outMs.Write(data, chunkDataStart, chunkSize);
                    // The two bytes after each chunk are assumed to be its CRLF and are skipped
                    // without checking.
                    pos = chunkDataStart + chunkSize + 2;
                }

                return outMs.ToArray();
            }
        }
    }

}
