/*
 * Drives UserController's competition workflow against the local database. It covers the program,
 * entries, squads in scrolling mode, draws and order of shooting over two days, prefixed and
 * mixed-team draws, results with score sheets and listings, and a step-by-step final. Each test
 * first calls Gara, which clears that competition's batteries, entries, day rows and squad groups,
 * writes the program through _01C_ScriviGara and returns its id for the later calls. Riga builds
 * the one-row parameter tables the controller reads by column name. The small static helpers turn
 * query results into short joined strings that the assertions compare.
 */
using System;
using System.Data;
using GestGareC_Controller;
using Xunit;

namespace GestGare.Tests
{
    // Gestione gara sul database locale; dati di Anno 2092.
    public class OperazioniTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test has its own controller.
        /// </summary>
        readonly UserController controller = new UserController();

        // tabella di una riga con i nomi di colonna come chiavi, come la costruiscono le pagine
        internal static DataTable Riga(params object[] nomiValori)
        {
            // Takes alternating name and value pairs, so the count must be even and no value may
            // be null, because each column is typed from its value's GetType.
            DataTable tabella = new DataTable();
            // The single row exists before any column is added, so each value is set on row 0 as
            // soon as its column appears.
            tabella.Rows.Add();
            for (int i = 0; i < nomiValori.Length; i += 2)
            {
                tabella.Columns.Add((string)nomiValori[i], nomiValori[i + 1].GetType());
                tabella.Rows[0][(string)nomiValori[i]] = nomiValori[i + 1];
            }
            return tabella;
        }

        // programma scritto come la pagina Programma: modalità 1 scorrere / 2 sorteggio, serie per giorno, campi
        int Gara(int gara, string modalita, int[] serie, int campi = 1)
        {
            // Children are deleted before their parents, positions before batteries and day rows
            // before entries, so the subselects still find the parent ids.
            foreach (string tabella in new[] { "batterie_posizione where idBatteria in (select ID from batterie where Anno=2092 and Gara=@p0)",
                "batterie where Anno=2092 and Gara=@p0", "iscrizioni_giorni where idIscrizioni in (select id from iscrizioni where Anno=2092 and Gara=@p0)",
                "iscrizioni where Anno=2092 and Gara=@p0", "gruppisquadre where anno=2092 and gara=@p0" })
                Db.Sql("delete from " + tabella, gara);
            // Data_Fine takes its day from the number of days, so one day ends on day 01 and two
            // days on day 02; NGiorni holds the same count.
            DataTable datiGara = Riga("Anno", 2092, "Gara", gara, "Specialita", "FO", "Data_Inizio", "2092-06-01", "Data_Fine", "2092-06-0" + serie.Length,
                "PiattelliSerie", 25, "Modalita", modalita, "ModoGara", "I", "Opzioni5", "S", "NGiorni", serie.Length, "Categorie", "EC|SE|", "Qualifiche", "M|",
                "NumeroClassifiche", 1, "Gruppo0", 1, "DesGruppo0", "ASSOLUTA", "TipoFinale0", "N", "Scelte0", "EC;M|", "Pubblica0", "S", "1-v-1", "1", "2-v-1", "2",
                "N_GruppiCampi", "1", "Gruppo 1", "1", "Gruppo 1-v", "1|2|");
            // One SerieN column per day, holding that day's series count from the array.
            for (int g = 0; g < serie.Length; g++) { datiGara.Columns.Add("Serie" + (g + 1), typeof(int)); datiGara.Rows[0]["Serie" + (g + 1)] = serie[g]; }
            // Field columns 'Campi k' get 11, 12 and so on; these come back later as the physical
            // field (CampoFisico) of the batteries.
            for (int k = 1; k <= campi; k++) { datiGara.Columns.Add("Campi " + k); datiGara.Rows[0]["Campi " + k] = (10 + k).ToString(); }
            Assert.True(controller._01C_ScriviGara(datiGara));
            return Convert.ToInt32(Db.Valore("select id from programma where Anno=2092 and Gara=@p0", gara));
        }

        bool MettiInSquadra(int id, int progressivo, int squadra, int posizione, ref string messaggio)
        {
            // Gara is fixed to 2 and massimoCompBatteria to 6, which fits the one test that uses
            // this helper.
            return controller._02C01_AggiornaBatteriaScorrere(Riga("IdGara", id, "Anno", 2092, "Gara", 2, "Giorno", 1,
                "Progressivo", progressivo, "Reiscrizione", "0", "Squadra", squadra, "Posizione", posizione, "massimoCompBatteria", 6), ref messaggio);
        }

        // per squadra del giorno: numero, tiratori, posizioni distinte
        static string PostiPerSquadra(int id, int giorno)
        {
            // Gives strings such as '1:6:6|2:4:4' (squad, shooters, distinct positions); equal
            // second and third numbers mean no two shooters share a post.
            return Db.Righe(Db.Query("select g.N_Squadra, count(*) n, count(distinct g.N_Posizione) np from iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni " +
                "where i.IdGara=@p0 and g.Giorno=@p1 and g.N_Squadra>0 group by g.N_Squadra order by g.N_Squadra", id, giorno), "|", ":");
        }

        static DataTable ParametriOrdine(int id, int giorno)
        {
            // Gara is fixed to 3, the draw test's competition; N_Campi 2 and the 09:00 start are
            // what the field-order tables read back.
            return Riga("IdGara", id, "Anno", 2092, "Gara", 3, "Giorno", giorno, "N_Campi", 2, "Durata", 30, "DurataPrima", 40,
                "OraInizio", "09:00", "SquadraPartenza", 1, "MP", "N", "Isc2G", "N", "PrimaPerSerie", "N");
        }

        // per squadra di iscrizione: squadre di tiro distinte, distanza tra le posizioni
        static string CompagniInSquadra(int id)
        {
            // 'A:1:2' means entry team A sits in one shooting squad with positions at most 2
            // apart, so its three members fill adjacent posts.
            return Db.Righe(Db.Query("select i.Squadra, count(distinct g.N_Squadra), max(g.N_Posizione)-min(g.N_Posizione) from iscrizioni i " +
                "join iscrizioni_giorni g on g.idIscrizioni=i.id where i.IdGara=@p0 and g.N_Squadra>0 and i.Squadra<>'' group by i.Squadra", id), "|", ":");
        }

        // un passo della finale: buoni per posizione, -1 per l'eliminato
        bool PassoISSF(int id, int squadra, string serie, int[] buoni)
        {
            // Row 0 holds the shared keys and the first shooter; rows added after it carry only
            // per-shooter values.
            DataTable risultati = Riga("IdGara", id, "Anno", 2092, "Gara", 6, "Campo", 1, "Giorno", 1, "Squadra", squadra, "Serie", serie, "Progressivo", 0, "Reiscrizione", "0", "Posizione", 0, "Buoni", 0);
            for (int k = 0; k < buoni.Length; k++)
            {
                if (k > 0) risultati.Rows.Add();
                // A -1 leaves that row's shooter columns unset, so the eliminated shooter gets no
                // result for this step.
                if (buoni[k] < 0) continue;
                risultati.Rows[k]["Progressivo"] = k + 1; risultati.Rows[k]["Reiscrizione"] = "0"; risultati.Rows[k]["Posizione"] = k + 1; risultati.Rows[k]["Buoni"] = buoni[k];
            }
            // Results are written before the advance step, and && skips the advance when the write
            // fails.
            return controller._06C012_ScriviRisultati(risultati) && controller._06C041_AvanzamentoISSF_NEW(risultati);
        }

        string TiratoriISSF(int id, int squadra, string serie)
        {
            DataTable batteria = null;
            // The next series' batch comes back through the ref table, and only its Progressivo
            // column is joined, e.g. '1,3,5,6'.
            controller._06C044_LeggiBatteriaISSF(id, squadra, serie, ref batteria);
            return Db.Righe(batteria, ",", "", "Progressivo");
        }

        void Iscrivi(int id, int gara, int progressivo, string categoria = "EC", string squadra = "", string sesso = "M")
        {
            // Every entry has qualification M and fee 50; the names 'TIRATORE n' are what the
            // receipts and listings are checked against.
            Assert.True(controller._02C_ScriviIscrizioni(Riga("IdGara", id, "Anno", 2092, "Gara", gara, "Progressivo", progressivo, "Reiscrizione", "0",
                "Cognome_Nome", "TIRATORE " + progressivo, "Categoria", categoria, "Qualifica", "M", "Squadra", squadra, "Sesso", sesso, "Importo_Iscrizione", 50m, "IndirizzoEMail", "")));
        }

        [Fact]
        public void Iscrizione_in_squadra_a_scorrere_con_ricevuta()
        {
            // Scrolling mode, one day, two series on that day.
            int id = Gara(2, "1", new[] { 2 });
            Iscrivi(id, 2, 1);
            // Entering progressive 1 a second time adds no day row: two distinct entries give a
            // count of 2.
            Iscrivi(id, 2, 1);
            Iscrivi(id, 2, 2);
            Assert.Equal("2", Db.Valore("select count(*) from iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni where i.IdGara=@p0", id));
            int sq = 0;
            int pos = 0;
            string msg = "";
            // With nobody placed yet, the first free slot is squad 1, position 1.
            Assert.True(controller._02C_TrovaPosizioneLibera(Riga("IdGara", id), ref sq, ref pos));
            Assert.Equal("1/1", sq + "/" + pos);
            Assert.True(MettiInSquadra(id, 1, sq, pos, ref msg));
            // Shooter 1 has two battery rows in squad 1, which matches the two series of the day.
            Assert.Equal("2", Db.Valore("select count(*) from batterie b join batterie_posizione bp on bp.idBatteria=b.ID where b.idgara=@p0 and b.Squadra=1 and bp.Progressivo=1", id));
            Assert.False(MettiInSquadra(id, 2, 1, 1, ref msg));          // posto occupato
            Assert.NotEqual("", msg);
            Assert.True(controller._02C_TrovaPosizioneLibera(Riga("IdGara", id), ref sq, ref pos));
            // With post 1 taken, the free slot moves to post 2 of the same squad.
            Assert.Equal("1/2", sq + "/" + pos);
            Assert.True(controller._02C02_ChiudiSquadra(Riga("IdGara", id, "Giorno", 1, "Squadra", 1, "Specialita", "FO")));
            Assert.False(MettiInSquadra(id, 2, 1, 2, ref msg));          // squadra chiusa
            Assert.True(controller._02C_TrovaPosizioneLibera(Riga("IdGara", id), ref sq, ref pos));
            // Once squad 1 is closed the search skips it and offers squad 2, post 1.
            Assert.Equal("2/1", sq + "/" + pos);
            Assert.False(controller._02C01_AggiornaBatteriaScorrere(Riga("IdGara", -1, "Squadra", 1, "Posizione", 1), ref msg));   // gara mancante

            int anno = 0;
            int numero = 0;
            // The receipt's year and number come back by ref and are used as the key to find the
            // receipt row.
            controller._02C1_ScriviRicevutaIscrizioni(id, 1, "0", ref anno, ref numero);
            Assert.Equal("TIRATORE 1", Db.Valore("select Cognome_Nome from ricevuteiscrizioni where Anno=@p0 and Progressivo=@p1", anno, numero));
        }

        [Fact]
        public void Sorteggio_e_ordine_di_tiro_per_due_giorni_con_rotazione_dei_campi()
        {
            // Draw mode over two days with one series each and two fields, so the physical fields
            // are 11 and 12.
            int id = Gara(3, "2", new[] { 1, 1 }, 2);
            for (int p = 1; p <= 10; p++) Iscrivi(id, 3, p);
            DataTable squadre = new DataTable();
            squadre.Columns.Add("Comp", typeof(int)); squadre.Columns.Add("Numero", typeof(int));
            // Two squads, of 6 and 4 shooters, which together take all 10 entries.
            squadre.Rows.Add(6, 1); squadre.Rows.Add(4, 1);
            DataTable categorie = new DataTable();
            categorie.Columns.Add("Cat"); categorie.Columns.Add("Qua"); categorie.Rows.Add("EC", "M");
            DataTable serie = new DataTable();
            serie.Columns.Add("Giorno 1"); serie.Columns.Add("Giorno 2"); serie.Rows.Add("1", "1");
            Assert.True(controller._03C24_ScriviGruppoSquadre(Riga("IdGara", id, "Anno", 2092, "Gara", 3, "Gruppo", 1, "Descrizione", "G1", "Squadra_Iniziale", 1,
                "Pettorale_Iniziale", 1, "Isc2Giorno", 0, "MatPom", ""), squadre, categorie, serie));
            int ret = 9;
            int numero = 0;
            DataTable testata = null;
            DataTable squadreLette = null;
            DataTable scopo = null;
            DataTable serieLette = null;
            Assert.True(controller._03C01_LeggiGruppoSquadre(Riga("IdGara", id, "Gruppo", 1, "Modo", 0), ref testata, ref squadreLette, ref scopo, ref serieLette, ref numero));
            // The read reports 10, the number of entries that fit the group's category and
            // qualification.
            Assert.Equal(10, numero);

            DataTable impegno = new DataTable();
            impegno.Columns.Add("Progressivo", typeof(int)); impegno.Columns.Add("Reiscrizione"); impegno.Columns.Add("Posizione", typeof(int)); impegno.Columns.Add("Pettorale", typeof(int));
            impegno.Rows.Add(1, "0", 4, 10);
            // Entry 1 is fixed on day 1 at squad 2, post 4, bib 10 before the draw; the check
            // after the draw shows it is still there.
            Assert.True(controller._03C_ScriviImpegno(Riga("IdGara", id, "Giorno", 1, "Specifica", "Q", "Squadra", 2), impegno));
            int gruppo = 0;
            controller._92_CalcolaGruppoTiratore(id, 1, "0", 1, ref gruppo, "N", "N", ref ret);
            Assert.Equal("1/0", gruppo + "/" + ret);
            DataTable sorteggio = Riga("IdGara", id, "Gruppo", 1, "Tot", 10, "TipoSorteggio", 1, "GaraIsc2g", false, "GaraMatPom", false, "GiornoSorteggio", 1, "Isc2G", -1, "ComponentiBatteria", 6, "MatPom", "");
            // ret 0 after a successful random draw; the failing draw in the mixed-team test
            // returns 1.
            Assert.True(controller._03C31_SorteggioCasuale(sorteggio, ref ret));
            Assert.Equal(0, ret);
            // Six shooters on six posts and four on four: the fixed entry did not collide with a
            // drawn one.
            Assert.Equal("1:6:6|2:4:4", PostiPerSquadra(id, 1));
            // Day 2 reuses the day-1 squads, placed in the post sequence 6 down to 1, which keeps
            // each squad's count.
            Assert.True(controller._03C33_SorteggioModificaSequenza(Riga("IdGara", id, "GiornoSorteggio", 2), new[] { 6, 5, 4, 3, 2, 1 }, ref ret));
            Assert.Equal("1:6:6|2:4:4", PostiPerSquadra(id, 2));
            Assert.Equal("2/4", Db.Valore("select concat(g.N_Squadra,'/',g.N_Posizione) from iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni where i.IdGara=@p0 and i.Progressivo=1 and g.Giorno=1", id));
            DataTable sorteggioLetto = controller._03C71_LeggiSorteggio(id, 1, false, false);
            // One row per squad of day 1.
            Assert.Equal(2, sorteggioLetto.Rows.Count);
            controller._03C72_StampaSorteggio(2092, 3, 1, false, sorteggioLetto);
            Assert.Equal("12", Db.Valore("select count(*) from apposorteggio where ANNO=2092 and GARA=3"));

            DataTable campiGiorno1 = null;
            DataTable campiGiorno2 = null;
            DataTable ordine = null;
            int idOti = 0;
            string msg = "";
            string[] righe = new string[100];
            Assert.False(controller._03C23_InvCampo(ParametriOrdine(id, 1), ref campiGiorno1, ref idOti, ref msg));   // nessun ordine del giorno precedente
            Assert.NotEqual("", msg);
            Assert.True(controller._03C22_SequenzaAutomatica(ParametriOrdine(id, 1), ref campiGiorno1, ref idOti));
            // Day 1 starts at 09:00 with field 1 and then 2; _03C23 builds day 2 by swapping them
            // to 2 and 1, which is why it refuses day 1, which has no earlier order.
            Assert.Equal("09:00|1|2", string.Join("|", campiGiorno1.Rows[0].ItemArray));
            Assert.True(controller._03C23_InvCampo(ParametriOrdine(id, 2), ref campiGiorno2, ref idOti, ref msg));
            Assert.Equal("09:00|2|1", string.Join("|", campiGiorno2.Rows[0].ItemArray));
            for (int g = 1; g <= 2; g++)
            {
                // Prepare then write for each day; the ordine table filled by prepare is the input
                // of write.
                Assert.True(controller._03C41_PreparaOrdTir(ParametriOrdine(id, g), g == 1 ? campiGiorno1 : campiGiorno2, ref righe, ref ordine));
                Assert.True(controller._03C45_ScriviOrdTir(ParametriOrdine(id, g), ordine));
            }
            DataTable batterie = Db.Query("select b.giorno, b.Serie, b.Campo, b.CampoFisico, count(bp.ID) from batterie b join batterie_posizione bp on bp.idBatteria=b.ID " +
                "where b.idgara=@p0 and b.Squadra=1 group by b.ID order by b.giorno", id);
            // Squad 1 shoots series 1 on field 1 (physical 11) on day 1 and series 2 on field 2
            // (physical 12) on day 2, six posts each time.
            Assert.Equal("1/1/1/11/6|2/2/2/12/6", Db.Righe(batterie, "|", "/"));
            Assert.True(controller._03C_EliminaOrdineDiTiro(Riga("IdGara", id, "Giorno", 2), ref numero));
            Assert.Equal(2, numero);
            Assert.True(controller._03C36_EliminaSorteggio(Riga("IdGara", id, "GiornoSorteggio", 2), ref numero));
            // After day 2's draw is removed, one day-2 row still has a squad.
            Assert.Equal("1", Db.Valore("select count(*) from iscrizioni_giorni g join iscrizioni i on i.id=g.idIscrizioni where i.IdGara=@p0 and g.Giorno=2 and g.N_Squadra>0", id));
            Assert.True(controller._02C_EliminaImpegni(Riga("IdGara", id), ref numero));
            Assert.Equal(2, numero);
        }

        [Fact]
        public void Sorteggio_prefissate_e_mixed_team_tengono_insieme_i_compagni()
        {
            int id = Gara(4, "2", new[] { 1 });
            // Entries 1 to 3 form team A and 4 to 6 team B, while 7 and 8 have no team; even
            // numbers are F and odd numbers M.
            for (int k = 1; k <= 8; k++) Iscrivi(id, 4, k, "EC", k <= 3 ? "A" : k <= 6 ? "B" : "", k % 2 == 0 ? "F" : "M");
            DataTable squadre = new DataTable();
            squadre.Columns.Add("Comp", typeof(int)); squadre.Columns.Add("Numero", typeof(int));
            squadre.Rows.Add(4, 2);
            DataTable categorie = new DataTable();
            categorie.Columns.Add("Cat"); categorie.Columns.Add("Qua"); categorie.Rows.Add("EC", "M");
            Assert.True(controller._03C24_ScriviGruppoSquadre(Riga("IdGara", id, "Anno", 2092, "Gara", 4, "Gruppo", 1, "Descrizione", "G1", "Squadra_Iniziale", 1,
                "Pettorale_Iniziale", 1, "Isc2Giorno", 0, "MatPom", ""), squadre, categorie, new DataTable()));
            DataTable sorteggio = Riga("IdGara", id, "Gruppo", 1, "GiornoSorteggio", 1, "ComponentiBatteria", 4, "GaraIsc2g", false, "GaraMatPom", false);
            int ret = 0;
            Assert.True(controller._03C34_SorteggioSquadrePrefissate(sorteggio, ref ret));
            // The prefixed draw keeps each team in one squad, with its three members on adjacent
            // posts.
            Assert.Equal("A:1:2|B:1:2", CompagniInSquadra(id));
            // Regroups the eight entries into four pairs, A to D, each pair joining an odd (M) and
            // an even (F) entry.
            Db.Sql("update iscrizioni set Squadra=case when Progressivo<=2 then 'A' when Progressivo<=4 then 'B' when Progressivo<=6 then 'C' else 'D' end where IdGara=@p0", id);
            Assert.True(controller._03C35_SorteggioMixedTeam(sorteggio, ref ret));
            Assert.Equal("A:1:1|B:1:1|C:1:1|D:1:1", CompagniInSquadra(id));
            // Each pair shares a squad on adjacent posts, and the row read at post 1 is male.
            Assert.Equal("M", Db.Valore("select i.Sesso from iscrizioni i join iscrizioni_giorni g on g.idIscrizioni=i.id where i.IdGara=@p0 and g.N_Posizione=1 limit 1", id));
            Iscrivi(id, 4, 9);
            // A ninth entry exceeds 2 squads of 4 posts, so the random draw fails with ret 1.
            Assert.False(controller._03C31_SorteggioCasuale(sorteggio, ref ret));   // squadre piene
            Assert.Equal(1, ret);
        }

        [Fact]
        public void Squadra_risultati_statini_ed_elenco()
        {
            int id = Gara(5, "2", new[] { 1 });
            Iscrivi(id, 5, 1);
            Iscrivi(id, 5, 2, "SE");
            // Squadra 0 asks _06C011 to create a new squad; the second row carries only
            // Progressivo and Reiscrizione.
            DataTable squadra = Riga("IdGara", id, "Anno", 2092, "Gara", 5, "Gruppo", 0, "Campo", 11, "Giorno", 1, "Squadra", 0, "Serie", "1", "Orario", "10:00",
                "Descrizione", "", "DataBatteria", "2092-06-01", "NComponenti", 2, "NFasi", 1, "Progressivo", 1, "Reiscrizione", "0");
            squadra.Rows.Add(); squadra.Rows[1]["Progressivo"] = 2; squadra.Rows[1]["Reiscrizione"] = "0";
            int sq = 0;
            int batt = 0;
            Assert.True(controller._06C011_CreaSquadra(squadra, ref sq, ref batt));
            // The new squad and battery both come back as number 1.
            Assert.Equal("1/1", sq + "/" + batt);
            // '11010' has three hits and two misses, matching Buoni 3 and Zeri 2.
            DataTable risultati = Riga("IdGara", id, "Anno", 2092, "Gara", 5, "Campo", 1, "Giorno", 1, "Squadra", sq, "Serie", "1", "Progressivo", 1, "Reiscrizione", "0",
                "Posizione", 1, "Pettorale", 1, "Buoni", 3, "Zeri", 2, "Piattelli", "11010", "Piattelli2", "");
            Assert.True(controller._06C012_ScriviRisultati(risultati));
            DataTable tiratore = null;
            Assert.True(controller._06C031_LeggiRisultatiTiratore(Riga("IdGara", id, "Progressivo", 1, "Reiscrizione", "0", "PiattelliSerie", 25), ref tiratore));
            Assert.Equal("1|Serie 1|11010|3", tiratore.Rows[0]["Serie"] + "|" + tiratore.Rows[0]["Estesa"] + "|" + tiratore.Rows[0]["Piattelli1"] + "|" + tiratore.Rows[0]["Buoni"]);

            // Rewrites series 1 as '11011', with 4 good and 1 zero; the score sheet below must
            // show the new values.
            Assert.True(controller._06C032_ScriviRisultatiTiratore(Riga("IdGara", id, "Progressivo", 1, "Reiscrizione", "0", "Serie", "1", "Piattelli1", "11011", "Piattelli2", "", "Buoni", 4, "Zeri", 1)));
            DataTable statino = controller._07_StatinoPerSquadra(2092, 5, sq, sq, "TUTTE");
            Assert.Equal(2, statino.Rows.Count);
            Assert.Equal("2092-06-01|11011|1|4", statino.Rows[0][0] + "|" + statino.Rows[0][8] + "|" + statino.Rows[0][9] + "|" + statino.Rows[0][10]);
            // The field filter '11|' picks the squad shot on field 11, so both shooters are
            // listed.
            Assert.Equal(2, controller._07_StatinoPerCampo(2092, 5, "11|", "").Rows.Count);
            // With entry 1's qualification cleared, the listing with qualification filter ''
            // returns only TIRATORE 1; TUTTE returns both, and category SE returns only TIRATORE
            // 2.
            Db.Sql("update iscrizioni set Qualifica='' where IdGara=@p0 and Progressivo=1", id);
            Assert.Equal("TIRATORE 1|TIRATORE 2", Db.Righe(controller._07_ElencoIscritti(2092, 5, "TUTTE", "TUTTE", "", "", "", "", "", "", "Cognome_Nome"), "|", "", "Cognome_Nome"));
            Assert.Equal("TIRATORE 2", Db.Righe(controller._07_ElencoIscritti(2092, 5, "SE", "TUTTE", "", "", "", "", "", "", "Cognome_Nome"), "|", "", "Cognome_Nome"));
            Assert.Equal("TIRATORE 1", Db.Righe(controller._07_ElencoIscritti(2092, 5, "TUTTE", "", "", "", "", "", "", "", "Cognome_Nome"), "|", "", "Cognome_Nome"));
            Assert.True(controller._06C013_EliminaRisultati(Riga("IdGara", id, "Giorno", 1, "Squadra", sq, "Serie", "1")));
            // Deleting the series' results leaves the squad's score sheet empty.
            Assert.Equal(0, controller._07_StatinoPerSquadra(2092, 5, sq, sq, "TUTTE").Rows.Count);
            DataTable bilancio = new DataTable();
            foreach (string colonna in new[] { "VOCI BILANCIO", "NUMERO", "ENTRATE", "USCITE", "DIFFERENZA" }) bilancio.Columns.Add(colonna);
            bilancio.Rows.Add("ISCRIZIONI", "2", "100.00", "", "100.00");
            controller._074_StampaBilancioGara(2092, 5, bilancio);
            // Printing copies the balance table into appobilancio; only the voice and income
            // columns are checked.
            Assert.Equal("ISCRIZIONI|100.00", string.Join("|", Db.Query("select VoceBilancio, Entrate from appobilancio where Anno=2092 and Gara=5").Rows[0].ItemArray));
        }

        [Fact]
        public void Finale_ISSF_avanza_passo_per_passo_con_le_eliminazioni()
        {
            int id = Gara(6, "2", new[] { 1 });
            Db.Sql("delete from finali where CODICE='T92'");
            Db.Sql("delete from finalifasi where CODICEFINALE='T92'");
            // Final T92 has three steps for six shooters: phases 1 and 2 each drop two shooters,
            // and phase 3 drops none.
            Db.Sql("insert into finali (CODICE, DESCRIZIONE, IDENTIFICATIVO, NSTEP, NTIRATORI, SPECIALITA) values ('T92','TEST','Q','3','6','FO')");
            Db.Sql("insert into finalifasi (CODICEFINALE, FASE, Piattelli, TiratoridaEscludere) values ('T92','1',25,2), ('T92','2',10,2), ('T92','3',10,0)");
            DataTable squadra = Riga("IdGara", id, "Anno", 2092, "Gara", 6, "Gruppo", 1, "Campo", 1, "Giorno", 1, "Squadra", 0, "Serie", "Q1", "Orario", "15:00",
                "Descrizione", "FINALE", "DataBatteria", "2092-06-01", "NComponenti", 6, "NFasi", 3, "Progressivo", 1, "Reiscrizione", "0");
            for (int p = 1; p <= 6; p++) { Iscrivi(id, 6, p); if (p > 1) squadra.Rows.Add(); squadra.Rows[p - 1]["Progressivo"] = p; squadra.Rows[p - 1]["Reiscrizione"] = "0"; }
            int sq = 0;
            int batt = 0;
            int numero = 0;
            Assert.True(controller._06C011_CreaSquadra(squadra, ref sq, ref batt));
            // Q1 scores 20, 15, 22, 18, 23, 21; the two lowest, progressive 2 (15) and 4 (18), are
            // dropped, so Q2 has 1, 3, 5 and 6.
            Assert.True(PassoISSF(id, sq, "Q1", new[] { 20, 15, 22, 18, 23, 21 }));
            Assert.Equal("1,3,5,6", TiratoriISSF(id, sq, "Q2"));
            // Q2 scores for the four left are 5, 9, 6, 8; progressive 1 (5) and 5 (6) are dropped,
            // leaving 3 and 6.
            Assert.True(PassoISSF(id, sq, "Q2", new[] { 5, -1, 9, -1, 6, 8 }));
            Assert.Equal("3,6", TiratoriISSF(id, sq, "Q3"));
            DataTable tiratori = null;
            string err = "";
            // Looking up the existing final by identifier Q reports 6 shooters; the unknown
            // identifier Z makes the same lookup return false.
            Assert.True(controller._06C042_LeggiISSFEsistente(id, 1, "Q", ref sq, ref batt, ref numero, ref err, ref tiratori));
            Assert.Equal(6, numero);
            Assert.False(controller._06C042_LeggiISSFEsistente(id, 1, "Z", ref sq, ref batt, ref numero, ref err, ref tiratori));
        }
    }
}
