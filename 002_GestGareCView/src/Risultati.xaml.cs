/*
 * Prepares the results page when it loads. It switches the thread to Italian culture with a
 * day-first short date, fills every caption, header and button text from the resource strings, and
 * then overrides a few captions depending on whether the competition is a mixed-team one. It wires
 * up the page timers and starts the sync timer. It resets the shooter and entry areas and fills
 * the day selector from the number of competition days. It reads the zero count for the current
 * programme from the database, and finally loads the lists and the team ranking before giving
 * focus to the team box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;
using System.Resources;
using GestGareC_Model;
using GestGareC_Controller;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Risultati.xaml
    /// </summary>
    public partial class Risultati : Page
    {
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The battery type is emptied before anything else, so every helper called before it
            // is set to "Q" further down sees an empty value.
            tipoBatteria = "";
            // A neutral Italian culture is used for both the UI culture, which drives resource
            // lookup, and the formatting culture, which drives number and date conversion on this
            // thread.
            System.Globalization.CultureInfo ci = new CultureInfo("it");
            Thread.CurrentThread.CurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            // The date pattern is changed after the culture has been assigned to the thread. This
            // still takes effect because the thread holds this same instance, and a CultureInfo
            // created with new is writable.
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            // These captions are read after the culture switch. The resource accessors resolve
            // against the current UI culture unless the resource class has its own culture set, so
            // moving this block above the culture lines would give captions in the previous
            // language.
            lAnno1.Content = GestGareC_View.Resources.Resource.Anno;
            lGara1.Content = GestGareC_View.Resources.Resource.Gara;
            lSpecialita1.Content = GestGareC_View.Resources.Resource.Specialità;
            lInserimento_Modifica_Risultati_Squadra.Content = GestGareC_View.Resources.Resource.Inserimento_Modifica_Risultati_SQUADRA;
            MenuRisultati.Header = GestGareC_View.Resources.Resource.Menu_Risultati;

            Cruscotto2.Header = GestGareC_View.Resources.Resource.Cruscotto;
            lCosavuoifare.Content = GestGareC_View.Resources.Resource.Cosa_vuoi_fare_;
            bQualifica.Content = GestGareC_View.Resources.Resource.Inserimento_Modifica_Risultati_SQUADRA;
            bRisTiratore.Content = GestGareC_View.Resources.Resource.Inserimento_Modifica_Risultati_TIRATORE;
            bShootOffPrimaDiFinale.Content = GestGareC_View.Resources.Resource.CREA_SHOOT_IN;
            bModificaShootOffPrimaDiFinale.Content = GestGareC_View.Resources.Resource.Modifica_Elimina_Shoot_In_Memorizzati;
            bShootOffDopoFinale.Content = GestGareC_View.Resources.Resource.CREA_SHOOT_OFF;
            bModificaShootOffDopoFinale.Content = GestGareC_View.Resources.Resource.Modifica_Elimina_Shoot_Off_Memorizzati;
            bTrofei.Content = GestGareC_View.Resources.Resource.CREA_TROFEO;
            bTrofei_SOFF.Content = GestGareC_View.Resources.Resource.CREA_SHOOT_OFF_TROFEO;
            bSerieMancanti.Content = GestGareC_View.Resources.Resource.CONTROLLO_SERIE_MANCANTI;

            FinaleFitav2.Header = GestGareC_View.Resources.Resource.Finale_FITAV;
            lCREAFINALEFITAV.Content = GestGareC_View.Resources.Resource.CREA_FINALE_FITAV;
            // The same Messaggio39 text is shared by four labels on different tabs, here and in
            // the three similar lines further down.
            lMessaggio39.Content = GestGareC_View.Resources.Resource.Messaggio39;

            finaleSP2.Header = GestGareC_View.Resources.Resource.Fitav_Senza_Precedente;
            lFITAVSENZAPRECEDENTE.Content = GestGareC_View.Resources.Resource.FITAV_SENZA_PRECEDENTE_;
            finaleISSF2.Header = GestGareC_View.Resources.Resource.Finale_ISSF;
            lCREAFINALEISSF.Content = GestGareC_View.Resources.Resource.CREA_FINALE_ISSF;
            lMessaggio39_2.Content = GestGareC_View.Resources.Resource.Messaggio39;

            tab2finaliCompatto.Header = GestGareC_View.Resources.Resource.Finali__Ins_Rapido_;
            labFinaliISSF_c.Content = GestGareC_View.Resources.Resource.GESTIONE_FINALI_ISSF__INSERIMENTO_RAPIDO_;
            lMessaggio39_3.Content = GestGareC_View.Resources.Resource.Messaggio39;
            trofei2.Header = GestGareC_View.Resources.Resource.Trofei;
            lLISTATROFEI.Content = GestGareC_View.Resources.Resource.LISTA_TROFEI_M;
            lMessaggio39_4.Content = GestGareC_View.Resources.Resource.Messaggio39;

            TabSerieMancanti.Header = GestGareC_View.Resources.Resource.Serie_Mancanti;

            risultatiSquadra.Header = GestGareC_View.Resources.Resource.Risultati_Squadra;
            lMessaggioRis.Content = GestGareC_View.Resources.Resource.RISULTATI_DI_QUALIFICA;
            TCancella.Text = GestGareC_View.Resources.Resource.Cancella;
            lMessaggio40.Content = GestGareC_View.Resources.Resource.Messaggio40;
            labelSquadra.Content = GestGareC_View.Resources.Resource.Squadra;
            labelSerie.Content = GestGareC_View.Resources.Resource.Serie;
            labelCampo.Content = GestGareC_View.Resources.Resource.Campo;
            labelOrario.Content = GestGareC_View.Resources.Resource.Orario;
            labelTrofeo.Content = GestGareC_View.Resources.Resource.Descrizione;
            labelListaTrofei.Content = GestGareC_View.Resources.Resource.Lista_Trofei;
            labelBatteria.Content = GestGareC_View.Resources.Resource.Batteria;
            labelGiorno.Content = GestGareC_View.Resources.Resource.Giorno;
            lHelp.Content = GestGareC_View.Resources.Resource.Messaggio41;
            lHelp_Copy.Content = GestGareC_View.Resources.Resource.Messaggio42;
            labelNumeroZeri.Content = GestGareC_View.Resources.Resource.N_zeri_da_immettere_;
            // The zero-count label starts with the "all" caption; the actual numeric count is read
            // from the programme row at the end of this method.
            lNumeroZeri.Content = GestGareC_View.Resources.Resource.Tutti;

            risultatiTiratore.Header = GestGareC_View.Resources.Resource.Risultati_Tiratore;
            labelSquadra_Copy.Content = GestGareC_View.Resources.Resource.Pett_;
            labelSquadra_Copy2.Content = GestGareC_View.Resources.Resource.Nominativo;
            bRicercaT.Content = GestGareC_View.Resources.Resource.Ricerca;
            bScriviRisultatiTiratore.Content = GestGareC_View.Resources.Resource.MEMORIZZA_M;
            lHelp_Copy3.Content = GestGareC_View.Resources.Resource.Messaggio43;

            finaliISSF.Header = GestGareC_View.Resources.Resource.Finali_ISSF;
            lMessaggioRisISSF.Content = GestGareC_View.Resources.Resource.FINALI;
            lMessaggioRisISSF_Copy.Content = GestGareC_View.Resources.Resource.ISSF;
            labelGruppo.Content = GestGareC_View.Resources.Resource.Gruppo;
            labelSquadraISSF.Content = GestGareC_View.Resources.Resource.N_Squadra;
            labelCampoISSF.Content = GestGareC_View.Resources.Resource.Campo;
            labelOrarioISSF.Content = GestGareC_View.Resources.Resource.Ora;
            bCreaSquadraISSF.Content = GestGareC_View.Resources.Resource.CREA_SQUADRA;
            labelBatteriaISSF.Content = GestGareC_View.Resources.Resource.Batteria;
            bScriviRisultatiISSF.Content = GestGareC_View.Resources.Resource.MEMORIZZA_M;

            Trofei.Header = GestGareC_View.Resources.Resource.Trofei;
            lTROFEO.Content = GestGareC_View.Resources.Resource.TROFEO_;
            lCosavuoifare1.Content = GestGareC_View.Resources.Resource.Cosa_vuoi_fare_;
            bTrofeiMod.Content = GestGareC_View.Resources.Resource.VISUALIZZA_MODIFICA_DATI;
            bShootOffTrofei.Content = GestGareC_View.Resources.Resource.CREA_SHOOT_OFF;
            bTrofei_Copy.Content = GestGareC_View.Resources.Resource.STAMPA_CLASSIFICA;
            labelSquadraSOTrofeo.Content = GestGareC_View.Resources.Resource.N_Squadra_ShootOff;
            labelOrario_Copy.Content = GestGareC_View.Resources.Resource.Orario;
            bCreaSquadraShootOff.Content = GestGareC_View.Resources.Resource.CREA_SQUADRA;
            lMessaggio40_2.Content = GestGareC_View.Resources.Resource.Messaggio40;
            labelSquadra1.Content = GestGareC_View.Resources.Resource.Squadra;
            labelSerie1.Content = GestGareC_View.Resources.Resource.Serie;
            bLeggiMab.Content = GestGareC_View.Resources.Resource.Leggi;
            labelCampo1.Content = GestGareC_View.Resources.Resource.Campo;
            labelOrario1.Content = GestGareC_View.Resources.Resource.Orario;
            labelGiorno1.Content = GestGareC_View.Resources.Resource.Giorno;
            labelBatteria1.Content = GestGareC_View.Resources.Resource.Batteria;
            bScriviRisultatiMab.Content = GestGareC_View.Resources.Resource.MEMORIZZA_M;
            bStampaStatinoMab.Content = GestGareC_View.Resources.Resource.Stampa_Statino;
            lHelp1.Content = GestGareC_View.Resources.Resource.Messaggio41;
            lHelp_Copy2.Content = GestGareC_View.Resources.Resource.Messaggio45;

            risultatiCasuali.Header = GestGareC_View.Resources.Resource.Risultati_Casuali;
            lGenerarisultatifinoallaserie.Content = GestGareC_View.Resources.Resource.Genera_risultati_fino_alla_serie;
            lPercentualebuoni.Content = GestGareC_View.Resources.Resource.Percentuale_buoni;
            bGeneraCasuale.Content = GestGareC_View.Resources.Resource.GENERA_RISULTATI;
            Messaggio.Content = GestGareC_View.Resources.Resource.GENERAZIONE_RANDOM_RISULTATI_TERMINATA;
            bEliminaTutti.Content = GestGareC_View.Resources.Resource.ELIMINA_TUTTI_I_RISULTATI;
            lN_squadra.Content = GestGareC_View.Resources.Resource.N_Squadra;
            lSerie.Content = GestGareC_View.Resources.Resource.Serie;
            bLeggiRisultati2_Copy.Content = GestGareC_View.Resources.Resource.LEGGI_M;

            TabStatobatterie.Header = GestGareC_View.Resources.Resource.Stato_batterie;
            label1_Copy.Content = GestGareC_View.Resources.Resource.Giorno;
            label1.Content = GestGareC_View.Resources.Resource.Campo;
            label2.Content = GestGareC_View.Resources.Resource.Batteria;
            bChiudiStato.Content = GestGareC_View.Resources.Resource.Chiudi;
            bCambiaStato.Content = GestGareC_View.Resources.Resource.Vuoi_impostare_la_batteria_come_corrente_;
            label1_Copy1.Content = GestGareC_View.Resources.Resource.Messaggio46;
            label1_Copy2.Content = GestGareC_View.Resources.Resource.Messaggio47;
            label1_Copy3.Content = GestGareC_View.Resources.Resource.Stato_;
            label1_Copy4.Content = GestGareC_View.Resources.Resource.Messaggio48;
            label1_Copy5.Content = GestGareC_View.Resources.Resource.Messaggio49;
            label1_Copy6.Content = GestGareC_View.Resources.Resource.Messaggio50;
            bChiudiHelpStato.Content = GestGareC_View.Resources.Resource.Chiudi;

            // The message label already holds the random-generation-finished text but stays hidden
            // once the page has loaded.
            Messaggio.Visibility = System.Windows.Visibility.Hidden;

            // The header labels show the year, competition and speciality held in the shared
            // global state of the main window; the programme id is copied into a local and
            // displayed as well.
            lGara.Content = MainWindow.glo.gara.ToString();
            lAnno.Content = MainWindow.glo.anno.ToString();
            lSpecialita.Content = MainWindow.glo.specialita;
            int idprogramma = MainWindow.glo.idgara;

            lIdProgramma.Content = idprogramma;

            // A value of exactly 1 marks a mixed-team competition; any other value takes the else
            // branch. Both branches overwrite the localized header and label set earlier for the
            // quick-entry finals tab with fixed text, so those two resource strings never reach
            // the screen.
            if (MainWindow.glo.mixedTeam == 1)
            {
                tab2finaliCompatto.Header = "Mixed Team (Ins.Rapido)";
                tabFinaliMixedTeamc.Header = "Mixed Team (Rapido)";
                labFinaliISSF_c.Content = "GESTIONE FINALI MIXED TEAM (INSERIMENTO RAPIDO)";
            }
            else
            {
                tab2finaliCompatto.Header = "Finali (Ins.Rapido)";
                tabFinaliMixedTeamc.Header = "Finali ISSF (Rapido)";
                labFinaliISSF_c.Content = "GESTIONE FINALI ISSF (INSERIMENTO RAPIDO)";
            }

            // The colour timer and the first timer tick every 100 ms but are only configured here,
            // not started. The sync timer ticks every 2 seconds and is the only timer started in
            // this method.
            Timer1.Tick += new EventHandler(timer1_Tick);
            Timer1.Interval = TimeSpan.FromMilliseconds(100);
            TimerColora.Tick += new EventHandler(timerColora_Tick);
            TimerColora.Interval = TimeSpan.FromMilliseconds(100);
            TimerSincro.Tick += new EventHandler(timerSincro_Tick);
            TimerSincro.Interval = TimeSpan.FromSeconds(2);
            TimerSincro.Start();
            // The controls are created after the timers are configured and before the battery type
            // is set to "Q".
            _00_creaControlli();

            // The type is set to "Q" only after control creation, and it is the value in place
            // when the shooter and entry areas are cleared and the lists are loaded below.
            tipoBatteria = "Q";
            _03_ClearRisultatiTiratore();
            _01_ClearRisultatiMab();
            cGiorno.Items.Clear();
            cvHelpStato.Visibility = System.Windows.Visibility.Hidden;

            // One entry is added per competition day, counting from 1. For example, with three
            // days the list holds "1", "2" and "3". With zero days the list stays empty, yet the
            // text is still set to "1".
            for (int a = 1; a <= MainWindow.glo.giorniDiGara; a++)
            {
                cGiorno.Items.Add(a.ToString());
            }
            cGiorno.Text = "1";

            // The programme row is selected by the numeric id of the current competition, turned
            // into text and appended to the query.
            string comando = "SELECT * FROM PROGRAMMA WHERE ID=" + MainWindow.glo.idgara.ToString();
            System.Data.DataTable tabella1;
            tabella1 = MainWindow._controller.EseguiQuery(comando);

            // When no programme row matches, the number of zeros is left unchanged from whatever
            // value it already had.
            if (tabella1.Rows.Count > 0)
            {
                // The column value is converted with the culture set above. Convert.ToInt32 throws
                // if the column is DBNull.
                numeroZeri = Convert.ToInt32(tabella1.Rows[0]["numero_Zeri"]);
            }
            // The lists are loaded only after the day selector, the battery type and the zero
            // count are set, and the team ranking is loaded after them.
            _01_1_caricaListe();
            caricaclassificasquadre();
            // Focus goes to the team number box, so the user can start typing a team straight
            // away.
            tSquadra.Focus();
        }
    }
}
