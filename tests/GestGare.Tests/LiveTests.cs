/*
 * Drives the Service1 service through reflection. One shared instance is started once through its
 * non-public OnStart, and its three System.Timers timers are then disabled. Each test then calls
 * one elapsed handler directly and reads back what that handler wrote to the live server's
 * database. Before starting the service, Servizio makes sure a club code is in the local settings
 * and loads the schema script into a remote database named after that code. Gara then builds a
 * local competition whose two squads are in different states, so the rows each handler transfers
 * show its copying rules.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using GestGare25Live;
using MySql.Data.MySqlClient;
using Xunit;

namespace GestGare.Tests
{
    // Live service: Service1 started as OnStart starts it, each timer's handler run once, against the local
    // database and the live server's stand-in (live-server.example, README "Live service and scoring-unit drivers");
    // Gara 9501+ of the current year.
    public class LiveTests
    {
        const int Campo = 12;
        static readonly object avvio = new object();
        /// <summary>
        /// Shared across the tests and never reset, so later tests reuse the started service and
        /// its connection string.
        /// </summary>
        static Service1 servizio;

        /// <summary>
        /// GetMethod returns null for a name it cannot find, and Invoke on that null then throws,
        /// so a renamed handler fails every test that calls it.
        /// </summary>
        static object Chiama(string metodo, params object[] argomenti) =>
            typeof(Service1).GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(servizio, argomenti);

        // OnStart with the club code of the settings; its timers are then held still and the tests run their handlers.
        static Service1 Servizio()
        {
            lock (avvio)
            {
                if (servizio != null) return servizio;
                if (Db.Valore("select count(*) from impostazioni") == "0")
                    Db.Sql("insert into impostazioni (Rec, Codice_Societa) values (1, 'GG01')");
                // A blank or null club code becomes GG01; a code already set is kept.
                Db.Sql("update impostazioni set Codice_Societa = 'GG01' where coalesce(Codice_Societa, '') = ''");
                string codice = Db.Valore("select Codice_Societa from impostazioni limit 1").Trim();
                // TA02 is turned into TAXX here and back again in Gara, so the service is expected
                // to report TAXX while the local competition keeps TA02.
                codice = codice.ToUpper() == "TA02" ? "TAXX" : codice;
                // the live server's stand-in schema, in the database named after the club code
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "stubs/liveserver/liveserver.sql"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                using (var connessione = new MySqlConnection("server=live-server.example;user id=root;password=YOUR_PASSWORD;port=3306"))
                {
                    connessione.Open();
                    // Backticks quote the club code as an identifier, and if not exists lets
                    // repeated runs reuse the database.
                    new MySqlCommand("create database if not exists `" + codice + "`; use `" + codice + "`", connessione).ExecuteNonQuery();
                    new MySqlScript(connessione, File.ReadAllText(Path.Combine(dir, "stubs/liveserver/liveserver.sql"))).Execute();
                }
                servizio = new Service1();
                // Wrapping the empty string array in object[] makes it the single argument of
                // OnStart; passed alone, the params array would take it as zero arguments.
                Chiama("OnStart", new object[] { new string[0] });
                // The timers OnStart started are stopped at once, so only handlers the tests call
                // write to either database.
                Ferma();
                Assert.Equal(codice, servizio.codicelicenza);
                return servizio;
            }
        }

        static void Ferma()
        {
            // Each private timer field is read by name and disabled; Timer runs this again after
            // every handler, so any timer a handler turned on is stopped.
            foreach (string timer in new[] { "Timer", "TimerFast", "TimerClassifiche" })
                ((System.Timers.Timer)typeof(Service1).GetField(timer, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(servizio)).Enabled = false;
        }

        static void Timer(string gestore)
        {
            // The elapsed handlers take a sender and event arguments, and both are passed as null.
            Chiama(gestore, null, null);
            Ferma();
        }

        // a query on the live server; @p0 and @p1 are the year and the competition
        static DataTable Live(string sql, int gara) => Db.QuerySu(servizio.stringaconnessionemysql, sql, GaraDiOggi.Anno, gara);

        // competition of today of the club: squad 1 (series 1, on the field) has results, squad 2 (series 2) not yet
        static int Gara(int gara)
        {
            Servizio();
            int id = GaraDiOggi.Crea(gara, Campo, 701, 2, servizio.codicelicenza == "TAXX" ? "TA02" : servizio.codicelicenza);
            // For battery 701, buoni = 2 + Posizione and zeri = 2 - Posizione: position 1 gets
            // '1101' with 3 good and 1 zero, and position 2 gets '1111' with 4 good and 0 zeros.
            Db.Sql("update batterie_posizione p join batterie b on b.ID = p.idBatteria set p.Piattelli1 = if(p.Posizione = 1, '1101', '1111'), p.buoni = 2 + p.Posizione, p.zeri = 2 - p.Posizione "
                + "where b.Anno = @p0 and b.Gara = @p1 and b.Batteria = 701", GaraDiOggi.Anno, gara);
            // Replaces any field rows left by earlier runs, so the program has one field, Campo,
            // at sequence 1.
            Db.Sql("delete from programma_campi where idprogramma = @p0", id);
            Db.Sql("insert into programma_campi (idprogramma, Sequenza, Campo) values (@p0, 1, @p1)", id, Campo);
            return id;
        }

        const string Dove = " where Anno = @p0 and Gara = @p1";

        [Fact]
        public void Timer_30s_carica_programma_campi_e_squadre()
        {
            Gara(9501);
            Timer("OnElapsedTime");

            Assert.Equal("GARA 9501", Live("select Denominazione1 from programma" + Dove, 9501).Rows[0][0].ToString().Trim());
            Assert.Equal("25", Live("select Versione from impostazioni.versionegg" + Dove, 9501).Rows[0][0].ToString());
            Assert.Equal("S", Live("select Visualizza from impostazioni.visualizzaorari" + Dove, 9501).Rows[0][0].ToString());
            Assert.Equal(Campo.ToString(), Live("select ValoreCampo from righecampo" + Dove + " and Sequenza = 1", 9501).Rows[0][0].ToString());
            Assert.Equal(2, Live("select * from risultatitestata" + Dove, 9501).Rows.Count);
            var righe = Live("select r.Piattelli, r.Buoni from risultatiriga r join risultatitestata t on t.Progressivo = r.Progressivo"
                + " where t.Anno = @p0 and t.Gara = @p1 and t.Batteria = 701 order by r.Posizione", 9501);
            // Position 1 arrives with the '1101' sheet and 3 good that Gara wrote.
            Assert.Equal(("1101", "3"), (righe.Rows[0][0].ToString(), righe.Rows[0][1].ToString()));
            Assert.Equal("0", GaraDiOggi.Batteria(9501, 701)["Stato"].ToString());
        }

        [Fact]
        public void Timer_1s_carica_i_punteggi_dal_vivo_e_allinea_le_squadre_chiuse()
        {
            Gara(9502);
            // Marks battery 702 as closed locally, with '0111' sheets, 3 good and 1 zero, so the
            // fast handler has a finished squad to align.
            Db.Sql("update batterie set flag_stato = 2, Stato = 1" + Dove + " and Batteria = 702", GaraDiOggi.Anno, 9502);
            Db.Sql("update batterie_posizione p join batterie b on b.ID = p.idBatteria set p.Piattelli1 = '0111', p.buoni = 3, p.zeri = 1"
                + " where b.Anno = @p0 and b.Gara = @p1 and b.Batteria = 702", GaraDiOggi.Anno, 9502);
            Timer("Elfipa");

            var righe = Live("select t.Batteria, r.Posizione, r.Piattelli, r.FlagStato from risultatiriga r join risultatitestata t on t.Progressivo = r.Progressivo"
                + " where t.Anno = @p0 and t.Gara = @p1 order by t.Batteria, r.Posizione", 9502);
            // Four rows: two positions in each of batteries 701 and 702.
            Assert.Equal(4, righe.Rows.Count);
            Assert.Equal(("701", "2", "1111", "1"), (righe.Rows[1][0].ToString(), righe.Rows[1][1].ToString(), righe.Rows[1][2].ToString(), righe.Rows[1][3].ToString()));
            Assert.Equal(("702", "0111", "2"), (righe.Rows[2][0].ToString(), righe.Rows[2][2].ToString(), righe.Rows[2][3].ToString()));
            Assert.Equal("0", GaraDiOggi.Batteria(9502, 702)["Stato"].ToString());
            // After the handler the local states are swapped: 702 reads 0 and 701 reads 1.
            Assert.Equal("1", GaraDiOggi.Batteria(9502, 701)["Stato"].ToString());
        }

        [Fact]
        public void Timer_classifiche_carica_iscrizioni_classifiche_e_premi()
        {
            int id = Gara(9503);
            // One prize in group 1 gives the handler a premi row to copy; remotely it is expected
            // under group code 0 and assigned to progressive 2.
            Db.Sql("insert into premi (IdGara, Anno, Gara, Gruppo, Numero_Premi, Descrizione, TipoFinale) values (@p0, @p1, 9503, 1, 1, 'PRIMO', 'N')", id, GaraDiOggi.Anno);
            Timer("Classifiche");

            Assert.Equal("TIRATORE 2", Live("select CognomeNome from iscrizioni" + Dove + " and Progressivo = 2", 9503).Rows[0][0].ToString());
            Assert.Equal("GENERALE INDIVIDUALE", Live("select Descrizione from gruppiclassifiche" + Dove + " and Gruppo = 0", 9503).Rows[0][0].ToString());
            var cla = Live("select Posizione, Progressivo, TotaleQualifica from classifichetestata" + Dove + " and Gruppo = 0 order by Posizione", 9503);
            // Progressive 2 ranks first with qualification total 4, the buoni Gara gave position 2
            // (2 + 2).
            Assert.Equal(("1", "2", "4"), (cla.Rows[0][0].ToString(), cla.Rows[0][1].ToString(), cla.Rows[0][2].ToString()));
            Assert.Equal("4", Live("select Valore from classificheriga" + Dove + " and Progressivo = 2 and Tipo = 1 and NSerie = 1", 9503).Rows[0][0].ToString());
            var premi = Live("select CodiceGruppo, Progressivo from premi" + Dove, 9503);
            Assert.Equal(("0", "2"), (premi.Rows[0][0].ToString(), premi.Rows[0][1].ToString()));
            // The handler also writes a log file under a fixed folder, named with today's date in
            // yyyy_MM_dd form.
            Assert.True(File.Exists("C:/GestGare25/LogLive/" + DateTime.Now.ToString("yyyy_MM_dd") + "_log.txt"));
        }
    }
}
