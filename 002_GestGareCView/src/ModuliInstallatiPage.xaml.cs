/*
 * Builds a status table for a fixed list of executables and shows it in the page's grid when the
 * page loads. Page_Loaded supplies name and path pairs, and CreaTabellaVersioni checks each path
 * on disk and reads a version from the file. The resulting DataTable's default view becomes the
 * grid's item source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GestGareC_Controller;
using GestGareC_Model;

namespace GestGareC_View
{
    public partial class ModuliInstallatiPage
        : System.Windows.Controls.Page
    {
        public class Programma
        {
            public string Nome { get; set; }
            public string Percorso { get; set; }
        }

        /// <summary>
        /// Produces one row per input program, in input order. An empty sequence gives a table with
        /// the six columns and no rows.
        /// </summary>
        public static DataTable CreaTabellaVersioni(IEnumerable<Programma> programmi)
        {
            DataTable tabella = new DataTable("Versioni");
            tabella.Columns.Add("Nome", typeof(string));
            tabella.Columns.Add("Percorso", typeof(string));
            tabella.Columns.Add("Presente", typeof(bool));
            tabella.Columns.Add("VersioneFile", typeof(string));
            tabella.Columns.Add("VersioneProdotto", typeof(string));
            tabella.Columns.Add("Errore", typeof(string));

            foreach (var programma in programmi)
            {
                DataRow row = tabella.NewRow();
                row["Nome"] = programma.Nome;
                row["Percorso"] = programma.Percorso;

                try
                {
                    // A null path becomes an empty string, which File.Exists reports as absent, so
                    // that row gets Presente false rather than an error. Paths without %VAR%
                    // tokens, like the ones in Page_Loaded, pass through unchanged.
                    string fullPath = Environment.ExpandEnvironmentVariables(programma.Percorso ?? "");
                    if (File.Exists(fullPath))
                    {
                        row["Presente"] = true;

                        // Prova come assembly .NET, altrimenti come file nativo
                        try
                        {
                            System.Version ver = AssemblyName.GetAssemblyName(fullPath).Version;
                            
                            row["VersioneFile"] = ver?.ToString() ?? "";
                            row["VersioneProdotto"] = ver?.ToString() ?? "";

                        }
                        catch (BadImageFormatException)
                        {
                            // Non è un assembly .NET, tenta Win32
                            row["VersioneFile"] = FileVersionInfo.GetVersionInfo(fullPath).FileVersion ?? "";
                            row["VersioneProdotto"] = FileVersionInfo.GetVersionInfo(fullPath).FileVersion ?? "";
                        }
                    }
                    else
                    {
                        row["Presente"] = false;
                        row["VersioneFile"] = DBNull.Value;
                        row["VersioneProdotto"] = DBNull.Value;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure other than BadImageFormatException lands here, including one
                    // raised while reading the assembly of a file that exists. Presente is
                    // overwritten to false, Errore keeps the message, and the version columns are
                    // left unset, which a new DataRow holds as DBNull.
                    row["Presente"] = false;
                    row["Errore"] = ex.Message;
                }

                tabella.Rows.Add(row);
            }

            return tabella;
        }

        public ModuliInstallatiPage()
        {
            this.InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var programmi = new List<Programma>
    {
        new Programma { Nome = "GestGare25", Percorso = @"C:\GestGare25\GestGareC_Interfaccia.exe" },
        new Programma { Nome = "VS25", Percorso = @"C:\GestGare25\GGVS25.exe" },
        new Programma { Nome = "Live", Percorso = @"C:\GestGare25\GestGare25Live.exe" },
        new Programma { Nome = "Stampe", Percorso = @"C:\GestGare25\Stampe\GestGareC Stampe.exe" }
    };

            DataTable versioni = CreaTabellaVersioni(programmi);

            // Collega al DataGrid
            dgRisultati.ItemsSource = versioni.DefaultView;
        }
    }
}
