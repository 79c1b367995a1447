using GestGareC_Controller;
using System;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data.Odbc;
using GestGareC_Model;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Utilita.xaml
    /// </summary>
    public partial class Utilita : Page
    {
        string anno = "";
        string gara = "";
        string denominazione = "";
        public Utilita()
        {
                     
            InitializeComponent();
        }

        private void bCerca_Click(object sender, RoutedEventArgs e)
        {
            // The selection dialog reports back through the shared GP fields, so they are cleared
            // before it opens and again after being read.
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";
            SelezionaGara scegligara = new SelezionaGara();
            scegligara.ShowDialog();
            tAnno.Text = GP.anno;
            tGara.Text = GP.gara;
            lDenominazione.Content = GP.denominazione;
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";
        }

        /// <summary>
        /// "Esporta vs GestGare": l'esportazione della gara nell'archivio del vecchio GestGare non è nel codice.
        /// </summary>
        private void ribalta()
        {
            MessageBox.Show("Esportazione verso GestGare non disponibile");
        }

        private void bCrea_Click(object sender, RoutedEventArgs e)
        {

            
            switch (cbOperazione.SelectedIndex)
            {
                case 0:
                    lGG.Visibility = Visibility.Visible;
                    tAnno.Visibility = Visibility.Visible;
                    tGara.Visibility = Visibility.Visible;
                    ribalta(); break;
                case 1:
                    lGG.Visibility = Visibility.Hidden;
                    tAnno.Visibility = Visibility.Hidden;
                    tGara.Visibility = Visibility.Hidden;
                    copiagara();

                    break;
                case 2:
                    lGG.Visibility = Visibility.Hidden;
                    tAnno.Visibility = Visibility.Hidden;
                    tGara.Visibility = Visibility.Hidden;
                    lCry.Content = SelezionaFileCry();
                    // An empty file name means nothing was chosen, so no import is run.
                    if (lCry.Content.ToString().Trim() != "")
                    {
                        importagara(lCry.Content.ToString().Trim());

                    }
                    break;

                default:
                    {
                        System.Windows.MessageBox.Show("Selezionare una funzione"); break;
                    }
            }
        }
        private void ScriviTabellaXml(XmlWriter writer, DataTable table, string nomeNodo, int value)
        {
            // An empty or null table writes nothing and also skips the progress-bar increment.
            if (table == null || table.Rows.Count == 0)
                return;

            writer.WriteStartElement(nomeNodo);

            foreach (DataRow row in table.Rows)
            {
                writer.WriteStartElement("Record");

                foreach (DataColumn col in table.Columns)
                {
                    // Null cells produce no child element at all, so a missing element in a Record
                    // means DBNull.
                    if (row[col] == DBNull.Value) continue;


                    // Dates keep only the day part in yyyy-MM-dd; any time component is dropped.
                    string valore =
                        row[col] is DateTime dt
                            ? dt.ToString("yyyy-MM-dd") : System.Convert.ToString(row[col]);

                    writer.WriteElementString(col.ColumnName, valore);
                }

                writer.WriteEndElement(); // Record
            }

            writer.WriteEndElement(); // Nodo finale
            // Pumps pending UI messages so the progress bar can repaint during a long export.
            DoEvents();
            pbAvanzamento.Value = pbAvanzamento.Value + value;
        }
        public static string FormatValue(string value)
        {
            // Empty or whitespace-only input becomes the unquoted SQL keyword NULL, so a blank
            // string is never written as ''.
            if (string.IsNullOrWhiteSpace(value))
                return "NULL";

            // Bool in formato MySQL
            if (bool.TryParse(value, out bool b))
                return b ? "1" : "0";

            // Numerici
            if (decimal.TryParse(
                    value.Replace(",", "."),
                    System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out decimal dec))
                return dec.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Escape MySQL
            value = value.Replace("\\", "\\\\");
            // Backslashes are doubled before quotes, so the backslashes added here are not doubled
            // again.
            value = value.Replace("'", "''");

            return "'" + value + "'";
        }

        


    }
}
