/*
 * xUnit tests for the print viewer. The static constructor seeds MySQL with race 2093/1, its
 * specialty and one batterie row. Each test builds a Base64-encoded "id|layout|..." argument,
 * usually through Stampa, which first writes the stampetestata and stamperiga rows. Anteprima
 * opens Form1 with that argument and returns the text of its "crptw" control, which the asserts
 * search for tab-separated fragments. Other tests seed iscrizioni or prize tables, check how
 * LeggiArgomento splits an argument into Form1 fields, or check that an unknown layout leaves the
 * window hidden and writes an errori row.
 */
using System;
using System.Linq;
using System.Text;
using GestGareC_Controller;
using GestGareC_Stampe;
using MySql.Data.MySqlClient;
using Xunit;

namespace GestGare.Tests
{
    // Print viewer: the rows the main program writes, the argument it passes, Form1's dispatch; Anno 2093.
    public class StampeTests
    {
        /// <summary>
        /// Read once from UserController.glo; only Layout_senza_stampa opens its own connection
        /// with it.
        /// </summary>
        static readonly string Cn = UserController.glo.connectionString;

        /// <summary>
        /// Runs once before the first test. The deletes come first so a rerun does not leave
        /// duplicate 2093 rows or a second 'F9' specialty.
        /// </summary>
        static StampeTests()
        {
            Db.Sql("delete from programma where Anno = 2093; delete from batterie where Anno = 2093; delete from tabspecialita where Codice = 'F9'");
            Db.Sql("insert into tabspecialita (Codice, Descrizione) values ('F9', 'FOSSA PROVA')");
            Db.Sql("insert into programma (Anno, Gara, Denominazione1, Specialita, Piattelli_Ind, PiattelliSerie, Data_Inizio, Data_Fine, Nome_Societa, Tipo_Competizione, MakeaBreak) values (2093, 1, 'GRAN PREMIO PROVA', 'F9', 100, 25, '2093-05-01', '2093-05-02', 'TAV PROVA', 'N', 0)");
            // CampoFisico 3 is the only 3 seeded for this race, and Start_list expects "Range\t3".
            Db.Sql("insert into batterie (Anno, Gara, giorno, data, CampoFisico, Squadra, Serie, Batteria, orario) values (2093, 1, 1, '2093-05-01', 3, 1, '1', 1, '09:00')");
        }

        // As the main program: a stampetestata row, the stamperiga rows, then the Base64 argument
        static string Stampa(string layout, string coda, params string[] righe)
        {
            // The long returned here becomes the first field of the argument, linking the argument
            // to its stamperiga rows.
            long id = Db.Sql("insert into stampetestata (Descrizione, TipoFunzione) values ('2093-1', @p0)", layout);
            // Each row is stored with its index i beside the header id, so the rows keep the order
            // they were passed in.
            for (int i = 0; i < righe.Length; i++) Db.Sql("insert into stamperiga values (@p0, @p1, @p2)", id, i, righe[i]);
            // For example, id 5 with layout "statino" and tail "logo.png||ANT" encodes
            // "5|statino|logo.png||ANT" as UTF-8 and then Base64.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(id + "|" + layout + "|" + coda));
        }

        // Preview: the window opens and its viewer shows the report
        static string Anteprima(string argomento)
        {
            // The using block disposes the form after its text is read, even if Show throws.
            using (var finestra = new Form1(argomento))
            {
                finestra.Show();
                return finestra.Controls["crptw"].Text;
            }
        }

        /// <summary>
        /// Joins fields with "|". For example, Riga(2093, 1, "", 97) gives "2093|1||97", so an
        /// empty string keeps its column position.
        /// </summary>
        static string Riga(params object[] campi) => string.Join("|", campi);

        [Fact]
        public void Classifica_individuale()
        {
            string testo = Anteprima(Stampa("classifiche", " logo.png||ANT",
                Riga(2093, 1, 0, 1, "ROSSI MARIO", 1, "EC", 25, 24, 25, 23, "", 97, "", "", "", "", "", "", "", "", 101, "SQ1", "A", "T001", "", "ITA", "", "", "", "")));
            // The row has one empty field between 23 and 97, but the expected text has five empty
            // columns there.
            Assert.Contains("ROSSI MARIO\t1\tEC\t25\t24\t25\t23\t\t\t\t\t\t97", testo);
            Assert.Contains("DescrizioneGruppo = GENERALE", testo);
            // Title, specialty description and 100 come from the seeded programma and
            // tabspecialita rows, not from the printed row.
            Assert.Contains("GRAN PREMIO PROVA\tFOSSA PROVA\t100", testo);
        }

        [Fact]
        public void Classifica_squadre()
        {
            string testo = Anteprima(Stampa("classificasquadre", "logo.png||ANT|1",
                Riga(2093, 1, "A", "TAV PROVA", 1, "ROSSI MARIO", 101, "1EC", 25, 24, 25, 23, 97, "")));
            // The row has no field between 23 and 97, but the expected text has four empty columns
            // there.
            Assert.Contains("2093\t1\tA\tTAV PROVA\t1\tROSSI MARIO\t101\t1EC\t25\t24\t25\t23\t\t\t\t\t97", testo);
            Assert.Contains("Lingua = it", testo);
        }

        [Fact]
        public void Elenco_iscritti()
        {
            string testo = Anteprima(Stampa("iscrittiservizio", "logo.png|Cognome_Nome|ANT", Riga(2093, 1, "ROSSI MARIO  1 EC  TAV PROVA")));
            Assert.Contains("2093\t1\tROSSI MARIO  1 EC  TAV PROVA", testo);
            // "FOSSA PROVA" is the description of specialty 'F9', which programma 2093/1 names.
            Assert.Contains("FOSSA PROVA", testo);
        }

        [Fact]
        public void Start_list()
        {
            string testo = Anteprima(Stampa("startlistoris", "logo.png||ANT|0|2093-05-01",
                Riga(2093, 1, "B", 1, 1, 101, "ROSSI MARIO", "ITA", "01/01/1990", 97, "")));
            Assert.Contains("1\t1\t101\tROSSI MARIO\tITA\t01/01/1990", testo);
            Assert.Contains("Range\t3", testo);
        }

        [Fact]
        public void Statino()
        {
            // Typed as object so the values can be concatenated with the object[] fields of the
            // row.
            var colpi = Enumerable.Repeat<object>(1, 25);
            string testo = Anteprima(Stampa("statino", "logo.png||ANT",
                Riga(new object[] { 2093, 1, "01/05/2093", 3, 1, 1, 1, 1, "ROSSI MARIO", "1EC" }.Concat(colpi).Concat(new object[] { 0, "", 7, "" }).ToArray())));
            // The expected text is name, category, the 25 shots, then the 0 that follows them in
            // the row.
            Assert.Contains("ROSSI MARIO\t1EC\t" + string.Join("\t", colpi) + "\t0", testo);
            Assert.Contains("P25 = 25", testo);
        }

        // Fidasc sheet of 2093/2 (Stampe page rows): a squad's second shooter takes slot 2, whatever his row number
        [Fact]
        public void Statino_fidasc_posti()
        {
            // Race 2 is seeded here rather than in the static constructor, and it is deleted first
            // so reruns start clean.
            Db.Sql("delete from programma where Anno = 2093 and Gara = 2; delete from tabspecialita where Codice = 'PC'");
            Db.Sql("insert into tabspecialita (Codice, Descrizione) values ('PC', 'PERCORSO PROVA')");
            Db.Sql("insert into programma (Anno, Gara, Denominazione1, Specialita, Piattelli_Ind, PiattelliSerie, Data_Inizio, Data_Fine, Nome_Societa, Tipo_Competizione, MakeaBreak) values (2093, 2, 'PERCORSO PROVA', 'PC', 100, 25, '2093-05-01', '2093-05-02', 'TAV PROVA', 'N', 0)");
            var colpi = Enumerable.Repeat<object>(" ", 25);
            // BIANCHI and VERDI share 2 in the fifth, sixth and fourth-from-last fields. VERDI has
            // 2 in the eighth field, while ROSSI and BIANCHI have 1.
            string testo = Anteprima(Stampa("statino", "logo.png||ANT",
                Riga(new object[] { 2093, 2, "2093-05-01", 3, 1, 1, 1, 1, "ROSSI MARIO", "1EC" }.Concat(colpi).Concat(new object[] { "", "", "", 1, 101, "" }).ToArray()),
                Riga(new object[] { 2093, 2, "2093-05-01", 3, 2, 2, 1, 1, "BIANCHI LUCA", "1EC" }.Concat(colpi).Concat(new object[] { "", "", "", 2, 102, "" }).ToArray()),
                Riga(new object[] { 2093, 2, "2093-05-01", 3, 2, 2, 1, 2, "VERDI PAOLO", "1EC" }.Concat(colpi).Concat(new object[] { "", "", "", 2, 103, "" }).ToArray())));
            // Removing \r lets the split on \n work with either line ending.
            var righe = testo.Replace("\r", "").Split('\n');
            // The header line gives the index of the Tiratore_2 column.
            var colonne = righe.First(r => r.Contains("Tiratore_2")).Split('\t');
            var squadra2 = righe.First(r => r.Contains("BIANCHI LUCA")).Split('\t');
            // VERDI must be on BIANCHI's line under Tiratore_2, so both shooters of squad 2 share
            // one line.
            Assert.Equal("VERDI PAOLO", squadra2[Array.IndexOf(colonne, "Tiratore_2")]);
        }

        // Entries of 2093/1 (team, draw group, half-day, day) as the Iscrizioni page writes them; returns programma.id
        static string Iscritti()
        {
            // Clearing 2093 entries leaves exactly the two inserted below, which the totals in
            // later asserts depend on.
            Db.Sql("delete from iscrizioni where Anno = 2093");
            // The insert-select takes IdGara from programma and matches only race 2093/1. @p0 is
            // Progressivo, @p1 the name and @p2 MatPom.
            string inserisci = "insert into iscrizioni (IdGara, Anno, Gara, Progressivo, Reiscrizione, Cognome_Nome, Categoria, Qualifica, Squadra, Cat_Squadra, Criteri_Squadra, GruppoSorteggio, MatPom, GIORNOISC) " +
                "select id, 2093, 1, @p0, 0, @p1, '1', 'EC', 'TAV PROVA', 'A', 1, 'A', @p2, 0 from programma where Anno = 2093 and Gara = 1";
            Db.Sql(inserisci, 1, "ROSSI MARIO", "M");
            Db.Sql(inserisci, 2, "BIANCHI LUCA", "P");
            // Returned as a string; Iscritti_mattino_pomeriggio uses it as the first argument
            // field in place of a stampetestata id.
            return Db.Valore("select id from programma where Anno = 2093 and Gara = 1");
        }

        [Fact]
        public void Riepilogo_squadre()
        {
            Iscritti();
            // No print rows are passed, so the expected counts can only come from the iscrizioni
            // rows written by Iscritti.
            string testo = Anteprima(Stampa("riepilogosquadre", " logo.png|||ANT"));
            // Both entries are in team TAV PROVA, category A, so the count is 2, and the TOTALI
            // line repeats it.
            Assert.Contains("2093\t1\tTAV PROVA\tA\t1\t2", testo);
            Assert.Contains("2093\t1\tTOTALI\t\t\t2", testo);
        }

        [Fact]
        public void Elenco_iscritti_stampe()
        {
            string testo = Anteprima(Stampa("iscrittioris", "logo.png|Progressivo, Reiscrizione|ANT",
                Riga(2093, 1, 1, 0, "ROSSI MARIO", "T001", "1", "EC", "ITA", "TAV PROVA", "A", "TA01", "BERETTA", "FIOCCHI", "A", "M", 0, 101, "mnstmp-2093-1", "")));
            Assert.Contains("2093\t1\t1\t0\tROSSI MARIO\tT001\t1\tEC\tITA\tTAV PROVA\tA\tTA01\tBERETTA\tFIOCCHI\tA\tM\t0\t101", testo);
            Assert.Contains("GRAN PREMIO PROVA", testo);
        }

        [Fact]
        public void Iscritti_mattino_pomeriggio()
        {
            string idGara = Iscritti();
            string testo = Anteprima(Convert.ToBase64String(Encoding.UTF8.GetBytes(idGara + "|iscrittimatpomgio|logo.png||ANT")));
            // ROSSI is the only 'M' entry, so the line after his is the half-day total with 1.
            Assert.Contains("2093\t1\t1\tM\t1\t0\tROSSI MARIO\tA\t1\tEC\n2093\t1\t1\tM\t\t\t* TOTALE *\t1", testo.Replace("\r", ""));
            Assert.Contains("2093\t1\t1\tP\t2\t0\tBIANCHI LUCA\tA\t1\tEC", testo);
        }

        // A paid prize (gp.xaml.cs): the premi and movimenti rows, the signature file name, then the receipt
        [Fact]
        public void Ricevuta_premio_pagato()
        {
            Db.Sql("delete from ricevutepremi where Anno = 2093; delete from gestpremi.premi where Anno = 2093; delete from gestpremi.movimenti where Anno = 2093");
            // insert ignore leaves any existing Rec 1 settings row as it is.
            Db.Sql("insert ignore into impostazioni (Rec, Codice_Societa, Localita) values (1, 'XX00', 'Prova')");
            Db.Sql("insert into ricevutepremi (Anno, Progressivo, Tipo, Cognome, Nome, Tessera, DataGara, DenominazioneGara, ImportoPremio, Imponibile, Imposta, Reintegro) values (2093, 7, 'S', 'ROSSI', 'MARIO', 'T001', '2093-05-01', 'GRAN PREMIO PROVA', 150, 150, 0, 0)");
            // The stored file name is what the receipt joins to the "firme\" folder from the
            // argument, giving Logo2 in the last assert.
            Db.Sql("insert into gestpremi.premi values (2093, 7, now(), @p0, 'N', 'N', 'N', 'C', 'S', DATE(now()))", "2093-7-S.jpg");
            Db.Sql("insert into gestpremi.movimenti values (2093, 7, 'S', 120, 'N', 150, 30, 0)");
            // The description uses the same year, number and type as the ricevutepremi row, 2093,
            // 7 and 'S'.
            long id = Db.Sql("insert into stampetestata (Descrizione, TipoFunzione) values (@p0, 'ricevutagestpremi')", "2093-7-S");
            // In C# "firme\\" is a single backslash, as in the expected Logo2 path.
            string testo = Anteprima(Convert.ToBase64String(Encoding.UTF8.GetBytes(id + "|ricevutagestpremi|logo.png|firme\\|ANT")));
            Assert.Contains("T001\tMARIO\tROSSI", testo);
            Assert.Contains("GRAN PREMIO PROVA\t150.00\t120.00\t30.00\t0.00\tC\tC", testo);
            Assert.Contains("Logo2 = firme\\2093-7-S.jpg", testo);
        }

        /// <summary>
        /// Each case gives a raw argument, the layout LeggiArgomento should return, and the eight
        /// fields id, logo, modostampa, anno, gara, IDversion, giorno and Stampante joined by
        /// commas. In the first case " logo.png" is expected as "logo.png", and ANT fills both
        /// modostampa and IDversion.
        /// </summary>
        [Theory]
        [InlineData("7|riepilogosquadre| logo.png|||ANT", "riepilogosquadre", "7,logo.png,ANT,,,ANT,,")]
        [InlineData("0|statinoa8|2093|1|ANT", "statinoa8", "0,,ANT,2093,1,,,")]
        [InlineData("3|ricevutaisc|2093|logo.png|STM|Stampante1", "ricevutaisc", "3,logo.png,STM,2093,,,,Stampante1")]
        public void Argomento_per_famiglia(string testo, string layout, string campi)
        {
            // Built from an empty argument and never shown; only LeggiArgomento and the fields it
            // sets are checked.
            var finestra = new Form1("");
            Assert.Equal(layout, finestra.LeggiArgomento(Convert.ToBase64String(Encoding.UTF8.GetBytes(testo))));
            Assert.Equal(campi, string.Join(",", finestra.id, finestra.logo, finestra.modostampa, finestra.anno, finestra.gara, finestra.IDversion, finestra.giorno, finestra.Stampante));
        }

        [Fact]
        public void Layout_senza_stampa()
        {
            string arg = Stampa("classificheexcel", " logo.png||ANT|1");
            var finestra = new Form1(arg);
            finestra.Show();
            // An unknown layout must leave the window hidden after Show.
            Assert.False(finestra.Visible);
            using (var con = new MySqlConnection(Cn))
            {
                con.Open();
                // The one-minute window keeps error rows from earlier runs from satisfying the
                // count.
                var cmd = new MySqlCommand("select count(*) from errori where Descrizione = @p0 and DataOra >= now() - interval 1 minute", con);
                cmd.Parameters.AddWithValue("@p0", "Stampa non prevista: classificheexcel");
                Assert.True(Convert.ToInt32(cmd.ExecuteScalar()) > 0);
            }
        }
    }
}
