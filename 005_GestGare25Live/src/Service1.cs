/*
 * A Windows service that mirrors competition data, read from gestgaredb through UserController,
 * into a per-licence MySQL database on the live server. OnStart first resolves the licence code
 * and connection string, adjusts and checks the remote tables, and then starts three self-pausing
 * timers. A one-second timer sends battery results. A 30-second timer sends the programme, field
 * sequences and battery headers. A three-minute timer rebuilds entries, groups, rankings, prizes
 * and battery states. Rankings pass through semicolon-separated CSV files that are bulk-loaded
 * after the old rows are deleted, and errors go to a daily log file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Timers;
using System.IO;
using System.Data;
using MySql.Data.MySqlClient;
using GestGareC_Controller;

namespace GestGare25Live
{
    /// <summary>
    /// Each method opens its own MySqlConnection from stringaconnessionemysql. The state the timer
    /// handlers share is therefore the two public fields, the three timers and lockBatterie.
    /// leggi_codice_societa sets both fields once, before any timer is enabled.
    /// </summary>
    public class Service1 : ServiceBase
    {
        /// <summary>
        /// Licence code read from gestgaredb.impostazioni. It is used as the database name in the
        /// connection string and as the schema prefix in front of most remote table names. It stays
        /// empty when leggi_codice_societa finds no row or fails.
        /// </summary>
        public string codicelicenza = "";
        /// <summary>
        /// Built in leggi_codice_societa. allowLoadLocalInfile lets the ranking methods use LOAD
        /// DATA LOCAL INFILE. With pooling off, each Close ends the physical connection instead of
        /// returning it to a pool.
        /// </summary>
        public string stringaconnessionemysql = "";

        /// <summary>
        /// Main timer driving OnElapsedTime. System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so this handler can run at the same time as the handlers of the other two
        /// timers.
        /// </summary>
        private Timer Timer = new Timer();
        /// <summary>
        /// One-second timer driving Elfipa, which pushes battery results.
        /// </summary>
        private Timer TimerFast = new Timer();
        /// <summary>
        /// Three-minute timer driving Classifiche, which rebuilds entries, groups and rankings.
        /// </summary>
        private Timer TimerClassifiche = new Timer();
        /// <summary>
        /// Milliseconds for the main timer: 30000 ms is 30 seconds between the end of one pass and
        /// the next tick.
        /// </summary>
        private int Interval = 30000;
        /// <summary>
        /// Taken by OnElapsedTime around batteria_testata and by Elfipa around realtime and
        /// allineabatterie. All three find or create risultatitestata headers and rewrite
        /// risultatiriga rows, and under this lock those passes do not interleave on different
        /// timer threads.
        /// </summary>
        private readonly object lockBatterie = new object();

        /// <summary>
        /// Container created in InitializeComponent and released in Dispose.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Only sets up the container and service name; all database work waits for OnStart.
        /// </summary>
        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start-up steps run in sequence before any timer is enabled. leggi_codice_societa comes
        /// first because every later step builds its connection and its table names from the two
        /// fields it sets. The schema and seed steps run once per start, not on every tick.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            leggi_codice_societa();
            adegua_archivi();
            check_archivi();
            check_id_shooting_data();
            check_serie();
            check_tabella_premi();

            // With System.Timers.Timer, the first Elapsed comes one full interval after Enabled is
            // set, so the first sync pass starts 30 seconds after the service starts.
            Timer.Elapsed += new ElapsedEventHandler(OnElapsedTime);
            Timer.Interval = Interval;
            Timer.Enabled = true;

            // Elfipa re-enables this timer when it finishes, so the next tick comes 1000 ms after
            // the previous pass ended, not every wall-clock second.
            TimerFast.Elapsed += new ElapsedEventHandler(Elfipa);
            TimerFast.Interval = 1000;
            TimerFast.Enabled = true;

            // 180000 ms is three minutes. Because Classifiche disables the timer while it works,
            // this is the gap between the end of one ranking pass and the start of the next.
            TimerClassifiche.Elapsed += new ElapsedEventHandler(Classifiche);
            TimerClassifiche.Interval = 180000;
            TimerClassifiche.Enabled = true;
        }

        /// <summary>
        /// Runs a quick integrity check on three tables over one shared connection.
        /// controlla_tabella catches its own errors, so a failure on one table does not skip the
        /// following ones.
        /// </summary>
        private void check_archivi()
        {
            MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
            conn1.Open();
            controlla_tabella("iscrizioni", conn1);
            controlla_tabella("risultatitestata", conn1);
            controlla_tabella("risultatiriga", conn1);
            conn1.Close();
        }

        /// <summary>
        /// Creates the remote premi table when it is missing. The name is unqualified, so the table
        /// lands in the database named in the connection string. Its five-column primary key allows
        /// one row per year, competition, group, Progressivo and Reiscrizione, which is exactly the
        /// tuple premi() inserts.
        /// </summary>
        private void check_tabella_premi()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = @"CREATE TABLE IF NOT EXISTS premi (
                    Anno int(11) NOT NULL,
                    Gara int(11) NOT NULL,
                    CodiceGruppo int(11) NOT NULL,
                    Progressivo int(11) NOT NULL,
                    Reiscrizione int(11) NOT NULL,
                    PRIMARY KEY(Anno, Gara, CodiceGruppo, Progressivo, Reiscrizione)
                ) ENGINE = MyISAM DEFAULT CHARSET = utf8mb4 COLLATE = utf8mb4_0900_ai_ci; ";
                // eseguiquerymysql logs its own errors and returns false, so the catch below only
                // sees failures while building or opening the connection.
                eseguiquerymysql(conn1, sql);
                conn1.Close();
            }
            catch (Exception ex)
            {
                WriteToFile("Check ID Shooting Data " + ex.Message);
            }
        }

        /// <summary>
        /// Seeds the three series types. ON DUPLICATE KEY UPDATE rewrites only Descrizione, so
        /// running this at every start keeps a single row per code.
        /// </summary>
        private void check_serie()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = @"INSERT INTO tiposerie VALUES (1,'SERIE'),(2,'BARRAGE'),(3,'AMERICANO') on duplicate key update Descrizione=values(descrizione)";
                eseguiquerymysql(conn1, sql);
                conn1.Close();
            }
            catch (Exception ex)
            {
                WriteToFile("Check ID Shooting Data " + ex.Message);
            }
        }

        /// <summary>
        /// CHECK TABLE returns one row per message, with Msg_type and Msg_text columns. The table
        /// is repaired when any row has type error or has text containing crashed, both compared
        /// case-insensitively. Example: a single row of type status with text OK leaves riparare
        /// false, while a row of type Error triggers REPAIR TABLE on the same connection.
        /// </summary>
        private void controlla_tabella(string tabella, MySqlConnection conn1)
        {
            try
            {
                // QUICK limits the check to a fast scan. The table is qualified with
                // codicelicenza, the same database the connection string opens.
                string sql = "CHECK TABLE " + codicelicenza + "." + tabella + " QUICK";
                MySqlDataAdapter Cmd = new MySqlDataAdapter();
                Cmd.SelectCommand = new MySqlCommand(sql, conn1);
                // A CommandTimeout of 0 lets the check run with no time limit, however large the
                // table is.
                Cmd.SelectCommand.CommandTimeout = 0;
                DataTable DT = new DataTable();
                Cmd.Fill(DT);

                bool riparare = false;
                foreach (DataRow dr in DT.Rows)
                {
                    string msgType = dr["Msg_type"].ToString().Trim();
                    string msgText = dr["Msg_text"].ToString().Trim();
                    
                    // Verifica se la tabella è corrotta
                    if (msgType.Equals("error", StringComparison.OrdinalIgnoreCase) || 
                        msgText.IndexOf("crashed", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        riparare = true;
                        // One matching row is enough to decide on a repair, so the scan stops at
                        // the first one.
                        break;
                    }
                }

                if (riparare)
                {
                    // The repair is announced in the log before it runs. Its own error, if any, is
                    // logged by eseguiquerymysql together with the statement.
                    WriteToFile("Riparo tabella: " + tabella);
                    sql = "repair table " + codicelicenza + "." + tabella;
                    eseguiquerymysql(conn1, sql);
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged, so check_archivi goes on to the next table.
                WriteToFile(ex.Message);
            }
        }

        /// <summary>
        /// The handler disables its own timer for the whole pass, so a slow run is not entered
        /// again by the next tick. The finally block re-enables the timer even if a step throws.
        /// programma runs before righecampo and batteria_testata, and only batteria_testata runs
        /// under lockBatterie.
        /// </summary>
        private void OnElapsedTime(object source, ElapsedEventArgs e)
        {
            Timer.Enabled = false;
            try
            {
                programma();
                righecampo();
                lock (lockBatterie)
                {
                    batteria_testata();
                }
            }
            finally
            {
                Timer.Enabled = true;
            }
        }

        /// <summary>
        /// Fast handler. realtime and allineabatterie run back to back inside lockBatterie. While
        /// OnElapsedTime holds the lock for batteria_testata, this tick waits for it rather than
        /// skipping.
        /// </summary>
        private void Elfipa(object source, ElapsedEventArgs e)
        {
            TimerFast.Enabled = false;
            try
            {
                lock (lockBatterie)
                {
                    realtime();
                    allineabatterie();
                }
            }
            finally
            {
                TimerFast.Enabled = true;
            }
        }

        /// <summary>
        /// Ranking pass, with the timer paused until it ends. The order matters: leggi_classifiche
        /// deletes every classifichetestata and classificheriga row of each competition in the
        /// window. classifiche_speciali runs afterwards, so its groups from 502 up are reloaded
        /// after that delete instead of being erased by it. Each step catches its own exceptions,
        /// so a failing step does not stop the ones after it.
        /// </summary>
        private void Classifiche(object source, ElapsedEventArgs e)
        {
            TimerClassifiche.Enabled = false;
            try
            {
                iscrizioni();
                gruppi_classifica();
                leggi_classifiche();
                classifiche_squadra();
                classifiche_speciali();
                premi();
                aggiorna_stato_batteria();
            }
            finally
            {
                TimerClassifiche.Enabled = true;
            }
        }

        /// <summary>
        /// Widens Squadra to VARCHAR(50) and both Denominazione columns to CHAR(100), all nullable.
        /// Reissuing the same CHANGE COLUMN on later starts leaves the tables as they are.
        /// Statement errors are logged inside eseguiquerymysql, so this catch only sees connection
        /// failures.
        /// </summary>
        private void adegua_archivi()
        {
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                string sql = @"ALTER TABLE " + codicelicenza + @".`iscrizioni` 
                CHANGE COLUMN `Squadra` `Squadra` VARCHAR(50) NULL DEFAULT NULL ;";
                eseguiquerymysql(conn1, sql);
                sql = @"ALTER TABLE " + codicelicenza + @".`programma` 
                CHANGE COLUMN `Denominazione1` `Denominazione1` CHAR(100) NULL DEFAULT NULL ,
                CHANGE COLUMN `Denominazione2` `Denominazione2` CHAR(100) NULL DEFAULT NULL ;";
                eseguiquerymysql(conn1, sql);
            }
            catch (Exception ex) { WriteToFile("Adegua Archivi: " + ex.Message); }
        }

        /// <summary>
        /// SHOW COLUMNS with LIKE returns one row per matching column, so zero rows means the
        /// column must be added after BibNumber. If DataReader fails it returns null, reading Rows
        /// then throws, and the catch logs the error.
        /// </summary>
        private void check_id_shooting_data()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = "SHOW COLUMNS FROM " + codicelicenza + ".iscrizioni LIKE 'idshootingdata'";

                DataTable dt = DataReader(conn1, sql);
                if (dt.Rows.Count == 0)
                {
                    // The ALTER uses an unqualified table name, relying on the connection string's
                    // database being codicelicenza.
                    sql = @"ALTER TABLE iscrizioni 
                    ADD COLUMN IDShootingData INT NULL AFTER BibNumber";
                    eseguiquerymysql(conn1, sql);
                }
            }
            catch (Exception ex) { WriteToFile("Check ID Shooting Data " + ex.Message); }
        }

        /// <summary>
        /// Copies each battery's flag_stato from gestgaredb onto the remote risultatiriga rows of
        /// the matching result header. Competitions qualify when they are not cancelled,
        /// Data_Inizio is no earlier than two days ago, and Data_Fine is no later than seven days
        /// ahead. A competition that started three days ago is therefore skipped even if it is
        /// still running.
        /// </summary>
        private void aggiorna_stato_batteria()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = @"SELECT Anno, Gara
                 from gestgaredb.programma a where
                 Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY) and Annullata =0";
                // The competition list comes from gestgaredb through UserController. conn1 is used
                // only for the live tables.
                DataTable dtProgramma = UserController.EseguiQuery_VS(sql);
                for (int i = 0; i < dtProgramma.Rows.Count; i++)
                {
                    // The aliases let the matching loop below read Anno, Gara, Giorno, Campo,
                    // Batteria, Serie and Squadra by name. flag_stato is the value copied across.
                    sql = @"SELECT Anno, Gara, DATE_FORMAT(Data, '%Y-%m-%d') 'Data', Giorno,Campo,Batteria, Batteria 'BatteriaInternet', Serie,Orario, Squadra, MatPom, 0, ID, flag_stato
                    FROM gestgaredb.batterie a where 
                    IDGara in (Select ID from gestgaredb.programma where 
                    Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and 
                    Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)) and Anno = " + dtProgramma.Rows[i][0].ToString().Trim() + @" 
                    and Gara = " + dtProgramma.Rows[i][1].ToString().Trim() + ";";
                    DataTable DataBatterie = UserController.EseguiQuery_VS(sql);
                    // Logs the number of batteries found for this competition on every
                    // three-minute pass.
                    WriteToFile(DataBatterie.Rows.Count.ToString());
                    if (DataBatterie.Rows.Count > 0)
                    {
                        // All headers of the competition are read once and then searched in memory
                        // for each battery, instead of issuing one query per battery.
                        sql = "select * from " + codicelicenza + @".risultatitestata where Anno = " + dtProgramma.Rows[i][0].ToString().Trim() + @" 
                        and Gara = " + dtProgramma.Rows[i][1].ToString().Trim() + " order by Giorno, Campo, Batteria";
                        DataTable dtResulatiTestata = DataReader(conn1, sql);
                        WriteToFile(dtResulatiTestata.Rows.Count.ToString());
                        for (int t = 0; t < DataBatterie.Rows.Count; t++)
                        {
                            // DataReader's Fill leaves an already open connection open, so this
                            // reopen only takes effect if the connection was closed in between.
                            if (conn1.State == ConnectionState.Closed)
                                conn1.Open();
                            int progressivo = 0;
                            for (int k = 0; k < dtResulatiTestata.Rows.Count; k++)
                            {
                                // A header matches a battery only when all seven fields agree as
                                // trimmed strings. The first match wins, and its Progressivo
                                // selects the rows to update. A battery with no header gets no
                                // update.
                                if (dtResulatiTestata.Rows[k]["Anno"].ToString().Trim() == DataBatterie.Rows[t]["Anno"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Gara"].ToString().Trim() == DataBatterie.Rows[t]["Gara"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Giorno"].ToString().Trim() == DataBatterie.Rows[t]["Giorno"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Campo"].ToString().Trim() == DataBatterie.Rows[t]["Campo"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Batteria"].ToString().Trim() == DataBatterie.Rows[t]["Batteria"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Serie"].ToString().Trim() == DataBatterie.Rows[t]["Serie"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Squadra"].ToString().Trim() == DataBatterie.Rows[t]["Squadra"].ToString().Trim())
                                {
                                    progressivo = Convert.ToInt32(dtResulatiTestata.Rows[k]["Progressivo"].ToString().Trim());
                                    // Every risultatiriga row with that Progressivo receives the
                                    // battery's flag. The flag is placed into the statement
                                    // unquoted.
                                    sql = "update " + codicelicenza + ".risultatiriga set flagstato = " 
                                    + DataBatterie.Rows[t]["flag_stato"].ToString().Trim() + " where progressivo = " + progressivo;
                                    eseguiquerymysql(conn1, sql);
                                    break;
                                }
                            }
                        }
                    }
                }
                conn1.Close();
            }
            catch (Exception ex) { WriteToFile("Aggiorna stato batterie " + ex.Message); }
        }

        /// <summary>
        /// Builds the special rankings. First it registers one gruppiclassifiche row per special
        /// ranking of each competition in the window. Then it computes each ranking with
        /// _05_ClassificaSpeciale_VS, writing header lines to file1 and per-series lines to file2.
        /// Finally it deletes the remote groups from 501 up and bulk-loads both files.
        /// </summary>
        private void classifiche_speciali()
        {
            try
            {
                string sql = @"SELECT *, (Select Anno from gestgaredb.programma c where c.Id = a.idprogramma) 'Anno', (Select gara from gestgaredb.programma c where c.Id = a.idprogramma) 'gara' FROM gestgaredb.programma_claspeciali a, gestgaredb.tabclaspeciali b where 
                a.claspeciale = b.Codice and idprogramma in (Select ID from gestgaredb.programma where Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)) 
                order by idprogramma, descrizione";
                string annoval = "";
                string garaval = "";
                string riga1 = "";
                // Both names carry the current time to the second. The writers below open in
                // append mode, so every line is added to whatever the file already holds.
                string file1 = @"C:/GestGare25/csv/csv_testata_speciali_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
                string file2 = @"C:/GestGare25/csv/csv_riga_speciali_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";

                int progressivo = 0;
                DataTable DataProgrammaClassifiche_Speciali = UserController.EseguiQuery_VS(sql);
                // With no special rankings, the method returns before opening a connection. No
                // delete or load runs, and the existing live rows stay as they are.
                if(DataProgrammaClassifiche_Speciali.Rows.Count == 0)
                return;

                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                //prima le intestazioni
                for (int i = 0; i < DataProgrammaClassifiche_Speciali.Rows.Count; i++)
                {
                    // progressivo restarts at each new competition. Trace: for a competition's
                    // first ranking it is set to 1, giving group 500+1+1 = 502. It is then
                    // incremented, so the next ranking of that competition gets 503.
                    if (DataProgrammaClassifiche_Speciali.Rows[i]["Anno"].ToString().Trim() != annoval || DataProgrammaClassifiche_Speciali.Rows[i]["gara"].ToString().Trim() != garaval)
                    {
                        progressivo = 1;
                        // The change test reads the named Anno and gara columns, while these
                        // assignments read positions 4 and 5. The reset therefore fires once per
                        // competition only when those positions hold the same two values.
                        annoval = DataProgrammaClassifiche_Speciali.Rows[i][4].ToString().Trim();
                        garaval = DataProgrammaClassifiche_Speciali.Rows[i][5].ToString().Trim();

                    }
                    // REPLACE INTO overwrites a group with the same key, so rerunning every three
                    // minutes keeps one row per code. The description from column 3 is escaped
                    // before quoting, and the last field is written empty.
                    sql = "replace into " + codicelicenza + ".gruppiclassifiche value (" + DataProgrammaClassifiche_Speciali.Rows[i]["Anno"].ToString().Trim()
                    + " , " + DataProgrammaClassifiche_Speciali.Rows[i]["gara"].ToString().Trim()
                    + " , " + (500 + progressivo + 1).ToString() + " , '" + MySqlHelper.EscapeString(DataProgrammaClassifiche_Speciali.Rows[i][3].ToString().Trim()) + "', '')";
                    eseguiquerymysql(conn1, sql);
                    progressivo++;
                }

                //poi le righe
                string annoAwait = "";
                string garaAwait = "";
                string Serie = "";
                string riga2 = "";
                string txt2 = "";
                // Deletes are collected here and executed only after every CSV line is written,
                // just before LOAD DATA. The remote ranking rows therefore stay in place while the
                // rankings are being computed.
                List<string> ArraySQLIMport = new List<string>();
                // Restarted at 0 so the second pass numbers groups the same way as the first.
                // progressivo is zeroed at each new competition and incremented before use, so the
                // first ranking again gets 500+1+1 = 502.
                progressivo = 0;

                for (int x = 0; x < DataProgrammaClassifiche_Speciali.Rows.Count; x++)
                {

                    if (conn1.State == ConnectionState.Closed)
                        conn1.Open();

                    // On a new competition, the queued deletes cover every group from 501 up. The
                    // programme row gives SerieMax as Piattelli_Ind / PiattelliSerie cast to an
                    // integer: with 125 targets and 25 per series, riga2 is 5 and riga1 is 25.
                    if (annoAwait != DataProgrammaClassifiche_Speciali.Rows[x][4].ToString().Trim() || garaAwait != DataProgrammaClassifiche_Speciali.Rows[x][5].ToString().Trim())
                    {
                        annoAwait = DataProgrammaClassifiche_Speciali.Rows[x]["Anno"].ToString().Trim();
                        garaAwait = DataProgrammaClassifiche_Speciali.Rows[x]["gara"].ToString().Trim();
                        sql = "delete from " + codicelicenza + ".classifichetestata where Anno = " + annoAwait + " and Gara = " + garaAwait + " and Gruppo >= 501";
                        ArraySQLIMport.Add(sql);
                        sql = "delete from " + codicelicenza + ".classificheriga where Anno = " + annoAwait + " and Gara = " + garaAwait + " and Gruppo >= 501";
                        ArraySQLIMport.Add(sql);
                        sql = @"SELECT CAST(Piattelli_Ind / PiattelliSerie AS SIGNED) 'SerieMax', PiattelliSerie
                        from gestgaredb.programma a where
                        Anno = " + annoAwait + " and Gara = " + garaAwait;
                        DataTable programma = UserController.EseguiQuery_VS(sql);
                        Serie = "1";
                        // riga2 becomes the upper bound of the SerieN loop, and riga1 fills the
                        // targets-per-series field of each header line.
                        riga2 = programma.Rows[0][0].ToString().Trim();
                        riga1 = programma.Rows[0][1].ToString().Trim();
                        progressivo = 0;
                    }

                    // Incremented before use, so the group numbers written here line up with those
                    // registered in the first loop.
                    progressivo++;
                    DataTable data = new DataTable();
                    // Serie is fixed at 1, and riga2 passes the series count. The returned table
                    // is read by position for columns 0 and 1, and by name for the totals,
                    // Progressivo, Reiscrizione and the series columns.
                    data = UserController._05_ClassificaSpeciale_VS(Convert.ToInt32(DataProgrammaClassifiche_Speciali.Rows[x]["Anno"].ToString().Trim()), 
                    Convert.ToInt32(DataProgrammaClassifiche_Speciali.Rows[x]["gara"].ToString().Trim()), DataProgrammaClassifiche_Speciali.Rows[x][2].ToString().Trim(), Serie, riga2, 0);
                    for (int y = 0; y < data.Rows.Count; y++)
                    {
                        txt2 = "";

                        // Header line layout: year;competition;group;rank;column 0;column
                        // 1;targets per series;TotaleQualifica;0;TotaleFinale; with rank equal to
                        // the row order plus one. Example: the first row of group 502 with 25
                        // targets per series starts with year;competition;502;1; and has 25 in the
                        // seventh field.
                        txt2 += annoAwait + ";" + garaAwait + ";" + (500 + progressivo + 1).ToString().Trim() + ";" + (y + 1).ToString().Trim() + ";" + data.Rows[y][0].ToString().Trim() + ";";
                        txt2 += data.Rows[y][1].ToString().Trim() + ";" + riga1 + ";";
                        txt2 += data.Rows[y]["TotaleQualifica"].ToString().Trim() + ";0;";
                        txt2 += data.Rows[y]["TotaleFinale"].ToString().Trim() + ";";
                        txt2 += Environment.NewLine;  // … dove carichiamo TESTATA
                        // Each line opens, appends to and closes the file. LOAD DATA later splits
                        // the file on the same Environment.NewLine written here.
                        using (StreamWriter outputFile = new StreamWriter(file1, true))
                        {
                            outputFile.Write(txt2);
                        }

                        txt2 = "";
                        // Writes one type-1 line per non-empty SerieN column, for N from 1 to
                        // riga2, with N as the index. Example: riga2 = 5 with Serie4 empty yields
                        // lines for series 1, 2, 3 and 5.
                        for (int r = 1; r <= Convert.ToInt32(riga2); r++)
                        {
                            if (data.Rows[y]["Serie" + r.ToString().Trim()].ToString().Trim() != "")
                            {
                                txt2 = annoAwait + ";" + garaAwait + ";";
                                txt2 += data.Rows[y]["Progressivo"].ToString().Trim() + ";";
                                txt2 += data.Rows[y]["Reiscrizione"].ToString().Trim() + ";";
                                txt2 += "1;" + r.ToString().Trim() + ";";
                                txt2 += data.Rows[y]["Serie" + r.ToString().Trim()].ToString().Trim() + ";";
                                txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                using (StreamWriter outputFile = new StreamWriter(file2, true))
                                {
                                    outputFile.Write(txt2);
                                }
                            }
                        }
                        // SerieA holds space-separated values, and each non-empty token becomes a
                        // type-2 line numbered from 1. Example: "23 24" gives lines ending
                        // ;2;1;23; and ;2;2;24;. Split(' ') turns a double space into an empty
                        // token, which the check drops.
                        if (data.Columns.Contains("SerieA"))
                        {
                            string[] serie = data.Rows[y]["SerieA"].ToString().Trim().Split(' ');
                            for (int k = 0; k < serie.Length; k++)
                            {
                                if (serie[k].Trim() != "")
                                {
                                    txt2 = annoAwait + ";" + garaAwait + ";";
                                    txt2 += data.Rows[y]["Progressivo"].ToString().Trim() + ";";
                                    txt2 += data.Rows[y]["Reiscrizione"].ToString().Trim() + ";";
                                    txt2 += "2;" + (k + 1).ToString() + ";";
                                    txt2 += serie[k] + ";";
                                    txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                    using (StreamWriter outputFile = new StreamWriter(file2, true))
                                    {
                                        outputFile.Write(txt2);
                                    }
                                }
                            }
                        }
                        // SerieB is handled the same way but written as type 3. Its numbering also
                        // starts at 1 for each competitor.
                        if (data.Columns.Contains("SerieB"))
                        {
                            string[] serie = data.Rows[y]["SerieB"].ToString().Trim().Split(' ');
                            for (int k = 0; k < serie.Length; k++)
                            {
                                if (serie[k].Trim() != "")
                                {
                                    txt2 = annoAwait + ";" + garaAwait + ";";
                                    txt2 += data.Rows[y]["Progressivo"].ToString().Trim() + ";";
                                    txt2 += data.Rows[y]["Reiscrizione"].ToString().Trim() + ";";
                                    txt2 += "3;" + (k + 1).ToString() + ";";
                                    txt2 += serie[k] + ";";
                                    txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                    using (StreamWriter outputFile = new StreamWriter(file2, true))
                                    {
                                        outputFile.Write(txt2);
                                    }
                                }
                            }
                        }
                    }
                }

                // Sets the server-wide local_infile variable before the loads. Changing a global
                // variable needs the matching privilege, and a refusal is only logged by
                // eseguiquerymysql.
                eseguiquerymysql(conn1, "SET GLOBAL local_infile = true;");
                // The queued deletes run first, so the loads that follow fill groups that have
                // just been emptied.
                for (int x = 0; x < ArraySQLIMport.Count; x++)
                {
                    eseguiquerymysql(conn1, ArraySQLIMport[x]);
                }
                // Fields are split on ';' and lines on the same Environment.NewLine used when
                // writing. LOW_PRIORITY makes the load wait for readers only on engines that use
                // table-level locks.
                sql = @"LOAD DATA LOW_PRIORITY LOCAL INFILE '" + file1 + @"' INTO TABLE " + codicelicenza + @".classifichetestata FIELDS TERMINATED BY ';'" +
                " LINES TERMINATED BY '" + Environment.NewLine + "' ;";
                eseguiquerymysql(conn1, sql);
                sql = @"LOAD DATA LOW_PRIORITY LOCAL INFILE '" + file2 + @"' INTO TABLE " + codicelicenza + @".classificheriga FIELDS TERMINATED BY ';'" +
                " LINES TERMINATED BY '" + Environment.NewLine + "' ;";
                eseguiquerymysql(conn1, sql);

                // The CSV files are removed only when execution reaches this point. An exception
                // earlier, such as a file write error, jumps to the catch and leaves the files in
                // the csv folder.
                File.Delete(file1);
                File.Delete(file2);
                conn1.Close();
            }
            catch (Exception ex) { WriteToFile("Classiche Speciali" + ex.Message); }
        }

        /// <summary>
        /// Trophy rankings, built the same way as classifiche_speciali. There is one group per
        /// distinct battery description of series T, with group codes from 102 up and ranking rows
        /// from _05_Classifica_trofei_VS. It ends with the same queued-delete and LOAD DATA cycle.
        /// </summary>
        private void trofei()
        {
            try
            {
                string sql = @"Select Descrizione,Anno,gara from gestgaredb.batterie where idgara in (select id from gestgaredb.programma where Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)) and Serie = 'T' and Descrizione is not null and Descrizione <> '' group by Descrizione order by Descrizione, Anno, Gara";
                string annoval = "";
                string garaval = "";
                string riga1 = "";
                string file1 = @"C:/GestGare25/csv/csv_testata_trofei_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
                string file2 = @"C:/GestGare25/csv/csv_riga_trofei_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";

                int progressivo = 0;
                DataTable DataProgrammaTrofei = UserController.EseguiQuery_VS(sql);
                
                // With no trophy batteries, it returns before any connection, delete or file is
                // made.
                if (DataProgrammaTrofei.Rows.Count == 0)
                    return;

                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();

                for (int i = 0; i < DataProgrammaTrofei.Rows.Count; i++)
                {
                    if (DataProgrammaTrofei.Rows[i]["Anno"].ToString().Trim() != annoval || DataProgrammaTrofei.Rows[i]["gara"].ToString().Trim() != garaval)
                    {
                        progressivo = 1;
                        annoval = DataProgrammaTrofei.Rows[i][4].ToString().Trim();
                        garaval = DataProgrammaTrofei.Rows[i][5].ToString().Trim();

                    }
                    // Trace: the first description of a competition gets 100+1+1 = 102, and the
                    // next gets 103. The description at position 3 is escaped before quoting.
                    sql = "replace into " + codicelicenza + ".gruppiclassifiche value (" + DataProgrammaTrofei.Rows[i]["Anno"].ToString().Trim()
                    + " , " + DataProgrammaTrofei.Rows[i]["gara"].ToString().Trim()
                    + " , " + (100 + progressivo + 1).ToString() + " , '" + MySqlHelper.EscapeString(DataProgrammaTrofei.Rows[i][3].ToString().Trim()) + "', '')";
                    eseguiquerymysql(conn1, sql);
                    progressivo++;
                }

                string annoAwait = "";
                string garaAwait = "";
                string Serie = "";
                string riga2 = "";
                string txt2 = "";
                List<string> ArraySQLIMport = new List<string>();
                progressivo = 0;

                for (int x = 0; x < DataProgrammaTrofei.Rows.Count; x++)
                {

                    if (conn1.State == ConnectionState.Closed)
                        conn1.Open();

                    // Per competition, it queues the deletes and reads SerieMax and PiattelliSerie
                    // exactly as the special rankings do.
                    if (annoAwait != DataProgrammaTrofei.Rows[x][4].ToString().Trim() || garaAwait != DataProgrammaTrofei.Rows[x][5].ToString().Trim())
                    {
                        annoAwait = DataProgrammaTrofei.Rows[x]["Anno"].ToString().Trim();
                        garaAwait = DataProgrammaTrofei.Rows[x]["gara"].ToString().Trim();
                        sql = "delete from " + codicelicenza + ".classifichetestata where Anno = " + annoAwait + " and Gara = " + garaAwait + " and Gruppo >= 501";
                        ArraySQLIMport.Add(sql);
                        sql = "delete from " + codicelicenza + ".classificheriga where Anno = " + annoAwait + " and Gara = " + garaAwait + " and Gruppo >= 501";
                        ArraySQLIMport.Add(sql);
                        sql = @"SELECT CAST(Piattelli_Ind / PiattelliSerie AS SIGNED) 'SerieMax', PiattelliSerie
                        from gestgaredb.programma a where
                        Anno = " + annoAwait + " and Gara = " + garaAwait;
                        DataTable programma = UserController.EseguiQuery_VS(sql);
                        Serie = "1";
                        riga2 = programma.Rows[0][0].ToString().Trim();
                        riga1 = programma.Rows[0][1].ToString().Trim();
                        progressivo = 0;
                    }

                    progressivo++;
                    DataTable data = new DataTable();
                    // Selects the ranking by the battery description. The other arguments pass
                    // series 1, the series count and fixed values.
                    data = UserController._05_Classifica_trofei_VS(Convert.ToInt32(DataProgrammaTrofei.Rows[x]["Anno"].ToString().Trim()), 
                    Convert.ToInt32(DataProgrammaTrofei.Rows[x]["gara"].ToString().Trim()), 0, Serie, riga2, 0, "", DataProgrammaTrofei.Rows[x]["Descrizione"].ToString().Trim(), false);
                    for (int y = 0; y < data.Rows.Count; y++)
                    {
                        txt2 = "";

                        // Header line with the same layout as in the special rankings, but
                        // carrying the 100-based group code.
                        txt2 += annoAwait + ";" + garaAwait + ";" + (100 + progressivo + 1).ToString().Trim() + ";" + (y + 1).ToString().Trim() + ";" + data.Rows[y][0].ToString().Trim() + ";";
                        txt2 += data.Rows[y][1].ToString().Trim() + ";" + riga1 + ";";
                        txt2 += data.Rows[y]["TotaleQualifica"].ToString().Trim() + ";0;";
                        txt2 += data.Rows[y]["TotaleFinale"].ToString().Trim() + ";";
                        txt2 += Environment.NewLine;  // … dove carichiamo TESTATA
                        using (StreamWriter outputFile = new StreamWriter(file1, true))
                        {
                            outputFile.Write(txt2);
                        }

                        txt2 = "";
                        // Unlike the special rankings, each competitor gets exactly one type-1
                        // line, index 1, taken from SerieT. It is written even when that column is
                        // empty.
                        txt2 = annoAwait + ";" + garaAwait + ";";
                        txt2 += data.Rows[y]["Progressivo"].ToString().Trim() + ";";
                        txt2 += data.Rows[y]["Reiscrizione"].ToString().Trim() + ";";
                        txt2 += "1;1;";
                        txt2 += data.Rows[y]["SerieT"].ToString().Trim() + ";";
                        txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                        using (StreamWriter outputFile = new StreamWriter(file2, true))
                        {
                            outputFile.Write(txt2);
                        }

                        // SerieA tokens become type-2 lines and SerieU tokens type-3 lines. Each
                        // is numbered from 1, and empty tokens are skipped.
                        if (data.Columns.Contains("SerieA"))
                        {
                            string[] serie = data.Rows[y]["SerieA"].ToString().Trim().Split(' ');
                            for (int k = 0; k < serie.Length; k++)
                            {
                                if (serie[k].Trim() != "")
                                {
                                    txt2 = annoAwait + ";" + garaAwait + ";";
                                    txt2 += data.Rows[y]["Progressivo"].ToString().Trim() + ";";
                                    txt2 += data.Rows[y]["Reiscrizione"].ToString().Trim() + ";";
                                    txt2 += "2;" + (k + 1).ToString() + ";";
                                    txt2 += serie[k] + ";";
                                    txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                    using (StreamWriter outputFile = new StreamWriter(file2, true))
                                    {
                                        outputFile.Write(txt2);
                                    }
                                }
                            }
                        }

                        if (data.Columns.Contains("SerieU"))
                        {
                            string[] serie = data.Rows[y]["SerieU"].ToString().Trim().Split(' ');
                            for (int k = 0; k < serie.Length; k++)
                            {
                                if (serie[k].Trim() != "")
                                {
                                    txt2 = annoAwait + ";" + garaAwait + ";";
                                    txt2 += data.Rows[y]["Progressivo"].ToString().Trim() + ";";
                                    txt2 += data.Rows[y]["Reiscrizione"].ToString().Trim() + ";";
                                    txt2 += "3;" + (k + 1).ToString() + ";";
                                    txt2 += serie[k] + ";";
                                    txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                    using (StreamWriter outputFile = new StreamWriter(file2, true))
                                    {
                                        outputFile.Write(txt2);
                                    }
                                }
                            }
                        }
                    }
                }

                // Same ending as the special rankings: set local_infile, run the queued deletes,
                // load each file once, then delete the files.
                eseguiquerymysql(conn1, "SET GLOBAL local_infile = true;");
                for (int x = 0; x < ArraySQLIMport.Count; x++)
                {
                    eseguiquerymysql(conn1, ArraySQLIMport[x]);
                }
                sql = @"LOAD DATA LOW_PRIORITY LOCAL INFILE '" + file1 + @"' INTO TABLE " + codicelicenza + @".classifichetestata FIELDS TERMINATED BY ';'" +
                " LINES TERMINATED BY '" + Environment.NewLine + "' ;";
                eseguiquerymysql(conn1, sql);
                sql = @"LOAD DATA LOW_PRIORITY LOCAL INFILE '" + file2 + @"' INTO TABLE " + codicelicenza + @".classificheriga FIELDS TERMINATED BY ';'" +
                " LINES TERMINATED BY '" + Environment.NewLine + "' ;";
                eseguiquerymysql(conn1, sql);

                File.Delete(file1);
                File.Delete(file2);
                conn1.Close();
            }
            catch (Exception ex) { WriteToFile(ex.Message); }
        }

        /// <summary>
        /// Team rankings. It registers group 300 for the overall team ranking and 301, 302 and so
        /// on for each team category. It then writes team headers, member lists and per-series team
        /// scores to three CSV files. These are loaded into three tables after the competition's
        /// old rows are deleted. Categories are the distinct non-empty Cat_Squadra values of
        /// entries in the date window.
        /// </summary>
        private void classifiche_squadra()
        {
            try
            {
                string sql = @"Select Anno, Gara, Cat_Squadra from gestgaredb.iscrizioni where IDGara in (Select ID from gestgaredb.programma where Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)) and Cat_Squadra <> '' and Cat_Squadra is not null group by Anno, Gara,Cat_Squadra order by Anno, Gara,Cat_Squadra ";
                DataTable dtCLasseSquadra = UserController.EseguiQuery_VS(sql);
                if (dtCLasseSquadra.Rows.Count > 0)
                {
                    MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                    conn1.Open();
                    string anno = "";
                    string gara = "";
                    string txt2 = "";

                    // file1 feeds classifichetestatasquadra, file2 feeds classificherigasquadra,
                    // and file3 feeds classificasquadraserie.
                    string file1 = @"C:/GestGare25/csv/csv_testata_squadra_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
                    string file2 = @"C:/GestGare25/csv/csv_riga_squadra_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
                    string file3 = @"C:/GestGare25/csv/csv_totali_squadra_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
                    int Progressivo = 0;

                    for (int i = 0; i < dtCLasseSquadra.Rows.Count; i++)
                    {
                        // Per competition, group 300 is written once on its first category row,
                        // and each category then gets 300 + Progressivo + 1. Trace: categories A
                        // and B give 301 and 302. Progressivo returns to 0 at the next
                        // competition, so its first category again gets 301.
                        if (dtCLasseSquadra.Rows[i][0].ToString().Trim() != anno || dtCLasseSquadra.Rows[i][1].ToString().Trim() != gara)
                        {
                            Progressivo = 0;
                            // GENERALE SQUADRE is registered under code 300 for every competition
                            // that has at least one team category.
                            sql = "replace into " + codicelicenza + ".gruppiclassifichesquadra value (" + dtCLasseSquadra.Rows[i][0].ToString().Trim()
                            + " , " + dtCLasseSquadra.Rows[i][1].ToString().Trim() + " , 300, 'GENERALE SQUADRE')";
                            eseguiquerymysql(conn1, sql);
                            anno = dtCLasseSquadra.Rows[i][0].ToString().Trim();
                            gara = dtCLasseSquadra.Rows[i][1].ToString().Trim();
                        }
                        // Each category's description is the fixed prefix followed by the escaped
                        // category value.
                        sql = "replace into " + codicelicenza + ".gruppiclassifichesquadra value (" + dtCLasseSquadra.Rows[i][0].ToString().Trim()
                        + " , " + dtCLasseSquadra.Rows[i][1].ToString().Trim()
                        + " , " + (300 + Progressivo + 1).ToString()
                        + " , 'Squadra Cat. " + MySqlHelper.EscapeString(dtCLasseSquadra.Rows[i][2].ToString().Trim()) + "')";
                        eseguiquerymysql(conn1, sql);
                        Progressivo += 1;
                    }

                    anno = "";
                    gara = "";
                    // Becomes true once any team row is found in any ranking. If none is found, no
                    // delete runs and no file is loaded.
                    bool eliminata = false;
                    List<string> ArraySQLIMport = new List<string>();
                    // Reset to 300 on each competition's first category row and incremented before
                    // use. Categories are therefore numbered 301, 302 and so on, in the same order
                    // as the registration loop above.
                    int Gruppo = 300;
                    for (int i = 0; i < dtCLasseSquadra.Rows.Count; i++)
                    {
                        string SQUADRA = "";
                        int jCounter = 0;
                        string CategoriaSquadra = "";
                        string NomeSquadra = "";
                        string Totale = "";
                        sql = @"SELECT CAST(Piattelli_Ind / PiattelliSerie AS SIGNED) 'SerieMax', PiattelliSerie
                        from gestgaredb.programma a where
                        Anno = " + dtCLasseSquadra.Rows[i][0].ToString().Trim() + " and Gara = " + dtCLasseSquadra.Rows[i][1].ToString().Trim();
                        DataTable dtProgramma = UserController.EseguiQuery_VS(sql);
                        string Serie = "1";
                        // riga2 bounds the plain series loop and is compared with the priority
                        // count below.
                        string riga2 = dtProgramma.Rows[0][0].ToString().Trim();
                        string riga1 = dtProgramma.Rows[0][1].ToString().Trim();

                        // A SequenzaCampiClass of 0 selects the plain ranking functions and reads
                        // series scores by position. Any other value selects the priority variants
                        // and reads scores per field through programma_campi.
                        DataTable gestione_campi = UserController.EseguiQuery_VS(@"select SequenzaCampiClass from programma where Anno = " + dtCLasseSquadra.Rows[i][0].ToString().Trim()
                        + " and gara = " + dtCLasseSquadra.Rows[i][1].ToString().Trim());
                        // The number of priority rows is compared with riga2 below, and the larger
                        // of the two sets how many field sequences are written.
                        DataTable priorita_campi = UserController.EseguiQuery_VS(@"SELECT count(*) FROM gestgaredb.priorita_campi where idgara in (select id from gestgaredb.programma where Anno = " + Convert.ToInt32(dtCLasseSquadra.Rows[i][0].ToString().Trim()).ToString()
                        + " and gara = " + Convert.ToInt32(dtCLasseSquadra.Rows[i][1].ToString().Trim()).ToString() + ")");

                        // The overall team ranking (group 300) is built once per competition, on
                        // its first category row, with an empty category filter. The deletes
                        // queued here cover all three team tables for that competition.
                        if (dtCLasseSquadra.Rows[i][0].ToString().Trim() != anno || dtCLasseSquadra.Rows[i][1].ToString().Trim() != gara)
                        {
                            sql = @"delete from " + codicelicenza + ".classifichetestatasquadra where Anno = " + dtCLasseSquadra.Rows[i][0].ToString().Trim() + " and Gara = " + dtCLasseSquadra.Rows[i][1].ToString().Trim();
                            ArraySQLIMport.Add(sql);
                            sql = @"delete from " + codicelicenza + ".classificherigasquadra where Anno = " + dtCLasseSquadra.Rows[i][0].ToString().Trim() + " and Gara = " + dtCLasseSquadra.Rows[i][1].ToString().Trim();
                            ArraySQLIMport.Add(sql);
                            sql = @"delete from " + codicelicenza + ".classificasquadraserie where Anno = " + dtCLasseSquadra.Rows[i][0].ToString().Trim() + " and Gara = " + dtCLasseSquadra.Rows[i][1].ToString().Trim();
                            ArraySQLIMport.Add(sql);

                            DataTable datagara = new DataTable();
                            // The same SequenzaCampiClass test that picks the ranking function
                            // also picks how series scores are read below, so the two stay
                            // consistent.
                            if(gestione_campi.Rows[0][0].ToString().Trim() == "0")
                            {
                                datagara = UserController._05_ClassificheSquadra_VS(Convert.ToInt32(dtCLasseSquadra.Rows[i][0].ToString().Trim()), Convert.ToInt32(dtCLasseSquadra.Rows[i][1].ToString().Trim()),
                                true, Serie, riga2, "");
                            }
                            else
                            {
                                datagara = UserController._05_ClassificheSquadraPrioritaNew_VS(Convert.ToInt32(dtCLasseSquadra.Rows[i][0].ToString().Trim()), Convert.ToInt32(dtCLasseSquadra.Rows[i][1].ToString().Trim()),
                                true, Serie, riga2, "");
                            }

                            // anno and gara are set after the ranking call. The priority lookups
                            // below use them to find the programme row.
                            anno = dtCLasseSquadra.Rows[i][0].ToString().Trim();
                            gara = dtCLasseSquadra.Rows[i][1].ToString().Trim();
                            if(datagara != null)
                            {
                                
                                // datagara is walked in blocks: member rows have an empty column 0
                                // and are followed by a team row carrying the team code in column
                                // 0. Trace for rows m1 m2 m3 T1 m4 m5 m6 T2: from x = 0 the inner
                                // loop finds T1 at 3, and members 0..2 are written as 1..3. x
                                // becomes 3, then 4 after the loop step, and the next pass finds
                                // T2 at 7.
                                for (int x = jCounter; x < datagara.Rows.Count; x++)
                                {
                                    for (int k = x; k < datagara.Rows.Count; k++)
                                    {
                                        if (datagara.Rows[k][0].ToString().Trim() != "")
                                        {
                                            eliminata = true;
                                            SQUADRA = datagara.Rows[k][0].ToString().Trim();
                                            NomeSquadra = datagara.Rows[k][1].ToString().Trim();
                                            CategoriaSquadra = datagara.Rows[k]["Categoria_Squadra"].ToString().Trim();
                                            Totale = datagara.Rows[k]["Totale"].ToString().Trim();
                                            // jCounter keeps the index of the team row. It bounds
                                            // the member loop below and is where x resumes.
                                            jCounter = k;
                                            if(gestione_campi.Rows[0][0].ToString().Trim() == "0")
                                            {
                                                // Plain mode: per-series team scores sit at column 5
                                                // + t, so series 1 is column 6, and zero scores are
                                                // not written. Each line is year;competition;team
                                                // name;1;series;score; with a trailing semicolon.
                                                for (int t = 1; t <= Convert.ToInt32(riga2); t++)
                                                {
                                                    if(datagara.Rows[k][5 + t].ToString().Trim() != "0")
                                                    {
                                                        txt2 = dtCLasseSquadra.Rows[i][0].ToString().Trim() + ";" + dtCLasseSquadra.Rows[i][1].ToString().Trim() + ";";
                                                        txt2 += NomeSquadra + ";1;";
                                                        txt2 += t.ToString() + ";";
                                                        txt2 += datagara.Rows[k][5 + t].ToString().Trim() + ";";
                                                        txt2 += Environment.NewLine;
                                                        using (StreamWriter outputFile = new StreamWriter(file3, true))
                                                        {
                                                            outputFile.Write(txt2);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Priority mode writes max(priority rows, riga2)
                                                // sequences. For each sequence, the field number
                                                // comes from programma_campi and the score from
                                                // column C plus that number. Example: sequence 1
                                                // mapped to field 3 reads column C3 and is written
                                                // as series 1.
                                                int numero_riga_2 = Convert.ToInt32(priorita_campi.Rows[0][0].ToString().Trim());
                                                if (numero_riga_2 < Convert.ToInt32(riga2))
                                                {
                                                    numero_riga_2 = Convert.ToInt32(riga2);
                                                }
                                                for (int t = 1; t <= numero_riga_2; t++)
                                                {
                                                    sql = "select Campo from gestgaredb.programma_campi where idprogramma = " + 
                                                    "(select ID from gestgaredb.programma where anno = " + anno + " and gara = " + gara + ") and Sequenza = " + t.ToString();
                                                    string campo_selezionato = UserController.EseguiQuery_VS(sql).Rows[0][0].ToString().Trim();
                                                    if(datagara.Rows[k]["C" + campo_selezionato].ToString().Trim() != "0")
                                                    {
                                                        txt2 = dtCLasseSquadra.Rows[i][0].ToString().Trim() + ";" + dtCLasseSquadra.Rows[i][1].ToString().Trim() + ";";
                                                        txt2 += NomeSquadra + ";1;";
                                                        txt2 += t.ToString() + ";";
                                                        txt2 += datagara.Rows[k]["C" + campo_selezionato].ToString().Trim() + ";";
                                                        txt2 += Environment.NewLine;
                                                        using (StreamWriter outputFile = new StreamWriter(file3, true))
                                                        {
                                                            outputFile.Write(txt2);
                                                        }
                                                    }
                                                }
                                            }
                                            // A closing line with series 9 and score 0 follows
                                            // each team's series lines.
                                            txt2 = dtCLasseSquadra.Rows[i][0].ToString().Trim() + ";" + dtCLasseSquadra.Rows[i][1].ToString().Trim() + ";";
                                            txt2 += NomeSquadra + ";1;";
                                            txt2 += "9;";
                                            txt2 += "0;";
                                            txt2 += Environment.NewLine;
                                            using (StreamWriter outputFile = new StreamWriter(file3, true))
                                            {
                                                outputFile.Write(txt2);
                                            }
                                            break;
                                        }
                                    }
                                    // Team header for the overall ranking:
                                    // year;competition;300;team code;team name;Totale;0;Totale,
                                    // with Totale repeated in the last field and no trailing
                                    // semicolon.
                                    txt2 = dtCLasseSquadra.Rows[i][0].ToString().Trim() + ";" + dtCLasseSquadra.Rows[i][1].ToString().Trim() 
                                    + ";300;" + SQUADRA + ";" + NomeSquadra + ";" + Totale + ";0;" + Totale;
                                    txt2 += Environment.NewLine;  // … dove carichiamo TESTATA
                                    using (StreamWriter outputFile = new StreamWriter(file1, true))
                                    {
                                        outputFile.Write(txt2);
                                    }
                                    int numero_Progressivo = 0;
                                    // Members are the rows between x and the team row, numbered
                                    // from 1 within the team, each with its Progressivo and
                                    // Reiscrizione.
                                    for (int k = x; k < jCounter; k++)
                                    {
                                        numero_Progressivo++;
                                        txt2 = dtCLasseSquadra.Rows[i][0].ToString().Trim() + ";" + dtCLasseSquadra.Rows[i][1].ToString().Trim() + ";300;" + SQUADRA + ";" + numero_Progressivo.ToString().Trim() + ";";
                                        txt2 += datagara.Rows[k]["Progressivo"].ToString().Trim() + ";" + datagara.Rows[k]["Reiscrizione"].ToString().Trim() + ";";
                                        txt2 += Environment.NewLine;
                                        using (StreamWriter outputFile = new StreamWriter(file2, true))
                                        {
                                            outputFile.Write(txt2);
                                        }

                                    }
                                    // Setting x to the team row makes the next pass start just
                                    // after it, because the for step adds one.
                                    x = jCounter;
                                }

                            }
                              Gruppo = 300;
                        }

                        // Incremented once per category row, so the first category after a reset
                        // gets 301.
                        Gruppo++;
                        DataTable dataGruppo = new DataTable();
                        // The category ranking repeats the ranking call, using the category from
                        // column 2 as the filter.
                        if(gestione_campi.Rows[0][0].ToString().Trim() == "0")
                        {
                            dataGruppo = UserController._05_ClassificheSquadra_VS(Convert.ToInt32(dtCLasseSquadra.Rows[i][0].ToString().Trim()), Convert.ToInt32(dtCLasseSquadra.Rows[i][1].ToString().Trim()), 
                            true, Serie, riga2, dtCLasseSquadra.Rows[i][2].ToString().Trim());
                        }
                        else
                        {
                            dataGruppo = UserController._05_ClassificheSquadraPrioritaNew_VS(Convert.ToInt32(dtCLasseSquadra.Rows[i][0].ToString().Trim()), Convert.ToInt32(dtCLasseSquadra.Rows[i][1].ToString().Trim()), 
                            true, Serie, riga2, dtCLasseSquadra.Rows[i][2].ToString().Trim());
                        }
                        if(dataGruppo != null)
                        {
                            // Same block walk as for the overall ranking, but with the category's
                            // group number and no series lines. file3 therefore holds only
                            // overall-ranking rows.
                            for (int x = 0; x < dataGruppo.Rows.Count; x++)
                            {
                                for (int k = x; k < dataGruppo.Rows.Count; k++)
                                {
                                    if (dataGruppo.Rows[k][0].ToString().Trim() != "")
                                    {
                                        eliminata = true;
                                        SQUADRA = dataGruppo.Rows[k][0].ToString().Trim();
                                        NomeSquadra = dataGruppo.Rows[k][1].ToString().Trim();
                                        CategoriaSquadra = dataGruppo.Rows[k]["Categoria_Squadra"].ToString().Trim();
                                        Totale = dataGruppo.Rows[k]["Totale"].ToString().Trim();
                                        jCounter = k;
                                        break;
                                    }
                                }
                                // Category header: year;competition;category group;team code;team
                                // name;Totale;0;Totale.
                                txt2 = dtCLasseSquadra.Rows[i][0].ToString().Trim() + ";" + dtCLasseSquadra.Rows[i][1].ToString().Trim() + ";" + Gruppo.ToString().Trim()
                                + ";" + SQUADRA + ";" + NomeSquadra + ";" + Totale + ";0;" + Totale;
                                txt2 += Environment.NewLine;  // … dove carichiamo TESTATA
                                using (StreamWriter outputFile = new StreamWriter(file1, true))
                                {
                                    outputFile.Write(txt2);
                                }
                                int numero_Progressivo = 0;
                                for (int k = x; k < jCounter; k++)
                                {
                                    numero_Progressivo++;
                                    txt2 = dtCLasseSquadra.Rows[i][0].ToString().Trim() + ";" + dtCLasseSquadra.Rows[i][1].ToString().Trim() + ";" + Gruppo.ToString().Trim() + ";" + SQUADRA + ";" + numero_Progressivo.ToString().Trim() + ";";
                                    txt2 += dataGruppo.Rows[k]["Progressivo"].ToString().Trim() + ";" + dataGruppo.Rows[k]["Reiscrizione"].ToString().Trim() + ";";
                                    txt2 += Environment.NewLine;
                                    using (StreamWriter outputFile = new StreamWriter(file2, true))
                                    {
                                        outputFile.Write(txt2);
                                    }

                                }
                                x = jCounter;
                            }
                        }
                    }
                    // Loads run in the order headers, members, series, after all the queued
                    // deletes. The three CSV files are deleted only inside this branch.
                    if (eliminata)
                    {
                        eseguiquerymysql(conn1, "SET GLOBAL local_infile = true;");
                        for (int i = 0; i < ArraySQLIMport.Count; i++)
                        {
                            eseguiquerymysql(conn1, ArraySQLIMport[i]);
                        }

                        sql = @"LOAD DATA LOW_PRIORITY LOCAL INFILE '" + file1 + @"' INTO TABLE " + codicelicenza + @".classifichetestatasquadra FIELDS TERMINATED BY ';'" +
                        " LINES TERMINATED BY '" + Environment.NewLine + "' ;";
                        eseguiquerymysql(conn1, sql);
                        sql = @"LOAD DATA LOW_PRIORITY LOCAL INFILE '" + file2 + @"' INTO TABLE " + codicelicenza + @".classificherigasquadra FIELDS TERMINATED BY ';'" +
                        " LINES TERMINATED BY '" + Environment.NewLine + "' ;";
                        eseguiquerymysql(conn1, sql);
                        sql = @"LOAD DATA LOW_PRIORITY LOCAL INFILE '" + file3 + @"' INTO TABLE " + codicelicenza + @".classificasquadraserie FIELDS TERMINATED BY ';'" +
                        " LINES TERMINATED BY '" + Environment.NewLine + "' ;";
                        eseguiquerymysql(conn1, sql);

                        File.Delete(file1);
                        File.Delete(file2);
                        File.Delete(file3);
                    }
                    conn1.Close();
                }
            }
            catch (Exception ex)
            {
                WriteToFile("Classifiche Squadra: " + ex.Message);
            }
        }

        /// <summary>
        /// Main individual rankings. For the overall group 0 of each competition in the window and
        /// each online group, it computes the ranking and writes header lines to file1 and
        /// per-series lines to file2. It then deletes the existing ranking rows of those
        /// competitions and bulk-loads both files.
        /// </summary>
        private void leggi_classifiche()
        {
            string sql = "";
            try
            {
                WriteToFile("Importo le Classifiche");
                // The csv folder is created here. classifiche_squadra and classifiche_speciali run
                // later in the same pass and write to it without creating it.
                if (!System.IO.Directory.Exists(@"C:/GestGare25/csv"))
                {
                    System.IO.Directory.CreateDirectory(@"C:/GestGare25/csv");
                }
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                // The UNION adds a synthetic group 0 for every competition in the window to the
                // online groups. Ordering by Anno, Gara, Gruppo makes each competition start with
                // group 0.
                sql = @"SELECT 
                    Anno, 
                    Gara, 
                    Gruppo, 
                    Descrizione, 
                    Tipo
                FROM (
                    SELECT 
                        Anno, 
                        Gara, 
                        Gruppo, 
                        Descrizione, 
                        Tipo,
                        1 AS ordine
                    FROM gestgaredb.gruppi a 
                    WHERE IdGara IN (
                        SELECT id 
                        FROM gestgaredb.programma 
                        WHERE Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY)
                          AND Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)
                    )
                    AND Online = 'S'
                    UNION ALL
                    SELECT 
                        Anno, 
                        Gara, 
                        0 AS Gruppo, 
                        'Generale Individuale' AS Descrizione, 
                        'N' AS Tipo,
                        0 AS ordine
                        from gestgaredb.programma where 
                        Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)
                ) AS t
                ORDER BY Anno, Gara, Gruppo;";
                //Gruppi classigiche dal gestgare
                DataTable dtGruppi_Classifiche = UserController.EseguiQuery_VS(sql);
                string anno = "";
                string gara = "";
                string Serie = "";
                string riga2 = "";
                string riga1 = "";
                string file1 = @"C:/GestGare25/csv/csv_testata_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";
                string file2 = @"C:/GestGare25/csv/csv_riga_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".csv";

                // Deletes are queued and run only after both files are complete, so the live
                // rankings stay readable while this pass computes.
                List<string> ArraySQLIMport = new List<string>();
                for (int i = 0; i < dtGruppi_Classifiche.Rows.Count; i++)
                {
                    if (conn1.State == ConnectionState.Closed)
                        conn1.Open();
                    // Both lookups depend only on year and competition. A SequenzaCampiClass of 0
                    // selects the plain ranking, and any other value selects the priority ranking.
                    DataTable gestione_campi = UserController.EseguiQuery_VS(@"select SequenzaCampiClass from programma where Anno = " + Convert.ToInt32(dtGruppi_Classifiche.Rows[i][0].ToString().Trim()).ToString()
                    + " and gara = " + Convert.ToInt32(dtGruppi_Classifiche.Rows[i][1].ToString().Trim()).ToString());
                    DataTable priorita_campi = UserController.EseguiQuery_VS(@"SELECT count(*) FROM gestgaredb.priorita_campi where idgara in (select id from gestgaredb.programma where Anno = " + Convert.ToInt32(dtGruppi_Classifiche.Rows[i][0].ToString().Trim()).ToString()
                    + " and gara = " + Convert.ToInt32(dtGruppi_Classifiche.Rows[i][1].ToString().Trim()).ToString() + ")");
                    
                    // First row of a competition: it queues deletes of all groups' rows, reads the
                    // series count and targets per series, and upserts group 0. The overall
                    // ranking thus has a group row even for a competition where gruppi_classifica
                    // found no groups.
                    if (anno != dtGruppi_Classifiche.Rows[i][0].ToString().Trim() || gara != dtGruppi_Classifiche.Rows[i][1].ToString().Trim())
                    {
                        anno = dtGruppi_Classifiche.Rows[i][0].ToString().Trim();
                        gara = dtGruppi_Classifiche.Rows[i][1].ToString().Trim();
                        sql = "delete from " + codicelicenza + ".classifichetestata where Anno = " + anno + " and Gara = " + gara;
                        ArraySQLIMport.Add(sql);
                        sql = "delete from " + codicelicenza + ".classificheriga where Anno = " + anno + " and Gara = " + gara;
                        ArraySQLIMport.Add(sql);
                        sql = @"SELECT CAST(Piattelli_Ind / PiattelliSerie AS SIGNED) 'SerieMax', PiattelliSerie
                        from gestgaredb.programma a where
                        Anno = " + anno + " and Gara = " + gara;
                        DataTable programma = UserController.EseguiQuery_VS(sql);
                        Serie = "1";
                        riga2 = programma.Rows[0][0].ToString().Trim();
                        riga1 = programma.Rows[0][1].ToString().Trim();
                        sql = "INSERT  INTO " + codicelicenza + ".gruppiclassifiche values (";
                        sql = sql + anno + " , "
                        + gara + " , " + "0" + " ,'" + "GENERALE INDIVIDUALE" + "', '')"
                        + " ON DUPLICATE KEY UPDATE\r\n" +
                               "Descrizione = VALUES(Descrizione),\r\n" +
                               "TipoFinale = VALUES(TipoFinale)";
                        eseguiquerymysql(conn1, sql);
                    }

                    DataTable data = new DataTable();
                    if (gestione_campi.Rows[0][0].ToString().Trim() == "0")
                    {
                        // Plain ranking for the group, with the same fixed trailing arguments that
                        // premi passes.
                        data = UserController._05_Classifica_VS(Convert.ToInt32(dtGruppi_Classifiche.Rows[i][0].ToString().Trim()), Convert.ToInt32(dtGruppi_Classifiche.Rows[i][1].ToString().Trim()), Convert.ToInt32(dtGruppi_Classifiche.Rows[i][2].ToString().Trim()), Serie, riga2, 0, "", false, "T", true, -1);
                    }
                    else
                    {
                        // Priority ranking. Its scores are read per field as CampoN below instead
                        // of SerieN.
                        data = UserController._05_ClassificaPriorita_VS(Convert.ToInt32(Convert.ToInt32(dtGruppi_Classifiche.Rows[i][0].ToString().Trim())), Convert.ToInt32(dtGruppi_Classifiche.Rows[i][1].ToString().Trim()), Convert.ToInt32(dtGruppi_Classifiche.Rows[i][2].ToString().Trim()), Serie, riga2, 0, "", false);
                    }

                    for (int k = 0; k < data.Rows.Count; k++)
                    {
                        string txt2 = "";
                        // Header line: year;competition;group;rank;column 0;column 1;targets per
                        // series;TotaleQualifica;0;TotaleFinale; with rank equal to the row order
                        // plus one.
                        txt2 = txt2 + anno + ";" + gara + ";" + dtGruppi_Classifiche.Rows[i][2].ToString().Trim() + ";" + (k + 1).ToString().Trim() + ";" + data.Rows[k][0].ToString().Trim() + ";";
                        txt2 = txt2 + data.Rows[k][1].ToString().Trim() + ";" + riga1 + ";";
                        txt2 = txt2 + data.Rows[k]["TotaleQualifica"].ToString().Trim() + ";0;";
                        txt2 = txt2 + data.Rows[k]["TotaleFinale"].ToString().Trim() + ";";
                        txt2 += Environment.NewLine;  // … dove carichiamo TESTATA
                        using (StreamWriter outputFile = new StreamWriter(file1, true))
                        {
                            outputFile.Write(txt2);
                        }

                        txt2 = "";
                        if (gestione_campi.Rows[0][0].ToString().Trim() == "0")
                        {
                            // Plain mode writes a type-1 line for each non-empty Serie1..SerieN,
                            // where N is riga2.
                            for (int r = 1; r <= Convert.ToInt32(riga2); r++)
                            {
                                if (gestione_campi.Rows[0][0].ToString().Trim() == "0")
                                {
                                    if (data.Rows[k]["Serie" + r.ToString().Trim()].ToString().Trim() != "")
                                    {
                                        txt2 = anno + ";" + gara + ";";
                                        txt2 = txt2 + data.Rows[k]["Progressivo"].ToString().Trim() + ";";
                                        txt2 = txt2 + data.Rows[k]["Reiscrizione"].ToString().Trim() + ";";
                                        txt2 = txt2 + "1;" + r.ToString().Trim() + ";";
                                        txt2 = txt2 + data.Rows[k]["Serie" + r.ToString().Trim()].ToString().Trim() + ";";
                                        txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                        using (StreamWriter outputFile = new StreamWriter(file2, true))
                                        {
                                            outputFile.Write(txt2);
                                        }
                                    }
                                }
                                else
                                {
                                    if (data.Rows[k][4 + r].ToString().Trim() != "")
                                    {
                                        txt2 = anno + ";" + gara + ";";
                                        txt2 = txt2 + data.Rows[k]["Progressivo"].ToString().Trim() + ";";
                                        txt2 = txt2 + data.Rows[k]["Reiscrizione"].ToString().Trim() + ";";
                                        txt2 = txt2 + "1;" + r.ToString().Trim() + ";";
                                        txt2 = txt2 + data.Rows[k][4 + r].ToString().Trim() + ";";
                                        txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                        using (StreamWriter outputFile = new StreamWriter(file2, true))
                                        {
                                            outputFile.Write(txt2);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Priority mode covers max(priority rows, riga2) sequences. Example: 6
                            // priority rows and riga2 = 5 gives sequences 1..6. For each one,
                            // programma_campi maps the sequence to a field, and the score is read
                            // from column Campo plus that field number.
                            int numero_riga_2 = Convert.ToInt32(priorita_campi.Rows[0][0].ToString().Trim());
                                if (numero_riga_2 < Convert.ToInt32(riga2))
                                {
                                    numero_riga_2 = Convert.ToInt32(riga2);
                                }
                            for (int r = 1; r <= numero_riga_2; r++)
                            {
                                if (gestione_campi.Rows[0][0].ToString().Trim() == "0")
                                {
                                    if (data.Rows[k]["Serie" + r.ToString().Trim()].ToString().Trim() != "")
                                    {
                                        txt2 = anno + ";" + gara + ";";
                                        txt2 = txt2 + data.Rows[k]["Progressivo"].ToString().Trim() + ";";
                                        txt2 = txt2 + data.Rows[k]["Reiscrizione"].ToString().Trim() + ";";
                                        txt2 = txt2 + "1;" + r.ToString().Trim() + ";";
                                        txt2 = txt2 + data.Rows[k]["Serie" + r.ToString().Trim()].ToString().Trim() + ";";
                                        txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                        using (StreamWriter outputFile = new StreamWriter(file2, true))
                                        {
                                            outputFile.Write(txt2);
                                        }
                                    }
                                }
                                else
                                {
                                    // The lookup runs per competitor and per sequence. A sequence
                                    // with no programma_campi row makes Rows[0] throw, which ends
                                    // the method in the catch before any delete or load.
                                    sql = "select Campo from gestgaredb.programma_campi where idprogramma = " + 
                                    "(select ID from gestgaredb.programma where anno = " + anno + " and gara = " + gara + ") and Sequenza = " + r.ToString();
                                    string campo_selezionato = UserController.EseguiQuery_VS(sql).Rows[0][0].ToString().Trim();
                                    if (data.Rows[k]["Campo" + campo_selezionato.ToString().Trim()].ToString().Trim() != "")
                                    {
                                        txt2 = anno + ";" + gara + ";";
                                        txt2 = txt2 + data.Rows[k]["Progressivo"].ToString().Trim() + ";";
                                        txt2 = txt2 + data.Rows[k]["Reiscrizione"].ToString().Trim() + ";";
                                        txt2 = txt2 + "1;" + r.ToString().Trim() + ";";
                                        txt2 = txt2 + data.Rows[k]["Campo" + campo_selezionato.ToString().Trim()].ToString().Trim() + ";";
                                        txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                        using (StreamWriter outputFile = new StreamWriter(file2, true))
                                        {
                                            outputFile.Write(txt2);
                                        }
                                    }
                                }
                            }
                        }

                        // SerieF, when the column exists and is not empty, is written as type 1
                        // with index 9.
                        if (data.Columns.Contains("SerieF"))
                        {
                            if (data.Rows[k]["SerieF"].ToString().Trim() != "")
                            {
                                txt2 = anno + ";" + gara + ";";
                                txt2 = txt2 + data.Rows[k]["Progressivo"].ToString().Trim() + ";";
                                txt2 = txt2 + data.Rows[k]["Reiscrizione"].ToString().Trim() + ";";
                                txt2 = txt2 + "1;9;";
                                txt2 = txt2 + data.Rows[k]["SerieF"].ToString().Trim() + ";";
                                txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                using (StreamWriter outputFile = new StreamWriter(file2, true))
                                {
                                    outputFile.Write(txt2);
                                }
                            }
                        }
                        // SerieA tokens become type-2 lines and SerieB tokens type-3 lines,
                        // numbered from 1, with empty tokens skipped.
                        if (data.Columns.Contains("SerieA"))
                        {
                            string[] serie = data.Rows[k]["SerieA"].ToString().Trim().Split(' ');
                            for (int r = 0; r < serie.Length; r++)
                            {
                                if (serie[r].Trim() != "")
                                {
                                    txt2 = anno + ";" + gara + ";";
                                    txt2 = txt2 + data.Rows[k]["Progressivo"].ToString().Trim() + ";";
                                    txt2 = txt2 + data.Rows[k]["Reiscrizione"].ToString().Trim() + ";";
                                    txt2 = txt2 + "2;" + (r + 1).ToString() + ";";
                                    txt2 = txt2 + serie[r] + ";";
                                    txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                    using (StreamWriter outputFile = new StreamWriter(file2, true))
                                    {
                                        outputFile.Write(txt2);
                                    }
                                }
                            }
                        }
                        if (data.Columns.Contains("SerieB"))
                        {
                            string[] serie = data.Rows[k]["SerieB"].ToString().Trim().Split(' ');
                            for (int r = 0; r < serie.Length; r++)
                            {
                                if (serie[r].Trim() != "")
                                {
                                    txt2 = anno + ";" + gara + ";";
                                    txt2 = txt2 + data.Rows[k]["Progressivo"].ToString().Trim() + ";";
                                    txt2 = txt2 + data.Rows[k]["Reiscrizione"].ToString().Trim() + ";";
                                    txt2 = txt2 + "3;" + (r + 1).ToString() + ";";
                                    txt2 = txt2 + serie[r] + ";";
                                    txt2 += Environment.NewLine;  // … dove carichiamo RIGA
                                    using (StreamWriter outputFile = new StreamWriter(file2, true))
                                    {
                                        outputFile.Write(txt2);
                                    }
                                }
                            }
                        }
                    }
                }

                // These deletes cover every group of each competition, including the special
                // ranking groups. classifiche_speciali reloads those afterwards in the same pass.
                eseguiquerymysql(conn1, "SET GLOBAL local_infile = true;");
                for (int i = 0; i < ArraySQLIMport.Count; i++)
                {
                    eseguiquerymysql(conn1, ArraySQLIMport[i]);
                }

                sql = @"LOAD DATA LOW_PRIORITY LOCAL INFILE '" + file1 + @"' INTO TABLE " + codicelicenza + @".classifichetestata FIELDS TERMINATED BY ';'" +
                " LINES TERMINATED BY '" + Environment.NewLine + "' ;";
                eseguiquerymysql(conn1, sql);
                sql = @"LOAD DATA LOW_PRIORITY LOCAL INFILE '" + file2 + @"' INTO TABLE " + codicelicenza + @".classificheriga FIELDS TERMINATED BY ';'" +
                " LINES TERMINATED BY '" + Environment.NewLine + "' ;";
                eseguiquerymysql(conn1, sql);

                // Reached only without an exception. The files are removed even when a load
                // reported an error, because eseguiquerymysql does not throw.
                File.Delete(file1);
                File.Delete(file2);
                conn1.Close();
                WriteToFile("Ho terminato le classiche");
            }
            catch (Exception ex)
            {
                WriteToFile("Classifiche: " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the remote premi list per group. It clears the group's rows, then asks
        /// _08_premi_VS for the winners of each prize defined in gestgaredb.premi for the
        /// competition. Each winner that also appears in the group's ranking, matched on
        /// Progressivo and Reiscrizione, is inserted.
        /// </summary>
        private void premi()
        {
            string sql = "";
            try
            {
                if (!Directory.Exists(@"C:/GestGare25/csv"))
                {
                    Directory.CreateDirectory(@"C:/GestGare25/csv");
                }
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = @"SELECT 
                    Anno, 
                    Gara, 
                    Gruppo, 
                    Descrizione, 
                    Tipo
                FROM (
                    SELECT 
                        Anno, 
                        Gara, 
                        Gruppo, 
                        Descrizione, 
                        Tipo,
                        1 AS ordine
                    FROM gestgaredb.gruppi a 
                    WHERE IdGara IN (
                        SELECT id 
                        FROM gestgaredb.programma 
                        WHERE Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY)
                          AND Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)
                    )
                    AND Online = 'S'
                    UNION ALL
                    SELECT 
                        Anno, 
                        Gara, 
                        0 AS Gruppo, 
                        'Generale Individuale' AS Descrizione, 
                        'N' AS Tipo,
                        0 AS ordine
                        from gestgaredb.programma where 
                        Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)
                ) AS t
                ORDER BY Anno, Gara, Gruppo;";
                DataTable dtGruppi_Classifiche = UserController.EseguiQuery_VS(sql);
                string anno = "";
                string gara = "";
                string Serie = "";
                string riga2 = "";
                string riga1 = "";

                for (int i = 0; i < dtGruppi_Classifiche.Rows.Count; i++)
                {
                    if (conn1.State == ConnectionState.Closed)
                        conn1.Open();
                    // Unlike leggi_classifiche, the programme row here is read again for every
                    // group, not once per competition.
                    anno = dtGruppi_Classifiche.Rows[i][0].ToString().Trim();
                    gara = dtGruppi_Classifiche.Rows[i][1].ToString().Trim();
                    sql = @"SELECT CAST(Piattelli_Ind / PiattelliSerie AS SIGNED) 'SerieMax', PiattelliSerie
                        from gestgaredb.programma a where
                        Anno = " + anno + " and Gara = " + gara;
                    DataTable programma = UserController.EseguiQuery_VS(sql);
                    Serie = "1";
                    riga2 = programma.Rows[0][0].ToString().Trim();
                    riga1 = programma.Rows[0][1].ToString().Trim();

                    // The plain ranking is used for every group here, whatever SequenzaCampiClass
                    // holds. Only the Progressivo and Reiscrizione of its rows are used.
                    DataTable data = UserController._05_Classifica_VS(Convert.ToInt32(dtGruppi_Classifiche.Rows[i][0].ToString().Trim()), Convert.ToInt32(dtGruppi_Classifiche.Rows[i][1].ToString().Trim()), Convert.ToInt32(dtGruppi_Classifiche.Rows[i][2].ToString().Trim()), Serie, riga2, 0, "", false, "T", true, -1);
                    string sql1 = @"SELECT * FROM gestgaredb.premi where Anno = " + anno + @" and Gara = " + gara + @" order by Anno, Gara";
                    DataTable dtPremi = UserController.EseguiQuery_VS(sql1);
                    // The delete runs even when the competition has no prizes, so such a group
                    // ends up with no premi rows.
                    sql1 = "delete from " + codicelicenza + ".premi where Anno = " + anno + " and Gara = " + gara + " and CodiceGruppo = "
                    + dtGruppi_Classifiche.Rows[i][2].ToString().Trim() + " ";
                    eseguiquerymysql(conn1, sql1);
                    for (int x = 0; x < dtPremi.Rows.Count; x++)
                    {
                        // Column 4 of each prize row is passed to _08_premi_VS together with year
                        // and competition.
                        DataTable premiconcorrente = UserController._08_premi_VS(Convert.ToInt32(dtGruppi_Classifiche.Rows[i][0].ToString().Trim()), Convert.ToInt32(dtGruppi_Classifiche.Rows[i][1].ToString().Trim()), Convert.ToInt32(dtPremi.Rows[x][4].ToString().Trim()));

                        for (int k = 0; k < premiconcorrente.Rows.Count; k++)
                        {
                            for (int y = 0; y < data.Rows.Count; y++)
                            {
                                // The inner loop stops at the first ranking row that matches. A
                                // competitor inserted already for an earlier prize hits the
                                // five-column primary key, and eseguiquerymysql logs that error
                                // before the loops continue.
                                if (data.Rows[y]["Progressivo"].ToString().Trim() == premiconcorrente.Rows[k]["Progressivo"].ToString().Trim()
                                    && data.Rows[y]["Reiscrizione"].ToString().Trim() == premiconcorrente.Rows[k]["Reiscrizione"].ToString().Trim())
                                {
                                    // Inserts year, competition, group code, Progressivo and
                                    // Reiscrizione, the five key columns of the premi table
                                    // created at start.
                                    sql1 = @"insert into " + codicelicenza + @".premi values (" + anno + " , " + gara + " , " + dtGruppi_Classifiche.Rows[i][2].ToString().Trim() + @" , 
                                        " + data.Rows[y]["Progressivo"].ToString().Trim() + " , " + data.Rows[y]["Reiscrizione"].ToString().Trim() + ")";
                                    eseguiquerymysql(conn1, sql1);
                                    break;
                                }
                            }
                        }
                    }
                }
                conn1.Close();
            }
            catch (Exception ex)
            {
                WriteToFile("Premi: " + ex.Message);
            }
        }
       
        /// <summary>
        /// Mirrors the ranking groups of competitions in the window into gruppiclassifiche. It
        /// writes group 0 once per competition, then each group row with its five selected columns.
        /// On a duplicate key only Descrizione and TipoFinale are updated, so existing rows are
        /// refreshed in place.
        /// </summary>
        private void gruppi_classifica()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = @"SELECT Anno, Gara, GRuppo, Descrizione, TipoFinale 
                    FROM gestgaredb.gruppi a where IdGara in (Select id from gestgaredb.programma where 
                    Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)) order by Anno, Gara, Gruppo";

                DataTable dtClassifiche = UserController.EseguiQuery_VS(sql);
                string anno = "";
                string gara = "";
                for (int i = 0; i < dtClassifiche.Rows.Count; i++)
                {
                    if (conn1.State == ConnectionState.Closed)
                        conn1.Open();
                    // Group 0 is upserted only on a competition's first row, with an empty
                    // TipoFinale.
                    if (anno != dtClassifiche.Rows[i][0].ToString().Trim()
                        || gara != dtClassifiche.Rows[i][1].ToString().Trim())
                    {
                        anno = dtClassifiche.Rows[i][0].ToString().Trim();
                        gara = dtClassifiche.Rows[i][1].ToString().Trim();
                        sql = "INSERT  INTO " + codicelicenza + ".gruppiclassifiche values (";
                        sql = sql + dtClassifiche.Rows[i][0].ToString().Trim() + " , " 
                        + dtClassifiche.Rows[i][1].ToString().Trim() + " , " + "0" + " ,'" + "GENERALE INDIVIDUALE" + "', '')"
                        + " ON DUPLICATE KEY UPDATE\r\n" +
                                       "Descrizione = VALUES(Descrizione),\r\n" +
                                       "TipoFinale = VALUES(TipoFinale)";
                        eseguiquerymysql(conn1, sql);
                    }
                    sql = "INSERT  INTO " + codicelicenza + ".gruppiclassifiche values (";
                    // All five columns, numbers included, are sent as escaped quoted strings. The
                    // ternary leaves out the comma after the last value.
                    for (int j = 0; j < dtClassifiche.Columns.Count; j++)
                    {
                        sql = sql + "'" + MySqlHelper.EscapeString(dtClassifiche.Rows[i][j].ToString().Trim()) + "' " +
                        (j == dtClassifiche.Columns.Count - 1 ? "" : " , ");
                    }
                    sql = sql + @") ON DUPLICATE KEY UPDATE
                    Descrizione = VALUES(Descrizione),
                    TipoFinale = VALUES(TipoFinale)";
                    eseguiquerymysql(conn1, sql);
                }
                conn1.Close();
            }
            catch (Exception ex) { WriteToFile("Gruppi Classifica: " + ex.Message); }
        }

        /// <summary>
        /// Reads the licence code through UserController and builds the live connection string from
        /// it and the Live section of GestGareCMySQL.ini. With a null result or no row it returns,
        /// and both fields stay empty.
        /// </summary>
        private void leggi_codice_societa()
        {
            try
            {
                // Prepares UserController's connection before the first query made through it.
                UserController.ConnessioneDB_VS();
                string sql = @"  SELECT Codice_Societa FROM gestgaredb.impostazioni ";
                DataTable dt = UserController.EseguiQuery_VS(sql);
                if (dt == null)
                {
                    return;
                }

                if (dt.Rows.Count == 0)
                    return;
                // One specific stored code is replaced by another fixed code on the live side.
                // programma and its cancelled-competition query map it back when filtering
                // gestgaredb by Codice_Societa. The test upper-cases the stored value; any other
                // code is kept as trimmed.
                codicelicenza = dt.Rows[0][0].ToString().Trim().ToUpper() == "TA02" ? "TAXX" : dt.Rows[0][0].ToString().Trim();
                // User and password come from the ini file. The options set port 3306, compression
                // on, local infile allowed and pooling off.
                stringaconnessionemysql = "server=live-server.example;database=" + codicelicenza + ";user id=" + UserController.leggi_ini_File_vs("GestGareCMySQL.ini", "Live", "Utente") + ";password=" + UserController.leggi_ini_File_vs("GestGareCMySQL.ini", "Live", "Password") + ";port=3306;UseCompression=True;allowLoadLocalInfile=True;POOLING=FALSE";
            }
            catch (Exception ex)
            {
                WriteToFile(ex.Message + " leggi codice societa");
            }

        }

        /// <summary>
        /// Publishes the programme rows of this licence's competitions in the window. For each it
        /// writes the remote programma row, the global programme index, the timetable visibility
        /// flag, the cancelled marker and a fixed tag in versionegg.
        /// </summary>
        private void programma()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                // The query yields 22 columns. They hold the programme fields, then the earliest
                // battery time for days 1 to 3 (empty when the day has none), then the series
                // count and a 0. CodiceEvento and OrariOnLine come last and are used only for the
                // impostazioni tables.
                sql = @"SELECT Anno, Gara, Denominazione1, Denominazione2, Tipo_Competizione,
                (select b.Descrizione from gestgaredb.tabspecialita b where b.Codice = a.Specialita
                 ) 'DesSpeialita',
                 Specialita, Nome_Societa, Localita, Provincia, DATE_FORMAT(Data_INizio, '%Y-%m-%d') 'Data_Inizio',DATE_FORMAT(Data_Fine, '%Y-%m-%d') 'Data_Fine', '',
                 IF(Gara_Scorrere = 'S', '1','0'), 
                 IF((select Orario from gestgaredb.batterie c where c.Anno = a.Anno and c.Gara = a.Gara and Giorno = 1 order by Orario limit 0,1) is null, '',
                 (select Orario from gestgaredb.batterie c where c.Anno = a.Anno and c.Gara = a.Gara and Giorno = 1 order by Orario limit 0,1))
                 ,IF((select Orario from gestgaredb.batterie c where c.Anno = a.Anno and c.Gara = a.Gara and Giorno =2 order by Orario limit 0,1) is null, '',
                 (select Orario from gestgaredb.batterie c where c.Anno = a.Anno and c.Gara = a.Gara and Giorno =2 order by Orario limit 0,1)),
                 IF((select Orario from gestgaredb.batterie c where c.Anno = a.Anno and c.Gara = a.Gara and Giorno = 3 order by Orario limit 0,1) is null, '',
                 (select Orario from gestgaredb.batterie c where c.Anno = a.Anno and c.Gara = a.Gara and Giorno = 3 order by Orario limit 0,1)),
                N_Campi,CAST(Piattelli_Ind / PiattelliSerie AS SIGNED) 'SerieMax', 0, CodiceEvento, OrariOnLine
                 from gestgaredb.programma a where
                 Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY) and 
                 Codice_Societa = '" + (codicelicenza == "TAXX" ? "TA02" : codicelicenza) + @"'";
                DataTable dtProgramma = UserController.EseguiQuery_VS(sql);
                for (int i = 0; i < dtProgramma.Rows.Count; i++)
                {
                    if (conn1.State == ConnectionState.Closed)
                        conn1.Open();
                    sql = "REPLACE INTO " + codicelicenza + ".programma values (";
                    // Stopping at Count - 2 leaves out the last two columns, so 20 values go into
                    // programma. The comma is dropped after index Count - 3, the last value
                    // written.
                    for (int j = 0; j < dtProgramma.Columns.Count - 2; j++)
                    {
                        sql = sql + "'" + MySqlHelper.EscapeString(dtProgramma.Rows[i][j].ToString().Trim()) + "' " +
                        (j == dtProgramma.Columns.Count - 3 ? "" : " , ");
                    }
                    sql = sql + ")";
                    eseguiquerymysql(conn1, sql);
                    // Year and competition are written unquoted, while the dates, event code and
                    // specialty are quoted.
                    sql = "Replace Into impostazioni.programmaglobale values ('" + codicelicenza
                     + @"' , " +
                    dtProgramma.Rows[i][0].ToString() + @" ,  " + dtProgramma.Rows[i][1].ToString() + @" , '"
                    + dtProgramma.Rows[i]["Data_Inizio"].ToString() + "', '" + dtProgramma.Rows[i]["Data_Fine"].ToString()
                    + "', '" + MySqlHelper.EscapeString(dtProgramma.Rows[i]["CodiceEvento"].ToString()) + "','" + MySqlHelper.EscapeString(dtProgramma.Rows[i]["Specialita"].ToString()) + "')";
                    eseguiquerymysql(conn1, sql);
                    // An OrariOnLine value of 1 becomes S, and anything else becomes N.
                    sql = "Replace Into impostazioni.visualizzaorari values ('" + codicelicenza + @"', " +
                    dtProgramma.Rows[i][0].ToString() + ",  " + dtProgramma.Rows[i][1].ToString() + @", '" +
                    (dtProgramma.Rows[i]["OrariOnLine"].ToString().Trim() == "1" ? "S" : "N") + "')";
                    eseguiquerymysql(conn1, sql);

                    // The cancelled marker is deleted and inserted again only if gestgaredb still
                    // sets Annullata = 1. Clearing the flag there removes the marker here on the
                    // next 30-second tick.
                    sql = "delete from impostazioni.gareannullate where CodiceSocieta = '" + codicelicenza + "' and Anno = "
                    + dtProgramma.Rows[i][0].ToString() + " and Gara = " + dtProgramma.Rows[i][1].ToString();
                    eseguiquerymysql(conn1, sql);
                    sql = @"Select * from gestgaredb.programma where Anno = " + dtProgramma.Rows[i][0].ToString() + " and Gara = " + dtProgramma.Rows[i][1].ToString() + @" and Annullata = 1 and Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY) and 
                            Codice_Societa = '" + (codicelicenza == "TAXX" ? "TA02" : codicelicenza) + @"'";
                    DataTable Annullate = UserController.EseguiQuery_VS(sql);
                    if (Annullate.Rows.Count > 0)
                    {
                        sql = "insert into impostazioni.gareannullate values ('" + codicelicenza + "' , " + Annullate.Rows[0][1].ToString() + 
                        " , " + Annullate.Rows[0][2].ToString() + ")";
                        eseguiquerymysql(conn1, sql);
                    }
                    // Records the fixed value '25' in versionegg for each published competition.
                    sql = "Replace Into impostazioni.versionegg values ('" + codicelicenza + "', " + dtProgramma.Rows[i][0].ToString() + " , " + dtProgramma.Rows[i][1].ToString() + ", '25') ";
                    eseguiquerymysql(conn1, sql);
                }
                conn1.Close();
            }
            catch (Exception ex)
            { WriteToFile(ex.Message + " programma "); }
        }

        /// <summary>
        /// Upserts every entry of the non-cancelled competitions in the window into the remote
        /// iscrizioni, one statement per entry. It is also called from batteria_testata for each
        /// competition that has batteries to send.
        /// </summary>
        private void iscrizioni()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                // Returns 18 columns. Index 4 and the last index are the constant 0, BibNumber
                // falls back to 0 when null, and DataNascita at index 7 is formatted as
                // year-month-day.
                sql = @"SELECT Anno, Gara, Progressivo,Reiscrizione, 0, Cognome_Nome,
                    Tessera, DATE_FORMAT(Data_Nascita, '%Y-%m-%d') 'DataNascita',
                    Nazione, Categoria, Qualifica, Squadra,Cat_Squadra, Fucile, Cartucce,
                    Calibro,IF(BibNumber is null, 0, BibNumber) 'BibNumber', 0 FROM gestgaredb.iscrizioni a where 
                    IDGara in (Select ID from gestgaredb.programma where Annullata = 0 and 
                Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY));";
                DataTable dt_iscrizioni = UserController.EseguiQuery_VS(sql);
                for (int i = 0; i < dt_iscrizioni.Rows.Count; i++)
                {
                    if (conn1.State == ConnectionState.Closed)
                        conn1.Open();
                    // INSERT with ON DUPLICATE KEY UPDATE updates existing rows in place, while
                    // REPLACE would delete and reinsert them.
                    sql = "insert into " + codicelicenza + ".iscrizioni values (";
                    for (int j = 0; j < dt_iscrizioni.Columns.Count; j++)
                    {

                        // Index 7 is the birth date, and an empty value is sent as SQL NULL
                        // instead of an empty string. The literal comma after NULL works because,
                        // with 18 columns, index 7 is never the last one.
                        if (j != 7)
                        {
                            sql = sql + "'" + MySqlHelper.EscapeString(dt_iscrizioni.Rows[i][j].ToString().Trim()) + "' " +
                            (j == dt_iscrizioni.Columns.Count - 1 ? "" : " , ");
                        }
                        else
                        {
                            if (dt_iscrizioni.Rows[i][j].ToString().Trim() == "")
                            {
                                sql = sql + "NULL,";
                            }
                            else
                            {
                                sql = sql + "'" + MySqlHelper.EscapeString(dt_iscrizioni.Rows[i][j].ToString().Trim()) + "' " +
                                (j == dt_iscrizioni.Columns.Count - 1 ? "" : " , ");
                            }
                        }
                    }
                    // On an existing key only the listed fields are refreshed. Columns not listed
                    // keep their stored values.
                    sql = sql + @") ON DUPLICATE KEY UPDATE
                    CognomeNome = VALUES(CognomeNome),
                    Tessera = VALUES(Tessera),
                    DataNascita = VALUES(DataNascita),
                    Nazione = VALUES(Nazione),
                    Categoria = VALUES(Categoria),
                    Qualifica = VALUES(Qualifica),
                    Squadra = VALUES(Squadra),
                    CategoriaSquadra = VALUES(CategoriaSquadra),
                    CodiceFucile = VALUES(CodiceFucile),
                    CodiceCartucce = VALUES(CodiceCartucce),
                    Calibro = VALUES(Calibro),
                    BibNumber = VALUES(BibNumber),
                    IDShootingData = VALUES(IDShootingData); ";
                    eseguiquerymysql(conn1, sql);
                }
                WriteToFile("Ho Finito le iscrizioni");
                conn1.Close();
            }
            catch (Exception ex)
            { WriteToFile("Iscrizioni: " + ex.Message); }
        }

        /// <summary>
        /// Mirrors programma_campi (year, competition, sequence, field) into righecampo. On a
        /// duplicate key only ValoreCampo is updated.
        /// </summary>
        private void righecampo()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = @"SELECT (select Anno from gestgaredb.programma b where b.ID = a.IdProgramma) 'Anno',
                    (select Gara from gestgaredb.programma b where b.ID = a.IdProgramma) 'Gara', Sequenza,Campo  FROM gestgaredb.programma_campi a
                    where exists 
                    (select * from gestgaredb.programma c where c.ID = a.IdProgramma and Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) 
                        and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY));";
                DataTable dt_righe_campo = UserController.EseguiQuery_VS(sql);
                for (int i = 0; i < dt_righe_campo.Rows.Count; i++)
                {
                    if (conn1.State == ConnectionState.Closed)
                        conn1.Open();
                    sql = "insert into " + codicelicenza + ".righecampo values (";
                    for (int j = 0; j < dt_righe_campo.Columns.Count; j++)
                    {

                        sql = sql + "'" + MySqlHelper.EscapeString(dt_righe_campo.Rows[i][j].ToString().Trim()) + "' " +
                        (j == dt_righe_campo.Columns.Count - 1 ? "" : " , ");
                    }
                    sql = sql + @") ON DUPLICATE KEY UPDATE
                    ValoreCampo = VALUES(ValoreCampo); ";
                    eseguiquerymysql(conn1, sql);
                }
                conn1.Close();
            }
            catch (Exception ex)
            { WriteToFile("Righe Campo: " + ex.Message); }
        }

        /// <summary>
        /// Sends the shooter results of batteries with Flag_Stato 1 to the live side every second.
        /// For each battery it finds or creates the risultatitestata header and replaces its
        /// risultatiriga rows. conn1 is declared outside try so the finally block can close it on
        /// every path.
        /// </summary>
        private void realtime()
        {
            string sql = "";
            MySqlConnection conn1 = null;
            try
            {
                conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = @"SELECT Anno, Gara
                 from gestgaredb.programma a where
                 Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY) and Annullata = 0";

                DataTable dtProgramma = UserController.EseguiQuery_VS(sql);
                for (int i = 0; i < dtProgramma.Rows.Count; i++)
                {
                    //andiamo a controllare se ci sono nuvole di batterie nel gestgare da spedire nel risultati testata
                    //vediamo quale è l' ID del risultatitestata se non c'è lo creiamo
                    sql = @"SELECT Anno, Gara, DATE_FORMAT(Data, '%Y-%m-%d') 'Data', Giorno,Campo,Batteria, Batteria 'BatteriaInternet', Serie,Orario, Squadra, MatPom, 0, ID 
                    FROM gestgaredb.batterie a where 
                    IDGara in (Select ID from gestgaredb.programma where 
                    Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and 
                    Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)) and Flag_Stato = '1' and Anno = " + dtProgramma.Rows[i][0].ToString().Trim() + @" 
                    and Gara = " + dtProgramma.Rows[i][1].ToString().Trim() + ";";
                    // Returns 13 columns: 12 header values followed by the battery ID, which is
                    // used only to read the battery's shooter rows.
                    DataTable DataBatterie = UserController.EseguiQuery_VS(sql);
                    if (DataBatterie.Rows.Count > 0)
                    {
                        sql = "select * from " + codicelicenza + ".risultatitestata where Anno = " + dtProgramma.Rows[i][0].ToString().Trim() + @" 
                        and Gara = " + dtProgramma.Rows[i][1].ToString().Trim() + " order by Giorno, Campo, Batteria";
                        // Headers are read once per competition and then searched in memory for
                        // each battery.
                        DataTable dtResulatiTestata = DataReader(conn1, sql);
                        for (int t = 0; t < DataBatterie.Rows.Count; t++)
                        {
                            if (conn1.State == ConnectionState.Closed)
                                conn1.Open();
                            int progressivo = 0;
                            for (int k = 0; k < dtResulatiTestata.Rows.Count; k++)
                            {
                                // A battery matches a header when all seven fields agree as
                                // trimmed strings. progressivo stays 0 when none does.
                                if (dtResulatiTestata.Rows[k]["Anno"].ToString().Trim() == DataBatterie.Rows[t]["Anno"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Gara"].ToString().Trim() == DataBatterie.Rows[t]["Gara"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Giorno"].ToString().Trim() == DataBatterie.Rows[t]["Giorno"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Campo"].ToString().Trim() == DataBatterie.Rows[t]["Campo"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Batteria"].ToString().Trim() == DataBatterie.Rows[t]["Batteria"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Serie"].ToString().Trim() == DataBatterie.Rows[t]["Serie"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Squadra"].ToString().Trim() == DataBatterie.Rows[t]["Squadra"].ToString().Trim())
                                {
                                    progressivo = Convert.ToInt32(dtResulatiTestata.Rows[k]["Progressivo"].ToString().Trim());
                                    break;
                                }
                            }

                            // With no matching header, it inserts one from the first 12 columns
                            // (Count - 1 leaves out ID). It then reads the new key with
                            // LAST_INSERT_ID on the same connection, which returns the id
                            // generated by that connection's last insert.
                            if (progressivo == 0)
                            {
                                sql = "insert into " + codicelicenza + ".risultatitestata (Anno,Gara,DataG, Giorno, CAmpo,Batteria,BatteriaInternet,Serie,Orario,Squadra,MattinaPomeriggio, GruppoFinaleISSF) values (";
                                for (int r = 0; r < DataBatterie.Columns.Count - 1; r++)
                                {
                                    sql = sql + "'" + MySqlHelper.EscapeString(DataBatterie.Rows[t][r].ToString().Trim()) + "' " +
                                    (r == DataBatterie.Columns.Count - 2 ? "" : " , ");
                                }
                                sql = sql + ")";
                                eseguiquerymysql(conn1, sql);
                                DataTable last_insert_id = DataReader(conn1, "SELECT LAST_INSERT_ID();");
                                progressivo = Convert.ToInt32(last_insert_id.Rows[0][0].ToString().Trim());
                            }
                            // 13 values per shooter: Progressivo, Reiscrizione, Posizione,
                            // Pettorale, Piattelli1 joined with Piattelli2 (a null Piattelli2
                            // counts as empty), Buoni, a 0, Buoni + Zeri, three zeros, a null, and
                            // the battery's current Flag_stato.
                            sql = @"SELECT Progressivo, Reiscrizione, Posizione, Pettorale, 
                            CONCAT(Piattelli1,  IF(Piattelli2 is null , '' , Piattelli2)), Buoni, 0,(Buoni + Zeri), 0,0,0,null, 
                            (select Flag_stato from gestgaredb.batterie b where b.ID = a.IDBatteria) 
                            FROM gestgaredb.batterie_posizione a where Progressivo <> 0 and IDBatteria = " + DataBatterie.Rows[t]["ID"].ToString();
                            DataTable dtRiga = UserController.EseguiQuery_VS(sql);

                            // All shooters go into one multi-row REPLACE, each row starting with
                            // the header's Progressivo, so each row carries 14 values. Three
                            // shooters give three parenthesised groups separated by commas, with
                            // no comma after the last.
                            sql = "replace into " + codicelicenza + ".risultatiriga values ";
                            for (int m = 0; m < dtRiga.Rows.Count; m++)
                            {
                                sql += " (";
                                sql = sql + progressivo.ToString() + " , ";
                                for (int r = 0; r < dtRiga.Columns.Count; r++)
                                {
                                    sql = sql + "'" + MySqlHelper.EscapeString(dtRiga.Rows[m][r].ToString().Trim()) + "' " +
                                    (r == dtRiga.Columns.Count - 1 ? "" : " , ");
                                }
                                sql += ")";
                                sql += (m == dtRiga.Rows.Count - 1 ? "" : " , ");
                            }
                            // Old rows of the header are deleted first, so shooters removed from
                            // the battery disappear. With no shooters, the statement is still just
                            // its prefix and is skipped, leaving the header with no rows.
                            string sql1 = "delete from " + codicelicenza + ".risultatiriga where Progressivo = " + progressivo.ToString();
                            eseguiquerymysql(conn1, sql1);
                            if (sql != "replace into " + codicelicenza + ".risultatiriga values ")
                                eseguiquerymysql(conn1, sql);
                        }
                    }
                }
                conn1.Close();

            }
            catch (Exception ex)
            { WriteToFile("Realtime: " + ex.Message); }
            finally
            {
                // Close on an already closed connection has no effect, so this call in finally
                // also covers the normal path.
                if (conn1 != null)
                    conn1.Close();
            }
        }

        /// <summary>
        /// Works like realtime, but for batteries with Flag_Stato 2 and a non-zero Stato. After a
        /// battery's rows are written, Stato is set to 0 in gestgaredb, so the battery is not
        /// selected again until Stato becomes non-zero.
        /// </summary>
        private void allineabatterie()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = @"SELECT Anno, Gara
                 from gestgaredb.programma a where
                 Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY) and annullata =0";

                DataTable dtProgramma = UserController.EseguiQuery_VS(sql);
                for (int i = 0; i < dtProgramma.Rows.Count; i++)
                {
                    //andiamo a controllare se ci sono nuvole di batterie nel gestgare da spedire nel risultati testata
                    //vediamo quale è l' ID del risultatitestata se non c'è lo creiamo
                    sql = @"SELECT Anno, Gara, DATE_FORMAT(Data, '%Y-%m-%d') 'Data', Giorno,Campo,Batteria, Batteria 'BatteriaInternet', Serie,Orario, Squadra, MatPom, 0, ID 
                    FROM gestgaredb.batterie a where 
                    IDGara in (Select ID from gestgaredb.programma where 
                    Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and 
                    Data_Fine <= DATE(NOW() + INTERVAL 7 DAY))  and Flag_Stato = '2' and Stato <> 0 and Anno = " + dtProgramma.Rows[i][0].ToString().Trim() + @" 
                    and Gara = " + dtProgramma.Rows[i][1].ToString().Trim() + ";";
                    // Stato <> 0 selects only batteries not yet sent since their last change.
                    DataTable DataBatterie = UserController.EseguiQuery_VS(sql);
                    if (DataBatterie.Rows.Count > 0)
                    {
                        sql = "select * from " + codicelicenza + ".risultatitestata where Anno = " + dtProgramma.Rows[i][0].ToString().Trim() + @" 
                        and Gara = " + dtProgramma.Rows[i][1].ToString().Trim() + " order by Giorno, Campo, Batteria";
                        DataTable dtResulatiTestata = DataReader(conn1, sql);
                        for (int t = 0; t < DataBatterie.Rows.Count; t++)
                        {
                            if (conn1.State == ConnectionState.Closed)
                                conn1.Open();
                            int progressivo = 0;
                            for (int k = 0; k < dtResulatiTestata.Rows.Count; k++)
                            {
                                if (dtResulatiTestata.Rows[k]["Anno"].ToString().Trim() == DataBatterie.Rows[t]["Anno"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Gara"].ToString().Trim() == DataBatterie.Rows[t]["Gara"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Giorno"].ToString().Trim() == DataBatterie.Rows[t]["Giorno"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Campo"].ToString().Trim() == DataBatterie.Rows[t]["Campo"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Batteria"].ToString().Trim() == DataBatterie.Rows[t]["Batteria"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Serie"].ToString().Trim() == DataBatterie.Rows[t]["Serie"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Squadra"].ToString().Trim() == DataBatterie.Rows[t]["Squadra"].ToString().Trim())
                                {
                                    progressivo = Convert.ToInt32(dtResulatiTestata.Rows[k]["Progressivo"].ToString().Trim());
                                    break;
                                }
                            }

                            if (progressivo == 0)
                            {
                                // Creates the missing header the same way realtime does, using 12
                                // values and LAST_INSERT_ID.
                                sql = "insert into " + codicelicenza + ".risultatitestata (Anno,Gara,DataG, Giorno, CAmpo,Batteria,BatteriaInternet,Serie,Orario,Squadra,MattinaPomeriggio, GruppoFinaleISSF) values (";
                                for (int r = 0; r < DataBatterie.Columns.Count - 1; r++)
                                {
                                    sql = sql + "'" + MySqlHelper.EscapeString(DataBatterie.Rows[t][r].ToString().Trim()) + "' " +
                                    (r == DataBatterie.Columns.Count - 2 ? "" : " , ");
                                }
                                sql = sql + ")";
                                eseguiquerymysql(conn1, sql);
                                DataTable last_insert_id = DataReader(conn1, "SELECT LAST_INSERT_ID();");
                                progressivo = Convert.ToInt32(last_insert_id.Rows[0][0].ToString().Trim());
                            }
                            sql = @"SELECT Progressivo, Reiscrizione, Posizione, Pettorale, 
                            CONCAT(Piattelli1,  IF(Piattelli2 is null , '' , Piattelli2)), Buoni, 0,(Buoni + Zeri), 0,0,0,null, 
                            (select Flag_stato from gestgaredb.batterie b where b.ID = a.IDBatteria) 
                            FROM gestgaredb.batterie_posizione a where Progressivo <> 0 and IDBatteria = " + DataBatterie.Rows[t]["ID"].ToString();
                            DataTable dtRiga = UserController.EseguiQuery_VS(sql);

                            sql = "replace into " + codicelicenza + ".risultatiriga values ";
                            for (int m = 0; m < dtRiga.Rows.Count; m++)
                            {
                                sql += " (";
                                sql = sql + progressivo.ToString() + " , ";
                                for (int r = 0; r < dtRiga.Columns.Count; r++)
                                {
                                    sql = sql + "'" + MySqlHelper.EscapeString(dtRiga.Rows[m][r].ToString().Trim()) + "' " +
                                    (r == dtRiga.Columns.Count - 1 ? "" : " , ");
                                }
                                sql += ")";
                                sql += (m == dtRiga.Rows.Count - 1 ? "" : " , ");
                            }
                            string sql1 = "delete from " + codicelicenza + ".risultatiriga where Progressivo = " + progressivo.ToString();
                            eseguiquerymysql(conn1, sql1);
                            // Stato is reset only when there were rows and the REPLACE succeeded.
                            // A failed write or an empty battery keeps its Stato and is tried
                            // again on the next one-second tick.
                            if (sql != "replace into " + codicelicenza + ".risultatiriga values ")
                            {
                                if (eseguiquerymysql(conn1, sql))
                                {
                                    // The reset goes through UserController to gestgaredb, not
                                    // through conn1.
                                    sql = "update gestgaredb.batterie set Stato = '0' where ID = " + DataBatterie.Rows[t]["ID"].ToString().Trim();
                                    UserController.EseguiQueryGenerica_VS(sql);
                                }
                            }
                        }
                    }
                }
                conn1.Close();

            }
            catch (Exception ex)
            { WriteToFile("Allinea Batterie: " + ex.Message); }
        }

        /// <summary>
        /// Runs every 30 seconds under lockBatterie for batteries with Flag_Stato 1 or 0. It uses
        /// the same header find-or-create and row replacement as realtime, refreshes entries first,
        /// and resets Stato after a successful write.
        /// </summary>
        private void batteria_testata()
        {
            string sql = "";
            try
            {
                MySqlConnection conn1 = new MySqlConnection(stringaconnessionemysql);
                conn1.Open();
                sql = @"SELECT Anno, Gara
                 from gestgaredb.programma a where
                 Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and Data_Fine <= DATE(NOW() + INTERVAL 7 DAY) and Annullata =0";

                DataTable dtProgramma = UserController.EseguiQuery_VS(sql);
                for (int i = 0; i < dtProgramma.Rows.Count; i++)
                {
                    //andiamo a controllare se ci sono nuvole di batterie nel gestgare da spedire nel risultati testata
                    //vediamo quale è l' ID del risultatitestata se non c'è lo creiamo
                    sql = @"SELECT Anno, Gara, DATE_FORMAT(Data, '%Y-%m-%d') 'Data', Giorno,Campo,Batteria, Batteria 'BatteriaInternet', Serie,Orario, Squadra, MatPom, 0, ID 
                    FROM gestgaredb.batterie a where 
                    IDGara in (Select ID from gestgaredb.programma where 
                    Data_Inizio >= DATE(NOW() - INTERVAL 2 DAY) and 
                    Data_Fine <= DATE(NOW() + INTERVAL 7 DAY)) and Flag_Stato  in ('1', '0') and Anno = " + dtProgramma.Rows[i][0].ToString().Trim() + @" 
                    and Gara = " + dtProgramma.Rows[i][1].ToString().Trim() + ";";
                    DataTable DataBatterie = UserController.EseguiQuery_VS(sql);
                    // Logs the battery count of each competition, and below it the number of
                    // existing headers, on every 30-second tick.
                    WriteToFile(DataBatterie.Rows.Count.ToString());
                    if (DataBatterie.Rows.Count > 0)
                    {
                        // Refreshes every entry in the window, not only this competition's, once
                        // per competition that has batteries to send.
                        iscrizioni();
                        sql = "select * from " + codicelicenza + ".risultatitestata where Anno = " + dtProgramma.Rows[i][0].ToString().Trim() + @" 
                        and Gara = " + dtProgramma.Rows[i][1].ToString().Trim() + " order by Giorno, Campo, Batteria";
                        DataTable dtResulatiTestata = DataReader(conn1, sql);
                        WriteToFile(dtResulatiTestata.Rows.Count.ToString());
                        for (int t = 0; t < DataBatterie.Rows.Count; t++)
                        {
                            if (conn1.State == ConnectionState.Closed)
                                conn1.Open();
                            int progressivo = 0;
                            for (int k = 0; k < dtResulatiTestata.Rows.Count; k++)
                            {
                                if (dtResulatiTestata.Rows[k]["Anno"].ToString().Trim() == DataBatterie.Rows[t]["Anno"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Gara"].ToString().Trim() == DataBatterie.Rows[t]["Gara"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Giorno"].ToString().Trim() == DataBatterie.Rows[t]["Giorno"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Campo"].ToString().Trim() == DataBatterie.Rows[t]["Campo"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Batteria"].ToString().Trim() == DataBatterie.Rows[t]["Batteria"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Serie"].ToString().Trim() == DataBatterie.Rows[t]["Serie"].ToString().Trim()
                                    && dtResulatiTestata.Rows[k]["Squadra"].ToString().Trim() == DataBatterie.Rows[t]["Squadra"].ToString().Trim())
                                {
                                    progressivo = Convert.ToInt32(dtResulatiTestata.Rows[k]["Progressivo"].ToString().Trim());
                                    break;
                                }
                            }

                            if (progressivo == 0)
                            {
                                // The header insert takes the first 12 of the 13 columns, leaving
                                // out ID, and its key is read back with LAST_INSERT_ID.
                                sql = "insert into " + codicelicenza + ".risultatitestata (Anno,Gara,DataG, Giorno, CAmpo,Batteria,BatteriaInternet,Serie,Orario,Squadra,MattinaPomeriggio, GruppoFinaleISSF) values (";
                                for (int r = 0; r < DataBatterie.Columns.Count - 1; r++)
                                {
                                    sql = sql + "'" + MySqlHelper.EscapeString(DataBatterie.Rows[t][r].ToString().Trim()) + "' " +
                                    (r == DataBatterie.Columns.Count - 2 ? "" : " , ");
                                }
                                sql = sql + ")";
                                eseguiquerymysql(conn1, sql);
                                DataTable last_insert_id = DataReader(conn1, "SELECT LAST_INSERT_ID();");
                                progressivo = Convert.ToInt32(last_insert_id.Rows[0][0].ToString().Trim());
                            }
                            sql = @"SELECT Progressivo, Reiscrizione, Posizione, Pettorale, 
                            CONCAT(Piattelli1,  IF(Piattelli2 is null , '' , Piattelli2)), Buoni, 0,(Buoni + Zeri), 0,0,0,null, 
                            (select Flag_stato from gestgaredb.batterie b where b.ID = a.IDBatteria) 
                            FROM gestgaredb.batterie_posizione a where Progressivo <> 0 and IDBatteria = " + DataBatterie.Rows[t]["ID"].ToString();
                            DataTable dtRiga = UserController.EseguiQuery_VS(sql);

                            sql = "replace into " + codicelicenza + ".risultatiriga values ";
                            for (int m = 0; m < dtRiga.Rows.Count; m++)
                            {
                                sql += " (";
                                sql = sql + progressivo.ToString() + " , ";
                                for (int r = 0; r < dtRiga.Columns.Count; r++)
                                {
                                    sql = sql + "'" + MySqlHelper.EscapeString(dtRiga.Rows[m][r].ToString().Trim()) + "' " +
                                    (r == dtRiga.Columns.Count - 1 ? "" : " , ");
                                }
                                sql += ")";
                                sql += (m == dtRiga.Rows.Count - 1 ? "" : " , ");
                            }
                            string sql1 = "delete from " + codicelicenza + ".risultatiriga where Progressivo = " + progressivo.ToString();
                            eseguiquerymysql(conn1, sql1);
                            // As in allineabatterie, Stato is reset only after a non-empty REPLACE
                            // succeeds.
                            if (sql != "replace into " + codicelicenza + ".risultatiriga values ")
                            {
                                if (eseguiquerymysql(conn1, sql))
                                {
                                    sql = "update gestgaredb.batterie set Stato = '0' where ID = " + DataBatterie.Rows[t]["ID"].ToString().Trim();
                                    UserController.EseguiQueryGenerica_VS(sql);
                                }
                            }
                        }
                    }
                }
                conn1.Close();
            }
            catch (Exception ex) { WriteToFile("Batterie Testata " + ex.Message); }
        }


        /// <summary>
        /// Runs a SELECT on the given connection and returns the rows. Fill opens a closed
        /// connection and restores its previous state afterwards. On any error it returns null
        /// without logging, so callers that then read Rows throw and log in their own catch.
        /// </summary>
        private DataTable DataReader(MySqlConnection conn1, string sql)
        {
            try
            {
                MySqlDataAdapter Cmd = new MySqlDataAdapter();
                Cmd.SelectCommand = new MySqlCommand(sql, conn1);
                DataTable DT = new DataTable();
                Cmd.Fill(DT);
                return DT;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Executes a statement with no time limit and reports whether it succeeded. Errors are
        /// logged together with the full SQL and turned into false, so a failing statement does not
        /// stop the caller's loop. Only allineabatterie and batteria_testata look at the result.
        /// </summary>
        private bool eseguiquerymysql(MySqlConnection conn1, string sql)
        {
            try
            {
                using (MySqlCommand myCommand = new MySqlCommand(sql, conn1))
                {
                    myCommand.CommandTimeout = 0;
                    myCommand.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                WriteToFile(ex.Message + " " + sql);
                return false;
            }
        }

        /// <summary>
        /// Only writes a log line when the service control manager stops the service.
        /// </summary>
        protected override void OnStop()
        {
            WriteToFile("Servizio Stoppato");
        }

        /// <summary>
        /// Appends one timestamped line to a per-day log under C:/GestGare25/LogLive, creating the
        /// folder first. The method is static and opens and closes the file on each call. The file
        /// name is yyyy_MM_dd_log.txt for the current day, and each line is prefixed with
        /// dd/MM/yyyy hh:mm:ss, where hh is the hour on a 12-hour clock.
        /// </summary>
        public static void WriteToFile(string text)
        {
            if (!System.IO.Directory.Exists(@"C:/GestGare25/LogLive"))
            {
                System.IO.Directory.CreateDirectory(@"C:/GestGare25/LogLive");
            }
            string path = @"C:/GestGare25/LogLive/" + DateTime.Now.ToString("yyyy_MM_dd") + "_log.txt";
            using (StreamWriter writer = new StreamWriter(path, true))
            {
                writer.WriteLine(System.DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + " - " + text);
                writer.Close();
            }
        }

        /// <summary>
        /// Disposes the container created in InitializeComponent before the base service cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the component container and sets the name under which the service runs.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "GestGare25Live";
        }
    }
}
