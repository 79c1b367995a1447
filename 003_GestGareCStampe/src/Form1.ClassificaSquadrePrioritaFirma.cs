/*
 * Builds Crystal Reports documents from pipe-delimited rows that another part of the program has
 * stored in gestgaredb.stamperiga under the current print job id. Each method reads encrypted
 * connection settings from an INI file, opens a MySQL connection, and splits each stamperiga row's
 * third column into one row of an in-memory DataTable. It then loads competition details from
 * programma and tabspecialita into a one-row header table for the first subreport, binds both
 * tables to a report class, and shows it in the crptw viewer. Two of the methods ask for the
 * report language when the competition type is "I" and can also print or export according to
 * modostampa. The form fields id, anno, gara, LinguaProgramma and modostampa are shared state:
 * anno and gara are overwritten row by row and are also what the error handler logs.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Reflection;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Linq;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Maps a split text field onto a DataRow cell. A blank value bound for a non-string column
        /// becomes DBNull, because assigning "" to a typed column such as an int column makes the
        /// DataRow conversion throw. For example, column 4 (Posizione, int) with " " gets DBNull,
        /// while column 5 (Tiratore, string) with "" keeps "". Non-blank text that is not a number
        /// in an int column still throws, and the caller's catch handles it.
        /// </summary>
        private static object ValoreCampo(DataRow row, int indice, string valore)
        {
            return row.Table.Columns[indice].DataType != typeof(string) && string.IsNullOrWhiteSpace(valore) ? (object)DBNull.Value : valore;
        }

        /// <summary>
        /// Fills an 18-column table in which Posizione, Serie1 to Serie8 and TotaleQualifica are
        /// typed int, and binds it to ClassificaSquadreOris_FIRMA_RPT. It may ask for the report
        /// language, sets the Lingua parameter, and then shows, prints or exports the report
        /// depending on modostampa. Any exception inside the try block is logged through scrivilog
        /// together with the last SQL text.
        /// </summary>
        private void ClassificaSquadrePrioritaFirma()
        {
            // msg always holds the most recent SQL text, so the catch block can log which query
            // was running when the failure happened.
            string msg = "";
            Form1.IniFile iniFile = new Form1.IniFile("GestGareCMySQL.ini");
            // Each connection setting is stored encrypted in the Generale section of
            // GestGareCMySQL.ini and is decrypted with AES_Decrypt before it is used.
            var _server = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            var _userid = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            var _password = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            var _port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            var idlic = "";
            string _ssl = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SSL is required when SSLMode decrypts to "S" or to an empty string. Any other value
            // leaves SslMode out, so the connector's default applies.
            var mysqlconn = "server=" + _server + ";database=gestgaredb;uid=" + _userid + ";port=" + _port + ";UseCompression=True;Pwd=" + _password + ";" + (_ssl == "S" || _ssl == "" ? "SslMode=Required;" : "");
            try
            {
                // The using block closes the connection on every exit, including when an exception
                // jumps to the outer catch.
                using (MySqlConnection conn = new MySqlConnection(mysqlconn))
                {
                    conn.Open();
                    // long.Parse throws FormatException for a non-numeric id, and the outer catch
                    // logs it. Ordering by Progressivo fixes the order of rows in the report.
                    msg = $@"select * from gestgaredb.stamperiga where id = {long.Parse(id)} order by Progressivo";
                    DataTable report = query(msg, conn);
                    // The column order matters because the loops below write by index: 0 to 7 are
                    // Anno to Cat.Qua, 8 to 15 are Serie1 to Serie8, 16 is TotaleQualifica and 17
                    // is Shoot-Off.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("CategoriaSquadra");
                    dt.Columns.Add("Squadra");
                    dt.Columns.Add("Posizione",typeof(int));
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Pettorale");
                    dt.Columns.Add("Cat.Qua");
                    // i runs from 1 to 8, which gives Serie1 to Serie8 at indexes 8 to 15.
                    for (int i = 1; i < 9; i++)
                    {
                        dt.Columns.Add("Serie" + i.ToString().Trim(), typeof(int));
                    }
                    dt.Columns.Add("TotaleQualifica",typeof(int));
                    dt.Columns.Add("Shoot-Off");
                    // The flag stops the language dialog from reappearing once the user has
                    // clicked a button. Choosing "en" also stops it, because the check below only
                    // runs while LinguaProgramma is "it".
                    bool sceltaLinguaFatta = false;

                    // datiGara is filled only on the first row. If stamperiga returns no rows it
                    // stays empty, so the Rows[0] access at the Specialita query throws and the
                    // outer catch handles it.
                    DataTable datiGara = new DataTable();
                    for (int i = 0; i < report.Rows.Count; i++)
                    {

                        // Column 2 of each stamperiga row holds the fields joined by '|'. Element
                        // 0 is the year and element 1 is the competition number, and both must
                        // parse as long for the queries below.
                        string[] stringhe = report.Rows[i][2].ToString().Trim().Split('|');
                        // These are form fields, not locals. After the loop they hold the last
                        // row's values, which the export file name and the error log use.
                        this.anno = stringhe[0];
                        this.gara = stringhe[1];

                        // Tipo_Competizione is queried for every row, even after the language has
                        // been chosen.
                        msg = $"select Tipo_Competizione from programma where Anno = {long.Parse(anno)} and Gara = {long.Parse(gara)}";
                        DataTable tipoProgramma = query(msg, conn);
                        // Missing programma rows, a NULL type, or any type other than "I" keep
                        // Italian. Only type "I" opens the modal dialog.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            if (tipoProgramma.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (tipoProgramma.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (tipoProgramma.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // The dialog is built in code: a bold label and two
                                        // buttons. Each button sets LinguaProgramma, marks the
                                        // choice as made, and closes the window.
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;


                                        Label lbl = new Label();
                                        lbl.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);

                                        Button btnItaliano = new Button();
                                        btnItaliano.Text = "Italiano";
                                        btnItaliano.Font = new Font(btnItaliano.Font, FontStyle.Bold);
                                        btnItaliano.Left = 80;
                                        btnItaliano.Top = 90;
                                        btnItaliano.Width = 120;
                                        btnItaliano.Height = 30;
                                        finestra.Controls.Add(btnItaliano);

                                        Button btnInglese = new Button();
                                        btnInglese.Text = "Inglese";
                                        btnInglese.Font = new Font(btnInglese.Font, FontStyle.Bold);
                                        btnInglese.Left = 230;
                                        btnInglese.Top = 90;
                                        btnInglese.Width = 120;
                                        btnInglese.Height = 30;
                                        finestra.Controls.Add(btnInglese);

                                        // The lambdas capture the local sceltaLinguaFatta, so
                                        // setting it here changes the value the loop's next check
                                        // reads.
                                        btnItaliano.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btnInglese.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // ShowDialog blocks until the window closes. Closing it
                                        // with the title-bar button leaves LinguaProgramma at "it"
                                        // and the flag false, so a later row of type "I" asks
                                        // again.
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }

                        }
                        
                        // Competition details come only from the first row's year and number.
                        // SerieMax is Piattelli_Ind divided by PiattelliSerie, cast to an integer;
                        // for example, 200 and 25 give 8.
                        if (i == 0)
                        {
                            msg = $"select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = {long.Parse(this.anno)} and Gara = {long.Parse(this.gara)}";
                            datiGara = query(msg, conn);
                        }
                        DataRow row = dt.NewRow();
                        idlic = $"primo for {i.ToString()}";
                        // The first eight fields go into columns 0 to 7. Posizione at index 4 is
                        // int, so ValoreCampo turns a blank position into DBNull. A line with
                        // fewer than 8 fields throws IndexOutOfRangeException.
                        for (int j = 0; j < 8; j++)
                        {
                            row[j] = ValoreCampo(row, j, stringhe[j]);
                        }
                        idlic = $"fine primo for";
                        row[1] = gara;
                        // If SerieMax is NULL, its text is empty and Convert.ToInt32 throws
                        // FormatException.
                        int numeroSerieMax = Convert.ToInt32(datiGara.Rows[0]["SerieMax"].ToString().Trim());
                        // The programma_campi count for the current row's competition overrides
                        // SerieMax when it is larger. For example, SerieMax 5 with 6
                        // programma_campi rows reads 6 series fields, stringhe[8] to stringhe[13].
                        msg = $"SELECT * FROM gestgaredb.programma_campi where idprogramma = (select ID from programma where Anno = {long.Parse(anno)} and Gara = {long.Parse(gara)})";
                        DataTable cpc = query(msg, conn);
                        if (cpc.Rows.Count > numeroSerieMax)
                            numeroSerieMax = cpc.Rows.Count;
                        int ki = 8;
                        // Series values fill columns 8 onward, one per series. The line must
                        // contain at least 8 + numeroSerieMax fields, and the layout has room for
                        // 8 series before TotaleQualifica.
                        for (int j = 0; j < numeroSerieMax; j++)
                        {
                            row[ki] = ValoreCampo(row, ki, stringhe[8 + j]);
                            ki++;
                        }

                        // The fields after the series go to TotaleQualifica and Shoot-Off.
                        // Example: with 5 series and 15 fields, indexes 8 to 12 fill Serie1 to
                        // Serie5, 13 goes to column 16 and 14 goes to column 17. Serie6 to Serie8
                        // stay DBNull.
                        int indiceArray = 8 + numeroSerieMax;
                        int indiceRow = 16;
                        for (int j = indiceArray; j < stringhe.Length; j++)
                        {
                            row[indiceRow] = ValoreCampo(row, indiceRow, stringhe[j]);
                            indiceRow++;
                            // The loop stops after Shoot-Off, so any fields beyond column 17 are
                            // ignored.
                            if (indiceRow > 17)
                            {
                                break;
                            }
                        }
                        dt.Rows.Add(row);
                    }

                    DataTable tabSpecialita;
                    // The specialty code comes from the first row's programma record and is
                    // escaped before being placed inside quotes.
                    msg = $"select Descrizione from tabspecialita where Codice = '{MySqlHelper.EscapeString(datiGara.Rows[0]["Specialita"].ToString().Trim())}'";

                    tabSpecialita = query(msg, conn);

                    ClassificaSquadreOris_FIRMA_RPT classificaReport = new ClassificaSquadreOris_FIRMA_RPT();
                    // "DataTable1" is the table name inside the report definition that receives
                    // the ranking rows.
                    classificaReport.Database.Tables["DataTable1"].SetDataSource(dt);

                    // This header table holds exactly one row, which feeds subreport 0.
                    DataTable dsDatiGara = new DataTable();
                    dsDatiGara.Columns.Add("DescrizioneGara");
                    dsDatiGara.Columns.Add("Specialita");
                    dsDatiGara.Columns.Add("NumeroPiattelli");
                    dsDatiGara.Columns.Add("Societa");
                    dsDatiGara.Columns.Add("Inizio");
                    dsDatiGara.Columns.Add("Fine");
                    dsDatiGara.Columns.Add("LogoI", typeof(string));

                    DataRow rw = dsDatiGara.NewRow();
                    rw["DescrizioneGara"] = datiGara.Rows[0]["Denominazione1"];
                    // If the specialty code has no match in tabspecialita, Rows[0] throws and the
                    // outer catch handles it.
                    rw["Specialita"] = tabSpecialita.Rows[0]["Descrizione"];
                    rw["NumeroPiattelli"] = datiGara.Rows[0]["Piattelli_Ind"];

                    string dataInizio = datiGara.Rows[0]["Data_Inizio"].ToString().Trim();
                    // TryParse and the "dd MMMM yyyy" format both follow the current culture, so
                    // the month name appears in that language. A NULL or unparseable date becomes
                    // an empty string.
                    if (DateTime.TryParse(dataInizio, out var startDate))
                    {
                        rw["Inizio"] = startDate.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rw["Inizio"] = "";
                    }

                    string dataFine = datiGara.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFine, out var endDate))
                    {
                        rw["Fine"] = endDate.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rw["Fine"] = "";
                    }



                    rw["Societa"] = datiGara.Rows[0]["Nome_Societa"];
                    // The header logo path is read from a fixed INI file. A missing or blank entry
                    // is stored as "" rather than null in the string-typed LogoI column.
                    string LogoI = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (LogoI == null || LogoI.Trim() == "")
                    {
                        rw["LogoI"] = "";
                    }
                    else
                    {
                        rw["LogoI"] = LogoI;
                    }
                    dsDatiGara.Rows.Add(rw);

                    // The subreport is addressed by position, so this depends on the header
                    // subreport being first in the report definition.
                    classificaReport.Subreports[0].SetDataSource(dsDatiGara);

                    // The Lingua parameter carries the chosen language ("it" or "en") into the
                    // report.
                    classificaReport.SetParameterValue("Lingua", this.LinguaProgramma);

                    // Clearing ReportSource before assigning it again makes the viewer reload the
                    // report.
                    crptw.ReportSource = null;
                    crptw.ReportSource = classificaReport;

                    // "ANT" and any value not handled below leave the report in the viewer only.
                    // "STM" prints and "EXC" exports to Excel, and both close the form afterwards.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // A new PrinterSettings object reports the system default printer, and
                            // the report is sent there on A4 paper.
                            classificaReport.PrintOptions.PrinterName = new System.Drawing.Printing.PrinterSettings().PrinterName;
                            classificaReport.PrintOptions.PaperSize = PaperSize.PaperA4;
                            // The arguments print one copy, uncollated, with start and end page 0,
                            // which Crystal Reports treats as all pages.
                            classificaReport.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes whether or not printing succeeded.
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        string methodName = MethodBase.GetCurrentMethod().Name;
                        // An example file name is
                        // ClassificaSquadrePrioritaFirma_<anno>_<gara>.xls, using the year and
                        // number from the last row.
                        string _nomefile = methodName + "_" + anno + "_" + gara + ".xls";
                        using (SaveFileDialog sfd = new SaveFileDialog() { Filter = "Excel 97-2003 (*.xls)|*.xls", FileName = _nomefile })
                        {
                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    // ExportFormatType.Excel writes the Excel 97-2003 format that
                                    // matches the dialog filter.
                                    classificaReport.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.Excel, sfd.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }
                        // The form closes even when the user cancels the save dialog.
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The log gets the method name, the exception text plus the last SQL statement,
                // and the year and number, or "0" when they are empty. The user sees only a
                // generic message.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + msg, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        /// <summary>
        /// Parses stamperiga rows with the same field layout as ClassificaSquadrePrioritaFirma, but
        /// every column is untyped text, so values are assigned directly without ValoreCampo. The
        /// series count comes from SerieMax alone. There is no language dialog, logo or print mode:
        /// ClassificaSquadreRPT is only bound to the viewer.
        /// </summary>
        private void ClassificaSquadrePrivata()
        {
            string msg = "";
            Form1.IniFile iniFile = new Form1.IniFile("GestGareCMySQL.ini");
            var _server = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            var _userid = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            var _password = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            var _port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            var idlic = "";
            string _ssl = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // The rule is the same as above: SSL is required when SSLMode is "S" or empty.
            var mysqlconn = "server=" + _server + ";database=gestgaredb;uid=" + _userid + ";port=" + _port + ";UseCompression=True;Pwd=" + _password + ";" + (_ssl == "S" || _ssl == "" ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection conn = new MySqlConnection(mysqlconn))
                {
                    conn.Open();
                    msg = $@"select * from gestgaredb.stamperiga where id = {long.Parse(id)} order by Progressivo";
                    DataTable report = query(msg, conn);
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("CategoriaSquadra");
                    dt.Columns.Add("Squadra");
                    // Here Posizione and the score columns are plain strings, so blank fields are
                    // stored as "" instead of DBNull.
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("Pettorale");
                    dt.Columns.Add("Cat.Qua");
                    for (int i = 1; i < 9; i++)
                    {
                        dt.Columns.Add("Serie" + i.ToString().Trim());
                    }
                    dt.Columns.Add("TotaleQualifica");
                    dt.Columns.Add("Shoot-Off");


                    string soc = "";
                    DataTable datiGara = new DataTable();
                    for (int i = 0; i < report.Rows.Count; i++)
                    {

                        string[] stringhe = report.Rows[i][2].ToString().Trim().Split('|');
                        this.anno = stringhe[0];
                        this.gara = stringhe[1];
                        // As above, competition details are loaded once, from the first row.
                        if (i == 0)
                        {
                            msg = $"select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = {long.Parse(this.anno)} and Gara = {long.Parse(this.gara)}";
                            datiGara = query(msg, conn);
                        }
                        DataRow row = dt.NewRow();
                        idlic = $"primo for {i.ToString()}";
                        // There is no ValoreCampo here: every column is a string, so any field
                        // text is accepted as is.
                        for (int j = 0; j < 8; j++)
                        {
                            row[j] = stringhe[j];
                        }
                        idlic = $"fine primo for";
                        // Unlike the typed version, programma_campi is not consulted, so the
                        // number of series fields read always equals SerieMax.
                        int numeroSerieMax = Convert.ToInt32(datiGara.Rows[0]["SerieMax"].ToString().Trim());
                        int arrayIndex = 8;
                        for (int j = 0; j < numeroSerieMax; j++)
                        {
                            row[arrayIndex] = stringhe[8 + j];
                            arrayIndex++;
                        }
                        // The trailing fields map to TotaleQualifica (16) and Shoot-Off (17), and
                        // the loop stops after column 17.
                        int indiceArray = 8 + numeroSerieMax;
                        int indiceRow = 16;
                        for (int j = indiceArray; j < stringhe.Length; j++)
                        {
                            row[indiceRow] = stringhe[j];
                            indiceRow++;
                            if (indiceRow > 17)
                            {
                                break;
                            }
                        }
                        soc = stringhe[2];
                        dt.Rows.Add(row);
                    }

                    DataTable tabSpecialita;
                    msg = $"select Descrizione from tabspecialita where Codice = '{MySqlHelper.EscapeString(datiGara.Rows[0]["Specialita"].ToString().Trim())}'";

                    tabSpecialita = query(msg, conn);

                    ClassificaSquadreRPT classificaReport = new ClassificaSquadreRPT();
                    // The viewer gets the report before its data is set, and it is reset and
                    // assigned again at the end so that it reloads with the bound data.
                    crptw.ReportSource = classificaReport;
                    classificaReport.Database.Tables["DataTable1"].SetDataSource(dt);

                    // This header table has no LogoI column, unlike the other two methods.
                    DataTable dsDatiGara = new DataTable();
                    dsDatiGara.Columns.Add("DescrizioneGara");
                    dsDatiGara.Columns.Add("Specialita");
                    dsDatiGara.Columns.Add("NumeroPiattelli");
                    dsDatiGara.Columns.Add("Societa");
                    dsDatiGara.Columns.Add("Inizio");
                    dsDatiGara.Columns.Add("Fine");

                    DataRow rw = dsDatiGara.NewRow();
                    rw["DescrizioneGara"] = datiGara.Rows[0]["Denominazione1"];
                    rw["Specialita"] = tabSpecialita.Rows[0]["Descrizione"];
                    rw["NumeroPiattelli"] = datiGara.Rows[0]["Piattelli_Ind"];

                    string dataInizio = datiGara.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(dataInizio, out var startDate))
                    {
                        rw["Inizio"] = startDate.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rw["Inizio"] = "";
                    }

                    string dataFine = datiGara.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFine, out var endDate))
                    {
                        rw["Fine"] = endDate.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rw["Fine"] = "";
                    }

                    rw["Societa"] = datiGara.Rows[0]["Nome_Societa"];
                    dsDatiGara.Rows.Add(rw);

                    // Subreport 0 receives the single header row.
                    classificaReport.Subreports[0].SetDataSource(dsDatiGara);

                    crptw.ReportSource = null;
                    crptw.ReportSource = classificaReport;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the last SQL text and the current year and number,
                // defaulting to "0" when empty.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + msg, anno == "" ? "0" : anno, gara == "" ? "0" : gara);

                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        /// <summary>
        /// Builds a 12-column text table from stamperiga rows and binds it to
        /// RiepilogoIscrittiPerRegioneOrisRPT. The language prompt works as in
        /// ClassificaSquadrePrioritaFirma. Competition details are read after the loop using the
        /// last row's year and number, and the report is then shown or printed according to
        /// modostampa.
        /// </summary>
        private void RiepilogoIscrittiPerRegioneOris()
        {
            string msg = "";
            Form1.IniFile iniFile = new Form1.IniFile("GestGareCMySQL.ini");
            var _server = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            var _userid = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            var _password = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            var _port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            var idlic = "";
            string _ssl = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // The connection string is built exactly as in the other two methods.
            var mysqlconn = "server=" + _server + ";database=gestgaredb;uid=" + _userid + ";port=" + _port + ";UseCompression=True;Pwd=" + _password + ";" + (_ssl == "S" || _ssl == "" ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection conn = new MySqlConnection(mysqlconn))
                {
                    conn.Open();
                    msg = $"select * from gestgaredb.stamperiga where id = {long.Parse(id)} order by Progressivo";
                    DataTable report = query(msg, conn);

                    // The column indexes are 0 Anno, 1 Gara, 2 Regione, 3 Cat. E, 4 to 10 Cat1 to
                    // Cat7, and 11 Totale.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Regione");
                    dt.Columns.Add("Cat. E");
                    dt.Columns.Add("Cat1");
                    dt.Columns.Add("Cat2");
                    dt.Columns.Add("Cat3");
                    dt.Columns.Add("Cat4");
                    dt.Columns.Add("Cat5");
                    dt.Columns.Add("Cat6");
                    dt.Columns.Add("Cat7");
                    dt.Columns.Add("Totale");

                    // As above, this flag keeps the language dialog from reappearing after a
                    // button click.
                    bool sceltaLinguaFatta = false;

                    for (int i = 0; i < report.Rows.Count; i++)
                    {
                        string[] stringhe = report.Rows[i][2].ToString().Trim().Split('|');
                        this.anno = stringhe[0];
                        this.gara = stringhe[1];
                        msg = $"select Tipo_Competizione from programma where Anno = {long.Parse(anno)} and Gara = {long.Parse(gara)}";
                        DataTable tipoProgramma = query(msg, conn);
                        // Only a competition of type "I" opens the dialog. Missing rows, a NULL
                        // type or any other value keep "it".
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            if (tipoProgramma.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (tipoProgramma.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    if (tipoProgramma.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;


                                        Label lbl = new Label();
                                        lbl.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        lbl.Font = new Font(lbl.Font, FontStyle.Bold);
                                        lbl.Left = 20;
                                        lbl.Top = 20;
                                        lbl.Width = 390;
                                        lbl.Height = 50;
                                        finestra.Controls.Add(lbl);

                                        Button btnItaliano = new Button();
                                        btnItaliano.Text = "Italiano";
                                        btnItaliano.Font = new Font(btnItaliano.Font, FontStyle.Bold);
                                        btnItaliano.Left = 80;
                                        btnItaliano.Top = 90;
                                        btnItaliano.Width = 120;
                                        btnItaliano.Height = 30;
                                        finestra.Controls.Add(btnItaliano);

                                        Button btnInglese = new Button();
                                        btnInglese.Text = "Inglese";
                                        btnInglese.Font = new Font(btnInglese.Font, FontStyle.Bold);
                                        btnInglese.Left = 230;
                                        btnInglese.Top = 90;
                                        btnInglese.Width = 120;
                                        btnInglese.Height = 30;
                                        finestra.Controls.Add(btnInglese);

                                        btnItaliano.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btnInglese.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // The dialog is modal. Closing it without a button leaves
                                        // "it" selected, and a later row can ask again.
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }

                        }

                        DataRow row = dt.NewRow();
                        // Every split element except the last is copied. With 13 elements, columns
                        // 0 to 11 are filled and the next loop does nothing. With 8 elements,
                        // columns 0 to 6 are filled, 7 to 9 are set to "", and Cat7 and Totale
                        // stay DBNull. More than 13 elements push the index past 11 and throw.
                        for (int j = 0; j < stringhe.Length - 1; j++)
                        {
                            row[j] = stringhe[j];
                        }
                        // This fills the gap up to Cat6 with empty strings. It starts at the first
                        // column not written by the previous loop.
                        for (int j = stringhe.Length - 1; j < 10; j++)
                        {
                            row[j] = "";
                        }
                        dt.Rows.Add(row);
                    }

                    // The query uses the year and number left by the last row. If there were no
                    // rows, anno and gara keep their earlier values, and long.Parse throws when
                    // they are not numeric.
                    msg = $"select * from programma where Anno = {long.Parse(anno)} and Gara = {long.Parse(gara)}";
                    var datiGara = query(msg, conn);

                    DataTable tabSpecialita;
                    // If programma has no matching row, Rows[0] throws, and the outer catch logs
                    // it together with this SQL text.
                    msg = $"select Descrizione from tabspecialita where Codice = '{MySqlHelper.EscapeString(datiGara.Rows[0]["Specialita"].ToString().Trim())}'";

                    tabSpecialita = query(msg, conn);

                    DataTable dsDatiGara = new DataTable();
                    dsDatiGara.Columns.Add("DescrizioneGara");
                    dsDatiGara.Columns.Add("Specialita");
                    dsDatiGara.Columns.Add("NumeroPiattelli");
                    dsDatiGara.Columns.Add("Societa");
                    dsDatiGara.Columns.Add("Inizio");
                    dsDatiGara.Columns.Add("Fine");
                    dsDatiGara.Columns.Add("LogoI", typeof(string));

                    DataRow rw = dsDatiGara.NewRow();
                    rw["DescrizioneGara"] = datiGara.Rows[0]["Denominazione1"];
                    rw["Specialita"] = tabSpecialita.Rows[0]["Descrizione"];
                    rw["NumeroPiattelli"] = datiGara.Rows[0]["Piattelli_Ind"];

                    // Dates are parsed and formatted with the current culture, and a NULL or
                    // unparseable date becomes "".
                    string dataInizio = datiGara.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(dataInizio, out var startDate))
                    {
                        rw["Inizio"] = startDate.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rw["Inizio"] = "";
                    }

                    string dataFine = datiGara.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFine, out var endDate))
                    {
                        rw["Fine"] = endDate.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        rw["Fine"] = "";
                    }



                    rw["Societa"] = datiGara.Rows[0]["Nome_Societa"];
                    // The same fixed INI entry supplies the logo path, and blank or missing values
                    // become "".
                    string LogoI = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (LogoI == null || LogoI.Trim() == "")
                    {
                        rw["LogoI"] = "";
                    }
                    else
                    {
                        rw["LogoI"] = LogoI;
                    }
                    dsDatiGara.Rows.Add(rw);

                    // The viewer is assigned before the data sources and assigned again after the
                    // null reset, which makes it reload the bound report.
                    RiepilogoIscrittiPerRegioneOrisRPT classificaReport = new RiepilogoIscrittiPerRegioneOrisRPT();
                    crptw.ReportSource = classificaReport;
                    classificaReport.Database.Tables["DataTable1"].SetDataSource(dt);
                    classificaReport.Subreports[0].SetDataSource(dsDatiGara);

                    // The language chosen during the loop, or "it" if there was no prompt, goes
                    // into the Lingua parameter.
                    classificaReport.SetParameterValue("Lingua", this.LinguaProgramma);

                    crptw.ReportSource = null;
                    crptw.ReportSource = classificaReport;

                    // This method has no export branch: any modostampa other than "STM" leaves the
                    // report in the viewer.
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            classificaReport.PrintOptions.PrinterName = new System.Drawing.Printing.PrinterSettings().PrinterName;
                            classificaReport.PrintOptions.PaperSize = PaperSize.PaperA4;
                            // The call prints one copy, uncollated, of all pages on the default
                            // printer on A4 paper. The form then closes even if printing failed.
                            classificaReport.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the method name, the error text with the last SQL
                // statement, and the year and number, or "0" when they are empty.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + msg, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
