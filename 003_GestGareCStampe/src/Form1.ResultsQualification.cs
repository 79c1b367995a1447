/*
 * Builds and outputs a qualification results report with Crystal Reports from a MySQL database
 * whose connection settings are read from an ini file and decrypted. The print rows for the form's
 * `id` are split on '|' into a wide staging table and a key table. The two tables are then merged
 * row by row into the report table, with a nationality and a status remark looked up for each
 * shooter. Three subreports are filled with a header, a revision note and a built file name.
 * `modostampa` then decides whether the report is only shown in `crptw`, printed, or exported to
 * Excel or PDF. The form fields `anno` and `gara` are set from the data and reused by the later
 * queries and by the error log.
 */
#define TRACE

using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using MySql.Data.MySqlClient;
using CrystalDecisions.Shared;
using DataTable = System.Data.DataTable;
using System.Data.Common;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        private void ResultsQualification()
        {
            // Declared outside the try so the catch block can log the last SQL statement that was
            // built, whichever step failed.
            string sql = "";
            // Every connection setting is read from the "Generale" section and passed through
            // AES_Decrypt before use.
            var iniFile = new IniFile("GestGareCMySQL.ini");
            var server = AES_Decrypt(iniFile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            var user = AES_Decrypt(iniFile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            var password = AES_Decrypt(iniFile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            var port = AES_Decrypt(iniFile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            var sslmode = AES_Decrypt(iniFile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SslMode=Required is appended only when the decrypted SSLMode value is "S" or empty;
            // any other value leaves SslMode out of the string.
            var connectionString = ("server=" + server +
                                              ";database=gestgaredb" +
                                              ";uid=" + user +
                                              ";port=" + port +
                                              ";UseCompression=True"
                                              + ";Pwd=" + password + ";" + ((sslmode=="S" || sslmode=="") ? "SslMode=Required;" : ""));

            
            try
            {
                // The using block disposes the connection on every exit path, including the early
                // Close() calls and exceptions.
                using (MySqlConnection conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    // Ordering by Progressivo fixes the row order of both staging tables and of
                    // the final report; the third column of each row holds the pipe-delimited
                    // record.
                    sql = "select * from gestgaredb.stamperiga where id = '" + MySqlHelper.EscapeString(id) + "' order by Progressivo";
                    DataTable loadprog = query(sql, conn);

                    // Report table bound to "DataTable1"; it carries five series columns plus
                    // totals, NOC and Remarks.
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Anno");
                    dt.Columns.Add("Gara");
                    dt.Columns.Add("Gruppo");
                    dt.Columns.Add("Posizione");
                    dt.Columns.Add("Tiratore");
                    dt.Columns.Add("BibNo");
                    dt.Columns.Add("Categoria");
                    for (int i = 1; i < 6; i++)
                    {
                        dt.Columns.Add("Serie" + i.ToString().Trim());
                    }
                    dt.Columns.Add("TotaleQualifica");
                    dt.Columns.Add("SerieFinale");
                    dt.Columns.Add("NOC");
                    dt.Columns.Add("Remarks");

                    

                    // Staging table filled by column index, so positions matter: 0–6
                    // Anno..Categoria, 7 Qualifica, 8 Tessera, 9–16 Serie1..Serie8, 17 Shoot-In,
                    // 18 TotaleQualifica, 19 SerieFinale, 20 Shoot-Off, 21–25 ISSF1..ISSF5, 26
                    // TotaleFinale (27 columns).
                    DataTable dtsx = new DataTable();
                    dtsx.Columns.Add("Anno");
                    dtsx.Columns.Add("Gara");
                    dtsx.Columns.Add("Gruppo");
                    dtsx.Columns.Add("Posizione");
                    dtsx.Columns.Add("Tiratore");
                    dtsx.Columns.Add("BibNo");
                    dtsx.Columns.Add("Categoria");
                    dtsx.Columns.Add("Qualifica");
                    dtsx.Columns.Add("Tessera");
                    for (int i = 1; i < 9; i++)
                    {
                        dtsx.Columns.Add("Serie" + i.ToString().Trim());
                    }
                    dtsx.Columns.Add("Shoot-In");
                    dtsx.Columns.Add("TotaleQualifica");
                    dtsx.Columns.Add("SerieFinale");
                    dtsx.Columns.Add("Shoot-Off");
                    for (int i = 1; i < 6; i++)
                    {
                        dtsx.Columns.Add("ISSF" + i.ToString().Trim());
                    }
                    dtsx.Columns.Add("TotaleFinale");

                    // Holds the lookup keys of each record in the same order as dtsx, so the
                    // second loop can pair rows by index.
                    DataTable dt2 = new DataTable();
                    dt2.Columns.Add("Tiratore");
                    dt2.Columns.Add("Progressivo");
                    dt2.Columns.Add("Reiscrizione");

                    

                    // Header fields for Subreports[0]; dtsubreport2 feeds Subreports[1] and
                    // dtsubreport3 feeds Subreports[2].
                    DataTable dtsubreport1 = new DataTable();
                    dtsubreport1.Columns.Add("Sede");
                    dtsubreport1.Columns.Add("Disciplina");
                    dtsubreport1.Columns.Add("Nome_Evento");
                    dtsubreport1.Columns.Add("Gruppo");
                    dtsubreport1.Columns.Add("Match");
                    dtsubreport1.Columns.Add("Data");
                    dtsubreport1.Columns.Add("Ora_Inizio");
                    dtsubreport1.Columns.Add("Titolo");
                    dtsubreport1.Columns.Add("REVISED");

                    DataTable dtsubreport2 = new DataTable();
                    dtsubreport2.Columns.Add("Note");

                    DataTable dtsubreport3 = new DataTable();
                    dtsubreport3.Columns.Add("Nome_File");

                    // Overwritten on every record, so after the loop it holds the group code of
                    // the last record only.
                    string gruppo = "";
                    
                    // questo datatable identifica che tipo di specialità è selezionata nel programma
                    DataTable specialita = new DataTable();


                    // With no rows in loadprog nothing is staged, and the later read of
                    // specialita.Rows[0] throws into the outer catch.
                    for (int i = 0; i < loadprog.Rows.Count; i++)
                    {



                        // Leading fields are taken at fixed positions and trailing fields are
                        // counted back from the end; for a 40-field record Progressivo is
                        // colonne[36] and Reiscrizione colonne[37].
                        string[] colonne = loadprog.Rows[i][2].ToString().Trim().Split(new char[] { '|' });
                        DataRow dr2 = dt2.NewRow();
                        dr2["Tiratore"] = colonne[4];
                        dr2["Progressivo"] = colonne[colonne.Length - 4];
                        dr2["Reiscrizione"] = colonne[colonne.Length - 3];
                        dt2.Rows.Add(dr2);


                        // These are form fields, so after the loop they hold the last record's
                        // year and race, used by every later query and by the error log.
                        anno = colonne[0];
                        gara = colonne[1];

                        // The race programme is queried once, on the first record; SerieMax is
                        // Piattelli_Ind divided by PiattelliSerie cast to an integer, e.g. 125 /
                        // 25 gives 5.
                        if (i == 0)
                        {
                            sql = "select *, CAST(Piattelli_Ind / PiattelliSerie as SIGNED) 'SerieMax' from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                            specialita = query(sql, conn);
                        }
                        DataRow dr3 = dtsx.NewRow();
                        for (int j = 0; j < 5; j++)
                        {
                            dr3[j] = colonne[j];
                        }
                        dr3[1] = gara;
                        // BibNo, Categoria, Qualifica and Tessera come from positions Length-9, 5,
                        // 6 and Length-6.
                        dr3[5] = colonne[colonne.Length - 9];
                        dr3[6] = colonne[5];
                        dr3[7] = colonne[6];
                        dr3[8] = colonne[colonne.Length - 6];
                        // Parsed again for every record from the first programme row; a missing
                        // row or non-numeric value throws into the outer catch.
                        int SerieMax = Convert.ToInt32(specialita.Rows[0]["SerieMax"].ToString().Trim());
                        // Series fields start at colonne[7] and land from column 9 (Serie1); with
                        // SerieMax 5, colonne[7..11] fill Serie1..Serie5, and values above 8 would
                        // run into Shoot-In and beyond.
                        int k1 = 9;
                        for (int j = 0; j < SerieMax; j++)
                        {
                            dr3[k1] = colonne[7 + j];
                            k1 = k1 + 1;
                        }

                        // Tail fields: Shoot-Off from Length-10, ISSF1..ISSF5 from Length-15
                        // through Length-11, TotaleFinale from Length-16.
                        dr3[20] = colonne[colonne.Length - 10];
                        dr3[21] = colonne[colonne.Length - 15];
                        dr3[22] = colonne[colonne.Length - 14];
                        dr3[23] = colonne[colonne.Length - 13];
                        dr3[24] = colonne[colonne.Length - 12];
                        dr3[25] = colonne[colonne.Length - 11];
                        dr3[26] = colonne[colonne.Length - 16];

                        // Fields left after the series fill columns from 17 (Shoot-In) onward; the
                        // loop stops before the last two fields.
                        var posiziondeldato = 17;
                        for (int j = 7 + SerieMax; j < colonne.Length - 2; j++)
                        {
                            // Positions already consumed by the fixed mappings above are skipped
                            // so they are not written twice.
                            if (j == 5 || j == 6 || j == 7 || j == colonne.Length - 8 || j == colonne.Length - 5 || j == colonne.Length - 9  ||
                                 j == colonne.Length - 14 || j == colonne.Length - 13 || j == colonne.Length - 12 || j == colonne.Length - 11 || j == colonne.Length - 10
                                 || j == colonne.Length - 15 )
                            {

                            }
                            else
                            {
                                // Once the write position reaches 20 this loop pushes it to the
                                // column count (27), so the check below ends the scan; at most
                                // three values land in columns 17, 18 and 19.
                                while (posiziondeldato >= 20 && posiziondeldato <= dtsx.Columns.Count - 1)
                                {
                                    posiziondeldato = posiziondeldato + 1;
                                }

                                if (posiziondeldato >= dtsx.Columns.Count)
                                {
                                    break;
                                }

                                dr3[posiziondeldato] = colonne[j];
                                posiziondeldato = posiziondeldato + 1;
                            }
                        }

                        // The record's group code; only the last assignment survives the loop.
                        gruppo = colonne[2];
                        // aggiungo righe
                        dtsx.Rows.Add(dr3);
                    }



                    // Row i of dtsx and row i of dt2 come from the same record because both were
                    // added in the same loop iteration.
                    for (var i = 0; i < dtsx.Rows.Count; i++)
                    {
                        var drsx = dtsx.Rows[i];
                        var dr2sx = dt2.Rows[i];

                        DataRow dr4sx = dt.NewRow();

                        dr4sx["Anno"] = drsx["Anno"];
                        dr4sx["Gara"] = drsx["Gara"];
                        // Every report row gets the same group: the code taken from the last
                        // record.
                        dr4sx["Gruppo"] = gruppo;
                        dr4sx["Posizione"] = drsx["Posizione"];
                        dr4sx["Tiratore"] = drsx["Tiratore"];
                        dr4sx["BibNo"] = drsx["BibNo"];

                        // Recupero NOC
                        string annoCorrente = drsx["Anno"].ToString().Trim();
                        string garaCorrente = drsx["Gara"].ToString().Trim();
                        string progressivo = dr2sx["Progressivo"].ToString().Trim();
                        string reiscrizione = dr2sx["Reiscrizione"].ToString().Trim();

                        sql = "SELECT Nazione FROM gestgaredb.iscrizioni WHERE anno = '" + MySqlHelper.EscapeString(annoCorrente) + "'" +
                              " AND gara = '" + MySqlHelper.EscapeString(garaCorrente) + "'" +
                              " AND Progressivo = '" + MySqlHelper.EscapeString(progressivo) + "'" +
                              " AND Reiscrizione = '" + MySqlHelper.EscapeString(reiscrizione) + "'";

                        DataTable loadfornoc = query(sql, conn);
                        if (loadfornoc.Rows.Count > 0)
                        {
                            dr4sx["NOC"] = loadfornoc.Rows[0]["Nazione"].ToString();
                        }
                        else
                        {
                            dr4sx["NOC"] = "";
                        }

                        // Only Serie1..Serie5 reach the report; Serie6..Serie8 stay in the staging
                        // table.
                        dr4sx["Serie1"] = drsx["Serie1"];
                        dr4sx["Serie2"] = drsx["Serie2"];
                        dr4sx["Serie3"] = drsx["Serie3"];
                        dr4sx["Serie4"] = drsx["Serie4"];
                        dr4sx["Serie5"] = drsx["Serie5"];
                        dr4sx["TotaleQualifica"] = drsx["TotaleQualifica"];
                        // The report's SerieFinale column is filled from the staging Shoot-In
                        // column.
                        dr4sx["SerieFinale"] = drsx["Shoot-In"];
                        
                        // Recupero Remarks
                        sql = "SELECT gestgaredb.Tabstatus.DesBreve FROM gestgaredb.iscrizioni" +
                              " LEFT JOIN gestgaredb.Tabstatus ON gestgaredb.Tabstatus.Codice = gestgaredb.iscrizioni.Status" +
                              " WHERE gestgaredb.iscrizioni.anno = '" + MySqlHelper.EscapeString(annoCorrente) + "'" +
                              " AND gestgaredb.iscrizioni.gara = '" + MySqlHelper.EscapeString(garaCorrente) + "'" +
                              " AND gestgaredb.iscrizioni.Progressivo = '" + MySqlHelper.EscapeString(progressivo) + "'" +
                              " AND gestgaredb.iscrizioni.Reiscrizione = '" + MySqlHelper.EscapeString(reiscrizione) + "'";
                        DataTable loadformrk = query(sql, conn);
                        if (loadformrk.Rows.Count > 0)
                        {
                            if (loadformrk.Rows[0]["DesBreve"] == DBNull.Value)
                            {
                                dr4sx["Remarks"] = "";
                            }
                            else
                            {
                                dr4sx["Remarks"] = loadformrk.Rows[0]["DesBreve"].ToString();
                            }
                        }
                        else
                        {
                            dr4sx["Remarks"] = "";
                        }

                        
                        dt.Rows.Add(dr4sx);
                    }


                    // The viewer gets the report here and again after the subreports are bound.
                    Results_Qualification_Oris_MED cr = new Results_Qualification_Oris_MED();
                    crptw.ReportSource = cr;

                    // Carica il DataTable nel report
                    cr.Database.Tables["DataTable1"].SetDataSource(dt);

                    // Looks up the description of the last group code; when no row matches,
                    // desgruppo stays a single space.
                    sql = "select * from gruppi where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "' and Gruppo = '" + MySqlHelper.EscapeString(gruppo) + "'";
                    DataTable loaddesgruppo = query(sql, conn);
                    string desgruppo = " ";
                    if (loaddesgruppo.Rows.Count > 0)
                    {
                        desgruppo = loaddesgruppo.Rows[0]["Descrizione"].ToString().Trim();
                    }

                    // Carico parametri per subreport1
                    sql = "select * from programma where Anno = '" + MySqlHelper.EscapeString(anno) + "' and Gara = '" + MySqlHelper.EscapeString(gara) + "'";
                    DataTable loadprg = query(sql, conn);

                    // Recupera la specialità
                    sql = "select Descrizione from tabspecialita where Codice = '" + MySqlHelper.EscapeString(specialita.Rows[0]["Specialita"].ToString().Trim()) + "'";
                    DataTable loadspecialita = query(sql, conn);

                    // Recupera Note
                    sql = "select * from impostazioni";
                    DataTable loadnote = query(sql, conn);

                    // cerco in versioningstampe
                    int IDintornoAInt = 0;
                    // A non-numeric IDversion aborts the report through the outer catch, which
                    // logs it and shows the generic error.
                    if (!int.TryParse(IDversion, out IDintornoAInt))
                        throw new Exception("IDversion non è un valore numerico valido: " + IDversion);
                    
                    // Ricerca in versioningstampe
                    sql = "SELECT * FROM gestgaredb.versioningstampe WHERE Anno = '" + MySqlHelper.EscapeString(anno) + "' AND Gara = '" + MySqlHelper.EscapeString(gara) + "' AND ID = " + IDintornoAInt.ToString() + " ORDER BY versione DESC LIMIT 1";
                    DataTable loadifammorevers = query(sql, conn);
                    string stint = "";
                    // Stays 0 when no version row exists, versione is null, or it does not parse
                    // as an integer.
                    int versione = 0; // Versione di default
                    
                    if (loadifammorevers.Rows.Count > 0)
                    {
                        // Controlla che il dato non sia DBNull
                        if (loadifammorevers.Rows[0]["Note"] != DBNull.Value)
                        {
                            stint = loadifammorevers.Rows[0]["Note"].ToString().Trim();
                        }

                        if (loadifammorevers.Rows[0]["versione"] != DBNull.Value)
                        {
                            int versioneconvertita;
                            if (int.TryParse(loadifammorevers.Rows[0]["versione"].ToString().Trim(), out versioneconvertita))
                            {
                                versione = versioneconvertita;
                            }
                        }
                    }
                    
                    // Gruppo = descrizione del gruppo
                    string Gruppo = "";
                    // Gruppo (capital G) holds the description of the code in gruppo; it stays
                    // empty when no row or a null description is found.
                    sql = "SELECT Descrizione FROM gestgaredb.gruppi WHERE Anno = '" + MySqlHelper.EscapeString(anno) + "' AND Gara = '" + MySqlHelper.EscapeString(gara) + "' AND Gruppo = '" + MySqlHelper.EscapeString(gruppo) + "'";
                    DataTable loadgruppo1 = query(sql, conn);
                    if (loadgruppo1.Rows.Count > 0 && loadgruppo1.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        Gruppo = loadgruppo1.Rows[0]["Descrizione"].ToString().Trim();
                    }
                    
                    // Disciplina = Descrizione da tabSpecialita
                    string Disciplina = "";
                    // The stored description is trimmed; "FOSSA OLIMPICA" becomes "Trap" and
                    // "SKEET" becomes "Skeet", any other text is kept as is.
                    if (loadspecialita.Rows.Count > 0 && loadspecialita.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        Disciplina = loadspecialita.Rows[0]["Descrizione"].ToString().Trim();
                        // Applica le conversioni richieste e usa StringComparison.OrdinalIgnoreCase per il confronto case-insensitive
                        if (Disciplina.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                        {
                            Disciplina = "Trap";
                        }
                        else if (Disciplina.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                        {
                            Disciplina = "Skeet";
                        }
                    }

                    // Nome_Evento joins discipline and group description, e.g. "Trap" and "MEN"
                    // give "Trap MEN".
                    DataRow report3 = dtsubreport1.NewRow();
                    report3["Sede"] = "Torricella Municipal Sport Facility";
                    report3["Disciplina"] = "Shooting - Shotgun";
                    report3["Nome_Evento"] = Disciplina + " " + Gruppo;
                    report3["Gruppo"] = "Qualification";
                    report3["Match"] = "";

                    DateTime dataInizio = Convert.ToDateTime(loadprg.Rows[0]["Data_Inizio"]);
                    // Weekday and month abbreviations are forced to English and the whole date is
                    // upper-cased.
                    report3["Data"] = dataInizio.ToString("ddd dd MMM yyyy", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    
                    // Carico l'orario della prima batteria nel giorno di inizio gara
                    sql = "SELECT orario FROM gestgaredb.batterie WHERE Anno = '" + MySqlHelper.EscapeString(anno) + "' AND Gara = '" + MySqlHelper.EscapeString(gara) + "' AND Batteria = 1 " + " AND Data = '" + dataInizio.ToString("yyyy-MM-dd") + "'";
                    DataTable orarioBatteria = query(sql, conn);
                    if (orarioBatteria.Rows.Count > 0)
                    {
                        report3["Ora_Inizio"] = "Start time " + orarioBatteria.Rows[0]["Orario"].ToString();
                    }
                    else
                    {
                        report3["Ora_Inizio"] = "Start time ";
                    }
                    
                    report3["Titolo"] = "RESULTS";
                    
                    DateTime dataOraStampa = DateTime.Now;
                    // Print stamp built from the current local time, weekday and month in English
                    // capitals, followed by HH:mm.
                    string giornoStampa = dataOraStampa.ToString("ddd", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    string meseStampa = dataOraStampa.ToString("MMM", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    string dataOraStampaStringa = giornoStampa + " " + dataOraStampa.ToString("dd") + " " + meseStampa + " " + dataOraStampa.ToString("yyyy") + " " + dataOraStampa.ToString("HH:mm");
                    report3["REVISED"] = "REVISED" + Environment.NewLine + dataOraStampaStringa;
                    
                    dtsubreport1.Rows.Add(report3);

                    // ========== DETERMINE SHO COMPONENT ==========
                    string shoComponent = "-";
                    // The sex letter is derived from the group description: "MEN" gives M, "WOMEN"
                    // gives W, anything else "-".
                    if (Gruppo.Equals("MEN", StringComparison.OrdinalIgnoreCase))
                    {
                        shoComponent = "M";
                    }
                    else if (Gruppo.Equals("WOMEN", StringComparison.OrdinalIgnoreCase))
                    {
                        shoComponent = "W";
                    }
                    
                    // Each discipline literal is 18 characters long, so the later file name parts
                    // keep the same positions; Mixed Team ignores the sex letter and an unknown
                    // discipline gives 18 dashes.
                    string discComponent = "";
                    if (Disciplina.Equals("Skeet", StringComparison.OrdinalIgnoreCase))
                    {
                        if (shoComponent == "W")
                        {
                            discComponent = "SK125W------------";
                        }
                        else
                        {
                            discComponent = "SK125-------------";
                        }
                    }
                    else if (Disciplina.Equals("Trap", StringComparison.OrdinalIgnoreCase))
                    {
                        if (shoComponent == "W")
                        {
                            discComponent = "TR125W------------";
                        }
                        else
                        {
                            discComponent = "TR125-------------";
                        }
                    }
                    else if (Disciplina.Equals("Mixed Team", StringComparison.OrdinalIgnoreCase))
                    {
                        // Mixed Team component is fixed
                        discComponent = "TEMTR-------------";
                    }
                    else
                    {
                        discComponent = "------------------";
                    }

                    // ========== DETERMINE STAG COMPONENT ==========
                    string Gruppo1 = report3["Gruppo"]?.ToString().Trim() ?? "";
                    
                    string stagComponent = "";
                    if (Gruppo1.Equals("Qualification", StringComparison.OrdinalIgnoreCase))
                    {
                        stagComponent = "QUAL";
                    }
                    else if (Gruppo1.Equals("Final", StringComparison.OrdinalIgnoreCase))
                    {
                        stagComponent = "FNL-";
                    }
                    else
                    {
                        stagComponent = "----";
                    }

                    // ========== DETERMINE C73 VERSION COMPONENT ==========
                    string c79VersCompo = "--------";
                    
                    // ========== BUILD OUTPUT FILENAME ==========
                    string C73VersC = "C73";
                    // For group "WOMEN" and discipline "Trap" this gives
                    // "SHOWTR125W------------QUAL--------_C73.pdf".
                    string fileoutputC73stampa = "SHO" + shoComponent + discComponent + stagComponent + c79VersCompo + "_" + C73VersC + ".pdf";

                    // Subreports are bound by index, so the order of the three data tables must
                    // match their order in the report.
                    cr.Subreports[0].SetDataSource(dtsubreport1);
                    DataRow dr12 = dtsubreport2.NewRow();
                    // The note text is the one found in versioningstampe, empty when no version
                    // row exists.
                    dr12["Note"] = "Revised start list - " + stint;
                    dtsubreport2.Rows.Add(dr12);
                    cr.Subreports[1].SetDataSource(dtsubreport2);
                    DataRow dr123 = dtsubreport3.NewRow();
                    // The version number is appended after the file name, e.g. versione 3 gives
                    // "...C73.pdf 1.3".
                    dr123["Nome_File"] = fileoutputC73stampa + " 1." + versione;
                    dtsubreport3.Rows.Add(dr123);
                    cr.Subreports[2].SetDataSource(dtsubreport3);

                    // Resetto il source per forzare il refresh
                    crptw.ReportSource = null;

                    // Carica il report nel viewer
                    crptw.ReportSource = cr;
                    // "ANT" and any unrecognised value leave the report shown in the viewer and
                    // the form open; the other three modes close the form when done.
                    if (modostampa == "ANT")
                    {

                    }
                    else if (modostampa == "STM")
                    {
                        try
                        {
                            // The default printer is found by scanning the installed printers; if
                            // none is the default, First throws, the local catch shows the message
                            // and the form still closes.
                            cr.PrintOptions.PrinterName = System.Drawing.Printing.PrinterSettings.InstalledPrinters
                                .Cast<string>()
                                .First(p => new System.Drawing.Printing.PrinterSettings { PrinterName = p }.IsDefaultPrinter);
                            cr.PrintOptions.PaperSize = PaperSize.PaperA4;
                            // Prints one uncollated copy with start and end page both 0.
                            cr.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }
                        Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        // Suggested Excel name is built from the method name, year and race, e.g.
                        // "ResultsQualification_<anno>_<gara>.xls".
                        string methodName = MethodBase.GetCurrentMethod().Name;
                        string suggestedFilename = methodName + "_" + anno + "_" + gara + ".xls";

                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = suggestedFilename;

                            // Cancelling the dialog skips the export, but the form is still closed
                            // below.
                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    cr.ExportToDisk(ExportFormatType.Excel, sfd.FileName);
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
                    else if (modostampa == "PDF")
                    {
                        // Apro il dialog di salvataggio PDF
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "PDF (*.pdf)|*.pdf";
                            sfd.DefaultExt = "pdf";
                            sfd.AddExtension = true;
                            // The PDF dialog proposes the built file name; AddExtension with
                            // DefaultExt adds ".pdf" when the user omits it.
                            sfd.FileName = fileoutputC73stampa;

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    cr.ExportToDisk(ExportFormatType.PortableDocFormat, sfd.FileName);
                                    MessageBox.Show("Report esportato correttamente in PDF!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione in PDF: " + ex.Message);
                                }
                            }
                        }
                        // Closes the form whether the PDF was saved, cancelled or failed.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the method name, the error text with the last SQL, and year and race, using
                // "0" for either when it is empty.
                scrivilog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                // The user sees only a generic message; the details are in the log.
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

    }
}
