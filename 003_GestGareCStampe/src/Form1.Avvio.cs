/*
 * Starts the report window from one Base64 argument. The constructor keeps the argument, and
 * Form1_Load decodes it through LeggiArgomento into the public fields and the shared id, anno,
 * gara and modostampa. Form1_Load then dispatches on the returned layout name to the handler that
 * builds that report. LeggiArgomento runs before the dispatch, so the fields are filled when the
 * handler starts. A bad argument, or a layout with no case, is written to the log through
 * scrivilog and the window closes without showing anything. leggi_ini_File reads encrypted
 * settings through IniFile and AES_Decrypt.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        private IContainer components = null;

        /// <summary>
        /// Passed to every report as its Lingua parameter; it starts as Italian, and
        /// SceltaLinguaReport may switch it to "en" for an international competition.
        /// </summary>
        public string LinguaProgramma = "it";
        /// <summary>
        /// Filled by LeggiArgomento from the argument; a field the layout does not carry keeps its
        /// empty string.
        /// </summary>
        public string logo = "";
        public string ord = "";
        public string IDversion = "";
        public string giorno = "";
        public string giorno_odt = "";
        public string gruppof = "";
        public string dettagli = "";
        /// <summary>
        /// Set only for ricevutaisc, from the sixth field.
        /// </summary>
        public string Stampante = "";

        /// <summary>
        /// Kept still encoded until Form1_Load decodes it, so a decoding error can be logged and
        /// the window closed instead of failing in the constructor.
        /// </summary>
        private readonly string argomento;

        public Form1(string argomento)
        {
            // The designer controls, the crptw viewer among them, exist before the argument is
            // stored or read.
            InitializeComponent();
            this.argomento = argomento;
        }

        /// <summary>
        /// Reads the argument into the fields the handlers use and returns the layout. Fields: id, layout,
        /// logo, ord, modostampa, then the layout's extra value (IDversion, giorno_odt, gruppof, dettagli)
        /// and giorno. Layouts sent with "|||" carry the mode in the sixth field; statinoa8* carry anno and
        /// gara in place of logo and ord; moduloiscrizioni sends anno, gara, logo and no mode (the report
        /// stays on screen); ricevutaisc carries anno, then logo, mode and printer one place on.
        /// </summary>
        public string LeggiArgomento(string argomento)
        {
            // Appending six separators guarantees at least seven pieces, so p[0] to p[6] always
            // exist even for a short argument: "5|classifiche|logo|1|STM" becomes eleven pieces,
            // with p[5] and p[6] empty. An invalid Base64 string throws FormatException, which
            // Form1_Load catches.
            string[] p = (Encoding.UTF8.GetString(Convert.FromBase64String(argomento)) + "||||||").Split('|');
            // The first field is the record id a handler looks up; depending on the handler, it
            // keys a stampetestata, stamperiga or programma row.
            id = p[0];
            switch (p[1])
            {
                case "statinoa8":
                case "statinoa8med":
                case "statino8mixedteamc":
                    // These three layouts carry anno and gara directly, so logo and ord stay
                    // empty.
                    anno = p[2]; gara = p[3]; modostampa = p[4];
                    break;
                case "moduloiscrizioni":
                    // modostampa is not assigned for this layout; only anno, gara and the trimmed
                    // logo are read.
                    anno = p[2]; gara = p[3]; logo = p[4].Trim();
                    break;
                case "ricevutaisc":
                    // Each value sits one place later than in the default layout, because anno
                    // takes the third field; Stampante gets the printer name from the sixth.
                    anno = p[2]; logo = p[3].Trim(); modostampa = p[4]; Stampante = p[5];
                    break;
                default:
                    logo = p[2].Trim(); ord = p[3];
                    // Layouts sent with "|||" leave the fifth field empty and put the mode in the
                    // sixth, so "7|odtverticale|logo|ord||STM" gives modostampa "STM".
                    modostampa = p[4] != "" ? p[4] : p[5];
                    // All four extra values get the same sixth field whatever the layout, so in
                    // the example above each of them holds "STM".
                    IDversion = giorno_odt = gruppof = dettagli = p[5];
                    // Seventh field; it is empty when the argument has fewer fields.
                    giorno = p[6];
                    break;
            }
            // The layout name is always the second field. An argument with no separator returns
            // the empty string, which ends in the default case of Form1_Load.
            return p[1];
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            string layout = "";
            try
            {
                layout = LeggiArgomento(argomento);
            }
            catch (Exception ex)
            {
                // anno and gara are logged as "0" because none have been read yet; the raw
                // argument is logged with the message, so the failing input can be seen.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + argomento, "0", "0");
                // The return keeps the switch below from running on a half-filled set of fields.
                Close();
                return;
            }
            // The switch is case-sensitive, so a layout string must match exactly, in lower case,
            // the one the calling program sends.
            switch (layout)
            {
                case "classifiche": Classifica(); break;
                case "classifichecs": ClassificaCS(); break;
                case "classifichepriorita": ClassificaPrioritaria(); break;
                case "classificheindmassive": ClassificheIndMassive(); break;
                case "classifichecsmassive": ClassificaCSMassive(); break;
                case "classificheprioritamassive": ClassificaPrioritariaMassive(); break;
                case "classificaindividualexsquadre": ClassificaIndividualexSquadre(); break;
                case "classificasquadre": ClassificaSquadre(); break;
                case "classifichesquadrapriorita": ClassificaSquadrePriorita(); break;
                case "classificasquadrefirma": ClassificaSquadreFirma(); break;
                case "classifichesquadraprioritafirma": ClassificaSquadrePrioritaFirma(); break;
                case "classificaspeciale": ClassificaSpeciale(); break;
                case "eventsummary": EventSummary(); break;
                case "resultsqualification": ResultsQualification(); break;
                case "eventsummarymx": EventSummaryMX(); break;
                case "resultsqualificationmx": ResultsQualificationMX(); break;
                case "finalresults": FinalResults(); break;
                case "finalresults8med": FinalResults8_MED(); break;
                case "finalresultsmx8med": FinalResultsMX8_MED(); break;
                case "statino": StampaStatinoInBaseASpecialita(); break;
                case "statinomed": StampaStatinoInBaseASpecialitaMED(); break;
                case "statinoa8": StampaStatinoa8InBaseASpecialita(); break;
                case "statinoa8med": StampaStatinoa8InBaseASpecialitaMED(); break;
                case "statino8mixedteamc": Statino8MixedTeam_Completo(); break;
                case "statino8mixedteamb": Statino8MixedTeamb(); break;
                case "statinofossa": StatinoFossa(); break;
                case "statinoskeet": StatinoSkeet(); break;
                case "statinofidasc": StatinoFidasc(); break;
                case "statinoissffossa": StatinoIssfFossa(); break;
                case "statinoissfskeet": StatinoIssfSkeet(); break;
                case "statinoissffossa26": StatinoIssfFossa26(); break;
                case "statinoissfskeet26": StatinoIssfSkeet26(); break;
                case "statinoissffossa26med": StatinoIssfFossa26MED(); break;
                case "statinoissfskeet26med": StatinoIssfSkeet26MED(); break;
                case "odtverticale": OrdineDiTiroVerticale(); break;
                case "odtverticalemed": OrdineDiTiroVerticaleMED(); break;
                case "odtorizzontale": OrdineDiTiroOrizzontale(); break;
                case "odtxcampo": OrdineDiTiroxCampo(); break;
                case "timetable": TimeTable(); break;
                case "timetablemed": TimeTableMED(); break;
                case "timetabletiratore": TimeTableTiratore(); break;
                case "pettoraleverticale": PettoraleVerticale(); break;
                case "pettoraleorizzontale": PettoraleOrizzontale(); break;
                case "pettoraleorizzontalemed": PettoraleOrizzontaleMED(); break;
                case "pettoraleorizzontalebib": PettoraleOrizzontaleBIB(); break;
                case "pettoraleorizzontalebibmed": PettoraleOrizzontaleBIBMED(); break;
                case "startlistoris": StartListOris(); break;
                case "startlistorisf": StartListOrisF(); break;
                // Both start-list variants share one handler.
                case "startlistmediterraneo":
                case "startlistmediterraneof": StartListOris_Mediterraneo(); break;
                case "entrylistevent": EntryListbyEvent(); break;
                case "entrylistnoc": EntryListbyNOC(); break;
                case "entrylistnumber": EntryListbyNumber(); break;
                case "riepilogocatquaoris": SituazioneIscrittiCatQuaOris(); break;
                case "riepilogoregionetesseraoris": RiepilogoIscrittiPerRegioneOris(); break;
                case "riepilogosocietaoris": RiepilogoSocietaOris(); break;
                case "riepilogopernazionalitaoris": RiepilogoIscrittiPerNazioneOris(); break;
                case "riepilogosquadre": RiepilogoSquadre(); break;
                case "riepilogotiratorisquadra": RiepilogoTiratoriIscrittiPerSquadra_NEW(); break;
                // Both lists share IscrittiServizio, which receives the layout name to tell them
                // apart.
                case "iscrittiservizio":
                case "iscrittiservizioorizzontale": IscrittiServizio(layout); break;
                case "iscrittiiol": IscrittiOnline(); break;
                case "iscrittioris": IscrittiOris(); break;
                case "iscrittimatpomgio": IscrittiMatPomGiorno(); break;
                case "ricevutaisc": RicevutaIscrizioni(); break;
                case "visualsort": VisualizzaSorteggio(); break;
                case "moduloiscrizioni": ModuloIscrizioni(); break;
                case "ufficialidigara": UfficialiDiGara(); break;
                case "ufficialidigaraorizzontale": UfficialiDiGaraOrizzontale(); break;
                case "dichiarazione": DichiarazionePartecipazione2(); break;
                case "bilanciogara": BilancioGara(); break;
                case "classpiugare": ClassificaPiuGare(); break;
                case "classpiugaresquadre": ClassificaPiuGareSquadre(); break;
                case "listapremi": ListaPremi(); break;
                case "ricevutapremi": RicevutaPremi(); break;
                case "ricevutagestpremi": RicevutaGestPremi(); break;
                case "gestpremilista": GestPremiLista(); break;
                case "elencopremipagati": ElencoPremiPagati(); break;
                case "f24": F24(); break;
                default:
                    // a layout this program has no report for
                    scrivilog(MethodBase.GetCurrentMethod().Name, "Stampa non prevista: " + layout, "0", "0");
                    Close();
                    break;
            }
        }

        private void crptw_Load(object sender, EventArgs e)
        {
        }

        /// <summary>Reads a value of an ini file written by GestGareC (values AES-encrypted, as its leggi_ini_File).</summary>
        private static string leggi_ini_File(string file, string sezione, string chiave)
        {
            // IniFile.Read takes the key before the section; the stored value is encrypted and is
            // decoded with the same AES_Decrypt that the connection string uses.
            return AES_Decrypt(new IniFile(file).Read(chiave, sezione), "AES_KEY_PLACEHOLDER");
        }
    }
}
