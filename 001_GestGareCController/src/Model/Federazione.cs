/*
 * Plain data classes that Newtonsoft.Json maps to and from the federation API's JSON. Some classes
 * are filled from responses: login, client registration, club, competition, place and member data.
 * Others are built and serialized as outgoing payloads: individual and team classifications, the
 * shooting order and the shooters picked for a final. Property names are the JSON keys. Newtonsoft
 * writes them exactly as spelled, so mixed casing such as asdCode next to AsdCode must stay as it
 * is. Nested lists and objects follow the JSON nesting, with no logic beyond ClientReg's lazy
 * parse.
 */
using System.Collections.Generic;

namespace GestGareC_Model
{
    // Messaggi JSON dell'API federale (FIDIS): risposte lette e classifiche/ordini di tiro inviati.

    // login: il risultato è usato sia come AuthResponse sia come Token
    public interface Token
    {
        string Token { get; }
    }

    /// <summary>
    /// Implementing Token lets a deserialized login response be handed on as the Token interface
    /// without copying it into another type.
    /// </summary>
    public class AuthResponse : Token
    {
        public string Token { get; set; }
    }

    public class ClientReg
    {
        public string clientId { get; set; }
    }

    // risposta della registrazione del client: hh è la risposta letta
    public class JJ
    {
        public string response { get; set; }
        /// <summary>
        /// Each read of hh parses response again and yields a new ClientReg, so changes made to a
        /// returned object are not kept between reads.
        /// </summary>
        public ClientReg hh => Newtonsoft.Json.JsonConvert.DeserializeObject<ClientReg>(response);
    }

    public class LegalResidence
    {
        public string Address { get; set; }
        public string City { get; set; }
    }

    public class AsdInfo
    {
        public string AsdCode { get; set; }
        public string AsdDescription { get; set; }
        public string AsdAffStatus { get; set; }
        public LegalResidence LegalResidence { get; set; }
    }

    public class CompetitionType
    {
        public string id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string status { get; set; }
        /// <summary>
        /// corporate is the only bool here, so the JSON value must be true or false; the other
        /// fields take any text.
        /// </summary>
        public bool corporate { get; set; }
    }

    public class Comune
    {
        public string Id { get; set; }
        public string Nome { get; set; }
        public string SiglaProvincia { get; set; }
        public string CodiceIstat { get; set; }
    }

    public class Regione
    {
        public string Nome { get; set; }
    }

    public class Provincia
    {
        public string Id { get; set; }
        public string Nome { get; set; }
        public Regione Regione { get; set; }
        public string Codice { get; set; }
    }

    public class PersonalInfo
    {
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Cf { get; set; }
        /// <summary>
        /// BirthDate stays text exactly as received; no date parsing is done, so formats are not
        /// checked.
        /// </summary>
        public string BirthDate { get; set; }
        public string Gender { get; set; }
    }

    public class SpecialityDetail
    {
        public string Speciality { get; set; }
        public string Category { get; set; }
        public string Qualification { get; set; }
    }

    public class SportingInfo
    {
        public string Code { get; set; }
        public string AsdCode { get; set; }
        public string CodeMembershipCard { get; set; }
        /// <summary>
        /// When the JSON has no SpecialitiesDetail key, Newtonsoft leaves this list null rather
        /// than empty, so readers must test for null.
        /// </summary>
        public List<SpecialityDetail> SpecialitiesDetail { get; set; }
    }

    public class MemberData
    {
        public PersonalInfo PersonalInfo { get; set; }
        public SportingInfo SportingInfo { get; set; }
    }

    public class Response
    {
        public MemberData Data { get; set; }
    }

    public class CompetitionGroup
    {
        public string GroupIdSIF { get; set; }
        public string GroupName { get; set; }
        public string Speciality { get; set; }
        public List<string> Categories { get; set; }
        public List<string> Qualifications { get; set; }
        public string FinalType { get; set; }
    }

    public class Competition
    {
        public string CompetitionCode { get; set; }
        public string CompetitionName { get; set; }
        public string AsdCode { get; set; }
        /// <summary>
        /// From and To are kept as strings, so any ordering or comparison on them is textual unless
        /// the caller parses them.
        /// </summary>
        public string From { get; set; }
        public string To { get; set; }
        public string CompetitionType { get; set; }
        public string Speciality { get; set; }
        public List<string> Categories { get; set; }
        public List<string> Qualifications { get; set; }
        public string Price { get; set; }
        /// <summary>
        /// Judges is typed object, so Newtonsoft fills it with whatever JSON shape arrives (object,
        /// array or value) without validating it.
        /// </summary>
        public object Judges { get; set; }
        public List<CompetitionGroup> Groups { get; set; }
        public string composition { get; set; }
        /// <summary>
        /// numberComponents and numberPlates are strings even though they hold counts, so they are
        /// passed through unconverted.
        /// </summary>
        public string numberComponents { get; set; }
        public string numberPlates { get; set; }
    }

    // classifica individuale inviata
    public class Root
    {
        public string asdCode { get; set; }
        public string competitionCode { get; set; }
        /// <summary>
        /// isDefinitive and isCorrection are strings, not bools, so the payload carries whatever
        /// text the caller sets.
        /// </summary>
        public string isDefinitive { get; set; }
        public string isCorrection { get; set; }
        public List<Classification> classifications { get; set; }
    }

    public class Classification
    {
        public string groupIdGG { get; set; }
        public string groupIdSIF { get; set; }
        public string groupNameGG { get; set; }
        public string groupSpecialityGG { get; set; }
        public string finalType { get; set; }
        /// <summary>
        /// positions is serialized in list order; the sender must fill it already ranked, because
        /// nothing here sorts it.
        /// </summary>
        public List<Position> positions { get; set; }
    }

    public class Position
    {
        public int n { get; set; }
        public string code { get; set; }
        public string codeMemberShipCard { get; set; }
        public string category { get; set; }
        public string qualification { get; set; }
        public string bibNumber { get; set; }
        public string shotgun { get; set; }
        public string cartridges { get; set; }
        /// <summary>
        /// calibre, finalPt, totPt and barragePt are ints and are always written, defaulting to 0
        /// when unset. Unset strings and lists are written as JSON null under Newtonsoft's default
        /// settings.
        /// </summary>
        public int calibre { get; set; }
        public string retired { get; set; }
        /// <summary>
        /// These four point lists stay null until assigned; an empty list and a null list produce
        /// different JSON ([] versus null).
        /// </summary>
        public List<int> seriePt { get; set; }
        public List<int> shootInPt { get; set; }
        public List<int> issfPt { get; set; }
        public List<int> shootOffPt { get; set; }
        public int finalPt { get; set; }
        public int totPt { get; set; }
        public int barragePt { get; set; }
    }

    // classifica a squadre inviata
    public class RootSq
    {
        public string asdCode { get; set; }
        public string competitionCode { get; set; }
        public string isDefinitive { get; set; }
        public string isCorrection { get; set; }
        public List<ClassificationSq> classifications { get; set; }
    }

    public class ClassificationSq
    {
        public string groupIdGG { get; set; }
        public string groupNameGG { get; set; }
        public string groupSpecialityGG { get; set; }
        public List<TeamPositionSq> teamPosition { get; set; }
    }

    public class TeamPositionSq
    {
        public int n { get; set; }
        /// <summary>
        /// teamPt is a string here, while a member's totPt in ShooterDetailSq is an int, so the two
        /// payloads format totals differently.
        /// </summary>
        public string teamPt { get; set; }
        public string teamCode { get; set; }
        public string teamAsd { get; set; }
        public string teamCategory { get; set; }
        public List<int> teamSeriePt { get; set; }
        public List<int> teamShootInPt { get; set; }
        public List<int> teamShootOffPt { get; set; }
        public List<ShooterDetailSq> shootersDetail { get; set; }
    }

    public class ShooterDetailSq
    {
        public string code { get; set; }
        /// <summary>
        /// The membership-card key is codeMC in team payloads but codeMemberShipCard in individual
        /// ones; the names must be kept exactly as written.
        /// </summary>
        public string codeMC { get; set; }
        public string category { get; set; }
        public string qualification { get; set; }
        public List<int> seriePt { get; set; }
        public List<int> shootInPt { get; set; }
        public List<int> shootOffPt { get; set; }
        public int totPt { get; set; }
        public string retired { get; set; }
        public string shotgun { get; set; }
        public string cartridges { get; set; }
        public int calibre { get; set; }
        public string bibNumber { get; set; }
    }

    // ordine di tiro inviato
    public class OdtApi
    {
        public string competitionCode { get; set; }
        /// <summary>
        /// The shooting order is a list of day groups, each So carrying a day string and its Detail
        /// rows.
        /// </summary>
        public List<So> so { get; set; }
    }

    public class So
    {
        public string day { get; set; }
        public List<Detail> detail { get; set; }
    }

    public class Detail
    {
        /// <summary>
        /// Every Detail field is text, including field, squad, post and bibNumber, so numbers must
        /// be formatted by the caller before serialization.
        /// </summary>
        public string field { get; set; }
        public string squad { get; set; }
        public string post { get; set; }
        public string bibNumber { get; set; }
        public string code { get; set; }
        public string battery { get; set; }
    }

    // finale FITAV: tiratori scelti dalla classifica
    public class ListaTiratori
    {
        public string progressivo { get; set; }
        /// <summary>
        /// progressivo and reiscrizione are the same pair that identifies an entry in the
        /// iscrizioni rows, carried here as strings.
        /// </summary>
        public string reiscrizione { get; set; }
    }

    public class TiratoriFinaleSelezionati
    {
        public string classifica { get; set; }
        /// <summary>
        /// classifica names the ranking the shooters were picked from, and lista keeps them in the
        /// order they were added.
        /// </summary>
        public List<ListaTiratori> lista { get; set; }
    }
}
