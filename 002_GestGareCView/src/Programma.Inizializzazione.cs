/*
 * Sets up the page where a race's programme is defined. The constructor gives the in-memory
 * DataTables their columns, binds them and the observable collections to the grids, and fills the
 * final-type and time combo boxes. Page_Loaded later switches the thread to Italian culture and
 * puts localized resource strings on the labels, tabs and buttons. It then fills the specialty
 * list and either prepares a new race from the club settings or loads the race chosen in
 * MainWindow. The queries run through the static MainWindow._controller.
 * MainWindow.garaselezionata and annoselezionato decide which of the two load paths runs.
 */
using DatabaseManager;
using GestGare25Utility;
using GestGareC_Controller;
using GestGareC_Model;
using GestGareC_View.Resources;
using static GestGareC_View.Impostazioni;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static GestGareC_View.Pagina_iniziale1_11Gare;
using System.Windows.Forms;
using MimeKit;
using MimeKit.Cryptography;
using MailKit.Security;
using MailKit.Net.Smtp;

namespace GestGareC_View
{
    /// <summary>
    /// Interaction logic for Programma.xaml
    /// </summary>
    public partial class Programma : Page, Interface1
    {
        /// <summary>
        /// Taken from MainWindow.glo when the field initializers run, before the constructor body;
        /// the constructor itself reads MainWindow.glo directly.
        /// </summary>
        Glo glo = MainWindow.glo;
        /// <summary>
        /// Public properties so that XAML bindings can reach them once DataContext is set to the
        /// page; ElementiSequenza is also the item source of lvSequenze.
        /// </summary>
        public ObservableCollection<ElementoIOL> ElementiSequenza { get; set; } = new ObservableCollection<ElementoIOL>();
        public ObservableCollection<FiltroItem> Categorie { get; set; } = new ObservableCollection<FiltroItem>();
        public ObservableCollection<FiltroItem> Qualifiche { get; set; } = new ObservableCollection<FiltroItem>();
        public List<MyItem> itemsSerie = new List<MyItem>();

        /// <summary>
        /// Backing tables for the page's grids. Those built in the constructor get their columns
        /// there; a column added without a type holds strings.
        /// </summary>
        DataTable dtCategorie = new DataTable();
        DataTable dtQualifiche = new DataTable();
        DataTable dtGruppiClassificheTabellone = new DataTable();
        DataTable dtgruppi = new DataTable();
        DataTable dtgruppicriteri = new DataTable();
        DataTable dtgruppicriteriprefissate = new DataTable();
        DataTable dtCampi = new DataTable();
        DataTable dtGruppiCampi = new DataTable();
        DataTable dtRotazione = new DataTable();
        DataTable dtPremiRiservati = new DataTable();
        DataTable dtLimiteIOL = new DataTable();
        DataTable dtCriteriCategoria = new DataTable();
        DataTable dtCriteriQualifica = new DataTable();
        DataTable dtSequenzeIOL = new DataTable();
        DataTable dtSviluppoIOL = new DataTable();
        /// <summary>
        /// Fixed-length arrays: any index outside 0–8 here, or 0–4 for arrayFitasc, throws
        /// IndexOutOfRangeException.
        /// </summary>
        string[] arrayOpzioni = new string[9];
        string[] arrayFitasc = new string[5];
        string CampoSelezionato = "";
        bool xBool = false;

        private bool isEditingRow = false;
        public Programma()
        {
            InitializeComponent();
            // The controls are created by their field initializers (Programma.Controlli), which run
            // before this body; CollegaEventi wires their handlers once, ComponiPagina places them.
            CollegaEventi();
            ComponiPagina();
            
            // The page is its own binding source, so XAML paths such as Categorie and Qualifiche
            // resolve against the public properties above.
            this.DataContext = this;
            DefinisceOpzioni();

            lvSequenze.ItemsSource = ElementiSequenza;
            ElementiSequenza.Clear();

            // Unlike the other tables here, "Numero Massimo" is typed int, so a value written to
            // it must convert to an integer or the DataColumn rejects it.
            dtLimiteIOL.Columns.Add("Codice", typeof(string));
            dtLimiteIOL.Columns.Add("Numero Massimo", typeof(int));
            dgLimiteIscrizioniIOL.ItemsSource = dtLimiteIOL.DefaultView;

            dtgruppi.Columns.Add("Codice Gruppo"); dtgruppi.Columns.Add("Descrizione"); dtgruppi.Columns.Add("Tipo Finale"); dtgruppi.Columns.Add("Scelte"); dtgruppi.Columns.Add("Pubblica Online"); dtgruppi.Columns.Add("Gruppo Priorità");
            // With the group code as primary key, adding a second row with the same code throws
            // ConstraintException, and rows can be looked up by code with Rows.Find.
            dtgruppi.PrimaryKey = new DataColumn[] { dtgruppi.Columns["Codice Gruppo"] };
            dtgruppicriteri.Columns.Add("Id Dettaglio"); dtgruppicriteri.Columns.Add("Scelte"); dtgruppicriteri.Columns.Add("Minimo"); dtgruppicriteri.Columns.Add("Massimo");
            dtgruppicriteri.PrimaryKey = new DataColumn[] { dtgruppicriteri.Columns["Codice Gruppo"] };
            dtgruppicriteriprefissate.Columns.Add("Id Dettaglio"); dtgruppicriteriprefissate.Columns.Add("Scelte"); dtgruppicriteriprefissate.Columns.Add("Minimo"); dtgruppicriteriprefissate.Columns.Add("Massimo");
            dtgruppicriteriprefissate.PrimaryKey = new DataColumn[] { dtgruppicriteriprefissate.Columns["Codice Gruppo"] };

            // Two string columns: a field's progressive number and the value assigned to it.
            dtCampi.Columns.Add("Progressivo Campo"); dtCampi.Columns.Add("Valore Assegnato");

            // Columns of the online-registration sequences by day, group and field, and of the
            // battery schedule below; every column is a string because none is given a type.
            dtSequenzeIOL.Columns.Add("Giorno"); dtSequenzeIOL.Columns.Add("Gruppo"); dtSequenzeIOL.Columns.Add("Descrizione Gruppo"); dtSequenzeIOL.Columns.Add("Campo"); dtSequenzeIOL.Columns.Add("Data"); dtSequenzeIOL.Columns.Add("Ora Inizio"); dtSequenzeIOL.Columns.Add("Ora Fine");
            dtSviluppoIOL.Columns.Add("Data"); dtSviluppoIOL.Columns.Add("Orario"); dtSviluppoIOL.Columns.Add("Gruppo"); dtSviluppoIOL.Columns.Add("Sequenza Campi"); dtSviluppoIOL.Columns.Add("Batteria"); dtSviluppoIOL.Columns.Add("Note"); dtSviluppoIOL.Columns.Add("Squadra");

            // The list is cleared and "N - No Finale" goes in first, so index 0 always means no
            // final; Page_Loaded selects that index at the end.
            cbTipoFinale.Items.Clear();
            cbTipoFinale.Items.Add("N - No Finale");

            // Finals are read for the current specialty plus those marked 'TT', ordered by CODICE.
            // Single quotes in the specialty are doubled so a name such as O'Neil stays inside the
            // SQL literal as O''Neil. The aliases give the finalist-count and step columns
            // readable headers.
            string sSQL = "SELECT IDENTIFICATIVO, DESCRIZIONE, NTIRATORI 'n° Finalisti', NSTEP 'Fasi'  FROM FINALI  WHERE (SPECIALITA='" + MainWindow.glo.specialita?.Replace("'", "''") + "' OR SPECIALITA='TT') ORDER BY CODICE";
            DataTable dt = MainWindow._controller.EseguiQuery(sSQL);
            if (dt.Rows.Count > 0)
            {
                // Each row becomes "IDENTIFICATIVO - DESCRIZIONE", e.g. a row with "F2" and "Sei
                // finalisti" adds "F2 - Sei finalisti" after the fixed first entry. With no rows,
                // only the no-final entry remains.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    cbTipoFinale.Items.Add(dt.Rows[i][0].ToString() + " - " + dt.Rows[i][1].ToString());
                }
            }

            // Binding with a DataTable as Source makes WPF use the table's default view through
            // IListSource. Rows added to these tables later show up in their grids without
            // rebinding.
            dgGruppi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source=dtgruppi });
            dgCampi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dtCampi });
            dgGruppiCampi.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dtGruppiCampi });
            dgSequenzeIOL.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dtSequenzeIOL });
            dgSviluppoIOL.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dtSviluppoIOL });

            // Both prize grids use the same DefaultView instance, so they show the same rows, and
            // an edit made in one appears in the other.
            dtPremiRiservati.Columns.Add("N Iscritti"); dtPremiRiservati.Columns.Add("Perc Iscritti"); dtPremiRiservati.Columns.Add("Perc Premi"); dtPremiRiservati.Columns.Add("Numero Premi"); dtPremiRiservati.Columns.Add("Selezioni");
            dgPremiRiservati.ItemsSource = dtPremiRiservati.DefaultView;
            dgPremiRiservatiNew.ItemsSource = dtPremiRiservati.DefaultView;
            
            // Hidden rather than Collapsed, so the box keeps its place in the layout while
            // invisible.
            tbIscrizioniOnLine.Visibility = Visibility.Hidden;

            // Minimum and maximum rules per pair of categories, and below per qualification.
            // Everything is stored as text; no type or range is enforced at this level.
            dtCriteriCategoria.Columns.Add("Categoria 1");
            dtCriteriCategoria.Columns.Add("Categoria 2");
            dtCriteriCategoria.Columns.Add("Minimo");
            dtCriteriCategoria.Columns.Add("Massimo");
            dgCriteriCategoria.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dtCriteriCategoria });

            dtCriteriQualifica.Columns.Add("Qualifica");
            dtCriteriQualifica.Columns.Add("Minimo");
            dtCriteriQualifica.Columns.Add("Massimo");
            dgCriteriQualifica.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = dtCriteriQualifica });


            // Fills the four time pickers before any saved race is loaded into them, so the stored
            // times can match existing entries.
            popolaorari();
            // dtPriorita is a field with an initializer further down; field initializers run
            // before the constructor body, so the table already exists here.
            dgPriorita.ItemsSource = dtPriorita.DefaultView;

        }
        /// <summary>
        /// Stores the caller's controller in _controller. The queries in this file still go through
        /// the static MainWindow._controller.
        /// </summary>
        public void SetController(UserController controller)
        {
            _controller = controller;
        }
        /// <summary>
        /// Adds a top-level node to the given TreeView and returns it so the caller can hang child
        /// nodes under it. The race identifier goes in Tag and the display text in Header, so a
        /// handler can read the race back without parsing the text.
        /// </summary>
        private System.Windows.Controls.TreeViewItem crea_tree(System.Windows.Controls.TreeView abc, string content, string Gara)
        {
            var result = new System.Windows.Controls.TreeViewItem();
            result.Header = content;
            result.Tag = Gara;
            abc.Items.Add(result);
            return result;
        }
        /// <summary>
        /// Same as crea_tree but appends under an existing node, giving a second level in the tree.
        /// </summary>
        private System.Windows.Controls.TreeViewItem crea_sub_tree(System.Windows.Controls.TreeViewItem abc, string content, string Gara)
        {
            var result = new System.Windows.Controls.TreeViewItem();
            result.Header = content;
            result.Tag = Gara;
            abc.Items.Add(result);
            return result;
        }
        /// <summary>
        /// Adds every time from 00:00 to 23:55 in 5-minute steps to each of the four pickers: 24
        /// hours × 12 steps = 288 entries each. For h = 9 and m = 5 the D2 format gives "09:05".
        /// </summary>
        void popolaorari()
        {
            for (int h = 0; h <= 23; h++)
            {
                for (int m = 0; m < 60; m += 5)
                {
                    string formattedTime = $"{h:D2}:{m:D2}";
                    cbOraInizioIscrizioni.Items.Add(formattedTime);
                    cbOraFineIscrizioni.Items.Add(formattedTime);
                    cbDaOraGara.Items.Add(formattedTime);
                    cbAOraGara.Items.Add(formattedTime);
                }
            }
        }
        /// <summary>
        /// Lists the specialties in their configured Sequenza order as "code - description", taking
        /// the first two columns, trimmed. Entries are appended to whatever cSpecialita already
        /// holds, without clearing it first.
        /// </summary>
        void _00_crea_specialita()
        {
            DataTable dts = MainWindow._controller.EseguiQuery("Select * from tabspecialita order by Sequenza");
            for (int i = 0; i < dts.Rows.Count; i++)
            {
                cSpecialita.Items.Add(dts.Rows[i][0].ToString().Trim() + " - " + dts.Rows[i][1].ToString().Trim());
            }
        }
        private System.Data.DataTable dtPriorita = new System.Data.DataTable();
        /// <summary>
        /// Public so other code can read and set which group criterion is selected; it starts
        /// empty.
        /// </summary>
        public string GruppoCriterioSelezionato = "";
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The same CultureInfo object is assigned to both thread cultures before
            // ShortDatePattern is changed. Because the threads hold that instance, the dd/MM/yyyy
            // pattern still applies to them.
            CultureInfo ci = new CultureInfo("it");
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";

            // Resource strings are read after the UI culture is switched. Unless the resource
            // class has its own culture set, the lookups below return the Italian texts.
            lAnno.Content = (Resource.Anno);
            lGara.Content = (Resource.Gara);
            lSpecialità.Content = (Resource.Specialità);
            bMemorizza.Content = (Resource.Memorizza);
            bCancellaGara.Content = (Resource.Elimina_Gara);

            TabDatiGenerali.Header = (Resource.Dati_Generali);
            lDenominazione.Content = (Resource.Denominazione);
            lSocieta.Content = (Resource.Societa);
            lLocalita.Content = (Resource.Localita);
            lProvincia.Content = (Resource.Provincia);
            lCodiceFiscale.Content = (Resource.CF);
            lLogo.Content = (Resource.Logo);
            lCodiceEvento.Content = (Resource.Codice_Evento);
            lDataInizio.Content = (Resource.Data_Inizio);
            lDataFine.Content = (Resource.Data_Fine);
            lN_Piattelli.Content = (Resource.N__Piattelli);
            lPiattelliSquadra.Content = (Resource.Piattelli_Squadra);
            lPiattelliSerie.Content = (Resource.Piattelli_Serie);
            lTotaleSerie.Content = (Resource.Totale_Serie);
            lTotaleGiorni.Content = (Resource.Totale_Giorni);
            lSerie.Content = (Resource.Serie);
            lModalita.Content = (Resource.Modalità);
            lOpzModalita.Content = (Resource.Opzioni_Modalità);
            lInd_Squad.Content = (Resource.Individuale_Squadra);
            lClassGara.Content = (Resource.Classificazione_Gara);
            lTipoGara.Content = (Resource.Tipo_Gara);
            lOpzTipoGara.Content = (Resource.Opzioni_Tipo_Gara);
            lOpzioniFitasc.Content = (Resource.Opzioni_Fitasc);
            lMassimo_Class_Speciali.Content = (Resource.Numero_Classifiche_Speciali);
            chReiscrizione.Content = (Resource.Reiscrizione);
            chGaramaggioranza.Content = (Resource.Gara_di_Maggioranza);
            lNumero_Zeri.Content = (Resource.Numero_Zeri);
            chOrarionline.Content = (Resource.Visualizza_Orari_Online);
            chGaraSG.Content = (Resource.Settore_Giovanile);
            lNPosFitasc.Content = (Resource.N__Pos__Fitasc);
            lMassimo_Gruppo_Sorteggio.Content = (Resource.N__max_persone_in_Gruppo_per_Sorteggio);
            bOggi.Content = (Resource.Oggi);
            bFine.Content = (Resource.Uguale_Inizio);
            label12_Copy.Content = (Resource.DATI_OBBLIGATORI);

            TabImpostazioneCampi.Header = (Resource.Impostazione_Campi);
            lNumeroCampi.Content = (Resource.Numero_Campi);
            lNumeroGruppi.Content = (Resource.Numero_Gruppi);
            lMessaggio1.Content = (Resource.Messaggio1);
            bSviluppaRotazione.Content = (Resource.SVILUPPA_ROTAZIONE);

            TabCategorieeQualifiche.Header = (Resource.Categorie_e_Qualifiche);
            lMessaggio2.Content = (Resource.Messaggio2);
            lCategorie.Content = (Resource.Categorie);
            lQualifiche.Content = (Resource.Qualifiche);
            lClassificheSpeciali.Content = (Resource.Classifiche_Speciali);

            tabCriteri.Header = (Resource.Criteri_Squadre);
            lIDCriterio.Content = (Resource.ID_Criterio);
            lNumeroComponenti.Content = (Resource.Numero_Componenti);
            cbAccettaNumeroInferiore.Content = (Resource.Accetta_numero_inferiore);
            cbAccettaCategorieInferiori.Content = (Resource.Accetta_categorie_inferiori);
            TabVincoliLimitazioni.Header = (Resource.Vincoli___Limitazioni);
            lProgressivo.Content = (Resource.Progressivo);
            lDescrizione.Content = (Resource.Descrizione);
            lMinimo.Content = (Resource.Minimo);
            lMassimo.Content = (Resource.Massimo);
            bSalvaCriterioSquadra.Content = (Resource.Vai_al_prossimo);
            lMessaggio3.Content = (Resource.Messaggio3);


            tabCriteriPrefissate.Header = (Resource.Criteri_Squadre_Prefissate);
            lIDCriterio2.Content = (Resource.ID_Criterio);
            lNumeroComponenti2.Content = (Resource.Numero_Componenti);
            cbAccettaCategorieInferioriPrefissate.Content = (Resource.Accetta_numero_inferiore);
            TabVincoliLimitazioni1.Header = (Resource.Vincoli___Limitazioni);
            lProgressivo2.Content = (Resource.Progressivo);
            lDescrizione2.Content = (Resource.Descrizione);
            lMinimo2.Content = (Resource.Minimo);
            lMassimo2.Content = (Resource.Massimo);
            bSalvaCriterioSquadraPrefissate.Content = (Resource.Vai_al_prossimo);
            lMessaggio3_2.Content = (Resource.Messaggio3);

            TabImportiIscrizioni.Header = (Resource.Importi_Iscrizioni);
            lImportoIscrizioni.Content = (Resource.Importo_Iscrizioni);
            lImportoRifReintegro.Content = (Resource.Importo_Rif__Reintegro);
            lQuotaPremio.Content = (Resource.Quota_Premio);
            lImportoAbbonamento.Content = (Resource.Importo_Abbonamento);
            lServizioCampo.Content = (Resource.Servizio_Campo);
            lScontoSoci.Content = (Resource.Sconto_Soci);
            lImportoCauzione.Content = (Resource.Importo_Cauzione);
            labelRei.Content = (Resource.Importo_Reiscrizione);

            TabGruppiClassifiche.Header = (Resource.Gruppi_Classifiche);
            // Unlike the header, the tag does not vary with the resource language, so this tab can
            // be identified by a fixed string.
            TabGruppiClassifiche.Tag = "GruppiClassifiche";
            lDefinisciFinale.Text = (Resource.Definisci_Finale);
            lGruppo.Content = (Resource.Gruppo);
            labelPriorita.Content = (Resource.Gruppo_Priorità_Campi);
            lDescrizione3.Content = (Resource.Descrizione);
            lTipofinale.Content = (Resource.Tipo_Finale);
            chPubblicaOnLine.Content = (Resource.Pubblica_Online);
            bSalvaGruppoClassifica.Content = (Resource.Vai_al_prossimo);
            lMessaggio4.Content = (Resource.Messaggio4);
            lMessaggio5.Content = (Resource.Messaggio5);

            TabPremi.Header = (Resource.Premi);
            TabPremiRiservati.Header = (Resource.Premi_Riservati);
            TabPremi2.Header = (Resource.Premi);
            lGruppoPremio.Content = (Resource.Gruppo_Premio);
            lDescrizione4.Content = (Resource.Descrizione);
            LNumPremi.Content = (Resource.Numero_Premi);
            lTipofinale2.Content = (Resource.Tipo_Finale);
            lRitenuta.Content = (Resource.__Ritenuta);
            lTotalePremi.Content = (Resource.Totale_Premi);
            lMessaggio6.Content = (Resource.Messaggio6);
            bSalvaPremio.Content = (Resource.Memorizza_Gruppo);
            lMessaggio7.Content = (Resource.Messaggio7);
            lMessaggio51.Content = (Resource.Messaggio51);
            chSelezionaTuttiCategorie.Content = (Resource.Seleziona_Tutti);
            chSelezionaTuttiQualifiche.Content = (Resource.Seleziona_Tutti);
            lCategorie1.Text = (Resource.Categorie);
            lQualifiche1.Text = (Resource.Qualifiche);
            lGruppoPremioRiservato.Content = (Resource.Gruppo_Premio_Riservato);
            lTotalePremi2.Content = (Resource.Totale_Premi);
            lImportoPremi.Content = (Resource.Importo_Premi);
            cbEscludiPremiAssegnati.Content = (Resource.Escludi_premi_assegnati);
            lRitenuta2.Content = (Resource.__Ritenuta);
            lMessaggio8.Content = (Resource.Messaggio8);
            bAggiungiPremioRiservato.Content = (Resource.Aggiungi_e_continua);
            bTerminaRiservatiNew.Content = (Resource.Termina_e_Salva);

            TabVarie1.Header = (Resource.VARIE);

            ImpOnLine.Header = (Resource.Impostazioni_Online);
            TabGenerale.Header = (Resource.Generale);
            TabSviluppoBatterie.Header = (Resource.Sviluppo_Batterie__Gare_a_Scorrere_);
            TabOperatività.Header = (Resource.Operatività);
            chIscrizioniOnLine.Content = (Resource.Abilita_Iscrizioni_Online);
            lDataInizioIscrizioni.Content= (Resource.Data_Inizio_Iscrizioni);
            lOraInizioIscrizioni.Content = (Resource.Ora_Inizio_Iscrizioni);
            chBloccoModificaIscrizioni.Content = (Resource.Blocca_la_modifica_delle_iscrizioni);
            lDataFineIscrizioni.Content= (Resource.Data_Fine_Iscrizioni);
            lOraFineIscrizioni.Content = (Resource.Ora_Fine_Iscrizioni);
            chBloccoIscrizioni.Content = (Resource.Blocca_le_iscrizioni);
            lDataFineModificaoCancellazione.Content = (Resource.Data_Fine_Modifica_o_Cancellazione);
            chIOLPedana.Content = (Resource.Consente_scelta_pedana_in_fase_di_iscrizione);
            lDurataSerie.Content = (Resource.Durata_Serie__min__);
            lEmailSocietà.Content = (Resource.Email_Società);
            chAbilitaPagamento.Content = (Resource.Abilita_Pagamento_online);
            lAcconto.Content = (Resource.Acconto);
            lNumeroMassimoIscrizioni.Content = (Resource.Numero_Massimo_Iscrizioni__totale_gara_);
            lNumeroMassimoIscrizionipergruppo.Content = (Resource.Numero_Massimo_Iscrizioni_per_gruppo);
            lNumeroMassimoIscrizioniSocxBatteria.Content = (Resource.Numero_Massimo_Iscrizioni_Soc__x_Batteria);
            lNumeroMassimoIscrizionicontemporaneeora.Content = (Resource.Numero_Massimo_Iscrizioni_contemporanee_all_ora);
            lMassimo_Gruppo_Sorteggio2.Content = (Resource.N__max_persone_in_Gruppo_per_Sorteggio);
            bAbilitaIscrizioniOnline.Content = (Resource.Memorizza);
            lGiorno.Content = (Resource.Giorno);
            lInizioGara.Content = (Resource.Inizio_Gara);
            lFineGara.Content = (Resource.Fine_Gara);
            lSEQUENZE.Content = (Resource.Messaggio9);
            lSVILUPPOBATTERIE.Content = (Resource.Messaggio10);
            bSviluppa.Content = (Resource.Sviluppa);
            bMemoriaSviluppoIOL.Content = (Resource.Memorizza_e_pubblica_online);

            TipiFinali.Header = (Resource.Lista_Finali_Disponibili);
            // Gives the list of available finals the same kind of fixed, language-independent tag.
            TipiFinali.Tag = "TipiFinali";
            label_Copy1.Content = (Resource.Messaggio11);
            lNumeroComponenti3.Content = (Resource.Numero_Componenti);
            rbFin1.Content = (Resource.Finale_a_Sommatoria__classifica_con_qualifica___finale_);
            rbFin2.Content = (Resource.Finale_ex_novo__classifica_con_solo_finale_);
            lNumeroComponenti4.Content = (Resource.Numero_Componenti);
            label_Copy.Content = (Resource.Messaggio12);
            labelNFasiCustom.Content = (Resource.Numero_Fasi_);
            label_Copy3.Content = (Resource.Messaggio13);
            bMemorizzaFinaleCustom.Content = (Resource.MEMORIZZA_FINALE);

            Maggioranza.Header = (Resource.Maggioranza);
            
            TabItemMaB.Header = (Resource.Pedane_Make_a_Break);
            bLeggiMAB.Content = (Resource.Leggi_Schema);
            bScriviMAB.Content= (Resource.Memorizza_Schema);
            bStandard1MAB.Content = (Resource.Imposta_Standard1);

            PrioritaCampi.Header = (Resource.Priorità_Campi);
            lMessaggio14.Content = (Resource.Messaggio14);
            lMessaggio15.Content = (Resource.Messaggio15);
            chPriorita.Content = (Resource.ABILITAZIONE_PRIORITA__MODALITA_CAMPI);
            bScriviPriorità.Content = (Resource.Memorizza_Priorità);

            // Specialties and categories are filled before a race is loaded, so the loaded values
            // have list entries to select.
            _00_crea_specialita();
            _00_caricaCategorie();
            // A selected race number of 0 means a new race. Its number comes from cercanumerogara,
            // its year is the current year as four digits, and the club details are prefilled from
            // the settings.
            if (MainWindow.garaselezionata == 0)
            {
                tGara.Text = cercanumerogara(); ;
                tAnno.Text = DateTime.Now.ToString("yyyy");

                // The first row of the settings table supplies the club code, name, postcode,
                // locality, province, tax code and logo, so this branch expects at least one
                // settings row. Each value is trimmed before display.
                DataTable dT0 = MainWindow._controller.LeggiImpostazioni();

                tCodice_Societa.Text = dT0.Rows[0]["Codice_Societa"].ToString().Trim();
                tNome_Societa.Text = dT0.Rows[0]["Nome1"].ToString().Trim();
                tCAP.Text = dT0.Rows[0]["CAP"].ToString().Trim();
                tLocalita.Text = dT0.Rows[0]["Localita"].ToString().Trim();
                tProvincia.Text = dT0.Rows[0]["Provincia"].ToString().Trim();
                tCodiceFiscale.Text = dT0.Rows[0]["CodiceFiscale"].ToString().Trim();
                tLogo.Text = dT0.Rows[0]["Logo"].ToString().Trim();
            } else
            {
                // An existing race is loaded by year and number, passed as the text just placed in
                // the two boxes. Only MissingFieldException is caught and shown in a message box;
                // any other exception leaves Page_Loaded.
                try
                {
                    tGara.Text = MainWindow.garaselezionata.ToString();
                    tAnno.Text = MainWindow.annoselezionato.ToString();
                    _01_LeggiGara(tAnno.Text, tGara.Text);
                }
                catch (MissingFieldException ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
                  
            }
                        
            // These defaults run on both paths: the define-final button starts hidden, the final
            // type is set to the no-final entry added first in the constructor, and cbPer is set
            // to its third item.
            bDefinisciFinale.Visibility = Visibility.Hidden;
            cbTipoFinale.SelectedIndex = 0;
            cbPer.SelectedIndex = 2;
        }
    }
}
