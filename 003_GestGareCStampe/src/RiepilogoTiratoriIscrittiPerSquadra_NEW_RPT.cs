/*
 * Exposes an embedded Crystal Reports layout through typed accessors. The ReportClass base loads
 * the resource named by ResourceName and FullResourceName, and the other properties fetch sections
 * and parameter fields of the loaded definition by fixed position. The class keeps no state of its
 * own; each getter reads the base class's definitions when called. All ten of its parameter fields
 * carry the INTESTAZIONEREPORT_NEW_VERSIONrpt_ prefix, and no unprefixed parameters come before
 * them.
 */
namespace GestGareC_Stampe {
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.Shared;
    
    
    public class RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT : ReportClass {
        
        public RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT() {
        }
        
        /// <summary>
        /// The setter is empty, so the short resource name cannot be changed at run time.
        /// </summary>
        public override string ResourceName {
            get {
                return "RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT.rpt";
            }
            set {
            }
        }
        
        /// <summary>
        /// Returns true and ignores assignments, like the other fixed overrides.
        /// </summary>
        public override bool NewGenerator {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <summary>
        /// Namespace-qualified manifest name: GestGareC_Stampe, a dot, then the short name. It must
        /// match the embedded resource exactly for the base class to find the layout.
        /// </summary>
        public override string FullResourceName {
            get {
                return "GestGareC_Stampe.RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT.rpt";
            }
            set {
            }
        }
        
        /// <summary>
        /// Section1 to Section5 map to zero-based indices 0 to 4 of the loaded layout's sections.
        /// The attributes hide them from the property grid and from designer serialization.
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
        /// Because no unprefixed parameters come first, the prefixed fields start at index 0. The
        /// same names sit five positions later in RiepilogoTiratoriIscrittiPerSquadraRPT; for
        /// example, DescrizioneGara is at 0 here and at 5 there. Index numbers therefore cannot be
        /// copied between the two classes.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_DescrizioneGara {
            get {
                return base.DataDefinition.ParameterFields[0];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Specialita {
            get {
                return base.DataDefinition.ParameterFields[1];
            }
        }
        
        /// <summary>
        /// logo1 at index 2 is the only logo parameter here; there is no logo2 or Lingua field.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_logo1 {
            get {
                return base.DataDefinition.ParameterFields[2];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Societa {
            get {
                return base.DataDefinition.ParameterFields[3];
            }
        }
        
        /// <summary>
        /// NumeroPiattelli is at index 4. Adding or removing a parameter earlier in the layout
        /// would shift it and every field after it.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_NumeroPiattelli {
            get {
                return base.DataDefinition.ParameterFields[4];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Federazione {
            get {
                return base.DataDefinition.ParameterFields[5];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Comitato_Nazionale {
            get {
                return base.DataDefinition.ParameterFields[6];
            }
        }
        
        /// <summary>
        /// Giorno, Inizio and Fine take indices 7 to 9. Fine, at 9, requires the layout to hold at
        /// least ten parameter fields.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Giorno {
            get {
                return base.DataDefinition.ParameterFields[7];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Inizio {
            get {
                return base.DataDefinition.ParameterFields[8];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Fine {
            get {
                return base.DataDefinition.ParameterFields[9];
            }
        }
    }
}
