/*
 * Builds four Crystal Reports printouts and hands each one to the crptw viewer. Each method reads
 * the MySQL settings from an INI file, decrypts them with AES_Decrypt and opens one connection. It
 * then reads the rows tied to the member id, reshapes them into an untyped DataTable bound as
 * "DataTable1", and sets the report parameters. Three methods read pipe-delimited records from
 * stamperiga, and GestPremiLista reads a header from stampetestata and queries the receipts
 * itself. In three of them the shared LinguaProgramma member sets the report language: when it is
 * "it" and the competition type is "I", a modal dialog lets the user switch to English, and that
 * choice stays on the form for later calls.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1

    {
        /// <summary>
        /// Prints the prize receipt list for one competition. It reads the header row for id, takes
        /// the year and competition number from its Descrizione, loads the receipts with their
        /// payment status and may ask for the report language. It then binds GestPremiListaPremiRPT
        /// with the competition name, club and logo. Any exception, including a missing header or
        /// programma row, ends in a generic message box.
        /// </summary>
        private void GestPremiLista()
        {
            string sqlact;

            // Every connection setting is stored encrypted in section Generale of
            // GestGareCMySQL.ini and is decrypted before use. The same block repeats in each
            // method, so a change to the settings format has to be made in all four places.
            IniFile myIni = new IniFile("GestGareCMySQL.ini");
            string srv0 = AES_Decrypt(myIni.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string us0 = AES_Decrypt(myIni.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd0 = AES_Decrypt(myIni.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string por0 = AES_Decrypt(myIni.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(myIni.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is added when the decrypted SSLMode is "S" or empty; any other
            // value leaves the key out, so the connector's own default applies. The database is
            // fixed to gestgaredb, and the receipt query reaches the gestpremi schema by qualified
            // name on the same server.
            string conn0 = "server=" + srv0 + ";database=gestgaredb;uid=" + us0 + ";port=" + por0 + ";UseCompression=True;Pwd=" + pwd0 + ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "");
            try
            {
                // The using block closes the connection whenever the method leaves it, including
                // when an exception jumps to the catch below.
                using (var conn = new MySqlConnection(conn0))
                {
                    conn.Open();
                    // A null id becomes an empty string, and the value is escaped because it is
                    // pasted inside a quoted SQL literal. The header must return at least one row,
                    // since Rows[0] is read next without a count check; a missing row throws into
                    // the catch.
                    sqlact = "select * from gestgaredb.stampetestata where id = '" + MySqlHelper.EscapeString(id ?? "") + "'";


                    DataTable dt = query(sqlact, conn);



                    string wgara = "";
                    string wAnno = "";
                    string wGara = "";
                    // Descrizione is read as year and competition joined by a hyphen: "5 - 12"
                    // splits into wAnno "5" and wGara "12". Text without a hyphen gives wGara "",
                    // and any parts after a second hyphen are ignored. An empty Descrizione leaves
                    // both values empty, which drops the competition filter from the receipt
                    // query.
                    if (dt.Rows[0]["Descrizione"].ToString() != "")
                    {
                        wgara = dt.Rows[0]["Descrizione"].ToString();
                        string[] words = wgara.Split('-');
                        wAnno = words.Length != 0 ? words[0].Trim() : "";
                        wGara = words.Length > 1 ? words[1].Trim() : "";
                    }

                    // Each receipt in ricevutepremi is joined to iscrizioni on Gara, Progressivo
                    // and Reiscrizione, and only receipts whose AnnoGara equals Anno are kept.
                    // DataPagamento comes from a correlated subquery over gestpremi movimenti and
                    // premi restricted to Annullato = 'N'. No match gives 'NO'; a match gives the
                    // payment date formatted dd/mm/yyyy. Both subqueries are scalar, so more than
                    // one matching row makes MySQL raise an error that lands in the catch.
                    sqlact = "\r\n" +
                             "                             SELECT \r\n" +
                             "                                   Cognome,\r\n" +
                             "                                   Nome,\r\n" +
                             "                                   Categoria,\r\n" +
                             "                                   Qualifica,\r\n" +
                             "                                   Imponibile,\r\n" +
                             "                                 a.Imposta,\r\n" +
                             "                                   Reintegro,\r\n" +
                             "                                 a.ImportoPremio,\r\n" +
                             "                        (IF((SELECT \r\n" +
                             "                                 d.DataPagamento\r\n" +
                             "                             FROM\r\n" +
                             "                                   gestpremi.movimenti c,\r\n" +
                             "                                   gestpremi.premi d\r\n" +
                             "                            WHERE\r\n" +
                             "                                 a.Anno = c.Anno\r\n" +
                             "                             AND a.Progressivo = c.Progressivo\r\n" +
                             "                             AND a.Tipo = c.Tipo\r\n" +
                             "                             AND Annullato = 'N'\r\n" +
                             "                             AND c.Anno = d.Anno\r\n" +
                             "                             AND c.Progressivo = d.Progressivo\r\n" +
                             "                             AND c.Tipo = d.Tipo) IS NULL,\r\n" +
                             "                         'NO',\r\n" +
                             "                          (SELECT \r\n" +
                             "                                date_format(d.DataPagamento,'%d/%m/%Y')\r\n" +
                             "                            FROM\r\n" +
                             "                                gestpremi.movimenti c,\r\n" +
                             "                                gestpremi.premi d\r\n" +
                             "                           WHERE\r\n" +
                             "                                a.Anno = c.Anno\r\n" +
                             "                            AND a.Progressivo = c.Progressivo\r\n" +
                             "                            AND a.Tipo = c.Tipo\r\n" +
                             "                            AND Annullato = 'N'\r\n" +
                             "                            AND c.Anno = d.Anno\r\n" +
                             "                            AND c.Progressivo = d.Progressivo\r\n" +
                             "                            AND c.Tipo = d.Tipo))) 'DataPagamento'\r\n" +
                             "                           FROM\r\n" +
                             "                                 gestgaredb.ricevutepremi a,\r\n" +
                             "                                 gestgaredb.iscrizioni b\r\n" +
                             "                           WHERE\r\n" +
                             "                                 a.AnnoGara = a.Anno  AND a.Gara = b.Gara\r\n" +
                             "                                " + (wAnno == "" ? "" : "and a.AnnoGara = '" + MySqlHelper.EscapeString(wAnno) + "' and a.Gara = '" + MySqlHelper.EscapeString(wGara) + "'") + "\r\n" +
                             "                             AND a.ProgressivoIscrizione = b.Progressivo\r\n" +
                             "                             AND a.ReiscrizioneIscrizione = b.Reiscrizione\r\n" +
                             "                            ";

                    DataTable dt2 = query(sqlact, conn);



                    // Columns added by name alone are string typed, so every value, amounts
                    // included, is kept as the text copied from the query.
                    DataTable wdt0 = new DataTable();


                    wdt0.Columns.Add("Cognome");
                    wdt0.Columns.Add("Nome");
                    wdt0.Columns.Add("Categoria");
                    wdt0.Columns.Add("Qualifica");
                    wdt0.Columns.Add("Imponibile");
                    wdt0.Columns.Add("Imposta");
                    wdt0.Columns.Add("Reintegro");
                    wdt0.Columns.Add("ImportoPremio");
                    wdt0.Columns.Add("DataPagamento");

                    // Only the dialog's buttons set this to true; here it is still false when
                    // tested, so whether the dialog appears depends on LinguaProgramma alone.
                    bool sceltaLinguaFatta = false;

                    // The competition type comes from programma using the year and number parsed
                    // from Descrizione, and is read once before the language check.
                    sqlact = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(wAnno) + "' and Gara = '" + MySqlHelper.EscapeString(wGara) + "'";
                    DataTable twprogramma = query(sqlact, conn);

                    // LinguaProgramma is a member shared by the form's methods, so once the user
                    // picks English it stays "en" and later prints skip this dialog. No programma
                    // row, a NULL type or any type other than "I" sets Italian.
                    if (LinguaProgramma == "it" && !sceltaLinguaFatta) //se siamo partiti con it faccio scegliere la lingua solo se la competizione è internazionale
                    {
                        if (twprogramma.Rows.Count == 0)
                            LinguaProgramma = "it";
                        else
                        {
                            if (twprogramma.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                LinguaProgramma = "it";
                            else
                            {
                                // The comparison is on the trimmed value, so " I " also counts as
                                // "I".
                                if (twprogramma.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    // Creazione finestra
                                    Form finestra = new Form();
                                    // The dialog is modal and fixed in size, and its two buttons
                                    // set LinguaProgramma and close it. Closing it from the title
                                    // bar leaves LinguaProgramma at "it".
                                    finestra.Text = "Scelta della Lingua del report";
                                    finestra.Width = 450;
                                    finestra.Height = 180;
                                    finestra.StartPosition = FormStartPosition.CenterScreen;
                                    finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                    finestra.MaximizeBox = false;
                                    finestra.MinimizeBox = false;

                                    // Testo informativo
                                    Label info = new Label();
                                    info.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                    info.Font = new Font(info.Font, FontStyle.Bold);
                                    info.Left = 20;
                                    info.Top = 20;
                                    info.Width = 390;
                                    info.Height = 50;
                                    finestra.Controls.Add(info);

                                    // Pulsante 1
                                    Button btn1 = new Button();
                                    btn1.Text = "Italiano";
                                    btn1.Font = new Font(btn1.Font, FontStyle.Bold);
                                    btn1.Left = 80;
                                    btn1.Top = 90;
                                    btn1.Width = 120;
                                    btn1.Height = 30;
                                    finestra.Controls.Add(btn1);

                                    // Pulsante 2
                                    Button btn2 = new Button();
                                    btn2.Text = "Inglese";
                                    btn2.Font = new Font(btn2.Font, FontStyle.Bold);
                                    btn2.Left = 230;
                                    btn2.Top = 90;
                                    btn2.Width = 120;
                                    btn2.Height = 30;
                                    finestra.Controls.Add(btn2);

                                    // The lambdas capture the local sceltaLinguaFatta along with
                                    // the form, so the choice is visible to the code that runs
                                    // after ShowDialog returns.
                                    btn1.Click += (sender, e) =>
                                    {
                                        LinguaProgramma = "it";
                                        sceltaLinguaFatta = true;
                                        finestra.Close();
                                    };

                                    btn2.Click += (sender, e) =>
                                    {
                                        LinguaProgramma = "en";
                                        sceltaLinguaFatta = true;
                                        finestra.Close();
                                    };


                                    // ShowDialog blocks until a button or the close box ends the
                                    // dialog, so the report below is built only after the language
                                    // is settled.
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it";
                                }
                            }
                        }
                    }







                    // The count check only guards the loop; an empty result still yields a report
                    // with no detail rows. Every field goes through ToString, so a NULL from the
                    // query becomes an empty string.
                    if (dt2.Rows.Count > 0)
                    {
                        foreach (DataRow r in dt2.Rows)
                        {
                            DataRow row0 = wdt0.NewRow();
                            row0["Cognome"] = r["Cognome"].ToString();
                            row0["Nome"] = r["Nome"].ToString();
                            row0["Categoria"] = r["Categoria"].ToString();
                            row0["Qualifica"] = r["Qualifica"].ToString();
                            row0["Imponibile"] = r["Imponibile"].ToString();
                            row0["Imposta"] = r["Imposta"].ToString();
                            row0["Reintegro"] = r["Reintegro"].ToString();
                            row0["ImportoPremio"] = r["ImportoPremio"].ToString();
                            row0["DataPagamento"] = r["DataPagamento"].ToString();
                            wdt0.Rows.Add(row0);
                        }
                    }

                    // The programma row for the parsed year and competition supplies the report
                    // title and the club name. With no matching row, Rows[0] throws and the catch
                    // shows the error message.
                    sqlact = "select * from programma where Anno = '" + MySqlHelper.EscapeString(wAnno) + "' and Gara = '" + MySqlHelper.EscapeString(wGara) + "'";
                    DataTable dt3 = query(sqlact, conn);
                    // The Specialita code of that programma row is trimmed before it is looked up
                    // in tabspecialita.
                    sqlact = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(dt3.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable dt4 = query(sqlact, conn);
                    GestPremiListaPremiRPT wcrp = new GestPremiListaPremiRPT();
                    crptw.ReportSource = wcrp;
                    // The rows built above are bound to the report table named DataTable1, and the
                    // parameters are then filled from the programma row, the form's logo member
                    // and the settled language.
                    wcrp.Database.Tables["DataTable1"].SetDataSource(wdt0);
                    wcrp.SetParameterValue("Logo", logo);
                    wcrp.SetParameterValue("DescrizioneGara", dt3.Rows[0]["Denominazione1"]);
                    wcrp.SetParameterValue("Societa", dt3.Rows[0]["Nome_Societa"]);
                    wcrp.SetParameterValue("Lingua", LinguaProgramma);

                    // Clearing the source before assigning the same object again makes the viewer
                    // take the report afresh, now with its data source and all four parameters
                    // set.
                    crptw.ReportSource = null;
                    crptw.ReportSource = wcrp;
                }

            }
            catch (Exception ex)
            {
                // Only a fixed message is shown here; the exception text is neither displayed nor
                // passed to scrivilog.
                MessageBox.Show("Errore durante l'elaborazione della stampa");
                return;
            }





        }
        /// <summary>
        /// Prints the list of paid prizes from the pipe-delimited lines prepared in stamperiga for
        /// id. It appends a TOTALE row with the summed amounts and binds ElencoPremiPagatiRPT with
        /// the Lingua parameter. Failures are logged through scrivilog with the last SQL text and
        /// the anno and gara of the line being processed, then reported with a message box.
        /// </summary>
        private void ElencoPremiPagati()
        {
            // Initialised so the catch can log a statement even when the failure happens before
            // any query runs.
            string sqlact = "";
            IniFile myIni = new IniFile("GestGareCMySQL.ini");
            string srv0 = AES_Decrypt(myIni.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string us0 = AES_Decrypt(myIni.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd0 = AES_Decrypt(myIni.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string por0 = AES_Decrypt(myIni.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(myIni.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string conn0 = "server=" + srv0 + ";database=gestgaredb;uid=" + us0 + ";port=" + por0 + ";UseCompression=True;Pwd=" + pwd0 + ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "");
            try
            {
                using (var conn = new MySqlConnection(conn0))
                {
                    conn.Open();
                    // Progressivo order sets the order of the report rows, with the TOTALE row
                    // added last.
                    sqlact = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id ?? "") + "' order by Progressivo";
                    DataTable dt = query(sqlact, conn);
                    DataTable wdt0 = new DataTable();

                    // Columns are filled by position, not by name: field j of each line goes into
                    // column j. This order therefore fixes the layout of the pipe-delimited text;
                    // for example, field 4 fills Lordo and field 7 fills Imp.Netto.
                    wdt0.Columns.Add("Anno");
                    wdt0.Columns.Add("Gara");
                    wdt0.Columns.Add("Pos");
                    wdt0.Columns.Add("Nominativo");
                    wdt0.Columns.Add("Lordo");
                    wdt0.Columns.Add("Imposta");
                    wdt0.Columns.Add("Reintegro");
                    wdt0.Columns.Add("Imp.Netto");
                    wdt0.Columns.Add("Dt. Pag.");
                    wdt0.Columns.Add("Inizio_DT");
                    wdt0.Columns.Add("Fine_DT");

                    // Running sums for the TOTALE row; decimal keeps the additions exact, so
                    // 100.10 plus 50.25 gives 150.35.
                    decimal TotaleLordo = 0;
                    decimal TotaleImposta = 0;
                    decimal TotaleReintegro = 0;
                    decimal TotaleImportoPremio = 0;
                    // Becomes true once the user clicks a button in the dialog, so the dialog
                    // shows at most once per call even when many lines belong to an international
                    // competition. Closing the window without clicking leaves it false, and the
                    // next such line asks again.
                    bool sceltaLinguaFatta = false;

                    // Each stamperiga line produces one report row, and also sets the anno and
                    // gara used for the language check and for the log.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Column 2 of stamperiga holds the whole record: a line like
                        // "5|12|1|NAME|100|20|0|80|" puts 5 in Anno, 12 in Gara, 1 in Pos and so
                        // on. At least eight fields are needed because words[4] to words[7] are
                        // summed; fewer fields throw IndexOutOfRangeException into the catch.
                        string w1 = dt.Rows[i][2].ToString().Trim();
                        string[] words = w1.Split('|');
                        // anno and gara are form members, not locals, so after the loop they keep
                        // the last line's values, and on failure the catch logs the line that
                        // broke.
                        anno = words[0];
                        gara = words[1];

                        // dopo che ho letto il valore di anno e gara posso fare la query per leggere il tipo competizione
                        sqlact = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                        // The type is looked up for every line, even after the language is
                        // settled. The result only matters while LinguaProgramma is still "it" and
                        // no button has been clicked.
                        DataTable twprogramma = query(sqlact, conn);

                        // Each line is checked against its own programma row, so the dialog can
                        // still appear on a later line when earlier lines belonged to a
                        // non-international competition.
                        if (LinguaProgramma == "it" && !sceltaLinguaFatta) //se siamo partiti con it faccio scegliere la lingua solo se la competizione è internazionale
                        {
                            if (twprogramma.Rows.Count == 0)
                                LinguaProgramma = "it";
                            else
                            {
                                if (twprogramma.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                    LinguaProgramma = "it";
                                else
                                {
                                    if (twprogramma.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Creazione finestra
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Testo informativo
                                        Label info = new Label();
                                        info.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        info.Font = new Font(info.Font, FontStyle.Bold);
                                        info.Left = 20;
                                        info.Top = 20;
                                        info.Width = 390;
                                        info.Height = 50;
                                        finestra.Controls.Add(info);

                                        // Pulsante 1
                                        Button btn1 = new Button();
                                        btn1.Text = "Italiano";
                                        btn1.Font = new Font(btn1.Font, FontStyle.Bold);
                                        btn1.Left = 80;
                                        btn1.Top = 90;
                                        btn1.Width = 120;
                                        btn1.Height = 30;
                                        finestra.Controls.Add(btn1);

                                        // Pulsante 2
                                        Button btn2 = new Button();
                                        btn2.Text = "Inglese";
                                        btn2.Font = new Font(btn2.Font, FontStyle.Bold);
                                        btn2.Left = 230;
                                        btn2.Top = 90;
                                        btn2.Width = 120;
                                        btn2.Height = 30;
                                        finestra.Controls.Add(btn2);

                                        // Eventi dei pulsanti
                                        btn1.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btn2.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // Visualizzazione
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }

                        DataRow row0 = wdt0.NewRow();
                        // The last split element is never copied; for a line ending in '|' that
                        // element is empty. A line with more than twelve fields overruns the
                        // eleven columns and throws.
                        for (int j = 0; j < words.Length - 1; j++)
                        {
                            row0[j] = words[j];
                        }
                        // Convert.ToDecimal parses with the current culture, so the decimal
                        // separator in the text must match the machine's settings, and an empty
                        // field throws FormatException into the catch. With two lines holding 100
                        // and 50.5 in field 4, the TOTALE row shows Lordo 150.5.
                        TotaleLordo += Convert.ToDecimal(words[4]);
                        TotaleImposta += Convert.ToDecimal(words[5]);
                        TotaleReintegro += Convert.ToDecimal(words[6]);
                        TotaleImportoPremio += Convert.ToDecimal(words[7]);
                        wdt0.Rows.Add(row0);
                    }

                    // The TOTALE row fills only Nominativo and the four amount columns; Anno,
                    // Gara, Pos and the date columns stay null. The decimal sums are stored in
                    // their text form because the columns are string typed.
                    DataRow row1 = wdt0.NewRow();
                    row1["Nominativo"] = "TOTALE";
                    row1["Lordo"] = TotaleLordo;
                    row1["Imposta"] = TotaleImposta;
                    row1["Reintegro"] = TotaleReintegro;
                    row1["Imp.Netto"] = TotaleImportoPremio;
                    wdt0.Rows.Add(row1);

                    ElencoPremiPagatiRPT wcrp = new ElencoPremiPagatiRPT();
                    wcrp.Database.Tables["DataTable1"].SetDataSource(wdt0);
                    // This report receives only the Lingua parameter, with no logo or competition
                    // details.
                    wcrp.SetParameterValue("Lingua", LinguaProgramma);

                    crptw.ReportSource = null;
                    crptw.ReportSource = wcrp;

                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the exception message followed by the last SQL text, and
                // anno and gara, using "0" for whichever is empty.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sqlact, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
                return;
            }


        }
        /// <summary>
        /// Prints GestPremiSituazioneTiratoreRPT from the pipe-delimited stamperiga lines for id,
        /// one report row per line and without totals. The language choice follows the same
        /// per-line rule as ElencoPremiPagati, and failures are logged the same way.
        /// </summary>
        private void GestPremiSituazioneTiratori()
        {
            string sqlact = "";

            IniFile myIni = new IniFile("GestGareCMySQL.ini");
            string srv0 = AES_Decrypt(myIni.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string us0 = AES_Decrypt(myIni.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd0 = AES_Decrypt(myIni.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string por0 = AES_Decrypt(myIni.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(myIni.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string conn0 = "server=" + srv0 + ";database=gestgaredb;uid=" + us0 + ";port=" + por0 + ";UseCompression=True;Pwd=" + pwd0 + ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "");
            try
            {
                using (var conn = new MySqlConnection(conn0))
                {
                    conn.Open();

                    // Progressivo order sets the order of the report rows.
                    sqlact = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id ?? "") + "' order by Progressivo";
                    DataTable dt = query(sqlact, conn);


                    DataTable wdt0 = new DataTable();
                    // Filled by position: field 0 Anno, 1 Gara, 2 Progressivo, 3 Cognome, 4
                    // Tessera, 5 to 8 the amounts, 9 Denominazione1, 10 Pagamento. Nothing is
                    // parsed, so an amount's format is never checked here.
                    wdt0.Columns.Add("Anno");
                    wdt0.Columns.Add("Gara");
                    wdt0.Columns.Add("Progressivo");
                    wdt0.Columns.Add("Cognome");
                    wdt0.Columns.Add("Tessera");
                    wdt0.Columns.Add("Imponibile");
                    wdt0.Columns.Add("Imposta");
                    wdt0.Columns.Add("Reintegro");
                    wdt0.Columns.Add("ImportoPremio");
                    wdt0.Columns.Add("Denominazione1");
                    wdt0.Columns.Add("Pagamento");
                    // Same role as in ElencoPremiPagati: once a button is clicked, no further
                    // dialog appears during this call.
                    bool sceltaLinguaFatta = false;

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Only words[0] and words[1] are read before copying, so a line without
                        // '|' throws when gara is read and ends in the catch.
                        string w1 = dt.Rows[i][2].ToString().Trim();
                        string[] words = w1.Split('|');
                        anno = words[0];
                        gara = words[1];
                        // dopo che ho letto il valore di anno e gara posso fare la query per leggere il tipo competizione
                        sqlact = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                        DataTable twprogramma = query(sqlact, conn);

                        if (LinguaProgramma == "it" && !sceltaLinguaFatta) //se siamo partiti con it faccio scegliere la lingua solo se la competizione è internazionale
                        {
                            if (twprogramma.Rows.Count == 0)
                                LinguaProgramma = "it";
                            else
                            {
                                if (twprogramma.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                    LinguaProgramma = "it";
                                else
                                {
                                    if (twprogramma.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                    {
                                        // Creazione finestra
                                        Form finestra = new Form();
                                        finestra.Text = "Scelta della Lingua del report";
                                        finestra.Width = 450;
                                        finestra.Height = 180;
                                        finestra.StartPosition = FormStartPosition.CenterScreen;
                                        finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
                                        finestra.MaximizeBox = false;
                                        finestra.MinimizeBox = false;

                                        // Testo informativo
                                        Label info = new Label();
                                        info.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
                                        info.Font = new Font(info.Font, FontStyle.Bold);
                                        info.Left = 20;
                                        info.Top = 20;
                                        info.Width = 390;
                                        info.Height = 50;
                                        finestra.Controls.Add(info);

                                        // Pulsante 1
                                        Button btn1 = new Button();
                                        btn1.Text = "Italiano";
                                        btn1.Font = new Font(btn1.Font, FontStyle.Bold);
                                        btn1.Left = 80;
                                        btn1.Top = 90;
                                        btn1.Width = 120;
                                        btn1.Height = 30;
                                        finestra.Controls.Add(btn1);

                                        // Pulsante 2
                                        Button btn2 = new Button();
                                        btn2.Text = "Inglese";
                                        btn2.Font = new Font(btn2.Font, FontStyle.Bold);
                                        btn2.Left = 230;
                                        btn2.Top = 90;
                                        btn2.Width = 120;
                                        btn2.Height = 30;
                                        finestra.Controls.Add(btn2);

                                        // Eventi dei pulsanti
                                        btn1.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btn2.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // Visualizzazione
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it";
                                    }
                                }
                            }
                        }
                        DataRow row0 = wdt0.NewRow();
                        // All fields but the last are copied; a line with more than twelve fields
                        // overruns the eleven columns and throws.
                        for (int j = 0; j < words.Length - 1; j++)
                        {
                            row0[j] = words[j];
                        }
                        wdt0.Rows.Add(row0);
                    }

                    GestPremiSituazioneTiratoreRPT wcrp = new GestPremiSituazioneTiratoreRPT();
                    wcrp.Database.Tables["DataTable1"].SetDataSource(wdt0);
                    wcrp.SetParameterValue("Lingua", LinguaProgramma);

                    crptw.ReportSource = null;
                    crptw.ReportSource = wcrp;
                }
            }
            catch (Exception ex)
            {
                // Same log call as in ElencoPremiPagati, with anno and gara from the line being
                // processed when the exception occurred.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sqlact, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
                return;
            }


        }
        /// <summary>
        /// Builds the F24RPT report, taking the sender's details from impostazioni and the tax
        /// fields from the stamperiga lines for id, and binds it to the viewer. Depending on
        /// modostampa the report stays in the viewer, or is sent straight to the default printer
        /// and the form closes.
        /// </summary>
        private void F24()
        {
            string sqlact = "";
            IniFile myIni = new IniFile("GestGareCMySQL.ini");
            string srv0 = AES_Decrypt(myIni.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string us0 = AES_Decrypt(myIni.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string pwd0 = AES_Decrypt(myIni.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string por0 = AES_Decrypt(myIni.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSLMode = AES_Decrypt(myIni.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string conn0 = "server=" + srv0 + ";database=gestgaredb;uid=" + us0 + ";port=" + por0 + ";UseCompression=True;Pwd=" + pwd0 + ";" + ((SSLMode == "S" || SSLMode == "") ? "SslMode=Required;" : "");
            try
            {
                using (var conn = new MySqlConnection(conn0))
                {
                    conn.Open();
                    sqlact = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id ?? "") + "' order by Progressivo";
                    DataTable dt = query(sqlact, conn);
                    // Every impostazioni row is read, and each becomes one row of the report
                    // table.
                    sqlact = "select * from gestgaredb.impostazioni";
                    DataTable dti = query(sqlact, conn);

                    DataTable tbl = new DataTable();

                    tbl.Columns.Add("Codice_Fiscale");
                    tbl.Columns.Add("Denominazione");
                    tbl.Columns.Add("Comune");
                    tbl.Columns.Add("Provincia");
                    tbl.Columns.Add("Via");
                    tbl.Columns.Add("Codice_Tributo");
                    tbl.Columns.Add("Mese");
                    tbl.Columns.Add("Anno");
                    tbl.Columns.Add("Importi_a_debito_versati");
                    tbl.Columns.Add("Totale_A");
                    tbl.Columns.Add("Saldo(A-B)");
                    tbl.Columns.Add("Saldo_Finale");

                    // The tax fields are later written only into row 0, so at least one
                    // impostazioni row must exist whenever stamperiga has lines, or Rows[0]
                    // throws. Any further rows carry only the sender's details.
                    foreach (DataRow row in dti.Rows)
                    {
                        DataRow nr = tbl.NewRow();
                        nr["Codice_Fiscale"] = row["CodiceFiscale"];
                        nr["Denominazione"] = row["Nome1"];
                        nr["Comune"] = row["Localita"];
                        nr["Provincia"] = row["Provincia"];
                        nr["Via"] = row["Indirizzo"];
                        tbl.Rows.Add(nr);
                    }

                    // Each line overwrites the same fields of row 0, so only the last line in
                    // Progressivo order reaches the report, and each line needs at least six
                    // fields. Saldo(A-B) and Saldo_Finale both take field 5: a line whose field 5
                    // is 500 shows 500 in both.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string w1 = dt.Rows[i][2].ToString().Trim();
                        string[] words = w1.Split('|');
                        tbl.Rows[0]["Codice_Tributo"] = words[0];
                        tbl.Rows[0]["Mese"] = words[1];
                        tbl.Rows[0]["Anno"] = words[2];
                        tbl.Rows[0]["Importi_a_debito_versati"] = words[3];
                        tbl.Rows[0]["Totale_A"] = words[4];
                        tbl.Rows[0]["Saldo(A-B)"] = words[5];
                        tbl.Rows[0]["Saldo_Finale"] = words[5];
                    }

                    // No language parameter is set, and this method never shows the language
                    // dialog.
                    F24RPT wcrp = new F24RPT();
                    wcrp.Database.Tables["DataTable1"].SetDataSource(tbl);

                    crptw.ReportSource = null;
                    crptw.ReportSource = wcrp;
                    // With "ANT" the report stays in the viewer as assigned above. "STM" prints it
                    // and then closes the form, and any other value behaves like "ANT".
                    if (modostampa == "ANT")
                    {
                    }
                    else if (modostampa == "STM")
                    {
                        // First throws InvalidOperationException when no installed printer is the
                        // default. That and any print failure are caught here and shown with their
                        // message, and the form still closes afterwards.
                        try
                        {
                            // Ottieni il nome della stampante predefinita
                            string defaultPrinter = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            // The default printer's name is handed to the report, A4 paper is set,
                            // and PrintToPrinter(3, false, 1, 1) sends three uncollated copies of
                            // page 1 only, without a print dialog.
                            wcrp.PrintOptions.PrinterName = defaultPrinter;

                            // Imposta dimensioni A4
                            wcrp.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Stampa senza visualizzare dialoghi
                            wcrp.PrintToPrinter(3, false, 1, 1);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // Runs whether or not printing worked; because it sits inside the outer
                        // try, a failure while closing goes to the outer catch.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // F24 never sets anno or gara, so the log carries the values earlier calls left in
                // them, or "0" when they are empty.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sqlact, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
                return;
            }
        }
    }

}
