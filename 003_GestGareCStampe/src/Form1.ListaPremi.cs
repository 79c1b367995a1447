/*
 * Builds the prize-list report and shows it in the crptw viewer. It reads the encrypted connection
 * settings, loads the rows queued in stamperiga for the current id, and splits each row's third
 * column on '|' into a 13-column table. That table is bound to a Crystal report together with a
 * one-row header table of race details. Every queued row overwrites the anno and gara fields, so
 * the header queries use whatever the last row left there. While rows are read, an international
 * competition may prompt for the report language, which is kept in LinguaProgramma and passed as
 * the Lingua parameter. Any exception is logged with the last SQL text and reported with a generic
 * message.
 */
using CrystalDecisions.CrystalReports.Engine;
using GestGareC_Controller;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Takes no arguments and works entirely through form state: it reads id and
        /// LinguaProgramma, overwrites anno, gara and LinguaProgramma, and sets crptw.ReportSource.
        /// </summary>
        private void ListaPremi()
        {
            string sql = "";

            var iniFile = new IniFile("GestGareCMySQL.ini");
            // Every connection value comes from the Generale section of the ini file and is
            // decrypted with the same key; only the database name is fixed in the code.
            string mysqlConnection = "server=" + AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";database=gestgaredb";
            mysqlConnection += ";uid=" + AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";port=" + AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";UseCompression=True;Pwd=" + AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER") + ";";
            var SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SSL is required unless the decrypted setting holds something other than S, so an
            // empty setting still produces an encrypted connection.
            if (SSLMode == "S" | SSLMode == "") { mysqlConnection += "SslMode=Required;"; }

            try
            {
                // The using block disposes the connection on every exit, including when control
                // jumps to the catch.
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(mysqlConnection))
                {
                    conn.Open();

                    // QUERY PRINCIPALE ora = recupero id e campo giusto da stamperiga
                    sql = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    // Rows come back in Progressivo order, so report lines keep the order in which
                    // they were queued; column index 2 of each row carries the '|'-separated
                    // payload.
                    DataTable risultati = queryParametri(sql, conn, new MySqlParameter("@id", id));
                    
                    // Values are copied into this table by position, so column order must match
                    // the payload order: piece 0 is Anno, piece 1 is Gara, and so on. Gruppo is
                    // typed int and Importo Netto decimal, so the matching pieces must convert to
                    // those types or the assignment throws and the catch handles it.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Gruppo", typeof(int));
                    dt.Columns.Add("Descrizione");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Nominativo");
                    dt.Columns.Add("Pettorale");
                    dt.Columns.Add("Cat");
                    dt.Columns.Add("Qual");
                    dt.Columns.Add("Ris");
                    dt.Columns.Add("Importo Lordo");
                    dt.Columns.Add("Reint");
                    dt.Columns.Add("Importo Netto", typeof(decimal));


                    // ---------------------------
                    // SCELTA della LINGUA
                    // ---------------------------

                    bool sceltaLinguaFatta = false;

                    for (int i = 0; i < risultati.Rows.Count; i++)
                    {
                        // The first two pieces are the year and the race, and each row overwrites
                        // the anno and gara fields with them.
                        string[] valori = risultati.Rows[i][2].ToString().Trim().Split('|');

                        anno = valori[0];
                        gara = valori[1];

                        sql = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        // The competition type is queried for every row, even after the language
                        // has been settled.
                        DataTable tipoProgr = queryParametri(sql, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                        // The prompt is considered only while the language is still it and no
                        // button has been pressed: after an English choice the first test fails,
                        // and after an Italian choice the flag stops it.
                        if (LinguaProgramma=="it" && !sceltaLinguaFatta)
                        {
                            // già italiano, non serve chiedere e non faccio la lettura
                            if (tipoProgr.Rows.Count == 0)
                            {
                                LinguaProgramma = "it"; // già italiano, non serve chiedere
                            }
                            else
                            {
                                // A race with no row in programma, or with a null type, keeps
                                // Italian without asking.
                                if (tipoProgr.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it"; // già italiano, non serve chiedere
                                }
                                else
                                {
                                    string tipo = tipoProgr.Rows[0]["Tipo_Competizione"].ToString().Trim();

                                    // Only the exact value I, after trimming, opens the language
                                    // dialog; any other type sets Italian.
                                    if (tipo == "I") // internazionale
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

                                        Button btnIt = new Button();
                                        btnIt.Text = "Italiano";
                                        btnIt.Font = new Font(btnIt.Font, FontStyle.Bold);
                                        btnIt.Left = 80;
                                        btnIt.Top = 90;
                                        btnIt.Width = 120;
                                        btnIt.Height = 30;
                                        finestra.Controls.Add(btnIt);

                                        Button btnEn = new Button();
                                        btnEn.Text = "Inglese";
                                        btnEn.Font = new Font(btnEn.Font, FontStyle.Bold);
                                        btnEn.Left = 230;
                                        btnEn.Top = 90;
                                        btnEn.Width = 120;
                                        btnEn.Height = 30;
                                        finestra.Controls.Add(btnEn);


                                        // The handlers write both the field and the captured local
                                        // flag before closing, so the loop sees the choice once
                                        // ShowDialog returns.
                                        btnIt.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "it";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        btnEn.Click += (sender, e) =>
                                        {
                                            LinguaProgramma = "en";
                                            sceltaLinguaFatta = true;
                                            finestra.Close();
                                        };

                                        // ShowDialog blocks until the window closes. If it is
                                        // closed with the title-bar button, neither handler runs,
                                        // the flag stays false, and the next row of an
                                        // international competition asks again.
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it"; // nazionale o altro valore
                                    }
                                }
                            }
                        }

                        DataRow row = dt.NewRow();

                        // Every piece except the last is copied to the column with the same index.
                        // For example, 12 pieces fill columns 0 to 10 and the twelfth piece is
                        // dropped. More than 14 pieces would index past the 13 columns and throw.
                        for (int f = 0; f < valori.Length - 1; f++)
                        {
                            row[f] = valori[f];
                        }
                        // Pads from the first uncopied column up to column 8 with empty text. With
                        // 6 pieces, columns 5 to 8 become empty; with 10 or more pieces nothing is
                        // padded. Columns 9 to 12 stay null when the copy loop did not reach them.
                        for (int f = valori.Length-1; f < 9; f++)
                        {
                            row[f] = "";
                        }
                        dt.Rows.Add(row);
                    }
                    
                    // Query per ottenere le informazioni della gara
                    sql = "select * from programma where Anno = @anno and Gara = @gara";
                    // Uses the anno and gara left by the last queued row; with no queued rows, it
                    // uses whatever the fields already held.
                    var risultatiGara = queryParametri(sql, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));


                    // Query per ottenere la specialità della gara
                    sql = "select Descrizione from tabspecialita where Codice = @codice";
                    // Rows[0] throws when the race is missing from programma, and the same happens
                    // below when the specialty code has no description; in both cases the catch
                    // logs the failure.
                    var risultatiSpecialita = queryParametri(sql, conn, new MySqlParameter("@codice", risultatiGara.Rows[0]["Specialita"].ToString().Trim()));

                    // Imposta il report
                    var rpt = new ListaPremiRPT();
                    // The viewer is pointed at the report before any data is bound; it is cleared
                    // and reassigned at the end.
                    crptw.ReportSource = rpt;

                    // Compila il report con i risultati della query
                    rpt.Database.Tables["DataTable1"].SetDataSource(dt);

                    // Header data for the first subreport, made of a single row of race details.
                    DataTable qgara = new DataTable();
                    qgara.Columns.Add("DescrizioneGara");
                    qgara.Columns.Add("Specialita");
                    qgara.Columns.Add("NumeroPiattelli");
                    qgara.Columns.Add("Societa");
                    qgara.Columns.Add("Inizio");
                    qgara.Columns.Add("Fine");
                    qgara.Columns.Add("LogoI", typeof(string));


                    DataRow dr = qgara.NewRow();
                    dr["DescrizioneGara"] = risultatiGara.Rows[0]["Denominazione1"];
                    dr["Specialita"] = risultatiSpecialita.Rows[0]["Descrizione"];
                    dr["NumeroPiattelli"] = risultatiGara.Rows[0]["Piattelli_Ind"];
                    dr["Societa"] = risultatiGara.Rows[0]["Nome_Societa"];

                    string dataInizio = risultatiGara.Rows[0]["Data_Inizio"].ToString().Trim();
                    // Start and end dates are parsed from their text with the current culture and
                    // rewritten as day, full month name and year; empty or unparsable values print
                    // blank.
                    if (DateTime.TryParse(dataInizio, out DateTime d1))
                    {
                        dr["Inizio"] = d1.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr["Inizio"] = "";
                    }

                    string dataFine = risultatiGara.Rows[0]["Data_Fine"].ToString().Trim();
                    if (DateTime.TryParse(dataFine, out DateTime d2))
                    {
                        dr["Fine"] = d2.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        dr["Fine"] = "";
                    }

                    // The logo path comes from a separate printing ini file; a null or blank value
                    // is stored as an empty string.
                    var LogoI = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (LogoI is null || LogoI.Trim() == "")
                    {
                        dr["LogoI"] = "";
                    }
                    else
                    {
                        dr["LogoI"] = LogoI;
                    }

                    qgara.Rows.Add(dr);

                    // Compila il report con i risultati della query
                    rpt.Subreports[0].SetDataSource(qgara);

                    // Parametro in lingua....
                    rpt.SetParameterValue("Lingua", LinguaProgramma);

                    // Mostra il Report.
                    crptw.ReportSource = null;
                    // Reassigning the source after clearing it makes the viewer take the report
                    // with its data sources and Lingua parameter now in place.
                    crptw.ReportSource = rpt;
                }
            }
            catch (Exception ex)
            {
                // The log entry holds the method name, the error text followed by the last SQL
                // attempted, which shows the step that failed, and the year and race with 0
                // substituted for empty values.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }


        }


    }
}
