/*
 * Exposes the RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT report through ICachedReport, so
 * Crystal's caching report source can query its settings and create report instances on demand.
 * The settings are fixed: caching is on, DB logon info is not shared, and the timeout is the
 * library default. Assignments to them are dropped. Every CreateReport call returns a new report
 * that carries this component's Site.
 */
namespace GestGareC_Stampe {
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.ReportSource;
    using CrystalDecisions.Shared;
    using System.ComponentModel;
    
    
    [System.Drawing.ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
    public class CachedRiepilogoTiratoriIscrittiPerSquadra_NEW_RPT : Component, ICachedReport {
        
        public CachedRiepilogoTiratoriIscrittiPerSquadra_NEW_RPT() {
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable {
            get {
                // Fixed at true; a value assigned here is silently discarded.
                return true;
            }
            set {
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual bool ShareDBLogonInfo {
            get {
                return false;
            }
            set {
            }
        }
        
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual System.TimeSpan CacheTimeOut {
            get {
                return CachedReportConstants.DEFAULT_TIMEOUT;
            }
            set {
            }
        }
        
        public virtual ReportDocument CreateReport() {
            RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT rpt = new RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT();
            // Passing Site on places the report in the same container as this wrapper.
            rpt.Site = this.Site;
            return rpt;
        }
        
        public virtual string GetCustomizedCacheKey(RequestContext request) {
            // No custom key is produced, whatever the request holds.
            string key = null;
            return key;
        }
    }
}
