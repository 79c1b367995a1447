/*
 * Declares one typed Crystal Reports class per embedded .rpt layout, each deriving from
 * ReportClass and overriding only the three properties that tell the engine which resource to
 * load. Every class returns its own class name plus ".rpt" as ResourceName, and that same file
 * name prefixed with "GestGareC_Stampe." as FullResourceName. Every class also returns true for
 * NewGenerator. All setters are empty, so these values are fixed per type and any assignment to
 * them is silently dropped. Renaming a class or its layout file means changing both strings
 * together, because nothing here derives one from the other at run time.
 */
namespace GestGareC_Stampe {
    using CrystalDecisions.CrystalReports.Engine;
    
    // Typed report classes that the handlers create and that the tree lacks, in the form of the
    // existing ones (e.g. RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT.cs) with only the members used.

    public class BilancioGaraRPT : ReportClass {
        /// <summary>
        /// The getter returns the bare layout file name. The empty setter discards any assignment,
        /// so reading the property after setting it still gives "BilancioGaraRPT.rpt".
        /// </summary>
        public override string ResourceName { get { return "BilancioGaraRPT.rpt"; } set { } }
        /// <summary>
        /// Fixed at true with an ignored setter; every class below returns the same value, so no
        /// type here differs from another in this property.
        /// </summary>
        public override bool NewGenerator { get { return true; } set { } }
        /// <summary>
        /// This is the namespace prefix joined to the ResourceName literal by a dot. Both strings
        /// name the same file, so editing one without the other leaves them pointing at different
        /// resources.
        /// </summary>
        public override string FullResourceName { get { return "GestGareC_Stampe.BilancioGaraRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The class name, the file stem and the last segment of the full name are identical here and
    /// in every class below. Keep that rule when adding a layout: for a file X.rpt, declare class X
    /// returning "X.rpt" and "GestGareC_Stampe.X.rpt".
    /// </summary>
    public class ClassificaDefinitivaRPT : ReportClass {
        public override string ResourceName { get { return "ClassificaDefinitivaRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ClassificaDefinitivaRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The trailing digit is part of the file name in both strings, so the layout this class loads
    /// is named with the 1 and cannot be reached under the shorter name.
    /// </summary>
    public class ClassificaDefinitivaRPT_RAGGRUPPAMENTO1 : ReportClass {
        public override string ResourceName { get { return "ClassificaDefinitivaRPT_RAGGRUPPAMENTO1.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ClassificaDefinitivaRPT_RAGGRUPPAMENTO1.rpt"; } set { } }
    }

    /// <summary>
    /// The _CS_ segment sits before RPT in this name, so the file stem is
    /// ClassificaDefinitiva_CS_RPT and not ClassificaDefinitivaRPT with a suffix added.
    /// </summary>
    public class ClassificaDefinitiva_CS_RPT : ReportClass {
        public override string ResourceName { get { return "ClassificaDefinitiva_CS_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ClassificaDefinitiva_CS_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This grouped variant ends without a digit, unlike ClassificaDefinitivaRPT_RAGGRUPPAMENTO1.
    /// Each name is used exactly as written, so the two suffix patterns are not interchangeable.
    /// </summary>
    public class ClassificaDefinitiva_CS_RPT_RAGGRUPPAMENTO : ReportClass {
        public override string ResourceName { get { return "ClassificaDefinitiva_CS_RPT_RAGGRUPPAMENTO.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ClassificaDefinitiva_CS_RPT_RAGGRUPPAMENTO.rpt"; } set { } }
    }

    /// <summary>
    /// A type distinct from ClassificaDefinitivaRPT, with its own resource strings. A handler gets
    /// this layout only by constructing this class.
    /// </summary>
    public class ClassificaPrioritariaRPT : ReportClass {
        public override string ResourceName { get { return "ClassificaPrioritariaRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ClassificaPrioritariaRPT.rpt"; } set { } }
    }

    /// <summary>
    /// Grouped counterpart of the class above. The choice between the two layouts is made solely by
    /// which of the two types is instantiated, since neither exposes any other switch.
    /// </summary>
    public class ClassificaPrioritariaRPT_RAGGRUPPAMENTO : ReportClass {
        public override string ResourceName { get { return "ClassificaPrioritariaRPT_RAGGRUPPAMENTO.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ClassificaPrioritariaRPT_RAGGRUPPAMENTO.rpt"; } set { } }
    }

    /// <summary>
    /// Pairs with ClassificaSquadreRPT further down; the Oris segment is part of the stem, so the
    /// two load different files.
    /// </summary>
    public class ClassificaSquadreOrisRPT : ReportClass {
        public override string ResourceName { get { return "ClassificaSquadreOrisRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ClassificaSquadreOrisRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The _FIRMA_ segment is inserted before RPT. This variant is a separate embedded layout and
    /// not a flag on ClassificaSquadreOrisRPT.
    /// </summary>
    public class ClassificaSquadreOris_FIRMA_RPT : ReportClass {
        public override string ResourceName { get { return "ClassificaSquadreOris_FIRMA_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ClassificaSquadreOris_FIRMA_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// The plain team-ranking type; its name has no extra segment, so its file is simply
    /// ClassificaSquadreRPT.rpt.
    /// </summary>
    public class ClassificaSquadreRPT : ReportClass {
        public override string ResourceName { get { return "ClassificaSquadreRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ClassificaSquadreRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name has no RPT suffix. Both strings still copy the class name as it stands, so the
    /// file must be Classifica_PiuGare_2.rpt.
    /// </summary>
    public class Classifica_PiuGare_2 : ReportClass {
        public override string ResourceName { get { return "Classifica_PiuGare_2.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Classifica_PiuGare_2.rpt"; } set { } }
    }

    /// <summary>
    /// It also lacks the RPT suffix, like the class above. Keep the underscore before Squadre in
    /// all three places.
    /// </summary>
    public class Classifica_PiuGare_Squadre : ReportClass {
        public override string ResourceName { get { return "Classifica_PiuGare_Squadre.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Classifica_PiuGare_Squadre.rpt"; } set { } }
    }

    /// <summary>
    /// This class follows the standard pattern with no deviation in name, suffix or casing.
    /// </summary>
    public class DichiarazionePartecipazioneRPT : ReportClass {
        public override string ResourceName { get { return "DichiarazionePartecipazioneRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.DichiarazionePartecipazioneRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The pattern is unchanged here. ElencoPremiPagatiRPT and the other prize layouts further down
    /// each point to their own file.
    /// </summary>
    public class ElencoPremiPagatiRPT : ReportClass {
        public override string ResourceName { get { return "ElencoPremiPagatiRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ElencoPremiPagatiRPT.rpt"; } set { } }
    }

    /// <summary>
    /// These long names use the upper-case ORIS_GIOCHI_DEL_MEDITERRANEO segment. Keep the casing
    /// exactly as written when embedding the file, since the strings carry it unchanged.
    /// </summary>
    public class Entry_List_By_Event_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT : ReportClass {
        public override string ResourceName { get { return "Entry_List_By_Event_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Entry_List_By_Event_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name differs from the class above only in the By_NOC segment. Each of these three
    /// entry-list types needs its own layout file.
    /// </summary>
    public class Entry_List_By_NOC_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT : ReportClass {
        public override string ResourceName { get { return "Entry_List_By_NOC_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Entry_List_By_NOC_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the third of the entry-list trio, with the By_Number segment. The upper-case casing
    /// matches its two siblings.
    /// </summary>
    public class Entry_List_By_Number_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT : ReportClass {
        public override string ResourceName { get { return "Entry_List_By_Number_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Entry_List_By_Number_ORIS_GIOCHI_DEL_MEDITERRANEO_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name carries an extra _MX_ segment that the next class lacks. Otherwise the two names
    /// are identical, so mixing them up loads the other layout without any error from these
    /// classes.
    /// </summary>
    public class Event_Summary_MX_ORIS_MED_RPT : ReportClass {
        public override string ResourceName { get { return "Event_Summary_MX_ORIS_MED_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Event_Summary_MX_ORIS_MED_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the version without _MX_. Its file stem is Event_Summary_ORIS_MED_RPT.
    /// </summary>
    public class Event_Summary_ORIS_MED_RPT : ReportClass {
        public override string ResourceName { get { return "Event_Summary_ORIS_MED_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Event_Summary_ORIS_MED_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type has the shortest name in the set. Apart from the three fixed strings, nothing
    /// distinguishes it from ReportClass.
    /// </summary>
    public class F24RPT : ReportClass {
        public override string ResourceName { get { return "F24RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.F24RPT.rpt"; } set { } }
    }

    /// <summary>
    /// The digit 8 after FinalResults is part of the stem. FinalResultsFossaRPT further down is a
    /// different file without it.
    /// </summary>
    public class FinalResults8FossaRPT : ReportClass {
        public override string ResourceName { get { return "FinalResults8FossaRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.FinalResults8FossaRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name uses the upper-case MEDITERRANEO segment, matching the mixed-team class that
    /// follows but not the Skeet one.
    /// </summary>
    public class FinalResults8Fossa_MEDITERRANEO_RPT : ReportClass {
        public override string ResourceName { get { return "FinalResults8Fossa_MEDITERRANEO_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.FinalResults8Fossa_MEDITERRANEO_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// The MixedTeam segment uses camel case while MEDITERRANEO is upper case. Both are copied
    /// verbatim into the resource strings.
    /// </summary>
    public class FinalResults8MixedTeam_MEDITERRANEO_RPT : ReportClass {
        public override string ResourceName { get { return "FinalResults8MixedTeam_MEDITERRANEO_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.FinalResults8MixedTeam_MEDITERRANEO_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// Here the segment is written Mediterraneo in mixed case, unlike the two classes above. Keep
    /// it that way in the embedded file name.
    /// </summary>
    public class FinalResults8Skeet_Mediterraneo_RPT : ReportClass {
        public override string ResourceName { get { return "FinalResults8Skeet_Mediterraneo_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.FinalResults8Skeet_Mediterraneo_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the variant without the 8. Its stem is FinalResultsFossaRPT.
    /// </summary>
    public class FinalResultsFossaRPT : ReportClass {
        public override string ResourceName { get { return "FinalResultsFossaRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.FinalResultsFossaRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the shortest of the final-results names and carries no discipline segment.
    /// </summary>
    public class FinalResultsRPT : ReportClass {
        public override string ResourceName { get { return "FinalResultsRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.FinalResultsRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The GestPremi prefix separates this type from ListaPremiRPT further down; the two resolve to
    /// different files.
    /// </summary>
    public class GestPremiListaPremiRPT : ReportClass {
        public override string ResourceName { get { return "GestPremiListaPremiRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.GestPremiListaPremiRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type shares the GestPremi prefix with the class above and follows the standard pattern.
    /// </summary>
    public class GestPremiSituazioneTiratoreRPT : ReportClass {
        public override string ResourceName { get { return "GestPremiSituazioneTiratoreRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.GestPremiSituazioneTiratoreRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The Giochi_del_Mediterraneo segment here is in mixed case, matching
    /// StartListOris_Giochi_del_MediterraneoRPT but not the upper-case Entry_List names.
    /// </summary>
    public class Intestazione_Giochi_del_Mediterraneo_RPT : ReportClass {
        public override string ResourceName { get { return "Intestazione_Giochi_del_Mediterraneo_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Intestazione_Giochi_del_Mediterraneo_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern: stem IscrittiMatPomGiornoRPT.
    /// </summary>
    public class IscrittiMatPomGiornoRPT : ReportClass {
        public override string ResourceName { get { return "IscrittiMatPomGiornoRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.IscrittiMatPomGiornoRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern as well, with stem IscrittiOnlineRPT.
    /// </summary>
    public class IscrittiOnlineRPT : ReportClass {
        public override string ResourceName { get { return "IscrittiOnlineRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.IscrittiOnlineRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The Oris segment makes this a separate file from the other Iscritti layouts.
    /// </summary>
    public class IscrittiOrisRPT : ReportClass {
        public override string ResourceName { get { return "IscrittiOrisRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.IscrittiOrisRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the horizontal variant; its vertical sibling follows. Only the orientation word
    /// differs, and each type loads its own layout.
    /// </summary>
    public class IscrittiPrivataOrizzontaleRPT : ReportClass {
        public override string ResourceName { get { return "IscrittiPrivataOrizzontaleRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.IscrittiPrivataOrizzontaleRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the vertical counterpart of the class above.
    /// </summary>
    public class IscrittiPrivataVerticaleRPT : ReportClass {
        public override string ResourceName { get { return "IscrittiPrivataVerticaleRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.IscrittiPrivataVerticaleRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The digit 1 is part of the stem, as in StatinoBianco1RPT further down.
    /// </summary>
    public class IscrittiRicevuta1RPT : ReportClass {
        public override string ResourceName { get { return "IscrittiRicevuta1RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.IscrittiRicevuta1RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This stem has no GestPremi prefix; see GestPremiListaPremiRPT above.
    /// </summary>
    public class ListaPremiRPT : ReportClass {
        public override string ResourceName { get { return "ListaPremiRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ListaPremiRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern with no deviation.
    /// </summary>
    public class ModuloIscrizioniRPT : ReportClass {
        public override string ResourceName { get { return "ModuloIscrizioniRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.ModuloIscrizioniRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The _NEW_ segment sits before RPT. The vertical _NEW_ class two entries down uses the same
    /// shape.
    /// </summary>
    public class OrdineDiTiroOrizzontale_NEW_RPT : ReportClass {
        public override string ResourceName { get { return "OrdineDiTiroOrizzontale_NEW_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.OrdineDiTiroOrizzontale_NEW_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name has the MED segment fused directly before RPT with no underscore, unlike the
    /// _MED_RPT endings elsewhere.
    /// </summary>
    public class OrdineDiTiroVerticaleMEDRPT : ReportClass {
        public override string ResourceName { get { return "OrdineDiTiroVerticaleMEDRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.OrdineDiTiroVerticaleMEDRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the vertical _NEW_ variant; it mirrors OrdineDiTiroOrizzontale_NEW_RPT.
    /// </summary>
    public class OrdineDiTiroVerticale_NEW_RPT : ReportClass {
        public override string ResourceName { get { return "OrdineDiTiroVerticale_NEW_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.OrdineDiTiroVerticale_NEW_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// The lower-case x inside the name is part of the stem and must match the embedded file
    /// exactly.
    /// </summary>
    public class OrdineDiTiroxCampoRPT : ReportClass {
        public override string ResourceName { get { return "OrdineDiTiroxCampoRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.OrdineDiTiroxCampoRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the plain horizontal layout; four more Pettorale types follow, each bound to a
    /// different file.
    /// </summary>
    public class PettoraleOrizzontaleRPT : ReportClass {
        public override string ResourceName { get { return "PettoraleOrizzontaleRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.PettoraleOrizzontaleRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name has no RPT suffix and ends in _MED. The strings copy it as is, so the file is
    /// PettoraleOrizzontale_BIB_MED.rpt.
    /// </summary>
    public class PettoraleOrizzontale_BIB_MED : ReportClass {
        public override string ResourceName { get { return "PettoraleOrizzontale_BIB_MED.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.PettoraleOrizzontale_BIB_MED.rpt"; } set { } }
    }

    /// <summary>
    /// This is the _BIB_ variant that does end in _RPT. It differs from the class above only in its
    /// last segment.
    /// </summary>
    public class PettoraleOrizzontale_BIB_RPT : ReportClass {
        public override string ResourceName { get { return "PettoraleOrizzontale_BIB_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.PettoraleOrizzontale_BIB_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// Here _MED_ comes before RPT with no _BIB_ segment, the reverse arrangement of
    /// PettoraleOrizzontale_BIB_MED.
    /// </summary>
    public class PettoraleOrizzontale_MED_RPT : ReportClass {
        public override string ResourceName { get { return "PettoraleOrizzontale_MED_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.PettoraleOrizzontale_MED_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the vertical layout, which has a single variant in this set.
    /// </summary>
    public class PettoraleVerticaleRPT : ReportClass {
        public override string ResourceName { get { return "PettoraleVerticaleRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.PettoraleVerticaleRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name has no RPT suffix and an upper-case ORIS. The resource strings keep both features.
    /// </summary>
    public class Results_Qualification_MIXED_TEAM_ORIS_MED : ReportClass {
        public override string ResourceName { get { return "Results_Qualification_MIXED_TEAM_ORIS_MED.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Results_Qualification_MIXED_TEAM_ORIS_MED.rpt"; } set { } }
    }

    /// <summary>
    /// This name also lacks RPT, but here the segment is written Oris in mixed case, unlike the
    /// class above.
    /// </summary>
    public class Results_Qualification_Oris_MED : ReportClass {
        public override string ResourceName { get { return "Results_Qualification_Oris_MED.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Results_Qualification_Oris_MED.rpt"; } set { } }
    }

    /// <summary>
    /// The Ricevuta prefix comes before GestPremi in this name, the reverse order from the
    /// GestPremi classes above.
    /// </summary>
    public class RicevutaGestPremiRPT : ReportClass {
        public override string ResourceName { get { return "RicevutaGestPremiRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.RicevutaGestPremiRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern with the Oris segment.
    /// </summary>
    public class RiepilogoCatQuaOrisRPT : ReportClass {
        public override string ResourceName { get { return "RiepilogoCatQuaOrisRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.RiepilogoCatQuaOrisRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is one of a group of Riepilogo...Oris layouts. Each one has its own file.
    /// </summary>
    public class RiepilogoIscrittiPerNazioneOrisRPT : ReportClass {
        public override string ResourceName { get { return "RiepilogoIscrittiPerNazioneOrisRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.RiepilogoIscrittiPerNazioneOrisRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name differs from the class above only in Regione versus Nazione.
    /// </summary>
    public class RiepilogoIscrittiPerRegioneOrisRPT : ReportClass {
        public override string ResourceName { get { return "RiepilogoIscrittiPerRegioneOrisRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.RiepilogoIscrittiPerRegioneOrisRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern with no deviation.
    /// </summary>
    public class RiepilogoPremiRPT : ReportClass {
        public override string ResourceName { get { return "RiepilogoPremiRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.RiepilogoPremiRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern with the Oris segment.
    /// </summary>
    public class RiepilogoSocietaOrisRPT : ReportClass {
        public override string ResourceName { get { return "RiepilogoSocietaOrisRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.RiepilogoSocietaOrisRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern. It is separate from SituazioneSquadreRPT and
    /// ClassificaSquadreRPT.
    /// </summary>
    public class RiepilogoSquadreRPT : ReportClass {
        public override string ResourceName { get { return "RiepilogoSquadreRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.RiepilogoSquadreRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern with no deviation.
    /// </summary>
    public class SerieMancantiRPT : ReportClass {
        public override string ResourceName { get { return "SerieMancantiRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.SerieMancantiRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern with no deviation.
    /// </summary>
    public class SituazioneSquadreRPT : ReportClass {
        public override string ResourceName { get { return "SituazioneSquadreRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.SituazioneSquadreRPT.rpt"; } set { } }
    }

    /// <summary>
    /// Note the mixed-case Giochi_del_Mediterraneo followed directly by RPT with no underscore. The
    /// file name must carry the same spelling.
    /// </summary>
    public class StartListOris_Giochi_del_MediterraneoRPT : ReportClass {
        public override string ResourceName { get { return "StartListOris_Giochi_del_MediterraneoRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StartListOris_Giochi_del_MediterraneoRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The NEW_VERSION segment is part of the stem; this file is separate from the class above.
    /// </summary>
    public class StartListOris_NEW_VERSION_RPT : ReportClass {
        public override string ResourceName { get { return "StartListOris_NEW_VERSION_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StartListOris_NEW_VERSION_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// The digit 1 is part of the stem, as in the Skeet variant that follows.
    /// </summary>
    public class StatinoBianco1RPT : ReportClass {
        public override string ResourceName { get { return "StatinoBianco1RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StatinoBianco1RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name combines Bianco, Skeet and 1. Each of these words must appear in the embedded file
    /// name in this order.
    /// </summary>
    public class StatinoBiancoSkeet1RPT : ReportClass {
        public override string ResourceName { get { return "StatinoBiancoSkeet1RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StatinoBiancoSkeet1RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern with no deviation.
    /// </summary>
    public class StatinoFidascRPT : ReportClass {
        public override string ResourceName { get { return "StatinoFidascRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StatinoFidascRPT.rpt"; } set { } }
    }

    /// <summary>
    /// The ISSF and Fossa segments are fused with no underscore between them.
    /// </summary>
    public class StatinoISSFFossaRPT : ReportClass {
        public override string ResourceName { get { return "StatinoISSFFossaRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StatinoISSFFossaRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the Skeet counterpart of the class above, with the same fused spelling.
    /// </summary>
    public class StatinoISSFSkeetRPT : ReportClass {
        public override string ResourceName { get { return "StatinoISSFSkeetRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StatinoISSFSkeetRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name ends in _MED_RPT, with an underscore before MED.
    /// </summary>
    public class StatinoMED_RPT : ReportClass {
        public override string ResourceName { get { return "StatinoMED_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StatinoMED_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the shortest Statino name, the base from which the variants around it differ.
    /// </summary>
    public class StatinoRPT : ReportClass {
        public override string ResourceName { get { return "StatinoRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StatinoRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This type follows the standard pattern with the digit 1 in the stem.
    /// </summary>
    public class StatinoSkeet1RPT : ReportClass {
        public override string ResourceName { get { return "StatinoSkeet1RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StatinoSkeet1RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name adds _MED_ after the digit 1. Its file is distinct from StatinoSkeet1RPT.
    /// </summary>
    public class StatinoSkeet1_MED_RPT : ReportClass {
        public override string ResourceName { get { return "StatinoSkeet1_MED_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.StatinoSkeet1_MED_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// The digits and upper-case segments in this name are part of the file stem and are copied
    /// unchanged into both strings.
    /// </summary>
    public class Statino_ISSF_FOSSA_2026_BIANCO_RPT : ReportClass {
        public override string ResourceName { get { return "Statino_ISSF_FOSSA_2026_BIANCO_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Statino_ISSF_FOSSA_2026_BIANCO_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name has no RPT suffix, unlike the class above. The strings follow the class name, so
    /// the file ends in _MED.rpt.
    /// </summary>
    public class Statino_ISSF_FOSSA_2026_MED : ReportClass {
        public override string ResourceName { get { return "Statino_ISSF_FOSSA_2026_MED.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Statino_ISSF_FOSSA_2026_MED.rpt"; } set { } }
    }

    /// <summary>
    /// The digit 2 precedes MED, and RPT follows after an underscore.
    /// </summary>
    public class TimeTable2MED_RPT : ReportClass {
        public override string ResourceName { get { return "TimeTable2MED_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.TimeTable2MED_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name has the same TimeTable2 prefix but uses the horizontal suffix form with RPT fused
    /// on.
    /// </summary>
    public class TimeTable2OrizzontaleRPT : ReportClass {
        public override string ResourceName { get { return "TimeTable2OrizzontaleRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.TimeTable2OrizzontaleRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This name has underscores between all of its words, so its file stem differs in shape from
    /// the two TimeTable classes above.
    /// </summary>
    public class Time_Table_Tiratore_RPT : ReportClass {
        public override string ResourceName { get { return "Time_Table_Tiratore_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.Time_Table_Tiratore_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the horizontal _NEW_ variant; the plain version follows.
    /// </summary>
    public class UfficialiDiGaraOrizzontali_NEW_RPT : ReportClass {
        public override string ResourceName { get { return "UfficialiDiGaraOrizzontali_NEW_RPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.UfficialiDiGaraOrizzontali_NEW_RPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the plain variant, without _NEW_ or an orientation word.
    /// </summary>
    public class UfficialiDiGaraRPT : ReportClass {
        public override string ResourceName { get { return "UfficialiDiGaraRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.UfficialiDiGaraRPT.rpt"; } set { } }
    }

    /// <summary>
    /// This is the last class and it keeps the same pattern. A new layout added after it only needs
    /// the three overrides shown here.
    /// </summary>
    public class VisualizzazioneSorteggioRPT : ReportClass {
        public override string ResourceName { get { return "VisualizzazioneSorteggioRPT.rpt"; } set { } }
        public override bool NewGenerator { get { return true; } set { } }
        public override string FullResourceName { get { return "GestGareC_Stampe.VisualizzazioneSorteggioRPT.rpt"; } set { } }
    }

}
