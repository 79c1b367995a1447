/*
 * Builds four printed summaries of a competition's enrolments, and fills the Stampe page's day
 * pickers and start-list grids. Each summary handler reads the distinct categories for the current
 * year and competition from MainWindow.glo and turns them into one SUM(CASE ...) column per
 * category. It then runs a WITH ROLLUP query, whose NULL total row is relabelled 'TOTALE
 * GENERALE'. The result is stored as one StampeTestata header plus pipe-separated stamperiga
 * lines, and the header id is passed Base64-encoded to the external print program named in
 * gestgarecstampe.ini. QuotaStringa escapes text placed inside quoted SQL literals, and the
 * start-list handler reads the day chosen in cGiorno, which leggigiorni fills.
 */
using GestGareC_Controller;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Diagnostics;
using System.Data;
using System.Net.Http;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Stampe.xaml
    /// </summary>
    public partial class Stampe : Page
    {
        /// <summary>
        /// Prints enrolment counts with qualifications as rows and categories as columns for the
        /// current year and competition, plus a Totale column and a grand total row. The category
        /// list has to be read before the summary query can be built, because it supplies the pivot
        /// columns.
        /// </summary>
        private void bStampaRiepilogoCatQua_Click(object sender, RoutedEventArgs e)
        {
            string listaColonne = "";
            // Read once here and sent as the last field of the print program's argument.
            string wTipoStampa = MainWindow.glo.tipoStampa;  
            string _query = "";
            // Categories are sorted, so the pivot columns come out in alphabetical order. Blank
            // categories get no column of their own, but the inner query still groups them, so
            // they still count in Totale.
            _query = "select distinct Categoria from gestgaredb.iscrizioni where Categoria <> ''" +
                        " and  Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";
            System.Data.DataTable _categorie = MainWindow._controller.EseguiQuery(_query);
            // With no categories both column lists stay empty, and the query would have a bare
            // comma after Qualifica. So the handler stops here without writing or printing
            // anything.
            if (_categorie.Rows.Count == 0) { return; }
            string listaCategorie = "";
            // Builds two parallel lists, one entry per category. For categories A and B,
            // listaColonne becomes "`Cat A` , `Cat B`", and listaCategorie holds two SUM
            // expressions aliased 'Cat A' and 'Cat B'. The separator is left off after the last
            // item.
            for (int i = 0; i < _categorie.Rows.Count; i++) 
            {
                // Backticks inside a category name are doubled, which is how MySQL escapes them
                // within a backtick-quoted identifier.
                listaColonne = listaColonne + "`Cat " + _categorie.Rows[i][0].ToString().Trim().Replace("`", "``") + "`" + (i == _categorie.Rows.Count - 1 ? "" : " , ");
                // Rows of the matching category add their count and all other rows add 0. A
                // qualification with no entries in a category therefore shows 0 rather than NULL.
                listaCategorie = listaCategorie + "SUM(CASE WHEN Categoria = '" + QuotaStringa(_categorie.Rows[i][0].ToString().Trim()) +
                    "' THEN Conteggio ELSE 0 END) AS 'Cat " + QuotaStringa(_categorie.Rows[i][0].ToString().Trim()) + "' " + (i == _categorie.Rows.Count -1 ? "" : " , "); 
            }

            // This inner query pivots on the categories found for this competition. Qualifica is
            // null-coalesced to an empty string, so the only NULL that remains is the one WITH
            // ROLLUP adds for the grand total row.
            _query = @"
                    SELECT
                        Qualifica,
                        " + listaCategorie + @",
                        SUM(Conteggio) AS Totale
                    FROM
                    (
                        SELECT
                            IFNULL(Qualifica, '') AS Qualifica,
                            Categoria,
                            COUNT(*) AS Conteggio
                        FROM gestgaredb.iscrizioni
                        WHERE Anno = " + MainWindow.glo.anno.ToString().Trim() + @"
                          AND Gara = " + MainWindow.glo.gara.ToString().Trim() + @"
                        GROUP BY Categoria, Qualifica
                    ) AS sottoquery
                    GROUP BY Qualifica WITH ROLLUP
                    ";

            // Wraps the pivot so that the ROLLUP row gets its label and only the chosen columns
            // are selected by their backtick names. The ORDER BY puts a blank qualification first
            // (rank 0), ranks other values 1 and NULL 2, then sorts by name.
            _query = @"
                    SELECT
                        CASE
                            WHEN Qualifica IS NULL THEN 'TOTALE GENERALE'
                            ELSE Qualifica
                        END AS Qualifica,
                        " + listaColonne + @",
                        Totale
                    FROM (
                        " + _query +@"
                    ) x
                    ORDER BY
                        CASE
                            WHEN Qualifica = '' THEN 0
                            WHEN Qualifica IS NULL THEN 2
                            ELSE 1
                        END,
                        Qualifica;";

            // Runs the full pivot. Its column names (Qualifica, one 'Cat ...' per category,
            // Totale) become the header line written below.
            System.Data.DataTable _dt = MainWindow._controller.EseguiQuery(_query);
            // A null result stops the handler before any header row is inserted, so no empty print
            // job is created.
            if (_dt == null) { return; }

            // Creates the print job header; its id links every stamperiga line written below.
            _query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('RIEPILOGO CAT QUA','riepilogocatqua')";

            bool _ris = MainWindow._controller.EseguiQueryGenerica(_query);
            // The job id is taken as the highest id in StampeTestata, so this read has to follow
            // the header insert directly. The same id is reused for every line and in the program
            // argument.
            DataTable _testata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

            // Writes one stamperiga line per result row, numbered from 0. Before the first data
            // row, an extra line of column names is written with number r - 1, which is -1. A
            // three-row result therefore yields lines -1, 0, 1 and 2, and an empty result writes
            // no line at all, not even the names.
            for (int r= 0; r < _dt.Rows.Count; r++)
            {
                string _singolariga = "";
                if (r == 0)
                {
                    // Every line starts with the year and competition labels as shown on the page,
                    // then has one field per column, each followed by '|'.
                    _singolariga = lAnno.Content?.ToString() + "|" + lGara.Content?.ToString() + "|";
                    for (int i = 0; i < _dt.Columns.Count; i++)
                    {
                        // Pipes in names become spaces so that '|' stays an unambiguous field
                        // separator.
                        _singolariga = _singolariga + _dt.Columns[i].ColumnName.Replace('|', ' ').Trim() + "|";
                    }
                    _query = "insert into gestgaredb.stamperiga values (" + _testata.Rows[0][0].ToString().Trim() + " , " + (r - 1).ToString() + ", '" + QuotaStringa(_singolariga) + "')";
                    _ris = MainWindow._controller.EseguiQueryGenerica(_query);
                    _singolariga = "";
                }

                _singolariga = lAnno.Content?.ToString() + "|" + lGara.Content?.ToString() + "|";
                for (int i = 0; i < _dt.Columns.Count; i++)
                {
                    // Values are trimmed, and a DBNull value prints as an empty field.
                    _singolariga = _singolariga + _dt.Rows[r][i].ToString().Trim().Replace('|', ' ') + "|";
                }
                // The whole line is escaped because label text and values end up inside a quoted
                // SQL literal.
                _query = "insert into gestgaredb.stamperiga values (" + _testata.Rows[0][0].ToString().Trim() + " , " + (r).ToString() + ", '" + QuotaStringa(_singolariga) + "')";
                _ris = MainWindow._controller.EseguiQueryGenerica(_query);
            }
                  
            Process _processo = new Process();
            // Path and Logo are read from the Generale section of gestgarecstampe.ini each time
            // the button is pressed.
            string _applicazione = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string _logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            _processo.StartInfo.FileName = _applicazione;
            // The argument joins the job id, a function name, the logo, an empty field and the
            // print type with '|'. For job 57 it starts "57|riepilogocatquaoris|". The function
            // name passed here differs from the TipoFunzione stored in the header.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(_testata.Rows[0][0].ToString().Trim() + "|" + "riepilogocatquaoris" + "|" + _logo + "||" + wTipoStampa);
            // Base64 output has no spaces or quotes, so the whole payload reaches the program as a
            // single argument.
            _processo.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
            // Start does not wait for the program, so the message below appears once it is
            // launched, not when printing ends.
            _processo.Start();
            MessageBox.Show("Elaborazione completata");

        }

        /// <summary>
        /// Same flow as the qualification summary, but each row is a region of the membership card,
        /// with per-category counts and a Totali column.
        /// </summary>
        private void bStampaRiepilogoRegioneTessera_Click(object sender, RoutedEventArgs e)
        {
            string _query = "";
            string wTipoStampa = MainWindow.glo.tipoStampa;
            // Categories come from Anno and Gara, while the summary itself filters on idgara. Both
            // must refer to the same competition for the columns to match the counted data.
            _query = "select distinct Categoria from gestgaredb.iscrizioni where Categoria <> ''" +
                        " and  Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";
            System.Data.DataTable _categorie = MainWindow._controller.EseguiQuery(_query);
            if (_categorie.Rows.Count == 0) { return; }
            string listaCategorie = "";
            for (int i = 0; i < _categorie.Rows.Count; i++)
            {
                listaCategorie = listaCategorie + "SUM(CASE WHEN Categoria = '" + QuotaStringa(_categorie.Rows[i][0].ToString().Trim()) +
                    "' THEN count_per_categoria ELSE 0 END) AS 'Cat " + QuotaStringa(_categorie.Rows[i][0].ToString().Trim()) + "' " + (i == _categorie.Rows.Count - 1 ? "" : " , ");
            }

            // Enrolments are joined to codificaregioni on the region code, so an enrolment whose
            // code has no match there is not counted. The ROLLUP NULL is relabelled in this same
            // SELECT, and the ORDER BY ranks NULL 1 and other regions 0 before sorting by name.
            _query = @"SELECT
            CASE
                WHEN Regione IS NULL THEN 'TOTALE GENERALE'
                ELSE Regione
            END AS Regione,
            " + listaCategorie + @",
            SUM(count_per_categoria) AS Totali
        FROM (
                SELECT
                    a.Codice_Regione_Tessera,
                    a.Categoria,
                    r.regione AS regione,
                    COUNT(*) AS count_per_categoria
                FROM
                    gestgaredb.iscrizioni a,
                    quariza.codificaregioni r
                WHERE
                    a.idgara = " + MainWindow.glo.idgara.ToString() + @" 
                    AND a.Codice_Regione_Tessera = r.codice
                GROUP BY regione, Categoria
            ) AS subquery
        GROUP BY regione WITH ROLLUP
        ORDER BY
            CASE
                WHEN Regione IS NULL THEN 1
                ELSE 0
            END,
            Regione";

            System.Data.DataTable _dt = MainWindow._controller.EseguiQuery(_query);
            if (_dt == null) { return; }

            // TipoFunzione here is 'riepilogoregionetessera', while the program argument below
            // passes 'riepilogoregionetesseraoris'.
            _query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('RIEPILOGO REGIONE TESSERA','riepilogoregionetessera')";

            bool _ris = MainWindow._controller.EseguiQueryGenerica(_query);
            DataTable _testata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

            // Same line layout as the other summaries: column names at -1, then data rows from 0.
            for (int r = 0; r < _dt.Rows.Count; r++)
            {
                string _singolariga = "";
                if (r == 0)
                {
                    _singolariga = lAnno.Content?.ToString() + "|" + lGara.Content?.ToString() + "|";
                    for (int i = 0; i < _dt.Columns.Count; i++)
                    {
                        _singolariga = _singolariga + _dt.Columns[i].ColumnName.Replace('|', ' ').Trim() + "|";
                    }
                    _query = "insert into gestgaredb.stamperiga values (" + _testata.Rows[0][0].ToString().Trim() + " , " + (r - 1).ToString() + ", '" + QuotaStringa(_singolariga) + "')";
                    _ris = MainWindow._controller.EseguiQueryGenerica(_query);
                    _singolariga = "";
                }

                _singolariga = lAnno.Content?.ToString() + "|" + lGara.Content?.ToString() + "|";
                for (int i = 0; i < _dt.Columns.Count; i++)
                {
                    _singolariga = _singolariga + _dt.Rows[r][i].ToString().Trim().Replace('|', ' ') + "|";
                }
                _query = "insert into gestgaredb.stamperiga values (" + _testata.Rows[0][0].ToString().Trim() + " , " + (r).ToString() + ", '" + QuotaStringa(_singolariga) + "')";
                _ris = MainWindow._controller.EseguiQueryGenerica(_query);
            }

            Process _processo = new Process();
            string _applicazione = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string _logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            _processo.StartInfo.FileName = _applicazione;
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(_testata.Rows[0][0].ToString().Trim() + "|" + "riepilogoregionetesseraoris" + "|" + _logo + "||" + wTipoStampa);
            _processo.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
            _processo.Start();
            MessageBox.Show("Elaborazione completata");
        }

        /// <summary>
        /// Counts enrolments per shooting club and category. Each enrolment is linked through its
        /// card number to tiratoritestata and then to societa, so an enrolment without a matching
        /// shooter or club is left out of every count.
        /// </summary>
        private void bStampaPerSocieta_Click(object sender, RoutedEventArgs e)
        {
            string wTipoStampa = MainWindow.glo.tipoStampa;
            string _query = "";
            _query = "select distinct Categoria from gestgaredb.iscrizioni where Categoria <> ''" +
                        " and  Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";
            System.Data.DataTable _categorie = MainWindow._controller.EseguiQuery(_query);
            if (_categorie.Rows.Count == 0) { return; }
            string listaCategorie = "";
            for (int i = 0; i < _categorie.Rows.Count; i++)
            {
                listaCategorie = listaCategorie + "SUM(CASE WHEN Categoria = '" + QuotaStringa(_categorie.Rows[i][0].ToString().Trim()) +
                    "' THEN count_per_categoria ELSE 0 END) AS 'Cat " + QuotaStringa(_categorie.Rows[i][0].ToString().Trim()) + "' " + (i == _categorie.Rows.Count - 1 ? "" : " , ");
            }

            // The ORDER BY tests the grouped ragionesociale column, which is NULL only on the
            // ROLLUP row, so the total row ranks last. Clubs are then sorted by the Società alias.
            _query = "SELECT \r\n            CASE\r\n                WHEN ragionesociale IS NULL THEN 'TOTALE GENERALE'\r\n                ELSE ragionesociale\r\n            END AS Società,\r\n            " + listaCategorie +
                  @",
            SUM(count_per_categoria) AS Totali
        FROM (
            SELECT 
                c.ragionesociale, 
                a.Categoria, 
                COUNT(*) AS count_per_categoria
            FROM 
                gestgaredb.iscrizioni a,
                quariza.tiratoritestata b,
                quariza.societa c
            WHERE 
                a.Anno = " + MainWindow.glo.anno.ToString().Trim() + @"
                AND a.Gara = " + MainWindow.glo.gara.ToString().Trim() + @"
                AND a.Tessera = b.Tessera 
                AND b.Societa = c.codice 
            GROUP BY 
                c.ragionesociale, Categoria
        ) AS subquery
        GROUP BY ragionesociale WITH ROLLUP
        ORDER BY 
            CASE
                WHEN ragionesociale IS NULL THEN 1
                ELSE 0
            END,
            Società";

            System.Data.DataTable _dt = MainWindow._controller.EseguiQuery(_query);
            if (_dt == null) { return; }

            // The C# text puts \' into the SQL, which MySQL reads as a literal apostrophe, so the
            // stored description ends with one. Here TipoFunzione matches the name passed to the
            // print program.
            _query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('RIEPILOGO SOCIETA\\'','riepilogosocietaoris')";

            bool _ris = MainWindow._controller.EseguiQueryGenerica(_query);
            DataTable _testata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

            for (int r = 0; r < _dt.Rows.Count; r++)
            {
                string _singolariga = "";
                if (r == 0)
                {
                    _singolariga = lAnno.Content?.ToString() + "|" + lGara.Content?.ToString() + "|";
                    for (int i = 0; i < _dt.Columns.Count; i++)
                    {
                        _singolariga = _singolariga + _dt.Columns[i].ColumnName.Replace('|', ' ').Trim() + "|";
                    }
                    _query = "insert into gestgaredb.stamperiga values (" + _testata.Rows[0][0].ToString().Trim() + " , " + (r - 1).ToString() + ", '" + QuotaStringa(_singolariga) + "')";
                    _ris = MainWindow._controller.EseguiQueryGenerica(_query);
                    _singolariga = "";
                }

                _singolariga = lAnno.Content?.ToString() + "|" + lGara.Content?.ToString() + "|";
                for (int i = 0; i < _dt.Columns.Count; i++)
                {
                    _singolariga = _singolariga + _dt.Rows[r][i].ToString().Trim().Replace('|', ' ') + "|";
                }
                _query = "insert into gestgaredb.stamperiga values (" + _testata.Rows[0][0].ToString().Trim() + " , " + (r).ToString() + ", '" + QuotaStringa(_singolariga) + "')";
                _ris = MainWindow._controller.EseguiQueryGenerica(_query);
            }

            Process _processo = new Process();
            string _applicazione = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string _logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            _processo.StartInfo.FileName = _applicazione;
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(_testata.Rows[0][0].ToString().Trim() + "|" + "riepilogosocietaoris" + "|" + _logo + "||" + wTipoStampa);
            _processo.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
            _processo.Start();
            MessageBox.Show("Elaborazione completata");

        }

        /// <summary>
        /// Counts enrolments per shooter nationality and category, joining enrolments to
        /// tiratoritestata on the card number. Enrolments without a shooter row are not counted,
        /// and a blank nationality sorts before the named ones.
        /// </summary>
        private void bStampaPerNazionalita_Click(object sender, RoutedEventArgs e)
        {
            string wTipoStampa = MainWindow.glo.tipoStampa;

            string _query = "";
            _query = "select distinct Categoria from gestgaredb.iscrizioni where Categoria <> ''" +
                        " and  Anno = " + MainWindow.glo.anno.ToString().Trim() + " and Gara = " + MainWindow.glo.gara.ToString() + " order by Categoria";
            System.Data.DataTable _categorie = MainWindow._controller.EseguiQuery(_query);
            if (_categorie.Rows.Count == 0) { return; }
            string listaCategorie = "";
            for (int i = 0; i < _categorie.Rows.Count; i++)
            {
                listaCategorie = listaCategorie + "SUM(CASE WHEN Categoria = '" + QuotaStringa(_categorie.Rows[i][0].ToString().Trim()) +
                    "' THEN count_per_categoria ELSE 0 END) AS 'Cat " + QuotaStringa(_categorie.Rows[i][0].ToString().Trim()) + "' " + (i == _categorie.Rows.Count - 1 ? "" : " , ");
            }

            // A NULL nationality is turned into an empty string, so only the ROLLUP total row is
            // labelled 'TOTALE GENERALE'.
            _query = "SELECT \r\n            CASE\r\n                WHEN Nazionalita IS NULL THEN 'TOTALE GENERALE'\r\n                ELSE Nazionalita\r\n            END AS Nazionalita,\r\n            " + listaCategorie +
                  @",
            SUM(count_per_categoria) AS Totali
        FROM (
            SELECT 
                IFNULL(b.Nazionalita, '') AS Nazionalita, 
                a.Categoria, 
                COUNT(*) AS count_per_categoria
            FROM 
                gestgaredb.iscrizioni a,
                quariza.tiratoritestata b 
            WHERE
                a.Anno = " + MainWindow.glo.anno.ToString().Trim() + @"
                AND a.Gara = " + MainWindow.glo.gara.ToString().Trim() + @"
                AND a.Tessera = b.Tessera 
            GROUP BY 
                IFNULL(b.Nazionalita, ''), Categoria
        ) AS subquery
        GROUP BY Nazionalita WITH ROLLUP
        ORDER BY 
            CASE
                WHEN Nazionalita IS NULL THEN 1
                ELSE 0
            END,
            Nazionalita";

            System.Data.DataTable _dt = MainWindow._controller.EseguiQuery(_query);
            if (_dt == null) { return; }

            // The description gets its closing apostrophe through the same \' escape used for the
            // club summary.
            _query = "insert into gestgaredb.StampeTestata (Descrizione,TipoFunzione) values ('PER NAZIONALITA\\'','riepilogopernazionalita')";

            bool _ris = MainWindow._controller.EseguiQueryGenerica(_query);
            DataTable _testata = MainWindow._controller.EseguiQuery("select id from gestgaredb.stampetestata order by id desc limit 0,1;");

            for (int r = 0; r < _dt.Rows.Count; r++)
            {
                string _singolariga = "";
                if (r == 0)
                {
                    _singolariga = lAnno.Content?.ToString() + "|" + lGara.Content?.ToString() + "|";
                    for (int i = 0; i < _dt.Columns.Count; i++)
                    {
                        _singolariga = _singolariga + _dt.Columns[i].ColumnName.Replace('|', ' ').Trim() + "|";
                    }
                    _query = "insert into gestgaredb.stamperiga values (" + _testata.Rows[0][0].ToString().Trim() + " , " + (r - 1).ToString() + ", '" + QuotaStringa(_singolariga) + "')";
                    _ris = MainWindow._controller.EseguiQueryGenerica(_query);
                    _singolariga = "";
                }

                _singolariga = lAnno.Content?.ToString() + "|" + lGara.Content?.ToString() + "|";
                for (int i = 0; i < _dt.Columns.Count; i++)
                {
                    _singolariga = _singolariga + _dt.Rows[r][i].ToString().Trim().Replace('|', ' ') + "|";
                }
                _query = "insert into gestgaredb.stamperiga values (" + _testata.Rows[0][0].ToString().Trim() + " , " + (r).ToString() + ", '" + QuotaStringa(_singolariga) + "')";
                _ris = MainWindow._controller.EseguiQueryGenerica(_query);
            }

            Process _processo = new Process();
            string _applicazione = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Path");
            string _logo = MainWindow._controller.leggi_ini_File("gestgarecstampe.ini", "Generale", "Logo");

            _processo.StartInfo.FileName = _applicazione;
            // The function name passed here adds 'oris' to the TipoFunzione stored in the header.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(_testata.Rows[0][0].ToString().Trim() + "|" + "riepilogopernazionalitaoris" + "|" + _logo + "||" + wTipoStampa);
            _processo.StartInfo.Arguments = System.Convert.ToBase64String(plainTextBytes);
            _processo.Start();
            MessageBox.Show("Elaborazione completata");



        }
        /// <summary>
        /// Escapes a value for a single-quoted MySQL string literal, treating null as empty.
        /// Backslashes are doubled before quotes get their backslash; in the other order, the
        /// backslash added for a quote would be doubled too. Input a'b\c becomes a\'b\\c.
        /// </summary>
        private static string QuotaStringa(string valore)
        {
            return (valore ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Fills the day pickers with each date from the programme's start date to its end date
        /// inclusive, as yyyy-MM-dd text.
        /// </summary>
        private void leggigiorni()
        {
            // Dates are formatted in SQL, so the text that ParseExact reads below always has the
            // same pattern.
            string _query = "select date_format(Data_Inizio, '%Y-%m-%d'), date_format(Data_fine, '%Y-%m-%d') from gestgaredb.programma where Anno =" + MainWindow.glo.anno.ToString() + " and Gara = " + MainWindow.glo.gara.ToString();
            System.Data.DataTable _dt = MainWindow._controller.EseguiQuery(_query);
            // With no programme row, the pickers stay empty and nothing is selected.
            if (_dt.Rows.Count > 0)
            {
                // A NULL date comes back as an empty string, which ParseExact rejects with a
                // FormatException.
                DateTime _dataInizio = DateTime.ParseExact(_dt.Rows[0][0].ToString().Trim(), "yyyy-MM-dd", null);
                DateTime _dataFine = DateTime.ParseExact(_dt.Rows[0][1].ToString().Trim(), "yyyy-MM-dd", null);
                // Counts the days only for cGiornoUfficiali, whose entries read "1 - date", "2 -
                // date" and so on.
                int l = 1;
                // When the end date is before the start date, the loop adds nothing.
                for (DateTime _data = _dataInizio; _data <= _dataFine; _data = _data.AddDays(1))
                {
                    cGiorno.Items.Add(_data.ToString("yyyy-MM-dd"));
                    cGiornoODTSequenza.Items.Add(_data.ToString("yyyy-MM-dd"));
                    cGiornoODT.Items.Add(_data.ToString("yyyy-MM-dd"));
                    cGiornoStatini.Items.Add(_data.ToString("yyyy-MM-dd"));
                    cGiornoUfficiali.Items.Add(l.ToString() + " - " + _data.ToString("yyyy-MM-dd"));
                    l++;
                }

                // Only cGiorno and cGiornoStatini get a default selection; the other pickers start
                // with none selected.
                cGiorno.SelectedIndex = 0;
                cGiornoStatini.SelectedIndex = 0;
            }
        }


        /// <summary>
        /// Fills two grids for the day chosen in cGiorno. One has a row per shooter with a score
        /// per series; the other is a timetable of which team shoots on which physical field at
        /// each start time.
        /// </summary>
        private void bVisualizzaStartList_Click(object sender, RoutedEventArgs e)
        {

            // Only series whose name is all digits are included. Grouping per shooter makes Totale
            // the sum of hits over that day's series.
            string _query = "SELECT b.Squadra, c.Posizione,c.Pettorale, Cognome_Nome, Nazione, DATE_FORMAT(Data_Nascita, '%d/%m/%Y') 'Data di Nascita',\r\n" +
            "group_concat(c.Buoni order by b.Serie SEPARATOR  '|') 'Risultati' ,\r\n" +
            "group_concat(b.Serie order by b.Serie SEPARATOR  '|') 'Serie' ,\r\n" +
            "sum(c.Buoni) 'Totale', a.Progressivo, a.Reiscrizione\r\n" +
            "FROM gestgaredb.iscrizioni a, gestgaredb.batterie b, gestgaredb.batterie_posizione  c\r\n" +
            "where a.anno = " + MainWindow.glo.anno.ToString() + " and a.gara = " + MainWindow.glo.gara.ToString() +
            "\r\n and a.IdGara = b.IdGara and\r\n" +
            "b.ID = c.IdBatteria and   b.Serie REGEXP '^[0-9]+$' and\r\n" +
            "a.Progressivo = c.Progressivo and a.Reiscrizione = c.Reiscrizione and b.Data = '" + QuotaStringa(cGiorno.Text) + "'\r\n" +
            "group by b.Squadra, c.Posizione, c.Pettorale, Cognome_Nome, Nazione, Data_Nascita, a.Progressivo, a.Reiscrizione\r\n" +
            "order by b.Squadra, c.Posizione";

            DataTable _dt = MainWindow._controller.EseguiQuery(_query);
            // The grid has six fixed columns, then Serie 1 to Serie maxserie, then Totale. With
            // maxserie 3, columns 0-5 are fixed, 6-8 are series and 9 is Totale.
            DataTable _dt2 = new DataTable();
            _dt2.Columns.Add("Squadra");
            _dt2.Columns.Add("Posizione");
            _dt2.Columns.Add("Pettorale");
            _dt2.Columns.Add("Tiratore");
            _dt2.Columns.Add("Nazione");
            _dt2.Columns.Add("Dt Nascita");
            for (int k = 1; k <= maxserie; k++)
            {
                _dt2.Columns.Add("Serie " + k.ToString().Trim());
            }
            _dt2.Columns.Add("Totale");
            for (int i = 0; i < _dt.Rows.Count; i++)
            {
                try
                {
                    DataRow _row2 = _dt2.NewRow();
                    // Copies the six fixed fields in query order, with a backslash put before each
                    // apostrophe.
                    for (int c = 0; c < 6; c++)
                    {
                        _row2[c] = _dt.Rows[i][c].ToString().Trim().Replace("'", "\\'");
                    }
                    // Loads every numeric series for this shooter in the competition, not only the
                    // chosen day, keyed by Progressivo and Reiscrizione.
                    _query = "select * from batterie_posizione a, batterie b where a.idbatteria = b.id and b.anno = " + MainWindow.glo.anno.ToString() + " and b.gara = " + MainWindow.glo.gara.ToString() + " and \r\n" +
                              "b.Serie REGEXP '^[0-9]+$' and a.Progressivo = " + _dt.Rows[i]["Progressivo"].ToString().Trim() + " and a.Reiscrizione = " + _dt.Rows[i]["Reiscrizione"].ToString().Trim();
                    DataTable _dtb3 = MainWindow._controller.EseguiQuery(_query);
                    for (int b = 0; b < _dtb3.Rows.Count; b++)
                    {
                        // Series n goes to column 5 + n, so series 1 lands in column 6, "Serie 1",
                        // and an empty score shows 0. A series number above maxserie throws, and
                        // the catch below then drops the whole row.
                        _row2[5 + Convert.ToInt32(_dtb3.Rows[b]["Serie"].ToString().Trim())] = _dtb3.Rows[b]["Buoni"].ToString().Trim() == "" ? "0" : _dtb3.Rows[b]["Buoni"].ToString().Trim();
                    }
                    // Totale comes from the day query, so it sums only that day's series, even
                    // though the series columns may hold scores from other days.
                    _row2[6 + maxserie] = _dt.Rows[i]["Totale"].ToString().Trim();
                    _dt2.Rows.Add(_row2);
                }
                catch (Exception e3)
                {
                    Console.WriteLine(e3.Message);
                }
            }
            dgStartListTiratori.ItemsSource = _dt2.DefaultView;

            // Gives one row per start time. Physical fields and teams are both concatenated in
            // Campo order with '|', so their positions line up after splitting.
            _query = "select Orario, group_concat(CampoFisico order by Campo separator '|') 'Campo' ,\r\n" +
                      "group_concat(Squadra order by Campo separator '|') 'Squadra' \r\n" +
                      "from gestgaredb.batterie where \r\n" +
                      "Anno = " + MainWindow.glo.anno.ToString() + " and Gara =  " + MainWindow.glo.gara.ToString() + " AND DATA = '" + QuotaStringa(cGiorno.Text) + "'\r\n" +
                      "and   Serie REGEXP '^[0-9]+$'\r\n" +
                      "group by Orario\r\n" +
                      "order by Orario";

            System.Data.DataTable _dt3 = MainWindow._controller.EseguiQuery(_query);
            if (_dt3.Rows.Count > 0)
            {
                System.Data.DataTable _dt4 = new System.Data.DataTable();

                // Grid columns are the distinct physical fields used that day in any series, after
                // a leading Campo column that holds the start time.
                _query = "Select CampoFisico from gestgaredb.batterie where anno = " + MainWindow.glo.anno.ToString() + " and gara = " + MainWindow.glo.gara.ToString() + " and Data = '" + QuotaStringa(cGiorno.Text) + "' group by campofisico";
                System.Data.DataTable _dtcampifisici = MainWindow._controller.EseguiQuery(_query);

                string[] _colonnefisiche = _dt3.Rows[0][1].ToString().Trim().Split('|');

                _dt4.Columns.Add("Campo");
                for (int c = 0; c < _dtcampifisici.Rows.Count; c++)
                {
                    _dt4.Columns.Add(_dtcampifisici.Rows[c][0].ToString().Trim());
                }

                for (int i = 0; i < _dt3.Rows.Count; i++)
                {
                    string[] _csquadre = _dt3.Rows[i][2].ToString().Trim().Split('|');
                    string[] _ccampifisici = _dt3.Rows[i][1].ToString().Trim().Split('|');
                    DataRow _dr = _dt4.NewRow();
                    // The first cell holds the start time (Orario), not a field name.
                    _dr[0] = _dt3.Rows[i][0].ToString().Trim();

                    // Each team goes into the column named after the physical field at the same
                    // position in the split lists.
                    for (int k = 0; k < _csquadre.Length; k++)
                    {
                        int _colonna = 0;
                        for (int j = 1; j < _dt4.Columns.Count; j++)
                        {
                            if (_dt4.Columns[j].ColumnName == _ccampifisici[k])
                            {
                                _colonna = j;
                                break;
                            }
                        }
                        _dr[_colonna] = _csquadre[k];
                    }
                    _dt4.Rows.Add(_dr);
                }
                dgStartListCampi.ItemsSource = _dt4.DefaultView;

            }


        }
    }
}
