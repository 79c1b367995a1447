/*
 * Checks UserController on four fronts: licence and activation keys, turning federation JSON
 * replies into model objects, turning result and order-of-shooting models into JSON, and the text
 * of the backup dump command. Only the activation-file test touches anything outside the test. It
 * works on a file under the user's application data, saves that file's content first, and restores
 * or deletes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GestGareC_Controller;
using GestGareC_Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GestGare.Tests
{
    // Licence members, federation messages and backup.
    public class LicenzaFidisTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test starts with its own
        /// controller.
        /// </summary>
        readonly UserController controller = new UserController();

        [Fact]
        public void Codice_di_attivazione_digitato_rifiutato()
        {
            // the Licenza window (and MainWindow at start) accepts a typed code only if it equals
            // GenerateActivationKey(licence code); the vendor's secret is not in the tree, so no code may match
            string codice = controller.GenerateLicenseKey();
            // The activation key of a newly generated licence code comes back null, and a typed
            // string is never equal to null, so every typed code is refused.
            Assert.Null(controller.GenerateActivationKey(codice));
        }

        [Fact]
        public void File_di_attivazione_vuoto_non_e_una_licenza()
        {
            // the start's auto-generate branch (MainWindow.WindowLoaded) stores GenerateActivationKey's null: the empty file it
            // leaves must load as no activation key, so the next start asks for the licence again
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GestGare25", "licenzahs.key");
            // Keeps the file's current content, or null when there is none, so the finally block
            // can put it back or remove the file the test made.
            string precedente = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                controller.SaveEncryptedLicenseHS(controller.GenerateActivationKey(controller.GenerateLicenseKey()));
                // A null key is written as an empty file rather than skipped, so the file exists
                // and loading must treat empty content as no key.
                Assert.Equal("", File.ReadAllText(file));
                Assert.Null(controller.LoadEncryptedLicenseHS());
            }
            finally
            {
                // With no file before the test, the empty one it wrote is removed and cannot make
                // later starts ask for the licence.
                if (precedente == null) File.Delete(file);
                else File.WriteAllText(file, precedente);
            }
        }

        [Fact]
        public void Risposte_federali_lette()
        {
            // Each reader takes the raw reply text and returns typed objects; the joined strings
            // let one assertion check several fields at once, nested ones such as
            // legalResidence.address included.
            Assert.Equal("abc", controller.login("{\"token\":\"abc\"}").Token);
            var asd = controller.getAsd("[{\"asdCode\":\"PG01\",\"asdDescription\":\"TAV\",\"asdAffStatus\":\"A\",\"legalResidence\":{\"address\":\"Via 1\",\"city\":\"Roma\"}}]");
            Assert.Equal("PG01 TAV A Via 1 Roma", string.Join(" ", asd[0].AsdCode, asd[0].AsdDescription, asd[0].AsdAffStatus, asd[0].LegalResidence.Address, asd[0].LegalResidence.City));
            // Competition types come wrapped in a data object, while the ASD, comune, province and
            // member replies are bare arrays.
            var ct = controller.getCompetitionType("{\"data\":[{\"id\":\"3\",\"name\":\"GP\",\"type\":\"N\",\"status\":\"A\",\"corporate\":true}]}");
            Assert.True(ct[0].corporate && ct[0].name == "GP");
            Assert.Equal("RM", controller.getComuni("[{\"id\":1,\"nome\":\"Roma\",\"siglaProvincia\":\"RM\",\"codiceIstat\":\"058091\"}]")[0].SiglaProvincia);
            Assert.Equal("Lazio", controller.getProvince("[{\"id\":1,\"nome\":\"Roma\",\"regione\":{\"nome\":\"Lazio\"},\"codice\":\"RM\"}]")[0].Regione.Nome);
            var membri = controller.getMembers("[{\"data\":{\"personalInfo\":{\"lastName\":\"ROSSI\",\"cf\":\"X\"},\"sportingInfo\":{\"code\":\"T1\",\"specialitiesDetail\":[{\"speciality\":\"FO\",\"category\":\"EC\",\"qualification\":\"M\"}]}}}]");
            Assert.Equal("ROSSI T1 EC", membri[0].Data.PersonalInfo.LastName + " " + membri[0].Data.SportingInfo.Code + " " + membri[0].Data.SportingInfo.SpecialitiesDetail[0].Category);
            // First() takes the one parsed competition; numberPlates is read through a lowercase
            // member, the other fields in PascalCase.
            var gara = controller.getCompetition("[{\"competitionCode\":\"C1\",\"speciality\":\"FO\",\"qualifications\":[\"M\"],\"groups\":[{\"groupIdSIF\":\"7\",\"groupName\":\"ASSOLUTA\"}],\"numberPlates\":100}]").First();
            Assert.Equal("C1 FO M 7 100", string.Join(" ", gara.CompetitionCode, gara.Speciality, gara.Qualifications[0], gara.Groups[0].GroupIdSIF, gara.numberPlates));
        }

        [Fact]
        public void Json_inviati_con_i_membri_degli_oggetti()
        {
            // Models are built in memory, serialized by the controller and parsed back with
            // JObject, so the checks go by JSON property name and not by text layout.
            var pos = new Position { n = 1, code = "T1", seriePt = new List<int> { 25, 24 }, totPt = 49 };
            var ind = JObject.Parse(controller.json_individuale(new Root { asdCode = "PG01", competitionCode = "C1", isDefinitive = "1",
                classifications = new List<Classification> { new Classification { groupIdSIF = "7", positions = new List<Position> { pos } } } }));
            // The path picks seriePt[1], the second series value 24, and totPt 49 exactly as set
            // on the model (25 + 24).
            Assert.Equal("PG01/1/7/T1/24/49", string.Join("/", ind["asdCode"], ind["isDefinitive"], ind["classifications"][0]["groupIdSIF"],
                ind["classifications"][0]["positions"][0]["code"], ind["classifications"][0]["positions"][0]["seriePt"][1], ind["classifications"][0]["positions"][0]["totPt"]));

            var sq = JObject.Parse(controller.json_squadra(new RootSq { competitionCode = "C1", classifications = new List<ClassificationSq> { new ClassificationSq { groupIdGG = "300",
                teamPosition = new List<TeamPositionSq> { new TeamPositionSq { teamCode = "A", teamPt = "140", shootersDetail = new List<ShooterDetailSq> { new ShooterDetailSq { codeMC = "M1" } } } } } } }));
            Assert.Equal("300/A/140/M1", string.Join("/", sq["classifications"][0]["groupIdGG"], sq["classifications"][0]["teamPosition"][0]["teamCode"],
                sq["classifications"][0]["teamPosition"][0]["teamPt"], sq["classifications"][0]["teamPosition"][0]["shootersDetail"][0]["codeMC"]));

            var odt = JObject.Parse(controller.json_odt(new OdtApi { competitionCode = "2090-1", so = new List<So> { new So { day = "2090-05-01",
                detail = new List<Detail> { new Detail { field = "3", squad = "2", post = "1", bibNumber = "10", code = "T1", battery = "B4" } } } } }));
            var dettaglio = odt["so"][0]["detail"][0];
            Assert.Equal("2090-1/2090-05-01/3/2/1/10/T1/B4", string.Join("/", odt["competitionCode"], odt["so"][0]["day"], dettaglio["field"], dettaglio["squad"], dettaglio["post"], dettaglio["bibNumber"], dettaglio["code"], dettaglio["battery"]));
        }

        [Fact]
        public void Backup_comando_di_dump_della_connessione()
        {
            // chiamata_backup writes the dump command for database gestpremi and the given
            // mysqldump path to a file and returns that file's path; the test reads the command,
            // it does not run it.
            string file = controller.chiamata_backup("gestpremi", "/usr/bin/mysqldump");
            string comando = File.ReadAllText(file);
            // The expected text holds the local connection's host, port and credentials, so
            // changing those settings in the controller breaks this check.
            Assert.Contains("\"/usr/bin/mysqldump\" --host=127.0.0.1 --port=3306 --user=gestgare --password=gestgare gestpremi", comando);
        }
    }
}
