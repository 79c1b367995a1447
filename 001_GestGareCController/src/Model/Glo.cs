/*
 * Mutable public fields hold the current competition, club settings, print choices and timing-unit
 * setup. Each field starts with a usable default, so code can read it before any competition is
 * loaded. Three helpers mimic the VB string functions, padding or cutting text to a fixed width
 * for column-aligned output. The empty static classes give using directives and namespaces
 * something to resolve.
 */
using System;

namespace GestGareC_Model
{
    // Stato globale del programma: gara corrente, impostazioni della società, centraline.
    // Campi pubblici (alcuni passati per ref/out dai chiamanti).
    public partial class Glo
    {
        // connessione
        public string connectionString = "";
        public string serverEP = "";

        // gara corrente (MainWindow.LeggiGara)
        public int anno;
        public int gara;
        public int idgara;
        /// <summary>
        /// giorno and giorniDiGara start at 1 and the dates at today, so reads before a competition
        /// is loaded still get a one-day competition.
        /// </summary>
        public int giorno = 1;
        public int giorniDiGara = 1;
        public DateTime dataInizio = DateTime.Today;
        public DateTime dataFine = DateTime.Today;
        public int numeroCampi;
        public string specialita = "";
        /// <summary>
        /// piattelliSerie 25 and massimoCompBatteria 6 are only the starting values until the
        /// current competition's settings overwrite them.
        /// </summary>
        public int piattelliSerie = 25;
        public int massimoCompBatteria = 6;
        public int numeroSerie;
        /// <summary>
        /// serieGiorno has a fixed length of 32, so any index of 32 or more throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int[] serieGiorno = new int[32];
        public int scorrere;
        public int sorteggio;
        public int individuale;
        public int squadrePrefissate;
        public int squadreNonPrefissate;
        public int mixedTeam;
        public string tipoCompetizione = "";
        public bool Isc_2Giorno, PartGio, Reintegro, Premi_Netti, Reiscrizione, FlagReiClass, MatPom, bibNumber,
            ShootingData, Fitasc, StatinoFitasc, NomiBattPC, TriplettoPC, DoppiettoPC, GaraSG, MakeaBreak;

        // società / impostazioni
        public string codiceSocieta = "";
        public string nomeSocieta = "";
        public int iscrStatino;
        public int abilStaRicevute;
        public string tipoStaRicevute = "A";
        public bool GiochiMediterraneo;

        // interfaccia / sessione
        public string LinguaProgramma = "it";
        public string tipoStampa = "ANT";
        public string tipoStampaPreExcel = "ANT";
        public string tipoStampaPrePdf = "ANT";
        public string gloS1 = "", gloS2 = "", gloS3 = "";
        public string gloTipoRis = "";
        public bool daIscrizioni;

        // centraline
        public string centralinaInUso = "";
        public bool centralinaAttiva;
        public bool centralinaFunzionante;
        public int AvvioAutomaticoInterfaccia;
        public string elfipaSeriale = "COM1";
        public int campiImpianto = 8;
        /// <summary>
        /// campiCentralina has 17 slots, indexes 0 to 16; higher indexes throw.
        /// </summary>
        public int[] campiCentralina = new int[17];
        public int aggiornamentoBatteria;

        // n spazi (VB Space)
        public string Space(int n)
        {
            // Zero or a negative n gives an empty string, instead of the
            // ArgumentOutOfRangeException that new string(' ', -1) would throw.
            return n > 0 ? new string(' ', n) : "";
        }

        // allinea a destra in n caratteri (VB RSet)
        public string RSet(string s, int n)
        {
            s = s ?? "";
            // Longer text is cut and keeps its left part; shorter text is padded on the left. For
            // example, RSet("12345", 3) gives "123" and RSet("7", 3) gives "  7". A null s gives n
            // spaces.
            return s.Length >= n ? s.Substring(0, n) : s.PadLeft(n);
        }

        // allinea a sinistra in n caratteri (VB LSet)
        public string LSet(string s, int n)
        {
            s = s ?? "";
            // This mirrors RSet but pads on the right: LSet("ab", 4) gives "ab  ", and
            // LSet("abcdef", 4) gives "abcd".
            return s.Length >= n ? s.Substring(0, n) : s.PadRight(n);
        }
    }

    public class Lingua
    {
    }

    // destinazione di "using static GestGareC_Model.GestGareC_Model"
    public static class GestGareC_Model
    {
    }
}

namespace GestGareC_Model.Model
{
    public static class NamespaceModel { }
}

namespace GestGareC_Model.Stampe
{
    public static class NamespaceStampe { }
}

namespace GestGareC_Model.Enumerables
{
    public static class NamespaceEnumerables { }
}
