/*
 * Wraps the embedded layout Statino_ISSF_SKEET_2026_RPT.rpt as a typed report, with an
 * ICachedReport companion that the Crystal cache uses to create it. The report class exposes five
 * sections and eleven parameters by position: Lingua first, then ten
 * INTESTAZIONEREPORT_NEW_VERSIONrpt_ fields. It has the same shape as the BIANCO variant but
 * points at a different embedded resource. The companion fixes its caching answers and leaves
 * building each instance to CreateReport.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportSource;
using CrystalDecisions.Shared;

namespace GestGareC_Stampe {
    
    /// <summary>
    /// Typed report whose layout the base ReportClass loads using the resource names that follow;
    /// nothing happens in the constructor.
    /// </summary>
    public class Statino_ISSF_SKEET_2026_RPT : ReportClass {
        public Statino_ISSF_SKEET_2026_RPT() {
        }
        
        /// <summary>
        /// Short layout file name, fixed because assignments are discarded.
        /// </summary>
        public override string ResourceName {
            get {
                return "Statino_ISSF_SKEET_2026_RPT.rpt";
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
        /// Fully qualified manifest name, which must match the embedded .rpt exactly. Copying this
        /// class for another layout means changing both names, or it keeps loading this file.
        /// </summary>
        public override string FullResourceName {
            get {
                return "GestGareC_Stampe.Statino_ISSF_SKEET_2026_RPT.rpt";
            }
            set {
            }
        }
        
        /// <summary>
        /// Positional section accessors: SectionN returns Sections[N-1], so Section4 is index 3. A
        /// layout with fewer sections throws on the missing indexes instead of returning null.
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
        /// Parameter accessors cast entries of DataDefinition.ParameterFields taken by position,
        /// starting with Parameter_Lingua at index 0.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_Lingua {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[0]));
            }
        }
        
        /// <summary>
        /// From here the INTESTAZIONEREPORT_NEW_VERSIONrpt_ fields run from index 1
        /// (_DescrizioneGara) to index 10 (_Fine), in the order they are declared. Swapping two of
        /// them in the .rpt would route values to the wrong field.
        /// </summary>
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
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Fine {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[10]));
            }
        }
    }
    
    /// <summary>
    /// Cache-facing component; the toolbox icon is report.bmp from the assembly that holds
    /// ExportOptions.
    /// </summary>
    [ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
    public class CachedStatino_ISSF_SKEET_2026_RPT : Component, ICachedReport {
        public CachedStatino_ISSF_SKEET_2026_RPT() {
        }
        
        /// <summary>
        /// Reports true whatever is assigned, so the cache may always keep these reports.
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
        /// Fixed at false; the setter discards changes.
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
        /// Library default cache timeout, not configurable through this property.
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
        /// Makes a fresh report on each call and copies this component's Site onto it, placing the
        /// report in the same container.
        /// </summary>
        public virtual ReportDocument CreateReport() {
            Statino_ISSF_SKEET_2026_RPT rpt = new Statino_ISSF_SKEET_2026_RPT();
            rpt.Site = this.Site;
            return rpt;
        }
        
        /// <summary>
        /// Returns null, supplying no custom cache key for the request.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request) {
            string key = null;
            return key;
        }
    }
}
