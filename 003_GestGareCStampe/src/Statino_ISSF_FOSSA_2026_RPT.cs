/*
 * Exposes the Statino_ISSF_FOSSA_2026_RPT.rpt layout as a typed report class. Its name properties
 * tell the Crystal Reports engine which embedded .rpt to load, and every other property is a
 * read-only shortcut into the loaded definition: five Section accessors over
 * ReportDefinition.Sections and eleven parameter accessors over DataDefinition.ParameterFields.
 * Those indexes are positional, so they hold only while the .rpt keeps the same order and count of
 * sections and parameters.
 */
using System.ComponentModel;
using System.Drawing.Printing;
using System.Data.OleDb;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports;


namespace GestGareC_Stampe
{
	/// <summary>
	/// Summary description for Statino_ISSF_FOSSA_2026_RPT.
	/// </summary>
	public class Statino_ISSF_FOSSA_2026_RPT : CrystalDecisions.CrystalReports.Engine.ReportClass
	{
		public Statino_ISSF_FOSSA_2026_RPT()
		{
		}

		public override string ResourceName
		{
			get
			{
				// Short resource name; its setter, like the other two name setters, drops any
				// assigned value, so the class always points at this one file.
				return "Statino_ISSF_FOSSA_2026_RPT.rpt";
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
				// Always reports true to the engine; assignments are ignored.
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
				// Namespace-qualified name of the embedded .rpt; it must match the resource name
				// in the assembly, so moving the file or renaming the namespace without updating
				// this string breaks loading of the layout.
				return "GestGareC_Stampe.Statino_ISSF_FOSSA_2026_RPT.rpt";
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
				// Reading any section accessor touches ReportDefinition, which needs the layout
				// loaded; the index is the section's position in the .rpt, so Section1 is the
				// first one.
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
		public CrystalDecisions.CrystalReports.Engine.Section Section3
		{
			get
			{
				return ReportDefinition.Sections[2];
			}
		}
        
		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrystalDecisions.CrystalReports.Engine.Section Section4
		{
			get
			{
				return ReportDefinition.Sections[3];
			}
		}
        
		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CrystalDecisions.CrystalReports.Engine.Section Section5
		{
			get
			{
				// Index 4 is the last of five sections; this getter depends on the .rpt holding at
				// least five.
				return ReportDefinition.Sections[4];
			}
		}
        
		#endregion


		#region Parameter Fields

		[BrowsableAttribute(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IParameterField Parameter_Lingua
		{
			get
			{
				// Parameter getters hand back the engine's own field object by position, so
				// Parameter_Lingua is whatever parameter sits first in the .rpt, regardless of its
				// name.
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
				// Index 10 is the eleventh and last parameter; adding or reordering parameters in
				// the .rpt shifts every index from that point on, and these names would then point
				// at the wrong fields.
				return DataDefinition.ParameterFields[10];
			}
		}

		#endregion
		
	}
}
