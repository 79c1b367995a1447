/*
 * Core of the shared controller. Local and remote MySQL connection strings are built from values
 * stored encrypted in GestGareCMySQL.ini next to the executable, and the local one is kept in the
 * static glo, so static _VS methods and every instance share it. Each query method creates a new
 * DB object with the current string. One AES routine serves the ini values, cripta/decripta (used
 * by the license files) and whole-file encryption. Errors are written to the errori table, while
 * text logs, JSON and the watchdog file go under cartellaBase.
 */
using GestGareC_Model;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GestGareC_Controller
{
    // Controller condiviso: accesso al database, file ini, cifratura, log e funzioni di servizio.
    // Le altre aree (gare, iscrizioni, classifiche, licenza, federazione) sono nei file UserController.<Area>.cs
    public partial class UserController
    {
        /// <summary>
        /// Static, so the connection string set by either constructor is seen by all instances and
        /// by the static _VS methods.
        /// </summary>
        public static Glo glo = new Glo();
        public static string id_ricerca = "";
        /// <summary>
        /// Set to true by _99_ScriviErrore; nothing in this class resets it.
        /// </summary>
        public bool statoErrore { get; set; }

        // chiave dei valori cifrati nei file ini (GestGareCMySQL.ini e ini del programma)
        const string chiaveIni = "AES_KEY_PLACEHOLDER";
        // cartella base dei file del programma
        const string cartellaBase = "C:/GestGare25/";

        /// <summary>
        /// Per instance and empty until ConnessioneDBRemota succeeds; while it stays empty, each
        /// remote query tries to build it again.
        /// </summary>
        string connessioneRemota = "";

        /// <summary>
        /// Runs before the first use of the class, so glo.connectionString is filled even when only
        /// static _VS methods are called.
        /// </summary>
        static UserController()
        {
            ConnessioneDB_VS();
        }

        /// <summary>
        /// Rereads the ini on each new controller, so creating one refreshes the shared connection
        /// string for all instances.
        /// </summary>
        public UserController()
        {
            ConnessioneDB_VS();
        }

        #region DATABASE

        // Stringa di connessione dal file GestGareCMySQL.ini accanto all'eseguibile
        public static void ConnessioneDB_VS()
        {
            // A missing or unreadable ini is swallowed, and glo.connectionString keeps its
            // previous value.
            try
            {
                glo.connectionString = StringaConnessione(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GestGareCMySQL.ini"), "gestgaredb");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shared by the local (gestgaredb) and remote (gestgare25) connections: only the database
        /// name differs.
        /// </summary>
        static string StringaConnessione(string fileIni, string database)
        {
            IniFile ini = new IniFile(fileIni);
            string ip = AES_Decrypt(ini.Read("IP", "Generale"), chiaveIni);
            string utente = AES_Decrypt(ini.Read("Utente", "Generale"), chiaveIni);
            string password = AES_Decrypt(ini.Read("Password", "Generale"), chiaveIni);
            string porta = AES_Decrypt(ini.Read("Porta", "Generale"), chiaveIni);
            string sslMode = AES_Decrypt(ini.Read("SSLMode", "Generale"), chiaveIni);
            // A value that is missing or fails to decrypt comes back as "", so an absent SSLMode
            // still gives SslMode=Required. Only a value other than "S" or "" leaves SslMode out.
            return "server=" + ip + ";database=" + database + ";uid=" + utente + ";port=" + porta + ";UseCompression=True;Pwd=" + password + ";" + ((sslMode == "S" || sslMode == "") ? "SslMode=Required;" : "");
        }

        /// <summary>
        /// EseguiQuery, EseguiQueryGenerica and their static _VS twins read glo.connectionString at
        /// call time, so a later reconnect takes effect on the next call.
        /// </summary>
        public DataTable EseguiQuery(string sql)
        {
            return new DB(glo.connectionString).EseguiSelect(sql);
        }

        public bool EseguiQueryGenerica(string sql)
        {
            return new DB(glo.connectionString).EseguiQueryGenerica(sql);
        }

        public static DataTable EseguiQuery_VS(string sql)
        {
            return new DB(glo.connectionString).EseguiSelect(sql);
        }

        public static bool EseguiQueryGenerica_VS(string sql)
        {
            return new DB(glo.connectionString).EseguiQueryGenerica(sql);
        }

        // inserisce la riga 0 di DT nella tabella
        public bool EseguiUpdateGenerico(string tabella, DataTable DT)
        {
            return new DB(glo.connectionString).InsertData(tabella, DT);
        }

        /// <summary>
        /// Same call as EseguiUpdateGenerico: it inserts rather than updates.
        /// </summary>
        public bool EseguiQueryDT(string tabella, DataTable DT)
        {
            return new DB(glo.connectionString).InsertData(tabella, DT);
        }

        // aggiorna la riga individuata da DTKey con i valori della riga 0 di DT
        public bool EseguiUPGenerico(string tabella, DataTable DT, DataTable DTKey)
        {
            return new DB(glo.connectionString).UpDateData(tabella, DT, DTKey);
        }

        public bool EseguiDeleteGenerico(string tabella, DataTable DTKey)
        {
            return new DB(glo.connectionString).DeleteData(tabella, DTKey);
        }

        public DataTable EseguiQueryPivot(int anno, int gara)
        {
            return new DB(glo.connectionString).EseguiPivotIscrizioni(anno, gara);
        }

        public static DataTable EseguiQueryPivot_VS(int anno, int gara)
        {
            return new DB(glo.connectionString).EseguiPivotIscrizioni(anno, gara);
        }

        // interrogazione del database della centralina El.Prog./Multipull all'indirizzo ip
        public DataTable QueryEP(string sql, string ip)
        {
            // Uses its own fixed database, user and port; only the server comes from ip, and glo
            // is not involved.
            return new DB("server=" + ip + "; database=ep0001;uid=MPGG;port=3306;UseCompression=True;Pwd=<password>;SslMode=Required").EP(sql);
        }

        // server remoto (licenze, iscrizioni on line): impostazioni del file GestGareCMySQL.ini
        public void ConnessioneDBRemota()
        {
            try
            {
                connessioneRemota = StringaConnessione(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GestGareCMySQL.ini"), "gestgare25");
            }
            catch
            {
            }
        }

        public DataTable EseguiQueryRemoto(string sql)
        {
            // Lazy setup: the first remote query on an instance builds the string.
            if (connessioneRemota == "") ConnessioneDBRemota();
            return new DB(connessioneRemota).EseguiSelect(sql);
        }

        public bool EseguiQueryGenericaRemoto(string sql)
        {
            if (connessioneRemota == "") ConnessioneDBRemota();
            return new DB(connessioneRemota).EseguiQueryGenerica(sql);
        }

        public DataTable CercaGaraRiassunto(string where, string order)
        {
            return new DB(glo.connectionString).CercaGaraRiassunto(where, order);
        }

        public string CercaUltimaGara(string anno)
        {
            return new DB(glo.connectionString).UltimaGaraPerAnno(anno);
        }

        public DataTable LeggiImpostazioni()
        {
            return EseguiQuery("select * from impostazioni");
        }

        public DataTable LeggiSchema(string specialita)
        {
            // The specialty goes in as parameter @p0 rather than being concatenated into the SQL.
            return Seleziona("select distinct Schema from tabschemi where Specialita = @p0 order by Schema", specialita);
        }

        // select con parametri @p0..@pN
        public DataTable Seleziona(string sql, params object[] valori)
        {
            try
            {
                return _opQ(sql, valori);
            }
            catch (Exception ex)
            {
                // Any failure is discarded and turns into null, so callers must treat null like an
                // empty result, as campoInt and campoStri do.
                return null;
            }
        }

        #endregion DATABASE

        #region INI E CIFRATURA

        /// <summary>
        /// Relative names resolve against the executable's folder, not the working directory.
        /// </summary>
        string PercorsoFile(string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        public string leggi_ini_File(string file, string sezione, string chiave)
        {
            // A value that cannot be decrypted with chiaveIni is returned as "".
            return AES_Decrypt(new IniFile(PercorsoFile(file)).Read(chiave, sezione), chiaveIni);
        }

        public string leggi_ini_File_no_cry(string file, string sezione, string chiave)
        {
            // For values written in plain text, such as the mysqldump path from scrivi_conf_dump.
            return new IniFile(PercorsoFile(file)).Read(chiave, sezione);
        }

        public void scrivi_ini_File(string file, string sezione, string chiave, string valore)
        {
            new IniFile(PercorsoFile(file)).Write(chiave, AES_Encrypt(valore, chiaveIni), sezione);
        }

        public static void scrivi_ini_File_vs(string file, string sezione, string chiave, string valore)
        {
            new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)).Write(chiave, AES_Encrypt(valore, chiaveIni), sezione);
        }

        public static string leggi_ini_File_vs(string file, string sezione, string chiave)
        {
            return AES_Decrypt(new IniFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)).Read(chiave, sezione), chiaveIni);
        }

        // file GestGareCMySQL.ini (path) per un client che si collega a questo server (ip)
        public void scrivi_conf(string ip, string path)
        {
            // Credentials are copied as stored ciphertext without decrypting, so the client must
            // decrypt with the same chiaveIni. Only IP is encrypted anew.
            IniFile origine = new IniFile(PercorsoFile("GestGareCMySQL.ini"));
            IniFile ini = new IniFile(path);
            ini.Write("IP", AES_Encrypt(ip, chiaveIni), "Generale");
            foreach (string chiave in new[] { "Utente", "Password", "Porta", "SSLMode" })
                ini.Write(chiave, origine.Read(chiave, "Generale"), "Generale");
            // gli account di posta e FTP che il programma usa anche dal client
            foreach (string sezione in new[] { "PostaAssistenza", "PostaOrdineDiTiro", "PostaCopiaGara", "FTPAggiornamenti", "FTPRisultati" })
                foreach (string chiave in new[] { "Utente", "Password" })
                    ini.Write(chiave, origine.Read(chiave, sezione), sezione);
        }

        // percorso di mysqldump
        public void scrivi_conf_dump(string mysqldump)
        {
            // Written unencrypted, so it must be read with leggi_ini_File_no_cry.
            new IniFile(PercorsoFile("GestGareCMySQLdump.ini")).Write("MySQLDump", mysqldump, "Generale");
        }

        // server della connessione in uso
        public string ip_server()
        {
            return new MySqlConnectionStringBuilder(glo.connectionString).Server;
        }

        static byte[] ChiaveAES(string pass)
        {
            // Builds a 32-byte key from the 16-byte MD5 hash. The second copy starts at 15, so
            // hash[15] ends up as temp[0], hash[16..30] as temp[1..15], and hash[31] stays 0.
            byte[] hash = new byte[32];
            byte[] temp = new MD5CryptoServiceProvider().ComputeHash(ASCIIEncoding.ASCII.GetBytes(pass));
            Array.Copy(temp, 0, hash, 0, 16);
            Array.Copy(temp, 0, hash, 15, 16);
            return hash;
        }

        static byte[] AES(byte[] dati, string pass, bool cifra)
        {
            RijndaelManaged aes = new RijndaelManaged();
            aes.Key = ChiaveAES(pass);
            // ECB uses no IV, so the same text and key give the same ciphertext. RijndaelManaged's
            // default padding lets any input length be encrypted.
            aes.Mode = CipherMode.ECB;
            ICryptoTransform t = cifra ? aes.CreateEncryptor() : aes.CreateDecryptor();
            return t.TransformFinalBlock(dati, 0, dati.Length);
        }

        public static string AES_Encrypt(string input, string pass)
        {
            try
            {
                // ASCII encoding turns non-ASCII characters into '?', so "città" does not
                // round-trip here. cripta uses UTF-8 and keeps them.
                return Convert.ToBase64String(AES(ASCIIEncoding.ASCII.GetBytes(input), pass, true));
            }
            catch
            {
                // "" on any failure, so callers cannot tell a failure from an empty value.
                return "";
            }
        }

        public static string AES_Decrypt(string input, string pass)
        {
            try
            {
                return ASCIIEncoding.ASCII.GetString(AES(Convert.FromBase64String(input), pass, false));
            }
            catch
            {
                return "";
            }
        }

        public string cripta(string testo, string chiave)
        {
            try
            {
                // Same AES as AES_Encrypt. The output differs only when the text has non-ASCII
                // characters, because of the UTF-8 encoding.
                return Convert.ToBase64String(AES(Encoding.UTF8.GetBytes(testo), chiave, true));
            }
            catch
            {
                return "";
            }
        }

        public string decripta(string testo, string chiave)
        {
            try
            {
                return Encoding.UTF8.GetString(AES(Convert.FromBase64String(testo), chiave, false));
            }
            catch
            {
                return "";
            }
        }

        public void CriptaFile(string fileIn, string fileOut, string chiave)
        {
            // Reads the whole file into memory. Unlike the string versions, exceptions such as a
            // wrong key on decryption reach the caller.
            File.WriteAllBytes(fileOut, AES(File.ReadAllBytes(fileIn), chiave, true));
        }

        public void DecriptaFile(string fileIn, string fileOut, string chiave)
        {
            File.WriteAllBytes(fileOut, AES(File.ReadAllBytes(fileIn), chiave, false));
        }

        #endregion INI E CIFRATURA

        #region LOG

        // errore registrato in gestgaredb.errori; non solleva eccezioni
        public void _99_ScriviErrore(int idgara, string modulo, string procedura, string descrizione)
        {
            // Set before the insert, so the flag is raised even if logging to the database fails.
            statoErrore = true;
            try
            {
                // @p3 is used twice to look up Anno and Gara from programma. An unknown idgara
                // leaves both subqueries NULL.
                _opX("insert into gestgaredb.errori (DataOra, Modulo, Procedura, Descrizione, Anno, Gara) values (NOW(), @p0, @p1, @p2, " +
                    "(select Anno from gestgaredb.programma where Id = @p3), (select Gara from gestgaredb.programma where Id = @p3))", modulo, procedura, descrizione, idgara);
            }
            catch
            {
            }
        }

        void ScriviLog(string cartella, string testo)
        {
            try
            {
                // One folder per day and cartella. WriteToFile, for example, appends "HH:mm:ss
                // text" to C:/GestGare25/Log/<yyyyMMdd>/Log.txt.
                string dir = Path.Combine(cartellaBase + cartella, DateTime.Now.ToString("yyyyMMdd"));
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "Log.txt"), DateTime.Now.ToString("HH:mm:ss") + " " + testo + Environment.NewLine);
            }
            catch
            {
            }
        }

        public void WriteToFile(string testo)
        {
            ScriviLog("Log", testo);
        }

        public void WriteToFileMicro(string testo)
        {
            ScriviLog("LogMicro", testo);
        }

        // ordine di tiro (JSON) della gara
        public void WriteToFileJson(string json, int anno, int gara)
        {
            try
            {
                Directory.CreateDirectory(cartellaBase + "Json");
                // Named <anno>-<gara>.json and overwritten on each call.
                File.WriteAllText(cartellaBase + "Json/" + anno + "-" + gara + ".json", json);
            }
            catch
            {
            }
        }

        // WatchDog della centralina Elfipa: "1" se la centralina ha scritto dall'ultimo azzeramento
        public string ReadWatchDog(ref string stato)
        {
            try
            {
                // A missing file gives "" and "Centralina non attiva". Trimming lets "1" followed
                // by a newline count as active.
                string valore = File.Exists(cartellaBase + "WatchDog.txt") ? File.ReadAllText(cartellaBase + "WatchDog.txt").Trim() : "";
                stato = valore == "1" ? "Centralina attiva" : "Centralina non attiva";
                return valore;
            }
            catch (Exception ex)
            {
                // On a read error, stato carries the exception text instead of a status.
                stato = ex.Message;
                return "";
            }
        }

        public void WriteWatchDog(string valore)
        {
            try
            {
                Directory.CreateDirectory(cartellaBase);
                File.WriteAllText(cartellaBase + "WatchDog.txt", valore);
            }
            catch
            {
            }
        }

        #endregion LOG

        #region FUNZIONI

        // testo per una stringa SQL tra apici
        public string Safe(object testo)
        {
            if (testo == null) return "";
            // Backslashes are doubled first, so the backslash added before an apostrophe is not
            // doubled again. For example, l'arco becomes l\'arco.
            return testo.ToString().Replace("\\", "\\\\").Replace("'", "\\'");
        }

        // ora digitata in formato HH:mm ("" se non valida)
        public string CheckOra(string ora)
        {
            if (string.IsNullOrWhiteSpace(ora)) return "";
            // Dots and commas act as separators: "9.5" becomes "9:5" and then "09:05".
            string s = ora.Trim().Replace('.', ':').Replace(',', ':');
            if (!s.Contains(":"))
            {
                // Without a separator the last two digits are minutes: "9" becomes "9:00" and
                // "930" becomes "9:30". "1545" becomes "15:45".
                if (s.Length <= 2) s = s + ":00";
                else s = s.Substring(0, s.Length - 2) + ":" + s.Substring(s.Length - 2);
            }
            string[] p = s.Split(':');
            int h, m;
            // More than one separator ("12:30:00"), or values outside 0-23 and 0-59 (such as
            // "2460" read as 24:60), give "".
            if (p.Length != 2 || !int.TryParse(p[0], out h) || !int.TryParse(p[1], out m) || h < 0 || h > 23 || m < 0 || m > 59) return "";
            return h.ToString("00") + ":" + m.ToString("00");
        }

        // importo con due decimali
        public string formattaNumero(string numero)
        {
            decimal d;
            // Unparsable text is returned unchanged. Parsing and formatting follow the current
            // culture, so under Italian settings "3,5" becomes "3,50".
            if (!decimal.TryParse(numero, NumberStyles.Any, CultureInfo.CurrentCulture, out d)) return numero;
            return d.ToString("0.00", CultureInfo.CurrentCulture);
        }

        public bool controllo_integer(string valore)
        {
            int n;
            return int.TryParse(valore, out n);
        }

        public int CValiInt(string valore)
        {
            int n;
            // Unparsable text gives 0, which cannot be told apart from a real "0".
            return int.TryParse(valore, out n) ? n : 0;
        }

        // numero del campo se è tra i campi della gara, altrimenti 0
        public int campoInt(int idgara, string campo)
        {
            int n;
            // " 7 " is trimmed and parsed as 7. null or non-numeric input gives 0 without
            // querying.
            if (!int.TryParse((campo ?? "").Trim(), out n)) return 0;
            DataTable dt = Seleziona("select Campo from programma_campi where idprogramma = @p0 and Campo = @p1", idgara, n);
            // Returns 7 only if programma_campi has Campo 7 for this idgara. A failed query also
            // gives 0.
            return dt != null && dt.Rows.Count > 0 ? n : 0;
        }

        // campo della gara alla sequenza indicata (batterie.Campo), "" se non c'è
        public string campoStri(int idgara, int campo)
        {
            // Looks up by Sequenza and returns the Campo stored at that position, as text.
            DataTable dt = Seleziona("select Campo from programma_campi where idprogramma = @p0 and Sequenza = @p1", idgara, campo);
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : "";
        }

        // descrizione della specialità
        public string _90D01_desSpe(string specialita)
        {
            DataTable dt = Seleziona("select Descrizione from tabspecialita where Codice = @p0", specialita);
            // The description is trimmed. A missing code or a failed query gives "".
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0][0].ToString().Trim() : "";
        }

        #endregion FUNZIONI
    }
}
