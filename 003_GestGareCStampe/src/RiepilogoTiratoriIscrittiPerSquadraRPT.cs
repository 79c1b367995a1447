/*
 * Gives typed access to an embedded Crystal Reports layout. The ReportClass base loads the
 * resource named by ResourceName and FullResourceName, and every other property looks up a section
 * or a parameter field of the loaded definition by fixed position. The class holds no state of its
 * own, so each getter reads the base class's ReportDefinition or DataDefinition when it is called.
 * The positions give the right objects only while they match the order in the layout.
 */
namespace GestGareC_Stampe {
    using CrystalDecisions.CrystalReports.Engine;

    using CrystalDecisions.Shared;
    
    
    /// <summary>
    /// Derives from ReportClass, which supplies ReportDefinition, DataDefinition and the loading of
    /// the resource named below.
    /// </summary>
    public class RiepilogoTiratoriIscrittiPerSquadraRPT : ReportClass {
        
        public RiepilogoTiratoriIscrittiPerSquadraRPT() {
        }

        /// <summary>
        /// Short resource file name; the setter discards any value, so this class always resolves
        /// to the same layout.
        /// </summary>
        public override string ResourceName {
            get {
                return "RiepilogoTiratoriIscrittiPerSquadraRPT.rpt";
            }
            set {
            }
        }

        /// <summary>
        /// Fixed at true; assignments are ignored like the other overrides here.
        /// </summary>
        public override bool NewGenerator {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <summary>
        /// Manifest name of the embedded resource: the namespace GestGareC_Stampe, a dot, then the
        /// short name above. If the namespace or resource name changes, this string must change
        /// with it, or the layout will not be found.
        /// </summary>
        public override string FullResourceName {
            get {
                return "GestGareC_Stampe.RiepilogoTiratoriIscrittiPerSquadraRPT.rpt";
            }
            set {
            }
        }
        
        /// <summary>
        /// Sections are addressed by zero-based position, so Section1 is index 0 and Section5 is
        /// index 4. The layout must hold at least five sections for all five properties to resolve.
        /// Browsable(false) and Hidden keep these out of the property grid and out of
        /// designer-generated code.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section1 {
            get {
                return base.ReportDefinition.Sections[0];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section2 {
            get {
                return base.ReportDefinition.Sections[1];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section3 {
            get {
                return base.ReportDefinition.Sections[2];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section4 {
            get {
                return base.ReportDefinition.Sections[3];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section5 {
            get {
                return base.ReportDefinition.Sections[4];
            }
        }
        
        /// <summary>
        /// Parameter fields are also addressed by position. Indices 0 to 4 hold the unprefixed
        /// parameters DescrizioneGara, Specialita, logo1, logo2 and Lingua. Reordering or removing
        /// a parameter in the layout shifts every later index, and each property would then return
        /// a different field than its name says.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_DescrizioneGara {
            get {
                return base.DataDefinition.ParameterFields[0];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_Specialita {
            get {
                return base.DataDefinition.ParameterFields[1];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_logo1 {
            get {
                return base.DataDefinition.ParameterFields[2];
            }
        }
        
        /// <summary>
        /// logo2 has no prefixed counterpart; it sits only at index 3, between logo1 and Lingua.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_logo2 {
            get {
                return base.DataDefinition.ParameterFields[3];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_Lingua {
            get {
                return base.DataDefinition.ParameterFields[4];
            }
        }
        
        /// <summary>
        /// Indices 5 to 14 hold ten parameters whose names carry the
        /// INTESTAZIONEREPORT_NEW_VERSIONrpt_ prefix. DescrizioneGara, Specialita and logo1 appear
        /// in both groups as separate fields, at 0 and 5, 1 and 6, and 2 and 7. A value given to
        /// one entry therefore does not reach its namesake.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_DescrizioneGara {
            get {
                return base.DataDefinition.ParameterFields[5];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Specialita {
            get {
                return base.DataDefinition.ParameterFields[6];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_logo1 {
            get {
                return base.DataDefinition.ParameterFields[7];
            }
        }
        
        /// <summary>
        /// Societa, NumeroPiattelli, Federazione and Comitato_Nazionale exist only in the prefixed
        /// group, at indices 8 to 11.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Societa {
            get {
                return base.DataDefinition.ParameterFields[8];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_NumeroPiattelli {
            get {
                return base.DataDefinition.ParameterFields[9];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Federazione {
            get {
                return base.DataDefinition.ParameterFields[10];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Comitato_Nazionale {
            get {
                return base.DataDefinition.ParameterFields[11];
            }
        }
        
        /// <summary>
        /// Giorno, Inizio and Fine occupy indices 12 to 14, the last three positions. The layout
        /// must define at least fifteen parameter fields for
        /// Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Fine to resolve.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Giorno {
            get {
                return base.DataDefinition.ParameterFields[12];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Inizio {
            get {
                return base.DataDefinition.ParameterFields[13];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Fine {
            get {
                return base.DataDefinition.ParameterFields[14];
            }
        }
    }
}
