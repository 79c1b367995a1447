/*
 * Wraps TEST_Giochi_del_Mediterraneo_RPT.rpt as a typed report and adds an ICachedReport component
 * that creates it for the Crystal cache. The report exposes six sections by position and no
 * parameter fields. Its caching settings are fixed, as in the other report wrappers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportSource;
using CrystalDecisions.Shared;

namespace GestGareC_Stampe {
    
    /// <summary>
    /// The base ReportClass loads the layout through the names below; the constructor is empty.
    /// </summary>
    public class TEST_Giochi_del_Mediterraneo_RPT : ReportClass {
        public TEST_Giochi_del_Mediterraneo_RPT() {
        }
        
        public override string ResourceName {
            get {
                return "TEST_Giochi_del_Mediterraneo_RPT.rpt";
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
        /// Must match the manifest name of the embedded .rpt, including the namespace; assignments
        /// are ignored.
        /// </summary>
        public override string FullResourceName {
            get {
                return "GestGareC_Stampe.TEST_Giochi_del_Mediterraneo_RPT.rpt";
            }
            set {
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section1 {
            get {
                return ((Section)(this.ReportDefinition.Sections[0]));
            }
        }
        
        /// <summary>
        /// ReportHeaderSection2 takes index 1 and shifts the numbered accessors after it. Section2
        /// reads index 2 and Section5 reads index 5, the sixth section, so from here on the number
        /// in a name equals its index.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section ReportHeaderSection2 {
            get {
                return ((Section)(this.ReportDefinition.Sections[1]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section2 {
            get {
                return ((Section)(this.ReportDefinition.Sections[2]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section3 {
            get {
                return ((Section)(this.ReportDefinition.Sections[3]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section4 {
            get {
                return ((Section)(this.ReportDefinition.Sections[4]));
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section5 {
            get {
                return ((Section)(this.ReportDefinition.Sections[5]));
            }
        }
    }
    
    /// <summary>
    /// Cache companion with fixed answers: cacheable, logon information not shared, default
    /// timeout.
    /// </summary>
    [ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
    public class CachedTEST_Giochi_del_Mediterraneo_RPT : Component, ICachedReport {
        public CachedTEST_Giochi_del_Mediterraneo_RPT() {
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
        /// Builds a new report per call and gives it this component's Site.
        /// </summary>
        public virtual ReportDocument CreateReport() {
            TEST_Giochi_del_Mediterraneo_RPT rpt = new TEST_Giochi_del_Mediterraneo_RPT();
            rpt.Site = this.Site;
            return rpt;
        }
        
        /// <summary>
        /// A null result supplies no request-specific cache key.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request) {
            string key = null;
            return key;
        }
    }
}
