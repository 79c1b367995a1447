/*
 * Drives a serial-port scoring console for shooting fields 1 to 16. startElfipa reads the port
 * name and two intervals from the database, replaces the shared static port and starts three
 * DispatcherTimers. The first polls the port and parses incoming text into 66-character lines. The
 * second resends the day's active squads to the console. The third ages per-field activity
 * counters. Each parsed line is checked by ControlloRiga66Async and then stored by ScriviRiga66:
 * rows 2 to 7 update a squad position, and a G then F on row 8 closes the squad and sends the next
 * one. Outgoing lines are built by InviaBatterieElfipa and its variants. State shared across calls
 * includes the static port, campiCentralina, the unfinished-line residue and the per-field arrays
 * of the last row 8 state and close time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using GestGareC_Model;
using MySql.Data.MySqlClient;
using System.Diagnostics;

namespace GestGareC_Controller
{
    //Gestione Porta Seriale Centralina Elfipa
    public class CentralinaElfipa
    {
        /// <summary>
        /// Polls the port. The interval comes from elfipaFrequenza in startElfipa. Each tick stops
        /// this timer while it reads and restarts it in its finally block, so two reads never
        /// overlap.
        /// </summary>
        private DispatcherTimer timerSeriale = new DispatcherTimer();
        /// <summary>
        /// Ages the per-field counters in campiCentralina every 10 seconds.
        /// </summary>
        private DispatcherTimer timerStati = new DispatcherTimer();
        /// <summary>
        /// Resends the day's active squads every elfipaBatterie seconds. Its tick stops the timer
        /// while sending and restarts it afterwards.
        /// </summary>
        private DispatcherTimer timerAggiornaBatterie = new DispatcherTimer();
        private Glo glo = new Glo();
        private bool xBool = true;
        /// <summary>
        /// Holds the row 8 state character, at index 9 of the line, for the field being handled.
        /// statoPrecedenteElfipa is reloaded from statiPrecedentiCampo on each row 8 line, so these
        /// two fields act only as scratch values.
        /// </summary>
        private string statoElfipa = "";
        private string statoPrecedenteElfipa = "";
        private int rigaOld = 0;
        private int verificaSeSecondoCarattereRiga = 0;
        private int letturaInCorso = 0;
        /// <summary>
        /// Poll interval in milliseconds. It stays 100 only when the settings table has no rows.
        /// </summary>
        private int elfipaFrequenza = 100;
        /// <summary>
        /// Resend interval in seconds. It stays 10 only when the settings table has no rows.
        /// </summary>
        private int elfipaBatterie = 10;
        private int[] elfgara = new int[16];
        private int[] elfbatteria = new int[16];
        /// <summary>
        /// Re-entrancy flags for the three tick handlers. startElfipa and stopElfipa reset all
        /// three to false.
        /// </summary>
        private bool startTimerSeriale = false;
        private bool starttimerAggiornaBatterie = false;
        private bool startTimerStati = false;
        /// <summary>
        /// Millisecond of the day of the last squad close for the field being handled. It is loaded
        /// from and saved back to timerFCampo.
        /// </summary>
        private int timerF = 0;
        public DB _database;
        private bool stoscrivendo = false;
        /// <summary>
        /// Tail of the previous read that began a line but did not finish it. It is prepended to
        /// the next read so the line is parsed again from its field byte.
        /// </summary>
        private string residuoElfipa = "";
        /// <summary>
        /// Indexed by field code 1 to 16, with index 0 never touched. A null entry is read as an
        /// empty string, so a field's first row 8 line never counts as following a G.
        /// </summary>
        private string[] statiPrecedentiCampo = new string[17];
        /// <summary>
        /// Per-field time of the last squad close, in milliseconds of the day. It starts at 0 for
        /// every field, so the first close only needs more than 15000 ms since midnight.
        /// </summary>
        private int[] timerFCampo = new int[17];

        //----------------------------------------------
        public void startElfipa(ref string Errore)
        {
            //------------------------------------------
            //Lettura porta seriale da impostazioni interfacce
            string numeroPorta = "COM1";
            // A local DB instance is used here, and it hides the _database field.
            DB _database = new DB(UserController.glo.connectionString);
            DataTable DTI = _database.EseguiSelect("select * from impostazioni_interfacce");
            // Only the first row of the settings table is read.
            if (DTI.Rows.Count > 0)
            {
                // The stored value is used as the port name as it stands, for example COM3.
                numeroPorta = DTI.Rows[0]["ElfipaPortaSeriale"].ToString(); // è il numero della porta su cui
                // è connessa l'elfipa
                xBool = int.TryParse(DTI.Rows[0]["elfipaFrequenza"].ToString(), out elfipaFrequenza);
                xBool = int.TryParse(DTI.Rows[0]["elfipaBatterie"].ToString(), out elfipaBatterie);
            }
            //------------------------------------------

            seriale.Dispose();

            // The line is set to 19200 baud, no parity, 8 data bits and one stop bit.
            seriale = new SerialPort(numeroPorta, 19200, Parity.None, 8, StopBits.One); // Apro la porta seriale ma anche se mi da errori
                                                                                        // non mi metto a controllare un bel niente, perchè l'utente ha già acconsentito
                                                                                        // all'apertura della Porta Seriale chiamando la funzione
            seriale.RtsEnable = false;
            seriale.DtrEnable = true;
            // ISO-8859-1 maps each byte 0 to 255 to the character with the same code. This lets
            // the parser compare raw byte values such as 159 or 204 directly as character codes.
            seriale.Encoding = Encoding.GetEncoding("ISO-8859-1");

            Errore = "";
            // The port was just created, so it is not yet open here and this branch is taken.
            if (!seriale.IsOpen)
            {
                try
                {
                    seriale.Open();
                    // Clearing the guard flags lets the first tick of each timer run its body.
                    startTimerSeriale = false;
                    starttimerAggiornaBatterie = false;
                    startTimerStati = false;

                    // Avvia il timer per la lettura della porta seriale della Centralina
                    timerSeriale.Interval = TimeSpan.FromMilliseconds(elfipaFrequenza);
                    // Each call attaches this handler with +=.
                    timerSeriale.Tick += TimerSeriale_Tick;
                    timerSeriale.Start();

                    //Avvia un Timer per l'invio periodico delle batterie attive alla Centralina
                    timerAggiornaBatterie.Interval = TimeSpan.FromSeconds(elfipaBatterie);
                    timerAggiornaBatterie.Tick += timerAggiornaBatterie_Tick;
                    timerAggiornaBatterie.Start();

                    timerStati.Interval = TimeSpan.FromSeconds(10);
                    timerStati.Tick += TimerStati_Tick;
                    timerStati.Start();
                }
                catch (Exception exa)
                {
                    // On failure the timers are left as they were and the port stays closed.
                    Errore = "Errore nell'apertura della porta seriale: " + exa.Message;
                }
            }
            //------------------------------------------
        }

        //----------------------------------------------
        public void stopElfipa(ref bool attiva)
        {
            if (seriale.IsOpen)
            {
                if (attiva == true)
                {
                    // The read timer is stopped before the port closes. leggiElfipa reopens a
                    // closed port, so a tick arriving after the close would otherwise open it
                    // again.
                    timerSeriale.Stop();
                    attiva = false;
                    seriale.Close();
                    timerAggiornaBatterie.Stop();
                    timerStati.Stop();
                }
            }

            // A tick that is already awaiting may still finish after these flags are cleared.
            startTimerSeriale = false;
            starttimerAggiornaBatterie = false;
            startTimerStati = false;
        }
        /// <summary>
        /// The timer is stopped as well as guarded because the handler is async void and yields
        /// while awaiting the read. Any exception is printed, and the finally block restarts the
        /// timer so polling continues after an error.
        /// </summary>
        private async void TimerSeriale_Tick(object sender, EventArgs e)
        {
            if (startTimerSeriale)
                return; // Esce se un processo è gia in esecuzione

            startTimerSeriale = true;
            timerSeriale.Stop();
            try
            {
                await leggiElfipa();
                // Re-enables the resend timer after each successful read, because that timer stops
                // itself while a resend runs. Its own flag still blocks a second concurrent
                // resend.
                if (seriale.IsOpen) timerAggiornaBatterie.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore lettura Elfipa: " + ex.Message);
            }
            finally
            {
                timerSeriale.Start();
                startTimerSeriale = false;
            }
        }
        /// <summary>
        /// A field's counter is set to 1 by the parser when its code is seen, and each tick adds 1
        /// to a non-zero counter. A value above 10 resets it to 0. Example: seen at 1, after nine
        /// ticks it is 10, and on the tenth tick it becomes 11 and then 0, which is about 100 s at
        /// the 10 s interval. The body has no await and runs synchronously.
        /// </summary>
        private async void TimerStati_Tick(object sender, EventArgs e)
        {
            if (startTimerStati)
                return; // Esce se un processo è gia in esecuzione
            startTimerStati = true;
            for (int i = 1; i <= 16; i++)
            {
                if (campiCentralina[i] > 0)
                {
                    campiCentralina[i]++;
                    if (campiCentralina[i] > 10) // azzera dopo 10 cicli del timer in assenza di collegamento dall'ultima lettura di un campo
                        campiCentralina[i] = 0;
                }
            }
            startTimerStati = false ;
        }
        /// <summary>
        /// Selects today's squads with FLAG_STATO=1, ordered by field, and sends each one to the
        /// console. The timer is stopped during the send and restarted afterwards, so the interval
        /// counts from the end of one resend.
        /// </summary>
        private async void timerAggiornaBatterie_Tick(object sender, EventArgs e)
        {
            if (starttimerAggiornaBatterie)
                return; // Esce se un processo è gia in esecuzione

            starttimerAggiornaBatterie = true;
            // Registra l'orario di inizio
            DateTime ora1 = DateTime.Now;
            // With the port closed, the timer is stopped and the handler returns without sending.
            if (!seriale.IsOpen)
            {
                timerAggiornaBatterie.Stop();
                return;
            }

            timerAggiornaBatterie.Stop();
            // The query and the sends run on a thread-pool thread. InviaBatterieElfipa contains no
            // await, so each call writes all its lines before returning. The rows are therefore
            // sent one after another, and WhenAll only collects tasks that have already completed.
            await Task.Run(async () =>
            {
                string messaggio = "";
                string dataOdierna = DateTime.Now.ToString("yyyy-MM-dd");
                DB _database = new DB(UserController.glo.connectionString);
                // The date is formatted as yyyy-MM-dd to match the DATA column text.
                string Q = "SELECT IDGARA, CAMPOFISICO, BATTERIA FROM BATTERIE WHERE  DATA='" + dataOdierna + "'  AND FLAG_STATO=1 ORDER BY CAMPOFISICO";
                DataTable DT1 = _database.EseguiSelect(Q);
                if (DT1.Rows.Count > 0)
                {
                    var tasks = new List<Task>();
                    foreach (DataRow row in DT1.Rows)
                    {
                        // The column order follows the SELECT: index 0 is IDGARA, index 1 is
                        // CAMPOFISICO and index 2 is BATTERIA.
                        int idGara = Convert.ToInt32(row[0]);
                        int batteria = Convert.ToInt32(row[2]);
                        int campo = Convert.ToInt32(row[1]);
                        tasks.Add(InviaBatterieElfipa(idGara, batteria, campo));
                    }
                    await Task.WhenAll(tasks);
                }
            });
            starttimerAggiornaBatterie = false;
            timerAggiornaBatterie.Start();
            DateTime ora2 = DateTime.Now;
            // Prints the start and end time of the resend.
            Console.WriteLine($"{ora1} - {ora2}");
        }
        /// <summary>
        /// Reopens the port if it was closed. ReadExisting returns whatever characters are already
        /// buffered, so a read can end in the middle of a line; the parser handles that through
        /// residuoElfipa.
        /// </summary>
        private async Task leggiElfipa()
        {
            if (!seriale.IsOpen)
                seriale.Open();

            string caraSer = seriale.ReadExisting();
            if (caraSer.Length > 0)
                await RiconoscimentoElfipa_Logica1(caraSer);
        }
        /// <summary>
        /// Parses the text as a sequence of lines. Each line is a byte 1 to 16 (the field), then a
        /// row digit, then more characters up to 66 in total. For rows 2 to 7, the characters at
        /// zero-based positions 34 to 58 are plate symbols, each turned into one character of
        /// piattelli1 and one of piattelli2 with running counts. A line that reaches 66 characters
        /// is validated and, if accepted, stored. Example: bytes 3 and '4' start field 3, row 4.
        /// </summary>
        private async Task RiconoscimentoElfipa_Logica1(string caraSer)
        {
            DateTime ora1 = DateTime.Now;
            // The residue already starts at a field byte, so joining it with the new read rebuilds
            // the whole line before parsing starts again.
            caraSer = residuoElfipa + caraSer;
            residuoElfipa = "";
            char[] cSer = caraSer.ToCharArray();
            int posizioneCarattere = -1;
            int inizioRiga = 0;
            StringBuilder piattelli1 = new StringBuilder();
            StringBuilder piattelli2 = new StringBuilder();
            int buoni = 0;
            int zeri = 0;
            int ret = 0;
            int campoTrovato = 0;
            int elfRiga = 0;
            string riga66 = "";
            bool letturaInCorso = false;
            // These parse flags are locals, not the fields of the same name. An unfinished line at
            // the end of a read is kept and parsed again from its field byte on the next read.
            int verificaSeSecondoCarattereRiga = 0;

            foreach (char c in cSer)
            {
                int A = (int)c;
                posizioneCarattere++;
                // This branch is tested first. Any byte from 1 to 16 seen while waiting for a new
                // line starts one, and the same holds inside a line body, since
                // verificaSeSecondoCarattereRiga is back to 0 after the row digit. Line bodies
                // therefore cannot contain those codes.
                if (A > 0 & A <= 16 && verificaSeSecondoCarattereRiga == 0)
                {
                    campoTrovato = A;
                    inizioRiga = posizioneCarattere;
                    // Marks the field as recently heard for TimerStati_Tick.
                    campiCentralina[campoTrovato] = 1;
                    verificaSeSecondoCarattereRiga = 1;
                    // Setting letturaInCorso to false here also means that any byte other than a
                    // row digit arriving after the field byte is ignored, while the parser keeps
                    // waiting for the digit.
                    letturaInCorso = false; // da metterlo così o riconosce due volte e va fuori posizione (elfRiga)
}
                else if (A > 48 & A <= 57 + 1 && verificaSeSecondoCarattereRiga == 1)
                {
                    verificaSeSecondoCarattereRiga = 0;
                    elfRiga = A - 48; // il numero dopo partenza 1 se c'è collegamento
                    riga66 = $"{(char)campoTrovato}{c}";
                    letturaInCorso = true;
                }
                else if (letturaInCorso && campoTrovato > 0 && elfRiga > 0)
                {
                    riga66 += c;
                    // The check runs after the append, so lengths 35 to 59 are the characters at
                    // positions 34 to 58, which is 25 plate symbols. Plates are counted only for
                    // rows 2 to 7.
                    if (riga66.Length > 34 & riga66.Length <= 34 + 25/* Npiattelli*/ && elfRiga > 1 && elfRiga < 8)
                    {
                        switch (A)
                        {
                            // Each symbol adds exactly one character to both piattelli1 and
                            // piattelli2, so a full line yields two 25-character strings. buoni
                            // and zeri together grow by 2 for each recognised symbol.
                            case 159: // piccione vivo
                            case 376: // Elfipa Generica Piccione (su campo non Elfipa)
                                      // qualunque piattello qualunque di qualunque categoria o di scorta
                                piattelli1.Append("1");
                                piattelli2.Append(" ");
                                buoni++;
                                break;
                            case 160: // piccione finto
                                piattelli1.Append("0");
                                piattelli2.Append(" ");
                                zeri++;
                                break;
                            case 156: // cedutoNoScorta
                            case 339: // Elfipa Generico Persone (su campo non Elfipa)
                                      // piattello in corso di cat. 1,2 o 3 o di scorta
                                piattelli1.Append("1");
                                piattelli2.Append("1");
                                buoni = buoni + 2;
                                break;
                            case 162:
                                // piattello in cat. 1,2 o 3 o di scorta saltato caricatore o ceduto 
                                piattelli1.Append("1");
                                piattelli2.Append("0");
                                buoni++;
                                zeri++;
                                break;
                            case 161:
                                // piattello in corso di cat. F di scorta saltato caricatore o ceduto
                                piattelli1.Append("0");
                                piattelli2.Append("0");
                                zeri += 2;
                                break;
                            case 163:
                                // piattello in corso di categoria F di scorta
                                piattelli1.Append("0");
                                piattelli2.Append("1");
                                zeri++;
                                buoni++;
                                break;
                            default:
                                piattelli1.Append(" ");
                                piattelli2.Append(" ");
                                break;
                        }
                    }
                    // Exact equality means each line is handled once. Characters arriving after
                    // position 66 but before the next field byte are appended without being
                    // handled again.
                    if (riga66.Length == 66)
                    {
                        // Controlla La Riga66 Per Errori di Avvallamento (Es: Piccione non e davanti alla batteria, oppure piattelli saltati sono 
                        // troppi da indicare un cambio di batteria sulla centralina 
                        ret = await ControlloRiga66Async(elfRiga, riga66);
                        // Only a line with result 0 is stored; a rejected line is dropped.
                        if (ret == 0)
                            await ScriviRiga66(piattelli1.ToString(), piattelli2.ToString(), buoni, zeri, campoTrovato, elfRiga, riga66);

                        // The counts are reset per completed line, whether or not the line was
                        // stored.
                        piattelli1.Clear();
                        piattelli2.Clear();
                        buoni = 0;
                        zeri = 0;
                    }
                }
            }
            // Keeps the text from the field byte of the last line if that line is still waiting
            // for its row digit or has fewer than 66 characters. Example: a read ending 40
            // characters into a line keeps those 40 characters, and its plates are rebuilt when
            // the line is parsed again on the next read.
            if (verificaSeSecondoCarattereRiga == 1 || (letturaInCorso && riga66.Length < 66))
                residuoElfipa = caraSer.Substring(inizioRiga);
            DateTime orario2 = DateTime.Now;
            Console.WriteLine($"Totale Esecuzione: {ora1} - {orario2}");
        }
        /// <summary>
        /// Returns 0 to accept the line or 1 to reject it. It contains no await and runs
        /// synchronously. Rows 1, 9 and 10 are always accepted. Any exception, including a line too
        /// short for the substrings, logs the message and rejects the line.
        /// </summary>
        public async Task<int> ControlloRiga66Async(int elfRiga, string riga66)
        {
            int ret = 0;
            try
            {
                int lunghezza = riga66.Length;
                if (elfRiga > 1 && elfRiga < 8)
                {
                    string sezNomi = riga66.Substring(2, Math.Min(26, riga66.Length - 2));
                    // With a 66-character line this takes 25 characters. A line shorter than 34
                    // characters gives a negative length, so Substring throws and the catch block
                    // rejects the line.
                    string sezPiattelli = riga66.Substring(34, Math.Min(25, riga66.Length - 34));
                    string piaInt = "";
                    int ultimoSpazio = 0, primoPiattello = 0;
                    // primoPiattello stores the one-based index of the first plate symbol. Spaces
                    // and code 204 never reject the line, and a section that is all spaces is
                    // accepted.
                    for (int k = 0; k < sezPiattelli.Length; k++)
                    {
                        int v = sezPiattelli[k];
                        switch (v)
                        {
                            case 32:        // " "
                                            // spazio non dovrebbe comparire dopo un piattello, perchè l'elfipa fa                
                                            //    scorrere gli spazi a destra dei piattelli
                                if (primoPiattello == 0)
                                    ultimoSpazio++;
                                break;
                            case 204:       // Carattere Ascii 'Ì' che Elfipa mette quando rileva un errore tipo piccione
                                            // va a finire nelle batterie successive
                                piaInt = piaInt + "NF-";
                                break;
                            case 156: // cedutoNoScorta
                            case 159: // piccione vivo
                            case 160: // piccione finto
                            case 161: // F saltato o ceduto
                            case 162: // B saltato o ceduto
                            case 163: // F in corso
                                if (primoPiattello == 0)
                                    primoPiattello = k + 1;
                                break;
                            default:
                                // se ci sono caratteri diversi da quelli sopra sono errori di avvallamento
                                ret = 1;
                                try
                                {
                                    // Apri il file in modalità append (aggiungi dati alla fine del file)
                                    using (StreamWriter sw = new StreamWriter("C:/GestGare25/logelfipa.txt", true))
                                    {
                                        // Scrivi il testo nel file

                                        sw.WriteLine("Ret 1 Switch v " + v.ToString());
                                    }
                                    Console.WriteLine("Scrittura completata con successo.");
                                }
                                catch (Exception ex)
                                {
                                    // Gestisci eventuali eccezioni
                                    Console.WriteLine("Errore durante la scrittura del file: " + ex.Message);
                                }

                                break;
                        }
                    }

                    // Rejects a line with more than two leading positions before its first plate.
                    // Example: two spaces and then 159 at k=2 gives primoPiattello 3, which is
                    // rejected. One leading space gives 2, which is accepted.
                    if (primoPiattello > 2)
                    {
                        ret = 1;
                        try
                        {
                            // Apri il file in modalità append (aggiungi dati alla fine del file)
                            using (StreamWriter sw = new StreamWriter("C:/GestGare25/logelfipa.txt", true))
                            {
                                // Scrivi il testo nel file

                                sw.WriteLine("Ret 1 Primo Piatello "+ primoPiattello.ToString());
                            }
                            Console.WriteLine("Scrittura completata con successo.");
                        }
                        catch (Exception ex)
                        {
                            // Gestisci eventuali eccezioni
                            Console.WriteLine("Errore durante la scrittura del file: " + ex.Message);
                        }

                    }
                }
                // per la riga 8 lo stato della batteria deve essere F o G
                else if (elfRiga == 8)
                {
                    // Index 9 is the tenth character of the line, which is the same position that
                    // ScriviRiga66 reads as the state.
                    if (riga66.Length >= 10)
                    {
                        string cara = riga66.Substring(9, 1);
                        if (cara != "F" && cara != "G")
                        {
                            ret = 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while checking rejects the line, and the message is appended to
                // the log file.
                ret = 1;
                try
                {
                    // Apri il file in modalità append (aggiungi dati alla fine del file)
                    using (StreamWriter sw = new StreamWriter("C:/GestGare25/logelfipa.txt", true))
                    {
                        // Scrivi il testo nel file

                        sw.WriteLine("Ret 1  " + ex.Message);
                    }
                    Console.WriteLine("Scrittura completata con successo.");
                }
                catch (Exception exa)
                {
                    // Gestisci eventuali eccezioni
                    Console.WriteLine("Errore durante la scrittura del file: " + exa.Message);
                }
            }
            return ret;
        }
        /// <summary>
        /// Acts only for fields 1 to 16 and rows above 0. It first appends the raw line with the
        /// time to a per-field daily file, named from the field number, "-riga66-" and the date as
        /// yyyyMMdd. It then finds the field's active squad for today. Rows 2 to 7 update one
        /// position of that squad, and row 8 may close it and activate the next squad.
        /// </summary>
        private async Task ScriviRiga66(string piattelli1, string piattelli2, int buoni, int zeri, int campoTrovato, int elfRiga, string riga66)
        {
            DateTime ora1= DateTime.Now;
            if (campoTrovato > 0 && campoTrovato <= 16 && elfRiga > 0)
            {
                string Q = "";
                string stato = "";
                string messaggio = "";
                string pia = "";
                string singolo = "";
                string dataOdierna = DateTime.Now.ToString("yyyy-MM-dd");
                int idBatteria = 0;
                int batteria = 0;
                int idGara = 0;
                int posizione = 0;
                int campo = 0;
                int nPiattelli = 0;
                StringBuilder queryBuilder = new StringBuilder();
                string nomefile = campoTrovato.ToString()+"-riga66-" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                using (StreamWriter sw = File.AppendText("C:\\Gestgare25\\DigRecDati\\"+ nomefile))
                {
                    sw.WriteLine(riga66 + "-" + DateTime.Now.ToString("HH.mm.ss"));
                }

                DB _database = new DB(UserController.glo.connectionString);

                // Row 1 is only logged; nothing is written to the database for it.
                if (elfRiga == 1)
                {
                    string comp = riga66.Substring(4, 5);
                    return;
                }

                if (elfRiga > 1 && elfRiga <= 8)
                {
                    string query = $"SELECT * FROM BATTERIE WHERE DATA='{dataOdierna}' AND CAMPOFISICO={campoTrovato} AND FLAG_STATO=1 ORDER BY BATTERIA";
                    DataTable DT1 = await _database.EseguiSelectAsync(query);
                    // If the field has no squad with FLAG_STATO=1 today, the line changes nothing.
                    if (DT1.Rows.Count == 0)
                    {
                        return;
                    }

                    // Rows are ordered by BATTERIA, so the lowest active squad number on the field
                    // is the one updated.
                    DataRow row = DT1.Rows[0];
                    idBatteria = Convert.ToInt32(row["id"]);
                    idGara = Convert.ToInt32(row["idGara"]);
                    campo = Convert.ToInt32(row["campoFisico"]);
                    batteria = Convert.ToInt32(row["Batteria"]);
                    nPiattelli = (int.TryParse(row["NPiattelli"]?.ToString(), out int np) ? np : 25);

                    if (elfRiga >= 2 && elfRiga <= 7)
                    {
                        // Row 2 maps to position 1 and row 7 to position 6. Example: row 4 updates
                        // position 3.
                        posizione = elfRiga - 1;
                        // piattelli1 and piattelli2 are built only from '0', '1' and space, so
                        // they can be placed inside the quotes as they are.
                        queryBuilder.Append($"UPDATE BATTERIE_POSIZIONE SET PIATTELLI1='{piattelli1}', PIATTELLI2='{piattelli2}', BUONI={buoni}, ZERI={zeri} WHERE IDBATTERIA={idBatteria} AND POSIZIONE={posizione};");

                        await _database.EseguiQueryGenericaAsync(queryBuilder.ToString());
                    }
                    else if (elfRiga == 8)
                    {
                        statoElfipa = riga66.Substring(9, 1);
                        statoPrecedenteElfipa = statiPrecedentiCampo[campoTrovato] ?? "";
                        timerF = timerFCampo[campoTrovato];
                        // Both values are milliseconds since midnight.
                        int deltaT= Convert.ToInt32(DateTime.Now.TimeOfDay.TotalMilliseconds) - timerF;
                        // A squad closes only on a G line followed by an F line, with more than
                        // 15000 ms since this field's last close, timed in milliseconds of the
                        // day. Example: a close at 36,000,000 (10:00:00) blocks another G to F
                        // change until after 10:00:15.
                        if (statoElfipa == "F" && statoPrecedenteElfipa == "G" && deltaT > 15000)
                        {
                            timerF = Convert.ToInt32(DateTime.Now.TimeOfDay.TotalMilliseconds);
                            statoPrecedenteElfipa = statoElfipa;
                            // Marks the squad as closed: FLAG_STATO becomes 2 and CONSUNTIVATA
                            // becomes 1.
                            queryBuilder.Append($"UPDATE BATTERIE SET FLAG_STATO=2, CONSUNTIVATA=1 WHERE DATA='{dataOdierna}' AND ID={idBatteria};");

                            await _database.EseguiQueryGenericaAsync(queryBuilder.ToString());

                            // Aggiorna i piattelli1 Consuntivi in base al progressivo
                            string queryPosizioni = $"SELECT ID, Piattelli1, Progressivo FROM BATTERIE_POSIZIONE WHERE IDBATTERIA={idBatteria}";

                            DataTable dtP = await _database.EseguiSelectAsync(queryPosizioni);
                            foreach (DataRow dr in dtP.Rows)
                            {
                                int pro = Convert.ToInt32(dr["Progressivo"]);
                                // Only occupied positions, those with Progressivo above 0, are
                                // updated. Spaces in Piattelli1 become '0'. Example: "1 0 1"
                                // becomes "10001".
                                if (pro > 0)
                                {
                                    string piattelli1Corr = MySqlHelper.EscapeString(dr["Piattelli1"].ToString().Replace(" ", "0"));
                                    queryBuilder.Append($"UPDATE BATTERIE_POSIZIONE SET PIATTELLI1='{piattelli1Corr}' WHERE ID={dr["ID"]};");
                                }
                            }
                            // queryBuilder still holds the closing UPDATE, so this batch runs that
                            // UPDATE again, with the same values, before the position updates.
                            await _database.EseguiQueryGenericaAsync(queryBuilder.ToString());
                            // batteria now equals the closed squad's number plus 1, so the check
                            // that follows leaves it unchanged. Example: closing squad 4 activates
                            // squad 5.
                            batteria = batteria + 1;

                            if (!(batteria == Convert.ToInt32(row["Batteria"]) + 1))
                            {
                                batteria = Convert.ToInt32(row["Batteria"]) + 1;
                            }
                            queryBuilder.Clear();
                            // Activates the next squad on the same field for today. If that squad
                            // does not exist, the UPDATE matches no row.
                            queryBuilder.Append($"UPDATE BATTERIE SET FLAG_STATO=1 WHERE DATA='{dataOdierna}' AND BATTERIA={batteria} AND CAMPOFISICO={campoTrovato};");
                            await _database.EseguiQueryGenericaAsync(queryBuilder.ToString());

                            // Invia la nuova Batteria alla Centralina Elfipa
                            await InviaBatterieElfipa(idGara, batteria, campoTrovato);
                        }
                        // The previous state is updated on every row 8 line of the field, so the G
                        // must arrive on that field's row 8 line just before the F.
                        statoPrecedenteElfipa = statoElfipa;
                        // The per-field arrays keep the state and close time between lines, since
                        // statoElfipa and timerF are shared by all fields.
                        statiPrecedentiCampo[campoTrovato] = statoPrecedenteElfipa;
                        timerFCampo[campoTrovato] = timerF;
                    }
                }
                DateTime ora2 = DateTime.Now;
                Console.WriteLine(ora1.ToString()+" "+ora2.ToString());
            }

        }
        public bool InviaBatteriaVuotaElfipa(int campo)
        {
            string errore = "";
            // startElfipa replaces the shared port and restarts the timers, and its error text is
            // discarded here.
            if (!seriale.IsOpen)
                startElfipa(ref errore);
            if (seriale.IsOpen)
            {
                // This blanks rows 1 to 7 of the field. Each line is the field code, the row as
                // a digit (1 to 7, as in InviaBatterieElfipa) and 64 spaces. The method returns
                // true even when the port could not be opened.
                for (int i = 1; i <= 7; i++)
                {
                    seriale.Write(((char)campo).ToString() + i + glo.Space(64));
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the console lines for one squad on one field and writes rows 1 to 7. Position
        /// data comes from BATTERIE_POSIZIONE for today, with names looked up in ISCRIZIONI. An
        /// empty result leaves every shooter row blank. Any exception is caught, so the returned
        /// task completes normally and nothing is written after the point of failure.
        /// </summary>
        public async Task InviaBatterieElfipa(int idGara, int batteria, int campo)
        {
            string messaggio = "";
            DateTime ora1 = DateTime.Now;
            try
            {
                string serie = "";
                string testoBatteria = "";
                string testoGara = "";
                string testoSocieta = "";
                string presenze = "";
                string tiratore = "";
                string nome = "";
                string specia = "";
                string squadra = "";
                int isc = 0;
                int gara = 0;
                int posizione = 0;
                bool xBool = true;
                // These arrays are indexed by position minus 1, so positions must be 1 to 6. Any
                // other position throws, and the catch block ends the call before anything is
                // sent.
                int[] vPro = new int[6];
                int[] vPet = new int[6];
                string[] vRei = new string[6];
                string errore = "";
                string[] Stri = new string[11];
                // Every row starts as the field byte, the row number and 64 spaces, which is 66
                // characters. Index 0 of the array is never touched.
                for (int i = 1; i <= 10; i++)
                    Stri[i] = ((char)campo).ToString() + i + glo.Space(64);

                DB _database = new DB(UserController.glo.connectionString);
                string sql = "SELECT BATTERIE.SQUADRA, BATTERIE.SERIE, BATTERIE_POSIZIONE.* FROM BATTERIE, BATTERIE_POSIZIONE " +
                    "WHERE BATTERIE.IDGARA = " + idGara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA " +
                    "AND BATTERIE.BATTERIA=" + batteria + " AND BATTERIE.DATA=date(now())  AND BATTERIE.CAMPOFISICO = " + campo.ToString() + " ORDER BY POSIZIONE";
                DataTable DTB = _database.EseguiSelect(sql);
                if (DTB.Rows.Count > 0)
                {
                    serie = DTB.Rows[0]["serie"].ToString();
                    squadra = glo.RSet(DTB.Rows[0]["squadra"].ToString(), 4);
                    for (int i = 0; i < DTB.Rows.Count; i++)
                    {
                        posizione = Convert.ToInt32(DTB.Rows[i]["posizione"]);
                        vPro[posizione - 1] = Convert.ToInt32(DTB.Rows[i]["progressivo"]);
                        vRei[posizione - 1] = DTB.Rows[i]["reiscrizione"].ToString();
                        vPet[posizione - 1] = Convert.ToInt32(DTB.Rows[i]["Pettorale"]);
                    }
                }
                DTB.Dispose();
                // The header always uses the society text "PROVA", race number 0 and an empty
                // specia.
                string NomeSocieta = "PROVA";
                serie = "S. " + serie + " ";
                testoBatteria = "BAT." + glo.RSet(batteria.ToString(), 4) + " SQ." + squadra + "   " + serie + "  ";
                int lunghezza = testoBatteria.Length;
                testoGara = "GARA" + glo.RSet(gara.ToString(), 4) + " " + glo.RSet(specia, 2) + " ";
                lunghezza = testoGara.Length;
                testoSocieta = glo.RSet(NomeSocieta, 26);
                // The header is the field byte, '1', the squad text, the race text and the society
                // text. "ss" is appended to it before sending.
                Stri[1] = ((char)campo).ToString() + "1" + testoBatteria + testoGara + testoSocieta;
                lunghezza = Stri[1].Length;
                for (int i = 0; i < 6; i++)
                {
                    // The row number is i+2, so position 1 goes on row 2 and position 6 on row 7.
                    Stri[i+2] = ((char)campo).ToString()+(i+2);
                    if (vPro[i] > 0)
                    {
                        // Progressivo is numeric, and the REISCRIZIONE value is escaped before
                        // being put inside quotes.
                        sql = "SELECT * FROM ISCRIZIONI WHERE IdGara = " + idGara.ToString() + " AND PROGRESSIVO=" + vPro[i].ToString() + " AND REISCRIZIONE='" + MySqlHelper.EscapeString(vRei[i] ?? "") + "'";

                        DataTable iscritto = _database.EseguiSelect(sql);
                        if (iscritto.Rows.Count > 0)
                        {
                            nome = glo.LSet(iscritto.Rows[0]["Cognome_Nome"].ToString(), 14);
                            // Assuming RSet and LSet return exactly the widths passed (3, 14 and
                            // 2) and the category is one character, this text is 3+1+14+1+1+2+1 =
                            // 23 characters. That matches the 23 spaces used when no entry is
                            // found.
                            tiratore = glo.RSet(vPet[i].ToString(), 3) + " " + nome + " " + iscritto.Rows[0]["categoria"] + glo.RSet(iscritto.Rows[0]["qualifica"].ToString(), 2) + " ";
                            lunghezza = tiratore.Length;
                        }
                        else
                        {
                            tiratore = glo.Space(23);
                        }
                        // With a 23-character player text, the line is 2+4+23+3+34 = 66
                        // characters.
                        Stri[i + 2] = Stri[i+2] + "    " + tiratore + "  0" + glo.Space(34);
                        lunghezza = Stri[i + 2].Length;
                        // presenze gets one character per position, '1' for occupied and '0' for
                        // empty, six characters in total.
                        presenze += "1";
                    }
                    else
                    {
                        presenze += "0";
                        Stri[i + 2] = Stri[i + 2] + glo.Space(64);
                    }
                }
                // 1+1+7+6+51 = 66 characters.
                Stri[8]= ((char)campo).ToString()+"8FFFFFFF" + presenze + glo.Space(51);
                errore = "";
                Stri[1] = Stri[1]+"ss";
                if (!seriale.IsOpen)
                    startElfipa(ref errore);
                
                if (seriale.IsOpen)
                {
                    // Only rows 1 to 7 are written.
                    for (int i = 1; i <= 7; i++)
                    {
                        seriale.Write(Stri[i]);
                    }
                }

                messaggio = errore;
            }
            catch(Exception exa)
            {
                messaggio = "Errore invia batterie: " + exa.Message.ToString();
            }
            DateTime ora2 = DateTime.Now;
        }
        /// <summary>
        /// Builds and writes the same lines as InviaBatterieElfipa, but synchronously and without
        /// returning a Task. Exceptions are caught in the same way.
        /// </summary>
        public void InviaBatterieElfipaNoAsync(int idGara, int batteria, int campo)
        {
            string messaggio = "";
            DateTime ora1 = DateTime.Now;
            try
            {
                string serie = "";
                string testoBatteria = "";
                string testoGara = "";
                string testoSocieta = "";
                string presenze = "";
                string tiratore = "";
                string nome = "";
                string specia = "";
                string squadra = "";
                int isc = 0;
                int gara = 0;
                int posizione = 0;
                bool xBool = true;
                int[] vPro = new int[6];
                int[] vPet = new int[6];
                string[] vRei = new string[6];
                string errore = "";
                string[] Stri = new string[11];
                for (int i = 1; i <= 10; i++)
                    Stri[i] = ((char)campo).ToString() + i + glo.Space(64);

                // A local DB instance is used here, and it hides the _database field.
                DB _database = new DB(UserController.glo.connectionString);
                string sql = "SELECT BATTERIE.SQUADRA, BATTERIE.SERIE, BATTERIE_POSIZIONE.* FROM BATTERIE, BATTERIE_POSIZIONE " +
                    "WHERE BATTERIE.IDGARA = " + idGara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA " +
                    "AND BATTERIE.BATTERIA=" + batteria + " AND BATTERIE.DATA=date(now())  AND BATTERIE.CAMPOFISICO = " + campo.ToString() + " ORDER BY POSIZIONE";
                DataTable DTB = _database.EseguiSelect(sql);
                if (DTB.Rows.Count > 0)
                {
                    serie = DTB.Rows[0]["serie"].ToString();
                    squadra = glo.RSet(DTB.Rows[0]["squadra"].ToString(), 4);
                    for (int i = 0; i < DTB.Rows.Count; i++)
                    {
                        posizione = Convert.ToInt32(DTB.Rows[i]["posizione"]);
                        vPro[posizione - 1] = Convert.ToInt32(DTB.Rows[i]["progressivo"]);
                        vRei[posizione - 1] = DTB.Rows[i]["reiscrizione"].ToString();
                        vPet[posizione - 1] = Convert.ToInt32(DTB.Rows[i]["Pettorale"]);
                    }
                }
                DTB.Dispose();
                string NomeSocieta = "PROVA";
                serie = "S. " + serie + " ";
                testoBatteria = "BAT." + glo.RSet(batteria.ToString(), 4) + " SQ." + squadra + "   " + serie + "  ";
                int lunghezza = testoBatteria.Length;
                testoGara = "GARA" + glo.RSet(gara.ToString(), 4) + " " + glo.RSet(specia, 2) + " ";
                lunghezza = testoGara.Length;
                testoSocieta = glo.RSet(NomeSocieta, 26);
                Stri[1] = ((char)campo).ToString() + "1" + testoBatteria + testoGara + testoSocieta;
                lunghezza = Stri[1].Length;
                for (int i = 0; i < 6; i++)
                {
                    // As in the async version, position p is placed on row p+1.
                    Stri[i + 2] = ((char)campo).ToString() + (i + 2);
                    if (vPro[i] > 0)
                    {
                        sql = "SELECT * FROM ISCRIZIONI WHERE IdGara = " + idGara.ToString() + " AND PROGRESSIVO=" + vPro[i].ToString() + " AND REISCRIZIONE='" + MySqlHelper.EscapeString(vRei[i] ?? "") + "'";

                        DataTable iscritto = _database.EseguiSelect(sql);
                        if (iscritto.Rows.Count > 0)
                        {
                            nome = glo.LSet(iscritto.Rows[0]["Cognome_Nome"].ToString(), 14);
                            tiratore = glo.RSet(vPet[i].ToString(), 3) + " " + nome + " " + iscritto.Rows[0]["categoria"] + glo.RSet(iscritto.Rows[0]["qualifica"].ToString(), 2) + " ";
                            lunghezza = tiratore.Length;
                        }
                        else
                        {
                            tiratore = glo.Space(23);
                        }
                        Stri[i + 2] = Stri[i + 2] + "    " + tiratore + "  0" + glo.Space(34);
                        lunghezza = Stri[i + 2].Length;
                        presenze += "1";
                    }
                    else
                    {
                        presenze += "0";
                        Stri[i + 2] = Stri[i + 2] + glo.Space(64);
                    }
                }
                Stri[8] = ((char)campo).ToString() + "8FFFFFFF" + presenze + glo.Space(51);
                errore = "";
                Stri[1] = Stri[1] + "ss";
                // Opening the port through startElfipa also restarts the timers.
                if (!seriale.IsOpen)
                    startElfipa(ref errore);

                if (seriale.IsOpen)
                {
                    for (int i = 1; i <= 7; i++)
                    {
                        seriale.Write(Stri[i]);
                    }
                }
                messaggio = errore;
            }
            catch (Exception exa)
            {
                messaggio = "Errore invia batterie: " + exa.Message.ToString();
            }
             DateTime ora2 = DateTime.Now;
        }
        /// <summary>
        /// Returns false if any exception is thrown, with the message in messaggio, and true
        /// otherwise. Unlike the two methods above, it filters on BATTERIE.CAMPO. It places
        /// shooters by result order (row i+2) rather than by the POSIZIONE value, and it builds row
        /// 8 only when rows were found.
        /// </summary>
        public bool _old_InviaBatterieElfipa(int idGara, int batteria, int campo, ref string messaggio)
        {
            try
            {
                string serie = "";
                string testoBatteria = "";
                string testoGara = "";
                string testoSocieta = "";
                string presenze = "";
                string tiratore = "";
                string nome = "";
                string specia = "";
                int isc = 0;
                int gara = 0;
                bool xBool = true;
                messaggio = "";
                string[] Stri = new string[11];
                // Every row starts as the field byte, the row number and 64 spaces.
                for (int i = 1; i <= 10; i++)
                    Stri[i] = ((char)campo).ToString() + i + glo.Space(64);
                
                DB _database = new DB(UserController.glo.connectionString);
                string sql = "SELECT BATTERIE.SQUADRA, BATTERIE.SERIE, BATTERIE_POSIZIONE.* FROM BATTERIE, BATTERIE_POSIZIONE " +
                    "WHERE BATTERIE.IDGARA = " + idGara.ToString() + " AND BATTERIE.ID=BATTERIE_POSIZIONE.IDBATTERIA " +
                    "AND BATTERIE.BATTERIA=" + batteria + " AND BATTERIE.DATA=date(now())  AND BATTERIE.CAMPO = " + campo.ToString() + " ORDER BY POSIZIONE";
                DataTable DT = _database.EseguiSelect(sql);
                if (DT.Rows.Count > 0)
                {
                    string NomeSocieta = "PROVA";
                    serie = "S. " + DT.Rows[0]["serie"].ToString() + " ";
                    testoBatteria = "BAT." + glo.RSet(batteria.ToString(), 4) + " SQ." + glo.RSet(DT.Rows[0]["squadra"].ToString(), 4) + "   " + serie + "  ";
                    int lunghezza = testoBatteria.Length;
                    testoGara = "GARA" + glo.RSet(gara.ToString(), 4) + " " + glo.RSet(specia, 2) + " ";
                    lunghezza = testoGara.Length;
                    testoSocieta = glo.RSet(NomeSocieta, 26);
                    Stri[1] = ((char)campo).ToString() + "1" + testoBatteria + testoGara + testoSocieta;
                    lunghezza = Stri[1].Length;
                    // More than nine result rows would index past the array. That throws, and the
                    // method returns false.
                    for (int i = 0; i < DT.Rows.Count; i++)
                    {
                        int pro = 0;
                        // A progressivo that is not numeric parses as 0, and the slot is sent
                        // blank.
                        xBool = Int32.TryParse(DT.Rows[i]["progressivo"].ToString(), out pro);
                        Stri[i + 2] = ((char)campo).ToString() + (i + 2);
                        if (pro > 0)
                        {
                            sql = "SELECT * FROM ISCRIZIONI WHERE IdGara = " + idGara.ToString() + " AND PROGRESSIVO=" + DT.Rows[i]["Progressivo"]?.ToString() + " AND REISCRIZIONE='" + MySqlHelper.EscapeString(DT.Rows[i]["Reiscrizione"]?.ToString() ?? "") + "'";
                            DataTable iscritto = _database.EseguiSelect(sql);
                            if (iscritto.Rows.Count > 0)
                            {
                                nome = glo.LSet(iscritto.Rows[0]["Cognome_Nome"].ToString(), 14);
                                tiratore = glo.RSet(DT.Rows[i]["pettorale"].ToString(), 3) + " " + nome + " " + iscritto.Rows[0]["categoria"] + glo.RSet(iscritto.Rows[0]["qualifica"].ToString(), 2) + " ";
                                lunghezza = tiratore.Length;
                            }
                            else
                            {
                                tiratore = glo.Space(23);
                            }
                            Stri[i + 2] = Stri[i + 2] + "    " + tiratore + "  0" + glo.Space(34);
                            lunghezza = Stri[i + 2].Length;
                            presenze += "1";
                        }
                        else
                        {
                            presenze += "0";
                            Stri[i + 2] = Stri[i + 2] + glo.Space(64);
                        }
                    }
                    Stri[8] = ((char)campo).ToString() + "8FFFFFFF" + presenze + glo.Space(51);
                }
                DT.Dispose();
                string errore = "";
                // "ss" is appended to the header even when no squad rows were found.
                Stri[1] = Stri[1] + "ss";
                if (!seriale.IsOpen)
                    startElfipa(ref errore);
                if (seriale.IsOpen)
                {
                    for (int i = 1; i <= 7; i++)
                    {
                        int len = Stri[i].Length;
                        seriale.Write(Stri[i]);
                    }
                }
                messaggio = errore;
            }
            catch(Exception exa)
            {
                messaggio = "Errore invia batterie: "+exa.Message.ToString();
                return false;
            }
            return true;
        }


        /// <summary>
        /// Static, so every instance shares one port, and startElfipa disposes and replaces it for
        /// all of them.
        /// </summary>
        private static SerialPort seriale = new SerialPort();

        /// <summary>
        /// Indexed by field code 1 to 16. A value of 0 means the field has not been heard in the
        /// last ten ticks of the ten-second timer. Values 1 to 10 count those ticks since the field
        /// was last heard, plus one.
        /// </summary>
        private static int[] campiCentralina = new int[17];
    }
}
