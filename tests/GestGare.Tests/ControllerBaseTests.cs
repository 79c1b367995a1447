/*
 * Calls UserController's base helpers against the database configured for the tests: INI reading
 * and writing, file and string encryption, the client configuration file, error logging, the
 * per-squad category pivot, generic insert/update/delete driven by DataTables, time normalisation
 * and field lookup. Seeded rows use Anno 2090 and are deleted before insert, so each test can
 * rerun. NuovaGara adds a bare programma and returns its Id for the tests that need one.
 */
using System;
using System.Data;
using System.IO;
using GestGareC_Controller;
using Xunit;

namespace GestGare.Tests
{
    // Controller base against the local database; data of Anno 2090.
    public class ControllerBaseTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own controller and its
        /// statoErrore starts fresh.
        /// </summary>
        readonly UserController controller = new UserController();

        int NuovaGara(int gara)
        {
            // Delete before insert keeps one programma per gara number on reruns, so the Id read
            // back is unique.
            Db.Sql("delete from programma where Anno = 2090 and Gara = @p0", gara);
            Db.Sql("insert into programma (Anno, Gara, Specialita, Data_Inizio, Data_Fine) values (2090, @p0, 'FO', '2090-05-01', '2090-05-02')", gara);
            return Convert.ToInt32(Db.Valore("select Id from programma where Anno = 2090 and Gara = @p0", gara));
        }

        [Fact]
        public void Ini_scritto_si_rilegge()
        {
            // A random name keeps runs apart; the file lands in the application base folder, where
            // it is deleted at the end.
            string file = "test_base_" + Guid.NewGuid().ToString("N") + ".ini";
            controller.scrivi_ini_File(file, "Generale", "Path", @"C:\GestGare25\GestGareC_Stampe.exe");
            controller.scrivi_ini_File(file, "Generale", "Logo", "logo.png");
            Assert.Equal(@"C:\GestGare25\GestGareC_Stampe.exe", controller.leggi_ini_File(file, "Generale", "Path"));
            Assert.Equal("", controller.leggi_ini_File(file, "Generale", "Manca"));
            // The no_cry reader is expected not to return the plain value written, unlike
            // leggi_ini_File.
            Assert.NotEqual("logo.png", controller.leggi_ini_File_no_cry(file, "Generale", "Logo"));
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
        }

        [Fact]
        public void Copia_gara_cifrata_e_configurazione_client_si_rileggono()
        {
            string percorso = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Accented characters check that encryption and decryption keep the text's encoding,
            // since the output is parsed as XML.
            File.WriteAllText(percorso + ".xml", "<Gara Anno=\"2090\">àè</Gara>");
            controller.CriptaFile(percorso + ".xml", percorso + ".gg25", "K1");
            Assert.DoesNotContain("Gara", File.ReadAllText(percorso + ".gg25"));
            controller.DecriptaFile(percorso + ".gg25", percorso + ".out", "K1");
            Assert.Equal("2090", System.Xml.Linq.XDocument.Load(percorso + ".out").Root.Attribute("Anno").Value);
            // An apostrophe checks that the string round trip keeps quote characters.
            Assert.Equal("p'wd", controller.decripta(controller.cripta("p'wd", "K2"), "K2"));

            // scrivi_conf writes the server address and user encrypted into section Generale, plus
            // the support-mail account in PostaAssistenza; AES_Decrypt with the same key reads
            // them back.
            controller.scrivi_conf("10.0.0.5", percorso + ".ini");
            var ini = new GestGareC_Model.IniFile(percorso + ".ini");
            Assert.Equal("10.0.0.5/gestgare", UserController.AES_Decrypt(ini.Read("IP", "Generale"), "AES_KEY_PLACEHOLDER") + "/" + UserController.AES_Decrypt(ini.Read("Utente", "Generale"), "AES_KEY_PLACEHOLDER"));
            // the client sends the support mail with the same account
            Assert.Equal("sender@mail.example", UserController.AES_Decrypt(ini.Read("Utente", "PostaAssistenza"), "AES_KEY_PLACEHOLDER"));
            // Removes the .xml, .gg25, .out and .ini files that share the random name.
            foreach (string creato in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(percorso) + ".*")) File.Delete(creato);
        }

        [Fact]
        public void Errore_registrato_in_errori()
        {
            int id = NuovaGara(2);
            string des = "errore " + Guid.NewGuid().ToString("N");
            // The error goes to the errori table with this gara's Anno and Gara; the random
            // description finds exactly that row.
            controller._99_ScriviErrore(id, "Test", "Errore_registrato", des);
            Assert.True(controller.statoErrore);
            DataTable dt = Db.Query("select Anno, Gara, Modulo from errori where Descrizione = @p0", des);
            Assert.Equal("2090/2/Test", dt.Rows[0][0] + "/" + dt.Rows[0][1] + "/" + dt.Rows[0][2]);
        }

        [Fact]
        public void Pivot_conta_iscritti_per_squadra_e_categoria()
        {
            Db.Sql("delete from iscrizioni where Anno = 2090 and Gara = 3");
            // Squad A has 2 EC and 1 PR, squad B has 1 PR; the pivot gives one row per squad and
            // one column per category.
            Db.Sql("insert into iscrizioni (Anno, Gara, Progressivo, Reiscrizione, Squadra, Categoria) values " +
                "(2090, 3, 1, '0', 'A', 'EC'), (2090, 3, 2, '0', 'A', 'EC'), (2090, 3, 3, '0', 'A', 'PR'), (2090, 3, 4, '0', 'B', 'PR')");
            DataTable dt = controller.EseguiQueryPivot(2090, 3);
            Assert.Equal("A", dt.Rows[0][0]);
            Assert.Equal(2L, Convert.ToInt64(dt.Rows[0]["EC"]));
            Assert.Equal(1L, Convert.ToInt64(dt.Rows[1]["PR"]));
            // A category missing from a squad comes back as 0, not null.
            Assert.Equal(0L, Convert.ToInt64(dt.Rows[1]["EC"]));
        }

        [Fact]
        public void Insert_update_delete_generici()
        {
            Db.Sql("delete from tabcategorie where Codice = 'Z90'");
            DataTable riga = new DataTable();
            riga.Columns.Add("Codice"); riga.Columns.Add("Descrizione"); riga.Columns.Add("Sequenza", typeof(int));
            riga.Rows.Add("Z90", "PROVA", 7);
            DataTable chiave = new DataTable();
            chiave.Columns.Add("Codice"); chiave.Rows.Add("Z90");

            // The Z90 row was deleted just above, so this call has to create it from riga.
            Assert.True(controller.EseguiUpdateGenerico("tabcategorie", riga));
            riga.Rows[0]["Descrizione"] = "MODIFICATA";
            // chiave names the key column and value that select the row to update with riga's
            // values.
            Assert.True(controller.EseguiUPGenerico("tabcategorie", riga, chiave));
            Assert.Equal("MODIFICATA/7", Db.Valore("select concat(Descrizione, '/', Sequenza) from tabcategorie where Codice = 'Z90'"));
            Assert.True(controller.EseguiDeleteGenerico("tabcategorie", chiave));
            Assert.Equal(0, Db.Query("select * from tabcategorie where Codice = 'Z90'").Rows.Count);
        }

        [Fact]
        public void Ora_digitata_normalizzata_e_campo_fuori_gara_zero()
        {
            // Digits with or without a separator become HH:MM: "930" and "9.30" give 09:30, "14:5"
            // gives 14:05, and an out-of-range hour gives an empty string.
            Assert.Equal(new[] { "09:30", "09:30", "14:05", "" }, new[] { controller.CheckOra("930"), controller.CheckOra("9.30"), controller.CheckOra("14:5"), controller.CheckOra("25:00") });
            int id = NuovaGara(4);
            Db.Sql("delete from programma_campi where idprogramma = @p0", id);
            Db.Sql("insert into programma_campi (idprogramma, Sequenza, Campo) values (@p0, 1, 3)", id);
            // Field 3 is listed for this programma and comes back as 3; field 5 is not and gives
            // 0. campoStri returns the field at Sequenza 1.
            Assert.Equal(new[] { 3, 0 }, new[] { controller.campoInt(id, "3"), controller.campoInt(id, "5") });
            Assert.Equal("3", controller.campoStri(id, 1));
        }
    }
}
