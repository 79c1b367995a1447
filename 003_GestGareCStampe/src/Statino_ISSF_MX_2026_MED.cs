/*
 * Exposes the Statino_ISSF_MX_2026_MED.rpt layout as a typed report class. Its name properties
 * select the embedded .rpt, seven section getters index ReportDefinition.Sections with the same
 * group header and footer positions as the Definitivo layout, and only one parameter getter is
 * present. Everything rests on the order of sections and parameters in the .rpt.
 */
using System.ComponentModel;
using System.Drawing.Printing;
using System.Data.OleDb;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports;


namespace GestGareC_Stampe
{
	/// <summary>
	/// Summary description for Statino_ISSF_MX_2026_MED.
	/// </summary>
	public class Statino_ISSF_MX_2026_MED : CrystalDecisions.CrystalReports.Engine.ReportClass
	{
		public Statino_ISSF_MX_2026_MED()
		{
		}

		public override string ResourceName
		{
			get
			{
				return "Statino_ISSF_MX_2026_MED.rpt";
			}
			set
			{
				// do nothing
			}
		}

		public override bool NewGenerator
		{
			get
			{
				return true;
			}
			set
			{
				// do nothing
			}
		}

		public override string FullResourceName
		{
			get
			{
				// Namespace-qualified embedded resource name; it has to match the assembly's
				// resource for the layout to load, and the setter discards any change.
				return "GestGareC_Stampe.Statino_ISSF_MX_2026_MED.rpt";
			}
			set
			{
				// do nothing
			}
		}

		#region Section Properties

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrystalDecisions.CrystalReports.Engine.Section Section1
		{
			get
			{
				return ReportDefinition.Sections[0];
			}
		}
        
		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrystalDecisions.CrystalReports.Engine.Section Section2
		{
			get
			{
				return ReportDefinition.Sections[1];
			}
		}
        
		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrystalDecisions.CrystalReports.Engine.Section GroupHeaderSection1
		{
			get
			{
				// The group header sits at index 2, so Section3, Section4 and Section5 are at
				// indexes 3, 5 and 6, with the group footer at 4.
				return ReportDefinition.Sections[2];
			}
		}
        
		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrystalDecisions.CrystalReports.Engine.Section Section3
		{
			get
			{
				return ReportDefinition.Sections[3];
			}
		}
        
		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrystalDecisions.CrystalReports.Engine.Section GroupFooterSection1
		{
			get
			{
				return ReportDefinition.Sections[4];
			}
		}
        
		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrystalDecisions.CrystalReports.Engine.Section Section4
		{
			get
			{
				return ReportDefinition.Sections[5];
			}
		}
        
		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrystalDecisions.CrystalReports.Engine.Section Section5
		{
			get
			{
				return ReportDefinition.Sections[6];
			}
		}
        
		#endregion


		#region Parameter Fields

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_Lingua
		{
			get
			{
				// Only position 0 has a typed property; any further parameters in the .rpt can
				// still be read from DataDefinition.ParameterFields but have no accessor here.
				return DataDefinition.ParameterFields[0];
			}
		}

	
		#endregion
		
	}
}
