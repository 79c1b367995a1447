using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        void ResultsQualificationMX()
        {
            String sqlString = "";
            IniFile ini = new IniFile("GestGareCMySQL.ini");
            var host = AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            var user = AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            var psw = AES_Decrypt(ini.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            var database = "gestgaredb";
            var port = AES_Decrypt(ini.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            var ssl = AES_Decrypt(ini.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string myConnectionString = "server=" + host + ";database=" + database + ";uid=" + user + ";port=" + port + ";UseCompression=True;Pwd=" + psw + ";" + (ssl == "S" || ssl == "" ? "SslMode=Required;" : "");
            string programma = "";
            try
            {
                using (MySqlConnection conn = new MySqlConnection(myConnectionString))
                {
                    conn.Open();

                    sqlString = "select * from gestgaredb.stamperiga where id = @id order by Progressivo";
                    var dt = queryParametrizzata(sqlString, conn, new MySqlParameter("@id", id));
                    DataTable data = new DataTable();
                    data.Columns.Add("Anno");
                    data.Columns.Add("Gara");
                    data.Columns.Add("Squadra");
                    data.Columns.Add("Posizione", typeof(int));
                    data.Columns.Add("Tiratore");
                    data.Columns.Add("Pettorale");
                    data.Columns.Add("Cat.Qua");
                    for (var i = 1; i < 4; i++)
                    {
                        data.Columns.Add("Serie" + i.ToString().Trim(), typeof(int));
                    }
                    data.Columns.Add("TotaleQualifica", typeof(int));
                    data.Columns.Add("Shoot-Off");
                    data.Columns.Add("Serie8");
                    //DATI PER SUBREPORTS//
                    DataTable data1 = new DataTable();
                    data1.Columns.Add("Anno");
                    data1.Columns.Add("Gara");
                    data1.Columns.Add("CategoriaSquadra");
                    data1.Columns.Add("Squadra");
                    data1.Columns.Add("Posizione", typeof(int));
                    data1.Columns.Add("Tiratore");
                    data1.Columns.Add("Pettorale");
                    data1.Columns.Add("Cat.Qua");
                    for (var i = 1; i < 9; i++)
                    {
                        data1.Columns.Add("Serie" + i.ToString().Trim(), typeof(int));
                    }
                    data1.Columns.Add("TotaleQualifica", typeof(int));
                    data1.Columns.Add("Shoot-Off");
                    DataTable subdata1 = new DataTable();
                    subdata1.Columns.Add("Sede");
                    subdata1.Columns.Add("Disciplina");
                    subdata1.Columns.Add("Nome_Evento");
                    subdata1.Columns.Add("Gruppo");
                    subdata1.Columns.Add("Match");
                    subdata1.Columns.Add("Data");
                    subdata1.Columns.Add("Ora_Inizio");
                    subdata1.Columns.Add("Titolo");
                    subdata1.Columns.Add("REVISED");
                    DataTable subdata2 = new DataTable();
                    subdata2.Columns.Add("Note");
                    DataTable subdata3 = new DataTable();
                    subdata3.Columns.Add("Nome_File");
                    DataTable gara_misto = new DataTable();
                    for (var k = 0; k < dt.Rows.Count; k++)
                    {
                        string[] fields = dt.Rows[k][2].ToString().Trim().Split('|');
                        // Each stamperiga row holds one shooter as a '|'-separated string. The
                        // first eight fields map positionally onto data1's first eight columns,
                        // then up to SerieMax series scores, then the trailing values.
                        anno = fields[0];//Anno
                        gara = fields[1];//Gara
                        // The programma row is read only once, from the first line's anno/gara.
                        // Every line is assumed to belong to the same event, and
                        // gara_misto.Rows[0] is read later even when dt is empty.
                        if (k == 0)
                        {
                            // SerieMax is the number of series per shooter, computed in SQL as an
                            // integer division. For example, 75 targets at 25 per series gives 3.
                            sqlString = "select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) \'SerieMax\' from programma where Anno = @anno and Gara = @gara";
                            gara_misto = queryParametrizzata(sqlString, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                        }
                        DataRow row = data1.NewRow();
                        programma = "primo for "+k.ToString();
                        for (int z = 0; z < 8; z++)
                        {
                            // Columns 0..7 are Anno, Gara, CategoriaSquadra, Squadra, Posizione,
                            // Tiratore, Pettorale and Cat.Qua. A field that is not numeric in
                            // Posizione throws here because that column is typed int.
                            row[z] = ValoreCampo(row, z, fields[z]);
                        }
                        programma = "fine primo for";
                        // Overwrites the stored Gara with the value already split out, so every
                        // row carries the same event number used in the queries.
                        row[1] = gara;//Forza il numero gara
                        int SerieMax = Convert.ToInt32(gara_misto.Rows[0]["SerieMax"].ToString().Trim());
                        int j = 8;
                        // Series scores start at field 8. With SerieMax = 3, fields 8..10 fill
                        // Serie1..Serie3 and Serie4..Serie8 stay null.
                        for (int z = 0; z < SerieMax; z++)
                        {
                            row[j] = ValoreCampo(row, j, fields[8 + z]);
                            j++;
                        }
                        // Column 16 is TotaleQualifica and 17 is Shoot-Off. The trailing fields
                        // start right after the series (8 + SerieMax) and are capped at these two
                        // columns, so any extra fields are dropped.
                        int k1 = 16;
                        for (int z = 8 + SerieMax; z < fields.Length; z++)
                        {
                            row[k1] = ValoreCampo(row, k1, fields[z]);
                            k1++;
                            // Stops once Shoot-Off (index 17) is filled.
                            if (k1 > (17))
                            {
                                break;
                            }
                        }
                        data1.Rows.Add(row);
                    }
                    // This second pass needs the complete data1, because each shooter's shoot-off
                    // shown is the sum over the whole team.
                    foreach (DataRow row in data1.Rows)
                    {
                        DataRow nuovaRiga = data.NewRow();

                        nuovaRiga["Anno"] = row["Anno"];
                        nuovaRiga["Gara"] = row["Gara"];
                        nuovaRiga["Squadra"] = row["Squadra"];
                        nuovaRiga["Posizione"] = row["Posizione"];
                        nuovaRiga["Tiratore"] = row["Tiratore"];
                        nuovaRiga["Pettorale"] = row["Pettorale"];
                        nuovaRiga["Cat.Qua"] = row["Cat.Qua"];
                        nuovaRiga["Serie1"] = row["Serie1"];
                        nuovaRiga["Serie2"] = row["Serie2"];
                        nuovaRiga["Serie3"] = row["Serie3"];
                        nuovaRiga["TotaleQualifica"] = row["TotaleQualifica"];
                        // Somma ShootOff per tutta la squadra relativa a questo tiratore
                        var squadra1 = row["Squadra"]?.ToString().Trim() ?? "";

                        // Sums the shoot-off of every row with the same Squadra. Blank or
                        // non-numeric values count as 0, so team members with 2 and 1 both show "+
                        // 3".
                        int totaleSquadra = data1.AsEnumerable()
                            .Where(x => x["Squadra"]?.ToString().Trim() == squadra1)
                            .Sum(x =>
                            {
                                int val;
                                return int.TryParse(x["Shoot-Off"]?.ToString().Trim(), out val) ? val : 0;
                            });

                        // A zero or negative team total leaves the cell blank instead of printing
                        // "+ 0".
                        if (totaleSquadra > 0)
                        {
                            nuovaRiga["Shoot-Off"] = "+ " + totaleSquadra.ToString();
                        }
                        else
                        {
                            nuovaRiga["Shoot-Off"] = "";
                        }
                        //AGGIUNGO COLONNA PER NOTE RITIRO DA STAMPARE
                        String annoRow = nuovaRiga["Anno"]?.ToString()?.Trim() ?? "";
                        String garaRow = nuovaRiga["Gara"]?.ToString()?.Trim() ?? "";
                        String tiratoreRow = nuovaRiga["Tiratore"]?.ToString()?.Trim() ?? "";

                        // Looks up the shooter's status note through the registration. The LEFT
                        // JOIN still returns a row with a null DesBreve when the status code has
                        // no match in Tabstatus.
                        sqlString = @"SELECT gestgaredb.Tabstatus.DesBreve
FROM gestgaredb.iscrizioni
LEFT JOIN gestgaredb.Tabstatus
    ON gestgaredb.Tabstatus.Codice = gestgaredb.iscrizioni.Status
WHERE gestgaredb.iscrizioni.anno = @anno" +
                          @" AND gestgaredb.iscrizioni.gara = @gara" +
                          @" AND gestgaredb.iscrizioni.Cognome_Nome = @tiratore";

                        // The match is on the full name text, so two registrations with the same
                        // Cognome_Nome in one event yield the first row returned.
                        var status = queryParametrizzata(sqlString, conn, new MySqlParameter("@anno", annoRow), new MySqlParameter("@gara", garaRow), new MySqlParameter("@tiratore", tiratoreRow));
                        // Serie8 is reused as the note column on the printed sheet. It defaults to
                        // a single space rather than empty.
                        nuovaRiga["Serie8"] = " ";

                        if (status.Rows.Count > 0)
                        {
                            var valore = status.Rows[0]["DesBreve"];
                            if (valore != DBNull.Value && !string.IsNullOrWhiteSpace(valore.ToString()))
                            {
                                nuovaRiga["Serie8"] = valore.ToString().Trim();
                            }
                        }
                        //FINE AGGIUNTA NOTE RITIRO
                        data.Rows.Add(nuovaRiga);
                    }
                    Results_Qualification_MIXED_TEAM_ORIS_MED Report = new Results_Qualification_MIXED_TEAM_ORIS_MED();
                    crptw.ReportSource = Report;
                    // The main table name "DataTable1" must match the dataset table the report was
                    // designed with.
                    Report.Database.Tables["DataTable1"].SetDataSource(data);
                    //SUBREPORTS//
                    //Programma
                    sqlString = "select * from programma where Anno = @anno and Gara = @gara";
                    var Prog_rep1 = queryParametrizzata(sqlString, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    //Specialita' Categoria
                    sqlString = "select Descrizione from tabspecialita where Codice = @codice";
                    // Specialita comes from the programma row read with the first stamperiga line.
                    var Prog_rep2 = queryParametrizzata(sqlString, conn, new MySqlParameter("@codice", gara_misto.Rows[0]["Specialita"].ToString().Trim()));

                    //Impostazioni
                    sqlString = "select * from impostazioni";
                    var Impost = query(sqlString, conn);
                    //*** VERSIONI
                    int idValue = 0;
                    // IDversion is concatenated into the SQL below, so it is parsed to int first.
                    // A non-numeric value aborts the whole report through the outer catch.
                    if (!int.TryParse(IDversion, out idValue))
                        throw new Exception("IDversion non è un valore numerico valido: " + IDversion);
                    // 1) prendo NOTE dall'ULTIMA VERSIONE STAMPATA
                    sqlString = @"SELECT * FROM gestgaredb.versioningstampe WHERE Anno = @anno AND Gara = @gara AND ID = " + idValue + @" ORDER BY versione DESC LIMIT 1";
                    var Prog_rep3 = queryParametrizzata(sqlString, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    string notevalue = "";
                    int totalenumerovalue = 0;
                    if (Prog_rep3.Rows.Count > 0)
                    {
                        if (!(Prog_rep3.Rows[0]["Note"] == DBNull.Value))
                        {
                            notevalue = Prog_rep3.Rows[0]["Note"].ToString().Trim();
                        }
                        if (!(Prog_rep3.Rows[0]["versione"] == DBNull.Value))
                        {
                            int parsedVersione;
                            if (int.TryParse(Prog_rep3.Rows[0]["versione"].ToString().Trim(), out parsedVersione))
                            {
                                totalenumerovalue = parsedVersione;
                            }
                        }
                    }
                    string TipoPiattello = "";
                    if (Prog_rep2.Rows.Count > 0 && !(Prog_rep2.Rows[0]["Descrizione"] == DBNull.Value))
                    {
                        TipoPiattello = Prog_rep2.Rows[0]["Descrizione"].ToString().Trim();
                        // Maps the Italian discipline names to the English event titles. Any other
                        // description is used unchanged.
                        if (TipoPiattello.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                        {
                            TipoPiattello = "Trap";
                        }
                        else if (TipoPiattello.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                        {
                            TipoPiattello = "Skeet";
                        }
                    }
                    DataRow riga1 = subdata1.NewRow();
                    riga1["Sede"] = "Torricella Municipal Sport Facility";
                    riga1["Disciplina"] = "Shooting - Shotgun";
                    riga1["Nome_Evento"] = TipoPiattello + " Mixed Team";
                    riga1["Gruppo"] = "Qualification";
                    riga1["Match"] = "";
                    // Rows[0] assumes the programma row exists, otherwise an exception goes to the
                    // outer catch. An unparsable date prints as blank.
                    string rawData = Prog_rep1.Rows[0]["Data_Inizio"].ToString().Trim();
                    DateTime parsedDate;
                    if (DateTime.TryParse(rawData, out parsedDate))
                    {
                        // en-US culture keeps day and month abbreviations in English regardless of
                        // the machine locale, e.g. "SAT 14 JUN 2025".
                        riga1["Data"] = parsedDate.ToString("ddd dd MMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    }
                    else
                    {
                        // fallback se la data non è valida
                        riga1["Data"] = "";
                    }
                    // Convert.ToDateTime throws on a value that TryParse rejected above, so an
                    // invalid date still ends in the outer catch.
                    DateTime parsedDate1 = Convert.ToDateTime(Prog_rep1.Rows[0]["Data_Inizio"]);
                    //***PRENDERE ORARIO DI INIZIO DA TABELLA BATTERIE SOLO QUELLO DI INIZIO
                    sqlString = @"SELECT orario FROM gestgaredb.batterie WHERE Anno = @anno AND Gara = @gara AND Batteria = 1 ";
                    var Prog_rep4 = queryParametrizzata(sqlString, conn, new MySqlParameter("@anno", anno), new MySqlParameter("@gara", gara));
                    // Only battery 1's time is used as the start time. If the event has no battery
                    // 1, Rows[0] throws.
                    riga1["Ora_Inizio"] = "Start time " + Prog_rep4.Rows[0]["Orario"]?.ToString();
                    riga1["Titolo"] = "RESULTS";
                    DateTime TodayDateX = System.DateTime.Now;
                    String DayGiornoX = TodayDateX.ToString("ddd", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    String MonthX = TodayDateX.ToString("MMM", System.Globalization.CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    // Revision stamp in local time, e.g. "MON 03 MAR 2025 14:05".
                    String DataRevisioneStampa = DayGiornoX + " " + TodayDateX.ToString("dd") + " " + MonthX + " " + TodayDateX.ToString("yyyy") + " " + TodayDateX.ToString("HH:mm");
                    riga1["REVISED"] = "REVISED" + Environment.NewLine + DataRevisioneStampa;
                    subdata1.Rows.Add(riga1);

                    // Subreports are set by index, so their order in the report (header, notes,
                    // file name) must stay as used here.
                    Report.Subreports[0].SetDataSource(subdata1);
                    string Team_type = "-";
                    string Master = "TEMTR-------------";
                    string TipoFinale = "";
                    // TipoFinale always reads the "Qualification" set above, so FinaleQualifica is
                    // "QUAL" here.
                    if (subdata1.Rows.Count > 0 && !(subdata1.Rows[0]["Gruppo"] == DBNull.Value))
                    {
                        TipoFinale = subdata1.Rows[0]["Gruppo"].ToString().Trim();
                    }
                    string FinaleQualifica = "";
                    if (TipoFinale.Equals("Qualification", StringComparison.OrdinalIgnoreCase)) FinaleQualifica = "QUAL"; // Qualification
                    else if (TipoFinale.Equals("Final", StringComparison.OrdinalIgnoreCase)) FinaleQualifica = "FNL-"; // Final
                    else FinaleQualifica = "----";
                    string Ages = "--------";
                    string Categoria = "C73";
                    // Builds the fixed-width file name, e.g.
                    // "SHO-TEMTR-------------QUAL--------_C73.pdf". The same name is the PDF
                    // dialog default.
                    string formatReport = "SHO" + Team_type + Master + FinaleQualifica + Ages + "_" + Categoria + ".pdf";
                    //***
                    var rigax = subdata2.NewRow();
                    rigax["Note"] = "Revised start list - " + notevalue;
                    subdata2.Rows.Add(rigax);
                    Report.Subreports[1].SetDataSource(subdata2);
                    //*** PostIt
                    var rigaPostIt = subdata3.NewRow();
                    // The file name label appends the version number, e.g. "… .pdf 1.4" for
                    // version 4, or "1.0" when no version was found.
                    rigaPostIt["Nome_File"] = formatReport.ToString() + " 1." + totalenumerovalue.ToString();
                    subdata3.Rows.Add(rigaPostIt);
                    Report.Subreports[2].SetDataSource(subdata3);
                    //***

                    //Refresh
                    crptw.ReportSource = null;
                    //Chiamo la stampante
                    crptw.ReportSource = Report;
                    //Stampa Anteprima
                    if (modostampa == "ANT")
                    {
                    }
                    //Stampa diretta
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // First throws when no installed printer is default. That exception is
                            // caught below and shown as a print error.
                            Report.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>().First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            Report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;
                            Report.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        // The form closes after a direct print whether or not the print succeeded.
                        Close();
                    }
                    //Esporta Excel
                    else if (modostampa == "EXC")
                    {
                        // The default Excel file name uses this method's name, e.g.
                        // "ResultsQualificationMX_2025_12.xls".
                        String reportName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        string defaultFileName = reportName + "_" + anno + "_" + gara + ".xls";

                        using (SaveFileDialog saveDialog = new SaveFileDialog())
                        {
                            saveDialog.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            saveDialog.FileName = defaultFileName;
                            if (saveDialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    Report.ExportToDisk(ExportFormatType.Excel, saveDialog.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }
                        Close();
                    }
                    //Esporta PDF
                    else if (modostampa == "PDF")
                    {
                        using (SaveFileDialog saveDialog = new SaveFileDialog())
                        {
                            saveDialog.Filter = "PDF (*.pdf)|*.pdf";
                            saveDialog.DefaultExt = "pdf";
                            saveDialog.AddExtension = true;
                            saveDialog.FileName = formatReport;
                            if (saveDialog.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    Report.ExportToDisk(ExportFormatType.PortableDocFormat, saveDialog.FileName);
                                    MessageBox.Show("Report esportato correttamente in PDF!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione in PDF: " + ex.Message);
                                }
                            }
                        }
                        Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the last SQL text that was set, which may not be the statement that failed.
                // Empty anno/gara are logged as "0".
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message + " " + sqlString, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }

        }

#if DOPPIONE // stesso metodo compilato in Form1.FinalResultsERiepilogoTiratori.cs
        DataTable queryParametrizzata(string sql, MySqlConnection conn, params MySqlParameter[] parametri)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                // The caller's parameter objects are attached to this command. Reusing the same
                // MySqlParameter instance in a second call would fail, because a parameter can
                // belong to only one collection.
                cmd.Parameters.AddRange(parametri);
                DataTable tabella = new DataTable();
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                {
                    adapter.Fill(tabella);
                }
                return tabella;
            }
        }
#endif
    }
}
