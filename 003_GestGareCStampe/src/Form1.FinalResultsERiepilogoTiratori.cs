/*
 * Produces competition reports with Crystal Reports: a per-team summary of registered shooters
 * with row and column totals, and a ranked final-results sheet for skeet. Each report method reads
 * encrypted connection settings from an ini file, opens its own MySQL connection and splits the
 * stampetestata Descrizione on '-' to get anno, gara and sometimes gruppo. It then queries the
 * data, reshapes it into DataTables, and binds one table to the main report and a single-row race
 * data table to the first subreport. The report is shown in crptw; when modostampa is "STM" it is
 * also sent to the default printer and the form closes. FinalResults picks the skeet or the
 * generic results method from the race's Specialita, and queryParametrizzata runs every
 * parameterized SELECT that returns a table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Drawing.Printing;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;


namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs a parameterized SELECT on a connection the caller has already opened and returns
        /// the rows in a new DataTable. When nothing matches, the table comes back empty, so
        /// callers that read Rows[0] throw and end up in their own catch block.
        /// </summary>
        private static DataTable queryParametrizzata(string sql, MySqlConnection connection, params MySqlParameter[] parametri)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, connection))
            {
                // Values go to the server as parameters instead of being concatenated into the SQL
                // text.
                cmd.Parameters.AddRange(parametri);
                DataTable dt = new DataTable();
                using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }
                return dt;
            }
        }

        /// <summary>
        /// Builds the team summary. It takes the race from stampetestata, may ask for the report
        /// language, gets the pivot of registrations per team, adds totals, flattens everything
        /// into fixed C1..C21 columns and binds the report.
        /// </summary>
        private void RiepilogoTiratoriIscrittiPerSquadra_NEW()
        {
            // Holds the SQL text of the query being run, so the catch block can log which
            // statement failed. It stays empty if the failure happens before the first query.
            String s = "";

            // The ini reading and decryption sit outside the try, so an error here goes straight
            // to the caller instead of being logged.
            Form1.IniFile iniFile = new Form1.IniFile("GestGareCMySQL.ini");
            string Server = Form1.AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string Utente = Form1.AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = Form1.AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = Form1.AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string enableSSLMode = Form1.AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is added when the decrypted setting is "S" or empty, so a missing
            // value still requires SSL. Any other value leaves SslMode out of the string.
            String StringaDiConnessione = "server=" + Server + ";database=gestgaredb;uid=" + Utente + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" + ((enableSSLMode == "S" || enableSSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                // The using block disposes the connection on every exit, including an exception
                // and the Close() in the print branch.
                using (MySqlConnection connection = new MySqlConnection(StringaDiConnessione))
                {
                    connection.Open();

                    // ottivvo il valore all'interno della dencrizione di statampeTestata e faccio lo split
                    s = "select * from gestgaredb.stampetestata where id = @id";
                    DataTable TestoDescrizioneRPT = queryParametrizzata(s, connection, new MySqlParameter("@id", this.id));
                    // Throws when no stampetestata row matches; the outer catch logs and reports
                    // it.
                    string descrizioneGara = TestoDescrizioneRPT.Rows[0]["Descrizione"].ToString();
                    // A description such as "10 - 7 - Finale" gives partAnno "10" and partGara
                    // "7". Missing parts become empty strings and later simply match no rows.
                    string[] partiDescrizione = descrizioneGara.Split('-');
                    string partAnno = (partiDescrizione.Length > 0) ? partiDescrizione[0].Trim() : "";
                    string partGara = (partiDescrizione.Length > 1) ? partiDescrizione[1].Trim() : "";

                    // verifico se la gara è di tipo internazionale
                    bool sceltaLinguaFatta = false;

                    // Only Tipo_Competizione is needed, to decide whether to offer the language
                    // choice.
                    s = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                    DataTable testPro = queryParametrizzata(s, connection, new MySqlParameter("@anno", partAnno), new MySqlParameter("@gara", partGara));

                    // The dialog can appear only while the language is "it"; any other value
                    // already in LinguaProgramma is kept as it is.
                    if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                    {
                        // No programma row for this anno and gara means the report stays in
                        // Italian.
                        if (testPro.Rows.Count == 0)
                        {
                            LinguaProgramma = "it";
                        }
                        else
                        {
                            // A NULL Tipo_Competizione is treated as a national race.
                            if (testPro.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                            {
                                LinguaProgramma = "it";
                            }
                            else
                            {
                                // Only the trimmed value "I" opens the choice; any other code
                                // keeps Italian.
                                if (testPro.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    // creo una finestra modale per la scelta della lingua
                                    Form finestra = new Form();
                                    finestra.Text = "Scelta della Lingua del report";
                                    finestra.Width = 450;
                                    finestra.Height = 180;
                                    finestra.StartPosition = FormStartPosition.CenterScreen;
                                    finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                    finestra.MaximizeBox = false;
                                    finestra.MinimizeBox = false;

                                    Label Messaggio = new Label();
                                    Messaggio.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                    Messaggio.Font = new Font(Messaggio.Font, FontStyle.Bold);
                                    Messaggio.Left = 20;
                                    Messaggio.Top = 20;
                                    Messaggio.Width = 390;
                                    Messaggio.Height = 50;

                                    finestra.Controls.Add(Messaggio);

                                    Button italiano = new Button();
                                    italiano.Text = "Italiano";
                                    italiano.Font = new Font(italiano.Font, FontStyle.Bold);
                                    italiano.Left = 80;
                                    italiano.Top = 90;
                                    italiano.Width = 120;
                                    italiano.Height = 30;

                                    finestra.Controls.Add(italiano);

                                    Button inglese = new Button();
                                    inglese.Text = "Inglese";
                                    inglese.Font = new Font(inglese.Font, FontStyle.Bold);
                                    inglese.Left = 230;
                                    inglese.Top = 90;
                                    inglese.Width = 120;
                                    inglese.Height = 30;
                                    finestra.Controls.Add(inglese);

                                    // Each button writes the form's LinguaProgramma and closes the
                                    // dialog. Closing it from the title bar leaves the value at
                                    // "it".
                                    italiano.Click += (sender, e) =>
                                    {
                                        LinguaProgramma = "it";
                                        sceltaLinguaFatta = true;
                                        finestra.Close();
                                    };

                                    // Choosing English sets "en", which reaches the report through
                                    // the Lingua parameter.
                                    inglese.Click += (sender, e) =>
                                    {
                                        LinguaProgramma = "en";
                                        sceltaLinguaFatta = true;
                                        finestra.Close();
                                    };

                                    // ShowDialog blocks until the window closes, so the language
                                    // is settled before the report parameter is set.
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it";
                                }
                            }
                        }
                    }

                    // ottengo la pivot per il report
                    GestGareC_Controller.UserController.ConnessioneDB_VS();
                    // Convert.ToInt32 throws a FormatException when anno or gara is not numeric,
                    // and the outer catch handles it. The code expects column 0 of the pivot to
                    // hold the team label and the other columns to hold integer counts.
                    DataTable dtPivot = GestGareC_Controller.UserController.EseguiQueryPivot_VS(
                        Convert.ToInt32(partAnno),
                        Convert.ToInt32(partGara));

                    // aggiungo una nuova colonna chiamata totali per avere i totali di ogni squadra
                    dtPivot.Columns.Add("Totali", typeof(int));

                    // ora costruirò la nuova colonna dei totali somando le colonne iniziando dalla seconda colonna (istruttori) 
                    // fino alla penultima colonna non compresa
                    for (int i = 0; i < dtPivot.Rows.Count; i++)
                    {
                        // Fills Totali for each team row with the sum of its count columns.
                        int total = 0;
                        // Starts at 1 to skip the label column and stops before Count-1 so the new
                        // Totali column is not added to itself. Example: with columns Squadra,
                        // A=3, B=2, Totali the row total is 5.
                        for (int j = 1; j < dtPivot.Columns.Count - 1; j++)
                        {
                            // Every count cell must be non-empty integer text. A DBNull becomes
                            // "", and Convert.ToInt32("") throws a FormatException.
                            total += Convert.ToInt32(dtPivot.Rows[i][j].ToString().Trim());
                        }
                        // Count-1 is the index of Totali, the last column added.
                        dtPivot.Rows[i][dtPivot.Columns.Count - 1] = total;
                    }

                    // aggiungo le totali delle colonne ad eccezzione della colonna dei totali
                    DataRow rigaTotali = dtPivot.NewRow();
                    // The label goes into the first column. The row is only created here and not
                    // yet added, so the loops below sum the team rows alone.
                    rigaTotali[0] = "TOTALI"; // Prima colonna: totale delle righe

                    // Builds the column totals over the same count columns as the row totals,
                    // skipping Totali.
                    for (int j = 1; j < dtPivot.Columns.Count - 1; j++)
                    {
                        int totaleColonna = 0;
                        // Rows.Count still excludes rigaTotali, because it is added only after the
                        // grand total.
                        for (int i = 0; i < dtPivot.Rows.Count; i++)
                        {
                            totaleColonna += Convert.ToInt32(dtPivot.Rows[i][j].ToString().Trim());
                        }
                        // Example: two teams with 3 and 5 in a column give 8.
                        rigaTotali[j] = totaleColonna;
                    }

                    // sommo il totale tutto e lo imposto nell'intersezione tra totali delle colonne e totali delle righe 
                    int totaleFinale = 0;
                    // The grand total adds up the column totals and leaves out the label and
                    // Totali cells. Column totals of 8 and 5 give 13, the same as summing the
                    // Totali column.
                    for (int i = 1; i < rigaTotali.ItemArray.Length - 1; i++)
                    {
                        totaleFinale += Convert.ToInt32(rigaTotali[i]);
                    }

                    // ItemArray.Length equals the column count, so this writes the Totali cell of
                    // the totals row.
                    rigaTotali[rigaTotali.ItemArray.Length - 1] = totaleFinale;

                    // aggiungo la riga dei totali al DataTable
                    dtPivot.Rows.Add(rigaTotali);

                    // ora preparo la tabella con le nuove colonne e senza la riga di testa
                    DataTable dataTableFinale = new DataTable();

                    // Aggiungo le colonne per Anno, Gara, Squadra e le altre
                    dataTableFinale.Columns.Add("Anno");
                    // All columns of dataTableFinale are strings, because the report receives
                    // text.
                    dataTableFinale.Columns.Add("Gara");
                    dataTableFinale.Columns.Add("Squadra");

                    // Aggiungo le altre 21 colonne come colonne con nomi generici
                    for (int i = 1; i <= 21; i++)
                    {
                        // There are always 21 value columns, whatever the width of the pivot.
                        // Pivot columns after index 21 are not carried into the report.
                        dataTableFinale.Columns.Add("C" + i.ToString().Trim()); // Colonne C1, C2, ..., C21
                    }

                    // creo la prima riga di testa
                    DataRow newRow = dataTableFinale.NewRow();
                    // Anno and Gara stay DBNull in this header row.
                    newRow["Squadra"] = dtPivot.Columns[0].ColumnName; // per questa colonna essendaci la descrizione squadra la assegno con il nome colonna dtPivot che è impostato con il nome della colonna descrizione
                                                                       // per le restanti colonne vado o a mettermi in corrispondendenza dei valori numerici o se non ci sono nomi colonna a vuoto
                    for (int i = 1; i <= 21; i++)
                    {
                        // Example: a pivot with 5 columns (label, three counts, Totali) fills
                        // C1..C4 with column names and C5..C21 with "".
                        if (i < dtPivot.Columns.Count)
                        {
                            newRow["C" + i.ToString()] = dtPivot.Columns[i].ColumnName; // copio il nome colonna
                        }
                        else
                        {
                            newRow["C" + i.ToString()] = ""; // Lo riempio come stringa vuota se non ci sono valori
                        }
                    }

                    // aggiungo la riga di testa al dataTableFinale
                    dataTableFinale.Rows.Add(newRow);

                    // Copio le righe di dtPivot in dataTableFinale
                    for (int row = 0; row < dtPivot.Rows.Count; row++)
                    {
                        // Copies every pivot row, the TOTALI row included, with every value
                        // converted to a string.
                        DataRow newRow2 = dataTableFinale.NewRow();
                        newRow2["Anno"] = partAnno; // Copia il valore della colonna Anno
                        newRow2["Gara"] = partGara; // Copia il valore della colonna Gara
                        // For the last row this is the label "TOTALI".
                        newRow2["Squadra"] = dtPivot.Rows[row][0].ToString(); // Copia il valore della colonna Squadra compresa la riga totali

                        // Copia il valore delle altre 21 colonne
                        for (int i = 1; i <= 21; i++)
                        {
                            if (i < dtPivot.Columns.Count)
                            {
                                // Uses the same column mapping as the header row, so each value
                                // lands under its own name.
                                newRow2["C" + i.ToString()] = dtPivot.Rows[row][i].ToString(); // Copia i valori dalle colonne numeriche
                            }
                            else
                            {
                                newRow2["C" + i.ToString()] = ""; // Copia valori vuoti per le colonne mancanti
                            }
                        }

                        // aggiungo la riga di dtPivot al dataTableFinale
                        dataTableFinale.Rows.Add(newRow2);
                    }

                    // crea il documento crystall report temporaneo per proiettarlo subito a video
                    // ottengo il testo selezionato nella textbox allinterno di form1 modale dei dati della gara
                    s = "select * from programma where Anno = @anno and Gara = @gara";
                    // Supplies the race data for the subreport. With no row for this anno and
                    // gara, the Rows[0] reads below throw into the outer catch.
                    DataTable dtProgramma = queryParametrizzata(s, connection, new MySqlParameter("@anno", partAnno), new MySqlParameter("@gara", partGara));

                    // ottengo la specialita
                    s = "select Descrizione from tabspecialita where Codice = @codice";
                    // Looks up the specialty description by the trimmed Specialita code of the
                    // race.
                    DataTable dtSpecialita = queryParametrizzata(s, connection, new MySqlParameter("@codice", dtProgramma.Rows[0]["Specialita"].ToString().Trim()));

                    // si prepara la tabella ddei dati della gara
                    DataTable dtDatiGara = new DataTable();
                    dtDatiGara.Columns.Add("DescrizioneGara");
                    dtDatiGara.Columns.Add("Specialita");
                    dtDatiGara.Columns.Add("NumeroPiattelli");
                    dtDatiGara.Columns.Add("Societa");
                    dtDatiGara.Columns.Add("Inizio");
                    dtDatiGara.Columns.Add("Fine");
                    // Only this report adds LogoI, the logo path for the subreport.
                    dtDatiGara.Columns.Add("LogoI", typeof(string));

                    // creo la riga con i dati
                    DataRow rigaDati = dtDatiGara.NewRow();
                    rigaDati["DescrizioneGara"] = dtProgramma.Rows[0]["Denominazione1"];
                    rigaDati["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                    rigaDati["NumeroPiattelli"] = dtProgramma.Rows[0]["Piattelli_Ind"];

                    // Converti la data usando le impostazioni locali correnti
                    string dataInizio = dtProgramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime dataInizioConvertita;

                    // TryParse uses the current culture, and the output writes the month as its
                    // full name in that culture. An empty or unreadable value gives "".
                    if (DateTime.TryParse(dataInizio, out dataInizioConvertita))
                    {
                        // Se la conversione è riuscita, formatta la data come "dd MMMM yyyy"
                        rigaDati["Inizio"] = dataInizioConvertita.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        // Gestisci l'errore in caso di conversione non riuscita
                        rigaDati["Inizio"] = "";
                    }

                    // Converti la data usando le impostazioni locali correnti
                    string dataFine = dtProgramma.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime dataFineConvertita;

                    // The end date follows the same rule as the start date.
                    if (DateTime.TryParse(dataFine, out dataFineConvertita))
                    {
                        // Se la conversione è riuscita, formatta la data come "dd MMMM yyyy"
                        rigaDati["Fine"] = dataFineConvertita.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        // Gestisci l'errore in caso di conversione non riuscita
                        rigaDati["Fine"] = "";
                    }

                    // Object values are stored in string columns of the race data table.
                    rigaDati["Societa"] = dtProgramma.Rows[0]["Nome_Societa"];

                    // Legge il percorso direttamente
                    string logoPathI = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    // A missing or blank setting is stored as "", so the subreport gets an empty
                    // string instead of DBNull.
                    if (logoPathI == null || logoPathI.Trim() == "")
                    {
                        rigaDati["LogoI"] = "";
                    }
                    else
                    {
                        rigaDati["LogoI"] = logoPathI;
                    }

                    // aggiungo la riga di configurazione gara
                    dtDatiGara.Rows.Add(rigaDati);

                    // The typed report class carries the layout that DataTable1, the first
                    // subreport and the Lingua parameter below must match.
                    RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT report = new RiepilogoTiratoriIscrittiPerSquadra_NEW_RPT();
                    // The source is set, cleared and set again after the data and parameter are
                    // bound, so the viewer shows the report in its bound state.
                    crptw.ReportSource = report;
                    // "DataTable1" must be the name of the table in the report definition, or the
                    // lookup fails.
                    report.Database.Tables["DataTable1"].SetDataSource(dataTableFinale);
                    // Subreports[0] gets the single race data row.
                    report.Subreports[0].SetDataSource(dtDatiGara);
                    // LinguaProgramma holds the value chosen in the dialog, or "it".
                    report.SetParameterValue("Lingua", LinguaProgramma);
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;

                    //CONTROLLO TAMPA E TIPO DI STAMPA
                    if (modostampa == "STM")
                    {
                        // The report has already been shown in the viewer; this branch also prints
                        // it.
                        try
                        {
                            // Picks the installed printer whose settings report IsDefaultPrinter.
                            // First throws when none is default, and the inner catch handles that.
                            report.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // One copy, not collated, and pages 0 to 0, which Crystal Reports
                            // reads as all pages.
                            report.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception errStampa)
                        {
                            MessageBox.Show("Errore durante la stampa: " + errStampa.Message);
                        }
                        // The form closes after a print request even if printing failed. In
                        // preview mode it stays open on the viewer.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the error plus the last SQL text, and the form's anno and
                // gara, with "0" in place of empty values.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                    ex.Message + " " + s,
                    (anno == "") ? "0" : anno,
                    (gara == "") ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Opens a connection only to read the race's Specialita, then hands the whole report to
        /// FinalResultsSkeet or FinalResultsGenerico, each of which opens its own connection.
        /// </summary>
        private void FinalResults()
        {
            // Unlike the report methods, the ini reading is also inside this try.
            try
            {
                // Lettura parametri di connessione
                Form1.IniFile iniFile = new Form1.IniFile("GestGareCMySQL.ini");
                string Server = Form1.AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
                string Utente = Form1.AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
                string Password = Form1.AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
                string Porta = Form1.AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
                string SSLMode = Form1.AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

                string StringaDiConnessione =
                    "server=" + Server +
                    ";database=gestgaredb;uid=" + Utente +
                    ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" +
                    ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "");

                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(StringaDiConnessione))
                {
                    conn.Open();

                    // 1) Ottengo Anno, Gara, Gruppo dalla stampetestata
                    string qDesc = "SELECT Descrizione FROM gestgaredb.stampetestata WHERE id = @id";
                    DataTable stampeTestata = queryParametrizzata(qDesc, conn, new MySqlParameter("@id", id));
                    // Fails on purpose when the row is missing, so the catch falls back to the
                    // generic report.
                    if (stampeTestata.Rows.Count == 0)
                        throw new Exception("Nessun record trovato in stampetestata con id = " + id);

                    string descr = stampeTestata.Rows[0]["Descrizione"].ToString(); // es "2025 - 901 - 1 - qualcosa"
                    string[] parts = descr.Split('-');
                    string pAnno = (parts.Length > 0) ? parts[0].Trim() : "";
                    string pGara = (parts.Length > 1) ? parts[1].Trim() : "";
                    // Group is the third part of the description; with fewer parts it is "".
                    string gruppoCorrente = (parts.Length > 2) ? parts[2].Trim() : "";

                    // 2) leggo la specialità da programma
                    string qSpec = "SELECT Specialita FROM gestgaredb.programma WHERE Anno = @anno AND Gara = @gara";
                    // The reader stays open while the chosen report method runs, because the call
                    // is made inside the reader block.
                    using (MySqlCommand cmdSpec = new MySqlCommand(qSpec, conn))
                    {
                        cmdSpec.Parameters.AddWithValue("@anno", pAnno);
                        cmdSpec.Parameters.AddWithValue("@gara", pGara);
                        using (MySqlDataReader reader = cmdSpec.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                string sp = reader["Specialita"].ToString().Trim();
                                // Trimmed and compared case-insensitively: "sk " or "Sk" also
                                // selects the skeet report.
                                if (sp.Equals("SK", StringComparison.OrdinalIgnoreCase))
                                {
                                    FinalResultsSkeet();
                                }
                                else
                                {
                                    // Any other specialty, including an empty one, uses the
                                    // generic results.
                                    FinalResultsGenerico();
                                }
                            }
                            else
                            {
                                // se non trovo la gara, default
                                FinalResultsGenerico();
                            }
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception e)
            {
                // Any exception in the try ends here, including one from the report method that
                // was called. The generic report is then run once more.
                MessageBox.Show("Errore durante l'elaborazione della stampa");
                FinalResultsGenerico();
            }
        }

        /// <summary>
        /// Builds the skeet results. It reads each shooter's series I, J, K, L, M and the B
        /// shoot-off, gathers them into one row per shooter, spreads each series string into
        /// per-target columns, then sorts by total and shoot-off and numbers the ranks.
        /// </summary>
        private void FinalResultsSkeet()
        {
            String s = "";
            Form1.IniFile iniFile = new Form1.IniFile("GestGareCMySQL.ini");
            string Server = Form1.AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string Utente = Form1.AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string Password = Form1.AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string Porta = Form1.AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string enableSSLMode = Form1.AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            String StringaDiConnessione = "server=" + Server + ";database=gestgaredb;uid=" + Utente + ";port=" + Porta + ";UseCompression=True;Pwd=" + Password + ";" + ((enableSSLMode == "S" || enableSSLMode == "") ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection connection = new MySqlConnection(StringaDiConnessione))
                {
                    connection.Open();

                    // ottengo il testo selezionato nella textbox in combinazione con il numero della descrizione
                    s = "select * from gestgaredb.stampetestata where id = @id";
                    // Throws when no stampetestata row matches; the catch below logs it.
                    DataTable TestoDescrizioneRPT = queryParametrizzata(s, connection, new MySqlParameter("@id", this.id));
                    string descrizioneGara = TestoDescrizioneRPT.Rows[0]["Descrizione"].ToString();
                    string[] partiDescrizione = descrizioneGara.Split('-');
                    string partAnno = (partiDescrizione.Length > 0) ? partiDescrizione[0].Trim() : "";
                    string partGara = (partiDescrizione.Length > 1) ? partiDescrizione[1].Trim() : "";
                    // The group part of the description is written into every output row.
                    string partGruppo = (partiDescrizione.Length > 2) ? partiDescrizione[2].Trim() : "";

                    // ottengo l'insieme delle posizioni delle batterie da riempire nel report generale 

                    s = @"
                             SELECT 
                                   gestgaredb.iscrizioni.Cognome_Nome,
                                   gestgaredb.iscrizioni.Tessera,
                                   gestgaredb.iscrizioni.Categoria,
                                   gestgaredb.iscrizioni.Qualifica,
                                   gestgaredb.iscrizioni.Nazione,
                                   gestgaredb.batterie.Serie,
                                   gestgaredb.batterie_posizione.*
                               FROM 
                                   gestgaredb.batterie_posizione
                               JOIN 
                                    gestgaredb.iscrizioni 
                                 ON gestgaredb.batterie_posizione.Progressivo = gestgaredb.iscrizioni.Progressivo 
                                AND gestgaredb.batterie_posizione.Reiscrizione = gestgaredb.iscrizioni.Reiscrizione
                               JOIN 
                                    gestgaredb.batterie 
                                 ON gestgaredb.batterie_posizione.IDBatteria = gestgaredb.batterie.ID
                              WHERE 
                                    gestgaredb.batterie.Serie IN ('J', 'K', 'L', 'M', 'I','B')
                                AND gestgaredb.batterie.Anno = @anno
                                AND gestgaredb.batterie.Gara = @gara
                                AND gestgaredb.iscrizioni.IdGara = gestgaredb.batterie.IDGara
                           ORDER BY 
                                    gestgaredb.iscrizioni.Cognome_Nome";

                    // Returns one row per shooter and series, ordered by name, with every
                    // batterie_posizione column, including Pettorale, Piattelli1 and Buoni.
                    DataTable dtFinalResults = queryParametrizzata(s, connection, new MySqlParameter("@anno", partAnno), new MySqlParameter("@gara", partGara));

                    // ora costruisco un DataTable finale per la costruzione del report 

                    DataTable dtFinal = new DataTable();
                    // Columns without a type are strings; Total and TotaleFittizzio are int so the
                    // sort is numeric.
                    dtFinal.Columns.Add("Anno");
                    dtFinal.Columns.Add("Gara");
                    dtFinal.Columns.Add("Gruppo");
                    dtFinal.Columns.Add("Rank");
                    dtFinal.Columns.Add("Bib No");
                    dtFinal.Columns.Add("Name");
                    dtFinal.Columns.Add("Nat");

                    // PrimaFase1..PrimaFase20 receive series I, one character per column.
                    for (int i = 1; i < 21; i++)
                    {
                        dtFinal.Columns.Add("PrimaFase" + i.ToString().Trim());
                    }

                    // The next four blocks each create ten columns, for series J, K, L and M.
                    for (int i = 1; i < 11; i++)
                    {
                        dtFinal.Columns.Add("SecondaFase" + i.ToString().Trim());
                    }

                    for (int i = 1; i < 11; i++)
                    {
                        dtFinal.Columns.Add("TerzaFase" + i.ToString().Trim());
                    }

                    for (int i = 1; i < 11; i++)
                    {
                        dtFinal.Columns.Add("QuartaFase" + i.ToString().Trim());
                    }

                    for (int i = 1; i < 11; i++)
                    {
                        dtFinal.Columns.Add("QuintaFase" + i.ToString().Trim());
                    }

                    dtFinal.Columns.Add("Total", typeof(int));
                    dtFinal.Columns.Add("Shoot-Off");
                    // Holds the composite sort key and is set only for shooters with a shoot-off.
                    dtFinal.Columns.Add("TotaleFittizzio", typeof(int));

                    // ora popolo il datatable intermedio prendendo il datatable dell'istruzione di query precedente
                    DataTable dtIntermedio = new DataTable();
                    dtIntermedio.Columns.Add("Rank");
                    dtIntermedio.Columns.Add("Bib No");
                    dtIntermedio.Columns.Add("Tiratore");
                    dtIntermedio.Columns.Add("Naz");
                    dtIntermedio.Columns.Add("SerieI");
                    dtIntermedio.Columns.Add("BuoniI");
                    dtIntermedio.Columns.Add("SerieJ");
                    dtIntermedio.Columns.Add("BuoniJ");
                    dtIntermedio.Columns.Add("Seriek");
                    dtIntermedio.Columns.Add("Buonik");
                    dtIntermedio.Columns.Add("SerieL");
                    dtIntermedio.Columns.Add("BuoniL");
                    dtIntermedio.Columns.Add("SerieM");
                    dtIntermedio.Columns.Add("BuoniM");
                    dtIntermedio.Columns.Add("BuoniB");

                    // creo un dizionario per mappare i righe che verranno aggiornate in base al tiratore
                    Dictionary<string, DataRow> rigaTiratori = new Dictionary<string, DataRow>();

                    // iterare sulle righe di dtFinalResults e popolo la tabella intermedia
                    foreach (DataRow row in dtFinalResults.Rows)
                    {
                        // Because the query is ordered by name, all rows for one shooter arrive
                        // together.
                        string cognomeNome = row["Cognome_Nome"].ToString();

                        // verifica se il tiratore è gia esistente
                        if (!rigaTiratori.ContainsKey(cognomeNome))
                        {
                            DataRow nuovaRiga = dtIntermedio.NewRow();
                            // Bib number and nation come from the first row seen for that shooter.
                            nuovaRiga["Bib No"] = row["Pettorale"].ToString();
                            nuovaRiga["Tiratore"] = cognomeNome;
                            nuovaRiga["Naz"] = row["Nazione"].ToString();
                            dtIntermedio.Rows.Add(nuovaRiga);

                            // salvo la nuove riga in base al tiratore
                            rigaTiratori[cognomeNome] = nuovaRiga;
                        }

                        // aggiornare i dati secondo la "SERIE"

                        DataRow rigaDestinazione = rigaTiratori[cognomeNome];
                        // Trimming and upper-casing lets "k" or " K" match.
                        string serie = row["Serie"].ToString().Trim().ToUpper();
                        // Piattelli1 is the per-target string of the series, and Buoni is its
                        // count of hits.
                        string serieValue = row["Piattelli1"].ToString();
                        string buoniValue = row["Buoni"].ToString();

                        // Each series fills its own pair of columns. A second row with the same
                        // series for a shooter overwrites the first one.
                        if (serie == "I")
                        {
                            rigaDestinazione["SerieI"] = serieValue;
                            rigaDestinazione["BuoniI"] = buoniValue;
                        }
                        else if (serie == "J")
                        {
                            rigaDestinazione["SerieJ"] = serieValue;
                            rigaDestinazione["BuoniJ"] = buoniValue;
                        }
                        else if (serie == "K")
                        {
                            rigaDestinazione["Seriek"] = serieValue;
                            rigaDestinazione["Buonik"] = buoniValue;
                        }
                        else if (serie == "L")
                        {
                            rigaDestinazione["SerieL"] = serieValue;
                            rigaDestinazione["BuoniL"] = buoniValue;
                        }
                        else if (serie == "M")
                        {
                            rigaDestinazione["SerieM"] = serieValue;
                            rigaDestinazione["BuoniM"] = buoniValue;
                        }
                        else if (serie == "B")
                        {
                            // Series B keeps only its count, which becomes the shoot-off.
                            rigaDestinazione["BuoniB"] = buoniValue;
                        }
                    }

                    // ora popolo l DataTable finale con il DataTabe intermedio  per la costruzione del report 
                    foreach (DataRow rigaIntermedia in dtIntermedio.Rows)
                    {
                        // Copies the shooter's identity and common race fields, then spreads each
                        // series into its phase columns.
                        DataRow rigaFinal = dtFinal.NewRow();

                        // Aggiunta dei dati comuni
                        rigaFinal["Anno"] = partAnno;
                        rigaFinal["Gara"] = partGara;
                        rigaFinal["Gruppo"] = partGruppo;
                        rigaFinal["Bib No"] = rigaIntermedia["Bib No"];
                        rigaFinal["Name"] = rigaIntermedia["Tiratore"];
                        rigaFinal["Nat"] = rigaIntermedia["Naz"];

                        // Dividi SerieI in 20 colonne
                        string serieI = rigaIntermedia["SerieI"].ToString();
                        // One character per column: a 25-character series fills PrimaFase1..20 and
                        // drops the rest. A missing series leaves the columns DBNull.
                        for (int i = 0; i < serieI.Length && i < 20; i++)
                        {
                            rigaFinal["PrimaFase" + (i + 1).ToString()] = serieI[i].ToString();
                        }

                        // Dividi SerieJ in 10 colonne
                        string serieJ = rigaIntermedia["SerieJ"].ToString();
                        // Series J goes to SecondaFase, up to 10 characters.
                        for (int i = 0; i < serieJ.Length && i < 10; i++)
                        {
                            rigaFinal["SecondaFase" + (i + 1).ToString()] = serieJ[i].ToString();
                        }

                        // Dividi Seriek in 10 colonne
                        string seriek = rigaIntermedia["Seriek"].ToString();
                        // Series K goes to TerzaFase.
                        for (int i = 0; i < seriek.Length && i < 10; i++)
                        {
                            rigaFinal["TerzaFase" + (i + 1).ToString()] = seriek[i].ToString();
                        }

                        // Dividi SerieL in 10 colonne
                        string serieL = rigaIntermedia["SerieL"].ToString();
                        // Series L goes to QuartaFase.
                        for (int i = 0; i < serieL.Length && i < 10; i++)
                        {
                            rigaFinal["QuartaFase" + (i + 1).ToString()] = serieL[i].ToString();
                        }

                        // Dividi SerieM in 10 colonne
                        string serieM = rigaIntermedia["SerieM"].ToString();
                        // Series M goes to QuintaFase.
                        for (int i = 0; i < serieM.Length && i < 10; i++)
                        {
                            rigaFinal["QuintaFase" + (i + 1).ToString()] = serieM[i].ToString();
                        }

                        // Calcolo il totale
                        int total = 0;
                        int parsedValue;

                        // A missing series is DBNull, which becomes "", so TryParse fails and
                        // nothing is added. Example: 18, 9 and 8 with L and M empty gives 35.
                        // Series B is not counted.
                        if (int.TryParse(rigaIntermedia["BuoniI"]?.ToString(), out parsedValue))
                            total += parsedValue;
                        if (int.TryParse(rigaIntermedia["BuoniJ"]?.ToString(), out parsedValue))
                            total += parsedValue;
                        if (int.TryParse(rigaIntermedia["Buonik"]?.ToString(), out parsedValue))
                            total += parsedValue;
                        if (int.TryParse(rigaIntermedia["BuoniL"]?.ToString(), out parsedValue))
                            total += parsedValue;
                        if (int.TryParse(rigaIntermedia["BuoniM"]?.ToString(), out parsedValue))
                            total += parsedValue;

                        rigaFinal["Total"] = total;

                        // Elaborazione Shoot-Off
                        string valoreB = rigaIntermedia["BuoniB"]?.ToString();
                        // A shoot-off count of 3 is shown as "+3"; without B the cell is "".
                        rigaFinal["Shoot-Off"] = !string.IsNullOrWhiteSpace(valoreB) ? "+" + valoreB : "";

                        // Calcolo TotaleFittizzio
                        if (!string.IsNullOrWhiteSpace(valoreB))
                        {
                            int totalFit = 0;
                            int bInt = 0;

                            int.TryParse(rigaFinal["Total"]?.ToString(), out totalFit);
                            int.TryParse(valoreB, out bInt);

                            rigaFinal["TotaleFittizzio"] = totalFit * 100 + bInt;
                        }

                        // Aggiungi la riga finale
                        dtFinal.Rows.Add(rigaFinal);
                    }


                    // ordinatura del datatable finale per totale e totale fittizzio in ordine decrescente e aggiungere la colonna rank 
                    DataView dataView = dtFinal.DefaultView;
                    // Total decides the order first; TotaleFittizzio only separates equal totals.
                    dataView.Sort = "Total DESC, TotaleFittizzio DESC";
                    // ToTable copies the rows in sorted order, so the numbering below follows the
                    // ranking.
                    dtFinal = dataView.ToTable();

                    // aggioungo il numero della colonna rank 
                    int RN = 1;

                    // Ranks run 1, 2, 3 by position, so tied rows still get different numbers.
                    foreach (DataRow row in dtFinal.Rows)
                    {
                        row["Rank"] = RN.ToString();
                        RN++;
                    }

                    // creo il documento crystall report temporaneo per proiettarlo subito a video

                    // ottengo il testo selezionato nella textbox allinterno di form1 modale dei dati della gara
                    s = "select * from programma where Anno = @anno and Gara = @gara";
                    // Same race data as the team summary, with no logo column; with no programma
                    // row, Rows[0] throws into the catch.
                    DataTable dtProgramma = queryParametrizzata(s, connection, new MySqlParameter("@anno", partAnno), new MySqlParameter("@gara", partGara));

                    // ottengo la specialita
                    s = "select Descrizione from tabspecialita where Codice = @codice";
                    // The specialty description is looked up by the trimmed code.
                    DataTable dtSpecialita = queryParametrizzata(s, connection, new MySqlParameter("@codice", dtProgramma.Rows[0]["Specialita"].ToString().Trim()));

                    // si prepara la tabella ddei dati della gara
                    DataTable dtDatiGara = new DataTable();
                    dtDatiGara.Columns.Add("DescrizioneGara");
                    dtDatiGara.Columns.Add("Specialita");
                    dtDatiGara.Columns.Add("NumeroPiattelli");
                    dtDatiGara.Columns.Add("Societa");
                    dtDatiGara.Columns.Add("Inizio");
                    dtDatiGara.Columns.Add("Fine");

                    // creo la riga con i dati
                    DataRow rigaDati = dtDatiGara.NewRow();
                    rigaDati["DescrizioneGara"] = dtProgramma.Rows[0]["Denominazione1"];
                    rigaDati["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];
                    rigaDati["NumeroPiattelli"] = dtProgramma.Rows[0]["Piattelli_Ind"];

                    // Converti la data usando le impostazioni locali correnti
                    string dataInizio = dtProgramma.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime dataInizioConvertita;

                    // Parsed with the current culture and formatted with the month's full name;
                    // failure gives "".
                    if (DateTime.TryParse(dataInizio, out dataInizioConvertita))
                    {
                        // Se la conversione è riuscita, formatta la data come "dd MMMM yyyy"
                        rigaDati["Inizio"] = dataInizioConvertita.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        // Gestisci l'errore in caso di conversione non riuscita
                        rigaDati["Inizio"] = "";
                    }

                    // Converti la data usando le impostazioni locali correnti
                    string dataFine = dtProgramma.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime dataFineConvertita;

                    // The end date uses the same rule.
                    if (DateTime.TryParse(dataFine, out dataFineConvertita))
                    {
                        // Se la conversione è riuscita, formatta la data come "dd MMMM yyyy"
                        rigaDati["Fine"] = dataFineConvertita.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        // Gestisci l'errore in caso di conversione non riuscita
                        rigaDati["Fine"] = "";
                    }

                    rigaDati["Societa"] = dtProgramma.Rows[0]["Nome_Societa"];

                    // aggiungo la riga di configurazione gara
                    dtDatiGara.Rows.Add(rigaDati);

                    // This report takes no Lingua parameter, unlike the team summary.
                    FinalResultsRPT report = new FinalResultsRPT();
                    crptw.ReportSource = report;
                    // The sorted and ranked table becomes "DataTable1" of the report.
                    report.Database.Tables["DataTable1"].SetDataSource(dtFinal);
                    report.Subreports[0].SetDataSource(dtDatiGara);
                    // Resetting the source after binding makes the viewer show the bound data.
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;

                    //CONTROLLO TAMPA E TIPO DI STAMPA
                    if (modostampa == "STM")
                    {
                        try
                        {
                            // Same default-printer lookup as the team summary; with no default
                            // printer, First throws into the inner catch.
                            report.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            report.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception errStampa)
                        {
                            MessageBox.Show("Errore durante la stampa: " + errStampa.Message);
                        }
                        // The form closes after a print request even when printing failed.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the error with the last SQL text, and anno and gara, using
                // "0" for empty values.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + s, (anno == "") ? "0" : anno, (gara == "") ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
