/*
 * Drives UserController with tables shaped as the pages build them, using Anno 2096 data. Gara
 * saves a competition from a one-row table made by OperazioniTests.Riga and returns its programma
 * id. The first test reads that competition back through LeggiGara and LeggiGaraDettagli. The
 * second creates a squad on a typed field, writes one result and reads the squad sheet.
 */
using System;
using System.Data;
using GestGareC_Controller;
using Xunit;

namespace GestGare.Tests
{
    // Valori del controller letti dalle pagine come le pagine li leggono; dati di Anno 2096.
    public class ControllerJoinTests
    {
        readonly UserController controller = new UserController();

        /// <summary>
        /// Builds a one-row table from alternating column names and values.
        /// </summary>
        static DataTable Riga(params object[] nomiValori) => OperazioniTests.Riga(nomiValori);

        /// <summary>
        /// Removes the gara's squads and their positions, then saves it again. Saving an Anno/Gara
        /// that already exists updates that row.
        /// </summary>
        int Gara(int gara)
        {
            Db.Sql("delete from batterie_posizione where idBatteria in (select ID from batterie where Anno=2096 and Gara=@p0)", gara);
            Db.Sql("delete from batterie where Anno=2096 and Gara=@p0", gara);
            Assert.True(controller._01C_ScriviGara(Riga("Anno", 2096, "Gara", gara, "Specialita", "FO", "Data_Inizio", "2096-06-01", "Data_Fine", "2096-06-02",
                "PiattelliSerie", 25, "Modalita", "2", "ModoGara", "I", "NGiorni", 2, "Serie1", 1, "Serie2", 1, "Campi 1", "11", "Campi 2", "12",
                "Categorie", "EC|SE|", "NumeroClassifiche", 1, "Gruppo0", 1, "Scelte0", "EC;M|",
                "N_GruppiCampi", "1", "Gruppo 1", "1", "Gruppo 1-v", "1|2|", "12-v-1", "3", "11-v-1", "4")));
            // The programma id is what the squad calls take as IdGara.
            return Convert.ToInt32(Db.Valore("select id from programma where Anno=2096 and Gara=@p0", gara));
        }

        [Fact]
        public void Pagina_Programma_rilegge_modalita_giorni_e_gruppi_di_campi()
        {
            // Starts with no programma row, so the count below proves the second save updated
            // rather than added.
            Db.Sql("delete from programma where Anno=2096 and Gara=1");
            Gara(1);
            Gara(1);   // salvata di nuovo: la stessa gara, aggiornata
            Assert.Equal("1", Db.Valore("select count(*) from programma where Anno=2096 and Gara=1"));
            DataTable gara = null;
            DataTable giorni = null;
            DataTable categorie = null;
            DataTable qualifiche = null;
            DataTable speciali = null;
            DataTable gruppi = null;
            DataTable rotazione = null;
            DataTable campi = null;
            DataTable gruppiCampi = null;
            Assert.True(controller.LeggiGara(2096, 1, ref gara, ref giorni, ref categorie, ref qualifiche, ref speciali, ref gruppi));
            // Modalita "2" is read back as "Sorteggio", and NGiorni comes back as Totale_Giorni.
            Assert.Equal("Sorteggio|2", gara.Rows[0]["Modalita"] + "|" + gara.Rows[0]["Totale_Giorni"]);
            // "EC|SE|" gives two category rows.
            Assert.Equal(2, categorie.Rows.Count);
            Assert.Equal("EC;M|", gruppi.Rows[0]["Scelte"]);
            Assert.True(controller.LeggiGaraDettagli("2096", "1", ref rotazione, ref campi, ref gruppiCampi));
            // Cells are read by position where the page reads them by position.
            Assert.Equal("1|1|2|11|12", gruppiCampi.Rows[0][5] + "|" + gruppiCampi.Rows[0][8] + "|" + gruppiCampi.Rows[0]["Campo"]);
            Assert.Equal("3|4", rotazione.Rows[0][3]);   // celle della rotazione nell'ordine delle colonne della pagina
            // A gara with no programma row makes LeggiGara return false.
            Assert.False(controller.LeggiGara(2096, 999, ref gara, ref giorni, ref categorie, ref qualifiche, ref speciali, ref gruppi));
        }

        [Fact]
        public void Squadra_sul_campo_digitato_e_statino_col_pettorale()
        {
            int id = Gara(2);
            // Turns the typed field "12" into the value stored in batterie.Campo. campoStri turns
            // it back into "12".
            int campo = controller.campoInt(id, "12");
            int sq = 0;
            int batt = 0;
            // sq and batt come back by ref from the new squad. Writing the results needs sq.
            Assert.True(controller._06C011_CreaSquadra(Riga("IdGara", id, "Campo", campo, "Giorno", 1, "Squadra", 0, "Serie", "1", "DataBatteria", "2096-06-01"), ref sq, ref batt));
            Assert.Equal("12", controller.campoStri(id, Convert.ToInt32(Db.Valore("select Campo from batterie where idgara=@p0", id))));
            Assert.True(controller._06C012_ScriviRisultati(Riga("IdGara", id, "Squadra", sq, "Serie", "1", "Progressivo", 0, "Posizione", 1, "Pettorale", 7, "Buoni", 20, "Zeri", 5)));
            // Column 13 of the squad sheet is the bib, 7, from the result just written.
            Assert.Equal("7", controller._07_StatinoPerSquadra(2096, 2, sq, sq, "TUTTE").Rows[0][13].ToString());
        }
    }
}
