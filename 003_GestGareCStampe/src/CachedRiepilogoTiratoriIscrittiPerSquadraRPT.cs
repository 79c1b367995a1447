/*
 * Wraps the RiepilogoTiratoriIscrittiPerSquadraRPT report in a Component that implements Crystal's
 * ICachedReport, so a caching report source can read its cache settings and ask it for new report
 * instances. Each setting comes from a fixed getter, and each setter discards its value.
 * CreateReport builds a separate report on every call and passes it this component's Site.
 */
namespace GestGareC_Stampe {
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.ReportSource;
    using CrystalDecisions.Shared;
    using System.ComponentModel;
    
    
    [System.Drawing.ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
    public class CachedRiepilogoTiratoriIscrittiPerSquadraRPT : Component, ICachedReport {
        
        public CachedRiepilogoTiratoriIscrittiPerSquadraRPT() {
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable {
            get {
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
            RiepilogoTiratoriIscrittiPerSquadraRPT rpt = new RiepilogoTiratoriIscrittiPerSquadraRPT();
            // The new report takes this component's Site, so it joins the same container and
            // services.
            rpt.Site = this.Site;
            return rpt;
        }
        
        public virtual string GetCustomizedCacheKey(RequestContext request) {
            // Returns null for every request, so no customized key is supplied.
            string key = null;
            return key;
        }
    }
}
