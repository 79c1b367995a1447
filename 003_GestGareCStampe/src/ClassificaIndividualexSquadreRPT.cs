/*
 * Binds a report layout embedded in the assembly to a typed class and exposes the layout's
 * sections and parameter fields as named properties. The resource-name properties tell the Crystal
 * Reports engine where to load the layout from. Every accessor reads ReportDefinition or
 * DataDefinition by a fixed position. The names therefore stay correct only while the .rpt file
 * keeps its sections and parameters in the same order. The class keeps no fields of its own, and
 * each get reads the loaded definition again.
 */
namespace GestGareC_Stampe {
    
    
    /// <summary>
    /// ReportClass does the loading and rendering; this subclass only names the resource and adds
    /// typed shortcuts.
    /// </summary>
    public class ClassificaIndividualexSquadreRPT : CrystalDecisions.CrystalReports.Engine.ReportClass {
        
        public ClassificaIndividualexSquadreRPT() {
        }
        
        /// <summary>
        /// Bare file name of the layout; FullResourceName below adds the namespace prefix.
        /// </summary>
        public override string ResourceName {
            get {
                return "ClassificaIndividualexSquadreRPT.rpt";
            }
            set {
                // Method intentionally left empty.
            }
        }
        
        /// <summary>
        /// Fixed to true, and the setter ignores assignments, like the other overridden properties
        /// here.
        /// </summary>
        public override bool NewGenerator {
            get {
                return true;
            }
            set {
                // Method intentionally left empty.
            }
        }
        
        /// <summary>
        /// Namespace GestGareC_Stampe plus the file name, which has to match the manifest name of
        /// the embedded .rpt. Moving the file to another namespace or folder means changing this
        /// string with it.
        /// </summary>
        public override string FullResourceName {
            get {
                return "GestGareC_Stampe.ClassificaIndividualexSquadreRPT.rpt";
            }
            set {
                // Method intentionally left empty.
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section1 {
            get {
                return this.ReportDefinition.Sections[0];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section2 {
            get {
                return this.ReportDefinition.Sections[1];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section GroupHeaderSection1 {
            get {
                return this.ReportDefinition.Sections[2];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section3 {
            // Section3 reads index 3 although it is the fourth section, because the numbers in the
            // names count only the non-group sections.
            get {
                return this.ReportDefinition.Sections[3];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section GroupFooterSection1 {
            get {
                return this.ReportDefinition.Sections[4];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section4 {
            get {
                return this.ReportDefinition.Sections[5];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section5 {
            // Index 6 is the last section reached here, so a section added after it gets no
            // property.
            get {
                return this.ReportDefinition.Sections[6];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_DescrizioneGruppo {
            get {
                return this.DataDefinition.ParameterFields[0];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_Lingua {
            get {
                return this.DataDefinition.ParameterFields[1];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_DescrizioneGara {
            get {
                return this.DataDefinition.ParameterFields[2];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Specialita {
            get {
                return this.DataDefinition.ParameterFields[3];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_logo1 {
            // logo1 sits at index 4 among the text parameters; the getter relies only on that
            // position, not on the field's type.
            get {
                return this.DataDefinition.ParameterFields[4];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Societa {
            get {
                return this.DataDefinition.ParameterFields[5];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_NumeroPiattelli {
            get {
                return this.DataDefinition.ParameterFields[6];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Federazione {
            get {
                return this.DataDefinition.ParameterFields[7];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Comitato_Nazionale {
            get {
                return this.DataDefinition.ParameterFields[8];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Giorno {
            get {
                return this.DataDefinition.ParameterFields[9];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Inizio {
            get {
                return this.DataDefinition.ParameterFields[10];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Fine {
            // Giorno, Inizio and Fine take the last three indices, 9, 10 and 11. Fine at index 11
            // is the highest position read, so the report must define at least twelve parameters
            // for every accessor here to return a field.
            get {
                return this.DataDefinition.ParameterFields[11];
            }
        }
    }
}
