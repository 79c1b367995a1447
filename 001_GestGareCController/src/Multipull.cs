/*
 * Keeps the competition database in step with an external scoring unit's database, whose server
 * address is read from impostazioni_interfacce. startMultipull loads that address and a polling
 * interval, then runs two dispatcher timers. One timer keeps copying each shooter's target string
 * from the unit's RISULTATI table into batterie_posizione. The other looks for squads whose result
 * rows all show 25 decided targets, closes each one after a short delay and starts the next squad
 * on the same field. inviaBatterieMultipull and inviaRisultatoMultipull push squad line-ups and
 * running hit totals into the unit's NOMI table. State carried between timer ticks lives in two
 * in-memory lists, and each step appends a timestamped trace to a per-field, per-day log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GestGareC_Model;
using System.Data;
using System.Windows.Threading;
using System.IO;
using System.IO.Ports;
using System.Windows;
using MySql.Data.MySqlClient;

namespace GestGareC_Controller
{
    public class Multipull
    {

        Glo glo = new Glo();
        /// <summary>
        /// Polling timer: each tick runs leggiMultipull, with an interval taken from frequenza.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Closing timer: each tick runs batteria_completa, every 4 seconds.
        /// </summary>
        DispatcherTimer timerChiusura;
        bool xBool = true;
        /// <summary>
        /// Static, so it is shared by every instance. It stays empty until startMultipull reads
        /// ServerEP, and while it is empty verificaDataMultipull and inviaBatterieMultipull answer
        /// "Centralina non avviata".
        /// </summary>
        static string serverEP = "";
        /// <summary>
        /// Appended after "server=" + serverEP to build the connection string for the scoring
        /// unit's database in every method that talks to it.
        /// </summary>
        private string stringaEP = "; database=ep0001;uid=MPGG;port=3306;UseCompression=True;Pwd=<password>;SslMode=Required";
        public DB _database;
        /// <summary>
        /// Polling interval in milliseconds; startMultipull raises any configured value below 100
        /// to 100.
        /// </summary>
        static int frequenza = 100;
        public DateTime[] contatoriTempo = new DateTime[100];
        public DateTime[] contatoriTempoPrecedente = new DateTime[100];
        private int[] BatteriaMultiPull = new int[100];
        private int[] BatteriaMultiPullPrecedente = new int[100];

        /// <summary>
        /// Serializes WriteToFile so that creating the day folder and appending a line never
        /// interleave between callers.
        /// </summary>
        private static readonly object _logLock = new object();
        /// <summary>
        /// Each day gets its own subfolder named yyyyMMdd under this root.
        /// </summary>
        private const string LogRoot = @"C:\GestGare25\LogEP";

        /// <summary>
        /// Because the closing timer ticks about every 4 seconds, a squad first seen complete at
        /// t=0 is still waiting at the tick near t=4 (4 &lt; 6) and is closed at the tick near t=8.
        /// </summary>
        const int ATTESA_SECONDI = 6; // tempo minimo prima di chiudere la batteria

        // Stato storico per data unica
        private class StoricoPiattelli
        {
            /// <summary>
            /// These fields together identify one shooting position in one series of one squad on
            /// one field and day.
            /// </summary>
            public int IdGara, Campo, Batteria;
            public int Giorno, Posizione;
            /// <summary>
            /// Piattelli holds the last value written for that position: the first 25 characters of
            /// the unit's string, with each '2' replaced by a space.
            /// </summary>
            public string Piattelli, Serie;
        }
        /// <summary>
        /// Lets leggiMultipull skip the database UPDATE when a position's string has not changed
        /// since the last pass. Entries are only removed here to be replaced by a newer string.
        /// </summary>
        private readonly List<StoricoPiattelli> _storicoPiattelli = new List<StoricoPiattelli>();


        /// <summary>
        /// Records the moment batteria_completa first reported a squad series as complete, so that
        /// it is closed only once it has stayed complete for ATTESA_SECONDI.
        /// </summary>
        private class BatteriaInChiusura
        {
            public int IdGara, Giorno, Campo, Batteria;
            public string Serie;
            public DateTime PrimaCompleta;
        }

        /// <summary>
        /// An entry is added on the first sighting and removed once the wait has passed.
        /// </summary>
        private readonly List<BatteriaInChiusura> _inChiusura = new List<BatteriaInChiusura>();



        /// <summary>
        /// Reads the first row of impostazioni_interfacce. If that table has no rows, serverEP and
        /// frequenza keep their current values. Exceptions from this settings query are not inside
        /// the try, so they reach the caller. Only failures while creating the timers are returned
        /// through Errore, prefixed with "..".
        /// </summary>
        public void startMultipull(ref string Errore)
        {

            DB dbMultipull = new DB(UserController.glo.connectionString);
            DataTable dt = dbMultipull.EseguiSelect("select * from impostazioni_interfacce");
            if (dt.Rows.Count > 0)
            {
                serverEP = dt.Rows[0]["ServerEP"].ToString();
                frequenza = Convert.ToInt32(dt.Rows[0]["MultipullFrequenza"]);

            }

            try
            {
                // For example, a configured value of 50 becomes 100 ms.
                if (frequenza < 100) { frequenza = 100; }


                // A DispatcherTimer raises Tick on the dispatcher of the thread that created it.
                // The database work in leggiMultipull and batteria_completa therefore runs on that
                // thread.
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(frequenza);
                timer.Tick += timer_Tick;
                timer.Start();




                timerChiusura = new DispatcherTimer();
                timerChiusura.Interval = TimeSpan.FromSeconds(4);
                timerChiusura.Tick += timerChiusura_Tick;
                timerChiusura.Start();


            }
            catch (Exception EEE) { Errore = ".. " + EEE.Message; }

        }

        /// <summary>
        /// Does nothing unless attiva is true. In that case it stops both timers and sets the
        /// caller's flag to false.
        /// </summary>
        public void stopMultipull(ref bool attiva)
        {
            if (attiva)
            {
                timer.Stop();
                timerChiusura.Stop();

                attiva = false;

            }
        }

        /// <summary>
        /// Stopping the timer before the work and restarting it afterwards means the 4-second wait
        /// is counted from the end of one pass, not from its start.
        /// </summary>
        private void timerChiusura_Tick(Object sender, EventArgs e)
        {

            timerChiusura.Stop();
            batteria_completa();
            timerChiusura.Start();
        }

        /// <summary>
        /// Same stop/work/start pattern, so the frequenza interval separates the end of one poll
        /// from the start of the next.
        /// </summary>
        private void timer_Tick(Object sender, EventArgs e)
        {
            timer.Stop();
            leggiMultipull();
            timer.Start();
        }


        /// <summary>
        /// Clears the unit's NOMI and RISULTATI tables when the first NOMI row carries a date other
        /// than today. If NOMI is empty, nothing is deleted. Errors are returned in messaggio
        /// rather than thrown.
        /// </summary>
        public void verificaDataMultipull(ref string messaggio)
        {

            messaggio = "";
            if (serverEP == "")
            {

                messaggio = "Centralina non avviata";
            }
            else
            {
                // Both dates are formatted as yyyy-MM-dd, so the time of day plays no part in the
                // comparison below.
                string DataAttuale = DateTime.Now.ToString("yyyy-MM-dd");


                try
                {
                    string stringa;
                    stringa = "server=" + serverEP + stringaEP;

                    DB dbMultipull = new DB(stringa);


                    DataTable dt = dbMultipull.EseguiSelect("SELECT * FROM NOMI");
                    if (dt.Rows.Count > 0)
                    {
                        // se la data non è uguale alla data attuale allora cancello i dati nelle tabelle
                        if (Convert.ToDateTime(dt.Rows[0]["data"]).ToString("yyyy-MM-dd") != DataAttuale)
                        {


                            dbMultipull.EseguiQueryGenerica("DELETE FROM NOMI");
                            dbMultipull.EseguiQueryGenerica("DELETE FROM RISULTATI");

                        }

                    }
                }
                catch (Exception EE)
                {
                    messaggio = "Errore verificaDataMultipull: " + EE.Message;
                }
            }

        }

        /// <summary>
        /// Appends a single line to LogRoot\yyyyMMdd\{campo}_LogMP.txt. For example, campo "3"
        /// writes to 3_LogMP.txt in today's folder. A null campo becomes "NA", and any character
        /// not allowed in a file name becomes '_'.
        /// </summary>
        public void WriteToFile(string text, string campo)
        {
            try
            {
                DateTime now = DateTime.Now;

                string day = Path.Combine(LogRoot, now.ToString("yyyyMMdd"));
                string safeCampo = new string((campo ?? "NA")
                                   .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)
                                   .ToArray());

                // Scrive nel file del campo, nella cartella del giorno
                string specificFile = Path.Combine(day, $"{safeCampo}_LogMP.txt");

                // Each line starts with a millisecond timestamp, e.g. "dd/MM/yyyy HH:mm:ss.fff -
                // text".
                string log = $"{now:dd/MM/yyyy HH:mm:ss.fff} - {text}";

                lock (_logLock)
                {
                    // CreateDirectory does nothing when the folder already exists, so the first
                    // write of each day creates it.
                    Directory.CreateDirectory(day);

                    // FileShare.ReadWrite lets other processes keep the log open for reading while
                    // it is appended to.
                    using (var fs = new FileStream(specificFile,
                                                   FileMode.Append,
                                                   FileAccess.Write,
                                                   FileShare.ReadWrite))
                    using (var sw = new StreamWriter(fs))
                        sw.WriteLine(log);
                }
            }
            catch
            {
                /* evita crash per problemi di scrittura file */
            }
        }


        /// <summary>
        /// Sends the line-up of each matching squad to the unit's NOMI table. It returns false only
        /// when serverEP is empty. Every other path returns true, and failures are reported only
        /// through messaggio.
        /// </summary>
        public bool inviaBatterieMultipull(int idGara, int campo, int batteria, ref string messaggio)
        {

            messaggio = "";

            string Specialita;
            string serie1;

            string discSenior = "N";
            string nazione = "";
            string categoria = "";
            string serie;


            if (serverEP == "")
            {
                messaggio = "Centralina non avviata";
                return false;
            }
            else
            {

                string sql = "";
                int idBatteria;
                string messaggioVerifica = "";

                // Clears the previous day's tables before inserting today's rows. Its message is
                // kept in messaggioVerifica and is not passed back to the caller.
                verificaDataMultipull(ref messaggioVerifica);

                messaggio = "";
                DB dbUser = new DB(UserController.glo.connectionString);

                try
                {
                    string stringa;

                    stringa = "server=" + serverEP + stringaEP;

                    DB dbMultipull = new DB(stringa);

                    string DataAttuale = DateTime.Now.ToString("yyyy-MM-dd");
                    int NumeroPiattelli = 0;
                    string[] arraycognome = new string[6];
                    string[] arraycategoria = new string[6];
                    int[] arraypettorale = new int[6];

                    string[] nazInt = new string[6];
                    string[] nazReg = new string[6];

                    DataTable dt;

                    int giornoSkeet = 0;



                    dt = dbUser.EseguiSelect("SELECT * FROM PROGRAMMA WHERE ID=" + idGara.ToString());
                    if (dt.Rows.Count > 0)
                    {
                        // Targets per series and the competition type come from the PROGRAMMA row
                        // with this id; without that row both keep their defaults (0 and "N").
                        NumeroPiattelli = Convert.ToInt32(dt.Rows[0]["PiattelliSerie"]);
                        // Day index of the competition. Unless Gara_Scorrere is "S", it is the
                        // days elapsed since data_Inizio plus one, so a start two days ago gives
                        // day 3. With "S" it is always 1.
                        TimeSpan dataGara = DateTime.Today - Convert.ToDateTime(dt.Rows[0]["data_Inizio"]);
                        if (dt.Rows[0]["Gara_Scorrere"].ToString().Trim() != "S")
                        {
                            giornoSkeet = dataGara.Days + 1;
                        }
                        else
                        {
                            giornoSkeet = 1;
                        }
                        // A value of "I" switches the per-athlete code below to the Nazione field.
                        discSenior = dt.Rows[0]["Tipo_Competizione"].ToString();
                    }

                    // Cancelled competitions are excluded. A batteria or campo of 0 leaves that
                    // filter out, so every squad or field of the competition for today's
                    // giornoSkeet is sent.
                    sql = "SELECT BATTERIE.ID, BATTERIE.SQUADRA, BATTERIE.BATTERIA, BATTERIE.CAMPOFISICO, BATTERIE.SERIE, PROGRAMMA.* FROM BATTERIE, PROGRAMMA WHERE BATTERIE.IDGARA = " + idGara.ToString() +
                    " AND PROGRAMMA.ID=BATTERIE.IDGARA and PROGRAMMA.ANNULLATA = 0 ";
                    if (batteria > 0)
                        sql+= " AND BATTERIE.BATTERIA=" + batteria.ToString();
                    if (campo > 0)
                        sql = sql + " AND BATTERIE.CAMPOFISICO=" + campo.ToString();

                    sql = sql + " AND GIORNO=" + giornoSkeet.ToString() + " ORDER BY GARA, CAMPO, BATTERIA";

                    dt = dbUser.EseguiSelect(sql);



                    if (dt.Rows.Count > 0)
                    {

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Resets all six slots for each squad, so any position with no athlete
                            // is sent as an empty name with pettorale 0.
                            for (int i2 = 0; i2 < 6; i2++)
                            {
                                arraycognome[i2] = "";
                                arraycategoria[i2] = "";
                                nazInt[i2] = "";
                                nazReg[i2] = "";
                                arraypettorale[i2] = 0;

                            }

                            serie = dt.Rows[i]["Serie"].ToString();
                            serie1 = serie;
                            if (serie == "I") { serie1 = "F"; }
                            if (serie == "J") { serie1 = "F1"; }
                            if (serie == "K") { serie1 = "F2"; }
                            if (serie == "L") { serie1 = "F3"; }
                            if (serie == "M") { serie1 = "F4"; }

                            Specialita = dt.Rows[i]["Specialita"].ToString();

                            idBatteria = Convert.ToInt32(dt.Rows[i]["id"]);

                            string SqlLavoro;

                            // Links each position to its registration through PROGRESSIVO and
                            // REISCRIZIONE, restricted to the same year and competition number as
                            // the squad.
                            SqlLavoro = @"SELECT * FROM BATTERIE_POSIZIONE, BATTERIE, ISCRIZIONI
                        WHERE BATTERIE_POSIZIONE.IDBATTERIA= " + idBatteria.ToString() + " AND ISCRIZIONI.IDGARA=" + idGara.ToString() + @"
                        and batterie_posizione.idbatteria = batterie.id
                         AND ISCRIZIONI.PROGRESSIVO=BATTERIE_POSIZIONE.PROGRESSIVO 
                         AND ISCRIZIONI.REISCRIZIONE=BATTERIE_POSIZIONE.REISCRIZIONE
                         and iscrizioni.anno = batterie.anno and iscrizioni.gara = batterie.gara";

                            DataTable dt1;
                            dt1 = dbUser.EseguiSelect(SqlLavoro);
                            if (dt1.Rows.Count > 0)
                            {
                                int posizione;
                                for (int i1 = 0; i1 < dt1.Rows.Count; i1++)
                                {

                                    // Posizione is used as a 1-based slot index. A value outside 1
                                    // to 6 throws, and the outer catch then abandons all remaining
                                    // squads.
                                    posizione = Convert.ToInt32(dt1.Rows[i1]["Posizione"]);
                                    // cognome di tutti 6 gli atleti della linea
                                    arraycognome[posizione - 1] = dt1.Rows[i1]["Cognome_nome"].ToString();
                                    // Names are cut to 20 characters.
                                    if (arraycognome[posizione - 1].Length > 20)
                                    {
                                        arraycognome[posizione - 1] = arraycognome[posizione - 1].Substring(0, 20);
                                    }


                                    // pettorale di tutti 6 gli atleta della linea
                                    arraypettorale[posizione - 1] = Convert.ToInt32(dt1.Rows[i1]["pettorale"]);

                                    // categoria di tutti 6 gli atleti della linea
                                    if (discSenior == "I")
                                    {
                                        // interregionale --> farà vedere all'operatore il SIGLA  REGIONE
                                        categoria = dt1.Rows[i1]["Nazione"].ToString();
                                    }
                                    else
                                    {
                                        // gara senior nazionale!
                                        // Se categoria diversa da vuoto cambiala
                                        nazione = dt1.Rows[i1]["Nazione"].ToString();
                                        // When Categoria is empty, categoria keeps the value set
                                        // for an earlier row, because the variable is declared
                                        // outside both loops. In the "I" branch nazione is
                                        // likewise never updated.
                                        if (dt1.Rows[i1]["Categoria"].ToString() != "")
                                            categoria = dt1.Rows[i1]["Categoria"].ToString();
                                    }



                                    // nazioni
                                    nazInt[posizione - 1] = categoria;
                                    // In the UPDATE below, categoria goes to the NAZn columns and
                                    // nazione goes to the CODATLETAn columns.
                                    nazReg[posizione - 1] = nazione;




                                }
                            }


                            string sqlLav;
                            // Creates the NOMI row for this field and squad number with today's
                            // date. If the insert collides with an existing key, the row is left
                            // as it is, and the UPDATE below then fills it.
                            sqlLav = "INSERT INTO NOMI (N_CAMPO, BATTERIA, DATA) VALUES (" +
                                Convert.ToInt32(dt.Rows[i]["CampoFisico"]).ToString() + ", " +
                                Convert.ToInt32(dt.Rows[i]["Batteria"]).ToString() + ", '" +
                                 DataAttuale + "'" +
                                ") ON DUPLICATE KEY UPDATE DATA=DATA";
                            dbMultipull.EseguiQueryGenerica(sqlLav);


                            // faccio update della batteria

                            sqlLav = "UPDATE NOMI SET GARA = " + Convert.ToInt32(dt.Rows[i]["Gara"]).ToString() +
                                ", GIORNO = " + giornoSkeet.ToString() +
                                ", SQUADRA = " + Convert.ToInt32(dt.Rows[i]["Squadra"]).ToString() +
                                ", SERIE = '" + MySqlHelper.EscapeString(serie1) +
                                "', DISC = '" + MySqlHelper.EscapeString(Specialita) +
                                "',  desgara = '', Discipline  = '', Sesso = '' , N_PIATTELLI = " + NumeroPiattelli.ToString() +
                                ", ";

                            // Appends NOMEn, PETTORALEn, NAZn and CODATLETAn for n = 1 to 6,
                            // passing each text value through MySqlHelper.EscapeString.
                            for (int i2 = 0; i2 < 6; i2++)
                            {

                                if (arraycognome[i2].Length > 20)
                                {
                                    arraycognome[i2] = arraycognome[i2].Substring(0, 20);
                                }
                                sqlLav = sqlLav + "NOME" + (i2 + 1).ToString() + "='" + MySqlHelper.EscapeString(arraycognome[i2]) +
                                    "', PETTORALE" + (i2 + 1).ToString() + "=" + arraypettorale[i2].ToString() +
                                    ", NAZ" + (i2 + 1).ToString() + " ='" + MySqlHelper.EscapeString(nazInt[i2]) +
                                    "', CODATLETA" + (i2 + 1).ToString() + "='" + MySqlHelper.EscapeString(nazReg[i2]) + "', ";
                            }
                            // Sets FLAG to '1' and targets the row by field and squad number only,
                            // so the date in the row does not affect the match.
                            sqlLav = sqlLav +
                                 "N_PIATTELLI = " + NumeroPiattelli.ToString() +
                                 ", FLAG = '1' " +
                                 " WHERE N_CAMPO = " + Convert.ToInt32(dt.Rows[i]["CampoFisico"]).ToString() +
                                 " AND BATTERIA = " + Convert.ToInt32(dt.Rows[i]["Batteria"]).ToString();


                            dbMultipull.EseguiQueryGenerica(sqlLav);

                        }


                    }
                    dt.Dispose();



                }
                catch (Exception e1)
                {
                    // Any failure ends the loop over squads. It is reported with this prefix, and
                    // the method still returns true.
                    messaggio = "Errore verificaDataMultipull: " + e1.Message;
                }





                return true;


            }


        }

        /// <summary>
        /// Sums the Buoni of each position over the squad's series up to the given one and writes
        /// the totals to QUA1 to QUA6 of the matching NOMI row. It returns true on every path and
        /// never sets messaggio.
        /// </summary>
        public bool inviaRisultatoMultipull(int idGara, int gara, int giorno, int squadra, string serie, ref string messaggio)
        {
            string stringa;
            int NumeroSerie;
            int pos;
            int[] arraybuoni = new int[6];
            stringa = "server=" + serverEP + stringaEP;
            DB dbMultipull = new DB(stringa);

            xBool = int.TryParse(serie, out NumeroSerie);
            DB dbUser = new DB(UserController.glo.connectionString);

            // serie must parse to a number from 1 to 8. Non-numeric text parses to 0, so in that
            // case, as for 9 or more, nothing is sent.
            if (NumeroSerie == 0 | NumeroSerie > 8)
                return true;
            else
            {

                // SERIE is compared as text. With serie "3", rows "1", "2" and "3" are summed, and
                // a letter series such as "I" sorts after the digits and is left out.
                var sq = "SELECT * FROM BATTERIE, BATTERIE_POSIZIONE WHERE BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA AND BATTERIE.IDGARA = " +
                    idGara.ToString() + " AND BATTERIE.SQUADRA = " + squadra.ToString() +
                    " AND BATTERIE.SERIE <= '" + NumeroSerie.ToString() + "' ";

                DataTable dtPosizioni = dbUser.EseguiSelect(sq);
                if (dtPosizioni.Rows.Count > 0)
                {

                    for (int i2 = 0; i2 < dtPosizioni.Rows.Count; i2++)
                    {
                        pos = Convert.ToInt32(dtPosizioni.Rows[i2]["Posizione"]);
                        // Positions outside 1 to 6 are ignored. For example, two rows for position
                        // 2 with Buoni 23 and 24 give QUA2 = 47.
                        if (pos > 0 && pos <= 6)
                            arraybuoni[pos - 1] = arraybuoni[pos - 1] + Convert.ToInt32(dtPosizioni.Rows[i2]["Buoni"]);
                    }
                }
                // The NOMI row to update is chosen by gara, giorno, squadra and serie, not by
                // field.
                dtPosizioni.Dispose();

                sq = "UPDATE NOMI SET ";

                for (int i2 = 0; i2 < 6; i2++)
                    sq += " QUA" + (i2 + 1).ToString() + "=" + arraybuoni[i2].ToString() + ", ";

                sq = sq + "FLAG = '1' " +
                    " WHERE GARA = " + gara.ToString() + " AND GIORNO = " + giorno.ToString() +
                    " AND SQUADRA = " + squadra.ToString() + " AND SERIE = '" + MySqlHelper.EscapeString(serie) + "'";

                dbMultipull.EseguiQueryGenerica(sq);

                return true;
            }


        }

        /// <summary>
        /// Reads from RISULTATI the rows that are flagged 1 or 2 and belong to an unconsolidated
        /// squad of this year. Each row is matched to a competition that has not ended. When a
        /// position's 25-target string is new or has changed, its target string, zeros and hits are
        /// written to batterie_posizione and logged in the field's log file.
        /// </summary>
        private void leggiMultipull()
        {
            int pp;
            int i;
            int idGara = 0;
            int gara;
            int campo;
            int batteria;
            int giorno;
            int num_pos = 2;
            int cacciaXuni = 0;


            string serie;

            string specialita;
            string sqlAggiorna;

            int posizione = 0;
            string stringa;


            // Today's date in yyyy-MM-dd format; it selects the competitions whose DATA_FINE has
            // not yet passed.
            string datomultipull = DateTime.Now.ToString("yyyy-MM-dd");

            DB dbUser = new DB(UserController.glo.connectionString);
            stringa = "server=" + serverEP + stringaEP;

            DB dbMultipull = new DB(stringa);

            // The two subselects add the competition's id and specialita. A row whose competition
            // has ended or been cancelled gets an empty id and is skipped in the loop.
            string sqlRisultati = "SELECT *, " +
    "(select id from gestgaredb.programma p where p.GARA=a.gara AND DATA_FINE>='" + datomultipull + "' and Annullata = 0) 'id', " +
    "(select specialita from gestgaredb.programma p where p.GARA=a.gara AND DATA_FINE>='" + datomultipull + "' and Annullata = 0) 'sp', " +
    "YEAR(NOW()) 'anno' " +
    "FROM RISULTATI a " +
    "WHERE (FLAG = '2' OR FLAG = '1') AND POSIZIONE > 0 AND GARA > 0 and Pettorale > 0 and Serie <> '' AND\r\n" +
    @"                exists (Select * from gestgaredb.batterie c where c.gara = a.gara and c.anno = YEAR(NOW()) 
                and a.Batteria = c.Batteria and a.N_Campo = c.CampoFisico and
                a.Serie = c.Serie and a.Giorno = c.Giorno and c.consuntivata = 0) " +
    "ORDER BY N_CAMPO, BATTERIA, POSIZIONE";


            DataTable dtRIS = dbMultipull.EseguiSelect(sqlRisultati);

            // An empty pass happens when EseguiSelect returns null.
            if (dtRIS == null)
            {
                return;
            }

            int contaPiattelli1 = 0;
            int contaPiattelli0 = 0;
            // ciclo tutta la tabella RISULTATI in centralina

            for (i = 0; i < dtRIS.Rows.Count; i++)
            {
                gara = Convert.ToInt32(dtRIS.Rows[i]["gara"]);
                // Skips rows with no competition that is still running.
                if (dtRIS.Rows[i]["id"].ToString().Trim() == "")
                {
                    continue;
                }



                idGara = Convert.ToInt32(dtRIS.Rows[i]["id"]);
                int anno = Convert.ToInt32(dtRIS.Rows[i]["anno"]);

                specialita = dtRIS.Rows[i]["sp"].ToString();
                pp = 1;
                cacciaXuni = 0;
                if (specialita == "SK" | specialita == "DT") { pp = 2; }
                if (specialita == "DT") { cacciaXuni = 1 ; }

                num_pos = 2;

                campo = Convert.ToInt32(dtRIS.Rows[i]["N_Campo"]);
                batteria = Convert.ToInt32(dtRIS.Rows[i]["Batteria"]);
                giorno = Convert.ToInt32(dtRIS.Rows[i]["giorno"]);
                serie = dtRIS.Rows[i]["serie"].ToString();


                // Looks up the cache entry for this exact competition, day, field, squad, series
                // and position.
                var storico = _storicoPiattelli.FirstOrDefault(x =>
                                x.IdGara == idGara && x.Giorno == giorno &&
                                x.Campo == campo && x.Batteria == batteria &&
                                x.Serie == serie &&
                                x.Posizione == Convert.ToInt32(dtRIS.Rows[i]["Posizione"].ToString().Trim()));



                // First sighting of this position since startup: its string is always written.
                if (storico == null)
                {
                    // Conto i piattelli pieni e vuoti
                    contaPiattelli0 = dtRIS.Rows[i]["Piattelli"].ToString().Trim().Count(c => c == '0');
                    contaPiattelli1 = dtRIS.Rows[i]["Piattelli"].ToString().Trim().Count(c => c == '1');
                    // Only the first 25 characters are stored, with '2' shown as a blank. A string
                    // shorter than 25 characters makes Substring throw and ends this pass. The
                    // WHERE clause limits the change to the same position in a squad that is not
                    // yet consolidated.
                    sqlAggiorna = "update gestgaredb.batterie_posizione set Piattelli1 = '" +
                    MySqlHelper.EscapeString(dtRIS.Rows[i]["Piattelli"].ToString().Substring(0, 25).Replace('2', ' ')) +
                    "', Zeri = " + contaPiattelli0.ToString() + ", \r\n                            Buoni = " + contaPiattelli1.ToString() + 
                        " where IDBatteria in \r\n                            (Select ID FROM gestgaredb.batterie where idgara = " 
                        + idGara.ToString() + "        and Giorno = " + giorno.ToString() + @"
                                    and CampoFisico = " + campo.ToString() + " and Batteria = " +
                                    batteria.ToString() + "  and Serie = '" + MySqlHelper.EscapeString(serie) + @"' and consuntivata = 0) and Posizione = " + 
                                    dtRIS.Rows[i]["Posizione"].ToString();
                    dbUser.EseguiQueryGenerica(sqlAggiorna);


                    WriteToFile("=======", campo.ToString());
                    WriteToFile("Batteria: " + batteria.ToString() + ", Serie " + serie + ", Posizione " +
                        dtRIS.Rows[i]["Posizione"].ToString() , campo.ToString());
                    WriteToFile("Nuovo Inserimento: " + 
                        dtRIS.Rows[i]["Piattelli"].ToString().Substring(0, 25).Replace('2', ' ') + "|", campo.ToString());
                    WriteToFile("=======", campo.ToString());

                    // Stores the same normalized form that the comparison below uses, so the next
                    // pass compares like with like.
                    _storicoPiattelli.Add(new StoricoPiattelli
                    {
                        IdGara = idGara,
                        Giorno = giorno,
                        Campo = campo,
                        Batteria = batteria,
                        Serie = serie,
                        Posizione = Convert.ToInt32(dtRIS.Rows[i]["Posizione"].ToString().Trim()),
                        Piattelli = dtRIS.Rows[i]["Piattelli"].ToString().Substring(0, 25).Replace('2', ' ')

                    });
                }

                if (storico != null)
                {
                    // Only a change within the first 25 characters, after '2' becomes a space,
                    // triggers an update.
                    if (storico.Piattelli != dtRIS.Rows[i]["Piattelli"].ToString().Substring(0, 25).Replace('2', ' '))
                    {
                        // (se il numero è diverso aggiorno)
                        contaPiattelli0 = dtRIS.Rows[i]["Piattelli"].ToString().Trim().Count(c => c == '0');
                        contaPiattelli1 = dtRIS.Rows[i]["Piattelli"].ToString().Trim().Count(c => c == '1');



                        sqlAggiorna = "update gestgaredb.batterie_posizione \r\n                            set Piattelli1 = '" + MySqlHelper.EscapeString(dtRIS.Rows[i]["Piattelli"].ToString().Substring(0, 25).Replace('2', ' ')) +
                            "', \r\n                            Zeri = " + contaPiattelli0.ToString() +
                            ", \r\n                            Buoni = " + contaPiattelli1.ToString() +
                            " where IDBatteria in \r\n                            (Select ID FROM gestgaredb.batterie where idgara = " + idGara.ToString() + "        and Giorno = " + giorno.ToString() + @"
                                    and CampoFisico = " + campo.ToString() +
                            " and Batteria = " + batteria.ToString() + "  and Serie = '" + MySqlHelper.EscapeString(serie) + "' and consuntivata = 0) and Posizione = " +
                            dtRIS.Rows[i]["Posizione"].ToString();


                        dbUser.EseguiQueryGenerica(sqlAggiorna);

                        WriteToFile("=======", campo.ToString());
                        WriteToFile("Batteria: " + batteria.ToString() + ", Serie " + serie + ", Posizione " +
                            dtRIS.Rows[i]["Posizione"].ToString(), campo.ToString());
                        WriteToFile("Precedente: " + storico.Piattelli + "|", campo.ToString());
                        WriteToFile("Attuale: " + dtRIS.Rows[i]["Piattelli"].ToString().Substring(0, 25).Replace('2', ' ') + "|", campo.ToString());
                        WriteToFile("=======", campo.ToString());


                        // Removing the old entry and adding a new one replaces it, so the cache
                        // keeps one entry per key.
                        _storicoPiattelli.Remove(storico);

                        // lo ricrea con i nuovi dati
                        _storicoPiattelli.Add(new StoricoPiattelli
                        {
                            IdGara = idGara,
                            Giorno = giorno,
                            Campo = campo,
                            Batteria = batteria,
                            Serie = serie,
                            Posizione = Convert.ToInt32(dtRIS.Rows[i]["Posizione"].ToString().Trim()),
                            Piattelli = dtRIS.Rows[i]["Piattelli"].ToString().Substring(0, 25).Replace('2', ' ')
                        });

                    }
                }


                posizione = 0;

            }
            // END FOR

        }

        /// <summary>
        /// Groups the unit's unconsolidated result rows by field, squad, series, day and
        /// competition number. The HAVING clause counts the rows whose first 25 characters are not
        /// all '0' or '1' and keeps only groups where that count is 0. For example, six rows with
        /// one still holding a '2' give 1, so that group is excluded. Each group found is logged
        /// and handed to vediSeBatteriaCompleta.
        /// </summary>
        private void batteria_completa()
{
    string stringa = "server=" + serverEP + stringaEP;
    DB dbMultipull = new DB(stringa);

    string sql = @"SELECT n_campo, batteria, serie, giorno, gara,
                    (select id from gestgaredb.programma b where b.gara = a.gara and YEAR(NOW()) = b.anno) 'id'
                    FROM risultati a
                    WHERE(FLAG = '2' OR FLAG = '1')
                      AND POSIZIONE > 0
                      AND GARA > 0 and Serie <> '' AND
                exists (Select * from gestgaredb.batterie c where c.gara = a.gara and c.anno = YEAR(NOW()) 
                and a.Batteria = c.Batteria and a.N_Campo = c.CampoFisico and
                a.Serie = c.Serie and a.Giorno = c.Giorno and c.consuntivata = 0) and Pettorale > 0
                    GROUP BY n_campo, batteria, serie, giorno, gara
                    HAVING SUM(LEFT(Piattelli, 25) NOT REGEXP '^[01]{25}$') = 0; ";

    // Unlike in leggiMultipull, the competition id is resolved by year (anno = YEAR(NOW())), not
    // by DATA_FINE.
    DataTable dt = dbMultipull.EseguiSelect(sql);

    int idGara = 0;

    for (int i = 0; i < dt.Rows.Count; ++i)
    {
        // Columns 0 to 4 are n_campo, batteria, serie, giorno and gara, in the order of the
        // SELECT.
        WriteToFile("=======", dt.Rows[i][0].ToString().Trim());
        WriteToFile("Ho trovato batterie Chiuse", dt.Rows[i][0].ToString().Trim());
        WriteToFile("Campo " + dt.Rows[i][0].ToString().Trim(), dt.Rows[i][0].ToString().Trim());
        WriteToFile("Batteria " + dt.Rows[i][1].ToString().Trim(), dt.Rows[i][0].ToString().Trim());
        WriteToFile("Serie " + dt.Rows[i][2].ToString().Trim(), dt.Rows[i][0].ToString().Trim());
        WriteToFile("Giorno " + dt.Rows[i][3].ToString().Trim(), dt.Rows[i][0].ToString().Trim());
        WriteToFile("Gara " + dt.Rows[i][4].ToString().Trim(), dt.Rows[i][0].ToString().Trim());
        WriteToFile("=======", dt.Rows[i][0].ToString().Trim());
        // Groups with no competition for this year are logged but not closed.
        if (dt.Rows[i]["id"].ToString().Trim() != "")
               {
            idGara = Convert.ToInt32(dt.Rows[i]["id"].ToString().Trim());
            vediSeBatteriaCompleta(Convert.ToInt32(dt.Rows[i][0].ToString().Trim()),
                Convert.ToInt32(dt.Rows[i][1].ToString().Trim()),
                dt.Rows[i][2].ToString().Trim(),
                Convert.ToInt32(dt.Rows[i][3].ToString().Trim()),
                idGara);
        }
    }
}

        // quando la batteria è finita la chiudo
        private void vediSeBatteriaCompleta(int campo, int batteria, string serie, int giorno, int idgara)
        {
            // Closes a squad series only after it has been reported complete on two ticks at least
            // ATTESA_SECONDI apart. When closing, it marks the squad consolidated, activates the
            // next pending squad on the same field and sets the unit's rows back to FLAG 0, so
            // that neither polling query picks them up again.
            try
            {
                DB dbUser = new DB(UserController.glo.connectionString);

                string stringa = "server=" + serverEP + stringaEP;
                DB dbMultipull = new DB(stringa);


                // Leggo contenuto tabella risultati per quel campo
                string sql = "SELECT * FROM RISULTATI WHERE N_CAMPO=" + campo.ToString() + " AND BATTERIA = " + batteria.ToString() + " and Giorno = " + giorno.ToString() + " ORDER BY POSIZIONE";

                // Only the row count is used: if the unit has no rows for this field, squad and
                // day, nothing happens.
                DataTable dt = dbMultipull.EseguiSelect(sql);




                if (dt.Rows.Count > 0)
                {
                    // cont starts true; each waiting case below sets it to false, which prevents
                    // the closing block from running on this call.
                    bool cont = true;
                    var segna = _inChiusura.FirstOrDefault(x => x.IdGara == idgara && x.Giorno == giorno && x.Campo == campo && x.Batteria == batteria && x.Serie == serie);

                    if (!cont)
                    {
                        if (segna != null) _inChiusura.Remove(segna);
                    }
                    else
                    {

                        // First report: the time is recorded, and closing waits for a later tick.
                        if (segna == null)
                        {

                            _inChiusura.Add(new BatteriaInChiusura
                            {
                                IdGara = idgara,
                                Giorno = giorno,
                                Campo = campo,
                                Batteria = batteria,
                                Serie = serie,
                                PrimaCompleta = DateTime.Now
                            });
                            cont = false;

                            WriteToFile("=======", campo.ToString().Trim());
                            WriteToFile("Segno chiusura di Batteria == PRIMA VOLTA", campo.ToString().Trim());
                            WriteToFile("Batteria " + batteria.ToString().Trim(), campo.ToString().Trim());
                            WriteToFile("Serie " + serie.ToString().Trim(), campo.ToString().Trim());
                            WriteToFile("Giorno " + giorno.ToString().Trim(), campo.ToString().Trim());
                            WriteToFile("Gara " + idgara.ToString().Trim(), campo.ToString().Trim());
                            WriteToFile("=======", campo.ToString());

                        }
                        else
                        {

                            // For example, if PrimaCompleta was 4.1 seconds ago, the squad keeps
                            // waiting. At 8.2 seconds the entry is removed and the squad is
                            // closed.
                            if ((DateTime.Now - segna.PrimaCompleta).TotalSeconds < ATTESA_SECONDI)
                            {
                                cont = false;

                                WriteToFile("=======", campo.ToString().Trim());
                                WriteToFile("Segno chiusura di Batteria == NON SONO PASSATI I SECONDI", campo.ToString().Trim());
                                WriteToFile("Sono passati " + (DateTime.Now - segna.PrimaCompleta).TotalSeconds.ToString() + " secondi - Orario attuale: "
                                    + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ", Orario Precedente: " + segna.PrimaCompleta.ToString("yyyy-MM-dd HH:mm:ss.fff"), campo.ToString().Trim());
                                WriteToFile("Batteria " + batteria.ToString().Trim(), campo.ToString().Trim());
                                WriteToFile("Serie " + serie.ToString().Trim(), campo.ToString().Trim());
                                WriteToFile("Giorno " + giorno.ToString().Trim(), campo.ToString().Trim());
                                WriteToFile("Gara " + idgara.ToString().Trim(), campo.ToString().Trim());
                                WriteToFile("=======", campo.ToString());

                            } else
                            {
                                WriteToFile("=======", campo.ToString().Trim());
                                WriteToFile("Segno chiusura di Batteria == SONO PASSATI I SECONDI", campo.ToString().Trim());
                                WriteToFile("Sono passati " + (DateTime.Now - segna.PrimaCompleta).TotalSeconds.ToString() + " secondi - Orario attuale: "
                                    + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ", Orario Precedente: " + segna.PrimaCompleta.ToString("yyyy-MM-dd HH:mm:ss.fff"), campo.ToString().Trim());
                                WriteToFile("Batteria " + batteria.ToString().Trim(), campo.ToString().Trim());
                                WriteToFile("Serie " + serie.ToString().Trim(), campo.ToString().Trim());
                                WriteToFile("Giorno " + giorno.ToString().Trim(), campo.ToString().Trim());
                                WriteToFile("Gara " + idgara.ToString().Trim(), campo.ToString().Trim());
                                WriteToFile("=======", campo.ToString());
                                // Once the entry is removed, a squad that is reported complete
                                // again later starts a fresh wait.
                                _inChiusura.Remove(segna);
                            }

                        }
                    }




                    if (cont)
                    {


                        // Chiudo la batteria 
                            sql = "update gestgaredb.batterie set flag_stato = '2', Stato = '1', Consuntivata=1 where idgara = " +
                                idgara.ToString() + @"        and Giorno = " + giorno.ToString() + @"
                                    and CampoFisico = " + campo.ToString() +
                                " and Batteria = " + batteria.ToString() + " and Serie = '" + MySqlHelper.EscapeString(serie) + "'";

                            // When this update reports failure, the method logs and returns. The
                            // next squad is not started and the unit's flags stay set, so
                            // batteria_completa finds the group again and the wait starts over.
                            if (!UserController.EseguiQueryGenerica_VS(sql))
                            {
                                WriteToFile("Chiusura batteria non riuscita: " + batteria.ToString(), campo.ToString());
                                return;
                            }
                        

                        // Faccio partire batteria successiva in programma
                        sql = "select Batteria from gestgaredb.batterie a where  CampoFisico = " + campo.ToString() +
                            " and Batteria > " + batteria.ToString() + " and Flag_Stato = 0 and  Data = DATE(NOW()) and " +
                            "(select count(*) from gestgaredb.batterie_posizione b where b.idbatteria = a.id) >0 " +
                            @"and exists (select * from gestgaredb.programma c where c.id = a.idgara and c.annullata = 0) 
                             and idgara = " + idgara.ToString() +
                            " order by Batteria limit 0,1";
                        DataTable dtBatteriaSuccessiva = dbUser.EseguiSelect(sql);
                        // Without such a squad, the squad numbered one higher is targeted; if it
                        // does not exist, the update simply changes no rows.
                        int batteriaSuccessiva = batteria + 1;
                        if (dtBatteriaSuccessiva.Rows.Count > 0)
                        {
                            // girando in loop la batteria successiva la ottengo
                            batteriaSuccessiva = Convert.ToInt32(dtBatteriaSuccessiva.Rows[0][0].ToString().Trim());

                        }
                        sql = "update gestgaredb.batterie set flag_stato = '1', Stato = '1' where idgara = " +
                            idgara.ToString() + @"        and Giorno = " + giorno.ToString() + @"
                                    and CampoFisico = " + campo.ToString() +
                            " and Batteria = " + batteriaSuccessiva.ToString() + @"  ";

                        // The outcome of activating the next squad is ignored.
                        if (!UserController.EseguiQueryGenerica_VS(sql))
                        {
                        }

                        // Setting FLAG to 0 takes every series of this field, squad and day out of
                        // the FLAG 1/2 filters used by both polling queries.
                        sql = "UPDATE RISULTATI SET FLAG=0  WHERE N_CAMPO=" + campo.ToString() + " AND BATTERIA=" +
                        batteria.ToString() + " and giorno = " + giorno.ToString();
                        dbMultipull.EseguiQueryGenerica(sql);
                    }
                }


            }
            catch (Exception Eo)
            {
                // Any exception during checking or closing is written to the field's log, and the
                // timer tick continues normally.
                WriteToFile(Eo.Message, campo.ToString());
            }
        }

    }
}
