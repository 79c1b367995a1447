/*
 * Lets a Crystal Reports report source cache the Statino_ISSF_FOSSA_2026_RPT report: the cache
 * reads the fixed policy properties below and calls CreateReport to build a fresh report whenever
 * it needs one.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using CrystalDecisions.Shared;
using CrystalDecisions.ReportSource;
using CrystalDecisions.CrystalReports.Engine;

namespace GestGareC_Stampe
{
	/// <summary>
	/// Summary description for CachedStatino_ISSF_FOSSA_2026_RPT.
	/// </summary>
	[ToolboxBitmapAttribute(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
	public class CachedStatino_ISSF_FOSSA_2026_RPT : Component, ICachedReport
	{
		public CachedStatino_ISSF_FOSSA_2026_RPT()
		{
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool IsCacheable
		{
			get
			{
				// Fixed at true; the setter below discards any value, so callers cannot turn
				// caching off per instance.
				return true;
			}
			set
			{
				// do nothing
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool ShareDBLogonInfo
		{
			get
			{
				return false;
			}
			set
			{
				// do nothing
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual TimeSpan CacheTimeOut
		{
			get
			{
				return CachedReportConstants.DEFAULT_TIMEOUT;
			}
			set
			{
				// do nothing
			}
		}
        
		public virtual ReportDocument CreateReport()
		{
			Statino_ISSF_FOSSA_2026_RPT rpt = new Statino_ISSF_FOSSA_2026_RPT();
			// Copies this component's Site so the new report is sited in the same container; it is
			// null when this component was never sited.
			rpt.Site = this.Site;
			return rpt;
		}

		public virtual string GetCustomizedCacheKey(RequestContext request)
		{
			string key = null;
			return key; 
		}
	}
	
}
