/*
 * Builds the start list report and either shows it or prints it. It reads the stamperiga rows
 * queued for the current id; each row is a '|'-separated payload whose third piece marks it as a B
 * line or an A line. B lines fill dtiscr, with a blank row between groups and a status remark
 * looked up for each name. A lines fill dtPack, below a Range row listing the day's fields and an
 * empty Time row. A one-row table, gara2, holds the race details. The three tables feed the main
 * report and its two subreports, the language choice fills the Lingua parameter, and modostampa
 * decides whether the form also prints and closes.
 */
using CrystalDecisions.CrystalReports.Engine;
using GestGareC_Controller;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Depends on the form's id, giorno, modostampa, LinguaProgramma and crptw fields, and
        /// overwrites anno and gara.
        /// </summary>
        private void StartListOris()
        {
            string sql = "";

            var iniFile = new IniFile("GestGareCMySQL.ini");
            string mysqlConnection = "server=" + AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";database=gestgaredb";
            mysqlConnection += ";uid=" + AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";port=" + AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            mysqlConnection += ";UseCompression=True;Pwd=" + AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER") + ";";
            var SSLMode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SSL is required when the decrypted setting is S or empty; any other value leaves
            // SslMode out of the connection string.
            if (SSLMode == "S" | SSLMode == "") { mysqlConnection += "SslMode=Required;"; }

            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection conn = new MySql.Data.MySqlClient.MySqlConnection(mysqlConnection))
                {
                    conn.Open();

                    sql = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    DataTable risultati = queryParametri(sql, conn, new MySqlParameter("@id", id));
                    // An empty queue, or a first payload with fewer than two pieces, throws here,
                    // so the outer catch logs the problem and shows the generic message.
                    if (risultati.Rows.Count == 0)
                    {
                        throw new Exception("Nessun dato trovato in stamperiga.");
                    }

                    string[] Prime = risultati.Rows[0][2].ToString().Trim().Split('|');
                    if (Prime.Length < 2)
                    {
                        throw new Exception("Formato dati stamperiga non valido: " + risultati.Rows[0][2].ToString());
                    }

                    // Year and race from the first row drive the field query below; the main loop
                    // later overwrites them row by row.
                    anno = Prime[0];
                    gara = Prime[1];

                    // Entrant rows are filled by position: 0 Squadra, 1 Posizione, 2 Pettorale, 3
                    // Nome, 4 Nazione, 5 Data di Nascita, 6 to 13 the eight numbered columns, and
                    // 14 Totale. Remarks and Gara are set by name.
                    DataTable dtiscr = new DataTable();
                    dtiscr.Columns.Add("Squadra");
                    dtiscr.Columns.Add("Posizione");
                    dtiscr.Columns.Add("Pettorale");
                    dtiscr.Columns.Add("Nome");
                    dtiscr.Columns.Add("Nazione");
                    dtiscr.Columns.Add("Data di Nascita");
                    dtiscr.Columns.Add("1");
                    dtiscr.Columns.Add("2");
                    dtiscr.Columns.Add("3");
                    dtiscr.Columns.Add("4");
                    dtiscr.Columns.Add("5");
                    dtiscr.Columns.Add("6");
                    dtiscr.Columns.Add("7");
                    dtiscr.Columns.Add("8");
                    dtiscr.Columns.Add("Totale");
                    dtiscr.Columns.Add("Rank");
                    dtiscr.Columns.Add("Remarks");
                    dtiscr.Columns.Add("Anno");
                    dtiscr.Columns.Add("Gara");

                    // Pack table made of a Range label column plus twelve positional columns,
                    // which the code addresses by index 1 to 12.
                    DataTable dtPack = new DataTable();
                    dtPack.Columns.Add("Range");
                    dtPack.Columns.Add("1");
                    dtPack.Columns.Add("2");
                    dtPack.Columns.Add("3");
                    dtPack.Columns.Add("4");
                    dtPack.Columns.Add("5");
                    dtPack.Columns.Add("6");
                    dtPack.Columns.Add("7");
                    dtPack.Columns.Add("8");
                    dtPack.Columns.Add("9");
                    dtPack.Columns.Add("10");
                    dtPack.Columns.Add("11");
                    dtPack.Columns.Add("12");

                    // Header data for the second subreport, made of a single row of race details.
                    DataTable gara2 = new DataTable();
                    gara2.Columns.Add("DescrizioneGara");
                    gara2.Columns.Add("Specialita");
                    gara2.Columns.Add("NumeroPiattelli");
                    gara2.Columns.Add("Societa");
                    gara2.Columns.Add("Inizio");
                    gara2.Columns.Add("Fine");
                    gara2.Columns.Add("LogoI", typeof(string));

                    // Returns the distinct, non-blank fields used on the day held in giorno,
                    // sorted, one field per row.
                    sql = "SELECT CampoFisico FROM gestgaredb.batterie WHERE Anno = @anno AND Gara = @gara AND Data = @giorno " +
                    " AND CampoFisico IS NOT NULL " + " AND TRIM(CampoFisico) <> ''" + " GROUP BY CampoFisico ORDER BY CampoFisico";
                    DataTable tempoDt = queryParametri(sql, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara), new MySqlParameter("@giorno", giorno));

                    DataRow campiRow = dtPack.NewRow();
                    campiRow["Range"] = "Range";
                    // Every slot starts blank, so unfilled columns print empty instead of null.
                    for (int i = 1; i <= 12; i++)
                        campiRow[i] = "";

                    // col walks the twelve slots in order, and fields past the twelfth are
                    // dropped. For example, three fields fill columns 1 to 3 and columns 4 to 12
                    // stay blank.
                    int col = 1;
                    for (int r = 0; r < tempoDt.Rows.Count; r++)
                    {
                        if (col > 12) break;
                        if (tempoDt.Rows[r]["CampoFisico"] != DBNull.Value)
                        {
                            string campo = tempoDt.Rows[r]["CampoFisico"].ToString().Trim();
                            if (!string.IsNullOrWhiteSpace(campo))
                            {
                                campiRow[col] = campo;
                                col++;
                            }
                        }
                    }
                    dtPack.Rows.Add(campiRow);


                    // The Time row is added with every slot empty; nothing in this method writes
                    // times into it.
                    DataRow timeRow = dtPack.NewRow();
                    timeRow["Range"] = "Time";
                    for (int i = 1; i <= 12; i++)
                        timeRow[i] = "";
                    dtPack.Rows.Add(timeRow);

                    // Remembers the Squadra piece of the previous B line, so a change of group can
                    // be detected.
                    string curGara = "";

                    // ---------------------------
                    // SCELTA della LINGUA
                    // ---------------------------

                    bool sceltaLinguaFatta = false;


                    for (int i = 0; i < risultati.Rows.Count; i++)
                    {

                        string[] valori = risultati.Rows[i][2].ToString().Trim().Split('|');

                        //Lettura Anno e Gara                      
                        anno = valori[0];
                        gara = valori[1];

                        sql = "select Tipo_Competizione from programma where Anno = @anno and Gara = @gara";
                        // The competition type is queried for every row, even after the language
                        // has been settled.
                        DataTable tipoProgr = queryParametri(sql, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));

                        if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                        {
                            // già italiano, non serve chiedere e non faccio la lettura
                            if (tipoProgr.Rows.Count == 0)
                            {
                                LinguaProgramma = "it"; // già italiano, non serve chiedere
                            }
                            else
                            {
                                if (tipoProgr.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                                {
                                    LinguaProgramma = "it"; // già italiano, non serve chiedere
                                }
                                else
                                {
                                    string tipo = tipoProgr.Rows[0]["Tipo_Competizione"].ToString().Trim();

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


                                        // The handlers set both the field and the captured local
                                        // flag before closing, so the loop sees the choice once
                                        // the dialog returns.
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
                                        // closed without a button, the flag stays false and the
                                        // next row of an international competition asks again.
                                        finestra.ShowDialog();
                                    }
                                    else
                                    {
                                        LinguaProgramma = "it"; // nazionale o altro valore
                                    }
                                }
                            }
                        }

                        // Rows whose third piece is neither B nor A add nothing to either table.
                        string tipoRiga = valori[2]; // "B" o "A"
                        if (tipoRiga == "B")
                        {
                            string cGara = valori[3];
                            // A blank row is inserted whenever the group changes, but never before
                            // the first group. For example, Squadra values 1, 1, 2 give row, row,
                            // blank row, row.
                            if (curGara != "" && curGara != cGara)
                            {
                                dtiscr.Rows.Add(dtiscr.NewRow());
                            }
                            curGara = cGara;

                            DataRow rowIscr = dtiscr.NewRow();
                            int max1 = 0;
                            // Copies pieces 3 up to the third-last into columns 0 onward, and max1
                            // ends at the piece count minus 11. With 15 pieces, columns 0 to 9 are
                            // filled, max1 is 4, and columns 10 to 13 are padded below. With 19
                            // pieces, columns 0 to 13 are filled and nothing is padded.
                            for (int y = 3; y < valori.Length - 2; y++)
                            {
                                rowIscr[y - 3] = valori[y];
                                max1 = y - 8;
                            }
                            // Pads the numbered columns from index 6 + max1 up to 13 with empty
                            // text.
                            for (int f = max1 + 1; f <= 8; f++)
                            {
                                rowIscr[5 + f] = "";
                            }
                            // Totale takes the second-to-last piece; the last piece is not copied
                            // into the row.
                            rowIscr[14] = valori[valori.Length - 2];

                            // A total of 0 prints as blank.
                            if (rowIscr[14]?.ToString().Trim() == "0")
                            {
                                rowIscr[14] = "";
                            }

                            // Gara is set from the race field for every entrant row, whatever the
                            // copy loop put in the other columns.
                            rowIscr["Gara"] = gara;

                            // Aggiorna Remarks solo se la descrizione dello stato non è vuota
                            string nomeGara = rowIscr["Nome"]?.ToString()?.Trim() ?? "";
                            // The status is found by the exact Cognome_Nome stored in iscrizioni.
                            // The LEFT JOIN keeps enrolments with no matching status code, which
                            // then give a null DesBreve.
                            sql = "SELECT gestgaredb.Tabstatus.DesBreve FROM gestgaredb.iscrizioni " +
                                  "LEFT JOIN gestgaredb.Tabstatus ON gestgaredb.Tabstatus.Codice = gestgaredb.iscrizioni.Status " +
                                  "WHERE gestgaredb.iscrizioni.anno = @anno AND gestgaredb.iscrizioni.gara = @gara AND gestgaredb.iscrizioni.Cognome_Nome = @nome";
                            DataTable statusRow = queryParametri(sql, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara), new MySqlParameter("@nome", nomeGara));
                            // Only the first match is used; no match, or a null or blank
                            // description, leaves Remarks unset.
                            if (statusRow.Rows.Count > 0)
                            {
                                var descStatus = statusRow.Rows[0]["DesBreve"];
                                if (descStatus != DBNull.Value && !string.IsNullOrWhiteSpace(descStatus.ToString()))
                                {
                                    rowIscr["Remarks"] = descStatus.ToString().Trim();
                                }
                            }

                            dtiscr.Rows.Add(rowIscr);
                        }
                        else if (tipoRiga == "A")
                        {
                            // In an A line, piece 3 is the Range label and pieces 4 to 15 fill
                            // columns 1 to 12. For example, 10 pieces fill columns 1 to 6 and
                            // leave 7 to 12 blank; pieces past the fifteenth are ignored.
                            DataRow rowPack = dtPack.NewRow();

                            if (valori.Length > 3)
                            {
                                rowPack["Range"] = valori[3];
                            }
                            else
                            {
                                rowPack["Range"] = "";
                            }

                            for (int f = 1; f <= 12; f++)
                            {
                                int idx = f + 3;
                                if (idx < valori.Length)
                                {
                                    rowPack[f] = valori[idx];
                                }
                                else
                                {
                                    rowPack[f] = "";
                                }
                            }
                            dtPack.Rows.Add(rowPack);
                        }
                    }

                    // Query per ottenere le informazioni della gara
                    sql = "select * from programma where Anno = @anno and Gara = @gara";
                    // Uses the anno and gara left by the last queued row. Rows[0] throws when the
                    // race is missing from programma, and again when the specialty code has no
                    // description.
                    var risultatiGara = queryParametri(sql, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    sql = "select Descrizione from tabspecialita where Codice = @codice";
                    var risultatiSpecialita = queryParametri(sql, conn, new MySqlParameter("@codice", risultatiGara.Rows[0]["Specialita"].ToString().Trim()));

                    // Query per ottenere la data della gara
                    sql = "SELECT Anno, Gara, Data, Giorno FROM gestgaredb.batterie WHERE Anno = @anno AND Gara = @gara AND Data = @giorno" + " GROUP BY Anno, Gara, Data, Giorno";
                    // Reads the heat row for giorno; Rows[0] throws when no heat is recorded for
                    // that day, which sends control to the catch.
                    var risultatiGiorno = queryParametri(sql, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara), new MySqlParameter("@giorno", giorno));
                    var LaData = risultatiGiorno.Rows[0]["Giorno"].ToString();

                    // Imposta il report
                    var rpt = new StartListOris_NEW_VERSION_RPT();
                    // The viewer is pointed at the report before any data is bound; it is cleared
                    // and reassigned once everything is set.
                    crptw.ReportSource = rpt;

                    // Compila il report con i risultati della query
                    rpt.Database.Tables["DataTable1"].SetDataSource(dtiscr);
                    // The pack subreport's stored connections are cleared before its in-memory
                    // table is bound.
                    rpt.Subreports[0].DataSourceConnections.Clear();
                    rpt.Subreports[0].SetDataSource(dtPack);

                    DataRow dr = gara2.NewRow();
                    dr["DescrizioneGara"] = risultatiGara.Rows[0]["Denominazione1"];
                    dr["Specialita"] = risultatiSpecialita.Rows[0]["Descrizione"];
                    dr["NumeroPiattelli"] = risultatiGara.Rows[0]["Piattelli_Ind"];


                    string dataInizio = risultatiGara.Rows[0]["Data_Inizio"].ToString().Trim();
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

                    dr["Societa"] = risultatiGara.Rows[0]["Nome_Societa"];

                    var LogoI = leggi_ini_File("C:\\GestGare25\\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    if (LogoI is null || LogoI.Trim() == "")
                    {
                        dr["LogoI"] = "";
                    }
                    else
                    {
                        dr["LogoI"] = LogoI;
                    }

                    gara2.Rows.Add(dr);

                    rpt.Database.Tables["DataTable1"].SetDataSource(dtiscr);
                    // Compila il report con i risultati della query
                    rpt.Subreports[1].SetDataSource(gara2);

                    // Parametro in lingua....
                    rpt.SetParameterValue("Lingua", LinguaProgramma);

                    // Mostra il Report.
                    crptw.ReportSource = null;
                    // Reassigning the source after clearing it makes the viewer take the filled
                    // report with the Lingua parameter set.
                    crptw.ReportSource = rpt;

                    // ANT leaves the report in the viewer. Any value other than ANT or STM does
                    // the same and keeps the form open.
                    if (modostampa == "ANT")
                    {
                        // Anteprima del report
                    }
                    else if (modostampa == "STM")
                    {
                        // First throws when no installed printer is flagged as the default. That
                        // error, and any printing error, shows its own message here and does not
                        // reach the logging catch.
                        try
                        {
                            // Individua automaticamente la stampante predefinita installata
                            string defaultPrinter = PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            rpt.PrintOptions.PrinterName = defaultPrinter;

                            // Imposta il formato carta A4 e stampa
                            rpt.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            // Prints one copy, not collated, with start and end page 0, on A4
                            // paper and the default printer.
                            rpt.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            // After this message the form still closes, because Close follows the
                            // try/catch.
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // Chiudi il form
                        this.Close();
                    }

                }
            }
            catch (Exception ex)
            {
                // The log entry holds the method name, the error text followed by the last SQL
                // attempted, and the year and race with 0 substituted for empty values.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }


        }


    }
}
