/*
 * Supplies the Crystal Reports caching layer with new instances of
 * ClassificaIndividualexSquadreRPT through CreateReport. IsCacheable, ShareDBLogonInfo and
 * CacheTimeOut return fixed values, and every setter discards what it is given, so these settings
 * cannot be changed at run time. The class stores no state apart from the Site it inherits from
 * Component.
 */
namespace GestGareC_Stampe {
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.Shared;
    using CrystalDecisions.ReportSource;
    using System.ComponentModel;
    using System.Drawing;
    
    
    [ToolboxBitmap(typeof(ExportOptions), "report.bmp")]
    public class CachedClassificaIndividualexSquadreRPT : Component, CrystalDecisions.ReportSource.ICachedReport {
        
        public CachedClassificaIndividualexSquadreRPT() {
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable {
            get {
                return true;
            }
            set {
                // Method intentionally left empty.
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShareDBLogonInfo {
            get {
                return false;
            }
            set {
                // Method intentionally left empty.
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual System.TimeSpan CacheTimeOut {
            get {
                return CachedReportConstants.DEFAULT_TIMEOUT;
            }
            set {
                // Method intentionally left empty.
            }
        }
        
        /// <summary>
        /// Each call builds a separate report and copies this component's Site onto it, so the
        /// report shares the container context this component was sited in.
        /// </summary>
        public virtual ReportDocument CreateReport() {
            ClassificaIndividualexSquadreRPT rpt = new ClassificaIndividualexSquadreRPT();
            rpt.Site = this.Site;
            return rpt;
        }
        
        /// <summary>
        /// Always returns null, so no request-specific cache key is produced here.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request) {
            string key = null;
            return key;
        }
    }
}
