/*
 * Builds and shows Crystal Reports printouts for a competition: two layouts of the officials'
 * sheet and a participation declaration. Each method reads encrypted connection settings from an
 * ini file, opens a MySQL connection, and loads the pipe-separated print lines stored in
 * stamperiga under the form's current id. It then looks up the competition in programma. When the
 * shared LinguaProgramma value is "it" and the competition type is "I", a modal dialog lets the
 * user pick the report language, and that choice stays in LinguaProgramma for later calls. The
 * lines are reshaped into DataTables, bound to a report and shown in the crptw viewer.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Data.OleDb;
using MySql.Data.MySqlClient;
using System.Drawing.Printing;
using System.Reflection;
using System.Security.Cryptography;
using GestGareC_Controller;


namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        #region FUNCTIONS

        /// <summary>
        /// Fills the vertical officials' report with twelve field/name slots per report row, a
        /// header subreport built from programma, and the Coordinatore and Lingua parameters. It
        /// returns without touching the viewer when no print lines exist for id. Any exception from
        /// the database or report steps is logged with the last query text and reported with a
        /// generic message. When modostampa is "STM" it also prints to the default printer and
        /// closes the form.
        /// </summary>
        private void UfficialiDiGara()
        {
            // Declared before the try so the catch block can log whichever query was built or run
            // last when a step failed.
            string sQuery = "";

            // Connection settings come from the "Generale" section of this ini file, and each
            // value is stored encrypted.
            IniFile IniCon = new IniFile("GestGareCMySQL.ini");

            // All five values go through AES_Decrypt with the same key. These calls sit outside
            // the try, so an exception here is neither logged nor shown by the catch below and
            // goes to the caller.
            string serverIP = AES_Decrypt(IniCon.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string userDB = AES_Decrypt(IniCon.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string passwordDb = AES_Decrypt(IniCon.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string portIp = AES_Decrypt(IniCon.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSlMode = AES_Decrypt(IniCon.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // SslMode=Required is added when the flag decrypts to "S" or to an empty string. Any
            // other value leaves SslMode out, so the MySQL driver's default applies. Compression
            // is always requested and the database name is fixed to gestgaredb.
            string connectionString = "server=" + serverIP + @";database=gestgaredb;uid=" + userDB + @";port=" + portIp + ";" + "UseCompression=True;Pwd=" + passwordDb + ";" + ("S" == SSlMode || "" == SSlMode ? "SslMode=Required;" : "");
            try
            {
                // The using block disposes the connection on every exit, including the early
                // return when no lines are found and any exception handled by the outer catch.
                using (MySqlConnection cn = new MySqlConnection(connectionString))
                {
                    cn.Open();

                    // Ordering by Progressivo makes the report slots follow the stored sequence.
                    // EscapeString escapes quotes inside the id literal, and a null id becomes an
                    // empty string.
                    sQuery = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id ?? "") + "' order by Progressivo";
                    DataTable dt = new DataTable();
                    // query runs the text on the open connection and returns its result table, so
                    // the DataTable created on the line above is replaced.
                    dt = query(sQuery, cn);

                    // Only the dialog button handlers set this flag, and it is still false when
                    // tested below, so the dialog condition depends on LinguaProgramma alone.
                    bool sceltaLinguaFatta = false;
                    // With no lines for this id nothing is bound, and the viewer keeps whatever
                    // report source it had before.
                    if (dt.Rows.Count == 0) return;

                    // Column index 2 of the first row holds a pipe-separated line. Its first two
                    // parts become the year and competition for every later lookup and for every
                    // report row, and its second-to-last part becomes the coordinator. For a line
                    // of 7 parts, sSplit.Length - 2 is 5, so index 5 is used. A trailing pipe
                    // makes the last part empty, so the coordinator is then the last non-empty
                    // part.
                    string[] sSplit = dt.Rows[0][2].ToString().Trim().Split('|');
                    string sAnno = sSplit[0];
                    string sGara = sSplit[1];
                    string sCoordinatore = sSplit[sSplit.Length - 2];
                    // Field slots per report row; it also fixes how many Campi/Nome column groups
                    // are created below.
                    int iRighe = 12;

                    // Only Tipo_Competizione is read here, to decide whether the language choice
                    // is offered.
                    sQuery = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(sAnno) + @"' and Gara = '" + MySqlHelper.EscapeString(sGara) + "'";
                    DataTable dtGare = query(sQuery, cn);

                    // The choice is offered only while LinguaProgramma is "it". LinguaProgramma is
                    // not a local, so once an earlier call has set it to "en", the dialog is
                    // skipped and the English labels stay in effect.
                    if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                    {
                        // When no competition matches, the language stays Italian.
                        if (dtGare.Rows.Count == 0)
                        {
                            LinguaProgramma = "it";

                        }
                        else
                        {
                            // A null competition type also keeps Italian.
                            if (dtGare.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                            {
                                LinguaProgramma = "it";

                            }
                            else
                            {
                                // Only a trimmed type of exactly "I" opens the dialog. Any other
                                // value, including a lowercase "i", forces Italian.
                                if (dtGare.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    // A fixed-size modal window built in code. Its two buttons are
                                    // the only controls that change the language.
                                    Form finestra = new Form
                                    {
                                        Text = "Scelta della Lingua del report",
                                        Width = 450,
                                        Height = 180,
                                        StartPosition = FormStartPosition.CenterScreen,
                                        FormBorderStyle = FormBorderStyle.FixedDialog,
                                        MaximizeBox = false,
                                        MinimizeBox = false
                                    };

                                    // The bold font is derived from the default font of a
                                    // throwaway Label, so it matches the standard control font.
                                    Label lbl = new Label
                                    {
                                        Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?",
                                        Font = new Font(new Label().Font, FontStyle.Bold),
                                        Left = 20,
                                        Top = 20,
                                        Width = 390,
                                        Height = 50
                                    };
                                    finestra.Controls.Add(lbl);

                                    // The Italian and English buttons sit side by side at the same
                                    // height inside the 450 by 180 window.
                                    Button btnItaliano = new Button
                                    {
                                        Text = "Italiano",
                                        Font = new Font(new Button().Font, FontStyle.Bold),
                                        Left = 80,
                                        Top = 90,
                                        Width = 120,
                                        Height = 30
                                    };
                                    finestra.Controls.Add(btnItaliano);

                                    Button btnInglese = new Button
                                    {
                                        Text = "Inglese",
                                        Font = new Font(new Button().Font, FontStyle.Bold),
                                        Left = 230,
                                        Top = 90,
                                        Width = 120,
                                        Height = 30
                                    };
                                    finestra.Controls.Add(btnInglese);

                                    // Each handler captures the local flag and the dialog, sets
                                    // the language and closes the window, which lets ShowDialog
                                    // below return.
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
                                    // ShowDialog blocks until the window closes. Closing it with
                                    // the title-bar button runs neither handler, so
                                    // LinguaProgramma keeps "it".
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    // Any type other than "I" resets the language to Italian.
                                    LinguaProgramma = "it";
                                }
                            }
                        }
                    }

                    // A wide table for the report's DataTable1: Anno, Gara, then one Campi column
                    // and four Nome columns for each of the 12 slots, which gives 2 + 12 × 5 = 62
                    // columns.
                    DataTable dtNew = new DataTable();
                    dtNew.Columns.Add("Anno");
                    dtNew.Columns.Add("Gara");

                    for (int i = 1; i <= iRighe; i++)
                    {
                        dtNew.Columns.Add("Campi" + i.ToString());
                        dtNew.Columns.Add("Nome1_" + i.ToString());
                        dtNew.Columns.Add("Nome2_" + i.ToString());
                        dtNew.Columns.Add("Nome3_" + i.ToString());
                        dtNew.Columns.Add("Nome4_" + i.ToString());
                    }

                    // iCnt counts the lines consumed across the whole loop, and iCnt % iRighe
                    // gives the slot within the current report row.
                    int iCnt = 0;
                    // dr holds the report row being filled; it is null whenever no partial row is
                    // pending.
                    DataRow dr = null;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each line is read from index 2 onward: field number, then up to four
                        // names. A line with fewer than three parts makes vs[2] throw, which ends
                        // in the outer catch.
                        string[] vs = dt.Rows[i][2].ToString().Trim().Split('|');
                        // A new report row starts at every multiple of 12, and each one carries
                        // the year and competition taken from the first line.
                        if (iCnt % iRighe == 0)
                        {
                            dr = dtNew.NewRow();
                            dr["Anno"] = sAnno;
                            dr["Gara"] = sGara;
                        }
                        // Slot number from 1 to 12. For example, iCnt 13 gives 13 % 12 + 1 = 2,
                        // the second slot of the second report row.
                        int j = iCnt % iRighe + 1;

                        // Any language other than "it" uses the English prefix. The field number
                        // is copied as text.
                        if (LinguaProgramma == "it")
                        {
                            dr["Campi" + j.ToString()] = "CAMPO " + vs[2];
                        }
                        else
                        {
                            dr["Campi" + j.ToString()] = "RANGE " + vs[2];
                        }

                        // Names default to empty, so short lines still fill all four Nome columns.
                        // For example, a 5-part line sets Nome1 and Nome2 and leaves Nome3 and
                        // Nome4 empty.
                        string n1 = "";
                        string n2 = "";
                        string n3 = "";
                        string n4 = "";

                        if (vs.Length > 3) n1 = vs[3];
                        if (vs.Length > 4) n2 = vs[4];
                        if (vs.Length > 5) n3 = vs[5];
                        if (vs.Length > 6) n4 = vs[6];
                        dr["Nome1_" + j.ToString()] = n1;
                        dr["Nome2_" + j.ToString()] = n2;
                        dr["Nome3_" + j.ToString()] = n3;
                        dr["Nome4_" + j.ToString()] = n4;
                        // The counter is advanced before the check, so the row is added right
                        // after its 12th slot is filled.
                        iCnt += 1;
                        if (iCnt % iRighe == 0)
                        {
                            dtNew.Rows.Add(dr);
                            // Clearing dr tells the check after the loop that this row is already
                            // in the table.
                            dr = null;
                        }
                    }
                    // Adds a last, partly filled row. With 30 lines, rows complete at 12 and 24,
                    // and the remaining 6 lines land here with slots 7 to 12 left null.
                    if (dr != null)
                    {
                        dtNew.Rows.Add(dr);
                    }

                    // Full programma row for the header. dtH.Rows[0] below requires the
                    // competition to exist; otherwise the index error is caught and logged with
                    // this query.
                    sQuery = "select * from programma where Anno = '" + MySqlHelper.EscapeString(sAnno) + @"' and Gara = '" + MySqlHelper.EscapeString(sGara) + "'";
                    DataTable dtH = query(sQuery, cn);

                    // The trimmed specialty code from programma is resolved to its description. If
                    // there is no match, dtSpecialita.Rows[0] throws and the error is logged with
                    // this query.
                    sQuery = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(dtH.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable dtSpecialita = query(sQuery, cn);

                    // A single-row table bound to the first subreport as the page header.
                    DataTable dtNuova = new DataTable();                     // Data Table per generare la testata
                    dtNuova.Columns.Add("DescrizioneGara");                      // Descrizione gara da programma
                    dtNuova.Columns.Add("Specialita");                           // Specialita da tabella specialità
                    dtNuova.Columns.Add("NumeroPiattelli");                      // Numero di piattelli da programma
                    dtNuova.Columns.Add("Societa");                               // Inserire nome organizzatore
                    dtNuova.Columns.Add("Inizio");                               // Campo data da programma inizio gara
                    dtNuova.Columns.Add("Fine");                                 // Campo data da programma fine gara 
                    dtNuova.Columns.Add("LogoI", typeof(string));                // Campo logo intestazione

                    DataRow drNuova = dtNuova.NewRow();

                    // Gara
                    drNuova["DescrizioneGara"] = dtH.Rows[0]["Denominazione1"];

                    // Specialita
                    drNuova["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];

                    // Numero piattelli
                    drNuova["NumeroPiattelli"] = dtH.Rows[0]["Piattelli_Ind"];

                    // Campo data inizio da programma
                    string sDataInizio = dtH.Rows[0]["Data_Inizio"].ToString().Trim();
                    // Both TryParse and the "dd MMMM yyyy" format use the machine's current
                    // culture, so month names follow that culture rather than LinguaProgramma.
                    // Text that does not parse leaves an empty cell.
                    DateTime dtInizio;
                    if (DateTime.TryParse(sDataInizio, out dtInizio))
                    {
                        drNuova["Inizio"] = dtInizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        drNuova["Inizio"] = "";
                    }
                    //
                    // Campo data fine da programma
                    string sDataFine = dtH.Rows[0]["Data_Fine"].ToString().Trim();
                    // The end date follows the same rule as the start date.
                    DateTime dtFine;
                    if (DateTime.TryParse(sDataFine, out dtFine))
                    {
                        drNuova["Fine"] = dtFine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        drNuova["Fine"] = "";
                    }

                    // Campo Organizzatore
                    drNuova["Societa"] = dtH.Rows[0]["Nome_Societa"];

                    // Logo di intestazione
                    string sPathLogoI = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    // A missing or blank logo path is stored as empty text, so the header column
                    // is never null.
                    if (sPathLogoI == null || sPathLogoI.Trim() == "")
                    {
                        drNuova["LogoI"] = "";
                    }
                    else
                    {
                        drNuova["LogoI"] = sPathLogoI;
                    }

                    // aggiunge il record alla Table del Subreport
                    dtNuova.Rows.Add(drNuova);

                    // Binding order: the detail table goes to DataTable1, the header table to the
                    // subreport at index 0, then the two parameters are set. The header depends on
                    // that subreport staying first in the report.
                    UfficialiDiGaraRPT crpGara = new UfficialiDiGaraRPT();
                    crptw.ReportSource = crpGara;
                    crpGara.Database.Tables["DataTable1"].SetDataSource(dtNew);
                    crpGara.Subreports[0].SetDataSource(dtNuova);
                    crpGara.SetParameterValue("Coordinatore", sCoordinatore);
                    crpGara.SetParameterValue("Lingua", LinguaProgramma);

                    // Clearing and reassigning ReportSource makes the viewer load the report again
                    // after its data and parameters were set.
                    crptw.ReportSource = null;
                    crptw.ReportSource = crpGara;
                    // "ANT" leaves the report in the viewer only. Only "STM" prints, and any other
                    // value behaves like "ANT".
                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {

                        //
                        // Stampa Definitiva

                        try
                        {
                            // The default printer is found by testing each installed printer name
                            // with a new PrinterSettings. If no printer is the default, First
                            // throws and the inner catch shows the message.
                            crpGara.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                            .Cast<string>()
                            .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            // PrintToPrinter(1, false, 0, 0) prints one uncollated copy, and start
                            // and end pages of 0 print every page.
                            crpGara.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            //Code to Print using Crystal Report's PrintToPrinter Method
                            crpGara.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after the print attempt whether or not printing
                        // succeeded.
                        Close();
                    }
                }

            }
            catch (Exception Errore)
            {
                // Empty anno or gara values are logged as "0". The message carries the last query
                // text, which points to the step that failed.
                scrivilog(MethodBase.GetCurrentMethod().Name, Errore.Message + " " + sQuery, anno=="" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Runs the same steps as UfficialiDiGara, with the same lines, header, parameters,
        /// language choice and print behavior. The only difference is that the data is bound to the
        /// UfficialiDiGaraOrizzontali_NEW_RPT layout.
        /// </summary>
        private void UfficialiDiGaraOrizzontale()
        {
            // Kept outside the try so the catch can log the query in progress.
            string sQuery = "";

            IniFile IniCon = new IniFile("GestGareCMySQL.ini");

            // The same five encrypted settings are read and decrypted; a failure here happens
            // before the try.
            string serverIP = AES_Decrypt(IniCon.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string userDB = AES_Decrypt(IniCon.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string passwordDb = AES_Decrypt(IniCon.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string portIp = AES_Decrypt(IniCon.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSlMode = AES_Decrypt(IniCon.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // This connection string is identical to the one in UfficialiDiGara: SslMode=Required
            // is added for "S" or empty.
            string connectionString = "server=" + serverIP + @";database=gestgaredb;uid=" + userDB + @";port=" + portIp + ";" + "UseCompression=True;Pwd=" + passwordDb + ";" + ("S" == SSlMode || "" == SSlMode ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection cn = new MySqlConnection(connectionString))
                {
                    cn.Open();

                    // Lines for the current id, ordered by Progressivo.
                    sQuery = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id ?? "") + "' order by Progressivo";
                    DataTable dt = new DataTable();
                    dt = query(sQuery, cn);

                    bool sceltaLinguaFatta = false;
                    // With no lines the method ends and the viewer keeps its previous content.
                    if (dt.Rows.Count == 0) return;

                    // Year, competition and coordinator come only from the first line's parts 0, 1
                    // and Length - 2.
                    string[] sSplit = dt.Rows[0][2].ToString().Trim().Split('|');
                    string sAnno = sSplit[0];
                    string sGara = sSplit[1];
                    string sCoordinatore = sSplit[sSplit.Length - 2];
                    int iRighe = 12;

                    sQuery = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(sAnno) + @"' and Gara = '" + MySqlHelper.EscapeString(sGara) + "'";
                    DataTable dtGare = query(sQuery, cn);

                    // The dialog appears only while LinguaProgramma is "it" and the type is "I".
                    // This method shares that value with the other two, so a choice made here
                    // carries over to them.
                    if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                    {
                        if (dtGare.Rows.Count == 0)
                        {
                            LinguaProgramma = "it";

                        }
                        else
                        {
                            if (dtGare.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                            {
                                LinguaProgramma = "it";

                            }
                            else
                            {
                                // A trimmed "I" is the only type that opens the choice.
                                if (dtGare.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    Form finestra = new Form
                                    {
                                        Text = "Scelta della Lingua del report",
                                        Width = 450,
                                        Height = 180,
                                        StartPosition = FormStartPosition.CenterScreen,
                                        FormBorderStyle = FormBorderStyle.FixedDialog,
                                        MaximizeBox = false,
                                        MinimizeBox = false
                                    };

                                    Label lbl = new Label
                                    {
                                        Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?",
                                        Font = new Font(new Label().Font, FontStyle.Bold),
                                        Left = 20,
                                        Top = 20,
                                        Width = 390,
                                        Height = 50
                                    };
                                    finestra.Controls.Add(lbl);

                                    Button btnItaliano = new Button
                                    {
                                        Text = "Italiano",
                                        Font = new Font(new Button().Font, FontStyle.Bold),
                                        Left = 80,
                                        Top = 90,
                                        Width = 120,
                                        Height = 30
                                    };
                                    finestra.Controls.Add(btnItaliano);

                                    Button btnInglese = new Button
                                    {
                                        Text = "Inglese",
                                        Font = new Font(new Button().Font, FontStyle.Bold),
                                        Left = 230,
                                        Top = 90,
                                        Width = 120,
                                        Height = 30
                                    };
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
                                    // The method waits here until the dialog closes; closing it
                                    // without a button keeps Italian.
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it";
                                }
                            }
                        }
                    }

                    // The same 62-column layout is used, since the landscape report reads the same
                    // DataTable1 shape.
                    DataTable dtNew = new DataTable();
                    dtNew.Columns.Add("Anno");
                    dtNew.Columns.Add("Gara");

                    for (int i = 1; i <= iRighe; i++)
                    {
                        dtNew.Columns.Add("Campi" + i.ToString());
                        dtNew.Columns.Add("Nome1_" + i.ToString());
                        dtNew.Columns.Add("Nome2_" + i.ToString());
                        dtNew.Columns.Add("Nome3_" + i.ToString());
                        dtNew.Columns.Add("Nome4_" + i.ToString());
                    }

                    int iCnt = 0;
                    DataRow dr = null;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Lines are packed twelve per report row, as in the vertical layout.
                        string[] vs = dt.Rows[i][2].ToString().Trim().Split('|');
                        if (iCnt % iRighe == 0)
                        {
                            dr = dtNew.NewRow();
                            dr["Anno"] = sAnno;
                            dr["Gara"] = sGara;
                        }
                        // The slot index runs from 1 to 12 within the current report row.
                        int j = iCnt % iRighe + 1;

                        if (LinguaProgramma == "it")
                        {
                            dr["Campi" + j.ToString()] = "CAMPO " + vs[2];
                        }
                        else
                        {
                            dr["Campi" + j.ToString()] = "RANGE " + vs[2];
                        }

                        string n1 = "";
                        string n2 = "";
                        string n3 = "";
                        string n4 = "";

                        if (vs.Length > 3) n1 = vs[3];
                        if (vs.Length > 4) n2 = vs[4];
                        if (vs.Length > 5) n3 = vs[5];
                        if (vs.Length > 6) n4 = vs[6];
                        dr["Nome1_" + j.ToString()] = n1;
                        dr["Nome2_" + j.ToString()] = n2;
                        dr["Nome3_" + j.ToString()] = n3;
                        dr["Nome4_" + j.ToString()] = n4;
                        iCnt += 1;
                        if (iCnt % iRighe == 0)
                        {
                            dtNew.Rows.Add(dr);
                            dr = null;
                        }
                    }
                    // A trailing partial row is added so that lines beyond the last full dozen are
                    // kept.
                    if (dr != null)
                    {
                        dtNew.Rows.Add(dr);
                    }

                    // The header values come from the first programma row; if there is none, the
                    // error goes to the catch with this query.
                    sQuery = "select * from programma where Anno = '" + MySqlHelper.EscapeString(sAnno) + @"' and Gara = '" + MySqlHelper.EscapeString(sGara) + "'";
                    DataTable dtH = query(sQuery, cn);

                    // Resolves the specialty description; no match throws at Rows[0].
                    sQuery = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(dtH.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable dtSpecialita = query(sQuery, cn);

                    DataTable dtNuova = new DataTable();                     // Data Table per generare la testata
                    dtNuova.Columns.Add("DescrizioneGara");                      // Descrizione gara da programma
                    dtNuova.Columns.Add("Specialita");                           // Specialita da tabella specialità
                    dtNuova.Columns.Add("NumeroPiattelli");                      // Numero di piattelli da programma
                    dtNuova.Columns.Add("Societa");                               // Inserire nome organizzatore
                    dtNuova.Columns.Add("Inizio");                               // Campo data da programma inizio gara
                    dtNuova.Columns.Add("Fine");                                 // Campo data da programma fine gara 
                    dtNuova.Columns.Add("LogoI", typeof(string));                // Campo logo intestazione

                    DataRow drNuova = dtNuova.NewRow();

                    // Gara
                    drNuova["DescrizioneGara"] = dtH.Rows[0]["Denominazione1"];

                    // Specialita
                    drNuova["Specialita"] = dtSpecialita.Rows[0]["Descrizione"];

                    // Numero piattelli
                    drNuova["NumeroPiattelli"] = dtH.Rows[0]["Piattelli_Ind"];

                    // Campo data inizio da programma
                    string sDataInizio = dtH.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime dtInizio;
                    // Dates are parsed and formatted in the current culture; unparsable text gives
                    // an empty value.
                    if (DateTime.TryParse(sDataInizio, out dtInizio))
                    {
                        drNuova["Inizio"] = dtInizio.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        drNuova["Inizio"] = "";
                    }
                    //
                    // Campo data fine da programma
                    string sDataFine = dtH.Rows[0]["Data_Fine"].ToString().Trim();
                    DateTime dtFine;
                    if (DateTime.TryParse(sDataFine, out dtFine))
                    {
                        drNuova["Fine"] = dtFine.ToString("dd MMMM yyyy");
                    }
                    else
                    {
                        drNuova["Fine"] = "";
                    }

                    // Campo Organizzatore
                    drNuova["Societa"] = dtH.Rows[0]["Nome_Societa"];

                    // Logo di intestazione
                    string sPathLogoI = leggi_ini_File(@"C:\GestGare25\gestgarecstampe.ini", "Generale", "LogoIntestazione");
                    // A blank or missing logo path becomes empty text.
                    if (sPathLogoI == null || sPathLogoI.Trim() == "")
                    {
                        drNuova["LogoI"] = "";
                    }
                    else
                    {
                        drNuova["LogoI"] = sPathLogoI;
                    }

                    // aggiunge il record alla Table del Subreport
                    dtNuova.Rows.Add(drNuova);

                    // The landscape report receives the same detail table, header table and
                    // parameters as the vertical one.
                    UfficialiDiGaraOrizzontali_NEW_RPT crpGara = new UfficialiDiGaraOrizzontali_NEW_RPT();
                    crptw.ReportSource = crpGara;
                    crpGara.Database.Tables["DataTable1"].SetDataSource(dtNew);
                    crpGara.Subreports[0].SetDataSource(dtNuova);
                    crpGara.SetParameterValue("Coordinatore", sCoordinatore);
                    crpGara.SetParameterValue("Lingua", LinguaProgramma);

                    // Rebinding after setting data makes the viewer show the filled report.
                    crptw.ReportSource = null;
                    crptw.ReportSource = crpGara;
                    // Only "STM" prints; "ANT" and other values only preview.
                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {

                        //
                        // Stampa Definitiva

                        try
                        {
                            // The default printer is looked up by name; if none exists, the error
                            // is shown by the inner catch.
                            crpGara.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters
                            .Cast<string>()
                            .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            crpGara.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            //Code to Print using Crystal Report's PrintToPrinter Method
                            crpGara.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after printing, even when the print attempt failed.
                        Close();
                    }
                }

            }
            catch (Exception Errore)
            {
                // Logs the method name, error and last query, with empty year or competition
                // recorded as "0".
                scrivilog(MethodBase.GetCurrentMethod().Name, Errore.Message + " " + sQuery, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        /// <summary>
        /// Binds the participation declaration: each stored Stampa line for id becomes one Testo
        /// row, and the Lingua parameter is set. Unlike the officials' reports, it does not stop on
        /// an empty result. It takes the competition from the anno and gara members rather than
        /// from the lines, and it never prints or closes the form.
        /// </summary>
        private void DichiarazionePartecipazione2()
        {
            // Outside the try so the catch can include it in the log.
            string sQuery = "";

            IniFile IniCon = new IniFile("GestGareCMySQL.ini");

            // The connection settings are decrypted as in the other two methods, before the try.
            string serverIP = AES_Decrypt(IniCon.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string userDB = AES_Decrypt(IniCon.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string passwordDb = AES_Decrypt(IniCon.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string portIp = AES_Decrypt(IniCon.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string SSlMode = AES_Decrypt(IniCon.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");

            // The same connection string rules apply: SslMode=Required for "S" or empty.
            string connectionString = "server=" + serverIP + @";database=gestgaredb;uid=" + userDB + @";port=" + portIp + ";" + "UseCompression=True;Pwd=" + passwordDb + ";" + ("S" == SSlMode || "" == SSlMode ? "SslMode=Required;" : "");
            try
            {
                using (MySqlConnection cn = new MySqlConnection(connectionString))
                {
                    cn.Open();

                    // Only the Stampa column is needed, ordered by Progressivo.
                    sQuery = "select Stampa from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id ?? "") + "' order by Progressivo";
                    DataTable dt = new DataTable();
                    dt = query(sQuery, cn);

                    // A one-column table matching the report's DataTable1; the lines are copied
                    // unchanged.
                    DataTable dtNew = new DataTable();
                    dtNew.Columns.Add("Testo");

                    bool sceltaLinguaFatta = false;

                    // A null anno or gara becomes an empty string; when no competition matches,
                    // the language stays Italian.
                    sQuery = "select Tipo_Competizione from programma where Anno = '" + MySqlHelper.EscapeString(anno ?? "") + @"' and Gara = '" + MySqlHelper.EscapeString(gara ?? "") + "'";
                    DataTable dtGare = query(sQuery, cn);

                    // The same language rule applies: the dialog appears only for "it" together
                    // with type "I".
                    if (LinguaProgramma == "it" && !sceltaLinguaFatta)
                    {
                        if (dtGare.Rows.Count == 0)
                        {
                            LinguaProgramma = "it";

                        }
                        else
                        {
                            if (dtGare.Rows[0]["Tipo_Competizione"] == DBNull.Value)
                            {
                                LinguaProgramma = "it";

                            }
                            else
                            {
                                // Only a trimmed "I" offers English.
                                if (dtGare.Rows[0]["Tipo_Competizione"].ToString().Trim() == "I")
                                {
                                    Form finestra = new Form
                                    {
                                        Text = "Scelta della Lingua del report",
                                        Width = 450,
                                        Height = 180,
                                        StartPosition = FormStartPosition.CenterScreen,
                                        FormBorderStyle = FormBorderStyle.FixedDialog,
                                        MaximizeBox = false,
                                        MinimizeBox = false
                                    };

                                    Label lbl = new Label
                                    {
                                        Text = "La competizione è di tipo internazionale.\n\nIn che lingua vuoi eseguire il report?",
                                        Font = new Font(new Label().Font, FontStyle.Bold),
                                        Left = 20,
                                        Top = 20,
                                        Width = 390,
                                        Height = 50
                                    };
                                    finestra.Controls.Add(lbl);

                                    Button btnItaliano = new Button
                                    {
                                        Text = "Italiano",
                                        Font = new Font(new Button().Font, FontStyle.Bold),
                                        Left = 80,
                                        Top = 90,
                                        Width = 120,
                                        Height = 30
                                    };
                                    finestra.Controls.Add(btnItaliano);

                                    Button btnInglese = new Button
                                    {
                                        Text = "Inglese",
                                        Font = new Font(new Button().Font, FontStyle.Bold),
                                        Left = 230,
                                        Top = 90,
                                        Width = 120,
                                        Height = 30
                                    };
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
                                    // Blocks until a button or the title-bar close ends the
                                    // dialog.
                                    finestra.ShowDialog();
                                }
                                else
                                {
                                    LinguaProgramma = "it";
                                }
                            }
                        }
                    }

                    // Copies the lines in Progressivo order; with zero lines the report is still
                    // bound with an empty table.
                    foreach (DataRow r in dt.Rows)
                    {
                        dtNew.Rows.Add(new object[] { r["Stampa"] });
                    }

                    // This report has no header subreport; it receives only the detail table and
                    // the Lingua parameter.
                    DichiarazionePartecipazioneRPT crps2 = new DichiarazionePartecipazioneRPT();
                    crptw.ReportSource = crps2;
                    crps2.Database.Tables["DataTable1"].SetDataSource(dtNew);
                    crps2.SetParameterValue("Lingua", LinguaProgramma);
                    // Rebinding makes the viewer show the report with its data and parameter set.
                    crptw.ReportSource = null;
                    crptw.ReportSource = crps2;
                }
            }
            catch (Exception Errore)
            {
                // Empty year or competition values are logged as "0" together with the error and
                // the last query.
                scrivilog(MethodBase.GetCurrentMethod().Name, Errore.Message + " " + sQuery, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

        #endregion
    }
}
