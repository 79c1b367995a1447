// Stand-in for SAP Crystal Reports for .NET (CrystalDecisions.CrystalReports.Engine, .Shared, .ReportSource,
// .Windows.Forms), which no package registry serves. Only the types and members the print viewer calls.
// A report keeps the data tables, sub-report tables and parameters it is given; ExportToDisk writes them as
// plain text to the given path, PrintToPrinter writes the same to the folder spool\<printer> under the
// working folder, and CrystalReportViewer shows the same text (a PDF export holds that text in Courier pages).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    public enum PaperSize { PaperA4 = 9 }
    public enum ExportFormatType { Excel = 4, PortableDocFormat = 5 }
    public interface IParameterField { string Name { get; } object CurrentValue { get; } }
    public class ExportOptions { }
    public class RequestContext { }
}

namespace CrystalDecisions.ReportSource
{
    using CrystalDecisions.CrystalReports.Engine;

    public interface ICachedReport
    {
        bool IsCacheable { get; set; }
        bool ShareDBLogonInfo { get; set; }
        TimeSpan CacheTimeOut { get; set; }
        ReportDocument CreateReport();
        string GetCustomizedCacheKey(RequestContext request);
    }

    public class CachedReportConstants
    {
        public static readonly TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromHours(6);
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class Table
    {
        public string Name;
        public DataTable Dati;
        public void SetDataSource(DataTable dataTable) { Dati = dataTable; }
    }

    /// <summary>Tables by name; a name the report has not seen yet gets a new table.</summary>
    public class Tables : List<Table>
    {
        public Table this[string nome]
        {
            get
            {
                Table t = this.FirstOrDefault(x => x.Name == nome);
                if (t == null) { t = new Table { Name = nome }; Add(t); }
                return t;
            }
        }
    }

    public class Database
    {
        public Tables Tables { get; } = new Tables();
    }

    public class Section { }

    public class Sections : List<Section>
    {
        public new Section this[int i] { get { while (Count <= i) Add(new Section()); return base[i]; } }
    }

    public class ReportDefinition
    {
        public Sections Sections { get; } = new Sections();
    }

    public class ParameterField : IParameterField
    {
        public string Name { get; set; }
        public object CurrentValue { get; set; }
    }

    public class DataDefinition
    {
        public List<IParameterField> ParameterFields { get; } = new List<IParameterField>();
    }

    public class PrintOptions
    {
        public string PrinterName { get; set; } = "";
        public CrystalDecisions.Shared.PaperSize PaperSize { get; set; }
    }

    public class DataSourceConnections
    {
        /// <summary>
        /// Clear does nothing here, whereas in Crystal Reports it removes the report's data source
        /// connections.
        /// </summary>
        public void Clear() { }
    }

    /// <summary>Sub-reports by position; a position not seen yet gets a new sub-report.</summary>
    public class Subreports : List<ReportDocument>
    {
        public new ReportDocument this[int i]
        {
            get { while (Count <= i) Add(new ReportDocument { ResourceName = "Subreport" + Count }); return base[i]; }
        }
    }

    public class ReportDocument : Component
    {
        public virtual string ResourceName { get; set; } = "";
        public Database Database { get; } = new Database();
        public Subreports Subreports { get; } = new Subreports();
        public DataDefinition DataDefinition { get; } = new DataDefinition();
        public ReportDefinition ReportDefinition { get; } = new ReportDefinition();
        public PrintOptions PrintOptions { get; } = new PrintOptions();
        public DataSourceConnections DataSourceConnections { get; } = new DataSourceConnections();

        public void SetDataSource(DataTable dataTable) { Database.Tables[dataTable.TableName].SetDataSource(dataTable); }

        public void SetDataSource(DataSet dataSet)
        {
            foreach (DataTable t in dataSet.Tables) SetDataSource(t);
        }

        public void SetParameterValue(string nome, object valore)
        {
            ParameterField p = DataDefinition.ParameterFields.OfType<ParameterField>().FirstOrDefault(x => x.Name == nome);
            if (p == null) DataDefinition.ParameterFields.Add(new ParameterField { Name = nome, CurrentValue = valore });
            else p.CurrentValue = valore;
        }

        public void ExportToDisk(ExportFormatType formato, string fileName)
        {
            // Both formats write only the plain text from Testo here: a minimal Courier PDF for
            // PDF and UTF-8 text for Excel. Crystal Reports renders the laid-out report in the
            // chosen format.
            if (formato == ExportFormatType.PortableDocFormat) ScriviPdf(fileName, Testo());
            else File.WriteAllText(fileName, Testo(), Encoding.UTF8);
        }

        /// <summary>The text as the plainest PDF: A4 landscape pages of 50 lines in Courier.</summary>
        static void ScriviPdf(string fileName, string testo)
        {
            string[] righe = testo.Replace("\r", "").TrimEnd('\n').Split('\n');
            int nPagine = (righe.Length + 49) / 50;
            List<string> oggetti = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, nPagine).Select(i => (4 + 2 * i) + " 0 R")) + "] /Count " + nPagine + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
            for (int i = 0; i < nPagine; i++)
            {
                string flusso = "BT /F1 7 Tf 20 570 Td 11 TL\n" + string.Concat(righe.Skip(50 * i).Take(50).Select(r =>
                    "(" + r.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\t", "  ") + ") '\n")) + "ET";
                oggetti.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 842 595] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                oggetti.Add("<< /Length " + flusso.Length + " >>\nstream\n" + flusso + "\nendstream");
            }
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> posizioni = new List<int>();
            for (int i = 0; i < oggetti.Count; i++)
            {
                posizioni.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + oggetti[i] + "\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (oggetti.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int p in posizioni) pdf.Append(p.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (oggetti.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            File.WriteAllBytes(fileName, Encoding.GetEncoding(28591).GetBytes(pdf.ToString()));
        }

        /// <summary>
        /// No printer is used here. Collated and the page range are ignored, and the text goes to a
        /// file under spool. Crystal Reports prints the given pages to the printer named in
        /// PrintOptions.
        /// </summary>
        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            Stampa(PrintOptions.PrinterName, nCopies);
        }

        /// <summary>
        /// Only the printer name and copy count are used here. The page settings and reformat flag
        /// are ignored, unlike Crystal Reports, which prints with them.
        /// </summary>
        public void PrintToPrinter(PrinterSettings printerSettings, PageSettings pageSettings, bool reformatReportPageSettings)
        {
            Stampa(printerSettings.PrinterName, printerSettings.Copies);
        }

        void Stampa(string stampante, int copie)
        {
            string cartella = Path.Combine("spool", string.Join("_", (stampante ?? "").Split(Path.GetInvalidFileNameChars())));
            Directory.CreateDirectory(cartella);
            string nome = Path.GetFileNameWithoutExtension(ResourceName) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".txt";
            File.WriteAllText(Path.Combine(cartella, nome), "Copie: " + copie + Environment.NewLine + Testo(), Encoding.UTF8);
        }

        /// <summary>The report as plain text: name, parameters, then each table's columns and rows, then the sub-reports.</summary>
        public string Testo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Report: " + ResourceName);
            foreach (IParameterField p in DataDefinition.ParameterFields) sb.AppendLine(p.Name + " = " + p.CurrentValue);
            foreach (Table t in Database.Tables)
            {
                if (t.Dati == null) continue;
                sb.AppendLine("[" + t.Name + "] " + t.Dati.Rows.Count);
                sb.AppendLine(string.Join("\t", t.Dati.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow r in t.Dati.Rows) sb.AppendLine(string.Join("\t", r.ItemArray));
            }
            foreach (ReportDocument s in Subreports) sb.Append(s.Testo());
            return sb.ToString();
        }
    }

    public class ReportClass : ReportDocument
    {
        public virtual bool NewGenerator { get; set; }
        public virtual string FullResourceName { get; set; }
    }
}

namespace CrystalDecisions.Windows.Forms
{
    using System.Windows.Forms;
    using CrystalDecisions.CrystalReports.Engine;

    /// <summary>Shows the text of the report it is given.</summary>
    public class CrystalReportViewer : UserControl
    {
        readonly TextBox testo = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9) };
        object reportSource;

        public CrystalReportViewer() { Controls.Add(testo); }

        public int ActiveViewIndex { get; set; }

        public object ReportSource
        {
            get { return reportSource; }
            set { reportSource = value; Mostra(); }
        }

        public override string Text { get { return testo.Text; } set { testo.Text = value; } }

        protected override void OnLoad(EventArgs e) { Mostra(); base.OnLoad(e); }

        /// <summary>
        /// This viewer shows only the report's text in a read-only text box, whereas the Crystal
        /// viewer renders the formatted pages.
        /// </summary>
        void Mostra() { testo.Text = (reportSource as ReportDocument)?.Testo() ?? ""; testo.Select(0, 0); }
    }
}
