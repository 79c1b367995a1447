/*
 * Builds three listing reports from the gestgaredb MySQL database and shows them in the crptw
 * Crystal Reports viewer. Each handler opens a connection from StringaConnessione, works out anno
 * and gara and calls SceltaLinguaReport. It then reads its rows with queryParametrizzata, copies
 * them into a DataTable shaped like the report's DataTable1, and hands that table to MostraReport.
 * MostraReport needs anno, gara and LinguaProgramma set beforehand, because it fills the header
 * sub-report through DatiGaraReport and passes the language; in STM mode it prints and closes the
 * window. Query and build failures are logged with the last SQL text.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;

namespace GestGareC_Stampe
{
    // Handlers of three layouts the main program sends and no first-commit handler prints: riepilogosquadre
    // (Stampe.OrdineDiTiro bStampaRiepilogoSquadre_Click), iscrittioris (Stampe bStampaIscrittiExt_Click) and
    // iscrittimatpomgio (Iscrizioni.DownloadCloud bStampaMatPom_Click), written in the form of the other handlers.
    public partial class Form1 : Form
    {
        /// <summary>
        /// riepilogosquadre: the entries of the competition named by the stampetestata Descrizione ("anno-gara")
        /// per Squadra, Cat_Squadra and Criteri_Squadra, then a TOTALI row, as the Stampe page's team summary
        /// (popolariepilogosquadre) shows them.
        /// </summary>
        private void RiepilogoSquadre()
        {
            // Holds the query being run, so the catch can log which step failed.
            string sql = "";
            string stringaConnessione = StringaConnessione();

            try
            {
                // The using block closes the connection on every path, including when a query
                // throws.
                using (MySqlConnection connessione = new MySqlConnection(stringaConnessione))
                {
                    connessione.Open();

                    sql = "select Descrizione from gestgaredb.stampetestata where id = @id";
                    DataTable testata = queryParametrizzata(sql, connessione, new MySqlParameter("@id", id));
                    // Descrizione must read "anno-gara": "2024-12" gives anno "2024" and gara
                    // "12". A missing row, or a text without '-', throws, and the catch logs it.
                    string[] partiDescrizione = testata.Rows[0]["Descrizione"].ToString().Split('-');
                    anno = partiDescrizione[0].Trim();
                    gara = partiDescrizione[1].Trim();
                    // The language is settled before the report is built, since MostraReport
                    // passes LinguaProgramma as a parameter.
                    SceltaLinguaReport(connessione, anno, gara);

                    // The query returns one row for each distinct team, category and criteria,
                    // each with its count. One TOTALI row follows, counting every entry of the
                    // competition: groups of 3 and 2 give a TOTALI of 5. The nulls in the union
                    // come back as DBNull.
                    sql = "select Squadra, Cat_Squadra, Criteri_Squadra, count(*) as Totale from gestgaredb.iscrizioni where Anno = @anno and Gara = @gara group by Squadra, Cat_Squadra, Criteri_Squadra " +
                          "union all select 'TOTALI', null, null, count(*) from gestgaredb.iscrizioni where Anno = @anno and Gara = @gara";
                    DataTable riepilogo = queryParametrizzata(sql, connessione, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                    DataTable squadre = new DataTable();
                    squadre.Columns.Add("Anno");
                    squadre.Columns.Add("Gara");
                    squadre.Columns.Add("Squadra");
                    squadre.Columns.Add("Categoria Squadra");
                    squadre.Columns.Add("Criteri Squadra");
                    squadre.Columns.Add("Totale");
                    for (int i = 0; i < riepilogo.Rows.Count; i++)
                    {
                        DataRow riga = squadre.NewRow();
                        riga["Anno"] = anno;
                        riga["Gara"] = gara;
                        riga["Squadra"] = riepilogo.Rows[i]["Squadra"].ToString().Trim();
                        // DBNull turns into an empty string through ToString, so the TOTALI row
                        // shows a blank category and blank criteria.
                        riga["Categoria Squadra"] = riepilogo.Rows[i]["Cat_Squadra"].ToString().Trim();
                        riga["Criteri Squadra"] = riepilogo.Rows[i]["Criteri_Squadra"].ToString().Trim();
                        riga["Totale"] = riepilogo.Rows[i]["Totale"].ToString().Trim();
                        squadre.Rows.Add(riga);
                    }

                    MostraReport(new RiepilogoSquadreRPT(), squadre, connessione);
                }
            }
            catch (Exception ex)
            {
                // An empty anno or gara is logged as "0", for example when the header lookup
                // failed before they were set.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// iscrittioris: the entry list the Stampe page shows, one stamperiga row per entrant:
        /// anno|gara|the columns of _07_ElencoIscritti in its order|mnstmp-anno-gara|.
        /// </summary>
        private void IscrittiOris()
        {
            string sql = "";
            string stringaConnessione = StringaConnessione();

            try
            {
                using (MySqlConnection connessione = new MySqlConnection(stringaConnessione))
                {
                    connessione.Open();

                    // The rows are read in Progressivo order, which becomes the order of the
                    // report lines.
                    sql = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable righe = queryParametrizzata(sql, connessione, new MySqlParameter("@id", id));

                    DataTable iscritti = new DataTable();
                    iscritti.Columns.Add("Anno");
                    iscritti.Columns.Add("Gara");
                    iscritti.Columns.Add("Progressivo");
                    iscritti.Columns.Add("Reiscrizione");
                    iscritti.Columns.Add("Tiratore");
                    iscritti.Columns.Add("Tessera");
                    iscritti.Columns.Add("Categoria");
                    iscritti.Columns.Add("Qualifica");
                    iscritti.Columns.Add("Nazione");
                    iscritti.Columns.Add("Squadra");
                    iscritti.Columns.Add("Cat_Squadra");
                    iscritti.Columns.Add("Societa");
                    iscritti.Columns.Add("Fucile");
                    iscritti.Columns.Add("Cartucce");
                    iscritti.Columns.Add("GruppoSorteggio");
                    iscritti.Columns.Add("MatPom");
                    iscritti.Columns.Add("GiornoIsc");
                    iscritti.Columns.Add("Pettorale");
                    for (int i = 0; i < righe.Rows.Count; i++)
                    {
                        // Column 2 of the stamperiga row holds the whole pipe-separated line of
                        // one entrant.
                        string[] campi = righe.Rows[i][2].ToString().Trim().Split('|');
                        // Each row overwrites anno and gara, so the last row's values choose the
                        // language and the header. With no rows, they keep their earlier values.
                        anno = campi[0];
                        gara = campi[1];
                        DataRow riga = iscritti.NewRow();
                        // the marker mnstmp-anno-gara and the empty piece after the last '|' are left out
                        for (int j = 0; j < campi.Length - 2; j++)
                        {
                            // Fields go by position into the eighteen columns above. The line must
                            // list them in that order, with no more than eighteen before the
                            // marker, or riga[j] throws into the outer catch.
                            riga[j] = campi[j];
                        }
                        iscritti.Rows.Add(riga);
                    }
                    // Called after the loop, because only then are anno and gara known.
                    SceltaLinguaReport(connessione, anno, gara);

                    IscrittiOrisRPT report = new IscrittiOrisRPT();
                    MostraReport(report, iscritti, connessione);
                    // In EXC mode the report is first bound and shown, then offered for saving as
                    // an Excel file; MostraReport prints only in STM mode, so printing and
                    // exporting never both happen here.
                    if (modostampa == "EXC")
                    {
                        using (SaveFileDialog salvaFile = new SaveFileDialog())
                        {
                            salvaFile.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            // Suggests a name such as "IscrittiOris_2024_12.xls", built from the
                            // method name, anno and gara.
                            salvaFile.FileName = MethodBase.GetCurrentMethod().Name + "_" + anno + "_" + gara + ".xls";
                            if (salvaFile.ShowDialog() == DialogResult.OK)
                            {
                                // An export failure gets its own message and never reaches the
                                // outer catch, so it is not logged.
                                try
                                {
                                    report.ExportToDisk(ExportFormatType.Excel, salvaFile.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception errore)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + errore.Message);
                                }
                            }
                        }
                        // The window closes whether the file was saved, the dialog cancelled, or
                        // the export failed.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// iscrittimatpomgio: the entries of the competition per day and half-day, as the Iscrizioni page's
        /// morning/afternoon tab lists them (popolaIscrittiFrazionati): day 1 is every GiornoIsc but 1, day 2 is
        /// GiornoIsc 1; afternoon is MatPom P, morning any other; each list ends with a total row. The argument
        /// carries the competition id (programma.id) in place of a stampetestata id.
        /// </summary>
        private void IscrittiMatPomGiorno()
        {
            string sql = "";
            string stringaConnessione = StringaConnessione();

            try
            {
                using (MySqlConnection connessione = new MySqlConnection(stringaConnessione))
                {
                    connessione.Open();

                    // Here id is a programma id, so anno and gara come straight from that row; a
                    // missing row makes Rows[0] throw.
                    sql = "select Anno, Gara from gestgaredb.programma where id = @id";
                    DataTable programma = queryParametrizzata(sql, connessione, new MySqlParameter("@id", id));
                    anno = programma.Rows[0]["Anno"].ToString().Trim();
                    gara = programma.Rows[0]["Gara"].ToString().Trim();
                    SceltaLinguaReport(connessione, anno, gara);

                    // Giorno maps GiornoIsc 1 to 2 and everything else, NULL included, to 1; Turno
                    // maps P to P and all else to M. Sorting on them first keeps each day and
                    // half-day together, with morning before afternoon since "M" sorts before "P".
                    sql = "select if(GiornoIsc = 1, 2, 1) as Giorno, if(MatPom = 'P', 'P', 'M') as Turno, Progressivo, Reiscrizione, Cognome_Nome, GruppoSorteggio, Categoria, Qualifica " +
                          "from gestgaredb.iscrizioni where IdGara = @id order by Giorno, Turno, GruppoSorteggio, Cognome_Nome";
                    // The entries are picked by IdGara with the same id, not by anno and gara.
                    DataTable iscrizioni = queryParametrizzata(sql, connessione, new MySqlParameter("@id", id));

                    DataTable elenco = new DataTable();
                    elenco.Columns.Add("Anno");
                    elenco.Columns.Add("Gara");
                    elenco.Columns.Add("Giorno");
                    elenco.Columns.Add("MatPom");
                    elenco.Columns.Add("Pr");
                    elenco.Columns.Add("R");
                    elenco.Columns.Add("Tiratore");
                    elenco.Columns.Add("Gruppo");
                    elenco.Columns.Add("Cat");
                    elenco.Columns.Add("Qua");
                    // Counts the entries of the current day and half-day; it is reset after each
                    // total row.
                    int iscrittiTurno = 0;
                    for (int i = 0; i < iscrizioni.Rows.Count; i++)
                    {
                        DataRow riga = elenco.NewRow();
                        riga["Anno"] = anno;
                        riga["Gara"] = gara;
                        riga["Giorno"] = iscrizioni.Rows[i]["Giorno"].ToString();
                        riga["MatPom"] = iscrizioni.Rows[i]["Turno"].ToString();
                        riga["Pr"] = iscrizioni.Rows[i]["Progressivo"].ToString();
                        riga["R"] = iscrizioni.Rows[i]["Reiscrizione"].ToString();
                        riga["Tiratore"] = iscrizioni.Rows[i]["Cognome_Nome"].ToString().Trim();
                        riga["Gruppo"] = iscrizioni.Rows[i]["GruppoSorteggio"].ToString().Trim();
                        riga["Cat"] = iscrizioni.Rows[i]["Categoria"].ToString().Trim();
                        riga["Qua"] = iscrizioni.Rows[i]["Qualifica"].ToString().Trim();
                        elenco.Rows.Add(riga);
                        // Incremented before the check below, so the total includes this row.
                        iscrittiTurno++;
                        // after the last entry of a day and half-day, its total row, as the page adds to each list
                        if (i == iscrizioni.Rows.Count - 1 || iscrizioni.Rows[i + 1]["Giorno"].ToString() != riga["Giorno"].ToString() || iscrizioni.Rows[i + 1]["Turno"].ToString() != riga["MatPom"].ToString())
                        {
                            // Testing for the last row first stops Rows[i + 1] from being read
                            // past the end, and the values are compared as strings. Rows (1,M),
                            // (1,M), (1,P) get a total of 2 after the second and a total of 1
                            // after the third.
                            DataRow totale = elenco.NewRow();
                            totale["Anno"] = anno;
                            totale["Gara"] = gara;
                            totale["Giorno"] = riga["Giorno"];
                            totale["MatPom"] = riga["MatPom"];
                            totale["Tiratore"] = "* TOTALE *";
                            // The count goes in the Gruppo column and the label in Tiratore; Pr,
                            // R, Cat and Qua stay empty on total rows.
                            totale["Gruppo"] = iscrittiTurno.ToString();
                            elenco.Rows.Add(totale);
                            iscrittiTurno = 0;
                        }
                    }

                    // A competition with no entries yields no rows and no totals, yet the report
                    // is still shown with its header.
                    MostraReport(new IscrittiMatPomGiornoRPT(), elenco, connessione);
                }
            }
            catch (Exception ex)
            {
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>The gestgaredb connection string from GestGareCMySQL.ini, as the other handlers build it.</summary>
        private string StringaConnessione()
        {
            // The settings come from section Generale of GestGareCMySQL.ini, each value stored
            // encrypted.
            IniFile iniFile = new IniFile("GestGareCMySQL.ini");
            string server = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string utente = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string password = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string porta = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string sslMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is added when SSLMode is "S" or empty; any other value leaves
            // SslMode out, so the connector's default applies. The database is fixed to
            // gestgaredb, which lets unqualified table names such as programma resolve.
            return "server=" + server + ";database=gestgaredb;uid=" + utente + ";port=" + porta + ";UseCompression=True;Pwd=" + password + ";" + ((sslMode == "S" || sslMode == "") ? "SslMode=Required;" : "");
        }

        /// <summary>
        /// As the other handlers: the report takes its rows, the competition header of anno/gara and the language,
        /// the viewer shows it; in STM mode it goes to the default printer on A4 and the window closes.
        /// </summary>
        private void MostraReport(ReportDocument report, DataTable dati, MySqlConnection connessione)
        {
            crptw.ReportSource = report;
            // The report must contain a table named DataTable1 whose fields match the columns the
            // caller built.
            report.Database.Tables["DataTable1"].SetDataSource(dati);
            // Sub-report 0 is the competition header; DatiGaraReport reads the anno and gara
            // fields, so the caller must set them first.
            report.Subreports[0].SetDataSource(DatiGaraReport(connessione, anno, gara));
            report.SetParameterValue("Lingua", LinguaProgramma);
            // ReportSource is cleared and set again once the data and the parameter are in place,
            // so the viewer takes the report in its final state.
            crptw.ReportSource = null;
            crptw.ReportSource = report;

            if (modostampa == "STM")
            {
                try
                {
                    // Picks the first installed printer that reports itself as default; with none,
                    // First throws and the message below is shown.
                    report.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings() { PrinterName = p }.IsDefaultPrinter);
                    report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                    // Prints one copy, not collated; a start and end page of 0 prints every page.
                    report.PrintToPrinter(1, false, 0, 0);
                }
                catch (Exception errore)
                {
                    MessageBox.Show("Errore durante la stampa: " + errore.Message);
                }
                // Close runs after printing and after a print error alike, so STM never leaves the
                // window open.
                Close();
            }
        }

        /// <summary>
        /// As the other handlers ask it: for an international competition (Tipo_Competizione "I") the user picks
        /// the language of the report, once; otherwise it stays Italian.
        /// </summary>
        private void SceltaLinguaReport(MySqlConnection connessione, string annoGara, string numeroGara)
        {
            // The table name is unqualified and resolves in gestgaredb, the database named in the
            // connection string.
            string sql = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
            DataTable programma = queryParametrizzata(sql, connessione, new MySqlParameter("@anno", annoGara), new MySqlParameter("@gara", numeroGara));
            // The dialog is offered only while the language is still Italian and the competition
            // is found with type "I"; once English is chosen, later calls return here. No row, or
            // another type, keeps the current language.
            if (LinguaProgramma != "it" || programma.Rows.Count == 0 || programma.Rows[0]["Tipo_Competizione"].ToString().Trim() != "I")
            {
                return;
            }

            Form finestra = new Form();
            finestra.Text = "Scelta della Lingua del report";
            finestra.Width = 450;
            finestra.Height = 180;
            finestra.StartPosition = FormStartPosition.CenterScreen;
            finestra.FormBorderStyle = FormBorderStyle.FixedDialog;
            finestra.MaximizeBox = false;
            finestra.MinimizeBox = false;

            Label messaggio = new Label();
            messaggio.Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?";
            messaggio.Font = new Font(messaggio.Font, FontStyle.Bold);
            messaggio.Left = 20;
            messaggio.Top = 20;
            messaggio.Width = 390;
            messaggio.Height = 50;
            finestra.Controls.Add(messaggio);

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

            // Each button sets the language and closes the dialog; closing it any other way leaves
            // LinguaProgramma at "it".
            italiano.Click += (sender, e) =>
            {
                LinguaProgramma = "it";
                finestra.Close();
            };

            inglese.Click += (sender, e) =>
            {
                LinguaProgramma = "en";
                finestra.Close();
            };

            // The dialog is modal, so the handler waits for the choice before building the report.
            finestra.ShowDialog();
        }

        /// <summary>The competition header sub-report of anno/gara, as the other handlers fill it.</summary>
        private DataTable DatiGaraReport(MySqlConnection connessione, string annoGara, string numeroGara)
        {
            // The header needs a programma row and a matching tabspecialita row; if either is
            // missing, Rows[0] throws into the caller's catch.
            string sql = "select * from programma where Anno = @anno and Gara = @gara";
            DataTable programma = queryParametrizzata(sql, connessione, new MySqlParameter("@anno", annoGara), new MySqlParameter("@gara", numeroGara));
            sql = "select Descrizione from tabspecialita where Codice = @codice";
            DataTable specialita = queryParametrizzata(sql, connessione, new MySqlParameter("@codice", programma.Rows[0]["Specialita"].ToString().Trim()));

            DataTable datiGara = new DataTable();
            datiGara.Columns.Add("DescrizioneGara");
            datiGara.Columns.Add("Specialita");
            datiGara.Columns.Add("NumeroPiattelli");
            datiGara.Columns.Add("Societa");
            datiGara.Columns.Add("Inizio");
            datiGara.Columns.Add("Fine");
            datiGara.Columns.Add("LogoI", typeof(string));

            DataRow riga = datiGara.NewRow();
            riga["DescrizioneGara"] = programma.Rows[0]["Denominazione1"];
            riga["Specialita"] = specialita.Rows[0]["Descrizione"];
            riga["NumeroPiattelli"] = programma.Rows[0]["Piattelli_Ind"];
            riga["Societa"] = programma.Rows[0]["Nome_Societa"];
            DateTime dataInizio;
            // A date that parses is written as day, full month name and year in the current
            // culture; anything else, NULL included, gives an empty string.
            if (DateTime.TryParse(programma.Rows[0]["Data_Inizio"].ToString().Trim(), out dataInizio))
            {
                riga["Inizio"] = dataInizio.ToString("dd MMMM yyyy");
            }
            else
            {
                riga["Inizio"] = "";
            }
            DateTime dataFine;
            if (DateTime.TryParse(programma.Rows[0]["Data_Fine"].ToString().Trim(), out dataFine))
            {
                riga["Fine"] = dataFine.ToString("dd MMMM yyyy");
            }
            else
            {
                riga["Fine"] = "";
            }
            // The header logo path comes from a fixed ini file; a null or blank value leaves LogoI
            // empty.
            string logoIntestazione = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
            if (logoIntestazione == null || logoIntestazione.Trim() == "")
            {
                riga["LogoI"] = "";
            }
            else
            {
                riga["LogoI"] = logoIntestazione;
            }
            datiGara.Rows.Add(riga);
            return datiGara;
        }
    }
}
