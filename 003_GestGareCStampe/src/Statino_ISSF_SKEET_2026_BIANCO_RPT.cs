/*
 * Wraps the embedded Crystal Reports layout Statino_ISSF_SKEET_2026_BIANCO_RPT.rpt as a typed
 * report, and pairs it with a cached companion component that builds it. The report class names
 * its embedded resource and exposes five sections and eleven parameter fields. Each of those
 * accessors reads a fixed position, so it is only correct while the order of sections and
 * parameters inside the .rpt stays the same. The companion implements ICachedReport: the Crystal
 * cache asks it whether caching is allowed and for how long, and calls CreateReport whenever it
 * needs a new instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportSource;
using CrystalDecisions.Shared;

namespace GestGareC_Stampe {
    
    /// <summary>
    /// Typed report over the embedded layout; the constructor is empty, so loading the layout is
    /// left to the base ReportClass, which finds it through the resource names below.
    /// </summary>
    public class Statino_ISSF_SKEET_2026_BIANCO_RPT : ReportClass {
        public Statino_ISSF_SKEET_2026_BIANCO_RPT() {
        }
        
        /// <summary>
        /// Short file name of the layout; the setter discards whatever is assigned, so this always
        /// reports the same name.
        /// </summary>
        public override string ResourceName {
            get {
                return "Statino_ISSF_SKEET_2026_BIANCO_RPT.rpt";
            }
            set {
            }
        }

        public override bool NewGenerator {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <summary>
        /// Namespace-qualified name of the embedded .rpt. It must match the manifest resource name
        /// the build gives the file (namespace plus file name) or the layout cannot be found.
        /// Assignments are ignored here as well.
        /// </summary>
        public override string FullResourceName {
            get {
                return "GestGareC_Stampe.Statino_ISSF_SKEET_2026_BIANCO_RPT.rpt";
            }
            set {
            }
        }
        
        /// <summary>
        /// The section accessors map SectionN to Sections[N-1] by position: Section1 is index 0 and
        /// Section5 is index 4. Reordering sections in the .rpt silently changes what each one
        /// returns, and a layout with fewer than five sections makes the higher indexes throw.
        /// Browsable(false) with hidden serialization keeps these out of the property grid and out
        /// of code the designer writes.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section1 {
            get {
                return ((Section)(this.ReportDefinition.Sections[0]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section2 {
            get {
                return ((Section)(this.ReportDefinition.Sections[1]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section3 {
            get {
                return ((Section)(this.ReportDefinition.Sections[2]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section4 {
            get {
                return ((Section)(this.ReportDefinition.Sections[3]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section5 {
            get {
                return ((Section)(this.ReportDefinition.Sections[4]));
            }
        }
        
        /// <summary>
        /// Parameter accessors read DataDefinition.ParameterFields by position. Parameter_Lingua is
        /// index 0, and the ten INTESTAZIONEREPORT_NEW_VERSIONrpt_ fields follow at 1 to 10 in
        /// declaration order. Code that sets values through them relies on the .rpt keeping that
        /// order.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_Lingua {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[0]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_DescrizioneGara {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[1]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Specialita {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[2]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_logo1 {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[3]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Societa {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[4]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_NumeroPiattelli {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[5]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Federazione {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[6]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Comitato_Nazionale {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[7]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Giorno {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[8]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Inizio {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[9]));
            }
        }
        
        /// <summary>
        /// Last parameter, index 10; eleven parameter fields must exist for this to resolve.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Fine {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[10]));
            }
        }
    }
    
    /// <summary>
    /// Component the Crystal report cache can hold in place of the report itself. ToolboxBitmap
    /// shows the report.bmp icon taken from the assembly that defines ExportOptions.
    /// </summary>
    [ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
    public class CachedStatino_ISSF_SKEET_2026_BIANCO_RPT : Component, ICachedReport {
        public CachedStatino_ISSF_SKEET_2026_BIANCO_RPT() {
        }
        
        /// <summary>
        /// Always true, and assignments are ignored, so instances from this component are always
        /// eligible for caching.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable {
            get {
                return true;
            }
            set {
            }
        }
        
        /// <summary>
        /// Always false with the setter ignored, so this component never reports its logon
        /// information as shared.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShareDBLogonInfo {
            get {
                return false;
            }
            set {
            }
        }
        
        /// <summary>
        /// Uses the library's default cache lifetime; the empty setter means no other timeout can
        /// be set through this property.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual TimeSpan CacheTimeOut {
            get {
                return CachedReportConstants.DEFAULT_TIMEOUT;
            }
            set {
            }
        }
        
        /// <summary>
        /// Builds a new report on every call and hands it this component's Site, so the report sits
        /// in the same container as the component that made it.
        /// </summary>
        public virtual ReportDocument CreateReport() {
            Statino_ISSF_SKEET_2026_BIANCO_RPT rpt = new Statino_ISSF_SKEET_2026_BIANCO_RPT();
            rpt.Site = this.Site;
            return rpt;
        }
        
        /// <summary>
        /// Returns null instead of a key of its own, so nothing taken from the request is added for
        /// caching.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request) {
            string key = null;
            return key;
        }
    }
}
