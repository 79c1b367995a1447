/*
 * Exposes the Statino_ISSF_MX_2026_Definitivo.rpt layout as a typed report class for the Crystal
 * Reports engine. The three name properties fix which embedded .rpt is loaded, and the remaining
 * getters index into the loaded definition: seven sections, including one group header and footer
 * pair, and eleven parameters in the same order as the FOSSA report's. Every accessor is
 * positional, so its meaning rests on the order of sections and parameters saved in the .rpt.
 */
using System.ComponentModel;
using System.Drawing.Printing;
using System.Data.OleDb;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports;


namespace GestGareC_Stampe
{
	/// <summary>
	/// Summary description for Statino_ISSF_MX_2026_Definitivo.
	/// </summary>
	public class Statino_ISSF_MX_2026_Definitivo : CrystalDecisions.CrystalReports.Engine.ReportClass
	{
		public Statino_ISSF_MX_2026_Definitivo()
		{
		}

		public override string ResourceName
		{
			get
			{
				// The setter ignores assignments here and in the two properties below, so the
				// resource cannot be switched at run time.
				return "Statino_ISSF_MX_2026_Definitivo.rpt";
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
				// Must equal the manifest name of the embedded .rpt, that is the default namespace
				// plus the file name; a mismatch leaves the engine without a layout to load.
				return "GestGareC_Stampe.Statino_ISSF_MX_2026_Definitivo.rpt";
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
				// The group header takes position 2, which pushes the later sections down compared
				// with the FOSSA layout: here Section3 is index 3 and Section5 is index 6, not 2
				// and 4.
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
				// Group footer at index 4, between Section3 and Section4; adding or removing a
				// group in the .rpt would shift this and every later index.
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
				// Last of seven sections; the getter relies on the .rpt keeping at least seven.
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
				// Parameters are looked up by position rather than by name, so Parameter_Lingua is
				// whichever parameter the .rpt lists first.
				return DataDefinition.ParameterFields[0];
			}
		}

	
		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_DescrizioneGara
		{
			get
			{
				return DataDefinition.ParameterFields[1];
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Specialita
		{
			get
			{
				return DataDefinition.ParameterFields[2];
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_logo1
		{
			get
			{
				return DataDefinition.ParameterFields[3];
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Societa
		{
			get
			{
				return DataDefinition.ParameterFields[4];
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_NumeroPiattelli
		{
			get
			{
				return DataDefinition.ParameterFields[5];
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Federazione
		{
			get
			{
				return DataDefinition.ParameterFields[6];
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Comitato_Nazionale
		{
			get
			{
				return DataDefinition.ParameterFields[7];
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Giorno
		{
			get
			{
				return DataDefinition.ParameterFields[8];
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Inizio
		{
			get
			{
				return DataDefinition.ParameterFields[9];
			}
		}

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_INTESTAZIONEREPORT_NEW_VERSIONrpt_Fine
		{
			get
			{
				// Eleventh and final parameter at index 10; indexes 0 to 10 match the FOSSA class
				// one for one, so code filling parameters through these properties can treat both
				// reports alike as long as both .rpt files keep that order.
				return DataDefinition.ParameterFields[10];
			}
		}

		#endregion
		
	}
}
