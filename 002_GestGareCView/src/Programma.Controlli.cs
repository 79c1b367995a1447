using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;
using GestGareC_Controller;
using GestGareC_Model;
using Path = System.IO.Path;
using BaseEventArgs = GestGareC_Controller.BaseEventArgs;

using System.Data.SqlClient;
using System.Windows.Shell;
using GestGare25Utility;


namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Programma.xaml
    /// </summary>
    public partial class Programma : Page, Interface1
    {
        internal Label lAnno = new Label();
        internal TextBox tAnno = new TextBox();
        internal Label lGara = new Label();
        internal TextBox tGara = new TextBox();
        internal Label lSpecialità = new Label();
        internal ComboBox cSpecialita = new ComboBox();
        internal TabControl tabMain = new TabControl();
        internal TabItem TabDatiGenerali = new TabItem();
        internal Grid Grid_Generale = new Grid();
        internal Label lDenominazione = new Label();
        internal TextBox tDenominazione1 = new TextBox();
        internal TextBox tDenominazione2 = new TextBox();
        internal Label lSocieta = new Label();
        internal TextBox tCodice_Societa = new TextBox();
        internal TextBox tNome_Societa = new TextBox();
        internal TextBox tCAP = new TextBox();
        internal Label lLocalita = new Label();
        internal TextBox tLocalita = new TextBox();
        internal TextBox tProvincia = new TextBox();
        internal Label lCodiceFiscale = new Label();
        internal TextBox tCodiceFiscale = new TextBox();
        internal Label lCodiceEvento = new Label();
        internal TextBox tCodiceEvento = new TextBox();
        internal Label lDataInizio = new Label();
        internal DatePicker tData_Inizio = new DatePicker();
        internal Label lDataFine = new Label();
        internal DatePicker tData_Fine = new DatePicker();
        internal Label lProvincia = new Label();
        internal Label lLogo = new Label();
        internal TextBox tLogo = new TextBox();
        internal Button bLogo = new Button();
        internal Button bOggi = new Button();
        internal Button bOggi1 = new Button();
        internal Button bOggi2 = new Button();
        internal Button bFine = new Button();
        internal Button bFine1 = new Button();
        internal Button bFine2 = new Button();
        internal Label lTotaleGiorni = new Label();
        internal TextBox tTotale_Giorni = new TextBox();
        internal Label lModalita = new Label();
        internal ComboBox cModalita = new ComboBox();
        internal Label lOpzModalita = new Label();
        internal ComboBox cOpzioni = new ComboBox();
        internal Label lTipoGara = new Label();
        internal ComboBox cTipogara = new ComboBox();
        internal Label lOpzTipoGara = new Label();
        internal ComboBox cOpztipogara = new ComboBox();
        internal Label lInd_Squad = new Label();
        internal ComboBox cModogara = new ComboBox();
        internal CheckBox opzindsquad = new CheckBox();
        internal Label lClassGara = new Label();
        internal ComboBox cClassificazionegara = new ComboBox();
        internal Label lOpzioniFitasc = new Label();
        internal ComboBox cFitasc = new ComboBox();
        internal Label lNPosFitasc = new Label();
        internal TextBox tNpos = new TextBox();
        internal CheckBox chGaramaggioranza = new CheckBox();
        internal CheckBox chOrarionline = new CheckBox();
        internal CheckBox chReiscrizione = new CheckBox();
        internal Label lMassimo_Class_Speciali = new Label();
        internal TextBox tMassimo_Class_Speciali = new TextBox();
        internal Label lNumero_Zeri = new Label();
        internal TextBox tNumero_Zeri = new TextBox();
        internal CheckBox chGaraSG = new CheckBox();
        internal Label lMassimo_Gruppo_Sorteggio = new Label();
        internal TextBox tNGruppoSorteggio = new TextBox();
        internal CheckBox chBibNumber = new CheckBox();
        internal Label label12_Copy = new Label();
        internal Canvas cvSerie = new Canvas();
        internal TextBox tPiattelli_Ind = new TextBox();
        internal Label lN_Piattelli = new Label();
        internal TextBox tPiattelli_Squ = new TextBox();
        internal Label lPiattelliSquadra = new Label();
        internal TextBox tPiattelliSerie = new TextBox();
        internal Label lPiattelliSerie = new Label();
        internal TextBox tTotale_Serie = new TextBox();
        internal Label lTotaleSerie = new Label();
        internal Label lSerie = new Label();
        internal DataGrid dgSerie = new DataGrid();
        internal Canvas cvElica = new Canvas();
        internal RadioButton rbSingolaElica = new RadioButton();
        internal RadioButton rbDoppietto = new RadioButton();
        internal RadioButton rbTripletto = new RadioButton();
        internal TextBox tNEliche = new TextBox();
        internal Label lNEliche = new Label();
        internal TextBox tNTurni = new TextBox();
        internal Label lNTurni = new Label();
        internal Label lNZeriEliche = new Label();
        internal TextBox tNZeriEliche = new TextBox();
        internal Label ltitoloEliche = new Label();
        internal Button bSequenzaTurni = new Button();
        internal TabItem TabImpostazioneCampi = new TabItem();
        internal TextBox tNumeroCampi = new TextBox();
        internal Label lNumeroCampi = new Label();
        internal DataGrid dgCampi = new DataGrid();
        internal DataGrid dgGruppiCampi = new DataGrid();
        internal DataGrid dgRotazione = new DataGrid();
        internal Button bSviluppaRotazione = new Button();
        internal TextBox tNumeroGruppiCampi = new TextBox();
        internal Label lNumeroGruppi = new Label();
        internal Label lMessaggio1 = new Label();
        internal Label lMessaggio1_Copy = new Label();
        internal TabItem TabCategorieeQualifiche = new TabItem();
        internal Label lCategorie = new Label();
        internal Label lQualifiche = new Label();
        internal Label lClassificheSpeciali = new Label();
        internal ListView listCategorie = new ListView();
        internal ListView listQualifiche = new ListView();
        internal ListView listClaSpe = new ListView();
        internal DataGrid dgCat = new DataGrid();
        internal DataGrid dgQual = new DataGrid();
        internal Label lMessaggio2 = new Label();
        internal TabItem tabCriteri = new TabItem();
        internal Grid spCriteriSquadre = new Grid();
        internal Label lNumeroComponenti = new Label();
        internal TextBox tNumeroComponenti = new TextBox();
        internal CheckBox cbAccettaNumeroInferiore = new CheckBox();
        internal CheckBox cbAccettaCategorieInferiori = new CheckBox();
        internal DataGrid dgCriteriCategoria = new DataGrid();
        internal DataGrid dgCriteriQualifica = new DataGrid();
        internal ComboBox cbCategoria1Criteri = new ComboBox();
        internal ComboBox cbCategoria2Criteri = new ComboBox();
        internal TextBox tMinimoCategoria = new TextBox();
        internal TextBox tMassimoCategoria = new TextBox();
        internal ComboBox cbQualificaCriteri = new ComboBox();
        internal TextBox tMinimoQualifica = new TextBox();
        internal TextBox tMassimoQualifica = new TextBox();
        internal Button bSalvaCriteriCategoria = new Button();
        internal Button bSalvaCriteriQualifica = new Button();
        internal ComboBox cbConsideraQualifica = new ComboBox();
        internal TextBox tNumeroMinimoQualifiche = new TextBox();
        internal Label lIDCriterio = new Label();
        internal TextBox tIdCriterio = new TextBox();
        internal Button bNuovoCriterioSquadra = new Button();
        internal Button bSalvaGruppiCriteri = new Button();
        internal Button bCercaCriterio = new Button();
        internal Button bCancellaCriterio = new Button();
        internal TabItem TabVincoliLimitazioni = new TabItem();
        internal DataGrid dgCatQuaCriteri = new DataGrid();
        internal Label lMinimo = new Label();
        internal TextBox tMinimoCriteri = new TextBox();
        internal Label lMassimo = new Label();
        internal TextBox tMassimoCriteri = new TextBox();
        internal DataGrid dtCriteriDettaglio = new DataGrid();
        internal Button bSalvaCriterioSquadra = new Button();
        internal Label lDescrizione = new Label();
        internal TextBox tDescrizioneCriterioSquadra = new TextBox();
        internal Label lProgressivo = new Label();
        internal TextBox tGruppoCriterio = new TextBox();
        internal Label lMessaggio3 = new Label();
        internal Button bCercaGruppoCriterio = new Button();
        internal Button bNuovoGruppoCriterioSquadra = new Button();
        internal Button bCancellaGruppoCriterio = new Button();
        internal CheckBox cbAccettaQualificheInferiori = new CheckBox();
        internal Label lDescrizioneSquadraNonPrefissata = new Label();
        internal TextBox tDescrizioneGruppoCriterio = new TextBox();
        internal TabItem tabCriteriPrefissate = new TabItem();
        internal Grid spCriteriPrefissate = new Grid();
        internal Button bNuovoCriterioSquadraPrefissate = new Button();
        internal Button bSalvaGruppiCriteriPrefissate = new Button();
        internal Button bCercaCriterioSquadra = new Button();
        internal Button bCancellaCriterioPrefissate = new Button();
        internal Label lNumeroComponenti2 = new Label();
        internal TextBox tNumeroComponentiPrefissate = new TextBox();
        internal Label lIDCriterio2 = new Label();
        internal TextBox tIdCriterioPrefissate = new TextBox();
        internal TabItem TabVincoliLimitazioni1 = new TabItem();
        internal DataGrid dgCatQuaCriteriPrefissate = new DataGrid();
        internal Label lMinimo2 = new Label();
        internal TextBox tMinimoCriteriPrefissate = new TextBox();
        internal Label lMassimo2 = new Label();
        internal TextBox tMassimoCriteriPrefissate = new TextBox();
        internal DataGrid dtCriteriDettaglioPrefissate = new DataGrid();
        internal Button bSalvaCriterioSquadraPrefissate = new Button();
        internal Label lDescrizione2 = new Label();
        internal TextBox tDescrizioneCriterioSquadraPrefissate = new TextBox();
        internal Label lProgressivo2 = new Label();
        internal TextBox tGruppoCriterioPrefissate = new TextBox();
        internal Label lMessaggio3_2 = new Label();
        internal Button bCercaGruppoCriterioPrefissate = new Button();
        internal Button bNuovoGruppoCriterioSquadraPrefissate = new Button();
        internal Button bCancellaGruppoCriterioPrefissate = new Button();
        internal CheckBox cbAccettaCategorieInferioriPrefissate = new CheckBox();
        internal Label lDescrizioneSquadraNonPrefissata_Copy = new Label();
        internal TextBox tDescrizioneGruppoCriterioPrefissate = new TextBox();
        internal TabItem TabImportiIscrizioni = new TabItem();
        internal TextBox tImportoIscrizioni = new TextBox();
        internal Label lImportoIscrizioni = new Label();
        internal TextBox tImportoAbbonamento = new TextBox();
        internal Label lImportoAbbonamento = new Label();
        internal TextBox tImportoCauzione = new TextBox();
        internal Label lImportoCauzione = new Label();
        internal TextBox tImportoRifReintegro = new TextBox();
        internal Label lImportoRifReintegro = new Label();
        internal DataGrid dgCategorie = new DataGrid();
        internal DataGrid dgQualifiche = new DataGrid();
        internal Button bImportaCategorie = new Button();
        internal Button bImportaQualifiche = new Button();
        internal TextBox tServizioCampo = new TextBox();
        internal Label lServizioCampo = new Label();
        internal TextBox tImportoReiscrizione = new TextBox();
        internal Label labelRei = new Label();
        internal TextBox tQuotaPremio = new TextBox();
        internal Label lQuotaPremio = new Label();
        internal TextBox tScontoSoci = new TextBox();
        internal Label lScontoSoci = new Label();
        internal TabItem TabGruppiClassifiche = new TabItem();
        internal Label lGruppo = new Label();
        internal TextBox tGruppo = new TextBox();
        internal Label lDescrizione3 = new Label();
        internal TextBox tDescrizione = new TextBox();
        internal DataGrid dgGruppi = new DataGrid();
        internal DataGrid dgCatGruppi = new DataGrid();
        internal Button bSalvaGruppoClassifica = new Button();
        internal Label lTipofinale = new Label();
        internal ComboBox cbTipoFinale = new ComboBox();
        internal Label lMessaggio4 = new Label();
        internal Label lMessaggio5 = new Label();
        internal Button bDefinisciFinale = new Button();
        internal CheckBox chPubblicaOnLine = new CheckBox();
        internal Button bDefinisciFnale = new Button();
        internal TextBlock lDefinisciFinale = new TextBlock();
        internal Label labelPriorita = new Label();
        internal TextBox tPrioritaCampi = new TextBox();
        internal ComboBox cbGruppiPriorita = new ComboBox();
        internal TabItem TabPremi = new TabItem();
        internal TabControl tab = new TabControl();
        internal TabItem TabPremi2 = new TabItem();
        internal Label lMessaggio7 = new Label();
        internal DataGrid dgCatQuaPremi = new DataGrid();
        internal DataGrid dgDettaglioPremio = new DataGrid();
        internal Label lDescrizione4 = new Label();
        internal TextBox tDescrizionePremio = new TextBox();
        internal Label lTipofinale2 = new Label();
        internal ComboBox cbTipoFinalePremi = new ComboBox();
        internal ComboBox cbPer = new ComboBox();
        internal Label LNumPremi = new Label();
        internal TextBox tNumeroPremi = new TextBox();
        internal TextBox tTotalePremi = new TextBox();
        internal Label lTotalePremi = new Label();
        internal Button bSalvaPremio = new Button();
        internal Label lGruppoPremio = new Label();
        internal TextBox tGruppoPremio = new TextBox();
        internal Label lRitenuta = new Label();
        internal TextBox tAliquota = new TextBox();
        internal Label lMessaggio6 = new Label();
        internal DataGrid dgElencoPremi = new DataGrid();
        internal Label Giorno = new Label();
        internal ComboBox cbGiornoPremio = new ComboBox();
        internal Label lTipofinale2_Copy = new Label();
        internal ComboBox cbClaSpePremi = new ComboBox();
        internal Label Serie = new Label();
        internal ComboBox cSeriePremi = new ComboBox();
        internal Button bNuovoPremioRiservato = new Button();
        internal CheckBox cbEscludiPremiAssegnati = new CheckBox();
        internal ComboBox cbCategoriaPremiRiservati = new ComboBox();
        internal ComboBox cbQualifichePremiRiservati = new ComboBox();
        internal DataGrid dgPremiRiservati = new DataGrid();
        internal TextBox tNumeroPremiRiservati = new TextBox();
        internal TextBox tImportoPremiRiservati = new TextBox();
        internal Button bAggiungiPremioRiservato = new Button();
        internal Button bTerminaRiservati = new Button();
        internal TextBox tTotalePremiRiservati = new TextBox();
        internal TextBox tGruppoPremioRiservato = new TextBox();
        internal TextBox tAliquotaRiservati = new TextBox();
        internal TextBox tGruppoPremioR = new TextBox();
        internal Button bRicalcolaPremi = new Button();
        internal DataGrid dgCatQuaPremiRiservati = new DataGrid();
        internal DataGrid dgPerCategoriaQualifica = new DataGrid();
        internal DataGrid dgElencoPremi2 = new DataGrid();
        internal TabItem TabPremiRiservati = new TabItem();
        internal TreeView tvPremiRiservati = new TreeView();
        internal TextBlock lCategorie1 = new TextBlock();
        internal TextBlock lQualifiche1 = new TextBlock();
        internal Label lGruppoPremioRiservato = new Label();
        internal TextBox tGruppoPremioRiservatoNew = new TextBox();
        internal Label lTotalePremi2 = new Label();
        internal TextBox tNumeroPremiRiservatiNew = new TextBox();
        internal Label lImportoPremi = new Label();
        internal TextBox tImportoPremiRiservatiNew = new TextBox();
        internal Label lRitenuta2 = new Label();
        internal TextBox tAliquotaRiservatiNew = new TextBox();
        internal CheckBox cbEscludiPremiAssegnatiNew = new CheckBox();
        internal TextBox tGruppoPremioRNew = new TextBox();
        internal Button bAggiungiPremioRiservatoNew = new Button();
        internal DataGrid dgPremiRiservatiNew = new DataGrid();
        internal Button bTerminaRiservatiNew = new Button();
        internal Button bNuovoPremioRiservato1 = new Button();
        internal Button bCancellaPremio = new Button();
        internal DataGrid dgPerCategoriaQualificaNew = new DataGrid();
        internal Label lMessaggio8 = new Label();
        internal CheckBox chSelezionaTuttiCategorie = new CheckBox();
        internal CheckBox chSelezionaTuttiQualifiche = new CheckBox();
        internal Label lMessaggio51 = new Label();
        internal TabItem TabVarie1 = new TabItem();
        internal TabControl TabVarie = new TabControl();
        internal TabItem ImpOnLine = new TabItem();
        internal CheckBox chIscrizioniOnLine = new CheckBox();
        internal TabControl tbIscrizioniOnLine = new TabControl();
        internal TabItem TabGenerale = new TabItem();
        internal Button bAbilitaIscrizioniOnline = new Button();
        internal Label lDataInizioIscrizioni = new Label();
        internal DatePicker daInizioIscrizioni = new DatePicker();
        internal Label lOraInizioIscrizioni = new Label();
        internal ComboBox cbOraInizioIscrizioni = new ComboBox();
        internal Label lDataFineIscrizioni = new Label();
        internal DatePicker daFineIscrizioni = new DatePicker();
        internal Label lOraFineIscrizioni = new Label();
        internal ComboBox cbOraFineIscrizioni = new ComboBox();
        internal Label lDataFineModificaoCancellazione = new Label();
        internal DatePicker daFineModifica = new DatePicker();
        internal TextBox tDurataSerie = new TextBox();
        internal Label lDurataSerie = new Label();
        internal TextBox tEmailSocietaIOL = new TextBox();
        internal Label lEmailSocietà = new Label();
        internal CheckBox chAbilitaPagamento = new CheckBox();
        internal TextBox tAccontoIOL = new TextBox();
        internal Label lAcconto = new Label();
        internal CheckBox chBloccoModificaIscrizioni = new CheckBox();
        internal CheckBox chBloccoIscrizioni = new CheckBox();
        internal TextBox tMassimoIscrittiGara = new TextBox();
        internal Label lNumeroMassimoIscrizioni = new Label();
        internal TextBox tMassimoIscrittiGaraGruppo = new TextBox();
        internal Label lNumeroMassimoIscrizionipergruppo = new Label();
        internal TextBox tMassimoIscrittoSocietaBatteria = new TextBox();
        internal Label lNumeroMassimoIscrizioniSocxBatteria = new Label();
        internal TextBox tMaxIscrittiOra = new TextBox();
        internal Label lNumeroMassimoIscrizionicontemporaneeora = new Label();
        internal TextBox tMaxPersoneGruppo = new TextBox();
        internal Label lMassimo_Gruppo_Sorteggio2 = new Label();
        internal CheckBox chIOLPedana = new CheckBox();
        internal TabItem TabSviluppoBatterie = new TabItem();
        internal Label lGiorno = new Label();
        internal ComboBox cGiorno = new ComboBox();
        internal Label lInizioGara = new Label();
        internal ComboBox cbDaOraGara = new ComboBox();
        internal Label lFineGara = new Label();
        internal ComboBox cbAOraGara = new ComboBox();
        internal DataGrid dgSequenzeIOL = new DataGrid();
        internal DataGrid dgSviluppoIOL = new DataGrid();
        internal Label lSEQUENZE = new Label();
        internal Label lSVILUPPOBATTERIE = new Label();
        internal Button bSviluppa = new Button();
        internal ListView lvSequenze = new ListView();
        internal Button bMemoriaSviluppoIOL = new Button();
        internal TabItem TabOperatività = new TabItem();
        internal DataGrid dgLimiteIscrizioniIOL = new DataGrid();
        internal TabItem TipiFinali = new TabItem();
        internal Label label_Copy1 = new Label();
        internal RadioButton rbFin1 = new RadioButton();
        internal RadioButton rbFin2 = new RadioButton();
        internal Label lNumeroComponenti4 = new Label();
        internal TextBox tNFasiCustom = new TextBox();
        internal TextBox tNCampiFinaleCustom = new TextBox();
        internal Label labelNFasiCustom = new Label();
        internal Button bMemorizzaFinaleCustom = new Button();
        internal Label label_Copy = new Label();
        internal Label label_Copy3 = new Label();
        internal DataGrid dgFasiFinali = new DataGrid();
        internal Label lNumeroComponenti3 = new Label();
        internal DataGrid dgFinali = new DataGrid();
        internal TabItem Maggioranza = new TabItem();
        internal TabItem TabItemMaB = new TabItem();
        internal DataGrid DGmabRis = new DataGrid();
        internal DataGrid DGmab = new DataGrid();
        internal Button bScriviMAB = new Button();
        internal Button bLeggiMAB = new Button();
        internal Button bStandard1MAB = new Button();
        internal TabItem PrioritaCampi = new TabItem();
        internal CheckBox chPriorita = new CheckBox();
        internal DataGrid dgPriorita = new DataGrid();
        internal Button bScriviPriorità = new Button();
        internal Label lMessaggio14 = new Label();
        internal Label lMessaggio15 = new Label();
        internal TabItem SequenzaTurni = new TabItem();
        internal Button bLeggiGara = new Button();
        internal Button bMemorizza = new Button();
        internal Button bCancellaGara = new Button();

#if DOPPIONE // costruttore compilato in Programma.Inizializzazione.cs
        /// <summary>
        /// The constructor only wires handlers. Every control used here is created by its field
        /// initializer, and those run before this body, so each subscription attaches to those
        /// exact instances. If a field is later given a new control, the new one gets no handlers.
        /// </summary>
        public Programma()
        {
            CollegaEventi();
        }
#endif

        /// <summary>
        /// Every subscription uses +=, so this method must run once per instance. A second call
        /// would attach each handler again, and every event would then run its handler twice.
        /// </summary>
        private void CollegaEventi()
        {
            // WPF can raise Loaded more than once for the same page, for example when it is
            // navigated to again. Page_Loaded therefore runs on every load, not only the first.
            Loaded += Page_Loaded;

            // Year and competition number share the same numeric key and text filters.
            // PreviewKeyDown and PreviewTextInput are tunnelling events, so they run before the
            // TextBox handles the input and can block it.
            tAnno.PreviewKeyDown += NumericTextBox_PreviewKeyDown;
            tAnno.PreviewTextInput += NumericTextBox_PreviewTextInput;
            tGara.PreviewKeyDown += NumericTextBox_PreviewKeyDown;
            tGara.PreviewTextInput += NumericTextBox_PreviewTextInput;
            cSpecialita.SelectionChanged += cSpecialita_SelectionChanged;
            tabMain.SelectionChanged += TabControl_SelectionChanged;

            // Dati generali
            tDenominazione1.TextChanged += tDenominazione1_TextChanged;
            // Both date pickers share one LostFocus handler, so it runs whichever date the user
            // leaves. The handler cannot assume which picker is the sender.
            tData_Inizio.LostFocus += tData_Inizio_LostFocus;
            // The end date uses the handler named for the start date. Any recalculation there runs
            // after either date is edited.
            tData_Fine.LostFocus += tData_Inizio_LostFocus;
            bLogo.Click += bLogo_Click;
            bOggi.Click += bOggi_Click;
            bOggi1.Click += bOggi1_Click;
            bOggi2.Click += bOggi2_Click;
            bFine.Click += bFine_Click;
            bFine1.Click += bFine1_Click;
            bFine2.Click += bFine2_Click;
            tTotale_Giorni.TextChanged += TextBox_TextChanged;
            // The mode combo has both DropDownClosed and SelectionChanged. A choice made from the
            // drop-down can raise both, so the work in these handlers may run twice for one
            // change.
            cModogara.DropDownClosed += modogara_DropDownClosed;
            cModogara.SelectionChanged += modogara_SelectionChanged;
            // The classification combo reuses the mode's SelectionChanged handler. A change to
            // either combo goes through the same code.
            cClassificazionegara.SelectionChanged += modogara_SelectionChanged;
            // Re-entry, SG competition and bib number share one Checked handler and one Unchecked
            // handler. Those handlers serve all three checkboxes and must tell them apart by
            // sender.
            chReiscrizione.Checked += chReiscrizione_Checked;
            chReiscrizione.Unchecked += chReiscrizione_Unchecked;
            chGaraSG.Checked += chReiscrizione_Checked;
            chGaraSG.Unchecked += chReiscrizione_Unchecked;
            chBibNumber.Checked += chReiscrizione_Checked;
            chBibNumber.Unchecked += chReiscrizione_Unchecked;
            // Individual targets and targets per series share one LostFocus handler, named for the
            // series total. Leaving either field triggers the same recalculation.
            tPiattelli_Ind.LostFocus += tTotale_Serie_LostFocus;
            tPiattelliSerie.LostFocus += tTotale_Serie_LostFocus;
            bSequenzaTurni.Click += bSequenzaTurni_Click;

            // Impostazione campi
            tNumeroCampi.LostFocus += tNumeroCampi_LostFocus;
            // The number of fields has both TextChanged and LostFocus. TextChanged fires on every
            // keystroke, including partial or empty text, before LostFocus runs.
            tNumeroCampi.TextChanged += tNumeroCampi_TextChanged;
            bSviluppaRotazione.Click += bSviluppaRotazione_Click;
            // The number of field groups reacts only on LostFocus, so a value typed there is not
            // processed until the box loses focus.
            tNumeroGruppiCampi.LostFocus += tNumeroGruppiCampi_LostFocus;

            // Categorie e qualifiche
            listCategorie.MouseDoubleClick += listCategorie_MouseDoubleClick;
            listCategorie.SelectionChanged += listCategorie_SelectionChanged;
            listCategorie.MouseLeftButtonUp += listCategorie_MouseLeftButtonUp;
            // Categories and qualifications share the same BeginningEdit, PreviewMouseDown and
            // MouseDown handlers. Any change to those handlers affects both grids.
            dgCat.BeginningEdit += gridtest_BeginningEdit;
            dgCat.PreviewMouseDown += gridtest_PreviewMouseDown;
            dgCat.MouseDown += gridtest_MouseDown;
            // The category grid's double-click handler also carries the shared grid name. The
            // qualification grid uses its own handler on the next lines.
            dgCat.PreviewMouseDoubleClick += gridtest_PreviewMouseDoubleClick;
            dgCat.SelectionChanged += dgCat_SelectionChanged;
            dgQual.BeginningEdit += gridtest_BeginningEdit;
            dgQual.PreviewMouseDown += gridtest_PreviewMouseDown;
            dgQual.MouseDown += gridtest_MouseDown;
            // Only double-click and selection have separate handlers for the qualification grid.
            // The other mouse and edit handlers are the ones shared with dgCat.
            dgQual.PreviewMouseDoubleClick += dgQual_PreviewMouseDoubleClick;
            dgQual.SelectionChanged += dgQual_SelectionChanged;

            // Criteri squadre
            tabCriteri.MouseUp += tabCriteri_MouseLeftButtonDown;
            dgCriteriCategoria.MouseDoubleClick += dgCriteriCategoria_MouseDoubleClick;
            dgCriteriCategoria.PreviewKeyDown += dgCriteriCategoria_PreviewKeyDown;
            dgCriteriQualifica.PreviewKeyDown += dgCriteriQualifica_PreviewKeyDown;
            bSalvaCriteriCategoria.Click += bSalvaCriteriCategoria_Click;
            bSalvaCriteriQualifica.Click += bSalvaCriteriQualifica_Click;
            bNuovoCriterioSquadra.Click += bNuovoCriterioSquadra_Click;
            bSalvaGruppiCriteri.Click += bSalvaGruppiCriteri_Click;
            // This button uses bCercaGruppoCriterio_Click. The button named bCercaGruppoCriterio
            // is wired to bCercaGruppoCriterio_Click_1 instead, so the two search buttons run
            // different handlers.
            bCercaCriterio.Click += bCercaGruppoCriterio_Click;
            bCancellaCriterio.Click += bCancellaCriterio_Click;
            dgCatQuaCriteri.MouseUp += dgCatQuaCriteri_MouseUp;
            dtCriteriDettaglio.PreviewKeyDown += dtCriteriDettaglio_PreviewKeyDown;
            dtCriteriDettaglio.MouseDoubleClick += dtCriteriDettaglio_MouseDoubleClick;
            bSalvaCriterioSquadra.Click += bSalvaCriterioSquadra_Click;
            tGruppoCriterio.TextChanged += tGruppoCriterio_TextChanged;
            bCercaGruppoCriterio.Click += bCercaGruppoCriterio_Click_1;
            bNuovoGruppoCriterioSquadra.Click += bNuovoGruppoCriterioSquadra_Click;
            bCancellaGruppoCriterio.Click += bCancellaGruppoCriterio_Click;
            // Only Checked is handled here. Unchecking this box runs no code from this page.
            cbAccettaQualificheInferiori.Checked += cbAccettaQualificheInferiori_Checked;

            // Criteri squadre prefissate
            tabCriteriPrefissate.MouseUp += tabCriteriPrefissate_MouseUp;
            bNuovoCriterioSquadraPrefissate.Click += bNuovoCriterioSquadraPrefissate_Click;
            bSalvaGruppiCriteriPrefissate.Click += bSalvaGruppiCriteriPrefissate_Click;
            bCercaCriterioSquadra.Click += bCercaCriterioSquadra_Click;
            bCancellaCriterioPrefissate.Click += bCancellaCriterioPrefissate_Click;
            dgCatQuaCriteriPrefissate.MouseUp += dgCatQuaCriteriPrefissate_MouseUp;
            dtCriteriDettaglioPrefissate.PreviewKeyDown += dtCriteriDettaglioPrefissate_PreviewKeyDown;
            dtCriteriDettaglioPrefissate.MouseDoubleClick += dtCriteriDettaglioPrefissate_MouseDoubleClick;
            dtCriteriDettaglioPrefissate.SelectionChanged += dtCriteriDettaglioPrefissate_SelectionChanged;
            bSalvaCriterioSquadraPrefissate.Click += bSalvaCriterioSquadraPrefissate_Click;
            // The group text box for fixed teams reuses the handler of tGruppoCriterio. That
            // handler serves both text boxes.
            tGruppoCriterioPrefissate.TextChanged += tGruppoCriterio_TextChanged;
            bCercaGruppoCriterioPrefissate.Click += bCercaGruppoCriterioPrefissate_Click;
            bNuovoGruppoCriterioSquadraPrefissate.Click += bNuovoGruppoCriterioSquadraPrefissate_Click;
            bCancellaGruppoCriterioPrefissate.Click += bCancellaGruppoCriterioPrefissate_Click;

            // Importi iscrizioni
            tImportoIscrizioni.LostFocus += tImportoIscrizioni_LostFocus;
            // The entry fee reacts both on every keystroke and on LostFocus. Code in TextChanged
            // sees intermediate values, such as empty text while the field is being retyped.
            tImportoIscrizioni.TextChanged += tImportoIscrizioni_TextChanged;
            tImportoRifReintegro.LostFocus += tImportoRifReintegro_LostFocus;
            dgCategorie.MouseDoubleClick += dgCategorie_MouseDoubleClick;
            dgQualifiche.MouseDoubleClick += dgQualifiche_MouseDoubleClick;
            bImportaCategorie.Click += bImportaCategorie_Click;
            bImportaQualifiche.Click += bImportaQualifiche_Click;

            // Gruppi classifiche
            TabGruppiClassifiche.GotFocus += TabItem_GotFocus;
            tGruppo.TextChanged += tGruppo_TextChanged;
            dgGruppi.PreviewKeyDown += dgGruppi_PreviewKeyDown;
            dgGruppi.MouseDoubleClick += dgGruppi_MouseDoubleClick;
            dgCatGruppi.MouseUp += dgCatGruppi_MouseUp;
            dgCatGruppi.SelectionChanged += dgCatGruppi_SelectionChanged;
            bSalvaGruppoClassifica.Click += bSalvaGruppoClassifica_Click;
            // Both final-definition buttons run the same handler.
            bDefinisciFinale.Click += bDefinisciFinale_Click;
            bDefinisciFnale.Click += bDefinisciFinale_Click;

            // Premi
            TabPremi.PreviewMouseLeftButtonUp += TabItem_MouseDown;
            // The inner prize tab control raises SelectionChanged. Selection changes in child
            // selectors such as DataGrid or ComboBox also bubble up to this handler.
            tab.SelectionChanged += tab_SelectionChanged;
            dgCatQuaPremi.MouseUp += dgCatQuaPremi_MouseUp;
            // CellEditEnding fires before RowEditEnding. When a cell is committed by leaving the
            // row, both run, in that order.
            dgDettaglioPremio.CellEditEnding += dgDettaglioPremio_CellEditEnding;
            dgDettaglioPremio.RowEditEnding += dgDettaglioPremio_RowEditEnding;
            tNumeroPremi.LostFocus += tNumeroPremi_LostFocus;
            bSalvaPremio.Click += bSalvaPremio_Click;
            dgElencoPremi.PreviewKeyDown += dgElencoPremi_PreviewKeyDown;
            dgElencoPremi.MouseDoubleClick += dgElencoPremi_MouseDoubleClick;
            dgElencoPremi.SelectionChanged += dgElencoPremi_SelectionChanged;
            bNuovoPremioRiservato.Click += bNuovoPremioRiservato_Click;
            dgPremiRiservati.PreviewKeyDown += dgPremiRiservati_PreviewKeyDown;
            dgPremiRiservati.SelectionChanged += dgPremiRiservati_SelectionChanged;
            dgPremiRiservati.MouseDoubleClick += dgPremiRiservati_MouseDoubleClick;
            bAggiungiPremioRiservato.Click += bAggiungiPremioRiservato_Click;
            bTerminaRiservati.Click += bTerminaRiservati_Click;
            // The reserved-prize total uses the tGruppo TextChanged handler. It runs on every
            // change to either text box.
            tTotalePremiRiservati.TextChanged += tGruppo_TextChanged;
            bRicalcolaPremi.Click += bRicalcolaPremi_Click;
            dgCatQuaPremiRiservati.MouseUp += dgCatQuaPremiRiservati_MouseUp;
            // Column generation and row loading are shared with the new reserved-prize grid
            // further down. Both grids get the same columns and row treatment.
            dgPerCategoriaQualifica.AutoGeneratingColumn += dgPerCategoriaQualifica_AutoGeneratingColumn;
            dgPerCategoriaQualifica.LoadingRow += dgPerCategoriaQualifica_LoadingRow;
            dgElencoPremi2.PreviewKeyDown += dgElencoPremi2_PreviewKeyDown;
            // The second prize list shares the first list's double-click handler, but has its own
            // key handler.
            dgElencoPremi2.MouseDoubleClick += dgElencoPremi_MouseDoubleClick;

            // Premi riservati
            tvPremiRiservati.MouseDoubleClick += tvPremiRiservati_MouseDoubleClick;
            bAggiungiPremioRiservatoNew.Click += bAggiungiPremioRiservatoNew_Click;
            dgPremiRiservatiNew.PreviewKeyDown += dgPremiRiservatiNew_PreviewKeyDown;
            bTerminaRiservatiNew.Click += bTerminaRiservatiNew_Click;
            bNuovoPremioRiservato1.Click += bNuovoPremioRiservato1_Click;
            bCancellaPremio.Click += bCancellaPremio_Click;
            // These are the same handlers attached to dgPerCategoriaQualifica above.
            dgPerCategoriaQualificaNew.AutoGeneratingColumn += dgPerCategoriaQualifica_AutoGeneratingColumn;
            dgPerCategoriaQualificaNew.LoadingRow += dgPerCategoriaQualifica_LoadingRow;
            // Click is used, not Checked or Unchecked, so the handler runs only on user clicks and
            // not when IsChecked is set from code.
            chSelezionaTuttiCategorie.Click += chSelezionaTuttiCategorie_Click;
            chSelezionaTuttiQualifiche.Click += chSelezionaTuttiQualifiche_Click;

            // Varie e iscrizioni on line
            TabVarie.SelectionChanged += TabVarie_SelectionChanged;
            // Unchecked and Checked both go to the same handler, which must read IsChecked to know
            // the new state.
            chIscrizioniOnLine.Unchecked += chIscrizioniOnLine_Checked;
            chIscrizioniOnLine.Checked += chIscrizioniOnLine_Checked;
            bAbilitaIscrizioniOnline.Click += bAbilitaIscrizioniOnline_Click;
            // Only Checked is handled. Unchecking the block runs nothing here.
            chBloccoIscrizioni.Checked += chBloccoIscrizioni_Checked;
            cGiorno.SelectionChanged += cGiorno_SelectionChanged;
            // Start and end hour share one LostFocus handler. Leaving either combo re-runs the
            // same check.
            cbDaOraGara.LostFocus += cbDaOraGara_LostFocus;
            cbAOraGara.LostFocus += cbDaOraGara_LostFocus;
            bSviluppa.Click += bSviluppa_Click;
            lvSequenze.MouseDoubleClick += lvSequenze_MouseDoubleClick;
            bMemoriaSviluppoIOL.Click += bMemoriaSviluppoIOL_Click;

            // Finali, maggioranza e priorità
            bMemorizzaFinaleCustom.Click += bMemorizzaFinaleCustom_Click;
            bScriviMAB.Click += bScriviMAB_Click;
            bLeggiMAB.Click += bLeggiMAB_Click;
            bStandard1MAB.Click += bStandard1MAB_Click;
            bScriviPriorità.Click += bScriviPriorità_Click;

            // Comandi gara
            bLeggiGara.Click += bLeggi_Click;
            bMemorizza.Click += bMemorizza_Click;
            bCancellaGara.Click += bCancellaGara_Click;
        }
    }
}
