using CrystalDecisions.CrystalReports.Engine;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GestGareC_Stampe
{
    public partial class Form1 : Form
    {
        private void TestTaranto()
        {
            string sql = "";
            IniFile initile = new IniFile("GestGareCMySQL.ini");
            string ip = AES_Decrypt(initile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string user = AES_Decrypt(initile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string passw = AES_Decrypt(initile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string port = AES_Decrypt(initile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string ssl = AES_Decrypt(initile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            // SSL is required when the decrypted flag is "S" or empty. Any other value leaves the
            // connection string without an SslMode.
            string connectionString = "server=" + ip + ";database=gestgaredb;uid=" + user + ";port=" + port + ";UseCompression=True" + ";Pwd=" + passw + ";" + ((ssl == "S" || ssl == "") ? "SslMode=Required;" : "");
            DataTable table = new DataTable();

            try
            {
                using (MySqlConnection cnn = new MySqlConnection(connectionString))
                {
                    cnn.Open();

                    table.Columns.Add("Sede");
                    table.Columns.Add("Disciplina");
                    table.Columns.Add("Nome_Evento");
                    table.Columns.Add("Gruppo");
                    table.Columns.Add("Match");
                    table.Columns.Add("Data");
                    table.Columns.Add("Ora_Inizio");
                    table.Columns.Add("Titolo");
                    table.Columns.Add("REVISED");

                    DataRow newRow = table.NewRow();
                    newRow["Sede"] = "Torre D'Ayala Stadium";
                    newRow["Disciplina"] = "Water Polo";
                    newRow["Nome_Evento"] = "Men";
                    newRow["Gruppo"] = "Group Stage - Group D";
                    newRow["Match"] = "Match 5";
                    newRow["Data"] = "SUN 11 JAN 2026";
                    newRow["Ora_Inizio"] = "Start Time 12:45";
                    newRow["Titolo"] = "Start List";
                    newRow["REVISED"] = "REVISED" + Environment.NewLine + "TUE 16 JUN 10:29";
                    table.Rows.Add(newRow);
                }

                crptw.ReportSource = null;
                Intestazione_Giochi_del_Mediterraneo_RPT report = new Intestazione_Giochi_del_Mediterraneo_RPT();
                crptw.ReportSource = report;
                // Binds fixed sample header values to the report. The connection is opened only to
                // check that it works, and it is never queried.
                report.Database.Tables["DataTable1"].SetDataSource(table);
            }
            catch (Exception ex)
            {
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }

#if DOPPIONE // stesso metodo compilato in Form1.TimeTable.cs
        private System.Data.DataTable queryParametri(string sql, MySqlConnection cnn, params object[] valori)
        {
            System.Data.DataTable risultato = new System.Data.DataTable();
            using (MySqlCommand cmd = new MySqlCommand(sql, cnn))
            {
                for (int i = 0; i < valori.Length; i++)
                {
                    // The parameters are named @p0, @p1 and so on, by position, so the SQL must
                    // use exactly these names in the order of the arguments.
                    cmd.Parameters.AddWithValue("@p" + i, valori[i]);
                }
                using (MySqlDataAdapter adp = new MySqlDataAdapter(cmd))
                {
                    adp.Fill(risultato);
                }
            }
            return risultato;
        }
#endif

        private void StartListOris_Mediterraneo()
        {
            string sql="";
            IniFile initile = new IniFile("GestGareCMySQL.ini");
            string ip = AES_Decrypt(initile.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER");
            string user = AES_Decrypt(initile.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER");
            string passw = AES_Decrypt(initile.Read("Password", "Generale"), "AES_KEY_PLACEHOLDER");
            string port = AES_Decrypt(initile.Read("Porta", "Generale"), "AES_KEY_PLACEHOLDER");
            string ssl = AES_Decrypt(initile.Read("SSLMode", "Generale"), "AES_KEY_PLACEHOLDER");
            string connectionString = "server=" + ip + ";database=gestgaredb;uid=" + user + ";port=" + port + ";UseCompression=True" + ";Pwd=" + passw + ";" + ((ssl == "S" || ssl == "") ? "SslMode=Required;" : "");

            try
            {
                using (MySqlConnection cnn = new MySqlConnection(connectionString))
                {
                    cnn.Open();

                    sql = "select * from gestgaredb.stamperiga where id = @p0 order by Progressivo";

                    // Leggi il valore di anno e gara dalla prima riga di stamperiga
                    System.Data.DataTable firstRowSubtable = queryParametri(sql, cnn, id);
                    if (firstRowSubtable.Rows.Count == 0)
                    {
                        throw new Exception("Nessun dato trovato in stamperiga.");
                    }
                    
                    // Splitta il valore della terza colonna per ottenere anno, gara, tipo riga, ecc.
                    string[] firstRowParts = firstRowSubtable.Rows[0][2].ToString().Trim().Split(new char[]{'|'});
                    // Only the first line is checked here for anno and gara. The later loops index
                    // fields on every line without checking.
                    if (firstRowParts.Length < 2)
                    {
                        throw new Exception("Formato dati stamperiga non valido: " + firstRowSubtable.Rows[0][2].ToString());
                    }
                    anno = firstRowParts[0];
                    gara = firstRowParts[1];

                    // Creo DataTable da stamperiga per i dati principali
                    System.Data.DataTable table = new System.Data.DataTable();
                    table.Columns.Add("Squadra");
                    table.Columns.Add("Posizione");
                    table.Columns.Add("Pettorale");
                    table.Columns.Add("Nome");
                    table.Columns.Add("Nazione");
                    table.Columns.Add("Data di Nascita");
                    for (int i = 1; i <= 8; i++)
                    {
                        table.Columns.Add(i.ToString());
                    }
                    table.Columns.Add("Totale");
                    table.Columns.Add("Rank");
                    table.Columns.Add("Remarks");
                    table.Columns.Add("Anno");
                    table.Columns.Add("Gara");

                    // Creo DataTable separata
                    System.Data.DataTable secondTable = new System.Data.DataTable();
                    secondTable.Columns.Add("Sede");
                    secondTable.Columns.Add("Disciplina");
                    secondTable.Columns.Add("Nome_Evento");
                    secondTable.Columns.Add("Gruppo");
                    secondTable.Columns.Add("Match");
                    secondTable.Columns.Add("Data");
                    secondTable.Columns.Add("Ora_Inizio");
                    secondTable.Columns.Add("Titolo");
                    secondTable.Columns.Add("REVISED");

                    // Creo DataTable per Note
                    System.Data.DataTable notesTable = new System.Data.DataTable();
                    notesTable.Columns.Add("Note");
                    // Creo DataTable per Nome_File
                    System.Data.DataTable nomeFileTable = new System.Data.DataTable();
                    nomeFileTable.Columns.Add("Nome_File");


                    // Crea DataTable per tabella campi fisici (dopo il caricamento da stamperiga)
                    System.Data.DataTable campiFisiciTable = new System.Data.DataTable();
                    campiFisiciTable.Columns.Add("Range");
                    for (int i = 1; i <= 12; i++)
                    {
                        campiFisiciTable.Columns.Add(i.ToString());
                    }

                    // Array per tenere traccia delle colonne 1-12 che hanno valori
                    bool[] colonneConValori = new bool[13]; // indice 0 non usato, 1-12 per le colonne
                    
                    // Prima di caricare la tabella campiFisiciTable
                    // Pre-scansiona stamperiga per individuare quali colonne hanno valori
                    for (int row = 0; row < firstRowSubtable.Rows.Count; row++)
                    {
                        string[] parts = firstRowSubtable.Rows[row][2].ToString().Trim().Split(new char[]{'|'});
                        // Controlla se la riga è di tipo "A" (indice 2 dopo splitting)
                        if (parts.Length > 2 && parts[2] == "A")
                        {
                            // Controlla ogni colonna da 1 a 12
                            // I campi effettivi iniziano dall'indice 4 in poi
                            for (int colIndex = 1; colIndex <= 12; colIndex++)
                            {
                                // In an A line, field 3 holds the range label and fields 4 to 15
                                // hold the values for columns 1 to 12. The same offset is used
                                // later when the A rows are loaded.
                                int actualFieldIndex = colIndex + 3; // +3 perché indici 0,1,2 sono anno/gara/tipo
                                if (actualFieldIndex < parts.Length && !string.IsNullOrWhiteSpace(parts[actualFieldIndex]))
                                {
                                    colonneConValori[colIndex] = true;
                                }
                            }
                        }
                    }
                    
                    // Query SQL per ottenere CampoFisico
                    sql = "SELECT CampoFisico FROM gestgaredb.batterie WHERE Anno = @p0 AND Gara = @p1 AND Data = @p2 " +
                            " AND CampoFisico IS NOT NULL " +
                            " AND TRIM(CampoFisico) <> '' " +
                            "GROUP BY CampoFisico " +
                            "ORDER BY CampoFisico";
                    System.Data.DataTable campoFisicoTable = queryParametri(sql, cnn, anno, gara, giorno);

                    // Prima riga: "Range" seguito dai valori di CampoFisico non vuoti e non nulli
                    System.Data.DataRow firstRowCampoFisico = campiFisiciTable.NewRow();
                    firstRowCampoFisico["Range"] = "Range";
                    for (int i = 1; i <= 12; i++)
                    {
                        firstRowCampoFisico[i] = "";
                    }
                    // Header cells are filled left to right with no gaps. The k-th non-blank range
                    // goes in column k, whatever its position in the query result.
                    int colIndexCampoFisico = 1;
                    for (int row = 0; row < campoFisicoTable.Rows.Count; row++)
                    {
                        // Only the first 12 distinct ranges fit in the header row. Any further
                        // ones, in CampoFisico order, are dropped without notice.
                        if (colIndexCampoFisico > 12) break; // Massimo 12 colonne
                        if (campoFisicoTable.Rows[row]["CampoFisico"] != DBNull.Value)
                        {
                            string valore = campoFisicoTable.Rows[row]["CampoFisico"].ToString().Trim();
                            if (!string.IsNullOrWhiteSpace(valore))
                            {
                                firstRowCampoFisico[colIndexCampoFisico] = valore;
                                colIndexCampoFisico++;
                            }
                        }
                    }
                    campiFisiciTable.Rows.Add(firstRowCampoFisico);

                    // Seconda riga: "Time" seguito da celle vuote
                    System.Data.DataRow secondRowCampoFisico = campiFisiciTable.NewRow();
                    secondRowCampoFisico["Range"] = "Time";
                    for (int i = 1; i <= 12; i++)
                    {
                        secondRowCampoFisico[i] = "";
                    }
                    campiFisiciTable.Rows.Add(secondRowCampoFisico);

                    // Caricamento da stamperiga: righe di tipo B in table, righe di tipo A in campiFisiciTable
                    string prevgruppoKey = "";
                    for (int row = 0; row < firstRowSubtable.Rows.Count; row++)
                    {
                        string linea = firstRowSubtable.Rows[row][2].ToString().Trim();
                        string[] campi = linea.Split(new char[]{'|'});
                        // Every line overwrites anno and gara. The queries after the loop use the
                        // values from the last line, not the first one. This only matters if the
                        // lines of one id disagree.
                        anno = campi[0];
                        gara = campi[1];
                        // This throws IndexOutOfRange if a line has fewer than three fields. The
                        // earlier length check covered only the first line.
                        string tipo = campi[2];

                        if (tipo == "B")
                        {
                            // Indexing campi[3] needs at least four fields on every B line, or the
                            // whole print fails into the outer catch.
                            string gruppoKey = campi[3];
                            // Adds an empty row each time the group key changes between
                            // consecutive B lines, so groups appear visually separated. No empty
                            // row goes before the first group, and none after the last.
                            if (prevgruppoKey != "")
                            {
                                if (prevgruppoKey != gruppoKey)
                                {
                                    table.Rows.Add(table.NewRow());
                                }
                            }
                            prevgruppoKey = gruppoKey;
                            DataRow newRow = table.NewRow();
                            int ultimaColonnaPopolata = 0;
                            // Copies the fields from index 3 up to, but not including, the last
                            // two into report columns 0 onward: the group key, then Posizione,
                            // Pettorale, Nome and so on. The last two fields are never copied
                            // here. For example, a 16-field line fills columns 0 to 12, so scores
                            // 1 to 7 are set.
                            for (int colonna = 3; colonna < campi.Length - 2 ; colonna++)
                            {
                                newRow[colonna-3] = campi[colonna];
                                // Tracks the highest score column reached. Field 9 maps to report
                                // column 6, which is score "1", and gives 1. Fields that stop
                                // before 9 give zero or below, so the blank-fill loop then covers
                                // all eight scores.
                                ultimaColonnaPopolata = colonna - 8;
                            }
                            // Blanks the score columns that the line did not reach, so short lines
                            // print empty cells instead of nulls. Report column 5+k is score k,
                            // and report column 13 is score 8.
                            for (int k = ultimaColonnaPopolata + 1; k <= 8; k++)
                            {
                                newRow[5+k] = "";
                            }
                            // The second-to-last field goes into report column 14, which is Rank.
                            // Report column 13 (Totale) is filled only when the copy loop reaches
                            // it. The very last field of the line is never read.
                            newRow[14] = campi[campi.Length-2];
                            // A rank of "0" is shown as blank. Because of the ?. operator, a null
                            // cell compares unequal to "0" and is left as it is.
                            if (newRow[14]?.ToString().Trim() == "0")
                            {
                                newRow[14] = "";
                            }
                            newRow["Gara"] = gara;
                            string nome = newRow["Nome"]?.ToString()?.Trim() ?? "";
                            sql = "SELECT gestgaredb.Tabstatus.DesBreve " +
                                   "FROM gestgaredb.iscrizioni " +
                                   "LEFT JOIN gestgaredb.Tabstatus ON gestgaredb.Tabstatus.Codice = gestgaredb.iscrizioni.Status " +
                                   "WHERE gestgaredb.iscrizioni.anno = @p0 AND gestgaredb.iscrizioni.gara = @p1 AND gestgaredb.iscrizioni.Cognome_Nome = @p2";
                            // A competitor's status is looked up by exact Cognome_Nome within the
                            // same anno and gara. If the name matches no row, or matches a row
                            // with a blank status, Remarks stays empty. If the name matches more
                            // than one row, the first row returned wins.
                            System.Data.DataTable iscrizioniTable = queryParametri(sql, cnn, anno, gara, nome);
                            if (iscrizioniTable.Rows.Count > 0)
                            {
                                object statusDesBreve = iscrizioniTable.Rows[0]["DesBreve"];
                                if (statusDesBreve != DBNull.Value && !string.IsNullOrWhiteSpace(statusDesBreve.ToString()))
                                {
                                    newRow["Remarks"] = statusDesBreve.ToString().Trim();
                                }
                            }
                            table.Rows.Add(newRow);
                        }
                        else if (tipo == "A")
                        {
                            System.Data.DataRow newRow = campiFisiciTable.NewRow();
                            // An A line with only three fields gets an empty range label. Missing
                            // value fields further on also become empty strings instead of raising
                            // an error.
                            if (campi.Length > 3)
                            {
                                newRow["Range"] = campi[3];
                            }
                            else
                            {
                                newRow["Range"] = "";
                            }
                            for (int campoIndex = 1; campoIndex <= 12; campoIndex++)
                            {
                                int actualFieldIndex = campoIndex + 3;
                                if (actualFieldIndex < campi.Length)
                                {
                                    newRow[campoIndex] = campi[actualFieldIndex];
                                }
                                else
                                {
                                    newRow[campoIndex] = "";
                                }
                            }
                            campiFisiciTable.Rows.Add(newRow);
                        }
                    }

                    // Query programma
                    sql = "SELECT * FROM programma WHERE Anno = @p0 AND Gara = @p1";
                    System.Data.DataTable subtable = queryParametri(sql, cnn, anno, gara);
                    if (subtable.Rows.Count == 0)
                    {
                        throw new Exception("Nessuna gara trovata per Anno = " + anno + " e Gara = " + gara);
                    }

                    // Query specialità
                    sql = "SELECT Descrizione FROM tabspecialita WHERE Codice = @p0";
                    System.Data.DataTable tableSpecialita = queryParametri(sql, cnn, subtable.Rows[0]["Specialita"].ToString().Trim());

                    // Query impostazioni
                    sql = "SELECT * FROM impostazioni";
                    System.Data.DataTable tableImpostazioni = query(sql, cnn);

                    // Calcola numero maschi e femmine
                    string eventName = "";
                    
                    // Query per contare i maschi e femmine
                    sql = "SELECT " +
                            "SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'M' THEN 1 ELSE 0 END) AS NumM, " +
                            "SUM(CASE WHEN UPPER(TRIM(Sesso)) = 'F' THEN 1 ELSE 0 END) AS NumF " +
                            "FROM gestgaredb.iscrizioni " +
                            "WHERE Anno = @p0 AND Gara = @p1";
                    System.Data.DataTable countTable = queryParametri(sql, cnn, anno, gara);
                    
                    int numM = 0;
                    int numF = 0;
                    
                    if (countTable.Rows.Count > 0)
                    {
                        if (countTable.Rows[0]["NumM"] != DBNull.Value)
                            numM = Convert.ToInt32(countTable.Rows[0]["NumM"]);
                        if (countTable.Rows[0]["NumF"] != DBNull.Value)
                            numF = Convert.ToInt32(countTable.Rows[0]["NumF"]);
                    }
                    
                    // The title says Men or Woman only when every entrant has the same sex. A
                    // mixed entry, or one with no entrants, gives an empty event suffix, and the
                    // file code then becomes "-".
                    if (numM > 0 && numF == 0)
                    {
                        eventName = "Men";
                    }
                    else if (numF > 0 && numM == 0)
                    {
                        eventName = "Woman";
                    }
                    else
                    {
                        eventName = "";
                    }

                    // Calcola disciplinaEv dalla descrizione specialità
                    string disciplinaEv = "";
                    if (tableSpecialita.Rows.Count > 0 && tableSpecialita.Rows[0]["Descrizione"] != DBNull.Value)
                    {
                        disciplinaEv = tableSpecialita.Rows[0]["Descrizione"].ToString().Trim();
                        
                        // Normalizza per matching flessibile
                        if (disciplinaEv.Equals("FOSSA OLIMPICA", StringComparison.OrdinalIgnoreCase))
                        {
                            disciplinaEv = "Trap";
                        }
                        else if (disciplinaEv.Equals("SKEET", StringComparison.OrdinalIgnoreCase))
                        {
                            disciplinaEv = "Skeet";
                        }
                    }

                    // Query versioningstampe per ottenere Note e versione
                    // IDversion è un INT, quindi no quotes
                    int idVersionNum = 0;
                    // IDversion is placed directly in the SQL text, so it is first forced to parse
                    // as an int. A non-numeric value stops the print instead of reaching the
                    // query.
                    if (!int.TryParse(IDversion, out idVersionNum))
                    {
                        throw new Exception("IDversion non è un valore numerico valido: " + IDversion);
                    }
                    
                    // Takes only the highest versione for this ID. If no row matches, the notes
                    // stay empty and the version is 0, so the name suffix becomes " 1.0".
                    sql = "SELECT * FROM gestgaredb.versioningstampe WHERE Anno = @p0 AND Gara = @p1 AND ID = " + idVersionNum + " ORDER BY versione DESC LIMIT 1";
                    System.Data.DataTable versioningTable = queryParametri(sql, cnn, anno, gara);
                    
                    string notesValue = "";
                    int versioneValue = 0;
                    if (versioningTable.Rows.Count > 0)
                    {
                        if (versioningTable.Rows[0]["Note"] != DBNull.Value)
                        {
                            notesValue = versioningTable.Rows[0]["Note"].ToString().Trim();
                        }
                        if (versioningTable.Rows[0]["versione"] != DBNull.Value)
                        {
                            int tmpVersione;
                            if (int.TryParse(versioningTable.Rows[0]["versione"].ToString().Trim(), out tmpVersione))
                            {
                                versioneValue = tmpVersione;
                            }
                        }
                    }

                    // --- CREAZIONE DEL REPORT ---
                    StartListOris_Giochi_del_MediterraneoRPT report = new StartListOris_Giochi_del_MediterraneoRPT();

                    crptw.ReportSource = report;
                    // === 1) Report principale con tabella dati (stamperiga) ===
                    report.Database.Tables["DataTable1"].SetDataSource(table);

                    // === 2) Subreport (tabella campi fisici) ===
                    report.Subreports[0].SetDataSource(campiFisiciTable);

                    // === 3) Subreport (dati secondari di testata) ===
                    DataRow newRowSecondTable = secondTable.NewRow();
                    newRowSecondTable["Sede"] = "Torricella Municipal Sport Facility";
                    newRowSecondTable["Disciplina"] = "Shooting - Shotgun";
                    newRowSecondTable["Nome_Evento"] = disciplinaEv + " " + eventName;  //Il valore è di Woman/Men
                    newRowSecondTable["Gruppo"] = "Qualification";
                    newRowSecondTable["Match"] = "";

                    // Estrai la data facendo il parse di "yyyy-MM-dd" e formattandola come "ddd dd MMM yyyy"
                    DateTime dataGara;
                    // Expects giorno as yyyy-MM-dd. A value of 2026-01-11, for example, prints as
                    // "SUN 11 JAN 2026". Any other format leaves the date blank instead of
                    // failing.
                    if (DateTime.TryParseExact(giorno, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dataGara))
                    {
                        newRowSecondTable["Data"] = dataGara.ToString("ddd dd MMM yyyy", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    }
                    else
                    {
                        newRowSecondTable["Data"] = "";
                    }

                    // Ora_inizio della prima batteria (cerca in batterie WHERE Batteria = 1)
                    sql = "SELECT Orario FROM gestgaredb.batterie WHERE Anno = @p0 AND Gara = @p1 AND Batteria = 1 AND Data = @p2";
                    // The start time is taken from heat 1 on this day. If that heat is absent, the
                    // label is printed with no time.
                    System.Data.DataTable batterieRow1Table = queryParametri(sql, cnn, anno, gara, giorno);
                    if (batterieRow1Table.Rows.Count > 0 && batterieRow1Table.Rows[0]["Orario"] != DBNull.Value)
                    {
                        newRowSecondTable["Ora_Inizio"] = "Start time " + batterieRow1Table.Rows[0]["Orario"].ToString();
                    }
                    else
                    {
                        newRowSecondTable["Ora_Inizio"] = "Start time ";
                    }
                    newRowSecondTable["Titolo"] = "Start List";

                    // Imposta la data attuale in formato: ddd dd mmm yyyy hh:MM (4-digit year)
                    DateTime now = DateTime.Now;
                    string day = now.ToString("ddd", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    string month = now.ToString("MMM", CultureInfo.GetCultureInfo("en-US")).ToUpper();
                    // Built from separate parts so that the day and month names are always English
                    // and upper case. The numbers follow the current culture's digits, for example
                    // "TUE 16 JUN 2026 10:29".
                    string fullDateNow = day + " " + now.ToString("dd") + " " + month + " " + now.ToString("yyyy") + " " + now.ToString("HH:mm");
                    
                    // Testo "REVISED" seguito dalla data attuale
                    newRowSecondTable["REVISED"] = "REVISED" + Environment.NewLine + fullDateNow;
                    
                    secondTable.Rows.Add(newRowSecondTable);
                    report.Subreports[1].SetDataSource(secondTable);

                    // === 4) Subreport (dati per Nome_File) ===
                    // Costruisci il nome del file PDF
                    string disciplinaCode = "-";
                    if (eventName.Equals("Men", StringComparison.OrdinalIgnoreCase)) disciplinaCode = "M";
                    else if (eventName.Equals("Woman", StringComparison.OrdinalIgnoreCase)) disciplinaCode = "W";
                    
                    string shootingCode = "";
                    if (disciplinaEv.Equals("Skeet", StringComparison.OrdinalIgnoreCase))
                    {
                        if (disciplinaCode == "W")
                            shootingCode = "SK125W------------";
                        else
                            shootingCode = "SK125-------------";
                    }
                    else if (disciplinaEv.Equals("Trap", StringComparison.OrdinalIgnoreCase))
                    {
                        if (disciplinaCode == "W")
                            shootingCode = "TR125W------------";
                        else
                            shootingCode = "TR125-------------";
                    }
                    else if (disciplinaEv.Equals("Mixed Team", StringComparison.OrdinalIgnoreCase))
                    {
                        shootingCode = "TEMTR-------------";
                    }
                    else
                    {
                        shootingCode = "------------------"; // fallback per altre discipline
                    }
                    
                    // The group is always "Qualification" as set above, so the phase code is
                    // currently always QUAL.
                    string groupValue = secondTable.Rows[0]["Gruppo"]?.ToString().Trim() ?? "";
                    string phaseCode = "";
                    if (groupValue.Equals("Qualification", StringComparison.OrdinalIgnoreCase))
                    {
                        phaseCode = "QUAL";
                    }
                    else if (groupValue.Equals("Final", StringComparison.OrdinalIgnoreCase))
                    {
                        phaseCode = "FNL-";
                    }
                    else
                    {
                        phaseCode = "----"; // fallback per altri gruppi
                    }
                    
                    string disciplinaAgonistica = "--------";
                    string campofisico = "C51"; // Campo fisico statico
                    
                    // An example name for men's trap is "SHOM" + "TR125-------------" + "QUAL" +
                    // "--------" + "_C51.pdf".
                    string pdfFileName = "SHO" + disciplinaCode + shootingCode + phaseCode + disciplinaAgonistica + "_" + campofisico + ".pdf";
                    DataRow nomeFileRow = nomeFileTable.NewRow();
                    // The report shows the file name followed by " 1." and the version. The PDF
                    // save dialog, however, proposes only the bare name.
                    nomeFileRow["Nome_File"] = pdfFileName + " 1." + versioneValue;
                    nomeFileTable.Rows.Add(nomeFileRow);
                    report.Subreports[3].SetDataSource(nomeFileTable);

                    // === 5) Subreport (dati per Note) ===
                    // Contenuto: "Revised start list - notes da versioningstampe.note"
                    DataRow notesRow = notesTable.NewRow();
                    notesRow["Note"] = "Revised start list - " + notesValue;
                    notesTable.Rows.Add(notesRow);
                    report.Subreports[2].SetDataSource(notesTable);

                    // The report source is cleared and assigned again after every data source is
                    // bound, so the viewer shows the finished data rather than the instance it
                    // took before binding.
                    crptw.ReportSource = null;
                    crptw.ReportSource = report;

                    // Gestione dei modi di stampa
                    if (modostampa == "ANT")
                    {
                        // Anteprima
                    }
                    else if (modostampa == "STM")
                    {
                        // Stampa diretta verso la stampante predefinita
                        try
                        {
                            // Trova la stampante predefinita del sistema
                            report.PrintOptions.PrinterName = PrinterSettings.InstalledPrinters.Cast<string>()
                                .First(p => new PrinterSettings { PrinterName = p }.IsDefaultPrinter);

                            report.PrintOptions.PaperSize = CrystalDecisions.Shared.PaperSize.PaperA4;

                            // Stampa senza mostrare il dialogo
                            report.PrintToPrinter(1, false, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Errore durante la stampa: " + ex.Message);
                        }

                        // Every mode except preview closes the form once it is done, even when the
                        // export was cancelled or failed.
                        this.Close();
                    }
                    else if (modostampa == "EXC")
                    {
                        // esporta in ExportFormatType.Excel con dialogo per il path
                        string fileName = MethodBase.GetCurrentMethod().Name;
                        string outputPath = fileName + "_" + anno + "_" + gara + ".xls";

                        // Chiede all'utente dove salvare il file
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "Excel 97-2003 (*.xls)|*.xls";
                            sfd.FileName = outputPath;

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.Excel, sfd.FileName);
                                    MessageBox.Show("Report esportato correttamente in Excel!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione: " + ex.Message);
                                }
                            }
                        }

                        this.Close();

                    }
                    else if (modostampa == "PDF")
                    {
                        // Esporta su file PDF: l'utente sceglie il percorso di salvataggio
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Filter = "PDF (*.pdf)|*.pdf";
                            sfd.DefaultExt = "pdf";
                            sfd.AddExtension = true;
                            sfd.FileName = pdfFileName;

                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                try
                                {
                                    report.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, sfd.FileName);

                                    MessageBox.Show("Report esportato correttamente in PDF!");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Errore durante l'esportazione in PDF: " + ex.Message);
                                }
                            }
                        }

                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the last SQL that was attempted. The "0" placeholders are used when anno or
                // gara was not yet read.
                scrivilog(MethodBase.GetCurrentMethod().Name, ex.Message + " " + sql, anno == "" ? "0" : anno, gara == "" ? "0" : gara);
                MessageBox.Show("Errore durante l'elaborazione della stampa");
            }
        }
    }
}
