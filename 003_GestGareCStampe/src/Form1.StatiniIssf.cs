/*
 * Builds the ISSF Fossa and Skeet score-sheet reports for this form, then shows each one in the
 * crptw viewer or prints it. Every statino method rebuilds the MySQL connection string from
 * encrypted ini entries and opens one connection. It then fills DataTables, binds them to a
 * Crystal Reports object and hands that object to the viewer. Four methods bind rows of empty
 * strings, giving blank sheets. StatinoIssfSkeet26_Completo instead fills rows from apposorteggio
 * and the competition programme, and may ask the user for the report language first. Form state
 * (modostampa, id, anno, gara, LinguaProgramma) steers the methods, and errors go to scrivilog
 * plus a message box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Data;
using System.Media;
using System.Security.Cryptography;
using System.IO.Ports;
using System.Drawing.Printing;
using GestGareC_Controller;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.Shared;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Data.Common;


namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs a parameterized SELECT on a connection the caller has already opened, and returns
        /// every result row in a new DataTable. The caller owns the connection; this helper neither
        /// opens nor closes it. With no parameters, params yields an empty array and AddRange adds
        /// nothing. An empty result gives a table with columns but no rows. SQL or connection
        /// errors are not caught here, so they reach the caller's catch block.
        /// </summary>
        DataTable queryConParametri(string sql, MySqlConnection con, params MySqlParameter[] parametri)
        {
            DataTable risultato = new DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                // Values are bound as parameters rather than concatenated into the SQL, so ids or
                // year strings containing quotes do not change the statement text.
                cmd.Parameters.AddRange(parametri);
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    // Fill leaves an already open connection open, so the caller can keep issuing
                    // queries inside its own using block.
                    da.Fill(risultato);
                }
            }
            return risultato;
        }

        /// <summary>
        /// Binds StatinoISSFFossaRPT to six rows of empty Anno, Gara and S1 values, producing a
        /// blank sheet. It then leaves the report in the viewer, or prints it and closes the form,
        /// depending on modostampa.
        /// </summary>
        void StatinoIssfFossa()
        {
            string queryString = "";
            string connect, inip, iniu, inis, inisslm, inipp;
            // The ini file name is relative, so it is resolved against the process working
            // directory rather than the executable's folder.
            IniFile ini = new IniFile(@"GestGareCMySQL.ini");
            // These decryptions run before the try block. A missing entry or a decryption
            // exception therefore escapes this method instead of reaching scrivilog.
            inip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            iniu = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            inis = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            inipp = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            inisslm = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is appended only when the decrypted SSLMode is "S" or empty. For
            // example, "N" adds no SslMode clause, so the driver's default applies. The database
            // name is fixed to gestgaredb whatever the ini says.
            connect = "server=" + inip + ";database=gestgaredb;uid=" + iniu + ";port=" + inipp + ";UseCompression=True;Pwd=" + inis + ";" + ((inisslm == "S" || inisslm == "") ? "SslMode=Required;" : "");
            try

            {
                // The using block closes the connection on every path, including after
                // this.Close() and after an exception caught below.
                using (MySqlConnection con = new MySqlConnection(connect))
                {
                    con.Open();

                    // The SQL text is kept in queryString so the catch block can append the last
                    // statement attempted to the log message.
                    queryString = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";

                    // id is a form-level field; the parameter carries it as-is into the WHERE
                    // clause.
                    DataTable dataTable = queryConParametri(queryString, con, new MySqlParameter("@id", id));

                    // Columns added by name only default to string type, matching the empty
                    // strings written below.
                    DataTable dataTable1 = new DataTable();

                    dataTable1.Columns.Add("Anno");
                    dataTable1.Columns.Add("Gara");
                    dataTable1.Columns.Add("S1");

                    // Aggiungi righe vuote
                    for (int i = 0; i < 6; i++)
                    {
                        // Each of the six iterations adds one row of empty strings, so the report
                        // receives exactly six rows. Changing the loop bound changes how many rows
                        // it gets.
                        DataRow newRow = dataTable1.NewRow();
                        newRow["Anno"] = "";
                        newRow["Gara"] = "";
                        newRow["S1"] = "";
                        dataTable1.Rows.Add(newRow);
                    }

                    StatinoISSFFossaRPT cr;

                    cr = new StatinoISSFFossaRPT();

                    // The table name must match the one defined inside the report; an unknown name
                    // throws and lands in the outer catch.
                    cr.Database.Tables["DataTable1"].SetDataSource(dataTable1);

                    // Clearing ReportSource before assigning makes the viewer take this new report
                    // object even when a previous report is already displayed.
                    crptw.ReportSource = null;
                    crptw.ReportSource = cr;

                    // With "ANT", or any value other than "STM", nothing more happens and the
                    // report simply stays in the viewer.
                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        // This inner try keeps a printing error from reaching the outer handler,
                        // so it is shown to the user but not logged with scrivilog.
                        try
                        {
                            // Imposta la stampante predefinita come destinazione
                            cr.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Imposta le opzioni per la stampa diretta (A4)
                            cr.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Stampa direttamente senza visualizzare la finestra di dialogo
                            cr.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            // If no installed printer is flagged as default, First throws
                            // InvalidOperationException and execution arrives here. The same
                            // happens for printer driver errors.
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // The form closes after the print attempt whether or not printing
                        // succeeded.
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // Logs the method name, the exception message and the last SQL text. Empty anno or
                // gara values are sent as "0"; for example, anno "" with gara "7" logs "0" and
                // "7".
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.Message + " " + queryString, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                // The user sees only a generic message; details are in the log entry written just
                // above.
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Same flow as StatinoIssfFossa but bound to StatinoISSFSkeetRPT: six blank rows of Anno,
        /// Gara and S1, then view or print according to modostampa.
        /// </summary>
        void StatinoIssfSkeet()
        {
            string queryString = "";
            string connect, inip, iniu, inis, inisslm, inipp;
            // Each method rereads and decrypts the ini on every call, so edits to the connection
            // settings take effect on the next report.
            IniFile ini = new IniFile(@"GestGareCMySQL.ini");
            inip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            iniu = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            inis = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            inipp = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            inisslm = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // Identical rule: an SSLMode of "S" or empty requires SSL, and any other decrypted
            // value leaves the clause out.
            connect = "server=" + inip + ";database=gestgaredb;uid=" + iniu + ";port=" + inipp + ";UseCompression=True;Pwd=" + inis + ";" + ((inisslm == "S" || inisslm == "") ? "SslMode=Required;" : "");
            try

            {
                using (MySqlConnection con = new MySqlConnection(connect))
                {
                    con.Open();

                    queryString = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";

                    // The row query runs inside the try, so a failing id lookup is logged with
                    // this SQL text.
                    DataTable dataTable = queryConParametri(queryString, con, new MySqlParameter("@id", id));

                    DataTable dataTable1 = new DataTable();

                    dataTable1.Columns.Add("Anno");
                    dataTable1.Columns.Add("Gara");
                    dataTable1.Columns.Add("S1");

                    // Aggiungi righe vuote
                    for (int i = 0; i < 6; i++)
                    {
                        // Six rows of empty strings are bound, mirroring the Fossa sheet.
                        DataRow newRow = dataTable1.NewRow();
                        newRow["Anno"] = "";
                        newRow["Gara"] = "";
                        newRow["S1"] = "";
                        dataTable1.Rows.Add(newRow);
                    }

                    StatinoISSFSkeetRPT cr;

                    cr = new StatinoISSFSkeetRPT();

                    // "DataTable1" has to exist in StatinoISSFSkeetRPT; otherwise the outer catch
                    // logs the error.
                    cr.Database.Tables["DataTable1"].SetDataSource(dataTable1);

                    crptw.ReportSource = null;
                    crptw.ReportSource = cr;

                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        // The default printer is found by testing each installed printer name with
                        // IsDefaultPrinter. PrintToPrinter(1, false, 0, 0) prints one uncollated
                        // copy of all pages, on A4.
                        try
                        {
                            // Imposta la stampante predefinita come destinazione
                            cr.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Imposta le opzioni per la stampa diretta (A4)
                            cr.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Stampa direttamente senza visualizzare la finestra di dialogo
                            cr.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // As in the Fossa method, the form closes after the print attempt even
                        // when an error was shown.
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // The logged method name comes from reflection, so it follows the method if it is
                // renamed.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.Message + " " + queryString, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        /// <summary>
        /// Builds the blank Skeet sheet for Statino_ISSF_SKEET_2026_BIANCO_RPT with eight empty
        /// Posizione/Tiratore rows. It also feeds the header logo path to the first subreport and
        /// passes the current LinguaProgramma as the Lingua parameter, then views or prints.
        /// </summary>
        void StatinoIssfSkeet26()
        {
            string queryString = "";
            string connect, inip, iniu, inis, inisslm, inipp;
            IniFile ini = new IniFile(@"GestGareCMySQL.ini");
            inip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            iniu = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            inis = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            inipp = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            inisslm = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // Same connection-string rule as the other methods, including the "S"-or-empty SSL
            // test.
            connect = "server=" + inip + ";database=gestgaredb;uid=" + iniu + ";port=" + inipp + ";UseCompression=True;Pwd=" + inis + ";" + ((inisslm == "S" || inisslm == "") ? "SslMode=Required;" : "");
            try

            {
                using (MySqlConnection con = new MySqlConnection(connect))
                {
                    con.Open();

                    queryString = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";

                    DataTable dataTable = queryConParametri(queryString, con, new MySqlParameter("@id", id));

                    DataTable dataTable1 = new DataTable();

                    // This layout uses Posizione and Tiratore columns instead of S1; the report's
                    // DataTable1 must define the same names.
                    dataTable1.Columns.Add("Anno");
                    dataTable1.Columns.Add("Gara");
                    dataTable1.Columns.Add("Posizione");
                    dataTable1.Columns.Add("Tiratore");

                    // Aggiungi righe vuote
                    for (int i = 0; i < 8; i++)
                    {
                        // Eight rows of empty strings are added here, compared with six in the
                        // older sheets.
                        DataRow newRow = dataTable1.NewRow();
                        newRow["Anno"] = "";
                        newRow["Gara"] = "";
                        newRow["Posizione"] = "";
                        newRow["Tiratore"] = "";
                        dataTable1.Rows.Add(newRow);
                    }

                    Statino_ISSF_SKEET_2026_BIANCO_RPT cr;

                    cr = new Statino_ISSF_SKEET_2026_BIANCO_RPT();

                    cr.Database.Tables["DataTable1"].SetDataSource(dataTable1);

                    // logointestazione
                    DataTable dataim = new DataTable();
                    dataim.Columns.Add("LogoI", typeof(string));
                    DataRow rowim = dataim.NewRow();
                    // The logo path comes from a fixed absolute ini path, not from the relative
                    // connection ini used above.
                    string percorso = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    // A null or blank path becomes an empty string, so the subreport always
                    // receives exactly one row, with either a path or "".
                    if (percorso == null || percorso.Trim() == "")
                    {
                        rowim[0] = "";
                    }
                    else
                    {
                        rowim[0] = percorso;
                    }
                    dataim.Rows.Add(rowim);
                    // Subreports[0] assumes the report has at least one subreport; otherwise the
                    // index throws and the outer catch logs it.
                    cr.Subreports[0].SetDataSource(dataim);

                    // The Lingua parameter takes LinguaProgramma as it stands; this method never
                    // prompts for or changes the language.
                    cr.SetParameterValue("Lingua", LinguaProgramma);

                    crptw.ReportSource = null;
                    // The report is attached only after both data sources and the parameter are
                    // set, so the viewer opens on complete data.
                    crptw.ReportSource = cr;

                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        // Direct printing uses the default printer, A4 paper and one copy of every
                        // page.
                        try
                        {
                            // Imposta la stampante predefinita come destinazione
                            cr.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Imposta le opzioni per la stampa diretta (A4)
                            cr.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Stampa direttamente senza visualizzare la finestra di dialogo
                            cr.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // The form closes after printing, so an "STM" call ends this form's use.
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // Same logging as the other sheets, with empty anno or gara replaced by "0".
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.Message + " " + queryString, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        /// <summary>
        /// Builds the filled Skeet sheet. Each apposorteggio row becomes a report row, with the
        /// shooter field split into name, nation and bib. For an international competition the
        /// method asks once for Italian or English. It then reads the programma record and its
        /// speciality description for a one-row header subreport, sets Lingua, and views or prints.
        /// </summary>
        void StatinoIssfSkeet26_Completo()
        {
            string queryString = "";
            string connect, inip, iniu, inis, inisslm, inipp;
            IniFile ini = new IniFile(@"GestGareCMySQL.ini");
            inip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            iniu = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            inis = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            inipp = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            inisslm = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // The same SSL rule applies: "S" or an empty decrypted SSLMode adds SslMode=Required.
            connect = "server=" + inip + ";database=gestgaredb;uid=" + iniu + ";port=" + inipp + ";UseCompression=True;Pwd=" + inis + ";" + ((inisslm == "S" || inisslm == "") ? "SslMode=Required;" : "");

            try

            {
                using (MySqlConnection con = new MySqlConnection(connect))
                {
                    con.Open();

                    // Every row of apposorteggio is loaded, with no filter on anno or gara, so the
                    // report lists whatever the table currently holds.
                    queryString = "SELECT * FROM gestgaredb.apposorteggio";

                    DataTable dataTable = query(queryString, con);

                    DataTable dataTable1 = new DataTable();

                    dataTable1.Columns.Add("Anno");
                    dataTable1.Columns.Add("Gara");
                    dataTable1.Columns.Add("Squadra");
                    dataTable1.Columns.Add("Posizione");
                    dataTable1.Columns.Add("Tiratore");
                    dataTable1.Columns.Add("Descrizione");
                    dataTable1.Columns.Add("Campo");
                    dataTable1.Columns.Add("Nazione");
                    dataTable1.Columns.Add("Bib");

                    // Local flag shared with the dialog button handlers below; once a button is
                    // clicked, later rows skip the prompt.
                    bool sceltaLinguaFatta = false;

                    // One output row is produced per source row, in the order the query returns
                    // them.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        DataRow newRow = dataTable1.NewRow();
                        newRow["Anno"] = row["Anno"];
                        newRow["Gara"] = row["Gara"];
                        // Source columns are renamed for the report: NSorteggio feeds Squadra, Pos
                        // feeds Posizione, Tessera feeds Descrizione and Cat feeds Campo.
                        newRow["Squadra"] = row["NSorteggio"];
                        newRow["Posizione"] = row["Pos"];
                        newRow["Descrizione"] = row["Tessera"];
                        newRow["Campo"] = row["Cat"];

                        // Tiratore packs up to three values separated by '|'. For example,
                        // "NAME|NAT|12" gives Tiratore "NAME", Nazione "NAT" and Bib "12", while
                        // "NAME" alone leaves Nazione and Bib empty.
                        string input = row["Tiratore"].ToString();
                        // Dividi la stringa input in base al carattere '|'
                        string[] parts = input.Split('|');

                        // Imposta i valori nei campi
                        newRow["Tiratore"] = parts[0];

                        // Split always returns at least one element, so parts[0] is safe, but
                        // later parts must be checked by length.
                        if (parts.Length > 1)
                        {
                            newRow["Nazione"] = parts[1];
                        }
                        else
                        {
                            newRow["Nazione"] = "";
                        }

                        // Any segments after the third are ignored.
                        if (parts.Length > 2)
                        {
                            newRow["Bib"] = parts[2];
                        }
                        else
                        {
                            newRow["Bib"] = "";
                        }

                        newRow["Descrizione"] = row["Tessera"];
                        newRow["Campo"] = row["Cat"];

                        // The competition type lookup depends only on anno and gara, not on the
                        // current row, so every iteration gets the same answer.
                        queryString = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        DataTable dataTable2 = queryConParametri(queryString, con, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                        // The prompt is considered only while the language is "it" and no button
                        // has been clicked. If LinguaProgramma is already "en", or the user picked
                        // English on an earlier row, later rows skip the whole block.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            // A missing programma record or a NULL Tipo_Competizione keeps
                            // Italian.
                            if (dataTable2.Rows.Count == 0)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                if (dataTable2.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it";
                                }
                                else
                                {
                                    // Only a trimmed value of exactly "I" triggers the prompt; any
                                    // other code keeps Italian.
                                    if (dataTable2.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // scelta lingua
                                        Form finestra = new Form();
                                        // A modal dialog built in code, centred on screen, with a
                                        // fixed border and no minimize or maximize buttons.
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        Label etichetta = new Label();
                                        etichetta.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        etichetta.Font = new Font(etichetta.Font, FontStyle.Bold);
                                        etichetta.Left = 20;
                                        etichetta.Top = 20;
                                        etichetta.Width = 390;
                                        etichetta.Height = 50;
                                        finestra.Controls.Add(etichetta);

                                        // The Italian and English buttons sit side by side below
                                        // the question label.
                                        Button bottoneItaliano = new Button();
                                        bottoneItaliano.Text = "Italiano";
                                        bottoneItaliano.Font = new Font(bottoneItaliano.Font, FontStyle.Bold);
                                        bottoneItaliano.Left = 80;
                                        bottoneItaliano.Top = 90;
                                        bottoneItaliano.Width = 120;
                                        bottoneItaliano.Height = 30;
                                        finestra.Controls.Add(bottoneItaliano);

                                        Button bottoneInglese = new Button();
                                        bottoneInglese.Text = "Inglese";
                                        bottoneInglese.Font = new Font(bottoneInglese.Font, FontStyle.Bold);
                                        bottoneInglese.Left = 230;
                                        bottoneInglese.Top = 90;
                                        bottoneInglese.Width = 120;
                                        bottoneInglese.Height = 30;
                                        finestra.Controls.Add(bottoneInglese);

                                        // personalizza i click
                                        bottoneItaliano.Click += (sender, e) =>
                                        {
                                            // The handlers write to LinguaProgramma and to the
                                            // captured local flag, then close the dialog, which
                                            // ends ShowDialog.
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        bottoneInglese.Click += (sender, e) =>
                                        {
                                            // Choosing English sets "en", which also makes the
                                            // outer test fail for all later rows.
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // ShowDialog blocks until the window closes. Closing it
                                        // from the title bar leaves the flag false and the
                                        // language "it", so the next row shows the prompt again.
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }

                        // The row is added after the language check, so a dialog shown for this
                        // row does not change its values.
                        dataTable1.Rows.Add(newRow);
                    }

                    // The programma record supplies the header subreport; only its first row is
                    // read below.
                    queryString = "select * from programma where Anno = @anno and Gara = @gara";

                    DataTable dataTable3 = queryConParametri(queryString, con, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    queryString = "select Descrizione from tabspecialita where Codice = @codice";

                    // If programma has no row for anno and gara, Rows[0] throws here and the error
                    // is logged with this query text. The Specialita code is trimmed before the
                    // tabspecialita lookup.
                    DataTable dataTable4 = queryConParametri(queryString, con, new MySqlParameter("@codice", dataTable3.Rows[0]["Specialita"].ToString().Trim()));

                    // One-row table for the header subreport: competition name, speciality, target
                    // count, club, start and end dates, and logo path.
                    DataTable dataTable5 = new DataTable();

                    dataTable5.Columns.Add("DescrizioneGara");
                    dataTable5.Columns.Add("Specialita");
                    dataTable5.Columns.Add("NumeroPiattelli");
                    dataTable5.Columns.Add("Societa");
                    dataTable5.Columns.Add("Inizio");
                    dataTable5.Columns.Add("Fine");
                    // logointestazione
                    dataTable5.Columns.Add("LogoI", typeof(string));
                    DataRow row5 = dataTable5.NewRow();
                    string percoso2;

                    row5["DescrizioneGara"] = dataTable3.Rows[0]["Denominazione1"];
                    // A Specialita code with no tabspecialita match makes this Rows[0] throw, and
                    // the outer catch handles it.
                    row5["Specialita"] = dataTable4.Rows[0]["Descrizione"];
                    row5["NumeroPiattelli"] = dataTable3.Rows[0]["Piattelli_Ind"];
                    // The database value is turned into text and parsed back with the current
                    // culture. A NULL becomes "", which fails TryParse and leaves Inizio empty.
                    string dataInizio = dataTable3.Rows[0]["Data_Inizio"].ToString().Trim();
                    if (DateTime.TryParse(dataInizio, out DateTime dataInizioConvertita))
                    {
                        // "dd MMMM yyyy" writes a two-digit day, the full month name in the
                        // current culture and a four-digit year.
                        row5["Inizio"] = dataInizioConvertita.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row5["Inizio"] = "";
                    }
                    string dataFine = dataTable3.Rows[0]["Data_Fine"].ToString().Trim();
                    // Data_Fine follows the same rule: parsed text is reformatted, and an
                    // unparsable or NULL value gives an empty Fine.
                    if (DateTime.TryParse(dataFine, out DateTime dataFineConvertita))
                    {
                        row5["Fine"] = dataFineConvertita.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        row5["Fine"] = "";
                    }

                    row5["Societa"] = dataTable3.Rows[0]["Nome_Societa"];
                    // logointestazione
                    percoso2 = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    // A null or blank logo path becomes "", so LogoI is always a string.
                    if (percoso2 == null || percoso2.Trim() == "")
                    {
                        row5["LogoI"] = "";
                    }
                    else
                    {
                        row5["LogoI"] = percoso2;
                    }
                    dataTable5.Rows.Add(row5);

                    Statino_ISSF_SKEET_2026_RPT cr;

                    cr = new Statino_ISSF_SKEET_2026_RPT();

                    // The report is attached here and attached again below. The second,
                    // null-then-assign binding runs after the data sources and Lingua parameter
                    // are set.
                    crptw.ReportSource = cr;

                    // DataTable1 receives the shooter rows and the first subreport receives the
                    // header row; these two bindings must match the report's table layout.
                    cr.Database.Tables["DataTable1"].SetDataSource(dataTable1);
                    cr.Subreports[0].SetDataSource(dataTable5);

                    // Lingua reflects any choice made in the loop. Because LinguaProgramma is a
                    // form field, that choice also carries over to later reports on this form.
                    cr.SetParameterValue("Lingua", LinguaProgramma);

                    crptw.ReportSource = null;
                    crptw.ReportSource = cr;

                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        // Printing follows the same default-printer, A4, one-copy path as the
                        // other sheets.
                        try
                        {
                            // Imposta la stampante predefinita come destinazione
                            cr.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Imposta le opzioni per la stampa diretta (A4)
                            cr.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Stampa direttamente senza visualizzare la finestra di dialogo
                            cr.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // The form closes after the print attempt regardless of the outcome.
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // Because queryString is reassigned through the method, the log shows the last
                // statement attempted, which helps locate a missing programma or tabspecialita
                // row.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.Message + " " + queryString, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
        /// <summary>
        /// Blank Fossa sheet with the same structure as StatinoIssfSkeet26: eight empty
        /// Posizione/Tiratore rows, a logo subreport and the Lingua parameter, bound to
        /// Statino_ISSF_FOSSA_2026_BIANCO_RPT.
        /// </summary>
        void StatinoIssfFossa26()
        {
            string queryString = "";
            string connect, inip, iniu, inis, inisslm, inipp;
            IniFile ini = new IniFile(@"GestGareCMySQL.ini");
            inip = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            iniu = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            inis = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            inipp = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            inisslm = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // Connection settings come from the relative ini and the same SSL rule.
            connect = "server=" + inip + ";database=gestgaredb;uid=" + iniu + ";port=" + inipp + ";UseCompression=True;Pwd=" + inis + ";" + ((inisslm == "S" || inisslm == "") ? "SslMode=Required;" : "");
            try

            {
                using (MySqlConnection con = new MySqlConnection(connect))
                {
                    con.Open();

                    queryString = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";

                    DataTable dataTable = queryConParametri(queryString, con, new MySqlParameter("@id", id));

                    DataTable dataTable1 = new DataTable();

                    dataTable1.Columns.Add("Anno");
                    dataTable1.Columns.Add("Gara");
                    dataTable1.Columns.Add("Posizione");
                    dataTable1.Columns.Add("Tiratore");

                    // Aggiungi righe vuote
                    for (int i = 0; i < 8; i++)
                    {
                        DataRow newRow = dataTable1.NewRow();
                        newRow["Anno"] = "";
                        newRow["Gara"] = "";
                        newRow["Posizione"] = "";
                        newRow["Tiratore"] = "";
                        dataTable1.Rows.Add(newRow);
                    }

                    Statino_ISSF_FOSSA_2026_BIANCO_RPT cr;

                    cr = new Statino_ISSF_FOSSA_2026_BIANCO_RPT();

                    cr.Database.Tables["DataTable1"].SetDataSource(dataTable1);


                    // logointestazione
                    DataTable dataim = new DataTable();
                    dataim.Columns.Add("LogoI", typeof(string));
                    DataRow rowim = dataim.NewRow();
                    // The logo path is read from the fixed absolute ini; a blank value is stored
                    // as "".
                    string percorso = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (percorso == null || percorso.Trim() == "")
                    {
                        rowim[0] = "";
                    }
                    else
                    {
                        rowim[0] = percorso;
                    }
                    dataim.Rows.Add(rowim);
                    // The first subreport takes the one-row logo table; a report without
                    // subreports would throw at index 0.
                    cr.Subreports[0].SetDataSource(dataim);


                    // The current LinguaProgramma is passed unchanged; this sheet has no language
                    // prompt.
                    cr.SetParameterValue("Lingua", LinguaProgramma);

                    crptw.ReportSource = null;
                    crptw.ReportSource = cr;

                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // Imposta la stampante predefinita come destinazione
                            cr.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // Imposta le opzioni per la stampa diretta (A4)
                            cr.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Stampa direttamente senza visualizzare la finestra di dialogo
                            cr.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // After an "STM" print attempt the form closes, even when the print error
                        // message was shown.
                        this.Close();
                    }
                }
            }
            catch (Exception err)
            {
                // Errors from the connection, query or report binding are logged with anno and
                // gara, each defaulting to "0" when empty.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, err.Message + " " + queryString, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
