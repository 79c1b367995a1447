/*
 * Wraps Statino_ISSF_SKEET_2026_MED.rpt as a typed report and pairs it with an ICachedReport
 * component that creates the report on demand. It exposes the same five positional section
 * accessors as the other skeet layouts but only one parameter, Parameter_Lingua. Every accessor
 * depends on the order of sections and parameters inside the embedded .rpt.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportSource;
using CrystalDecisions.Shared;

namespace GestGareC_Stampe {
    /// <summary>
    /// The base ReportClass loads the layout through the resource names below; the constructor adds
    /// nothing.
    /// </summary>
    public class Statino_ISSF_SKEET_2026_MED : ReportClass {
        public Statino_ISSF_SKEET_2026_MED() {
        }
        
        public override string ResourceName {
            get {
                return "Statino_ISSF_SKEET_2026_MED.rpt";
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
        /// Must equal the manifest name of the embedded MED layout, namespace included, for the
        /// layout to be found; the setter discards assignments.
        /// </summary>
        public override string FullResourceName {
            get {
                return "GestGareC_Stampe.Statino_ISSF_SKEET_2026_MED.rpt";
            }
            set {
            }
        }
        
        /// <summary>
        /// SectionN reads Sections[N-1], so Section3 returns index 2. Editing the order of sections
        /// in the .rpt changes what these return without any error.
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
        /// Only parameter accessor, at index 0; a parameter inserted ahead of it in the .rpt would
        /// make it return that one instead.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.Shared.IParameterField Parameter_Lingua {
            get {
                return ((CrystalDecisions.Shared.IParameterField)(this.DataDefinition.ParameterFields[0]));
            }
        }
    }
    
    /// <summary>
    /// Cache companion: always cacheable, logon information not shared, default timeout, each fixed
    /// because its setter ignores assignments.
    /// </summary>
    [ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
    public class CachedStatino_ISSF_SKEET_2026_MED : Component, ICachedReport {
        public CachedStatino_ISSF_SKEET_2026_MED() {
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable {
            get {
                return true;
            }
            set {
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShareDBLogonInfo {
            get {
                return false;
            }
            set {
            }
        }
        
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
        /// A new report per call, given this component's Site so both share one container.
        /// </summary>
        public virtual ReportDocument CreateReport() {
            Statino_ISSF_SKEET_2026_MED rpt = new Statino_ISSF_SKEET_2026_MED();
            rpt.Site = this.Site;
            return rpt;
        }
        
        /// <summary>
        /// A null key means nothing request-specific is supplied for caching.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request) {
            string key = null;
            return key;
        }
    }
}
