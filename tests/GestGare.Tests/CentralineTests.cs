/*
 * Runs the controller's two scoring-unit drivers end to end against the local MySQL data:
 * CentralinaElfipa over a serial line, and Multipull through the ep0001 database. GaraDiOggi seeds
 * a competition dated today with two shooters and one squad per series. It also gives row lookups,
 * a polling wait, and one background thread running a WPF dispatcher loop; every driver is
 * created, started and stopped on that thread so its DispatcherTimers fire. Each test seeds its
 * own Gara number and field, starts a driver and plays the unit's side. It writes lines through a
 * socat pty pair or rows into ep0001.RISULTATI, then polls the database or the received text until
 * the expected state shows up, stopping the driver in finally.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using GestGareC_Controller;
using Xunit;

namespace GestGare.Tests
{
    // Competition of today (current year, Gara 9501+) with squads and shooters, for the live service and the drivers.
    static class GaraDiOggi
    {
        /// <summary>
        /// Every seeded row uses the current year, and Crea deletes the gara's rows of this year
        /// first, so reruns replace earlier data instead of piling up.
        /// </summary>
        public static readonly int Anno = DateTime.Now.Year;
        /// <summary>
        /// Used both as Data_Inizio/Data_Fine and as each battery's date, so the squads are
        /// scheduled for today.
        /// </summary>
        public static readonly string Oggi = DateTime.Now.ToString("yyyy-MM-dd");

        // programma + two shooters (Progressivo 1, 2; squad "SQ<gara>", category EC) + squads on field campo:
        // one per series, Batteria = batteria + series - 1, the first with flag_stato 1. Returns the programma id.
        public static int Crea(int gara, int campo, int batteria, int serie, string codiceSocieta = "")
        {
            // Positions are found through the IDs of this gara's batteries, so they must go before
            // the batterie rows; otherwise the subquery finds nothing and the old positions stay
            // behind.
            Db.Sql("delete from batterie_posizione where idBatteria in (select ID from batterie where Anno = @p0 and Gara = @p1)", Anno, gara);
            // Clearing every table that holds rows of this gara makes Crea rerunnable for the same
            // number.
            foreach (var tabella in new[] { "batterie", "iscrizioni", "gruppi", "premi", "programma" })
                Db.Sql("delete from " + tabella + " where Anno = @p0 and Gara = @p1", Anno, gara);
            // One field, 50 individual targets at 25 per series, starting and ending today; the
            // same date is bound twice through @p4.
            Db.Sql("insert into programma (Anno, Gara, Denominazione1, Specialita, Codice_Societa, Data_Inizio, Data_Fine, Annullata, Gara_Scorrere, Tipo_Competizione, Piattelli_Ind, PiattelliSerie, N_Campi, SequenzaCampiClass, OrariOnLine) values "
                + "(@p0, @p1, @p2, 'FO', @p3, @p4, @p4, 0, 'N', 'N', 50, 25, 1, 0, 1)", Anno, gara, "GARA " + gara, codiceSocieta, Oggi);
            int id = Convert.ToInt32(Db.Valore("select id from programma where Anno = @p0 and Gara = @p1", Anno, gara));
            // Progressivo, BibNumber and the Tessera suffix all come from p, so shooter 1 is
            // "TIRATORE 1" with bib 1.
            for (int p = 1; p <= 2; p++)
                Db.Sql("insert into iscrizioni (IdGara, Anno, Gara, Progressivo, Reiscrizione, Cognome_Nome, Tessera, Categoria, Qualifica, Squadra, Cat_Squadra, Nazione, BibNumber) values "
                    + "(@p0, @p1, @p2, @p3, 0, @p4, @p5, 'EC', 'M', @p6, 'A', 'ITA', @p3)", id, Anno, gara, p, "TIRATORE " + p, "T" + p, "SQ" + gara);
            for (int s = 1; s <= serie; s++)
            {
                // Example: batteria 901 with serie 2 gives battery 901 with series "1" and
                // flag_stato 1, and battery 902 with series "2" and flag_stato 0, so only the
                // first squad starts open.
                Db.Sql("insert into batterie (idgara, Anno, Gara, giorno, Campo, CampoFisico, Batteria, Squadra, Serie, orario, data, matpom, flag_stato, consuntivata, Stato) values "
                    + "(@p0, @p1, @p2, 1, @p3, @p3, @p4, 1, @p5, '09:00', @p6, 'M', @p7, 0, 1)", id, Anno, gara, campo, batteria + s - 1, s.ToString(), Oggi, s == 1 ? 1 : 0);
                // This gara's rows were deleted above and IDs grow on insert, so the highest ID is
                // the battery just inserted.
                string idb = Db.Valore("select max(ID) from batterie where Anno = @p0 and Gara = @p1", Anno, gara);
                // Two positions per battery, with Posizione, Progressivo and pettorale all equal
                // to p, empty target strings and zero counts for the drivers to fill.
                for (int p = 1; p <= 2; p++)
                    Db.Sql("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, Piattelli1, Piattelli2, buoni, zeri) values "
                        + "(@p0, @p1, @p1, 0, @p1, '', '', 0, 0)", idb, p);
            }
            return id;
        }

        /// <summary>
        /// Rows[0] throws when nothing matches, so these lookups suit only seeded data.
        /// </summary>
        public static DataRow Posizione(int gara, int batteria, int posizione) =>
            Db.Query("select p.* from batterie_posizione p join batterie b on b.ID = p.idBatteria where b.Anno = @p0 and b.Gara = @p1"
                + " and b.Batteria = @p2 and p.Posizione = @p3", Anno, gara, batteria, posizione).Rows[0];

        public static DataRow Batteria(int gara, int batteria) =>
            Db.Query("select * from batterie where Anno = @p0 and Gara = @p1 and Batteria = @p2", Anno, gara, batteria).Rows[0];

        /// <summary>
        /// Polls every 200 ms until the condition holds, failing the test with cosa in the message
        /// once secondi have elapsed.
        /// </summary>
        public static void Attendi(Func<bool> condizione, int secondi, string cosa)
        {
            var sw = Stopwatch.StartNew();
            while (!condizione())
            {
                // The deadline is checked before each sleep, so a condition already true on the
                // first call never consults the clock.
                Assert.True(sw.Elapsed.TotalSeconds < secondi, "non avvenuto in " + secondi + " s: " + cosa);
                Thread.Sleep(200);
            }
        }

        // The drivers run their DispatcherTimers on a thread with a dispatcher loop, as in the main program
        // (one loop per process: Mono's Dispatcher.Run runs one frame at a time).
        static readonly Lazy<Dispatcher> dispatcher = new Lazy<Dispatcher>(() =>
        {
            // The new thread publishes its own dispatcher, signals, then enters Run; WaitOne makes
            // sure delThread is set before Lazy returns it. IsBackground lets the test process
            // exit while the loop runs.
            Dispatcher delThread = null;
            var pronto = new ManualResetEvent(false);
            new Thread(() => { delThread = Dispatcher.CurrentDispatcher; pronto.Set(); Dispatcher.Run(); }) { IsBackground = true }.Start();
            pronto.WaitOne();
            return delThread;
        });

        public static void SuDispatcher(Action azione)
        {
            var fatto = new ManualResetEvent(false);
            // The finally sets the event even if azione throws, and the caller blocks up to 10 s
            // for it, so every action runs synchronously from the test's view.
            dispatcher.Value.BeginInvoke(DispatcherPriority.Normal, new Action(() => { try { azione(); } finally { fatto.Set(); } }));
            Assert.True(fatto.WaitOne(10000), "dispatcher");
        }

        public static void Impostazioni(string colonne, params object[] valori)
        {
            // The update below has no where clause, so it needs at least one row to act on; it
            // then sets the given columns on every settings row.
            if (Db.Valore("select count(*) from impostazioni_interfacce") == "0")
                Db.Sql("insert into impostazioni_interfacce (TOTALECAMPI) values (0)");
            Db.Sql("update impostazioni_interfacce set " + colonne, valori);
        }
    }

    // Scoring-unit drivers of the controller against their stand-ins; Gara 9511+ of the current year.
    public class CentralineTests
    {
        /// <summary>
        /// Each test seeds its squads on its own field, so squads and unit rows of different tests
        /// don't mix.
        /// </summary>
        const int Campo = 14;
        const int Campo2 = 15;
        const int Campo3 = 16;
        const int CampoEP = 13;
        const int CampoVuoto = 11;

        // --- Elfipa: serial line on a pty pair (socat), the test plays the unit on the other end ---

        static string L66(int campo, int riga, string piattelli) =>
            ((char)campo).ToString() + (char)('0' + riga) + new string(' ', 32) + piattelli.PadRight(32);

        /// <summary>
        /// A simulated unit: socat links two ptys, the driver opens Porta and the test opens the
        /// dev end at 19200 baud, 8N1. ISO-8859-1 maps each char from 0 to 255 to one byte, so
        /// target chars above 0x7F go out as single bytes.
        /// </summary>
        sealed class Unita : IDisposable
        {
            readonly Process socat;
            public readonly string Porta;
            public readonly SerialPort Dev;
            public readonly StringBuilder Ricevuto = new StringBuilder();

            public Unita()
            {
                // A fresh temp folder per unit keeps the link names of different units apart.
                string dir = Path.Combine(Path.GetTempPath(), "elfipa" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                Porta = Path.Combine(dir, "ctl");
                socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Porta + " pty,raw,echo=0,link=" + dir + "/dev") { UseShellExecute = false });
                // socat creates the links after it starts, so the port is opened only once both
                // exist.
                GaraDiOggi.Attendi(() => File.Exists(dir + "/dev") && File.Exists(Porta), 10, "socat");
                Dev = new SerialPort(dir + "/dev", 19200, Parity.None, 8, StopBits.One) { Encoding = Encoding.GetEncoding("ISO-8859-1") };
                Dev.Open();
            }

            public void Scrivi(string riga)
            {
                Dev.Write(riga);
                // The pause gives the driver time to read and handle each write before the next
                // arrives; test Elfipa_registra_una_riga_arrivata_in_due_letture relies on it to
                // split a line across reads.
                Thread.Sleep(400);
            }

            public bool Contiene(string testo)
            {
                // Received text accumulates for the unit's lifetime, so a match can span reads and
                // can also hit text that arrived earlier.
                Ricevuto.Append(Dev.ReadExisting());
                return Ricevuto.ToString().Contains(testo);
            }

            public void Dispose()
            {
                Dev.Close();
                socat.Kill();
            }
        }

        // the driver's timers belong to the thread that makes it: made on the dispatcher thread, as on the UI thread
        static CentralinaElfipa AvviaElfipa(Unita unita)
        {
            CentralinaElfipa el = null;
            Directory.CreateDirectory("C:/Gestgare25/DigRecDati");
            // The driver's port is the socat link; the poll frequency and battery count are set
            // here before start because the driver reads them from impostazioni_interfacce.
            GaraDiOggi.Impostazioni("ELFIPAPORTASERIALE = @p0, ELFIPAFREQUENZA = 100, ELFIPABATTERIE = 1", unita.Porta);
            // errore starts non-empty, so the assertion below passes only if startElfipa writes to
            // it.
            string errore = "x";
            // Creation and start happen in one dispatcher call, so the driver's timers belong to
            // the dispatcher thread.
            GaraDiOggi.SuDispatcher(() => { el = new CentralinaElfipa(); el.startElfipa(ref errore); });
            Assert.Equal("", errore);
            return el;
        }

        static void FermaElfipa(CentralinaElfipa el)
        {
            bool attiva = true;
            GaraDiOggi.SuDispatcher(() => el.stopElfipa(ref attiva));
        }

        [Fact]
        public void Elfipa_invia_la_squadra_e_registra_le_righe_valide()
        {
            // Gara 9511 on field 14 with battery 901 open and 902 waiting.
            GaraDiOggi.Crea(9511, Campo, 901, 2);
            using (var unita = new Unita())
            {
                var el = AvviaElfipa(unita);
                try
                {
                    // The driver is expected to send the open squad's header on row 1 and the
                    // first shooter on row 2 without being asked.
                    GaraDiOggi.Attendi(() => unita.Contiene("\u000e1BAT. 901 SQ.   1   S. 1"), 10, "squadra inviata");
                    GaraDiOggi.Attendi(() => unita.Contiene("\u000e2      1 TIRATORE 1"), 5, "tiratori inviati");

                    // L66 builds a 66-char line: field char, row digit, 32 spaces, then the
                    // targets padded to 32. Row 2 carries position 1's targets; row 3 holds a char
                    // that ControlloRiga66Async rejects (see its test).
                    unita.Scrivi(L66(Campo, 2, "\u009f\u00a0\u009c"));
                    unita.Scrivi(L66(Campo, 3, "\u009fA"));
                    // Waits for buoni to reach 3 before reading the other columns, so they are
                    // read after the driver's update.
                    GaraDiOggi.Attendi(() => GaraDiOggi.Posizione(9511, 901, 1)["buoni"].ToString() == "3", 5, "riga 2 registrata");
                    var posizione1 = GaraDiOggi.Posizione(9511, 901, 1);
                    Assert.Equal(("101", "  1", 1), (posizione1["Piattelli1"].ToString().TrimEnd(), posizione1["Piattelli2"].ToString().TrimEnd(), Convert.ToInt32(posizione1["zeri"])));
                    // Gives row 3 time to be handled; position 2 still at 0 buoni shows the
                    // malformed line was dropped.
                    Thread.Sleep(500);
                    Assert.Equal("0", GaraDiOggi.Posizione(9511, 901, 2)["buoni"].ToString());
                }
                finally { FermaElfipa(el); }
            }
        }

        [Fact]
        public void Elfipa_chiude_la_squadra_solo_su_G_poi_F_e_invia_la_successiva()
        {
            // Gara 9512 on field 15: battery 911 open, 912 to be opened when 911 closes.
            GaraDiOggi.Crea(9512, Campo2, 911, 2);
            using (var unita = new Unita())
            {
                var el = AvviaElfipa(unita);
                try
                {
                    unita.Scrivi(L66(Campo2, 2, "\u009f\u009f"));
                    // A row-8 line: field char plus "8FFFFFFFF" padded to 65, 66 chars in all. On
                    // its own it must not close the squad.
                    unita.Scrivi(((char)Campo2) + "8FFFFFFFF".PadRight(65));
                    Thread.Sleep(500);
                    Assert.Equal("1", GaraDiOggi.Batteria(9512, 911)["flag_stato"].ToString());

                    // The same row 8 ending in G, followed by the F form, is what closes the
                    // squad.
                    unita.Scrivi(((char)Campo2) + "8FFFFFFFG".PadRight(65));
                    unita.Scrivi(((char)Campo2) + "8FFFFFFFF".PadRight(65));
                    GaraDiOggi.Attendi(() => GaraDiOggi.Batteria(9512, 911)["flag_stato"].ToString() == "2", 5, "squadra chiusa");
                    Assert.Equal("1", GaraDiOggi.Batteria(9512, 911)["consuntivata"].ToString());
                    // Piattelli1 holds the whole 25-target series: the two targets of row 2, then
                    // zeros for the rest once the squad is closed.
                    Assert.Equal("11" + new string('0', 23), GaraDiOggi.Posizione(9512, 911, 1)["Piattelli1"].ToString());
                    // Closing 911 opens the next battery of the field and sends its header to the
                    // unit.
                    Assert.Equal("1", GaraDiOggi.Batteria(9512, 912)["flag_stato"].ToString());
                    GaraDiOggi.Attendi(() => unita.Contiene("\u000f1BAT. 912"), 5, "squadra successiva inviata");
                }
                finally { FermaElfipa(el); }
            }
        }

        [Fact]
        public void Elfipa_registra_una_riga_arrivata_in_due_letture()
        {
            // One series only: battery 921 on field 16.
            GaraDiOggi.Crea(9515, Campo3, 921, 1);
            using (var unita = new Unita())
            {
                var el = AvviaElfipa(unita);
                try
                {
                    string riga = L66(Campo3, 2, "\u009f\u009f");
                    // The line is split at char 40 into two writes 400 ms apart, so the driver
                    // must join the parts before checking the line.
                    unita.Scrivi(riga.Substring(0, 40));
                    unita.Scrivi(riga.Substring(40));
                    GaraDiOggi.Attendi(() => GaraDiOggi.Posizione(9515, 921, 1)["buoni"].ToString() == "2", 5, "riga divisa registrata");
                }
                finally { FermaElfipa(el); }
            }
        }

        [Fact]
        public void Elfipa_svuota_le_righe_del_campo_con_il_numero_di_riga_in_cifra()
        {
            // No competition is seeded; field 11 is only blanked.
            using (var unita = new Unita())
            {
                var el = AvviaElfipa(unita);
                try
                {
                    bool inviata = false;
                    // Runs on the dispatcher thread like every other call into a started driver.
                    GaraDiOggi.SuDispatcher(() => inviata = el.InviaBatteriaVuotaElfipa(CampoVuoto));
                    Assert.True(inviata);
                    for (int riga = 1; riga <= 7; riga++)
                    {
                        // A blank row is the field char, the row digit and 64 spaces; rows 1 to 7
                        // are each expected.
                        string vuota = ((char)CampoVuoto).ToString() + (char)('0' + riga) + new string(' ', 64);
                        GaraDiOggi.Attendi(() => unita.Contiene(vuota), 5, "riga " + riga + " svuotata");
                    }
                }
                finally { FermaElfipa(el); }
            }
        }

        [Fact]
        public void Elfipa_controllo_riga_rifiuta_righe_malformate()
        {
            // No start is needed for a direct check. By these cases, 0 goes with lines shaped like
            // those the other tests get registered (row 2 targets, and the row 8 closing form
            // ending in G), and 1 with lines holding a foreign char, two leading blanks, a 20-char
            // truncation or a row 8 ending in X.
            var el = new CentralinaElfipa();
            Assert.Equal(0, el.ControlloRiga66Async(2, L66(Campo, 2, "\u009f\u00a0\u009c\u00a1\u00a2\u00a3")).Result);
            Assert.Equal(0, el.ControlloRiga66Async(2, L66(Campo, 2, " \u009f")).Result);
            Assert.Equal(1, el.ControlloRiga66Async(2, L66(Campo, 2, "\u009fX")).Result);
            Assert.Equal(1, el.ControlloRiga66Async(2, L66(Campo, 2, "  \u009f")).Result);
            Assert.Equal(1, el.ControlloRiga66Async(3, L66(Campo, 3, "").Substring(0, 20)).Result);
            Assert.Equal(0, el.ControlloRiga66Async(8, ((char)Campo) + "8FFFFFFFG".PadRight(65)).Result);
            Assert.Equal(1, el.ControlloRiga66Async(8, ((char)Campo) + "8FFFFFFFX".PadRight(65)).Result);
        }

        // --- Multipull: the EP unit's database ep0001 on this server (ServerEP), the test plays the unit ---

        static void AvviaEP(Multipull mp)
        {
            // The EP unit's database is on this server, polled every 200 ms; field 13's NOMI and
            // RISULTATI rows are removed so each test starts with an empty unit.
            GaraDiOggi.Impostazioni("SERVEREP = '127.0.0.1', MULTIPULLFREQUENZA = 200");
            Db.Sql("delete from ep0001.NOMI where N_CAMPO = @p0", CampoEP);
            Db.Sql("delete from ep0001.RISULTATI where N_CAMPO = @p0", CampoEP);
            string errore = "";
            GaraDiOggi.SuDispatcher(() => mp.startMultipull(ref errore));
            Assert.Equal("", errore);
        }

        static void FermaEP(Multipull mp)
        {
            bool attiva = true;
            GaraDiOggi.SuDispatcher(() => mp.stopMultipull(ref attiva));
        }

        /// <summary>
        /// replace into upserts by the table's key, so a later call for the same position
        /// overwrites its targets; Pettorale is the position number.
        /// </summary>
        static void Risultato(int gara, int batteria, int posizione, string piattelli) =>
            Db.Sql("replace into ep0001.RISULTATI (N_CAMPO, BATTERIA, POSIZIONE, GARA, GIORNO, SERIE, Pettorale, Piattelli, FLAG) values "
                + "(@p0, @p1, @p2, @p3, 1, '1', @p2, @p4, '1')", CampoEP, batteria, posizione, gara, piattelli);

        [Fact]
        public void Multipull_invia_squadre_e_progressivi_a_NOMI()
        {
            // Gara 9513 on field 13: batteries 801 and 802, series 1 and 2.
            int id = GaraDiOggi.Crea(9513, CampoEP, 801, 2);
            // buoni = 20 + Posizione + (Batteria - 801): battery 801 gets 21 and 22, battery 802
            // gets 22 and 23.
            Db.Sql("update batterie_posizione p join batterie b on b.ID = p.idBatteria set p.buoni = 20 + p.Posizione + b.Batteria - 801 where b.Anno = @p0 and b.Gara = 9513", GaraDiOggi.Anno);
            var mp = new Multipull();
            AvviaEP(mp);
            try
            {
                string msg = "";
                // Sends every squad of field 13 for this programma to NOMI, one row per battery.
                Assert.True(mp.inviaBatterieMultipull(id, CampoEP, 0, ref msg));
                Assert.Equal("", msg);
                var nomi = Db.Query("select * from ep0001.NOMI where N_CAMPO = @p0 order by BATTERIA", CampoEP);
                Assert.Equal(2, nomi.Rows.Count);
                Assert.Equal(("TIRATORE 1", "2", "EC", "1", "25", "2"), (nomi.Rows[0]["NOME1"].ToString(), nomi.Rows[0]["PETTORALE2"].ToString(), nomi.Rows[0]["NAZ1"].ToString(), nomi.Rows[0]["FLAG"].ToString(), nomi.Rows[0]["N_PIATTELLI"].ToString(), nomi.Rows[1]["SERIE"].ToString()));

                // After this call, battery 802's QUA1/QUA2 hold totals across both series: 21 + 22
                // = 43 for position 1 and 22 + 23 = 45 for position 2.
                Assert.True(mp.inviaRisultatoMultipull(id, 9513, 1, 1, "2", ref msg));
                var totali = Db.Query("select QUA1, QUA2 from ep0001.NOMI where N_CAMPO = @p0 and BATTERIA = 802", CampoEP).Rows[0];
                Assert.Equal(("43", "45"), (totali[0].ToString(), totali[1].ToString()));
            }
            finally { FermaEP(mp); }
        }

        [Fact]
        public void Multipull_legge_RISULTATI_e_chiude_la_squadra_completa()
        {
            // Gara 9514 on field 13: battery 811 open, 812 waiting.
            GaraDiOggi.Crea(9514, CampoEP, 811, 2);
            var mp = new Multipull();
            AvviaEP(mp);
            try
            {
                // Going by the assertions below, the driver stores the 2s as blanks in Piattelli1
                // and counts only the 1s in buoni: "1101" gives 3 buoni and 1 zero.
                Risultato(9514, 811, 1, "1101" + new string('2', 21));
                Risultato(9514, 811, 2, "0" + new string('2', 24));
                GaraDiOggi.Attendi(() => GaraDiOggi.Posizione(9514, 811, 1)["buoni"].ToString() == "3", 5, "risultato letto");
                var posizione1 = GaraDiOggi.Posizione(9514, 811, 1);
                Assert.Equal(("1101" + new string(' ', 21), "1"), (posizione1["Piattelli1"].ToString(), posizione1["zeri"].ToString()));

                // one position still shooting: the squad stays open past the closing wait
                Risultato(9514, 811, 1, new string('1', 24) + "0");
                // Nine seconds outlast the driver's closing wait, and position 2 still has unshot
                // targets, so the squad must stay open.
                Thread.Sleep(9000);
                Assert.Equal("1", GaraDiOggi.Batteria(9514, 811)["flag_stato"].ToString());

                // Position 2 now has all 25 targets, so both positions are complete and the squad
                // can close.
                Risultato(9514, 811, 2, new string('0', 25));
                // the driver resets the unit's rows (FLAG 0) last, after closing the squad and opening the next
                GaraDiOggi.Attendi(() => Db.Valore("select count(*) from ep0001.RISULTATI where N_CAMPO = @p0 and FLAG = '0'", CampoEP) == "2", 20, "squadra chiusa");
                Assert.Equal("2", GaraDiOggi.Batteria(9514, 811)["flag_stato"].ToString());
                Assert.Equal("1", GaraDiOggi.Batteria(9514, 811)["consuntivata"].ToString());
                Assert.Equal("1", GaraDiOggi.Batteria(9514, 812)["flag_stato"].ToString());
                // buoni is recomputed from the last row: 24 ones give 24.
                Assert.Equal("24", GaraDiOggi.Posizione(9514, 811, 1)["buoni"].ToString());
            }
            finally { FermaEP(mp); }
        }
    }
}
