/*
 * Imports a race from an exported file into the database as a new race of the current year. The
 * input file is turned into a readable XML copy under a fixed folder. Every Record element is then
 * read in document order and becomes an INSERT into the table named by its parent element.
 * Exported keys are not reused. The race gets a fresh Anno and Gara number, child rows point to
 * the new programma id, and per-table dictionaries translate exported parent ids into the ids the
 * database assigned. For this to work, parent records must come before their children in the file.
 */
using GestGareC_Controller;
using GestGareC_Model;
using GestGareC_Model.Enumerables;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per Utilita.xaml
    /// </summary>
    public partial class Utilita : Page
    {
        /// <summary>
        /// Runs the whole import for one file path and reports the outcome only through message
        /// boxes, since it returns nothing. The flow is: obtain the XML copy, choose the new race
        /// number, walk every Record, then delete the copy. A failed programma insert shows the
        /// failure message and stops early. Exceptions from parsing, missing elements or unknown
        /// parent ids are not caught here. They reach the caller, and the temporary XML copy stays
        /// on disk.
        /// </summary>
        private void importagara(string file)
        {
            // Fixed work folder on the C: drive where the readable XML copy is written before
            // parsing. Windows accepts the forward slashes as path separators.
            string pathBACKUP = "C:/" + "GestGare25/" + "CopiaGara/";
            string pathBACKUPFile = "";
            //Crea se non esiste 
            if (Directory.Exists(pathBACKUP) == false)
            {
                // CreateDirectory also creates any missing parent folder, so GestGare25 does not
                // need to exist beforehand.
                Directory.CreateDirectory(pathBACKUP);
            }

            // The file name is local time in yyyyMMdd_HHmmss form: eight date digits, an
            // underscore, six time digits, then .xml. Each import in a different second gets its
            // own file.
            pathBACKUPFile = pathBACKUP + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xml";


            // The controller receives the input file, the target path and a password string. The
            // next line loads pathBACKUPFile, so this call must leave a complete XML document
            // there, otherwise XDocument.Load throws and nothing is imported.
            MainWindow._controller.DecriptaFile(file, pathBACKUPFile, "<file-encryption-password>");

            // The whole document is loaded into memory once. Both the header read and the Record
            // enumeration below work on this same tree.
            XDocument xdoc = XDocument.Load(pathBACKUPFile);
            // XDocument.Element only looks at the root, so this is non-null only when the root
            // element itself is named Gara. Otherwise AnnoExport and GaraExport stay empty
            // strings.
            var AnnoGarExport = xdoc.Element("Gara");
            string AnnoExport = "";
            string GaraExport = "";
            if (AnnoGarExport != null)
            {
                // Ottieni i valori di "Anno" e "Gara"
                AnnoExport = AnnoGarExport.Element("Anno")?.Value;
                // The null-conditional ?. makes a missing Anno or Gara child give null instead of
                // throwing.
                GaraExport = AnnoGarExport.Element("Gara")?.Value;

                Console.WriteLine("Anno: " + AnnoExport + ", Gara: " + GaraExport);
            }

            // Finds the highest Gara number already stored for the current year. Ordering
            // descending with LIMIT 0,1 returns at most one row. The year is built from the four
            // digits of DateTime.Now and compared as an unquoted number.
            var talleTableGara = MainWindow._controller.EseguiQuery("select Gara from gestgaredb.programma where Anno = " + DateTime.Now.ToString("yyyy") + " order by gara desc limit 0,1");

            // Default for a year with no races yet: the first imported race gets Gara 1. Annogara
            // and GaraNew replace the exported Anno and Gara in every table that carries them, so
            // the imported race takes the next number of the current year whatever year it had
            // before.
            int GaraNew = 1;
            int Annogara = DateTime.Now.Year;

            if (talleTableGara.Rows.Count != 0)
            {
                // Next free number for the year. For example, a top row of 7 gives GaraNew = 8.
                // Convert.ToInt32 throws if the stored value, after trimming, is not a whole
                // number.
                GaraNew = Convert.ToInt32(talleTableGara.Rows[0][0].ToString().Trim()) + 1;
            }

            // Descendants yields Record elements at any depth, in document order, and the loop
            // handles them in that order. That order is what lets parent tables fill their id
            // dictionaries before the child tables look ids up.
            var elementsXMLFile = xdoc.Descendants("Record");

            //nuovo Id Gara

            string nuovoIdGara = "";

            //gruppi
            Dictionary<int, int> dictIdGruppi = new Dictionary<int, int>();
            //iscrizioni
            Dictionary<int, int> dictIdIscrizioni = new Dictionary<int, int>();
            //criterisquadre
            Dictionary<int, int> dictIdcriterisquadre = new Dictionary<int, int>();
            //premi
            Dictionary<int, int> dictIdpremi = new Dictionary<int, int>();
            //batterie
            Dictionary<int, int> dictIdbatterie = new Dictionary<int, int>();
            //criterisquadreprefissate
            Dictionary<int, int> dictIdcriterisquadreprefissate = new Dictionary<int, int>();
            //gruppisquadre
            Dictionary<int, int> dictIdgruppisquadre = new Dictionary<int, int>();
            //sequenza campi
            Dictionary<int, int> dictIdsequenzacampi = new Dictionary<int, int>();
            //seq impostata
            Dictionary<int, int> dicIdseqimpostata = new Dictionary<int, int>();

            // Each dictionary maps an exported id to the id the database gave the copied row, and
            // lives only for this call. A parent case fills it with Add, which throws on a
            // repeated exported id. A child case reads it with the indexer, which throws
            // KeyNotFoundException when its parent record was not imported earlier in the file.
            foreach (var element in elementsXMLFile)
            {
                // Ottieni il nome dell'elemento
                var tableName = element.Parent?.Name.LocalName ?? element.Name.LocalName;
                // result is reset for every record. Only the programma case stops the import when
                // it is false; the other cases store the outcome or drop it and go on to the next
                // record.
                bool result = true;

                if (tableName == "batterie_posizioni")
                    Console.WriteLine("ciao");

                // The table is the Record's parent element name. For example,
                // <premi><Record>…</Record></premi> gives premi, while a Record with no parent
                // gives Record itself and matches no case. Matching uses the lowercased name, but
                // the INSERT text uses tableName with its exported casing. A name that matches no
                // case is skipped without any message.
                switch (tableName.ToLower())
                {
                    // Race header. The exported Id, Anno and Gara are dropped and the new year and
                    // number are put first, so the row is stored as a new race. This case must run
                    // before any record that uses nuovoIdGara, which is still the empty string
                    // until it does.
                    case "programma":
                        // Ottieni tutti i nomi dei campi e i rispettivi valori dinamicamente
                        var campiDaIgnorare = new[] { "Id", "Anno", "Gara" };

                        // Names and values are built by two passes over the same children with the
                        // same filter, so they stay in matching positions. The ignore list
                        // compares exact, case-sensitive element names. For example, children
                        // Id=12, Anno, Gara=3, Descrizione=x give campi [Descrizione] and valori
                        // [FormatValue of x].
                        var campi = element.Elements()
                            .Where(x => !campiDaIgnorare.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        // Each value goes through FormatValue, and its result is placed into the
                        // statement text unchanged.
                        var valori = element.Elements()
                            .Where(x => !campiDaIgnorare.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campi.Insert(0, "Anno");
                        // In the example, after both inserts the columns are Anno, Gara,
                        // Descrizione and the values are Annogara, GaraNew and the formatted x.
                        // Inserting at 0 and then at 1 gives this order.
                        valori.Insert(0, Annogara.ToString());

                        campi.Insert(1, "Gara");
                        valori.Insert(1, GaraNew.ToString());

                        // Column names and values are joined with ", " straight into one statement
                        // string, so both lists must have the same length for the column count to
                        // match the value count.
                        string sqlPrg = $"INSERT INTO {tableName} ({string.Join(", ", campi)}) VALUES ({string.Join(", ", valori)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlPrg);
                        if (!result)
                        {
                            // On a failed header insert the decrypted copy is removed and the
                            // method returns. No later record of the file is written, and the
                            // success message is not shown.
                            File.Delete(pathBACKUPFile);
                            MessageBox.Show("Importazione gara non riuscita");
                            return;
                        }

                        // Ottieni il nuovo ID
                        nuovoIdGara = MainWindow._controller.EseguiQuery("SELECT id from programma order by id desc limit 0,1;").Rows[0][0].ToString().Trim();
                        // The id read just above is the highest id in programma, taken as the row
                        // just inserted. It stays in nuovoIdGara for every later record of the
                        // file. A second programma record would replace it for the records after
                        // it.
                        break;
                    // Second header table. Only Anno and Gara are replaced with the new year and
                    // number; every other element, an id included, is copied with its exported
                    // value. A failed insert here does not stop the import, and nuovoIdGara is
                    // left unchanged.
                    case "programma2":
                        // Ottieni tutti i nomi dei campi e i rispettivi valori dinamicamente

                        var campiDaIgnorare2 = new[] { "Anno", "Gara" };

                        var campiProgramma2 = element.Elements()
                            .Where(x => !campiDaIgnorare2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var ValoriProgramma2 = element.Elements()
                            .Where(x => !campiDaIgnorare2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiProgramma2.Insert(0, "Anno");
                        ValoriProgramma2.Insert(0, Annogara.ToString());

                        campiProgramma2.Insert(1, "Gara");
                        ValoriProgramma2.Insert(1, GaraNew.ToString());

                        string sqlPrg2 = $"INSERT INTO {tableName} ({string.Join(", ", campiProgramma2)}) VALUES ({string.Join(", ", ValoriProgramma2)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlPrg2);

                        break;
                    // Special rankings of the race. The exported program id is dropped and
                    // nuovoIdGara is written into idprogramma in its place. Both the filter and
                    // the inserted column use the lowercase spelling, so the exported element must
                    // be spelled exactly idprogramma to be replaced.
                    case "programma_claspeciali":
                        var campiD = element.Elements()
                            .Where(x => x.Name.LocalName != "idprogramma")
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriD = element.Elements()
                            .Where(x => x.Name.LocalName != "idprogramma")
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiD.Insert(0, "idprogramma");
                        valoriD.Insert(0, nuovoIdGara.ToString());

                        string sqlD = $"INSERT INTO {tableName} ({string.Join(", ", campiD)}) VALUES ({string.Join(", ", valoriD)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlD);

                        break;
                    // Same replacement of Anno and Gara as the header, for the entry fees of the
                    // race. The remaining elements are copied as exported.
                    case "importiiscrizioni":
                        // Ottieni tutti i nomi dei campi e i rispettivi valori dinamicamente
                        var campiDaIgnorareU = new[] { "Anno", "Gara" };

                        var campiU = element.Elements()
                            .Where(x => !campiDaIgnorareU.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriU = element.Elements()
                            .Where(x => !campiDaIgnorareU.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campiU.Insert(0, "Anno");
                        valoriU.Insert(0, Annogara.ToString());

                        campiU.Insert(1, "Gara");
                        valoriU.Insert(1, GaraNew.ToString());

                        string sqlImp = $"INSERT INTO {tableName} ({string.Join(", ", campiU)}) VALUES ({string.Join(", ", valoriU)});";

                        // String.Replace changes every occurrence of the text NULL anywhere in the
                        // statement, column names included, into two single quotes. It is
                        // case-sensitive, so null in lower case is left as it is.
                        sqlImp = sqlImp.Replace("NULL", "''");

                        result = MainWindow._controller.EseguiQueryGenerica(sqlImp);

                        break;
                    // Same pattern as the next three cases: IdProgramma is dropped, then re-added
                    // first with nuovoIdGara, so each row points at the race inserted by the
                    // programma case. The spelling IdProgramma must match the export exactly.
                    case "programma_campi":
                        var campiE = element.Elements()
                            .Where(x => x.Name.LocalName != "IdProgramma")
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriE = element.Elements()
                            .Where(x => x.Name.LocalName != "IdProgramma")
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiE.Insert(0, "IdProgramma");
                        valoriE.Insert(0, nuovoIdGara.ToString());

                        string SqlE = $"INSERT INTO {tableName} ({string.Join(", ", campiE)}) VALUES ({string.Join(", ", valoriE)});";
                        result = MainWindow._controller.EseguiQueryGenerica(SqlE);

                        break;
                    // Categories of the race, linked to nuovoIdGara through IdProgramma like
                    // programma_campi.
                    case "programma_categorie":
                        var campiF = element.Elements()
                            .Where(x => x.Name.LocalName != "IdProgramma")
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriF = element.Elements()
                            .Where(x => x.Name.LocalName != "IdProgramma")
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiF.Insert(0, "IdProgramma");
                        valoriF.Insert(0, nuovoIdGara.ToString());

                        string SqlF = $"INSERT INTO {tableName} ({string.Join(", ", campiF)}) VALUES ({string.Join(", ", valoriF)});";
                        result = MainWindow._controller.EseguiQueryGenerica(SqlF);

                        break;
                    // Qualifications of the race, linked to nuovoIdGara through IdProgramma like
                    // programma_campi.
                    case "programma_qualifiche":
                        var campiG = element.Elements()
                            .Where(x => x.Name.LocalName != "IdProgramma")
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriG = element.Elements()
                            .Where(x => x.Name.LocalName != "IdProgramma")
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiG.Insert(0, "IdProgramma");
                        valoriG.Insert(0, nuovoIdGara.ToString());

                        string SqlG = $"INSERT INTO {tableName} ({string.Join(", ", campiG)}) VALUES ({string.Join(", ", valoriG)});";
                        result = MainWindow._controller.EseguiQueryGenerica(SqlG);

                        break;
                    // Race days, linked to nuovoIdGara through IdProgramma like programma_campi.
                    case "programma_giorni":
                        var campiH = element.Elements()
                            .Where(x => x.Name.LocalName != "IdProgramma")
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriH = element.Elements()
                            .Where(x => x.Name.LocalName != "IdProgramma")
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiH.Insert(0, "IdProgramma");
                        valoriH.Insert(0, nuovoIdGara.ToString());

                        string SqlH = $"INSERT INTO {tableName} ({string.Join(", ", campiH)}) VALUES ({string.Join(", ", valoriH)});";
                        result = MainWindow._controller.EseguiQueryGenerica(SqlH);

                        break;
                    // Parent of gruppi_catqua. The exported id is read before being dropped, the
                    // new race keys are placed first as IdGara, Anno, Gara, and after the insert
                    // the highest gruppi id is paired with the exported one. For example, exported
                    // id 40 stored as 118 adds 40 → 118.
                    case "gruppi":
                        //id
                        var campiDaIgnorareK = new[] { "id", "IdGara", "Anno", "Gara" };

                        // int.Parse throws if the id element is missing (Element returns null and
                        // .Value fails) or its text is not an integer.
                        int IdgruppiGara = int.Parse(element.Element("id").Value);

                        var campiI = element.Elements()
                            .Where(x => !campiDaIgnorareK.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriI = element.Elements()
                            .Where(x => !campiDaIgnorareK.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campiI.Insert(0, "IdGara");
                        valoriI.Insert(0, nuovoIdGara.ToString());

                        campiI.Insert(1, "Anno");
                        valoriI.Insert(1, Annogara.ToString());

                        campiI.Insert(2, "Gara");
                        valoriI.Insert(2, GaraNew.ToString());

                        string sqlIgruppi = $"INSERT INTO {tableName} ({string.Join(", ", campiI)}) VALUES ({string.Join(", ", valoriI)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlIgruppi);

                        // Ottieni il nuovo ID
                        int IdgruppiUltimo = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from gruppi order by id desc limit 0,1;").Rows[0][0].ToString().Trim());

                        //inserisco nuovo id nel dictionary
                        dictIdGruppi.Add(IdgruppiGara, IdgruppiUltimo);

                        break;
                    case "gruppi_catqua":

                        // The exported group id is translated through dictIdGruppi. For example,
                        // IdGruppi 40 becomes 118 from the entry added by the gruppi case. The
                        // group record must therefore appear earlier in the file.
                        int IdgruppiCatQua = int.Parse(element.Element("IdGruppi").Value);
                        int IdNuovoGruppi = dictIdGruppi[IdgruppiCatQua];

                        var campiJ = element.Elements()
                            .Where(x => x.Name.LocalName != "IdGruppi")
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriJ = element.Elements()
                            .Where(x => x.Name.LocalName != "IdGruppi")
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiJ.Insert(0, "IdGruppi");
                        valoriJ.Insert(0, IdNuovoGruppi.ToString());

                        string sqlgruppiCatqua = $"INSERT INTO {tableName} ({string.Join(", ", campiJ)}) VALUES ({string.Join(", ", valoriJ)});";
                        // Any NULL text in this statement becomes an empty string literal, as in
                        // the entry fees case.
                        sqlgruppiCatqua = sqlgruppiCatqua.Replace("NULL", "''");

                        MainWindow._controller.EseguiQueryGenerica(sqlgruppiCatqua);

                        break;
                    // Entries. Same pattern as gruppi: the exported id, IdGara, Anno and Gara are
                    // replaced, and the exported id is paired with the new one in
                    // dictIdIscrizioni. That dictionary is used by iscrizioni_giorni and
                    // iscrizioni_classifichespeciali.
                    case "iscrizioni":
                        var campiDaIgnorareL = new[] { "id", "IdGara", "Anno", "Gara" };

                        // Exported entry id, kept so that its child rows can find the new id
                        // later.
                        int IdIscrizioni = int.Parse(element.Element("id").Value);

                        var campiK = element.Elements()
                            .Where(x => !campiDaIgnorareL.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriK = element.Elements()
                            .Where(x => !campiDaIgnorareL.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campiK.Insert(0, "IdGara");
                        valoriK.Insert(0, nuovoIdGara.ToString());

                        campiK.Insert(1, "Anno");
                        valoriK.Insert(1, Annogara.ToString());

                        campiK.Insert(2, "Gara");
                        valoriK.Insert(2, GaraNew.ToString());

                        string sqlIscrizioni = $"INSERT INTO {tableName} ({string.Join(", ", campiK)}) VALUES ({string.Join(", ", valoriK)});";

                        // The new entry id is read next as the highest id in iscrizioni.
                        result = MainWindow._controller.EseguiQueryGenerica(sqlIscrizioni);

                        // Ottieni il nuovo IDiscrizioni
                        int IdIscrizioniUltimo = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from iscrizioni order by id desc limit 0,1").Rows[0][0].ToString().Trim());

                        //inserisco nuovo id nel dictionary
                        dictIdIscrizioni.Add(IdIscrizioni, IdIscrizioniUltimo);

                        //metto vuoto qualifica e nazione se null
                        sqlIscrizioni = "update gestgaredb.iscrizioni set Qualifica = '' where Qualifica is null " +
                                       "and Anno = " + Annogara.ToString() + " and gara = " + GaraNew.ToString();

                        // These five updates run after every iscrizioni record. Each one touches
                        // all rows of the new race that have a NULL in that column, not only the
                        // row just inserted. result keeps only the outcome of the last update.
                        result = MainWindow._controller.EseguiQueryGenerica(sqlIscrizioni);

                        sqlIscrizioni = "update gestgaredb.iscrizioni set Nazione = '' where Nazione is null " +
                                        "and Anno = " + Annogara.ToString() + " and gara = " + GaraNew.ToString();

                        result = MainWindow._controller.EseguiQueryGenerica(sqlIscrizioni);

                        sqlIscrizioni = "update gestgaredb.iscrizioni set Squadra = '' where Squadra is null " +
                                        "and Anno = " + Annogara.ToString() + " and gara = " + GaraNew.ToString();

                        result = MainWindow._controller.EseguiQueryGenerica(sqlIscrizioni);

                        sqlIscrizioni = "update gestgaredb.iscrizioni set Fucile = '' where Fucile is null " +
                                        "and Anno = " + Annogara.ToString() + " and gara = " + GaraNew.ToString();

                        result = MainWindow._controller.EseguiQueryGenerica(sqlIscrizioni);

                        sqlIscrizioni = "update gestgaredb.iscrizioni set Cartucce = '' where Cartucce is null " +
                                        "and Anno = " + Annogara.ToString() + " and gara = " + GaraNew.ToString();

                        result = MainWindow._controller.EseguiQueryGenerica(sqlIscrizioni);



                        break;
                    // Tracking rows. idGara, Anno and Gara are replaced with nuovoIdGara, the new
                    // year and the new number, in that column order. The names in the filter are
                    // case-sensitive, so they must match the export exactly.
                    case "tracking":
                        var campiDaIgnorareZ = new[] { "idGara", "Anno", "Gara" };

                        var campiL = element.Elements()
                            .Where(x => !campiDaIgnorareZ.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriL = element.Elements()
                            .Where(x => !campiDaIgnorareZ.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campiL.Insert(0, "idGara");
                        valoriL.Insert(0, nuovoIdGara.ToString());

                        campiL.Insert(1, "Anno");
                        valoriL.Insert(1, Annogara.ToString());

                        campiL.Insert(2, "Gara");
                        valoriL.Insert(2, GaraNew.ToString());

                        string sqlTracking = $"INSERT INTO {tableName} ({string.Join(", ", campiL)}) VALUES ({string.Join(", ", valoriL)});";

                        result = MainWindow._controller.EseguiQueryGenerica(sqlTracking);

                        break;
                    // Only idGara is replaced, pointing the row at nuovoIdGara. Every other field,
                    // any own id included, is copied with its exported value.
                    case "priorita_campi":
                        var campiDaIgnorareY = new[] { "idGara" };

                        var campiM = element.Elements()
                            .Where(x => !campiDaIgnorareY.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriM = element.Elements()
                            .Where(x => !campiDaIgnorareY.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiM.Insert(0, "idGara");
                        valoriM.Insert(0, nuovoIdGara.ToString());

                        string sqlPriColi = $"INSERT INTO {tableName} ({string.Join(", ", campiM)}) VALUES ({string.Join(", ", valoriM)});";

                        result = MainWindow._controller.EseguiQueryGenerica(sqlPriColi);

                        break;
                    // Both the row's own id and the exported entry id are dropped. idIscrizioni is
                    // re-added with the new entry id from dictIdIscrizioni. For example, if entry
                    // 55 was stored as 210, a row with idIscrizioni 55 is written with 210.
                    case "iscrizioni_giorni":
                        var campiDaIgnorareX = new[] { "id", "idIscrizioni" };

                        int IdIscrizioni_Giorni = int.Parse(element.Element("idIscrizioni").Value);
                        int IdIscrizioniNuovo_Giorni = dictIdIscrizioni[IdIscrizioni_Giorni];

                        var campiN = element.Elements()
                            .Where(x => !campiDaIgnorareX.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriN = element.Elements()
                            .Where(x => !campiDaIgnorareX.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiN.Insert(0, "idIscrizioni");
                        valoriN.Insert(0, IdIscrizioniNuovo_Giorni.ToString());

                        string sqliscrizioniGiorni = $"INSERT INTO {tableName} ({string.Join(", ", campiN)}) VALUES ({string.Join(", ", valoriN)});";

                        // Its return value is not kept, so a failed day row does not change
                        // result.
                        MainWindow._controller.EseguiQueryGenerica(sqliscrizioniGiorni);

                        break;
                    // Only idIscrizioni is dropped and translated through dictIdIscrizioni, so any
                    // other id field of the row is copied as exported. The parent entry must have
                    // been imported earlier in the file.
                    case "iscrizioni_classifichespeciali":
                        var campiDaIgnorareW = new[] { "idIscrizioni" };

                        int IdIscrizioni_C = int.Parse(element.Element("idIscrizioni").Value);
                        int IdIscrizioniNuovo_C = dictIdIscrizioni[IdIscrizioni_C];

                        var campiO = element.Elements()
                            .Where(x => !campiDaIgnorareW.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriO = element.Elements()
                            .Where(x => !campiDaIgnorareW.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiO.Insert(0, "idIscrizioni");
                        valoriO.Insert(0, IdIscrizioniNuovo_C.ToString());

                        string sqliscrizioniClifSpe = $"INSERT INTO {tableName} ({string.Join(", ", campiO)}) VALUES ({string.Join(", ", valoriO)});";

                        MainWindow._controller.EseguiQueryGenerica(sqliscrizioniClifSpe);

                        break;
                    // Parent of the batterie_posizione rows. The exported key is the uppercase ID
                    // element. After the insert, the highest batterie id is paired with it in
                    // dictIdbatterie.
                    case "batterie":
                        //id
                        var campiDaIgnorareV = new[] { "ID", "IdGara", "Anno", "Gara" };

                        int IdBatterie = int.Parse(element.Element("ID").Value);

                        var campiP = element.Elements()
                            .Where(x => !campiDaIgnorareV.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriP = element.Elements()
                            .Where(x => !campiDaIgnorareV.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campiP.Insert(0, "IdGara");
                        valoriP.Insert(0, nuovoIdGara.ToString());

                        campiP.Insert(1, "Anno");
                        valoriP.Insert(1, Annogara.ToString());

                        campiP.Insert(2, "Gara");
                        valoriP.Insert(2, GaraNew.ToString());

                        string sqlBatterie = $"INSERT INTO {tableName} ({string.Join(", ", campiP)}) VALUES ({string.Join(", ", valoriP)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlBatterie);

                        // Ottieni il nuovo ID
                        int IdBatterisUltimo = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from batterie order by id desc limit 0,1;").Rows[0][0].ToString().Trim());

                        //inserisco nuovo id nel dictionary
                        dictIdbatterie.Add(IdBatterie, IdBatterisUltimo);

                        break;
                    // Positions within a batteria. ID and IdBatteria are dropped, then IdBatteria
                    // is re-added first with the batteria's new id.
                    case "batterie_posizione":
                        //id
                        var campiDaIgnorareR = new[] { "ID", "IdBatteria" };

                        // The parent batteria id comes from IdBatteria and is translated before
                        // the insert. A missing entry in dictIdbatterie throws.
                        int IdBatterieEsp = int.Parse(element.Element("IdBatteria").Value);

                        int IdbatterieNuovo = dictIdbatterie[IdBatterieEsp];

                        var campiQ = element.Elements()
                            .Where(x => !campiDaIgnorareR.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriQ = element.Elements()
                            .Where(x => !campiDaIgnorareR.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiQ.Insert(0, "IdBatteria");
                        valoriQ.Insert(0, IdbatterieNuovo.ToString());

                        string sqlBatteriePos = $"INSERT INTO {tableName} ({string.Join(", ", campiQ)}) VALUES ({string.Join(", ", valoriQ)});";

                        MainWindow._controller.EseguiQueryGenerica(sqlBatteriePos);

                        break;
                    // Parent of the sequenzacampi_dett rows. The columns are re-added in the order
                    // Anno, Gara, idGara, unlike the tables above, where the race id comes first.
                    // After the insert, the exported Id is paired with the new one.
                    case "sequenzacampi":
                        //id
                        var campiDaIgnorareS = new[] { "Id", "Anno", "Gara", "idGara" };

                        int IdSeqCampi = int.Parse(element.Element("Id").Value);

                        var campiS = element.Elements()
                            .Where(x => !campiDaIgnorareS.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriS = element.Elements()
                            .Where(x => !campiDaIgnorareS.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiS.Insert(0, "Anno");
                        valoriS.Insert(0, Annogara.ToString());

                        campiS.Insert(1, "Gara");
                        valoriS.Insert(1, GaraNew.ToString());

                        campiS.Insert(2, "idGara");
                        valoriS.Insert(2, nuovoIdGara.ToString());

                        string sqlseqCampi = $"INSERT INTO {tableName} ({string.Join(", ", campiS)}) VALUES ({string.Join(", ", valoriS)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlseqCampi);

                        // Ottieni il nuovo ID
                        int IdSeqCampiN = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from sequenzacampi order by id desc limit 0,1").Rows[0][0].ToString().Trim());

                        //inserisco nuovo id nel dictionary
                        dictIdsequenzacampi.Add(IdSeqCampi, IdSeqCampiN);

                        break;
                    // Detail of a sequence. Id_SequenzaCampi is translated through
                    // dictIdsequenzacampi and put first. The other elements are copied as
                    // exported.
                    case "sequenzacampi_dett":
                        //id
                        var campiDaIgnorareT = new[] { "Id_SequenzaCampi" };

                        int IdSeqCampi_espo = int.Parse(element.Element("Id_SequenzaCampi").Value);
                        int IdSeqCampi_newE = dictIdsequenzacampi[IdSeqCampi_espo];

                        var campiT = element.Elements()
                            .Where(x => !campiDaIgnorareT.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriT = element.Elements()
                            .Where(x => !campiDaIgnorareT.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiT.Insert(0, "Id_SequenzaCampi");
                        valoriT.Insert(0, IdSeqCampi_newE.ToString());

                        string sqlseqCampiDett = $"INSERT INTO {tableName} ({string.Join(", ", campiT)}) VALUES ({string.Join(", ", valoriT)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlseqCampiDett);

                        break;
                    // Parent of the seqimpostata_sequenza rows. Idgara, Anno and Gara are
                    // replaced, with Idgara spelled exactly as in the filter. The exported Id is
                    // paired with the new one in dicIdseqimpostata.
                    case "seqimpostata":
                        //id
                        var campiDaIgnorareM2 = new[] { "Id", "Idgara", "Anno", "Gara" };

                        int IdSeqImp = int.Parse(element.Element("Id").Value);

                        var campiU2 = element.Elements()
                            .Where(x => !campiDaIgnorareM2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriU2 = element.Elements()
                            .Where(x => !campiDaIgnorareM2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiU2.Insert(0, "Idgara");
                        valoriU2.Insert(0, nuovoIdGara.ToString());

                        campiU2.Insert(1, "Anno");
                        valoriU2.Insert(1, Annogara.ToString());

                        campiU2.Insert(2, "Gara");
                        valoriU2.Insert(2, GaraNew.ToString());

                        string sqlseqImpostata = $"INSERT INTO {tableName} ({string.Join(", ", campiU2)}) VALUES ({string.Join(", ", valoriU2)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlseqImpostata);

                        // Ottieni il nuovo ID
                        int IdseqImp = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from seqimpostata order by id desc limit 0,1").Rows[0][0].ToString().Trim());

                        //inserisco nuovo id nel dictionary
                        dicIdseqimpostata.Add(IdSeqImp, IdseqImp);

                        break;
                    // Rows of a set sequence. The exported Id_SeqImpostata is translated through
                    // dicIdseqimpostata, and the new id is written first, under the column name
                    // ID_SeqImpostata.
                    case "seqimpostata_sequenza":
                        //id
                        var campiDaIgnorareQ2 = new[] { "Id_SeqImpostata" };

                        int IdSeqImposata_espo = int.Parse(element.Element("Id_SeqImpostata").Value);
                        int IdSeqcampiImp_newE = dicIdseqimpostata[IdSeqImposata_espo];

                        var campiR2 = element.Elements()
                            .Where(x => !campiDaIgnorareQ2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriR2 = element.Elements()
                            .Where(x => !campiDaIgnorareQ2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiR2.Insert(0, "ID_SeqImpostata");
                        valoriR2.Insert(0, IdSeqcampiImp_newE.ToString());

                        string sqlseqCampiImpo = $"INSERT INTO {tableName} ({string.Join(", ", campiR2)}) VALUES ({string.Join(", ", valoriR2)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlseqCampiImpo);

                        break;
                    // Team criteria. Id, Anno and Gara are replaced, the exported Id is mapped to
                    // the new id for the three criteri_catqua child cases, and then the entries
                    // are linked to it below.
                    case "criterisquadre":
                        //id
                        var campiDaIgnorareM = new[] { "Id", "Anno", "Gara" };

                        int IdCriteri = int.Parse(element.Element("Id").Value);

                        var campiM2 = element.Elements()
                            .Where(x => !campiDaIgnorareM.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriM2 = element.Elements()
                            .Where(x => !campiDaIgnorareM.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campiM2.Insert(0, "Anno");
                        valoriM2.Insert(0, Annogara.ToString());

                        campiM2.Insert(1, "Gara");
                        valoriM2.Insert(1, GaraNew.ToString());

                        string sqlCriteri = $"INSERT INTO {tableName} ({string.Join(", ", campiM2)}) VALUES ({string.Join(", ", valoriM2)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlCriteri);

                        // Ottieni il nuovo ID
                        int IdCriteriU = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from criterisquadre order by id desc limit 0,1").Rows[0][0].ToString().Trim());

                        //inserisco nuovo id nel dictionary
                        dictIdcriterisquadre.Add(IdCriteri, IdCriteriU);

                        //aggiorno il criterio in iscrizioni
                        sqlCriteri = "update gestgaredb.iscrizioni set Criteri_Squadra = " + IdCriteriU.ToString() + " where " +
                                     "Anno = " + Annogara.ToString() + " and Gara = " + GaraNew.ToString();

                        // This update sets Criteri_Squadra on every entry of the new race that
                        // already exists. Entries from iscrizioni records later in the file are
                        // not affected. With several criterisquadre records, the last one
                        // processed wins.
                        result = MainWindow._controller.EseguiQueryGenerica(sqlCriteri);

                        break;
                    // Header rows of a criterion. IdCriterio is translated through
                    // dictIdcriterisquadre and put first.
                    case "criteri_catqua_testata":
                        var campiDaIgnorareN = new[] { "IdCriterio" };

                        int IdCriteriTEspo = int.Parse(element.Element("IdCriterio").Value);
                        int IdCriteriTNuovo = dictIdcriterisquadre[IdCriteriTEspo];

                        var campiW2 = element.Elements()
                            .Where(x => !campiDaIgnorareN.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriW2 = element.Elements()
                            .Where(x => !campiDaIgnorareN.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiW2.Insert(0, "IdCriterio");
                        valoriW2.Insert(0, IdCriteriTNuovo.ToString());

                        string sqliscrizioniTestata = $"INSERT INTO {tableName} ({string.Join(", ", campiW2)}) VALUES ({string.Join(", ", valoriW2)});";
                        MainWindow._controller.EseguiQueryGenerica(sqliscrizioniTestata);

                        break;
                    // Criterion lines. The key is read from the element IDCriterio but written
                    // under the column IdCriterio, with the translated id.
                    case "criteri_catqua_righe":
                        var campiDaIgnorareO2 = new[] { "IDCriterio" };

                        int IdCriteri_Qua_Righe_Espo = int.Parse(element.Element("IDCriterio").Value);
                        int IdCriteri_Qua_Righe_Nuovo = dictIdcriterisquadre[IdCriteri_Qua_Righe_Espo];

                        var campiX2 = element.Elements()
                            .Where(x => !campiDaIgnorareO2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriX2 = element.Elements()
                            .Where(x => !campiDaIgnorareO2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiX2.Insert(0, "IdCriterio");
                        valoriX2.Insert(0, IdCriteri_Qua_Righe_Nuovo.ToString());

                        string sqlCriteri_Qua_Righe = $"INSERT INTO {tableName} ({string.Join(", ", campiX2)}) VALUES ({string.Join(", ", valoriX2)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlCriteri_Qua_Righe);

                        //metto vuoto qualifica se null
                        sqlCriteri_Qua_Righe = "update gestgaredb.criteri_catqua_righe set Qualifica = '' where Qualifica is null";
                        // This update has no Anno or Gara filter. It sets Qualifica to '' on every
                        // row of criteri_catqua_righe where it is null, and it runs again for each
                        // record of this table.
                        MainWindow._controller.EseguiQueryGenerica(sqlCriteri_Qua_Righe);

                        break;
                    // Criterion groups. IdCriterio is translated through dictIdcriterisquadre like
                    // the header rows.
                    case "criteri_catqua_gruppi":
                        var campiDaIgnorareP2 = new[] { "IdCriterio" };

                        int IdCriteri_gruppi_Espo = int.Parse(element.Element("IdCriterio").Value);
                        int IdCriteri_gruppi_Nuovo = dictIdcriterisquadre[IdCriteri_gruppi_Espo];

                        var campiY2 = element.Elements()
                            .Where(x => !campiDaIgnorareP2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriY2 = element.Elements()
                            .Where(x => !campiDaIgnorareP2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiY2.Insert(0, "IdCriterio");
                        valoriY2.Insert(0, IdCriteri_gruppi_Nuovo.ToString());

                        string sqlCriteri_Qua_Gruppi = $"INSERT INTO {tableName} ({string.Join(", ", campiY2)}) VALUES ({string.Join(", ", valoriY2)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlCriteri_Qua_Gruppi);

                        break;
                    // Preset team criteria. The uppercase ID, Anno and Gara are replaced, and the
                    // exported ID is mapped to the new one in dictIdcriterisquadreprefissate for
                    // the three child cases that follow.
                    case "criterisquadreprefissate":
                        //id
                        var campiDaIgnorareL2 = new[] { "ID", "Anno", "Gara" };

                        int IdCriteriPref = int.Parse(element.Element("ID").Value);

                        var campiZ2 = element.Elements()
                            .Where(x => !campiDaIgnorareL2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriZ2 = element.Elements()
                            .Where(x => !campiDaIgnorareL2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campiZ2.Insert(0, "Anno");
                        valoriZ2.Insert(0, Annogara.ToString());

                        campiZ2.Insert(1, "Gara");
                        valoriZ2.Insert(1, GaraNew.ToString());

                        string sqlCriteriPref = $"INSERT INTO {tableName} ({string.Join(", ", campiZ2)}) VALUES ({string.Join(", ", valoriZ2)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlCriteriPref);

                        // Ottieni il nuovo ID
                        int IdCriteri_Pref_U = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from criterisquadreprefissate order by id desc limit 0,1").Rows[0][0].ToString().Trim());

                        //inserisco nuovo id nel dictionary
                        dictIdcriterisquadreprefissate.Add(IdCriteriPref, IdCriteri_Pref_U);

                        break;
                    // Header of a preset criterion. IDCriterio is translated through
                    // dictIdcriterisquadreprefissate and put first.
                    case "criterisquadreprefissate_testata":
                        //id
                        var campiDaIgnorareK2 = new[] { "IDCriterio" };

                        int IdCriteriPrefTest = int.Parse(element.Element("IDCriterio").Value);
                        int IdCriteriPrefTestN = dictIdcriterisquadreprefissate[IdCriteriPrefTest];

                        var campiAB2 = element.Elements()
                            .Where(x => !campiDaIgnorareK2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriAB2 = element.Elements()
                            .Where(x => !campiDaIgnorareK2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiAB2.Insert(0, "IDCriterio");
                        valoriAB2.Insert(0, IdCriteriPrefTestN.ToString());

                        string sqlCriteri_Pre_Test = $"INSERT INTO {tableName} ({string.Join(", ", campiAB2)}) VALUES ({string.Join(", ", valoriAB2)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlCriteri_Pre_Test);

                        break;
                    // Groups of a preset criterion. IDCriterio is translated the same way as the
                    // header.
                    case "criterisquadreprefissate_gruppi":
                        var campiDaIgnorareC = new[] { "IDCriterio" };

                        int IdCriteriPrefGrup = int.Parse(element.Element("IDCriterio").Value);
                        int IdCriteriPrefGrupN = dictIdcriterisquadreprefissate[IdCriteriPrefGrup];

                        var campiAE = element.Elements()
                            .Where(x => !campiDaIgnorareC.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriAE = element.Elements()
                            .Where(x => !campiDaIgnorareC.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiAE.Insert(0, "IDCriterio");
                        valoriAE.Insert(0, IdCriteriPrefGrupN.ToString());

                        string sqlCriteri_Pre_Grup = $"INSERT INTO {tableName} ({string.Join(", ", campiAE)}) VALUES ({string.Join(", ", valoriAE)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlCriteri_Pre_Grup);

                        break;
                    // Categories and qualifications of a preset criterion. IDCriterio is
                    // translated the same way as the header.
                    case "criterisquadreprefissate_catqua":
                        var campiDaIgnorareD = new[] { "IDCriterio" };

                        int IdCriteriPrefCqua = int.Parse(element.Element("IDCriterio").Value);
                        int IdCriteriPrefCquaN = dictIdcriterisquadreprefissate[IdCriteriPrefCqua];

                        var campiAG = element.Elements()
                            .Where(x => !campiDaIgnorareD.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriAG = element.Elements()
                            .Where(x => !campiDaIgnorareD.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiAG.Insert(0, "IDCriterio");
                        valoriAG.Insert(0, IdCriteriPrefCquaN.ToString());

                        string sqlCriteri_Pre_Cqua = $"INSERT INTO {tableName} ({string.Join(", ", campiAG)}) VALUES ({string.Join(", ", valoriAG)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlCriteri_Pre_Cqua);

                        break;
                    // Prizes. Id, IdGara, Anno and Gara are replaced, with IdGara set to
                    // nuovoIdGara. The exported Id is mapped to the new id for premi_catqua and
                    // premi_importi.
                    case "premi":
                        //id
                        var campiDaIgnorareL3 = new[] { "Id", "IdGara", "Anno", "Gara" };

                        int IdPremi = int.Parse(element.Element("Id").Value);

                        var campiAH = element.Elements()
                            .Where(x => !campiDaIgnorareL3.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriAH = element.Elements()
                            .Where(x => !campiDaIgnorareL3.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campiAH.Insert(0, "IdGara");
                        valoriAH.Insert(0, nuovoIdGara.ToString());

                        campiAH.Insert(1, "Anno");
                        valoriAH.Insert(1, Annogara.ToString());

                        campiAH.Insert(2, "Gara");
                        valoriAH.Insert(2, GaraNew.ToString());

                        string sqlPremi = $"INSERT INTO {tableName} ({string.Join(", ", campiAH)}) VALUES ({string.Join(", ", valoriAH)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlPremi);

                        // Ottieni il nuovo ID
                        int IdPremiN = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from premi order by id desc limit 0,1").Rows[0][0].ToString().Trim());

                        //inserisco nuovo id nel dictionary
                        dictIdpremi.Add(IdPremi, IdPremiN);

                        break;
                    // Prize categories. IdPremi is translated through dictIdpremi, and any NULL
                    // text in the statement becomes an empty string literal.
                    case "premi_catqua":
                        var campiDaIgnorareJ = new[] { "IdPremi" };

                        int IdPremiJ = int.Parse(element.Element("IdPremi").Value);
                        int IdPremiJNuovo = dictIdpremi[IdPremiJ];

                        var campiAJ = element.Elements()
                            .Where(x => !campiDaIgnorareJ.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriAJ = element.Elements()
                            .Where(x => !campiDaIgnorareJ.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiAJ.Insert(0, "IdPremi");
                        valoriAJ.Insert(0, IdPremiJNuovo.ToString());

                        string sqlPremiCatqua = $"INSERT INTO {tableName} ({string.Join(", ", campiAJ)}) VALUES ({string.Join(", ", valoriAJ)});";

                        sqlPremiCatqua = sqlPremiCatqua.Replace("NULL", "''");

                        MainWindow._controller.EseguiQueryGenerica(sqlPremiCatqua);

                        break;
                    // Prize amounts. The same translation of IdPremi and the same NULL replacement
                    // as premi_catqua.
                    case "premi_importi":
                        var campiDaIgnorareI = new[] { "IdPremi" };

                        int IdPremiImp = int.Parse(element.Element("IdPremi").Value);
                        int IdPremiImpNuovo = dictIdpremi[IdPremiImp];

                        var campiAF = element.Elements()
                            .Where(x => !campiDaIgnorareI.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriAF = element.Elements()
                            .Where(x => !campiDaIgnorareI.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiAF.Insert(0, "IdPremi");
                        valoriAF.Insert(0, IdPremiImpNuovo.ToString());

                        string sqlPremiSpeciali = $"INSERT INTO {tableName} ({string.Join(", ", campiAF)}) VALUES ({string.Join(", ", valoriAF)});";

                        sqlPremiSpeciali = sqlPremiSpeciali.Replace("NULL", "''");

                        MainWindow._controller.EseguiQueryGenerica(sqlPremiSpeciali);

                        break;
                    // Team groups. The ignore list uses lowercase id and idgara, so those exact
                    // names are dropped. After the insert, the exported id is mapped to the new
                    // one in dictIdgruppisquadre.
                    case "gruppisquadre":
                        //id
                        var campiDaIgnorareB2 = new[] { "id", "idgara", "Anno", "Gara" };

                        int IdgruppiGaraSq = int.Parse(element.Element("id").Value);

                        var campiC2 = element.Elements()
                            .Where(x => !campiDaIgnorareB2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriC2 = element.Elements()
                            .Where(x => !campiDaIgnorareB2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        // Inserisci "Anno" e "Gara" all'inizio
                        campiC2.Insert(0, "idgara");
                        valoriC2.Insert(0, nuovoIdGara.ToString());

                        campiC2.Insert(1, "Anno");
                        valoriC2.Insert(1, Annogara.ToString());

                        campiC2.Insert(2, "Gara");
                        valoriC2.Insert(2, GaraNew.ToString());

                        string sqlgruppisquadre = $"INSERT INTO {tableName} ({string.Join(", ", campiC2)}) VALUES ({string.Join(", ", valoriC2)});";
                        result = MainWindow._controller.EseguiQueryGenerica(sqlgruppisquadre);

                        // Ottieni il nuovo ID
                        int Idgruppisquadre = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from gruppisquadre order by id desc limit 0,1").Rows[0][0].ToString().Trim());

                        //inserisco nuovo id nel dictionary
                        dictIdgruppisquadre.Add(IdgruppiGaraSq, Idgruppisquadre);

                        break;
                    // The three team group child tables each spell their key differently:
                    // idgruppisquadre here, idGruppisquadre and idGruppiSquadre below. Each case
                    // reads only its own exact spelling, and a different spelling makes Element
                    // return null and .Value throw.
                    case "gruppisquadre_catqua":

                        var campiDaIgnorareQq = new[] { "idgruppisquadre" };
                        int IdgruppisquadrecatqEspo = int.Parse(element.Element("idgruppisquadre").Value);
                        int IdgruppisquadrecatqNew = dictIdgruppisquadre[IdgruppisquadrecatqEspo];

                        var campif2 = element.Elements()
                            .Where(x => !campiDaIgnorareQq.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriF2 = element.Elements()
                            .Where(x => !campiDaIgnorareQq.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campif2.Insert(0, "idgruppisquadre");
                        valoriF2.Insert(0, IdgruppisquadrecatqNew.ToString());

                        string sqlgruppiCatqua2 = $"INSERT INTO {tableName} ({string.Join(", ", campif2)}) VALUES ({string.Join(", ", valoriF2)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlgruppiCatqua2);

                        break;
                    // Details of a team group. The key idGruppisquadre is translated through
                    // dictIdgruppisquadre and written first.
                    case "gruppisquadre_dett":
                        var campiDaIgnorareR2 = new[] { "idGruppisquadre" };

                        int Idgruppisquadre_dett_E = int.Parse(element.Element("idGruppisquadre").Value);
                        int Idgruppisquadre_dett_N = dictIdgruppisquadre[Idgruppisquadre_dett_E];

                        var campiG2 = element.Elements()
                            .Where(x => !campiDaIgnorareR2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriG2 = element.Elements()
                            .Where(x => !campiDaIgnorareR2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiG2.Insert(0, "idGruppisquadre");
                        valoriG2.Insert(0, Idgruppisquadre_dett_N.ToString());

                        string sqlgruppiSqua_Dett = $"INSERT INTO {tableName} ({string.Join(", ", campiG2)}) VALUES ({string.Join(", ", valoriG2)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlgruppiSqua_Dett);

                        break;
                    // Days of a team group. The key idGruppiSquadre is translated through
                    // dictIdgruppisquadre and written first.
                    case "gruppisquadre_giorni":
                        var campiDaIgnorareS2 = new[] { "idGruppiSquadre" };

                        int Idgruppisquadre_gio_E = int.Parse(element.Element("idGruppiSquadre").Value);
                        int Idgruppisquadre_gio_N = dictIdgruppisquadre[Idgruppisquadre_gio_E];

                        var campiT2 = element.Elements()
                            .Where(x => !campiDaIgnorareS2.Contains(x.Name.LocalName))
                            .Select(x => x.Name.LocalName)
                            .ToList();

                        var valoriT2 = element.Elements()
                            .Where(x => !campiDaIgnorareS2.Contains(x.Name.LocalName))
                            .Select(x => FormatValue(x.Value))
                            .ToList();

                        campiT2.Insert(0, "idGruppiSquadre");
                        valoriT2.Insert(0, Idgruppisquadre_gio_N.ToString());

                        string sqlgruppiSqua_Gio = $"INSERT INTO {tableName} ({string.Join(", ", campiT2)}) VALUES ({string.Join(", ", valoriT2)});";
                        MainWindow._controller.EseguiQueryGenerica(sqlgruppiSqua_Gio);

                        break;
                }
            }
            // This line is reached only when the loop finishes without an exception and the
            // programma insert did not fail. The readable copy is removed here.
            File.Delete(pathBACKUPFile);
            // The success message does not depend on the results of any insert other than
            // programma.
            MessageBox.Show("Gara importata");
        }
    }


}
