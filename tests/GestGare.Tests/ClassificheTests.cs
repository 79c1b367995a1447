/*
 * A single xUnit fixture writes one small trap competition into the local database: Anno 2091,
 * gara 1 with five shooters, and gara 2 for the multi-competition ranking. The test class then
 * reads individual, priority, special, trophy, team and multi-competition rankings, prize lists
 * and the TXT/HTML exports back through UserController, checking order, totals and column layout.
 * Through IClassFixture, xUnit builds GaraDiProva once for the class, so every test shares its
 * data and its controller. Only Squadre_incomplete_e_piu_gare_stessa_data writes further rows, and
 * it uses its own Anno 2097. The utility test also writes files under C:/Gestgare25.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using GestGareC_Controller;
using Xunit;

namespace GestGare.Tests
{
    // Gara 2091/1 (e 2091/2 per la classifica su più gare), scritta nel database locale una volta per la classe.
    // Serie 1-3 da 25 (P1 ha anche una reiscrizione da 20, fuori classifica): P1 24,23,25=72 B:1 | P2 25,25,22=72 B:2 | P3 25,25,20=70 F:20 | P4 20,25,25=70 | P5 23,23,23=69 F:24
    public class GaraDiProva
    {
        /// <summary>
        /// Handed to the tests through the fixture, so every ranking call in ClassificheTests goes
        /// through this one controller.
        /// </summary>
        public readonly UserController controller = new UserController();

        // progBuoni: coppie (reiscrizione*10 + progressivo, buoni)
        void Risultati(int gara, string serie, string descrizione, params int[] progBuoni)
        {
            // Adds one squad with idgara 0, Campo 1 and giorno 1. Its positions are attached to
            // the squad just inserted, taken as max(ID) of Anno 2091, which relies on each new
            // squad getting the highest ID.
            Db.Sql("insert into batterie (idgara, Anno, Gara, Serie, Descrizione, Campo, giorno) values (0, 2091, @p0, @p1, @p2, 1, 1)", gara, serie, descrizione);
            // Reads the pairs two at a time. For example, (11, 20) gives Progressivo 1,
            // reiscrizione 1, pettorale 111 and buoni 20. Posizione is the array index (0, 2, 4
            // ...), and the encoding only holds progressivi 0-9.
            for (int i = 0; i < progBuoni.Length; i += 2)
                Db.Sql("insert into batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni) select max(ID), @p0, @p1, @p2, @p3, @p4 from batterie where Anno = 2091",
                    i, progBuoni[i] % 10, progBuoni[i] / 10, 100 + progBuoni[i], progBuoni[i + 1]);
        }

        /// <summary>
        /// Rebuilds the whole Anno 2091 data set from scratch each time the fixture is created, so
        /// earlier runs leave nothing behind.
        /// </summary>
        public GaraDiProva()
        {
            // Child rows are deleted while their parents still exist, because each subquery finds
            // them through the parent's Anno 2091 ids.
            Db.Sql("delete from batterie_posizione where idBatteria in (select ID from batterie where Anno = 2091)");
            Db.Sql("delete from iscrizioni_classifichespeciali where idIscrizioni in (select id from iscrizioni where Anno = 2091)");
            Db.Sql("delete from gruppi_catqua where idgruppi in (select id from gruppi where Anno = 2091)");
            Db.Sql("delete from premi_catqua where IdPremi in (select id from premi where Anno = 2091)");
            Db.Sql("delete from premi_importi where IdPremi in (select id from premi where Anno = 2091)");
            Db.Sql("delete from premi_serie where IdPremio in (select id from premi where Anno = 2091)");
            Db.Sql("delete from programma_campi where idprogramma in (select id from programma where Anno = 2091)");
            // The parent tables go last, after every child table that points to them.
            foreach (string tabella in new[] { "batterie", "iscrizioni", "gruppi", "premi", "programma" }) Db.Sql("delete from " + tabella + " where Anno = 2091");
            // "insert ignore" keeps any existing settings row 1 and only creates one if it is
            // missing.
            Db.Sql("insert ignore into impostazioni (Rec, Codice_Societa, Localita) values (1, 'XX00', 'Prova')");
            // 25 targets per series and 75 individual targets, which means three qualification
            // series.
            Db.Sql("insert into programma (Anno, Gara, Specialita, Denominazione1, Data_Inizio, Data_Fine, PiattelliSerie, Piattelli_Ind, SequenzaCampiClass) values (2091, 1, 'FO', 'GARA PROVA', '2091-05-01', '2091-05-01', 25, 75, '0')");
            // Read by index p - 1: TEAM1 is P1 and P2, TEAM2 is P3 and P4, P5 has no team, and
            // only P3 is SMR.
            string[] nomi = { "ROSSI MARIO", "BIANCHI LUCA", "VERDI ANNA", "NERI PAOLO", "GIALLI UGO" };
            string[] categorie = { "A", "A", "B", "B", "C" };
            string[] squadre = { "TEAM1", "TEAM1", "TEAM2", "TEAM2", "" };
            string[] nazioni = { "ITA", "ITA", "SMR", "ITA", "ITA" };
            // Every entry gets Tessera "T" + progressivo and team category '1'. The export and
            // multi-competition tests match shooters on these values.
            for (int p = 1; p <= 5; p++)
                Db.Sql("insert into iscrizioni (Anno, Gara, Progressivo, Reiscrizione, Cognome_Nome, Tessera, Categoria, Qualifica, Squadra, Cat_Squadra, Nazione) values (2091, 1, @p0, 0, @p1, @p2, @p3, '', @p4, '1', @p5)",
                    p, nomi[p - 1], "T" + p, categorie[p - 1], squadre[p - 1], nazioni[p - 1]);
            // The second entry of ROSSI MARIO (Reiscrizione 1). Its 20 in series 1 stays out of
            // the ranking.
            Db.Sql("insert into iscrizioni (Anno, Gara, Progressivo, Reiscrizione, Cognome_Nome, Tessera, Categoria, Qualifica) values (2091, 1, 1, 1, 'ROSSI MARIO', 'T1', 'A', '')");
            // Pair 11, 20 is P1's reentry. The other pairs give each shooter's first series.
            Risultati(1, "1", "", 1, 24, 2, 25, 3, 25, 4, 20, 5, 23, 11, 20);
            Risultati(1, "2", "", 1, 23, 2, 25, 3, 25, 4, 25, 5, 23);
            Risultati(1, "3", "", 1, 25, 2, 22, 3, 20, 4, 25, 5, 23);
            // Series 3 moves to field 2. In the priority ranking, field 1 then holds series 1 and
            // 2: 50 for P3 against 45 for P4.
            Db.Sql("update batterie set Campo = 2 where Anno = 2091 and Serie = '3'");
            // Field 1 comes first in the sequence, so the priority tie at 70 is settled on field
            // 1.
            Db.Sql("insert into programma_campi (Campo, idprogramma, Sequenza) select 1, id, 1 from programma where Anno = 2091 and Gara = 1 union all select 2, id, 2 from programma where Anno = 2091 and Gara = 1");
            // Series B holds the shoot-off values, P1 1 and P2 2. They separate the two 72s.
            Risultati(1, "B", "", 1, 1, 2, 2);
            // Final F: P3 20 and P5 24, which give the final totals 90 and 93.
            Risultati(1, "F", "", 3, 20, 5, 24);
            // Trophy series "COPPA" for P1 (20) and P4 (22). It feeds _05_Classifica_trofei.
            Risultati(1, "T", "COPPA", 1, 20, 4, 22);
            Risultati(1, "I", "", 3, 4, 4, 10);                                   // finale ISSF del gruppo 1: P4 eliminato al primo passo
            // Only P3 shoots step J, scoring 5. The ranking shows it cumulatively as Step 2 = 9 (4
            // + 5).
            Risultati(1, "J", "", 3, 5);
            // The ISSF steps belong to group 1, so they count only when a ranking asks for group
            // 1.
            Db.Sql("update batterie set GRUPPO = 1 where Anno = 2091 and Serie in ('I', 'J')");
            // Two statements in one command. LAST_INSERT_ID ties category B to group 1, which was
            // just inserted.
            Db.Sql("insert into gruppi (Anno, Gara, Gruppo, Descrizione, TipoFinale, Online) values (2091, 1, 1, 'CAT B', 'N', 'S'); insert into gruppi_catqua values (LAST_INSERT_ID(), 'B', '')");
            // The special ranking VET holds only P5.
            Db.Sql("insert into iscrizioni_classifichespeciali (classifica_speciale, idIscrizioni) select 'VET', id from iscrizioni where Anno = 2091 and Progressivo = 5");
            // seconda gara (reiscritti in classifica): P3 migliora (75), P1 peggiora (70, reiscrizione 71)
            Db.Sql("insert into programma (Anno, Gara, FlagReiClass) values (2091, 2, 'S')");
            // In gara 2, progressivo 2 is VERDI ANNA (T3), not BIANCHI LUCA. The multi-competition
            // ranking matches shooters by Tessera, not by progressivo.
            Db.Sql("insert into iscrizioni (Anno, Gara, Progressivo, Reiscrizione, Cognome_Nome, Tessera, Categoria, Qualifica) values (2091, 2, 1, 0, 'ROSSI MARIO', 'T1', 'A', ''), (2091, 2, 2, 0, 'VERDI ANNA', 'T3', 'B', ''), (2091, 2, 1, 1, 'ROSSI MARIO', 'T1', 'A', '')");
            // One series per entry: P1 70, VERDI ANNA 75, P1 reentry 71.
            Risultati(2, "1", "", 1, 70, 2, 75, 11, 71);
            // premi: gruppo 1 (cat A e B, 100 e 50 lordi, ritenuta 20%), 4 (solo serie 3), riservati 2 (A|B, esclude i premiati) e 3 (C)
            DataTable premi = Premio(1, 2, "N", 0);
            // Columns follow Premio's order. This row is group 2, one prize, reserved ("S") with
            // GruppoPremioRiservato 9, and ContaReiscritti "S".
            premi.Rows.Add(DBNull.Value, 2091, 1, 2, 1, "RISERVATO A B", 10, 20, 0, "N", "S", 0, "", "", "", "S", 9);
            premi.Rows.Add(DBNull.Value, 2091, 1, 3, 1, "RISERVATO C", 10, 20, 0, "N", "N", 0, "", "", "", "S", 9);
            // Group 4 is unreserved. premi_serie later limits it to series 3 only.
            premi.Rows.Add(DBNull.Value, 2091, 1, 4, 1, "SERIE 3", 10, 20, 0, "N", "N", 0, "N", "", "E", "N", 0);
            // _01C_ScriviPremi returns false on a table it cannot write (see the last assert of
            // the prize test), so the fixture stops here on failure.
            Assert.True(controller._01C_ScriviPremi(premi));
            // Tables of text columns with the ids and values as strings, in the form the two write
            // methods take.
            DataTable catQua = new DataTable();
            DataTable importi = new DataTable();
            catQua.Columns.Add("IDPremi"); catQua.Columns.Add("Selezioni");
            importi.Columns.Add("IDPremi"); importi.Columns.Add("Premi");
            // Indexed by group - 1: groups 1, 2 and 4 select categories A and B, group 3 selects
            // C.
            string[] selezioni = { "A;|B;|", "A;|B;|", "C;|", "A;|B;|" };
            for (int g = 1; g <= 4; g++)
            {
                // Reads the premi id of each group back. This relies on exactly one premi row per
                // group of Anno 2091, gara 1.
                string id = Db.Valore("select id from premi where Anno = 2091 and Gara = 1 and Gruppo = @p0", g);
                catQua.Rows.Add(id, selezioni[g - 1]);
                // Two amounts for group 1, 100 and 50 gross. With the 20% withholding the prize
                // test expects net 80 and 40.
                if (g == 1) { importi.Rows.Add(id, "1|100,00"); importi.Rows.Add(id, "1|50"); }
                // This premi_serie row limits group 4 to series 3.
                if (g == 4) Db.Sql("insert into premi_serie values (@p0, '3')", id);
            }
            // Categories and amounts are written after the premi rows because they refer to ids
            // that only exist once the premi are saved.
            Assert.True(controller._01C_ScriviCatQuaPremio(catQua));
            Assert.True(controller._01C_ScriviImportiPremio(importi));
        }

        /// <summary>
        /// Builds a one-row table with the column names the prize write reads. The row is group
        /// gruppo, 150 gross, 20% withholding, type "E". Callers append further rows in the same
        /// column order.
        /// </summary>
        static DataTable Premio(int gruppo, int numero, string riservato, int gruppoRiservato)
        {
            DataTable dt = new DataTable();
            foreach (string col in new[] { "IDGara", "Anno", "Gara", "Gruppo", "Numero_Premi", "Descrizione", "Importo_Lordo", "Ritenuta_Acconto", "Reintegro",
                "Ripartizione_Percentuale", "ContaReiscritti", "Consolazione", "TipoFinale", "ClaSpe", "Tipo", "Riservato", "GruppoPremioRiservato" }) dt.Columns.Add(col);
            dt.Rows.Add(0, 2091, 1, gruppo, numero, "ASSOLUTO", 150, 20, 0, "N", "N", 0, "N", "", "E", riservato, gruppoRiservato);
            return dt;
        }
    }

    /// <summary>
    /// xUnit passes the shared GaraDiProva instance to each test object, so all tests see the same
    /// Anno 2091 data.
    /// </summary>
    public class ClassificheTests : IClassFixture<GaraDiProva>
    {
        readonly UserController controller;
        public ClassificheTests(GaraDiProva gara) { controller = gara.controller; }

        /// <summary>
        /// Joins one column of every row with commas, Progressivo by default. For example,
        /// "2,1,4,3,5".
        /// </summary>
        static string Ordine(DataTable classifica, string colonna = "Progressivo") => Db.Righe(classifica, ",", "", colonna);

        [Fact]
        public void Individuale_ordina_per_totale_spareggio_e_finale()
        {
            // This call form ranks by qualification total (P1 and P2 72, P3 and P4 70, P5 69), as
            // the expected order shows.
            DataTable qualifica = controller._05_Classifica(2091, 1, 0, "1", "3", 0, "", false, "T", false, -1);
            Assert.Equal("2,1,4,3,5", Ordine(qualifica));   // 72 con shoot-off 2 prima di 72 con 1; a 70 decide l'ultima serie
            // Finalists come first by final total (P5 69 + 24 = 93, P3 70 + 20 = 90), then the
            // others in qualification order: P2, P1, P4.
            DataTable finale = controller._05_Classifica(2091, 1, 0, "1", "3");
            Assert.Equal("5,3,2,1,4", Ordine(finale));   // i finalisti per totale finale
            Assert.Equal(new[] { "93", "24", "69" }, new[] { finale.Rows[0]["TotaleFinale"], finale.Rows[0]["SerieF"], finale.Rows[0]["TotaleQualifica"] });
            // Collects the names of the first 13 columns, whose order and names the rest of the
            // layout is checked against.
            string colonne = qualifica.Columns[0].ColumnName;
            for (int i = 1; i < 13; i++) colonne += "," + qualifica.Columns[i].ColumnName;
            Assert.Equal("Progressivo,Reiscrizione,Tiratore,Categoria,Qualifica,Serie1,Serie2,Serie3,SerieA,TotaleQualifica,SerieF,TotaleFinale,ISSF Step 1", colonne);
            // le stampe (003) leggono le voci finali della riga per posizione: dopo Pettorale la classifica ha 6 colonne
            // (Form1.Classifica: 20 voci con Progressivo, Reiscrizione e la vuota finale), la priorità 5 (Form1.ClassificaPrioritaria), la speciale 4 (Form1.ClassificaSpecialeEBilancioGara)
            Assert.Equal(6, qualifica.Columns.Count - 1 - qualifica.Columns.IndexOf("Pettorale"));
            // Priority ranking and special ranking over the same three series, used only to count
            // their trailing columns.
            DataTable priorita = UserController._05_ClassificaPriorita_VS(2091, 1, 0, "1", "3", 0, "", false);
            DataTable speciale = controller._05_ClassificaSpeciale(2091, 1, "VET", "1", "3", 0);
            Assert.Equal(new[] { 5, 4 }, new[] { priorita.Columns.Count - 1 - priorita.Columns.IndexOf("Pettorale"), speciale.Columns.Count - 1 - speciale.Columns.IndexOf("Pettorale") });
            // P2's shoot-off value 2 is kept in the SerieB column.
            Assert.Equal("2", qualifica.Rows[0]["SerieB"]);
            // The static _VS variant must return the same finalist order as the instance method.
            Assert.Equal(Ordine(finale), Ordine(UserController._05_Classifica_VS(2091, 1, 0, "1", "3")));
        }

        [Fact]
        public void Individuale_filtra_gruppo_serie_squadra_e_limite()
        {
            DataTable finale = controller._05_Classifica(2091, 1, 1, "1", "3");   // la finale F di P3 è del gruppo 0, qui conta l'ISSF
            Assert.Equal("3,4", Ordine(finale));                                // più passi prima: 9 in due passi davanti a 10 in uno
            // Step 2 is shown cumulatively: 4 + 5 = 9, which is also P3's final total.
            Assert.Equal(new object[] { "4", "9", "9" }, new[] { finale.Rows[0]["ISSF Step 1"], finale.Rows[0]["ISSF Step 2"], finale.Rows[0]["TotaleFinale"] });
            // Without the ISSF final, group 1 (category B: P3 and P4) follows qualification. At
            // 70, P4's last series of 25 beats P3's 20.
            Assert.Equal("4,3", Ordine(controller._05_Classifica(2091, 1, 1, "1", "3", 0, "", false, "T", false, -1)));
            // Series 1-2 only: P2 50, P3 50, P1 47, P5 46, P4 45.
            DataTable dueSerie = controller._05_Classifica(2091, 1, 0, "1", "2", 0, "", false, "T", false, -1);
            Assert.Equal("2,3,1,5,4", Ordine(dueSerie));
            // The team filter is the string "TEAM2 - 1 -" (team and team category), which keeps
            // only P3 and P4.
            Assert.Equal("4,3", Ordine(controller._05_Classifica(2091, 1, 0, "1", "3", 0, "TEAM2 - 1 -", false, "T", false, -1)));
            // The sixth argument 2 cuts the ranking to two rows.
            Assert.Equal(2, controller._05_Classifica(2091, 1, 0, "1", "3", 2).Rows.Count);
            // Gara 2 with FlagReiClass 'S': VERDI 75 (entry 0), P1's reentry 71 (1), P1 70 (0).
            Assert.Equal("0,1,0", Ordine(controller._05_Classifica(2091, 2, 0, "1", "1"), "Reiscrizione"));   // FlagReiClass S: il reiscritto ha una sua posizione
        }

        [Fact]
        public void Priorita_colonne_per_campo_e_parita_al_primo_campo()
        {
            DataTable priorita = UserController._05_ClassificaPriorita_VS(2091, 1, 0, "1", "3", 0, "", false);
            // One column per field, named Campo + field number, at indexes 5 and 6.
            Assert.Equal("Campo1,Campo2", priorita.Columns[5].ColumnName + "," + priorita.Columns[6].ColumnName);
            Assert.Equal("2,1,3,4,5", Ordine(priorita));   // a 70 vince il campo 1 (sequenza 1): 50 contro 45
            // Row 2 is P3, and its field-2 score is series 3 alone: 20.
            Assert.Equal("20", priorita.Rows[2]["Campo2"]);
        }

        [Fact]
        public void Squadre_sommano_i_componenti()
        {
            DataTable squadre = controller._05_ClassificheSquadraNew(2091, 1, true, "1", "3", "");
            // Member rows have an empty Posizione. Each team row follows its two members: TEAM1 is
            // row 2, TEAM2 is row 5.
            Assert.Equal(",,1,,,2", Ordine(squadre, "Posizione"));
            // TEAM1 totals 72 + 72 = 144. Column 6 holds 49, which is 24 + 25, the two members'
            // first series.
            Assert.Equal(new object[] { "TEAM1", "144", "49" }, new[] { squadre.Rows[2][1], squadre.Rows[2]["Totale"], squadre.Rows[2][6] });
            Assert.Equal("140", squadre.Rows[5]["Totale"]);
            // All entries have team category '1', so a filter on "9" leaves no rows.
            Assert.Equal(0, UserController._05_ClassificheSquadra_VS(2091, 1, false, "1", "3", "9").Rows.Count);
            // The mixed-team ranking takes the same team rows and adds the final and shoot
            // columns.
            DataTable mixed = controller._05_ClassificheSquadraMixedTeam(2091, 1, true, "1", "3", "", true);
            // TEAM1's Shoot OFF 3 is the sum of its members' shoot-off values, 1 + 2.
            Assert.Equal(new object[] { "1", "144", "144", "3" }, new[] { mixed.Rows[2]["Posizione"], mixed.Rows[2]["Totale"], mixed.Rows[2]["Totale Finale"], mixed.Rows[2]["Shoot OFF"] });
            Assert.Equal(new object[] { "0", "72", "2" }, new[] { mixed.Rows[0]["Shoot IN"], mixed.Rows[0]["Totale Finale"], mixed.Rows[0]["Shoot OFF"] });   // MainWindow li scrive come numeri
        }

        [Fact]
        public void Squadre_incomplete_e_piu_gare_stessa_data()   // gara 2097/1 e 2097/2, stesso giorno
        {
            // Anno 2097 is cleared and rebuilt inside this test, so the shared 2091 fixture stays
            // unchanged.
            Db.Sql("delete from batterie_posizione where idBatteria in (select ID from batterie where Anno = 2097)");
            foreach (string tabella in new[] { "batterie", "iscrizioni", "criterisquadre", "programma" }) Db.Sql("delete from " + tabella + " where Anno = 2097");
            // One team rule: teams of 3 members, with smaller teams refused for now.
            Db.Sql("insert into criterisquadre (Anno, Gara, N_Componenti, AccettaNumeroInferiore) values (2097, 1, 3, FALSE)");
            Db.Sql("insert into programma (Anno, Gara, Data_Inizio) values (2097, 1, '2097-01-01'), (2097, 2, '2097-01-01')");
            // Gara 1 has progressivi 1-4. The first three are team S1 and the fourth is S2, all
            // tied to the rule just inserted. Gara 2 has one entry, X1, with no team.
            Db.Sql("insert into iscrizioni (Anno, Gara, Progressivo, Reiscrizione, Cognome_Nome, Tessera, Squadra, Cat_Squadra, Criteri_Squadra) select 2097, 1, p, 0, 'X', concat('X', p), " +
                "if(p < 4, 'S1', 'S2'), '1', (select max(id) from criterisquadre) from (select 1 p union select 2 union select 3 union select 4) n union all select 2097, 2, 1, 0, 'X', 'X1', '', '', ''");
            // Gara 1: three 20s for S1 (60) and 25 for the lone S2 member. Gara 2: X1 shoots 24.
            Db.Sql("insert into batterie (idgara, Anno, Gara, Serie) values (0, 2097, 1, '1'); insert into batterie_posizione (idBatteria, Progressivo, reiscrizione, buoni) values " +
                "(LAST_INSERT_ID(), 1, 0, 20), (LAST_INSERT_ID(), 2, 0, 20), (LAST_INSERT_ID(), 3, 0, 20), (LAST_INSERT_ID(), 4, 0, 25); insert into batterie (idgara, Anno, Gara, Serie) values (0, 2097, 2, '1');" +
                "insert into batterie_posizione (idBatteria, Progressivo, reiscrizione, buoni) values (LAST_INSERT_ID(), 1, 0, 24)");
            Assert.Equal("S1", Ordine(UserController._05_ClassificheSquadra_VS(2097, 1, true, "1", "1", ""), "Squadra").Trim(','));   // S2 ha 1 tiratore su 3
            Db.Sql("update criterisquadre set AccettaNumeroInferiore = TRUE where Anno = 2097");
            // Once smaller teams are accepted, S2 is ranked after S1 (25 against 60). Trim drops
            // the commas of the member rows at the ends.
            Assert.Equal("S1,,S2", Ordine(UserController._05_ClassificheSquadra_VS(2097, 1, true, "1", "1", ""), "Squadra").Trim(','));
            // Both gare fall on the same date, and stessadata asks for one result per day. Row 1
            // is X1.
            DataRow tiratoreX1 = controller._10_ClassificaPiùGare(new PiuGareImpostazioni { gare = new[] { "2097-1", "2097-2" }, numerogare = "2", serie = "1", stessadata = true }).Rows[1];
            Assert.Equal(new object[] { "X1", "24", "-20" }, new[] { tiratoreX1["Tessera"], tiratoreX1["Totale"], tiratoreX1["2097-1"] });   // dello stesso giorno conta la migliore
        }

        [Fact]
        public void Speciale_e_trofeo_solo_i_loro_tiratori()
        {
            // Only P5 is in the VET ranking.
            Assert.Equal("5", Ordine(controller._05_ClassificaSpeciale(2091, 1, "VET", "1", "3", 0)));
            // Only shooters with a COPPA series appear, ordered by SerieT: P4 22 before P1 20.
            DataTable trofeo = controller._05_Classifica_trofei(2091, 1, 0, "1", "3", 0, "", "COPPA", false);
            Assert.Equal("4,1", Ordine(trofeo));
            Assert.Equal("22", trofeo.Rows[0]["SerieT"]);
        }

        [Fact]
        public void Premi_pagano_netto_e_riservati_escludono_i_premiati()
        {
            // Group 1 pays two prizes, to the first two of the qualification ranking: P2, then P1.
            DataTable premi = controller._08_premi(2091, 1, 1);
            Assert.Equal("2,1", Ordine(premi));
            // Net equals gross minus 20%: 100 gives 80, 50 gives 40.
            Assert.Equal(new[] { 100m, 80m, 40m }, new[] { premi.Rows[0]["Importo Lordo"], premi.Rows[0]["Importo Netto"], premi.Rows[1]["Importo Netto"] }.Select(Convert.ToDecimal));
            Assert.Equal(new[] { "Importo Lordo", "Reintegro", "Importo Netto" }, new[] { premi.Columns[5].ColumnName, premi.Columns[6].ColumnName, premi.Columns[7].ColumnName });   // le ricevute leggono [5] [6] [7]
            Assert.Equal("1", Ordine(controller._08_premi(2091, 1, 4)));                 // solo la serie 3 (premi_serie): 25 con shoot-off
            Assert.Equal("4", Ordine(UserController._08_premi_VS(2091, 1, 2)));   // P1 e P2 già premiati nei gruppi 1 e 4
            // Shares 5 prizes among the reserved groups by entry count.
            DataTable riservati = controller._01_CalcolaPremiRiservati(5, "9", 2091, 1);
            Assert.Equal("4,1", Ordine(riservati, "NumeroPremi"));               // 4 iscritti A/B e 1 C su 5 premi
            // Category selections come back without the trailing "|" that was written.
            Assert.Equal("A;|B;", riservati.Rows[0]["Selezioni"]);
            DataTable errata = new DataTable();
            errata.Columns.Add("Gruppo"); errata.Rows.Add(1);
            // A table with no Anno or Gara cannot be saved.
            Assert.False(controller._01C_ScriviPremi(errata));                          // senza Anno/Gara: false, la pagina avvisa
        }

        [Fact]
        public void PiuGare_somma_i_migliori_risultati()
        {
            // With numerogare 1 only the best gara counts. T3 has 70 in gara 1 and 75 in gara 2,
            // so the total is 75 and the discarded 70 is shown as "-70".
            PiuGareImpostazioni impostazioni = new PiuGareImpostazioni { gare = new[] { "2091-1", "2091-2" }, numerogare = "1", serie = "3" };
            DataTable classifica = controller._10_ClassificaPiùGare(impostazioni);
            Assert.Equal(new object[] { "T3", "75", "-70" }, new[] { classifica.Rows[0]["Tessera"], classifica.Rows[0]["Totale"], classifica.Rows[0]["2091-1"] });
            impostazioni.numerogare = "2";
            // With two gare both count: 75 + 70 = 145.
            Assert.Equal("145", controller._10_ClassificaPiùGare(impostazioni).Rows[0]["Totale"]);
            impostazioni.primaiscrizione = true;                                 // ROSSI in gara 2: 70 della prima iscrizione, non 71
            classifica = controller._10_ClassificaPiùGare(impostazioni);
            // Finds ROSSI by Tessera, because his row position depends on the new totals.
            int rigaRossi = 0;
            while (classifica.Rows[rigaRossi]["Tessera"].ToString() != "T1") rigaRossi++;
            Assert.Equal("70", classifica.Rows[rigaRossi]["2091-2"]);
            // Null drops the first-entry rule again before the next setting is checked.
            impostazioni.primaiscrizione = null;
            impostazioni.esclusigareinferiore = true;                            // solo chi ha tirato due gare
            // Only T3 and T1 have results in both gare, and T3 ranks first with 145.
            Assert.Equal("T3,T1", Ordine(controller._10_ClassificaPiùGare(impostazioni), "Tessera"));
        }

        [Fact]
        public void Utility_esporta_txt_e_html()
        {
            // Both are passed by ref. The exports put their error text into err, and the test
            // requires it to stay "".
            string err = "";
            string senza = "";
            // Mono (MONO_IOMAP) mappa le "\\" in apertura dei file ma non in Directory.CreateDirectory/File.Exists:
            // le cartelle si preparano (vuote) qui
            if (Directory.Exists("C:/Gestgare25/RisFitav")) Directory.Delete("C:/Gestgare25/RisFitav", true);
            Directory.CreateDirectory("C:/Gestgare25/RisFitav");
            Directory.CreateDirectory("C:/Gestgare25/PagineHTML");
            // Returns the path of the written file.
            string txt = GestGare25Utility.Class1.EsportaTXT(2091, 1, "1", "3", 0, "", ref err, ref senza);
            Assert.True(err == "", err);
            string[] righe = File.ReadAllLines(txt);
            Assert.Equal(5 + 2, righe.Length);                                       // generale + gruppo CAT B
            // Field 11 holds the name. The five rows follow the final order 5, 3, 2, 1, 4.
            Assert.Equal("GIALLI UGO,VERDI ANNA,BIANCHI LUCA,ROSSI MARIO,NERI PAOLO", string.Join(",", righe.Take(5).Select(r => r.Split(';')[11].Trim())));
            // Field 23 of P5's row is the qualification total 69, padded to three digits.
            Assert.Equal("069", righe[0].Split(';')[23]);
            // Field 12 holds each shooter's nation: P5 ITA, P3 SMR.
            Assert.Equal("ITA,SMR", string.Join(",", righe.Take(2).Select(r => r.Split(';')[12].Trim())));   // la nazione di ciascuno
            righe = File.ReadAllLines(GestGare25Utility.Class1.EsportaTXT_Squadre(2091, 1, true, "1", "3", "", ref err));
            Assert.Equal(4 + 4, righe.Length);                                       // generale + categoria squadra 1
            // Fields 9-11 of the first line: padded team position, team category, team name.
            Assert.Equal("0001;1;TEAM1", string.Join(";", righe[0].Split(';').Skip(9).Take(3).Select(c => c.Trim())));
            // In the team export the name is field 13 and the nation field 14.
            Assert.Equal("SMR", righe.First(r => r.Split(';')[13].Trim() == "VERDI ANNA").Split(';')[14].Trim());
            string html = GestGare25Utility.Class1.EsportaHTML(2091, 1, "1", "3", 0, "", ref err);
            Assert.Equal("", err);
            string testo = File.ReadAllText(html);
            // The HTML lists P5 before P4 in final order and includes the group section "CAT B".
            Assert.True(testo.IndexOf("GIALLI UGO") < testo.IndexOf("NERI PAOLO") && testo.Contains("CAT B"));
        }
    }
}
