/*
 * Opens the three full-screen WinForms boards (messages, shooting order and ranking) on monitor 1
 * and checks the text, grid cells and colours they show. The static constructor repeats the
 * start-up of the display program once for the class. Helpers write visgare settings and
 * gestgaredb data of Anno 2094, dated today through CURDATE(). Mostra shows a board and pumps its
 * message loop for a given time, so the boards' timers can load and rotate content before the
 * asserts. App.iLingua, App.dsLingua and clsINI.lstListaScreen are static and shared by all tests,
 * which is why the English test puts the language back in finally.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using GestGare25_VS;
using GestGare25_VS.Class;
using GestGareC_Controller;
using Xunit;

namespace GestGare.Tests
{
    // Display program: the three full-screen WinForms boards of 004 on monitor 1 (Xvfb),
    // with visgare settings and gestgaredb data of Anno 2094.
    public class DisplayTests
    {
        /// <summary>
        /// Runs once, before the first test of the class. A second run would add a second language
        /// table to App.dsLingua.
        /// </summary>
        static DisplayTests()
        {
            // What MainWindow does at start: the monitor list and the board texts of TAB_SETTING_LINGUA.
            UserController.ConnessioneDB_VS();
            // Opens the display connection first, since the language query runs on it.
            App.dsLingua.Tables.Add(UserController.EseguiQuery_VS("SELECT * FROM visgare.TAB_SETTING_LINGUA order by ID"));
            // The boards read their texts through this view of the first table only.
            App.dataViewLingua = App.dsLingua.Tables[0].DefaultView;
            // Monitor IDs start at 1 in Screen.AllScreens order, so monitor 1, used by every board
            // here, is the first screen.
            int i = 1;
            foreach (Screen schermo in Screen.AllScreens)
                clsINI.lstListaScreen.Add(new clsINI.ListaScreen { ID = i++, WIDTH = schermo.Bounds.Width, HEIGHT = schermo.Bounds.Height });
        }

        // A competition of Anno 2094 running today, with its entries; the old data of that Gara goes first.
        static void GaraDiOggi(int gara, params string[] nomi)
        {
            // Positions are deleted through a join with their squads before the squads themselves
            // are removed.
            Db.Sql("delete a from gestgaredb.batterie_posizione a join gestgaredb.batterie b on b.ID = a.idBatteria where b.Anno = 2094 and b.Gara = @p0", gara);
            // Clears the previous run's data of this Gara, so the squad lookup in Batteria finds a
            // single row per Serie.
            foreach (string tabella in new[] { "batterie", "programma", "iscrizioni" }) Db.Sql("delete from gestgaredb." + tabella + " where Anno = 2094 and Gara = @p0", gara);
            // Start and end are today's date, which is what lets the boards pick the competition
            // up as today's.
            Db.Sql("insert into gestgaredb.programma (Anno, Gara, Specialita, Denominazione1, Data_Inizio, Data_Fine, PiattelliSerie, Piattelli_Ind, SequenzaCampiClass) values (2094, @p0, 'FO', 'GRAN PREMIO 2094', CURDATE(), CURDATE(), 25, 50, 0)", gara);
            // Progressivo runs from 1 in the order of nomi. All entries are category A and nation
            // ITA.
            for (int p = 1; p <= nomi.Length; p++)
                Db.Sql("insert into gestgaredb.iscrizioni (Anno, Gara, Progressivo, Reiscrizione, Cognome_Nome, Categoria, Qualifica, Nazione) values (2094, @p0, @p1, 0, @p2, 'A', '', 'ITA')", gara, p, nomi[p - 1]);
        }

        // One squad of the competition on a field (data: a date or DBNull); shooters by entry number, with bib 10 + number.
        static void Batteria(int gara, int campo, string serie, object data, params int[] progBuoni)
        {
            // Batteria 3 and Squadra 7 are fixed; the shooting-order grid shows them as "Batteria
            // 3" and "Squadra 7".
            Db.Sql("insert into gestgaredb.batterie (Anno, Gara, giorno, Campo, Batteria, Squadra, Serie, data) values (2094, @p0, 1, @p1, 3, 7, @p2, @p3)", gara, campo, serie, data);
            // Posizione is 1, 2, ... in pair order and the bib is 10 + progressivo (entry 1 gets
            // 11). The squad is found by Anno, Gara and Serie, so that triple must be unique.
            for (int i = 0; i < progBuoni.Length; i += 2)
                Db.Sql("insert into gestgaredb.batterie_posizione (idBatteria, Posizione, Progressivo, reiscrizione, pettorale, buoni) select ID, @p0, @p1, 0, @p2, @p3 from gestgaredb.batterie where Anno = 2094 and Gara = @p4 and Serie = @p5",
                    i / 2 + 1, progBuoni[i], 10 + progBuoni[i], progBuoni[i + 1], gara, serie);
        }

        // Colours of a setup: text yellow (@p0) on black (@p2), title on blue (@p1) ("A;R;G;B;" as SetupClassifica writes them).
        static readonly object[] ColoriGiallo = { "255;255;255;0;", "255;0;0;128;", "255;0;0;0;" };
        static string Colori(params string[] oggetti) => string.Join(", ", Array.ConvertAll(oggetti,
            oggetto => "COLORE_" + oggetto + "_T = @p0, COLORE_" + oggetto + "_S = " + (oggetto == "TITOLO" ? "@p1" : "@p2")));

        /// <summary>
        /// Searches child controls recursively and takes the first match. An unknown name throws.
        /// </summary>
        static string Testo(Form tabellone, string nome) => tabellone.Controls.Find(nome, true)[0].Text;

        // As MainWindow.VisualizzaTutto opens a board: on the monitor's whole screen; then lets it run.
        static void Mostra(Form tabellone, int ms)
        {
            // Manual placement is set before Show, so the assigned bounds are not replaced by the
            // default start position.
            tabellone.StartPosition = FormStartPosition.Manual;
            tabellone.Bounds = Screen.AllScreens[0].Bounds;
            tabellone.Show();
            var cronometro = Stopwatch.StartNew();
            // DoEvents lets the board's timers and paints run. Each 20 ms sleep keeps the wait
            // from spinning.
            while (cronometro.ElapsedMilliseconds < ms) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            // The board must still cover the whole first screen after loading.
            Assert.Equal(Screen.AllScreens[0].Bounds, tabellone.Bounds);
        }

        [Fact]
        public void Messaggistica_mostra_a_turno_i_messaggi_del_monitor()
        {
            // Only this test's messages remain on monitor 1, so the rotation runs over exactly
            // two.
            Db.Sql("delete from visgare.MESSAGGISTICA where MONITOR = 1");
            Db.Sql("delete from visgare.TAB_CONFIGURAZIONE_MESSAGGISTICA where ID in (2094, 2095)");
            Db.Sql("delete from visgare.SETUP_MESSAGGISTICA where ID in (2094, 2095)");
            Db.Sql("insert into visgare.TAB_CONFIGURAZIONE_MESSAGGISTICA (ID, DESCRIZIONE) values (2094, 'BENVENUTI'), (2095, 'PREMIAZIONI')");
            Db.Sql("insert into visgare.SETUP_MESSAGGISTICA (ID, ID_TAB_CONFIGURAZIONE_MESSAGGISTICA, TESTO) values (2094, 2094, 'Gran Premio 2094: buona gara a tutti'), (2095, 2095, 'Premiazioni alle ore 18 in club house')");
            // Each message stays 1500 ms before the next one.
            Db.Sql("insert into visgare.MESSAGGISTICA (ID_SETUP_MESSAGGISTICA, MONITOR, FREQUENZA) values (2094, 1, '1500'), (2095, 1, '1500')");

            using (var tabellone = new FormVisMessaggistica(1))
            {
                // After 700 ms the first message is still showing.
                Mostra(tabellone, 700);
                Assert.Equal("BENVENUTI", Testo(tabellone, "txtTitle"));
                Assert.Equal("Gran Premio 2094: buona gara a tutti", Testo(tabellone, "lblMessaggio"));
                // After another 1500 ms the rotation has moved to the second message.
                Mostra(tabellone, 1500);
                Assert.Equal("Premiazioni alle ore 18 in club house", Testo(tabellone, "lblMessaggio"));
            }
        }

        // Monitor 1 shows field 29 of today with setup 2094: one squad (Batteria 3, Squadra 7) of two shooters.
        static void OrdineTiroDelCampo29()
        {
            // The shooting-order setup is rebuilt for monitor 1 on each call, so all three
            // shooting-order tests start alike.
            Db.Sql("delete from visgare.ORDINE_TIRO where MONITOR = 1");
            Db.Sql("delete from visgare.SETUP_ORDINE_TIRO where ID_TAB_CONFIGURAZIONE_ORDINE_TIRO = 2094");
            Db.Sql("insert into visgare.SETUP_ORDINE_TIRO (ID_TAB_CONFIGURAZIONE_ORDINE_TIRO, CARATTERE_FONT, CARATTERE_GRASSETTO, FONT_AUTOMATICO, FREQUENZA, BATT_INI, BATT_FIN) values (2094, 'Arial', 'True', 'SI', 20, 1, 999)");
            Db.Sql("update visgare.SETUP_ORDINE_TIRO set " + Colori("TITOLO", "TESTATA", "CAMPO", "TESTATA_BATT", "TESTATA_SQUADRA", "TESTATA_SERIE", "PETTORALE", "NOMINATIVO", "CATEGORIA") + " where ID_TAB_CONFIGURAZIONE_ORDINE_TIRO = 2094", ColoriGiallo);
            // The monitor shows today's squads of field 29 (BATC1), with setup 2094.
            Db.Sql("insert into visgare.ORDINE_TIRO (DATA_BATTERIE, ID_SETUP_ORDINE_TIRO, MONITOR, BATVISMON, BATVID, SIZE_FONT, BATC1, BATC2) values (CURDATE(), 2094, 1, '2', '1', 'M', 29, 0)");
            GaraDiOggi(1, "ROSSI MARIO", "BIANCHI LUCA");
            // P2 is SMR and P1 stays ITA, so each row has to show its own shooter's nation.
            Db.Sql("update gestgaredb.iscrizioni set Nazione = 'SMR' where Anno = 2094 and Gara = 1 and Progressivo = 2");
            // Both shooters are in positions 1 and 2 with 0 hits. The squad is dated today.
            Batteria(1, 29, "A", DateTime.Today, 1, 0, 2, 0);
        }

        [Fact]
        public void OrdiniTiro_mostra_le_batterie_di_oggi_del_campo()
        {
            OrdineTiroDelCampo29();
            using (var tabellone = new FormVisOrdiniTiro(1))
            {
                Mostra(tabellone, 1000);
                Assert.StartsWith("ORDINE DI TIRO", Testo(tabellone, "txtTitle"));
                // The second title line is the discipline, padded with spaces, then the field.
                Assert.Equal("FO     CAMPO 29", Testo(tabellone, "txtTitle1"));
                var griglia = (DataGridView)tabellone.Controls.Find("dGridV1", true)[0];
                // Row 0 is the squad header: batteria, squad, series.
                Assert.Equal(new[] { "Batteria 3", "Squadra 7", "Serie A" }, new[] { griglia[0, 0].Value + "", griglia[1, 0].Value + "", griglia[2, 0].Value + "" });
                // Row 1 is the first shooter: bib 11, name, nation.
                Assert.Equal(new[] { "11", "ROSSI MARIO", "ITA" }, new[] { griglia[0, 1].Value + "", griglia[1, 1].Value + "", griglia[2, 1].Value + "" });
                Assert.Equal("BIANCHI LUCA", griglia[1, 2].Value + "");
                // Esc closes the board
                typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(tabellone, new object[] { new KeyEventArgs(Keys.Escape) });
                Assert.True(tabellone.IsDisposed);
            }
        }

        // In English (App.iLingua 3) the squad header row still takes the COLORE_TESTATA_SQUADRA colours.
        [Fact]
        public void OrdiniTiro_in_inglese_colora_la_testata_della_squadra()
        {
            OrdineTiroDelCampo29();
            // A green squad-header background, so the English header can be checked for this
            // colour.
            Db.Sql("update visgare.SETUP_ORDINE_TIRO set COLORE_TESTATA_SQUADRA_S = '255;0;128;0;' where ID_TAB_CONFIGURAZIONE_ORDINE_TIRO = 2094");
            // Language 3 is English. It is put back to 4 in finally, because App.iLingua is
            // static.
            App.iLingua = 3;
            try
            {
                using (var tabellone = new FormVisOrdiniTiro(1))
                {
                    Mostra(tabellone, 1000);
                    var griglia = (DataGridView)tabellone.Controls.Find("dGridV1", true)[0];
                    Assert.Equal("Squad 7", griglia[1, 0].Value + "");
                    Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 128, 0), griglia[1, 0].Style.BackColor);
                }
            }
            finally
            {
                App.iLingua = 4;
            }
        }

        // A squad with an empty slot (positions 1 and 3): one blank row stands for position 2, then the third shooter.
        [Fact]
        public void OrdiniTiro_lascia_vuota_la_posizione_mancante()
        {
            OrdineTiroDelCampo29();
            // Moves P2 to position 3, leaving position 2 empty.
            Db.Sql("update gestgaredb.batterie_posizione a join gestgaredb.batterie b on b.ID = a.idBatteria set a.Posizione = 3 where b.Anno = 2094 and b.Gara = 1 and a.Progressivo = 2");
            using (var tabellone = new FormVisOrdiniTiro(1))
            {
                Mostra(tabellone, 1000);
                var griglia = (DataGridView)tabellone.Controls.Find("dGridV1", true)[0];
                // Row 2 is the blank row for position 2. Row 3 is P2 with bib 12.
                Assert.Equal(new[] { "11", "", "12" }, new[] { griglia[0, 1].Value + "", griglia[0, 2].Value + "", griglia[0, 3].Value + "" });
            }
        }

        // Monitor 1 shows the general ranking of competition gara (2094), scrolling after ritardoScorrimento ms.
        private static void ClassificaGeneraleSulMonitor1(int gara, int ritardoScorrimento)
        {
            Db.Sql("delete from visgare.GRUPPI where MONITOR = 1");
            // One general individual group for gara on monitor 1, using setup 2094.
            Db.Sql("insert into visgare.GRUPPI (GRUPPO, SPECIALITA, GARA, ORDINE, DATA, MONITOR, Descrizione, ID_SETUP_CLASSIFICA, SIZE_FONT) values ('GENERALE I', 'FOSSA OLIMPICA', @p0, 1, '2094-06-01', 1, 'GENERALE INDIVIDUALE', 2094, 'P')", gara);
            Db.Sql("delete from visgare.SETUP_CLASSIFICA where ID_TAB_CONFIGURAZIONE_CLASSIFICA = 2094");
            // RITARDO_SCO sets how many ms the board waits before it scrolls.
            Db.Sql("insert into visgare.SETUP_CLASSIFICA (ID_TAB_CONFIGURAZIONE_CLASSIFICA, CARATTERE_FONT, CARATTERE_GRASSETTO, FONT_AUTOMATICO, FREQUENZA, RITARDO_SCO) values (2094, 'Arial', 'True', 'SI', 10, @p0)", ritardoScorrimento);
            Db.Sql("update visgare.SETUP_CLASSIFICA set " + Colori("TITOLO", "TESTATA", "TESTATA_CLASS", "SPECIALITA", "POSIZIONE", "PETTORALE", "NOMINATIVO", "CATEGORIA", "TOTALI", "SERIE", "PETTORALE_PREMIO") + " where ID_TAB_CONFIGURAZIONE_CLASSIFICA = 2094", ColoriGiallo);
        }

        [Fact]
        public void Classifica_mostra_la_classifica_della_gara_di_oggi()
        {
            // Totals over the two series: ROSSI 23 + 24 = 47, VERDI 21 + 25 = 46, BIANCHI 25 + 20
            // = 45.
            GaraDiOggi(2, "ROSSI MARIO", "BIANCHI LUCA", "VERDI ANNA");
            // DBNull leaves the squad date empty.
            Batteria(2, 28, "1", DBNull.Value, 1, 23, 2, 25, 3, 21);
            Batteria(2, 28, "2", DBNull.Value, 1, 24, 2, 20, 3, 25);
            ClassificaGeneraleSulMonitor1(2, 2000);

            using (var tabellone = new FormVisClassifica(1))
            {
                var griglia = (DataGridView)tabellone.Controls.Find("dataGridView1", true)[0];
                // Load makes the scrolling list 300000 px tall; X11/libgdiplus paint at most 32767 px.
                tabellone.Load += (o, e) => griglia.Height = 30000;
                Mostra(tabellone, 3500);
                var righe = new System.Collections.Generic.List<string>();
                // Cells 1, 3, 5, 6 and 7 are position, nation and name, total, then the two
                // series.
                foreach (DataGridViewRow riga in griglia.Rows) righe.Add(riga.Cells[1].Value + " " + riga.Cells[3].Value + " " + riga.Cells[5].Value + " " + riga.Cells[6].Value + " " + riga.Cells[7].Value);
                Assert.Contains("1 (ITA) ROSSI MARIO 47 23 24", righe);
                Assert.Contains("2 (ITA) VERDI ANNA 46 21 25", righe);
                Assert.Contains("3 (ITA) BIANCHI LUCA 45 25 20", righe);
            }
        }

        // No competition of today for the monitor: the board stays empty and keeps reloading, so a competition that
        // starts later shows on it.
        [Fact]
        public void Classifica_vuota_si_ricarica_e_mostra_la_gara_che_inizia()
        {
            // One shooter with 22 in gara 4.
            GaraDiOggi(4, "GIALLI PAOLO");
            Batteria(4, 27, "1", DBNull.Value, 1, 22);
            // Dated tomorrow, gara 4 is not today's competition, so the board starts empty.
            Db.Sql("update gestgaredb.programma set Data_Inizio = CURDATE() + INTERVAL 1 DAY, Data_Fine = CURDATE() + INTERVAL 1 DAY where Anno = 2094 and Gara = 4");
            // A 200 ms delay keeps the reloads frequent within the test's waits.
            ClassificaGeneraleSulMonitor1(4, 200);

            using (var tabellone = new FormVisClassifica(1))
            {
                var griglia = (DataGridView)tabellone.Controls.Find("dataGridView1", true)[0];
                // each reload makes the list 300000 px tall; X11/libgdiplus paint at most 32767 px.
                griglia.SizeChanged += (o, e) => { if (griglia.Height > 30000) griglia.Height = 30000; };
                Mostra(tabellone, 1000);
                Assert.Equal(0, griglia.RowCount);
                // The gara now starts today, and the next reload of the board picks it up.
                Db.Sql("update gestgaredb.programma set Data_Inizio = CURDATE(), Data_Fine = CURDATE() where Anno = 2094 and Gara = 4");
                Mostra(tabellone, 2000);
                var righe = new System.Collections.Generic.List<string>();
                foreach (DataGridViewRow riga in griglia.Rows) righe.Add(riga.Cells[1].Value + " " + riga.Cells[3].Value + " " + riga.Cells[5].Value);
                // Position 1, nation with name, and the total of 22.
                Assert.Contains("1 (ITA) GIALLI PAOLO 22", righe);
            }
        }
    }
}
