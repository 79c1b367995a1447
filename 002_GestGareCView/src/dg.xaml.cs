/*
 * Copies a race (an Anno plus Gara number) within the same database. copiagara reads the source
 * rows of programma and, depending on the checkboxes, of groups, field sequences, team criteria,
 * prizes and entries, writes them into an XML file and encrypts it. importagara decrypts that file
 * and inserts every Record again under the current year and the next free Gara number. Database
 * ids are never copied: each parent insert stores an old-to-new id pair in a dictionary that later
 * child records use to rewrite their foreign keys, so the order of table nodes in the file
 * matters. Progress is shown on pbAvanzamento, and each step is added to the appoggio table shown
 * in dgLog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using GestGare25Utility;
using GestGareC_Controller;
using GestGareC_Model;

namespace GestGareC_View
{
    /// <summary>
    /// Logica di interazione per dg.xaml
    /// </summary>
    public partial class DG : Page
    {
        private UserController _controller;

        /// <summary>
        /// In-memory log behind the dgLog grid. aggiungilog adds one row per step, holding a
        /// timestamp, the operation text and an outcome string, all stored as strings.
        /// </summary>
        public DataTable appoggio = new DataTable();
        /// <summary>
        /// The three columns are added before the binding is set, so the grid can build its columns
        /// from them. WPF reads a DataTable source through its default view, so rows added later by
        /// aggiungilog show up without rebinding.
        /// </summary>
        public DG()
        {
            InitializeComponent();
            appoggio.Columns.Add("Data e ora operazione");
            appoggio.Columns.Add("Operazione");
            appoggio.Columns.Add("Esito");
            dgLog.SetBinding(DataGrid.ItemsSourceProperty, new System.Windows.Data.Binding() { Source = appoggio });
        }
        public void SetController(UserController controller)
        {
            _controller = controller;
        }

        //Cerco e seleziono la gara
        private void bCerca_Click(object sender, RoutedEventArgs e)
        {
            // GP is cleared before the dialog opens so that a cancelled or empty choice cannot
            // bring back the previous race. After ShowDialog returns, whatever the GP fields hold
            // is copied into the boxes, and empty values clear them.
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";
            SelezionaGara w = new SelezionaGara();
            w.ShowDialog();
            tAnno.Text= GP.anno;
            tGara.Text= GP.gara;
            lDenominazione.Content = GP.denominazione;

            // The shared static fields are cleared again so that no other reader of GP picks up
            // this selection later.
            GP.anno = "";
            GP.gara = "";
            GP.denominazione = "";
        }

        //Inizio del duplica
        private void bDuplica_Click(object sender, RoutedEventArgs e)
        {
            // Returns without a message when either box is empty or not an integer. Both texts are
            // pasted straight into SQL strings here and in copiagara, so only whole numbers get
            // through this point.
            if (tAnno.Text == "" || tGara.Text == "") return;
            if (!int.TryParse(tAnno.Text, out _) || !int.TryParse(tGara.Text, out _)) return;
            // Both dates are required because importagara reads SelectedDate.Value from these
            // pickers to overwrite Data_Inizio and Data_Fine on the new programma row.
            if(tData_Fine.Text == "" || tData_Inizio.Text == "")
            {
                MessageBox.Show("Impostare Data Inizio e Fine Gara");
                return;
            }

            // Checks that the source race exists before anything is written. With no matching row,
            // only the "Gara non trovata" message is shown and no file is created.
            string sql = "select * from gestgaredb.programma where anno = "+tAnno.Text+" and Gara = "+tGara.Text;
            DataTable tableversione = MainWindow._controller.EseguiQuery(sql);
            if (tableversione.Rows.Count == 0)
            {
                MessageBox.Show("Gara non trovata");
            } else
            {
                // copiagara returns the sentinel "Error" when its Specialita lookup finds no
                // programma row. Otherwise it returns the path of the encrypted .gg25 file, which
                // is then handed to importagara.
                string file = copiagara();
                if(file == "Error")
                {
                    MessageBox.Show("Errore nella duplicazione della gara");
                    return;
                }
                //Qui creo la nuova gara
                aggiungilog(appoggio, "Creo la nuova gara", "Success");

                // importagara returns nothing and reports its own failure by message box. When it
                // returns, the "Gara Creata" log row and the final message follow whichever way
                // the import ended.
                importagara(file);

                aggiungilog(appoggio, "Gara Creata", "Success");
                MessageBox.Show("Fine elaborazione");
                //fine creazione gara
            }
        }

        /// <summary>
        /// Rebuilds a race from an encrypted file made by copiagara. It decrypts the file to a
        /// temporary XML, picks the target Anno and Gara, then walks every Record and issues one
        /// INSERT per record. Records are routed by the name of their parent table node.
        /// </summary>
        private void importagara(string file)
        {
            // Same folder that copiagara writes into. It is created here too, so the import also
            // works when the folder does not exist yet.
            if (!Directory.Exists("C:/GestGare25/CopiaGara/"))
            {
                Directory.CreateDirectory("C:/GestGare25/CopiaGara/");
            }
            // The decrypted copy is named by timestamp down to the second. It is deleted when the
            // walk ends, or earlier when the programma insert fails.
            string fileout = "C:/GestGare25/CopiaGara/" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xml";
            // Uses the same fixed password string that copiagara passes to CriptaFile. The two
            // calls must stay identical, or the file cannot be read back.
            MainWindow._controller.DecriptaFile(file, fileout, "<file-encryption-password>");
            XDocument doc = XDocument.Load(fileout);

            // Accedi al documento XML
            // Se vuoi accedere a elementi specifici, puoi farlo così:
            XElement gara = doc.Element("Gara");
            // Anno and Gara of the source race are read from the root only for the console line.
            // The new race identity comes from annoNew and gNew below.
            string AnnoN = "";
            string GaraN = "";
            if (gara != null)
            {
                // Prendi il valore del nodo "Anno"
                AnnoN = gara.Element("Anno")?.Value;

                // Prendi il valore del nodo "Gara"
                GaraN = gara.Element("Gara")?.Value;

                // Stampa i valori (utilizzando Console.WriteLine o la tua preferenza per logging)
                Console.WriteLine("Anno: " + AnnoN + ", Gara: " + GaraN);
            }

            // The copy always goes into the year of the machine clock. gNew is one above the
            // highest Gara already stored for that year: a highest value of 7 gives 8, and no rows
            // gives 1.
            DataTable table1 = MainWindow._controller.EseguiQuery($"select Gara from gestgaredb.programma where Anno = {DateTime.Now.ToString("yyyy")} order by gara desc limit 0,1");
            int gNew = 1;
            int annoNew = DateTime.Now.Year;
            if(table1.Rows.Count != 0)
            {
                // The stored value is trimmed and converted. A non-numeric Gara throws here before
                // any row is inserted.
                gNew = Convert.ToInt32(table1.Rows[0][0].ToString().Trim()) + 1;
            }

            // Seleziona tutti i nodi "Record" all'interno di qualsiasi nodo
            var records = doc.Descendants("Record");
            // Stays empty until the programma record has been inserted. Every later case that
            // prepends IdProgramma, idprogramma or IdGara uses it, so those records must come
            // after programma in the file, as copiagara writes them.
            string newIDProgramma = "";

            // Each of these dictionaries maps an id read from the file to the id of the row just
            // inserted. A parent case fills it and its child cases read it. Add throws on a
            // repeated source id, and a lookup throws KeyNotFoundException when a child points to
            // a parent not yet imported; either exception leaves importagara without deleting the
            // decrypted file.
            Dictionary<int, int> gruppi = new Dictionary<int, int>();
            Dictionary<int, int> iscrizioni = new Dictionary<int, int>();
            Dictionary<int, int> batterie = new Dictionary<int, int>();
            Dictionary<int, int> seqcampi = new Dictionary<int, int>();
            Dictionary<int, int> seqimp = new Dictionary<int, int>();
            Dictionary<int, int> criterisquadra = new Dictionary<int, int>();
            Dictionary<int, int> criteriprefissati = new Dictionary<int, int>();
            Dictionary<int, int> premi = new Dictionary<int, int>();
            Dictionary<int, int> gruppisquadre = new Dictionary<int, int>();

            // Descendants yields records in document order. So tables are processed in the order
            // copiagara wrote them, parents before children within each block, which is what lets
            // the dictionaries be filled before they are read.
            foreach (var record in records)
            {
                // Accedi al nodo genitore (il nome del nodo genitore)
                var parentNodeName = record.Parent?.Name.LocalName ?? record.Name.LocalName;
                // Only the result of the programma INSERT is acted on. The other cases store or
                // drop the result and carry on with the next record.
                bool rt = true;

                if (parentNodeName == "batterie_posizioni")
                {
                    Console.WriteLine("ciao");
                }

                // The parent name is the table node name, because every Record is written as a
                // child of its table node. The switch compares the lowercased name, but each
                // INSERT uses the name exactly as written in the file, for example "Programma".
                // Records under any name without a case are not inserted.
                switch (parentNodeName.ToLower())
                {
                    case "programma":
                        // Id, Anno and Gara are left out, matched without regard to case, so the
                        // database assigns a fresh Id and the new Anno and Gara can be put first.
                        // Names and values come from the same filter over the same element list,
                        // so their positions stay paired.
                        string[] campiDaIgnorata18 = { "Id", "Anno", "Gara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFilteredprogramma = record.Elements().Where(x => !campiDaIgnorata18.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamesProgramma = elementsFilteredprogramma.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesProgramma = record.Elements().Where(x => !campiDaIgnorata18.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        // Aggiungi Anno e Gara nei campi e valori
                        fieldNamesProgramma.Insert(0, "Anno");
                        // Each value is inserted at the same index as its name, so both lists keep
                        // lining up. annoNew and gNew are bare integers and need no quoting.
                        fieldValuesProgramma.Insert(0, annoNew.ToString());
                        fieldNamesProgramma.Insert(1, "Gara");
                        fieldValuesProgramma.Insert(1, gNew.ToString());

                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryProgramma = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesProgramma) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesProgramma) + ");";
                        
                        // If this INSERT fails, the decrypted file is removed and the walk stops
                        // before any child row is written. Nothing has been inserted for the new
                        // race at that point.
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryProgramma);
                        if (!rt)
                        {
                            File.Delete(fileout);
                            MessageBox.Show("Errore nella duplicazione della gara");
                            return;
                        }
                        // Takes the highest id in programma as the id of the row just inserted.
                        // That id is then used as the parent key for every programma_* table and
                        // as IdGara for groups, entries, batteries, sequences and prizes.
                        newIDProgramma = MainWindow._controller.EseguiQuery("SELECT id from programma order by id desc limit 0,1;").Rows[0][0].ToString().Trim();
                        // The copied start and end dates are overwritten with the picker values,
                        // formatted as yyyy-MM-dd string literals. The pickers were checked for
                        // text in bDuplica_Click.
                        insertQueryProgramma = "update gestgaredb.programma set Data_Inizio = '" + tData_Inizio.SelectedDate.Value.ToString("yyyy-MM-dd") + "' , Data_Fine = '" + tData_Fine.SelectedDate.Value.ToString("yyyy-MM-dd") + "' where id = " + newIDProgramma;
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryProgramma);
                        aggiungilog(appoggio, "Creata Gara " + annoNew.ToString() + " - " + gNew.ToString(), "Success");
                        break;
                    // Unlike programma, only Anno and Gara are dropped here. Any Id element in the
                    // record is inserted as it is, and no new id is read back.
                    case "programma2":
                        string[] campiDaIgnorata21 = { "Anno", "Gara" };
                        var elementsFilteredprogrammaprogramma2 = record.Elements().Where(x => !campiDaIgnorata21.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamesProgramma2 = elementsFilteredprogrammaprogramma2.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuesProgramma2 = record.Elements().Where(x => !campiDaIgnorata21.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        fieldNamesProgramma2.Insert(0, "Anno");
                        fieldValuesProgramma2.Insert(0, annoNew.ToString());
                        fieldNamesProgramma2.Insert(1, "Gara");
                        fieldValuesProgramma2.Insert(1, gNew.ToString());

                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryProgramma2 = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesProgramma2) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesProgramma2) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryProgramma2);
                        break;
                    // The filter on idprogramma is case-sensitive, unlike the ignore lists in
                    // other cases. An element spelled differently would be inserted alongside the
                    // new key instead of being replaced. All other columns are copied as they are.
                    case "programma_claspeciali":
                        // Estrai i nomi dei campi
                        List<string> fieldNamesProgrammacl= record.Elements().Where(x => x.Name.LocalName != "idprogramma").Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesProgrammacl= record.Elements().Where(x => x.Name.LocalName != "idprogramma").Select(x => FormatValue(x.Value)).ToList();
                        fieldNamesProgrammacl.Insert(0, "idprogramma");
                        fieldValuesProgrammacl.Insert(0, newIDProgramma.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryProgrammacl = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesProgrammacl) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesProgrammacl) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryProgrammacl);
                        break;
                        
                    // Only Anno and Gara are replaced. Every other element, including any id, is
                    // copied as written.
                    case "importiiscrizioni":
                        string[] campiDaIgnorata16 = { "Anno", "Gara" };
                        var elementsFilteredprogrammaimportiiscrizioni = record.Elements().Where(x => !campiDaIgnorata16.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamesimportiiscrizioni = elementsFilteredprogrammaimportiiscrizioni.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesimportiiscrizioni = record.Elements().Where(x => !campiDaIgnorata16.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        // Aggiungi Anno e Gara nei campi e valori
                        fieldNamesimportiiscrizioni.Insert(0, "Anno");
                        fieldValuesimportiiscrizioni.Insert(0, annoNew.ToString());
                        fieldNamesimportiiscrizioni.Insert(1, "Gara");
                        fieldValuesimportiiscrizioni.Insert(1, gNew.ToString());

                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQuery1importiiscrizioni = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesimportiiscrizioni) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesimportiiscrizioni) + ");";
                        // Replaces every occurrence of the text NULL in the whole statement with
                        // an empty string literal. Blank values therefore go in as '' rather than
                        // SQL NULL.
                        insertQuery1importiiscrizioni = insertQuery1importiiscrizioni.Replace("NULL", "''");
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQuery1importiiscrizioni);
                        break;

                    // Field rows are attached to the new programma through IdProgramma. The
                    // exact-case filter means only an element named IdProgramma is swapped for
                    // newIDProgramma.
                    case "programma_campi":
                        // Estrai i nomi dei campi
                        List<string> fieldNamesCampiu = record.Elements().Where(x => x.Name.LocalName != "IdProgramma").Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesCampiu = record.Elements().Where(x => x.Name.LocalName != "IdProgramma").Select(x => FormatValue(x.Value)).ToList();
                        fieldNamesCampiu.Insert(0, "IdProgramma");
                        fieldValuesCampiu.Insert(0, newIDProgramma.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryProgramma_Campi = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesCampiu) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesCampiu) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryProgramma_Campi);
                        break;

                    // Same pattern as programma_campi: the exact-case IdProgramma element is
                    // replaced by the new programma id and the rest is copied.
                    case "programma_categorie":
                        // Estrai i nomi dei campi
                        List<string> fieldNamesCampicatu = record.Elements().Where(x => x.Name.LocalName != "IdProgramma").Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesCampicatu = record.Elements().Where(x => x.Name.LocalName != "IdProgramma").Select(x => FormatValue(x.Value)).ToList();
                        fieldNamesCampicatu.Insert(0, "IdProgramma");
                        fieldValuesCampicatu.Insert(0, newIDProgramma.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryProgramma_Campicatu = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesCampicatu) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesCampicatu) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryProgramma_Campicatu);
                        break;
                    // Qualification rows of the programma follow the same pattern, moved to the
                    // new programma id through IdProgramma.
                    case "programma_qualifiche":
                        // Estrai i nomi dei campi
                        List<string> fieldNamesCampiqua = record.Elements().Where(x => x.Name.LocalName != "IdProgramma").Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesCampiqua = record.Elements().Where(x => x.Name.LocalName != "IdProgramma").Select(x => FormatValue(x.Value)).ToList();
                        fieldNamesCampiqua.Insert(0, "IdProgramma");
                        fieldValuesCampiqua.Insert(0, newIDProgramma.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryProgramma_Camqua = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesCampiqua) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesCampiqua) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryProgramma_Camqua);
                        break;
                    // Day rows of the programma follow the same pattern, moved to the new
                    // programma id through IdProgramma.
                    case "programma_giorni":
                        // Estrai i nomi dei campi
                        List<string> fieldNamesProgrammag= record.Elements().Where(x => x.Name.LocalName != "IdProgramma").Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesProgrammag = record.Elements().Where(x => x.Name.LocalName != "IdProgramma").Select(x => FormatValue(x.Value)).ToList();
                        fieldNamesProgrammag.Insert(0, "IdProgramma");
                        fieldValuesProgrammag.Insert(0, newIDProgramma.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryProgramma_Giorni = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesProgrammag) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesProgrammag) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryProgramma_Giorni);
                        break;

                    case "gruppi":
                        // The source id is kept before it is filtered out, so the new group id can
                        // be paired with it after the insert. Element lookup is case-sensitive, so
                        // the element must be named exactly "id".
                        string idxml = record.Element("id").Value;
                        string[] campiDaIgnorata = { "id","IdGara","Anno", "Gara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFiltered = record.Elements().Where(x => !campiDaIgnorata.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNames = elementsFiltered.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValues = record.Elements().Where(x => !campiDaIgnorata.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        // Aggiungi Anno e Gara nei campi e valori
                        fieldNames.Insert(0, "IdGara");
                        // Three keys are prepended in order: IdGara takes the new programma id,
                        // then Anno and Gara take the new race identity.
                        fieldValues.Insert(0, newIDProgramma.ToString());
                        fieldNames.Insert(1, "Anno");
                        fieldValues.Insert(1, annoNew.ToString());
                        fieldNames.Insert(2, "Gara");
                        fieldValues.Insert(2, gNew.ToString());

                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryGruppi = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNames) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValues) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryGruppi);
                        // The highest gruppi id is read back as the id of the row just inserted.
                        // The pair is then stored so gruppi_catqua rows can be moved to it.
                        var newIDGruppi = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from gruppi order by id desc limit 0,1;").Rows[0][0].ToString().Trim());
                        gruppi.Add(Convert.ToInt32(idxml), newIDGruppi);
                        break;
                    case "gruppi_catqua":

                        // IdGruppi holds the source group id and is swapped for the new one
                        // through the gruppi dictionary. The gruppi node must therefore come
                        // before this node in the file, as copiagara writes it.
                        int gruppiVal = int.Parse(record.Element("IdGruppi").Value);
                        int gruppiID = gruppi[gruppiVal];
                        // Estrai i nomi dei campi
                        List<string> fieldNamesCatqua = record.Elements().Where(x => x.Name.LocalName != "IdGruppi").Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesCatqua = record.Elements().Where(x => x.Name.LocalName != "IdGruppi").Select(x => FormatValue(x.Value)).ToList();
                        fieldNamesCatqua.Insert(0, "IdGruppi");
                        fieldValuesCatqua.Insert(0, gruppiID.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryCatqua = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesCatqua) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesCatqua) + ");";
                        // As with importiiscrizioni, the text NULL is replaced everywhere in the
                        // statement, so blank values become empty strings.
                        insertQueryCatqua = insertQueryCatqua.Replace("NULL", "''");
                        MainWindow._controller.EseguiQueryGenerica(insertQueryCatqua);
                        break;
                    case "iscrizioni":
                        // The source entry id is kept so that iscrizioni_giorni and
                        // iscrizioni_classifichespeciali rows can later be moved to the matching
                        // new entry.
                        string iscrizioniID = record.Element("id").Value;
                        string[] campiDaIgnoratai = { "id", "IdGara", "Anno", "Gara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFilterediscrizioni = record.Elements().Where(x => !campiDaIgnoratai.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamesiscrizioni = elementsFilterediscrizioni.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesiscrizioni = record.Elements().Where(x => !campiDaIgnoratai.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        
                        // IdGara, Anno and Gara are prepended in this order, after the same four
                        // names were dropped from the record without regard to case.
                        fieldNamesiscrizioni.Insert(0, "IdGara");
                        fieldValuesiscrizioni.Insert(0, newIDProgramma.ToString());
                        fieldNamesiscrizioni.Insert(1, "Anno");
                        fieldValuesiscrizioni.Insert(1, annoNew.ToString());
                        fieldNamesiscrizioni.Insert(2, "Gara");
                        fieldValuesiscrizioni.Insert(2, gNew.ToString());

                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryiscrizioni = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesiscrizioni) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesiscrizioni) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryiscrizioni);
                        // The highest iscrizioni id is taken as the new entry id and paired with
                        // the source id in the iscrizioni dictionary.
                        var newIDiscrizioni = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from iscrizioni order by id desc limit 0,1").Rows[0][0].ToString().Trim());
                        iscrizioni.Add(Convert.ToInt32(iscrizioniID), newIDiscrizioni);
                        // After each entry insert, every entry of the new race whose Qualifica is
                        // NULL is set to ''. With n entries, this update runs n times over the
                        // race.
                        insertQueryiscrizioni = "update gestgaredb.iscrizioni set Qualifica = '' where Qualifica is null and Anno = " + annoNew.ToString() + " and gara = "+gNew.ToString();
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryiscrizioni);

                        break;
                    case "iscrizioni_giorni":
                        // The row's own id is dropped so a new one is assigned, and idiscrizioni
                        // is dropped so it can be replaced. N_Squadra, N_Posizione and Pettorale
                        // arrive as 0 because copiagara selects them as constants.
                        string[] campiDaIgnorataig = { "id", "idiscrizioni" };
                        var elementsFilterediscrizionig = record.Elements().Where(x => !campiDaIgnorataig.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamesiscrizionig = elementsFilterediscrizionig.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuesiscrizionig = record.Elements().Where(x => !campiDaIgnorataig.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        // Looks up the new entry id from the source idiscrizioni. A source entry
                        // missing from the file throws here.
                        int iscrizioniIDg = int.Parse(record.Element("idiscrizioni").Value);
                        int iscrizioniIDp = iscrizioni[iscrizioniIDg];
                        fieldNamesiscrizionig.Insert(0, "idiscrizioni");
                        fieldValuesiscrizionig.Insert(0, iscrizioniIDp.ToString());
                        var insertQueryiscrizionig = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesiscrizionig) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesiscrizionig) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQueryiscrizionig);
                        break;
                    case "iscrizioni_classifichespeciali":
                        // Only idIscrizioni is replaced, through the iscrizioni dictionary. Any
                        // other columns, including an id, are copied as written.
                        string[] campiDaIgnoratac = { "idIscrizioni" };
                        var elementsFilteredic = record.Elements().Where(x => !campiDaIgnoratac.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamesic = elementsFilteredic.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuesic = record.Elements().Where(x => !campiDaIgnoratac.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int iscrizioniICg = int.Parse(record.Element("idIscrizioni").Value);
                        int iscrizioniIDc = iscrizioni[iscrizioniICg];
                        fieldNamesic.Insert(0, "idIscrizioni");
                        fieldValuesic.Insert(0, iscrizioniIDc.ToString());
                        var insertQueryic = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesic) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesic) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQueryic);
                        break;
                    case "batterie":
                        // Element("ID") is case-sensitive, so the key must be spelled ID here,
                        // while the ignore list below drops ID, IdGara, Anno and Gara in any case.
                        string batterieID = record.Element("ID").Value;
                        string[] campiDaIgnoratab = { "ID", "IdGara", "Anno", "Gara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFilteredbatterie = record.Elements().Where(x => !campiDaIgnoratab.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamesbatterie = elementsFilteredbatterie.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesbatterie = record.Elements().Where(x => !campiDaIgnoratab.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();

                        // IdGara, Anno and Gara are prepended in this order, and the highest
                        // batterie id read after the insert is paired with the source ID.
                        fieldNamesbatterie.Insert(0, "IdGara");
                        fieldValuesbatterie.Insert(0, newIDProgramma.ToString());
                        fieldNamesbatterie.Insert(1, "Anno");
                        fieldValuesbatterie.Insert(1, annoNew.ToString());
                        fieldNamesbatterie.Insert(2, "Gara");
                        fieldValuesbatterie.Insert(2, gNew.ToString());

                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQuerybatterie = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesbatterie) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesbatterie) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQuerybatterie);
                        var newIDbatterie = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from batterie order by id desc limit 0,1;").Rows[0][0].ToString().Trim());
                        batterie.Add(Convert.ToInt32(batterieID), newIDbatterie);
                        break;

                    case "batterie_posizione":
                        // ID and IdBatteria are dropped. IdBatteria is then put back with the new
                        // battery id found through the batterie dictionary.
                        string[] campiDaIgnoratabp = { "ID", "IdBatteria" };
                        var elementsFilteredbatteriep = record.Elements().Where(x => !campiDaIgnoratabp.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamesbatteriep = elementsFilteredbatteriep.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuesbatteriep = record.Elements().Where(x => !campiDaIgnoratabp.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        // The parent battery must already be in the batterie dictionary; otherwise
                        // the lookup throws.
                        int iscrizioniIGp = int.Parse(record.Element("IdBatteria").Value);
                        int iscrizioniIDp1 = batterie[iscrizioniIGp];
                        fieldNamesbatteriep.Insert(0, "IdBatteria");
                        fieldValuesbatteriep.Insert(0, iscrizioniIDp1.ToString());
                        var insertQuerybatteriep = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesbatteriep) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesbatteriep) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerybatteriep);
                        break;
                    case "sequenzacampi":
                        // The source Id is kept so sequenzacampi_dett rows can be moved to the new
                        // sequence.
                        string sequenzacampiID = record.Element("Id").Value;
                        string[] campiDaIgnorataseq = { "Id", "Anno", "Gara","idGara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFilteredsequenzacampi= record.Elements().Where(x => !campiDaIgnorataseq.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamessequenzacampi= elementsFilteredsequenzacampi.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuessequenzacampi= record.Elements().Where(x => !campiDaIgnorataseq.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();

                        // Here the keys are prepended as Anno, Gara and then idGara, a different
                        // order from the other parent tables. Only the positions of names and
                        // values have to match.
                        fieldNamessequenzacampi.Insert(0, "Anno");
                        fieldValuessequenzacampi.Insert(0, annoNew.ToString());
                        fieldNamessequenzacampi.Insert(1, "Gara");
                        fieldValuessequenzacampi.Insert(1, gNew.ToString());
                        fieldNamessequenzacampi.Insert(2, "idGara");
                        fieldValuessequenzacampi.Insert(2, newIDProgramma.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQuerysequenzacampi= "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamessequenzacampi) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuessequenzacampi) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQuerysequenzacampi);
                        // The highest sequenzacampi id is read back as the new one and stored
                        // against the source Id.
                        var newIDsequenzacampi= Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from sequenzacampi order by id desc limit 0,1").Rows[0][0].ToString().Trim());
                        seqcampi.Add(Convert.ToInt32(sequenzacampiID), newIDsequenzacampi);
                        break;
                    case "sequenzacampi_dett":
                        // Id_SequenzaCampi is the only column dropped, so any id column of the
                        // detail row is copied as it is.
                        string[] campiDaIgnorataseqde = { "Id_SequenzaCampi" };
                        var elementsFilteredsequenzacampide = record.Elements().Where(x => !campiDaIgnorataseqde.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamessequenzacampide = elementsFilteredsequenzacampide.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuessequenzacampide = record.Elements().Where(x => !campiDaIgnorataseqde.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        // The source sequence id from the file is swapped for the new one through
                        // seqcampi.
                        int iscrizioniIGseqde = int.Parse(record.Element("Id_SequenzaCampi").Value);
                        int iscrizioniIDseqde = seqcampi[iscrizioniIGseqde];
                        fieldNamessequenzacampide.Insert(0, "Id_SequenzaCampi");
                        fieldValuessequenzacampide.Insert(0, iscrizioniIDseqde.ToString());
                        var insertQuerysequenzacampide = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamessequenzacampide) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuessequenzacampide) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerysequenzacampide);
                        break;
                    case "seqimpostata":
                        // The source Id is kept so seqimpostata_sequenza rows can be remapped, and
                        // Idgara, Anno and Gara are replaced after filtering.
                        string seqimpostataID = record.Element("Id").Value;
                        string[] campiDaIgnorataseqi = { "Id", "Idgara", "Anno", "Gara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFilteredseqimpostata = record.Elements().Where(x => !campiDaIgnorataseqi.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamesseqimpostata = elementsFilteredseqimpostata.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesseqimpostata = record.Elements().Where(x => !campiDaIgnorataseqi.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();

                        // Same prepend order as the other parent tables: the new programma id
                        // first, then Anno and Gara.
                        fieldNamesseqimpostata.Insert(0, "Idgara");
                        fieldValuesseqimpostata.Insert(0, newIDProgramma.ToString());
                        fieldNamesseqimpostata.Insert(1, "Anno");
                        fieldValuesseqimpostata.Insert(1, annoNew.ToString());
                        fieldNamesseqimpostata.Insert(2, "Gara");
                        fieldValuesseqimpostata.Insert(2, gNew.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryseqimpostata = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesseqimpostata) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesseqimpostata) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQueryseqimpostata);
                        var newIDseqimpostata = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from seqimpostata order by id desc limit 0,1").Rows[0][0].ToString().Trim());
                        seqimp.Add(Convert.ToInt32(seqimpostataID), newIDseqimpostata);
                        break;
                    case "seqimpostata_sequenza":
                        // The element is read as Id_SeqImpostata but the column is written as
                        // ID_SeqImpostata. The case-insensitive ignore list drops the element
                        // whichever spelling it has.
                        string[] campiDaIgnorataseqse = { "Id_SeqImpostata" };
                        var elementsFilteredseqimpostatase = record.Elements().Where(x => !campiDaIgnorataseqse.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamesseqimpostatase = elementsFilteredseqimpostatase.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuesseqimpostatase = record.Elements().Where(x => !campiDaIgnorataseqse.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        // Looks up the new seqimpostata id. The parent record must have been
                        // processed earlier in the walk.
                        int iscrizioniIGseqimp = int.Parse(record.Element("Id_SeqImpostata").Value);
                        int iscrizioniIDseqimp = seqimp[iscrizioniIGseqimp];
                        fieldNamesseqimpostatase.Insert(0, "ID_SeqImpostata");
                        fieldValuesseqimpostatase.Insert(0, iscrizioniIDseqimp.ToString());
                        var insertQueryseqimpostatase = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesseqimpostatase) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesseqimpostatase) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQueryseqimpostatase);
                        break;


                    case "criterisquadre":
                        // The source criterion id is kept for the three criteri_catqua_* child
                        // tables, which are all remapped through criterisquadra.
                        string criterisquadreID = record.Element("Id").Value;
                        string[] campiDaIgnorataqf = { "Id", "Anno", "Gara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFilteredcriterisquadre = record.Elements().Where(x => !campiDaIgnorataqf.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamescriterisquadre = elementsFilteredcriterisquadre.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuescriterisquadre = record.Elements().Where(x => !campiDaIgnorataqf.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();

                        // Only Anno and Gara are prepended here; criterisquadre carries no IdGara
                        // column.
                        fieldNamescriterisquadre.Insert(0, "Anno");
                        fieldValuescriterisquadre.Insert(0, annoNew.ToString());
                        fieldNamescriterisquadre.Insert(1, "Gara");
                        fieldValuescriterisquadre.Insert(1, gNew.ToString());
                        
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQuerycriterisquadre = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamescriterisquadre) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuescriterisquadre) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadre);
                        // The highest criterisquadre id is taken as the new criterion and stored
                        // against the source Id.
                        var newIDcriterisquadre= Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from criterisquadre order by id desc limit 0,1").Rows[0][0].ToString().Trim());
                        criterisquadra.Add(Convert.ToInt32(criterisquadreID), newIDcriterisquadre);
                        // Points every entry already stored for the new race at this new
                        // criterion. Entries inserted later in the walk are not touched by this
                        // update.
                        insertQuerycriterisquadre = "update gestgaredb.iscrizioni set Criteri_Squadra = " + newIDcriterisquadre.ToString() + " where Anno = " + annoNew.ToString() + " and Gara = "+gNew.ToString();
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadre);
                        break;
                    case "criteri_catqua_testata":
                        // Header rows of a team criterion: IdCriterio is dropped and put back with
                        // the new criterion id from criterisquadra.
                        string[] campiDaIgnorataqct = { "IdCriterio" };
                        var elementsFilteredcriterisquadretesta = record.Elements().Where(x => !campiDaIgnorataqct.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamescriterisquadretesta = elementsFilteredcriterisquadretesta.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuescriterisquadretesta = record.Elements().Where(x => !campiDaIgnorataqct.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int iscrizioniIGcriterisquadretesta = int.Parse(record.Element("IdCriterio").Value);
                        int iscrizioniIDcriterisquadretesta = criterisquadra[iscrizioniIGcriterisquadretesta];
                        fieldNamescriterisquadretesta.Insert(0, "IdCriterio");
                        fieldValuescriterisquadretesta.Insert(0, iscrizioniIDcriterisquadretesta.ToString());
                        var insertQuerycriterisquadretesta= "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamescriterisquadretesta) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuescriterisquadretesta) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadretesta);
                        break;
                    case "criteri_catqua_righe":
                        // Detail rows use the spelling IDCriterio, read exactly as written, and
                        // are written back as IdCriterio after remapping.
                        string[] campiDaIgnorataqctj = { "IDCriterio" };
                        var elementsFilteredcriterisquadreriga = record.Elements().Where(x => !campiDaIgnorataqctj.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamescriterisquadreriga = elementsFilteredcriterisquadreriga.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuescriterisquadreriga = record.Elements().Where(x => !campiDaIgnorataqctj.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int iscrizioniIGcriterisquadreriga = int.Parse(record.Element("IDCriterio").Value);
                        int iscrizioniIDcriterisquadreriga = criterisquadra[iscrizioniIGcriterisquadreriga];
                        fieldNamescriterisquadreriga.Insert(0, "IdCriterio");
                        fieldValuescriterisquadreriga.Insert(0, iscrizioniIDcriterisquadreriga.ToString());
                        var insertQuerycriterisquadreriga = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamescriterisquadreriga) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuescriterisquadreriga) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadreriga);
                        // This update has no filter, so it turns NULL Qualifica into '' in every
                        // row of criteri_catqua_righe, not only in the copied ones. It runs once
                        // for each copied detail row.
                        insertQuerycriterisquadreriga = "update gestgaredb.criteri_catqua_righe set Qualifica = '' where Qualifica is null";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadreriga);
                        break;
                    // Group rows of a team criterion are remapped through criterisquadra in the
                    // same way as the header rows.
                    case "criteri_catqua_gruppi":
                        string[] campiDaIgnorataqctg = { "IdCriterio" };
                        var elementsFilteredcriterisquadregruppi = record.Elements().Where(x => !campiDaIgnorataqctg.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamescriterisquadregruppi = elementsFilteredcriterisquadregruppi.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuescriterisquadregruppi = record.Elements().Where(x => !campiDaIgnorataqctg.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int iscrizioniIGcriterisquadregruppi = int.Parse(record.Element("IdCriterio").Value);
                        int iscrizioniIDcriterisquadregruppi= criterisquadra[iscrizioniIGcriterisquadregruppi];
                        fieldNamescriterisquadregruppi.Insert(0, "IdCriterio");
                        fieldValuescriterisquadregruppi.Insert(0, iscrizioniIDcriterisquadregruppi.ToString());
                        var insertQuerycriterisquadregruppi = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamescriterisquadregruppi) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuescriterisquadregruppi) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadregruppi);
                        break;
                    case "criterisquadreprefissate":
                        // The source ID is kept for the three criterisquadreprefissate_* child
                        // tables, which are remapped through criteriprefissati.
                        string criterisquadrePrefissateID= record.Element("ID").Value;
                        string[] campiDaIgnorataqpif = { "ID", "Anno", "Gara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFilteredcriterisquadrePrefissate= record.Elements().Where(x => !campiDaIgnorataqpif.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamescriterisquadrePrefissate= elementsFilteredcriterisquadrePrefissate.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuescriterisquadrePrefissate= record.Elements().Where(x => !campiDaIgnorataqpif.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();

                        // Only Anno and Gara are prepended; like criterisquadre, this table is not
                        // linked by IdGara here.
                        fieldNamescriterisquadrePrefissate.Insert(0, "Anno");
                        fieldValuescriterisquadrePrefissate.Insert(0, annoNew.ToString());
                        fieldNamescriterisquadrePrefissate.Insert(1, "Gara");
                        fieldValuescriterisquadrePrefissate.Insert(1, gNew.ToString());
                       

                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQuerycriterisquadrePrefissate= "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamescriterisquadrePrefissate) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuescriterisquadrePrefissate) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadrePrefissate);
                        // The highest criterisquadreprefissate id is taken as the new one and
                        // paired with the source ID.
                        var newIDcriterisquadrePrefissate= Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from criterisquadreprefissate order by id desc limit 0,1").Rows[0][0].ToString().Trim());
                        criteriprefissati.Add(Convert.ToInt32(criterisquadrePrefissateID), newIDcriterisquadrePrefissate);
                        break;
                    case "criterisquadreprefissate_testata":
                        // IDCriterio is dropped and put back at the front with the new id found in
                        // criteriprefissati.
                        string[] campiDaIgnorataqprifta = { "IDCriterio" };
                        var elementsFilteredcriterisquadrePrefissatet= record.Elements().Where(x => !campiDaIgnorataqprifta.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamescriterisquadrePrefissatet= elementsFilteredcriterisquadrePrefissatet.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuescriterisquadrePrefissatet= record.Elements().Where(x => !campiDaIgnorataqprifta.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int iscrizioniIGcriterisquadrePrefissatet= int.Parse(record.Element("IDCriterio").Value);
                        int iscrizioniIDcriterisquadrePrefissatet= criteriprefissati[iscrizioniIGcriterisquadrePrefissatet];
                        fieldNamescriterisquadrePrefissatet.Insert(0, "IDCriterio");
                        fieldValuescriterisquadrePrefissatet.Insert(0, iscrizioniIDcriterisquadrePrefissatet.ToString());
                        var insertQuerycriterisquadrePrefissatet= "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamescriterisquadrePrefissatet) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuescriterisquadrePrefissatet) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadrePrefissatet);
                        break;
                    // Same remapping as the header rows, through criteriprefissati, for the group
                    // rows of a fixed criterion.
                    case "criterisquadreprefissate_gruppi":
                        string[] campiDaIgnorataqprifg = { "IDCriterio" };
                        var elementsFilteredcriterisquadrePrefissateg = record.Elements().Where(x => !campiDaIgnorataqprifg.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamescriterisquadrePrefissateg = elementsFilteredcriterisquadrePrefissateg.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuescriterisquadrePrefissateg = record.Elements().Where(x => !campiDaIgnorataqprifg.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int iscrizioniIGcriterisquadrePrefissateg = int.Parse(record.Element("IDCriterio").Value);
                        int iscrizioniIDcriterisquadrePrefissateg= criteriprefissati[iscrizioniIGcriterisquadrePrefissateg];
                        fieldNamescriterisquadrePrefissateg.Insert(0, "IDCriterio");
                        fieldValuescriterisquadrePrefissateg.Insert(0, iscrizioniIDcriterisquadrePrefissateg.ToString());
                        var insertQuerycriterisquadrePrefissateg= "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamescriterisquadrePrefissateg) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuescriterisquadrePrefissateg) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadrePrefissateg);
                        break;
                    // Same remapping through criteriprefissati for the category and qualification
                    // rows of a fixed criterion.
                    case "criterisquadreprefissate_catqua":
                        string[] campiDaIgnorataqprifc = { "IDCriterio" };
                        var elementsFilteredcriterisquadrePrefissatecq = record.Elements().Where(x => !campiDaIgnorataqprifc.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamescriterisquadrePrefissateccq = elementsFilteredcriterisquadrePrefissatecq.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuescriterisquadrePrefissateccq = record.Elements().Where(x => !campiDaIgnorataqprifc.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int iscrizioniIGcriterisquadrePrefissateccq = int.Parse(record.Element("IDCriterio").Value);
                        int iscrizioniIDcriterisquadrePrefissateccq= criteriprefissati[iscrizioniIGcriterisquadrePrefissateccq];
                        fieldNamescriterisquadrePrefissateccq.Insert(0, "IDCriterio");
                        fieldValuescriterisquadrePrefissateccq.Insert(0, iscrizioniIDcriterisquadrePrefissateccq.ToString());
                        var insertQuerycriterisquadrePrefissateccq= "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamescriterisquadrePrefissateccq) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuescriterisquadrePrefissateccq) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerycriterisquadrePrefissateccq);
                        break;
                    case "premi":
                        // The source prize Id is kept so premi_catqua and premi_importi rows can
                        // be moved to the new prize.
                        string premiID = record.Element("Id").Value;
                        string[] campiDaIgnorataqpf = { "Id", "IdGara", "Anno", "Gara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFilteredpremi = record.Elements().Where(x => !campiDaIgnorataqpf.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamespremi = elementsFilteredpremi.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuespremi = record.Elements().Where(x => !campiDaIgnorataqpf.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        // Aggiungi Anno e Gara nei campi e valori
                        fieldNamespremi.Insert(0, "IdGara");
                        // IdGara, Anno and Gara are prepended in this order, matching the gruppi
                        // and iscrizioni cases.
                        fieldValuespremi.Insert(0, newIDProgramma.ToString());
                        fieldNamespremi.Insert(1, "Anno");
                        fieldValuespremi.Insert(1, annoNew.ToString());
                        fieldNamespremi.Insert(2, "Gara");
                        fieldValuespremi.Insert(2, gNew.ToString());

                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQuerypremi = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamespremi) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuespremi) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQuerypremi);
                        // The highest premi id is taken as the new prize and stored against the
                        // source Id.
                        var newIDpremi = Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from premi order by id desc limit 0,1").Rows[0][0].ToString().Trim());
                        premi.Add(Convert.ToInt32(premiID), newIDpremi);
                        break;
                    case "premi_catqua":

                        // IdPremi is read exactly as spelled and swapped for the new prize id. A
                        // prize missing from the dictionary throws here.
                        int premiVal = int.Parse(record.Element("IdPremi").Value);
                        int premiNew = premi[premiVal];
                        // Estrai i nomi dei campi
                        List<string> fieldNamesPremicatqua = record.Elements().Where(x => x.Name.LocalName != "IdPremi").Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesPremicatqua = record.Elements().Where(x => x.Name.LocalName != "IdPremi").Select(x => FormatValue(x.Value)).ToList();
                        fieldNamesPremicatqua.Insert(0, "IdPremi");
                        fieldValuesPremicatqua.Insert(0, premiNew.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryPremicatqua = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesPremicatqua) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesPremicatqua) + ");";
                        insertQueryPremicatqua = insertQueryPremicatqua.Replace("NULL", "''");
                        MainWindow._controller.EseguiQueryGenerica(insertQueryPremicatqua);
                        break;
                    case "premi_importi":
                        // Estrai i nomi dei campi
                        int premiVal1 = int.Parse(record.Element("IdPremi").Value);
                        // The prize lookup happens before the lists are built, so a missing parent
                        // throws before any statement is made.
                        int premiNew1 = premi[premiVal1];
                        List<string> fieldNamesPremi_importi = record.Elements().Where(x => x.Name.LocalName != "IdPremi").Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesPremi_importi = record.Elements().Where(x => x.Name.LocalName != "IdPremi").Select(x => FormatValue(x.Value)).ToList();
                        fieldNamesPremi_importi.Insert(0, "IdPremi");
                        fieldValuesPremi_importi.Insert(0, premiNew1.ToString());
                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQueryPremi_importi = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesPremi_importi) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesPremi_importi) + ");";
                        insertQueryPremi_importi = insertQueryPremi_importi.Replace("NULL", "''");
                        MainWindow._controller.EseguiQueryGenerica(insertQueryPremi_importi);
                        break;

                    case "gruppisquadre":
                        // The source id is kept so the three gruppisquadre_* child tables can be
                        // remapped. idgara, Anno and Gara are then replaced.
                        string gruppisquadreID = record.Element("id").Value;
                        string[] campiDaIgnorata1 = { "id","idgara","Anno", "Gara" };
                        // Filtra gli elementi figli con localname diverso da Id
                        var elementsFilteredgruppisquadre = record.Elements().Where(x => !campiDaIgnorata1.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        // Estrai i nomi dei campi
                        List<string> fieldNamesgruppisquadre = elementsFilteredgruppisquadre.Select(x => x.Name.LocalName).ToList();
                        // Estrai i valori dei campi con formattazione specifica
                        List<string> fieldValuesgruppisquadre = record.Elements().Where(x => !campiDaIgnorata1.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        // Aggiungi Anno e Gara nei campi e valori
                        fieldNamesgruppisquadre.Insert(0, "idgara");
                        // The prepended column name is lowercase idgara, while the ignore list
                        // above matched it without regard to case.
                        fieldValuesgruppisquadre.Insert(0, newIDProgramma.ToString());
                        fieldNamesgruppisquadre.Insert(1, "Anno");
                        fieldValuesgruppisquadre.Insert(1, annoNew.ToString());
                        fieldNamesgruppisquadre.Insert(2, "Gara");
                        fieldValuesgruppisquadre.Insert(2, gNew.ToString());

                        // Costruiamo dinamicamente la query SQL INSERT
                        var insertQuerygruppisquadre = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesgruppisquadre) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesgruppisquadre) + ");";
                        rt = MainWindow._controller.EseguiQueryGenerica(insertQuerygruppisquadre);
                        // The highest gruppisquadre id is read back as the new team group and
                        // paired with the source id.
                        var newIDgruppisquadre= Convert.ToInt32(MainWindow._controller.EseguiQuery("SELECT id from gruppisquadre order by id desc limit 0,1").Rows[0][0].ToString().Trim());
                        gruppisquadre.Add(Convert.ToInt32(gruppisquadreID), newIDgruppisquadre);
                        break;
                    case "gruppisquadre_catqua":

                        // Only idgruppisquadre is dropped, and it is put back with the id found in
                        // gruppisquadre. Other columns, including any id, are copied.
                        string[] campiDaIgnorataqg= { "idgruppisquadre" };

                        var elementsFilteredgruppisquadrecatqua = record.Elements().Where(x => !campiDaIgnorataqg.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamesgruppisquadrecatqua = elementsFilteredgruppisquadrecatqua.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuesgruppisquadrecatqua = record.Elements().Where(x => !campiDaIgnorataqg.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int rrbr = int.Parse(record.Element("idgruppisquadre").Value);
                        int vvbr = gruppisquadre[rrbr];
                        fieldNamesgruppisquadrecatqua.Insert(0, "idgruppisquadre");
                        fieldValuesgruppisquadrecatqua.Insert(0, vvbr.ToString());

                        var insertQuerygruppisquadrecatqua = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesgruppisquadrecatqua) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesgruppisquadrecatqua) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerygruppisquadrecatqua);
                        break;
                    case "gruppisquadre_dett":
                        // The element is read as idGruppisquadre, case-sensitive for the lookup
                        // and case-insensitive for the ignore list.
                        string[] campiDaIgnorataqgd = { "idGruppisquadre" };

                        var elementsFilteredgruppisquadrecdett = record.Elements().Where(x => !campiDaIgnorataqgd.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamesgruppisquadrecdett = elementsFilteredgruppisquadrecdett.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuesgruppisquadrecdett = record.Elements().Where(x => !campiDaIgnorataqgd.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int rr = int.Parse(record.Element("idGruppisquadre").Value);
                        int vv = gruppisquadre[rr];
                        fieldNamesgruppisquadrecdett.Insert(0, "idGruppisquadre");
                        fieldValuesgruppisquadrecdett.Insert(0, vv.ToString());
                        var insertQuerygruppisquadrecdett = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesgruppisquadrecdett) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesgruppisquadrecdett) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerygruppisquadrecdett);
                        break;
                    case "gruppisquadre_giorni":
                        // Day rows of a team group follow the same remapping, with the element
                        // spelled idGruppiSquadre.
                        string[] campiDaIgnorataTTT = { "idGruppiSquadre" };

                        var elementsFilteredgruppisquadrecggg = record.Elements().Where(x => !campiDaIgnorataTTT.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).ToList();
                        List<string> fieldNamesgruppisquadrecggg = elementsFilteredgruppisquadrecggg.Select(x => x.Name.LocalName).ToList();
                        List<string> fieldValuesgruppisquadrecggg = record.Elements().Where(x => !campiDaIgnorataTTT.Contains(x.Name.LocalName, StringComparer.OrdinalIgnoreCase)).Select(x => FormatValue(x.Value)).ToList();
                        int rrrr = int.Parse(record.Element("idGruppiSquadre").Value);
                        int vvvv = gruppisquadre[rrrr];
                        fieldNamesgruppisquadrecggg.Insert(0, "idGruppiSquadre");
                        fieldValuesgruppisquadrecggg.Insert(0, vvvv.ToString());
                        var insertQuerygruppisquadrecggg = "INSERT INTO " + parentNodeName + " (" + string.Join(", ", fieldNamesgruppisquadrecggg) + ") " +
                                       "VALUES (" + string.Join(", ", fieldValuesgruppisquadrecggg) + ");";
                        MainWindow._controller.EseguiQueryGenerica(insertQuerygruppisquadrecggg);
                        break;
                }
            }

            // Only the decrypted XML is removed here. The encrypted .gg25 file made by copiagara
            // stays in the folder.
            File.Delete(fileout);
            MessageBox.Show("Gara duplicata");
        }

        /// <summary>
        /// Turns one XML text value into a SQL literal. Blank or whitespace gives NULL;
        /// "true"/"false" (any case) gives 1/0; numbers are written with a dot (for example
        /// "3,5" becomes 3.5) when they read back the same; anything else, such as "007", is
        /// quoted. For example, O'Neil becomes 'O''Neil'.
        /// </summary>
        public static string FormatValue(string value)
        {
            // Whitespace-only text also counts as blank. Null reaches this check when the source
            // column was blank, and SQL NULL columns never get here because ScriviTabellaXml
            // leaves them out of the file.
            if (string.IsNullOrWhiteSpace(value))
                return "NULL";

            // bool.TryParse ignores case, so "True", which Convert.ToString makes from a bit
            // column, becomes 1.
            if (bool.TryParse(value, out bool boolVal))
                return boolVal ? "1" : "0";

            // Commas become dots first, so a decimal exported with a culture comma, such as "3,5",
            // parses as 3.5. The round-trip test keeps text that would change: "007" parses to 7,
            // and "7" differs from "007", so it is quoted. Decimal keeps its scale, so "1.50"
            // comes back as "1.50" and stays numeric.
            if (decimal.TryParse(value.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal decimalVal)
                && decimalVal.ToString(CultureInfo.InvariantCulture) == value.Replace(",", "."))
                return decimalVal.ToString(CultureInfo.InvariantCulture);

            // Backslashes are doubled first and then single quotes, so neither can end or alter
            // the quoted literal.
            value = value.Replace("\\", "\\\\").Replace("'", "''");
            return "'" + value + "'";
        }

        /// <summary>
        /// Adds one row to the log grid, with the time formatted as dd/MM/yyyy HH:mm:ss, followed
        /// by the operation text and the outcome.
        /// </summary>
        private void aggiungilog(DataTable appoggio, string operazione, string esito)
        {
            DataRow dr = appoggio.NewRow();
            dr[0] = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            dr[1] = operazione;
            dr[2] = esito;
            appoggio.Rows.Add(dr);
        }

        //Inizio la copia
        private string copiagara()
        {
            // Builds the export: it queries each chosen table for the race in tAnno and tGara,
            // writes the rows as XML under a Gara root, encrypts the file and returns the
            // encrypted path, or "Error" when the race is not found.
            aggiungilog(appoggio, "Inizio procedura. Creazione File XML", "Success");
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;  // Per migliorare la leggibilità nel file
            if (!Directory.Exists("C:/GestGare25/CopiaGara"))
            {
                Directory.CreateDirectory("C:/GestGare25/CopiaGara");
            }

            // Specialita both confirms the race exists and becomes part of the file name. With no
            // row, "Error" is returned before any file is created.
            string sql = "Select Specialita from gestgaredb.programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text;
            DataTable tableversione = MainWindow._controller.EseguiQuery(sql);
            if (tableversione.Rows.Count == 0) return "Error";
            // The name is made of company code, specialita, year, race and a timestamp, with no
            // extension. The .xml and .gg25 extensions are added later.
            string filxml = "C:/GestGare25/CopiaGara/" + MainWindow.glo.codiceSocieta + "-" + tableversione.Rows[0][0].ToString().Trim() + "-" + tAnno.Text + "-" + tGara.Text+"-"+DateTime.Now.ToString("yyyyMMdd_HHmmss");
            
            using (XmlWriter writer = XmlWriter.Create(filxml + ".xml", settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Gara");

                //Scrivi anno e gara
                writer.WriteElementString("Anno", tAnno.Text);
                // The source Anno and Gara are written at the top of the root. importagara reads
                // them only for its console line.
                writer.WriteElementString("Gara", tGara.Text);

                //Inizio dell'esportazione centrale 'Programma'
                DataTable table = MainWindow._controller.EseguiQuery("Select * from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                // Progress runs from 0 to 34. The start counts as 2, and each table call that
                // finds rows adds 2; calls with no rows return before adding.
                pbAvanzamento.Maximum = 34;
                pbAvanzamento.Value = 0;
                // The start step is counted before any table is written.
                pbAvanzamento.Value += 2;
                aggiungilog(appoggio, "Copio il programma Gara", "Success");
                // programma is always exported and always first, because every later table is
                // linked to its id on import.
                ScriviTabellaXml(writer, table, "Programma", 2);
                
                // The remaining programma_* tables are selected through the ids of the source
                // programma rows, which importagara then rewrites to the new id.
                table = MainWindow._controller.EseguiQuery("Select * from importiiscrizioni where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                ScriviTabellaXml(writer, table, "importiiscrizioni", 2);

                table = MainWindow._controller.EseguiQuery("Select * from programma_campi where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, table, "programma_campi", 2);

                table = MainWindow._controller.EseguiQuery("Select * from programma_campi_orari where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, table, "programma_campi_orari", 2);

                table = MainWindow._controller.EseguiQuery("Select * from programma_categorie where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, table, "programma_categorie", 2);

                table = MainWindow._controller.EseguiQuery("Select * from programma_claspeciali where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, table, "programma_claspeciali", 2);

                table = MainWindow._controller.EseguiQuery("Select * from programma_giorni where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, table, "programma_giorni", 2);

                table = MainWindow._controller.EseguiQuery("Select * from programma_qualifiche where idProgramma in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                ScriviTabellaXml(writer, table, "programma_qualifiche", 2);
                aggiungilog(appoggio, "Fine Copia del programma Gara", "Success");
                //Fine dell'esportazione centrale 'Programma'

                //Inizio dell'esportazione dei Gruppi Classifiche
                if (cbGruppiClassifiche.IsChecked == true)
                {
                    // IsChecked is a nullable bool, so an indeterminate checkbox counts as not
                    // chosen. Inside each block, parent tables are written before their children,
                    // because importagara needs each parent id mapped before a child asks for it.
                    aggiungilog(appoggio, "Copio Gruppi Classifiche", "Success");
                    table = MainWindow._controller.EseguiQuery("Select * from gestgaredb.gruppi where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "gruppi", 2);


                    table = MainWindow._controller.EseguiQuery("Select * from gruppi_catqua where idgruppi in (Select id from gestgaredb.gruppi where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                    ScriviTabellaXml(writer, table, "gruppi_catqua", 2);


                    // gruppi_id_fitav rows are selected by matching their id to group ids.
                    table = MainWindow._controller.EseguiQuery("Select * from gruppi_id_fitav where id in (Select id from gestgaredb.gruppi where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                    ScriviTabellaXml(writer, table, "gruppi_id_fitav", 2);
                    //Fine dell'esportazione dei Gruppi Classifiche
                    aggiungilog(appoggio, "Fine Copia Gruppi Classifiche", "Success");
                }

                //Inizio sequenze Campi
                if (cbSequenzaCampi.IsChecked == true)
                {
                    // Sequences are written before their detail rows, which are found through
                    // id_sequenzacampi.
                    aggiungilog(appoggio, "Copio Sequenza Campi", "Success");
                    table = MainWindow._controller.EseguiQuery("select * from gestgaredb.sequenzacampi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                    ScriviTabellaXml(writer, table, "sequenzacampi", 2);

                    table = MainWindow._controller.EseguiQuery("select * from gestgaredb.sequenzacampi_dett where id_sequenzacampi in ( select id from gestgaredb.sequenzacampi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "sequenzacampi_dett", 2);
                    //Fine sequenze Campi
                    aggiungilog(appoggio, "Fine Copia Sequenza Campi", "Success");
                }

                // Inizio Criteri Squadra
                if (cbCriteriSquadra.IsChecked == true)
                {
                    // Criteria come before prizes and entries. Both criterion families write their
                    // parent table first, then the header, detail and group tables selected by
                    // idcriterio.
                    aggiungilog(appoggio, "Copio Criteri Squadra", "Success");
                    table = MainWindow._controller.EseguiQuery("Select * from criterisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                    ScriviTabellaXml(writer, table, "criterisquadre", 2);


                    table = MainWindow._controller.EseguiQuery("Select * from criteri_catqua_testata where idcriterio in ( Select id from criterisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "criteri_catqua_testata", 2);


                    table = MainWindow._controller.EseguiQuery("Select * from criteri_catqua_righe where idcriterio in ( Select id from criterisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "criteri_catqua_righe", 2);

                    table = MainWindow._controller.EseguiQuery("Select * from criteri_catqua_gruppi where idcriterio in ( Select id from criterisquadre where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "criteri_catqua_gruppi", 2);

                    table = MainWindow._controller.EseguiQuery("Select * from criterisquadreprefissate where Anno = " + tAnno.Text + " and Gara = " + tGara.Text);
                    ScriviTabellaXml(writer, table, "criterisquadreprefissate", 2);


                    table = MainWindow._controller.EseguiQuery("Select * from criterisquadreprefissate_testata where idcriterio in ( Select id from criterisquadreprefissate where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "criterisquadreprefissate_testata", 2);


                    table = MainWindow._controller.EseguiQuery("Select * from criterisquadreprefissate_gruppi where idcriterio in ( Select id from criterisquadreprefissate where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "criterisquadreprefissate_gruppi", 2);



                    table = MainWindow._controller.EseguiQuery("Select * from criterisquadreprefissate_catqua where idcriterio in ( Select id from criterisquadreprefissate where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "criterisquadreprefissate_catqua", 2);
                    //Fine Criteri Squadra
                    aggiungilog(appoggio, "Fine Copia Criteri Squadre", "Success");
                }

                //Inizio Premi di Programma
                if (cbPremi.IsChecked == true)
                {
                    // Prizes are written before premi_catqua and premi_importi, which are found
                    // through IdPremi.
                    aggiungilog(appoggio, "Copio Premi di Programma", "Success");
                    table = MainWindow._controller.EseguiQuery("Select * from premi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "");
                    ScriviTabellaXml(writer, table, "premi", 2);

                    table = MainWindow._controller.EseguiQuery("Select * from premi_catqua where IdPremi in ( Select id from premi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "premi_catqua", 2);

                    table = MainWindow._controller.EseguiQuery("Select * from premi_importi where IdPremi in ( Select id from premi where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "premi_importi", 2);
                    //Fine Premi di Programma
                    aggiungilog(appoggio, "Fine Copia Premi di Programma", "Success");
                }

                // Entries are written last, after the criteria, and their child tables are
                // selected through the ids of the source entries.
                if (cbIscritti.IsChecked == true)
                {
                    aggiungilog(appoggio, "Copio Iscritti", "Success");
                    table = MainWindow._controller.EseguiQuery("Select * from gestgaredb.iscrizioni where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + ")");
                    ScriviTabellaXml(writer, table, "iscrizioni", 2);

                    table = MainWindow._controller.EseguiQuery("Select * from gestgaredb.iscrizioni_classifichespeciali where idiscrizioni in  (Select id from gestgaredb.iscrizioni where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                    ScriviTabellaXml(writer, table, "iscrizioni_classifichespeciali", 2);

                    // The three constant columns reset squad number, position and bib for the
                    // copy. The explicit column list and aliases keep those element names in the
                    // file.
                    table = MainWindow._controller.EseguiQuery("Select idiscrizioni, Giorno, Specifica, 0 as 'N_Squadra', 0 as 'N_Posizione', 0 as 'Pettorale', Id from gestgaredb.iscrizioni_giorni where idiscrizioni in  (Select id from gestgaredb.iscrizioni where idgara in (select id from programma where Anno = " + tAnno.Text + " and Gara = " + tGara.Text + "))");
                    ScriviTabellaXml(writer, table, "iscrizioni_giorni", 2);
                    aggiungilog(appoggio, "Fine Copia Iscritti", "Success");
                }

                // Closing the root before the using block ends lets the writer flush a complete
                // document before CriptaFile reads it.
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            // The same fixed password string is used by importagara to decrypt. The plain XML is
            // then deleted, so only the .gg25 file remains.
            MainWindow._controller.CriptaFile(filxml+".xml", filxml + ".gg25", "<file-encryption-password>");
            File.Delete(filxml + ".xml");
            aggiungilog(appoggio, "File XML Generato", "Success");
            return filxml + ".gg25";
        }

        // Funzione per scrivere una DataTable in XML
        private void ScriviTabellaXml(XmlWriter writer, DataTable table, string nomeNodo, int value)
        {
            // An empty or null result writes no node at all, so importagara meets no records for
            // that table.
            if (table == null || table.Rows.Count == 0) return; // Se la tabella è vuota, non scrivere nulla

            writer.WriteStartElement(nomeNodo); // Scrive il tag principale

            foreach (DataRow row in table.Rows)
            {
                writer.WriteStartElement("Record");

                foreach (DataColumn column in table.Columns)
                {
                    // Database NULL columns are left out, so on import the column is missing from
                    // the INSERT and gets whatever the database supplies.
                    if (row[column] == DBNull.Value)
                        continue;

                    string valore;
                    // Dates keep only the day, as yyyy-MM-dd. Other values go through
                    // Convert.ToString with the current culture, which FormatValue later turns
                    // back into SQL literals.
                    if (row[column] is DateTime dt)
                        valore = dt.ToString("yyyy-MM-dd");
                    else
                        valore = Convert.ToString(row[column]);

                    writer.WriteElementString(column.ColumnName, valore);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement(); // Chiude il tag principale
            // Lets the UI process pending work so the log and progress bar can repaint between
            // tables of this synchronous export.
            DoEvents();
            pbAvanzamento.Value += value;
        }
        /// <summary>
        /// Pushes a nested dispatcher frame and queues a Background-priority callback that ends it.
        /// Work queued at higher priority, such as rendering and input, runs first, and then
        /// control returns to the caller.
        /// </summary>
        public static void DoEvents()
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Background,
            new System.Windows.Threading.DispatcherOperationCallback(delegate (object f)
            {
                ((System.Windows.Threading.DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }
    }
}
